using System;
using System.Collections.Generic;
using System.Drawing;
using System.Data;
using System.Text;
using System.Windows.Forms;
using System.Xml;

using Sumo.Engine;
using Sumo.Support;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.EventArguments;
using Sumo.Support.Logging;
using Sumo.Support.Undomanager;
using Sumo.GUI.Charts.Timecharts.Commands;
using Sumo.GUI.Charts.Timecharts.CustomCharts;
using Sumo.Logic.Plants;
using Sumo.Logic.Plants.Commands;

namespace Sumo.GUI.Charts.Timecharts
{
	/// <summary>
	/// Time chart tab page.
	/// </summary>
	internal class TimeChartTab : OutputTab
	{
		private TimeChart _chart;

		/// <summary>
		/// Gets the time chart visual
		/// </summary>
		public TimeChart Chart
		{
			get{return _chart;}
		}

		public override bool IsRegistered
		{
			get { return _chart.IsRegistered; }
		}

		/// <summary>
		/// Gets the icon which represents the object.
		/// </summary>
		public override System.Drawing.Image ITCPage_Icon
		{
			get{return ImageCache.TimeChart;}
		}

		public TimeChartTab(double stoptime) : base("time")
		{
			// Both constructors subscribe to unit deletion, so copies made by Clone also remove
			// the curves of a deleted unit.
			GSE.WorkingTable.UnitBeingDeleted.RegisterProject(UnitDeleted);

			Init(LanguageSupport.Instance().Translate("@TR_MONITOR_LABEL_TIMECHART_TITLE"), new TimeChart(stoptime));

			this.DoubleBuffered = true;
			this.SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
		}

		public TimeChartTab(string name, TimeChart chart, double stoptime) : base("time")
		{
			GSE.WorkingTable.UnitBeingDeleted.RegisterProject(UnitDeleted);
			if (chart != null)
			{
				Init(name, chart);
			}
			else
			{
				Init(name, new TimeChart(stoptime));
			}
		}

		/// <summary>
		/// Create a copy of the page.
		/// </summary>
		/// <returns>Copy of the page.</returns>
		public override object Clone()
		{
			TimeChart chart = (TimeChart)_chart.Clone();
			TimeChartTab tab = new TimeChartTab(Text, chart, chart.Chart.MaxX);
      // Init already set ParentTab; it is set again here after construction returns.
      chart.ParentTab = tab;
      return tab;
		}

		/// <summary>
		/// Initializes the contents of the page.
		/// </summary>
		/// <param name="name">Name of page.</param>
		/// <param name="chart">TimeChart object.</param>
		private void Init(string name, TimeChart chart)
		{
			// The same handler serves execute, undo and redo; it is unregistered in Dispose,
			// otherwise the singleton would keep this tab alive.
			UndoManager.Instance.Executed.RegisterProject(Instance_Executed);
			UndoManager.Instance.Undone.RegisterProject(Instance_Executed);
			UndoManager.Instance.Redone.RegisterProject(Instance_Executed);

			Text = name;
			_chart = chart;
			chart.ParentTab = this;

			_chart.Dock = DockStyle.Fill;
			this.Controls.Add(chart);
		}

		private void Instance_Executed(object sender, UndoableCommandEventArgs e)
		{
			// Rename commands are checked before the context test so that renames of units or
			// connectors shown here update the names even when the command is not in this chart's
			// context.
			if (e.Command is INameManipulatingCommand)
			{
				RenameCommandHappened(e.Command as INameManipulatingCommand);
			}
			else if (e.Command.InContext(Chart))
			{
				Chart.Refresh();
			}
		}

		/// <summary>
		/// Updates the contents of the chart to reflect the current engine state.
		/// </summary>
		/// <param name="engine">The engine to be visualized by this TimeChart instance</param>
		public override void UpdateFromEngine(ProtoEngine engine)
		{
			_chart.UpdateFromEngine(engine);
		}

		/// <summary>
		/// Starts the engine update timer.
		/// </summary>
		public override void StartUpdate()
		{
			_chart.StartUpdate();
		}

