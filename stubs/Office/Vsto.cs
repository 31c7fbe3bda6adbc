// Stand-in for the VSTO runtime: the add-in base with its task panes, the VSTO document with its
// events, and the host's part (starting an add-in, clicking into the document).
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Office.Tools.Ribbon;
using Wd = Microsoft.Office.Interop.Word;

namespace Microsoft.Office.Tools.Word
{
    public delegate void SelectionEventHandler(object sender, SelectionEventArgs e);

    public class SelectionEventArgs : EventArgs
    {
        public SelectionEventArgs(Wd.Selection selection)
        {
            Selection = selection;
        }

        public Wd.Selection Selection { get; }
    }

    public class Document : Wd.Document
    {
        internal Document(Wd.Application application, string fileName) : base(application, fileName)
        {
        }

        public event SelectionEventHandler SelectionChange;

        public event CancelEventHandler BeforeClose;

        [DllImport("libuser32.so")]
        private static extern int DeliverMouseMessage(uint message, int x, int y);

        /// <summary>
        /// A left click at a character position, or a drag from there to end (the host's part): the
        /// mouse hooks see WM_LBUTTONDOWN, the selection becomes that range, SelectionChange is raised.
        /// </summary>
        public void Click(int position, int? end = null)
        {
            DeliverMouseMessage(0x0201, position, 0);
            Selection.Start = position;
            Selection.End = end ?? position;
            SelectionChange?.Invoke(this, new SelectionEventArgs(Application.Selection));
        }

        internal override bool RaiseBeforeClose()
        {
            CancelEventArgs args = new CancelEventArgs();
            BeforeClose?.Invoke(this, args);
            return args.Cancel;
        }
    }

    public class ApplicationFactory
    {
        private readonly RibbonFactory ribbonFactory = new RibbonFactory();

        /// <summary>The VSTO document that Documents.Open created.</summary>
        public Document GetVstoObject(Wd.Document document) => (Document)document;

        public RibbonFactory GetRibbonFactory() => ribbonFactory;
    }
}

namespace Microsoft.Office.Tools
{
    public class AddInBase
    {
        public Microsoft.Office.Interop.Word.Application Application;

        public CustomTaskPaneCollection CustomTaskPanes = new CustomTaskPaneCollection();

        public event EventHandler Startup;

        public List<RibbonBase> Ribbons { get; } = new List<RibbonBase>();

        /// <summary>
        /// Creates the add-in of the assembly, raises Startup, then creates its ribbons as VSTO does
        /// (their Load is the host's to raise).
        /// </summary>
        public static AddInBase Start(Assembly addIn, Microsoft.Office.Interop.Word.Application application)
        {
            Type type = addIn.GetTypes().Single(t => typeof(AddInBase).IsAssignableFrom(t) && !t.IsAbstract);
            AddInBase instance = (AddInBase)Activator.CreateInstance(type, new Microsoft.Office.Tools.Word.ApplicationFactory());
            instance.Application = application;
            instance.Startup?.Invoke(instance, EventArgs.Empty);
            foreach (Type ribbon in addIn.GetTypes().Where(t => typeof(RibbonBase).IsAssignableFrom(t) && !t.IsAbstract))
            {
                instance.Ribbons.Add((RibbonBase)Activator.CreateInstance(ribbon));
            }
            return instance;
        }
    }

    public class CustomTaskPane
    {
        internal CustomTaskPane(UserControl control, string title)
        {
            Control = control;
            Title = title;
        }

        public UserControl Control { get; }

        public string Title { get; }

        public bool Visible { get; set; }

        public int Width { get; set; }
    }

    public class CustomTaskPaneCollection : IEnumerable<CustomTaskPane>
    {
        private readonly List<CustomTaskPane> panes = new List<CustomTaskPane>();

        public CustomTaskPane Add(UserControl control, string title)
        {
            CustomTaskPane pane = new CustomTaskPane(control, title);
            panes.Add(pane);
            return pane;
        }

        public IEnumerator<CustomTaskPane> GetEnumerator() => panes.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
