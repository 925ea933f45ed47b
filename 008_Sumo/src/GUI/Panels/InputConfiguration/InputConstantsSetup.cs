/*
 * Shows the input constant parameters of the process unit selected on a shared drawing board and
 * lets the user edit them. Init stores the working table and engine, and ConnectBDBToPanel places
 * the board in the right pane and subscribes Table_SelectionChanged to its selection changes.
 * Table_SelectionChanged fills the list of parameter tables for the selected unit and restores the
 * table and cell remembered for its component name. Selecting a list entry runs
 * lb_partable_SelectedIndexChanged, which fills either the flat parameter grid or the matrix grid,
 * while array parameters open in an overlay grid. Edits are applied through UndoManager commands
 * and copied to every selected unit that has a parameter with the same symbol.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Sumo.Engine;
using Sumo.GUI.Basic.Drawingboards;
using Sumo.GUI.Basic.Panels;
using Sumo.GUI.Basic.TableViews;
using Sumo.GUI.Basic.TableViews.ArrayDescriptors;
using Sumo.GUI.Basic.TableViews.Interfaces;
using Sumo.GUI.Basic.TableViews.MatrixView;
using Sumo.GUI.Basic.TableViews.ParameterDescriptors;
using Sumo.GUI.Panels.InputConfiguration.Commands;
using Sumo.Logic.Plants;
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.Support;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.EventArguments;
using Sumo.Support.Logging;
using Sumo.Support.Undomanager;
using SumoGUITools.Support;
using AlriBex.Support;
using GUIUtility = SumoGUITools.GUIUtility;
using System.Linq;

namespace Sumo.GUI.Panels.InputConfiguration
{
	/// <summary>
	/// Tab panel made of four resizable panes: an unused chooser, the drawing board, the list of
	/// parameter tables, and the table area holding the unit preview, tool buttons and grids.
	/// </summary>
	internal class InputConstantsSetup : SumoTabPanel
	{
		public BasicProject Project { get; set; }

		private BasicDrawingBoard pn;
		/// <summary>
		/// Keyed by Shared.CompName, so all units of one component share the remembered table name
		/// and cell position.
		/// </summary>
		private Dictionary<string, StoredTableDate> _selectedTableForClass = new Dictionary<string, StoredTableDate>();
		/// <summary>
		/// Tool buttons are created on demand and reused; buttons beyond the number needed for the
		/// current unit are hidden, not removed.
		/// </summary>
		List<Button> _tools = new List<Button>();

		private WorkingTable _table;
		/// <summary>
		/// Unit whose parameters are shown; set to null when nothing is selected or when a pipe
		/// unit is selected while the "Energy" global attribute is off.
		/// </summary>
		private ProcUnit _elementinfoshown;
		private ProtoEngine _engine;

		/// <summary>
		/// The setter re-runs Table_SelectionChanged so the table list is filtered again by
		/// MarkedAdvanced right away.
		/// </summary>
		public bool ShowAdvancedParameters
		{
			get
			{
				return _showadvancedparameters;
			}

			set
			{
				_showadvancedparameters = value;
				Table_SelectionChanged(this,EventArgs.Empty);
			}
		}

		private bool _showadvancedparameters;
		/// <summary>
		/// Array parameter currently open in stv_arrays, or null when the overlay is closed;
		/// stv_arrays_ValueChanged does nothing while it is null.
		/// </summary>
		public Parameter ExpandedArray { get; set; }

		/// <summary>
		/// Entry of _selectedTableForClass for the shown component; DataGridView_CellEnter writes
		/// the entered cell into it.
		/// </summary>
		private StoredTableDate _current;
		/// <summary>
		/// True while grids are rebound, so CellEnter events raised by the rebinding do not
		/// overwrite the remembered cell.
		/// </summary>
		private bool _filling;

		private System.ComponentModel.IContainer components = null;
		private Sumo.GUI.Basic.Panels.DyPanel pn_left;
		private System.Windows.Forms.Label lb_unused;
		private Sumo.GUI.Basic.Panels.DyPanel pn_right;
		private Sumo.GUI.Basic.Panels.DyPanel pn_locals;
		private System.Windows.Forms.Label lb_inputtableslist;
		private Sumo.GUI.Basic.Panels.DyPanel pn_table;
		private Sumo.GUI.Basic.CategoryViewers.ModelLibraryViewer ml_chooser;
		private Sumo.GUI.Basic.CategoryViewers.DyListBox lb_partable;
		private System.Windows.Forms.SplitContainer sc_table;
		private System.Windows.Forms.PictureBox pb_elemshow;
		public Sumo.GUI.Basic.TableViews.SumoFinalTableView stv_parameters;
		private Sumo.GUI.Basic.TableViews.SumoFinalArrayTable stv_arrays;
		private Sumo.GUI.Basic.TableViews.SumoFinalMatrixTable stv_matrix;
		private System.Windows.Forms.Button bt_resettodefault;
		private System.Windows.Forms.Button bt_puparams;
		private Sumo.GUI.Basic.Panels.FourPanelControl fp;


		#region Basics

		/// <summary>
		/// Clears WS_CLIPCHILDREN and sets WS_EX_COMPOSITED, so Windows paints this control and its
		/// children into one offscreen buffer; this cuts flicker when the overlay grid and the
		/// preview redraw.
		/// </summary>
		protected override CreateParams CreateParams
		{
			get
			{
				const int WS_CLIPCHILDREN = 0x02000000;

				CreateParams ret = base.CreateParams;
				ret.Style = ret.Style & ~WS_CLIPCHILDREN;
				ret.ExStyle = ret.ExStyle | 0x02000000 /* WS_EX_COMPOSITED */;
				return ret;
			}
		}

		/// <summary>
		/// Runs on both show and hide; the array overlay is hidden each time, and the rest only
		/// runs once Init has supplied a table.
		/// </summary>
		private void InputConstantsSetup_VisibleChanged(object sender, EventArgs e)
		{
			if (Visible && _table != null)
			{
				pn_left_Resize(sender, e);
				// Split ratios are restored from the project so each visit shows the layout saved
				// by fp_SplitterMoved.
				fp.VerticalSplit = _table.Project.VerticalSplitterPercentagle;
				fp.HorizontalSplit = _table.Project.HorizontalSplitterPercentagle;
				Table_SelectionChanged(null, null);
			}
			stv_arrays.Hide();
		}

		private void VerticalScrollBar_Scroll(object sender, EventArgs e)
		{
			// The scrollbar value is truncated to an int before it becomes the chooser's scroll
			// offset.
			ml_chooser.ScrollUp = (int) pn_left.VerticalScrollBar.Value;
			ml_chooser.Refresh();
		}

		/// <summary>
		/// Computes how far the chooser content overflows its height. Example: EstimatedHeight 500
		/// and Height 200 give min 300, so a scrollbar at 350 is pulled back to 300; content that
		/// fits gives min 0.
		/// </summary>
		private void pn_left_Resize(object sender, EventArgs e)
		{
			try
			{
				GSE.Logger.LogDebug("GUI_OPERATION", "RESIZE: input constants");
				var min = ml_chooser.EstimatedHeight - ml_chooser.Height;
				if (min < 0) min = 0.0f;
				if (min < pn_left.VerticalScrollBar.Value)
				{
					pn_left.VerticalScrollBar.Value = min;
					ml_chooser.ScrollUp = min;
				}
				pn_left.VerticalScrollBar.PreferredMaximum = min;
				pn_left.VerticalScrollBar.ViewArea = ml_chooser.Height;
				pn_left.VerticalScrollBar.Refresh();
			}
			catch (Exception ex)
			{
				GSE.Logger.LogError("GUI_OPERATION", "Resize Error");
				GSE.Logger.LogException(ex);
				SumoMessageBox.Show("Resize error occured. Please send the log to support@vendor.example (logs are found at View->Directories->Logs)");
			}
		}

		/// <summary>
		/// Builds the grid for the selected table; it also runs from ForceRefreshTable and when the
		/// variable identifier setting changes.
		/// </summary>
		private void lb_partable_SelectedIndexChanged(object sender,EventArgs m)
		{
			if (lb_partable.SelectedIndex >= 0)
			{
				// Only with a unit selected on the board is the shown unit refreshed and the
				// preview widened to the unit width plus 20.
				if (pn.PlantView.Selected != null)
				{
					_elementinfoshown = pn.PlantView.Selected;
					bt_resettodefault.Show();
					pb_elemshow.Visible = true;
					pb_elemshow.Width = (int) (_elementinfoshown.Size.Width + 20);
					stv_parameters.Left = pb_elemshow.Right;
				}

				ParameterTable parameterTable = (lb_partable.SelectedItem as ParameterTableEntry).Table;

				string compName = _elementinfoshown.Shared.CompName;
				// The entry is created on the first visit to a component; its Name is overwritten
				// with the chosen table so Table_SelectionChanged can select it again later.
				if (!_selectedTableForClass.ContainsKey(compName))
					_selectedTableForClass[compName] = new StoredTableDate();

				_filling = true;
				_current = _selectedTableForClass[compName];
				_current.Name = parameterTable.Name;
				// Matrix tables turn each non-constant row into a column, and all those columns
				// must have the same nonzero ArrayLength. Example: lengths 4, 4 and 4 give
				// parameterRowCount 4; lengths 4 and 3 broadcast an error, clear the columns and
				// skip showing the matrix.
				if (parameterTable.Rule_Matrix)
				{
					stv_parameters.Hide();
					stv_arrays.Hide();
					bt_resettodefault.Hide();
					if (stv_matrix.Columns != null) stv_matrix.Columns.Clear();
					else stv_matrix.Columns = new List<IColumnDescriptor<MatrixRow>>();
					// The first column always shows the row index.
					stv_matrix.Columns.Add(IndexColumn.Instance);
					var rows = new List<MatrixRow>();
					int parameterRowCount = -1;
					bool wrong = false;
					foreach (Parameter row in parameterTable.Rows)
					{
						if (!row.Rule.Constant)
						{
							stv_matrix.Columns.Add(new MatrixColumn(TableViewParameter.FromParameter(row)));
							// A column without array data ends the build at once, with the same
							// error handling as a length mismatch.
							if (row.ArrayLength == 0 || row.ArrayValues == null)
							{
								TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.Initialization, LanguageSupport.Instance().Translate("@ERROR_INPUTSETUP_GUIMATRIX_INVALID", _elementinfoshown.Shared.CompName, parameterTable.Name), LanguageSupport.Instance().Translate("@ERROR_INPUTSETUP_GUIMATRIX_INVALID_SUGGESTION"), BasicErrorTypes.Error));
								stv_matrix.Columns.Clear();
								wrong = true;
								break;
							}
							else
							{
								if (parameterRowCount < 0)
									parameterRowCount = row.ArrayLength;
								else if (parameterRowCount != row.ArrayLength)
								{
									TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.Initialization, LanguageSupport.Instance().Translate("@ERROR_INPUTSETUP_GUIMATRIX_INVALID", _elementinfoshown.Shared.CompName, parameterTable.Name), LanguageSupport.Instance().Translate("@ERROR_INPUTSETUP_GUIMATRIX_INVALID_SUGGESTION"), BasicErrorTypes.Error));
									stv_matrix.Columns.Clear();
									wrong = true;
									break;
								}

							}

						}
					}

					// Rows carry only their Index; the values shown come from the parameters held
					// by the matrix columns.
					if (!wrong)
					{
						for (int i = 0; i <= parameterRowCount; i++)
						{
							MatrixRow mr = new MatrixRow();
							mr.Index = i;
							rows.Add(mr);
						}
						stv_matrix.DataSource = rows;
						stv_matrix.Show();
						stv_matrix.Focus();
					}
				}
				else
				{
					// Flat tables get one TableViewParameter per row, and the reset button is
					// shown for them.
					List<TableViewParameter> paramsl = new List<TableViewParameter>();


					stv_matrix.Hide();

					bt_resettodefault.Show();
					foreach (Parameter parameter in parameterTable.Rows)
					{
						 paramsl.Add(TableViewParameter.FromParameter(parameter));
					}

					stv_parameters.Show();
					stv_parameters.DataSource = paramsl;

					// Gives the freshly bound grid a current cell on its first row, so keyboard
					// input has a target.
					if (stv_parameters.DataGridView.Rows.Count > 0)
						stv_parameters.DataGridView.CurrentCell =
							stv_parameters.DataGridView.Rows[0].Cells[3];
                    stv_parameters.Focus();
                }
                _filling = false;
                Refresh();
            }
		}

		/// <summary>
		/// Central refresh of the table list, the preview and the tool buttons; it runs on board
		/// selection changes, on visibility changes and when ShowAdvancedParameters is set.
		/// </summary>
		private void Table_SelectionChanged(object sender, EventArgs m)
		{
			if (_table == null) return;

			// The drawing board is taken from GSE when ConnectBDBToPanel has not set one yet.
			if (pn == null)
				pn = GSE.DrawingBoard;

			// default values
			int column = 0;
			int row = 0;
			// With units selected but no primary selection, the first selected unit becomes the
			// one shown.
			if (pn.PlantView.Selected == null && pn.PlantView.SelectedUnits.Any())
				pn.PlantView.Selected = pn.PlantView.SelectedUnits.First();

			// clean old data
			lb_partable.Items.Clear();

			// hide all buttons
			foreach (Button tool in _tools)
				tool.Hide();

			// get shown element
			_elementinfoshown = pn.PlantView.Selected;
			if (_elementinfoshown != null && !_table.GetGlobalAttributeValue("Energy") && UnitPalette.Instance().IsPipeUnit(_elementinfoshown))
				_elementinfoshown = null;

			// update expansions so new parameters/array extensions get applied
			if (_table.IsPlantwide(_elementinfoshown))
			{
				GSE.UnitExpander.UpdatePlantwideParameters(_table);
			}
			else
			if (_elementinfoshown != null)
			{
				GSE.UnitExpander.UpdateUnitParameters(_table, _elementinfoshown);
			}
			else
			{
				pb_elemshow.Visible = false;
				stv_arrays.Visible = false;
				stv_parameters.Visible = false;
				stv_matrix.Visible = false;
				return;
			}

			// Without a stored entry the first table and cell (0, 0) are used.
			string selected = string.Empty;
			var compName = _elementinfoshown.Shared.CompName;
			if (_selectedTableForClass.ContainsKey(compName))
			{
				selected = _selectedTableForClass[compName].Name;
				row = _selectedTableForClass[compName].Row;
				column = _selectedTableForClass[compName].Column;
			}

			pb_elemshow.Visible = true;

			int index = 0;
			int selindex = 0;
			// fill table list
			foreach (ParameterTable table in _elementinfoshown.Parameters.Tables)
			{
				// selindex counts only the listed tables, so a remembered table that is filtered
				// out as advanced falls back to the first entry.
				if (ShowAdvancedParameters || !table.MarkedAdvanced)
				{
					lb_partable.Items.Add(new ParameterTableEntry(table));
					if (selected == table.Name) selindex = index;
					index++;
				}
			}
			
			if(lb_partable.Items.Count > 0)
			{
				// The list was cleared above, so this assignment raises SelectedIndexChanged,
				// which builds the grid before the remembered cell is applied below.
				lb_partable.SelectedIndex = selindex;
				
				var cellRow = row;
				var cellColumn = column;
				// Column 0 is never restored; bounds are checked against the rebuilt grid, so a
				// position remembered from a longer table is ignored.
				if(cellColumn > 0 && cellRow >= 0)
				{
					if(stv_parameters.Visible &&
					   cellRow < stv_parameters.DataGridView.Rows.Count && cellColumn < stv_parameters.Columns.Count)
					{
						stv_parameters.DataGridView.CurrentCell = stv_parameters.DataGridView.Rows[cellRow].Cells[cellColumn];
					}
					else if(stv_matrix.Visible && 
					   cellRow < stv_matrix.DataGridView.Rows.Count && cellColumn < stv_matrix.Columns.Count)
					{
						stv_matrix.DataGridView.CurrentCell = stv_matrix.DataGridView.Rows[cellRow].Cells[cellColumn];
					}
				}
			}
			else
			{
				stv_parameters.Hide();
				stv_arrays.Hide();
				stv_matrix.Hide();
			}

			// Function for showing tools:
			int maxToolsWidth = (int)_elementinfoshown.Size.Width;

			var textWidth = TextRenderer.MeasureText(pn.PlantView.Selected.VisibleName, GUIUtility.DefaultFont);
			if (textWidth.Width > maxToolsWidth) maxToolsWidth = textWidth.Width;


			textWidth = TextRenderer.MeasureText(bt_resettodefault.Text, GUIUtility.DefaultFont);
			if (textWidth.Width > maxToolsWidth) maxToolsWidth = textWidth.Width;

			int tidx = 0;
			for (int i = 0; i < _elementinfoshown.Shared.Tools.Count; i++)
				if (_elementinfoshown.Shared.Tools[i].IsToolActiveForPU(_elementinfoshown))
				{
					textWidth =
						TextRenderer.MeasureText(_elementinfoshown.Shared.Tools[i].Name, GUIUtility.DefaultFont);
					if (textWidth.Width > maxToolsWidth) maxToolsWidth = textWidth.Width;

					// Sending the reset button to the back makes it dock first, so it stays at the
					// very bottom below the tool buttons.
					if (_tools.Count <= tidx)
					{
						var b = new Button();
						b.Dock = DockStyle.Bottom;
						sc_table.Panel1.Controls.Add(b);
						_tools.Add(b);
						bt_resettodefault.SendToBack();
						b.Click += ToolButton_Click;
					}

					LanguageSupport.Instance().AddControl(_tools[tidx], LanguageSupport.ControlTextPC,
						_elementinfoshown.Shared.Tools[i].Name);
					// Tag holds the index into Shared.Tools, not the button index, because
					// inactive tools are skipped. Example: with tools 0 and 2 active, button 0
					// gets Tag 0 and button 1 gets Tag 2.
					_tools[tidx].Tag = i;
					_tools[tidx].Height = bt_resettodefault.Height;
					// Tools already present for the unit are drawn in the hover colour.
					_tools[tidx].BackColor = _elementinfoshown.Shared.Tools[i].IsToolPresentForPU(_elementinfoshown)
						? SumoSettings.CommonColors.Col_Hover
						: bt_resettodefault.BackColor;
					_tools[tidx].FlatStyle = bt_resettodefault.FlatStyle;
					_tools[tidx].Show();
					tidx++;
				}

			pb_elemshow.Refresh();

			sc_table.SplitterDistance = maxToolsWidth + 10;

			// hover focus helper:
			HoverFocusHelper.RestoreFocus();
		}

		/// <summary>
		/// Starts the unit-specific tool returned by the tool at the button's Tag index, then marks
		/// the button in the hover colour.
		/// </summary>
		private void ToolButton_Click(object sender, EventArgs e)
		{

			var pusToolIndex = (int)((Button)sender).Tag;
			System.Diagnostics.Process.Start(_elementinfoshown.Shared.Tools[pusToolIndex].GetPUSpecificTool(_elementinfoshown));


			var s = sender as Button;
			if (s != null)
				s.BackColor = SumoSettings.CommonColors.Col_Hover;
		}
        #endregion
        #region Construction
        /// <summary>
        /// Wires the four panes and registers permanent handlers for the grids; the parameter
        /// grid's columns are set later, in Init.
        /// </summary>
        public InputConstantsSetup()
		{
			InitializeComponent();

			fp.SetControls(pn_left,pn_right,pn_locals,pn_table);

			// Leaving the array overlay closes the expansion in the parameter grid.
			stv_arrays.LostFocus += Stv_arrays_LostFocus;
			lb_partable.IsBoldItem.RegisterPermanent(lb_partable_IsBoldItem);
			fp.SplitterMoved.RegisterPermanent(fp_SplitterMoved);

			lb_unused.BringToFront();
			ml_chooser.BringToFront();

            //zmena v scrollbaroch
            pn_left.VerticalScrollBar.ValueChanged.RegisterPermanent(VerticalScrollBar_Scroll);
			// The left pane's scrollbar scrolls the chooser through VerticalScrollBar_Scroll.
			pn_left.VerticalScrollBar.AttachedToControl = ml_chooser;
           


            ExpandedArray = null;
			// Only the parameter and matrix grids record the entered cell; cells in the array
			// overlay are not remembered.
			stv_parameters.DataGridView.CellEnter += DataGridView_CellEnter;

            stv_matrix.DataGridView.CellEnter += DataGridView_CellEnter;



            stv_parameters.UnitConverter = UnitConverter.MasterInstance;
			stv_parameters.ValueChanged.RegisterPermanent(stv_parameters_ValueChanged);
			stv_parameters.FormatChanged.RegisterPermanent(stv_parameters_FormatChanged);
			stv_parameters.ExpansionClicked.RegisterPermanent(stv_parameters_ExpansionClicked);
			stv_parameters.CellChanged.RegisterPermanent(stv_parameters_CellChanged);

			// Array overlay columns: index, default, value and unit, in that order.
			List<IColumnDescriptor<ArrayRow>> arrays = new List<IColumnDescriptor<ArrayRow>>();
			arrays.Add(ArrayIndexDescriptor.Instance);
			arrays.Add(ArrayDefaultDescriptor.Instance);
			arrays.Add(ArrayValueDescriptor.Instance);
			arrays.Add(ArrayUnitDescriptor.Instance);
			stv_arrays.Columns = arrays;

			stv_arrays.ParameterDescriptor = ArrayDescriptor.Instance;
			stv_arrays.UnitConverter = UnitConverter.MasterInstance;
			stv_arrays.ValueChanged.RegisterPermanent(stv_arrays_ValueChanged);

			stv_matrix.UnitConverter = UnitConverter.MasterInstance;
			stv_matrix.ParameterDescriptor = MatrixDescriptor.Instance;
			stv_matrix.CellChanged.RegisterPermanent(stv_matrix_CellChanged);


			HoverFocusHelper.RegisterControl(lb_partable);
			HoverFocusHelper.RegisterControl(stv_arrays.DataGridView);
			HoverFocusHelper.RegisterControl(stv_matrix.DataGridView);
			HoverFocusHelper.RegisterControl(stv_parameters.DataGridView);
		}

		private void Stv_arrays_LostFocus(object sender, EventArgs e)
		{
			stv_parameters.CloseExpansion();
		}

		private void DataGridView_CellEnter(object sender, DataGridViewCellEventArgs e)
		{
			if (_current != null && !_filling)
			{
				_current.Row = e.RowIndex;
				_current.Column = e.ColumnIndex;
			}
		}

		/// <summary>
		/// Must run before the panel shows data: Table_SelectionChanged returns while _table is
		/// null.
		/// </summary>
		public void Init(WorkingTable table, ProtoEngine engine)
		{
			_table = table;
			_engine = engine;

			LanguageSupport l = LanguageSupport.Instance();
			l.AddControl(lb_inputtableslist, LanguageSupport.ControlText, "@TR_INPUTSETUP_LABEL_TABLES_LIST");
			l.AddControl(lb_unused, LanguageSupport.ControlText, "@TR_INPUTSETUP_LABEL_UNUSED_PANEL");
			l.AddControl(bt_resettodefault, LanguageSupport.ControlText, "@TR_INPUTSETUP_BUTTON_RESETTODEFAULT");
			// The button text reflects the current ShowAdvancedParameters value.
			l.AddControl(bt_puparams, LanguageSupport.ControlText,
				ShowAdvancedParameters ? "@TR_INPUTSETUP_PARAMETERS_SHOWIMPORTANT" : "@TR_INPUTSETUP_PARAMETERS_SHOWALL");

			l.LanguageChanged.RegisterPermanent(Lang_LanguageChanged);

			List<IColumnDescriptor<TableViewParameter>> pt = new List<IColumnDescriptor<TableViewParameter>>();
			pt.Add(NameDescriptor.Instance);
			pt.Add(DefaultDescriptor.Instance);
			pt.Add(ValueDescriptor.Instance);
			pt.Add(UnitDescriptor.Instance);
			pt.Add(AOSTDescriptor.Instance);
			pt.Add(CommentDescriptor.Instance);
			stv_parameters.Columns = pt;
			stv_parameters.ParameterDescriptor = ParameterDescriptor.Instance;
			if (_table.Project != null)
			{
				fp.HorizontalSplit = _table.Project.HorizontalSplitterPercentagle;
				fp.VerticalSplit = _table.Project.VerticalSplitterPercentagle;
			}

			// A change of the variable identifier setting rebuilds the current grid.
			SumoSettings.GUISettings.VariableIdentifierChanged.RegisterPermanent(lb_partable_SelectedIndexChanged);

		}

		/// <summary>
		/// Drops each parameter's View in every unit of the table, then rebuilds the shown table so
		/// its text is produced again in the new language.
		/// </summary>
		private void Lang_LanguageChanged(object sender, EventArgs e)
		{
			foreach (var unit in _table.Units.Values)
			{
				foreach (var parameter in unit.Parameters.ParameterByKey.Values)
				{
					parameter.View = null;
				}
			}

			ForceRefreshTable();
		}

		/// <summary>
		/// Handles edits in the visibility column and the comment column; other columns are handled
		/// through ValueChanged.
		/// </summary>
		private void stv_parameters_CellChanged(object sender, EventArgsTableGeneralArgs<TableViewParameter> e)
		{
			if (e.Column == AOSTDescriptor.Instance)
			{
				Parameter p = e.Parameter.Tag;
				List<ICommand> updateCommands = new List<ICommand>();

				var newValue = e.Parameter.AOST;
				// Visibility is copied to every selected unit that has the same symbol and a
				// different value, all in one undo group. With no units selected, only the shown
				// parameter is changed.
				foreach (ProcUnit pu in pn.PlantView.SelectedUnits)
				{
					if (pu.Parameters.ParameterBySymbol.ContainsKey(p.Symbol) && pu.Parameters.ParameterBySymbol[p.Symbol].AvailableOnSimulateTab != newValue)
					{
						updateCommands.Add(
							new ChangeParameterAOSTCommand(null,
								pu,
								pu.Parameters.ParameterBySymbol[p.Symbol],
								newValue
							));
					}
				}

				if (!pn.PlantView.SelectedUnits.Any() && p.AvailableOnSimulateTab != newValue)
					updateCommands.Add(new ChangeParameterAOSTCommand(null, _elementinfoshown, p, newValue));

				// No undo group is opened when no parameter differs, so no empty undo step is
				// recorded.
				if (updateCommands.Count > 0)
				{
					UndoManager.Instance.BeginGroupCommandExecution(new GroupCommand());

					foreach (ICommand c in updateCommands)
					{
						UndoManager.Instance.Execute(c);
					}

					UndoManager.Instance.FinishGroupCommandExecution();
				}
			}

			// The comment goes to every selected unit that has the symbol, or to the shown
			// parameter when nothing is selected, all in one undo group.
			if (e.Column == CommentDescriptor.Instance)
			{
				if (e.Parameter != null && e.Parameter.Tag != null)
				{
					Parameter p = e.Parameter.Tag;
					if (p != null)
					{
						UndoManager.Instance.BeginGroupCommandExecution(new GroupCommand());
						List<ICommand> _appliedCommands = new List<ICommand>();


						if (pn.PlantView.SelectedUnits.Any())
						{
							foreach (var item in pn.PlantView.SelectedUnits)
							{
								if (item.Parameters.ParameterBySymbol.ContainsKey(p.Symbol))
								{
									var param = item.Parameters.ParameterBySymbol[p.Symbol];
									_appliedCommands
										.Add(new ChangeParameterCommentCommand(Project, param, e.Parameter.Comment, stv_parameters));
								}

							}
						}else
						{
							_appliedCommands
								.Add(new ChangeParameterCommentCommand(Project, p, e.Parameter.Comment, stv_parameters));
						}

						foreach (var item in _appliedCommands)
						{
							UndoManager.Instance.Execute(item);
						}

						UndoManager.Instance.FinishGroupCommandExecution();

						lb_partable.Refresh();
					}
				}

				pn.Refresh();
			}

		}

		/// <summary>
		/// The matrix row Index is 1-based, so element Index - 1 of the column's parameter values
		/// is passed to the command.
		/// </summary>
		private void stv_matrix_CellChanged(object sender, EventArgsTableGeneralArgs<MatrixRow> e)
		{
			var column = (MatrixColumn)e.Column;
			UndoManager.Instance.Execute(new SetMatrixElementValueCommand(Project, column.Parameter.Tag,
				column.Parameter.ArrayValues[e.Parameter.Index - 1], stv_matrix, e.Parameter.Index, _engine));
			
			// The column's view re-reads its values from the changed parameter before the grid
			// redraws.
			column.Parameter.UpdateArrayValues(column.Parameter.Tag);
			stv_matrix.RefreshData();
		}

		/// <summary>
		/// Applies an overlay edit to element Index - 1 of the parameter with the owner's symbol in
		/// each selected unit. The element is written only where the array is long enough: Index 3
		/// needs at least 3 values. Units are expanded first so newly added elements exist.
		/// </summary>
		private void stv_arrays_ValueChanged(object sender, EventArgsTableParameterArgs<ArrayRow> e)
		{
			if (ExpandedArray != null)
			{
				List<ICommand> _appliedCommands = new List<ICommand>();
				foreach (ProcUnit pu in GSE.DrawingBoard.PlantView.SelectedUnits)
				{
					GSE.UnitExpander.UpdateUnitParameters(_table, pu);
					if (pu.Parameters.ParameterBySymbol.ContainsKey(e.Parameter.Owner.Symbol))
					{
						var param = pu.Parameters.ParameterBySymbol[e.Parameter.Owner.Symbol];
						if (param.ArrayValues.Count >= e.Parameter.Index)
						{
							_appliedCommands
								.Add(new SetArrayElementValueCommand(Project,
									param,
									e.Parameter.Index - 1,
									e.Parameter.Value,
									stv_parameters,
									this,
									_engine,
									e.Parameter));
						}
					}
				}

				if (_appliedCommands.Count > 0)
				{
					UndoManager.Instance.BeginGroupCommandExecution(new GroupCommand());

					foreach (ICommand cmd in _appliedCommands)
					{
						UndoManager.Instance.Execute(cmd);
					}

					UndoManager.Instance.FinishGroupCommandExecution();
				}

				// The owner's view re-reads its array values so the collapsed row in
				// stv_parameters shows them.
				if (e.Parameter.Owner.View != null)
				{
					e.Parameter.Owner.View.UpdateArrayValues(e.Parameter.Owner);
					stv_parameters.RefreshData();
				}
			}
		}

		/// <summary>
		/// Fills the overlay with one 1-based row per array element, then places it below the
		/// expanded row. Example: pn_table height 300 and ExpansionY 120 leave 180; a header of 25
		/// plus five rows of 22 needs 135, so the height is 135.
		/// </summary>
		public void ExpandArray(Parameter p, TableViewParameter tv)
		{
			ExpandedArray = p;

			List<ArrayRow> rows = new List<ArrayRow>();

			for (int i = 0; i < p.ArrayLength; i++)
			{
                ArrayRow row = new ArrayRow();
                row.Index = i + 1;
                row.Owner = p;
                row.Name = tv.Name;
                row.InCodeUnit = p.Unit;
                row.CurrentUnit = "!!SystemDefault!!";
                row.Default = p.GetDefaultValueForArrayElementIndex(i).ToDouble();
                row.Decimals = tv.Decimals;
                row.Value = tv.ArrayValues[i];

                rows.Add(row);
            }

			stv_arrays.DataSource = rows;

			// set the bounds of the expander
			int tabspace = 20; // spacing of the tab list
			int openedyposition = stv_parameters.ExpansionY;
			stv_arrays.Width = stv_parameters.Width - tabspace - 20;
			stv_arrays.Left = tabspace;
			int maxheight = stv_arrays.DataGridView.ColumnHeadersHeight +
							stv_arrays.DataGridView.Rows.Cast<DataGridViewRow>().Sum(r => r.Height);
			int openHeight = pn_table.Height - openedyposition;

			stv_arrays.Height = Math.Min(openHeight, maxheight);
			stv_arrays.Top = openedyposition;

			stv_arrays.Show();
			stv_arrays.Focus();

			// The overlay is narrowed when its columns need less than the space given.
			int calculatedWidth = stv_arrays.CalculatedWidth;
			if (calculatedWidth < stv_arrays.Width) stv_arrays.Width = calculatedWidth;

		}

		/// <summary>
		/// Only parameters with dimensions open the overlay; closing it clears ExpandedArray so
		/// later overlay edits are ignored.
		/// </summary>
		private void stv_parameters_ExpansionClicked(object sender, EventArgsExpansionClicked<TableViewParameter> e)
		{
			if (e.Open)
			{
				if (e.Parameter != null && e.Parameter.Tag != null)
				{
					Parameter p = e.Parameter.Tag;

					if (p != null && p.Rule.Dimensions.Count > 0)
					{
						ExpandArray(p, p.View);
					}
				}


	
			}
			else
			{
				ExpandedArray = null;
				stv_arrays.Hide();
			}
		}

		/// <summary>
		/// The new value is set on each selected unit that has the symbol, after expanding that
		/// unit, or on the shown parameter when nothing is selected, as one undo group; the list
		/// repaint updates the bold state.
		/// </summary>
		private void stv_parameters_ValueChanged(object sender, EventArgsTableParameterArgs<TableViewParameter> e)
		{
			if (e.Parameter != null && e.Parameter.Tag != null)
			{
				Parameter p = e.Parameter.Tag;


				if (p != null)
				{
					UndoManager.Instance.BeginGroupCommandExecution(new GroupCommand());

					List<ICommand> _appliedCommands = new List<ICommand>();
					
					if (pn.PlantView.SelectedUnits.Any())
					{
						foreach (var item in pn.PlantView.SelectedUnits)
						{
							GSE.UnitExpander.UpdateUnitParameters(_table, item);
							if (item.Parameters.ParameterBySymbol.ContainsKey(p.Symbol))
							{
								var param = item.Parameters.ParameterBySymbol[p.Symbol];
								_appliedCommands
									.Add(new ChangeSetParameterValueCommand(Project, param, e.Parameter.Value, stv_parameters, _engine));
							}

						}
					}else
					{
						_appliedCommands
							.Add(new ChangeSetParameterValueCommand(Project, p, e.Parameter.Value, stv_parameters, _engine));
					}

					foreach (var item in _appliedCommands)
					{
						UndoManager.Instance.Execute(item);
					}

					UndoManager.Instance.FinishGroupCommandExecution();

					lb_partable.Refresh();
				}
			}

			pn.Refresh();
		}

		/// <summary>
		/// Decimals are copied directly to each selected unit's parameter and to the shown
		/// parameter and its view, so this change is not recorded in the undo history.
		/// </summary>
		private void stv_parameters_FormatChanged(object sender, EventArgsFormatChanged<TableViewParameter> e)
		{
			foreach (ProcUnit pu in pn.PlantView.SelectedUnits)
			{
				// update the parameter format for each PU
				if (pu.Parameters.ParameterBySymbol.ContainsKey(e.Parameter.Symbol))
					pu.Parameters.ParameterBySymbol[e.Parameter.Symbol].Decimals = e.Format.Decimals;
			}
			// update the displayed values
			e.Parameter.Tag.Decimals = e.Parameter.Decimals = e.Format.Decimals;
		}

		/// <summary>
		/// pn is kept once set, so a different board passed later is not used; the Contains check
		/// stops the handler from being registered twice.
		/// </summary>
		public void ConnectBDBToPanel(BasicDrawingBoard drawingBoard)
		{
			if (drawingBoard == null) return;

			if (pn == null)
				pn = drawingBoard;

			if (pn_right.Contains(pn)) return;

			pn.AllowBasicUnitSelect = true;
			pn.WarnEmptyPorts = false;
			pn.AllowMoveElements = true;
			pn.AllowPopupPanels = false;
			pn.AllowRectangleUnitSelect = true;
			pn.EnablePlantModifiers(false);
			pn.SetScrollBars(pn_right.HorizontalScrollBar, pn_right.VerticalScrollBar);
			pn_right.Controls.Add(pn);

			pn.PlantView.SelectionChanged.RegisterPermanent(Table_SelectionChanged);

			pn.BringToFront();

			if(stv_parameters.Visible)stv_parameters.Focus();
			else if (stv_matrix.Visible) stv_matrix.Focus();
			else pn.Focus();
		}

		/// <summary>
		/// Reverses ConnectBDBToPanel and returns at once when the board is not hosted here.
		/// </summary>
		public void DisconnectBDBFromPanel()
		{
			if (!pn_right.Contains(pn)) return;

			pn.PlantView.SelectionChanged.Unregister(Table_SelectionChanged);

			pn_right.Controls.Remove(pn);
		}

		/// <summary>
		/// Draws the shown unit centred in its own width plus 10, pushed down by two font heights;
		/// units that are not working are drawn with the error mark.
		/// </summary>
		private void pb_elemshow_Paint(object sender, PaintEventArgs e)
		{
			if (_elementinfoshown != null)
			{
				e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;

				ProcUnit.PUPaintOptions o = ProcUnit.PUPaintOptions.ShowName | ProcUnit.PUPaintOptions.Envless | ProcUnit.PUPaintOptions.ShowMarks;
				if (!_elementinfoshown.IsWorking()) o |= ProcUnit.PUPaintOptions.Errorous;

				_elementinfoshown.PaintRec(e.Graphics, _elementinfoshown.Size.Width / 2f + 10, _elementinfoshown.Size.Height / 2f + 2 * Constants.DPI.DefaultFontHeight, _elementinfoshown.Size.Width, _elementinfoshown.Size.Height, 1, o);
			}
		}

		/// <summary>
		/// A table is drawn bold when any parameter differs from its default; array parameters are
		/// compared element by element.
		/// </summary>
		private void lb_partable_IsBoldItem(object sender, BoldItemEventArgs e)
		{
			if (_elementinfoshown == null) return;

			ParameterTable pt = (lb_partable.Items[e.Index] as ParameterTableEntry).Table;

			foreach (Parameter p in pt.Table.Values)
			{
				if (p.Rule.Dimensions.Count > 0)
				{
					int i = 0;
					foreach (String val in p.ArrayValues)
					{
						if (val != p.GetDefaultValueForArrayElementIndex(i))
						{
							e.Bold = true;
							return;
						}
						i++;
					}
				}
				else
				{
					if (p.DefaultValue != p.Value)
					{
						e.Bold = true;
						return;
					}
				}
			}
		}


        #endregion
        #region Panel Functions
        protected override void OnTabPanelEntered()
		{}

		protected override void OnTabPanelLeft()
		{}

		/// <summary>
		/// Marshals onto the UI thread when called from another thread; as a new member it is
		/// reached only through this type.
		/// </summary>
		public new void ClearControl()
		{
			if (InvokeRequired)
			{
				Invoke(new MethodInvoker(() => doClearControl()));
				return;
			}

			doClearControl();
		}

		private void doClearControl()
		{
			lb_partable.Items.Clear();
			pb_elemshow.Visible = false;
			stv_parameters.Hide();
			stv_matrix.Hide();
			stv_arrays.Hide();
		}

		public void ObjectXML(IStringBuilder sbuilder, string tab)
		{}

		public void FromXML(XmlNode node)
		{}

		/// <summary>
		/// Resets whichever grids are visible inside one undo group, with layout suspended during
		/// the reset.
		/// </summary>
		private void bt_resettodefault_Click(object sender, EventArgs e)
		{
			SuspendLayout();

			UndoManager.Instance.BeginGroupCommandExecution(new GroupCommand());

			if (stv_parameters.Visible)
				stv_parameters.Reset();

			if (stv_matrix.Visible)
				stv_matrix.Reset();

			UndoManager.Instance.FinishGroupCommandExecution();
			ResumeLayout();
		}

		/// <summary>
		/// Rebuilds the current grid and repaints the list, but only while a unit is shown.
		/// </summary>
		public void ForceRefreshTable()
		{
			if (_elementinfoshown != null)
			{
				lb_partable_SelectedIndexChanged(this, EventArgs.Empty);
				lb_partable.Refresh();
			}
		}

		/// <summary>
		/// The label names the mode that the next click will switch to.
		/// </summary>
		private void bt_puparams_Click(object sender, EventArgs e)
		{
			ShowAdvancedParameters = !ShowAdvancedParameters;
			LanguageSupport.Instance().AddControl(bt_puparams, LanguageSupport.ControlText,
				ShowAdvancedParameters ? "@TR_MODELSETUP_PARAMETERS_SHOWIMPORTANT" : "@TR_MODELSETUP_PARAMETERS_SHOWALL");
		}

		/// <summary>
		/// Split ratios are saved to the project so VisibleChanged and Init can restore them.
		/// </summary>
		private void fp_SplitterMoved(object sender, EventArgs e)
		{
			_table.Project.VerticalSplitterPercentagle = fp.VerticalSplit;
			_table.Project.HorizontalSplitterPercentagle = fp.HorizontalSplit;
		}


		/// <summary>
		/// List item height is 16 pixels scaled by the current DPI factor.
		/// </summary>
		public void DPIChanged(object sender, DPIChangedEventArgs e)
		{
			lb_partable.ItemHeight = (int) (16*Constants.DPI.DPIScale);
		}

		public void engine_IsRunningChanged(object sender, EventArgs e)
		{
			stv_parameters.RefreshData();
		}

		/// <summary>
		/// Returns true only when Escape closed an open array overlay, which tells the caller the
		/// key was handled.
		/// </summary>
		public bool KeyPressed(Keys c)
		{
			if (c==Keys.Escape && stv_arrays.Visible)
			{
				stv_parameters.CloseExpansion();
				return true;
			}
			return false;
		}

		#endregion

		#region Component Designer generated code

		/// <summary>
		/// Disposes designer components, then the base control.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer layout; the constructor then passes the four panes to fp.SetControls.
		/// </summary>
		private void InitializeComponent()
		{
			this.pn_left = new Sumo.GUI.Basic.Panels.DyPanel();
			this.ml_chooser = new Sumo.GUI.Basic.CategoryViewers.ModelLibraryViewer();
			this.lb_unused = new System.Windows.Forms.Label();
			this.pn_right = new Sumo.GUI.Basic.Panels.DyPanel();
			this.pn_locals = new Sumo.GUI.Basic.Panels.DyPanel();
			this.bt_puparams = new System.Windows.Forms.Button();
			this.lb_partable = new Sumo.GUI.Basic.CategoryViewers.DyListBox();
			this.lb_inputtableslist = new System.Windows.Forms.Label();
			this.pn_table = new Sumo.GUI.Basic.Panels.DyPanel();
			this.sc_table = new System.Windows.Forms.SplitContainer();
			this.pb_elemshow = new System.Windows.Forms.PictureBox();
			this.bt_resettodefault = new System.Windows.Forms.Button();
			this.stv_matrix = new Sumo.GUI.Basic.TableViews.SumoFinalMatrixTable();
			this.stv_arrays = new Sumo.GUI.Basic.TableViews.SumoFinalArrayTable();
			this.stv_parameters = new Sumo.GUI.Basic.TableViews.SumoFinalTableView();
			this.fp = new Sumo.GUI.Basic.Panels.FourPanelControl();
			this.pn_left.SuspendLayout();
			this.pn_locals.SuspendLayout();
			this.pn_table.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.sc_table)).BeginInit();
			this.sc_table.Panel1.SuspendLayout();
			this.sc_table.Panel2.SuspendLayout();
			this.sc_table.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pb_elemshow)).BeginInit();
			this.fp.SuspendLayout();
			this.SuspendLayout();
			// 
			// pn_left
			// 
			this.pn_left.AutoVertical = false;
			this.pn_left.BackColor = System.Drawing.Color.White;
			this.pn_left.Controls.Add(this.ml_chooser);
			this.pn_left.Controls.Add(this.lb_unused);
			this.pn_left.ITCPage_Color = System.Drawing.Color.White;
			this.pn_left.Location = new System.Drawing.Point(10, 10);
			this.pn_left.Margin = new System.Windows.Forms.Padding(4);
			this.pn_left.Name = "pn_left";
			this.pn_left.ShowScrollbars = false;
			this.pn_left.Size = new System.Drawing.Size(451, 231);
			this.pn_left.TabIndex = 0;
			this.pn_left.Resize += new System.EventHandler(this.pn_left_Resize);
			// 
			// ml_chooser
			// 
			this.ml_chooser.BackColor = System.Drawing.Color.White;
			this.ml_chooser.CategorySpace = 24F;
			this.ml_chooser.Dock = System.Windows.Forms.DockStyle.Fill;
			this.ml_chooser.ItemHeight = 20F;
			this.ml_chooser.LanguageComponent = "MODELSETUP";
			this.ml_chooser.Location = new System.Drawing.Point(0, 21);
			this.ml_chooser.Margin = new System.Windows.Forms.Padding(5);
			this.ml_chooser.Name = "ml_chooser";
			this.ml_chooser.ScrollUp = 0F;
			this.ml_chooser.Selected = null;
			this.ml_chooser.ShowModelOpen = false;
			this.ml_chooser.Size = new System.Drawing.Size(451, 210);
			this.ml_chooser.TabIndex = 4;
			this.ml_chooser.Visible = false;
			// 
			// lb_unused
			// 
			this.lb_unused.AutoSize = true;
			this.lb_unused.BackColor = System.Drawing.Color.White;
			this.lb_unused.Dock = System.Windows.Forms.DockStyle.Top;
			this.lb_unused.Font = new System.Drawing.Font("Calibri", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
			this.lb_unused.ForeColor = System.Drawing.Color.Navy;
			this.lb_unused.Location = new System.Drawing.Point(0, 0);
			this.lb_unused.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			this.lb_unused.Name = "lb_unused";
			this.lb_unused.Size = new System.Drawing.Size(61, 21);
			this.lb_unused.TabIndex = 3;
			this.lb_unused.Text = "unused";
			// 
			// pn_right
			// 
			this.pn_right.AutoVertical = false;
			this.pn_right.BackColor = System.Drawing.Color.White;
			this.pn_right.ITCPage_Color = System.Drawing.Color.White;
			this.pn_right.Location = new System.Drawing.Point(471, 10);
			this.pn_right.Margin = new System.Windows.Forms.Padding(4);
			this.pn_right.Name = "pn_right";
			this.pn_right.ShowScrollbars = true;
			this.pn_right.Size = new System.Drawing.Size(452, 231);
			this.pn_right.TabIndex = 0;
			// 
			// pn_locals
			// 
			this.pn_locals.AutoVertical = false;
			this.pn_locals.BackColor = System.Drawing.Color.White;
			this.pn_locals.Controls.Add(this.lb_partable);
			this.pn_locals.Controls.Add(this.lb_inputtableslist);
			this.pn_locals.Controls.Add(this.bt_puparams);
			this.pn_locals.ITCPage_Color = System.Drawing.Color.White;
			this.pn_locals.Location = new System.Drawing.Point(10, 251);
			this.pn_locals.Margin = new System.Windows.Forms.Padding(4);
			this.pn_locals.Name = "pn_locals";
			this.pn_locals.ShowScrollbars = false;
			this.pn_locals.Size = new System.Drawing.Size(451, 231);
			this.pn_locals.TabIndex = 0;
			// 
			// bt_puparams
			// 
			this.bt_puparams.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.bt_puparams.Location = new System.Drawing.Point(0, 203);
			this.bt_puparams.Margin = new System.Windows.Forms.Padding(4);
			this.bt_puparams.Name = "bt_puparams";
			this.bt_puparams.Size = new System.Drawing.Size(451, 28);
			this.bt_puparams.TabIndex = 7;
			this.bt_puparams.Text = "advanced";
			this.bt_puparams.UseVisualStyleBackColor = true;
			this.bt_puparams.Click += new System.EventHandler(this.bt_puparams_Click);
			// 
			// lb_partable
			// 
			this.lb_partable.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.lb_partable.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lb_partable.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.lb_partable.FormattingEnabled = true;
			this.lb_partable.Location = new System.Drawing.Point(0, 21);
			this.lb_partable.Margin = new System.Windows.Forms.Padding(4);
			this.lb_partable.Name = "lb_partable";
			this.lb_partable.Size = new System.Drawing.Size(451, 210);
			this.lb_partable.TabIndex = 2;
			this.lb_partable.SelectedIndexChanged += new System.EventHandler(this.lb_partable_SelectedIndexChanged);
			// 
			// lb_inputtableslist
			// 
			this.lb_inputtableslist.AutoSize = true;
			this.lb_inputtableslist.BackColor = System.Drawing.Color.White;
			this.lb_inputtableslist.Dock = System.Windows.Forms.DockStyle.Top;
			this.lb_inputtableslist.Font = new System.Drawing.Font("Calibri", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
			this.lb_inputtableslist.ForeColor = System.Drawing.Color.Navy;
			this.lb_inputtableslist.Location = new System.Drawing.Point(0, 0);
			this.lb_inputtableslist.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			this.lb_inputtableslist.Name = "lb_inputtableslist";
			this.lb_inputtableslist.Size = new System.Drawing.Size(93, 21);
			this.lb_inputtableslist.TabIndex = 4;
			this.lb_inputtableslist.Text = "input tables";
			// 
			// pn_table
			// 
			this.pn_table.AutoVertical = false;
			this.pn_table.BackColor = System.Drawing.Color.White;
			this.pn_table.Controls.Add(this.sc_table);
			this.pn_table.ITCPage_Color = System.Drawing.Color.White;
			this.pn_table.Location = new System.Drawing.Point(471, 251);
			this.pn_table.Margin = new System.Windows.Forms.Padding(4);
			this.pn_table.Name = "pn_table";
			this.pn_table.ShowScrollbars = false;
			this.pn_table.Size = new System.Drawing.Size(452, 231);
			this.pn_table.TabIndex = 0;
			// 
			// sc_table
			// 
			this.sc_table.Dock = System.Windows.Forms.DockStyle.Fill;
			this.sc_table.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
			this.sc_table.IsSplitterFixed = true;
			this.sc_table.Location = new System.Drawing.Point(0, 0);
			this.sc_table.Margin = new System.Windows.Forms.Padding(4);
			this.sc_table.Name = "sc_table";
			// 
			// sc_table.Panel1
			// 
			this.sc_table.Panel1.Controls.Add(this.pb_elemshow);
			this.sc_table.Panel1.Controls.Add(this.bt_resettodefault);
			// 
			// sc_table.Panel2
			// 
			this.sc_table.Panel2.Controls.Add(this.stv_matrix);
			this.sc_table.Panel2.Controls.Add(this.stv_arrays);
			this.sc_table.Panel2.Controls.Add(this.stv_parameters);
			this.sc_table.Size = new System.Drawing.Size(452, 231);
			this.sc_table.SplitterDistance = 176;
			this.sc_table.SplitterWidth = 5;
			this.sc_table.TabIndex = 2;
			// 
			// pb_elemshow
			// 
			this.pb_elemshow.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pb_elemshow.Location = new System.Drawing.Point(0, 0);
			this.pb_elemshow.Margin = new System.Windows.Forms.Padding(4);
			this.pb_elemshow.Name = "pb_elemshow";
			this.pb_elemshow.Size = new System.Drawing.Size(176, 203);
			this.pb_elemshow.TabIndex = 1;
			this.pb_elemshow.TabStop = false;
			this.pb_elemshow.Paint += new System.Windows.Forms.PaintEventHandler(this.pb_elemshow_Paint);
			// 
			// bt_resettodefault
			// 
			this.bt_resettodefault.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.bt_resettodefault.Location = new System.Drawing.Point(0, 203);
			this.bt_resettodefault.Margin = new System.Windows.Forms.Padding(4);
			this.bt_resettodefault.Name = "bt_resettodefault";
			this.bt_resettodefault.Size = new System.Drawing.Size(176, 28);
			this.bt_resettodefault.TabIndex = 2;
			this.bt_resettodefault.Text = "reset to default";
			this.bt_resettodefault.UseVisualStyleBackColor = true;
			this.bt_resettodefault.Click += new System.EventHandler(this.bt_resettodefault_Click);
			// 
			// stv_matrix
			// 
			this.stv_matrix.AllowRemoveColumns = false;
			this.stv_matrix.AllowRemoveRows = false;
			this.stv_matrix.Columns = null;
			this.stv_matrix.DataSource = null;
			this.stv_matrix.Dock = System.Windows.Forms.DockStyle.Fill;
			this.stv_matrix.DragRows = false;
			this.stv_matrix.FormatExponentialMaxLimit = 1000000D;
			this.stv_matrix.FormatExponentialMinLimit = 9.99999974737875E-06D;
			this.stv_matrix.Location = new System.Drawing.Point(0, 0);
			this.stv_matrix.Margin = new System.Windows.Forms.Padding(5);
			this.stv_matrix.Name = "stv_matrix";
			this.stv_matrix.ParameterDescriptor = null;
			this.stv_matrix.Size = new System.Drawing.Size(271, 231);
			this.stv_matrix.TabIndex = 1;
			this.stv_matrix.UnitConverter = null;
			// 
			// stv_arrays
			// 
			this.stv_arrays.AllowRemoveColumns = false;
			this.stv_arrays.AllowRemoveRows = false;
			this.stv_arrays.Columns = null;
			this.stv_arrays.DataSource = null;
			this.stv_arrays.DragRows = false;
			this.stv_arrays.FormatExponentialMaxLimit = 1000000D;
			this.stv_arrays.FormatExponentialMinLimit = 9.99999974737875E-06D;
			this.stv_arrays.Location = new System.Drawing.Point(0, 0);
			this.stv_arrays.Margin = new System.Windows.Forms.Padding(5);
			this.stv_arrays.Name = "stv_arrays";
			this.stv_arrays.ParameterDescriptor = null;
			this.stv_arrays.Size = new System.Drawing.Size(251, 170);
			this.stv_arrays.TabIndex = 3;
			this.stv_arrays.UnitConverter = null;
			// 
			// stv_parameters
			// 
			this.stv_parameters.AllowRemoveColumns = false;
			this.stv_parameters.AllowRemoveRows = false;
			this.stv_parameters.Columns = null;
			this.stv_parameters.DataSource = null;
			this.stv_parameters.Dock = System.Windows.Forms.DockStyle.Fill;
			this.stv_parameters.DragRows = false;
			this.stv_parameters.FormatExponentialMaxLimit = 1000000D;
			this.stv_parameters.FormatExponentialMinLimit = 9.99999974737875E-06D;
			this.stv_parameters.Location = new System.Drawing.Point(0, 0);
			this.stv_parameters.Margin = new System.Windows.Forms.Padding(5);
			this.stv_parameters.Name = "stv_parameters";
			this.stv_parameters.ParameterDescriptor = null;
			this.stv_parameters.Size = new System.Drawing.Size(271, 231);
			this.stv_parameters.TabIndex = 0;
			this.stv_parameters.UnitConverter = null;
			// 
			// fp
			// 
			this.fp.BackColor = System.Drawing.Color.White;
			this.fp.Controls.Add(this.pn_locals);
			this.fp.Controls.Add(this.pn_table);
			this.fp.Controls.Add(this.pn_left);
			this.fp.Controls.Add(this.pn_right);
			this.fp.Dock = System.Windows.Forms.DockStyle.Fill;
			this.fp.HorizontalSplit = 0.5F;
			this.fp.Location = new System.Drawing.Point(0, 0);
			this.fp.Margin = new System.Windows.Forms.Padding(4);
			this.fp.MinSize = 50;
			this.fp.Name = "fp";
			this.fp.Size = new System.Drawing.Size(933, 492);
			this.fp.TabIndex = 4;
			this.fp.VerticalSplit = 0.5F;
			// 
			// InputConstantsSetup
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.fp);
			this.Margin = new System.Windows.Forms.Padding(4);
			this.Name = "InputConstantsSetup";
			this.Size = new System.Drawing.Size(933, 492);
			this.VisibleChanged += new System.EventHandler(this.InputConstantsSetup_VisibleChanged);
			this.pn_left.ResumeLayout(false);
			this.pn_left.PerformLayout();
			this.pn_locals.ResumeLayout(false);
			this.pn_locals.PerformLayout();
			this.pn_table.ResumeLayout(false);
			this.sc_table.Panel1.ResumeLayout(false);
			this.sc_table.Panel2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.sc_table)).EndInit();
			this.sc_table.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.pb_elemshow)).EndInit();
			this.fp.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		#endregion
	}
}