		/// <summary>
		/// Stops the engine update timer.
		/// </summary>
		public override void StopUpdate()
		{
			_chart.StopUpdate();
		}

		/// <summary>
		/// Scales chart to current stop time.
		/// </summary>
		public void Scale(double stopTime, string mode)
		{
			_chart.Scale(stopTime, mode);
		}

		/// <summary>
		/// Adds measured data to the chart.
		/// </summary>
    /// <param name="table">DataTable with values.</param>
    public void AddMeasuredData(InputDataTable table)
		{
			_chart.AddMeasuredData(table);
		}

		/// <summary>
		/// Resets contents of page.
		/// </summary>
		public override void Reset()
		{
			foreach (TimeLine line in Chart.Chart.TimeLines)
			{
				// Only lines tied to a variable are cleared; lines without a Reference, such as
				// measured data, keep their points.
				if (line.Reference != null)
					line.Points.Clear();
			}
			Chart.Chart.Fast = false;

			// Reset may be called from a non-UI thread, so the refresh is marshalled to the
			// control's thread.
			if (InvokeRequired)
			{
				Invoke((MethodInvoker)(() => this.Refresh()));
			}
			else
			{
				this.Refresh();
			}
    }

    public override bool EnableDrop(DragEventArgs e)
    {
      if (e.Data.GetDataPresent(typeof(VariableItemsArgs)))
      {
        return true;
      }
      return false;
    }

    public override void ExecuteDrop(DragEventArgs e)
    {
      VariableItemsArgs items = (VariableItemsArgs)e.Data.GetData(typeof(VariableItemsArgs));
      // An empty drop creates no undo command.
      if (items.Variables.Count > 0)
      {
        UndoManager.Instance.Execute(new CommandAddTimeChartParameters(GSE.Project, _chart, items.Variables));
      }
    }

    private void UnitDeleted(object sender, ProcUnitDeletionArgs e)
		{
			List<TimeLine> linesToRemove = new List<TimeLine>();

			foreach (TimeLine line in _chart.Chart.TimeLines)
			{
				// Lines are collected first and removed through one undoable command, so deleting
				// a unit can be undone together with its curves and the collection is not modified
				// while iterating.
				if (line.Reference != null && line.Reference.OwnerUnitId == e.Unit.Identifier)
				{
					linesToRemove.Add(line);
				}
			}

			if (linesToRemove.Count > 0)
			{
				CommandRemoveTimeChartParameters command = new CommandRemoveTimeChartParameters(GSE.Project, _chart, linesToRemove);
				UndoManager.Instance.Execute(command);
			}
		
		}

		private void RenameCommandHappened(INameManipulatingCommand command)
		{
			bool changed = false;
			foreach (TimeLine line in _chart.Chart.TimeLines)
			{
				if (line.Reference != null &&
				    (DConv.ContainsRef(command.AffectedUnits, line.Reference.OwnerUnit) || DConv.ContainsRef(command.AffectedConnectors, line.Reference.OwnerConnector)))
				{
					// The reference is rebuilt before the formatted name is recomputed, since the
					// name is derived from it.
					line.Reference.Reconstruct();
					line.FormattedName = line.Reference.ComputeFormattedName();
					changed = true;
				}
			}
			
			if (changed)
			{
				// Fast mode is switched off before refreshing so the renamed curves are redrawn
				// fully; Reset does the same after clearing points.
				Chart.Chart.Fast = false;
				this.Refresh();
			}
		}

		public override void RegisterListeners(bool simStart)
		{
			_chart.RegisterListeners(simStart);
		}
		
		public override void UnregisterListeners()
		{
			_chart.UnregisterListeners();
		}

		/// <summary>
		/// Saves XML representation to stream.
		/// </summary>
		/// <param name="sbuilder">StringBuilder object.</param>
		/// <param name="tab">Left tab.</param>
        public override void ObjectXML(IStringBuilder sbuilder, string tab)
		{
			sbuilder.Append(tab + "<timecharttab");
			sbuilder.AddXmlParam("name", Text);
			sbuilder.AddXmlParam("id", this.UniqueIdentifier.ToString());
			sbuilder.AddXmlParam("color", this.ITCPage_Color.ColorToHex4());
      sbuilder.Append(">\n");

      _chart.ObjectXML(sbuilder, tab, GSE.Project.GetSavingPath());

      sbuilder.Append(tab + "</timecharttab>\n");
    }

