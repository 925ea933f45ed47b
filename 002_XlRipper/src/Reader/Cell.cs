using System;
namespace XlRipper.Reader
{
    public class Cell
    {
        /// <summary>
        /// Reference
        /// </summary>
        public string Ref { get; private set; }

        // position
        public int Column { get; private set; }
        public int Row { get; private set; }
        public string Value { get; internal set; }
        public string RichValue { get; internal set; }
        public int SharedIndex { get; internal set; } = -1;

        /// <summary>
        /// Assumes the letters are A-Z uppercase. Other characters give meaningless numbers rather
        /// than an error. An empty string returns 0.
        /// </summary>
        public static int GetColumnIndex(string col)
        {
            // If you assume the column name contains only the A-Z uppercase letters,
            // the following code will convert each valid column name to its corresponding column index,
            // from 1 to 16384 with A representing 1, Z representing 26, AA representing 27, and XFD representing 16384.

            int n = 0;

            for (int i = 0; i < col.Length; i++)
            {
                n *= 26;
                // For example, "AB" gives 1*26 + 2 = 28.
                n += (col[i] - 'A' + 1);
            }

            return n;
        }

        /// <summary>
        /// Cell reference. may be of any capitalization and may have $ symbols.
        /// </summary>
        internal void SetRef(string value)
        {
            Ref = value;

            // we need to fill column/row
            value = value.ToUpperInvariant().Replace("$", "");

            // find the first digit
            var i = 0;
            // Scans to the first digit; everything before it is the column, everything from it on
            // is the row. An empty string throws IndexOutOfRange here, not ArgumentException.
            while (value[i] < '0' || value[i] > '9')
            {
                ++i;
                if (i >= value.Length)
                {
                    throw new ArgumentException("Couldn't parse cell reference: " + value);
                }
            }
            try
            {
                // Letters after the first digit, as in "A1B", make Convert.ToInt32 fail, and that
                // surfaces as ArgumentException.
                Row = Convert.ToInt32(value.Substring(i));
                Column = GetColumnIndex(value.Substring(0, i));
            }
            catch (Exception)
            {
                throw new ArgumentException("Couldn't parse cell reference: " + value);
            }
        }

        public override string ToString()
        {
            return Ref + " = " + Value;
        }
    }
}
