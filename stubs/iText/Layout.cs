// Stand-in for iText 7 (itext7), which is not served here: the layout members that src calls
// (document, paragraphs, tables of cells, images), handing on to PDFsharp, which draws them.
using System;
using System.Collections.Generic;
using System.Linq;
using iText.IO.Font.Constants;
using iText.IO.Image;
using iText.Kernel.Colors;
using iText.Kernel.Font;
using iText.Kernel.Pdf;
using iText.Layout.Borders;
using iText.Layout.Element;
using iText.Layout.Properties;
using PdfSharp.Drawing;

namespace iText.Layout
{
    /// <summary>
    /// Lays elements out one under another, from the top of the first page of the PDF document
    /// (over what a template page holds already) and on over as many pages as they take: the
    /// pages that the document has, then new ones of the same size. Margins are 36 points.
    /// </summary>
    public class Document
    {
        private const float Margin = 36;
        private readonly PdfDocument _pdf;
        private int _page = -1;
        private XGraphics _gfx;
        private float _y;

        public Document(PdfDocument pdfDoc)
        {
            _pdf = pdfDoc;
            NextPage();
        }

        /// <summary>
        /// A slice that does not fit under the last one goes to the next page; blank space that
        /// does not fit is dropped.
        /// </summary>
        public void Add(BlockElement element)
        {
            var slices = element.Slices(_gfx, (float)_gfx.PageSize.Width - 2 * Margin).ToList();
            foreach (var slice in slices)
            {
                if (_y + slice.Height > _gfx.PageSize.Height - Margin && _y > Margin)
                {
                    NextPage();
                    if (slice.Draw == null)
                        continue;
                }
                slice.Draw?.Invoke(_gfx, Margin, _y, slice.Height);
                _y += slice.Height;
            }
        }

        /// <summary>Writes the PDF into the writer's stream.</summary>
        public void Close()
        {
            _gfx.Dispose();
            _pdf.Close();
        }

        private void NextPage()
        {
            _gfx?.Dispose();
            var pages = _pdf.Pdf.Pages;
            if (++_page == pages.Count)
            {
                var page = pages.Add();
                if (_page > 0)
                {
                    page.Width = pages[_page - 1].Width;
                    page.Height = pages[_page - 1].Height;
                }
            }
            _gfx = XGraphics.FromPdfPage(pages[_page], XGraphicsPdfPageOptions.Append);
            _y = Margin;
        }
    }
}

namespace iText.Layout.Element
{
    /// <summary>Draws a slice with its left edge and top at (x, y) in a box of the given height.</summary>
    internal delegate void Drawer(XGraphics gfx, float x, float y, float height);

    /// <summary>A horizontal band of an element; blank space has no Draw.</summary>
    internal record Slice(float Height, Drawer Draw = null);

    /// <summary>
    /// What a document or a cell stacks: it cuts itself into slices for a given width, so that
    /// the document can turn the page between two of them.
    /// </summary>
    public abstract class BlockElement
    {
        internal float MarginTop;
        internal HorizontalAlignment Alignment;

        internal abstract IEnumerable<Slice> Slices(XGraphics gfx, float width);
    }

    public abstract class BlockElement<T> : BlockElement where T : BlockElement<T>
    {
        public T SetMarginTop(float value)
        {
            MarginTop = value;
            return (T)this;
        }

        /// <summary>Places an element narrower than its space (an image); the rest fill it.</summary>
        public T SetHorizontalAlignment(HorizontalAlignment alignment)
        {
            Alignment = alignment;
            return (T)this;
        }
    }

    /// <summary>
    /// Text wrapped at spaces and at line breaks (a word wider than the line is cut), in
    /// Helvetica 12 black and left-aligned unless set otherwise, with 4 points above and below.
    /// </summary>
    public class Paragraph : BlockElement<Paragraph>
    {
        private readonly string _text;
        private PdfFont _font = PdfFontFactory.CreateFont(StandardFonts.HELVETICA);
        private float _size = 12, _left, _right, _paddingTop, _paddingBottom, _marginBottom = 4;
        private Color _color = ColorConstants.BLACK;
        private TextAlignment _textAlignment;

