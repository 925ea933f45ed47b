/*
 * Two time chart states; None has value zero and is the default.
 */
namespace Sumo.GUI.Charts.Timecharts
{
    enum TimeChartState
    {
        None, Zooming
    }
}
