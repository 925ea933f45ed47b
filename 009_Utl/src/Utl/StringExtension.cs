/*
 * String helpers for spreadsheet cell text: locating the first digit, normalising numbers, reading
 * booleans and wrapping text in delimiters.
 */
using System;

namespace Utl
{
	public static class StringExtension
	{
		const System.Globalization.NumberStyles DoubleStyle =
			System.Globalization.NumberStyles.AllowLeadingSign |
			System.Globalization.NumberStyles.AllowDecimalPoint |
			System.Globalization.NumberStyles.AllowExponent;

		public static int FirstNumberIndex(this string source)
		{
			for (int ipos = 0; ipos < source.Length; ++ipos)
			{
				// Char.IsNumber also accepts non-ASCII numeric characters; the method returns -1
				// when none is found.
				if (Char.IsNumber(source[ipos]))
					return ipos;
			}

			return -1;
		}

		public static string ToSumoPrecision(this string source)
		{
			// Invariant parse allowing only sign, decimal point and exponent, with no whitespace
			// or thousands separators. "1.50" becomes "1.5" and "1e3" becomes "1000"; other text
			// is returned unchanged.
			if (double.TryParse(source, DoubleStyle, System.Globalization.CultureInfo.InvariantCulture, out double res))
			{
				source = res.ToString(System.Globalization.CultureInfo.InvariantCulture);
			}

			return source;
		}

		public static bool? ToBooly(this string source)
		{
			// Accepts "true" or "false" in any case; anything else, including null, gives null.
			if (bool.TryParse(source, out bool res))
				return res;

			return null;
		}

		public static string WrapIn(this string source, char open, char close)
		{
			// Example: "x" with '(' and ')' gives "(x)".
			char[] arr = new char[source.Length + 2];
			for (int i = 0; i < source.Length; ++i)
				arr[i + 1] = source[i];

			arr[0] = open;
			arr[arr.Length - 1] = close;
			
			return new string(arr);
		}
	}
}
