// Small working replacement for the AODL OpenDocument library (not served). Only the members
// Privito's RallazoAodl calls: a text document built from headers, paragraphs, text, page-break
// styles and image frames, saved as a real .odt (a zip of mimetype, content.xml, styles.xml,
// META-INF/manifest.xml and the pictures), and loaded back (content.xml).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Xml;
using AODL.Document.Content;
using AODL.Document.Content.Draw;
using AODL.Document.Styles;

namespace AODL.Document
{
    internal static class Ns
    {
        public const string Office = "urn:oasis:names:tc:opendocument:xmlns:office:1.0";
        public const string Text = "urn:oasis:names:tc:opendocument:xmlns:text:1.0";
        public const string Style = "urn:oasis:names:tc:opendocument:xmlns:style:1.0";
        public const string Fo = "urn:oasis:names:tc:opendocument:xmlns:xsl-fo-compatible:1.0";
        public const string Draw = "urn:oasis:names:tc:opendocument:xmlns:drawing:1.0";
        public const string Svg = "urn:oasis:names:tc:opendocument:xmlns:svg-compatible:1.0";
        public const string XLink = "http://www.w3.org/1999/xlink";
        public const string Manifest = "urn:oasis:names:tc:opendocument:xmlns:manifest:1.0";

        public static XmlElement Elem(XmlDocument doc, string prefix, string name)
        {
            string uri = prefix == "office" ? Office : prefix == "text" ? Text : prefix == "style" ? Style
                : prefix == "draw" ? Draw : prefix == "manifest" ? Manifest : Fo;
            return doc.CreateElement(prefix, name, uri);
        }

        public static void Attr(XmlElement e, string prefix, string name, string value)
        {
            string uri = prefix == "office" ? Office : prefix == "text" ? Text : prefix == "style" ? Style
                : prefix == "draw" ? Draw : prefix == "svg" ? Svg : prefix == "xlink" ? XLink
                : prefix == "manifest" ? Manifest : Fo;
            XmlAttribute a = e.OwnerDocument.CreateAttribute(prefix, name, uri);
            a.Value = value;
            e.Attributes.Append(a);
        }
    }
}

namespace AODL.Document.Content
{
    /// <summary>Something that stands in the document body or in a paragraph.</summary>
    public interface IContent
    {
        XmlNode Write(XmlDocument xml);
    }

    /// <summary>Ordered list of contents.</summary>
    public class ContentCollection : IEnumerable<IContent>
    {
        private readonly List<IContent> m_items = new List<IContent>();
        public void Add(IContent content) { m_items.Add(content); }
        public IEnumerator<IContent> GetEnumerator() { return m_items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return m_items.GetEnumerator(); }
    }

    /// <summary>A body element read from a loaded document, written back as it was.</summary>
    internal class LoadedContent : IContent
    {
        private readonly XmlNode m_node;
        public LoadedContent(XmlNode node) { m_node = node; }
        public XmlNode Write(XmlDocument xml) { return xml.ImportNode(m_node, true); }
    }
}

namespace AODL.Document.Content.Text
{
    /// <summary>A piece of paragraph text.</summary>
    public interface IText : IContent { }

    public interface ITextCollection : IEnumerable<IText>
    {
        int Count { get; }
        IText this[int index] { get; }
        void Add(IText text);
    }

    internal class TextCollection : List<IText>, ITextCollection
    {
    }

    internal class SimpleText : IText
    {
        private readonly string m_text;
        public SimpleText(string text) { m_text = text; }
        public XmlNode Write(XmlDocument xml) { return xml.CreateTextNode(m_text); }
    }

    /// <summary>Line break, tab or run of spaces.</summary>
    internal class TextMark : IText
    {
        private readonly string m_name;
        private readonly int m_count;
        public TextMark(string name, int count) { m_name = name; m_count = count; }
        public XmlNode Write(XmlDocument xml)
        {
            XmlElement e = Ns.Elem(xml, "text", m_name);
            if (m_count > 1) Ns.Attr(e, "text", "c", m_count.ToString());
            return e;
        }
    }

