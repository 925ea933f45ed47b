using System;
using DocumentFormat.OpenXml;
using Utl;

namespace ProcessCodeReader
{
    /// <summary>
    /// The text of one non-empty sheet cell and where it stands.
    /// </summary>
    public sealed class SumoCell
    {
        public static readonly SumoCell Default = new SumoCell(0, "", "");

        private SumoCell(int row, string column, string value)
        {
            Row = row;
            Column = column;
            Value = value;
        }

        public int Row { get; }

        /// <summary>
        /// Column letters, e.g. "AB".
        /// </summary>
        public string Column { get; }

        public string Value { get; }

        public static SumoCell Create(int row, string column, string value) => new SumoCell(row, column, value);

        /// <summary>
        /// Rich text is flattened the SUMO way (<see cref="OpenXmlElementExtension.ToSumoFormat"/>).
        /// </summary>
        public static SumoCell Create(int row, string column, OpenXmlElement value)
        {
            return new SumoCell(row, column, value.HasChildren ? value.ToSumoFormat() : value.InnerText);
        }
    }

    /// <summary>
    /// One code line of a cell cache, as parallel arrays of column names and values.
    /// </summary>
    public sealed class SumoLine
    {
        public SumoLine(string[] keys, string[] values)
        {
            Keys = keys;
            Values = values;
        }

        public string[] Keys { get; }

        public string[] Values { get; }

        public string GetProperty(string key)
        {
            int i = Array.IndexOf(Keys, key);
            return i < 0 ? null : Values[i];
        }
    }
}
