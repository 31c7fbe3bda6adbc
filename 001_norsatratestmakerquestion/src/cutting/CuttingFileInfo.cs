/*
 * Manages the temp working folder where cut question files are kept, and keeps a `fileinfo.json`
 * index of them. The constructor resolves the folder and makes sure both the folder and the index
 * file exist. `cleanFiles` empties the folder of earlier output except the template. `refreshJson`
 * scans the folder again and rewrites the index. The path helpers give every output file a place
 * inside the same folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using norsatra.testmaker.question.import.utils;
using norsatra.testmaker.question.config;
using norsatra.testmaker.question.http;

namespace norsatra.testmaker.question.cutting
{
    class CuttingFileInfo
    {
        /// <summary>
        /// Default base under the system temp path. The constructor combines it with the configured
        /// directory, and a rooted configured path replaces this base completely, as `Path.Combine`
        /// does.
        /// </summary>
        private string target = Path.Combine(Path.GetTempPath(), "testmaker_questions");
        private string fileinfoPath = string.Empty;

        public string wholeWordFileName = "wholeWord.docx";
        public string questionTextWordFileName = "questionText.docx";
        public string answerWordFileName = "answer.docx";
        public string explanationsWordFileName = "explanations.docx";
        public string qTemplateFile = "QTemplate.docx";

        public CuttingFileInfo(VSTOConfig config)
        {
            target = Path.Combine(this.target,config.env.tempFileDirectory);
            initFilePath();
        }

        /// <summary>
        /// Creates the folder and an empty index file when they are missing, so later scans and
        /// writes do not fail on a fresh machine.
        /// </summary>
        private void initFilePath()
        {
            if (!Directory.Exists(this.target))
            {
                Directory.CreateDirectory(this.target);
            }
            this.fileinfoPath = Path.Combine(this.target, "fileinfo.json");
            if (!File.Exists(this.fileinfoPath))
            {
                File.CreateText(this.fileinfoPath).Close();
            }
        }

        /// <summary>
        /// Deletes only visible `.docx` and `.html` files at the top level of the folder. The
        /// extension match is case-sensitive, and the template file is kept so it can be copied
        /// again after cutting.
        /// </summary>
        public void cleanFiles()
        {
            var di = new DirectoryInfo(target);
            // 获取本地所有网页单文件
            var files = di.GetFiles("*.*").Where(file => ((file.Attributes & FileAttributes.Hidden) == 0)
             && (file.Extension == ".docx" || file.Extension == ".html") && file.Name != this.qTemplateFile).ToArray();
            foreach (FileSystemInfo removeFile in files)
            {
                File.Delete(removeFile.FullName);
            }
        }

        /// <summary>
        /// Groups visible `.docx` and `.html` files by their name without extension. For example,
        /// `answer.docx` and `answer.html` become `{"answer": {"docxPath": ..., "htmlPath": ...}}`.
        /// The map is written to the index as UTF-8 and also returned. The template and the
        /// whole-document copy are included too.
        /// </summary>
        public Dictionary<string, object> refreshJson()
        {
            var di = new DirectoryInfo(target);
            // 获取本地所有网页单文件
            var files = di.GetFiles("*.*").Where(file => ((file.Attributes & FileAttributes.Hidden) == 0)
             && (file.Extension == ".docx" || file.Extension == ".html")).ToArray();
            Dictionary<string, object> fileDic = new Dictionary<string, object>();
            foreach (FileInfo file in files)
            {
                string fileName = Path.GetFileNameWithoutExtension(file.Name);
                string fileType = file.Extension.Replace(".", "");

                Dictionary<string, string> values = new Dictionary<string, string>();

                if (!fileDic.ContainsKey(fileName))
                {
                    values = new Dictionary<string, string>();
                    fileDic.Add(fileName, values);
                }
                else
                {
                    values = (Dictionary<string, string>)fileDic[fileName];
                }

                // The key is the extension without its dot plus "Path", so each base name gets at
                // most one `docxPath` and one `htmlPath`.
                values.Add(fileType + "Path", file.FullName);
            }
            string fileInfoJson = JsonHelper.SerializeObject(fileDic);
            File.WriteAllText(this.fileinfoPath, fileInfoJson, Encoding.UTF8);
            return fileDic;
        }

        public string getHtmlFullPath(string wordFullPath)
        {
            return Path.ChangeExtension(wordFullPath, ".html");
        }
        
        public string getWordFullPath(string wordName)
        {
            return Path.Combine(this.target, wordName);
        }

        /// <summary>
        /// Returns the files directly inside `imagPath`, without looking into subfolders; it
        /// returns an empty list when the folder does not exist.
        /// </summary>
        public List<FileInfo> getImageFiles(string imagPath)
        {
            List<FileInfo> imageFiles = new List<FileInfo>();
            if (Directory.Exists(imagPath))
            {
                var di = new DirectoryInfo(imagPath);
                foreach (FileInfo image in di.GetFiles())
                {
                    imageFiles.Add(image);
                }

            }

            return imageFiles;
        }
    }
}