    public static class TextBuilder
    {
        /// <summary>
        /// Splits a string into text pieces: "\n" becomes a line break, "\t" a tab, and runs of
        /// spaces after the first are kept as text:s, as ODF would otherwise fold them.
        /// </summary>
        public static ITextCollection BuildTextCollection(IDocument document, string text)
        {
            var coll = new TextCollection();
            var current = new StringBuilder();
            text = (text ?? "").Replace("\r\n", "\n");
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c == '\n' || c == '\t')
                {
                    Flush(coll, current);
                    coll.Add(new TextMark(c == '\n' ? "line-break" : "tab", 1));
                }
                else if (c == ' ' && i + 1 < text.Length && text[i + 1] == ' ')
                {
                    current.Append(' ');
                    int n = 0;
                    while (i + 1 < text.Length && text[i + 1] == ' ') { n++; i++; }
                    Flush(coll, current);
                    coll.Add(new TextMark("s", n));
                }
                else
                {
                    current.Append(c);
                }
            }
            Flush(coll, current);
            return coll;
        }

        private static void Flush(TextCollection coll, StringBuilder sb)
        {
            if (sb.Length == 0) return;
            coll.Add(new SimpleText(sb.ToString()));
            sb.Clear();
        }
    }

    public enum Headings
    {
        Heading
    }

    /// <summary>A first-level heading (the one level the program writes).</summary>
    public class Header : IContent
    {
        public ITextCollection TextContent { get; set; } = new TextCollection();

        public Header(IDocument document, Headings heading)
        {
        }

        public XmlNode Write(XmlDocument xml)
        {
            XmlElement e = Ns.Elem(xml, "text", "h");
            Ns.Attr(e, "text", "style-name", "Heading");
            Ns.Attr(e, "text", "outline-level", "1");
            foreach (IText t in TextContent) e.AppendChild(t.Write(xml));
            return e;
        }
    }

    public class Paragraph : IContent
    {
        public ITextCollection TextContent { get; } = new TextCollection();
        public ContentCollection Content { get; } = new ContentCollection();
        public ParagraphStyle ParagraphStyle { get; set; }

        public XmlNode Write(XmlDocument xml)
        {
            XmlElement e = Ns.Elem(xml, "text", "p");
            Ns.Attr(e, "text", "style-name", ParagraphStyle != null ? ParagraphStyle.StyleName : "Standard");
            foreach (IText t in TextContent) e.AppendChild(t.Write(xml));
            foreach (IContent c in Content) e.AppendChild(c.Write(xml));
            return e;
        }
    }

    public static class ParagraphBuilder
    {
        public static Paragraph CreateStandardTextParagraph(IDocument document)
        {
            return new Paragraph();
        }
    }
}

namespace AODL.Document.Content.Draw
{
    /// <summary>A frame holding an image file, copied into the document's Pictures/ on save.</summary>
    public class Frame : IContent
    {
        public string FrameName { get; private set; }
        public string GraphicName { get; private set; }
        public string GraphicSourcePath { get; private set; }
        public string SvgWidth { get; set; }
        public string SvgHeight { get; set; }

        public Frame(IDocument document, string frameName, string graphicName, string graphicFile)
        {
            FrameName = frameName;
            GraphicName = graphicName;
            GraphicSourcePath = graphicFile;
            document.Graphics.Add(this);
        }

        internal string PackagePath
        {
            get { return "Pictures/" + GraphicName + Path.GetExtension(GraphicSourcePath); }
        }

        public XmlNode Write(XmlDocument xml)
        {
            XmlElement f = Ns.Elem(xml, "draw", "frame");
            Ns.Attr(f, "draw", "name", FrameName);
            Ns.Attr(f, "text", "anchor-type", "paragraph");
            if (SvgWidth != null) Ns.Attr(f, "svg", "width", SvgWidth);
            if (SvgHeight != null) Ns.Attr(f, "svg", "height", SvgHeight);
            XmlElement img = Ns.Elem(xml, "draw", "image");
            Ns.Attr(img, "xlink", "href", PackagePath);
            Ns.Attr(img, "xlink", "type", "simple");
            Ns.Attr(img, "xlink", "show", "embed");
            Ns.Attr(img, "xlink", "actuate", "onLoad");
            f.AppendChild(img);
            return f;
        }
    }
}

