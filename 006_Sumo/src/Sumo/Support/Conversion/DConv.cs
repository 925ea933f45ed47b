using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using System.Drawing;
using Sumo.Support.Logging;

namespace Sumo.Support.Conversion
{
	internal static class DConv
	{
		/// <summary>
		/// Converts id (plain number).
		/// Returns a color model RGB (24 bit) value for a certain 24-bit number (reverse to ColorFromID).
		/// This is needed for the mouse picking functions.
		/// </summary>
		/// <param name="id">Identifier.</param>
		public static Color ColorFromID (int id)
		{
			// IDs are offset by one and IDFromColor subtracts one: id 0 becomes 1, giving
			// FromArgb(1,0,0), and IDFromColor then gives 1-1=0. Black maps to -1. Valid ids are 0
			// to 16777214.
			id++;
			int b = id % 256;
			id /= 256;
			int g = id % 256;
			id /= 256;
			int r = id % 256;
			return Color.FromArgb (b, g, r);
		}

		/// <summary>
		/// Converts color to id (24-bit number representation).
		/// </summary>
		/// <returns>The identifier.</returns>
		/// <param name="col">Col.</param>
		public static int IDFromColor (Color col)
		{
			return (((((col.B) * 256) + col.G) * 256 + col.R) - 1);
		}

		/// <summary>
		/// Converts double from its string representation.
		/// Does not fall safely back on 0.0, so if s is not a valid double it throws an exception.
		/// </summary>
		/// <returns>The double.</returns>
		/// <param name="s">The s component.</param>
		/// <param name="safe">If set to <c>true</c> safe.</param>
		public static double StrToDouble (string s, bool safe)
		{
			// Null or empty gives 0 even when safe is false. One leading sign is allowed, spaces
			// are skipped, and '.' or ',' is the decimal mark. An exponent is accepted only with
			// uppercase 'E': "1,5E2" gives 150 and "1E2" gives 100.
			if (s == null || s == "")
				return 0;
			double res = 0;
			double mul = 1;
			int i = 0;
			bool sign = false;
			if (s [i] == '-') {
				sign = true;
				i++;
			} else if (s [i] == '+') {
				sign = false;
				i++;
			}
			for (; i < s.Length && s [i] != '.' && s [i] != ',' && s [i] != 'E'; i++) {
				if ((s [i] >= '0') && (s [i] <= '9')) {
					res *= 10;
					res += s [i] - '0';
				} else if (s [i] != ' ') {
					if (!safe)
						throw new System.InvalidCastException ("Not double: " + s);
					else
						return 0;
				}
			}
			if (i < s.Length) {
				if (s [i] != 'E')
					i++;
				for (; i < s.Length; i++) {
					if ((s [i] >= '0') && (s [i] <= '9')) {
						mul /= 10;
						res += mul * (s [i] - '0');
					} else if (s [i] == 'E') {
						try {
							i++;
							int e = Convert.ToInt32 (s.Substring (i));
							res *= Math.Pow (10, e);
						} catch (Exception) {
							if (!safe)
								throw new System.InvalidCastException ("Not double: " + s);
							else
								return 0;
						}
						break;
					} else if (s [i] != ' ') {
						if (!safe)
							throw new System.InvalidCastException ("Not double: " + s);
						else
							return 0;
					}
				}
			}
			if (sign)
				res *= -1;
			return res;
		}


		/// <summary>
		/// Converts double from its string representation.
		/// </summary>
		/// <returns>The double.</returns>
		/// <param name="s">The s component.</param>
		public static double StrToDouble (string s)
		{
			return StrToDouble (s, false);
		}

		/// <summary>
		/// Converts double to its (normalized string) representation.
		/// </summary>
		/// <returns>The to string.</returns>
		/// <param name="d">D.</param>
		public static string DoubleToStr (double d)
		{
			// Uses the current culture, then turns a decimal comma into a dot.
			return d.ToString ().Replace (',', '.');
		}