        public Paragraph(string text)
        {
            _text = text ?? "";
            MarginTop = 4;
        }

        public Paragraph SetFont(PdfFont font) { _font = font; return this; }
        public Paragraph SetFontSize(float fontSize) { _size = fontSize; return this; }
        public Paragraph SetFontColor(Color fontColor) { _color = fontColor; return this; }
        public Paragraph SetTextAlignment(TextAlignment alignment) { _textAlignment = alignment; return this; }
        public Paragraph SetMarginLeft(float value) { _left = value; return this; }
        public Paragraph SetMarginRight(float value) { _right = value; return this; }
        public Paragraph SetPaddingTop(float value) { _paddingTop = value; return this; }
        public Paragraph SetPaddingBottom(float value) { _paddingBottom = value; return this; }

        /// <summary>A paragraph draws no border, and NO_BORDER is the one border there is.</summary>
        public Paragraph SetBorderTop(Border border) => this;

        internal override IEnumerable<Slice> Slices(XGraphics gfx, float width)
        {
            var font = _font.Sized(_size);
            var brush = new XSolidBrush(_color.Value);
            float inner = width - _left - _right;
            yield return new Slice(MarginTop + _paddingTop);
            foreach (var line in Lines(gfx, font, inner))
            {
                float free = inner - (float)gfx.MeasureString(line, font).Width;
                float shift = _left + (_textAlignment == TextAlignment.CENTER ? free / 2 : _textAlignment == TextAlignment.RIGHT ? free : 0);
                yield return new Slice((float)font.GetHeight(),
                    (g, x, y, h) => g.DrawString(line, font, brush, x + shift, y, XStringFormats.TopLeft));
            }
            yield return new Slice(_paddingBottom + _marginBottom);
        }

        private IEnumerable<string> Lines(XGraphics gfx, XFont font, float width)
        {
            bool Fits(string s) => gfx.MeasureString(s, font).Width <= width;
            foreach (var text in _text.Split('\n'))
            {
                var line = "";
                foreach (var word in text.Split(' '))
                {
                    var longer = line.Length == 0 ? word : line + " " + word;
                    if (Fits(longer))
                    {
                        line = longer;
                        continue;
                    }
                    if (line.Length > 0)
                        yield return line;
                    line = word;
                    while (line.Length > 1 && !Fits(line))
                    {
                        int cut = line.Length - 1;
                        while (cut > 1 && !Fits(line[..cut]))
                            cut--;
                        yield return line[..cut];
                        line = line[cut..];
                    }
                }
                yield return line;
            }
        }
    }

    /// <summary>An image, at its own size (at most the width it has) or at a share of that width.</summary>
    public class Image : BlockElement<Image>
    {
        private readonly ImageData _data;
        private UnitValue _width;

        public Image(ImageData img) => _data = img;

        public Image SetWidth(UnitValue width)
        {
            _width = width;
            return this;
        }

        internal override IEnumerable<Slice> Slices(XGraphics gfx, float width)
        {
            var image = _data.Image;
            float w = _width != null ? width * _width.Value / 100 : Math.Min((float)image.PointWidth, width);
            float h = w * image.PixelHeight / image.PixelWidth;
            float shift = Alignment == HorizontalAlignment.CENTER ? (width - w) / 2 : 0;
            yield return new Slice(MarginTop);
            yield return new Slice(h, (g, x, y, _) => g.DrawImage(image, x + shift, y, w, h));
        }
    }

    /// <summary>
    /// A box of elements stacked at its top, inside a padding of 2 points, inside a margin of 0,
    /// with a black border of half a point unless set otherwise.
    /// </summary>
    public class Cell : BlockElement<Cell>
    {
        private readonly List<BlockElement> _content = new();
        private Border _border = Border.Thin;
        private Color _background;
        private float _margin, _padding = 2;

