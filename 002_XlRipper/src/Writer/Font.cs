/*
 * Describes one font of the workbook's style table: its size, color, name and bold, italic and
 * underline flags, which PushXml writes as a "font" element. It also holds a System.Drawing.Font
 * in FontRenderer, built on demand by InitRenderer. Cell calls InitRenderer(false) and then uses
 * FontRenderer to measure cell text for column best-fit widths. The renderer is built from
 * FontName and Size as they are on the first call, so later changes reach the measurement only
 * after InitRenderer(true).
 */
using System.Drawing;
using System.IO;
using XlRipper.Writer.Internal;

namespace XlRipper.Writer
{
    public class Font
    {
        /// <summary>
        /// Gets identifier of the font
        /// </summary>
        public int Identifier
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets the size of the font
        /// </summary>
        public int Size
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the color of the font
        /// </summary>
		public Color Color
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the name of the font
        /// </summary>
		public string FontName
        {
            get;
            set;
        }

        public bool Bold
        {
            get;
            set;
        }

        public bool Italic
        {
            get;
            set;
        }

        public bool Undelined
        {
            get;
            set;
        }

        public System.Drawing.Font FontRenderer
        {
            get;
            set;
        }

        /// <summary>
        /// Defaults are size 11, Calibri and opaque black; all flags are false, and FontRenderer
        /// stays null until InitRenderer runs.
        /// </summary>
        internal Font(int id)
        {
            Identifier = id;
            Color = new Color();
            Size = 11;
            FontName = "Calibri";
        }

        public void InitRenderer(bool force)
        {
            // With force false, an existing renderer is reused, so repeated measuring does not
            // allocate a new System.Drawing.Font each time.
            if (force || FontRenderer == null)
            {
                // Only the name and the point size reach the renderer; Bold, Italic and Undelined
                // are ignored, so measured widths are those of regular text.
                FontRenderer = new System.Drawing.Font(FontName, Size);
            }
        }

        internal void PushXml(StreamWriter sw)
        {
            sw.StartXmlTagOpen("font");

            // Each flag is written as an empty element, and only when it is true; a false flag
            // leaves no element.
            if (Bold)
                sw.StartXmlTagClosed("b");

            if (Italic)
                sw.StartXmlTagClosed("i");

            if (Undelined)
                sw.StartXmlTagClosed("u");

            sw.StartXmlTagWithParameters("sz");
            sw.AddXmlParameter("val", Size.ToString());
            sw.FinishStartXmlTagClosed();

            sw.StartXmlTagWithParameters("color");
            sw.AddXmlParameter("rgb", Color.ToString());
            sw.FinishStartXmlTagClosed();

            sw.StartXmlTagWithParameters("name");
            sw.AddXmlParameter("val", FontName);
            sw.FinishStartXmlTagClosed();

            // The family, charset and scheme values are the same for every font, whatever FontName
            // holds.
            sw.StartXmlTagWithParameters("family");
            sw.AddXmlParameter("val", "2");
            sw.FinishStartXmlTagClosed();

            sw.StartXmlTagWithParameters("charset");
            sw.AddXmlParameter("val", "238");
            sw.FinishStartXmlTagClosed();

            sw.StartXmlTagWithParameters("scheme");
            sw.AddXmlParameter("val", "minor");
            sw.FinishStartXmlTagClosed();

            sw.CloseXmlTag("font");
        }
    }
}
