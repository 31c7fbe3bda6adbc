// Stand-in for Word's interop types: the application, its open documents and the enums the add-ins use.
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Office.Interop.Word
{
    public enum WdSelectionType
    {
        wdSelectionIP = 1,
        wdSelectionNormal = 2
    }

    public enum WdSaveOptions
    {
        wdDoNotSaveChanges = 0,
        wdSaveChanges = -1,
        wdPromptToSaveChanges = -2
    }

    public delegate void ApplicationEvents4_DocumentBeforeCloseEventHandler(Document Doc, ref bool Cancel);

    public class Application
    {
        public Application()
        {
            Documents = new Documents(this);
        }

        public Documents Documents { get; }

        /// <summary>The last opened document that is not closed.</summary>
        public Document ActiveDocument => Documents.List.LastOrDefault();

        public Selection Selection => ActiveDocument?.Selection;

        public event ApplicationEvents4_DocumentBeforeCloseEventHandler DocumentBeforeClose;

        /// <summary>Closes every open document without saving.</summary>
        public void Quit()
        {
            foreach (Document document in Documents.List.ToList())
            {
                document.Close(WdSaveOptions.wdDoNotSaveChanges);
            }
        }

        internal bool RaiseDocumentBeforeClose(Document document)
        {
            bool cancel = false;
            DocumentBeforeClose?.Invoke(document, ref cancel);
            return cancel;
        }
    }

    public class Documents
    {
        private readonly Application application;
        internal readonly List<Document> List = new List<Document>();

        internal Documents(Application application)
        {
            this.application = application;
        }

        public int Count => List.Count;

        /// <summary>Reads the .docx into a VSTO document and makes it the active one (the host's part).</summary>
        public Document Open(string FileName)
        {
            Document document = new Microsoft.Office.Tools.Word.Document(application, FileName);
            List.Add(document);
            return document;
        }
    }
}