    /// <summary>
    /// Fills settings from XML node.
    /// </summary>
    /// <param name="node">Node.</param>
    public override void FromXML(XmlNode node)
		{
			base.FromXML(node);

			/// There must be only one child node
			if (node.ChildNodes.Count == 1)
			{
				XmlNode chartnode = node.ChildNodes[0];

				_chart.FromXML(chartnode);
			}
		}

		public void ExportTSV(string filename)
		{
			// One iterator slot per time line, but only lines with a Reference fill a slot; slots
			// 0..validCount-1 are the columns written below.
			BlockListIterator<Sumo.Support.DataManipulation.PointD>[] iterators = new BlockListIterator<PointD>[Chart.Chart.TimeLines.Count];

			int validCount = 0;
			int cnt = 0;
			try
			{
				using (System.IO.StreamWriter writer = new System.IO.StreamWriter(filename))
				{ 
					writer.Write("DateTime\tDay");
					foreach (TimeLine line in Chart.Chart.TimeLines)
					{
						if (line.Reference != null)
						{
							writer.Write("\t" + (SumoSettings.GUISettings.VariableIdentifier == SumoSettings.VarIdentifier_e.Name ? line.FormattedName : line.Reference.FullName));

							iterators[validCount++] = line.Points.Start;

							// Row count is taken from the last referenced line, not the longest; a
							// line with more points is cut off, a shorter one leaves its cells
							// empty once its iterator runs out.
							cnt = line.Points.Count;
						}
					}

					// Second header row carries units: a literal "date" and "d" for the first two
					// columns, then each line's code unit in the same order as the names above.
					writer.Write("\ndate\td");
					foreach (TimeLine line in Chart.Chart.TimeLines)
					{
						if (line.Reference != null)
						{							
							writer.Write("\t" + line.UnitConversion.InCodeUnit);
						}
					}
					writer.WriteLine();

					// With no referenced lines or no points on the last one, the file holds only
					// the two header rows.
					if (validCount == 0 || cnt == 0)
					{
						return;
					}

					for (int i = 0; i < cnt; i++)
					{
						// Row time and day come from the first exported line only; every other
						// column is assumed to share its X values, so lines with differing samples
						// misalign.
						// Points hold the time in ms; the file gives it in days.
						double day = iterators[0].Value.X / Sumo.Support.DataManipulation.Constants.UnitConversion.DAY_TO_MS;
						DateTime dt = GSE.Simulate.LastSimulation.StartTime.AddDays(day);
						writer.Write(dt.ToString("yyyy.MM.dd HH:mm:ss.fff") + "\t" + AlriBex.Support.SumoConverter.ToString(day));

						for (int j = 0; j < validCount; j++)
						{
							writer.Write("\t");
							// A null iterator means that line has fewer points than cnt; the tab
							// is still written so later columns keep their position.
							if (iterators[j] != null)
							{					
								writer.Write(AlriBex.Support.SumoConverter.ToString(iterators[j].Value.Y));
								iterators[j] = iterators[j].Next;
							}
						}
						writer.WriteLine();
					}
				}
			}
			catch (Exception e)
			{
				SumoMessageBox.Show(LanguageSupport.Instance().Translate("@ERROR_TIMECHART_EXPORTDATA", e.Message));
				GSE.Logger.LogException(e);
			}
		}

		protected override void Dispose(bool disposing)
		{
			UndoManager.Instance.Undone.Unregister(Instance_Executed);
			UndoManager.Instance.Redone.Unregister(Instance_Executed);
			UndoManager.Instance.Executed.Unregister(Instance_Executed);
			GSE.WorkingTable.UnitBeingDeleted.Unregister(UnitDeleted);

			base.Dispose(disposing);
		}
	}
}
