/*
 * Shows the results of a model check as grids on a two-tab control and offers painted FINISH and
 * RECHECK buttons. On Enter, printTable reads the layout of the "Model" sheet in the process code
 * workbook and fills the V, Balance and El grids from the name/value pairs in
 * XmlCompiler.DataFromSumo, matching result names by fixed prefixes and suffixes.
 * ShowCalculatedVariables expands the process unit code, keeps the calculated variable codes, and
 * lists them grouped by table, taking values from XmlCompiler.CalculatedVariablesFromSumo. Resize
 * lays out every control relative to the tool and tab sizes. UpdateBalanceTable colours the
 * balance cells once at Enter; the calculated variables grid is only styled and pruned when its
 * tab is selected.
 */
using SumoGUITools.Controls;
using AlriBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using XlRipper.Reader;
using ProcessCodeTranslator;
using ProcessCodeReader;

namespace ModelChecker.Pages
{
    /// <summary>
    /// A tool state: Enter builds and fills every control, Paint draws and registers the two
    /// buttons, ButtonPressed reacts to them, and Leave takes the tab control off the tool again.
    /// </summary>
    internal class TablePage : ISumoToolState
    {
        /// <summary>
        /// Shared environment that supplies the Init page (paths, titles, flags), XmlCompiler
        /// (results and PreProcessor), Settings and Tool; it is also how RECHECK switches the
        /// active state.
        /// </summary>
        ToolEnvironment _env;
        public TablePage(ToolEnvironment env) 
        {
            _env = env;
        }

        /// <summary>
        /// These controls stay null until InitialiseTables runs at the start of Enter, and each
        /// Enter replaces them with new instances; Resize, Leave and the update methods dereference
        /// them, so they must only run after Enter.
        /// </summary>
        Label LabelModelTitle { get; set; }
        GroupBox SumoGBEl { get; set; }
        DataGridView SumoDataGridViewEl { get; set; }
        GroupBox SumoGBV { get; set; }
        DataGridView SumoDataGridViewV { get; set; }
        GroupBox SumoGBBalance { get; set; }
        DataGridView SumoDataGridViewBalance { get; set; }
        GroupBox SumoGBCalculatedVariables { get; set; }
        DataGridView SumoDataGridViewCalculatedVariables { get; set; }
        DoubleBufferedTabControl tbcResult { get; set; }
        TabPage modelContinuityPage { get; set; }
        TabPage cVarPage { get; set; }



        /// <summary>
        /// Handles the painted FINISH and RECHECK buttons. RECHECK reloads the model file and, when
        /// it still validates, hands control back to the XmlCompiler state, so the model is checked
        /// again. Any other button name is ignored.
        /// </summary>
        public void ButtonPressed(SumoGUITools.Controls.SumoTool st, string button)
        {
            switch (button)
            {
                case "FINISH":
                    // FINISH ends the whole application, not only this state.
                    Application.Exit();
                    break;
                case "RECHECK":
                    // Reloads and re-validates the model file; when the check does not come back
                    // Ok, the page stays active and the tables keep their current contents.
                    _env.Init.InitModelFile();
                    if (_env.Init.StateCheck == InitPage.CheckState.Ok)
                        _env.Tool.State = _env.XmlCompiler;
                    break;
            }
        }

     
        /// <summary>
        /// Applies the look shared by all four grids. With selectionCell true, clicks select whole
        /// rows and several rows can be selected; with false the current selection is cleared and
        /// only single selection is allowed. The grid is read-only and has no new-row placeholder,
        /// so Rows.Count equals the number of bound data rows, which the loops in the update and
        /// removal methods rely on.
        /// </summary>
        private void SetUpDataGridView(DataGridView myDatagrid, bool selectionCell = true)
        {
            DataGridViewCellStyle headerStyle = myDatagrid.ColumnHeadersDefaultCellStyle;

            headerStyle.BackColor = Color.Navy;
            headerStyle.ForeColor = Color.White;
            headerStyle.Font = new Font(myDatagrid.Font, FontStyle.Bold);
            // Row heights follow the wrapped text of the displayed cells, together with the
            // WrapMode set below, so long names grow a row instead of being cut off.
            myDatagrid.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.DisplayedCellsExceptHeaders;
            myDatagrid.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.Single;
            myDatagrid.CellBorderStyle = DataGridViewCellBorderStyle.Single;
            myDatagrid.GridColor = SystemColors.ActiveBorder;
            if (selectionCell)
            {
                myDatagrid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
                myDatagrid.MultiSelect = true;
            }
            else
            {
                myDatagrid.ClearSelection();
                myDatagrid.MultiSelect = false;
            }
            myDatagrid.BackgroundColor = Color.White;
            myDatagrid.DefaultCellStyle.WrapMode = DataGridViewTriState.True;
            myDatagrid.RowHeadersVisible = false;
            myDatagrid.AllowUserToAddRows = false;
            myDatagrid.ReadOnly = true;
            myDatagrid.Dock = DockStyle.Fill;
            // One handler per grid: every grid is created fresh in InitialiseTables and passed
            // here once.
            myDatagrid.KeyDown += new KeyEventHandler(dataGridView_KeyDown);
        }

