/*
 * Saves a TimeChart for a project to a file, or loads it from one; saveAllX defaults to false, and
 * Load takes a double xmulti.
 */
using Sumo.GUI.Charts.Timecharts.CustomCharts;
using Sumo.Logic.Projects.V1;

namespace Sumo.GUI.Charts.Timecharts
{
    interface ITimeChartSerializer
    {
        void Save(CustomCharts.TimeChart chart, BasicProject project, string filename, bool saveAllX = false);

        void Load(CustomCharts.TimeChart chart, BasicProject project, string filename, double xmulti);
    }
}
