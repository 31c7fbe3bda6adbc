/*
 * Hosts an embedded EO.WebBrowser page inside a Word add-in pane and guards the open Word
 * document. The constructor registers the Aspose.Words and EO.WebBrowser licenses and builds the
 * web control. It then reads the Word application, document and question tree from
 * Globals.ThisAddIn, hooks the document's SelectionChange and BeforeClose events, installs window
 * hooks, registers the web view with the browser caller and the window-action bridge, and loads
 * the configured page. A selection that would cover a question start or end marker image is
 * collapsed. Closing the document discards its changes and quits Word once no documents remain.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Aspose.Words;
using EO.WebBrowser;
using norsatra.testmaker.question.import.config;
using norsatra.testmaker.question.import.utils;
using Aspose.Words.Saving;
using Aspose.Words.Drawing;
using Microsoft.Office.Interop.Word;
using Microsoft.Office.Tools.Word;
using norsatra.testmaker.question.import.question;
using norsatra.testmaker.question.import.cutting;
using norsatra.testmaker.question.import.window_action;
using static norsatra.testmaker.question.import.utils.FieldsHelper;
using Document = Aspose.Words.Document;

namespace norsatra.testmaker.question.import
{
    /// <summary>
    /// 编辑文档
    /// </summary>
    public partial class OpertionControl : UserControl
    {
        /// <summary>
        /// 运行时本身Word。非打开时word。
        /// </summary>
        public Microsoft.Office.Interop.Word.Application application;
        /// <summary>
        /// 之前打开的Word文档。office com api
        /// </summary>
        public Microsoft.Office.Tools.Word.Document document;
        /// <summary>
        /// 打开word文档
        /// </summary>
        public Aspose.Words.Document asposeDocument;
        public Aspose.Words.DocumentBuilder documentBuilder;//文档文件构造者

        //根节点
        public PaperQuestion root = null;
        /// <summary>
        /// Supplied by the constructor; StaticInit reads its env for the image folder and the page
        /// URL.
        /// </summary>
        public VSTOConfig config = null;
        /// <summary>
        /// winform 控件
        /// </summary>
        public EO.WebBrowser.WinForm.WebControl webControl;

        /// <summary>
        /// Created in InitializeComponent and attached to webControl; StaticInit registers it and
        /// sets its Url, so it must exist before StaticInit runs.
        /// </summary>
        public EO.WebBrowser.WebView webView;
        /// <summary>
        /// 区分KeyDown 和 复制过程中selectionChange 事件
        /// </summary>
        public bool selectionByEvent = false;

        /// <summary>
        /// Designer container released in Dispose; it stays null here because InitializeComponent
        /// adds nothing to it.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Order matters: both licenses are set before any Aspose or EO object is used,
        /// InitializeComponent creates webView, and StaticInit then needs that webView to register
        /// it and load the page.
        /// </summary>
        public OpertionControl(VSTOConfig config)
        {
            this.config = config;
            //License 安装
            EOWebBrowserLicense();
            AsposeLicense();
            //初始化组件
            InitializeComponent();
            //静态类初始化
            StaticInit();
        }

        /// <summary>
        /// 为了【禁止粘贴的时候，粘贴试题标记在文档中间，导致混乱。】和【禁止按退格删除所有系统】。
        /// </summary>
        private void ThisDocument_SelectionChange(object sender, SelectionEventArgs _event)
        {
            //如果复制改变区域范围的时候selection不能进行改变。
            if (selectionByEvent)
            {
                // A selection change raised by the copy code is let through once; clearing the
                // flag makes the next change be checked again.
                selectionByEvent = false;
            }
            else
            {
                bool hasQuestionStartEndPng = false;
                Microsoft.Office.Interop.Word.Selection selection = _event.Selection;
                // Only inline shapes in the new selection are scanned. Alt text such as
                // stem_start_3.png or answer_end_1.2.png matches, because the pattern needs one or
                // more digit groups, each ending in a dot, before png.
                foreach (Microsoft.Office.Interop.Word.InlineShape shape in selection.InlineShapes)
                {
                    if (shape.AlternativeText != null && Regex.IsMatch(shape.AlternativeText, "(stem|answer|explanations)_(start|end)_(\\d+\\.)+png"))
                    {
                        hasQuestionStartEndPng = true;
                        break;
                    }
                }
                if (hasQuestionStartEndPng)
                {
                    // Collapse with a missing argument uses Word's default direction, the start of
                    // the range, so the selection shrinks to an insertion point and no longer
                    // covers the marker.
                    MessageBox.Show("选中区域包含特殊标记");
                    //还是选中不能包括的区域，选择第一个作为选定区
                    object missing = System.Reflection.Missing.Value;
                    //选择一个结果的第一个字符
                    selection.Collapse(ref missing);
                }
            }
        }

        /// <summary>
        /// 取得 Word、文档和试题树，连接文档事件、鼠标钩子和页面接口，打开页面
        /// </summary>
        private void StaticInit()
        {
            // The Word objects and the question tree come from the add-in's Globals, so document
            // must already be set there or subscribing below throws.
            this.application = Globals.ThisAddIn.Application;
            this.document = Globals.ThisAddIn.document;
            this.root = Globals.ThisAddIn.root;
            this.document.SelectionChange += new SelectionEventHandler(ThisDocument_SelectionChange);
            this.document.BeforeClose += new CancelEventHandler(ThisDocument_BeforeClose);
            GenerateImage.setImagesPath(config.env.currentDirectory);
            WindowsHooksCustom.SetWindowsHooks();
            Global.Instance.eoBrowserCaller.Register(webView);
            WindowAction.Register(webView);
            // The Url is set last, so the page loads only after both bridges above have registered
            // the view.
            webView.Url = config.env.webViewUrl;
        }

        private void ThisDocument_BeforeClose(object sender, CancelEventArgs _event)
        {
            // The close is never cancelled. The document is closed here with wdDoNotSaveChanges,
            // so unsaved edits are dropped without a prompt.
            _event.Cancel = false;
            object saveOption = Microsoft.Office.Interop.Word.WdSaveOptions.wdDoNotSaveChanges;
            object missing = System.Reflection.Missing.Value;
            //关闭文档
            this.document.Close(ref saveOption, ref missing, ref missing);
            // Word is quit only when this was the last open document; other documents keep it
            // running.
            if (this.application.Documents.Count == 0)
            {
                //关闭Word程序
                this.application.Quit();
            }
        }

        private static void AsposeLicense()
        {
            // The license XML is held in a string, turned into bytes with the system default code
            // page, and read by Aspose.Words from a memory stream, which is closed after
            // SetLicense.
            string xmlString = "<License>  <Data>    <LicensedTo>Example Licensee Ltd</LicensedTo>    <EmailTo>licensee@mail.example</EmailTo>    <LicenseType>Developer OEM</LicenseType>    <LicenseNote>Limited to 1 developer, unlimited physical locations</LicenseNote>    <OrderID>YOUR_ORDER_ID</OrderID>    <UserID>YOUR_USER_ID</UserID>    <OEM>This is a redistributable license</OEM>    <Products>      <Product>Aspose.Words for .NET</Product>    </Products>    <EditionType>Enterprise</EditionType>    <SerialNumber>YOUR_SERIAL_NUMBER</SerialNumber>    <SubscriptionExpiry>20190710</SubscriptionExpiry>    <LicenseVersion>3.0</LicenseVersion>    <LicenseInstructions>http://www.aspose.com/corporate/purchase/license-instructions.aspx</LicenseInstructions>  </Data>  <Signature>YOUR_LICENSE_SIGNATURE</Signature></License>";
            Byte[] byteArray = System.Text.Encoding.Default.GetBytes(xmlString);
            MemoryStream stream = new MemoryStream(byteArray);
            Aspose.Words.License license = new Aspose.Words.License();
            license.SetLicense(stream);
            stream.Close();
        }

        private static void EOWebBrowserLicense()
        {
            // Registers the EO.WebBrowser runtime key; the constructor calls this before
            // InitializeComponent creates the WebView.
            Runtime.AddLicense("YOUR_EO_WEBBROWSER_LICENSE_KEY");
        }

        /// <summary>
        /// 关闭窗体时候需要调用
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Standard dispose pattern: managed components are released only on an explicit
            // dispose, not from a finalizer.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region 组件设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要修改
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        //在代码编辑器中修改此方法的内容可能会导致出现错误。
        private void InitializeComponent()
        {
            this.webControl = new EO.WebBrowser.WinForm.WebControl();
            this.webView = new EO.WebBrowser.WebView();
            this.SuspendLayout();
            // 
            // webControl
            // 
            this.webControl.BackColor = System.Drawing.Color.White;
            this.webControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.webControl.Location = new System.Drawing.Point(0, 0);
            this.webControl.Name = "webControl";
            this.webControl.Size = new System.Drawing.Size(971, 502);
            this.webControl.TabIndex = 0;
            this.webControl.Text = "webControl";
            this.webControl.WebView = this.webView;
            // 
            // OpertionControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.webControl);
            this.Name = "OpertionControl";
            this.Size = new System.Drawing.Size(971, 502);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
