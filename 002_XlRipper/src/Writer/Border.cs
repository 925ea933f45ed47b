using System.IO;
using XlRipper.Writer.Internal;

namespace XlRipper.Writer
{
    public class Border
    {
        // the style names of the xlsx format, in the order of LineStyle
        static readonly string[] _styleNames = { "thin", "dashed", "dotted", "dashDot", "dashDotDot", "medium", "mediumDashed",
            "mediumDashDot", "mediumDashDotDot", "hair", "double", "slantDashDot", "thick", "none" };

        /// <summary>
        /// Gets identifier of the border
        /// </summary>
        public int Identifier
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets the top line of the border
        /// </summary>
		public BorderLine Top
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets the left line of the border
        /// </summary>
		public BorderLine Left
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets the bottom line of the border
        /// </summary>
		public BorderLine Bottom
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets the right line of the border
        /// </summary>
		public BorderLine Right
        {
            get;
            private set;
        }

        internal Border(int id, BorderLine left, BorderLine top, BorderLine right, BorderLine bot)
        {
            Identifier = id;

            Top = top;
            Left = left;
            Bottom = bot;
            Right = right;
        }

        private void PushLine(StreamWriter sw, string name, BorderLine line)
        {
            if (line == null)
            {
                sw.StartXmlTagClosed(name);
                return;
            }

            sw.StartXmlTagWithParameters(name);
            sw.AddXmlParameter("style", _styleNames[(int)line.Style]);
            sw.FinishStartXmlTagOpen();

            sw.StartXmlTagWithParameters("color");
            sw.AddXmlParameter("rgb", line.Color.ToString());
            sw.FinishStartXmlTagClosed();

            sw.CloseXmlTag(name);
        }

        internal void PushXml(StreamWriter sw)
        {
            sw.StartXmlTagOpen("border");
            PushLine(sw, "left", Left);
            PushLine(sw, "right", Right);
            PushLine(sw, "top", Top);
            PushLine(sw, "bottom", Bottom);
            PushLine(sw, "diagonal", null);
            sw.CloseXmlTag("border");
        }
    }
}
