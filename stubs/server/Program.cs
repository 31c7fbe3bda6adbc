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
        private static string filesDir;
        private static string importsDir;
        private static int importCounter = 0;

        public static void Main(string[] args)
        {
            string storage = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "testmaker_server");
            filesDir = Path.Combine(storage, "files");
            importsDir = Path.Combine(storage, "imports");
            Directory.CreateDirectory(filesDir);
            Directory.CreateDirectory(importsDir);

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://*:8090/");
            listener.Start();
            Console.WriteLine("listening on 8090");

            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    Handle(context);
                }
                catch (Exception e)
                {
                    TryAnswer(context.Response, 400, Result(false, e.Message));
                }
            }
        }

        private static void Handle(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            HttpListenerResponse response = context.Response;
            string path = request.Url.AbsolutePath;
            string method = request.HttpMethod;

            if (method == "POST" && path == "/tutor-testworkshop/file/upload")
            {
                Upload(request, response);
            }
            else if (method == "GET" && path == "/tutor-testworkshop/file/download")
            {
                Download(request, response);
            }
            else if (method == "POST" && path == "/rz-pt/login")
            {
                Login(request, response);
            }
            else if (method == "POST" && path == "/tutor-testworkshop/question/import")
            {
                Import(request, response);
            }
            else
            {
                Answer(response, 404, Result(false, "not found"));
            }
        }

        private static void Upload(HttpListenerRequest request, HttpListenerResponse response)
        {
            string boundary = HeaderParameter(request.ContentType ?? "", "boundary");
            if (string.IsNullOrEmpty(boundary))
            {
                Answer(response, 400, Result(false, "not multipart/form-data"));
                return;
            }
            byte[] body = ReadBody(request);
            string fileName;
            byte[] content = FindFilePart(body, boundary, out fileName);
            if (content == null)
            {
                Answer(response, 400, Result(false, "no file field"));
                return;
            }
            string name = Guid.NewGuid().ToString("N") + Extension(fileName);
            File.WriteAllBytes(Path.Combine(filesDir, name), content);
            Answer(response, 200, new JObject { ["url"] = name });
        }

        private static void Download(HttpListenerRequest request, HttpListenerResponse response)
        {
            string name = request.QueryString["file"];
            if (string.IsNullOrEmpty(name) || name.Contains("/") || name.Contains("\\") || name.Contains(".."))
            {
                Answer(response, 404, Result(false, "not found"));
                return;
            }
            string file = Path.Combine(filesDir, name);
            if (!File.Exists(file))
            {
                Answer(response, 404, Result(false, "not found"));
                return;
            }
            byte[] bytes = File.ReadAllBytes(file);
            response.StatusCode = 200;
            response.ContentType = "application/octet-stream";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }

        private static void Login(HttpListenerRequest request, HttpListenerResponse response)
        {
            JObject body = JObject.Parse(Encoding.UTF8.GetString(ReadBody(request)));
            string username = (string)body["username"];
            string password = (string)body["password"];
            string usersFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "users.json");
            JArray users = JArray.Parse(File.ReadAllText(usersFile, Encoding.UTF8));
            bool known = !string.IsNullOrEmpty(username) && users.Any(u =>
                (string)u["username"] == username && (string)u["password"] == password);
            if (known)
            {
                Answer(response, 200, Result(true, "SESSION=" + Guid.NewGuid().ToString("N")));
            }
            else
            {
                Answer(response, 200, Result(false, "wrong user name or password"));
            }
        }

        private static void Import(HttpListenerRequest request, HttpListenerResponse response)
        {
            string text = Encoding.UTF8.GetString(ReadBody(request));
            JObject body = JObject.Parse(text);
            JArray questions = body["questions"] as JArray;
            if (questions == null || questions.Count == 0)
            {
                Answer(response, 200, Result(false, "no question to import"));
                return;
            }
            // Ticks first, then a counter: the newest file sorts last by name.
            importCounter++;
            string name = DateTime.UtcNow.Ticks.ToString("D19") + "_" + importCounter.ToString("D6") + ".json";
            File.WriteAllText(Path.Combine(importsDir, name), text, new UTF8Encoding(false));
            Answer(response, 200, Result(true, questions.Count + " questions"));
        }

        /// <summary>
        /// The bytes of the part named "file", between the blank line after its headers and the CRLF before the next boundary.
        /// </summary>
        private static byte[] FindFilePart(byte[] body, string boundary, out string fileName)
        {
            fileName = null;
            byte[] delimiter = Encoding.ASCII.GetBytes("--" + boundary);
            byte[] nextDelimiter = Encoding.ASCII.GetBytes("\r\n--" + boundary);
            byte[] headerEnd = Encoding.ASCII.GetBytes("\r\n\r\n");

            int pos = IndexOf(body, delimiter, 0);
            while (pos >= 0)
            {
                int headersStart = pos + delimiter.Length;
                // "--boundary--" closes the body.
                if (headersStart + 1 < body.Length && body[headersStart] == '-' && body[headersStart + 1] == '-')
                {
                    return null;
                }
                int headersStop = IndexOf(body, headerEnd, headersStart);
                if (headersStop < 0)
                {
                    return null;
                }
                int contentStart = headersStop + headerEnd.Length;
                int contentStop = IndexOf(body, nextDelimiter, contentStart);
                if (contentStop < 0)
                {
                    return null;
                }
                string headers = Encoding.UTF8.GetString(body, headersStart, headersStop - headersStart);
                string disposition = null;
                foreach (string line in headers.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (line.StartsWith("Content-Disposition:", StringComparison.OrdinalIgnoreCase))
                    {
                        disposition = line.Substring("Content-Disposition:".Length);
                    }
                }
                if (disposition != null && HeaderParameter(disposition, "name") == "file")
                {
                    fileName = HeaderParameter(disposition, "filename") ?? HeaderParameter(disposition, "filename*");
                    byte[] content = new byte[contentStop - contentStart];
                    Array.Copy(body, contentStart, content, 0, content.Length);
                    return content;
                }
                pos = contentStop + 2;
            }
            return null;
        }

        private static int IndexOf(byte[] data, byte[] pattern, int start)
        {
            for (int i = start; i <= data.Length - pattern.Length; i++)
            {
                int j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j])
                {
                    j++;
                }
                if (j == pattern.Length)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// A parameter of a header value, quoted or not (HttpClient writes name=file unquoted).
        /// </summary>
        private static string HeaderParameter(string header, string name)
        {
            foreach (Match m in Regex.Matches(header, "(?:^|;)\\s*([^=;\\s]+)\\s*=\\s*(?:\"([^\"]*)\"|([^;]*))"))
            {
                if (string.Equals(m.Groups[1].Value, name, StringComparison.OrdinalIgnoreCase))
                {
                    return m.Groups[2].Success ? m.Groups[2].Value : m.Groups[3].Value.Trim();
                }
            }
            return null;
        }

        /// <summary>
        /// The original file's extension, only letters and digits kept safe; otherwise none.
        /// </summary>
        private static string Extension(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return "";
            }
            int dot = fileName.LastIndexOf('.');
            if (dot < 0)
            {
                return "";
            }
            string ext = fileName.Substring(dot + 1);
            if (ext.Length == 0 || ext.Length > 10 || !ext.All(char.IsLetterOrDigit))
            {
                return "";
            }
            return "." + ext;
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

        private static void TryAnswer(HttpListenerResponse response, int status, JObject json)
        {
            try
            {
                Answer(response, status, json);
            }
            catch (Exception)
            {
                // The response was already sent or the client went away.
            }
        }
    }
}
