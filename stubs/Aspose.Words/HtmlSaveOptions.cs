// Stands for Aspose.Words: save options and the HTML writer (a <p> per paragraph, pictures as <img>).
using System;
using System.Globalization;
using System.IO;
using System.Text;
using Aspose.Words.Drawing;

namespace Aspose.Words.Saving
{
    public abstract class SaveOptions
    {
    }

    public class HtmlSaveOptions : SaveOptions
    {
        private readonly SaveFormat saveFormat;
        public HtmlSaveOptions(SaveFormat saveFormat) => this.saveFormat = saveFormat;
        public string ImagesFolder { get; set; }
        public bool ExportImagesAsBase64 { get; set; }
        /// <summary>
        /// ExportFontsAsBase64 and ExportRelativeFontSize are stored but never read by Write, and
        /// the constructor's saveFormat is kept unused, whereas Aspose.Words applies these options
        /// to the HTML it writes.
        /// </summary>
        public bool ExportFontsAsBase64 { get; set; }
        public bool ExportRelativeFontSize { get; set; }

        internal void Write(Document document, string fileName)
        {
            StringBuilder html = new StringBuilder("<html><head><meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\" /></head><body>\r\n");
            int imageCount = 0;
            foreach (Node paragraph in document.Descendants(NodeType.Paragraph, true))
            {
                StringBuilder content = new StringBuilder();
                foreach (Node node in ((Paragraph)paragraph).Descendants(NodeType.Any, true))
                {
                    if (node is Run run)
                    {
                        content.Append(Escape(run.Text));
                    }
                    else if (node is Shape shape && shape.ImageBytes != null)
                    {
                        content.Append(ImageTag(shape, fileName, ++imageCount));
                    }
                }
                html.Append("<p>").Append(content.Length == 0 ? "&#xa0;" : content.ToString()).Append("</p>\r\n");
            }
            html.Append("</body></html>\r\n");
            File.WriteAllText(fileName, html.ToString(), new UTF8Encoding(false));
        }

        // The picture as a file in ImagesFolder (or a data URI) and its <img> tag.
        private string ImageTag(Shape shape, string fileName, int number)
        {
            byte[] bytes = shape.ImageBytes;
            string type = bytes.Length > 1 && bytes[0] == 0xFF && bytes[1] == 0xD8 ? "jpeg"
                : bytes.Length > 2 && bytes[0] == 'G' && bytes[1] == 'I' && bytes[2] == 'F' ? "gif" : "png";
            string src;
            if (ExportImagesAsBase64)
            {
                src = "data:image/" + type + ";base64," + Convert.ToBase64String(bytes);
            }
            else
            {
                string folder = string.IsNullOrEmpty(ImagesFolder) ? Path.GetDirectoryName(Path.GetFullPath(fileName)) : ImagesFolder;
                Directory.CreateDirectory(folder);
                src = Path.GetFullPath(Path.Combine(folder, Path.GetFileNameWithoutExtension(fileName) + "." + number.ToString("000") + "." + type));
                File.WriteAllBytes(src, bytes);
            }
            return "<img src=\"" + src + "\" width=\"" + Pixels(shape.Width) + "\" height=\"" + Pixels(shape.Height)
                + "\" alt=\"" + Escape(shape.AlternativeText) + "\" />";
        }

        private static string Pixels(double points) => Math.Round(points * 96 / 72).ToString(CultureInfo.InvariantCulture);
        private static string Escape(string text) => (text ?? "").Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;").Replace("\u00A0", "&#xa0;");
    }
}
