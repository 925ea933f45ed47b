/*
 * Groups a flat cell list into rows by starting a new group whenever Row differs from the previous
 * cell's.
 */
using System.Collections.Generic;

namespace XlRipper.Reader
{
    public static class SheetExtender
    {
        /// <summary>
        /// Cells must be sorted by row; the same row appearing apart yields separate groups. An
        /// empty list gives an empty result.
        /// </summary>
        public static List<List<Cell>> ToRows(this List<Cell> o)
        {
            var rows = new List<List<Cell>>();

            List<Cell> row = null;
            int currRow = -999;

            foreach (var c in o)
            {
                if (c.Row != currRow)
                {
                    if (row != null)
                        rows.Add(row);

                    currRow = c.Row;
                    row = new List<Cell>();
                }

                row.Add(c);
            }

            if (row != null)
                rows.Add(row);

            return rows;            
        }
    }
}
