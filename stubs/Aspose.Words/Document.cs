// Stands for Aspose.Words: the document and its section, body, paragraph and run nodes, read and
// written as .docx through the shared DocxContent.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Aspose.Words.Drawing;
using Aspose.Words.Fields;
using Aspose.Words.Saving;
using StubsOpenXml;

namespace Aspose.Words
{
    public enum ProtectionType
    {
        NoProtection = -1, AllowOnlyRevisions = 0, AllowOnlyComments = 1, AllowOnlyFormFields = 2, ReadOnly = 3
    }

    public enum ImportFormatMode
    {
        UseDestinationStyles, KeepSourceFormatting, KeepDifferentStyles
    }

    public enum SaveFormat
    {
        Unknown, Docx, Html
    }

    public class Document : CompositeNode
    {
        // The documentProtection edit values, indexed by ProtectionType.
        private static readonly string[] ProtectionNames = { "trackedChanges", "comments", "forms", "readOnly" };

        /// <summary>A blank document: one section, body and empty paragraph.</summary>
        public Document()
        {
            EnsureMinimum();
        }

        /// <summary>Reads a .docx, a flat OPC package or plain text (a paragraph per line).</summary>
        public Document(Stream stream, LoadOptions loadOptions)
        {
            MemoryStream memory = new MemoryStream();
            stream.CopyTo(memory);
            // The loadOptions argument, and so its password, is not used here, whereas
            // Aspose.Words uses the password to open an encrypted document.
            DocxContent content = DocxContent.Load(memory.ToArray());
            Section section = (Section)AppendChild(new Section());
            PageSetup setup = section.PageSetup;
            setup.PageWidth = content.PageWidth;
            setup.PageHeight = content.PageHeight;
            setup.TopMargin = content.TopMargin;
            setup.BottomMargin = content.BottomMargin;
            setup.LeftMargin = content.LeftMargin;
            setup.RightMargin = content.RightMargin;
            setup.HeaderDistance = content.HeaderDistance;
            setup.FooterDistance = content.FooterDistance;
            setup.Orientation = content.Landscape ? Orientation.Landscape : Orientation.Portrait;
            Body body = (Body)section.AppendChild(new Body());
            foreach (List<Item> items in content.Paragraphs)
            {
                Paragraph paragraph = (Paragraph)body.AppendChild(new Paragraph());
                foreach (Item item in items)
                {
                    Node node = FromItem(item);
                    if (node != null)
                    {
                        paragraph.AppendChild(node);
                    }
                }
            }
            EnsureMinimum();
            ProtectionType = (ProtectionType)Array.IndexOf(ProtectionNames, content.Protection);
        }

        public override NodeType NodeType => NodeType.Document;
        public SectionCollection Sections => new SectionCollection(children);
        public Section FirstSection => children.OfType<Section>().FirstOrDefault();
        public System.Drawing.Color PageColor { get; set; }
        public Shape BackgroundShape { get; set; }
        /// <summary>
        /// Holds only a Normal style in this stub, while a new Aspose.Words document starts with
        /// its set of default built-in styles.
        /// </summary>
        public StyleCollection Styles { get; private set; } = new StyleCollection(new[] { new Style("Normal") });
        public ProtectionType ProtectionType { get; private set; } = ProtectionType.NoProtection;
        public Document Clone() => (Document)Clone(true);

        /// <summary>Adds a section, body and paragraph where missing.</summary>
        public void EnsureMinimum()
        {
            Section section = FirstSection ?? (Section)AppendChild(new Section());
            Body body = section.Body ?? (Body)section.AppendChild(new Body());
            if (body.Paragraphs.Count == 0)
            {
                body.AppendChild(new Paragraph());
            }
        }

        /// <summary>No layout engine: nothing to update.</summary>
        public void UpdatePageLayout() { }

        /// <summary>
        /// The password is ignored in this stub, which only records the type, whereas Aspose.Words
        /// stores the password with the protection.
        /// </summary>
        public void Protect(ProtectionType type, string password)
        {
            ProtectionType = type;
        }

