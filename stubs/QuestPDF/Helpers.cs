// Stand-in for the QuestPDF library: page sizes and colours, in points and hex strings.
namespace QuestPDF.Helpers;

public class PageSize
{
    public PageSize(float width, float height)
    {
        Width = width;
        Height = height;
    }

    public float Width { get; }
    public float Height { get; }
}

public static class PageSizes
{
    public static PageSize A4 => new(595.4f, 842f);
}

public static class Colors
{
    public const string White = "#FFFFFF";
}