		public static string DoubleToStr (double d, bool forcedot)
		{
			String s = d.ToString().Replace (',', '.');
			// With forcedot, a whole number gains ".0": 3 becomes "3.0".
			if (forcedot && s.IndexOf ('.') < 0)
				s += ".0";
			return s;
		}

		/// <summary>
		/// Checks whether value has (also) bits bits set to 1.
		/// </summary>
		/// <returns><c>true</c>, if bits were hased, <c>false</c> otherwise.</returns>
		/// <param name="value">Value.</param>
		/// <param name="bits">Bits.</param>
		public static bool HasBits (int value, int bits)
		{
			// True only when every bit in bits is set: (7,5) is true and (4,5) is false. When bits
			// is 0 the result is always true.
			return ((value & bits) == bits);
		}



		/// <summary>
		/// First the smallest value that is a "nice" number and higher than the parameter. The value is guaranteed to be
		/// no higher than value*maxd.
		/// </summary>
		/// <returns>The bigger round.</returns>
		/// <param name="value">Value.</param>
		/// <param name="maxd">Maxd.</param>
		public static double FirstBiggerRound (double value, double maxd)
		{
			if (value < 0)
				return -FirstSmallerRound (-value, maxd);
			// Example: value 123, maxd 1.2 gives a limit of 147.6. With sc=100 the result is 200,
			// which is too large; with sc=10 it is 130, which fits, so 130 is returned.
			int e = (int)Math.Truncate (Math.Log10 (value));
			double sc = Math.Pow (10, (double)e);
			double res = maxd * value * 2;
			while (res > maxd * value) {
				res = ((Math.Truncate (value / sc)) + 1) * sc;
				sc /= 10;
			}
			return res;
		}

		/// <summary>
		/// First the biggest value that is a "nice" number and smaller than the parameter. The value is guaranteed to be
		/// no lower than value/maxd.
		/// </summary>
		public static double FirstSmallerRound (double value, double maxd)
		{
			if (value < 0)
				return -FirstBiggerRound (-value, maxd);
			// Example: value 123, maxd 1.2 gives a floor of 102.5. With sc=100 the result is 200,
			// which passes; subtracting sc gives 100.
			int e = (int)Math.Truncate (Math.Log10 (value));
			double sc = Math.Pow (10, (double)e) / 10;
			double res = value / maxd / 2;
			while (res < value / maxd) {
				sc *= 10;
				res = ((Math.Truncate (value / sc)) + 1) * sc;
			}
			res -= sc;
			return res;
		}

		/// <summary>
		/// Default is first bigger round with maxd of 20% wasted.
		/// </summary>
		/// <returns>The bigger round.</returns>
		/// <param name="value">Value.</param>
		public static double FirstBiggerRound (double value)
		{
			return FirstBiggerRound (value, 1.2);
		}

		public static string MD5ofString (string str)
		{
			using (var md5 = MD5.Create ()) {
				using (MemoryStream stream = new MemoryStream (Encoding.UTF8.GetBytes (str))) {
					// Returns 32 lowercase hex characters with no dashes.
					return BitConverter.ToString (md5.ComputeHash (stream)).Replace ("-", "").ToLowerInvariant ();
				}
			}
		}

