using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Windows.Forms;
using EO.WebBrowser;
using Microsoft.Office.Tools.Word;
using norsatra.testmaker.question.import;
using norsatra.testmaker.question.import.config;
using norsatra.testmaker.question.import.utils;
using norsatra.testmaker.question.import.window_action;
using Xunit;
using Word = Microsoft.Office.Interop.Word;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace tests
{
    /// <summary>
    /// The import part started on a copy of a sample paper as the host and onLoad start it. The
    /// licence refuses the task pane, so the test then does what StaticInit does and plays the page.
    /// </summary>
    public class ImportPart
    {
        public static readonly string RepositoryFolder = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ".."));
        public ThisAddIn addIn;
        public Document document;
        public VSTOConfig config;
        /// <summary>
        /// The config onLoad read.
        /// </summary>
        public VSTOConfig startConfig;
        public WebView webView = new WebView();

        public ImportPart(string sample = "paper.docx")
        {
            Word.Application application = new Word.Application();
            application.Documents.Open(CopySample(sample));
            addIn = new ThisAddIn(new ApplicationFactory()) { Application = application };
            Assert.Contains("licen", Assert.ThrowsAny<Exception>(() => addIn.onLoad()).Message);
            document = addIn.document;
            startConfig = Global.Instance.vstoConfig;
            config = (VSTOConfig)ConfigArgument("002_norsatratestmakerquestionimport", NewFolder());
            Global.Instance.vstoConfig = config;
            GenerateImage.setImagesPath(config.env.currentDirectory);
            WindowsHooksCustom.UnhookWindowsHooks();
            WindowsHooksCustom.SetWindowsHooks();
            WindowAction.Register(webView);
        }

        /// <summary>
        /// Both stems of paper.docx marked in one Global stamp.
        /// </summary>
        public static ImportPart WithTwoStems()
        {
            ImportPart part = new ImportPart();
            part.Page("WindowAction_startStamp", "{'stampType':'Global','targetType':'QuestionStem'}");
            part.ClickAround("一、计算 1 + 1 = ？/");
            part.ClickAround("二、计算 2 + 2 = ？");
            return part;
        }

        /// <summary>
        /// The task pane's control made without its constructor (the licence stays in force), then its own
        /// StaticInit run on it. Its hooks replace the part's; the shared page caller is put back after it.
        /// </summary>
        public OpertionControl StaticInit()
        {
            OpertionControl control = (OpertionControl)FormatterServices.GetUninitializedObject(typeof(OpertionControl));
            GC.SuppressFinalize(control);
            control.config = config;
            control.webView = webView;
            EoBrowserCaller caller = Global.Instance.eoBrowserCaller;
            Global.Instance.eoBrowserCaller = new EoBrowserCaller();
            WindowsHooksCustom.UnhookWindowsHooks();
            typeof(OpertionControl).GetMethod("StaticInit", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, null);
            Global.Instance.eoBrowserCaller = caller;
            return control;
        }

        /// <summary>
        /// Runs the action and closes the message box it shows; gives the box's text, null when none was shown.
        /// </summary>
        public static string DismissMessageBox(Action action)
        {
            string shown = null;
            using (Timer timer = new Timer { Interval = 200 })
            {
                timer.Tick += (sender, e) =>
                {
                    foreach (Form box in Application.OpenForms.Cast<Form>().ToList())
                    {
                        shown = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
                        box.Close();
                    }
                };
                timer.Start();
                action();
            }
            return shown;
        }

        public string Text => document.Range().Text;

        public string[] Badges => document.Range().InlineShapes.Cast<Word.InlineShape>().Select(shape => shape.AlternativeText).ToArray();

        public void Page(string function, string json) => webView.InvokeJSExtensionFunction(function, json.Replace('\'', '"'));

        /// <summary>
        /// A start click before the text and an end click after it.
        /// </summary>
        public void ClickAround(string text)
        {
            document.Click(Text.IndexOf(text));
            document.Click(Text.IndexOf(text) + text.Length);
        }

        /// <summary>
        /// Starts a program of bin/ under Mono, each argument quoted.
        /// </summary>
        public static Process StartInMono(string program, params string[] arguments) => Process.Start(new ProcessStartInfo("mono",
            string.Join(" ", new[] { Path.Combine(RepositoryFolder, "bin", program) }.Concat(arguments).Select(argument => "\"" + argument.Replace("\"", "\\\"") + "\""))) { UseShellExecute = false });

        public static string NewFolder() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "tests_" + Guid.NewGuid().ToString("N"))).FullName;

        public static string CopySample(string sample)
        {
            string copy = Path.Combine(NewFolder(), sample);
            File.Copy(Path.Combine(RepositoryFolder, "stubs", "WordHost", "samples", sample), copy);
            return copy;
        }

        /// <summary>
        /// The last command-line argument a host gets: '/' then the config JSON for this machine.
        /// </summary>
        public static string ConfigArgument(string part, string workFolder) => "/" + JsonHelper.SerializeObject(new
        {
            username = "teacher",
            password = "teacher123",
            userId = 1,
            qbankId = 7,
            cookies = "",
            eduSys = new { code = 31, name = "普通初中" },
            subject = new { code = 13, name = "语文" },
            grade = new { code = 14, name = "三年级" },
            env = new { domain = ".localhost:8090", currentDirectory = Path.Combine(RepositoryFolder, part), tempFileDirectory = workFolder, webViewUrl = "about:blank" }
        });
    }
}
