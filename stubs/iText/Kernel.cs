// Stand-in for iText 7 (itext7), which is not served here: the kernel, font, colour and image
// members that src calls, handing on to PDFsharp. A document opens a template PDF from its reader
// and saves into its writer's stream; fonts come from Debian's fonts-dejavu-core package.
using System.IO;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf.IO;

namespace iText.Kernel.Pdf
{
    public class PdfReader
    {
        internal readonly Stream Stream;

        public PdfReader(Stream stream) => Stream = stream;
    }

    public class PdfWriter
    {
        internal readonly Stream Stream;

        public PdfWriter(Stream stream) => Stream = stream;
    }

    /// <summary>
    /// The template PDF that the reader holds, opened for change, or a new one; closing it writes
    /// the whole document into the writer's stream and closes that stream.
    /// </summary>
    public class PdfDocument
    {
        internal readonly PdfSharp.Pdf.PdfDocument Pdf;
        private readonly PdfWriter _writer;

        public PdfDocument(PdfReader reader, PdfWriter writer)
        {
            Pdf = PdfSharp.Pdf.IO.PdfReader.Open(reader.Stream, PdfDocumentOpenMode.Modify);
            _writer = writer;
        }

        /// <summary>A new, empty document, written into the writer's stream when it is closed.</summary>
        public PdfDocument(PdfWriter writer)
        {
            Pdf = new PdfSharp.Pdf.PdfDocument();
            _writer = writer;
        }

        public void Close() => Pdf.Save(_writer.Stream, true);
    }
}

namespace iText.Kernel.Pdf.Extgstate
{
    // src names this namespace (PDFStudentsGrade.cs) but calls nothing in it; a namespace only
    // exists with a type in it.
    internal static class GraphicsState
    {
    }
}

namespace iText.IO.Font.Constants
{
    public static class StandardFonts
    {
        public const string HELVETICA = "Helvetica";
    }
}

namespace iText.Kernel.Font
{
    public class PdfFont
    {
        internal readonly string Family;

        internal PdfFont(string family) => Family = family;

        internal XFont Sized(float size) => DejaVuFonts.Font(Family, size);
    }

    public static class PdfFontFactory
    {
        public static PdfFont CreateFont(string fontProgram) => new PdfFont(fontProgram);
    }

    /// <summary>
    /// PDFsharp finds no fonts on Linux by itself: every family (Helvetica is the one src names)
    /// is drawn with DejaVu Sans from the fonts-dejavu-core package.
    /// </summary>
    internal class DejaVuFonts : IFontResolver
    {
        private const string Folder = "/usr/share/fonts/truetype/dejavu/";

        static DejaVuFonts()
        {
            if (GlobalFontSettings.FontResolver == null)
                GlobalFontSettings.FontResolver = new DejaVuFonts();
        }

        internal static XFont Font(string family, float size) => new XFont(family, size);

        public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic) =>
            new FontResolverInfo("DejaVuSans");

        public byte[] GetFont(string faceName) => File.ReadAllBytes(Folder + faceName + ".ttf");
    }
}

namespace iText.Kernel.Colors
{
    public abstract class Color
    {
        internal readonly XColor Value;

        private protected Color(int red, int green, int blue) => Value = XColor.FromArgb(red, green, blue);
    }

    public class DeviceRgb : Color
    {
        public DeviceRgb(int r, int g, int b) : base(r, g, b)
        {
        }
    }

    public static class ColorConstants
    {
        public static readonly Color BLACK = new DeviceRgb(0, 0, 0);
        public static readonly Color BLUE = new DeviceRgb(0, 0, 255);
    }
}

namespace iText.IO.Image
{
    public class ImageData
    {
        internal readonly XImage Image;

        internal ImageData(XImage image) => Image = image;
    }

    public static class ImageDataFactory
    {
        /// <summary>A JPEG, PNG or BMP file, read whole.</summary>
        public static ImageData Create(string filename) =>
            new ImageData(XImage.FromStream(new MemoryStream(File.ReadAllBytes(filename))));
    }
}
