/*
 * Shows an objective-function table as an output tab, where each row ties one variable to a
 * target, a weight, a display unit and an error function. The tab is its own ITimeTableSource, so
 * the TimeTable paints it through seven column objects that each read back into this tab. Mouse
 * clicks store the clicked cell in _editedCell, which the inline text box, the unit combo box and
 * the context-menu handlers then read; most edits go through UndoManager commands, and the tab
 * repaints whenever a command in its context is executed, undone or redone. During a run,
 * per-entry listeners are registered, AddCurrentDatapoint feeds each target, and
 * GetAccumulatedValue sums the weighted errors. FromXML and ScenarioXml read and write the same
 * entry attributes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;
using SumoGUITools.Support;
using System.Xml;
using Sumo.Support.Conversion;
using AlriBex.Support;
using Sumo.Engine;
using Sumo.Engine.Interfaces;
using Sumo.Support.EventArguments;
using Sumo.Support.Logging;
using Sumo.Support.DataManipulation;
using Sumo.GUI.Basic.Panels;
using Sumo.GUI.Charts.Timecharts;
using Sumo.GUI.Charts.Timecharts.CustomCharts;
using SumoGUITools.LightControls;
using Sumo.Support.Undomanager;
using Sumo.GUI.Charts.ObjFuns.Commands;

namespace Sumo.GUI.Charts.ObjFuns
{
	/// <summary>
	/// Row 0 of the table is a frozen header, so table row Y always maps to Entries[Y - 1] in every
	/// handler below.
	/// </summary>
	class ObjFunTab : OutputTab, ITimeTableSource
	{
		#region Informative properties

		// SYSTEM
		bool _isRegistered;

		/// <summary>
		/// Rows of the table in display order; undoable list commands append and remove items here,
		/// so the table rows follow this list directly.
		/// </summary>
		public List<ObjFunEntry> Entries { get; private set; } = new List<ObjFunEntry>();

		/// <summary>
		/// Weighted sum last produced by GetAccumulatedValue, or the value read from the
		/// "accumulatederror" attribute on load.
		/// </summary>
		public double LastAccumulatedValue { get; private set; }

		// SUMO
		public override Image ITCPage_Icon
		{
			get
			{
				return ImageCache.Scenario_Optimization;
			}
		}

		/// <summary>
		/// Set by RegisterListeners and cleared by UnregisterListeners.
		/// </summary>
		public override bool IsRegistered
		{
			get
			{
				return this._isRegistered;
			}
		}

		/// <summary>
		/// Checked in StopUpdate together with Visible to decide whether to repaint when an update
		/// ends.
		/// </summary>
		public bool Redraw { get; set; }

		#endregion

		#region Cell managing

		// Columns
		ObjFunVariableColumn _variableColumn;

		ObjFunWeightColumn _weightColumn;

		ObjFunTargetColumn _targetColumn;

		ObjFunValueColumn _valueColumn;

		ObjFunUnitColumn _unitColumn;

		ObjFunErrorColumn _errorColumn;

		ObjFunFunctionColumn _functionColumn;

		// Cells Support
		Lock _modifyLock = new Lock();

		/// <summary>
		/// Draws the grid and maps mouse positions to cells; it pulls its rows and columns back
		/// from this tab through the ITimeTableSource members.
		/// </summary>
		TimeTable _timeTable;

		TextBox tb_edit;

		ComboBox cb_unit;

		/// <summary>
		/// Held while the unit combo box is filled in code, so the SelectedIndexChanged handler can
		/// tell that change apart from a user choice.
		/// </summary>
		WeakLock _filling = new WeakLock();

		ContextMenuStrip cm_rows = new ContextMenuStrip();

		/// <summary>
		/// Cell (column X, row Y) under the last click or double click; the commit, unit and menu
		/// handlers all read it later, so it must not change between opening an editor or menu and
		/// acting on it.
		/// </summary>
		Point _editedCell;

		/// <summary>
		/// Counts flash timer ticks; even values show the normal tab color and odd values the
		/// blinking color.
		/// </summary>
		int _flashIndex = 0;

		/// <summary>
		/// Rebuilt in RegisterListeners with one listener per entry.
		/// </summary>
		IVariablesListenersCollection _listeners = new ListenersPool();

		/// <summary>
		/// Only Enter commits the text box; marking the key handled keeps the carriage return out
		/// of the text box's own processing.
		/// </summary>
		void tb_edit_KeyPress(object sender, KeyPressEventArgs e)
		{
			if (e.KeyChar == '\r')
			{
				e.Handled = true;
				CommitEditedCell();
				tb_edit.Hide();
			}
		}

		/// <summary>
		/// Writes the text box value back to the entry behind _editedCell; only the weight and
		/// target columns are handled, and any other column just hides the box.
		/// </summary>
		void CommitEditedCell()
		{
			tb_edit.Hide();
			if (this.ITTS_GetColumn(this._editedCell.X) == this._weightColumn)
			{
				UndoManager.Instance.Execute(new ChangeInObjFunTab<double>(
					this, 
					Entries[this._editedCell.Y - 1], 
					tb_edit.Text.ToDouble(Entries[this._editedCell.Y - 1].Weight), 
					delegate (ObjFunEntry ofe, double v) { ofe.Weight = v; }, 
					delegate (ObjFunEntry ofe) { return ofe.Weight; }, 
					LanguageSupport.Instance().Translate("@TR_OUTPUTSETUP_OBJFUN_COMMAND_WEIGHT_CHANGE")));
			}
			else if (this.ITTS_GetColumn(this._editedCell.X) == this._targetColumn)
			{
				var actual_entry = Entries[this._editedCell.Y - 1];
				var val = tb_edit.Text.ToDouble();
				// Text that yields NaN is rejected and the box shows the entry's current target
				// text again, with no command issued.
				if (double.IsNaN(val))
				{
					tb_edit.Text = actual_entry.Target.GetCellText(actual_entry);
				}
				else
				{
					// A numeric target replaces maximize/minimize mode, so for entries in either
					// mode the function string and both error calculations are reset to the first
					// ObjFunError option; other entries keep theirs.
					var f = actual_entry.ErrorCalc == ObjFunIndividualError.Maximize || actual_entry.ErrorCalc == ObjFunIndividualError.Minimize;
					// The typed value is in the entry's display unit and is converted to the
					// in-code unit before being wrapped in a constant target; the getter delegate
					// reads the same four fields the setter writes.
					UndoManager.Instance.Execute(new ChangeInObjFunTab<(IObjFunTarget Target, string FunctionString, ObjFunSeriesError SeriesErrorCalc, ObjFunIndividualError ErrorCalc)>(
						this, 
						actual_entry, 
						(new ObjFunConstantTarget(UnitConverter.MasterInstance.ToInCode(val, Entries[this._editedCell.Y - 1].CurrentUnit, Entries[this._editedCell.Y - 1].InCodeUnit)), f ? ObjFunError.Options[0].MasterError : actual_entry.FunctionString, f ? ObjFunError.Options[0].SerieError : actual_entry.SeriesErrorCalc, f ? ObjFunError.Options[0].IndividualError : actual_entry.ErrorCalc),
						delegate (ObjFunEntry ofe, (IObjFunTarget Target, string MathExpression, ObjFunSeriesError ObjFunSeriesError, ObjFunIndividualError ObjFunIndividualError) v) { ofe.Target = v.Target; ofe.FunctionString = v.MathExpression; ofe.SeriesErrorCalc = v.ObjFunSeriesError; ofe.ErrorCalc = v.ObjFunIndividualError; },
						delegate (ObjFunEntry ofe) { return (ofe.Target, ofe.FunctionString, ofe.SeriesErrorCalc, ofe.ErrorCalc); },
						LanguageSupport.Instance().Translate("@TR_OUTPUTSETUP_OBJFUN_COMMAND_TARGET_CHANGE")));
				}
			}
		}

		ToolStripMenuItem mi_deleteRow = new ToolStripMenuItem();

		ToolStripSeparator mi_separator = new ToolStripSeparator();

		/// <summary>
		/// Blinks the tab button after variables are added through AddVariable.
		/// </summary>
		Timer _flashTimer = new Timer();

		/// <summary>
		/// Columns are created first because _columns must be filled before the TimeTable is given
		/// this tab as its source.
		/// </summary>
		public ObjFunTab()
			   : base("objfun")
		{
			this._variableColumn = new ObjFunVariableColumn(this);
			this._valueColumn = new ObjFunValueColumn(this);
			this._weightColumn = new ObjFunWeightColumn(this);
			this._targetColumn = new ObjFunTargetColumn(this);
			this._unitColumn = new ObjFunUnitColumn(this);
			this._errorColumn = new ObjFunErrorColumn(this);
			this._functionColumn = new ObjFunFunctionColumn(this);
			// Index order here sets screen order: variable 0, value 1, target 2, unit 3, weight 4,
			// function 5, error 6.
			this._columns = new ITimeTableColumn[] { this._variableColumn, this._valueColumn, this._targetColumn, this._unitColumn, this._weightColumn, this._functionColumn, this._errorColumn };

			this._timeTable = new TimeTable();
			// One frozen row keeps the header in place, which is why the row count is
			// Entries.Count + 1.
			this._timeTable.FrozenRows = 1;
			this._timeTable.Source = this;

			this.tb_edit = new TextBox();
			this.tb_edit.Visible = false;
			this.tb_edit.TextAlign = HorizontalAlignment.Center;
			this.tb_edit.KeyPress += tb_edit_KeyPress;

			this.cb_unit = new ComboBox();
			// DropDownList limits the choice to the listed conversions, so no free text reaches
			// the unit change command.
			this.cb_unit.SelectedIndexChanged += this.cb_unit_SelectedIndexChanged;
			this.cb_unit.DropDownStyle = ComboBoxStyle.DropDownList;
			this.cb_unit.Visible = false;

			this.Controls.Add(this.tb_edit);
			this.Controls.Add(this.cb_unit);

			this.Paint += ObjFunTab_Paint;
			this.MouseDoubleClick += ObjFunTab_MouseDoubleClick;
			this.MouseClick += this.ObjFunTab_MouseClick;
			this.Text = LanguageSupport.Instance().Translate("@TR_MONITOR_LABEL_OBJFUN_TITLE");

			LanguageSupport.Instance().AddControl(this.mi_deleteRow, LanguageSupport.MenuItemText, "@TR_OUTPUTSETUP_OBJFUN_MENUITEM_REMOVE_ROW");

			// The same handler covers execute, undo and redo, so the tab repaints after any of the
			// three.
			UndoManager.Instance.Executed.RegisterProject(this.Instance_Executed);
			UndoManager.Instance.Undone.RegisterProject(this.Instance_Executed);
			UndoManager.Instance.Redone.RegisterProject(this.Instance_Executed);

			this.cm_rows.Items.Add(this.mi_deleteRow);
			this.mi_deleteRow.Click += this.mi_deleteRow_Click;

            this.ITCPage_Color = SumoSettings.CommonColors.Col_Hover;

			// With a 200 ms interval and a stop at the fourth tick, a flash lasts about 800 ms.
			this._flashTimer.Interval = 200;
			this._flashTimer.Tick += this._flashTimer_Tick;
		}

		/// <summary>
		/// Trace after a start at 0: tick 1 blinks, 2 normal, 3 blinks, 4 normal and the timer
		/// stops, so the tab always ends on its normal color.
		/// </summary>
		void _flashTimer_Tick(object sender, EventArgs e)
		{
			_flashIndex++;
			this.ITCPage_Color = _flashIndex % 2 == 0 ? SumoSettings.CommonColors.Col_Hover : SumoSettings.MainTCColors.BlinkingButtonBackTop;
			GSE.Simulate.tc.RefreshButtons();
			if (_flashIndex >= 4)
			{
				_flashTimer.Stop();
			}
		}

		/// <summary>
		/// Refreshes only for commands whose context is this tab; commands for other tabs are
		/// ignored.
		/// </summary>
		void Instance_Executed(object sender, UndoableCommandEventArgs e)
		{
			if (e.Command.InContext(this)) this.Refresh();
		}

		/// <summary>
		/// Removes the entry for the row under the last right click; both callbacks request a
		/// column size recalculation, since row content changes the column widths.
		/// </summary>
		void mi_deleteRow_Click(object sender, EventArgs e)
		{
			UndoManager.Instance.Execute(ListModifierCommand<ObjFunEntry>.RemoveAt(this.Entries, this._editedCell.Y - 1, this._editedCell.Y, () => this._timeTable.RefreshColumnSizes = true, () => this._timeTable.RefreshColumnSizes = true, "@TR_OUTPUTSETUP_OBJFUN_COMMAND_REMOVE_ROW", this));
		}

		#region Unit options

		/// <summary>
		/// Fires both for user picks and for SelectedIndex being set while the list is filled; the
		/// _filling lock screens out the latter.
		/// </summary>
		void cb_unit_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (this._filling.IsLocked) return;
			this.cb_unit.Hide();
			UndoManager.Instance.Execute(new ChangeInObjFunTab<string>(this,
				this.Entries[this._editedCell.Y - 1],
				this.cb_unit.SelectedItem as string,
				delegate (ObjFunEntry ofe, string v) { ofe.CurrentUnit = v; },
				delegate (ObjFunEntry ofe) { return ofe.CurrentUnit; },
				LanguageSupport.Instance().Translate("@TR_OUTPUTSETUP_OBJFUN_COMMAND_UNIT_CHANGE")));
		}

		#endregion

		#region Parameter/Variable menu 

		/// <summary>
		/// Any pending text edit is committed before _editedCell is overwritten by the new click,
		/// otherwise the value would be written to the wrong cell.
		/// </summary>
		void ObjFunTab_MouseClick(object sender, MouseEventArgs e)
		{
			if (this.tb_edit.Visible)
				this.CommitEditedCell();

			this._editedCell = this._timeTable.GetCell(e.X, e.Y);
			// Clicks on the header row or below the last entry do nothing further.
			if (this._editedCell.Y > this.Entries.Count || this._editedCell.Y <= 0) return;
			if (e.Button == MouseButtons.Right)
			{
				// The menu is rebuilt on each right click because its items depend on the clicked
				// column and on the chart tabs that exist at that moment.
				this.cm_rows.Items.Clear();
				this.cm_rows.Items.Add(this.mi_deleteRow);
				this.cm_rows.Items.Add(this.mi_separator);
				var ofe = this.Entries[this._editedCell.Y - 1];
				// The menu's Tag carries the clicked entry to the item click handlers.
				this.cm_rows.Tag = ofe;

				if (this.ITTS_GetColumn(this._editedCell.X) == this._targetColumn)
				{
					// minimize maximize a target
					var m1 = new ToolStripMenuItem(LanguageSupport.Instance().Translate("@TR_OUTPUTSETUP_OBJFUN_MENUITEM_MINIMIZE"));
					m1.Click += this.mi_minimize_Click;
					this.cm_rows.Items.Add(m1);

					var m2 = new ToolStripMenuItem(LanguageSupport.Instance().Translate("@TR_OUTPUTSETUP_OBJFUN_MENUITEM_MAXIMIZE"));
					m2.Click += this.mi_maximize_Click;
					this.cm_rows.Items.Add(m2);

					#region Timecharts with the line 

					// Adding the Target Series
					var mi_targetseries = new ToolStripMenuItem(LanguageSupport.Instance().Translate("@TR_OUTPUTSETUP_OBJFUN_MENUITEM_TARGETSERIES"));

					// show target
					var mi_showtarget = new ToolStripMenuItem(LanguageSupport.Instance().Translate("@TR_OUTPUTSETUP_OBJFUN_MENUITEM_SHOWTARGET"));
					// Two submenus are built per time chart tab: one to show this entry's target
					// on that chart, and one listing lines of that chart that can serve as a
					// series target.
					foreach (ITCPage itcpage in GSE.OutputSetup.GetChartTabs().TabPages)
					{
						if (itcpage is TimeChartTab)
						{
							var mi_perTab = new ToolStripMenuItem(itcpage.ITCPage_Text);
							var mi_perTab2 = new ToolStripMenuItem(itcpage.ITCPage_Text);
							mi_perTab2.Image = mi_perTab.Image = ImageCache.TimeChart;
							mi_perTab2.Tag = itcpage;
							mi_perTab2.Click += this.mi_showtc_Click;
							mi_showtarget.DropDownItems.Add(mi_perTab2);

							foreach (var item in (itcpage as TimeChartTab).Chart.Chart.TimeLines)
							{
								// Only lines with no Reference and a unit that can be converted
								// from the entry's in-code unit are offered as target series.
								if (item.Reference == null)
								{
									if (UnitConverter.MasterInstance.CanConvert(ofe.InCodeUnit, item.UnitConversion.CurrentUnit))
									{
										var mi = new ToolStripMenuItem(item.FormattedName);
										mi.Tag = item;
										mi.Click += this.mi_TimeLineTarget_Click;
										mi_perTab.DropDownItems.Add(mi);
									}
								}
							}

							// A chart tab with no suitable lines gets no submenu, and the parent
							// item is added only when it holds at least one tab.
							if (mi_perTab.DropDownItems.Count > 0) mi_targetseries.DropDownItems.Add(mi_perTab);
						}
					}

					// add to menu
					if (mi_targetseries.DropDownItems.Count > 0) this.cm_rows.Items.Add(mi_targetseries);
					if (mi_showtarget.DropDownItems.Count > 0) this.cm_rows.Items.Add(mi_showtarget);

					#endregion
				}

				// The function column offers each preset option with its index as Tag, checked
				// when the entry's function string matches, plus a custom submenu.
				if (this.ITTS_GetColumn(this._editedCell.X) == this._functionColumn)
				{
					// normal
					for (int i = 0; i < ObjFunError.Options.Count; i++)
					{
						var m = new ToolStripMenuItem(LanguageSupport.Instance().Translate(ObjFunError.Options[i].MasterError));
						m.Tag = i;
						m.Checked = ofe.FunctionString == ObjFunError.Options[i].MasterError;
						m.Click += this.mi_func_Click;
						this.cm_rows.Items.Add(m);
					}

					var m_format = new ToolStripMenuItem(LanguageSupport.Instance().Translate("@TR_GUI_GENERALBUTTON_CUSTOM"));
					this.cm_rows.Items.Add(m_format);

                    var m_serror = new ToolStripMenuItem(LanguageSupport.Instance().Translate("@TR_OUTPUTSETUP_OBJFUN_MENUITEM_SERROR"));
                    var m_ierror = new ToolStripMenuItem(LanguageSupport.Instance().Translate("@TR_OUTPUTSETUP_OBJFUN_MENUITEM_IERROR"));
					m_format.DropDownItems.Add(m_ierror);
					m_format.DropDownItems.Add(m_serror);

					foreach (var es in ObjFunSeriesError.Options)
					{
						var m = new ToolStripMenuItem(LanguageSupport.Instance().Translate(es.Name));
						m.Tag = es;

						m.Checked = (es == ofe.SeriesErrorCalc);
						m_serror.DropDownItems.Add(m);
						m.Click += this.mi_serieOption_Click;
					}

					foreach (var ee in ObjFunIndividualError.Options)
					{
						var m = new ToolStripMenuItem(LanguageSupport.Instance().Translate(ee.Name));
						m.Tag = ee;
						m.Checked = (ee == ofe.ErrorCalc);
						m_ierror.DropDownItems.Add(m);
						m.Click += this.mi_errorOption_Click;
					}
				}

				// If no column-specific items were added, only delete and the separator remain,
				// and the trailing separator is removed.
				if (this.cm_rows.Items.Count == 2) this.cm_rows.Items.RemoveAt(1);
				this.cm_rows.Show(this, e.Location);
			}
		}

		/// <summary>
		/// Applies the preset at the menu item's index, setting the function string and both error
		/// calculations together as one undoable change.
		/// </summary>
		void mi_func_Click(object sender, EventArgs e)
		{
			var ofe = this.cm_rows.Tag as ObjFunEntry;
			var i = (int) (sender as ToolStripMenuItem).Tag;
			UndoManager.Instance.Execute(new ChangeInObjFunTab<(string MasterError, ObjFunSeriesError SerieError, ObjFunIndividualError IndividualError)>(
				this,
				ofe,
				(ObjFunError.Options[i].MasterError, ObjFunError.Options[i].SerieError, ObjFunError.Options[i].IndividualError),
				delegate (ObjFunEntry o, (string MasterError, ObjFunSeriesError SerieError, ObjFunIndividualError IndividualError) v) { o.FunctionString = v.MasterError; o.SeriesErrorCalc = v.SerieError; o.ErrorCalc = v.IndividualError; },
				delegate (ObjFunEntry o) { return (o.FunctionString, o.SeriesErrorCalc, o.ErrorCalc); },
				LanguageSupport.Instance().Translate("@TR_OUTPUTSETUP_OBJFUN_COMMAND_FUNCTION_CHANGE")));
			this.Refresh();
		}

		/// <summary>
		/// A custom individual error sets the function string to the custom marker and leaves the
		/// series error as it is.
		/// </summary>
		void mi_errorOption_Click(object sender, EventArgs e)
		{
			var ofe = this.cm_rows.Tag as ObjFunEntry;
			var ee = (sender as ToolStripMenuItem).Tag as ObjFunIndividualError;
			UndoManager.Instance.Execute(new ChangeInObjFunTab<(string MasterError, ObjFunIndividualError IndividualError)>(
				this,
				ofe,
				("@TR_GUI_GENERALBUTTON_CUSTOM", ee),
				delegate (ObjFunEntry o, (string ObjFunErrorCalc, ObjFunIndividualError ObjFunIndividualError) v) { o.FunctionString = v.ObjFunErrorCalc; o.ErrorCalc = v.ObjFunIndividualError; },
				delegate (ObjFunEntry o) { return (o.FunctionString, o.ErrorCalc); },
				LanguageSupport.Instance().Translate("@TR_OUTPUTSETUP_OBJFUN_COMMAND_FUNCTION_CHANGE")));
			this.Refresh();
		}

		/// <summary>
		/// A custom series error sets the function string to the custom marker and leaves the
		/// individual error as it is.
		/// </summary>
		void mi_serieOption_Click(object sender, EventArgs e)
		{
			var ofe = this.cm_rows.Tag as ObjFunEntry;
			var ee = (sender as ToolStripMenuItem).Tag as ObjFunSeriesError;
			UndoManager.Instance.Execute(new ChangeInObjFunTab<(string FunctionString, ObjFunSeriesError ErrorCalc)>(
				this,
				ofe, 
				("@TR_GUI_GENERALBUTTON_CUSTOM", ee),
				delegate (ObjFunEntry o, (string FunctionString, ObjFunSeriesError ErrorCalc) v) { o.FunctionString = v.FunctionString; o.SeriesErrorCalc = v.ErrorCalc; }, 
				delegate (ObjFunEntry o) { return (o.FunctionString, o.SeriesErrorCalc); }, 
				LanguageSupport.Instance().Translate("@TR_OUTPUTSETUP_OBJFUN_COMMAND_FUNCTION_CHANGE")));
			this.Refresh();
		}

		/// <summary>
		/// Maximize replaces the target with a constant 0, sets the maximize expression and
		/// individual error, and averages over the series, all in one undoable command.
		/// </summary>
		void mi_maximize_Click(object sender, EventArgs e)
		{
			var ofe = this.cm_rows.Tag as ObjFunEntry;
			UndoManager.Instance.Execute(new ChangeInObjFunTab<(IObjFunTarget Target, string MathExpression, ObjFunIndividualError IndividualError, ObjFunSeriesError SeriesError)>(
				this,
				Entries[this._editedCell.Y - 1],
				(new ObjFunConstantTarget(0), "@TR_OBJFUN_MIXEDERROR_MAXIMIZE", ObjFunIndividualError.Maximize, ObjFunSeriesError.Avg),
				delegate (ObjFunEntry o, (IObjFunTarget Target, string MathExpression, ObjFunIndividualError IndividualError, ObjFunSeriesError SeriesError) v) { o.Target = v.Target; o.FunctionString = v.MathExpression; o.ErrorCalc = v.IndividualError; o.SeriesErrorCalc = v.SeriesError; },
				delegate (ObjFunEntry o) { return (o.Target, o.FunctionString, o.ErrorCalc, o.SeriesErrorCalc); }, 
				LanguageSupport.Instance().Translate("@TR_OUTPUTSETUP_OBJFUN_COMMAND_TARGET_CHANGE")));
			this.Refresh();
		}

		/// <summary>
		/// Same shape as maximize, with the minimize expression and individual error.
		/// </summary>
		void mi_minimize_Click(object sender, EventArgs e)
		{
			var ofe = this.cm_rows.Tag as ObjFunEntry;
			UndoManager.Instance.Execute(new ChangeInObjFunTab<(IObjFunTarget Target, string MathExpression, ObjFunIndividualError IndividualError, ObjFunSeriesError SeriesError)>(
				this,
				Entries[this._editedCell.Y - 1],
				(new ObjFunConstantTarget(0), "@TR_OBJFUN_MIXEDERROR_MINIMIZE", ObjFunIndividualError.Minimize, ObjFunSeriesError.Avg),
				delegate (ObjFunEntry o, (IObjFunTarget Target, string MathExpression, ObjFunIndividualError IndividualError, ObjFunSeriesError SeriesError) v) { o.Target = v.Target; o.FunctionString = v.MathExpression; o.ErrorCalc = v.IndividualError; o.SeriesErrorCalc = v.SeriesError; },
				delegate (ObjFunEntry o) { return (o.Target, o.FunctionString, o.ErrorCalc, o.SeriesErrorCalc); },
				LanguageSupport.Instance().Translate("@TR_OUTPUTSETUP_OBJFUN_COMMAND_TARGET_CHANGE")));
			this.Refresh();
		}

        /// <summary>
        /// Moves the entry's target line to the chosen chart: any line already shown is removed
        /// from its chart first, so an entry has at most one target line.
        /// </summary>
        void mi_showtc_Click(object sender, EventArgs e)
		{
			var ofe = this.cm_rows.Tag as ObjFunEntry;
			var tcTab = ((sender as ToolStripMenuItem).Tag as TimeChartTab);

			(TimeChartTab tab, TimeLine line) = ofe.TargetLine;
			if (tab != null || line != null)
			{
				ofe.TargetLine.Item1.Chart.Chart.TimeLines.Remove(ofe.TargetLine.Item2);
				ofe.TargetLine.Item1.Chart.Chart.Fast = false;
				ofe.TargetLine = (null, null);
			}

            // A null return is retried with numbered names 2 through 99; if all of them fail, the
            // error is logged and the entry keeps no target line.
            TimeLine tl = tcTab.Chart.AddMeasuredParameter(LanguageSupport.Instance().Translate("@TR_OUTPUTSETUP_OBJFUN_TARGET_LINE", ofe.Reference.FormattedName), UnitConverter.MasterInstance.GetConversion(ofe.InCodeUnit, ofe.CurrentUnit));
			var n = 2;
			while (n < 100 && tl == null)
				tl = tcTab.Chart.AddMeasuredParameter(LanguageSupport.Instance().Translate($"@TR_OUTPUTSETUP_OBJFUN_TARGET_LINE {n++}", ofe.Reference.FormattedName), UnitConverter.MasterInstance.GetConversion(ofe.InCodeUnit, ofe.CurrentUnit));

			if (tl == null)
			{
				GSE.Logger.LogError("GUI_OPERATION", $"Can't show objective function target on timechart ({n}): " + LanguageSupport.Instance().Translate("@TR_OUTPUTSETUP_OBJFUN_TARGET_LINE", ofe.Reference.FormattedName));
				return;
			}

			// The line is stored on the entry so ResetObjectiveFunction and ScenarioXml can find
			// it later.
			ofe.TargetLine = (tcTab, tl);
			ofe.TargetLine.Item1.Chart.Chart.Fast = false;
			ofe.TargetLine.Item2.Line = 1;
		}
		
		/// <summary>
		/// Makes the chosen time line the entry's series target; this assignment is made directly
		/// rather than through the UndoManager.
		/// </summary>
		void mi_TimeLineTarget_Click(object sender, EventArgs e)
		{
			var ofe = this.cm_rows.Tag as ObjFunEntry;
			var line = (sender as ToolStripMenuItem).Tag as TimeLine;
			ofe.Target = new ObjFunSeriesTarget(line, ofe.InCodeUnit);
			this.Refresh();
		}

		#endregion

		#region Cell editing

		/// <summary>
		/// Double click opens an inline editor over the cell: a text box for weight and target, or
		/// a combo box for the unit.
		/// </summary>
		void ObjFunTab_MouseDoubleClick(object sender, MouseEventArgs e)
		{
			if (this.tb_edit.Visible)
				this.CommitEditedCell();

			this._editedCell = this._timeTable.GetCell(e.X, e.Y);
			if (this._editedCell.Y > this.Entries.Count) return;
			// Per the _columns order, X <= 1 means the variable and value columns, which are not
			// editable; both editors are hidden.
			if (this._editedCell.Y <= 0 || this._editedCell.X <= 1)
			{
				this.tb_edit.Hide();
				this.cb_unit.Hide();
				return;
			}
			var c = this.ITTS_GetColumn(this._editedCell.X);
			if (c == this._weightColumn || c == this._targetColumn)
			{
				this.cb_unit.Hide();
				var r = this._timeTable.GetCellArea(this._editedCell.X, this._editedCell.Y);
				this.tb_edit.Location = new Point((int) r.Left + 1, (int) r.Top + 1);
				this.tb_edit.Size = new Size((int) r.Width - 2, (int) r.Height - 2);
				this.tb_edit.Show();
				// The box is filled with the column's own cell text, so it starts from what the
				// user sees, in the display unit.
				this.tb_edit.Text = this._timeTable.Source.ITTS_GetColumn(this._editedCell.X).ITTC_GetString(this._editedCell.Y);
				this.tb_edit.SelectAll();
				this.tb_edit.Focus();
			}
			if (c == this._unitColumn)
			{
				this.tb_edit.Hide();
				// While locked, clearing the items and setting SelectedIndex do not issue a unit
				// change command.
				using (this._filling.Lock())
				{
					var idx = 0;

					var r = this._timeTable.GetCellArea(this._editedCell.X, this._editedCell.Y);
					this.cb_unit.Location = new Point((int) r.Left + 1, (int) r.Top + 1);
					this.cb_unit.Size = new Size((int) r.Width - 2, (int) r.Height - 2);
					this.cb_unit.Items.Clear();
					var conv = this._timeTable.Source.ITTS_GetColumn(this._editedCell.X).ITTC_GetString(this._editedCell.Y);
					var i = 0;
					foreach (var item in UnitConverter.MasterInstance.GetAvailableConversions(Entries[this._editedCell.Y - 1].InCodeUnit))
					{
						this.cb_unit.Items.Add(item);
						// Preselects the current unit; if it is not among the available
						// conversions, the first item (index 0) is chosen.
						if (item == conv) idx = i;
						i++;
					}

					this.cb_unit.SelectedIndex = idx;
					this.cb_unit.Show();
					// Opening the list right away lets one double click plus one pick change the
					// unit.
					this.cb_unit.DroppedDown = true;
				}
			}
		}
		#endregion

		#region Paint

		/// <summary>
		/// Painting is skipped while the project closes.
		/// </summary>
		void ObjFunTab_Paint(object sender, PaintEventArgs e)
		{
			if (GSE.ClosingProject) return;
			var g = e.Graphics;

			g.SmoothingMode = SmoothingMode.AntiAlias;
			g.TextRenderingHint = TextRenderingHint.AntiAlias;

			// Row height scales with DPI, for example 16 × 1.5 = 24 pixels at a 1.5 ratio.
			this._timeTable.ItemHeight = (int) (16 * SumoSettings.GUISettings.DPIHandler.DPIRatio);

			// Insets the table by 5 units scaled by DPI on each side, so width and height lose 10
			// × ratio; at 1.5 that is a 7.5 pixel margin.
			var ClientRect = new RectangleF(this.ClientRectangle.Left + (SumoSettings.GUISettings.DPIHandler.DPIRatio * 5), this.ClientRectangle.Top + (SumoSettings.GUISettings.DPIHandler.DPIRatio * 5), this.ClientRectangle.Width - (SumoSettings.GUISettings.DPIHandler.DPIRatio * 10), this.ClientRectangle.Height - (SumoSettings.GUISettings.DPIHandler.DPIRatio * 10));
			this._timeTable.CalculateTotalSize(g, ClientRect.Width);
			this._timeTable.Paint(g, Vector2D.Null, ClientRect);
		}
		#endregion

		#endregion

		/// <summary>
		/// The copy gets a clone of each entry in a new tab.
		/// </summary>
		public override object Clone()
		{
			var c = new ObjFunTab();
			foreach (var item in Entries)
			{
				c.Entries.Add(item.Clone());
			}
			return c;
		}

		/// <summary>
		/// Accepts only drags that carry VariableItemsArgs; ExecuteDrop relies on this before
		/// casting.
		/// </summary>
		public override bool EnableDrop(DragEventArgs e)
		{
			if (e.Data.GetDataPresent(typeof(VariableItemsArgs)))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Each dropped variable becomes one entry, using the engine's in-code unit and that unit's
		/// current display unit; all are appended in one undoable command.
		/// </summary>
		public override void ExecuteDrop(DragEventArgs e)
		{
			var args = (VariableItemsArgs) e.Data.GetData(typeof(VariableItemsArgs));
			if (args.Variables.Count > 0)
			{
				var added = new List<ObjFunEntry>();
				foreach (var variable in args.Variables)
				{
					var ofe = new ObjFunEntry();
					ofe.Reference = variable;
					ofe.InCodeUnit = GSE.Engine.Core.Variables[variable.FullName].InCodeUnit;
					ofe.CurrentUnit = UnitConverter.MasterInstance.GetCurrentUnitForInCodeUnit(ofe.InCodeUnit);
					added.Add(ofe);
				}

				UndoManager.Instance.Execute(ListModifierCommand<ObjFunEntry>.Append(this.Entries, added, () => this._timeTable.RefreshColumnSizes = true, () => this._timeTable.RefreshColumnSizes = true, "@TR_OUTPUTSETUP_OBJFUN_COMMAND_ADD_ROW", this));
			}
		}

		/// <summary>
		/// Matches by FullName, so two variable objects with the same name count as the same
		/// variable.
		/// </summary>
		bool ContainsVariable(VariableItem v)
		{
			foreach (var entry in this.Entries)
			{
				if (entry.Reference.FullName == v.FullName) return true;
			}

			return false;
		}

		/// <summary>
		/// Adds only variables not already in the table; if every one is already present, a warning
		/// is shown instead of a command.
		/// </summary>
		public void AddVariable(List<VariableItem> variables)
		{
			var added = new List<ObjFunEntry>();
			foreach (var variable in variables)
			{
				if (ContainsVariable(variable) == false)
				{
					var ofe = new ObjFunEntry();
					ofe.Reference = variable;
					ofe.InCodeUnit = GSE.Engine.Core.Variables[variable.FullName].InCodeUnit;
					ofe.CurrentUnit = UnitConverter.MasterInstance.GetCurrentUnitForInCodeUnit(ofe.InCodeUnit);
					added.Add(ofe);
				}
			}
			// Only the first callback of this command also restarts the tab flash.
			if (added.Count > 0)
				UndoManager.Instance.Execute(ListModifierCommand<ObjFunEntry>.Append(this.Entries, added, () =>
				{
					this._timeTable.RefreshColumnSizes = true;
					this._flashIndex = 0;
					this._flashTimer.Start();
				}, () => this._timeTable.RefreshColumnSizes = true, "@TR_OUTPUTSETUP_OBJFUN_COMMAND_ADD_ROW", this));
			else SumoMessageBox.Show(LanguageSupport.Instance().Translate("@WARNING_OUTPUTSETUP_OBJFUN_ALREADYADDED"));
		}

		/// <summary>
		/// Rebuilds entries from "entry" child nodes, filling defaults for missing attributes.
		/// </summary>
		public override void FromXML(XmlNode node)
		{
			base.FromXML(node);
			this.LastAccumulatedValue = node.ReadParamDouble("accumulatederror", 0);
			foreach (var childnode in node.ChildNodes)
			{
				if ((childnode as XmlNode).Name == "entry")
				{
					var ofe = new ObjFunEntry();
					ofe.Reference = VariableItem.Create(null, GSE.WorkingTable, ((XmlNode) childnode).ReadParamString("var", ""));
					ofe.Weight = ((XmlNode) childnode).ReadParamDouble("weight", 1);
					var t = ((XmlNode) childnode).ReadParamString("target", "0");
					ofe.LastError = ((XmlNode) childnode).ReadParamDouble("error", 0);
					ofe.LastValue = ((XmlNode) childnode).ReadParamDouble("value", 0);

					ofe.FunctionString = ((XmlNode) childnode).ReadParamString("merror", "");
					// A stored function string that matches a preset sets both error calculations;
					// otherwise they are looked up by their saved names.
					if (ObjFunError.Find(ofe.FunctionString, out var mathSeriesError))
					{
						ofe.ErrorCalc = mathSeriesError.IndividualError;
						ofe.SeriesErrorCalc = mathSeriesError.SerieError;
					}
					else
					{
						ofe.ErrorCalc = ObjFunIndividualError.Find(((XmlNode) childnode).ReadParamString("ierror", ""));
						ofe.SeriesErrorCalc = ObjFunSeriesError.Find(((XmlNode) childnode).ReadParamString("serror", ""));
					}

					// Target text starting with "S" is a series target rebuilt from that string;
					// any other value is read as a constant number.
					if (t.StartsWith("S"))
						ofe.Target = new ObjFunSeriesTarget(t);
					else
						ofe.Target = new ObjFunConstantTarget(((XmlNode) childnode).ReadParamDouble("target", 0));

					ofe.InCodeUnit = ((XmlNode) childnode).ReadParamString("nativeunit", "?");
					ofe.CurrentUnit = ((XmlNode) childnode).ReadParamString("currentunit", "!!SystemDefault!!");
					// A saved display unit that cannot be converted from the in-code unit falls
					// back to the in-code unit.
					if (UnitConverter.MasterInstance.CanConvert(ofe.InCodeUnit, ofe.CurrentUnit) == false) ofe.CurrentUnit = ofe.InCodeUnit;
					// The -999 defaults find no chart, or fall outside the line index range, so
					// entries without target line attributes get no target line.
					var outputTab     = ((XmlNode) childnode).ReadParamInt("targetchart", -999);
					var outputLineTab = ((XmlNode) childnode).ReadParamInt("targetline",  -999);
					var rtimeTab = GSE.Project.ChartIDStore.GetOutputTab(outputTab) as TimeChartTab;
					if (rtimeTab != null)
					{
						Timecharts.CustomCharts.TimeChart tm = rtimeTab.Chart.Chart;
						if (outputLineTab >= 0 && outputLineTab < tm.TimeLines.Count)
						{
							ofe.TargetLine = (rtimeTab, tm.TimeLines[outputLineTab]);
						}
					}

					this.Entries.Add(ofe);
				}
			}
		}

		/// <summary>
		/// The tab's XML is written by ScenarioXml; this override writes nothing.
		/// </summary>
		public override void ObjectXML(IStringBuilder sbuilder, string tab)
		{
		}

		/// <summary>
		/// Writes the tab and its entries using the same attribute names FromXML reads.
		/// </summary>
		public void ScenarioXml(IStringBuilder sbuilder, string tab)
		{
			sbuilder.Append(tab + "<objfuntab");
			sbuilder.AddXmlParam("name", this.Text);
			sbuilder.AddXmlParam("id", this.UniqueIdentifier.ToString());
			sbuilder.AddXmlParam("color", this.ITCPage_Color.ColorToHex4());
			sbuilder.AddXmlParam("accumulatederror", SumoConverter.ToString(this.LastAccumulatedValue));
			sbuilder.Append(">\n");
			foreach (var ofe in this.Entries)
			{

				sbuilder.Append(tab + "  <entry");
				sbuilder.AddXmlParam("var", ofe.Reference.FullName);
				sbuilder.AddXmlParam("weight", SumoConverter.ToString(ofe.Weight));
				sbuilder.AddXmlParam("target", ofe.Target.GetSaveString(sbuilder));
				sbuilder.AddXmlParam("error", SumoConverter.ToString(ofe.LastError));
				sbuilder.AddXmlParam("value", SumoConverter.ToString(ofe.LastValue));

				sbuilder.AddXmlParam("ierror", ofe.ErrorCalc.Name);
				sbuilder.AddXmlParam("serror", ofe.SeriesErrorCalc.Name);
				sbuilder.AddXmlParam("merror", ofe.FunctionString);

				sbuilder.AddXmlParam("nativeunit", ofe.InCodeUnit);
				sbuilder.AddXmlParam("currentunit", ofe.CurrentUnit);

				(TimeChartTab chartTab, TimeLine line) = ofe.TargetLine;
				if (chartTab != null || line != null)
				{
					sbuilder.AddXmlParam("targetchart", ofe.TargetLine.Item1.UniqueIdentifier.ToString());
					// The line is saved as its index within its parent's lines, matching how
					// FromXML resolves "targetline".
					sbuilder.AddXmlParam("targetline", ofe.TargetLine.Item2.Parent.TimeLines.IndexOf(ofe.TargetLine.Item2).ToString());
				}

				sbuilder.Append("/>\n");
			}
			sbuilder.Append(tab + "</objfuntab>\n");
		}

		/// <summary>
		/// The pool is cleared first, so calling this again does not stack listeners from an
		/// earlier run.
		/// </summary>
		public override void RegisterListeners(bool simStart)
		{
			this._isRegistered = true;
			this._listeners.Clear();
			foreach (var ofe in this.Entries)
			{
				this._listeners.AddListener(ofe.Reference.FullName, new ObjFunListener(this, ofe));
			}
			this._listeners.RegisterListeners(simStart);
		}

		public override void Reset()
		{
		}

		public override void UnregisterListeners()
		{
			this._listeners.UnregisterListeners();
			this._isRegistered = false;
		}

		/// <summary>
		/// Runs under the modify lock; entries with no Reference are skipped.
		/// </summary>
		public override void UpdateFromEngine(ProtoEngine engine)
		{
			this._modifyLock.Protect(() =>
			{
				foreach (var ofe in this.Entries)
				{
					if (ofe.Reference != null) ofe.Reference.UpdateFromEngine(engine);
				}
			});
		}

		/// <summary>
		/// Clears each entry's collected values and target state, then refreshes its target line,
		/// before a new evaluation.
		/// </summary>
		public void ResetObjectiveFunction()
		{
			foreach (var ofe in this.Entries)
			{
				ofe.Target.Reset();
				ofe.Values.Clear();
				ofe.Target.UpdateTargetLine(ofe);
			}
		}

		/// <summary>
		/// Each target decides how to record the current value for its entry.
		/// </summary>
		public void AddCurrentDatapoint()
		{
			foreach (var ofe in this.Entries)
			{
				ofe.Target.AddDatapoint(ofe);
			}
		}

		/// <summary>
		/// Sums series error times weight over all entries, for example errors 2 and 0.5 with
		/// weights 1 and 4 give 2 + 2 = 4; an empty table gives 0.
		/// </summary>
		public double GetAccumulatedValue()
		{
			double val = 0;
			foreach (var ofe in this.Entries)
			{
				var meanError = ofe.SeriesErrorCalc.Function(ofe.Values);

				/* Just to keep  the values since they are shown in the interface*/
				ofe.LastError = meanError;
				ofe.LastValue = ofe.Value;

				// LastError and LastValue are cached on each entry as a side effect, so the table
				// shows the latest result.
				val += meanError * ofe.Weight;
			}
			this.LastAccumulatedValue = val;
			return val;
		}

		public override void StartUpdate()
		{
		}

		/// <summary>
		/// Repaints only when Redraw is set and the tab is visible.
		/// </summary>
		public override void StopUpdate()
		{
			if (this.Redraw && this.Visible) this.Refresh();
		}

		//*************************************   ITIMETABLESOURCE  

		ITimeTableColumn[] _columns;

		/// <summary>
		/// Matches the seven column objects placed in _columns by the constructor.
		/// </summary>
		public int ITTS_GetColumnCount()
		{
			return 7;
		}

		public int ITTS_GetRowCount()
		{
			// One extra row for the frozen header.
			return this.Entries.Count + 1;
		}

		/// <summary>
		/// Index follows the _columns order; no range check is done.
		/// </summary>
		public ITimeTableColumn ITTS_GetColumn(int index)
		{
			return this._columns[index];
		}
	}
}
