/*
 * Shows a list of items of type P in a DataGridView whose columns come from column descriptors.
 * The descriptors read, format and write each item's values through a unit converter and a per-row
 * formatter. Setting DataSource or Columns rebuilds the grid through Reconstruct, which maps
 * descriptors to grid columns in both directions and stores each item's list index in a hidden
 * first column; later edits find their item through that index. A WeakLock marks programmatic
 * filling, so cell writes made by the table are not passed back into the descriptors. Grid events
 * become the table's own events, and overlay controls (per-item expansion buttons and a hover
 * decimals control) are positioned over grid cells.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using AlriBex.Support;
using Sumo.GUI.Basic.DecimalControls;
using Sumo.GUI.Basic.TableViews.Interfaces;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.Logging;
using SumoGUITools.Support;
using System.Globalization;
using System.Text;
using Constants = Sumo.Support.DataManipulation.Constants;


namespace Sumo.GUI.Basic.TableViews
{
	/// <summary>
	/// Descriptor i is shown in grid column i + 1 because column 0 is the hidden index column;
	/// handlers subtract 1 for that reason.
	/// </summary>
	internal class SumoTableView<P> : UserControl, ISumoTableView<P>
	{
		#region Events

		/// <summary>
		/// Raised with the item and the requested open state; bt_extend_Click reads args.Open back
		/// after the call, so a handler can change the outcome.
		/// </summary>
		public Event<EventArgsExpansionClicked<P>> ExpansionClicked { get; private set; } = new Event<EventArgsExpansionClicked<P>>(true);
		public Event<EventArgsTableParameterArgs<P>> ValueChanged { get; private set; } = new Event<EventArgsTableParameterArgs<P>>(true);
		public Event<EventArgsFormatChanged<P>> FormatChanged { get; private set; } = new Event<EventArgsFormatChanged<P>>(true);
		public Event<EventArgsTableParameterArgs<P>> UnitChanged { get; private set; } = new Event<EventArgsTableParameterArgs<P>>(true);
		public Event<EventArgsTableGeneralArgs<P>> CellChanged { get; private set; } = new Event<EventArgsTableGeneralArgs<P>>(true);
		public Event<DataGridViewColumnEventArgs> ColumnsReordered { get; private set; } = new Event<DataGridViewColumnEventArgs>(true);
		public Event<EventArgsTableParameterArgs<P>> RowDeleted { get; private set; } = new Event<EventArgsTableParameterArgs<P>>(true);

		#endregion
		#region Fields

		private List<P> _datasource;
		private List<IColumnDescriptor<P>> _columns;
		/// <summary>
		/// One formatter per item, indexed by the item's position in _datasource (the hidden
		/// index), recreated on every Reconstruct.
		/// </summary>
		private IFormatter[] _formatters;
		private bool _expansionopen;
		private IColumnDescriptor<P> _selectedcolumn;
		private IUnitConverter _unitconverter;
		/// <summary>
		/// Passed as the item in the ExpansionClicked event raised by CloseExpansion, where no real
		/// item applies.
		/// </summary>
		private P _null;
		private DecimalFormatter _defaultFormatter = new DecimalFormatter();
		private Font _boldfont;
		/// <summary>
		/// The expansion button that is currently open, or null once CloseExpansion has run.
		/// </summary>
		protected Button bt_extend;
		/// <summary>
		/// Held while the table writes into the grid itself; handlers check IsLocked to ignore the
		/// events those writes raise.
		/// </summary>
		private WeakLock _filling = new WeakLock();
		/// <summary>
		/// Grid row the decimals control was last placed over, used by the MoreDecimals and
		/// LessDecimals handlers; -1 until the first hover.
		/// </summary>
		private int _dc_decimalsrow = -1;
		/// <summary>
		/// Grid row of the last mouse press; used by dragging and by the context menu actions.
		/// </summary>
		private int _dragRowIndex = -1;
		private DragState _dragState = DragState.None;
		/// <summary>
		/// The descriptor-to-grid-column map and the one below it are filled together in
		/// Reconstruct and cleared together, so they stay inverse to each other.
		/// </summary>
		private Dictionary<IColumnDescriptor<P>, DataGridViewColumn> _columnassigment = new Dictionary<IColumnDescriptor<P>, DataGridViewColumn>();
		private Dictionary<DataGridViewColumn, IColumnDescriptor<P>> _gridcassigment = new Dictionary<DataGridViewColumn, IColumnDescriptor<P>>();
		/// <summary>
		/// Expansion buttons keyed both ways; lookups depend on the equality of P.
		/// </summary>
		private Dictionary<Button, P> _expansions = new Dictionary<Button, P>();
		private Dictionary<P, Button> _expansionp = new Dictionary<P, Button>();
		/// <summary>
		/// Result of the last BeginInvoke made by RefreshData from a non-UI thread.
		/// </summary>
		private IAsyncResult _asyncRes;

		private IContainer components;
		protected DoubleBufferedDGV dgv;
		private ContextMenuStrip cm;
		private ToolStripMenuItem mi_delete;
		private DecimalControl dc_decimals;
		private ToolStripMenuItem mi_copy;
		private ToolStripMenuItem mi_copy2;

		#endregion
		#region ctor

		public SumoTableView(P nullvalue)
		{
			InitializeComponent();
			// Permanent registrations on the child decimals control, which lives exactly as long
			// as this control.
			dc_decimals.MoreDecimals.RegisterPermanent(dc_decimals_MoreDecimals);
			dc_decimals.LessDecimals.RegisterPermanent(dc_decimals_LessDecimals);
			// Bold variant of the control font at construction time, assigned to cells whose
			// descriptor reports them as highlighted.
			_boldfont = new Font(Font, FontStyle.Bold);
			dgv.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
			// A language switch refills every row, so texts produced by the descriptors are
			// generated again.
			LanguageSupport.Instance().LanguageChanged.RegisterPermanent(SumoTableView_LanguageChanged);
			_null = nullvalue;
			DragRows = false;
			// The delete menu item text is translated through LanguageSupport; the copy items get
			// their text from the descriptor when the menu opens.
			LanguageSupport.Instance().AddControl(mi_delete, LanguageSupport.MenuItemText, "@TR_MODELSETUP_BUTTON_REMOVEROW");
		}
		#endregion
		#region Event Handlers
		private void SumoTableView_LanguageChanged(object sender, EventArgs e)
		{
			RefreshData();
		}
		#endregion
		#region Properties

		/// <summary>
		/// Window of expansion is opened
		/// </summary>
		public bool ExpansionOpen => _expansionopen;

		/// <summary>
		/// Default FALSE
		/// </summary>
		public bool AllowRemoveColumns { get; set; }

		/// <summary>
		/// Default FALSE
		/// </summary>
		public bool AllowRemoveRows { get; set; }

		/// <summary>
		/// Default FALSE
		/// </summary>
		public bool DragRows { get; set; }

		/// <summary>
		/// Converter of units and conversion signature
		/// </summary>
		public IUnitConverter UnitConverter
		{
			get => _unitconverter;
			set
			{
				// Moves the subscription from the old converter to the new one, so a replaced
				// converter no longer refreshes this table. The table outlives the projects shown
				// in it, so the subscription does too.
				if (_unitconverter != null) _unitconverter.CurrentUnitSystemChanged.Unregister(UnitConverter_CurrentSystemChanged);
				_unitconverter = value;
				if (_unitconverter != null) _unitconverter.CurrentUnitSystemChanged.RegisterPermanent(UnitConverter_CurrentSystemChanged);
			}
		}

		/// <summary>
		/// The number at which the exponential notation shall be used if a number is too big
		/// </summary>
		public double FormatExponentialMaxLimit
		{
			// The default formatter is cloned for rows that the parameter descriptor gives no
			// formatter, during Reconstruct.
			get => _defaultFormatter.ExponentialMaxLimit;
			set => _defaultFormatter.ExponentialMaxLimit = value;
		}

		/// <summary>
		/// The number at which the exponential notation shall be used if a number is too small
		/// </summary>
		public double FormatExponentialMinLimit
		{
			get => _defaultFormatter.ExponentialMinLimit;
			set => _defaultFormatter.ExponentialMinLimit = value;
		}

		/// <summary>
		/// Sets the datasource for the SumoTableView
		/// </summary>
		public List<P> DataSource
		{
			get => _datasource;
			set
			{
				// Rebuilds at once; Reconstruct leaves the grid empty while Columns or
				// UnitConverter is still null, so the order of assignment does not matter, but the
				// UnitConverter setter does not rebuild by itself.
				_datasource = value;
				Reconstruct();
			}
		}

		/// <summary>
		/// Sets the columns for the SumoTableView
		/// </summary>
		public List<IColumnDescriptor<P>> Columns
		{
			get => _columns;
			set
			{
				_columns = value;
				Reconstruct();
			}
		}

		/// <summary>
		/// Descriptor of Datasource parameters necessary for all calls, Method Reset(), and Column actions
		/// </summary>
		public IParameterDescriptor<P> ParameterDescriptor { get; set; }

		/// <summary>
		/// Accesses the inner DataGridView. DANGER: Direct modifications are dangerous, never use functions with side effects. Use at your own risk and after consultation.
		/// </summary>
		public DataGridView DataGridView => dgv;

		/// <summary>
		/// Reconstructs the SumoTableView;
		/// </summary>
		public void Reconstruct()
		{
			// The lock stops CellValueChanged and ColumnWidthChanged from reaching the descriptors
			// while the grid is cleared and filled.
			using (_filling.Lock())
			{
				// Expansion buttons are children of this control, not of the grid, so they are
				// removed and disposed here.
				foreach (var button in _expansions)
				{
					Controls.Remove(button.Key);
					button.Key.Dispose();
				}
				_expansions.Clear();
				_expansionp.Clear();
				_columnassigment.Clear();
				_gridcassigment.Clear();
				// Any edit in progress is cancelled before its row disappears.
				dgv.CancelEdit();
				dgv.Rows.Clear();
				CloseExpansion();
				// Old columns are unregistered from LanguageSupport before they are dropped, so no
				// translation is applied to them later.
				foreach (DataGridViewColumn column in dgv.Columns)
				{
					LanguageSupport.Instance().RemoveControl(column);
				}
				dgv.Columns.Clear();
				// With any of the three missing, the grid is left without columns or rows.
				if (_columns == null || _datasource == null || UnitConverter == null) return;
				// Hidden column 0 holds each row's index into _datasource; SetCellValue,
				// UpdateRowValue and SortCompare read it to find the item.
				var col0 = new DataGridViewTextBoxColumn
				{
					Name = "RowIndeces",
					ReadOnly = true,
					Visible= false,
				};
				dgv.Columns.Add(col0);
				foreach (var column in _columns)
				{
					DataGridViewColumn col;
					switch (column.ColumnType)
					{
						case ColumnType.CheckBox:
							col = new DataGridViewCheckBoxColumn();
							break;
						case ColumnType.ComboBox:
							col = new DataGridViewComboBoxColumn()
							{
								DisplayStyle = DataGridViewComboBoxDisplayStyle.Nothing,
								ValueType = typeof(string),
							};
							break;
						case ColumnType.PictureColumn:
							col = new DataGridViewImageColumn();
							break;
						default:
							col = new DataGridViewTextBoxColumn();
							break;
					}
					_columnassigment[column] = col;
					_gridcassigment[col] = column;
					col.Name = column.Title;
					// ComboBox columns stay editable at column level; a combo cell with a single
					// choice is made read-only per cell instead.
					col.ReadOnly = !column.Editable && column.ColumnType != ColumnType.ComboBox;
					LanguageSupport.Instance().AddControl(col, LanguageSupport.DataGridViewColumnHeaderText, column.Title);
					// Widths are stored unscaled and multiplied by DPIScale here; for example 100
					// at scale 1.5 becomes 150 pixels, and dgv_ColumnWidthChanged divides back.
					col.Width = (int) (column.ColumnWidth * Constants.DPI.DPIScale);
					col.SortMode = DataGridViewColumnSortMode.NotSortable;
					dgv.Columns.Add(col);
				}
				_formatters = new IFormatter[_datasource.Count];
				var id = 0;
				foreach (var param in _datasource)
				{
					dgv.Rows.Add();
					var row = dgv.Rows[dgv.Rows.Count - 1];
					row.Cells[0].Value = id;
					if (ParameterDescriptor != null)
					{
						// The parameter descriptor's formatter is preferred; a null result falls
						// back to a clone of the default formatter.
						_formatters[id] = ParameterDescriptor.Format(param);
					}
					if (_formatters[id] == null)
					{
						_formatters[id] = _defaultFormatter.Clone();
					}
					int i = 1;
					foreach (var column in _columns)
					{
						// Combo items are filled before FillRowData sets the value, because a
						// combo cell value not among its items raises DataError.
						if (column.ColumnType == ColumnType.ComboBox)
						{
							var cell = row.Cells[i] as DataGridViewComboBoxCell;
							cell.Items.Clear();
							var collist = column.GetComboBox(param, UnitConverter);
							foreach (var item in collist)
							{
								cell.Items.Add(item);
							}
							if (collist.Count == 1)
							{
								cell.ReadOnly = true;
							}
						}
						i++;
					}
					FillRowData(row, param, id);
					id++;
				}
				// Sets fill weights and places the expansion buttons created by FillRowData.
				AutoSizeColumns();
			}
		}

		/// <summary>
		/// Resets the table using the predefined method of the parameters
		/// </summary>
		public void Reset()
		{
			using (_filling.Lock())
			{
				CloseExpansion();
				// The check comes after CloseExpansion, so a missing descriptor still closes an
				// open expansion before throwing.
				if (ParameterDescriptor == null)
				{
					throw new InvalidOperationException("You need to set the SumoTableView.ParameterDescriptor to call Reset()");
				}
				var id = 0;
				foreach (var param in _datasource)
				{
					ParameterDescriptor.Reset(GSE.Engine.Core, param);
					// Grid row id is paired with item id, the order in which Reconstruct added
					// them.
					FillRowData(dgv.Rows[id], param, id);
					id++;
				}
				RefreshData();
			}
		}
		/// <summary>
		/// Refreshes table rows
		/// </summary>
		public void RefreshData()
		{
			// When called from another thread, the call is posted to the UI thread; the previous
			// posted call is awaited first, so at most one is pending.
			if (InvokeRequired)
			{
				if (_asyncRes != null)
				{
					EndInvoke(_asyncRes);
				}
				_asyncRes = BeginInvoke((MethodInvoker)(RefreshData));
				return;
			}
			// UpdateRowValue does nothing while _filling is held.
			for (int i = 0; i < dgv.Rows.Count; i++)
			{
				UpdateRowValue(i);
			}
		}

		/// <summary>
		/// Copies text content of selected cells to clipboard.
		/// </summary>
		public void CopyToClipboard()
		{
			// 200_000 is a starting minimum larger than any index, so the first selected cell sets
			// all four bounds.
			int minI = 200_000, minJ = 200_000, maxI = 0, maxJ = 0;

			Dictionary<string, string> dict = new Dictionary<string, string>();

			foreach (DataGridViewCell cell in dgv.SelectedCells)
			{
				// Builds the bounding rectangle of the selection; with nothing selected the
				// minimums stay above the maximums, no loop runs, and an empty string is copied.
				if (cell.ColumnIndex < minI) minI = cell.ColumnIndex;
				if (cell.ColumnIndex > maxI) maxI = cell.ColumnIndex;
				if (cell.RowIndex < minJ) minJ = cell.RowIndex;
				if (cell.RowIndex > maxJ) maxJ = cell.RowIndex;
				// Values are produced through an EmptyFormatter, not the row's formatter.
				IFormatter format = new EmptyFormatter();
				// Keyed as "column;row" so the output loop can tell selected cells from gaps.
				dict[$"{cell.ColumnIndex};{cell.RowIndex}"] = GridColumnToDescriptor(dgv.Columns[cell.ColumnIndex]).GetStringValue(DataSource[cell.RowIndex], format, UnitConverter);
			}
			
			StringBuilder sb = new StringBuilder();			
			// Gaps inside the rectangle become empty fields. For cells (2,0) and (3,1) the text is
			// "A\t\n\tB\n": row 0 has A then an empty field, row 1 an empty field then B.
			for (int j = minJ; j <= maxJ; j++)
			{
				for (int i = minI; i <= maxI; i++)
				{
					string gridcoords = $"{i};{j}";

					if (i != minI)
					{
						sb.Append('\t');
					}

					if (dict.ContainsKey(gridcoords))
					{
						sb.Append(dict[gridcoords]);
					}
				}
				sb.Append('\n');
			}
			ClipboardWrapper.SetText(sb.ToString());
		}

		/// <summary>
		/// Pastes clipboard text content into table; clipboard text is assumed to be in Excel/TabellePlus format.
		/// </summary>
		public void PasteFromClipboard()
		{
			// The single selected cell is the top-left anchor of the pasted block.
			if (dgv.SelectedCells.Count != 1)
			{
				return;
			}

			if (!ClipboardWrapper.ContainsText())
			{
				return;
			}
			// Carriage returns are removed so Windows line ends split cleanly on '\n'.
			string text = ClipboardWrapper.GetText().Replace("\r", "");
			int curI = dgv.SelectedCells[0].ColumnIndex, curJ = dgv.SelectedCells[0].RowIndex, minI = curI;

			string[] rows = text.Split('\n');
			foreach (var row in rows)
			{
				// Blank lines are skipped without moving down a row.
				if (string.IsNullOrEmpty(row))
				{
					continue;
				}

				// Rows already written stay changed when the paste stops here.
				if (curJ >= dgv.Rows.Count)
				{
					SumoMessageBox.Show(LanguageSupport.Instance().Translate("@WARNING_TABLEVIEW_PASTE_TOMANYROWS"), LanguageSupport.Instance().Translate("WARNING_GUI_TITLE"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
					return;
				}
				// Each pasted line starts again at the anchor column.
				minI = curI;

				string[] cols = row.Split('\t');

				bool toomanycolumns = false;
				foreach (var col in cols)
				{
					// The warning appears for each line that is too wide; the rest of that line is
					// dropped.
					if (minI >= dgv.Rows[curJ].Cells.Count)
					{
						if (toomanycolumns) break;
						toomanycolumns = true;
						SumoMessageBox.Show(LanguageSupport.Instance().Translate("@WARNING_TABLEVIEW_PASTE_TOMANYCOLUMNS"), LanguageSupport.Instance().Translate("WARNING_GUI_TITLE"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
						break;
					}

					// Empty fields and read-only cells leave the cell unchanged. Each write
					// raises CellValueChanged, which passes the text to the descriptor.
					if (!string.IsNullOrEmpty(col))
					{
						if (dgv.Columns.Count > minI && !dgv.Rows[curJ].Cells[minI].ReadOnly)
						{
							dgv.Rows[curJ].Cells[minI].Value = col;
						}
					}
					minI++;
				}
				curJ++;
			}
		}
		#endregion
		#region Private Methods

		/// <summary>
		/// Transforms grid coloumns to colummn descriptors
		/// </summary>
		/// <param name="col">target grid column</param>
		/// <returns></returns>
		public IColumnDescriptor<P> GridColumnToDescriptor(DataGridViewColumn col)
		{
			// Returns null for the hidden index column and for any column not created by
			// Reconstruct.
			if (!_gridcassigment.ContainsKey(col)) return null;
			return _gridcassigment[col];
		}

		/// <summary>
		/// Translates a descriptor to a grid column
		/// </summary>
		/// <param name="col"></param>
		/// <returns></returns>
		public DataGridViewColumn DescriptorToGridColumn(IColumnDescriptor<P> col)
		{
			if (!_columnassigment.ContainsKey(col)) return null;
			return _columnassigment[col];
		}

		private void UnitConverter_CurrentSystemChanged(object sender, EventArgs args)
		{
			RefreshData();
		}

		private void dgv_CurrentCellDirtyStateChanged(object sender, EventArgs e)
		{
			if (_filling.IsLocked) return;
			// A combo choice is committed as soon as it is picked, so CellValueChanged fires
			// without leaving the cell.
			if (_columns[dgv.CurrentCell.ColumnIndex - 1].ColumnType == ColumnType.ComboBox)
			{
				dgv.CommitEdit(DataGridViewDataErrorContexts.Commit);
			}
		}

		private void dgv_CellValueChanged(object sender, DataGridViewCellEventArgs e)
		{
			SetCellValue(e.ColumnIndex, e.RowIndex);
		}

		private void dgv_DataError(object sender, DataGridViewDataErrorEventArgs e)
		{
			// Errors such as a value that is not in a combo's items are neither thrown nor shown;
			// the change is cancelled.
			e.ThrowException = false;
			e.Cancel = true;
		}

		private void dgv_SortCompare(object sender, DataGridViewSortCompareEventArgs e)
		{
			// Columns without CustomSort keep the grid's own comparison; the others compare the
			// descriptor's sorting values of the two items found through the hidden indices.
			var col = _columns[e.Column.Index - 1];
			if (!col.CustomSort) return;
			var p1 = _datasource[(int)dgv.Rows[e.RowIndex1].Cells[0].Value];
			var p2 = _datasource[(int)dgv.Rows[e.RowIndex2].Cells[0].Value];
			e.SortResult = col.GetSortingValue(p1, UnitConverter).CompareTo(col.GetSortingValue(p2, UnitConverter));
			e.Handled = true;
		}

		public void CloseExpansion()
		{
			// Tells listeners the expansion is closed, using the _null item, then resets the
			// button text and forgets it.
			if (ExpansionOpen)
			{
				ExpansionClicked.Invoke(this, new EventArgsExpansionClicked<P>(_null, false));
				_expansionopen = false;
				bt_extend.Text = @"+";
				bt_extend = null;
			}
		}

		private void RepositionExpansionButtons()
		{
			// i is the item's position in DataSource, used as its grid row.
			int i = 0;
			if (DataSource == null) return;
			foreach (var item in DataSource)
			{
				if (_expansionp.ContainsKey(item))
				{
					foreach (var column in _columns)
					{
						// The button is placed over the first column that reports the item as
						// extendable.
						if (column.Extendable(item))
						{
							ResizeButton(DescriptorToGridColumn(column).Index, i, _expansionp[item]);
							break;
						}

					}
				}
				i++;
			}
		}

		private void dgv_ColumnWidthChanged(object sender, DataGridViewColumnEventArgs e)
		{
			// Widths set during filling are not written back, and the lock keeps the write-back
			// from re-entering.
			if (_filling.IsLocked) return;
			using (_filling.Lock())
			{
				// Stores the unscaled width in the descriptor, for example 150 pixels at scale 1.5
				// becomes 100.
				_columns[e.Column.Index - 1].ColumnWidth = (int)(e.Column.Width / Constants.DPI.DPIScale);
				// The decimals control is hidden because its position no longer matches a cell.
				if (dc_decimals.Visible) dc_decimals.Visible = false;
				RepositionExpansionButtons();
			}

		}

		private void dgv_CellMouseEnter(object sender, DataGridViewCellEventArgs e)
		{
			if (e.ColumnIndex > _columns.Count) return;
			var column = _columns[e.ColumnIndex - 1];
			// The decimals control is shown only when no cell is being edited and no expansion is
			// open.
			if (!dgv.IsCurrentCellInEditMode && !ExpansionOpen)
			{
				if (e.RowIndex >= 0)
				{
					if (column.Formatable)
					{
						var rect = dgv.GetCellDisplayRectangle(e.ColumnIndex, e.RowIndex, true);
						// Placed inside the right edge of the hovered cell, 1 pixel in from its
						// border.
						dc_decimals.Left = rect.Right - dc_decimals.Width - 1;
						dc_decimals.Top = rect.Top;
						dc_decimals.Height = rect.Height - 1;
						dc_decimals.Visible = true;
						// Remembers the row for the MoreDecimals and LessDecimals handlers.
						_dc_decimalsrow = e.RowIndex;
					}
					else
					{
						dc_decimals.Visible = false;
					}
				}
				else
				{
					dc_decimals.Visible = false;
				}
			}

			// Leaving an editing combo cell that has several choices cancels its edit.
			if (dgv.IsCurrentCellInEditMode && _columns[dgv.CurrentCell.ColumnIndex - 1].ColumnType == ColumnType.ComboBox && (dgv.CurrentCell as DataGridViewComboBoxCell).Items.Count > 1)
			{
				dgv.CancelEdit();
				dgv.CurrentCell = null;
			}
			// Hovering a combo cell with several choices puts it into edit mode, because with
			// DisplayStyle.Nothing the drop-down button only shows while editing.
			if (e.RowIndex >= 0 && column.ColumnType == ColumnType.ComboBox && (dgv.Rows[e.RowIndex].Cells[e.ColumnIndex] as DataGridViewComboBoxCell).Items.Count > 1)
			{
				if (!dgv.IsCurrentCellInEditMode || _columns[dgv.CurrentCell.ColumnIndex - 1].ColumnType == ColumnType.ComboBox)
				{
					dgv.CurrentCell = dgv.Rows[e.RowIndex].Cells[e.ColumnIndex];
					dgv.BeginEdit(false);
				}

			}

		}

		private Button GiveMeButton(P param)
		{
			// One button per item, created on first use and reused on later fills.
			if (_expansionp.ContainsKey(param)) return _expansionp[param];
			_expansionp[param] = new Button();
			_expansionp[param].Text = @"+";
			// All buttons share one click handler, which finds the item through _expansions.
			_expansionp[param].Click += bt_extend_Click;
			_expansions[_expansionp[param]] = param;
			Controls.Add(_expansionp[param]);
			return _expansionp[param];
		}

		private void ResizeButton(int col, int row, Button b)
		{
			// For a cell that is not displayed, the rectangle is empty and the button ends up with
			// zero size.
			var rect = dgv.GetCellDisplayRectangle(col, row, true);
			b.Width = rect.Width;
			b.Top = rect.Top;
			b.Left = rect.Left;
			b.Height = rect.Height;
			b.Show();
			b.BringToFront();
		}

		private void FillRowData(DataGridViewRow row, P param, int sid)
		{
			int i = 1;
			foreach (var column in _columns)
			{
				// The grid index is taken from _columnassigment rather than counted.
				i = _columnassigment[column].Index;
				// The color scheme decides style and read-only state; Controlled makes a cell
				// editable even when its descriptor is not Editable.
				switch (column.ColorScheme(param))
				{
					case STVColorScheme.Controlled:
						// Shared styles are cloned so that the bold font and red text set below
						// change only this cell.
						row.Cells[i].Style = SumoSettings.TableColors.Style_Controlled.Clone();
						row.Cells[i].ReadOnly = false;
						break;
					case STVColorScheme.Disabled:
						row.Cells[i].Style = SumoSettings.TableColors.Style_Disabled.Clone();
						row.Cells[i].ReadOnly = true;
						if (column.ColumnType == ColumnType.CheckBox)
						{
							// The very large padding leaves no room to draw the check box in a
							// disabled cell.
							row.Cells[i].Style.Padding = new Padding(100_000, 100_000, 100_000, 100_000);
						}
						break;
					default:
						if (!column.Editable)
						{
							row.Cells[i].Style = SumoSettings.TableColors.Style_Disabled.Clone();
							row.Cells[i].ReadOnly = true;
						}
						else
						{
							row.Cells[i].Style = SumoSettings.TableColors.Style_Normal.Clone();
							row.Cells[i].ReadOnly = false;
						}
						break;
				}
				if (column.Highlighted(param))
				{
					row.Cells[i].Style.Font = _boldfont;
				}
				if (column.Errorous(param))
				{
					row.Cells[i].Style.ForeColor = Color.Red;
					row.Cells[i].Style.SelectionForeColor = Color.Red;
				}
				if (column.ColumnType == ColumnType.PictureColumn)
				{
					row.Cells[i].Value = column.GetImage(param);
				}
				else if (column.ColumnType == ColumnType.CheckBox)
				{
					// The descriptor's text is turned into the check box value with ToBool.
					row.Cells[i].Value = column.GetStringValue(param, _formatters[sid], UnitConverter).ToBool();
				}
				else if (column.ColumnType == ColumnType.ComboBox)
				{
					var cell = row.Cells[i] as DataGridViewComboBoxCell;
					// Choices are refilled on every fill, in the same way as in Reconstruct.
					cell.Items.Clear();
					var collist = column.GetComboBox(param, UnitConverter);
					foreach (var item in collist)
					{
						cell.Items.Add(item);
					}
					if (collist.Count == 1)
					{
						cell.ReadOnly = true;
					}
					row.Cells[i].Value = column.GetStringValue(param, _formatters[sid], UnitConverter);
				}
				else
				{
					row.Cells[i].Value = column.GetStringValue(param, _formatters[sid], UnitConverter);
				}
				if (column.Extendable(param))
				{
					var b = GiveMeButton(param);
					// The open expansion's button shows "-", all others "+".
					b.Text = b == bt_extend ? @"-" : @"+";
					b.BringToFront();
					ResizeButton(i, sid, b);
				}
				row.Cells[i].ToolTipText = column.GetToolTip(param);
			}
		}

		private void AutoSizeColumns()
		{
			int i = 1;
			foreach (var column in Columns)
			{
				// With Fill mode, columns share the available width in proportion to these
				// weights.
				dgv.Columns[i].FillWeight = column.AutoSizeColumnMinWidth;
				i++;
			}
			RepositionExpansionButtons();
		}

		private void SetCellValue(int colix, int rowix)
		{
			// Ignores writes made while filling, header cells and the hidden index column.
			if (_filling.IsLocked || rowix < 0 || colix <= 0) return;
			var col = _columns[colix - 1];
			// The item is found through the hidden index, not through the grid row number.
			var sid = (int)dgv.Rows[rowix].Cells[0].Value;
			var param = _datasource[sid];
			// The descriptor parses the cell text and returns flags; each flag raises its own
			// event, and any nonzero result also raises CellChanged.
			var ret = col.SetStringValue(param, _formatters[sid], UnitConverter, Convert.ToString(dgv.Rows[rowix].Cells[colix].Value));
			if (ret.HasFlag(SetEvent.ValueChanged)) ValueChanged.Invoke(this, new EventArgsTableParameterArgs<P>(param));
			if (ret.HasFlag(SetEvent.UnitChanged)) UnitChanged.Invoke(this, new EventArgsTableParameterArgs<P>(param));
			if (ret.HasFlag(SetEvent.FormatChanged)) FormatChanged.Invoke(this, new EventArgsFormatChanged<P>(param, _formatters[sid]));
			if (ret != 0) CellChanged.Invoke(this, new EventArgsTableGeneralArgs<P>(param, col));
			// The row is refilled so the shown text and styles reflect what the descriptor stored.
			UpdateRowValue(rowix);
		}

		private void UpdateRowValue(int rowix)
		{
			if (_filling.IsLocked) return;
			// The lock keeps FillRowData's cell writes from calling SetCellValue again.
			using (_filling.Lock())
			{
				var sid = (int)dgv.Rows[rowix].Cells[0].Value;
				var param = _datasource[sid];
				var row = dgv.Rows[rowix];
				FillRowData(row, param, sid);
			}

		}

		private void dgv_ColumnDisplayIndexChanged(object sender, DataGridViewColumnEventArgs e)
		{
			ColumnsReordered.Invoke(this, e);
		}

		private void bt_extend_Click(object sender, EventArgs e)
		{
			// Clicking a different button first closes the open expansion.
			if (ExpansionOpen && sender != bt_extend)
			{
				CloseExpansion();
			}
			bt_extend = sender as Button;
			// The requested state toggles the current one: closed asks to open. The handler's
			// answer in args.Open is what is applied.
			var args = new EventArgsExpansionClicked<P>(_expansions[bt_extend], !ExpansionOpen);
			ExpansionClicked.Invoke(this, args);
			_expansionopen = args.Open;
			bt_extend.Text = _expansionopen ? @"-" : @"+";
			// Focus returns to the grid.
			dgv.Focus();
		}


		private void dgv_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
		{
			// Starting any cell edit closes an open expansion.
			CloseExpansion();
		}

		private void mi_copy_Click(object sender, EventArgs e)
		{
			// Uses the row from dgv_CellMouseDown and the column captured when the menu opened.
			ClipboardWrapper.SetText(_selectedcolumn.GetCopyContent(DataSource[_dragRowIndex], _formatters[_dragRowIndex], UnitConverter));
		}

		private void mi_copy2_Click(object sender, EventArgs e)
		{
			ClipboardWrapper.SetText(_selectedcolumn.GetCopy2Content(DataSource[_dragRowIndex], _formatters[_dragRowIndex], UnitConverter));
		}

		private void mi_delete_Click(object sender, EventArgs e)
		{
			// The table removes nothing itself; it only raises RowDeleted with the item.
			if (AllowRemoveRows)
			{
				RowDeleted.Invoke(this, new EventArgsTableParameterArgs<P>(DataSource[_dragRowIndex]));
			}
			_dragState = DragState.None;
		}

		private void dgv_Scroll(object sender, ScrollEventArgs e)
		{
			// A worker thread calls back with Invoke, so the reposition runs on the UI thread
			// after this Scroll handler has returned.
			var t = new Thread(dgv_Scroll2);
			t.CurrentCulture = t.CurrentUICulture = CultureInfo.InvariantCulture;
			t.Start();
		}

		private void dgv_Scroll2()
		{
			// Yields the rest of the worker's time slice before the callback.
			Thread.Sleep(0);
			Invoke((MethodInvoker)(() => { RepositionExpansionButtons(); }));
		}

		private void dgv_SizeChanged(object sender, EventArgs e)
		{
			RepositionExpansionButtons();
		}


		private void dgv_CellMouseLeave(object sender, DataGridViewCellEventArgs e)
		{
			if (dgv.IsCurrentCellInEditMode && _columns[dgv.CurrentCell.ColumnIndex - 1].ColumnType == ColumnType.ComboBox && (dgv.CurrentCell as DataGridViewComboBoxCell).Items.Count > 1)
			{
				dgv.CancelEdit();
				dgv.CurrentCell = null;
			}
		}

		private void dgv_KeyUp(object sender, KeyEventArgs e)
		{
			// Ctrl+V pastes, Ctrl+C copies, and Delete raises RowDeleted for the first selected
			// cell's item when AllowRemoveRows is set.
			if (e.Control && e.KeyCode == Keys.V)
			{
				PasteFromClipboard();
				e.Handled = true;
			}
			else if (e.Control && e.KeyCode == Keys.C)
			{
				CopyToClipboard();
				e.Handled = true;
			}
			else if (e.KeyCode == Keys.Delete && AllowRemoveRows && dgv.SelectedCells.Count > 0 && dgv.SelectedCells[0].RowIndex>=0)
			{
				RowDeleted.Invoke(this, new EventArgsTableParameterArgs<P>(DataSource[dgv.SelectedCells[0].RowIndex]));
			}
		}

		private void dc_decimals_MoreDecimals(object sender, EventArgs e)
		{
			if (_filling.IsLocked) return;
			// The lock stops the row refill from reaching SetCellValue.
			using (_filling.Lock())
			{
				// The row comes from _dc_decimalsrow, which the hover in dgv_CellMouseEnter sets.
				var id = (int)dgv.Rows[_dc_decimalsrow].Cells[0].Value;
				var param = _datasource[id];
				var formatter = _formatters[id];
				// Changes the shared formatter of the item, then announces it and refills the row
				// with the new number of decimals.
				formatter.Decimals++;
				FormatChanged.Invoke(this, new EventArgsFormatChanged<P>(param, _formatters[id]));
				var row = dgv.Rows[_dc_decimalsrow];
				FillRowData(row, param, id);
			}
		}

		private void dc_decimals_LessDecimals(object sender, EventArgs e)
		{
			if (_filling.IsLocked) return;
			using (_filling.Lock())
			{
				var id = (int)dgv.Rows[_dc_decimalsrow].Cells[0].Value;
				var param = _datasource[id];
				var formatter = _formatters[id];
				// Mirrors dc_decimals_MoreDecimals with one decimal less.
				formatter.Decimals--;
				FormatChanged.Invoke(this, new EventArgsFormatChanged<P>(param, _formatters[id]));
				var row = dgv.Rows[_dc_decimalsrow];
				FillRowData(row, param, id);
			}
		}

		private void dgv_CellContentClick(object sender, DataGridViewCellEventArgs e)
		{
			if (_filling.IsLocked || e.RowIndex < 0 || e.ColumnIndex <= 0) return;
			// A check box click is committed at once so CellValueChanged fires without leaving the
			// cell.
			if (_columns[e.ColumnIndex - 1].ColumnType == ColumnType.CheckBox)
			{
				dgv.CommitEdit(DataGridViewDataErrorContexts.Commit);
			}
		}

		private void dgv_CellMouseDown(object sender, DataGridViewCellMouseEventArgs e)
		{
			if (e.RowIndex >= 0 && e.RowIndex < dgv.Rows.Count)
			{
				// Remembered for dragging and for the context menu actions.
				_dragRowIndex = e.RowIndex;
				if (e.Button == MouseButtons.Right)
				{
					// The context menu shows delete only when rows may be removed.
					mi_delete.Visible = AllowRemoveRows;
					if (e.ColumnIndex > 0)
					{
						_selectedcolumn = _columns[e.ColumnIndex - 1];
						string copytitle = _selectedcolumn.CopyTitle();
						// An empty copy title from the descriptor hides that menu item.
						if (!string.IsNullOrEmpty(copytitle))
						{
							mi_copy.Text = copytitle;
							mi_copy.Visible = true;
						}
						else
						{
							mi_copy.Visible = false;
						}
						copytitle = _selectedcolumn.Copy2Title();
						if (!string.IsNullOrEmpty(copytitle))
						{
							mi_copy2.Text = copytitle;
							mi_copy2.Visible = true;
						}
						else
						{
							mi_copy2.Visible = false;
						}
					}
					else
					{
						mi_copy.Visible = false;
						mi_copy2.Visible = false;
					}
					cm.Show(Cursor.Position);
					// A right-click marks the menu state, so the next mouse move starts no drag.
					_dragState = DragState.ContexMenu;
				}
				else
				{
					// Any other button arms a drag that dgv_MouseMove starts.
					_dragState = DragState.Dragging;
				}
			}
		}

		private void dgv_MouseMove(object sender, MouseEventArgs e)
		{
			if (DragRows == true)
			{
				if (_dragRowIndex >= 0)
				{
					if (_dragState == DragState.Dragging)
					{
						// DoDragDrop blocks until the drop ends; the item itself is the drag data,
						// and the state is cleared afterwards.
						DoDragDrop(DataSource[_dragRowIndex], DragDropEffects.All);
						_dragState = DragState.None;
						_dragRowIndex = -1;
					}
				}
			}
		}

		private void dgv_MouseUp(object sender, MouseEventArgs e)
		{
			// Releasing the button without moving cancels the armed drag.
			if(_dragState == DragState.Dragging)
			{
				_dragRowIndex = -1;
				_dragState = DragState.None;
			}
		}
		#endregion
		#region Designer

		protected override void Dispose(bool disposing)
		{
			// Disposes the designer container that owns the context menu.
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			components = new Container();
			cm = new ContextMenuStrip(components);
			mi_copy = new ToolStripMenuItem();
			mi_delete = new ToolStripMenuItem();
			dc_decimals = new DecimalControl();
			dgv = new DoubleBufferedDGV();
			mi_copy2 = new ToolStripMenuItem();
			cm.SuspendLayout();
			((ISupportInitialize)dgv).BeginInit();
			SuspendLayout();
			// 
			// cm
			// 
			cm.ImageScalingSize = new Size(20, 20);
			cm.Items.AddRange(new ToolStripItem[] { mi_copy, mi_copy2, mi_delete });
			cm.Name = "cm";
			cm.Size = new Size(181, 92);
			// 
			// mi_copy
			// 
			mi_copy.Name = "mi_copy";
			mi_copy.Size = new Size(180, 22);
			mi_copy.Text = "copy";
			mi_copy.Click += mi_copy_Click;
			// 
			// mi_delete
			// 
			mi_delete.Name = "mi_delete";
			mi_delete.Size = new Size(180, 22);
			mi_delete.Text = "delete";
			mi_delete.Click += mi_delete_Click;
			// 
			// dc_decimals
			// 
			dc_decimals.Location = new Point(170, 119);
			dc_decimals.Margin = new Padding(4, 4, 4, 4);
			dc_decimals.Name = "dc_decimals";
			dc_decimals.Size = new Size(40, 20);
			dc_decimals.TabIndex = 4;
			dc_decimals.Visible = false;
			// 
			// dgv
			// 
			dgv.AllowUserToAddRows = false;
			dgv.AllowUserToDeleteRows = false;
			dgv.AllowUserToResizeRows = false;
			dgv.BackgroundColor = SystemColors.Window;
			dgv.BorderStyle = BorderStyle.None;
			dgv.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			dgv.Dock = DockStyle.Fill;
			dgv.Location = new Point(0, 0);
			dgv.Margin = new Padding(0);
			dgv.Name = "dgv";
			dgv.RowHeadersVisible = false;
			dgv.Size = new Size(403, 351);
			dgv.TabIndex = 3;
			dgv.CellBeginEdit += dgv_CellBeginEdit;
			dgv.CellContentClick += dgv_CellContentClick;
			dgv.CellMouseDown += dgv_CellMouseDown;
			dgv.CellMouseEnter += dgv_CellMouseEnter;
			dgv.CellMouseLeave += dgv_CellMouseLeave;
			dgv.CellValueChanged += dgv_CellValueChanged;
			dgv.ColumnDisplayIndexChanged += dgv_ColumnDisplayIndexChanged;
			dgv.ColumnWidthChanged += dgv_ColumnWidthChanged;
			dgv.CurrentCellDirtyStateChanged += dgv_CurrentCellDirtyStateChanged;
			dgv.DataError += dgv_DataError;
			dgv.Scroll += dgv_Scroll;
			dgv.SizeChanged += dgv_SizeChanged;
			dgv.KeyUp += dgv_KeyUp;
			dgv.MouseMove += dgv_MouseMove;
			dgv.MouseUp += dgv_MouseUp;
			// 
			// mi_copy2
			// 
			mi_copy2.Name = "mi_copy2";
			mi_copy2.Size = new Size(180, 22);
			mi_copy2.Text = "copy2";
			mi_copy2.Click += mi_copy2_Click;
			// 
			// SumoTableView
			// 
			AutoScaleDimensions = new SizeF(6F, 13F);
			AutoScaleMode = AutoScaleMode.Font;
			Controls.Add(dc_decimals);
			Controls.Add(dgv);
			Name = "SumoTableView";
			Size = new Size(403, 351);
			cm.ResumeLayout(false);
			((ISupportInitialize)dgv).EndInit();
			ResumeLayout(false);
		}

		#endregion

		/// <summary>
		/// Tracks the mouse between press, move and release: Dragging is an armed drag, ContexMenu
		/// means the menu was opened.
		/// </summary>
		private enum DragState
		{
			None,
			Dragging,
			ContexMenu,
		}
	}
}
