// Stand-in for Word's ranges and what hangs on them: the selection, inline pictures, bookmarks,
// paragraphs and editable regions. Every Range is live: it shifts when the document's text changes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;

namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// Models Word's ranges as start and end character offsets that the document moves on each
    /// insert or delete. The collections over them are lists filtered from the document when read,
    /// and WordOpenXML holds only what the document keeps.
    /// </summary>
    public class Range
    {
        internal readonly Document Document;

        internal Range(Document document, int start, int end)
        {
            Document = document;
            Start = start;
            End = end;
            document.Register(this);
        }

        public int Start { get; set; }

        public int End { get; set; }

        /// <summary>The characters, each picture as '/'.</summary>
        public string Text => Document.Characters.ToString(Start, End - Start);

        public InlineShapes InlineShapes => new InlineShapes(this);

        public Bookmarks Bookmarks => new Bookmarks(Document, this);

        public Editors Editors => new Editors(this);

        /// <summary>The range as a flat OPC package.</summary>
        public string WordOpenXML => Document.Build(Start, End).ToFlatOpc();

        /// <summary>Inserts the text at the start; the range grows to include it.</summary>
        public void InsertBefore(string Text)
        {
            int start = Start;
            Document.Insert(start, Text);
            Start = start;
        }

        public void Select()
        {
            Document.Selection.Live.Start = Start;
            Document.Selection.Live.End = End;
        }

        internal Range Copy() => new Range(Document, Start, End);
    }

    public class Selection
    {
        internal readonly Range Live;

        internal Selection(Range live)
        {
            Live = live;
        }

        public int Start
        {
            get => Live.Start;
            set => Live.Start = value;
        }

        public int End
        {
            get => Live.End;
            set => Live.End = value;
        }

        public WdSelectionType Type => Start == End ? WdSelectionType.wdSelectionIP : WdSelectionType.wdSelectionNormal;

        public InlineShapes InlineShapes => new InlineShapes(Live);

        public Range Range => Live.Copy();

        /// <summary>Collapses to the start, Word's default direction.</summary>
        public void Collapse(ref object Direction)
        {
            // Direction is ignored, so wdCollapseEnd also collapses to the start, unlike Word.
            Live.End = Live.Start;
        }
    }

    public class InlineShapes : IEnumerable
    {
        private readonly Range owner;

        internal InlineShapes(Range owner)
        {
            this.owner = owner;
        }

        private List<InlineShape> Snapshot() =>
            owner.Document.Shapes.Where(shape => shape.Live.Start >= owner.Start && shape.Live.Start < owner.End).OrderBy(shape => shape.Live.Start).ToList();

        public int Count => Snapshot().Count;

        public IEnumerator GetEnumerator() => Snapshot().GetEnumerator();

        /// <summary>
        /// Inserts the picture at the start of the range (or selection); its size in points is pixels * 72 / 96.
        /// </summary>
        public InlineShape AddPicture(string FileName)
        {
            byte[] image = File.ReadAllBytes(FileName);
            double width, height;
            using (Image picture = Image.FromStream(new MemoryStream(image)))
            {
                width = picture.Width * 72.0 / 96;
                height = picture.Height * 72.0 / 96;
            }
            // The picture is put in front of the range's text and nothing is replaced, while
            // Word's AddPicture replaces a range that is not collapsed.
            int position = owner.Start;
            owner.Document.Insert(position, "/");
            InlineShape shape = new InlineShape(new Range(owner.Document, position, position + 1)) { AlternativeText = "", Image = image, Width = width, Height = height };
            owner.Document.Shapes.Add(shape);
            return shape;
        }
    }

    public class InlineShape
    {
        /// <summary>The picture's one character.</summary>
        internal readonly Range Live;
        internal byte[] Image;
        /// <summary>Size in points.</summary>
        internal double Width, Height;

        internal InlineShape(Range live)
        {
            Live = live;
        }

        public string AlternativeText { get; set; }

        public Range Range => Live.Copy();

        public void Delete()
        {
            if (Live.Document.Shapes.Contains(this))
            {
                Live.Document.Delete(Live.Start, 1);
            }
        }
    }

    public class Bookmarks : IEnumerable
    {
        private readonly Document document;
        /// <summary>Only the bookmarks wholly inside it count; null for the whole document.</summary>
        private readonly Range within;

        internal Bookmarks(Document document, Range within)
        {
            this.document = document;
            this.within = within;
        }

        private List<Bookmark> Snapshot() => document.BookmarkList.Where(b => within == null || (b.Start >= within.Start && b.End <= within.End)).OrderBy(b => b.Start).ToList();

        public int Count => Snapshot().Count;

        public IEnumerator GetEnumerator() => Snapshot().GetEnumerator();

        /// <summary>Marks the given Range object; a bookmark of that name is replaced.</summary>
        public Bookmark Add(string Name, ref object Range)
        {
            Range range = (Range)Range;
            // Any name is taken here, including spaces and a leading digit, while Word rejects a
            // name that breaks its bookmark naming rules.
            document.BookmarkList.RemoveAll(b => b.Name == Name);
            Bookmark bookmark = new Bookmark(Name, range.Copy());
            document.BookmarkList.Add(bookmark);
            return bookmark;
        }

        public bool Exists(string Name) => Snapshot().Any(b => b.Name == Name);

        /// <summary>By name, or by 1-based number.</summary>
        public Bookmark this[object Index]
        {
            get
            {
                List<Bookmark> bookmarks = Snapshot();
                Bookmark found = Index is string name ? bookmarks.FirstOrDefault(b => b.Name == name) : bookmarks.ElementAtOrDefault(Convert.ToInt32(Index) - 1);
                if (found == null)
                {
                    // Word reports a missing member as a COMException; this stub throws
                    // ArgumentException with that message instead.
                    throw new ArgumentException("The requested member of the collection does not exist.");
                }
                return found;
            }
        }
    }

    public class Bookmark
    {
        internal readonly Range Live;

        internal Bookmark(string name, Range live)
        {
            Name = name;
            Live = live;
        }

        public string Name { get; }

        public int Start => Live.Start;

        public int End => Live.End;

        public Range Range => Live.Copy();

        /// <summary>Removes the bookmark only, not its text.</summary>
        public void Delete()
        {
            Live.Document.BookmarkList.Remove(this);
        }

        public void Select()
        {
            Live.Select();
        }
    }

    /// <summary>The paragraphs as they are when asked, each with a live range.</summary>
    public class Paragraphs : IEnumerable
    {
        private readonly List<Paragraph> list = new List<Paragraph>();

        internal Paragraphs(Document document)
        {
            string text = document.Characters.ToString();
            int start = 0;
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '\r')
                {
                    list.Add(new Paragraph(new Range(document, start, i + 1), list));
                    start = i + 1;
                }
            }
        }

        public int Count => list.Count;

        public IEnumerator GetEnumerator() => list.ToList().GetEnumerator();
    }

    public class Paragraph
    {
        private readonly List<Paragraph> snapshot;

        internal Paragraph(Range range, List<Paragraph> snapshot)
        {
            Range = range;
            this.snapshot = snapshot;
        }

        /// <summary>From the first character through the '\r'.</summary>
        public Range Range { get; }

        /// <summary>The paragraph before this one, or null.</summary>
        public Paragraph Previous(ref object Count)
        {
            // Count is ignored, so this always steps back one paragraph, unlike Word, which steps
            // back Count paragraphs.
            int index = snapshot.IndexOf(this);
            return index > 0 ? snapshot[index - 1] : null;
        }
    }

    /// <summary>The editable regions overlapping a range.</summary>
    public class Editors
    {
        private readonly Range range;

        internal Editors(Range range)
        {
            this.range = range;
        }

        public int Count
        {
            get
            {
                return range.Document.Regions.Select(r => r.Value).Count(r => (r.Start < range.End && r.End > range.Start)
                    || (r.Start == r.End && r.Start >= range.Start && (r.Start < range.End || r.Start == range.Start)));
            }
        }
    }
}
