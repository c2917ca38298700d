// Stand-in for the QuestPDF library: the fluent members the parts call. Each call adds an element
// (Elements.cs) to the container it is made on and returns the container inside it.
using QuestPDF.Elements;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace QuestPDF.Fluent;

public class Document
{
    private readonly DocumentContainer _container = new();

    public static Document Create(Action<IDocumentContainer> handler)
    {
        var document = new Document();
        handler(document._container);
        return document;
    }

    public byte[] GeneratePdf() => Renderer.Render(_container.Pages);
}

public static class DocumentExtensions
{
    public static void Page(this IDocumentContainer document, Action<PageDescriptor> handler)
    {
        var page = new PageDescriptor();
        handler(page);
        ((DocumentContainer)document).Pages.Add(page);
    }
}

public class PageDescriptor
{
    internal PageSize PageSize { get; private set; } = PageSizes.A4;
    internal float MarginSize { get; private set; }
    internal TextStyle TextStyle { get; private set; } = TextStyle.Default;
    internal Slot HeaderSlot { get; } = new();
    internal Slot ContentSlot { get; } = new();
    internal Slot FooterSlot { get; } = new();

    public void Size(PageSize pageSize) => PageSize = pageSize;

    public void Margin(float value) => MarginSize = value;

    public void DefaultTextStyle(Func<TextStyle, TextStyle> handler) => TextStyle = handler(TextStyle.Default);

    public IContainer Header() => HeaderSlot;

    public IContainer Content() => ContentSlot;

    public IContainer Footer() => FooterSlot;
}

public static class TextStyleExtensions
{
    public static TextStyle FontSize(this TextStyle style, float value) => style with { Size = value };

    public static TextStyle FontFamily(this TextStyle style, string value) => style with { Family = value };
}

public static class ContainerExtensions
{
    private static IContainer Wrap(IContainer container, Wrapper element) => ((Slot)container).Put(element).Inner;

    public static void Element(this IContainer container, Action<IContainer> handler) => handler(container);

    public static IContainer Element(this IContainer container, Func<IContainer, IContainer> handler) => handler(container);

    public static IContainer Padding(this IContainer container, float value) => Wrap(container, new PaddingElement(value, value, value, value));

    public static IContainer PaddingVertical(this IContainer container, float value) => Wrap(container, new PaddingElement(0, value, 0, value));

    public static IContainer PaddingHorizontal(this IContainer container, float value) => Wrap(container, new PaddingElement(value, 0, value, 0));

    public static IContainer PaddingTop(this IContainer container, float value) => Wrap(container, new PaddingElement(0, value, 0, 0));

    public static IContainer PaddingBottom(this IContainer container, float value) => Wrap(container, new PaddingElement(0, 0, 0, value));

    public static IContainer PaddingLeft(this IContainer container, float value) => Wrap(container, new PaddingElement(value, 0, 0, 0));

    public static IContainer Border(this IContainer container, float value) => Wrap(container, new BorderElement { Thickness = value });

    /// <summary>
    /// Colours the border that the container lies in (the part calls it right after Border).
    /// </summary>
    public static IContainer BorderColor(this IContainer container, string color)
    {
        ((BorderElement)((Slot)container).Owner!).Color = color;
        return container;
    }

    public static IContainer Background(this IContainer container, string color) => Wrap(container, new BackgroundElement(color));

    public static IContainer AlignCenter(this IContainer container) => Wrap(container, new AlignElement { Horizontal = 0.5f });

    public static IContainer AlignRight(this IContainer container) => Wrap(container, new AlignElement { Horizontal = 1f });

    public static IContainer AlignMiddle(this IContainer container) => Wrap(container, new AlignElement { Vertical = 0.5f });

    public static IContainer Width(this IContainer container, float value) => Wrap(container, new ConstrainedElement { MinWidth = value, MaxWidth = value });

    public static IContainer MaxWidth(this IContainer container, float value) => Wrap(container, new ConstrainedElement { MaxWidth = value });

    public static IContainer Height(this IContainer container, float value) => Wrap(container, new ConstrainedElement { MinHeight = value, MaxHeight = value });

    public static IContainer MinHeight(this IContainer container, float value) => Wrap(container, new ConstrainedElement { MinHeight = value });

    public static void Row(this IContainer container, Action<RowDescriptor> handler)
    {
        var row = new RowDescriptor();
        handler(row);
        ((Slot)container).Put(row.Row);
    }

    public static void Column(this IContainer container, Action<ColumnDescriptor> handler)
    {
        var column = new ColumnDescriptor();
        handler(column);
        ((Slot)container).Put(column.Column);
    }

    /// <summary>
    /// The older name of Column.
    /// </summary>
    public static void Stack(this IContainer container, Action<ColumnDescriptor> handler) => container.Column(handler);

