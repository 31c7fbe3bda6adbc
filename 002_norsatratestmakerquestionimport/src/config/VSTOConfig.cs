/*
 * Holds the session settings the add-in runs with: the signed-in user, the question basket id, the
 * stage, subject and grade codes, and an Env of local paths and service URLs. An instance comes
 * either from testDataInit, which fills fixed sample values, or from an explicit string cast that
 * parses JSON. In both cases five service URLs are built from Env.domain, and any URLs the JSON
 * carried are overwritten.
 */
using norsatra.testmaker.question.import.utils;
using System;

namespace norsatra.testmaker.question.import.config
{
    public class VSTOConfig
    {
        public string username;
        public string password;
        /// <summary>
        /// 用户id
        /// </summary>
        public int userId;
        /// <summary>
        /// 试题篮id
        /// </summary>
        public long qbankId;
        /// <summary>
        /// cookies
        /// </summary>
        public string cookies;
        /// <summary>
        /// 学段
        /// </summary>
        public VO eduSys;
        /// <summary>
        /// 学科
        /// </summary>
        public VO subject;
        /// <summary>
        /// 年级
        /// </summary>
        public VO grade;
        /// <summary>
        /// Must be set before OpertionControl or CuttingFileInfo use the config, because both read
        /// env paths and URLs.
        /// </summary>
        public Env env;

        /// <summary>
        /// Returns this, so it can be chained after new. Each service URL is a fixed host prefix,
        /// then domain, then a fixed path, so domain is expected to start with a dot.
        /// </summary>
        public VSTOConfig testDataInit()
        {
            username = "13800000000";
            password = "YOUR_PASSWORD";
            userId = 200047706;
            eduSys = new VO(31, "普通初中");
            subject = new VO(13, "语文");
            grade = new VO(14, "三年级");
            Env env = new Env();
            env.domain = ".edu-platform.example";
            env.webViewUrl = "http://localhost:3000\\index.html";
            env.rzPTContext = string.Format("http://rz-pt{0}/rz-pt/login", env.domain);
            env.uploadFileUrl = string.Format("http://tutor-testworkshop{0}/tutor-testworkshop/file/upload", env.domain);
            env.tutorTestworkshopContext = string.Format("http://tutor-testworkshop{0}/tutor-testworkshop", env.domain);
            env.fileDownloadUrl = string.Format("http://tutor-testworkshop{0}/tutor-testworkshop/file/download?file=", env.domain);
            env.jcsjContext = string.Format("http://jcsj{0}/jcsj", env.domain);
            env.currentDirectory = @"E:\MELVELIX\sourcecode\client\solratro\SolraTro";
            env.tempFileDirectory = @"C:\Users\Administrator\AppData\Local\Temp\testmaker_questions_import";

            this.env = env;
            return this;
        }

        /// <summary>
        /// Skips the first character of args before parsing the JSON. Any exception is swallowed:
        /// null or empty args give null, while a JSON object without env is returned as parsed,
        /// without derived URLs, because config is assigned before env is read.
        /// </summary>
        public static explicit operator VSTOConfig(string args)
        {
            VSTOConfig config = null;
            try
            {
                config = JsonHelper.DeserializeJsonToObject<VSTOConfig>(args.Substring(1));
                Env env = config.env;
                // Same five formats as testDataInit; a change to one should be made in both.
                env.rzPTContext = string.Format("http://rz-pt{0}/rz-pt/login", env.domain);
                env.uploadFileUrl = string.Format("http://tutor-testworkshop{0}/tutor-testworkshop/file/upload", env.domain);
                env.tutorTestworkshopContext = string.Format("http://tutor-testworkshop{0}/tutor-testworkshop", env.domain);
                env.fileDownloadUrl = string.Format("http://tutor-testworkshop{0}/tutor-testworkshop/file/download?file=", env.domain);
                env.jcsjContext = string.Format("http://jcsj{0}/jcsj", env.domain);
            }
            catch (Exception)
            {
            }
            return config;
        }
    }

    /// <summary>
    /// Code and display name pair used for education stage, subject and grade.
    /// </summary>
    public class VO
    {
        public int code;
        public string name;

        public VO(int code, string name)
        {
            this.code = code;
            this.name = name;
        }
    }

    /// <summary>
    /// rzPTContext, uploadFileUrl, fileDownloadUrl, tutorTestworkshopContext and jcsjContext are
    /// rebuilt from domain rather than taken as given.
    /// </summary>
    public class Env
    {
        public string currentDirectory;
        public string tempFileDirectory;
        public string webViewUrl;
        public string domain;
        public string rzPTContext;
        public string isIxretorYonghu;
        public string uploadFileUrl;
        /// <summary>
        /// Used as a prefix: CuttingWordDocument appends the url returned by an image upload to
        /// form the link written into the HTML.
        /// </summary>
        public string fileDownloadUrl;
        public string tutorTestworkshopContext;
        public string jcsjContext;
    }
}
