/*
 * Holds one fill of the workbook's style table, a pattern type and a color, and writes it as a
 * "fill" element through the StreamWriter XML helpers. A new fill starts with no pattern and a
 * default Color, which is opaque black.
 */
using System.IO;
using XlRipper.Writer.Internal;

namespace XlRipper.Writer
{
    public class Fill
    {
        /// <summary>
        /// Gets the identifier of the fill
        /// </summary>
        public int Identifier
        {
            get;
            internal set;
        }

        /// <summary>
        /// Gets the pattern type of the fill
        /// </summary>
		public PatternType PatternType
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the color of the fill
        /// </summary>
		public Color BackColor
        {
            get;
            set;
        }

        public Fill(int id)
        {
            Identifier = id;
            PatternType = PatternType.PT_none;
            BackColor = new Color();
        }

        public void PushXml(StreamWriter sw)
        {
            sw.StartXmlTagOpen("fill");
            sw.StartXmlTagWithParameters("patternFill");
            // Substring(3) drops the enum's three-character prefix, so PT_solid is written as
            // "solid" and PT_none as "none".
            sw.AddXmlParameter("patternType", PatternType.ToString().Substring(3));
            // Only a solid pattern gets color children, so its start tag is left open for them;
            // every other pattern writes patternFill as one self-closing tag.
            if (PatternType == PatternType.PT_solid)
            {
                sw.FinishStartXmlTagOpen();
                sw.StartXmlTagWithParameters("fgColor");
                // BackColor goes into fgColor as eight hex digits with alpha first, for example
                // "FFFF0000" for opaque red.
                sw.AddXmlParameter("rgb", BackColor.ToString());
                sw.FinishStartXmlTagClosed();
                sw.StartXmlTagWithParameters("bgColor");
                sw.AddXmlParameter("indexed", "64");
                sw.FinishStartXmlTagClosed();
                sw.CloseXmlTag("patternFill");
            }
            else sw.FinishStartXmlTagClosed();
            sw.CloseXmlTag("fill");
        }
    }
}
