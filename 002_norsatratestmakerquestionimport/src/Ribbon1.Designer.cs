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
            this.tab1 = this.Factory.CreateRibbonTab();
            this.group1 = this.Factory.CreateRibbonGroup();
            this.buttonImportTestPaper = this.Factory.CreateRibbonButton();
            this.button1 = this.Factory.CreateRibbonButton();
            // 
            // tab1
            // 
            this.tab1.Groups.Add(this.group1);
            this.tab1.Label = "题库";
            this.tab1.Name = "tab1";
            // 
            // group1
            // 
            this.group1.Items.Add(this.buttonImportTestPaper);
            this.group1.Items.Add(this.button1);
            this.group1.Label = "试卷";
            this.group1.Name = "group1";
            // 
            // buttonImportTestPaper
            // 
            this.buttonImportTestPaper.Label = "导入试卷";
            this.buttonImportTestPaper.Name = "buttonImportTestPaper";
            this.buttonImportTestPaper.Click += new RibbonControlEventHandler(this.buttonImportTestPaper_Click);
            // 
            // button1
            // 
            this.button1.Label = "设置";
            this.button1.Name = "button1";
            this.button1.Click += new RibbonControlEventHandler(this.button1_Click);
            // 
            // Ribbon1
            // 
            this.Tabs.Add(this.tab1);
            this.Load += new RibbonUIEventHandler(this.Ribbon1_Load);
        }

        #endregion

        internal RibbonTab tab1;
        internal RibbonGroup group1;
        internal RibbonButton buttonImportTestPaper;
        internal RibbonButton button1;
    }
}