        /// <summary>
        /// Ctrl+A selects every row of the grid that raised the key event. It forces full-row
        /// selection first, so it also works on a grid set up with selectionCell false. Setting
        /// Handled keeps the grid from running its own Ctrl+A handling afterwards.
        /// </summary>
        private void dataGridView_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Control && e.KeyCode == Keys.A)
            {
                DataGridView dataGridView = (DataGridView)sender;
                dataGridView.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
                dataGridView.BeginEdit(true);
                foreach (DataGridViewRow row in dataGridView.Rows)
                {
                    row.Selected = true;
                }
                dataGridView.EndEdit();
                e.Handled = true;
            }
        }
        /// <summary>
        /// Creates every control hidden and unparented; Enter adds them to the tool, group boxes
        /// and tab pages afterwards. The group box titles come from the table titles held by the
        /// Init page, which are the same strings printTable searches for in the model sheet.
        /// </summary>
        private void InitialiseTables()
        {
            LabelModelTitle = new Label();
            LabelModelTitle.Name = "labelTitle";
            LabelModelTitle.Visible = false;

            SumoDataGridViewEl = new DataGridView();
            SumoDataGridViewEl.ResumeLayout();
            SumoDataGridViewEl.Name = "dataGridViewEl";
            SetUpDataGridView(SumoDataGridViewEl);
            SumoDataGridViewEl.Visible = false;
            SumoGBEl = new GroupBox();
            SumoGBEl.Text = _env.Init.elTableTitle;

            SumoDataGridViewV = new DataGridView();
            SumoDataGridViewV.ResumeLayout();
            SumoDataGridViewV.Name = "dataGridViewV";
            SetUpDataGridView(SumoDataGridViewV);
            SumoDataGridViewV.Visible = false;

            SumoGBV = new GroupBox();
            SumoGBV.Text = _env.Init.vTableTitle;

            SumoDataGridViewBalance = new DataGridView();
            SumoDataGridViewBalance.ResumeLayout();
            SumoDataGridViewBalance.Name = "dataGridViewBalance";
            // The balance grid uses single selection with nothing preselected, so no selection
            // highlight sits over the cells that UpdateBalanceTable colours.
            SetUpDataGridView(SumoDataGridViewBalance, false);
            SumoDataGridViewBalance.Visible = false;
            SumoGBBalance = new GroupBox();
            SumoGBBalance.Text = _env.Init.balanceTableTitle;

            SumoDataGridViewCalculatedVariables = new DataGridView();
            SumoDataGridViewCalculatedVariables.ResumeLayout();
            SumoDataGridViewCalculatedVariables.Name = "dataGridViewBalance";
            SetUpDataGridView(SumoDataGridViewCalculatedVariables);
            SumoDataGridViewCalculatedVariables.Visible = false;
            // This group box gets no title text, so PaintBorderlessGroupBox draws an empty caption
            // for it.
            SumoGBCalculatedVariables = new GroupBox();

            tbcResult = new DoubleBufferedTabControl();
            tbcResult.Name = "ResultControl";
            // The large blue font applies to the tab headers; each tab page sets its own 10 pt
            // black font, which the group boxes and grids placed on it inherit.
            tbcResult.Font = new Font("Arial", 18);
            tbcResult.ForeColor = Color.Blue;
            tbcResult.BackColor = Color.Transparent;

            modelContinuityPage = new TabPage();
            modelContinuityPage.Name = "modelContinuity";
            modelContinuityPage.Text = "MODEL CONTINUITY";
            modelContinuityPage.Font = new Font("Arial", 10, FontStyle.Regular);
            modelContinuityPage.ForeColor = Color.Black;

            cVarPage = new TabPage();
            cVarPage.Name = "calculatedVariables";
            cVarPage.Text = "CALCULATED VARIABLES";
            cVarPage.Font = new Font("Arial", 10, FontStyle.Regular);
            cVarPage.ForeColor = Color.Black;
        }
   
        /// <summary>
        /// Displays the calculated variables from a model file
        /// </summary>
        public void ShowCalculatedVariables()
        {
            Workbook xlworkbook = new Workbook();
            xlworkbook.LoadExcel(_env.Init.processCodeModelPath);
            // The same ProcessCode reader is used below both to read the calculated variables
            // tables and as the reader of the translator.
            var reader = new ProcessCode(_env.XmlCompiler.sumoLogger, false, _env.Settings.CacheDirectory,
                _env.Settings.InstallCacheDirectory);
            // Reads every table of the "Calculated variables" sheet in the model workbook.
            var tables = reader.GetSourceCode(_env.Init.processCodeModelPath).GetTablesOf("Calculated variables");

            // This code is requiered in the case of more types of tables in the calculated variables sheet
            var tableNames = new Dictionary<string, string>();
            // Maps each table's $name header property to its $info text, used later as the Value
            // of the group header rows. When two tables share a name, the first one's info is kept
            // and later ones are ignored.
            foreach (var table in tables)
            {
                var name = ((SumoTableOf<SumoCode>)table).Header.GetProperty("$name");
                var headerInfo = ((SumoTableOf<SumoCode>)table).Header.GetProperty("$info");
                if (!tableNames.ContainsKey(name))
                {
                    tableNames.Add(name, headerInfo);
                }
            }

            // Search paths for the translator: the path of each active process code plus the
            // temporary local path; the HashSet drops any duplicate path.
            HashSet<string> paths = new HashSet<string>();

            foreach (var processCodeInfo in _env.Settings.ProcessCodes)
            {
                if (processCodeInfo.Active) { paths.Add(processCodeInfo.Path); }
            }
            paths.Add(_env.Init.tmpLocalPath);
            
            ITranslateProcessCode translator = Translator.CreateWithoutSystemCode(paths, reader);

            // Override codes for the pH and IS symbols, passed into the expansion below. Their
            // Default is set from the Init page's pH/IS choice; a choice that matches none of the
            // three checked combinations leaves both codes with only a Symbol.
            var phCode = new SumoCode();
            phCode.SetProperty("Symbol", "pH");

            var ISCode = new SumoCode();
            ISCode.SetProperty("Symbol", "IS");
            if (_env.Init.pHFlagCalculation == InitPage.PHandIS.PH_OFF_IS_OFF)
            {
                phCode.SetProperty("Default", "FALSE");
                ISCode.SetProperty("Default", "FALSE");
            }
            if (_env.Init.pHFlagCalculation == InitPage.PHandIS.PH_ON_IS_OFF)
            {
                phCode.SetProperty("Default", "TRUE");
                ISCode.SetProperty("Default", "FALSE");
            }
            if (_env.Init.pHFlagCalculation == InitPage.PHandIS.PH_ON_IS_ON)
            {
                phCode.SetProperty("Default", "TRUE");
                ISCode.SetProperty("Default", "TRUE");
            }
            // Expands the custom process unit (file name without extension) under the name "MODEL"
            // against the model file, with the pH/IS overrides, and takes the resulting "Code"
            // range.
            var codes = translator.ExpandProcessUnitCode(
                Path.GetFileNameWithoutExtension(_env.Init.customPUfileName)
                , "MODEL", 
                Path.GetFileNameWithoutExtension(_env.Init.processCodeModelPath),
                new List<SumoCode> { phCode, ISCode }
               )
                .GetRange("Code");
            // Keeps only codes expanded from the MODEL.CVAR.Name entry, in expansion order; that
            // order decides the grouping below, as groups are formed from runs of equal $expTable.
            var cVarCodes = new List<SumoCode>();
            foreach (var code in codes)
            {
                if (code.GetProperty("$originalName") == "MODEL.CVAR.Name")
                {
                    cVarCodes.Add(code);
                }
            }


            // All four columns are created with the default string type; the column order Symbol,
            // Name, Value, Unit is what updateCalculatedVariablesTable relies on when it addresses
            // cells 0 to 3.
            var dataTable = new DataTable();
            dataTable.Columns.Add("Symbol");
            dataTable.Columns.Add("Name");
            dataTable.Columns.Add("Value");
            dataTable.Columns.Add("Unit");

            // count is always the index of the next row to fill and stays equal to Rows.Count.
            // Example for codes with $expTable A, A, B whose symbols all have results: row 0
            // header A, row 1 and 2 the A variables, row 3 empty spacer, row 4 header B, row 5 the
            // B variable, ending with count 6.
            int count = 0;
            var previousTable = "";

            foreach (var cVarRow in cVarCodes)
            {
                var expTable = cVarRow.GetProperty("$expTable");
                string symbol = cVarRow.GetProperty("Symbol");
                string symbolReplaced = _env.XmlCompiler.PreProcessor.Replace(symbol);
                string name = cVarRow.GetProperty("Name");
                string unit = cVarRow.GetProperty("Unit");
                var value = "";

                // An empty previousTable marks the first code, which opens the first group with a
                // header row: the table name in Name and its $info, or an empty string when no
                // table name matches, in Value.
                if (previousTable == "")
                {                    
                    previousTable = expTable;
                    dataTable.Rows.Add();
                    dataTable.Rows[count]["Name"] = expTable;

                    // This search the the table related to the cVarRow.
                    foreach (var item in tableNames)
                    {
                        if (expTable == item.Key)
                        {
                            value = item.Value;
                        }
                    }
                    dataTable.Rows[count]["Value"] = value;
                    count++;
                }
                if (expTable != previousTable)
                {
                    // count is above zero whenever this branch runs, so each new group after the
                    // first gets an empty spacer row before its header.
                    if (count != 0)
                    {
                        dataTable.Rows.Add();
                        count++;
                    }
                    dataTable.Rows.Add();
                    dataTable.Rows[count]["Name"] = expTable;

                    // This search the the table related to the cVarRow.
                    foreach (var item in tableNames)
                    {
                        if (expTable == item.Key)
                        {
                            value = item.Value;
                        }
                       
                    }
                    dataTable.Rows[count]["Value"] = value;
                    count++;
                }
                // Recorded for every code, including those that get no row below, so a group
                // header is written once even when its first variables have no result.
                previousTable = expTable;

                // A variable gets a row only if at least one calculated result name ends with its
                // preprocessed symbol; the rest are skipped, which can leave a header with no
                // variable rows between two spacers for RemoveRowsWithEmptyContents to remove
                // later.
                if (_env.XmlCompiler.CalculatedVariablesFromSumo.Any(cv => cv.Item1.EndsWith(symbolReplaced)))
                {
                    dataTable.Rows.Add();
                    foreach (DataColumn column in dataTable.Columns)
                    {
                        if (column.ColumnName == "Symbol")
                        {
                            dataTable.Rows[count][column] = symbolReplaced;
                        }
                        if (column.ColumnName == "Name")
                        {
                            dataTable.Rows[count][column] = name;
                        }
                        if (column.ColumnName == "Value")
                        {
                            // When several result names end with the symbol, each match overwrites
                            // the cell, so the last matching result in the list is shown.
                            foreach (var item in _env.XmlCompiler.CalculatedVariablesFromSumo)
                            {
                                if (item.Item1.EndsWith(symbolReplaced))
                                {
                                    dataTable.Rows[count][column] = item.Item2;
                                }
                            }
                        }
                        if (column.ColumnName == "Unit")
                        {
                            dataTable.Rows[count][column] = unit;
                        }
                    }
                    count++;
                }
            }
            // The grid generates its columns from the table through the default view; the header
            // colours and column widths are applied later by updateCalculatedVariablesTable.
            SumoDataGridViewCalculatedVariables.DataSource = dataTable.DefaultView;
        }

        /// <summary>
        /// From a DataGridViw, removes any paired rows with empty contents.
        /// These pairs are created in 'ShowCalculatedVariables()' function and populated without any data.
        /// </summary>
        /// <param name="dataGridView"></param>
        private void RemoveRowsWithEmptyContents(DataGridView dataGridView)
        {
            // Removes a group header that has no variables, together with the spacer row above it,
            // by looking for a non-empty row between two empty ones. Example: rows H1, v1, spacer,
            // H2, spacer, H3 with i at H2 removes the spacer and H2, leaving H1, v1, spacer, H3.
            // The first and last rows are only ever neighbours, so they are never removed here.
            for (int i = 1; i < dataGridView.Rows.Count - 1; i++)
            {
                DataGridViewRow currentRow = dataGridView.Rows[i];
                DataGridViewRow previousRow = dataGridView.Rows[i - 1];
                DataGridViewRow nextRow = dataGridView.Rows[i + 1];

                if (!IsRowEmpty(currentRow) && IsRowEmpty(previousRow) && IsRowEmpty(nextRow))
                {
                    dataGridView.Rows.Remove(previousRow);
                    dataGridView.Rows.Remove(currentRow);
                    // Two rows were removed, so the row after the removed header now sits at i -
                    // 1; stepping back one makes the loop's increment land on the row right after
                    // it.
                    i -= 1; // Adjust the index after removing rows
                }
            }
        }

        /// <summary>
        /// This function check if a row is empty
        /// </summary>
        /// <param name="row"></param>
        /// <returns></returns>
        private bool IsRowEmpty(DataGridViewRow row)
        {
            // Cells left unset by the DataTable hold DBNull, whose ToString is empty, so they
            // count as empty just like null or whitespace values.
            foreach (DataGridViewCell cell in row.Cells)
            {
                if (cell.Value != null && !string.IsNullOrWhiteSpace(cell.Value.ToString()))
                {
                    return false; // Found a non-empty cell, row is not empty
                }
            }
            return true; // All cells are empty or whitespace, row is empty
        }

        /// <summary>
        /// Colours every balance cell except the j column: an absolute value above 1e-09 turns
        /// OrangeRed, below it SpringGreen, and exactly 1e-09 keeps its colour. Example: "1.5E-03"
        /// reads as 0.0015 and turns OrangeRed; "0E+00" turns SpringGreen. The null check skips all
        /// of this when the grids have not been created yet.
        /// </summary>
        private void UpdateBalanceTable()
        {
            if (SumoDataGridViewV != null && SumoDataGridViewEl != null && SumoDataGridViewBalance != null)
            {
                int rows = SumoDataGridViewBalance.Rows.Count;
                for (int i = 0; i < rows; i++)
                {
                    int columns = SumoDataGridViewBalance.Rows[i].Cells.Count;
                    if (columns > 0)
                    {
                        for (int j = 1; j < columns; j++)
                        {
                            double myerror = 1e-09;
                            object value = SumoDataGridViewBalance.Rows[i].Cells[j].Value;
                            double mynum = 0;
                            // Text that does not convert to a number, such as an empty DBNull
                            // cell, is treated as 0 and so is coloured SpringGreen.
                            try { mynum = Math.Abs(Convert.ToDouble(value)); }
                            catch
                            {
                                mynum = 0;
                            };
                            SumoDataGridViewBalance.Rows[i].Cells[j].Selected = false;
                            if (mynum > myerror)
                            {
                                SumoDataGridViewBalance.Rows[i].Cells[j].Style.BackColor = Color.Empty;
                                SumoDataGridViewBalance.Rows[i].Cells[j].Style.BackColor = Color.OrangeRed;
                            }

                            if (mynum < myerror)
                            {
                                SumoDataGridViewBalance.Rows[i].Cells[j].Style.BackColor = Color.Empty;
                                SumoDataGridViewBalance.Rows[i].Cells[j].Style.BackColor = Color.SpringGreen;
                            }
                        }
                    }
                }
                // Turns off header-click sorting on all three grids, so rows keep the order
                // printTable filled them in and the balance row j stays in line with the V row j.
                List<DataGridView> tabel = new List<DataGridView>();
                tabel.Add(SumoDataGridViewV);
                tabel.Add(SumoDataGridViewEl);
                tabel.Add(SumoDataGridViewBalance);
                foreach (DataGridView row in tabel)
                {
                    foreach (var row_cells_in_table in row.Columns)
                    {
                        ((DataGridViewColumn)row_cells_in_table).SortMode = DataGridViewColumnSortMode.NotSortable;
                    }
                }
                // The first column is the narrow j column of the V and Balance grids, fixed at 40
                // pixels.
                if (SumoDataGridViewV.Columns.Count > 0)
                {
                    SumoDataGridViewV.Columns[0].Width = 40;
                }
                if (SumoDataGridViewBalance.Columns.Count > 0)
                {
                    SumoDataGridViewBalance.Columns[0].Width = 40;
                }
            }
        }

        /// <summary>
        /// Highlights group header rows of the calculated variables grid: rows with an empty Symbol
        /// and a non-empty Name. Spacer rows have both empty and variable rows have a Symbol, so
        /// neither is touched. It addresses cells 0 to 3, so it relies on the four columns built in
        /// ShowCalculatedVariables.
        /// </summary>
        private void updateCalculatedVariablesTable()
        {
            if (SumoDataGridViewCalculatedVariables != null)
            {
                int rows = SumoDataGridViewCalculatedVariables.Rows.Count;
                for (int i = 0; i < rows; i++)
                {
                    if (SumoDataGridViewCalculatedVariables.Rows[i].Cells[0].Value == DBNull.Value && SumoDataGridViewCalculatedVariables.Rows[i].Cells[1].Value != DBNull.Value)
                    {
                        SumoDataGridViewCalculatedVariables.Rows[i].Cells[0].Style.BackColor = Color.Beige; 
                        SumoDataGridViewCalculatedVariables.Rows[i].Cells[1].Style.BackColor = Color.Beige; 
                        SumoDataGridViewCalculatedVariables.Rows[i].Cells[2].Style.BackColor = Color.Beige; 
                        SumoDataGridViewCalculatedVariables.Rows[i].Cells[3].Style.BackColor = Color.Beige; 

                        SumoDataGridViewCalculatedVariables.Rows[i].Cells[1].Style.ForeColor = Color.Blue;
                        SumoDataGridViewCalculatedVariables.Rows[i].Cells[2].Style.ForeColor = Color.Blue;
                    }
                }
                // Turns off header-click sorting so the groups keep their header, variables,
                // spacer order.
                foreach (var cell in SumoDataGridViewCalculatedVariables.Columns)
                {
                    ((DataGridViewColumn)cell).SortMode = DataGridViewColumnSortMode.NotSortable;
                }
                // Column widths are shares of the group box width, 97 percent in total. Example: a
                // box 1000 pixels wide gives 140, 500, 160 and 170 pixels.
                if (SumoDataGridViewCalculatedVariables.Columns.Count > 0)
                {
                    SumoDataGridViewCalculatedVariables.Columns[0].Width = 14 * SumoGBCalculatedVariables.Width / 100;
                    SumoDataGridViewCalculatedVariables.Columns[1].Width = 50 * SumoGBCalculatedVariables.Width / 100;
                    SumoDataGridViewCalculatedVariables.Columns[2].Width = 16 * SumoGBCalculatedVariables.Width / 100;
                    SumoDataGridViewCalculatedVariables.Columns[3].Width = 17 * SumoGBCalculatedVariables.Width / 100;
                }
            }
        }

        /// <summary>
        /// Order matters here: the controls are created first, then the grids are filled, nested
        /// into group boxes, tab pages and the tab control, laid out by Resize, and only then is
        /// the balance grid coloured. The calculated variables grid is styled and pruned only once
        /// its tab is selected, through the handler attached at the end.
        /// </summary>
        public void Enter(SumoTool st)
        {
            InitialiseTables();                 
            st.Controls.Add(LabelModelTitle);
            LabelModelTitle.Visible = true;
            LabelModelTitle.Text = _env.Init.modelNameWithoutExtension;
            
            st.Controls.Add(tbcResult);

            tbcResult.TabPages.Add(modelContinuityPage);
            tbcResult.TabPages.Add(cVarPage);
            // If printTable stops early on a missing El title or a repeated name, its three grids
            // stay unbound and show empty.
            printTable(_env.XmlCompiler.DataFromSumo);
            ShowCalculatedVariables();
            SumoGBCalculatedVariables.Controls.Add(SumoDataGridViewCalculatedVariables);
            SumoDataGridViewCalculatedVariables.Refresh();
            SumoGBEl.Controls.Add(SumoDataGridViewEl);
            SumoGBV.Controls.Add(SumoDataGridViewV);
            SumoGBBalance.Controls.Add(SumoDataGridViewBalance);
            SumoDataGridViewEl.Visible = true;
            SumoDataGridViewV.Visible = true;
            SumoDataGridViewBalance.Visible = true;

            modelContinuityPage.Controls.Add(SumoGBV);
            modelContinuityPage.Controls.Add(SumoGBBalance);
            modelContinuityPage.Controls.Add(SumoGBEl);

            SumoDataGridViewCalculatedVariables.Visible = true;
            cVarPage.Controls.Add(SumoGBCalculatedVariables);
            Resize(st);
            UpdateBalanceTable();
            tbcResult.SelectedIndexChanged += TabControl_SelectedIndexChanged;
            _env.Tool.Refresh();
        }

        /// <summary>
        /// Runs whenever the tab changes; index 1 is the calculated variables page, so the styling
        /// and the removal of empty groups are applied again each time that tab is opened.
        /// </summary>
        private void TabControl_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (tbcResult.SelectedIndex == 1)
            {
                updateCalculatedVariablesTable();
                RemoveRowsWithEmptyContents(SumoDataGridViewCalculatedVariables);
            }
        }
        /// <summary>
        /// Only the tab control is taken off the tool here; Resize still runs afterwards and
        /// repositions the detached controls.
        /// </summary>
        public void Leave(SumoTool st)
        {
            st.Controls.Remove(tbcResult);
            Resize(st);
        }

        /// <summary>
        /// Draws the two buttons as plain text along the line at 90 percent of the tool height,
        /// FINISH with its right edge at 95 percent of the width and RECHECK at 80 percent. Each
        /// registered hit area pads the text by 10 percent of its height on every side; for text 20
        /// pixels high that is 2 pixels, giving an area 4 pixels wider and 24 pixels tall. The
        /// registered names must match the cases in ButtonPressed.
        /// </summary>
        public void Paint(SumoTool st, PaintEventArgs e)
        {
            Graphics p = e.Graphics;

            using (Font MessageFont = SumoGUITools.GUIUtility.GetFont(_env.Form, 3.5f))
            {
                /*Header*/

                StringFormat format = new StringFormat();
                float yHeader = st.ClientRectangle.Height * SumoGUITools.GUIUtility.UsableHeight / 3.5F;
                format.Alignment = StringAlignment.Center;
                format.LineAlignment = StringAlignment.Near;
                RectangleF fRect = new RectangleF(0, yHeader, st.ClientRectangle.Width, 10000);
                string fText = "";
                p.DrawString(fText, MessageFont, SumoGUITools.ColorTheme.TextBrush, fRect, format);

                /* Button */
                //Button Size
                float ySolve = st.ClientRectangle.Height * 0.90F;
                string ButtonTextFinish = Language.Entry("BUTTON_FINISH");
                SizeF sizeFinish = p.MeasureString(ButtonTextFinish, MessageFont);
                float xFinish = st.ClientRectangle.Width * 0.95f - sizeFinish.Width;
                float marginFinish = sizeFinish.Height * 0.10F;
                p.DrawString(ButtonTextFinish, MessageFont, SumoGUITools.ColorTheme.TextBrush, xFinish, ySolve);
                st.RegisterButton("FINISH", xFinish - marginFinish, ySolve - marginFinish, sizeFinish.Width + 2 * marginFinish, sizeFinish.Height + 2 * marginFinish, false);

                //Recheck Button

                string ButtonTextRecheck = Language.Entry("BUTTON_RECHECK");
                SizeF sizeRecheck = p.MeasureString(ButtonTextRecheck, MessageFont);
                float xRecheck = st.ClientRectangle.Width * 0.8f - sizeRecheck.Width;
                float yRecheck = st.ClientRectangle.Height * 0.90F;
                float marginRecheck = sizeRecheck.Height * 0.10F;
                p.DrawString(ButtonTextRecheck, MessageFont, SumoGUITools.ColorTheme.TextBrush, xRecheck, yRecheck);
                st.RegisterButton("RECHECK", xRecheck - marginRecheck, yRecheck - marginRecheck, sizeRecheck.Width + 2 * marginRecheck, sizeRecheck.Height + 2 * marginRecheck, false);
            }
        }

        /// <summary>
        /// Replaces the normal group box drawing: the box is cleared to the control colour and only
        /// its title is drawn at the top-left corner, so no frame is drawn.
        /// </summary>
        private void PaintBorderlessGroupBox(object sender, PaintEventArgs p)
        {
            GroupBox box = (GroupBox)sender;
            p.Graphics.Clear(SystemColors.Control);
            p.Graphics.DrawString(box.Text, box.Font, Brushes.Black, 0, 0);
        }

        /// <summary>
        /// Lays out all controls from the current sizes: the tab control takes 90 percent of the
        /// width and 70 percent of the height, offset 5 percent from the left and 15 percent from
        /// the top, and the group boxes are sized relative to the tab control. Example with a 1000
        /// by 600 tab control: the gap is 30; V is 600 wide and 330 high at left 30; Balance sits
        /// at left 660 and is 300 wide; El starts 20 below them and is 930 wide and 150 high.
        /// </summary>
        public void Resize(SumoTool st)
        {
            tbcResult.Height = (int)(st.ClientRectangle.Height * 0.70);
            tbcResult.Width = (int)(st.ClientRectangle.Width * 0.90);
            tbcResult.Left = (int)(st.ClientRectangle.Width * 0.05);
            tbcResult.Top = (int)(st.ClientRectangle.Height * 0.15);

            LabelModelTitle.Top = (int)(st.ClientRectangle.Height * SumoGUITools.GUIUtility.UsableHeight / 8.5F);
            LabelModelTitle.Left = 60 * st.ClientRectangle.Height / 100;
            LabelModelTitle.Width = 50 * st.ClientRectangle.Width / 100;
            LabelModelTitle.Height = 5 * st.ClientRectangle.Height / 100;
            LabelModelTitle.Font = new Font("Arial", 24, FontStyle.Bold);
            LabelModelTitle.BackColor = Color.Transparent;

            // Both gaps are 5 percent of the tab control height; the horizontal one is used on
            // each side of the V box, so Balance starts one gap to the right of V's right edge.
            int separatingSpaceBetweenGroupBoxHorizontal = 5 * tbcResult.Height / 100;
            int separatingSpaceBetweenGroupBoxVertical = 5 * tbcResult.Height / 100;

            SumoGBV.Top = (int)(tbcResult.Height * SumoGUITools.GUIUtility.UsableHeight / 8.5F);
            SumoGBV.Left = 5 * tbcResult.Height / 100;
            SumoGBV.Width = 60 * tbcResult.Width / 100;
            SumoGBV.Height = 55 * tbcResult.Height / 100;
            SumoGBV.Paint += PaintBorderlessGroupBox;
            
            
            SumoGBBalance.Top = SumoGBV.Top;
            SumoGBBalance.Left = separatingSpaceBetweenGroupBoxHorizontal + SumoGBV.Width + separatingSpaceBetweenGroupBoxHorizontal;
            SumoGBBalance.Width = 30 * tbcResult.Width / 100;
            SumoGBBalance.Height = SumoGBV.Height;
            SumoGBBalance.Paint += PaintBorderlessGroupBox;
            
            SumoGBEl.Top = SumoGBBalance.Top + SumoGBBalance.Height + (int)(separatingSpaceBetweenGroupBoxVertical / 1.5);
            SumoGBEl.Left = 5 * tbcResult.Height / 100;
            SumoGBEl.Width = separatingSpaceBetweenGroupBoxHorizontal + 90 * tbcResult.Width / 100;
            SumoGBEl.Height = 25 * tbcResult.Height / 100;
            SumoGBEl.Paint += PaintBorderlessGroupBox;

         
            // The calculated variables box alone fills nearly the whole second page, at 98 percent
            // width and 90 percent height.
            SumoGBCalculatedVariables.Top = 2 * tbcResult.Height / 100;
            SumoGBCalculatedVariables.Left = tbcResult.Width / 100;
            SumoGBCalculatedVariables.Width = 98 * tbcResult.Width / 100;
            SumoGBCalculatedVariables.Height = 90 * tbcResult.Height / 100;
            SumoGBCalculatedVariables.Paint += PaintBorderlessGroupBox;
        }
        /// <summary>
        /// Builds the V, Balance and El tables from the layout of the "Model" sheet and fills them
        /// with the values in dataFS. The sheet scan finds the V title cell, the El title cell and
        /// the columns headed j, Symbol and Name; the row below the V title supplies the V columns,
        /// and the cells below the El title supply the Balance columns. Values are then matched by
        /// result name: v and r names for V, balance names for Balance, and el names for El.
        /// </summary>
        private void printTable(List<(string, double)> dataFS)
        {
            Workbook xlworkbook = new Workbook();
            xlworkbook.LoadExcel(_env.Init.processCodeModelPath);
            DataTable dataTableEl = new DataTable();
            DataTable dataTableV = new DataTable();
            DataTable dataTableBalance = new DataTable();

            List<String> vRates = new List<String>();
            int indJ_V = 0;

            List<String> symbole = new List<String>();
            int indJ_E = 0;

            List<String> nameVar = new List<String>();
            int indJ_N = 0;

            int rowsEl;
            int rowsBalance;
            foreach (var x in xlworkbook.Sheets)
            {
                #region Model Sheet
                // The sheet name is compared case-insensitively, so "model" or "MODEL" is found as
                // well.
                if (x.Key.ToLowerInvariant() == "Model".ToLowerInvariant())
                {
                    List<List<Cell>> rows = x.Value.ToRows();

                    #region V Table
                    (int, int) indexV = (0, 0);
                    // When a title or header word occurs several times, the last cell found in row
                    // order wins, for the V title and the j column here and for the Symbol and
                    // Name columns below. A V title that is never found leaves indexV at (0, 0),
                    // which skips the V columns and rows entirely.
                    foreach (List<Cell> list in rows)
                    {
                        foreach (Cell cell in list)
                        {
                            if (cell.Value.ToString().ToLowerInvariant() == _env.Init.vTableTitle.ToLowerInvariant())
                            {
                                indexV = (cell.Row, cell.Column);
                            }
                            if (cell.Value.ToString().ToLowerInvariant() == "j".ToLowerInvariant())
                            {
                                indJ_V = cell.Column;
                            }
                        }
                    }
                    #endregion
                    #region EL Table
                    (int, int) indexEl = (0, 0);
                    List<(int, int)> elIndex = new List<(int, int)>();
                    foreach (List<Cell> list in rows)
                    {
                        foreach (Cell cell in list)
                        {
                            if (cell.Value.ToString().ToLowerInvariant() == _env.Init.elTableTitle.ToLowerInvariant())
                            {
                                elIndex.Add((cell.Row, cell.Column));
                            }
                        }
                    }
                    // The first cell holding the El title is used. Without one, reading index 0
                    // throws; the handler shows the stack trace and stops, leaving all three grids
                    // unbound.
                    try { indexEl = elIndex[0]; }
                    catch (Exception exception)
                    {
                        MessageBox.Show(exception.StackTrace, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        return;
                    }

                    foreach (List<Cell> list in rows)
                    {
                        foreach (Cell cell in list)
                        {
                            if (cell.Value.ToString().ToLowerInvariant() == "Symbol".ToLowerInvariant())
                            {
                                indJ_E = cell.Column;
                            }
                            if (cell.Value.ToString().ToLowerInvariant() == "Name".ToLowerInvariant())
                            {
                                indJ_N = cell.Column;
                            }
                        }
                    }

                    #endregion

                    #region R Table
                    // The V columns and the j, Symbol and Name lists are only built when the V
                    // title and all three header columns were found.
                    if (indexV != (0, 0))
                    {
                        if (indJ_V != 0 && indJ_E != 0 && indJ_N != 0)
                        {
                            // The row right after the V title holds the column headers; it is used
                            // both as an index into rows and compared with each cell's Row, so the
                            // two are expected to match.
                            int ratesRowOfModelSheet = indexV.Item1 + 1;
                            int k = rows[ratesRowOfModelSheet].Count;
                            for (int i = 1; i < rows.Count; i++)
                            {
                                for (int j = 0; j < rows[i].Count; j++)
                                {
                                    // Only cells above the El title row are read, so the El and
                                    // Balance part of the sheet never feeds the V table.
                                    if (rows[i][j] != null && rows[i][j].Row < indexEl.Item1)
                                    {
                                        string value = rows[i][j].Value.ToString();
                                        if (rows[i][j].Row == ratesRowOfModelSheet)
                                        {
                                            List<string> canNotBeSecondColumn = new List<string>()
                                            { "unit", "reaction", "rule"};
                                            // Every header text becomes a V column except unit,
                                            // reaction and rule, compared trimmed and in lower
                                            // case. A header text that repeats would make
                                            // Columns.Add throw, and nothing here catches it.
                                            if (!canNotBeSecondColumn.Contains(value.Trim().ToLowerInvariant()))
                                            {
                                                dataTableV.Columns.Add(value);
                                            }
                                        }
                                        else
                                        {
                                            // The j, Symbol and Name columns are collected from
                                            // every row below row 0 and above the El title except
                                            // the header row, leaving out the header words
                                            // themselves; the three lists are later read side by
                                            // side by index.
                                            if (rows[i][j].Column == indJ_V && value.ToLowerInvariant() != "j".ToLowerInvariant())
                                            {
                                                vRates.Add(value);
                                            }
                                            if (rows[i][j].Column == indJ_E && value.ToLowerInvariant() != "Symbol".ToLowerInvariant())
                                            {
                                                symbole.Add(value);
                                            }
                                            if (rows[i][j].Column == indJ_N && value.ToLowerInvariant() != "Name".ToLowerInvariant())
                                            {
                                                nameVar.Add(value);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    #endregion
                    #region El Table
                    // The El table takes every V column except j, symbol and rate; the j check is
                    // case-sensitive while the other two are not.
                    int cols = dataTableV.Columns.Count;
                    if (cols > 0)
                    {
                        for (int i = 0; i < dataTableV.Columns.Count; i++)
                        {
                            if (dataTableV.Columns[i].ColumnName != "j"
                                && dataTableV.Columns[i].ColumnName.ToLower() != "symbol"
                                && dataTableV.Columns[i].ColumnName.ToLower() != "rate")
                            {
                                dataTableEl.Columns.Add(dataTableV.Columns[i].ColumnName);
                            }
                        }
                    }
                    #endregion
                    #region Balance Table
                    // Balance columns are j plus one column per cell below the El title in the
                    // same column; this list also decides how many El rows there are.
                    if (indexEl != (0, 0))
                    {
                        dataTableBalance.Columns.Add("j");
                        foreach (List<Cell> list in rows)
                        {
                            foreach (Cell cell in list)
                            {
                                if (cell.Row > indexEl.Item1 && cell.Column == indexEl.Item2)
                                {
                                    try 
                                    { 
                                       // A name that repeats below the El title, for example when
                                       // a second results table sits under it, makes Columns.Add
                                       // throw; the handler reports it and stops, leaving the
                                       // grids unbound.
                                       dataTableBalance.Columns.Add(cell.Value); 
                                    }
                                    catch (Exception exception) 
                                    {
                                        MessageBox.Show("Please remove the second tables in model sheet, those who contain results, and Balance table", 
                                            "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                        Console.WriteLine(exception.StackTrace);
                                        return;
                                    }
                                }
                            }
                        }
                    }
                    #endregion
                }
                #endregion
            }
            #region V Rows
            // One V row per collected j value; symbole and nameVar are read with the same index,
            // so each needs at least as many entries as vRates.
            rowsEl = vRates.Count; //recorded from model sheet
            for (int i = 0; i < rowsEl; i++)
            {
                dataTableV.Rows.Add();
                foreach (DataColumn column in dataTableV.Columns)
                {
                    if (column.ColumnName.ToLowerInvariant() == "j".ToLowerInvariant())
                    {
                        dataTableV.Rows[i][column] = vRates[i];
                    }
                    if (column.ColumnName.ToLowerInvariant() == "Symbol".ToLowerInvariant())
                    {
                        dataTableV.Rows[i][column] = symbole[i];
                    }
                    if (column.ColumnName.ToLowerInvariant() == "Name".ToLowerInvariant())
                    {
                        dataTableV.Rows[i][column] = nameVar[i];
                    }
                    // The header is passed through PreProcessor.Replace before it is compared with
                    // the result names.
                    string columnNameReplaced = _env.XmlCompiler.PreProcessor.Replace(column.ColumnName);
                    for (int k = 0; k < dataFS.Count; k++)
                    {
                        int j = i + 1;
                        // Row i is reaction j = i + 1. Example: for j = 1 and column "X", a name
                        // starting with Sumo__Plant__processUnit__v and ending in "v1_X" fills the
                        // cell; the leading "v" keeps "v11_X" from matching. Values show at most
                        // two decimals, so 0.125 becomes "0.13"; when several names match, the
                        // last one wins.
                        if (dataFS[k].Item1.StartsWith("Sumo__Plant__processUnit__v") && dataFS[k].Item1.EndsWith("v" + j.ToString() + "_" + columnNameReplaced))
                        {
                            dataTableV.Rows[i][column] = string.Format("{0:0.##}", dataFS[k].Item2);
                        }
                        // The rate column takes the value whose name is exactly
                        // Sumo__Plant__processUnit__r followed by j.
                        if (dataFS[k].Item1 == $"Sumo__Plant__processUnit__r{j}" && columnNameReplaced.ToLower() == "rate")
                        {
                            dataTableV.Rows[i][column] = string.Format("{0:0.##}", dataFS[k].Item2);
                        }
                    }
                }
            }
            #endregion
            #region Balance Row
            // The balance table gets one row per V row, numbered 1 to n in its j column.
            rowsBalance = rowsEl;
            int nr = 1;
            for (int i = 0; i < rowsBalance; i++)
            {
                dataTableBalance.Rows.Add();
                foreach (DataColumn column in dataTableBalance.Columns)
                {
                    if (column.ColumnName.ToLower() == "j")
                    {
                        dataTableBalance.Rows[i][column] = nr;
                    }
                    string columnNameReplaced = _env.XmlCompiler.PreProcessor.Replace(column.ColumnName);
                    for (int k = 0; k < dataFS.Count; k++)
                    {
                        if (dataFS[k].Item1.StartsWith("Sumo__Plant__processUnit__balance"))
                        {
                            // Row i takes names ending in balance_(i+1)_(column). Example: row 0
                            // and column "Y" match a name ending in "balance_1_Y"; the value
                            // 0.000123 is shown as "1.23E-04".
                            if (dataFS[k].Item1.EndsWith("balance_" + (i + 1).ToString() + "_" + columnNameReplaced))
                            {
                                dataTableBalance.Rows[i][column] = string.Format("{0:0.##E+00}", dataFS[k].Item2);
                            }
                        }
                    }
                }
                nr++;
            }
            #endregion
            #region El Rows

            int colsBalance = dataTableBalance.Columns.Count;
            // Starts at 1 to skip the j column: Balance column i becomes El row i - 1, and its
            // Name cell gets the column object itself, which the grid shows as the column name.
            for (int i = 1; i < colsBalance; i++)
            {
                dataTableEl.Rows.Add();
                foreach (DataColumn col in dataTableEl.Columns)
                {
                    if (col.ColumnName.ToLowerInvariant() == "Name".ToLowerInvariant())
                    {
                        dataTableEl.Rows[i - 1][col] = dataTableBalance.Columns[i];
                    }
                    string columnNameReplaced = _env.XmlCompiler.PreProcessor.Replace(col.ColumnName);
                    for (int j = 0; j < dataFS.Count; j++)
                    {
                        if (dataFS[j].Item1.StartsWith("Sumo__Plant__processUnit__el"))
                        {
                            // The suffix combines the raw Balance column name with the
                            // preprocessed El column. Example: Balance column "S" and El column
                            // "C" match a name starting with Sumo__Plant__processUnit__el and
                            // ending in "S_C".
                            if (dataFS[j].Item1.EndsWith(dataTableBalance.Columns[i].ColumnName + "_" + columnNameReplaced))
                            {
                                dataTableEl.Rows[i - 1][col] = string.Format("{0:0.##}", dataFS[j].Item2);
                            }
                        }
                    }
                }
            }

            #endregion

            // The grids bind to the default views and generate their columns from the tables;
            // UpdateBalanceTable later sets widths, sorting and colours on those generated
            // columns.
            SumoDataGridViewV.DataSource = dataTableV.DefaultView;
            SumoDataGridViewEl.DataSource = dataTableEl.DefaultView;
            SumoDataGridViewBalance.DataSource = dataTableBalance.DefaultView;
        }
    }
}
