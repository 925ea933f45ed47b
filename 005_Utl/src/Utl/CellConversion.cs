using System;
using System.Collections.Generic;

namespace Utl
{
    /// <summary>
    /// Converts cell reference strings of a spreadsheet into row/column numbers.
    /// </summary>
    public static class CellConversion
    {
        /// <summary>
        /// Numeric base of the column letters, the number of letters from A to Z.
        /// </summary>
        const int XlColBase = 'Z' - 'A' + 1;

        /// <summary>
        /// In spreadsheets the column/row indexes start from 1.
        /// </summary>
        const int XlIndexBase = 1;

        /// <summary>
        /// Gets the row number from the triggered address of a cell.
        /// </summary>
        /// <returns>Zero if the row part cannot be parsed, the row number on success</returns>
        public static int GetRowFromCellReference(string cellReference)
        {
            // If the text after the first digit is not a whole number, TryParse sets 0, so the -1
            // start value is never returned.
            int rowIndex = -1;
            int firstNumIndex = cellReference.FirstNumberIndex();
            int.TryParse(cellReference.Substring(firstNumIndex, (cellReference.Length - firstNumIndex)), out rowIndex);
            return rowIndex;
        }

        /// <summary>
        /// Gets the column information from the triggered address of a cell.
        /// </summary>
        /// <param name="cellReference">Required</param>
        public static string GetColumnFromCellReference(string cellReference)
        {
            // Everything before the first digit is the column, e.g. "AB12" gives "AB".
            return cellReference.Substring(0, cellReference.FirstNumberIndex());
        }

        /// <summary>
        /// Converts an Excel column index into a readable alphanumeric text.
        /// </summary>
        /// <returns>Empty string on mismatch</returns>
        public static string ExcelColumnFromNumber(int column)
        {
            var res = new Stack<char>(10);             

            while (column > 0)
            {
                // Base 26 with no zero digit: subtracting 1 first maps 1..26 to A..Z. Example 28:
                // remainder 1 gives B, then (28 - 2) / 26 = 1 gives A.
                var curr = (column - 1) % XlColBase;
                res.Push((char)(curr + 'A'));
                column = (column - (curr + 1)) / XlColBase;
            }

            // The stack yields the last pushed letter first, so the most significant letter leads
            // and 28 gives "AB". Zero or negative input gives an empty string.
            return new string(res.ToArray());
        }

        /// <summary>
        /// Provides information about the location of a cell inside a spreadsheet.
        /// Excel works with indexes, in our applications 1 is the first index.
        /// </summary>
        /// <returns>Zero on mismatch</returns>
        public static int NumberFromExcelColumn(string column)
        {
            var res = 0;

            // Inverse of ExcelColumnFromNumber, case-insensitive: "AB" gives 1 * 26 + 2 = 28, and
            // an empty string gives 0.
            for (int i = 0; i < column.Length; i++)
            {
                var ch = char.ToUpper(column[i]);
                res *= XlColBase;
                res += (ch - 'A' + 1);
            }

            return res;
        }
    }
}
