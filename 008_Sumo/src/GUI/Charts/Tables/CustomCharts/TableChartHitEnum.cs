/*
 * Table chart hit-test regions; None has value zero and is the default.
 */
namespace Sumo.GUI.Charts.Tables.CustomCharts
{
    enum TableChartHitEnum { 
        None, 
        NameColumn, 
        UnitColumn, 
        ColumnHeader, 
        ColumnLine, 
        HeaderRowLine, 
        NameHeader, 
        UnitHeader, 
        Cell 
    }
}
