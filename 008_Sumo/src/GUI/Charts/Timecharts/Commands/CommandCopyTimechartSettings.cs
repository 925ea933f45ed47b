/*
 * Undoable command that copies display settings from one time chart onto another. These settings
 * are axis setup, scaling, font, colours and each series' colour, line and point style. The
 * constructor stores a reset clone of the target as the undo state. It keeps the source chart
 * itself, also reset, as the apply state. ApplySettings always writes to the target, so Execute
 * and Redo apply the source and Undo applies the clone.
 */
using Sumo.GUI.Charts.Timecharts.CustomCharts;
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;

namespace Sumo.GUI.Charts.Timecharts.Commands
{
    using TimeChart = CustomCharts.TimeChart;

    internal class CommandCopyTimechartSettings : ProjectModifyingCommand
    {
        private TimeChart _old;
        private TimeChart _new;
        private TimeChart _chart;

        public CommandCopyTimechartSettings(BasicProject project, TimeChart from, TimeChart to) : base(project)
        {
            // Cloned before anything is written, so Undo brings back the target's earlier
            // settings.
            _old = to.Clone();
            _old.Reset();
            // This is the source object and not a copy. Changes made to the source after
            // construction are applied by Redo.
            _new = from;
            _new.Reset();
            _chart = to;
        }

        protected void ApplySettings(TimeChart tc)
        {
            _chart.YAxle = tc.YAxle;

            _chart.SplitX = tc.SplitX;
            _chart.SplitY = tc.SplitY;
            _chart.Font = tc.Font;
            _chart.XFormat.Decimals = tc.XFormat.Decimals;
            _chart.YFormat.Decimals = tc.YFormat.Decimals;
            _chart.ForeColor = tc.ForeColor;
            _chart.BackColor = tc.BackColor;

            _chart.AutoXMax = tc.AutoXMax;
            _chart.AutoYMax = tc.AutoYMax;
            _chart.AutoXMin = tc.AutoXMin;
            _chart.AutoYMin = tc.AutoYMin;
            _chart.AutoXWindow = tc.AutoXWindow;
            _chart.MaxX = tc.MaxX;
            _chart.MaxY = tc.MaxY;
            _chart.MinX = tc.MinX;
            _chart.MinY = tc.MinY;
            _chart.AutoScale = tc.AutoScale;

            // Unlike the other values, the axis conversion is assigned as a clone of the source's
            // conversion.
            _chart.XAxleConversion = tc.XAxleConversion.Clone();

            // Series are matched by index. Series that one of the two has beyond the other's
            // count, such as measured data imported since, keep their settings.
            for (int i = 0; i < _chart.TimeLines.Count && i < tc.TimeLines.Count; i++)
            {
                // Only colour, line width, point style and point radius are copied. Visibility and
                // names of the series stay as they were.
                _chart.TimeLines[i].Color = tc.TimeLines[i].Color;
                _chart.TimeLines[i].Line = tc.TimeLines[i].Line;
                _chart.TimeLines[i].PointStyle = tc.TimeLines[i].PointStyle;
                _chart.TimeLines[i].PRadius = tc.TimeLines[i].PRadius;
            }
        }
        
        public override void Execute()
        {
            ApplySettings(_new);
        }

        public override void Redo()
        {
            ApplySettings(_new);
        }

        public override void Undo()
        {
            ApplySettings(_old);
        }

        public override string Message()
        {
            return LanguageSupport.Instance().Translate("@TR_MONITOR_LABEL_COMMAND_MODIFY_TIMECHART_SETTINGS");
        }

        /// <summary>
        /// Claims the command for the target chart.
        /// </summary>
        public override bool InContext(object context)
        {
            if (context == _chart)
            {
                return true;
            }
            return base.InContext(context);
        }



    }
}
