/*
 * Automatic axis modes; None has value zero and is the default.
 */
namespace Sumo.GUI.Charts.Timecharts.CustomCharts
{
    enum AutoMode { None, Growing, Window}
}
