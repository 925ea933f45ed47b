using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;

using Sumo;
using Sumo.Engine;
using Sumo.Engine.Interfaces;

using Sumo.GUI.Basic.DecimalControls;
using Sumo.GUI.Basic.ScrollBars;

using Sumo.GUI.Charts.Tables.Commands;
using Sumo.GUI.Basic.TableViews.OutputDescriptors;
using Sumo.GUI.Basic.TableViews.Interfaces;

using Sumo.Support;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.EventArguments;
using Sumo.Support.Undomanager;
using Sumo.Support.Logging;
using Sumo.Logic.Plants;
using Sumo.Logic.Projects;

namespace Sumo.GUI.Charts.Tables
{
	/// <summary>
	/// Class which represents a table with custom charts, pool of variables that are in the table and is able to deal with events related to the table.
	/// </summary>
	internal partial class TableContainer : UserControl, IVariablesListenersContainer
	{
		#region statics
		/// <summary>
		/// These brushes and pens are static and shared by every table, and their colour and width
		/// are set before each use.
		/// </summary>
		static private SolidBrush _br = new SolidBrush( Color.White );	// used in paint for this to clean free empty areas
		static private Pen _pn = new Pen( Color.Black );				// used in paint for this to draw resize and move lines
		#endregion

		#region data
		/// <summary>Pool which gives variable values to columns when the table is run</summary>
		private IVariablesListenersCollection _listeners = new ListenersPool();

		/// <summary>Lock which is used to lock modification of table's columns</summary>
		public AlriBex.Support.Lock _modifyLock = new AlriBex.Support.Lock();

		/// <summary>Helper variable which holds information on what column was mouse right-clicked</summary>
		private bool _getunits;
		private int _colindex;
		private int _rowindex;
		private int _lastrowindex;
		private int _lastcolindex;
		private CustomCharts.TableChart stv;
		private TableState _state;
		private float _dragFirst;
		private float _dragLast;
		private float _dragMid;
		private int _dragIndex;
		private Point _mpos;
		private bool _customCursor;
		private bool _doubleclicked;
		private TableTab _tab;
		#endregion

		#region designer components
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ContextMenuStrip cm_column;
		private System.Windows.Forms.ToolStripMenuItem mi_delcol;
		private System.Windows.Forms.ContextMenuStrip cm_row;
		private System.Windows.Forms.ToolStripMenuItem mi_delrow;
		private System.Windows.Forms.Timer tm_scroller;
		private DecimalControl dc_decimals;
		private ToolStripMenuItem jumpToUnitToolStripMenuItem;
		private ContextMenuStrip cm_cell;
		private ToolStripMenuItem mi_copy;
		private ToolStripMenuItem mi_copy_column;
		private ToolStripMenuItem mi_copy_row;
		private ComboBox cb_unit;
		private DyScrollBar hscroll;
		private DyScrollBar vscroll;
		private ToolStripMenuItem mi_varToOpt;
		#endregion

		#region data proxies
		/// <summary>Columns of table. Everything that's needed to edit table content - all the variables, names, columns, etc are in this list</summary>
		public List<ColumnDescriptor> Columns
		{
			get { return stv.Columns; }
		}
		/// <summary>Rows of table. Everything that's needed to edit table content - all the variables, names, columns, etc are in this list</summary>
		public List<OutputRow> Rows
		{
			get { return stv.DataSource; }
		}
		#endregion

		#region properties
		public bool Redraw { get; set; }
		/// <summary>Accessor to embedded custom chart class</summary>
		public CustomCharts.TableChart Chart { get { return stv; } }
		/// <summary>Returns true when pool contains any variable</summary>
		public bool IsRegistered
		{
			get { return _listeners.IsRegistered; }
		}
		/// <summary>Returns list of all column names</summary>
		public List<string> ColumnNames
		{
			get
			{
				List<string> ret = new List<string>();
				foreach (IColumnDescriptor<OutputRow> col in stv.Columns)
				{
					ret.Add(col.Title);
				}

				return ret;
			}
		}
		#endregion

		#region constructor
		/// <summary>Constructor of table. Puts unnecessary flags on</summary>
		public TableContainer(TableTab tab)
		{
			DoubleBuffered = true;

			_tab = tab;

			stv = new CustomCharts.TableChart();

			this.InitializeComponent();

			hscroll.ValueChanged.RegisterProject( hscroll_Scroll );
			this.dc_decimals.MoreDecimals.RegisterProject( dc_decimals_MoreDecimals );
			this.dc_decimals.LessDecimals.RegisterProject( dc_decimals_LessDecimals );
			vscroll.ValueChanged.RegisterProject( vscroll_Scroll );

			GSE.Engine.SystemStateLoaded.RegisterProject( this.Engine_SystemStateLoaded );

			Support.Conversion.LanguageSupport.Instance().AddControl(this.mi_delcol, Support.Conversion.LanguageSupport.MenuItemText, "@TR_TABLEVIEW_DELETECOLUMN");
			Support.Conversion.LanguageSupport.Instance().AddControl(this.mi_delrow, Support.Conversion.LanguageSupport.MenuItemText, "@TR_TABLEVIEW_DELETEROW");
			Support.Conversion.LanguageSupport.Instance().AddControl( this.mi_copy, Support.Conversion.LanguageSupport.MenuItemText, "@TR_DRAWINGBOARD_CONTEXTMENU_UNIT_COPY" );
			Support.Conversion.LanguageSupport.Instance().AddControl( this.mi_copy_row, Support.Conversion.LanguageSupport.MenuItemText, "@TR_DRAWINGBOARD_CONTEXTMENU_UNIT_COPY" );
			Support.Conversion.LanguageSupport.Instance().AddControl( this.mi_copy_column, Support.Conversion.LanguageSupport.MenuItemText, "@TR_DRAWINGBOARD_CONTEXTMENU_UNIT_COPY" );
			Support.Conversion.LanguageSupport.Instance().AddControl(this.jumpToUnitToolStripMenuItem, Support.Conversion.LanguageSupport.MenuItemText, "@TR_TIMECHART_CONTEXT_TIMELINE_JUMPTOUNIT");
			Support.Conversion.LanguageSupport.Instance().AddControl( this.mi_varToOpt, Support.Conversion.LanguageSupport.MenuItemText, "@TR_OUTPUTSETUP_OBJFUN_MENUITEM_VARIABLETOOPTIMIZE" );

			Support.Conversion.LanguageSupport.Instance().LanguageChanged.RegisterProject(TableContainer_LanguageChanged);

			this.hscroll.AttachedToControl = this;
			this.vscroll.AttachedToControl = this;

			Support.Conversion.HoverFocusHelper.RegisterControl(this, null);
		}

		/// <summary>Refreshes column names so they are in selected language</summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void TableContainer_LanguageChanged( object sender, EventArgs e )
		{
			this.RefreshColumns();
		}
		#endregion

		#region event handlers
		public void RefreshData()
		{
			// Invoke blocks until the UI thread has redrawn, so the caller continues only after
			// the repaint.
			if ( this.InvokeRequired )
			{
				this.Invoke( (MethodInvoker) ( () => { Refresh(); } ) );
				return; // We've just scheduled another call in a proper thread
			}

			Refresh();
		}

		/// <summary>Recalculates size of horizontal scrollbar for variable columns</summary>
		/// <param name="ovisible">tells if vertical scrollbar is visible</param>
		private bool CalcHorizontalScrollBar(bool ovisible)
		{
			// handle no vertical scrollbar visible
			if ( stv.ContentWidth <= stv.ContentHSpace )
			{
				// hide vertical scrollbar to the right side and reset offset
				hscroll.Hide();
				stv.HorizontalOffset = 0;
			}
			else
			{
				// if vertical scrollbar is not visible, then chart area height changes => recalculate data height is nedeed.
				if ( !ovisible )
				{
					stv.Height = this.ClientRectangle.Height - hscroll.Height - 1;
					Graphics grx = CreateGraphics();
					stv.CalculateSizes( grx );
					grx.Dispose();
				}

				// show on the right side, too
				hscroll.Show();

				// join to charts
				hscroll.Left = (int) stv.CalculatedNameWidth;
				hscroll.Width = (int) stv.UnitColumnXStart;

				// there is no drop-down in the chart and chart width is unknown
				hscroll.Top = ClientRectangle.Height - hscroll.Height;

				// handle scroll offset out of possible range because of possible width modification
				if ( stv.HorizontalOffset > stv.ContentWidth - stv.ContentHSpace )
				{
					stv.HorizontalOffset = (int) ( stv.ContentWidth - stv.ContentHSpace );
				}

				// sets max scroll value to exceed max offset because we cannot reach view area bottom otherwise
				hscroll.PreferredMaximum = stv.ContentWidth - stv.ContentHSpace + 1;
				hscroll.ViewArea = stv.ContentHSpace;

				// show/hide and set value according to offset
				hscroll.Value = stv.HorizontalOffset;
				hscroll.Refresh();
			}

			// The result is true when the bar's visibility differs from the control's own.
			return ( hscroll.Visible != Visible );
		}

		/// <summary>Recalculates size of vertical scrollbar for variable rows</summary>
		private bool CalcVerticalScrollBar()
		{
			// handle no vertical scrollbar visible
			if ( stv.ContentHeight <= stv.ContentVSpace )
			{
				// if there is not enough height, hide vertical scrollbar below and reset offset
				vscroll.Hide();
				stv.VerticalOffset = 0;
				return false;
			}

			// drop-down height changes => recalculate hscroll position
			stv.Width = this.ClientRectangle.Width - vscroll.Width - 1;

			Graphics grx = CreateGraphics();
			stv.CalculateSizes( grx );
			grx.Dispose();

			// place scrollbar on right side of chart
			vscroll.Left = this.ClientRectangle.Width - vscroll.Width;
			vscroll.Top = (int) stv.ItemHeight;

			// compute height, handle hscroll visibility
			vscroll.Height = this.stv.Height - vscroll.Top;

			// handle scroll offset out of possible range because of possible width modification
			if ( stv.VerticalOffset > stv.ContentHeight - stv.ContentVSpace )
			{
				stv.VerticalOffset = (int) ( stv.ContentHeight - stv.ContentVSpace );
			}

			// sets max scroll value to exceed max offset because we cannot reach view area bottom otherwise
			vscroll.PreferredMaximum = stv.ContentHeight - stv.ContentVSpace + 50 * Constants.DPI.DPIScale;
			vscroll.ViewArea = stv.ContentVSpace;

			// show and set value according to offset
			vscroll.Value = stv.VerticalOffset;
			vscroll.Show();
			vscroll.Refresh();

			return true;
		}

		/// <summary>Recalculates position to draw with appropriate columns and rows sizes</summary>
		public void RefreshColumns()
		{
			stv.Width = this.ClientRectangle.Width;
			stv.Height = this.ClientRectangle.Height;

			// Layout uses CreateGraphics and the child scrollbars, so it is run on the UI thread.
			if ( this.InvokeRequired )
			{
				this.Invoke( (MethodInvoker) ( () =>
				{
					Graphics grx = CreateGraphics();
					stv.CalculateSizes( grx );
					grx.Dispose();
					// calc horizontal since vertical scroll appears insted of space
					CalcHorizontalScrollBar( false );
					// calc both if only one found
					if ( CalcVerticalScrollBar() && CalcHorizontalScrollBar( hscroll.Visible ) )
					{
						// calc vertical if horizontal found
						CalcVerticalScrollBar();
					}

					Refresh();
				} ) );
			}
			else
			{
				Graphics grx = CreateGraphics();
				stv.CalculateSizes( grx );
				grx.Dispose();
				// calc horizontal since vertical scroll appears insted of space
				CalcHorizontalScrollBar( false );
				// calc both if only one found
				if ( CalcVerticalScrollBar() && CalcHorizontalScrollBar( hscroll.Visible ) )
				{
					// calc vertical if horizontal found
					CalcVerticalScrollBar();
				}

				Refresh();
			}
		}

		public void PleaseRefresh()
		{
			// Mouse handlers set Redraw, and this repaints at most once per event before clearing
			// it.
			if ( Redraw )
			{
				RefreshData();
				Redraw = false;
			}
		}

