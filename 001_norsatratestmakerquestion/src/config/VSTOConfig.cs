/*
 * Holds the connection, login and folder settings that the cutting classes read: `env.domain`
 * feeds the upload and download URLs, and `env.tempFileDirectory` decides where working files go.
 * A config comes either from `testDataInit`, which fills fixed values, or from an explicit cast of
 * a JSON string, which recomputes both URLs from the parsed domain.
 */
using System;
using norsatra.testmaker.question.import.utils;
using norsatra.testmaker.question.http;

namespace norsatra.testmaker.question.config
{
    public class VSTOConfig
    {
        public string username;
        public string password;
        public int userId;

        public Env env;

        /// <summary>
        /// Fills every field with fixed values and builds both URLs from `env.domain`; it returns
        /// the same instance so the call can be chained.
        /// </summary>
        public VSTOConfig testDataInit()
        {
            username = "10000000000";
            password = "<password>";
            userId = 200047706;
            Env env = new Env();
            env.domain = ".school.example";
            env.webViewUrl = @"http://localhost:3000\index.html";
            env.uploadFileUrl = string.Format("http://tutor-testworkshop{0}/tutor-testworkshop/file/upload", env.domain);
            env.fileDownloadUrl = string.Format("http://tutor-testworkshop{0}/tutor-testworkshop/file/download?file=", env.domain);
            env.currentDirectory = @"E:\MELVELIX\sourcecode\client\lanlania\LanlaNia";
            env.tempFileDirectory = @"C:\Users\Administrator\AppData\Local\Temp\testmaker_questions";
            this.env = env;
            return this;
        }

        public static explicit operator VSTOConfig(String args)
        {
            VSTOConfig vstoConfig = null;
            try
            {
                // The first character of `args` is dropped before parsing. Any exception is
                // swallowed: the cast returns null if parsing fails, or the parsed object without
                // recomputed URLs if a later step throws, for example when `env` is absent.
                vstoConfig = JsonHelper.DeserializeJsonToObject<VSTOConfig>(args.Substring(1));
                Env env = vstoConfig.env;
                env.uploadFileUrl = string.Format("http://tutor-testworkshop{0}/tutor-testworkshop/file/upload", env.domain);
                env.fileDownloadUrl = string.Format("http://tutor-testworkshop{0}/tutor-testworkshop/file/download?file=", env.domain);

            }
            catch (Exception)
            {
                
            }
            return vstoConfig;
        }
        
    }

    public class Env
    {
        public string currentDirectory;
        public string tempFileDirectory;
        public string webViewUrl;
        public string domain;
        public string rzPTContext;
        public string isYunhaiYonghu;
        public string uploadFileUrl;
        public string fileDownloadUrl;
    }
}
