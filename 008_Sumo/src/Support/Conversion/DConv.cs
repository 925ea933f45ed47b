using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using AlriBex.Support;
using static Sumo.GSE;

namespace Sumo.Support.Conversion
{
    internal static class DConv
    {
		/// <summary>
		/// Sets the shared common brush to the color of an item id
		/// </summary>
		/// <param name="id">The item id / common color</param>
		/// <returns>The shared common brush with the item's color</returns>
		public static SolidBrush CBrushFromId(int id)
		{
			// This changes and returns one shared brush, so a caller must use it before the next
			// call changes its color.
			DataManipulation.SumoSettings.CommonColors.Common_Brush.Color = ColorFromID(id);
			return DataManipulation.SumoSettings.CommonColors.Common_Brush;
		}

		/// <summary>
		/// Creates a unique 24bit color ( 256^3 size)
		/// </summary>
		/// <param name="id">The id</param>
		/// <returns>The unique color</returns>
		public static Color ColorFromID(int id)
		{
			// The shift by one keeps id 0 off black; for example id 0 gives (1,0,0) and id 256
			// gives (1,1,0).
			id++;            //we'll start from 1 because not all systems like color 0 to stay
			int R = id % 256; //this one has the fast change 
			id = id / 256;
			int G = id % 256;
			id = id / 256;
			// Only 24 bits are used, so ids of 16777215 and above wrap around and share colors
			// with lower ids.
			int B = id % 256; //and this changes every 256^2 * R's cycle which is 65536/ColorID

			return Color.FromArgb(R, G, B);
		}

		/// <summary>
		/// Tries to convert a unique color to an ID. (the numbers must roughly match.)
		/// </summary>
		/// <param name="col">Inversion of ColorFromID</param>
		/// <returns>The ID calculated.</returns>
		public static int IDFromColor(Color col)
		{
			// This is the exact inverse of ColorFromID for ids 0 to 16777214; alpha is ignored.
			return ((((col.B * 256) + col.G) * 256) + col.R) - 1;
		}

        /// <summary>
        /// This method attempts to parse a double according to the SUMO interpretation. Returns 0 if the parse failed.
        /// </summary>
        /// <param name="s">The string to parse</param>
        /// <param name="safe">If safe is false, the method will throw an exception instead of returning 0.0d</param>
        /// <returns>The parsed value</returns>
        public static double StrToDouble(string s, bool safe)
        {
            // Null or empty input gives 0 even when safe is false.
            if (s == null || s == "")
                return 0.0;

            var UG = 0.0;
            var T = 1.0;
            var i = 0;
            var neg = false;
            // Only one leading sign is accepted, and a lone "-" gives -0.
            if (s[i] == '-') { neg = true; i++; }
            else if (s[i] == '+') { neg = false; i++; }
            // Either '.' or ',' ends the integer part, so "1,5" and "1.5" both give 1.5, and an 'E'
            // starts the exponent, so "1E-05" gives 0.00001; spaces between digits are skipped.
            while (i < s.Length && (s[i] != '.' && s[i] != ',' && s[i] != 'E'))
            {
                if (s[i] >= '0' && s[i] <= '9')
                    UG = UG * 10 + (s[i] - '0');
                else
                    if (s[i] == ' ')
                    { }
                    else
                        if (safe) return 0; else throw new InvalidCastException("Not double: " + s);
                i++;
            }

            if (i < s.Length)
            {
                if (s[i] != 'E') i++; //Skip point

                while (i < s.Length)
                {
                    if (s[i] >= '0' && s[i] <= '9')
                    {
                        T /= 10.0;
                        UG += T * (s[i] - '0');
                    }
                    else if (s[i] == 'E')
                    {
                        try
                        {
                            i++; //skip E
                            // The whole remainder is read as the exponent, so nothing may follow
                            // it.
                            var p = Convert.ToInt32(s.Substring(i));
                            UG *= Math.Pow(10, p);
                        }
                        catch (Exception)
                        {
                            if (safe) return 0; else throw new InvalidCastException("Not double: " + s);
                        }
                        break; //end of the cycle.

                    }
                    else if (s[i] != ' ')
                        if (safe) return 0; else throw new InvalidCastException("Not double: " + s);
                    i++;
                }
            }

            if (neg) UG *= -1;

            return UG;
        }

