// Stand-in for the QuestPDF library (no registry serves it): the infrastructure types that the
// parts name. The layout is done in Elements.cs and the drawing by PDFsharp.
namespace QuestPDF.Infrastructure;

/// <summary>
/// A place in the layout that takes one element.
/// </summary>
public interface IContainer
{
}

/// <summary>
/// A table cell, which may span several columns.
/// </summary>
public interface ITableCellContainer : IContainer
{
}

/// <summary>
/// The document being composed; it takes pages.
/// </summary>
public interface IDocumentContainer
{
}

public enum ImageScaling
{
    FitArea
}

/// <summary>
/// A text style; what it leaves unset comes from the page's default style.
/// </summary>
public record TextStyle
{
    public static TextStyle Default { get; } = new();

    internal float? Size { get; init; }
    internal string? Family { get; init; }
    internal bool? Bold { get; init; }
    internal string? Color { get; init; }

    internal TextStyle Over(TextStyle fallback) => new()
    {
        Size = Size ?? fallback.Size,
        Family = Family ?? fallback.Family,
        Bold = Bold ?? fallback.Bold,
        Color = Color ?? fallback.Color
    };
}
