// Stand-in for Syncfusion's WebKit HtmlToPdfConverter (paid, not used here): it lays out the HTML's text on PDF pages with PDFsharp; it renders no layout, styles or images.
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using PdfSharp;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;

namespace Syncfusion.HtmlConverter
{
    public class WebKitConverterSettings
    {
        public string WebKitPath { get; set; }
    }

    public class HtmlToPdfConverter
    {
        private const double Margin = 40;
        private const double LineHeight = 12;

        public WebKitConverterSettings ConverterSettings { get; set; }

        /// <summary>
        /// This stub ignores baseUrl and never reads ConverterSettings or its WebKitPath, whereas
        /// Syncfusion's converter resolves relative links and images against baseUrl and runs the
        /// WebKit binaries found at WebKitPath.
        /// </summary>
        public Syncfusion.Pdf.PdfDocument Convert(string html, string baseUrl)
        {
            DejaVuFontResolver.Install();
            PdfSharp.Pdf.PdfDocument document = new PdfSharp.Pdf.PdfDocument();
            XFont font = new XFont("DejaVu Sans", 10);
            double width;
            XGraphics gfx = NewPage(document, out width);
            double y = Margin;
            foreach (string line in HtmlToLines(html))
            {
                foreach (string part in Wrap(gfx, font, line, width))
                {
                    if (y + LineHeight > gfx.PageSize.Height - Margin)
                    {
                        gfx.Dispose();
                        gfx = NewPage(document, out width);
                        y = Margin;
                    }
                    gfx.DrawString(part, font, XBrushes.Black, Margin, y, XStringFormats.TopLeft);
                    y += LineHeight;
                }
            }
            gfx.Dispose();
            return new Syncfusion.Pdf.PdfDocument(document);
        }

        private static XGraphics NewPage(PdfSharp.Pdf.PdfDocument document, out double width)
        {
            PdfPage page = document.AddPage();
            page.Size = PageSize.A4;
            width = page.Width.Point - 2 * Margin;
            return XGraphics.FromPdfPage(page);
        }

        // The text of the HTML, one string per line; no empty line at either end, runs of them kept to one.
        private static List<string> HtmlToLines(string html)
        {
            RegexOptions options = RegexOptions.IgnoreCase | RegexOptions.Singleline;
            string text = Regex.Replace(html ?? "", "<!--.*?-->", "", options);
            text = Regex.Replace(text, @"<(head|style|script)\b[^>]*>.*?</\1\s*>", "", options);
            text = Regex.Replace(text, @"[ \t\r\n\f]+", " ");
            text = Regex.Replace(text, @"<(br|/?p|/?div)\b[^>]*>", "\n", options);
            text = Regex.Replace(text, @"<[!/?a-zA-Z][^>]*>", "", options);
            text = WebUtility.HtmlDecode(text);
            List<string> lines = new List<string>();
            foreach (string raw in text.Split('\n'))
            {
                string line = raw.Trim();
                if (line.Length > 0 || (lines.Count > 0 && lines[lines.Count - 1].Length > 0))
                {
                    lines.Add(line);
                }
            }
            if (lines.Count > 0 && lines[lines.Count - 1].Length == 0)
            {
                lines.RemoveAt(lines.Count - 1);
            }
            return lines;
        }

        // Splits one line into parts that fit the width; a word wider than the width is broken.
        private static List<string> Wrap(XGraphics gfx, XFont font, string line, double width)
        {
            List<string> parts = new List<string>();
            StringBuilder current = new StringBuilder();
            foreach (string word in line.Split(' ', System.StringSplitOptions.RemoveEmptyEntries))
            {
                string rest = word;
                string candidate = current.Length == 0 ? rest : current + " " + rest;
                if (gfx.MeasureString(candidate, font).Width <= width)
                {
                    current.Clear().Append(candidate);
                    continue;
                }
                if (current.Length > 0)
                {
                    parts.Add(current.ToString());
                    current.Clear();
                }
                while (gfx.MeasureString(rest, font).Width > width)
                {
                    int n = 1;
                    while (n < rest.Length && gfx.MeasureString(rest.Substring(0, n + 1), font).Width <= width)
                    {
                        n++;
                    }
                    if (n < rest.Length && char.IsHighSurrogate(rest[n - 1]) && n > 1)
                    {
                        n--;
                    }
                    parts.Add(rest.Substring(0, n));
                    rest = rest.Substring(n);
                }
                current.Append(rest);
            }
            if (current.Length > 0 || parts.Count == 0)
            {
                parts.Add(current.ToString());
            }
            return parts;
        }
    }

    // Serves DejaVu Sans (regular and bold) for every family PDFsharp asks for.
    internal sealed class DejaVuFontResolver : IFontResolver
    {
        private const string FontDirectory = "/usr/share/fonts/truetype/dejavu/";
        private static readonly object Sync = new object();

        internal static void Install()
        {
            lock (Sync)
            {
                if (GlobalFontSettings.FontResolver == null)
                {
                    GlobalFontSettings.FontResolver = new DejaVuFontResolver();
                }
            }
        }

        public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic)
        {
            return new FontResolverInfo(bold ? "DejaVuSans-Bold" : "DejaVuSans", false, italic);
        }

        public byte[] GetFont(string faceName)
        {
            return File.ReadAllBytes(FontDirectory + faceName + ".ttf");
        }
    }
}