    public static void Grid(this IContainer container, Action<GridDescriptor> handler)
    {
        var grid = new GridDescriptor();
        handler(grid);
        ((Slot)container).Put(TableElement.Create(Enumerable.Repeat(1f, grid.ColumnCount).ToList(), [], grid.Cells));
    }

    public static void Table(this IContainer container, Action<TableDescriptor> handler)
    {
        var table = new TableDescriptor();
        handler(table);
        ((Slot)container).Put(TableElement.Create(table.Columns, table.HeaderCells, table.Cells));
    }

    public static TextSpanDescriptor Text(this IContainer container, string? text)
    {
        var span = new TextSpanDescriptor(SpanKind.Text, text ?? string.Empty);
        ((Slot)container).Put(new TextElement()).Spans.Add(span);
        return span;
    }

    public static void Text(this IContainer container, Action<TextDescriptor> handler)
    {
        var text = new TextDescriptor();
        handler(text);
        ((Slot)container).Put(text.Element);
    }

    /// <summary>
    /// The scaling argument is ignored here. The image is measured at the full width and drawn
    /// fitted into its box, whereas QuestPDF sizes it by the ImageScaling it is given.
    /// </summary>
    public static void Image(this IContainer container, byte[] imageData, ImageScaling scaling) =>
        ((Slot)container).Put(new ImageElement(imageData));

    public static ITableCellContainer ColumnSpan(this ITableCellContainer cell, uint columns)
    {
        ((CellSlot)cell).Span = (int)columns;
        return cell;
    }
}

public class RowDescriptor
{
    internal RowElement Row { get; } = new();

    public IContainer RelativeItem(float size = 1) => Row.Add(true, size);

    public IContainer ConstantItem(float size) => Row.Add(false, size);
}

public class ColumnDescriptor
{
    internal ColumnElement Column { get; } = new();

    public void Spacing(float value) => Column.Spacing = value;

    public IContainer Item()
    {
        var item = new Slot();
        Column.Items.Add(item);
        return item;
    }
}

public class GridDescriptor
{
    internal int ColumnCount { get; private set; } = 12;
    internal List<CellSlot> Cells { get; } = new();

    public void Columns(int value = 12) => ColumnCount = value;

    public IContainer Item(int columns = 1)
    {
        var cell = new CellSlot { Span = columns };
        Cells.Add(cell);
        return cell;
    }
}

public class TableDescriptor
{
    internal List<float> Columns { get; } = new();
    internal List<CellSlot> HeaderCells { get; } = new();
    internal List<CellSlot> Cells { get; } = new();

    public void ColumnsDefinition(Action<TableColumnsDefinitionDescriptor> handler) => handler(new TableColumnsDefinitionDescriptor(Columns));

    /// <summary>
    /// Cells repeated at the top of the table on every page it runs over.
    /// </summary>
    public void Header(Action<TableCellDescriptor> handler) => handler(new TableCellDescriptor(HeaderCells));

    public ITableCellContainer Cell()
    {
        var cell = new CellSlot();
        Cells.Add(cell);
        return cell;
    }
}

public class TableColumnsDefinitionDescriptor
{
    private readonly List<float> _columns;

    internal TableColumnsDefinitionDescriptor(List<float> columns) => _columns = columns;

    public void RelativeColumn(float size = 1) => _columns.Add(size);
}

public class TableCellDescriptor
{
    private readonly List<CellSlot> _cells;

    internal TableCellDescriptor(List<CellSlot> cells) => _cells = cells;

    public ITableCellContainer Cell()
    {
        var cell = new CellSlot();
        _cells.Add(cell);
        return cell;
    }
}

public class TextDescriptor
{
    internal TextElement Element { get; } = new();

    public TextSpanDescriptor Span(string? text) => Add(new TextSpanDescriptor(SpanKind.Text, text ?? string.Empty));

    public TextSpanDescriptor CurrentPageNumber() => Add(new TextSpanDescriptor(SpanKind.PageNumber, string.Empty));

    public TextSpanDescriptor TotalPages() => Add(new TextSpanDescriptor(SpanKind.TotalPages, string.Empty));

    private TextSpanDescriptor Add(TextSpanDescriptor span)
    {
        Element.Spans.Add(span);
        return span;
    }
}

public class TextSpanDescriptor
{
    internal TextSpanDescriptor(SpanKind kind, string text)
    {
        Kind = kind;
        Text = text;
    }

    internal SpanKind Kind { get; }
    internal string Text { get; }
    internal TextStyle Style { get; private set; } = TextStyle.Default;

    /// <summary>
    /// The fonts registered here have no semibold face: the bold face stands for it.
    /// </summary>
    public TextSpanDescriptor SemiBold() => With(Style with { Bold = true });

    public TextSpanDescriptor FontColor(string color) => With(Style with { Color = color });

    public TextSpanDescriptor FontSize(float value) => With(Style with { Size = value });

    private TextSpanDescriptor With(TextStyle style)
    {
        Style = style;
        return this;
    }
}
