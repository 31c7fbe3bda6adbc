// Stands for Aspose.Words: an inline picture.
using StubsOpenXml;

namespace Aspose.Words.Drawing
{
    public class Shape : Node
    {
        // The picture's bytes (PNG, JPEG or GIF).
        internal byte[] ImageBytes;
        internal Shape() { }
        public override NodeType NodeType => NodeType.Shape;
        public string AlternativeText { get; set; }

        /// <summary>Size in points.</summary>
        public double Width { get; set; }
        public double Height { get; set; }

        internal override Item ToItem()
        {
            if (ImageBytes == null)
            {
                return null;
            }
            return new Item(ItemKind.Picture, "/") { Image = ImageBytes, AltText = AlternativeText, Width = Width, Height = Height };
        }
    }
}