		/// <summary>Updates symbols of variables in table to check for renamed parameters</summary>
		/// <param name="engine">simulation engine which is used to load current symbol for variable</param>
		public void UpdateFromEngine(ProtoEngine engine)
		{
			// update symbols for variables in both columns and rows
			_modifyLock.Protect( () =>
				{
					foreach (ColumnDescriptor col in stv.Columns)
					{
						if (col.Reference != null)
						{
							col.Reference.UpdateFromEngine(engine);
						}
					}

					foreach (OutputRow row in stv.DataSource)
					{
						if (row.Variable != null)
						{
							row.Variable.UpdateFromEngine(engine);
							// The symbol is read before the row variable is replaced, so the
							// namespace search below uses the old symbol.
							string symbol = row.Variable.Symbol;  // vars should share symbol since they are in the same row
							// if variable was removed
							if (engine.Core.Variables.ContainsKey(row.Variable.FullName) == false)
							{
								// try to get any value which is addable into column
								foreach (ColumnDescriptor col in stv.Columns)
								{
									if (col.Reference != null)
									{
										string ns = col.Reference.NameSpace;

										row.Variable = VariableItem.Create(engine, GSE.WorkingTable, ns + symbol, 0);
										if (engine.Core.Variables.ContainsKey(row.Variable.FullName))
										{
											// column which is used for name also contain needed parameter
											break;
										}
									}
								}
							}
						}
					}
				} );

			RefreshData();
		}

		public void Engine_SystemStateLoaded(object sender, StringEventArgs e)
		{
			if ( GSE.Engine.IsModelLoaded == false )
			{
				return;
			}

			// A loaded state with "addparameter" re-registers so that newly added rows and columns
			// get listeners before values are polled.
			if ( this.IsRegistered )
			{
				if ( e.Message == "addparameter" )
				{
					UnregisterListeners();
					RegisterListeners( false );
				}

				GSE.Engine.PollListenerValues();
			}
			else
			{
				// When the table has no listeners, it registers them briefly with _getunits set.
				// This makes RegisterListeners copy every row's unit from the engine and poll
				// values once, then it unregisters again.
				_getunits = true;
				RegisterListeners( false );
				_getunits = false;
				GSE.Engine.PollListenerValues();
				UnregisterListeners();
			}

			RefreshData();
		}
		#endregion