		public static string MD5ofFile (string filename)
		{
			try {
				using (MD5 md5 = MD5.Create ()) {
					// ReadWrite sharing lets the file be hashed while another process has it open.
					// Any failure gives an empty string.
					using (var stream = SumoFileHandler.Open (filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
						return BitConverter.ToString (md5.ComputeHash (stream)).Replace ("-", "").ToLowerInvariant ();
					}
				}
			} catch (Exception) {
				return "";
			}
		}

		/// <summary>
		/// Chop string so it fits into width based on string.Measure functions.
		/// </summary>
		public static string LimitLength (Graphics gr, Font font, string originalstring, float width, string cutstring = "…")
		{
			SizeF size = gr.MeasureString (originalstring, font);
			if (size.Width <= width) //if desired string fit in label rectangle
				return originalstring; //no need to cut string
			
			size = gr.MeasureString (cutstring, font);
			if (size.Width > width) //if ellipsis is too long to fit
				return ""; //return empty string

			// Binary search: a prefix of length l plus cutstring fits and length h does not. The
			// loop stops when they are adjacent.
			int l = 0; //we know string of length (index) l fits
			int h = originalstring.Length - 1; //we know string of length (index) h does not fit
			int m = h / 2; //test string of length (index) m
			string temp_str = "";
			while (l < h - 1) {
				temp_str = originalstring.Substring (0, m) + cutstring; //cut a string of length of index m and concatenate ellipsis
				size = gr.MeasureString (temp_str, font);
				if (size.Width > width) //if string does not fit
					h = m;
				else
					//it fits
					l = m;
				m = (l + h) / 2;
			}
			temp_str = originalstring.Substring (0, m) + cutstring; //index l fits, so cut it and concatenate ellipsis
			return temp_str;
		}

		/// <summary>
		/// Converts color to hex string.
		/// </summary>
		/// <returns>The to hex3.</returns>
		/// <param name="col">Col.</param>
		public static string ColorToHex3 (Color col)
		{
			// Produces six uppercase digits, RRGGBB; alpha is dropped.
			return new string (new char[] {
				"0123456789ABCDEF" [col.R / 16],
				"0123456789ABCDEF" [col.R % 16],
				"0123456789ABCDEF" [col.G / 16],
				"0123456789ABCDEF" [col.G % 16],
				"0123456789ABCDEF" [col.B / 16],
				"0123456789ABCDEF" [col.B % 16]
			});
		}

		/// <summary>
		/// Converts hex string to color digit.
		/// </summary>
		/// <returns>The hex digit.</returns>
		/// <param name="c">C.</param>
		public static int HexDigit (char c)
		{
			if (c >= '0' && c <= '9')
				return c - '0';
			else if (c >= 'A' && c <= 'F')
				return c - 'A' + 10;
			else if (c >= 'a' && c <= 'f')
				return c - 'a' + 10;
			else
				throw new ArgumentException ("not a valid hex digit:" + c);
		}

		/// <summary>
		/// Converts hex string to color.
		/// </summary>
		/// <returns>To color.</returns>
		/// <param name="hex">Hex.</param>
		public static Color HexToColor (String hex)
		{
			int r, g, b;
			int a = 255;
			int i = 0;
			// Eight characters are read as AARRGGBB and six as RRGGBB; no '#' prefix is accepted.
			if (hex.Length == 8) {
				a = HexDigit (hex [0]) * 16 + HexDigit (hex [1]);
				i += 2;
			} else if (hex.Length != 6) {
				throw new ArgumentException ("not a valid color:" + hex);
			}
			r = HexDigit (hex [i]) * 16 + HexDigit (hex [i + 1]);
			i += 2;
			g = HexDigit (hex [i]) * 16 + HexDigit (hex [i + 1]);
			i += 2;
			b = HexDigit (hex [i]) * 16 + HexDigit (hex [i + 1]);
			i += 2;
			return Color.FromArgb (a, r, g, b);
		}



		/// <summary>
		/// Converts color to R's "rgb(255,or,RRR,0.444)" definition.
		/// </summary>
		/// <returns>The to r.</returns>
		/// <param name="color">Color.</param>
		public static string ColToR (Color color)
		{
			// Channels are scaled to 0..1: pure red gives "rgb(1,0,0)".
			return "rgb(" + DoubleToStr (color.R / 255.0) + ","
			+
			DoubleToStr (color.G / 255.0) + ","
			+
			DoubleToStr (color.B / 255.0) + ")";
		}


		/// <summary>
		/// Parses R-rgb(0.44,.22,0.33) or color name ("red") definition of the color to Color structure.
		/// </summary>
		/// <returns>The from r.</returns>
		/// <param name="R">R.</param>
		public static Color ColFromR (String R)
		{
			R = R.Replace (" ", "");
			R = R.Replace ("\t", "");
			
			if (R.StartsWith ("rgb(")) {
				// Assumes a closing ')' and components from 0 to 1; each is scaled by 255 and
				// truncated.
				string[] rgb = R.Substring (4, R.Length - 5).Split (',');
				return Color.FromArgb ((int)(StrToDouble (rgb [0]) * 255), (int)(StrToDouble (rgb [1]) * 255), (int)(StrToDouble (rgb [2]) * 255));
			}
			return Color.FromName (R);
		}


		/// <summary>
		/// Parses R-c(0.44,.22,0.33) definition of the double vector to double array.
		/// </summary>
		/// <returns>The from r.</returns>
		/// <param name="R">R.</param>
		public static double[] DVecFromR (String R)
		{
			R = R.Replace (" ", "");
			// Returns null unless the text is wrapped in "c(" and ")".
			if (!R.StartsWith ("c(") || !R.EndsWith (")"))
				return null;
			string[] rvec = R.Substring (2, R.Length - 3).Split (',');
			double[] res = new double[rvec.Length];
			for (int i = 0; i < rvec.Length; i++) {
				res [i] = StrToDouble (rvec [i]);
			}
			return res;
		}

		/// <summary>
		/// Parses R-c("44","22") definition of the string vector to List less of string.
		/// </summary>
		/// <returns>The vec from r.</returns>
		/// <param name="line">Line.</param>
		public static List<string> StrVecFromR (String line)
		{
			// Quotes are taken in pairs and text outside them is ignored: c("44","22") gives 44
			// and 22. An unmatched final quote is dropped.
			int from = 0;
			int to;
			int start = 0;
			List<string> res = new List<string> ();
			
			start = line.IndexOf ('"', from);;
			while (start >= 0) {
				to = line.IndexOf ('"', start + 1);
				if (to < 0)
					break;
				res.Add (line.Substring (start + 1, to - start - 1));
				from = to + 1;
				start = line.IndexOf ('"', from);
			}
			return res;
		}

		/// <summary>
		/// Gets string from double quotes. Empty when double quotes are nor correct.
		/// </summary>
		/// <returns>The d quote string.</returns>
		/// <param name="str">String.</param>
		public static string getDQuoteStr (String str)
		{
			// Takes the text between the first and the last quote, so inner quotes are kept.
			int i = str.IndexOf ('"');
			int j = str.LastIndexOf ('"');
			if (i < 0 || i >= j)
				return "";
			else
				return str.Substring (i + 1, j - i - 1);
		}

		/// <summary>
		/// Reformates the string to specified number of decimal digits.
		/// </summary>
		/// <returns>The format.</returns>
		/// <param name="value">Value.</param>
		/// <param name="digits">Digits.</param>
		public static String Reformat (String value, int digits)
		{
			// Truncates without rounding: ("3.14159", 2) gives "3.14" and digits 0 gives "3". The
			// text is returned as is when it has no mark, starts with the mark, or has too few
			// decimals.
			value = value.Replace (",", ".");
			var at = value.IndexOf ('.');
			if (at >= 1 && ((digits + at + 1) < value.Length)) {
				if (digits == 0)
					return value.Substring (0, at);
				return value.Substring (0, at + digits + 1);
			} else
				return value;
		}


		public static System.Drawing.Rectangle FixRectangle (int x, int y, int width, int height, int widthextra, int heightextra)
		{
			// A negative size moves the origin: x=10, width=-4 gives x=6, width=4. The extras are
			// added after the flip.
			if (width < 0) {
				x += width;
				width = -width;
			}
			if (height < 0) {
				y += height;
				height = -height;
			}
			return new System.Drawing.Rectangle (x, y, width + widthextra, height + heightextra);
		}

		/// <summary>
		/// Makes sure rectangle is not having a negative width or height.
		/// </summary>
		/// <returns>The rectangle F.</returns>
		/// <param name="x">The x coordinate.</param>
		/// <param name="y">The y coordinate.</param>
		/// <param name="width">Width.</param>
		/// <param name="height">Height.</param>
		/// <param name="widthextra">Widthextra.</param>
		/// <param name="heightextra">Heightextra.</param>
		public static System.Drawing.RectangleF FixRectangleF (float x, float y, float width, float height, float widthextra, float heightextra)
		{
			if (width < 0) {
				x += width;
				width = -width;
			}
			if (height < 0) {
				y += height;
				height = -height;
			}
			return new System.Drawing.RectangleF (x, y, width + widthextra, height + heightextra);
		}

		public static System.Drawing.Rectangle RectangleFromPoints (int x1, int y1, int x2, int y2)
		{
			return new System.Drawing.Rectangle (x1 < x2 ? x1 : x2, y1 < y2 ? y1 : y2, Math.Abs (x1 - x2), Math.Abs (y1 - y2));
		}

		public static float ScaleItemToBox (float itemWidth, float itemHeight, float boxWidth, float boxHeight)
		{
			// Taking the smaller ratio keeps the item inside the box in both directions.
			float wr = boxWidth / itemWidth;
			float hr = boxHeight / itemHeight;
			if (wr < hr)
				return wr;
			return hr;
		}

		public static bool IsNatural (string str)
		{
			for (int i = 0; i < str.Length; i++) {
				if (!Char.IsDigit (str [i]))
					return false;
			}
			return true;
		}

		public static float DistanceSquared (System.Drawing.PointF p1, System.Drawing.PointF p2)
		{
			return (p1.X - p2.X) * (p1.X - p2.X) + (p1.Y - p2.Y) * (p1.Y - p2.Y);
		}

		public static float Max (params float[] args)
		{
			// At least one argument is required.
			float m = args [0];
			for (int i = 1; i < args.Length; i++) {
				if (args [i] > m)
					m = args [i];
			}
			return m;
		}

		public static bool ContainsRef<T> (IEnumerable<T> enumerable, T element) where T : class
		{
			foreach (T item in enumerable) {
				// Compares references, not Equals.
				if (item == element)
					return true;
			}
			return false;
		}

		public static string JoinString (List<string> lst, string delimiter, string defaultValue, string replacefrom = null, string replaceto = null)
		{
			var final = new StringBuilder ();
			// Replacement is applied only when replacefrom is non-empty and replaceto is not null.
			bool doreplace = !String.IsNullOrEmpty (replacefrom) && replaceto != null;
			if (lst.Count == 0)
				return defaultValue;
			
			foreach (string s in lst) {
				// A delimiter goes before every item and the leading one is removed at the end; an
				// empty list gives defaultValue.
				final.Append (delimiter);
				if (doreplace)
					final.Append (s.Replace (replacefrom, replaceto));
				else
					final.Append (s);
			}
			return final.ToString ().Substring (delimiter.Length);
		}

		public static Color ColorBetween (Color baseCol, Color newCol, int alpha)
		{
			// Linear blend: alpha 0 gives baseCol and 255 gives newCol. The result is truncated
			// and always opaque.
			return Color.FromArgb (
				(baseCol.R * (255 - alpha) + newCol.R * alpha) / 255,
				(baseCol.G * (255 - alpha) + newCol.G * alpha) / 255,
				(baseCol.B * (255 - alpha) + newCol.B * alpha) / 255
			);
		}

		public static string ToSafeString (this Object o, string fallback = "")
		{
			if (o == null)
				return fallback;
			return o.ToString ();
		}

		public static string SafeTrim (this string o)
		{
			if (string.IsNullOrWhiteSpace (o))
				return "";
			return o.Trim ();
		}

	}

}
