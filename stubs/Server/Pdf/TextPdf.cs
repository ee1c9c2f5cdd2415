// Stand-in for the MitaNex API server: writes a plain PDF of text lines (A4, Helvetica), for reports and seed documents.
using System.Globalization;
using System.Text;

namespace MitaNex.Server.Pdf;

internal static class TextPdf
{
    private const int LinesPerPage = 50;

    public static byte[] Create(string title, IEnumerable<string> lines)
    {
        var allLines = new List<string> { title, string.Empty };
        allLines.AddRange(lines.SelectMany(Wrap));
        var pages = allLines.Chunk(LinesPerPage).ToList();

        // Objects: 1 catalog, 2 page tree, 3 font, then a page and its content stream for each page
        var objects = new List<string>
        {
            "<< /Type /Catalog /Pages 2 0 R >>",
            $"<< /Type /Pages /Kids [{string.Join(" ", pages.Select((_, i) => $"{4 + 2 * i} 0 R"))}] /Count {pages.Count} >>",
            "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>"
        };
        for (var i = 0; i < pages.Count; i++)
        {
            var content = new StringBuilder("BT /F1 11 Tf 14 TL 56 790 Td");
            foreach (var line in pages[i])
            {
                content.Append(" (").Append(Escape(line)).Append(") Tj T*");
            }
            content.Append(" ET");

            objects.Add($"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 3 0 R >> >> /Contents {5 + 2 * i} 0 R >>");
            objects.Add($"<< /Length {content.Length} >>\nstream\n{content}\nendstream");
        }

        var pdf = new StringBuilder("%PDF-1.4\n");
        var offsets = new List<int>();
        for (var i = 0; i < objects.Count; i++)
        {
            offsets.Add(pdf.Length);
            pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
        }

        var xref = pdf.Length;
        pdf.Append("xref\n0 ").Append(objects.Count + 1).Append('\n').Append("0000000000 65535 f \n");
        foreach (var offset in offsets)
        {
            pdf.Append(offset.ToString("D10", CultureInfo.InvariantCulture)).Append(" 00000 n \n");
        }
        pdf.Append("trailer\n<< /Size ").Append(objects.Count + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
        return Encoding.ASCII.GetBytes(pdf.ToString());
    }

    private static IEnumerable<string> Wrap(string line)
    {
        const int width = 90;
        line ??= string.Empty;
        do
        {
            yield return line.Length <= width ? line : line[..width];
            line = line.Length <= width ? string.Empty : line[width..];
        }
        while (line.Length > 0);
    }

    private static string Escape(string text)
    {
        var escaped = new StringBuilder();
        foreach (var c in text)
        {
            if (c == '(' || c == ')' || c == '\\')
            {
                escaped.Append('\\').Append(c);
            }
            else
            {
                escaped.Append(c is >= ' ' and <= '~' ? c : '?');
            }
        }
        return escaped.ToString();
    }
}
