// Stand-in for the QuestPDF library: the font registry. A registered TrueType font is named by its
// own family name and style (read from its 'name' and 'head' tables) and handed to PDFsharp, which
// embeds it.
using System.Collections.Concurrent;
using System.Text;
using PdfSharp.Fonts;

namespace QuestPDF.Drawing;

public static class FontManager
{
    private static readonly ConcurrentDictionary<string, byte[]> Faces = new();

    static FontManager()
    {
        GlobalFontSettings.FontResolver = new Resolver();
    }

    public static void RegisterFont(Stream stream)
    {
        using var memory = new MemoryStream();
        stream.CopyTo(memory);
        var data = memory.ToArray();
        var (family, bold, italic) = ReadFace(data);
        Faces[Key(family, bold, italic)] = data;
    }

    /// <summary>
    /// Sets the font resolver before PDFsharp uses any font.
    /// </summary>
    internal static void Prepare()
    {
    }

    private static string Key(string family, bool bold, bool italic) =>
        $"{family.ToLowerInvariant()}|{(bold ? "b" : "")}{(italic ? "i" : "")}";

    /// <summary>
    /// The family (typographic family where given, name id 16, else name id 1) and the bold and
    /// italic bits of the head table's macStyle.
    /// </summary>
    private static (string Family, bool Bold, bool Italic) ReadFace(byte[] font)
    {
        int U16(int at) => (font[at] << 8) | font[at + 1];
        int U32(int at) => (U16(at) << 16) | U16(at + 2);
        int Table(string tag)
        {
            for (var i = 0; i < U16(4); i++)
                if (Encoding.ASCII.GetString(font, 12 + 16 * i, 4) == tag)
                    return U32(12 + 16 * i + 8);
            throw new InvalidDataException($"The font has no '{tag}' table.");
        }

        var macStyle = U16(Table("head") + 44);
        var name = Table("name");
        var strings = name + U16(name + 4);
        string? family = null;
        for (var i = 0; i < U16(name + 2); i++)
        {
            var record = name + 6 + 12 * i;
            var (platform, nameId) = (U16(record), U16(record + 6));
            if ((nameId != 1 && nameId != 16) || (platform != 1 && platform != 3) || (family != null && nameId == 1))
                continue;
            var text = platform == 3
                ? Encoding.BigEndianUnicode.GetString(font, strings + U16(record + 10), U16(record + 8))
                : Encoding.Latin1.GetString(font, strings + U16(record + 10), U16(record + 8));
            if (nameId == 16 || family == null)
                family = text;
        }
        return (family ?? throw new InvalidDataException("The font has no family name."), (macStyle & 1) != 0, (macStyle & 2) != 0);
    }

    private sealed class Resolver : IFontResolver
    {
        public FontResolverInfo? ResolveTypeface(string familyName, bool bold, bool italic)
        {
            // The nearest registered face of the family; a style it lacks is simulated.
            foreach (var (b, i) in new[] { (bold, italic), (bold, false), (false, italic), (false, false) })
                if (Faces.ContainsKey(Key(familyName, b, i)))
                    return new FontResolverInfo(Key(familyName, b, i), bold && !b, italic && !i);
            return null;
        }

        public byte[]? GetFont(string faceName) => Faces.GetValueOrDefault(faceName);
    }
}
