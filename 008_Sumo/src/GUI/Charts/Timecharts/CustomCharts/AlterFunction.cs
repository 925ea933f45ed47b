/*
 * Value transforms; Max is the last member, with value 2.
 */
namespace Sumo.GUI.Charts.Timecharts.CustomCharts
{
    enum AlterFunction { Identity, Log10, Max}
}
