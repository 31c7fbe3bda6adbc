// Stand-in for Word's document: plain text with paragraphs ending in '\r', inline pictures (one '/'
// character each), bookmarks and editable regions as ranges that shift when the text changes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using StubsOpenXml;

namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// Holds a Word document as one string of characters with lists of pictures, bookmarks and
    /// editable regions laid over it. Formatting and every other part of the file are not kept, so
    /// Save writes back only these plus the protection and page setup, where Word keeps the whole
    /// document.
    /// </summary>
    public class Document
    {
        internal readonly StringBuilder Characters = new StringBuilder();
        internal readonly List<InlineShape> Shapes = new List<InlineShape>();
        internal readonly List<Bookmark> BookmarkList = new List<Bookmark>();
        /// <summary>Editable regions with the id they had in the file.</summary>
        internal readonly List<KeyValuePair<int, Range>> Regions = new List<KeyValuePair<int, Range>>();
        internal readonly Selection Selection;
        private readonly List<WeakReference<Range>> live = new List<WeakReference<Range>>();
        /// <summary>The file as read: its protection and page setup are written back.</summary>
        private readonly DocxContent source;
        private bool closing;

        internal Document(Application application, string fileName)
        {
            Application = application;
            FullName = fileName;
            // A missing or unreadable file ends in the exception thrown by File.ReadAllBytes or by
            // the Open XML reader, where Word's interop raises a COMException.
            source = DocxContent.Load(File.ReadAllBytes(fileName));
            Dictionary<string, int> bookmarkStarts = new Dictionary<string, int>();
            Dictionary<int, int> regionStarts = new Dictionary<int, int>();
            foreach (List<Item> paragraph in source.Paragraphs)
            {
                foreach (Item item in paragraph)
                {
                    int position = Characters.Length;
                    // FieldStart and FieldEnd items have no case here, so a field keeps its result
                    // text but loses its code, and Save writes that text without the field, where
                    // Word keeps the field.
                    switch (item.Kind)
                    {
                        case ItemKind.Text:
                            Characters.Append(item.Text);
                            break;
                        case ItemKind.Picture:
                            Characters.Append('/');
                            Shapes.Add(new InlineShape(new Range(this, position, position + 1)) { AlternativeText = item.AltText, Image = item.Image, Width = item.Width, Height = item.Height });
                            break;
                        case ItemKind.BookmarkStart:
                            bookmarkStarts[item.Text] = position;
                            break;
                        case ItemKind.BookmarkEnd:
                            if (bookmarkStarts.TryGetValue(item.Text, out int bookmarkStart))
                            {
                                BookmarkList.Add(new Bookmark(item.Text, new Range(this, bookmarkStart, position)));
                            }
                            break;
                        case ItemKind.EditableStart:
                            regionStarts[item.Id] = position;
                            break;
                        case ItemKind.EditableEnd:
                            if (regionStarts.TryGetValue(item.Id, out int regionStart))
                            {
                                Regions.Add(new KeyValuePair<int, Range>(item.Id, new Range(this, regionStart, position)));
                            }
                            break;
                    }
                }
                Characters.Append('\r');
            }
            if (Characters.Length == 0)
            {
                Characters.Append('\r');
            }
            Selection = new Selection(new Range(this, 0, 0));
        }

        public string FullName { get; }

        public Application Application { get; }

        public Bookmarks Bookmarks => new Bookmarks(this, null);

        public Paragraphs Paragraphs => new Paragraphs(this);

        /// <summary>A missing start means 0, a missing end the document's length.</summary>
        public Range Range(ref object Start, ref object End) => new Range(this, Position(Start, 0), Position(End, Characters.Length));

        public Range Range(object Start = null, object End = null) => Range(ref Start, ref End);

        /// <summary>Writes FullName as .docx.</summary>
        public void Save()
        {
            File.WriteAllBytes(FullName, Build(0, Characters.Length).Save());
        }

        public void Close(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument)
        {
            if (closing)
            {
                Application.Documents.List.Remove(this);
                return;
            }
            closing = true;
            if (Application.RaiseDocumentBeforeClose(this) || RaiseBeforeClose())
            {
                closing = false;
                return;
            }
            // A handler may have closed the document already.
            if (Equals(SaveChanges, WdSaveOptions.wdSaveChanges) && Application.Documents.List.Contains(this))
            {
                Save();
            }
            Application.Documents.List.Remove(this);
        }

        public void Close(object SaveChanges = null, object OriginalFormat = null, object RouteDocument = null)
        {
            Close(ref SaveChanges, ref OriginalFormat, ref RouteDocument);
        }

        /// <summary>The VSTO document's BeforeClose; true when cancelled.</summary>
        internal virtual bool RaiseBeforeClose() => false;

        internal void Register(Range range)
        {
            live.Add(new WeakReference<Range>(range));
        }

        /// <summary>
        /// Inserts text at p: positions after p move; a range ending at p keeps its end unless it is collapsed there.
        /// </summary>
        internal void Insert(int p, string text)
        {
            int n = text.Length;
            Characters.Insert(p, text);
            foreach (Range range in LiveRanges())
            {
                bool startMoves = range.Start >= p;
                if (range.End > p || (range.End == p && startMoves))
                {
                    range.End += n;
                }
                if (startMoves)
                {
                    range.Start += n;
                }
            }
        }

        /// <summary>Deletes [p, p+n); a picture whose character goes disappears.</summary>
        internal void Delete(int p, int n)
        {
            Characters.Remove(p, n);
            foreach (Range range in LiveRanges())
            {
                range.Start = range.Start >= p + n ? range.Start - n : Math.Min(range.Start, p);
                range.End = range.End >= p + n ? range.End - n : Math.Min(range.End, p);
            }
            Shapes.RemoveAll(shape => shape.Live.Start == shape.Live.End);
        }

        private List<Range> LiveRanges()
        {
            // Ranges nobody holds any more are dropped.
            live.RemoveAll(reference => !reference.TryGetTarget(out Range unused));
            List<Range> ranges = new List<Range>();
            foreach (WeakReference<Range> reference in live)
            {
                if (reference.TryGetTarget(out Range range))
                {
                    ranges.Add(range);
                }
            }
            return ranges;
        }

        /// <summary>
        /// The characters in [start, end) with the pictures, bookmarks and editable regions inside them.
        /// At each position: ends of non-empty ranges, then starts, then empty ranges, then the character.
        /// </summary>
        internal DocxContent Build(int start, int end)
        {
            DocxContent content = new DocxContent
            {
                Protection = source.Protection, PageWidth = source.PageWidth, PageHeight = source.PageHeight, Landscape = source.Landscape,
                TopMargin = source.TopMargin, BottomMargin = source.BottomMargin, LeftMargin = source.LeftMargin, RightMargin = source.RightMargin,
                HeaderDistance = source.HeaderDistance, FooterDistance = source.FooterDistance
            };
            // Each marked range: its start, its end and the items that mark them.
            List<Tuple<int, int, Item, Item>> marks = new List<Tuple<int, int, Item, Item>>();
            foreach (Bookmark bookmark in BookmarkList)
            {
                marks.Add(Tuple.Create(bookmark.Start, bookmark.End, new Item(ItemKind.BookmarkStart, bookmark.Name), new Item(ItemKind.BookmarkEnd, bookmark.Name)));
            }
            foreach (KeyValuePair<int, Range> region in Regions)
            {
                marks.Add(Tuple.Create(region.Value.Start, region.Value.End, new Item(ItemKind.EditableStart) { Id = region.Key }, new Item(ItemKind.EditableEnd) { Id = region.Key }));
            }
            marks.RemoveAll(mark => mark.Item1 < start || mark.Item2 > end);
            List<Item> paragraph = new List<Item>();
            StringBuilder text = new StringBuilder();
            Action flush = () =>
            {
                if (text.Length > 0)
                {
                    paragraph.Add(new Item(ItemKind.Text, text.ToString()));
                    text.Clear();
                }
            };
            for (int position = start; position <= end; position++)
            {
                IEnumerable<Item> here = marks.Where(m => m.Item2 == position && m.Item1 < position).OrderByDescending(m => m.Item1).Select(m => m.Item4)
                    .Concat(marks.Where(m => m.Item1 == position && m.Item2 > position).OrderByDescending(m => m.Item2).Select(m => m.Item3))
                    .Concat(marks.Where(m => m.Item1 == position && m.Item2 == position).SelectMany(m => new[] { m.Item3, m.Item4 }));
                foreach (Item item in here)
                {
                    flush();
                    paragraph.Add(item);
                }
                if (position == end)
                {
                    break;
                }
                char character = Characters[position];
                InlineShape shape = Shapes.FirstOrDefault(s => s.Live.Start == position);
                if (character == '\r')
                {
                    flush();
                    content.Paragraphs.Add(paragraph);
                    paragraph = new List<Item>();
                }
                else if (shape != null)
                {
                    flush();
                    paragraph.Add(new Item(ItemKind.Picture, "/") { Image = shape.Image, AltText = shape.AlternativeText, Width = shape.Width, Height = shape.Height });
                }
                else
                {
                    text.Append(character);
                }
            }
            flush();
            // Markers after a closing '\r' stay in that paragraph.
            if (paragraph.Count > 0 && end > start && Characters[end - 1] == '\r')
            {
                content.Paragraphs[content.Paragraphs.Count - 1].AddRange(paragraph);
            }
            else if (paragraph.Count > 0 || content.Paragraphs.Count == 0)
            {
                content.Paragraphs.Add(paragraph);
            }
            return content;
        }

        private static int Position(object value, int missing) => value == null || value is System.Reflection.Missing ? missing : Convert.ToInt32(value);
    }
}
