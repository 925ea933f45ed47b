/*
 * Table interaction states for selecting and dragging; None has value zero and is the default.
 */
namespace Sumo.GUI.Charts.Tables
{
    enum TableState
    {
        None,
        ColumnHeaderSelect,
        ColumnLineDrag,
        NameColumnLineDrag,
        UnitColumnLineDrag,
        HeaderRowLineDrag,
        ColumnDrag,
        CellSelect,
        RowHeaderSelect,
        RowDrag
    }
}
