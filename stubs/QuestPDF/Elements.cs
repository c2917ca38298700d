// Stand-in for the QuestPDF library: the layout. Every element measures itself for a width
// (natural width and height), draws itself into a box, and the ones that can run over a page
// (columns, tables and what wraps them) split at a height. The renderer flows each page's content
// over as many PDF pages as it takes, with the header and footer on every one.
using System.Text.RegularExpressions;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using QuestPDF.Drawing;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;

namespace QuestPDF.Elements;

internal sealed class DocumentContainer : IDocumentContainer
{
    public List<PageDescriptor> Pages { get; } = new();
}

internal class Slot : IContainer
{
    public Element? Child { get; private set; }

    /// <summary>
    /// The element that this slot is the inside of.
    /// </summary>
    public Element? Owner { get; init; }

    public Element Element => Child ?? Empty.Instance;

    public T Put<T>(T element) where T : Element
    {
        if (Child != null)
            throw new InvalidOperationException("The container already has content.");
        Child = element;
        return element;
    }
}

internal sealed class CellSlot : Slot, ITableCellContainer
{
    public int Span { get; set; } = 1;
}

internal enum SpanKind
{
    Text,
    PageNumber,
    TotalPages
}

/// <summary>
/// What measuring and drawing need: the graphics (a measure context or a page), the page's
/// default text style and the page numbers.
/// </summary>
internal sealed class Layout
{
    private readonly Dictionary<(string, float, bool), XFont> _fonts;

    public Layout(XGraphics graphics, TextStyle style, Dictionary<(string, float, bool), XFont> fonts)
    {
        Graphics = graphics;
        Style = style;
        _fonts = fonts;
    }

    public XGraphics Graphics { get; }
    public TextStyle Style { get; }
    public int PageNumber { get; init; } = 1;
    public int TotalPages { get; init; } = 1;

    public XFont Font(TextStyle style)
    {
        var key = (style.Family ?? "Arial", style.Size ?? 12f, style.Bold ?? false);
        if (!_fonts.TryGetValue(key, out var font))
            _fonts[key] = font = new XFont(key.Item1, key.Item2, key.Item3 ? XFontStyleEx.Bold : XFontStyleEx.Regular,
                new XPdfFontOptions(PdfFontEncoding.Unicode));
        return font;
    }

    public float Width(string text, XFont font) => text.Length == 0 ? 0 : (float)Graphics.MeasureString(text, font).Width;

    /// <summary>
    /// A colour written #RRGGBB; black when none is given.
    /// </summary>
    public static XColor Color(string? hex)
    {
        // The colour is read as six hex digits of red, green and blue with no alpha, whereas
        // QuestPDF also accepts colours written #RGB, #ARGB or #AARRGGBB.
        var value = Convert.ToInt32((hex ?? "#000000").TrimStart('#'), 16);
        return XColor.FromArgb(value >> 16, (value >> 8) & 255, value & 255);
    }
}

/// <summary>
/// Elements that keep the default Split (text, rows and images among them) are never divided
/// between pages in this stub, whereas QuestPDF breaks text between lines and lets row items carry
/// on to the next page.
/// </summary>
internal abstract class Element
{
    /// <summary>
    /// The width the element wants (at most the given one) and the height it takes at it.
    /// </summary>
    public abstract (float Width, float Height) Measure(Layout layout, float width);

    public abstract void Draw(Layout layout, float x, float y, float width, float height);

    /// <summary>
    /// The part that fits in the height and the rest; no head when nothing fits.
    /// </summary>
    public virtual (Element? Head, Element? Tail) Split(Layout layout, float width, float height) => (null, this);
}

internal sealed class Empty : Element
{
    public static readonly Empty Instance = new();

    public override (float Width, float Height) Measure(Layout layout, float width) => (0, 0);

    public override void Draw(Layout layout, float x, float y, float width, float height)
    {
    }
}

/// <summary>
/// An element around one child.
/// </summary>
internal abstract class Wrapper : Element
{
    protected Wrapper() => Inner = new Slot { Owner = this };

    public Slot Inner { get; private set; }

    protected Element Child => Inner.Element;

