/*
 * Word add-in that reads its config at startup, puts the question template into the working folder
 * if it is not there yet, and then cuts questions out of every document as Word is about to close
 * it. The constructor calls InternalStartup, which wires Startup; config is assigned only in
 * ThisAddIn_Startup and is read by the close handler.
 */
using System;
using System.IO;
using System.Linq;
using norsatra.testmaker.question.config;
using norsatra.testmaker.question.cutting;
using Word = Microsoft.Office.Interop.Word;

namespace norsatra.testmaker.question
{
    public partial class ThisAddIn
    {
        public VSTOConfig config;

        /// <summary>
        /// 读取配置（宿主进程的最后一个命令行参数，没有时用测试数据），工作目录中没有试题模板时复制一份，
        /// 关闭文档时剪切试题
        /// </summary>
        private void ThisAddIn_Startup(object sender, System.EventArgs e)
        {
            // The command-line string becomes a VSTOConfig through a conversion declared on
            // VSTOConfig; test data is used only when that conversion yields null.
            config = (VSTOConfig)Environment.GetCommandLineArgs().Last() ?? new VSTOConfig().testDataInit();
            CuttingFileInfo cuttingFileInfo = new CuttingFileInfo(config);
            string templateFile = cuttingFileInfo.getWordFullPath(cuttingFileInfo.qTemplateFile);
            if (!File.Exists(templateFile))
            {
                File.Copy(Path.Combine(config.env.currentDirectory, "vsto", "template", cuttingFileInfo.qTemplateFile), templateFile);
            }
            this.Application.DocumentBeforeClose += new Word.ApplicationEvents4_DocumentBeforeCloseEventHandler(Application_DocumentBeforeClose);
        }

        private void Application_DocumentBeforeClose(Word.Document Doc, ref bool Cancel)
        {
            // Cancel is never set here, so this handler never stops the close.
            new CuttingWordDocument(config).cuttingWord(Globals.Factory.GetVstoObject(Doc));
        }

        #region VSTO 生成的代码

        private void InternalStartup()
        {
            this.Startup += new System.EventHandler(ThisAddIn_Startup);
        }

        #endregion
    }
}