        public Cell Add(BlockElement element)
        {
            _content.Add(element);
            return this;
        }

        public Cell SetBorder(Border border) { _border = border; return this; }
        public Cell SetBackgroundColor(Color backgroundColor) { _background = backgroundColor; return this; }
        public Cell SetMargin(float value) { _margin = value; return this; }
        public Cell SetPadding(float value) { _padding = value; return this; }

        /// <summary>TOP, the one alignment there is, is where the content sits anyway.</summary>
        public Cell SetVerticalAlignment(VerticalAlignment alignment) => this;

        /// <summary>One slice as tall as the content; drawn in a taller box, it fills that box.</summary>
        internal override IEnumerable<Slice> Slices(XGraphics gfx, float width)
        {
            float inset = _margin + _padding;
            var content = _content.SelectMany(e => e.Slices(gfx, width - 2 * inset)).ToList();
            yield return new Slice(content.Sum(s => s.Height) + 2 * inset, (g, x, y, height) =>
            {
                var box = new XRect(x + _margin, y + _margin, width - 2 * _margin, height - 2 * _margin);
                if (_background != null)
                    g.DrawRectangle(new XSolidBrush(_background.Value), box);
                float top = y + inset;
                foreach (var slice in content)
                {
                    slice.Draw?.Invoke(g, x + inset, top, slice.Height);
                    top += slice.Height;
                }
                if (_border.Width > 0)
                    g.DrawRectangle(new XPen(XColors.Black, _border.Width), box);
            });
        }
    }

    /// <summary>
    /// Cells in rows of as many as there are columns, across the whole width, the columns sharing
    /// it in the given proportions; a row is as tall as its tallest cell and does not split.
    /// </summary>
    public class Table : BlockElement<Table>
    {
        private readonly float[] _percents;
        private readonly List<Cell> _cells = new();

        public Table(UnitValue[] columnWidths) => _percents = columnWidths.Select(w => w.Value).ToArray();

        public Table(int numColumns) : this(UnitValue.CreatePercentArray(Enumerable.Repeat(1f, numColumns).ToArray()))
        {
        }

        public Table AddCell(Cell cell)
        {
            _cells.Add(cell);
            return this;
        }

        public Table AddCell(string content) => AddCell(new Cell().Add(new Paragraph(content)));

        internal override IEnumerable<Slice> Slices(XGraphics gfx, float width)
        {
            var widths = _percents.Select(p => width * p / 100).ToArray();
            yield return new Slice(MarginTop);
            for (int first = 0; first < _cells.Count; first += widths.Length)
            {
                var row = _cells.Skip(first).Take(widths.Length).Select((c, i) => c.Slices(gfx, widths[i]).Single()).ToList();
                yield return new Slice(row.Max(s => s.Height), (g, x, y, height) =>
                {
                    for (int i = 0; i < row.Count; x += widths[i++])
                        row[i].Draw(g, x, y, height);
                });
            }
        }
    }
}

namespace iText.Layout.Properties
{
    public enum HorizontalAlignment { LEFT, CENTER }

    public enum TextAlignment { LEFT, CENTER, RIGHT }

    public enum VerticalAlignment { TOP }

    /// <summary>A share of the width there is, in percent.</summary>
    public class UnitValue
    {
        internal readonly float Value;

        private UnitValue(float value) => Value = value;

        public static UnitValue CreatePercentValue(float percent) => new UnitValue(percent);

        /// <summary>Relative widths, turned into percents that add up to 100.</summary>
        public static UnitValue[] CreatePercentArray(float[] columnWidths) =>
            columnWidths.Select(w => new UnitValue(100 * w / columnWidths.Sum())).ToArray();
    }
}

namespace iText.Layout.Borders
{
    public class Border
    {
        public static readonly Border NO_BORDER = new Border(0);
        internal static readonly Border Thin = new Border(0.5f);
        internal readonly float Width;

        private Border(float width) => Width = width;
    }
}