    /// <summary>
    /// Space it keeps free around the child: left, top, right, bottom.
    /// </summary>
    protected virtual (float L, float T, float R, float B) Inset => (0, 0, 0, 0);

    protected virtual bool CanSplit => true;

    public override (float Width, float Height) Measure(Layout layout, float width)
    {
        var (l, t, r, b) = Inset;
        var (w, h) = Child.Measure(layout, Math.Max(0, width - l - r));
        return (w + l + r, h + t + b);
    }

    public override void Draw(Layout layout, float x, float y, float width, float height)
    {
        var (l, t, r, b) = Inset;
        Child.Draw(layout, x + l, y + t, Math.Max(0, width - l - r), Math.Max(0, height - t - b));
    }

    public override (Element? Head, Element? Tail) Split(Layout layout, float width, float height)
    {
        if (!CanSplit)
            return (null, this);
        var (l, t, r, b) = Inset;
        var (head, tail) = Child.Split(layout, Math.Max(0, width - l - r), height - t - b);
        return (head == null ? null : With(head), tail == null ? null : With(tail));
    }

    private Wrapper With(Element child)
    {
        var copy = (Wrapper)MemberwiseClone();
        copy.Inner = new Slot { Owner = copy };
        copy.Inner.Put(child);
        return copy;
    }
}

internal sealed class PaddingElement : Wrapper
{
    private readonly (float, float, float, float) _inset;

    public PaddingElement(float left, float top, float right, float bottom) => _inset = (left, top, right, bottom);

    protected override (float L, float T, float R, float B) Inset => _inset;
}

internal sealed class BorderElement : Wrapper
{
    public float Thickness { get; init; }
    public string? Color { get; set; }

    public override void Draw(Layout layout, float x, float y, float width, float height)
    {
        base.Draw(layout, x, y, width, height);
        if (Thickness > 0)
            layout.Graphics.DrawRectangle(new XPen(Layout.Color(Color), Thickness), x, y, width, height);
    }
}

internal sealed class BackgroundElement : Wrapper
{
    private readonly string _color;

    public BackgroundElement(string color) => _color = color;

    public override void Draw(Layout layout, float x, float y, float width, float height)
    {
        layout.Graphics.DrawRectangle(new XSolidBrush(Layout.Color(_color)), x, y, width, height);
        base.Draw(layout, x, y, width, height);
    }
}

/// <summary>
/// Places the child at its own width or height (0 start, 0.5 middle, 1 end); an unset direction
/// gives the child all the room.
/// </summary>
internal sealed class AlignElement : Wrapper
{
    public float? Horizontal { get; init; }
    public float? Vertical { get; init; }

    public override void Draw(Layout layout, float x, float y, float width, float height)
    {
        var (w, h) = Child.Measure(layout, width);
        w = Horizontal == null ? width : Math.Min(w, width);
        h = Vertical == null ? height : Math.Min(h, height);
        Child.Draw(layout, x + (width - w) * (Horizontal ?? 0), y + (height - h) * (Vertical ?? 0), w, h);
    }
}

internal sealed class ConstrainedElement : Wrapper
{
    public float? MinWidth { get; init; }
    public float? MaxWidth { get; init; }
    public float? MinHeight { get; init; }
    public float? MaxHeight { get; init; }

    protected override bool CanSplit => MinHeight == null && MaxHeight == null;

    public override (float Width, float Height) Measure(Layout layout, float width)
    {
        var room = Math.Min(width, MaxWidth ?? width);
        var (w, h) = Child.Measure(layout, room);
        h = Math.Max(h, MinHeight ?? 0);
        return (Math.Min(Math.Max(w, MinWidth ?? 0), room), Math.Min(h, MaxHeight ?? h));
    }

    public override void Draw(Layout layout, float x, float y, float width, float height) =>
        Child.Draw(layout, x, y, Math.Min(width, MaxWidth ?? width), Math.Min(height, MaxHeight ?? height));
}

internal sealed class RowElement : Element
{
    private readonly List<(Slot Slot, bool Relative, float Size)> _items = new();

    public Slot Add(bool relative, float size)
    {
        var slot = new Slot();
        _items.Add((slot, relative, size));
        return slot;
    }

