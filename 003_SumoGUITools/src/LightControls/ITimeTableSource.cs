namespace SumoGUITools.LightControls
{
    /// <summary>
    /// Rows and columns that a TimeTable shows.
    /// </summary>
    public interface ITimeTableSource
    {
        int ITTS_GetColumnCount();
        int ITTS_GetRowCount();
        ITimeTableColumn ITTS_GetColumn(int index);
    }

    public interface ITimeTableColumn
    {
        /// <summary>
        /// The text whose measured width sets the column's width.
        /// </summary>
        string ITTC_ColumnWidthIndicator();
        string ITTC_GetString(int index);
        CellStyle ITTC_GetStyle(TimeTable table, int index);
    }
}
