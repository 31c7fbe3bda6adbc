// Stands for Aspose.Words: the document builder, a cursor in a paragraph that inserts nodes.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Aspose.Words
{
    public class DocumentBuilder
    {
        private Paragraph paragraph;
        // The cursor stands just before this child of the paragraph; null: at its end.
        private Node before;
        private readonly List<EditableRangeStart> openRanges = new List<EditableRangeStart>();

        /// <summary>The cursor at the start of the first paragraph.</summary>
        public DocumentBuilder(Document doc)
        {
            Document = doc;
            doc.EnsureMinimum();
            paragraph = (Paragraph)doc.Descendants(NodeType.Paragraph, true)[0];
            before = paragraph.FirstChild;
        }

        public Document Document { get; }
        public Paragraph CurrentParagraph => paragraph;

        /// <summary>The current section's page setup (the same object).</summary>
        public PageSetup PageSetup
        {
            get
            {
                Node node = paragraph;
                while (node != null && !(node is Section))
                {
                    node = node.ParentNode;
                }
                return ((Section)node ?? Document.FirstSection).PageSetup;
            }
        }

        // The cursor's node, or null when it was moved out of the paragraph.
        private Node Before => before != null && before.ParentNode == paragraph ? before : null;

        public void MoveToDocumentEnd()
        {
            paragraph = (Paragraph)Document.Descendants(NodeType.Paragraph, true).Last();
            before = null;
        }

        public void Write(string text)
        {
            Insert(new Run(text));
        }

        public void Writeln(string text)
        {
            Write(text);
            InsertParagraph();
        }

        public void Writeln()
        {
            InsertParagraph();
        }

        /// <summary>Breaks the paragraph at the cursor; returns the paragraph that was ended.</summary>
        public Paragraph InsertParagraph()
        {
            Paragraph ended = paragraph;
            MoveTo(SplitAtCursor());
            return ended;
        }

        public BookmarkStart StartBookmark(string name) => (BookmarkStart)Insert(new BookmarkStart(name));
        public BookmarkEnd EndBookmark(string name) => (BookmarkEnd)Insert(new BookmarkEnd(name));

        /// <summary>Starts an editable range with an id new to the document.</summary>
        public EditableRangeStart StartEditableRange()
        {
            int id = Document.Descendants(NodeType.Any, true)
                .Select(node => (node as EditableRangeStart)?.Id ?? (node as EditableRangeEnd)?.Id ?? 0)
                .DefaultIfEmpty(0).Max() + 1;
            EditableRangeStart start = (EditableRangeStart)Insert(new EditableRangeStart(id));
            openRanges.Add(start);
            return start;
        }

        /// <summary>Ends the last editable range started and not yet ended.</summary>
        public EditableRangeEnd EndEditableRange()
        {
            List<Node> nodes = Document.Descendants(NodeType.Any, true);
            HashSet<int> ended = new HashSet<int>(nodes.OfType<EditableRangeEnd>().Select(end => end.Id));
            EditableRangeStart start = openRanges.LastOrDefault(open => !ended.Contains(open.Id))
                ?? nodes.OfType<EditableRangeStart>().LastOrDefault(open => !ended.Contains(open.Id));
            if (start == null)
            {
                throw new InvalidOperationException("No editable range is open.");
            }
            openRanges.Remove(start);
            return (EditableRangeEnd)Insert(new EditableRangeEnd(start.Id));
        }

        /// <summary>Splits the paragraph at the cursor and puts clones of the source's paragraphs between the halves.</summary>
        public void InsertDocument(Document srcDoc, ImportFormatMode importFormatMode)
        {
            Paragraph rest = SplitAtCursor();
            Node anchor = paragraph;
            foreach (Node source in srcDoc.Descendants(NodeType.Paragraph, true))
            {
                anchor = anchor.ParentNode.InsertAfter(source.Clone(true), anchor);
            }
            MoveTo(rest);
        }

        private Node Insert(Node node) => paragraph.InsertBefore(node, Before);

        // A new paragraph after the current one, taking what follows the cursor.
        private Paragraph SplitAtCursor()
        {
            Paragraph next = new Paragraph();
            paragraph.ParentNode.InsertAfter(next, paragraph);
            for (Node node = Before; node != null;)
            {
                Node following = node.NextSibling;
                next.AppendChild(node);
                node = following;
            }
            return next;
        }

        private void MoveTo(Paragraph target)
        {
            paragraph = target;
            before = target.FirstChild;
        }
    }
}