    private float[] Widths(float width)
    {
        var free = Math.Max(0, width - _items.Where(i => !i.Relative).Sum(i => i.Size));
        var shares = _items.Where(i => i.Relative).Sum(i => i.Size);
        return _items.Select(i => i.Relative ? free * i.Size / shares : i.Size).ToArray();
    }

    public override (float Width, float Height) Measure(Layout layout, float width)
    {
        var widths = Widths(width);
        var height = _items.Select((item, i) => item.Slot.Element.Measure(layout, widths[i]).Height).DefaultIfEmpty(0).Max();
        return (_items.Any(i => i.Relative) ? width : Math.Min(width, widths.Sum()), height);
    }

    public override void Draw(Layout layout, float x, float y, float width, float height)
    {
        var widths = Widths(width);
        for (var i = 0; i < _items.Count; i++)
        {
            _items[i].Slot.Element.Draw(layout, x, y, widths[i], height);
            x += widths[i];
        }
    }
}

internal sealed class ColumnElement : Element
{
    public List<Slot> Items { get; private init; } = new();
    public float Spacing { get; set; }

    public override (float Width, float Height) Measure(Layout layout, float width)
    {
        var sizes = Items.Select(i => i.Element.Measure(layout, width)).ToList();
        return (sizes.Select(s => s.Width).DefaultIfEmpty(0).Max(), sizes.Sum(s => s.Height) + Spacing * Math.Max(0, Items.Count - 1));
    }

    public override void Draw(Layout layout, float x, float y, float width, float height)
    {
        foreach (var item in Items)
        {
            var h = item.Element.Measure(layout, width).Height;
            item.Element.Draw(layout, x, y, width, h);
            y += h + Spacing;
        }
    }

    public override (Element? Head, Element? Tail) Split(Layout layout, float width, float height)
    {
        var used = 0f;
        for (var i = 0; i < Items.Count; i++)
        {
            var h = Items[i].Element.Measure(layout, width).Height;
            if (used + h <= height + 0.01f)
            {
                used += h + Spacing;
                continue;
            }
            var (head, tail) = Items[i].Element.Split(layout, width, height - used);
            var headItems = Items.Take(i).Concat(Wrap(head)).ToList();
            return headItems.Count == 0
                ? (null, this)
                : (Copy(headItems), Copy(Wrap(head == null ? Items[i].Element : tail).Concat(Items.Skip(i + 1)).ToList()));
        }
        return (this, null);
    }

    private static IEnumerable<Slot> Wrap(Element? element)
    {
        if (element == null)
            yield break;
        var slot = new Slot();
        slot.Put(element);
        yield return slot;
    }

    private ColumnElement Copy(List<Slot> items) => new() { Items = items, Spacing = Spacing };
}

/// <summary>
/// Cells laid in rows over relative columns, each row as high as its highest cell; the header
/// rows repeat on every page the table runs over. A grid is a table of equal columns.
/// </summary>
internal sealed class TableElement : Element
{
    private List<float> _columns = new();
    private List<List<(CellSlot Cell, int Column)>> _header = new();
    private List<List<(CellSlot Cell, int Column)>> _rows = new();

    public static TableElement Create(List<float> columns, List<CellSlot> headerCells, List<CellSlot> cells) =>
        new() { _columns = columns, _header = Arrange(headerCells, columns.Count), _rows = Arrange(cells, columns.Count) };

    private static List<List<(CellSlot, int)>> Arrange(List<CellSlot> cells, int columns)
    {
        var rows = new List<List<(CellSlot, int)>>();
        var column = columns;
        foreach (var cell in cells)
        {
            cell.Span = Math.Clamp(cell.Span, 1, Math.Max(1, columns));
            if (column + cell.Span > columns)
            {
                rows.Add(new());
                column = 0;
            }
            rows[^1].Add((cell, column));
            column += cell.Span;
        }
        return rows;
    }

    private float[] Edges(float width)
    {
        var total = _columns.Sum();
        var edges = new float[_columns.Count + 1];
        for (var i = 0; i < _columns.Count; i++)
            edges[i + 1] = edges[i] + width * _columns[i] / total;
        return edges;
    }

