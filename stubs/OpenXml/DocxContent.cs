// Shared by the stand-ins for Word and Aspose.Words: the parts of a .docx they model (paragraphs of
// text, inline pictures, bookmarks, editable ranges, fields, page setup, protection), read and
// written through DocumentFormat.OpenXml.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using DW = DocumentFormat.OpenXml.Drawing.Wordprocessing;
using A = DocumentFormat.OpenXml.Drawing;
using PIC = DocumentFormat.OpenXml.Drawing.Pictures;

namespace StubsOpenXml
{
    /// <summary>
    /// Turns a .docx, a flat OPC package or plain text into paragraphs of items and back. Only
    /// text, tabs, inline pictures, bookmarks, editable ranges, fields, page size, margins and the
    /// protection mode are kept, so styles, tables, breaks, headers, footers and all other
    /// formatting are lost on a round trip, unlike in Word.
    /// </summary>
    internal enum ItemKind { Text, Picture, BookmarkStart, BookmarkEnd, EditableStart, EditableEnd, FieldStart, FieldEnd }

    /// <summary>One inline piece of a paragraph. Text holds the text, the bookmark name or the field code.</summary>
    internal class Item
    {
        public ItemKind Kind;
        public string Text;
        public int Id;
        public byte[] Image;
        public string AltText;
        /// <summary>Picture size in points.</summary>
        public double Width, Height;

        public Item(ItemKind kind, string text = null)
        {
            Kind = kind;
            Text = text;
        }
    }

    internal class DocxContent
    {
        public List<List<Item>> Paragraphs = new List<List<Item>>();
        /// <summary>The w:documentProtection edit value ("readOnly" …), null when unprotected.</summary>
        public string Protection;
        /// <summary>Page setup in points (A4, Word's default margins unless the file says otherwise).</summary>
        public double PageWidth = 595.3, PageHeight = 841.9, TopMargin = 72, BottomMargin = 72, LeftMargin = 90, RightMargin = 90, HeaderDistance = 42.55, FooterDistance = 49.6;
        public bool Landscape;

        const string PackageNs = "http://schemas.microsoft.com/office/2006/xmlPackage";

        /// <summary>Reads a .docx, a flat OPC package (Word's WordOpenXML) or plain text (a paragraph per line).</summary>
        public static DocxContent Load(byte[] data)
        {
            DocxContent content = new DocxContent();
            // Any data that does not start with "PK" and holds no flat OPC namespace is taken as
            // UTF-8 text, whatever its real encoding.
            if (data.Length > 1 && data[0] == 'P' && data[1] == 'K')
            {
                using (WordprocessingDocument document = WordprocessingDocument.Open(new MemoryStream(data), false))
                {
                    MainDocumentPart main = document.MainDocumentPart;
                    // Only the edit mode is read and a protection password is not, so Save writes
                    // the protection back without one, unlike Word.
                    content.Protection = main.DocumentSettingsPart?.Settings?.GetFirstChild<DocumentProtection>()?.Edit?.InnerText;
                    content.ReadBody(main.Document.Body, id => ReadAll(main.GetPartById(id).GetStream()));
                }
                return content;
            }
            string text = Encoding.UTF8.GetString(data).TrimStart('\uFEFF');
            if (text.Contains(PackageNs))
            {
                content.ReadFlatOpc(XDocument.Parse(text));
                return content;
            }
            string[] lines = text.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
            int count = lines.Length > 1 && lines[lines.Length - 1] == "" ? lines.Length - 1 : lines.Length;
            for (int i = 0; i < count; i++)
            {
                content.Paragraphs.Add(new List<Item> { new Item(ItemKind.Text, lines[i]) });
            }
            return content;
        }

