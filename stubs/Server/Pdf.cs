// Stands in for the retailer's back end: writes the small PDF documents (statements, receipts, terms) it hands out.
using System.Text;

namespace BralaVik.Server;

public static class Pdf
{
    /// <summary>A one-page A4 PDF: a title line and text lines in Helvetica.</summary>
    public static byte[] Render(string title, IEnumerable<string> lines)
    {
        var content = new StringBuilder();
        content.Append("BT\n/F1 18 Tf\n56 780 Td\n(").Append(Escape(title)).Append(") Tj\n/F1 11 Tf\n0 -30 Td\n");
        foreach (var line in lines)
            content.Append('(').Append(Escape(line)).Append(") Tj\n0 -16 Td\n");
        content.Append("ET\n");
        var stream = Encoding.ASCII.GetBytes(content.ToString());

        var objects = new[]
        {
            "<< /Type /Catalog /Pages 2 0 R >>",
            "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
            "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
            "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>",
            null
        };
        var output = new MemoryStream();
        void Write(string s) { var b = Encoding.ASCII.GetBytes(s); output.Write(b, 0, b.Length); }
        Write("%PDF-1.4\n");
        var offsets = new List<long>();
        for (int i = 0; i < objects.Length; i++)
        {
            offsets.Add(output.Position);
            Write($"{i + 1} 0 obj\n");
            if (objects[i] != null)
                Write(objects[i] + "\n");
            else
            {
                Write($"<< /Length {stream.Length} >>\nstream\n");
                output.Write(stream, 0, stream.Length);
                Write("\nendstream\n");
            }
            Write("endobj\n");
        }
        long xref = output.Position;
        Write($"xref\n0 {objects.Length + 1}\n0000000000 65535 f \n");
        foreach (var o in offsets)
            Write($"{o:D10} 00000 n \n");
        Write($"trailer\n<< /Size {objects.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
        return output.ToArray();
    }

    static string Escape(string s)
    {
        var sb = new StringBuilder();
        foreach (var ch in s ?? "")
        {
            if (ch == '(' || ch == ')' || ch == '\\') sb.Append('\\').Append(ch);
            else if (ch >= 32 && ch < 127) sb.Append(ch);
            else sb.Append('?');
        }
        return sb.ToString();
    }

    /// <summary>Breaks a long text into lines of at most width characters.</summary>
    public static IEnumerable<string> Wrap(string text, int width = 90)
    {
        var line = new StringBuilder();
        foreach (var word in (text ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries))
        {
            if (line.Length + word.Length + 1 > width) { yield return line.ToString(); line.Clear(); }
            if (line.Length > 0) line.Append(' ');
            line.Append(word);
        }
        if (line.Length > 0) yield return line.ToString();
    }
}
