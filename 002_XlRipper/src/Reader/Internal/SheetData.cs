/*
 * Turns one worksheet XML stream into a flat list of cells in document order, resolving
 * shared-string indices through a SharedStrings table that has already been loaded. LoadStream
 * walks TokenReader tokens, opening a Cell at each `c` element, filling it from the text of its
 * `v` element and keeping it only if a value was found.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace XlRipper.Reader.Internal
{
    class SheetData
    {
        /// <summary>
        /// Only cells whose `v` yields a value are returned. Cells without `v`, and shared-string
        /// cells whose text is null, empty or whitespace, are left out.
        /// </summary>
        public static List<Cell> LoadStream(StreamReader sr, SharedStrings sharedStrings)
        {
            Cell currentCell = null;
            Cell storedCell = null;
            bool hasValue = false;
            string cellType="";
            bool isReading = false;

            var cells = new List<Cell>();

            TokenReader.ReadStream(sr, delegate (string str, bool tag)
            {
                if (tag)
                {
                    // A self-closing `c .../` has no content and is skipped. A new `c` is ignored
                    // while another is still open.
                    if (currentCell == null && str.StartsWith("c ") && !str.EndsWith("/"))
                    {
                        // A cell that ended without a value is reused as the next cell's object.
                        // SetRef and the `v` handling overwrite the fields that matter once that
                        // cell is kept.
                        currentCell = storedCell==null?new Cell():storedCell;
                        storedCell = null;
                        currentCell.SetRef(TokenReader.GetAttribute(str, "r"));
                        cellType = TokenReader.GetAttribute(str, "t");
                        hasValue = false;
                    }
                    else if (currentCell != null && str == "/c")
                    {
                        if (hasValue)
                            cells.Add(currentCell);
                        else
                            storedCell = currentCell;

                        currentCell = null;
                    }
                    else if (currentCell !=null && str == "v")
                    {
                        isReading = true;
                    }
                    else if (currentCell != null && str == "/v")
                    {
                        isReading = false;
                    }
                }
                else
                {
                    if (isReading && currentCell != null)
                    {
                        hasValue = true;
                        // A "b" cell becomes "true" only for the text "1"; anything else becomes
                        // "false". Types other than "b" and "s" keep the raw text, with no entity
                        // decoding.
                        switch (cellType)
                        {
                            case "b":
                                currentCell.Value = str == "1" ? "true" : "false";
                                currentCell.RichValue = null;
                                break;
                            case "s":
                                // Convert.ToInt32 throws FormatException on non-numeric text. An
                                // index outside the table gives a null Value, so the cell is
                                // dropped.
                                var sharedIndex = System.Convert.ToInt32(str);
                                currentCell.SharedIndex = sharedIndex;
                                currentCell.Value = sharedStrings.GetNormalizedString(sharedIndex);
                                currentCell.RichValue = sharedStrings.GetRichString(sharedIndex);
                                hasValue = !string.IsNullOrWhiteSpace(currentCell.Value);
                                break;
                            default:
                                currentCell.Value = str;
                                currentCell.RichValue = null;
                                break;
                        }
                    }
                }
            });

            return cells;
        }

        /// <summary>
        /// Unlike SharedStrings.Load this does not check for the file first, so StreamReader throws
        /// when the file is missing.
        /// </summary>
        public static List<Cell> Load(string fileName, SharedStrings sharedStrings)
        {
            using (var sr=new StreamReader(fileName))
            {
                return LoadStream(sr, sharedStrings);
            }
        }

    }
}
