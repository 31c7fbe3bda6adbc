// Stands for Aspose.Words: the node tree (Node, CompositeNode) and its collections.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using StubsOpenXml;

namespace Aspose.Words
{
    public enum NodeType
    {
        Any, Document, Section, Body, Paragraph, Run, Shape, BookmarkStart, BookmarkEnd,
        EditableRangeStart, EditableRangeEnd, FieldStart, FieldEnd
    }

    public abstract class Node
    {
        internal CompositeNode parent;
        public abstract NodeType NodeType { get; }
        public CompositeNode ParentNode => parent;
        public Node NextSibling
        {
            get
            {
                int index = parent == null ? -1 : parent.children.IndexOf(this) + 1;
                return index > 0 && index < parent.children.Count ? parent.children[index] : null;
            }
        }

        public Range Range => new Range(this);

        internal Node Root
        {
            get
            {
                Node node = this;
                while (node.parent != null)
                {
                    node = node.parent;
                }
                return node;
            }
        }

        public void Remove()
        {
            if (parent != null)
            {
                parent.children.Remove(this);
                parent = null;
            }
        }

        /// <summary>A detached copy; with isCloneChildren, a deep one.</summary>
        public Node Clone(bool isCloneChildren)
        {
            Node copy = (Node)MemberwiseClone();
            copy.parent = null;
            copy.CopyOwnState();
            if (isCloneChildren && this is CompositeNode composite)
            {
                foreach (Node child in composite.children)
                {
                    ((CompositeNode)copy).AppendChild(child.Clone(true));
                }
            }
            return copy;
        }

        public virtual string GetText() => "";

        /// <summary>Gives a fresh clone its own copies of mutable state.</summary>
        internal virtual void CopyOwnState() { }

        /// <summary>The node as a DocxContent item, null when it has none.</summary>
        internal virtual Item ToItem() => null;

        /// <summary>All nodes under the root of this tree, in document order.</summary>
        internal List<Node> TreeInOrder()
        {
            CompositeNode root = Root as CompositeNode;
            return root == null ? new List<Node> { this } : root.Descendants(NodeType.Any, true);
        }
    }

    public abstract class CompositeNode : Node
    {
        internal List<Node> children = new List<Node>();
        public Node FirstChild => children.Count > 0 ? children[0] : null;
        public Node LastChild => children.Count > 0 ? children[children.Count - 1] : null;
        public NodeCollection ChildNodes => new NodeCollection(children);
        public Node AppendChild(Node newChild) => InsertBefore(newChild, null);

        /// <summary>Inserts after refChild; a null refChild inserts at the start.</summary>
        public Node InsertAfter(Node newChild, Node refChild)
        {
            if (newChild == refChild)
            {
                return newChild;
            }
            newChild.Remove();
            return InsertAt(refChild == null ? 0 : RefIndex(refChild) + 1, newChild);
        }

        /// <summary>Inserts before refChild; a null refChild appends.</summary>
        public Node InsertBefore(Node newChild, Node refChild)
        {
            if (newChild == refChild)
            {
                return newChild;
            }
            newChild.Remove();
            return InsertAt(refChild == null ? children.Count : RefIndex(refChild), newChild);
        }

        public void RemoveAllChildren()
        {
            foreach (Node child in children)
            {
                child.parent = null;
            }
            children.Clear();
        }

        /// <summary>Child nodes of a type (Any: all), in document order.</summary>
        public NodeCollection GetChildNodes(NodeType nodeType, bool isDeep) => new NodeCollection(Descendants(nodeType, isDeep));
        public int IndexOf(Node child) => children.IndexOf(child);
        public override string GetText() => string.Concat(children.Select(child => child.GetText()));

        internal override void CopyOwnState()
        {
            children = new List<Node>();
        }

        internal List<Node> Descendants(NodeType nodeType, bool isDeep)
        {
            List<Node> found = new List<Node>();
            Collect(nodeType, isDeep, found);
            return found;
        }

        private void Collect(NodeType nodeType, bool isDeep, List<Node> found)
        {
            foreach (Node child in children)
            {
                if (nodeType == NodeType.Any || child.NodeType == nodeType)
                {
                    found.Add(child);
                }
                if (isDeep && child is CompositeNode composite)
                {
                    composite.Collect(nodeType, true, found);
                }
            }
        }

        private int RefIndex(Node refChild)
        {
            int index = children.IndexOf(refChild);
            if (index < 0)
            {
                throw new ArgumentException("The reference node is not a child of this node.");
            }
            return index;
        }

        private Node InsertAt(int index, Node newChild)
        {
            for (Node node = this; node != null; node = node.parent)
            {
                if (node == newChild)
                {
                    throw new ArgumentException("A node cannot be inserted under itself.");
                }
            }
            // Accepts any node in this stub, whereas Aspose.Words throws when the node was created
            // by a different document, so such a node must be imported first. Aspose.Words also
            // throws when the node type is not allowed as a child here, for example a Section
            // under a Paragraph.
            children.Insert(index, newChild);
            newChild.parent = this;
            return newChild;
        }
    }

    /// <summary>A snapshot list of nodes: safe to change the tree while looping.</summary>
    public class NodeCollection : IEnumerable
    {
        /// <summary>
        /// Fixed when the collection is made in this stub, whereas Aspose.Words' NodeCollection is
        /// live and shows later changes to the tree.
        /// </summary>
        private readonly List<Node> nodes;
        internal NodeCollection(IEnumerable<Node> nodes) => this.nodes = nodes.ToList();
        public int Count => nodes.Count;
        public Node this[int index] => nodes[index];
        public IEnumerator GetEnumerator() => nodes.GetEnumerator();
    }

    public class SectionCollection : IEnumerable<Section>
    {
        private readonly List<Section> sections;
        internal SectionCollection(IEnumerable<Node> nodes) => sections = nodes.OfType<Section>().ToList();
        public int Count => sections.Count;
        public Section this[int index] => sections[index];
        public IEnumerator<Section> GetEnumerator() => sections.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ParagraphCollection : IEnumerable<Paragraph>
    {
        private readonly List<Paragraph> paragraphs;
        internal ParagraphCollection(IEnumerable<Node> nodes) => paragraphs = nodes.OfType<Paragraph>().ToList();
        public int Count => paragraphs.Count;
        public Paragraph this[int index] => paragraphs[index];
        public IEnumerator<Paragraph> GetEnumerator() => paragraphs.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
