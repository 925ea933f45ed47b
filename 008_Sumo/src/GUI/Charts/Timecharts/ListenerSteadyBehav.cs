/*
 * Two listener behaviors; Normal has value zero and is the default.
 */
namespace Sumo.GUI.Charts.Timecharts
{
    enum ListenerSteadyBehav
    {
        Normal, FirstPoint
    }
}
