using System.IO;
using XlRipper.Writer.Internal;

namespace XlRipper.Writer
{
    /// <summary>
    /// A cell format entry (xf). Identifier is the value a cell writes in its s attribute. Fill,
    /// Font and Border must be non-null when writing.
    /// </summary>
    public class Style
    {
        /// <summary>
        /// Gets identifier of the style
        /// </summary>
        public int Identifier
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets the fill
        /// </summary>
        public Fill Fill
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the font
        /// </summary>
        public Font Font
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the border
        /// </summary>
        public Border Border
        {
            get;
            set;
        }

        /// <summary>
        /// Gets workbook the style belongs to
        /// </summary>
		public Workbook Workbook
        {
            get;
            private set;
        }

        internal Style(int id, Workbook wb, Fill fill, Font font, Border border)
        {
            Identifier = id;
            Workbook = wb;
            Font = font;
            Fill = fill;
            Border = border;
        }

        internal void PushXml(StreamWriter sw)
        {
            sw.StartXmlTagWithParameters("xf");
            // numFmtId and xfId are the same fixed values for every style. Style has no number
            // format of its own.
            sw.AddXmlParameter("numFmtId", "0");
            sw.AddXmlParameter("fontId", Font.Identifier.ToString());
            sw.AddXmlParameter("fillId", Fill.Identifier.ToString());
            sw.AddXmlParameter("borderId", Border.Identifier.ToString());
            sw.AddXmlParameter("xfId", "0");

            // The apply flags compare by reference. A separate Font, Fill or Border object with
            // the same settings as the normal one still counts as applied.
            if (Font != Workbook.NormalFont)
                sw.AddXmlParameter("applyFont", "1");
            if (Fill != Workbook.NormalFill)
                sw.AddXmlParameter("applyFill", "1");
            if (Border != Workbook.NormalBorder)
                sw.AddXmlParameter("applyBorder", "1");

            sw.FinishStartXmlTagClosed();
        }
    }
}
