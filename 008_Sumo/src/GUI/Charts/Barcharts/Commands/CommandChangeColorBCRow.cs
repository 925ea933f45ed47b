/*
 * Undoable command that changes the fill color of one bar chart row, which Histogram.Paint uses
 * for that row's bars and HistoRow.DrawStyle for its legend swatch. The previous color is read in
 * the constructor, so the command must be built before the row's color changes. Execute and Redo
 * set the new color and Undo restores the old one.
 */
using System.Drawing;
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;
using Sumo.GUI.Charts.Barcharts.CustomCharts;

namespace Sumo.GUI.Charts.Barcharts.Commands
{
    class CommandChangeColorBCRow : ProjectModifyingCommand
    {
        private BarChartContainer _chart;
        private HistoRow _row;
        private Color _old;
        private Color _new;

        public CommandChangeColorBCRow(BasicProject project, BarChartContainer chart, HistoRow row, Color color)
            : base(project)
        {
            _chart = chart;
            _row = row;
            _old = _row.Color;
            _new = color;
        }

        #region Commandpattern
        public override void Execute()
        {
            _row.Color = _new;
        }

        public override void Redo()
        {
            _row.Color = _new;
        }

        public override void Undo()
        {
            _row.Color = _old;
        }

        public override string Message()
        {
            return LanguageSupport.Instance().Translate("@TR_MONITOR_UNDO_BARCHART_ROW_CHANGECOLOR", _row.FormattedName);
        }
        #endregion
    }
}