        /// <summary>Writes a .docx: every paragraph, the first section's page setup, the protection.</summary>
        public void Save(string fileName)
        {
            // Always writes .docx in this stub, whatever the file name's extension, whereas
            // Aspose.Words picks the save format from the extension.
            DocxContent content = new DocxContent();
            PageSetup setup = FirstSection?.PageSetup ?? new PageSetup();
            content.PageWidth = setup.PageWidth;
            content.PageHeight = setup.PageHeight;
            content.TopMargin = setup.TopMargin;
            content.BottomMargin = setup.BottomMargin;
            content.LeftMargin = setup.LeftMargin;
            content.RightMargin = setup.RightMargin;
            content.HeaderDistance = setup.HeaderDistance;
            content.FooterDistance = setup.FooterDistance;
            content.Landscape = setup.Orientation == Orientation.Landscape;
            foreach (Paragraph paragraph in Descendants(NodeType.Paragraph, true))
            {
                content.Paragraphs.Add(paragraph.Descendants(NodeType.Any, true).Select(node => node.ToItem()).Where(item => item != null).ToList());
            }
            if (ProtectionType != ProtectionType.NoProtection)
            {
                content.Protection = ProtectionNames[(int)ProtectionType];
            }
            File.WriteAllBytes(fileName, content.Save());
        }

        /// <summary>Writes HTML (the only save options the callers use).</summary>
        public void Save(string fileName, SaveOptions saveOptions)
        {
            ((HtmlSaveOptions)saveOptions).Write(this, fileName);
        }

        internal override void CopyOwnState()
        {
            base.CopyOwnState();
            Styles = new StyleCollection(Styles.Select(style => new Style(style.Name) { IsQuickStyle = style.IsQuickStyle }));
        }

        private static Node FromItem(Item item)
        {
            switch (item.Kind)
            {
                case ItemKind.Text:
                    return string.IsNullOrEmpty(item.Text) ? null : new Run(item.Text);
                case ItemKind.Picture:
                    return new Shape { ImageBytes = item.Image, AlternativeText = item.AltText, Width = item.Width, Height = item.Height };
                case ItemKind.BookmarkStart:
                    return new BookmarkStart(item.Text);
                case ItemKind.BookmarkEnd:
                    return new BookmarkEnd(item.Text);
                case ItemKind.EditableStart:
                    return new EditableRangeStart(item.Id);
                case ItemKind.EditableEnd:
                    return new EditableRangeEnd(item.Id);
                case ItemKind.FieldStart:
                    return new FieldStart(item.Text);
                case ItemKind.FieldEnd:
                    return new FieldEnd();
            }
            return null;
        }

    }

    public class Section : CompositeNode
    {
        internal Section() { }
        public override NodeType NodeType => NodeType.Section;
        public Body Body => children.OfType<Body>().FirstOrDefault();
        public PageSetup PageSetup { get; private set; } = new PageSetup();

        internal override void CopyOwnState()
        {
            base.CopyOwnState();
            PageSetup = PageSetup.Copy();
        }
    }

    public class Body : CompositeNode
    {
        internal Body() { }
        public override NodeType NodeType => NodeType.Body;
        public ParagraphCollection Paragraphs => new ParagraphCollection(children);
    }

    public class Paragraph : CompositeNode
    {
        internal Paragraph() { }
        public override NodeType NodeType => NodeType.Paragraph;

        /// <summary>The children's text and the paragraph end "\r".</summary>
        public override string GetText() => base.GetText() + "\r";
    }

    public class Run : Node
    {
        public Run(string text) => Text = text;
        public override NodeType NodeType => NodeType.Run;
        public string Text { get; set; }
        public override string GetText() => Text ?? "";
        internal override Item ToItem() => new Item(ItemKind.Text, Text ?? "");
    }

    public class Style
    {
        internal Style(string name) => Name = name;
        public string Name { get; }
        public bool IsQuickStyle { get; set; }
    }

    /// <summary>The document's styles, kept in memory only.</summary>
    public class StyleCollection : IEnumerable<Style>
    {
        private readonly List<Style> styles;
        internal StyleCollection(IEnumerable<Style> styles) => this.styles = styles.ToList();
        public IEnumerator<Style> GetEnumerator() => styles.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public enum PaperSize
    {
        A4, Letter, Custom
    }

    public enum Orientation
    {
        Portrait, Landscape
    }

    /// <summary>Page size and margins in points (A4 and Word's default margins unless set).</summary>
    public class PageSetup
    {
        internal PageSetup() { }
        public PaperSize PaperSize { get; set; } = PaperSize.A4;
        public double PageWidth { get; set; } = 595.3;
        public double PageHeight { get; set; } = 841.9;
        public Orientation Orientation { get; set; } = Orientation.Portrait;
        public double TopMargin { get; set; } = 72;
        public double BottomMargin { get; set; } = 72;
        public double LeftMargin { get; set; } = 90;
        public double RightMargin { get; set; } = 90;
        public double HeaderDistance { get; set; } = 42.55;
        public double FooterDistance { get; set; } = 49.6;
        internal PageSetup Copy() => (PageSetup)MemberwiseClone();
    }

    public static class ConvertUtil
    {
        public static double MillimeterToPoint(double mm) => mm * 72 / 25.4;
    }
}
