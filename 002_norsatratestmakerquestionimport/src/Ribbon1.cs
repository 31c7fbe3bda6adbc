/*
 * Handles the add-in's ribbon: on load it starts the add-in, one button runs a test paper import
 * through a controller and shows the outcome in a message box, and another opens the settings
 * dialog.
 */
using System;
using System.Windows.Forms;
using norsatra.testmaker.question.import.utils;
using norsatra.testmaker.question.import.auth;
using Aspose.Words;
using Newtonsoft.Json;
using Microsoft.Office.Tools.Ribbon;

namespace norsatra.testmaker.question.import
{
    public partial class Ribbon1
    {
        /// <summary>
        /// One dialog instance is kept for the ribbon's lifetime, so each click reopens the same
        /// form.
        /// </summary>
        private Settings settings = new Settings();

        private void Ribbon1_Load(object sender, RibbonUIEventArgs e)
        {
            try
            {
                Globals.ThisAddIn.onLoad();
            }
            catch (Exception err)
            {
                MessageBox.Show("由於未知的錯誤，無法啟動系統，請連絡系統管理員，錯誤訊息：" + err.ToString());
            }
        }

        private void buttonImportTestPaper_Click(object sender, RibbonControlEventArgs e)
        {
            TestPaperController controller = new TestPaperController();
            CallerResult result = controller.import();
            // On failure, the result's data carries the message to show; on success, a fixed
            // confirmation appears instead.
            if (result.success == false)
            {
                MessageBox.Show(result.data.ToString());
            }
            else
            {
                MessageBox.Show("成功匯入題庫");
            }

        }

        private void buttonSettings_Click(object sender, RibbonControlEventArgs e)
        {
            settings.ShowDialog();
        }
    }
}
