/*
 * Sends GET requests, JSON POSTs and multipart uploads through one shared HttpClient. Before each
 * request, its cookie container is filled from the cookie string in the global config. Each method
 * blocks until the response arrives and returns the body as text, whatever the status code.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Cache;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using norsatra.testmaker.question.import.utils;
using Cookie = System.Net.Cookie;

namespace norsatra.testmaker.question.import.utils {
    public class UploadFile
    {
        public static UploadFile Instance { get => _inst; }
        /// <summary>
        /// There is a single shared instance, so all callers use one client and one cookie
        /// container.
        /// </summary>
        private static UploadFile _inst = new UploadFile();

        private CookieContainer _cookieContainer;
        private HttpClient _client;

        public UploadFile()
        {
            _cookieContainer = new CookieContainer();
            HttpClientHandler handler = new HttpClientHandler
            {
                CookieContainer = _cookieContainer
            };

            _client = new HttpClient(handler);

        }
        /// <summary>
        /// Parses a string of the form name=value; name=value and skips pieces without an equals
        /// sign. A value may itself contain equals signs, so a=b=c gives name a and value b=c.
        /// </summary>
        private void initCookie(string url)
        {
            // Global.Instance.vstoConfig must be set before any request; otherwise this line
            // throws.
            string cookies = Global.Instance.vstoConfig.cookies;
            foreach (string cookie in cookies.Split(new char[] { ';' }))
            {
                var parts = cookie.Split(new char[] { '=' }, 2);
                if (parts.Length < 2)
                {
                    continue;
                }
                var name = parts[0].Trim();
                var val = parts[1].Trim();
                var c = new Cookie(name, val);
                // Each cookie is bound to the request URL, so the container sends it with this
                // request.
                _cookieContainer.Add(new Uri(url), c);
            }
        }
        //upload 
        public string uploadMultipart(string url, string filePath)
        {
            initCookie(url);
            using (var formData = new MultipartFormDataContent())
            {
 
                // The whole file is read into memory and sent as one part named file.
                var content = new ByteArrayContent(File.ReadAllBytes(filePath));

                content.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data")
                {
                    FileName = Path.GetFileName(filePath),
                    Name = "file"
                };
                content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");

                formData.Add(content);

                var postResult = _client.PostAsync(url, formData).Result;
                return postResult.Content.ReadAsStringAsync().Result;
            }
        }
        public string post(string url, string postData)
        {
            // The body is then parsed and written back out. Text that is not valid JSON throws
            // here, before any request is sent, and DateParseHandling.None keeps date-like strings
            // exactly as written.
            initCookie(url);
            // JSON written with single quotes (as the page may pass it) is read and written back
            // with double quotes; apostrophes inside string values stay as they are.
            postData = JToken.ReadFrom(new JsonTextReader(new StringReader(postData)) { DateParseHandling = DateParseHandling.None }).ToString(Formatting.None);
            using (var content = new StringContent(postData))
            {
                content.Headers.ContentType =
                    new MediaTypeHeaderValue("application/json");

                var postResult = _client.PostAsync(url, content).Result;
                return postResult.Content.ReadAsStringAsync().Result;
            }
        }

        public string get(string url)
        {
            initCookie(url);
            var getResult = _client.GetAsync(url).Result;
            return getResult.Content.ReadAsStringAsync().Result;
        }
 
    }
}