		#region accessors
		/// <summary>Return true if column with specified column name is found</summary>
		/// <param name="title">name of column</param>
		/// <returns>True, if such column exists</returns>
		public bool ContainsColumn(string title)
		{
			foreach (ColumnDescriptor col in stv.Columns)
			{
				if (col.Title == title)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>Get a row by any possible row identifier</summary>
		/// <param name="symbol">variable name (or index) or row formatted name</param>
		/// <param name="unit">unit which variable has (must have only, not contain)</param>
		/// <returns>output row if unit matches, null, otherwise</returns>
		public OutputRow GetRowAnyIdentifier(string symbol, string unit)
		{
			Debug.Assert(symbol != null);
			Debug.Assert(unit != null);
			foreach (OutputRow row in stv.DataSource)
			{
				if (row.FormattedName == symbol && UnitConverter.MasterInstance.CanConvert(row.InCodeUnit, unit))
				{
					return row;
				}

				if (row.Variable != null && row.Variable.Symbol == symbol && UnitConverter.MasterInstance.CanConvert(row.InCodeUnit, unit))
				{
					return row;
				}
			}

			return null;
		}

		/// <summary>Checks if variable is included in table by checking if variable is listed in row names or any cell is bound to symbol name of variable for some unit</summary>
		/// <param name="symbol">Symbol (formatted name) of parameter to look for</param>
		/// <returns>True when any variable owner by table has such symbol (or formatted name)</returns>
		public bool ContainsRow(string symbol)
		{
			foreach (OutputRow row in stv.DataSource)
			{
				if (row.Variable != null && row.Variable.Symbol == symbol)
				{
					return true;
				}
			}

			return false;
		}
		#endregion

		#region add/remove/modification
		/// <summary>Creates new column with name based on variable name and adds it so table</summary>
		/// <param name="v">variable to use for creating column</param>
		public void AddParameter(VariableItem v)
		{
			_modifyLock.Protect
			(
				() =>
				{
					// A whole array (no index given) is expanded into one column per element at
					// its current size. Any other variable gets a single column.
					if (v.ReferredVariable?.Type != CType_e.REALARRAY || v.ArrayIndex >= 0)
					{
						string columnName = v.ComputeColumnName();
						addCell(columnName, v, v.Symbol, v.FullName);
					}
					else
					{
						for (int i = 0; i < v.ReferredVariable.GetCurrentSize(); i++)
						{
							VariableItem newVi = VariableItem.Create(GSE.Engine, GSE.WorkingTable, v.FullName, v.PreferredDecimals, v.Context);
							newVi.ArrayIndex = i;
							string columnName = newVi.ComputeColumnName();
							addCell(columnName, newVi, newVi.Symbol, newVi.FullName);
						}
					}
				}
			);
		}

		/// <summary>finds all WriteVariables of given proc unit and parent connector and adds them to the current table container</summary>
		/// <param name="unit">variables have to belong to this unit</param>
		/// <param name="con">unit's connector <see cref="Connector"/>, to belong to this connector</param>
		/// <returns>True is any variables were added</returns>
		public bool AddUnit(ProcUnit unit, Connector con)
		{
			return _modifyLock.Protect
			(
				() =>
				{
					// need to find variables to know what size array to create
					VariableItem dummyvar = null;
					// The dummy variable exists only to provide the unit's or connector's
					// namespace and column name. When only a connector is given, the unit is taken
					// from its owner.
					if ( con == null )
					{
						dummyvar = VariableItem.Create(null, unit.Parent, HumanToAsciiConversion.SumoName( unit ) + "__dummyvariable", 0);
					}
					else if ( unit == null )
					{
						unit = con.Owner;
						dummyvar = VariableItem.Create(null, unit.Parent, HumanToAsciiConversion.SumoName( con ) + "__dummy", 0);
					}
					else
					{
						dummyvar = VariableItem.Create(null, unit.Parent, HumanToAsciiConversion.SumoName( con ) + "__dummy", 0, con);
					}

					// are any variables marked as out? 
					int size = 0;
					bool containsnoarray = false;
					// Rows are matched to this unit only once the engine is initialised. Before
					// that, size stays 0 and only the single plain column is added.
					if (GSE.Engine.Initialized)
					{
						foreach (OutputRow r in this.Chart.DataSource)
						{
							if (r.Variable != null)
							{
								string sname = string.Format("{0}{1}", dummyvar.NameSpace, r.Variable.Symbol);
								if (GSE.Engine.Variables.ContainsKey(sname))
								{
									Variable var = GSE.Engine.Variables[sname];
									if (var.Type == CType_e.REALARRAY)
									{
										int s = var.GetCurrentSize();
										if (s > size)
										{
											// more than one array is allowed; size is max of array sizes
											size = s;
										}
									}
									else
									{
										containsnoarray = true;
									}
								}
							}
						}
					}

					bool changed = false;
					// A plain column is added when some matching row is not an array, or when no
					// arrays were found. Array columns are added in addition, up to the largest
					// array size.
					if ( containsnoarray || size == 0 )
					{
						// if there is one or more writable variables, add its error column
						changed |= ( AddColumn( dummyvar.ComputeColumnName(), dummyvar ) != null );
					}

					// add all needed array columns
					for ( int i = 0; i < size; i++ )
					{
						VariableItem var = VariableItem.Create(GSE.Engine, GSE.WorkingTable, dummyvar.FullName, dummyvar.PreferredDecimals);
						var.ArrayIndex = i;
						changed |= ( AddColumn( ( var ).ComputeColumnName(), var ) != null );
					}

					// False means every column already existed, because AddColumn returns null
					// only when nothing could be found or added.
					return changed;
				}
			);
		}

		/// <summary>Adds column to column collection. Does not bind it to any variable!</summary>
		/// <param name="column">column which should be added to the collection of columns</param>
		public void AddColumn(ColumnDescriptor column)
		{
			_modifyLock.Protect
			(
				() =>
				{
					// A ColumnIndex at or past the end appends. Any smaller index inserts and
					// shifts later columns right.
					if (stv.Columns.Count <= column.ColumnIndex)
					{
						stv.Columns.Add(column);
					}
					else
					{
						stv.Columns.Insert( column.ColumnIndex, column );
					}
				}
			);
		}

		/// <summary>Creates column and adds to visible columns. If column with specified name already exists, only returns reference to it.</summary>
		/// <param name="columnName">human - column name</param>
		/// <param name="reference">variable item used to identify namespace for variable</param>
		/// <returns>Created or found column, or null if no column was added</returns>
		public ColumnDescriptor AddColumn(string columnName, VariableItem reference)
		{
			return _modifyLock.Protect(
				() =>
				{
					string colname = columnName;
					// Column titles act as unique keys. An existing title returns the existing
					// column, and no new cells are created.
					if (ContainsColumn(colname) == false)
					{
						ColumnDescriptor newcol = new ColumnDescriptor(colname, reference, stv.Columns.Count);
						stv.Columns.Add(newcol);
						// Every existing row gets an empty cell for the new column, so
						// row.Cells[col] lookups never miss.
						foreach (OutputRow row in stv.DataSource)
						{
							row.Cells[newcol] = new OutputCell();
						}

						return newcol;
					}

					foreach (ColumnDescriptor col in stv.Columns)
					{
						if (col.Title == colname)
						{
							return col;
						}
					}

					return null;
				}
			);
		}

		/// <summary>Creates output row for measure - does not add to the table</summary>
		/// <param name="symbol">human readable name of measure</param>
		/// <param name="unit">unit of measure</param>
		/// <returns>output row with all columns as output cells and nothing else</returns>
		public OutputRow CreateMeasuredRow( string symbol, string unit )
		{
			return _modifyLock.Protect( () =>
				{
					OutputRow row = new OutputRow();
					row.CurrentUnit = unit;
					row.InCodeUnit = unit;
					row.FormattedName = symbol;
					foreach (ColumnDescriptor col in stv.Columns)
					{
						row.Cells[col] = new OutputCell();
					}

					return row;
				} );
		}

        /// <summary>Creates new row and inserts default values for all columns</summary>
        /// <param name="var"></param>
        /// <returns></returns>
        private OutputRow CreateRow(VariableItem var)
        {
            return _modifyLock.Protect(
                () =>
                {
                    OutputRow row = new OutputRow(var);
                    // New rows display in the system default unit. "?" marks the in-code unit as
                    // unknown until RegisterListeners fills it.
                    row.CurrentUnit = "!!SystemDefault!!";
                    row.InCodeUnit = "?";
                    foreach (ColumnDescriptor col in stv.Columns)
                    {
                        row.Cells[col] = new OutputCell();
                    }
                    return row;
                } );
        }
		#endregion

		#region private functions

		/// <summary>Adds the column for the reference and a row for the variable if they are not already added.</summary>
		/// <param name="columnName">name of column (how will it be displayed)</param>
		/// <param name="reference">variable which determines message tag which should be searched</param>
		/// <param name="rowName">symbol of variable in engine namespace</param>
		/// <param name="fullname">full name of variable in engine</param>
		private void addCell(string columnName, VariableItem reference, string rowName, string fullname)
		{
			_modifyLock.Protect( () =>
				{
					// always create header
					AddColumn( columnName, reference );
					// The column is always ensured, but a row is added only for a symbol not yet
					// in the table, so rows are shared across columns.
					if ( ContainsRow( rowName ) == false )
					{
						// but create cells only if requested
						OutputRow row = CreateRow( reference );
						// this needs to copy Engine.core .variables[ fullname ].inCodeUnit to newly added row
						// this is important during file load. If simulation is not performed after load, all is set to ?

						if ( GSE.Engine.Core.Variables.ContainsKey(fullname))
						{
							row.InCodeUnit = GSE.Engine.Core.Variables[ fullname ].InCodeUnit;
						}
						else
						{
							row.InCodeUnit = "bad thing: variable not found in engine";//we were condemned to fail sooner or later
						}

						this.stv.DataSource.Add( row );
					}
				} );
		}
		#endregion

		#region accessors
		/// <summary>
		/// Returns a column width for chart to draw column.
		/// </summary>
		/// <param name="colix">Index of the column. 0 < colix - name column width, 0 >= colix - unit column width. colix mustn't be greater than number of of variable columns.</param>
		/// <returns>Global column for unknown column index (neither name, nor unit) when needed. Or override, or column definition's width when widht has been assigned a new value.</returns>
		public float GetColumnWidth(int colix)
		{
			// Column indexes follow one convention throughout: -1 is the name column, 0..Count-1
			// are variable columns, and Count or more is the unit column.
			if ( colix < 0 )
			{
				return Chart.NameWidthOverride;
			}
			else if ( colix >= Chart.Columns.Count )
			{
				return Chart.UnitWidthOverride;
			}
			else
			{
				return Chart.Columns[ colix ].ColumnWidth;
			}
		}

		/// <summary>
		/// Computes a width recommendation to draw column of defined index. This also handles margins defined for the colum content. The height is ommited and irrelevant.
		/// </summary>
		/// <param name="colix">Index of the column. 0 < colix - name column width, 0 >= colix - unit column width. colix mustn't be greater than number of of variable columns.</param>
		/// <returns>Width large enough to fit longest string from all values in column. Please note that if the title dominates the width 1.5 times, the title width is returned, instead.</returns>
		public float GetColumnAutosizeWidth(Graphics gr, int colix)
		{
			// Only variable columns can be autosized. The name and unit columns return 0.
			if ( colix < 0 )
			{
				return 0;
			}
			else if ( colix >= Chart.Columns.Count )
			{
				return 0;
			}

			// first we need to compute maximum string width among mounted content lines
			ColumnDescriptor coldesc = this.Columns[ colix ];
			float width = 0;
			foreach (OutputRow row in Rows)
			{
				string toshow = coldesc.GetStringValue(row, row.Formatter, UnitConverter.MasterInstance);
				SizeF len = gr.MeasureString( toshow, Chart.Font );
				if ( len.Width > width )
				{
					width = len.Width;
				}
			}

			// then we ensure that it is at least the minimal autosize width
			if ( width < coldesc.AutoSizeColumnMinWidth )
			{
				width = coldesc.AutoSizeColumnMinWidth;
			}

			// but we also try it to be the title size when title is 50% just to show it even when a bit cut
			SizeF cwidth = gr.MeasureString( coldesc.Title, Chart.Font );
			if ( cwidth.Width > width )
			{
				// The title width is used only when it is less than 1.5 times the content width or
				// 1.5 times the current width. Example: content 40 and title 55 gives 55. Content
				// 40, current width 40 and title 70 keeps 40, so the title is drawn cut.
				if ( cwidth.Width < width * 1.5f || cwidth.Width < GetColumnWidth( colix ) * 1.5f )
				{
					width = cwidth.Width;
				}
			}

			return width;
		}

		/// <summary>
		/// Returns starting coordinate for chart to draw column.
		/// </summary>
		/// <param name="colix">Index of the column.
		/// colix = -1 is name column, colix = N is unit column and colix is in 0.. N-1 for variable columns.
		/// Other values of colix than described are not supported.</param>
		/// <returns>Position of left side of requested column - character with left topping edge of cell.</returns>
		public float GetColumnStartX(int colix)
		{
			if ( colix < 0 )
			{
				return 0;
			}
			else if ( colix >= Chart.Columns.Count )
			{
				return Chart.UnitColumnXStart;
			}
			else
			{
				return Chart.Columns[ colix ].StartX;
			}
		}

		/// <summary>
		/// Sets a new width of a column by index.
		/// </summary>
		/// <param name="colix">Index of the column. colix < 0 is name column
		/// 0 >= colix is unit column and 0 <= colix < var.column.count is the variable column.
		/// Values of colix outside teh range are not supported.</param>
		public void SetColumnWidth(int colix, float value)
		{
			if ( colix < 0 )
			{
				Chart.NameWidthOverride = value;
			}
			else if ( colix >= Chart.Columns.Count )
			{
				Chart.UnitWidthOverride = value;
			}
			else
			{
				Chart.Columns[ colix ].ColumnWidth = value;
			}
		}
		#endregion

		#region pool functions

		/// <summary>Registers all variables in out columns to work as listeners, to get notified when the simulation changes any variable in table</summary>
		public void RegisterListeners(bool simStart)
		{
			// Listeners are rebuilt from scratch on every call, and each valid row/column pair
			// gets one listener.
			this._listeners.Clear();

			foreach (ColumnDescriptor col in stv.Columns)
			{
				if (col.Reference != null)
				{
					string ns = col.Reference.NameSpace;
					foreach (OutputRow row in stv.DataSource)
					{
						bool isarr = false;
						if (row.Variable != null)
						{
							string sname = ns + row.Variable.Symbol;
							if ( GSE.Engine.Core.Variables.ContainsKey(sname))
							{
								Variable var = GSE.Engine.Core.Variables[sname];

								// patch unit when not known
								sname = var.FullName;
								isarr = ( var.Type == CType_e.REALARRAY );
								// Units are refreshed from the engine when requested or when still
								// unknown ("?"). An existing display unit that can no longer be
								// converted falls back to the system default.
								if ( _getunits || row.InCodeUnit == "?" || row.CurrentUnit == "?")
								{
									if ( GSE.Engine.Core.Variables.ContainsKey(sname))
									{
										row.InCodeUnit = GSE.Engine.Core.Variables[ sname ].InCodeUnit;
										if (!UnitConverter.MasterInstance.CanConvert(row.InCodeUnit, row.CurrentUnit))
										{
											row.CurrentUnit = "!!SystemDefault!!";
										}
									}
								}

								row.Cells[col].Type = var.Type;
								// An array column binds to element "name(i)" only when the index
								// is inside the array's current size. A plain column binds only to
								// a non-array variable.
								if ( ( col.Reference.ArrayIndex >= 0 ) && isarr && ( col.Reference.ArrayIndex < var.GetCurrentSize() ) )
								{
									// array index is set and array fits
									sname = sname + "(" + col.Reference.ArrayIndex.ToString() + ")";
									this._listeners.AddListener(sname, new TableChartVariableListener( this, row, col ) );
								}
								else if ( ( isarr == false ) && ( col.Reference.ArrayIndex < 0 ) )
								{
									this._listeners.AddListener(sname, new TableChartVariableListener( this, row, col ) );
                                }
                                else
                                {
                                    // invalid combination: array column => noarray var or noarray column => array var
                                    row.Cells[ col ].Type = CType_e.NumOfTypes;
                                }
                            }
							else
							{
                                // variable not found
                                row.Cells[ col ].Type = CType_e.NumOfTypes;
							}
						}
					}
				}
			}

			this._listeners.RegisterListeners( simStart );
		}

		/// <summary>Unregisters all variables in out columns</summary>
		public void UnregisterListeners()
		{
			this._listeners.UnregisterListeners();
		}
		#endregion

		#region IO stuff
		public void ObjectXML(IStringBuilder sbuilder, string tab)
		{
			sbuilder.Append(tab + "<table>\n");
			foreach ( ColumnDescriptor col in this.stv.Columns )
			{
				sbuilder.Append(tab + "  <column");

				ProjectXmlHelper.AddXmlParam(sbuilder, "name", col.Title);
				ProjectXmlHelper.AddXmlParam(sbuilder, "reference", col.Reference == null ? "(null)" : col.Reference.FullName);
				ProjectXmlHelper.AddXmlParam(sbuilder, "arrayindex", col.Reference == null ? "-1" : col.Reference.ArrayIndex.ToString());
				ProjectXmlHelper.AddXmlParam(sbuilder, "width", AlriBex.Support.SumoConverter.ToString((double) col.ColumnWidth));

				if (col.Reference != null)
				{
					Connector con = col.Reference.Context as Connector;
					if (con != null)
					{
						ProjectXmlHelper.AddXmlParam(sbuilder, "contextunit", con.Owner.Identifier.ToString());
						ProjectXmlHelper.AddXmlParam(sbuilder, "contextcon", con.OriginalName);
					}
				}

				sbuilder.Append("/>\n");
			}

			foreach ( OutputRow row in this.stv.DataSource )
			{
					sbuilder.Append(tab + "  <row");

					// Measured rows have no Variable, so their name is the formatted name and
					// their symbol is the "(null)" marker that FromXML checks for.
					ProjectXmlHelper.AddXmlParam( sbuilder, "name", (row.Variable == null ? row.FormattedName : row.Variable.Symbol) );
					ProjectXmlHelper.AddXmlParam( sbuilder, "symbol", (row.Variable == null ? "(null)" : row.Variable.Symbol) );
					ProjectXmlHelper.AddXmlParam( sbuilder, "currentunit",  (row.CurrentUnit ) );
					if ( row.Coloring != null )
					{
						ProjectXmlHelper.AddXmlParam( sbuilder, "coloring",  row.Coloring.GetString() );
					}

					sbuilder.Append(">\n");

					foreach ( ColumnDescriptor col in this.stv.Columns )
					{
						ProjectXmlHelper.StartXmlTag( sbuilder, "cell" );

						ProjectXmlHelper.AddXmlParam(sbuilder, "column", col.Title);
						// NumOfTypes marks a cell with no valid binding, as set by
						// RegisterListeners. Such a cell is written without a value attribute.
						if ( row.Cells[ col ].Type == CType_e.STRING )
						{
							ProjectXmlHelper.AddXmlParam( sbuilder, "value", row.Cells[ col ].StringValue );
						}
						else if ( row.Cells[ col ].Type != CType_e.NumOfTypes )
						{
							ProjectXmlHelper.AddXmlParam(sbuilder, "value", AlriBex.Support.SumoConverter.ToString(row.Cells[col].Value));
						}

						sbuilder.Append("/>\n");
					}

					sbuilder.Append("</row>");
			}

			sbuilder.Append(tab + "</table>\n");
		}

		public void FromXML(XmlNode node, WorkingTable table)
		{
			this._modifyLock.Protect
			(
				() =>
				{
					int i = 0;
					Dictionary<int, ColumnDescriptor> newcols = new Dictionary<int, ColumnDescriptor>();

					foreach ( XmlNode row in node.ChildNodes )
					{
						if ( row.Attributes["name"] != null )
						{
							switch ( row.Name )
							{
								case "column":
									{
										if ( row.Attributes["name"] == null )
										{
											continue;
										}

										try
										{
											VariableItem varitm = null;
											if (ProjectXmlHelper.ReadParamString(row, "reference", "(null)") != "(null)")
											{
												varitm = VariableItem.Create(null, table, row.Attributes["reference"].Value, 0);
												if ( varitm.Type == VariableType.Undefined )
												{
													table.Project.ErrorManager.AddError
													(
														BasicErrorTypes.Warning,
														LanguageSupport.Instance().Translate
														(
															"@PROJECTISSUES_TABLECOLUMNMISSING",
															new string [ 2 ]
															{
																( node.ParentNode.Attributes[ "name" ] == null ? "(null)" : node.ParentNode.Attributes["name"].Value ),
																row.Attributes[ "name" ].Value
															}
														),
														LanguageSupport.Instance().Translate( "@PROJECTISSUES_TABLECOLUMNMISSING_SUGGESTION" ),
														0
													);
													// A column whose variable no longer exists is
													// reported as a warning and skipped. The rest of the
													// table still loads.
													continue;
												}

												// context - read + find unit
												int unitid = ProjectXmlHelper.ReadParamInt(row, "contextunit", -1);
												string context = ProjectXmlHelper.ReadParamString(row, "contextcon", "");
												if (unitid >= 0 && table.Units.ContainsKey(unitid))
												{
													Connector con = table.Units[unitid].GetConnector(context);
													if (con != null)
													{
														// contextis set only if context unit and context connector exist!
														varitm.Context = con;
													}
												}
											}

											string name = row.Attributes["name"].Value;
											int arrayix = Convert.ToInt32(row.Attributes["arrayindex"].Value);
											float width = (float) ProjectXmlHelper.ReadParamDouble(row, "width", -1);

											if ( varitm != null )
											{
												varitm.ArrayIndex = arrayix;
											}
											ColumnDescriptor col = AddColumn(name, varitm);
											if ( width > 0 )
											{
												col.ColumnWidth = width;
											}

											// The pre-increment makes the saved order 1-based. The
											// rebuild loop at the end relies on these keys.
											col.ColumnIndex = ++i;
											newcols[ col.ColumnIndex ] = col;
										}
										catch (Exception)
										{
										}

										break;
									}

								case "row":
									{
										string name = row.Attributes["name"].Value.ToString();
										string currentunit = row.Attributes["currentunit"].Value.ToString();
										string symbol = row.Attributes["symbol"].Value;
										OutputRow newrow = null;

										// A "(null)" symbol marks a measured row with no engine
										// variable. Such a row keeps its saved name and unit as
										// they are.
										if ( symbol == "(null)" )
										{
											newrow = this.CreateMeasuredRow( name, currentunit );
											this.stv.DataSource.Add( newrow );
										}
										else
										{
											// A symbol saved with the plant prefix is reduced to
											// its bare symbol first. Line 1063 then adds the
											// prefix once, whichever form was stored.
											if ( symbol.StartsWith( "Sumo__Plant__" ) )
											{
												VariableItem varitm = VariableItem.Create(null, table, symbol, 0);
												if ( varitm != null )
												{
													symbol = varitm.Symbol;
												}
											}

											VariableItem variable = VariableItem.Create(null, table, "Sumo__Plant__" + symbol, 0);
											if ( variable != null )
											{
												newrow = this.CreateRow( variable );
												// "?" means the in-code unit is unknown.
												// RegisterListeners replaces it with the engine's
												// unit once the model is available.
												newrow.InCodeUnit = "?";
												newrow.CurrentUnit = currentunit;
												this.stv.DataSource.Add( newrow );
											}
											else
											{
												table.Project.ErrorManager.AddError(BasicErrorTypes.Error, LanguageSupport.Instance().Translate("@ERROR_TABLE_LOAD_VARIABLEPARSING", new string[] { row.Attributes["symbol"].Value == null ? "(null)" : row.Attributes["symbol"].Value }), LanguageSupport.Instance().Translate("@ERROR_TABLE_LOAD_VARIABLEPARSING_SUGGESTION"), Constants.IssuePriorities.Chart);
											}
										}

										if ( newrow != null )
										{
											string cc = ProjectXmlHelper.ReadParamString(row, "coloring", "");
											if ( string.IsNullOrEmpty(cc) == false )
											{
												newrow.Coloring = CellColorConfig.FromString(cc);
											}

											foreach ( XmlNode celldef in row.ChildNodes )
											{
												if ( celldef.Name == "cell" )
												{
													string cname = ProjectXmlHelper.ReadParamString(celldef, "column", "");
													double val = ProjectXmlHelper.ReadParamDouble(celldef, "value", double.NaN);
													string value = ProjectXmlHelper.ReadParamString(celldef, "value", "");

													foreach ( ColumnDescriptor cc2 in newrow.Cells.Keys )
													{
														if ( cc2.Title == cname )
														{
															newrow.Cells[ cc2 ].Value = val;
															newrow.Cells[ cc2 ].StringValue = value;
															// A value attribute that is missing or not numeric
															// reads as NaN, so the cell becomes a STRING cell
															// holding the raw text. This can be an empty string.
															newrow.Cells[ cc2 ].Type = ( double.IsNaN( val ) ? CType_e.STRING : CType_e.REAL );
															break;
														}
													}
												}
											}
										}

										break;
									}
							}
						}
					}

					// Clearing and re-adding keeps the same ColumnDescriptor objects. The row
					// cells are keyed by those objects, so the values loaded above stay attached
					// to their columns.
					this.stv.Columns.Clear();
					int j = 0, id = 0;
					// The columns come back in saved order because the dictionary keys are 1..n
					// (from ++i), and this loop walks ids upward from 0 until it has placed
					// newcols.Count columns. Id 0 is never used, so the loop simply skips it.
					while ( j < newcols.Count )
					{
						if ( newcols.ContainsKey( id ) )
						{
							this.stv.Columns.Add( newcols[ id ] );
							j++;
						}
						id++;
					}
				}
			);
			RefreshColumns();
		}
		#endregion

		#region events
		#region resize and scroll event handlers
		private void TableContainer_ClientSizeChanged(object sender, EventArgs e)
		{
			// ClientSizeChanged can fire during construction, before the chart exists.
			if ( this.stv != null )
			{
				RefreshColumns();
			}
		}

		private void mi_delrow_Click(object sender, EventArgs e)
		{
			Sumo.Support.Undomanager.UndoManager.Instance.Execute(
				ListModifierCommand<OutputRow>.RemoveAt( Rows,
					this.stv.Selection.Top,
					this.stv.Selection.Bottom,
					() =>
					{
						RefreshColumns();
					},
					() =>
					{
						RefreshColumns();
						// Undoing a row removal re-registers listeners so the restored rows
						// receive values again.
						Engine_SystemStateLoaded(this, new StringEventArgs( "addparameter" ) );
					}, "@TR_MONITOR_LABEL_COMMAND_REMOVE_ROWS_FROM_TABLE", this.Parent ) );
		}

		private void mi_delcol_Click(object sender, EventArgs e)
		{
			UndoManager.Instance.Execute( new CommandRemoveTableColumn( GSE.Project, this, this.stv.Selection.Left, this.stv.Selection.Right ) );
		}

		private void hscroll_Scroll(object sender, EventArgs e)
		{
			// dymnamic object - just change offset
			this.stv.HorizontalOffset = (int) hscroll.Value;
			RefreshData();
			// in gdi+: call refresh
		}

		private void vscroll_Scroll(object sender, EventArgs e)
		{
			// dymnamic object - just change offset
			this.stv.VerticalOffset = (int) vscroll.Value;
			RefreshData();
			// in gdi+: call refresh
		}
		#endregion

		#region paint event handler and dragging paint handlers
		private void Paint_ColumnDrag(PaintEventArgs e)
		{
			// The shared static pen is reset to width 1 afterwards, because every paint helper
			// changes it.
			_pn.Color = this.stv.ForeColor;
			_pn.Width = 3;

			// rectangle
			e.Graphics.DrawLine( _pn, _mpos.X + _dragFirst, 0, _mpos.X + _dragFirst, this.Height );
			e.Graphics.DrawLine( _pn, _mpos.X + _dragLast, 0, _mpos.X + _dragLast, this.Height );

			// new position
			e.Graphics.DrawLine( _pn, _dragMid - 3, 0, _dragMid - 3, this.Height );
			e.Graphics.DrawLine( _pn, _dragMid + 3, 0, _dragMid + 3, this.Height );

			_pn.Width = 1;
		}

		private void Paint_ColumnLineDrag(PaintEventArgs e)
		{
			// intro
			_pn.Color = this.stv.ForeColor;
			_pn.Width = 3;

			// resize - new position
			e.Graphics.DrawLine( _pn, _dragMid, 0, _dragMid, this.Height );

			_pn.Width = 1;
		}

		private void Paint_HeaderRowLineDrag(PaintEventArgs e)
		{
			// intro
			_pn.Color = this.stv.ForeColor;
			_pn.Width = 3;

			// resize - new position
			e.Graphics.DrawLine( _pn, 0, _dragMid, this.Width, _dragMid );

			_pn.Width = 1;
		}

		private void Paint_RowDrag(PaintEventArgs e)
		{
			_pn.Color = this.stv.ForeColor;
			_pn.Width = 3;

			// rectangle
			e.Graphics.DrawLine( _pn, 0, _mpos.Y + _dragFirst, this.Width, _mpos.Y + _dragFirst );
			e.Graphics.DrawLine( _pn, 0, _mpos.Y + _dragLast, this.Width, _mpos.Y + _dragLast );

			// new position
			e.Graphics.DrawLine( _pn, 0, _dragMid - 3, this.Width, _dragMid - 3 );
			e.Graphics.DrawLine( _pn, 0, _dragMid + 3, this.Width, _dragMid + 3 );

			_pn.Width = 1;
		}

		private void TableContainer_Paint(object sender, PaintEventArgs e)
		{
			if ( _state != TableState.None )
			{
				// The decimal control is hidden during any drag or selection gesture.
				dc_decimals.Visible = false;
			}

			// in chart: call paint
			this.stv.Paint( e.Graphics );

			// clean free space - hscroll
			if ( hscroll.Visible )
			{
				hscroll.Left = (int) this.stv.CalculatedNameWidth;
				hscroll.Width = (int) ( this.stv.UnitColumnXStart - this.stv.CalculatedNameWidth );
				_br.Color = this.stv.BackColor;
				e.Graphics.FillRectangle( _br, 0, hscroll.Top, this.Width, hscroll.Height );
			}

			// clean free space - vscroll
			if ( vscroll.Visible )
			{
				vscroll.Top = (int) this.stv.ItemHeight;
				vscroll.Height = (int) ( this.stv.Height - this.stv.ItemHeight );
				_br.Color = this.stv.BackColor;
				e.Graphics.FillRectangle( _br, this.stv.Width, 0, hscroll.Width, this.Height );
			}

			// state specific
			switch ( _state )
			{
				case TableState.ColumnDrag:
					// move columns, view horizontal move
					this.Paint_ColumnDrag( e );
					break;

				case TableState.ColumnLineDrag:
				case TableState.NameColumnLineDrag:
				case TableState.UnitColumnLineDrag:
					this.Paint_ColumnLineDrag( e );
					break;

				case TableState.RowDrag:
					this.Paint_RowDrag( e );
					break;

				case TableState.HeaderRowLineDrag:
					this.Paint_HeaderRowLineDrag( e );
					break;
			}
		}
		#endregion

		#region mouse events
		private void TableContainer_MouseClick(object sender, MouseEventArgs e)
		{
			if ( e.Button == MouseButtons.Right )
			{
				CustomCharts.TableChartHitTestResult hittest = this.stv.HitTest( e.Location );
				switch ( hittest.Type )
				{
					case CustomCharts.TableChartHitEnum.ColumnHeader:
						this._colindex = hittest.ColumnIndex;
						this.cm_column.Show( Cursor.Position );
						break;

					case CustomCharts.TableChartHitEnum.NameColumn:
						this._rowindex = hittest.RowIndex;
						this.cm_row.Show( Cursor.Position );
						break;

					case CustomCharts.TableChartHitEnum.UnitColumn:
					case CustomCharts.TableChartHitEnum.Cell:
						this._colindex = hittest.ColumnIndex;
						this._rowindex = hittest.RowIndex;
						mi_varToOpt.Enabled = GSE.Simulate.Advanced && GSE.Simulate.CurrentScenario.IsOptimize && GSE.Engine.IsModelLoaded;
						this.cm_cell.Show( Cursor.Position );
						break;
				}

				// The optimiser item appears only on data cells. It stays hidden for the unit
				// column even though the same menu is used.
				mi_varToOpt.Visible = hittest.Type == CustomCharts.TableChartHitEnum.Cell;
			}
		}

		private void MsDown_ColumnHeader(CustomCharts.TableChartHitTestResult hittest, MouseEventArgs e)
		{
			bool alreadyStarted = false;

			// check if already holding selection
			if ( hittest.ColumnIndex >= this.stv.Selection.Left && hittest.ColumnIndex < this.stv.Selection.Right && this.stv.Selection.Top == -1 && this.stv.Selection.Height == this.stv.DataSource.Count + 1 )
			{
				alreadyStarted = true;
			}
			else
			{
				this.stv.Selection = new Rectangle( hittest.ColumnIndex, -1, 1, this.stv.DataSource.Count + 1 );
			}

			// for shift pressed
			this._lastcolindex = this._colindex = hittest.ColumnIndex;
			this._lastrowindex = -1;

			// not clicked on header / not left click / not on top line of header => select only
			if ( ( e.Y < this.stv.ItemHeight / 3 ) || ( hittest.Type != CustomCharts.TableChartHitEnum.ColumnHeader ) || ( e.Button != MouseButtons.Left ) )
			{
				this._state = TableState.ColumnHeaderSelect;
			}
			else
			{
				// handle holding already selected
				if ( alreadyStarted )
				{
					int left = this.stv.Selection.Left, right = this.stv.Selection.Right;
					if ( left < 0 )
					{
						left = 0;
					}

					if ( right > this.stv.Columns.Count )
					{
						right = this.stv.Columns.Count;
					}

					if ( right - left < 1 )
					{
						return;
					}

					// Only selected variable columns can be dragged. The name and unit columns are
					// clipped off, and a drag with nothing left is abandoned.
					this.stv.Selection = new Rectangle( left, -1, right - left, this.stv.DataSource.Count );
				}

				// prepare context for start
				this._state = TableState.ColumnDrag;
				this._dragFirst = this.stv.Columns[ this.stv.Selection.Left ].StartX;
				this._dragLast = this.stv.Columns[ this.stv.Selection.Right - 1 ].EndX;
				// The drag bounds are stored relative to the mouse x so the outline can follow the
				// pointer via _mpos while painting.
				this._dragFirst -= e.X;
				this._dragLast -= e.X;
				this._dragMid = this._dragFirst;
				this._dragIndex = this.stv.Selection.Left;
			}

			this.Redraw = true;
		}

		private void MsDown_ColumnLine(CustomCharts.TableChartHitTestResult hittest, MouseEventArgs e)
		{
			this._colindex = hittest.ColumnIndex;
			this._lastcolindex = -2;
			this._lastrowindex = -1;

			// prepare context
			if ( hittest.ColumnIndex < 0 )
			{
				this._dragMid = this.stv.NameWidth;
				this._state = TableState.NameColumnLineDrag;
			}
			else if ( hittest.ColumnIndex >= this.Columns.Count )
			{
				this._dragMid = this.stv.UnitColumnXEnd;
				this._state = TableState.UnitColumnLineDrag;
			}
			else
			{
				this._dragMid = this.Columns[ this._colindex ].EndX;
				this._state = TableState.ColumnLineDrag;
			}

			this.Redraw = true;
		}

		private void MsDown_HeaderRowLine(CustomCharts.TableChartHitTestResult hittest, MouseEventArgs e)
		{
			this._colindex = hittest.ColumnIndex;
			this._rowindex = hittest.RowIndex;
			this._lastcolindex = -2;
			this._lastrowindex = -1;

			this._dragMid = this.stv.TitleHeight;
			this._state = TableState.HeaderRowLineDrag;

			this.Redraw = true;
		}

		private void MsDown_Cell(CustomCharts.TableChartHitTestResult hittest, MouseEventArgs e)
		{
			// A right click on a cell inside the selection keeps the selection
			if ( e.Button == MouseButtons.Right )
			{
				int rowid = hittest.RowIndex;
				Rectangle rct = this.stv.Selection;
				if ( rowid >= rct.Top && rowid < rct.Bottom )
				{
					int colid = hittest.ColumnIndex;
					rct = this.stv.Selection;
					if ( colid >= rct.Left && colid < rct.Right )
					{
						return;
					}
				}
			}

			// prepare context
			this._lastcolindex = this._colindex = hittest.ColumnIndex;
			this._lastrowindex = this._rowindex = hittest.RowIndex;
			this.stv.Selection = new Rectangle( this._colindex, this._rowindex, 1, 1 );
			this._state = TableState.CellSelect;

			this.Redraw = true;
		}

		private void MsDown_NameColumn(CustomCharts.TableChartHitTestResult hittest, MouseEventArgs e)
		{
			// if not selected; here we don't care about x coordinate (left, width) not being identical 
			if ( hittest.RowIndex < this.stv.Selection.Top || hittest.RowIndex >= this.stv.Selection.Bottom || this.stv.Selection.Left != -1 || this.stv.Selection.Width != this.Columns.Count + 2 )
			{
				// we select whole row at once
				this.stv.Selection = new Rectangle( -1, hittest.RowIndex, this.stv.Columns.Count + 2, 1 );
			}

			// prepare data
			this._lastrowindex = this._rowindex = hittest.RowIndex;
			this._lastcolindex = -1;
			this._state = TableState.RowHeaderSelect;

			this.Redraw = true;
		}

		private void TableContainer_MouseDown(object sender, MouseEventArgs e)
		{
			CustomCharts.TableChartHitTestResult hittest = this.stv.HitTest( e.Location );

			switch ( hittest.Type )
			{
				case CustomCharts.TableChartHitEnum.ColumnHeader:
				case CustomCharts.TableChartHitEnum.NameHeader:
				case CustomCharts.TableChartHitEnum.UnitHeader:
					this.MsDown_ColumnHeader( hittest, e );
					break;

				case CustomCharts.TableChartHitEnum.ColumnLine:
					this.MsDown_ColumnLine( hittest, e );
					break;

				case CustomCharts.TableChartHitEnum.UnitColumn:
				case CustomCharts.TableChartHitEnum.Cell:
					this.MsDown_Cell( hittest, e );
					break;

				case CustomCharts.TableChartHitEnum.NameColumn:
					this.MsDown_NameColumn( hittest, e );
					break;

				case CustomCharts.TableChartHitEnum.HeaderRowLine:
					this.MsDown_HeaderRowLine( hittest, e );
					break;

				default:
					this._state = TableState.None;
					break;
			}

			this.PleaseRefresh();
		}

		private void MsMove_ColumnHeaderSelect(MouseEventArgs e)
		{
			CustomCharts.TableChartHitTestResult hittest = this.stv.HitTest( e.Location );
			switch ( hittest.Type )
			{
				case CustomCharts.TableChartHitEnum.ColumnHeader:
				case CustomCharts.TableChartHitEnum.NameHeader:
				case CustomCharts.TableChartHitEnum.UnitHeader:
					this.Redraw = true;
					if ( hittest.ColumnIndex == this._lastcolindex )
					{
						this.Redraw = false;
					}
					else
					{
						this._lastcolindex = hittest.ColumnIndex;
						if ( hittest.ColumnIndex < this._colindex )
						{
							this.stv.Selection = new Rectangle( hittest.ColumnIndex, -1, this._colindex - hittest.ColumnIndex + 1, this.stv.DataSource.Count + 1 );
						}
						else
						{
							this.stv.Selection = new Rectangle( this._colindex, -1, hittest.ColumnIndex - this._colindex + 1, this.stv.DataSource.Count + 1 );
						}
					}

					break;

				case CustomCharts.TableChartHitEnum.NameColumn:
				case CustomCharts.TableChartHitEnum.UnitColumn:
				case CustomCharts.TableChartHitEnum.Cell:
				case CustomCharts.TableChartHitEnum.ColumnLine:
				case CustomCharts.TableChartHitEnum.HeaderRowLine:
					this._rowindex = -1;
					this._state = TableState.CellSelect;
					if ( hittest.ColumnIndex < this._colindex )
					{
						// When the pointer leaves the header, the selection switches to a cell
						// range. It starts at the header row (-1), so its height is RowIndex+2.
						this.stv.Selection = new Rectangle( hittest.ColumnIndex, -1, this._colindex - hittest.ColumnIndex + 1, hittest.RowIndex + 2 );
					}
					else
					{
						this.stv.Selection = new Rectangle( this._colindex, -1, hittest.ColumnIndex - this._colindex + 1, hittest.RowIndex + 2 );
					}

					this.Redraw = true;
					break;
			}
		}
		private void MsMove_ColumnDrag(MouseEventArgs e)
		{
			CustomCharts.TableChartHitTestResult hittest = this.stv.HitTest( e.Location );

			// handle change of state by moving to other state
			if ( hittest.Type == CustomCharts.TableChartHitEnum.ColumnHeader || hittest.Type == CustomCharts.TableChartHitEnum.Cell )
			{
				float start = stv.Columns[ hittest.ColumnIndex ].StartX;
				float end = stv.Columns[ hittest.ColumnIndex ].EndX;

				// The drop point snaps to the nearer edge of the hovered column. The right edge
				// means inserting after it.
				if ( end - e.X < e.X - start )
				{
					this._dragMid = end;
					this._dragIndex = hittest.ColumnIndex + 1;
				}
				else
				{
					this._dragMid = start;
					this._dragIndex = hittest.ColumnIndex;
				}
			}

			this.Redraw = true;
		}

		private void MsMove_ColumnLineDrag(MouseEventArgs e)
		{
			// compute position
			float start = 0;
			switch ( this._state )
			{
				case TableState.NameColumnLineDrag:
					start = 0;
					break;

				case TableState.UnitColumnLineDrag:
					start = this.stv.UnitColumnXStart;
					break;

				case TableState.ColumnLineDrag:
					start = this.Columns[ this._colindex ].StartX;
					break;
			}

			// set new middle coordinate
			if ( e.X > start + 20 )
			{
				this._dragMid = e.X;
			}
			else
			{
				this._dragMid = start + 20;
			}

			this.Redraw = true;
		}

		private void MsMove_HeaderRowLineDrag(MouseEventArgs e)
		{
			// set new middle coordinate
			if ( e.Y > this.stv.ItemHeight )
			{
				this._dragMid = e.Y;
			}
			else
			{
				this._dragMid = this.stv.ItemHeight;
			}

			this.Redraw = true;
		}
		private void MsMove_CellSelect(MouseEventArgs e)
		{
			CustomCharts.TableChartHitTestResult hittest = this.stv.HitTest( e.Location );
			if ( hittest.ColumnIndex != this._lastcolindex || hittest.RowIndex != this._lastrowindex )
			{
				if ( hittest.Type != CustomCharts.TableChartHitEnum.None )
				{
					this._lastcolindex = hittest.ColumnIndex;
					this._lastrowindex = hittest.RowIndex;

					this.stv.Selection = DConv.FixRectangle( _colindex, _rowindex, hittest.ColumnIndex - _colindex, hittest.RowIndex - _rowindex, 1, 1 );

					this.Redraw = true;
				}
			}
		}

		private void MsMove_RowHeaderSelect(MouseEventArgs e)
		{
			CustomCharts.TableChartHitTestResult hittest = this.stv.HitTest( e.Location );
			switch ( hittest.Type )
			{
				// move rows: over embedded column
				case CustomCharts.TableChartHitEnum.NameColumn:
				case CustomCharts.TableChartHitEnum.NameHeader:
					this.Redraw = true;
					// Selected rows are turned into a drag only when the pointer leaves the
					// control on the left side, and only when the selection is a valid range of
					// data rows.
					if ( e.X < 0 )
					{
						if ( stv.Selection.Top >= 0 && stv.Selection.Top < stv.DataSource.Count && stv.Selection.Bottom > 0 && stv.Selection.Bottom <= stv.DataSource.Count )
						{
							this._state = TableState.RowDrag;

							// prepare context
							this._dragFirst = stv.DataSource[ stv.Selection.Top ].StartY;
							this._dragLast = stv.DataSource[ stv.Selection.Bottom - 1 ].EndY;
							this._dragFirst -= e.Y;
							this._dragLast -= e.Y;
							this._dragMid = this._dragFirst;
							this._dragIndex = stv.Selection.Top;
							break;
						}
					}

					if ( hittest.RowIndex == this._lastrowindex )
					{
						Redraw = false;
					}
					else
					{
						this._lastrowindex = hittest.RowIndex;
						stv.Selection = DConv.FixRectangle( -1, _lastrowindex, Columns.Count, _rowindex - _lastrowindex, 2, 1 );
					}
					break;

				// change state to cell selection
				case CustomCharts.TableChartHitEnum.UnitColumn:
				case CustomCharts.TableChartHitEnum.ColumnHeader:
				case CustomCharts.TableChartHitEnum.Cell:
				case CustomCharts.TableChartHitEnum.ColumnLine:
				case CustomCharts.TableChartHitEnum.HeaderRowLine:
				case CustomCharts.TableChartHitEnum.UnitHeader:
					this._colindex = -1;
					this._state = TableState.CellSelect;
					// When the pointer leaves the name column, the selection continues as a cell
					// range anchored at the name column (-1).
					this.stv.Selection = DConv.FixRectangle( -1, hittest.RowIndex, hittest.ColumnIndex + 1, _rowindex - hittest.RowIndex, 1, 1 );
					this.Redraw = true;
					break;
			}
		}

		private void MsMove_RowDrag(MouseEventArgs e)
		{
			CustomCharts.TableChartHitTestResult hittest = this.stv.HitTest( e.Location );

			// handle change of state according to moving
			if ( hittest.Type == CustomCharts.TableChartHitEnum.NameColumn || hittest.Type == CustomCharts.TableChartHitEnum.Cell )
			{
				float start = stv.DataSource[ hittest.RowIndex ].StartY;
				float end = stv.DataSource[ hittest.RowIndex ].EndY;

				// The drop point snaps to the nearer edge of the hovered row, as with columns.
				if ( end - e.Y < e.Y - start )
				{
					_dragMid = end;
					_dragIndex = hittest.RowIndex + 1;
				}
				else
				{
					_dragIndex = hittest.RowIndex;
					_dragMid = start;
				}
			}

			this.Redraw = true;
		}

		private void MsMove_None(MouseEventArgs e)
		{
			CustomCharts.TableChartHitTestResult hittest = this.stv.HitTest( e.Location );

			if ( hittest.Type == CustomCharts.TableChartHitEnum.ColumnLine )
			{
				// guests it should be move
				this.Cursor = Cursors.VSplit;
			}
			else if ( hittest.Type == CustomCharts.TableChartHitEnum.HeaderRowLine )
			{
				// guessts it might be dragged
				this.Cursor = Cursors.HSplit;
			}
			else if ( _customCursor && hittest.Type == CustomCharts.TableChartHitEnum.ColumnHeader )
			{
				// The custom cursor is reset only after the pointer moves below the top third of
				// the header.
				if ( e.Y >= this.stv.ItemHeight / 3 )
				{
					_customCursor = false;
					this.Cursor = Cursors.Arrow;
				}
			}
			else if ( hittest.Type == CustomCharts.TableChartHitEnum.ColumnHeader )
			{
				if ( e.Y < this.stv.ItemHeight / 3 )
				{
					this.Cursor = ImageCache.ArrowDownCursor;
					_customCursor = true;
				}
				else
				{
					this.Cursor = Cursors.Arrow;
				}
			}
			else
			{
				_customCursor = false;
				this.Cursor = Cursors.Arrow;
			}

			if ( hittest.Type == CustomCharts.TableChartHitEnum.Cell )
			{
				// set decimal control to match hovered cell
				this.dc_decimals.Top = (int) ( this.stv.DataSource[ hittest.RowIndex ].StartY ) + 1;
				this.dc_decimals.SetHeightPreserveRato( (int) ( this.stv.DataSource[ hittest.RowIndex ].EndY - this.stv.DataSource[ hittest.RowIndex ].StartY - 1 ) );
				this.dc_decimals.Left = (int) ( this.stv.Columns[ hittest.ColumnIndex ].EndX ) - this.dc_decimals.Width;
				this.dc_decimals.Visible = true;
				// _rowindex is what the decimal buttons act on, so it follows the hovered cell.
				this._rowindex = hittest.RowIndex;
			}
			else
			{
				dc_decimals.Visible = false;
			}

			if (hittest.Type == CustomCharts.TableChartHitEnum.UnitColumn)
			{
				try
				{
					List<string> convs = new List<string>();
					foreach (string conv in UnitConverter.MasterInstance.GetAvailableConversions(this.stv.DataSource[hittest.RowIndex].InCodeUnit))
					{
						convs.Add(LanguageSupport.Instance().TranslateEntryWithDefault(conv, conv));
					}
					// The unit box is offered only when the unit has more than one conversion.
					// Index 0 is always the system default entry.
					if (convs.Count > 1)
					{
						// Filling the box raises SelectedIndexChanged. _unitfilling makes that
						// handler ignore these changes, and finally always resets it.
						_unitfilling = true;
						cb_unit.Items.Clear();
						cb_unit.Items.Add(LanguageSupport.Instance().Translate("@TR_UNITCONVERSION_SYSTEMDEFAULT"));
						foreach (string s in convs)
						{
							cb_unit.Items.Add(s);
						}

						// An empty current unit is treated the same as the system default.
						if (string.IsNullOrEmpty(this.stv.DataSource[hittest.RowIndex].CurrentUnit))
						{
							// when there is no unit at all, its the same as if system default is selected
							cb_unit.SelectedIndex = 0;
						}
						else
						{
							string unit = this.stv.DataSource[hittest.RowIndex].CurrentUnit;
							cb_unit.Text = LanguageSupport.Instance().TranslateEntryWithDefault(unit, unit);
						}

						cb_unit.Top = (int)this.stv.DataSource[hittest.RowIndex].StartY;
						cb_unit.Left = (int)this.stv.UnitColumnXStart;
						cb_unit.Width = (int)(this.stv.UnitColumnXEnd - this.stv.UnitColumnXStart);
						cb_unit.Height = (int)(this.stv.DataSource[hittest.RowIndex].EndY - this.stv.DataSource[hittest.RowIndex].StartY);
						_rowindex = hittest.RowIndex;
						cb_unit.Visible = true;
					}
					else
					{
						cb_unit.Visible = false;
					}
				}
				catch(Exception)
				{
					cb_unit.Visible = false;
				}
				finally
				{
					_unitfilling = false;
				}
			}
			else
			{
				cb_unit.Visible = false;
			}
		}

		private void TableContainer_MouseMove(object sender, MouseEventArgs e)
		{
			this._mpos = e.Location;
			switch ( this._state )
			{
				case TableState.ColumnHeaderSelect:
					this.MsMove_ColumnHeaderSelect( e );
					break;

				case TableState.ColumnDrag:
					this.MsMove_ColumnDrag( e );
					break;

				case TableState.ColumnLineDrag:
				case TableState.NameColumnLineDrag:
				case TableState.UnitColumnLineDrag:
					this.MsMove_ColumnLineDrag( e );
					break;

				case TableState.HeaderRowLineDrag:
					this.MsMove_HeaderRowLineDrag( e );
					break;

				case TableState.CellSelect:
					this.MsMove_CellSelect( e );
					break;

				case TableState.RowHeaderSelect:
					this.MsMove_RowHeaderSelect( e );
					break;

				case TableState.RowDrag:
					this.MsMove_RowDrag( e );
					break;

				case TableState.None:
					this.MsMove_None( e );
					break;
			}

			this.PleaseRefresh();
		}

		private void MsUp_ColumnDrag(MouseEventArgs e)
		{
			_state = TableState.None;
			this.Redraw = true;
			int id = this._dragIndex;

			// don't drag in selected area
			if ( id >= stv.Selection.Left && id <= stv.Selection.Right )
			{
				return;
			}

			// The command is built while the old column order still stands, before the list is
			// rebuilt below.
			ICommand command = new Commands.ColumnsReorderedCommand( GSE.Project, this );

			// this looks like no-no, but actually we build new collection from reordered old collection
			List<ColumnDescriptor> col2 = new List<ColumnDescriptor>( Columns );
			Columns.Clear();

			// select correct column order
			int left = id, selll = stv.Selection.Left, sellr = stv.Selection.Right;
			if ( id > stv.Selection.Left )
			{
				left = stv.Selection.Left;
				selll = stv.Selection.Right;
				sellr = id;
			}

			// move columns over
			for ( int i = 0; i < left; i++ )
			{
				this.Columns.Add( col2[ i ] );
			}

			for ( int i = selll; i < sellr; i++ )
			{
				this.Columns.Add( col2[ i ] );
			}

			for ( int i = left; i < selll; i++ )
			{
				this.Columns.Add( col2[ i ] );
			}

			for ( int i = sellr; i < col2.Count; i++ )
			{
				this.Columns.Add( col2[ i ] );
			}

			Sumo.Support.Undomanager.UndoManager.Instance.Execute( command );

			// fix drawing
			this.stv.ClearSelection();
			this.RefreshColumns();
			this.Redraw = false;
		}

		private void MsUp_ColumnLineDrag(MouseEventArgs e)
		{
			this.MsMove_ColumnLineDrag( e );
			this._state = TableState.None;

			// prepare and execute message
			if ( this.stv.Selection.Top == -1 && this.stv.Selection.Left <= this._colindex && this.stv.Selection.Right > this._colindex )
			{
				// A double-click on a column line autosizes the columns instead of using the
				// dragged position. _doubleclicked is cleared on every MouseUp.
				if ( this._doubleclicked )
				{
					Graphics gr = this.CreateGraphics();
					Sumo.Support.Undomanager.UndoManager.Instance.BeginGroupCommandExecution( new GroupCommand() );
					for ( int i = this.stv.Selection.Left; i < this.stv.Selection.Right; i++ )
					{
						float w = this.GetColumnAutosizeWidth( gr, i );
						Sumo.Support.Undomanager.UndoManager.Instance.Execute( new Commands.ColumnResizeCommand( GSE.Project, this, i, w ) );
					}
					Sumo.Support.Undomanager.UndoManager.Instance.FinishGroupCommandExecution();
					gr.Dispose();
				}
				else
				{
					// group resize columns
					float width = ( this._dragMid - this.GetColumnStartX( this.stv.Selection.Left ) ) / ( this._colindex - this.stv.Selection.Left + 1 );
					Sumo.Support.Undomanager.UndoManager.Instance.BeginGroupCommandExecution( new GroupCommand() );
					for ( int i = this.stv.Selection.Left; i < this.stv.Selection.Right; i++ )
					{
						Sumo.Support.Undomanager.UndoManager.Instance.Execute( new Commands.ColumnResizeCommand( GSE.Project, this, i, width ) );
					}
					Sumo.Support.Undomanager.UndoManager.Instance.FinishGroupCommandExecution();
				}
			}
			else
			{
				float width;
				if ( this._doubleclicked )
				{
					Graphics gr = this.CreateGraphics();
					width = this.GetColumnAutosizeWidth( gr, this._colindex );
					gr.Dispose();
				}
				else
				{
					width = this._dragMid - this.GetColumnStartX( this._colindex );
				}

				this.Redraw = true;

				// An unchanged width adds no undo entry.
				if ( width != this.GetColumnWidth( this._colindex ) )
				{
					// resize column
					Sumo.Support.Undomanager.UndoManager.Instance.Execute( new Commands.ColumnResizeCommand( GSE.Project, this, this._colindex, width ) );
				}
			}

			RefreshColumns();
			this.Redraw = false;
		}

		private void MsUp_HeaderRowLineDrag(MouseEventArgs e)
		{
			// reset to first move and than add checks
			MsMove_HeaderRowLineDrag( e );
			_state = TableState.None;

			float width;
			if ( this._doubleclicked )
			{
				// A double-click on the header line stores 0 as the title height override instead
				// of a dragged height.
				width = 0;
			}
			else
			{
				width = this._dragMid;
			}

			this.Redraw = true;

			// resize column - set override
			if ( width != stv.TitleHeightOverride )
			{
				stv.TitleHeightOverride = width;
			}

			this.RefreshColumns();
			this.Redraw = false;
		}

		private void MsUp_RowDrag(MouseEventArgs e)
		{
			_state = TableState.None;
			this.Redraw = true;
			int id = this._dragIndex;

			// don't drag in selected area
			if ( id >= stv.Selection.Top && id <= stv.Selection.Bottom )
			{
				return;
			}

			ICommand command = new Commands.RowsReorderedCommand( GSE.Project, this._tab );

			// this looks like no-no, but actually we build new collection from reordered old collection
			List<OutputRow> rows2 = new List<OutputRow>( Rows );
			Rows.Clear();

			// select correct column order
			int left = id, selll = this.stv.Selection.Top, sellr = this.stv.Selection.Bottom;
			if ( id > this.stv.Selection.Top )
			{
				left = this.stv.Selection.Top;
				selll = this.stv.Selection.Bottom;
				sellr = id;
			}

			// move columns over
			for ( int i = 0; i < left; i++ )
			{
				this.Rows.Add( rows2[ i ] );
			}

			for ( int i = selll; i < sellr; i++ )
			{
				this.Rows.Add( rows2[ i ] );
			}

			for ( int i = left; i < selll; i++ )
			{
				this.Rows.Add( rows2[ i ] );
			}

			for ( int i = sellr; i < rows2.Count; i++ )
			{
				this.Rows.Add( rows2[ i ] );
			}

			Sumo.Support.Undomanager.UndoManager.Instance.Execute( command );

			// fix drawing
			this.stv.ClearSelection();
			this.RefreshColumns();
			this.Redraw = false;
		}

		private void TableContainer_MouseUp(object sender, MouseEventArgs e)
		{
			switch ( this._state )
			{
				case TableState.ColumnDrag:
					MsUp_ColumnDrag( e );
					break;

				case TableState.ColumnLineDrag:
				case TableState.NameColumnLineDrag:
				case TableState.UnitColumnLineDrag:
					MsUp_ColumnLineDrag( e );
					break;

				case TableState.HeaderRowLineDrag:
					MsUp_HeaderRowLineDrag( e );
					break;

				case TableState.RowDrag:
					MsUp_RowDrag( e );
					break;

				default:
					this._state = TableState.None;
					break;
			}

			this._doubleclicked = false;
			this.PleaseRefresh();
		}

		private void TableContainer_MouseDoubleClick(object sender, MouseEventArgs e)
		{
			if ( e.Button == MouseButtons.Left )
			{
				_doubleclicked = true;
			}
		}
		#endregion

		#region other event handlers
		/// <summary>
		/// While a press is active, this timer scrolls when the pointer is within MoveMargin of an
		/// edge. It then replays a MouseMove so the selection or drag follows the new offset.
		/// </summary>
		private void tm_scroller_Tick(object sender, EventArgs e)
		{
			Point pp = this.PointToClient( Cursor.Position );

			// bug fix: when tick period = 0 => infinite loop.
			if ( Constants.TableChart.MoveSpeed < 1 )
			{
				tm_scroller.Stop();
				return;
			}

			if ( _state == TableState.None )
			{
				return;
			}

			PointF topleft = new PointF( Constants.TableChart.MoveMargin, Constants.TableChart.MoveMargin );
			PointF botright = new PointF( this.Width - Constants.TableChart.MoveMargin, this.Height - Constants.TableChart.MoveMargin );

			// move in horizontal, range is very important, otherwise waste of power
			if ( pp.X > botright.X )
			{
				// Each step is clamped so Value never goes past Maximum or Minimum.
				if ( hscroll.Maximum - Constants.TableChart.MoveSpeed > hscroll.Value )
				{
					hscroll.Value += Constants.TableChart.MoveSpeed;
				}
				else
				{
					hscroll.Value = hscroll.Maximum;
				}

				stv.HorizontalOffset = (int) hscroll.Value;
				this.Redraw = true;
			}

			if ( pp.X < topleft.X )
			{
				if ( hscroll.Minimum + Constants.TableChart.MoveSpeed < hscroll.Value )
				{
					hscroll.Value -= Constants.TableChart.MoveSpeed;
				}
				else
				{
					hscroll.Value = hscroll.Minimum;
				}

				stv.HorizontalOffset = (int) hscroll.Value;
				this.Redraw = true;
			}

			// move in vertical, range is very important, otherwise waste of power
			if ( pp.Y > botright.Y )
			{
				if ( vscroll.Maximum - Constants.TableChart.MoveSpeed > vscroll.Value )
				{
					vscroll.Value += Constants.TableChart.MoveSpeed;
				}
				else
				{
					vscroll.Value = vscroll.Maximum;
				}

				stv.VerticalOffset = (int) vscroll.Value;
				this.Redraw = true;
			}

			if ( pp.Y < topleft.Y )
			{
				if ( vscroll.Minimum + Constants.TableChart.MoveSpeed < vscroll.Value )
				{
					vscroll.Value -= Constants.TableChart.MoveSpeed;
				}
				else
				{
					vscroll.Value = hscroll.Minimum;
				}

				stv.VerticalOffset = (int) vscroll.Value;
				this.Redraw = true;
			}

			// A fake left-button move at the current pointer updates the state as if the mouse had
			// moved.
			TableContainer_MouseMove( this, new MouseEventArgs( MouseButtons.Left, 0, pp.X, pp.Y, 0 ) );
		}

		private void TableContainer_MouseLeave(object sender, EventArgs e)
		{
			tm_scroller.Stop();

			Point pp = this.PointToClient( Cursor.Position );

			// hide decimal control if mouse is not hovering it
			if ( pp.X < dc_decimals.Left || pp.Y < dc_decimals.Top || pp.X >= dc_decimals.Right || pp.Y >= dc_decimals.Bottom )
			{
				dc_decimals.Visible = false;
			}
		}

		/// <summary>
		/// Auto-scroll runs only while the pointer is over the control. MouseLeave stops it.
		/// </summary>
		private void TableContainer_MouseEnter(object sender, EventArgs e)
		{
			tm_scroller.Start();
		}

		/// <summary>reselects selection by using tracked correct position and selecting from there</summary>
		private void Reselect()
		{
			// With Shift, the rectangle spans from the anchor (_colindex, _rowindex) to the new
			// cursor cell. Without Shift, the cursor cell becomes the new anchor.
			if ( ModifierKeys.HasFlag( Keys.Shift ) )
			{
				this.stv.Selection = DConv.FixRectangle( _lastcolindex, _lastrowindex, _colindex - _lastcolindex, _rowindex - _lastrowindex, 1, 1 );
			}
			else
			{
				this._colindex = this._lastcolindex;
				this._rowindex = this._lastrowindex;
				this.stv.Selection = new Rectangle( _lastcolindex, _lastrowindex, 1, 1 );
			}

			if ( _lastcolindex >= 0 && _lastcolindex < this.Columns.Count )
			{
				// This scrolls just far enough to bring a cursor cell hidden under the name column
				// or the unit column into view. The offset is applied only if it fits the
				// scrollbar range.
				if ( this.Columns[ _lastcolindex ].StartX < stv.CalculatedNameWidth )
				{
					float val = this.stv.HorizontalOffset - this.stv.CalculatedNameWidth + this.Columns[ _lastcolindex ].StartX;
					if ( val >= hscroll.Minimum && val <= hscroll.Maximum )
					{
						hscroll.Value = stv.HorizontalOffset = (int) val;
					}
				}
				else if ( this.Columns[ _lastcolindex ].EndX > this.stv.UnitColumnXStart )
				{
					float val = this.stv.HorizontalOffset - this.stv.UnitColumnXStart + this.Columns[ _lastcolindex ].EndX;
					if ( val >= hscroll.Minimum && val <= hscroll.Maximum )
					{
						hscroll.Value = stv.HorizontalOffset = (int) val;
					}
				}
			}

			if ( _lastrowindex >= 0 && _lastrowindex < this.Rows.Count )
			{
				if ( this.Rows[ _lastrowindex ].StartY < stv.ItemHeight )
				{
					float val = this.stv.VerticalOffset - this.stv.ItemHeight + this.Rows[ _lastrowindex ].StartY;
					if ( val >= vscroll.Minimum && val <= vscroll.Maximum )// prevent wrong scrolling
					{
						vscroll.Value = stv.VerticalOffset = (int) ( val );
					}
				}
				else if ( this.Rows[ _lastrowindex ].EndY > this.stv.Height )
				{
					float val = this.stv.VerticalOffset - this.stv.Height + this.Rows[ _lastrowindex ].EndY;
					if ( val >= vscroll.Minimum && val <= vscroll.Maximum )// prevent wrong scrolling
					{
						vscroll.Value = stv.VerticalOffset = (int) ( val );
					}
				}
			}

			this.RefreshData();
		}

		/// <summary>Handles keystrokes</summary>
		/// <param name="msg">window message received</param>
		/// <param name="keyData">keys modifiers repeat</param>
		/// <returns></returns>
		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			// nothing being moved right now
			if ( this._state == TableState.None )
			{
				// ctrl + c - copy string to clipboard
				if ( ModifierKeys.HasFlag( Keys.Control ) )
				{
					// The low word of WParam holds the virtual key code: 67 is C and 65 is A.
					if ( (ushort)(int) msg.WParam == 67 && this.stv.SomethingSelected() )
					{
						StringBuilder sb = new StringBuilder();

						//concat the selection as tabulated literals
						for ( int r = this.stv.Selection.Top; r < this.stv.Selection.Bottom; r++ )
						{
							for ( int c = this.stv.Selection.Left; c < this.stv.Selection.Right; c++ )
							{
								sb.Append( this.stv.GetCellContent( c, r ) );
								if ( c < stv.Selection.Right - 1 )
								{
									sb.Append( '\t' );
								}
								else
								{
									sb.Append( Environment.NewLine );
								}
							}
						}
						SumoGUITools.Support.ClipboardWrapper.SetText(sb.ToString());
						return true;
					}

					//select all table
					if ( (ushort)(int) msg.WParam == 65 )
					{
						// Select all covers the name and unit columns (width Count+2) and the
						// header row (Top -1, height Rows+1).
						this.stv.Selection = new Rectangle( -1, -1, Columns.Count + 2, Rows.Count + 1 );
						this.RefreshData();
						return true;
					}
				}

				// left
				if ( (int) msg.WParam == 37 )
				{
					this._lastcolindex--;
					// The cursor column may range from -1 (the name column) to Count (the unit
					// column).
					if ( this._lastcolindex < -1 )
					{
						this._lastcolindex = -1;
					}

					Reselect();

					return true;
				}

				// right
				if ( (int) msg.WParam == 39 )
				{
					this._lastcolindex++;
					if ( this._lastcolindex > this.Columns.Count )
					{
						this._lastcolindex = this.Columns.Count;
					}

					Reselect();

					return true;
				}

				// up
				if ( (int) msg.WParam == 38 )
				{
					this._lastrowindex--;
					// The cursor row may range from -1 (the header) to the last data row.
					if ( this._lastrowindex < -1 )
					{
						this._lastrowindex = -1;
					}

					Reselect();

					return true;
				}

				// down
				if ( (int) msg.WParam == 40 )
				{
					this._lastrowindex++;
					if ( this._lastrowindex >= this.Rows.Count )
					{
						this._lastrowindex = this.Rows.Count - 1;
					}

					Reselect();

					return true;
				}

				//esc
				if ( (int) msg.WParam == 27 )
				{
					this.stv.ClearSelection();
					this.RefreshData();
					return true;
				}
			}

			return base.ProcessCmdKey( ref msg, keyData );
		}

		private void dc_decimals_MoreDecimals(object sender, EventArgs e)
		{
			// _rowindex is the row last hovered in MsMove_None, where the decimal control was
			// placed.
			IFormatter col = this.stv.DataSource[_rowindex].Formatter;
			col.Decimals = col.Decimals + 1; // property changed event is auto-redraw
			this.Refresh();
		}

		private void dc_decimals_LessDecimals(object sender, EventArgs e)
		{
			IFormatter col = this.stv.DataSource[_rowindex].Formatter;
			col.Decimals = col.Decimals - 1; // property changed event is auto-redraw
			this.Refresh();
		}

		private void jumpToUnitToolStripMenuItem_Click( object sender, EventArgs e )
		{
			// Columns without a variable or owning unit have nothing to jump to, so the user is
			// told instead.
			if ( stv.Columns[ _colindex ].Reference == null || stv.Columns[ _colindex ].Reference.OwnerUnit == null )
			{
				SumoMessageBox.Show( LanguageSupport.Instance().Translate( "@TR_TABLEVIEW_NOUNITASSOCIATEDWITHCOLUMN" ), LanguageSupport.Instance().Translate( "@TR_GUI_INFO_TITLE" ),
					MessageBoxButtons.OK, MessageBoxIcon.Information );
				return;
			}

			GSE.DrawingBoard.PlantView.Selected = stv.Columns[ _colindex ].Reference.OwnerUnit;
			GSE.DrawingBoard.PlantView.ClearUnitSelection();
			GSE.DrawingBoard.PlantView.AddUnitToSelection( GSE.DrawingBoard.PlantView.Selected );
			GSE.DrawingBoard.PlantView.Ev_SelectionChanged( false );

			GSE.DrawingBoard.JumpToUnit( GSE.DrawingBoard.PlantView.Selected );
		}

		private void mi_copy_Click(object sender, EventArgs e)
		{
			// The menu copy sends Ctrl+C to itself, so ProcessCmdKey does the copying and both
			// paths give the same text.
			SendKeys.SendWait( "^C" );
		}

		private void mi_varToOpt_Click( object sender, EventArgs e )
		{
			if ( GSE.Engine.IsModelLoaded == false )
			{
				return;
			}

			if ( this.stv.SomethingSelected() )
			{
				// collect every variable that's in selection
				List<VariableItem> varoptlist = new List<VariableItem>();
				// Only non-array variable columns are offered to the optimiser, and the selection
				// is clipped to data rows and variable columns.
				for ( int c = Math.Max( 0, stv.Selection.Left ); c < Math.Min( stv.Columns.Count, stv.Selection.Right ); c++ )	// loop through selected columns
				{
					ColumnDescriptor cold = stv.Columns[ c ];
					if ( cold.Reference != null && cold.Reference.ArrayIndex < 0 )
					{
						string ns = cold.Reference.NameSpace;
						for ( int r = Math.Max( 0, stv.Selection.Top ); r < Math.Min( stv.DataSource.Count, stv.Selection.Bottom ); r++ )	// loop through selected rows
						{
							OutputRow orow = stv.DataSource[ r ];
							if ( orow.Variable != null )
							{
								string fullname = ns + orow.Variable.Symbol;
								VariableItem item = VariableItem.Create(GSE.Engine, GSE.WorkingTable, fullname, 0);
								varoptlist.Add( item );
							}
						}
					}
				}

				GSE.Simulate.CurrentScenario.ObjFunTab.AddVariable( varoptlist );
			}
		}

		bool _unitfilling = false;
		private void cb_unit_SelectedIndexChanged( object sender, EventArgs e )
		{
			if ( _unitfilling )
			{
				return;
			}

			// "!!SystemDefault!!" is the marker for the default unit, and this code also uses it
			// in CreateRow and RegisterListeners.
			string toset = "!!SystemDefault!!";
			if (cb_unit.SelectedIndex > 0)
			{
				toset = cb_unit.Text;
				// The box shows translated names, so the chosen text is mapped back to the
				// untranslated unit key. If no conversion matches, the displayed text itself is
				// used.
				foreach (string unit in UnitConverter.MasterInstance.GetAvailableConversions(this.stv.DataSource[_rowindex].InCodeUnit))
				{
					if (LanguageSupport.Instance().TranslateEntryWithDefault(unit, unit) == toset)
					{
						toset = unit;
						break;
					}
				}
			}

			try
			{
				// Selecting the current unit again adds no undo entry.
				if (this.stv.DataSource[_rowindex].CurrentUnit != toset)
				{
					UndoManager.Instance.Execute(new Commands.ChangeUnitCommand(_tab, this.stv.DataSource[_rowindex], toset));
				}
			}
			catch(Exception)
			{
				return;
			}
			finally
			{
				// The combobox is hidden even when the command throws, so it does not keep
				// covering the cell.
				cb_unit.Visible = false; // so combobox won't cover the cell
				this.Redraw = true;
				this.PleaseRefresh();
			}
		}
		#endregion

		#region resize of user control event handlers

		private void TableContainer_Resize(object sender, EventArgs e)
		{
			try
			{
				GSE.Logger.LogDebug("GUI_OPERATION", "RESIZE: tablechart");
				CalcHorizontalScrollBar(false);
				if (CalcVerticalScrollBar() && CalcHorizontalScrollBar(hscroll.Visible))
				{
					CalcVerticalScrollBar();
				}
			}
			catch (Exception ex)
			{
				GSE.Logger.LogError("GUI_OPERATION", "Resize Error");
				GSE.Logger.LogException(ex);
				SumoMessageBox.Show("Resize error occured. Please send the log to support@helpdesk.example (logs are found at View->Directories->Logs)");
			}
		}

		#endregion
		#endregion

		#region system overrides
		public override string ToString()
		{
			return this.Parent.Text;
		}

        protected override void Dispose( bool disposing )
        {
            // The engine and language singletons hold handlers to this control, so they are
            // removed on every dispose.
            GSE.Engine.SystemStateLoaded.Unregister( this.Engine_SystemStateLoaded );
            Support.Conversion.LanguageSupport.Instance().LanguageChanged.Unregister( this.TableContainer_LanguageChanged );

            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.cm_column = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.mi_delcol = new System.Windows.Forms.ToolStripMenuItem();
            this.jumpToUnitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_copy_column = new System.Windows.Forms.ToolStripMenuItem();
            this.cm_row = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.mi_delrow = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_copy_row = new System.Windows.Forms.ToolStripMenuItem();
            this.tm_scroller = new System.Windows.Forms.Timer(this.components);
            this.cm_cell = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.mi_copy = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_varToOpt = new System.Windows.Forms.ToolStripMenuItem();
            this.cb_unit = new System.Windows.Forms.ComboBox();
            this.vscroll = new Sumo.GUI.Basic.ScrollBars.DyScrollBar();
            this.hscroll = new Sumo.GUI.Basic.ScrollBars.DyScrollBar();
            this.dc_decimals = new Sumo.GUI.Basic.DecimalControls.DecimalControl();
            this.cm_column.SuspendLayout();
            this.cm_row.SuspendLayout();
            this.cm_cell.SuspendLayout();
            this.SuspendLayout();
            // 
            // cm_column
            // 
            this.cm_column.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.cm_column.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mi_delcol,
            this.jumpToUnitToolStripMenuItem,
            this.mi_copy_column});
            this.cm_column.Name = "cm_column";
            this.cm_column.Size = new System.Drawing.Size(151, 70);
            // 
            // mi_delcol
            // 
            this.mi_delcol.Name = "mi_delcol";
            this.mi_delcol.Size = new System.Drawing.Size(150, 22);
            this.mi_delcol.Text = "delete column";
            this.mi_delcol.Click += new System.EventHandler(this.mi_delcol_Click);
            // 
            // jumpToUnitToolStripMenuItem
            // 
            this.jumpToUnitToolStripMenuItem.Name = "jumpToUnitToolStripMenuItem";
            this.jumpToUnitToolStripMenuItem.Size = new System.Drawing.Size(150, 22);
            this.jumpToUnitToolStripMenuItem.Text = "jump to unit";
            this.jumpToUnitToolStripMenuItem.Click += new System.EventHandler(this.jumpToUnitToolStripMenuItem_Click);
            // 
            // mi_copy_column
            // 
            this.mi_copy_column.Name = "mi_copy_column";
            this.mi_copy_column.Size = new System.Drawing.Size(150, 22);
            this.mi_copy_column.Text = "copy";
            this.mi_copy_column.Click += new System.EventHandler(this.mi_copy_Click);
            // 
            // cm_row
            // 
            this.cm_row.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.cm_row.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mi_delrow,
            this.mi_copy_row});
            this.cm_row.Name = "cm_row";
            this.cm_row.Size = new System.Drawing.Size(130, 48);
            // 
            // mi_delrow
            // 
            this.mi_delrow.Name = "mi_delrow";
            this.mi_delrow.Size = new System.Drawing.Size(129, 22);
            this.mi_delrow.Text = "delete row";
            this.mi_delrow.Click += new System.EventHandler(this.mi_delrow_Click);
            // 
            // mi_copy_row
            // 
            this.mi_copy_row.Name = "mi_copy_row";
            this.mi_copy_row.Size = new System.Drawing.Size(129, 22);
            this.mi_copy_row.Text = "copy_a";
            this.mi_copy_row.Click += new System.EventHandler(this.mi_copy_Click);
            // 
            // tm_scroller
            // 
            this.tm_scroller.Interval = 50;
            this.tm_scroller.Tick += new System.EventHandler(this.tm_scroller_Tick);
            // 
            // cm_cell
            // 
            this.cm_cell.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.cm_cell.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mi_copy,
            this.mi_varToOpt});
            this.cm_cell.Name = "cm_cell";
            this.cm_cell.Size = new System.Drawing.Size(181, 70);
            // 
            // mi_copy
            // 
            this.mi_copy.Name = "mi_copy";
            this.mi_copy.Size = new System.Drawing.Size(180, 22);
            this.mi_copy.Text = "copy";
            this.mi_copy.Click += new System.EventHandler(this.mi_copy_Click);
            // 
            // mi_varToOpt
            // 
            this.mi_varToOpt.Name = "mi_varToOpt";
            this.mi_varToOpt.Size = new System.Drawing.Size(180, 22);
            this.mi_varToOpt.Text = "variable to optimize";
            this.mi_varToOpt.Click += new System.EventHandler(this.mi_varToOpt_Click);
            // 
            // cb_unit
            // 
            this.cb_unit.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cb_unit.FormattingEnabled = true;
            this.cb_unit.Location = new System.Drawing.Point(170, 3);
            this.cb_unit.Margin = new System.Windows.Forms.Padding(2);
            this.cb_unit.Name = "cb_unit";
            this.cb_unit.Size = new System.Drawing.Size(92, 21);
            this.cb_unit.TabIndex = 5;
            this.cb_unit.Visible = false;
            this.cb_unit.SelectedIndexChanged += new System.EventHandler(this.cb_unit_SelectedIndexChanged);
            // 
            // vscroll
            // 
            this.vscroll.AttachedToControl = null;
            this.vscroll.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(240)))), ((int)(((byte)(240)))), ((int)(((byte)(240)))));
            this.vscroll.Bounded = true;
            this.vscroll.ButtonArea = 20F;
            this.vscroll.LargeViewProportion = 0.5F;
            this.vscroll.Location = new System.Drawing.Point(371, 12);
            this.vscroll.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.vscroll.Name = "vscroll";
            this.vscroll.PreferredMaximum = 100F;
            this.vscroll.PreferredMinimum = 0F;
            this.vscroll.Size = new System.Drawing.Size(15, 373);
            this.vscroll.SmallChange = 1F;
            this.vscroll.TabIndex = 7;
            this.vscroll.Value = 0F;
            this.vscroll.Vertical = true;
            this.vscroll.ViewArea = 20F;
            this.vscroll.WheelShift = false;
            this.vscroll.WheelViewProportion = 0.000833F;
            // 
            // hscroll
            // 
            this.hscroll.AttachedToControl = null;
            this.hscroll.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(240)))), ((int)(((byte)(240)))), ((int)(((byte)(240)))));
            this.hscroll.Bounded = true;
            this.hscroll.ButtonArea = 20F;
            this.hscroll.LargeViewProportion = 0.5F;
            this.hscroll.Location = new System.Drawing.Point(22, 132);
            this.hscroll.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.hscroll.Name = "hscroll";
            this.hscroll.PreferredMaximum = 100F;
            this.hscroll.PreferredMinimum = 0F;
            this.hscroll.Size = new System.Drawing.Size(344, 16);
            this.hscroll.SmallChange = 1F;
            this.hscroll.TabIndex = 6;
            this.hscroll.Value = 0F;
            this.hscroll.Vertical = false;
            this.hscroll.ViewArea = 20F;
            this.hscroll.WheelShift = true;
            this.hscroll.WheelViewProportion = 0.000833F;
            // 
            // dc_decimals
            // 
            this.dc_decimals.Location = new System.Drawing.Point(141, 57);
            this.dc_decimals.Margin = new System.Windows.Forms.Padding(4);
            this.dc_decimals.Name = "dc_decimals";
            this.dc_decimals.Size = new System.Drawing.Size(40, 20);
            this.dc_decimals.TabIndex = 4;
            this.dc_decimals.Visible = false;
            // 
            // TableContainer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.vscroll);
            this.Controls.Add(this.hscroll);
            this.Controls.Add(this.cb_unit);
            this.Controls.Add(this.dc_decimals);
            this.Name = "TableContainer";
            this.Size = new System.Drawing.Size(426, 150);
            this.ClientSizeChanged += new System.EventHandler(this.TableContainer_ClientSizeChanged);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.TableContainer_Paint);
            this.MouseClick += new System.Windows.Forms.MouseEventHandler(this.TableContainer_MouseClick);
            this.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.TableContainer_MouseDoubleClick);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.TableContainer_MouseDown);
            this.MouseEnter += new System.EventHandler(this.TableContainer_MouseEnter);
            this.MouseLeave += new System.EventHandler(this.TableContainer_MouseLeave);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.TableContainer_MouseMove);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.TableContainer_MouseUp);
            this.Resize += new System.EventHandler(this.TableContainer_Resize);
            this.cm_column.ResumeLayout(false);
            this.cm_row.ResumeLayout(false);
            this.cm_cell.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        #endregion
    }
}
