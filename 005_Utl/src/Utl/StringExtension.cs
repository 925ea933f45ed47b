using System;
using System.Globalization;

namespace Utl
{
    public static class StringExtension
    {
        const NumberStyles DoubleStyle =
            NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowExponent;

        /// <summary>
        /// Gets the zero or positive index of the first number in the string.
        /// </summary>
        /// <returns>Zero or positive number on match, -1 on mismatch</returns>
        public static int FirstNumberIndex(this string source)
        {
            for (int i = 0; i < source.Length; i++)
            {
                // char.IsNumber also matches non-ASCII numeric characters, not only 0-9.
                if (char.IsNumber(source[i]))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Rewrites a number in the input string in invariant culture format.
        /// The string is returned unchanged if it is not a number.
        /// </summary>
        public static string ToSumoPrecision(this string source)
        {
            var dbl = 0.0;

            // Whitespace and thousands separators are not allowed, so " 1" or "1,000" come back
            // unchanged. Example: "1.50" gives "1.5" and "1e3" gives "1000".
            if (double.TryParse(source, DoubleStyle, CultureInfo.InvariantCulture, out dbl))
            {
                source = dbl.ToString(CultureInfo.InvariantCulture);
            }

            return source;
        }

        public static bool? ToBooly(this string source)
        {
            bool b;
            // Accepts "true" or "false" in any case with surrounding whitespace. Anything else,
            // null included, gives null.
            return bool.TryParse(source, out b) ? (bool?)b : null;
        }

        /// <summary>
        /// Encloses the string with special characters.
        /// </summary>
        /// <param name="open">Required opening sentinel</param>
        /// <param name="close">Required closing sentinel</param>
        /// <returns>String with charaters before and after the original string</returns>
        public static string WrapIn(this string source, char open, char close)
        {
            // Example: "ab" with '[' and ']' gives "[ab]".
            var charr = new char[source.Length + 2];

            for (int i = 0; i < source.Length; ++i)
            {
                charr[i + 1] = source[i];
            }

            charr[0] = open;
            charr[charr.Length - 1] = close;

            return new string(charr);
        }
    }
}
