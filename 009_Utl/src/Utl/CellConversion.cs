/*
 * Converts between spreadsheet cell references and their parts. A reference like "B12" splits into
 * column letters and a row number. Column letters convert to and from 1-based numbers in bijective
 * base 26.
 */
using System;

namespace Utl
{
	public static class CellConversion
	{
		const int XlColBase = 26; // 'A'..'Z'
		const int XlIndexBase = 1;

		public static int GetRowFromCellReference(string cellReference)
		{
			int row = -1;
			int indd = cellReference.FirstNumberIndex();
			// The row is the text from the first digit onward; TryParse overwrites the initial -1
			// and yields 0 when it fails, as for "A1B". A reference with no digit gives index -1,
			// and Substring throws.
			int.TryParse(cellReference.Substring(indd, cellReference.Length - indd), out row);
			return row;
		}

		public static string GetColumnFromCellReference(string cellReference)
		{
			int indd = cellReference.FirstNumberIndex();
			return cellReference.Substring(0, indd);
		}

		public static string ExcelColumnFromNumber(int column)
		{
			var columnString = new System.Collections.Generic.Stack<char>(10);
			while (column > 0)
			{
				// Digits run 1..26 rather than 0..25, hence the subtraction. For 28: remainder 1
				// pushes 'B' and column becomes 1; remainder 0 pushes 'A'; the stack yields "AB".
				// Zero or negative input gives an empty string.
				var remainder = (column - 1) % XlColBase;
				columnString.Push((char)(remainder + 'A'));
				column = (column - (remainder + XlIndexBase)) / XlColBase;
			}

			return new string(columnString.ToArray());
		}

		public static int NumberFromExcelColumn(string column)
		{
			int retVal = 0;
			for (int iChar = 0; iChar < column.Length; ++iChar)
			{
				// Lowercase letters are accepted; "AB" gives 1*26+2 = 28.
				var col = Char.ToUpper(column[iChar]);
				retVal *= XlColBase;
				retVal += (col - 'A' + XlIndexBase);
			}

			return retVal;
		}
	}
}
