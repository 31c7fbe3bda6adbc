/*
 * Exercises the question-import add-in end to end: startup, selection and close handling, logging
 * in, marking and importing questions, the HTTP bridge used by the embedded page, and helpers for
 * Aspose.Words extraction, hyperlink fields, config parsing and file grouping. Each fact builds
 * its own ImportPart, often with the two stems that WithTwoStems marks, and drives it through
 * document clicks or page actions. It then checks the document, the add-in's question tree, or the
 * files left in the configured temp folder. The two private helpers at the end load a .docx
 * through Aspose and reduce extracted nodes to their text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using Aspose.Words;
using Aspose.Words.Fields;
using EO.WebBrowser;
using norsatra.testmaker.question.import;
using norsatra.testmaker.question.import.auth;
using norsatra.testmaker.question.import.config;
using norsatra.testmaker.question.import.cutting;
using norsatra.testmaker.question.import.question;
using norsatra.testmaker.question.import.utils;
using Newtonsoft.Json;
using Xunit;

namespace tests
{
    /// <summary>
    /// Joining the Server collection shares the one server process with these facts, and xUnit runs
    /// facts of one collection one after another rather than in parallel.
    /// </summary>
    [Collection(nameof(Server))]
    public class ImportTests
    {
        [Fact]
        public void StartReadsTheConfigAndStopsAtTheRefusedLicence()
        {
            // A bare ImportPart starts the add-in with nothing marked, so these checks see only
            // what startup loaded: the test user, the active document bound as the add-in's
            // document, an empty question tree and a task pane that was never created.
            ImportPart part = new ImportPart();

            // The test host's last argument is no config, so onLoad took the test data.
            Assert.Equal("13800000000", part.startConfig.username);
            Assert.Same(part.addIn.Application.ActiveDocument, part.addIn.document);
            Assert.Empty(part.addIn.root.children);
            Assert.Null(part.addIn.taskPane);
        }

        [Fact]
        public void SelectingABadgeShowsTheWarningAndCollapsesTheSelection()
        {
            ImportPart part = ImportPart.WithTwoStems();
            part.StaticInit();
            // The start badge sits one character before the heading, so the three-character
            // selection from it covers the badge and the first two heading characters, e.g. a
            // heading at 10 gives the selection 9..12.
            int badge = part.Text.IndexOf("一、计算") - 1;

            // DismissMessageBox runs the click and returns the text of the box it closes; the
            // refused selection must then be collapsed to its start.
            Assert.Equal("选中区域包含特殊标记", ImportPart.DismissMessageBox(() => part.document.Click(badge, badge + 3)));
            Assert.Equal(new[] { badge, badge }, new[] { part.addIn.Application.Selection.Start, part.addIn.Application.Selection.End });
        }

        [Fact]
        public void ClosingTheDocumentClosesItWithoutSaving()
        {
            ImportPart part = new ImportPart();
            part.StaticInit();
            // The bytes are read before the edit so the comparison after closing shows that the
            // inserted "改动" never reached the file.
            byte[] file = File.ReadAllBytes(part.document.FullName);
            part.document.Range(0, 0).InsertBefore("改动");

            // Even when asked to save changes, the close must leave no document open and the file
            // byte-identical.
            part.document.Close(Microsoft.Office.Interop.Word.WdSaveOptions.wdSaveChanges);
            Assert.Equal(0, part.addIn.Application.Documents.Count);
            Assert.Equal(file, File.ReadAllBytes(part.document.FullName));
        }

        [Fact]
        public void SettingsLogInKeepsTheSessionAndShowsTheRefusal()
        {
            // The part is built only so that Global.Instance.vstoConfig is loaded before Settings
            // uses it.
            new ImportPart();
            VSTOConfig config = Global.Instance.vstoConfig;
            Settings settings = new Settings();

            Assert.Equal("登录成功", settings.login("teacher", "teacher123"));
            Assert.StartsWith("SESSION=", config.cookies);
            string session = config.cookies;
            // A refused login must leave the previous SESSION cookie in place rather than clearing
            // it.
            Assert.NotEqual("登录成功", settings.login("teacher", "wrong"));
            Assert.Equal(session, config.cookies);
            // Credentials that contain an apostrophe must still log in.
            Assert.Equal("登录成功", settings.login("o'neil", "o'neil123"));
            // Nothing listens on port 1, so the empty-name message proves the name is checked
            // before any request is sent.
            config.env.rzPTContext = "http://rz-pt.localhost:1/rz-pt/login";
            Assert.Equal("请输入用户名", settings.login("", "teacher123"));
        }

        [Fact]
        public void ImportCutsUploadsAndPostsTheMarkedQuestions()
        {
            ImportPart part = ImportPart.WithTwoStems();
            // Page calls a page action with single-quoted JSON; a global answer stamp marks the
            // first question that lacks an answer, and ClickAround places the start and end badges
            // around the given text.
            part.Page("WindowAction_startStamp", "{'stampType':'Global','targetType':'Answer'}");
            part.ClickAround("答案：2");
            part.Page("WindowAction_startStamp", "{'stampType':'Global','targetType':'Explanations'}");
            part.ClickAround("解析：一加一等于二。");

            // On failure result.data carries the reason, which the next assertion shows as its
            // message.
            CallerResult result = new TestPaperController().import();

            Assert.True(result.success, result.data);
            Assert.Equal("2 questions", result.data);
            string folder = part.config.env.tempFileDirectory;
            // Files are named by question name plus a suffix: _q for the stem, _a the answer, _e
            // the explanations, _qa the whole question; the second question has only a stem, so it
            // gets just _q and _qa. Ordinal sorting fixes the order.
            Assert.Equal(new[] { "一_a", "一_e", "一_q", "一_qa", "二_q", "二_qa" },
                Directory.GetFiles(folder, "*.docx").Select(Path.GetFileNameWithoutExtension).OrderBy(name => name, StringComparer.Ordinal));
            Document stem = Load(Path.Combine(folder, "一_q.docx"));
            // In the cut stem the only shape left is the one with alternative text "figure", so
            // the badge pictures are stripped.
            Assert.Equal(new[] { "figure" }, stem.GetChildNodes(NodeType.Shape, true).Cast<Aspose.Words.Drawing.Shape>().Select(shape => shape.AlternativeText));
            Assert.Contains("一、计算 1 + 1 = ？", stem.Range.Text);
            string html = File.ReadAllText(Path.Combine(folder, "一_q.html"));
            // The first img src in the exported HTML is taken.
            string src = html.Split(new[] { "<img src=\"" }, StringSplitOptions.None)[1].Split('"')[0];
            Assert.StartsWith(part.config.env.fileDownloadUrl, src);
            // The single file in the 一_q folder is the image saved next to the HTML; downloading
            // the src must return the same bytes, which shows the image was uploaded and its URL
            // rewritten to the download address.
            Assert.Equal(Convert.ToBase64String(File.ReadAllBytes(Directory.GetFiles(Path.Combine(folder, "一_q")).Single())),
                Convert.ToBase64String(new HttpClient().GetByteArrayAsync(src).Result));

            Document whole = Load(Path.Combine(folder, "一_qa.docx"));
            // The whole-question copy is read-only except for an editable range that opens the
            // paragraph after each marker paragraph.
            Assert.Equal(ProtectionType.ReadOnly, whole.ProtectionType);
            Paragraph[] paragraphs = whole.FirstSection.Body.Paragraphs.Cast<Paragraph>().ToArray();
            foreach (string marker in new[] { "【题干】\r", "【答案】\r", "【解析】\r" })
            {
                Paragraph next = paragraphs[Array.FindIndex(paragraphs, paragraph => paragraph.GetText() == marker) + 1];
                Assert.IsType<EditableRangeStart>(next.FirstChild);
            }
            Assert.Contains("答案：2", whole.Range.Text);

            PaperQuestion first = part.addIn.root.children[0];
            // Each uploaded part records its URL on the question tree; the second question has no
            // answer, so its answer URL stays null.
            Assert.All(new[] { first.htmlDocUrl, first.answer.htmlDocUrl, first.explanations.htmlDocUrl, first.wholeDocUrl, part.addIn.root.children[1].wholeDocUrl }, url => Assert.False(string.IsNullOrEmpty(url)));
            Assert.Null(part.addIn.root.children[1].answer.htmlDocUrl);
        }

        [Fact]
        public void ImportWithNothingMarkedGivesTheReason()
        {
            new ImportPart();

            // With nothing marked, import fails and still gives a non-empty reason.
            CallerResult result = new TestPaperController().import();

            Assert.False(result.success);
            Assert.False(string.IsNullOrEmpty(result.data));
        }

        [Fact]
        public void PageHttpBridgeReachesTheServers()
        {
            ImportPart part = new ImportPart();
            WebView webView = new WebView();
            // Registering binds the EoBrowserCaller_* extension functions to this WebView; each
            // takes a callback name and JSON arguments and queues "window.<callback>(<CallerResult
            // JSON>)".
            new EoBrowserCaller().Register(webView);
            string uploaded = File.ReadAllText(Path.Combine(ImportPart.RepositoryFolder, "stubs", "server", "users.json"));
            // users.json is uploaded first so the HTTP GET below has a known file to fetch through
            // the download URL.
            string answer = UploadFile.Instance.uploadMultipart(part.config.env.uploadFileUrl, Path.Combine(ImportPart.RepositoryFolder, "stubs", "server", "users.json"));
            string url = part.config.env.fileDownloadUrl + JsonHelper.DeserializeAnonymousType(answer, new { url = "" }).url;

            webView.InvokeJSExtensionFunction("EoBrowserCaller_callHttpGet", "onFile", JsonHelper.SerializeObject(new { url }));
            webView.InvokeJSExtensionFunction("EoBrowserCaller_callHttpPost", "onLogin",
                JsonHelper.SerializeObject(new { url = part.config.env.rzPTContext, data = "{'username':'teacher','password':'teacher123'}" }));

            Assert.Equal("window.onFile(" + new CallerResult(true, uploaded).ToJson() + ")", webView.QueuedScripts[0]);
            // The login response is itself JSON carrying the SESSION cookie, and it is embedded as
            // a string in data, hence the doubly escaped quotes.
            Assert.StartsWith("window.onLogin({\"success\":true,\"data\":\"{\\\"success\\\":true,\\\"data\\\":\\\"SESSION=", webView.QueuedScripts[1]);
        }

        [Fact]
        public void ExtractContentAcrossParagraphsAndInsideOne()
        {
            // The document has three paragraphs, abc, def and ghi. "across" starts after abc and
            // ends before ghi; "inside" wraps the whole of def.
            Document document = new Document(new MemoryStream(Encoding.UTF8.GetBytes("abc\rdef\rghi\r")), new LoadOptions());
            Paragraph[] paragraphs = document.FirstSection.Body.Paragraphs.Cast<Paragraph>().ToArray();
            DocumentBuilder builder = new DocumentBuilder(document);
            Node start = paragraphs[0].AppendChild(builder.StartBookmark("across"));
            Node end = paragraphs[2].InsertBefore(builder.EndBookmark("across"), paragraphs[2].FirstChild);
            Node insideStart = paragraphs[1].InsertBefore(builder.StartBookmark("inside"), paragraphs[1].FirstChild);
            Node insideEnd = paragraphs[1].AppendChild(builder.EndBookmark("inside"));

            // Without inclusion, the boundary paragraphs come back with the content outside the
            // bookmark dropped, leaving only their paragraph marks, while the middle paragraph is
            // kept whole.
            Assert.Equal(new[] { "\r", "def\r", "\r" }, Texts(AsposeWordsUtil.ExtractContent(start, end, false)));
            ArrayList inside = AsposeWordsUtil.ExtractContent(insideStart, insideEnd, false);
            Assert.Equal(new[] { "def\r" }, Texts(inside));
            // Extracting within one paragraph without inclusion keeps only the run; with inclusion
            // the two bookmark nodes come along, giving three children.
            Assert.Equal(1, ((Paragraph)inside[0]).ChildNodes.Count);
            Assert.Equal(3, ((Paragraph)AsposeWordsUtil.ExtractContent(insideStart, insideEnd, true)[0]).ChildNodes.Count);
            // The source paragraph still holds its start, run and end, so extraction leaves the
            // document unchanged.
            Assert.Equal(3, paragraphs[1].ChildNodes.Count);
        }

        [Fact]
        public void HyperlinksBecomePlainText()
        {
            Document document = Load(Path.Combine(ImportPart.RepositoryFolder, "tests", "hyperlink.docx"));
            Assert.Equal(FieldType.FieldHyperlink, document.Range.Fields.Cast<Field>().Single().Type);

            // After conversion no fields remain, but the link's display text stays in the
            // document.
            FieldsHelper.convertFieldsToStaticText(document, FieldType.FieldHyperlink);

            Assert.Equal(0, document.Range.Fields.Count);
            Assert.Contains("link text", document.Range.Text);
        }

        [Fact]
        public void ConfigCastRebuildsTheUrlsFromTheDomain()
        {
            // ConfigArgument builds the config JSON for a product folder and a working folder; the
            // Replace injects an explicit uploadFileUrl, which the cast ignores, rebuilding every
            // URL from the domain instead.
            VSTOConfig config = (VSTOConfig)ImportPart.ConfigArgument("002_norsatratestmakerquestionimport", "work").Replace("about:blank\"", "about:blank\",\"uploadFileUrl\":\"http://elsewhere/\"");

            Assert.Equal("http://tutor-testworkshop.localhost:8090/tutor-testworkshop/file/upload", config.env.uploadFileUrl);
            Assert.Equal("http://rz-pt.localhost:8090/rz-pt/login", config.env.rzPTContext);
            Assert.Equal("http://tutor-testworkshop.localhost:8090/tutor-testworkshop/file/download?file=", config.env.fileDownloadUrl);
            Assert.Equal("普通初中", config.eduSys.name);
            // Malformed JSON and the empty string both cast to null rather than throwing.
            Assert.Null((VSTOConfig)"/{not json");
            Assert.Null((VSTOConfig)"");
        }

        [Fact]
        public void FileInfoGroupsTheFilesOfOneName()
        {
            string folder = ImportPart.NewFolder();
            foreach (string name in new[] { "一_q.docx", "一_q.html", "一_qa.docx", "notes.txt" })
            {
                File.WriteAllText(Path.Combine(folder, name), "");
            }

            // refreshJson groups the folder's files by name without extension and writes
            // fileinfo.json; notes.txt is left out, and 一_qa, having only a .docx, gets only
            // docxPath.
            new CuttingFileInfo((VSTOConfig)ImportPart.ConfigArgument("002_norsatratestmakerquestionimport", folder)).refreshJson();

            Dictionary<string, Dictionary<string, string>> files = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(File.ReadAllText(Path.Combine(folder, "fileinfo.json")));
            Assert.Equal(new[] { "一_q", "一_qa" }, files.Keys.OrderBy(name => name, StringComparer.Ordinal));
            Assert.Equal(Path.Combine(folder, "一_q.html"), files["一_q"]["htmlPath"]);
            Assert.Equal(Path.Combine(folder, "一_q.docx"), files["一_q"]["docxPath"]);
            Assert.Equal(new[] { "docxPath" }, files["一_qa"].Keys);
        }

        private static Document Load(string path) => new Document(File.OpenRead(path), new LoadOptions());

        private static string[] Texts(ArrayList nodes) => nodes.Cast<Node>().Select(node => node.GetText()).ToArray();
    }
}
