namespace XlRipper.Writer
{
    /// <summary>
    /// The style and colour of one side of a Border, fixed at construction. Border writes only the
    /// style. The colour is replaced by auto.
    /// </summary>
    public class BorderLine
    {
        /// <summary>
        /// Gets or sets the style of the border
        /// </summary>
        public LineStyle Style
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets the color of the border
        /// </summary>
		public Color Color
        {
            get;
            private set;
        }

        /// <summary>
        /// Creates new instance of the border line
        /// </summary>
        /// <param name="style">Style to use</param>
        /// <param name="col">Color to use</param>
        public BorderLine(LineStyle style, Color col)
        {
            this.Style = style;
            this.Color = col;
        }
    }
}
