/*
 * Builds the import add-in's shared state: the config in Global.Instance, the active Word
 * document, an empty question tree and a task pane hosting OpertionControl. QuestionElement,
 * WindowAction and TestPaperController read document and root through Globals.ThisAddIn, so they
 * stay null until onLoad has run.
 */
using System;
using System.Linq;
using Microsoft.Office.Tools;
using norsatra.testmaker.question.import.config;
using norsatra.testmaker.question.import.question;
using norsatra.testmaker.question.import.utils;

namespace norsatra.testmaker.question.import
{
    public partial class ThisAddIn
    {
        /// <summary>
        /// 当前打开的Word文档
        /// </summary>
        public Microsoft.Office.Tools.Word.Document document;
        /// <summary>
        /// 试题树的根节点
        /// </summary>
        public PaperQuestion root;
        public OpertionControl opertionControl;
        public CustomTaskPane taskPane;

        /// <summary>
        /// 读取配置（宿主进程的最后一个命令行参数，没有时用测试数据），在任务窗格中打开页面
        /// </summary>
        public void onLoad()
        {
            VSTOConfig config = (VSTOConfig)Environment.GetCommandLineArgs().Last() ?? new VSTOConfig().testDataInit();
            Global.Instance.vstoConfig = config;
            document = Globals.Factory.GetVstoObject(this.Application.ActiveDocument);
            // Root has no parent and keeps an empty fullIndexName, so its children get plain
            // indexes such as "1".
            root = new PaperQuestion(null);
            opertionControl = new OpertionControl(config);
            taskPane = this.CustomTaskPanes.Add(opertionControl, "试卷导入");
            taskPane.Visible = true;
        }
    }
}
