/*
 * Builds an OpenDocument text file with the AODL library by adding headers, text, images and page
 * breaks in call order, then saving it. Text goes into a current paragraph that is created on
 * demand. Each paragraph is appended to the document as soon as it is assigned, so every new
 * paragraph, even an empty one, ends up in the output. Adding a header clears the current
 * paragraph, so later text comes after the header.
 */
using AODL.Document.Content;
using AODL.Document.Content.Draw;
using AODL.Document.Content.Text;
using MilaVio.Common.Log;
using System;

namespace MilaVio.Common.Tools.AODL
{
    internal class RallazoAodl
    {

        global::AODL.Document.TextDocuments.TextDocument Doc = new global::AODL.Document.TextDocuments.TextDocument();

        public RallazoAodl()
        {
            Doc.New();
        }

        public void AddHeader(string text)
        {
            ITextCollection text_coll = TextBuilder.BuildTextCollection(Doc, text);
            Header h = new Header(Doc, Headings.Heading);
            h.TextContent = text_coll;
            Doc.Content.Add(h);
            _paragraph = null;
        }

        public void AddText(string text)
        {
            ITextCollection text_coll = TextBuilder.BuildTextCollection(Doc, text);
            for (int i = 0; i < text_coll.Count; i++)
                CurrentParagraph.TextContent.Add(text_coll[i]);
        }

        public void NewParagraph()
        {
            this.CurrentParagraph = ParagraphBuilder.CreateStandardTextParagraph(Doc);
        }

        /// <summary>
        /// Both counters start at 1 and go up with each image, giving every frame unique names:
        /// Frame1 and graphic1, then Frame2 and graphic2.
        /// </summary>
        int GraphicIndex = 1;
        int FrameIndex = 1;
        /// <summary>
        /// Sizes are whole centimetres written as SVG lengths, so the defaults give 29cm by 10cm.
        /// The image gets its own paragraph, and a fresh paragraph follows for later text.
        /// </summary>
        public void AddImage(string filename, int width_cm=29, int height_cm=10)
        {
            Frame f = new Frame(Doc, "Frame" + FrameIndex++, "graphic" + GraphicIndex++, filename);
            f.SvgWidth = width_cm + "cm";
            f.SvgHeight = height_cm + "cm";

            Paragraph p = ParagraphBuilder.CreateStandardTextParagraph(Doc);
            p.Content.Add(f);

            Doc.Content.Add(p);

            this.CurrentParagraph = ParagraphBuilder.CreateStandardTextParagraph(Doc);
        }

        public void AddEndPage()
        {
            // The first paragraph carries the page-break-before style and stays empty. The second
            // one, created after it, takes the text that follows onto the new page.
            this.CurrentParagraph = ParagraphBuilder.CreateStandardTextParagraph(Doc);
            this.CurrentParagraph.ParagraphStyle = new global::AODL.Document.Styles.ParagraphStyle(Doc, "Ptest1");
            this.CurrentParagraph.ParagraphStyle.ParagraphProperties.BreakBefore = "page";
            this.CurrentParagraph = ParagraphBuilder.CreateStandardTextParagraph(Doc);
        }

        public bool Save(string filename)
        {
            try
            {
                Doc.SaveTo(filename);
                return true;
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError("AODL save error:" + ex.Message);
            }
            return false;
        }

        Paragraph _paragraph = null;
        /// <summary>
        /// Assigning appends the paragraph to the document at once. Reading creates and appends one
        /// when there is no current paragraph.
        /// </summary>
        Paragraph CurrentParagraph
        {
            get
            {
                if (_paragraph == null)
                    this.CurrentParagraph = ParagraphBuilder.CreateStandardTextParagraph(Doc);
                return _paragraph;
            }
            set
            {
                _paragraph = value;
                Doc.Content.Add(_paragraph);
            }
        }

        /// <summary>
        /// Loads a document from a fixed file and saves its underlying XML to another fixed file,
        /// logging any failure.
        /// </summary>
        public static void Test()
        {
            try
            {
                global::AODL.Document.TextDocuments.TextDocument doc = new global::AODL.Document.TextDocuments.TextDocument();
                doc.Load(@"F:\Projets\02-Selbetor\01-Privito\03-Data\010_eShel_Privito\03-eShelDebug\Sans nom 1.odt");

                foreach (IContent content in doc.Content)
                {
                }

                doc.XmlDoc.Save(@"F:\Projets\02-Selbetor\01-Privito\03-Data\010_eShel_Privito\03-eShelDebug\Sans nom 1.xml");
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError("AODL save error:" + ex.Message);
            }
        }
    }
}
