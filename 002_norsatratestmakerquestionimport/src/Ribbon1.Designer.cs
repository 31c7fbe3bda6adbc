using Microsoft.Office.Tools.Ribbon;

namespace norsatra.testmaker.question.import
{
    partial class Ribbon1 : RibbonBase
    {
        public Ribbon1() : base(Globals.Factory.GetRibbonFactory())
        {
            InitializeComponent();
        }

        #region 组件设计器生成的代码

        private void InitializeComponent()
        {
            this.tabQuestionBank = this.Factory.CreateRibbonTab();
            this.groupTestPaper = this.Factory.CreateRibbonGroup();
            this.buttonImportTestPaper = this.Factory.CreateRibbonButton();
            this.buttonSettings = this.Factory.CreateRibbonButton();
            // 
            // tabQuestionBank
            // 
            this.tabQuestionBank.Groups.Add(this.groupTestPaper);
            this.tabQuestionBank.Label = "题库";
            this.tabQuestionBank.Name = "tabQuestionBank";
            // 
            // groupTestPaper
            // 
            this.groupTestPaper.Items.Add(this.buttonImportTestPaper);
            this.groupTestPaper.Items.Add(this.buttonSettings);
            this.groupTestPaper.Label = "试卷";
            this.groupTestPaper.Name = "groupTestPaper";
            // 
            // buttonImportTestPaper
            // 
            this.buttonImportTestPaper.Label = "导入试卷";
            this.buttonImportTestPaper.Name = "buttonImportTestPaper";
            this.buttonImportTestPaper.Click += new RibbonControlEventHandler(this.buttonImportTestPaper_Click);
            // 
            // buttonSettings
            // 
            this.buttonSettings.Label = "设置";
            this.buttonSettings.Name = "buttonSettings";
            this.buttonSettings.Click += new RibbonControlEventHandler(this.buttonSettings_Click);
            // 
            // Ribbon1
            // 
            this.Tabs.Add(this.tabQuestionBank);
            this.Load += new RibbonUIEventHandler(this.Ribbon1_Load);
        }

        #endregion

        internal RibbonTab tabQuestionBank;
        internal RibbonGroup groupTestPaper;
        internal RibbonButton buttonImportTestPaper;
        internal RibbonButton buttonSettings;
    }
}
