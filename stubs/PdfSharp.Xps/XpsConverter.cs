// Stand-in for PdfSharp.Xps.XpsConverter of PDFsharp 1.x: one PDF page per FixedPage, with the text of its
// Glyphs drawn at their origin in their font (the font embedded in the XPS package), size and colour.
// Canvas and Glyphs RenderTransform matrices are applied; paths and images are not drawn.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using PdfSharp.Xps.XpsModel;

namespace PdfSharp.Xps
{
    public static class XpsConverter
    {
        private static readonly PackageFontResolver Resolver = new PackageFontResolver();

        /// <summary>
        /// Converts the fixed document at docIndex; the caller saves the PDF (pdfFilename is not used).
        /// </summary>
        public static PdfDocument Convert(XpsDocument xpsDocument, string pdfFilename, int docIndex)
        {
            if (GlobalFontSettings.FontResolver == null)
            {
                GlobalFontSettings.FontResolver = Resolver;
            }

            foreach (var font in xpsDocument.Fonts)
            {
                Resolver.Fonts[font.Key] = font.Value;
            }

            var pdf = new PdfDocument();
            foreach (var fixedPage in xpsDocument.Documents[docIndex])
            {
                var page = pdf.AddPage();
                // XPS units are 1/96 inch, PDF points 1/72 inch.
                page.Width = XUnit.FromPoint(Number(fixedPage, "Width") * 0.75);
                page.Height = XUnit.FromPoint(Number(fixedPage, "Height") * 0.75);
                using (var graphics = XGraphics.FromPdfPage(page))
                {
                    graphics.ScaleTransform(0.75);
                    Draw(graphics, fixedPage);
                }
            }

            return pdf;
        }

        private static void Draw(XGraphics graphics, XElement element)
        {
            foreach (var child in element.Elements())
            {
                var state = graphics.Save();
                var transform = (string)child.Attribute("RenderTransform");
                if (transform != null && !transform.StartsWith("{"))
                {
                    var m = transform.Split(',').Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray();
                    graphics.MultiplyTransform(new XMatrix(m[0], m[1], m[2], m[3], m[4], m[5]));
                }

                if (child.Name.LocalName == "Glyphs")
                {
                    DrawGlyphs(graphics, child);
                }
                else if (child.Name.LocalName == "Canvas")
                {
                    Draw(graphics, child);
                }

                graphics.Restore(state);
            }
        }

        private static void DrawGlyphs(XGraphics graphics, XElement glyphs)
        {
            var text = (string)glyphs.Attribute("UnicodeString");
            var fontUri = (string)glyphs.Attribute("FontUri");
            if (string.IsNullOrEmpty(text) || fontUri == null || !Resolver.Fonts.ContainsKey(fontUri))
            {
                return;
            }

            // "{}" escapes a UnicodeString that starts with a brace.
            text = text.StartsWith("{}") ? text.Substring(2) : text;
            var font = new XFont(fontUri, Number(glyphs, "FontRenderingEmSize"));
            graphics.DrawString(text, font, new XSolidBrush(Color((string)glyphs.Attribute("Fill"))),
                Number(glyphs, "OriginX"), Number(glyphs, "OriginY"), XStringFormats.BaseLineLeft);
        }

        private static XColor Color(string fill)
        {
            // Fill is #AARRGGBB or #RRGGBB; anything else (a resource, sc# colours) draws black.
            if (fill == null || !fill.StartsWith("#") || (fill.Length != 9 && fill.Length != 7))
            {
                return XColors.Black;
            }

            var argb = uint.Parse(fill.Substring(1), NumberStyles.HexNumber);
            return XColor.FromArgb((int)(fill.Length == 7 ? argb | 0xFF000000u : argb));
        }

        private static double Number(XElement element, string name)
        {
            var value = (string)element.Attribute(name);
            return value == null ? 0 : double.Parse(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Gives PDFsharp the fonts embedded in the converted packages; the family name is the font's part name.
        /// </summary>
        private sealed class PackageFontResolver : IFontResolver
        {
            public Dictionary<string, byte[]> Fonts { get; } = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);

            public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
            {
                return Fonts.ContainsKey(familyName) ? new FontResolverInfo(familyName) : null;
            }

            public byte[] GetFont(string faceName)
            {
                return Fonts[faceName];
            }
        }
    }
}