        /// <summary>Writes the content as a .docx package.</summary>
        public byte[] Save()
        {
            MemoryStream stream = new MemoryStream();
            using (WordprocessingDocument document = WordprocessingDocument.Create(stream, WordprocessingDocumentType.Document))
            {
                MainDocumentPart main = document.AddMainDocumentPart();
                Body body = new Body();
                Dictionary<string, int> bookmarkIds = new Dictionary<string, int>();
                uint pictureId = 1;
                foreach (List<Item> items in Paragraphs)
                {
                    Paragraph paragraph = new Paragraph();
                    foreach (Item item in items)
                    {
                        switch (item.Kind)
                        {
                            case ItemKind.Text:
                                if (item.Text.Length > 0)
                                {
                                    paragraph.Append(new Run(new Text(item.Text) { Space = SpaceProcessingModeValues.Preserve }));
                                }
                                break;
                            case ItemKind.Picture:
                                ImagePart imagePart = main.AddImagePart(ImageType(item.Image));
                                imagePart.FeedData(new MemoryStream(item.Image));
                                paragraph.Append(new Run(PictureDrawing(main.GetIdOfPart(imagePart), pictureId++, item)));
                                break;
                            case ItemKind.BookmarkStart:
                                bookmarkIds[item.Text] = bookmarkIds.Count + 1;
                                paragraph.Append(new BookmarkStart { Name = item.Text, Id = bookmarkIds[item.Text].ToString() });
                                break;
                            case ItemKind.BookmarkEnd:
                                if (bookmarkIds.TryGetValue(item.Text, out int bookmarkId))
                                {
                                    paragraph.Append(new BookmarkEnd { Id = bookmarkId.ToString() });
                                }
                                break;
                            case ItemKind.EditableStart:
                                paragraph.Append(new PermStart { Id = item.Id, EditorGroup = RangePermissionEditingGroupValues.Everyone });
                                break;
                            case ItemKind.EditableEnd:
                                paragraph.Append(new PermEnd { Id = item.Id });
                                break;
                            case ItemKind.FieldStart:
                                paragraph.Append(new Run(new FieldChar { FieldCharType = FieldCharValues.Begin }),
                                    new Run(new FieldCode(item.Text) { Space = SpaceProcessingModeValues.Preserve }),
                                    new Run(new FieldChar { FieldCharType = FieldCharValues.Separate }));
                                break;
                            case ItemKind.FieldEnd:
                                paragraph.Append(new Run(new FieldChar { FieldCharType = FieldCharValues.End }));
                                break;
                        }
                    }
                    body.Append(paragraph);
                }
                body.Append(new SectionProperties(
                    new PageSize { Width = Twips(PageWidth), Height = Twips(PageHeight), Orient = Landscape ? PageOrientationValues.Landscape : PageOrientationValues.Portrait },
                    new PageMargin
                    {
                        Top = (int)Twips(TopMargin), Bottom = (int)Twips(BottomMargin), Left = Twips(LeftMargin), Right = Twips(RightMargin),
                        Header = Twips(HeaderDistance), Footer = Twips(FooterDistance)
                    }));
                // The package gets only the main part, its images and, when protected, a settings
                // part, with no styles, fonts or theme parts, unlike a .docx saved by Word.
                main.Document = new Document(body);
                if (Protection != null)
                {
                    main.AddNewPart<DocumentSettingsPart>().Settings = new Settings(new DocumentProtection
                    {
                        Edit = new EnumValue<DocumentProtectionValues>(new DocumentProtectionValues(Protection)),
                        Enforcement = true
                    });
                }
            }
            return stream.ToArray();
        }

        /// <summary>The content as a flat OPC package, the form of Word's WordOpenXML.</summary>
        public string ToFlatOpc()
        {
            using (WordprocessingDocument document = WordprocessingDocument.Open(new MemoryStream(Save()), false))
            {
                return document.ToFlatOpcString();
            }
        }