namespace AODL.Document.Styles
{
    public class ParagraphProperties
    {
        /// <summary>fo:break-before ("page", "column" or null).</summary>
        public string BreakBefore { get; set; }
    }

    public class ParagraphStyle
    {
        public string StyleName { get; private set; }
        public ParagraphProperties ParagraphProperties { get; } = new ParagraphProperties();

        public ParagraphStyle(IDocument document, string styleName)
        {
            StyleName = styleName;
            document.Styles.Add(this);
        }

        internal XmlElement Write(XmlDocument xml)
        {
            XmlElement s = Ns.Elem(xml, "style", "style");
            Ns.Attr(s, "style", "name", StyleName);
            Ns.Attr(s, "style", "family", "paragraph");
            Ns.Attr(s, "style", "parent-style-name", "Standard");
            XmlElement p = Ns.Elem(xml, "style", "paragraph-properties");
            if (ParagraphProperties.BreakBefore != null) Ns.Attr(p, "fo", "break-before", ParagraphProperties.BreakBefore);
            s.AppendChild(p);
            return s;
        }
    }
}

namespace AODL.Document
{
    public interface IDocument
    {
        ContentCollection Content { get; }
        List<ParagraphStyle> Styles { get; }
        List<Frame> Graphics { get; }
    }
}

namespace AODL.Document.TextDocuments
{
    public class TextDocument : IDocument
    {
        public const string MimeType = "application/vnd.oasis.opendocument.text";

        public ContentCollection Content { get; private set; } = new ContentCollection();
        public List<ParagraphStyle> Styles { get; private set; } = new List<ParagraphStyle>();
        public List<Frame> Graphics { get; private set; } = new List<Frame>();

        /// <summary>The content.xml of the document, as last saved or loaded.</summary>
        public XmlDocument XmlDoc { get; private set; }

        public void New()
        {
            Content = new ContentCollection();
            Styles = new List<ParagraphStyle>();
            Graphics = new List<Frame>();
            XmlDoc = BuildContentXml();
        }

        /// <summary>Reads content.xml of an .odt; its body elements become the Content.</summary>
        public void Load(string file)
        {
            New();
            using (ZipArchive zip = ZipFile.OpenRead(file))
            {
                ZipArchiveEntry entry = zip.GetEntry("content.xml");
                if (entry == null) throw new InvalidDataException(file + " has no content.xml");
                var xml = new XmlDocument();
                using (Stream s = entry.Open()) xml.Load(s);
                XmlDoc = xml;
            }
            // Only the body elements of content.xml are taken in by this stub. They are kept as
            // nodes that are written back unchanged, while Styles and Graphics stay empty. AODL,
            // by contrast, also imports the document's styles and pictures when it loads.
            var ns = new XmlNamespaceManager(XmlDoc.NameTable);
            ns.AddNamespace("office", Ns.Office);
            XmlNode body = XmlDoc.SelectSingleNode("//office:body/office:text", ns);
            if (body != null)
                foreach (XmlNode child in body.ChildNodes)
                    if (child.NodeType == XmlNodeType.Element) Content.Add(new LoadedContent(child));
        }

        public void SaveTo(string file)
        {
            XmlDoc = BuildContentXml();
            if (File.Exists(file)) File.Delete(file);
            using (ZipArchive zip = ZipFile.Open(file, ZipArchiveMode.Create))
            {
                // The mimetype must come first and uncompressed.
                WriteEntry(zip, "mimetype", Encoding.ASCII.GetBytes(MimeType), CompressionLevel.NoCompression);
                WriteEntry(zip, "content.xml", ToBytes(XmlDoc), CompressionLevel.Optimal);
                WriteEntry(zip, "styles.xml", ToBytes(BuildStylesXml()), CompressionLevel.Optimal);
                var pictures = new List<Frame>();
                foreach (Frame f in Graphics)
                {
                    if (!File.Exists(f.GraphicSourcePath)) continue;
                    WriteEntry(zip, f.PackagePath, File.ReadAllBytes(f.GraphicSourcePath), CompressionLevel.NoCompression);
                    pictures.Add(f);
                }
                WriteEntry(zip, "META-INF/manifest.xml", ToBytes(BuildManifest(pictures)), CompressionLevel.Optimal);
            }
        }

