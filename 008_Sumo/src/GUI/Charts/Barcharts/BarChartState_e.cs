/*
 * Bar chart interaction states; None has value zero and is the default.
 */
namespace Sumo.GUI.Charts.Barcharts
{
    enum BarChartState_e {None, ColumnSelected, ColumnDrag}
}
