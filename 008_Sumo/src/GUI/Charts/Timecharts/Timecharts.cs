using Sumo.Engine;
using Sumo.Engine.Containers.Extensions;
using Sumo.Engine.Resolvers;
using Sumo.GUI.Charts.Charts;
using Sumo.GUI.Charts.Monitors.Forms;
using Sumo.GUI.Charts.Timecharts.Utils;
using Sumo.GUI.Charts.Timecharts.Utils.DropFiles;
using Sumo.Logic;
using Sumo.Logic.Animation;
using Sumo.Logic.Extensions;
using Sumo.Logic.Files;
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.Logic.WndProc;
using Sumo.Support.Conversion;

namespace Sumo.GUI.Charts.Timecharts
{
    /// <summary>
    /// Where the legend is placed when a chart is exported.
    /// </summary>
    enum LegendExport
    {
        None,
        ExternalFile,
        Left,
        Right,
        Max
    }

    /// <summary>
    /// Page of the chart dialog selected when it opens.
    /// </summary>
    enum InitialPage
    {
        General,
        Axes,
        Lines,
        Export
    }
}
