/*
 * Tests the question-editing add-in: started inside a separate WordHost process it copies the
 * template into its working folder, and closing a question document cuts it into per-part .docx
 * and .html files plus fileinfo.json. Other facts check that only whole marker paragraphs with
 * real content become parts and that cleaning the folder keeps the template. Config builds a
 * config for a given folder, and Bin resolves a file under the repository's bin folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Aspose.Words;
using Microsoft.Office.Tools;
using Newtonsoft.Json;
using norsatra.testmaker.question.config;
using norsatra.testmaker.question.cutting;
using Xunit;
using Word = Microsoft.Office.Interop.Word;

namespace tests
{
    [Collection(nameof(Server))]
    public class QuestionPartTests
    {
        private static readonly string Template = Path.Combine(ImportPart.RepositoryFolder, "001_norsatratestmakerquestion", "vsto", "template", "QTemplate.docx");

        [Fact]
        public void StartsInWordHostAndCopiesTheTemplateIntoTheWorkingFolder()
        {
            string folder = ImportPart.NewFolder();
            // The host gets the add-in assembly, a copy of the sample question and a config naming
            // the new folder as its working folder.
            Process host = ImportPart.StartInMono("WordHost.exe", Bin("norsatratestmakerquestion.dll"), ImportPart.CopySample("question.docx"), ImportPart.ConfigArgument("001_norsatratestmakerquestion", folder));
            string copy = Path.Combine(folder, "QTemplate.docx");
            // Polling waits up to 150 × 200 ms, 30 seconds, for the copy; the extra half second
            // gives the host time to finish writing it before the process is killed.
            for (int i = 0; i < 150 && !File.Exists(copy); i++)
            {
                Thread.Sleep(200);
            }
            Thread.Sleep(500);
            host.Kill();

            Assert.Equal(File.ReadAllBytes(Template), File.ReadAllBytes(copy));
        }

        [Fact]
        public void ClosingTheQuestionCutsItsParts()
        {
            // The test host's last argument is no config, so the part takes the test data, whose
            // template folder is a Windows path: the template is put in its working folder first.
            CuttingFileInfo fileInfo = new CuttingFileInfo(new VSTOConfig().testDataInit());
            string folder = Path.GetDirectoryName(fileInfo.getWordFullPath(fileInfo.qTemplateFile));
            // The working folder is emptied and the template copied in, so the file list asserted
            // below holds only what the cutting produced.
            Array.ForEach(Directory.GetFiles(folder), File.Delete);
            File.Copy(Template, fileInfo.getWordFullPath(fileInfo.qTemplateFile));
            string question = ImportPart.CopySample("question.docx");
            Word.Application application = new Word.Application();
            Word.Document document = application.Documents.Open(question);
            // The add-in is started on the already opened document, so the close below triggers
            // the cutting.
            AddInBase.Start(typeof(norsatra.testmaker.question.ThisAddIn).Assembly, application);

            document.Close();

            Assert.Equal(new[] { "QTemplate.docx", "answer.docx", "answer.html", "fileinfo.json", "questionText.docx", "questionText.html", "wholeWord.docx" },
                Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(name => name, StringComparer.Ordinal));
            Assert.Contains("<p>计算 1 + 1 = ？</p>", File.ReadAllText(Path.Combine(folder, "questionText.html")));
            Assert.Contains("<p>2</p>", File.ReadAllText(Path.Combine(folder, "answer.html")));
            Assert.Contains("计算 1 + 1 = ？", new Document(File.OpenRead(Path.Combine(folder, "questionText.docx")), new LoadOptions()).Range.Text);
            // The whole-question copy must be byte-identical to the template.
            Assert.Equal(File.ReadAllBytes(Template), File.ReadAllBytes(Path.Combine(folder, "wholeWord.docx")));
            Dictionary<string, Dictionary<string, string>> files = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(File.ReadAllText(Path.Combine(folder, "fileinfo.json")));
            Assert.Equal(new[] { "QTemplate", "answer", "questionText", "wholeWord" }, files.Keys.OrderBy(name => name, StringComparer.Ordinal));
            // Saved, with two spaces in the empty paragraph that followed 【解析】 outside any editable region.
            Assert.EndsWith("【解析】\r  \r", new Word.Application().Documents.Open(question).Range().Text);
        }

        [Fact]
        public void OnlyWholeMarkerParagraphsWithRealContentMakeParts()
        {
            // The stem holds only placeholder text, the answer only a space and a tab, so neither
            // makes a part; "【题干】 不是标记" is not a whole marker paragraph and falls inside the
            // explanations.
            Document document = new Document(new MemoryStream(Encoding.UTF8.GetBytes("【题干】\r请在这里输入题干\r【答案】\r \t\r【解析】\r正文\r【题干】 不是标记\r")), new LoadOptions());

            Dictionary<string, Bookmark> parts = new CuttingWordDocument(Config(ImportPart.NewFolder())).identificationArea(document);

            Assert.Equal(new[] { "explanations.docx" }, parts.Keys);
            Assert.StartsWith("\r正文\r【题干】 不是标记\r", parts["explanations.docx"].Text);
        }

        [Fact]
        public void CleanFilesKeepsTheTemplate()
        {
            string folder = ImportPart.NewFolder();
            foreach (string name in new[] { "QTemplate.docx", "answer.docx", "answer.html", "notes.txt" })
            {
                File.WriteAllText(Path.Combine(folder, name), "");
            }

            // Cleaning deletes the cut parts but keeps the template and unrelated files, and
            // writes a fresh fileinfo.json.
            new CuttingFileInfo(Config(folder)).cleanFiles();

            Assert.Equal(new[] { "QTemplate.docx", "fileinfo.json", "notes.txt" }, Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(name => name, StringComparer.Ordinal));
        }

        private static VSTOConfig Config(string folder) => (VSTOConfig)ImportPart.ConfigArgument("001_norsatratestmakerquestion", folder);

        private static string Bin(string file) => Path.Combine(ImportPart.RepositoryFolder, "bin", file);
    }
}