    private static float RowHeight(Layout layout, List<(CellSlot Cell, int Column)> row, float[] edges) =>
        row.Select(c => c.Cell.Element.Measure(layout, edges[c.Column + c.Cell.Span] - edges[c.Column]).Height).DefaultIfEmpty(0).Max();

    public override (float Width, float Height) Measure(Layout layout, float width)
    {
        var edges = Edges(width);
        return (width, _header.Concat(_rows).Sum(r => RowHeight(layout, r, edges)));
    }

    public override void Draw(Layout layout, float x, float y, float width, float height)
    {
        var edges = Edges(width);
        foreach (var row in _header.Concat(_rows))
        {
            var h = RowHeight(layout, row, edges);
            foreach (var (cell, column) in row)
                cell.Element.Draw(layout, x + edges[column], y, edges[column + cell.Span] - edges[column], h);
            y += h;
        }
    }

    /// <summary>
    /// Only whole rows move to the next page here, whereas QuestPDF lets a cell's content continue
    /// onto the following page.
    /// </summary>
    public override (Element? Head, Element? Tail) Split(Layout layout, float width, float height)
    {
        var edges = Edges(width);
        var used = _header.Sum(r => RowHeight(layout, r, edges));
        var fit = 0;
        while (fit < _rows.Count && used + RowHeight(layout, _rows[fit], edges) <= height + 0.01f)
            used += RowHeight(layout, _rows[fit++], edges);
        if (fit == 0)
            return (null, this);
        return (Copy(_rows.Take(fit)), fit < _rows.Count ? Copy(_rows.Skip(fit)) : null);
    }

    private TableElement Copy(IEnumerable<List<(CellSlot, int)>> rows) => new() { _columns = _columns, _header = _header, _rows = rows.ToList() };
}

/// <summary>
/// Runs of styled text, wrapped at spaces (and inside a word longer than the line) and at line
/// breaks.
/// </summary>
internal sealed class TextElement : Element
{
    public List<TextSpanDescriptor> Spans { get; } = new();

    private sealed class Line
    {
        public List<(string Text, float X, XFont Font, string? Color)> Runs { get; } = new();
        public float Advance { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }
        public float Ascent { get; set; }

        public void Add(Layout layout, string text, XFont font, string? color)
        {
            Runs.Add((text, Advance, font, color));
            Width = Advance + layout.Width(text.TrimEnd(' '), font);
            Advance += layout.Width(text, font);
            Fit(font);
        }

        public void Fit(XFont font)
        {
            Height = Math.Max(Height, (float)font.GetHeight());
            Ascent = Math.Max(Ascent, (float)(font.Size * font.Metrics.Ascent / font.Metrics.UnitsPerEm));
        }
    }

    private List<Line> Lines(Layout layout, float width)
    {
        var lines = new List<Line> { new() };
        foreach (var span in Spans)
        {
            var style = span.Style.Over(layout.Style);
            var font = layout.Font(style);
            var text = span.Kind switch
            {
                SpanKind.PageNumber => layout.PageNumber.ToString(),
                SpanKind.TotalPages => layout.TotalPages.ToString(),
                _ => span.Text
            };
            var paragraphs = text.Split('\n');
            for (var p = 0; p < paragraphs.Length; p++)
            {
                if (p > 0)
                    lines.Add(new());
                lines[^1].Fit(font);
                foreach (var word in Regex.Split(paragraphs[p], "(?<= )").Where(w => w.Length > 0))
                {
                    var rest = word;
                    if (lines[^1].Runs.Count > 0 && lines[^1].Advance + layout.Width(rest.TrimEnd(' '), font) > width + 0.01f)
                        lines.Add(new());
                    while (lines[^1].Runs.Count == 0 && rest.Length > 1 && layout.Width(rest.TrimEnd(' '), font) > width + 0.01f)
                    {
                        var n = rest.Length - 1;
                        while (n > 1 && layout.Width(rest[..n], font) > width + 0.01f)
                            n--;
                        lines[^1].Add(layout, rest[..n], font, style.Color);
                        lines.Add(new());
                        rest = rest[n..];
                    }
                    lines[^1].Add(layout, rest, font, style.Color);
                }
            }
        }
        return lines;
    }