        /// <summary>
        /// This method attempts to parse a double according to the SUMO interpretation. Throws if the parse failed.
        /// </summary>
        /// <param name="s">The string to parse</param>
        /// <returns>The parsed value</returns>
        public static double StrToDouble(string s)
        {
            return StrToDouble(s, false);
        }

        /// <summary>
        /// This reverse "safe" method converts a double to string, replacing comma to dot
        /// </summary>
        /// <param name="d">The number to convert</param>
        /// <returns>The converted string</returns>
        public static string DoubleToStr(double d)
        {
            // Culture-dependent ToString, so the comma replacement lets a comma locale produce
            // dotted output; it would also affect group separators.
            return d.ToString().Replace(',', '.');
        }

        /// <summary>
        /// This reverse "safe" method converts a double to string, replacing comma to dot
        /// It differs from DoubleToStr(d) that it forces a dot, too
        /// </summary>
        /// <param name="d">The number to convert</param>
        /// <param name="forcedot">Whether we must append dot to it (.0)</param>
        /// <returns>The converted string</returns>
        public static string DoubleToStr(double d, bool forcedot)
        {
            var dd = d.ToString().Replace(',', '.');
            // A value with no dot gets ".0"; text such as "1E+20" also has no dot, so it would
            // become "1E+20.0".
            if (forcedot && dd.IndexOf('.') < 0)
                dd += ".0";
            return dd;
        }

        /// <summary>
        /// This method returns a query if some bit or bits are set in a value.
        /// For example value=3 (11b), bits=3 (11b) => HasBits will return true
        /// but for example value=4 (100b), bits=3 (3) => HasBits will return false
        /// </summary>
        /// <param name="value"></param>
        /// <param name="bits"></param>
        /// <returns>true if ALL the bits are found in the value</returns>
        public static bool HasBits(int value, int bits)
        {
            // A bits value of 0 is always true.
            return (value & bits) == bits;
        }

        /// <summary>
        /// This method finds out what should be the first bigger value for rounding. It finds the first round number,
        /// bigger than value/maxd if value is positive, or smaller than value/maxd if value is negative.
        /// With maxd = 1.2 (10%), it returns us 120 for 107 but 130 for 123.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="maxd"></param>
        /// <returns>The "rounded" number</returns>
        public static double FirstBiggerRound(double value, double maxd)
        {
            if (value < 0)
                return -FirstSmallerRound(-value, maxd);

            // With maxd 1.2 and value 107: n = 2 and the loop tries 200, then 110, then 108; 108
            // is the first result at or below 128.4, so 108 is returned.
            var n = (int)Math.Truncate(Math.Log10(value));
            var d = Math.Pow(10, n);
            var r = maxd * value * 2;

            // The start value r = 2·maxd·value makes sure the loop runs at least once; the step
            // gets finer until the round number is at or below maxd·value.
            while (r > (maxd * value))
            {
                r = (Math.Truncate(value / d) + 1) * d;
                d /= 10;
            }
            return r;
        }

        /// <summary>
        /// This method finds out what should be the first smaller value for rounding. It finds the first round number,
        /// smaller than value/maxd if value is positive, or bigger than value/maxd if value is negative.
        /// With maxd = 1.2 (10%), it returns us 100 for 107 but 120 for 123.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="maxd"></param>
        /// <returns>The "rounded" number</returns>
        public static double FirstSmallerRound(double value, double maxd)
        {
            if (value < 0)
                return -FirstBiggerRound(-value, maxd);

            // With value 107 and maxd 1.2 the loop stops at step 100, giving r = 200, and
            // subtracting one step gives 100.
            var n = (int)Math.Truncate(Math.Log10(value));
            // The loop multiplies d before its first use, so starting one decade lower makes the
            // first step 10^n.
            var d = Math.Pow(10, n) / 10;
            var r = value / maxd / 2;

            while (r < (value / maxd))
            {
                d *= 10;
                r = (Math.Truncate(value / d) + 1) * d;
            }

            // r is the first round number above value/maxd at the final step, so taking one step
            // away gives a round number below it.
            r -= d;

            return r;
        }

        /// <summary>
        /// This method finds out what should be the first bigger value for rounding. It finds the first round number,
        /// bigger than value if value is positive, or smaller than value if value is negative.
        /// With 2% security (maxd = 1.02), it returns us 1.1 for 1.07 but 1.3 for 1.23.
        /// </summary>
        /// <param name="value"></param>
        /// <returns>The "rounded" number</returns>
        public static double FirstBiggerRound(double value)
        {
            // The default maxd of 1.2 lets the result be up to 20% above the value.
            return FirstBiggerRound(value, 1.2);
        }

