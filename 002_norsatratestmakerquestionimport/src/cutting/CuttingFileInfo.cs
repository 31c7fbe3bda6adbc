/*
 * Manages the working folder that holds cut question files. The constructor resolves the folder
 * and makes sure it and a fileinfo.json file exist. cleanFiles empties the folder before a new
 * cut, getWordFullPath and getHtmlFullPath name the .docx files and their matching .html files,
 * and getImageFiles lists an exported image folder. refreshJson rewrites fileinfo.json as an index
 * of the .docx and .html files present.
 */
using norsatra.testmaker.question.import.config;
using norsatra.testmaker.question.import.utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace norsatra.testmaker.question.import.cutting
{
    class CuttingFileInfo
    {
        /// <summary>
        /// Default base under the system temp path. The constructor combines it with
        /// env.tempFileDirectory, so an absolute directory there replaces it entirely, while a
        /// relative one is nested under it.
        /// </summary>
        string target = Path.Combine(System.IO.Path.GetTempPath(), "testmaker_questions_import");
        string fileinfoPath = string.Empty;
        public string wholeWordFileName = "wholeWord.docx";
        public string questionTextWordFileName = "questionText.docx";
        public string answerWordFileName = "answer.docx";
        public string explanationsWordFileName = "explanations.docx";
        /// <summary>
        /// The one .docx that cleanFiles keeps when it clears the folder.
        /// </summary>
        public string qTemplateFile = "QImportTemplate.docx";
        public CuttingFileInfo(VSTOConfig config)
        {
            target = Path.Combine(target, config.env.tempFileDirectory);
            initFilePath();
        }
        private void initFilePath()
        {
            if (!Directory.Exists(target))
            {
                Directory.CreateDirectory(target);
            }
            fileinfoPath = Path.Combine(target, "fileinfo.json");
            if (!File.Exists(fileinfoPath))
            {
                // CreateText makes an empty file and is closed at once, so no handle stays open
                // when refreshJson later writes the file.
                File.CreateText(fileinfoPath).Close();
            }
        }
        /// <summary>
        /// Deletes every subdirectory recursively, which removes exported image folders, then every
        /// non-hidden .docx and .html file except the template. fileinfo.json and other files stay.
        /// The extension test is case-sensitive, so a .DOCX file is kept.
        /// </summary>
        public void cleanFiles()
        {
            //删除所有文件夹
            DirectoryInfo directory = new DirectoryInfo(target);
            DirectoryInfo[] directoryInfos = directory.GetDirectories();
            foreach (var subDirectory in directoryInfos)
            {
                subDirectory.Delete(true);
            }
            //删除所有临时文件
            FileInfo[] infos = directory.GetFiles("*.*")
                .Where(file => (file.Attributes & FileAttributes.Hidden) == 0 && (file.Extension == ".docx" || file.Extension == ".html") && file.Name != qTemplateFile)
                .ToArray();
            foreach (var file in infos)
            {
                File.Delete(file.FullName);
            }
        }
        /// <summary>
        /// 获取所有的图片
        /// </summary>
        public List<FileInfo> getImageFiles(string imagPath)
        {
            List<FileInfo> list = new List<FileInfo>();
            // A missing folder gives an empty list, not an exception; subfolders are not searched.
            if (Directory.Exists(imagPath))
            {
                DirectoryInfo directory = new DirectoryInfo(imagPath);
                foreach (var item in directory.GetFiles())
                {
                    list.Add(item);
                }
            }
            return list;
        }
        /// <summary>
        /// Rebuilds the index from scratch on each call, keyed by file name without extension, and
        /// each entry maps docxPath and/or htmlPath to a full path. For example, 3_q.docx and
        /// 3_q.html give one key 3_q with both paths, while 3_qa.docx gives 3_qa with only
        /// docxPath. The template is listed too, since only cleanFiles excludes it.
        /// </summary>
        public void refreshJson()
        {
            //获取所有文件
            DirectoryInfo directory = new DirectoryInfo(target);
            FileInfo[] infos = directory.GetFiles("*.*")
                .Where(file => (file.Attributes & FileAttributes.Hidden) == 0 && (file.Extension == ".docx" || file.Extension == ".html"))
                .ToArray();
            //维护结构 fileinfo.json
            Dictionary<string, object> jsonObject = new Dictionary<string, object>();
            foreach (var file in infos)
            {
                string filename = Path.GetFileNameWithoutExtension(file.Name);
                string extension = file.Extension.Replace(".", "");
                Dictionary<string, string> dic = new Dictionary<string, string>();
                if (!jsonObject.ContainsKey(filename))
                {
                    dic = new Dictionary<string, string>();
                    jsonObject.Add(filename, dic);
                }
                else
                {
                    dic = (Dictionary<string, string>)jsonObject[filename];
                }
                // A name can have at most one .docx and one .html in the folder, so Add never
                // meets a duplicate key.
                dic.Add(extension + "Path", file.FullName);
            }
            //写入json文件
            string jsonText = JsonHelper.SerializeObject(jsonObject);
            // Overwrites the whole file, UTF-8 encoded.
            File.WriteAllText(fileinfoPath, jsonText, Encoding.UTF8);
        }
        public string getHtmlFullPath(string wordFullPath)
        {
            // Only the extension changes: 3_q.docx in the folder becomes 3_q.html beside it.
            return Path.ChangeExtension(wordFullPath, ".html");
        }
        public string getWordFullPath(string wordName)
        {
            // wordName is expected to be a bare file name; Path.Combine returns wordName itself if
            // it is absolute.
            return Path.Combine(target, wordName);
        }
    }
}