    public override (float Width, float Height) Measure(Layout layout, float width)
    {
        var lines = Lines(layout, width);
        return (Math.Min(width, lines.Max(l => l.Width)), lines.Sum(l => l.Height));
    }

    public override void Draw(Layout layout, float x, float y, float width, float height)
    {
        foreach (var line in Lines(layout, width))
        {
            foreach (var (text, runX, font, color) in line.Runs)
                layout.Graphics.DrawString(text, font, new XSolidBrush(Layout.Color(color)), x + runX, y + line.Ascent, XStringFormats.BaseLineLeft);
            y += line.Height;
        }
    }
}

/// <summary>
/// A PNG, JPEG or BMP image, fitted into its box in its proportions, at the box's top left.
/// </summary>
internal sealed class ImageElement : Element
{
    private readonly byte[] _data;
    private XImage? _image;

    public ImageElement(byte[] data) => _data = data;

    private XImage Image => _image ??= XImage.FromStream(new MemoryStream(_data));

    public override (float Width, float Height) Measure(Layout layout, float width) =>
        (width, width * Image.PixelHeight / Image.PixelWidth);

    public override void Draw(Layout layout, float x, float y, float width, float height)
    {
        var scale = Math.Min(width / Image.PixelWidth, height / Image.PixelHeight);
        layout.Graphics.DrawImage(Image, x, y, Image.PixelWidth * scale, Image.PixelHeight * scale);
    }
}

internal static class Renderer
{
    public static byte[] Render(List<PageDescriptor> pages)
    {
        FontManager.Prepare();
        var fonts = new Dictionary<(string, float, bool), XFont>();
        var measure = XGraphics.CreateMeasureContext(new XSize(2000, 2000), XGraphicsUnit.Point, XPageDirection.Downwards);

        // First the pages' content is flowed over PDF pages, so that the page count is known.
        var sheets = new List<(PageDescriptor Page, Element Slice, float Header, float Footer)>();
        foreach (var page in pages)
        {
            var layout = new Layout(measure, page.TextStyle, fonts);
            var width = page.PageSize.Width - 2 * page.MarginSize;
            var header = page.HeaderSlot.Element.Measure(layout, width).Height;
            var footer = page.FooterSlot.Element.Measure(layout, width).Height;
            var room = page.PageSize.Height - 2 * page.MarginSize - header - footer;
            for (Element? rest = page.ContentSlot.Element; rest != null;)
            {
                if (rest.Measure(layout, width).Height <= room + 0.01f)
                {
                    sheets.Add((page, rest, header, footer));
                    break;
                }
                // What can't be split is drawn on its own page, cut off at the bottom.
                var (head, tail) = rest.Split(layout, width, room);
                // When nothing fits, QuestPDF makes GeneratePdf throw a layout exception. This
                // stub instead puts the whole remaining content on one sheet, clipped to the room,
                // and goes on with the next page descriptor.
                sheets.Add((page, head ?? rest, header, footer));
                rest = head == null ? null : tail;
            }
        }

        using var document = new PdfDocument();
        for (var i = 0; i < sheets.Count; i++)
        {
            var (page, slice, header, footer) = sheets[i];
            var pdfPage = document.AddPage();
            pdfPage.Width = XUnit.FromPoint(page.PageSize.Width);
            pdfPage.Height = XUnit.FromPoint(page.PageSize.Height);
            using var graphics = XGraphics.FromPdfPage(pdfPage);
            var layout = new Layout(graphics, page.TextStyle, fonts) { PageNumber = i + 1, TotalPages = sheets.Count };
            var (margin, width) = (page.MarginSize, page.PageSize.Width - 2 * page.MarginSize);
            var room = page.PageSize.Height - 2 * margin - header - footer;

            page.HeaderSlot.Element.Draw(layout, margin, margin, width, header);
            graphics.Save();
            graphics.IntersectClip(new XRect(margin, margin + header, width, room));
            slice.Draw(layout, margin, margin + header, width, Math.Min(room, slice.Measure(layout, width).Height));
            graphics.Restore();
            page.FooterSlot.Element.Draw(layout, margin, page.PageSize.Height - margin - footer, width, footer);
        }

        using var output = new MemoryStream();
        document.Save(output);
        return output.ToArray();
    }
}
