namespace XlRipper.Writer
{
    /// <summary>
    /// ARGB colour. Each component must be in 0..255 for ToString.
    /// </summary>
    public class Color
    {
        /// <summary>
        /// Gets or sets the red component of the color
        /// </summary>
        public int Red
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the green component of the color
        /// </summary>
		public int Green
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the blue component of the color
        /// </summary>
		public int Blue
        {
            get;
            set;
        }

        /// <summary>
        ///  Gets or sets the alpha component of the color
        /// </summary>
		public int Alpha
        {
            get;
            set;
        }

        const string _hd = "0123456789ABCDEF";

        /// <summary>
        /// Creates new instance of the Color class
        /// </summary>
        public Color()
        {
            // The default is opaque black, "FF000000".
            Alpha = 255;
            Red = Green = Blue = 0;
        }

        /// <summary>
        /// Creates new instance of the Color class with given values
        /// </summary>
        /// <param name="a">Alpha</param>
        /// <param name="r">Red</param>
        /// <param name="g">Green</param>
        /// <param name="b">Blue</param>
        public Color(int a, int r, int g, int b)
        {
            Set(a, r, g, b);
        }

        /// <summary>
        /// Sets all color values at once
        /// </summary>
        /// <param name="a">Alpha</param>
        /// <param name="r">Red</param>
        /// <param name="g">Green</param>
        /// <param name="b">Blue</param>
        public void Set(int a, int r, int g, int b)
        {
            Red = r;
            Green = g;
            Blue = b;
            Alpha = a;
        }

        public override string ToString()
        {
            // Writes AARRGGBB as two hex digits per component. Alpha 255, Red 16, Green 0, Blue
            // 171 gives "FF1000AB". A component above 255 or below 0 indexes outside _hd and
            // throws.
            return new string(new char[] 
            { 
                _hd[Alpha/16], _hd[Alpha%16],
                _hd[Red/16], _hd[Red%16],
                _hd[Green/16], _hd[Green%16],
                _hd[Blue/16], _hd[Blue%16]
            });
        }
    }
}
