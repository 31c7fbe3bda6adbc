// Stands for Aspose.Words: bookmarks, editable ranges and the Range of a node.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Aspose.Words.Fields;
using StubsOpenXml;

namespace Aspose.Words
{
    public class BookmarkStart : Node
    {
        internal BookmarkStart(string name) => Name = name;
        public override NodeType NodeType => NodeType.BookmarkStart;
        public string Name { get; }
        internal override Item ToItem() => new Item(ItemKind.BookmarkStart, Name);
    }

    public class BookmarkEnd : Node
    {
        internal BookmarkEnd(string name) => Name = name;
        public override NodeType NodeType => NodeType.BookmarkEnd;
        public string Name { get; }
        internal override Item ToItem() => new Item(ItemKind.BookmarkEnd, Name);
    }

    public class Bookmark
    {
        internal Bookmark(BookmarkStart start)
        {
            BookmarkStart = start;
            BookmarkEnd = start.TreeInOrder().OfType<BookmarkEnd>().FirstOrDefault(end => SameName(end.Name, start.Name));
        }

        /// <summary>
        /// Name and Text are read-only in this stub; in Aspose.Words both can be set, which renames
        /// the bookmark or replaces its content.
        /// </summary>
        public string Name => BookmarkStart.Name;
        public BookmarkStart BookmarkStart { get; }
        public BookmarkEnd BookmarkEnd { get; }

        /// <summary>The text between start and end in document order; a paragraph end gives "\r".</summary>
        public string Text
        {
            get
            {
                StringBuilder text = new StringBuilder();
                int state = 0; // 0 before the start, 1 inside, 2 past the end
                void Walk(Node node)
                {
                    if (state == 2)
                    {
                        return;
                    }
                    if (node == BookmarkEnd)
                    {
                        state = 2;
                    }
                    else if (node == BookmarkStart)
                    {
                        state = 1;
                    }
                    else if (node is CompositeNode composite)
                    {
                        foreach (Node child in composite.children)
                        {
                            Walk(child);
                        }
                        if (state == 1 && node is Paragraph)
                        {
                            text.Append('\r');
                        }
                    }
                    else if (state == 1)
                    {
                        text.Append(node.GetText());
                    }
                }
                Walk(BookmarkStart.Root);
                return text.ToString();
            }
        }

        /// <summary>Removes both markers, keeping the content.</summary>
        public void Remove()
        {
            BookmarkStart.Remove();
            BookmarkEnd?.Remove();
        }

        internal static bool SameName(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>A snapshot of bookmarks.</summary>
    public class BookmarkCollection : IEnumerable
    {
        private readonly List<Bookmark> bookmarks;
        internal BookmarkCollection(IEnumerable<Bookmark> bookmarks) => this.bookmarks = bookmarks.ToList();
        public int Count => bookmarks.Count;

        /// <summary>The bookmark of that name, null when missing.</summary>
        public Bookmark this[string name] => bookmarks.FirstOrDefault(bookmark => Bookmark.SameName(bookmark.Name, name));
        public IEnumerator GetEnumerator() => bookmarks.GetEnumerator();
    }

    public class EditableRangeStart : Node
    {
        internal EditableRangeStart(int id) => Id = id;
        public override NodeType NodeType => NodeType.EditableRangeStart;
        public int Id { get; }
        internal override Item ToItem() => new Item(ItemKind.EditableStart) { Id = Id };
    }

    public class EditableRangeEnd : Node
    {
        internal EditableRangeEnd(int id) => Id = id;
        public override NodeType NodeType => NodeType.EditableRangeEnd;
        public int Id { get; }
        internal override Item ToItem() => new Item(ItemKind.EditableEnd) { Id = Id };
    }

    /// <summary>The part of the document a node covers.</summary>
    public class Range
    {
        private readonly Node node;
        internal Range(Node node) => this.node = node;

        /// <summary>Bookmarks whose start lies under the node.</summary>
        public BookmarkCollection Bookmarks => new BookmarkCollection(Under(NodeType.BookmarkStart).Select(start => new Bookmark((BookmarkStart)start)));

        /// <summary>Fields whose start lies under the node.</summary>
        public FieldCollection Fields => new FieldCollection(Under(NodeType.FieldStart).Select(start => new Field((FieldStart)start)));
        public string Text => node.GetText();

        private IEnumerable<Node> Under(NodeType type)
        {
            List<Node> nodes = node is CompositeNode composite ? composite.Descendants(type, true) : new List<Node>();
            if (node.NodeType == type)
            {
                nodes.Insert(0, node);
            }
            return nodes;
        }
    }
}
