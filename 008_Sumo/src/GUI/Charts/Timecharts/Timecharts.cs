/*
 * Declares two enums of named choices: legend export placement and an initial page.
 */
using Sumo.Engine;
using Sumo.Logic;
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;

namespace Sumo.GUI.Charts.Timecharts
{
    enum LegendExport
    {
        None,
        ExternalFile,
        Left,
        Right,
        Max
    }

    enum InitialPage
    {
        General,
        Axes,
        Lines,
        Export
    }
}