        private void ReadFlatOpc(XDocument package)
        {
            XNamespace pkg = PackageNs;
            Dictionary<string, XElement> parts = package.Root.Elements(pkg + "part").ToDictionary(p => (string)p.Attribute(pkg + "name"));
            XElement main = parts.Values.First(p => ((string)p.Attribute(pkg + "contentType")).Contains("document.main+xml"));
            string mainName = (string)main.Attribute(pkg + "name");
            string mainFolder = mainName.Substring(0, mainName.LastIndexOf('/') + 1);
            Dictionary<string, string> targets = new Dictionary<string, string>();
            if (parts.TryGetValue(mainFolder + "_rels" + mainName.Substring(mainFolder.Length - 1) + ".rels", out XElement rels))
            {
                foreach (XElement relationship in rels.Descendants().Where(e => e.Name.LocalName == "Relationship"))
                {
                    string target = (string)relationship.Attribute("Target");
                    targets[(string)relationship.Attribute("Id")] = target.StartsWith("/") ? target : mainFolder + target;
                }
            }
            foreach (XElement part in parts.Values)
            {
                XElement settings = part.Descendants().FirstOrDefault(e => e.Name.LocalName == "documentProtection");
                if (settings != null)
                {
                    Protection = (string)settings.Attributes().FirstOrDefault(a => a.Name.LocalName == "edit");
                }
            }
            Document document = new Document(main.Element(pkg + "xmlData").Elements().First().ToString());
            ReadBody(document.Body, id => Convert.FromBase64String((string)parts[targets[id]].Element(pkg + "binaryData")));
        }

        private void ReadBody(Body body, Func<string, byte[]> image)
        {
            SectionProperties section = body.Elements<SectionProperties>().LastOrDefault();
            PageSize size = section?.GetFirstChild<PageSize>();
            if (size != null)
            {
                PageWidth = (size.Width?.Value ?? 11906) / 20.0;
                PageHeight = (size.Height?.Value ?? 16838) / 20.0;
                Landscape = size.Orient != null && size.Orient.Value == PageOrientationValues.Landscape;
            }
            PageMargin margin = section?.GetFirstChild<PageMargin>();
            if (margin != null)
            {
                TopMargin = (margin.Top?.Value ?? 1440) / 20.0;
                BottomMargin = (margin.Bottom?.Value ?? 1440) / 20.0;
                LeftMargin = (margin.Left?.Value ?? 1800) / 20.0;
                RightMargin = (margin.Right?.Value ?? 1800) / 20.0;
                HeaderDistance = (margin.Header?.Value ?? 851) / 20.0;
                FooterDistance = (margin.Footer?.Value ?? 992) / 20.0;
            }
            Dictionary<string, string> bookmarkNames = new Dictionary<string, string>();
            StringBuilder fieldCode = null;
            // Paragraphs inside tables are read like body paragraphs, so a table's cells come back
            // as plain paragraphs one after another and the table itself is gone; headers and
            // footers are not read.
            foreach (Paragraph paragraph in body.Descendants<Paragraph>())
            {
                List<Item> items = new List<Item>();
                ReadInline(paragraph, items, image, bookmarkNames, ref fieldCode);
                Paragraphs.Add(items);
            }
        }