        /// <summary>
        /// Calculates the MD5 for a string
        /// </summary>
        /// <param name="str">The string to count the MD5 for</param>
        /// <returns>The MD5 sum</returns>	
        public static string MD5ofString(string str)
        {
            // The output is the lowercase hex of the MD5 of the UTF-8 bytes, with no dashes.
            using (MD5 cr = MD5.Create())
            {
                using (MemoryStream s = new MemoryStream(Encoding.UTF8.GetBytes(str)))
                {
                    return BitConverter.ToString(cr.ComputeHash(s)).Replace("-", "").ToLowerInvariant();
                }
            }
        }

        /// <summary>
        /// Calculates the MD5 for a file
        /// </summary>
        /// <param name="filename">The filename for which the MD5 is needed</param>
        /// <returns>The MD5 sum</returns>
        public static string MD5ofFile(this string filename)
        {
            try
            {
                using (MD5 cr = MD5.Create())
                {
                    // FileShare.ReadWrite lets the hash be taken while another process has the
                    // file open for writing.
                    using (FileStream s = SumoFileHandler.Open(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        return BitConverter.ToString(cr.ComputeHash(s)).Replace("-", "").ToLowerInvariant();
                }
            }
            catch (Exception e)
            {
                Logger.LogException(e);
                // Any error is logged and "" is returned, so an empty result means the file could
                // not be hashed.
                return "";
            }
        }

        /// <summary>
        /// Limits the length of a given string (originalstring) to a given width on a given graphics context with a given font.
        /// If the original string is longer than the given width, it is cut in a way that when the cutstring is appended, it is not longer
        /// </summary>
        /// <param name="gr">The graphics context</param>
        /// <param name="font">The font</param>
        /// <param name="originalstring">The original string</param>
        /// <param name="width">The maximum width to which the string must be fit</param>
        /// <param name="cutstring">The string to append when the string is truncated</param>
        /// <returns>The limited string. Returns empty if the target width is smaller than the text size of the cutstring</returns>
        public static string LimitLength(Graphics gr, Font font, string originalstring, float width, string cutstring = "…")
        {
            var sf = gr.MeasureString(originalstring, font);
            if (sf.Width <= width) return originalstring;
            sf = gr.MeasureString(cutstring, font);
            // An empty string means even the cut marker alone does not fit.
            if (sf.Width > width) return "";

            var minindex = 0;
            var maxindex = originalstring.Length - 1;
            var testindex = maxindex / 2;
            var testvalue = "";
            // A binary search for the longest prefix that, with the marker added, still fits the
            // width; minindex always fits.
            while (minindex < maxindex - 1)
            {
                testvalue = originalstring.Substring(0, testindex) + cutstring;
                sf = gr.MeasureString(testvalue, font);
                if (sf.Width > width)
                {
                    maxindex = testindex;
                }
                else
                {
                    minindex = testindex;
                }
                testindex = (minindex + maxindex) / 2;
            }

            // The final prefix length is the midpoint of the last bounds, which are at most one
            // apart.
            testvalue = originalstring.Substring(0, testindex) + cutstring;

            return testvalue;
        }
        #region Colorreprezentation conversions
        /// <summary>
        /// Converts a color to simple hex representation (used in XML saving)
        /// </summary>
        /// <param name="col">The color to convert</param>
        /// <returns>HEX representation of the color</returns>
        public static string ColorToHex4(this Color col)
        {
            // The output is always 8 uppercase hex digits in the order AARRGGBB, which is the
            // order HexToColor reads.
            return new string(new[]{
                "0123456789ABCDEF"[col.A / 16],
                "0123456789ABCDEF"[col.A % 16],
                "0123456789ABCDEF"[col.R / 16],
                "0123456789ABCDEF"[col.R % 16],
                "0123456789ABCDEF"[col.G / 16],
                "0123456789ABCDEF"[col.G % 16],
                "0123456789ABCDEF"[col.B / 16],
                "0123456789ABCDEF"[col.B % 16]});
        }

        /// <summary>
        /// This function simply calculates the representation of a character 0..9 A..F in hexadecimal
        /// </summary>
        /// <param name="c">The Character to convert</param>
        /// <returns>The digit</returns>
        public static int HexDigit(char c)
        {
            if (c >= '0' && c <= '9') return c - '0';
            if (c >= 'A' && c <= 'F') return (c - 'A') + 10;
            if (c >= 'a' && c <= 'f') return (c - 'a') + 10;
            throw new ArgumentException("not a valid hex digit:" + c.ToString());
        }

        /// <summary>
        /// This converts color to HEX (used in XML loading)
        /// </summary>
        /// <param name="hex">The hexadecimal representation of the color</param>
        /// <returns>The color</returns>
        public static Color HexToColor(string hex)
        {
            var offset = 0;
            var a = 255;
            int r, g, b;

            // 8 digits are read as AARRGGBB and 6 as RRGGBB with opaque alpha; any other length
            // throws.
            if (hex.Length == 8)
            {
                a = DConv.HexDigit(hex[0]) * 16 + DConv.HexDigit(hex[1]);
                offset += 2;
            }
            else if (hex.Length != 6)
                throw new ArgumentException("not a valid color:" + hex);

            r = DConv.HexDigit(hex[offset]) * 16 + DConv.HexDigit(hex[offset + 1]);
            offset += 2;
            g = DConv.HexDigit(hex[offset]) * 16 + DConv.HexDigit(hex[offset + 1]);
            offset += 2;
            b = DConv.HexDigit(hex[offset]) * 16 + DConv.HexDigit(hex[offset + 1]);
            offset += 2;

            return Color.FromArgb(a, r, g, b);
        }
        # endregion Colorreprezentation conversions

        #region SUMO R Array conversions
        /// <summary>
        /// Converts a single color to RGB R string notation
        /// </summary>
        /// <param name="color">The color to convert</param>
        /// <returns>R notation</returns>
        public static string ColToR(Color color)
        {
            // Each channel is written as a fraction from 0 to 1 with a dot separator, for example
            // 255 gives "1".
            return "rgb(" + DConv.DoubleToStr(color.R / 255d) + "," + DConv.DoubleToStr(color.G / 255d) + "," + DConv.DoubleToStr(color.B / 255d) + ")";
        }

        /// <summary>
        /// Converts a single R notation color to a color
        /// </summary>
        /// <param name="R">The R notation</param>
        /// <returns>The converted color</returns>
        public static Color ColFromR(string R)
        {
            R = R.Replace(" ", "");
            R = R.Replace("\t", "");
            if (R.StartsWith("rgb("))
            {
                // This removes "rgb(" and the last character, which is expected to be ")"; any
                // alpha part is ignored.
                var parts = R.Substring(4, R.Length - 5).Split(new char[] { ',' });
                // Channels are truncated, not rounded, so a value written by ColToR may come back
                // one lower; fewer than three parts throws.
                return Color.FromArgb((int)(DConv.StrToDouble(parts[0]) * 255), (int)(DConv.StrToDouble(parts[1]) * 255), (int)(DConv.StrToDouble(parts[2]) * 255));
            }
            // Any other text is taken as a known color name; an unknown name gives a color with
            // all parts zero.
            return Color.FromName(R);
        }

        /// <summary>
        /// Converts an R vector to double array
        /// </summary>
        /// <param name="R">The R version representation of a double vector</param>
        /// <returns>A double array calculated from the R representation</returns>
        public static double[] DVecFromR(string R)
        {
            R = R.Replace(" ", "");
            // Anything that is not wrapped in c(...) gives null, not an empty array.
            if (!R.StartsWith("c(") || !R.EndsWith(")")) return null;
            // "c()" splits into one empty item, which StrToDouble reads as 0.
            var rl = R.Substring(2, R.Length - 3).Split(new char[] { ',' });
            var ret = new double[rl.Length];
            for (var i = 0; i < rl.Length; i++)
                ret[i] = DConv.StrToDouble(rl[i]);

            return ret;
        }

        /// <summary>
        /// This calculates a string list from R representation
        /// </summary>
        /// <param name="line">The R representation of the string list</param>
        /// <returns>The string list</returns>
        public static System.Collections.Generic.List<string> StrVecFromR(string line)
        {
            var cpos = 0;
            int startq;
            int endq;
            var d = new System.Collections.Generic.List<string>();
            startq = line.IndexOf('"', cpos);
            while (startq >= 0)
            {
                endq = line.IndexOf('"', startq + 1);
                // An unmatched opening quote ends the scan, and the text after it is dropped.
                if (endq < 0) break; //error!
                // Escaped quotes are not handled; the first following quote always closes the
                // item.
                d.Add(line.Substring(startq + 1, endq - startq - 1));
                cpos = endq + 1;
                startq = line.IndexOf('"', cpos);
            }
            return d;
        }
        #endregion

        /// <summary>
        /// This returns a string surrounded by quotes in a string
        /// </summary>
        /// <param name="str">The string to search the quoted value from</param>
        /// <returns>The quoted value</returns>
        static public string getDQuoteStr(string str)
        {
            var start = str.IndexOf('"');
            var endpos = str.LastIndexOf('"');
            // The text runs from the first quote to the last quote, so quotes inside it are kept.
            if (start < 0 || start >= endpos) return "";
            return str.Substring(start + 1, endpos - start - 1);
        }

        /// <summary>
        /// Reformats a value so it does not have more than a given number of digits after the separator (dot)
        /// </summary>
        /// <param name="value">The value to reformat</param>
        /// <param name="digits">The upper limit of decimals</param>
        /// <returns>The retriced value</returns>
        public static string Reformat(string value, int digits)
        {
            value = value.Replace(",", ".");
            var dotpos = value.IndexOf('.');
            // Only text with a separator after the first character and with more than `digits`
            // decimals is cut; digits are cut off, not rounded.
            if (dotpos >= 1 && digits + dotpos + 1 < value.Length)
            {
                // With 0 digits the separator is dropped as well, for example "3.7" gives "3".
                if (digits == 0)
                    return value.Substring(0, dotpos);
                return value.Substring(0, digits + dotpos + 1);
            }
            return value;
        }

        /// <summary>
        /// This method constructs a System.Drawing Rectangle based on the 4 coordinates of top-left corner and bottom-rigth corner
        /// Not like in the Rectangle structure, the height could be even negative, in which case the coordinates are swapped to make it positive
        /// </summary>
        /// <param name="x">The X coordinate of the top left corner</param>
        /// <param name="y">The Y coordinate of the top left corner</param>
        /// <param name="width">The width</param>
        /// <param name="height">The height</param>
        /// <param name="widthextra">Increase the width by the given number</param>
        /// <param name="heightextra">Increase the height by the given number</param>
        /// <returns>The same rectangle, with positive height and width</returns>
        public static Rectangle FixRectangle(int x, int y, int width, int height, int widthextra, int heightextra)
        {
            if (width < 0)
            {
                // A negative width moves the origin to the other corner, so x,y becomes the true
                // top-left corner.
                x += width;
                width = -width;
            }
            if (height < 0)
            {
                y += height;
                height = -height;
            }
            // The extra values are added after normalising, so they always grow the positive size.
            return new Rectangle(x, y, width + widthextra, height + heightextra);
        }

        /// <summary>
        /// This method constructs a System.Drawing RectangleF based on the 4 coordinates of top-left corner and bottom-rigth corner
        /// Not like in the RectangleF structure, the height could be even negative, in which case the coordinates are swapped to make it positive
        /// </summary>
        /// <param name="x">The X coordinate of the top left corner</param>
        /// <param name="y">The Y coordinate of the top left corner</param>
        /// <param name="width">The width</param>
        /// <param name="height">The height</param>
        /// <param name="widthextra">Increase the width by the given number</param>
        /// <param name="heightextra">Increase the height by the given number</param>
        /// <returns>The same rectangle, with positive height and width</returns>
        public static RectangleF FixRectangleF(float x, float y, float width, float height, float widthextra, float heightextra)
        {
            if (width < 0)
            {
                x += width;
                width = -width;
            }
            if (height < 0)
            {
                y += height;
                height = -height;
            }
            return new RectangleF(x, y, width + widthextra, height + heightextra);
        }

        /// <summary>
        /// This method constructs a rectangle from top-left corner and bottom-right corner
        /// </summary>
        /// <param name="x1">The X coord of the top-left corner</param>
        /// <param name="y1">The Y coord of the top-left corner</param>
        /// <param name="x2">The X coord of the bottom-right corner</param>
        /// <param name="y2">The Y coord of the bottom-right corner</param>
        /// <returns>The rectangle</returns>
        public static Rectangle RectangleFromPoints(int x1, int y1, int x2, int y2)
        {
            // Width and height are plain differences with no +1, so equal points give an empty
            // rectangle.
            return new Rectangle(x1 < x2 ? x1 : x2, y1 < y2 ? y1 : y2, Math.Abs(x1 - x2), Math.Abs(y1 - y2));
        }

        /// <summary>
        /// This function calculates the scale so an item fits in a box
        /// </summary>
        /// <param name="itemWidth">The item width</param>
        /// <param name="itemHeight">The height of the item</param>
        /// <param name="boxWidth">The width of the box</param>
        /// <param name="boxHeight">The width of the box</param>
        /// <returns>The scale factor</returns>
        public static float ScaleItemToBox(float itemWidth, float itemHeight, float boxWidth, float boxHeight)
        {
            var scalex = boxWidth / itemWidth;
            var scaley = boxHeight / itemHeight;

            // The smaller scale is used so that both sides fit; a zero item size gives Infinity.
            return scalex < scaley ? scalex : scaley;
        }

        /// <summary>
        /// Decides if all characters are numbers in a string
        /// </summary>
        /// <param name="str">The string which might be a number</param>
        /// <returns>True if the string is made out of numbers</returns>
        public static bool IsNatural(string str)
        {
            // An empty string returns true; char.IsDigit also accepts Unicode digits outside 0–9.
            for (var i = 0; i < str.Length; i++)
                if (!char.IsDigit(str[i])) return false;
            return true;
        }

        /// <summary>
        /// Calculates the distance between two points squared
        /// </summary>
        /// <param name="p1">One point</param>
        /// <param name="p2">The other point</param>
        /// <returns>The distance squared</returns>
        public static float DistanceSquared(PointF p1, PointF p2)
        {
            return (p1.X - p2.X) * (p1.X - p2.X) + (p1.Y - p2.Y) * (p1.Y - p2.Y);
        }

        /// <summary>
        /// Returns the maximum element in a float array
        /// </summary>
        /// <param name="args">The float array to search in</param>
        /// <returns>The maximum element</returns>
        public static float Max(params float[] args)
        {
            // An empty array throws here.
            var ret = args[0];
            for (var i = 1; i < args.Length; i++)
                if (args[i] > ret) ret = args[i];
            return ret;
        }

        /// <summary>
        /// This method returns if the introduced element is in a given collection (enumerable). 
        /// The comparisons are performed with referential equalities.
        /// This method is also useful when the collection is made out of object references instead of value type objects.
        /// </summary>
        /// <typeparam name="T">The class type especially when the objects are object references instead of value types</typeparam>
        /// <param name="enumerable">The enumerable (list or array) to check in</param>
        /// <param name="element">The object to find</param>
        /// <returns>True if an object is found in the collection</returns>
        public static bool ContainsRef<T>(System.Collections.Generic.IEnumerable<T> enumerable, T element) where T : class
        {
            foreach (var l in enumerable)
                if (l == element) return true;
            return false;
        }

        /// <summary>
        /// Joins the string list in a string by delimiter
        /// </summary>
        /// <param name="lst">The list to join</param>
        /// <param name="delimiter">The delimiter used to connect the values</param>
        /// <param name="defaultValue">The default value to return when the list has no items at all</param>
        /// <param name="replacefrom">Unix/Windows Crlf fix - replace from this string (when not null or empty)</param>
        /// <param name="replaceto">Unix/Windows Crlf fix - replace to this string (when not null)</param>
        /// <returns>The concatenated string</returns>
        public static string JoinString(System.Collections.Generic.List<string> lst, string delimiter, string defaultValue, string replacefrom = null, string replaceto = null)
        {
            var sb = new StringBuilder();
            var replace = !string.IsNullOrEmpty(replacefrom) && replaceto != null;
            // An empty list returns defaultValue; otherwise the leading delimiter added before the
            // first item is cut off at the end.
            if (lst.Count == 0) return defaultValue;
            foreach (var s in lst)
            {
                sb.Append(delimiter);
                if (replace)
                    sb.Append(s.Replace(replacefrom, replaceto));
                else
                    sb.Append(s);
            }

            return sb.ToString().Substring(delimiter.Length);
        }

        /// <summary>
        /// Returns a color between two basic colors using a given alpha value (0=baseCol, 255=newCol, 128 = avg(base,new))
        /// </summary>
        /// <param name="baseCol">Alpha 0</param>
        /// <param name="newCol">Alpha 255 </param>
        /// <param name="alpha">The alpha value used for blending</param>
        /// <returns>The calculated color</returns>
        public static Color ColorBetween(Color baseCol, Color newCol, int alpha)
        {
            // Alpha is clamped at both ends, so the blend arguments stay in range; the alpha of
            // the result is always 255.
            if (alpha < 0) return baseCol;
            if (alpha >= 255) return newCol;
            // With alpha 128 each channel is (base·127 + new·128)/255, rounded down.
            return Color.FromArgb((baseCol.R * (255 - alpha) + newCol.R * alpha) / 255,
                                  (baseCol.G * (255 - alpha) + newCol.G * alpha) / 255,
                                  (baseCol.B * (255 - alpha) + newCol.B * alpha) / 255);
        }

        /// <summary>
        /// Returns a color between two basic colors using a given percent value (0=baseCol, 100=newCol, 50 = avg(base,new))
        /// </summary>
        /// <param name="baseCol">Perc 0</param>
        /// <param name="newCol">Perc 100 </param>
        /// <param name="perc">The percentage used for blending</param>
        /// <returns>The calculated color</returns>
        public static Color ColorBetweenPercent(Color baseCol, Color newCol, int perc)
        {
            if (perc < 0) return baseCol;
            // Percent is clamped at both ends; for example 50% of 0 and 255 gives 127.
            if (perc >= 100) return newCol;
            return Color.FromArgb((baseCol.R * (100 - perc) + newCol.R * perc) / 100,
                                  (baseCol.G * (100 - perc) + newCol.G * perc) / 100,
                                  (baseCol.B * (100 - perc) + newCol.B * perc) / 100);
        }

        /// <summary>
        /// Returns the string value of an object or fallback if the object is null
        /// </summary>
        /// <param name="o">The object to retreive</param>
        /// <param name="fallback">The text to return when the parameter is null</param>
        /// <returns>The string value of the object or the fallback</returns>
        public static string ToSafeString(this object o, string fallback = "")
        {
            if (o == null) return fallback;
            return o.ToString();
        }

        /// <summary>
        /// Returns the string trimmed if the string is not empty, or an empty string, if the string is null or whitespace
        /// </summary>
        /// <param name="o">The string to be trimmed</param>
        /// <returns>The trimmed string or an empty string</returns>
        public static string SafeTrim(this string o)
        {
            // Whitespace-only input gives "" just as null does.
            if (string.IsNullOrWhiteSpace(o)) return "";
            return o.Trim();
        }

        /// <summary>
        /// This method will make sure that a given lambda operator is called on a given control. If the control has an invokers
        /// it is called through its object support and if it has not, then simply executed.
        /// </summary>
        /// <param name="c">The control on which the action will be performed</param>
        /// <param name="m">The lambdainvoked action</param>
        public static void InvokeOn(this Control c, MethodInvoker m)
        {
            // Invoke is synchronous, so the caller waits until the UI thread has run the action.
            if (c.InvokeRequired) c.Invoke(m);
            else m();
        }

        /// <summary>
        /// This method bounds a value between min and max
        /// </summary>
        /// <param name="value">The value to process</param>
        /// <param name="min">The minimum of the value</param>
        /// <param name="max">The maximum of the value</param>
        /// <returns>The bounded value</returns>
        public static int Hardbound(int value, int min, int max)
        {
            if (value < min) return min;
            // min is checked first, so when min > max the result is min for low values.
            if (value > max) return max;
            return value;
        }

        /// <summary>
        /// Returns the minimum of an unknown number of type comparable array
        /// </summary>
        /// <typeparam name="T">The type being IComparable to iself</typeparam>
        /// <param name="values">The array of values</param>
        /// <returns>The minimum of the values</returns>
        public static T Min<T>(params T[] values) where T : System.IComparable<T>
        {
            // An empty array throws here.
            var ret = values[0];
            for (var i = 1; i < values.Length; i++)
                if (ret.CompareTo(values[i]) > 0)
                    ret = values[i];
            return ret;
        }

        /// <summary>
        /// Finds an item in a list when a filter expression or lambda returns true
        /// </summary>
        /// <typeparam name="T">The list type</typeparam>
        /// <param name="lst">The list to filter</param>
        /// <param name="filter">The list to expression to invoke</param>
        /// <returns>The found element or null</returns>
        public static T FindInList<T>(List<T> lst, Func<T, bool> filter) where T : class
        {
            for (int i = 0; i < lst.Count; i++)
            {
                // The first match in list order is returned.
                if (filter(lst[i])) return lst[i];
            }
            return null;
        }
    }
}
