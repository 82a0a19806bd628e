// Stand-in for PdfSharp.Xps.XpsModel of PDFsharp 1.x: an XPS document read into memory (its fixed pages and
// the fonts they use), so the package may be closed before the conversion.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Xml.Linq;

namespace PdfSharp.Xps.XpsModel
{
    public enum XpsConformance
    {
        /// <summary>A part the document names must exist.</summary>
        Strict,
    }

    public class XpsDocument
    {
        private const string FixedRepresentation = "http://schemas.microsoft.com/xps/2005/06/fixedrepresentation";

        private XpsDocument()
        {
        }

        /// <summary>Per fixed document of the sequence, its pages in order.</summary>
        public List<List<XElement>> Documents { get; } = new List<List<XElement>>();

        /// <summary>Font data (de-obfuscated) by the absolute part name the Glyphs name in FontUri.</summary>
        public Dictionary<string, byte[]> Fonts { get; } = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);

        public static XpsDocument Open(Package package, XpsConformance conformance)
        {
            var document = new XpsDocument();
            var start = package.GetRelationshipsByType(FixedRepresentation).FirstOrDefault()
                        ?? throw new InvalidDataException("The package has no XPS fixed representation.");
            var sequenceUri = PackUriHelper.ResolvePartUri(new Uri("/", UriKind.Relative), start.TargetUri);
            foreach (var documentUri in References(package, sequenceUri, "DocumentReference"))
            {
                var pages = new List<XElement>();
                foreach (var pageUri in References(package, documentUri, "PageContent"))
                {
                    var page = Load(package, pageUri);
                    foreach (var glyphs in page.Descendants().Where(e => e.Name.LocalName == "Glyphs"))
                    {
                        var fontUri = PackUriHelper.ResolvePartUri(pageUri, new Uri((string)glyphs.Attribute("FontUri"), UriKind.RelativeOrAbsolute));
                        glyphs.SetAttributeValue("FontUri", fontUri.OriginalString);
                        if (!document.Fonts.ContainsKey(fontUri.OriginalString) && package.PartExists(fontUri))
                        {
                            document.Fonts[fontUri.OriginalString] = ReadFont(package.GetPart(fontUri), fontUri);
                        }
                    }

                    pages.Add(page);
                }

                document.Documents.Add(pages);
            }

            return document;
        }

        private static IEnumerable<Uri> References(Package package, Uri partUri, string element)
        {
            foreach (var reference in Load(package, partUri).Elements().Where(e => e.Name.LocalName == element))
            {
                var uri = PackUriHelper.ResolvePartUri(partUri, new Uri((string)reference.Attribute("Source"), UriKind.RelativeOrAbsolute));
                if (package.PartExists(uri))
                {
                    yield return uri;
                }
                else
                {
                    throw new InvalidDataException("The XPS part " + uri + " is missing.");
                }
            }
        }

        private static XElement Load(Package package, Uri partUri)
        {
            using (var stream = package.GetPart(partUri).GetStream(FileMode.Open, FileAccess.Read))
            {
                return XDocument.Load(stream).Root;
            }
        }

        /// <summary>
        /// Obfuscated fonts (.odttf) have their first 32 bytes XORed with the GUID of the part name (XPS spec).
        /// </summary>
        private static byte[] ReadFont(PackagePart part, Uri uri)
        {
            byte[] data;
            using (var stream = part.GetStream(FileMode.Open, FileAccess.Read))
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                data = memory.ToArray();
            }

            if (part.ContentType.Contains("obfuscated") || uri.OriginalString.EndsWith(".odttf", StringComparison.OrdinalIgnoreCase))
            {
                var key = Guid.Parse(Path.GetFileNameWithoutExtension(uri.OriginalString)).ToString("N");
                for (var i = 0; i < 32; i++)
                {
                    data[i] ^= Convert.ToByte(key.Substring(30 - (i % 16) * 2, 2), 16);
                }
            }

            return data;
        }
    }
}