        private static void ReadInline(OpenXmlElement element, List<Item> items, Func<string, byte[]> image, Dictionary<string, string> bookmarkNames, ref StringBuilder fieldCode)
        {
            foreach (OpenXmlElement child in element.ChildElements)
            {
                switch (child)
                {
                    case Text text:
                        items.Add(new Item(ItemKind.Text, text.Text));
                        break;
                    case TabChar _:
                        items.Add(new Item(ItemKind.Text, "\t"));
                        break;
                    case Drawing drawing:
                        A.Blip blip = drawing.Descendants<A.Blip>().FirstOrDefault();
                        DW.Extent extent = drawing.Descendants<DW.Extent>().FirstOrDefault();
                        if (blip?.Embed != null)
                        {
                            items.Add(new Item(ItemKind.Picture, "/")
                            {
                                Image = image(blip.Embed.Value),
                                AltText = drawing.Descendants<DW.DocProperties>().FirstOrDefault()?.Description?.Value,
                                Width = (extent?.Cx?.Value ?? 0) / 12700.0,
                                Height = (extent?.Cy?.Value ?? 0) / 12700.0
                            });
                        }
                        break;
                    case BookmarkStart start:
                        bookmarkNames[start.Id] = start.Name;
                        if (start.Name != "_GoBack")
                        {
                            items.Add(new Item(ItemKind.BookmarkStart, start.Name));
                        }
                        break;
                    case BookmarkEnd end:
                        if (bookmarkNames.TryGetValue(end.Id, out string name) && name != "_GoBack")
                        {
                            items.Add(new Item(ItemKind.BookmarkEnd, name));
                        }
                        break;
                    case PermStart permStart:
                        items.Add(new Item(ItemKind.EditableStart) { Id = permStart.Id?.Value ?? 0 });
                        break;
                    case PermEnd permEnd:
                        items.Add(new Item(ItemKind.EditableEnd) { Id = permEnd.Id?.Value ?? 0 });
                        break;
                    case Hyperlink hyperlink:
                        // Only the anchor is kept, so a hyperlink to an outside address, which
                        // carries a relationship id instead, becomes HYPERLINK with an empty
                        // target.
                        items.Add(new Item(ItemKind.FieldStart, "HYPERLINK \"" + hyperlink.Anchor?.Value + "\""));
                        ReadInline(hyperlink, items, image, bookmarkNames, ref fieldCode);
                        items.Add(new Item(ItemKind.FieldEnd));
                        break;
                    case SimpleField field:
                        items.Add(new Item(ItemKind.FieldStart, field.Instruction?.Value));
                        ReadInline(field, items, image, bookmarkNames, ref fieldCode);
                        items.Add(new Item(ItemKind.FieldEnd));
                        break;
                    case FieldChar fieldChar when fieldChar.FieldCharType.Value == FieldCharValues.Begin:
                        fieldCode = new StringBuilder();
                        break;
                    case FieldCode code:
                        fieldCode?.Append(code.Text);
                        break;
                    case FieldChar fieldChar when fieldChar.FieldCharType.Value == FieldCharValues.Separate:
                        items.Add(new Item(ItemKind.FieldStart, fieldCode?.ToString().Trim()));
                        fieldCode = null;
                        break;
                    case FieldChar fieldChar when fieldChar.FieldCharType.Value == FieldCharValues.End:
                        if (fieldCode != null)
                        {
                            items.Add(new Item(ItemKind.FieldStart, fieldCode.ToString().Trim()));
                            fieldCode = null;
                        }
                        items.Add(new Item(ItemKind.FieldEnd));
                        break;
                    case ParagraphProperties _:
                    case RunProperties _:
                        break;
                    // Elements with no case here, such as line and page breaks, are walked only
                    // for their children, so a break adds nothing, while Word keeps it.
                    default:
                        ReadInline(child, items, image, bookmarkNames, ref fieldCode);
                        break;
                }
            }
        }

        private static Drawing PictureDrawing(string relationshipId, uint id, Item item)
        {
            long cx = (long)(item.Width * 12700), cy = (long)(item.Height * 12700);
            return new Drawing(new DW.Inline(
                new DW.Extent { Cx = cx, Cy = cy },
                new DW.DocProperties { Id = id, Name = "Picture " + id, Description = item.AltText },
                new A.Graphic(new A.GraphicData(
                    new PIC.Picture(
                        new PIC.NonVisualPictureProperties(new PIC.NonVisualDrawingProperties { Id = id, Name = "Picture " + id }, new PIC.NonVisualPictureDrawingProperties()),
                        new PIC.BlipFill(new A.Blip { Embed = relationshipId }, new A.Stretch(new A.FillRectangle())),
                        new PIC.ShapeProperties(new A.Transform2D(new A.Offset { X = 0, Y = 0 }, new A.Extents { Cx = cx, Cy = cy }), new A.PresetGeometry { Preset = A.ShapeTypeValues.Rectangle }))
                ) { Uri = "http://schemas.openxmlformats.org/drawingml/2006/picture" })));
        }

        private static PartTypeInfo ImageType(byte[] image)
        {
            // JPEG and GIF are told apart by their first bytes, and any other image goes into a
            // PNG part whatever its format, where Word keeps the picture's own type.
            if (image.Length > 1 && image[0] == 0xFF && image[1] == 0xD8)
            {
                return ImagePartType.Jpeg;
            }
            return image.Length > 2 && image[0] == 'G' && image[1] == 'I' ? ImagePartType.Gif : ImagePartType.Png;
        }

        private static uint Twips(double points)
        {
            return (uint)Math.Round(points * 20);
        }

        private static byte[] ReadAll(Stream stream)
        {
            using (MemoryStream memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                stream.Dispose();
                return memory.ToArray();
            }
        }
    }
}
