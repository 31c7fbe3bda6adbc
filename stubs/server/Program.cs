// Stand-in for the product's servers (file store, login, question bank import): one HttpListener program on port 8090.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace testmaker.server
{
    public static class Program
    {
        /// <summary>Maps bytes to chars one to one, so binary bodies can be searched as strings.</summary>
        private static readonly Encoding Latin1 = Encoding.GetEncoding("ISO-8859-1");
        private static string filesDir;
        private static string importsDir;

        public static void Main(string[] args)
        {
            string storage = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "testmaker_server");
            filesDir = Directory.CreateDirectory(Path.Combine(storage, "files")).FullName;
            importsDir = Directory.CreateDirectory(Path.Combine(storage, "imports")).FullName;

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://*:8090/");
            listener.Start();
            Console.WriteLine("listening on 8090");
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                string route = context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath;
                byte[] body = ReadBody(context.Request);
                switch (route)
                {
                    case "POST /tutor-testworkshop/file/upload":
                        Answer(context.Response, 200, Upload(context.Request.ContentType, body));
                        break;
                    case "GET /tutor-testworkshop/file/download":
                        Download(context.Request.QueryString["file"], context.Response);
                        break;
                    case "POST /rz-pt/login":
                        Answer(context.Response, 200, Login(JObject.Parse(Encoding.UTF8.GetString(body))));
                        break;
                    case "POST /tutor-testworkshop/question/import":
                        Answer(context.Response, 200, Import(Encoding.UTF8.GetString(body)));
                        break;
                    default:
                        Answer(context.Response, 404, Result(false, "not found"));
                        break;
                }
            }
        }

        /// <summary>
        /// Stores the multipart field "file" under a new unique name and answers {"url": name}.
        /// </summary>
        private static JObject Upload(string contentType, byte[] body)
        {
            string boundary = "--" + Regex.Match(contentType ?? "", "boundary=\"?([^\";]+)").Groups[1].Value;
            foreach (string part in Latin1.GetString(body).Split(new[] { boundary }, StringSplitOptions.None))
            {
                int headersEnd = part.IndexOf("\r\n\r\n");
                string headers = headersEnd < 0 ? "" : part.Substring(0, headersEnd);
                if (Regex.IsMatch(headers, "[; ]name=\"?file\"?(;|\r|$)", RegexOptions.Multiline))
                {
                    string fileName = Regex.Match(headers, "filename=\"?([^\";\r]*)").Groups[1].Value;
                    string name = Guid.NewGuid().ToString("N") + Path.GetExtension(fileName);
                    // The part ends with the CRLF before the next boundary.
                    File.WriteAllBytes(Path.Combine(filesDir, name), Latin1.GetBytes(part.Substring(headersEnd + 4, part.Length - headersEnd - 6)));
                    return new JObject { ["url"] = name };
                }
            }
            return Result(false, "no file field");
        }

        private static void Download(string name, HttpListenerResponse response)
        {
            string file = Path.Combine(filesDir, Path.GetFileName(name ?? ""));
            if (!File.Exists(file))
            {
                Answer(response, 404, Result(false, "not found"));
                return;
            }
            byte[] bytes = File.ReadAllBytes(file);
            response.ContentType = "application/octet-stream";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }

        /// <summary>
        /// Checks the user against users.json beside the program; a new session on success.
        /// </summary>
        private static JObject Login(JObject body)
        {
            JArray users = JArray.Parse(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "users.json"), Encoding.UTF8));
            bool known = !string.IsNullOrEmpty((string)body["username"])
                && users.Any(user => (string)user["username"] == (string)body["username"] && (string)user["password"] == (string)body["password"]);
            return known ? Result(true, "SESSION=" + Guid.NewGuid().ToString("N")) : Result(false, "wrong user name or password");
        }

        /// <summary>
        /// Stores the posted question tree; refuses one without questions.
        /// </summary>
        private static JObject Import(string text)
        {
            JArray questions = JObject.Parse(text)["questions"] as JArray;
            if (questions == null || questions.Count == 0)
            {
                return Result(false, "no question to import");
            }
            File.WriteAllText(Path.Combine(importsDir, DateTime.UtcNow.Ticks + ".json"), text);
            return Result(true, questions.Count + " questions");
        }

        private static byte[] ReadBody(HttpListenerRequest request)
        {
            using (MemoryStream memory = new MemoryStream())
            {
                request.InputStream.CopyTo(memory);
                return memory.ToArray();
            }
        }

        private static JObject Result(bool success, string data)
        {
            return new JObject { ["success"] = success, ["data"] = data };
        }

        private static void Answer(HttpListenerResponse response, int status, JObject json)
        {
            byte[] bytes = new UTF8Encoding(false).GetBytes(json.ToString(Newtonsoft.Json.Formatting.None));
            response.StatusCode = status;
            response.ContentType = "application/json; charset=utf-8";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }
    }
}
