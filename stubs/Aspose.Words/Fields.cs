// Stands for Aspose.Words: fields (start and end markers around the result text).
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using StubsOpenXml;

namespace Aspose.Words.Fields
{
    public enum FieldType
    {
        FieldNone, FieldHyperlink, FieldUnknown
    }

    public class FieldStart : Node
    {
        // The field code, e.g. HYPERLINK "http://x", kept for saving.
        internal readonly string Code;
        internal FieldStart(string code) => Code = code ?? "";
        public override NodeType NodeType => NodeType.FieldStart;

        /// <summary>The type named by the first word of the field code.</summary>
        public FieldType FieldType
        {
            get
            {
                string word = Code.Trim().Split(' ')[0].ToUpperInvariant();
                switch (word)
                {
                    case "":
                        return FieldType.FieldNone;
                    case "HYPERLINK":
                        return FieldType.FieldHyperlink;
                }
                return FieldType.FieldUnknown;
            }
        }

        internal override Item ToItem() => new Item(ItemKind.FieldStart, Code);
    }

    public class FieldEnd : Node
    {
        internal FieldEnd() { }
        public override NodeType NodeType => NodeType.FieldEnd;
        internal override Item ToItem() => new Item(ItemKind.FieldEnd);
    }

    public class Field
    {
        internal Field(FieldStart start)
        {
            Start = start;
            // The matching end: nested fields are counted in document order.
            List<Node> order = start.TreeInOrder();
            int depth = 0;
            for (int i = order.IndexOf(start); i >= 0 && i < order.Count; i++)
            {
                if (order[i] is FieldStart)
                {
                    depth++;
                }
                else if (order[i] is FieldEnd end && --depth == 0)
                {
                    End = end;
                    break;
                }
            }
        }

        public FieldType Type => Start.FieldType;
        public FieldStart Start { get; }
        public FieldEnd End { get; }

        /// <summary>Removes the field markers, keeping the result as plain text.</summary>
        public void Unlink()
        {
            Start.Remove();
            End?.Remove();
        }
    }

    /// <summary>A snapshot of fields.</summary>
    public class FieldCollection : IEnumerable
    {
        private readonly List<Field> fields;
        internal FieldCollection(IEnumerable<Field> fields) => this.fields = fields.ToList();
        public int Count => fields.Count;
        public IEnumerator GetEnumerator() => fields.GetEnumerator();
    }
}
