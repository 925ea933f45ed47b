/*
 * Three point marker shapes; Max follows them with value 3.
 */
using Sumo.GUI.Charts.Timecharts.CustomCharts;
using System.Windows.Forms;

namespace Sumo.GUI.Charts.Timecharts.CustomCharts
{
	enum PointStyle {Square, Circle, Diamond, Max}
}
