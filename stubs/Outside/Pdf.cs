// The label PDFs that the carriers' stand-ins (Dpd, Geis, Packeta, Ppl) answer: pages of drawing
// operators in one font, Helvetica, written as a plain PDF 1.4 file.
using System.Globalization;
using System.Text;

namespace Outside;

internal static class Pdf
{
    /// <summary>
    /// A PDF of the given page contents, each page width x height points: catalog, page tree,
    /// Helvetica (as F1), the pages, the cross-reference table.
    /// </summary>
    public static byte[] Write(IReadOnlyList<string> pages, double width, double height)
    {
        var size = string.Format(CultureInfo.InvariantCulture, "{0:0.##} {1:0.##}", width, height);
        var objects = new List<string>
        {
            "<< /Type /Catalog /Pages 2 0 R >>",
            $"<< /Type /Pages /Kids [{string.Join(" ", pages.Select((_, i) => $"{4 + 2 * i} 0 R"))}] /Count {pages.Count} >>",
            "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>"
        };
        for (var i = 0; i < pages.Count; i++)
        {
            objects.Add($"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 {size}] /Resources << /Font << /F1 3 0 R >> >> /Contents {5 + 2 * i} 0 R >>");
            objects.Add($"<< /Length {pages[i].Length} >>\nstream\n{pages[i]}\nendstream");
        }

        var pdf = new StringBuilder("%PDF-1.4\n");
        var offsets = new List<int>();
        for (var i = 0; i < objects.Count; i++)
        {
            offsets.Add(pdf.Length);
            pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
        }
        var xref = pdf.Length;
        pdf.Append($"xref\n0 {objects.Count + 1}\n0000000000 65535 f \n");
        foreach (var offset in offsets)
            pdf.Append($"{offset:D10} 00000 n \n");
        pdf.Append($"trailer\n<< /Size {objects.Count + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
        return Encoding.ASCII.GetBytes(pdf.ToString());
    }

    /// <summary>
    /// Text for a PDF string in Helvetica: accents dropped, other characters outside printable
    /// ASCII as '?', the string delimiters escaped. The file stays ASCII, so its offsets are its
    /// character counts.
    /// </summary>
    public static string Text(string? text) =>
        new string((text ?? "").Normalize(NormalizationForm.FormD)
                .Where(c => CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                .Select(c => c is < ' ' or > '~' ? '?' : c).ToArray())
            .Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");
}
