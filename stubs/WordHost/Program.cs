// Stand-in for Word's own program: opens one document, starts one add-in on it and shows one window
// (ribbon buttons on top, the document's text, task panes at the side).
// Usage: WordHost.exe ADDIN.dll DOCUMENT.docx [/CONFIG-JSON]; the add-in reads the config itself.
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Office.Tools;
using Microsoft.Office.Tools.Ribbon;
using Word = Microsoft.Office.Interop.Word;
using Tools = Microsoft.Office.Tools.Word;

namespace WordHost
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Word.Application application = new Word.Application();
            Tools.Document document = (Tools.Document)application.Documents.Open(Path.GetFullPath(args[1]));
            AddInBase addIn = AddInBase.Start(Assembly.LoadFrom(Path.GetFullPath(args[0])), application);

            Form form = new Form { Text = Path.GetFileName(document.FullName), Size = new Size(1200, 800) };
            // '\r' shown as '\n' keeps character indexes equal to document positions.
            RichTextBox text = new RichTextBox { ReadOnly = true, Dock = DockStyle.Fill, HideSelection = false };
            Action refresh = () =>
            {
                int caret = text.SelectionStart;
                text.Text = document.Range().Text.Replace('\r', '\n');
                text.SelectionStart = Math.Min(caret, text.TextLength);
            };
            FlowLayoutPanel ribbon = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            foreach (RibbonBase ribbonBase in addIn.Ribbons)
            {
                foreach (RibbonTab tab in ribbonBase.Tabs)
                {
                    foreach (RibbonGroup group in tab.Groups)
                    {
                        foreach (RibbonControl control in group.Items)
                        {
                            // Only buttons are shown, in one flat row; Word also shows the
                            // ribbon's other control types, its tabs and its groups.
                            if (control is RibbonButton ribbonButton)
                            {
                                Button button = new Button { Text = ribbonButton.Label, AutoSize = true };
                                button.Click += (sender, e) =>
                                {
                                    ribbonButton.PerformClick();
                                    refresh();
                                };
                                ribbon.Controls.Add(button);
                            }
                        }
                    }
                }
            }
            text.MouseUp += (sender, e) =>
            {
                document.Click(text.SelectionStart, text.SelectionStart + text.SelectionLength);
                refresh();
            };
            form.Controls.Add(text);
            form.Controls.Add(ribbon);
            form.Shown += (sender, e) =>
            {
                foreach (RibbonBase ribbonBase in addIn.Ribbons)
                {
                    ribbonBase.OnLoad();
                }
                // Every pane is added here, docked right and 300 wide, whatever its Visible,
                // DockPosition or Width; Word shows a custom task pane only while Visible is true
                // and honours its dock position and width.
                foreach (CustomTaskPane pane in addIn.CustomTaskPanes)
                {
                    pane.Control.Dock = DockStyle.Right;
                    pane.Control.Width = 300;
                    form.Controls.Add(pane.Control);
                }
                refresh();
            };
            form.FormClosed += (sender, e) =>
            {
                if (application.Documents.Count > 0)
                {
                    document.Close();
                }
            };
            refresh();
            System.Windows.Forms.Application.Run(form);
        }
    }
}