        private XmlDocument BuildContentXml()
        {
            XmlElement root;
            XmlDocument xml = NewOfficeXml("document-content", out root);
            XmlElement auto = Ns.Elem(xml, "office", "automatic-styles");
            foreach (ParagraphStyle s in Styles) auto.AppendChild(s.Write(xml));
            root.AppendChild(auto);
            XmlElement body = Ns.Elem(xml, "office", "body");
            XmlElement text = Ns.Elem(xml, "office", "text");
            foreach (IContent c in Content) text.AppendChild(c.Write(xml));
            body.AppendChild(text);
            root.AppendChild(body);
            return xml;
        }

        private static XmlDocument BuildStylesXml()
        {
            XmlElement root;
            XmlDocument xml = NewOfficeXml("document-styles", out root);
            XmlElement styles = Ns.Elem(xml, "office", "styles");
            foreach (string name in new[] { "Standard", "Heading" })
            {
                XmlElement s = Ns.Elem(xml, "style", "style");
                Ns.Attr(s, "style", "name", name);
                Ns.Attr(s, "style", "family", "paragraph");
                if (name == "Heading")
                {
                    Ns.Attr(s, "style", "parent-style-name", "Standard");
                    XmlElement t = Ns.Elem(xml, "style", "text-properties");
                    Ns.Attr(t, "fo", "font-size", "14pt");
                    Ns.Attr(t, "fo", "font-weight", "bold");
                    s.AppendChild(t);
                }
                styles.AppendChild(s);
            }
            root.AppendChild(styles);
            return xml;
        }

        private static XmlDocument BuildManifest(List<Frame> pictures)
        {
            var xml = new XmlDocument();
            xml.AppendChild(xml.CreateXmlDeclaration("1.0", "UTF-8", null));
            XmlElement root = Ns.Elem(xml, "manifest", "manifest");
            Ns.Attr(root, "manifest", "version", "1.2");
            xml.AppendChild(root);
            Action<string, string> add = (path, type) =>
            {
                XmlElement e = Ns.Elem(xml, "manifest", "file-entry");
                Ns.Attr(e, "manifest", "full-path", path);
                Ns.Attr(e, "manifest", "media-type", type);
                root.AppendChild(e);
            };
            add("/", MimeType);
            add("content.xml", "text/xml");
            add("styles.xml", "text/xml");
            foreach (Frame f in pictures)
            {
                string ext = Path.GetExtension(f.GraphicSourcePath).TrimStart('.').ToLowerInvariant();
                add(f.PackagePath, "image/" + (ext == "jpg" ? "jpeg" : ext));
            }
            return xml;
        }

        /// <summary>An ODF 1.2 XML part whose root office:rootName declares the namespaces used.</summary>
        private static XmlDocument NewOfficeXml(string rootName, out XmlElement root)
        {
            var xml = new XmlDocument();
            xml.AppendChild(xml.CreateXmlDeclaration("1.0", "UTF-8", null));
            root = Ns.Elem(xml, "office", rootName);
            foreach (var p in new[] { new[] { "office", Ns.Office }, new[] { "style", Ns.Style }, new[] { "text", Ns.Text },
                new[] { "draw", Ns.Draw }, new[] { "fo", Ns.Fo }, new[] { "svg", Ns.Svg }, new[] { "xlink", Ns.XLink } })
                root.SetAttribute("xmlns:" + p[0], p[1]);
            Ns.Attr(root, "office", "version", "1.2");
            xml.AppendChild(root);
            return xml;
        }

        private static void WriteEntry(ZipArchive zip, string name, byte[] data, CompressionLevel level)
        {
            ZipArchiveEntry entry = zip.CreateEntry(name, level);
            using (Stream s = entry.Open()) s.Write(data, 0, data.Length);
        }

        private static byte[] ToBytes(XmlDocument xml)
        {
            using (var ms = new MemoryStream())
            {
                using (var w = XmlWriter.Create(ms, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
                    xml.Save(w);
                return ms.ToArray();
            }
        }
    }
}
