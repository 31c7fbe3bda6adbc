/*
 * Posts one file as multipart form data and returns the server's reply as text, blocking until the
 * request finishes.
 */
using System.IO;
using System.Net.Http;

namespace norsatra.testmaker.question.http
{
    /// <summary>
    /// 上传文件到文件服务器，返回服务器的应答（如 {"url":"…"}）
    /// </summary>
    public class UploadFile
    {
        private static HttpClient client = new HttpClient();

        public static string uploadMultipart(string url, string filePath)
        {
            using (MultipartFormDataContent formData = new MultipartFormDataContent())
            {
                formData.Add(new ByteArrayContent(File.ReadAllBytes(filePath)), "file", Path.GetFileName(filePath));
                // The body is read whatever the HTTP status, so an error page comes back as the
                // result string.
                HttpResponseMessage response = client.PostAsync(url, formData).Result;
                return response.Content.ReadAsStringAsync().Result;
            }
        }
    }
}
