/*
 * Drives the model checker's setup page. A dropped .xlsm process model is validated and copied
 * into a fresh temp folder; if the copy has no Elemental sheet, a "_tmp" workbook is written with
 * an Elemental sheet built from the Model sheet. CHECK or RECHECK runs CheckModel on a
 * BackgroundWorker, which translates a plant built on that model and the process unit workbook
 * into XML, compiles it into a DLL with slcompiler.exe, runs it through SumoCore and keeps the
 * variable values. printTable and ShowCalculatedVariables turn those values and the workbook's
 * tables into DataTables bound to grids on a two-tab result control. StateCheck is the state Paint
 * switches on, and the paths, logger, core and variable lists are static, so every instance shares
 * them and each constructor or run overwrites them.
 */
namespace ModelChecker.Pages
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Diagnostics;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Text.RegularExpressions;
    using System.Windows.Forms;

    using ProcessCodeReader;

    using SumoGUITools;
    using SumoGUITools.Controls;

    using AlriBex;
    using AlriBex.Support;

    using XlRipper.Reader;

    /// <summary>
    /// Implements ISumoToolState for SumoTool. Enter and Leave add and remove the process unit path
    /// box, Paint draws the page for the current StateCheck, and the names Paint passes to
    /// st.RegisterButton ("CHECK", "RECHECK", "FINISH", "PU_SETTING", "CUSTOMPU_PATH") are the same
    /// strings ButtonPressed switches on.
    /// </summary>
    internal class SetupPage : ISumoToolState
    {
        /// <summary>
        /// Page state read by Paint and CheckModelCompleted. Paint draws content only for None, Ok,
        /// Progressing and Finished. Error values returned by ModelFileValidation or set by
        /// CheckModel are changed to Finished by InitModelFile or CheckModelCompleted after their
        /// message is shown.
        /// </summary>
        public enum CheckState
        {
            /// <summary>
            /// Starting state: Paint shows the no-file prompt and the process unit setting buttons.
            /// </summary>
            None,

            /// <summary>
            /// Returned by ModelFileValidation once the working copy is ready; Paint then draws the
            /// CHECK button.
            /// </summary>
            Ok,

            /// <summary>
            /// Set by ButtonPressed just before the background check starts; Paint shows
            /// messageProgress.
            /// </summary>
            Progressing,

            /// <summary>
            /// Returned by the outer catch of ModelFileValidation.
            /// </summary>
            Damaged,

            /// <summary>
            /// SumoFileHandler.Exists reported that the dropped path does not exist.
            /// </summary>
            FileMissing,

            /// <summary>
            /// Result screen: FINISH, and also the grids and RECHECK when the grids exist.
            /// </summary>
            Finished,

            /// <summary>
            /// Any exception in the copy-and-rewrite step of ModelFileValidation, after its text is
            /// shown.
            /// </summary>
            NotChecked,

            /// <summary>
            /// A file with the model's name exists at a different path inside a configured process
            /// code folder.
            /// </summary>
            DuplicateModels,

            /// <summary>
            /// The Model sheet has no cell matching elTableTitle.
            /// </summary>
            ElementalSheetMissed,

            /// <summary>
            /// InitModelFile shows the ERROR_SUMOINSTALLATION entry for this value.
            /// </summary>
            InstallationFolderError,

            /// <summary>
            /// The process code folder does not contain exactly one file named customPUfileName.
            /// </summary>
            PUFolderError,

            /// <summary>
            /// InitModelFile shows the ERROR_LICENSE entry for this value.
            /// </summary>
            InvalidLicense,

            /// <summary>
            /// SumoCore.InitModel returned something other than the default InitModelReturnVal.
            /// </summary>
            BadVersion,

            /// <summary>
            /// TranslatorWrapper.Translate returned something other than "OK".
            /// </summary>
            XmlGeneratedError,

            ShowCV
        }

        /// <summary>
        /// Supplies the settings (install, build, temp, cache and license paths, process code
        /// folders) and the host form.
        /// </summary>
        private ToolEnvironment _env;

        /// <summary>
        /// The state check.
        /// </summary>
        public CheckState StateCheck { get; set; }

        /// <summary>
        /// Gets or sets the pre-processor
        /// </summary>
        private IPreProcess PreProcessor { get; set; }

        /// <summary>
        /// Values read in CheckModel for processUnit variables whose names start with el, v,
        /// balance or r; printTable matches grid cells to them by name suffix.
        /// </summary>
        public List<(string name, double value)> DataFromSumo { get; set; }

        /// <summary>
        /// Values of the other processUnit variables, excluding those of the model's own "_tmp"
        /// unit. It stays null until a run gets that far, and Paint checks for that before calling
        /// ShowCalculatedVariables.
        /// </summary>
        public List<(string name, double value)> CalculatedVariablesFromSumo { get; set; }

        /// <summary>
        /// A fresh temp folder per constructor call. It holds the working copy, the "_tmp" rewrite
        /// and the generated XML and DLL, and CheckModel adds it to the translator's search paths.
        /// </summary>
        private static string tmpLocalPath = "";

        /// <summary>
        /// Replaced at the start of every CheckModel call. LoadModel reads through this static
        /// field, so it has to be assigned first.
        /// </summary>
        private static ProcessCode processCode = null;

        /// <summary>
        /// CheckModel sets its "$name" property to null at the start of each run.
        /// </summary>
        private static CodeQueryFilter filter = new CodeQueryFilter();

        /// <summary>
        /// The "Process code" folder under the installation path. The constructor searches it for
        /// the process unit workbook, and CheckModel hands it to the plant.
        /// </summary>
        private static string processCodePath = "";

        /// <summary>
        /// Full path of the process unit workbook, set by the constructor search or by the browse
        /// dialog. CheckModel passes only its file name without extension to the translator.
        /// </summary>
        private static string processCodePUPath = "";

        /// <summary>
        /// Set by ModelFileValidation to the workbook every later step reads. This is the "_tmp"
        /// rewrite when the model had no Elemental sheet, and the plain working copy otherwise.
        /// </summary>
        private static string processCodeModelPath = "";

        /// <summary>
        /// Folder holding slcompiler.exe; it is also passed to the compiler after -bp.
        /// </summary>
        private static string buildPath;

        /// <summary>
        /// Put in front of the compiler's PATH, made the current directory before sumocore.dll is
        /// loaded, and used as the parent of the "Process code" folder.
        /// </summary>
        private static string installationPath;

        /// <summary>
        /// The logger object.
        /// </summary>
        static AlriBex.Support.SumoLogger sumoLogger;
        /// <summary>
        /// Created once per constructor call with the shared logger. coreLoaded decides whether a
        /// run loads the core DLL again.
        /// </summary>
        private static SumoCore sumoCore;

        /// <summary>
        /// Names of the variables whose values fill DataFromSumo; rebuilt on every run.
        /// </summary>
        private static List<string> outputVariables = null;

        /// <summary>
        /// Names of the variables whose values fill CalculatedVariablesFromSumo; rebuilt on every
        /// run.
        /// </summary>
        private static List<string> calculatedVariables = null;


        /// <summary>
        /// The message.
        /// </summary>
        public string messageProgress { get; set; } = Language.Entry("MSG_PROGRESS_WAIT");

        /// <summary>
        /// Title text of the kinetic matrix in the Model sheet, compared case-insensitively. The
        /// row under the title cell is read as the matrix's column header row.
        /// </summary>
        private string vTableTitle { get; set; }

        /// <summary>
        /// Title text of the balance table. ModelFileValidation stops copying the Model sheet when
        /// it meets this text, and the balance group box uses it as its caption.
        /// </summary>
        private string balanceTableTitle { get; set; }

        /// <summary>
        /// Title text of the elemental table. Rows above it bound the kinetic matrix, and the cells
        /// in its column below it become the balance columns.
        /// </summary>
        private string elTableTitle { get; set; }

        /// <summary>
        /// Path of the model workbook. Only Form1_DragDrop sets it, and InitModelFile validates
        /// whatever it holds.
        /// </summary>
        private string modelFile = "";

        /// <summary>
        /// Path of the working copy in tmpLocalPath; it is switched to the "_tmp" rewrite when one
        /// is written.
        /// </summary>
        private string modelUsed = "";

        /// <summary>
        /// File name with extension. It is shown in the check prompt and, with ".xlsm" turned into
        /// "_tmp", used to keep the model's own variables out of calculatedVariables.
        /// </summary>
        private string modelName = "unnamed model";

        /// <summary>
        /// Base name for the generated XML and DLL, and the text of LabelModelTitle.
        /// </summary>
        private string modelNameWithoutExtension = "";

        /// <summary>
        /// Last error text shown in a message box.
        /// </summary>
        private string _checkFailed = "";

        /// <summary>
        /// Written by the translator's OnProgress callback on the worker thread.
        /// </summary>
        private float Progress { get; set; }

        /// <summary>
        /// Holds the result of the last LoadCore call; once true, later runs skip loading the core.
        /// </summary>
        private bool coreLoaded;

        /// <summary>
        /// A new worker is created for each CHECK or RECHECK, with CheckModel and
        /// CheckModelCompleted attached.
        /// </summary>
        private BackgroundWorker backgroundWorker { get; set; }

        /// <summary>
        /// Shows modelNameWithoutExtension above the results once the state is Finished.
        /// </summary>
        private Label LabelModelTitle { get; set; }

        private GroupBox SumoGBEl { get; set; }

        /// <summary>
        /// Grid for the elemental table that printTable builds.
        /// </summary>
        private DataGridView SumoDataGridViewEl { get; set; }

        private GroupBox SumoGBV { get; set; }

        /// <summary>
        /// Grid for the kinetic matrix with the per-process values and rates.
        /// </summary>
        private DataGridView SumoDataGridViewV { get; set; }

        private GroupBox SumoGBBalance { get; set; }

        /// <summary>
        /// Grid for the per-process balances; Paint colours its cells.
        /// </summary>
        private DataGridView SumoDataGridViewBalance { get; set; }

        private GroupBox SumoGBCalculatedVariables { get; set; }

        /// <summary>
        /// Grid for the table built by ShowCalculatedVariables, shown on the second tab.
        /// </summary>
        private DataGridView SumoDataGridViewCalculatedVariables { get; set; }

        /// <summary>
        /// Holds both result tabs. It is null only when the constructor stopped before
        /// InitialiseTables, and Resize returns early in that case.
        /// </summary>
        private TabControl tbcResult { get; set; }

        /// <summary>
        /// First tab, holding the kinetic matrix, balance and elemental group boxes.
        /// </summary>
        private TabPage modelContinuityPage { get; set; }

        /// <summary>
        /// Second tab, holding the calculated variables group box.
        /// </summary>
        private TabPage cVarPage { get; set; }

        /// <summary>
        /// Read-only box that shows the process unit path. Paint places the browse and setting
        /// buttons from its Right and Top.
        /// </summary>
        private TextBox customPUPathTb = new TextBox();

        /// <summary>
        /// Path last chosen for the process unit workbook.
        /// </summary>
        private string customPUFullPath = "";

        /// <summary>
        /// True while the process unit setting is expanded; Paint then draws the browse button and
        /// registers its rectangle.
        /// </summary>
        protected bool settingOn;

        /// <summary>
        /// Exact file name searched recursively under the process code folder.
        /// </summary>
        private string customPUfileName = "Model checker PU.xlsx";

        /// <summary>
        /// Text of the browse button; it is empty while the setting is hidden.
        /// </summary>
        protected string browseButton { get; set; } = "";

        /// <summary>
        /// Text of the setting toggle; each toggle replaces it with "Hide Setting" or "Show
        /// Setting".
        /// </summary>
        protected string puSettingEntry { get; set; } = Language.Entry("PU_SETTING_ENTRY");

        /// <summary>
        /// Rectangle of the browse button. Paint recomputes it while the setting is shown, and it
        /// is emptied when the setting is hidden.
        /// </summary>
        private RectangleF rectButtonBrowse { get; set; } = new RectangleF(0, 0, 0, 0);

        /// <summary>
        /// Initializes a new instance of the <see cref="SetupPage"/> class.
        /// </summary>
        /// <param name="st">
        /// The st.
        /// </param>
        public SetupPage(ToolEnvironment env, SumoTool st)
        {
            this._env = env;

            // Each page gets its own temp folder. Because the field is static, the most recently
            // constructed page decides where every instance writes.
            tmpLocalPath = _env.Settings.CreateNewTempDirectory();

            buildPath = _env.Settings.GetBuildFolderPath();

            installationPath = _env.Settings.InstallPath;

            processCodePath = Path.Combine(installationPath, "Process code");

            // The log file goes to the settings' temp directory, not to tmpLocalPath, and the core
            // is given the same logger.
            sumoLogger = new SumoLogger(Path.Combine(_env.Settings.TempDirectory, "modelchecker.log"));
            sumoCore = new SumoCore(sumoLogger);
            // None makes Paint show the drop prompt until a model arrives.
            this.StateCheck = CheckState.None;

            // The titles are set before InitialiseTables uses them as group box captions and
            // before any Model sheet scan compares cells against them.
            vTableTitle = "Gujer kinetic matrix";
            balanceTableTitle = "Balances per processes";
            elTableTitle = "Elemental composition";
            // Locate the process unit file in the process code folder

            var filesFolder = Directory.GetFiles(processCodePath, customPUfileName, SearchOption.AllDirectories);
            // Zero or several matches end the constructor with PUFolderError before the tables are
            // built, so tbcResult and the grids stay null. Directory.GetFiles throws if the folder
            // itself does not exist.
            if (filesFolder.Length != 1)
            {
                StateCheck = CheckState.PUFolderError;
                return;
            }

            // The single match becomes the default process unit workbook, and the text box and the
            // static path are set to the same value.
            customPUFullPath = filesFolder[0];
            customPUPathTb.Text = customPUFullPath;
            processCodePUPath = customPUPathTb.Text;

            // The controls must exist before Resize and Paint dereference them.
            this.InitialiseTables();

            // Without a model path the page waits for a drop; Form1_DragDrop sets modelFile and
            // calls InitModelFile itself.
            if (!string.IsNullOrEmpty(modelFile))
            {
                InitModelFile();
            }
            else
            {
                // Make sure people can drop files into the window
                st.AllowDrop = true;
                // The drag handlers go on SumoTool, so dropping an .xlsm anywhere on it starts
                // validation.
                st.DragEnter += this.Form1_DragEnter;
                st.DragDrop += this.Form1_DragDrop;
            }

            // The path box stays hidden until PU_SETTING is pressed.
            customPUPathTb.Visible = false;
        }

        /// <summary>
        /// Builds a new set of label, grids, group boxes and two-page tab control. RECHECK calls it
        /// again so the next run fills new grids instead of the previous ones. Resize has to follow
        /// to place the new controls, and each grid fills its group box through DockStyle.Fill.
        /// </summary>
        private void InitialiseTables()
        {
            LabelModelTitle = new Label();
            LabelModelTitle.Name = "labelTitle";
            LabelModelTitle.Visible = false;

            SumoDataGridViewEl = new DataGridView();
            SumoDataGridViewEl.Name = "dataGridViewEl";
            // The default argument gives full-row selection.
            SetUpDataGridView(SumoDataGridViewEl);
            SumoDataGridViewEl.Visible = false;
            SumoGBEl = new GroupBox();
            SumoGBEl.Text = elTableTitle;
            SumoGBEl.Controls.Add(SumoDataGridViewEl);

            // Kinetic matrix grid, bound by printTable.
            SumoDataGridViewV = new DataGridView();
            SumoDataGridViewV.Name = "dataGridViewV";
            SetUpDataGridView(SumoDataGridViewV);
            SumoDataGridViewV.Visible = false;
            SumoGBV = new GroupBox();
            SumoGBV.Text = vTableTitle;
            SumoGBV.Controls.Add(SumoDataGridViewV);

            SumoDataGridViewBalance = new DataGridView();
            SumoDataGridViewBalance.Name = "dataGridViewBalance";
            // Passing false only clears the selection instead of switching to full-row mode.
            SetUpDataGridView(SumoDataGridViewBalance, false);
            SumoDataGridViewBalance.Visible = false;
            SumoGBBalance = new GroupBox();
            SumoGBBalance.Text = balanceTableTitle;
            SumoGBBalance.Controls.Add(SumoDataGridViewBalance);

            // Calculated variables grid, bound by ShowCalculatedVariables; its group box gets no
            // caption.
            SumoDataGridViewCalculatedVariables = new DataGridView();
            SumoDataGridViewCalculatedVariables.Name = "dataGridViewBalance";
            SetUpDataGridView(SumoDataGridViewCalculatedVariables, false);
            SumoDataGridViewCalculatedVariables.Visible = false;
            SumoGBCalculatedVariables = new GroupBox();
            SumoGBCalculatedVariables.Controls.Add(SumoDataGridViewCalculatedVariables);

            // Tab headers use the large blue font, and each page sets a small black font for its
            // own contents.
            tbcResult = new TabControl();
            tbcResult.Name = "ResultControl";
            tbcResult.Font = new Font("Arial", 18);
            tbcResult.ForeColor = Color.Blue;

            modelContinuityPage = new TabPage();
            modelContinuityPage.Name = "modelContinuity";
            modelContinuityPage.Text = "MODEL CONTINUITY";
            modelContinuityPage.Font = new Font("Arial", 10);
            modelContinuityPage.ForeColor = Color.Black;
            tbcResult.TabPages.Add(modelContinuityPage);

            cVarPage = new TabPage();
            cVarPage.Name = "calculatedVariables";
            cVarPage.Text = "CALCULATED VARIABLES";
            cVarPage.Font = new Font("Arial", 10);
            cVarPage.ForeColor = Color.Black;
            tbcResult.TabPages.Add(cVarPage);
        }

        /// <summary>
        /// Switches on the names Paint registers. CHECK and RECHECK start CheckModel on a new
        /// BackgroundWorker and return at once, and CheckModelCompleted runs when the work ends.
        /// </summary>
        public void ButtonPressed(SumoTool st, string button)
        {
            switch (button)
            {
                case "FINISH":
                    // Ends the whole application, not just this page.
                    Application.Exit();
                    break;

                case "PU_SETTING":
                    // Each press flips the setting and swaps the label texts, so the next paint
                    // draws the opposite choice.
                    this.settingOn = !this.settingOn;

                    if (this.settingOn)
                    {
                        this.browseButton = Language.Entry("CUSTOMPUPATH_BROWSE");
                        this.customPUPathTb.Visible = true;
                        this.puSettingEntry = "Hide Setting";
                    }
                    else
                    {
                        this.browseButton = "";
                        this.customPUPathTb.Visible = false;
                        // Emptied together with the label, so no browse rectangle is kept while
                        // the setting is hidden.
                        this.rectButtonBrowse = new RectangleF(0, 0, 0, 0);
                        this.puSettingEntry = "Show Setting";
                    }

                    break;

                case "CUSTOMPU_PATH":
                    // The dialog is modal and opened from inside the button handler.
                    OpenFileDialog openFileDialog = new OpenFileDialog();
                    // Only .xlsx workbooks are listed, the same file type as the default process
                    // unit file.
                    openFileDialog.Filter = "Process Unit File (*.xlsx*)|*.xlsx*";
                    openFileDialog.FilterIndex = 1;
                    openFileDialog.Multiselect = false;

                    // A cancelled dialog leaves the current path as it is.
                    if (openFileDialog.ShowDialog() == DialogResult.OK)
                    {
                        var filePath = openFileDialog.FileName;
                        // All three copies of the path are updated; CheckModel reads the static
                        // processCodePUPath.
                        customPUPathTb.Text = filePath;
                        this.customPUFullPath = customPUPathTb.Text;
                        processCodePUPath = customPUPathTb.Text;
                    }

                    break;

                case "CHECK":
                    // Set before the worker starts so the next paint shows progress. CheckModel
                    // itself writes StateCheck from the worker thread.
                    this.StateCheck = CheckState.Progressing;
                    backgroundWorker = new BackgroundWorker();
                    backgroundWorker.DoWork += this.CheckModel;
                    backgroundWorker.RunWorkerCompleted += this.CheckModelCompleted;
                    backgroundWorker.RunWorkerAsync();
                    break;

                case "RECHECK":
                    // The old tab control is taken off SumoTool before the model is validated
                    // again, a new set of controls is built, and the new set is laid out.
                    st.Controls.Remove(this.tbcResult);
                    InitModelFile();
                    InitialiseTables();
                    Resize(st);
                    // InitModelFile turns every validation failure into Finished, so only a fresh
                    // Ok result starts another run.
                    if (this.StateCheck != CheckState.Ok)
                    {
                        break;
                    }

                    this.StateCheck = CheckState.Progressing;
                    backgroundWorker = new BackgroundWorker();
                    backgroundWorker.DoWork += this.CheckModel;
                    backgroundWorker.RunWorkerCompleted += this.CheckModelCompleted;
                    backgroundWorker.RunWorkerAsync();
                    break;
            }
        }

        private void CheckModelCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs when the background check ends. States that Paint does not draw are shown as
            // Finished with a message.
            if (e.Error != null)
            {
                // e.Error holds any exception CheckModel let escape, for example text that
                // double.Parse could not read.
                MessageBox.Show(e.Error.ToString(), "Not checked", MessageBoxButtons.OK, MessageBoxIcon.Error);
                this.StateCheck = CheckState.Finished;
            }
            else if (this.StateCheck == CheckState.BadVersion)
            {
                this._checkFailed = Language.Entry("ERROR_VERSION");
                MessageBox.Show(this._checkFailed, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                this.StateCheck = CheckState.Finished;
            }
            else if (this.StateCheck == CheckState.XmlGeneratedError)
            {
                // CheckModel already showed its own message for this case, so only the state
                // changes here.
                this.StateCheck = CheckState.Finished;
            }
        }

        /// <summary>
        /// Rebuilds the calculated variables grid from the "Calculated variables" tables of
        /// processCodeModelPath. Each table adds a header row with its $name in Name and its $info
        /// in Value, then one row per new preprocessed symbol with its Name, Unit and value. From
        /// the second table on, one blank row comes before the header. For two tables of two
        /// symbols each the rows are: 0 header, 1-2 symbols, 3 blank, 4 header, 5-6 symbols.
        /// </summary>
        public void ShowCalculatedVariables()
        {
            XlRipper.Reader.Workbook wb = new XlRipper.Reader.Workbook();
            wb.LoadExcel(processCodeModelPath);
            // A separate ProcessCode instance is read here, not the static one CheckModel creates.
            var calcVariablesTables = new ProcessCode(sumoLogger, false, _env.Settings.CacheDirectory, _env.Settings.InstallCacheDirectory).GetSourceCode(processCodeModelPath).GetTablesOf("Calculated variables");
            DataTable dt = new DataTable();
            dt.Columns.Add("Symbol");
            dt.Columns.Add("Name");
            dt.Columns.Add("Value");
            dt.Columns.Add("Unit");
            // The set is shared across all tables, so a symbol already listed under an earlier
            // table gets no second row.
            HashSet<string> duplicatesSymbol = new HashSet<string>();
            // m is the index of the row being filled; it ends each step on the last added row.
            int m = 0;

            foreach (SumoTable table in calcVariablesTables)
            {
                dt.Rows.Add();

                var name = table.Header.GetProperty("$name");
                var info = table.Header.GetProperty("$info");
                // For later tables the row added just above stays blank as a separator, and the
                // header goes into a second new row.
                if(m != 0)
                {
                    dt.Rows.Add();
                    m++;
                }
                
                dt.Rows[m]["Name"] = name;
                dt.Rows[m]["Value"] = info;
                m++;
                var codeLines = table.GetCodeLines();
                for (int i = 0; i < codeLines.Count; i++)
                {
                    var symbol = codeLines[i].GetProperty("Symbol");
                    // Symbols are mapped through the translator's preprocessor, so a run must have
                    // set PreProcessor. Duplicates are judged on the mapped form.
                    var symbolPre = PreProcessor.Replace(symbol);
                    if (duplicatesSymbol.Add(symbolPre))
                    {
                        dt.Rows.Add();

                        foreach (DataColumn column in dt.Columns)
                        {
                            if (column.ColumnName == "Symbol")
                            {
                                dt.Rows[m][column] = symbolPre;
                            }
                            if (column.ColumnName == "Name")
                            {
                                dt.Rows[m][column] = codeLines[i].GetProperty("Name");
                            }
                            if (column.ColumnName == "Value")
                            {
                                // Matches by name suffix over every calculated variable; when
                                // several match, the last one in the list sets the value.
                                foreach (var cv in CalculatedVariablesFromSumo)
                                {
                                    if (cv.name.EndsWith(symbolPre))
                                    {
                                        dt.Rows[m][column] = cv.value;
                                    }
                                }
                            }
                            if (column.ColumnName == "Unit")
                            {
                                dt.Rows[m][column] = codeLines[i].GetProperty("Unit");
                            }
                        }
                        m++;
                    }
                }
            }
            // RefreshTableInThePage later styles the header rows of this bound view.
            this.SumoDataGridViewCalculatedVariables.DataSource = dt.DefaultView;
        }

        /// <summary>
        /// The enter.
        /// </summary>
        /// <param name="st">
        /// The st.
        /// </param>
        public void Enter(SumoTool st)
        {
            // The path box is added to SumoTool and laid out at once; Leave removes it again.
            st.Controls.Add(customPUPathTb);
            this.Resize(st);
        }

        /// <summary>
        /// The leave.
        /// </summary>
        /// <param name="st">
        /// The st.
        /// </param>
        public void Leave(SumoTool st)
        {
            // Paint also removes the box in the Ok, Progressing and Finished states.
            st.Controls.Remove(customPUPathTb);
        }

        /// <summary>
        /// Generates, compiles and runs the model, then fills the tables.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void CheckModel(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread in a fixed order: translate to XML, compile to a DLL, load
            // and initialise the core, run the model, read values, build the tables. A failing
            // step either returns after setting an error state or throws into e.Error.
            filter.SetProperty("$name", null);
            // LoadModel reads through this static instance, so it has to be created before
            // LoadModel is called.
            processCode = new ProcessCode(sumoLogger, false, _env.Settings.CacheDirectory, _env.Settings.InstallCacheDirectory);

            // load model if we have one and call process code generator if working correctly 
            Model Model = LoadModel(processCodeModelPath);
            // LoadModel returns null when the workbook cannot be read, and the plant then holds
            // that null as its model.
            Plant plant = new Plant();
            plant.Model = Model;
            plant.ProcessCodePath = processCodePath;

            // The translator gets only the process unit's file name without extension, e.g. "Model
            // checker PU" for the default file.
            var processCodePUFile = Path.GetFileNameWithoutExtension(processCodePUPath);
            // The generated XML and DLL share the model's base name inside tmpLocalPath.
            var generatedXmlWithPath = Path.Combine(tmpLocalPath, this.modelNameWithoutExtension + ".xml");
            var translatorWrapper = new TranslatorWrapper();
            translatorWrapper.OnProgress = (progress) => this.Progress = progress;
            // The progress text is written from this thread and read by Paint in the Progressing
            // state.
            this.messageProgress = Language.Entry("MSG_PROGRESS_GENERATE_XML");
            plant.GasPhase = "Set";
            HashSet<string> paths = new HashSet<string>();

            // The search paths are the active process code folders plus tmpLocalPath, where the
            // working copy sits; the set drops duplicate paths.
            foreach (var code in _env.Settings.ProcessCodes)
            {
                if (code.Active)
                {
                    paths.Add(code.Path);
                }
            }

            paths.Add(tmpLocalPath);
            // Any result other than "OK" sets XmlGeneratedError and ends the run.
            // CheckModelCompleted then switches to Finished without filling the tables.
            if (translatorWrapper.Translate(plant, sumoLogger, paths, processCodePUFile, generatedXmlWithPath, _env.Settings.CacheDirectory, _env.Settings.InstallCacheDirectory) != "OK")
            {
                StateCheck = CheckState.XmlGeneratedError;
                MessageBox.Show("The xml file is not generated correctly", "Generated XML File", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // printTable and ShowCalculatedVariables map sheet names to generated variable names
            // through this preprocessor, so it must be set before either runs.
            this.PreProcessor = translatorWrapper.PreProcessor;

            // compilation of the generated code
            this.messageProgress = Language.Entry("MSG_PROGRESS_COMPILATION");
            // slcompiler.exe from buildPath turns the XML into the DLL, with tmpLocalPath as
            // source folder. Each path is quoted so that spaces in it survive.
            var generatedDllWithPath = Path.Combine(tmpLocalPath, this.modelNameWithoutExtension + ".dll");
            Process process = new Process();
            process.StartInfo.UseShellExecute = false;
            // installationPath goes in front of the inherited PATH, for the compiler process only.
            process.StartInfo.EnvironmentVariables["PATH"] = installationPath + ";" + process.StartInfo.EnvironmentVariables["PATH"];
            process.StartInfo.Arguments = "\"" + generatedXmlWithPath + "\" -o \"" + generatedDllWithPath + "\" -srcdir \"" + tmpLocalPath + "\" -bp \"" + buildPath + "\" -guessbuild -compileFlags -O0 -cp \"\""; // slcompiler args
            process.StartInfo.FileName = Path.Combine(buildPath, "slcompiler.exe");   // name of slcompiler.exe
            process.StartInfo.RedirectStandardInput = true;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardError = true;
            process.StartInfo.CreateNoWindow = true;
            process.Start();
            // Output and error are read asynchronously so the compiler cannot stall on a full pipe
            // while WaitForExit blocks.
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            process.WaitForExit();

            // The process-wide current directory is set to the installation folder before the core
            // DLL is loaded and run.
            Directory.SetCurrentDirectory(installationPath);
            // A run that finds coreLoaded false tries LoadCore again.
            if (!coreLoaded)
            {
                coreLoaded = sumoCore.LoadCore(Path.Combine(installationPath, "sumocore.dll"));
            }
            // A value built from today's year, month and day goes to CGUIValidation. That call
            // comes before the license call and InitModel.
            int dd = DateTime.Now.Year * 302;
            int mm = dd + (DateTime.Now.Month * 1307);
            int alt = mm + (DateTime.Now.Day * 52712);
            sumoCore.CGUIValidation(alt);

            sumoCore.CSumo_License_Is_Valid(_env.Settings.LicensePath);

            // Any return value other than the default counts as failure: BadVersion is set and
            // CheckModelCompleted shows ERROR_VERSION.
            if (sumoCore.InitModel(generatedDllWithPath, true) != default(InitModelReturnVal))
            {
                StateCheck = CheckState.BadVersion;
                return;
            }

            var variables = sumoCore.Variables;
            outputVariables = new List<string>();
            calculatedVariables = new List<string>();

            // Names starting with processUnit's el, v, balance or r feed printTable. Other
            // processUnit names become calculated variables unless they belong to the model's
            // "_tmp" unit, and names outside processUnit are ignored. With model "asm1.xlsm",
            // "Sumo__Plant__processUnit__v2_S_O" is an output,
            // "Sumo__Plant__processUnit__asm1_tmp__x" is skipped and
            // "Sumo__Plant__processUnit__SRT" is a calculated variable.
            foreach (KeyValuePair<string, Variable> variable in variables)
            {
                if (variable.Key.StartsWith("Sumo__Plant__processUnit__el")
                || variable.Key.StartsWith("Sumo__Plant__processUnit__v")
                || variable.Key.StartsWith("Sumo__Plant__processUnit__balance")
                || variable.Key.StartsWith("Sumo__Plant__processUnit__r"))
                {
                    outputVariables.Add(variable.Key);
                }
                else
                {
                    if (variable.Key.StartsWith("Sumo__Plant__processUnit__"))
                    {
                        // The prefix uses modelName with ".xlsm" replaced by "_tmp", the same base
                        // name LoadModel gives the rewritten workbook.
                        if (!variable.Key.StartsWith("Sumo__Plant__processUnit__" 
                            + modelName.Replace(".xlsm", "_tmp")))
                        {
                            calculatedVariables.Add(variable.Key);
                        }                       
                    }
                }
            }

            // The model is started before any value is read. It is unloaded and waited for only
            // after every value has been collected.
            sumoCore.CSumo_Command_Send("start");

            DataFromSumo = new List<(string name, double value)>();

            foreach (string outputVariable in outputVariables)
            {
                // Values come back as text and are parsed with the invariant culture, so "0.25"
                // reads as 0.25 on any locale. Text that cannot be parsed throws, and the
                // exception reaches CheckModelCompleted as e.Error.
                double outputVariableValue = double.Parse(sumoCore.CSumo_Var_Get(outputVariable), CultureInfo.InvariantCulture);
                DataFromSumo.Add((outputVariable, outputVariableValue));
            }

            CalculatedVariablesFromSumo = new List<(string name, double value)>();

            foreach (string cv in calculatedVariables)
            {
                double cvValue = double.Parse(sumoCore.CSumo_Var_Get(cv), CultureInfo.InvariantCulture);
                CalculatedVariablesFromSumo.Add((cv, cvValue));
            }

            sumoCore.CSumo_Model_Unload();
            sumoCore.CSumo_WaitForFinished();


            this.messageProgress = Language.Entry("MSG_PROGRESS_GENERATE_TABLE");
            // printTable reads the workbook again and binds the three result grids.
            printTable(DataFromSumo);

            // Finished is set even when printTable returned early after showing its own message.
            StateCheck = CheckState.Finished;
        }

        /// <summary>
        /// Builds the kinetic matrix, balance and elemental DataTables from the Model sheet layout
        /// and the values in dataFS. The header row under vTableTitle names the matrix columns, the
        /// j, Symbol and Name columns above elTableTitle give one row per process, and the cells
        /// under elTableTitle give the balance columns. Values are matched by name suffix:
        /// v{process}_{column}, r{process}, balance_{process}_{column} and {balance
        /// column}_{column}.
        /// </summary>
        private void printTable(List<(string name, double value)> dataFS)
        {
            XlRipper.Reader.Workbook wb = new XlRipper.Reader.Workbook();
            wb.LoadExcel(processCodeModelPath);
           
            DataTable dtV = new DataTable();
            DataTable dtel = new DataTable();
            DataTable dtBalance = new DataTable();

            List<string> olist = new List<string>();
            int o = 0;
            List<string> plist = new List<string>();
            int p = 0;
            List<string> qlist = new List<string>();
            int q = 0;
            int R = 0;
            int T = 0;
            // Only the sheet named Model, in any letter case, is read.
            foreach (KeyValuePair<string, List<Cell>> sheet in wb.Sheets)
            {
                if (sheet.Key.ToLowerInvariant() == "Model".ToLowerInvariant())
                {
                    // Each cell carries its own Row and Column numbers, and the loops below
                    // compare those numbers instead of list positions.
                    List<List<Cell>> cellTable = sheet.Value.ToRows();
                    (int x, int y) vTitle = (0, 0);
                    // For each searched text, the last matching cell the loop meets wins. So o, p
                    // and q are the columns of the last cells reading j, symbol and name in any
                    // case, and (0,0) or 0 means the text was not found.
                    foreach (var c in cellTable)
                    {
                        foreach (var cell in c)
                        {
                            if (cell.Value.ToString().ToLowerInvariant() == vTableTitle.ToLowerInvariant())
                            {
                                vTitle = (cell.Row, cell.Column);
                            }
                            if (cell.Value.ToString().ToLowerInvariant() == "j".ToLowerInvariant())
                            {
                                o = cell.Column;
                            }
                            if (cell.Value.ToString().ToLowerInvariant() == "Symbol".ToLowerInvariant())
                            {
                                p = cell.Column;
                            }
                            if (cell.Value.ToString().ToLowerInvariant() == "Name".ToLowerInvariant())
                            {
                                q = cell.Column;
                            }
                        }
                    }
                    (int x, int y) elTitle = (0, 0);
                    // Every cell holding the elemental title is collected, and the first one
                    // bounds the matrix.
                    List <(int r, int c)> poss = new List<(int r, int c)> ();
                    foreach (var c in cellTable)
                    {
                        foreach (var cell in c)
                        {
                            if (cell.Value.ToString().ToLowerInvariant() == elTableTitle.ToLowerInvariant())
                            {
                                poss.Add((cell.Row, cell.Column));
                            }
                        }
                    }
                    // With no elemental title, poss[0] throws; the stack trace is shown and the
                    // method returns before any grid is bound.
                    try
                    {
                        elTitle = poss[0];
                    }
                    catch(Exception e)
                    {
                        MessageBox.Show(e.StackTrace, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }
                                  
                    // The matrix is read only when its title and all three key columns were found.
                    if (vTitle != (0, 0))
                    {
                        if (o != 0 && p != 0 && q != 0)
                        {
                            // The header row is the row after the title: a title in row 5 makes
                            // row 6 the column names.
                            int r = vTitle.x + 1;
                            int cINr = cellTable[r].Count;
                            for (int i = 0; i < cellTable.Count; i++)
                            {
                                for (int j = 0; j < cellTable[i].Count; j++)
                                {
                                    // Only cells above the elemental title row belong to the
                                    // matrix.
                                    if (cellTable[i][j] != null && cellTable[i][j].Row < elTitle.x)
                                    {
                                        string value = cellTable[i][j].Value;
                                        if (cellTable[i][j].Row == r)
                                        {
                                            List<string> defaultInvalid = new List<string>
                                            {
                                                "unit", "reaction", "rule"
                                            };
                                            // Headers reading unit, reaction or rule get no
                                            // column, and any other text becomes a column. A
                                            // repeated text makes Columns.Add throw, and the
                                            // exception reaches CheckModelCompleted as e.Error.
                                            if (!defaultInvalid.Contains(value.Trim().ToLowerInvariant()))
                                            {
                                                dtV.Columns.Add(value);
                                            }
                                        }
                                        else
                                        {
                                            // Outside the header row, every cell in the j, Symbol
                                            // or Name column goes into olist, plist or qlist,
                                            // except cells whose text is that header word itself.
                                            if (cellTable[i][j].Column == o)
                                            {
                                                if (value.ToLowerInvariant() != "j".ToLowerInvariant())
                                                {
                                                    olist.Add(value);
                                                }
                                            }
                                            if (cellTable[i][j].Column == p)
                                            {
                                                if (value.ToLowerInvariant() != "Symbol".ToLowerInvariant())
                                                {
                                                    plist.Add(value);
                                                }
                                            }
                                            if (cellTable[i][j].Column == q)
                                            {
                                                if (value.ToLowerInvariant() != "Name".ToLowerInvariant())
                                                {
                                                    qlist.Add(value);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Filling Elemental through Model

                    var gvList = dtV.Columns.Count;
                    // The elemental table reuses the matrix columns except j, symbol and rate.
                    if (gvList > 0)
                    {
                        for (int i = 0; i < gvList; i++)
                        {
                            if ((dtV.Columns[i].ColumnName != "j") && (dtV.Columns[i].ColumnName.ToLower() != "symbol") && (dtV.Columns[i].ColumnName.ToLower() != "rate"))
                            {
                                dtel.Columns.Add(dtV.Columns[i].ColumnName);
                            }
                        }
                    }

                    /// <summary>
                    /// balance 
                    /// </summary>
                    if (elTitle != (0,0))
                    {
                        // The balance columns are "j" plus the text of each cell below the
                        // elemental title in the title's column. A repeated text makes Columns.Add
                        // throw; the handler shows its message and returns with no grid bound.
                        dtBalance.Columns.Add("j");
                        foreach (var c in cellTable)
                        {
                            foreach (var cell in c)
                            {
                                if (cell.Row > elTitle.x && cell.Column == elTitle.y)
                                {
                                    try
                                    {
                                        dtBalance.Columns.Add(cell.Value);
                                    }
                                    catch (Exception e)
                                    {
                                        MessageBox.Show("Please remove the second tables in model sheet, those who contain results, and Balance table", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                        Console.WriteLine(e.StackTrace);
                                        return;
                                    }
                                   
                                }
                            }
                        }
                    }
                }
            }

            // One matrix row per olist entry. plist and qlist are read at the same index, so each
            // needs at least as many entries.
            int rm = olist.Count;
            for (int v = 0; v < rm; v++)
            {
                dtV.Rows.Add();
                foreach (DataColumn c in dtV.Columns)
                {
                    if (c.ColumnName.ToLowerInvariant() == "j".ToLowerInvariant())
                    {
                        dtV.Rows[v][c] = olist[v];
                    }
                    if (c.ColumnName.ToLowerInvariant() == "Symbol".ToLowerInvariant())
                    {
                        dtV.Rows[v][c] = plist[v];
                    }
                    if (c.ColumnName.ToLowerInvariant() == "Name".ToLowerInvariant())
                    {
                        dtV.Rows[v][c] = qlist[v];
                    }

                    // Column headers go through the preprocessor before being matched against
                    // generated names.
                    string name = PreProcessor.Replace(c.ColumnName);
                    for (int i = 0; i < dataFS.Count; i++)
                    {
                        if(dataFS[i].name.StartsWith("Sumo__Plant__processUnit__v") || dataFS[i].name.StartsWith("Sumo__Plant__processUnit__r"))
                        {
                            // For process 2 and column "S_O" (left as is by Replace), this matches
                            // "Sumo__Plant__processUnit__v2_S_O" but not "…v12_S_O", because the
                            // 'v' has to sit right before the number. The "0.##" format keeps at
                            // most two decimals, so 0.456 shows as 0.46.
                            if (dataFS[i].name.EndsWith("v" + (v + 1).ToString() + "_" + name))
                            {
                                dtV.Rows[v][c] = string.Format("{0:0.##}", dataFS[i].value);
                            }
                        } 
                        // The "rate" column takes the value of a rate variable whose name contains
                        // "r" followed by the one-based process number and no further digit.
                        if(dataFS[i].name.StartsWith("Sumo__Plant__processUnit__r") && name.ToLower() == "rate")
                        {
                            // For process 2 the pattern "r2" matches "…__r2", while the look-ahead
                            // rejects "…__r21".
                            if (Regex.IsMatch(dataFS[i].name, "r" + (v + 1).ToString() + @"(?!\d)"))
                            {
                                dtV.Rows[v][c] = string.Format("{0:0.##}", dataFS[i].value);
                            }
                        }

                    }
                }
            }

            /// <summary>
            /// Filling balance table
            /// </summary>
            R = rm;
            // counter is the one-based process number written into the "j" cell, always v + 1.
            int counter = 1;
            for (int v = 0; v < R; v++)
            {
                dtBalance.Rows.Add();
                foreach (DataColumn c in dtBalance.Columns)
                {
                    if (c.ColumnName.ToLower() == "j")
                    {
                        dtBalance.Rows[v][c] = counter;
                    }
                    string name = PreProcessor.Replace(c.ColumnName);
                    for (int i = 0; i < dataFS.Count; i++)
                    {
                        if (dataFS[i].name.StartsWith("Sumo__Plant__processUnit__balance"))
                        {
                            // For process 3 and column "COD" this matches a name ending in
                            // "balance_3_COD". The "0.##E+00" format writes 0.000123 as 1.23E-04.
                            if (dataFS[i].name.EndsWith("balance_" + (v + 1).ToString() + "_" + name))
                            {
                                dtBalance.Rows[v][c] = string.Format("{0:0.##E+00}", dataFS[i].value);
                            }
                        }
                    }
                }
                counter++;
            }

            /// <summary>
            /// Filling elemental table
            /// </summary>
            T = dtBalance.Columns.Count;

            // Starts at 1 to skip the "j" column; each further balance column adds one elemental
            // row at index v - 1.
            for (int v = 1; v < T; v++)
            {
                dtel.Rows.Add();
                foreach (DataColumn c in dtel.Columns)
                {
                    if (c.ColumnName.ToLowerInvariant() == "Name".ToLowerInvariant())
                    {
                        // The Name cell takes the balance column itself as the row's label.
                        dtel.Rows[v - 1][c] = dtBalance.Columns[v];
                    }
                    string name = PreProcessor.Replace(c.ColumnName);
                    for (int i = 0; i < dataFS.Count; i++)
                    {
                        if (dataFS[i].name.StartsWith("Sumo__Plant__processUnit__el"))
                        {
                            // For balance column "COD" and table column "S_S" this looks for a
                            // name ending in "COD_S_S".
                            if (dataFS[i].name.EndsWith(dtBalance.Columns[v].ColumnName + "_" + name))
                            {
                                dtel.Rows[v - 1][c] = string.Format("{0:0.##}", dataFS[i].value);
                            }
                        }
                    }
                }
            }
            // The grids are bound only after all three tables are filled.
            SumoDataGridViewV.DataSource = dtV.DefaultView;
            SumoDataGridViewEl.DataSource = dtel.DefaultView;
            SumoDataGridViewBalance.DataSource = dtBalance.DefaultView;
        }

        /// <summary>
        /// "FileNameW" carries the dropped paths as Unicode strings. The first path ending in
        /// .xlsm, compared case-insensitively, is taken; AllowDrop is switched off on _env.Form and
        /// validation runs at once.
        /// </summary>
        private void Form1_DragDrop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent("FileNameW"))
            {
                string[] files = (string[])e.Data.GetData("FileNameW");
                foreach (string file in files)
                {
                    if (file.ToLowerInvariant().EndsWith(".xlsm"))
                    {
                        modelFile = file;
                        _env.Form.AllowDrop = false;
                        InitModelFile();
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// The form 1_ drag enter.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void Form1_DragEnter(object sender, DragEventArgs e)
        {
            // Look for files with the extension .xlsm
            if (e.Data.GetDataPresent("FileNameW"))
            {
                // The Move effect is set only if at least one dropped path ends in .xlsm;
                // otherwise Effect is left as it was.
                string[] files = (string[])e.Data.GetData("FileNameW");
                foreach (string file in files)
                {
                    if (file.ToLowerInvariant().EndsWith(".xlsm"))
                    {
                        e.Effect = DragDropEffects.Move;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Draws the background, then the content for StateCheck. Every button drawn also has its
        /// rectangle passed to st.RegisterButton. In the Finished state the result controls are
        /// added to SumoTool and the grids are styled. RefreshTableInThePage runs after every
        /// paint, whatever the state.
        /// </summary>
        public void Paint(SumoTool st, PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            

            using (Font font = GUIUtility.GetFont(_env.Form, 3.5f))
            {
                // Animated is true for every state except Finished, which sets it back to false.
                st.Animated = true;

                e.Graphics.DrawImage(GUIUtility.GetBitmap("background", GUIUtility.Background, st.ClientRectangle.Width, st.ClientRectangle.Height), 0, 0);

                e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
               
                switch (this.StateCheck)
                {
                    case CheckState.Ok:
                        using (StringFormat stringFormat = new StringFormat())
                        {
                            // 0.63 / 3.5 puts the prompt at 18% of the client height, e.g. 108 px
                            // in a 600 px high window.
                            var topV = st.ClientRectangle.Height * 0.63f / 3.5f;
                            stringFormat.Alignment = StringAlignment.Center;
                            stringFormat.LineAlignment = StringAlignment.Near;
                            RectangleF rect = new RectangleF(0, topV, st.ClientRectangle.Width, 10000f);
                            string message = Language.Entry("MSG_CHECK", modelName);
                            g.DrawString(message, font, ColorTheme.TextBrush, rect, stringFormat);
                        }

                        // The button sits at 90% of the height with its right edge at 95% of the
                        // width. The rectangle passed to RegisterButton extends a tenth of the
                        // text height past the text on each side.
                        var top = st.ClientRectangle.Height * 0.9f;
                        string buttonC = Language.Entry("BUTTON_CHECK");
                        var sizeC = g.MeasureString(buttonC, font);
                        var leftC = st.ClientRectangle.Width * 0.95f - sizeC.Width;
                        var borderC = sizeC.Height * 0.1f;
                        g.DrawString(buttonC, font, ColorTheme.TextBrush, leftC, top);
                        st.RegisterButton("CHECK", leftC - borderC, top - borderC, sizeC.Width + 2 * borderC, sizeC.Height + 2 * borderC);
                        // The path box is wanted only in the None state.
                        st.Controls.Remove(customPUPathTb);
                        break;

                    case CheckState.None:
                        using (StringFormat stringFormat = new StringFormat())
                        {
                            var topV = st.ClientRectangle.Height * 0.63f / 3.5f;
                            stringFormat.Alignment = StringAlignment.Center;
                            stringFormat.LineAlignment = StringAlignment.Near;
                            RectangleF rect = new RectangleF(0, topV, st.ClientRectangle.Width, 10000f);
                            string message = Language.Entry("MSG_NOFILE");
                            g.DrawString(message, font, ColorTheme.TextBrush, rect, stringFormat);

                            // The browse width is measured from the CUSTOMPUPATH_BROWSE entry, so
                            // the setting button sits beyond it.
                            var widthCustomPU = GUIUtility.GetSize(_env.Form, 2, Language.Entry("CUSTOMPUPATH_BROWSE")).Width;
                            Font fontButton = GUIUtility.GetFont(_env.Form, 2);

                            // The browse button exists only while the setting is expanded.
                            if (settingOn)
                            {
                                rectButtonBrowse = new RectangleF(customPUPathTb.Right + widthCustomPU * 0.1f, customPUPathTb.Top, widthCustomPU, customPUPathTb.Height);
                                stringFormat.Alignment = StringAlignment.Center;
                                stringFormat.LineAlignment = StringAlignment.Center;
                                g.DrawString(browseButton, fontButton, ColorTheme.TextBrush, rectButtonBrowse, stringFormat);
                                st.RegisterButton("CUSTOMPU_PATH", rectButtonBrowse.Left, rectButtonBrowse.Top, rectButtonBrowse.Width, rectButtonBrowse.Height);
                            }

                            var widthSetting = GUIUtility.GetSize(_env.Form, 2, puSettingEntry).Width;

                            // The setting button is placed after the path box, the browse width
                            // and a gap of 40% of its own width, whether or not browse is drawn.
                            RectangleF rectButtonSetting = new RectangleF(customPUPathTb.Right + widthCustomPU + widthSetting * 0.4f, customPUPathTb.Top, widthSetting, customPUPathTb.Height);
                            stringFormat.Alignment = StringAlignment.Center;
                            stringFormat.LineAlignment = StringAlignment.Center;
                            g.DrawString(puSettingEntry, fontButton, ColorTheme.TextBrush, rectButtonSetting, stringFormat);
                            st.RegisterButton("PU_SETTING", rectButtonSetting.Left, rectButtonSetting.Top, rectButtonSetting.Width, rectButtonSetting.Height);
                        }

                        var topB = st.ClientRectangle.Height * 0.9f;
                        string buttonO = Language.Entry("BUTTON_OK");
                        var sizeO = g.MeasureString(buttonO, font);
                        var leftO = st.ClientRectangle.Width * 0.95f - sizeO.Width;
                        var borderO = sizeO.Height * 0.1f;
                        break;

                    case CheckState.Finished:
                        // The result controls are added here on paint, because RECHECK rebuilds
                        // the tab control.
                        st.Controls.Add(tbcResult);
                        st.Controls.Add(LabelModelTitle);
                        st.Animated = false;

                        StringFormat stringFormat2 = new StringFormat();
                        var topTitle = st.ClientRectangle.Height * 0.63f / 3.5f;
                        stringFormat2.Alignment = StringAlignment.Center;
                        stringFormat2.LineAlignment = StringAlignment.Near;
                        RectangleF rectTitle = new RectangleF(0, topTitle, st.ClientRectangle.Width, 10000f);
                        string messageTitle = "";
                        g.DrawString(messageTitle, font, ColorTheme.TextBrush, rectTitle, stringFormat2);

                        var topF = st.ClientRectangle.Height * 0.9f;
                        string buttonF = Language.Entry("BUTTON_FINISH");
                        var sizeF = g.MeasureString(buttonF, font);
                        var leftF = st.ClientRectangle.Width * 0.95f - sizeF.Width;
                        var borderF = sizeF.Height * 0.1f;
                        g.DrawString(buttonF, font, ColorTheme.TextBrush, leftF, topF);
                        st.RegisterButton("FINISH", leftF - borderF, topF - borderF, sizeF.Width + 2 * borderF, sizeF.Height + 2 * borderF);

                        // The grids are null only if the constructor stopped at PUFolderError
                        // before InitialiseTables.
                        if(SumoDataGridViewV != null && SumoDataGridViewEl != null && SumoDataGridViewBalance != null)
                        {
                            LabelModelTitle.Visible = true;
                            // The label shows the base name of the dropped file, e.g. "m" for
                            // m.xlsm.
                            LabelModelTitle.Text = modelNameWithoutExtension;
                            SumoDataGridViewV.Visible = true;
                            SumoDataGridViewEl.Visible = true;
                            SumoDataGridViewBalance.Visible = true;

                            // Balance cells from column 1 on are coloured by magnitude: above 1E-9
                            // OrangeRed, below it SpringGreen, exactly 1E-9 unchanged. "2.3E-03"
                            // turns red, "1.5E-12" turns green, and a cell that cannot be
                            // converted counts as 0 and turns green.
                            int row = SumoDataGridViewBalance.Rows.Count;
                            for (int i = 0; i < row; i++)
                            {
                                int cell = SumoDataGridViewBalance.Rows[i].Cells.Count;
                                if (cell > 0)
                                {
                                    for (int c = 1; c < cell; c++)
                                    {
                                        var resultSumOpMolarBalance = 1E-9;
                                        var value = SumoDataGridViewBalance.Rows[i].Cells[c].Value;
                                        Double convertedValue = 0;
                                        try
                                        {
                                            convertedValue = Math.Abs(Convert.ToDouble(value));
                                        }
                                        catch
                                        {
                                            convertedValue = 0;
                                        }

                                        SumoDataGridViewBalance.Rows[i].Cells[c].Selected = false;
                                        if (convertedValue > resultSumOpMolarBalance)
                                        {
                                            SumoDataGridViewBalance.Rows[i].Cells[c].Style.BackColor = Color.Empty;
                                            SumoDataGridViewBalance.Rows[i].Cells[c].Style.BackColor = Color.OrangeRed;
                                        }
                                        if (convertedValue < resultSumOpMolarBalance)
                                        {
                                            SumoDataGridViewBalance.Rows[i].Cells[c].Style.BackColor = Color.Empty;
                                            SumoDataGridViewBalance.Rows[i].Cells[c].Style.BackColor = Color.SpringGreen;
                                        }
                                    }
                                }
                            }

                            // The matrix, elemental and balance grids share the same column
                            // settings.
                            List<DataGridView> doGridViewList = new List<DataGridView> { SumoDataGridViewV, SumoDataGridViewEl, SumoDataGridViewBalance };

                            foreach (var doGridView in doGridViewList)
                            {
                                foreach (DataGridViewColumn column in doGridView.Columns)
                                {
                                    // Sorting is turned off so the rows stay in process order.
                                    column.SortMode = DataGridViewColumnSortMode.NotSortable;
                                }
                            }

                            if (SumoDataGridViewV.Columns.Count > 0)
                            {
                                // The first column, holding j, is narrowed to 40 px.
                                SumoDataGridViewV.Columns[0].Width = 40;
                            }

                            if (SumoDataGridViewBalance.Columns.Count > 0)
                            {
                                SumoDataGridViewBalance.Columns[0].Width = 40;
                            }

                            // The three group boxes go on the first tab, at the places Resize gave
                            // them.
                            modelContinuityPage.Controls.Add(SumoGBV);
                            modelContinuityPage.Controls.Add(SumoGBBalance);
                            modelContinuityPage.Controls.Add(SumoGBEl);

                            string buttonR = Language.Entry("BUTTON_RECHECK");
                            var sizeR = g.MeasureString(buttonR, font);                                     
                            // RECHECK is right-aligned at 80% of the width, to the left of FINISH.
                            var leftR = st.ClientRectangle.Width * 0.8f - sizeR.Width;
                            var topR = st.ClientRectangle.Height * 0.9f;
                            var borderR = sizeR.Height * 0.1f;
                            g.DrawString(buttonR, font, ColorTheme.TextBrush, leftR, topR);
                            st.RegisterButton("RECHECK", leftR - borderR, topR - borderR, sizeR.Width + 2 * borderR, sizeR.Height + 2 * borderR);
                            st.Controls.Remove(customPUPathTb);
                        }

                        // In the Finished state, once a run has produced values, every paint rebuilds
                        // the calculated variable table from the workbook and from CalculatedVariablesFromSumo.
                        if (this.PreProcessor != null && this.CalculatedVariablesFromSumo != null)
                        {
                            ShowCalculatedVariables();
                        }
                        break;

                    case CheckState.Progressing:
                        StringFormat stringFormat1 = new StringFormat();
                        var topProgress = st.ClientRectangle.Height * 0.63f / 3.5f;
                        stringFormat1.Alignment = StringAlignment.Center;
                        stringFormat1.LineAlignment = StringAlignment.Near;
                        RectangleF rectProgress = new RectangleF(0, topProgress, st.ClientRectangle.Width, 10000f);
                        // CheckModel writes messageProgress on the worker thread as it moves
                        // between steps.
                        string messageProgress = this.messageProgress;
                        g.DrawString(messageProgress, font, ColorTheme.TextBrush, rectProgress, stringFormat1);
                        st.Controls.Remove(customPUPathTb);
                        break;

                    default:
                        break;
                }
            }

            // Runs in every state, so the calculated variables tab is refreshed even before any
            // result exists.
            RefreshTableInThePage();
        }

        /// <summary>
        /// Puts the calculated variables group box on its tab and styles the rows that
        /// ShowCalculatedVariables wrote.
        /// </summary>
        private void RefreshTableInThePage()
        {
            // The grid is null only if the constructor stopped before InitialiseTables.
            if (this.SumoDataGridViewCalculatedVariables != null)
            {
                SumoDataGridViewCalculatedVariables.Visible = true;
                cVarPage.Controls.Add(SumoGBCalculatedVariables);

                var rowC = this.SumoDataGridViewCalculatedVariables.Rows.Count;
                // Table header rows have an empty Symbol and a filled Name; they get a beige
                // background with blue Name and Value text. Blank separator rows have an empty
                // Name and stay plain.
                for (int i = 0; i < rowC; i++)
                {
                    // Non-symbol rows with comments on the other hand
                    if ((SumoDataGridViewCalculatedVariables.Rows[i].Cells[0].Value == DBNull.Value) && (SumoDataGridViewCalculatedVariables.Rows[i].Cells[1].Value != DBNull.Value))
                    {
                        SumoDataGridViewCalculatedVariables.Rows[i].Cells[0].Style.BackColor = Color.Beige;
                        SumoDataGridViewCalculatedVariables.Rows[i].Cells[1].Style.BackColor = Color.Beige;
                        SumoDataGridViewCalculatedVariables.Rows[i].Cells[2].Style.BackColor = Color.Beige;
                        SumoDataGridViewCalculatedVariables.Rows[i].Cells[3].Style.BackColor = Color.Beige;
                        SumoDataGridViewCalculatedVariables.Rows[i].Cells[1].Style.ForeColor = Color.Blue;
                        SumoDataGridViewCalculatedVariables.Rows[i].Cells[2].Style.ForeColor = Color.Blue;
                    }
                }

                // Set sort mode to non-sortable on all columns
                foreach (DataGridViewColumn column in SumoDataGridViewCalculatedVariables.Columns)
                {
                    column.SortMode = DataGridViewColumnSortMode.NotSortable;
                }

                // Widths are 14, 50, 16 and 17 percent of the group box, e.g. 140, 500, 160 and
                // 170 px for a 1000 px box. Once bound, the grid has exactly the four columns
                // Symbol, Name, Value and Unit.
                if (SumoDataGridViewCalculatedVariables.Columns.Count > 0)
                {
                    SumoDataGridViewCalculatedVariables.Columns[0].Width = 14* SumoGBCalculatedVariables.Width / 100;
                    SumoDataGridViewCalculatedVariables.Columns[1].Width = 50 * SumoGBCalculatedVariables.Width / 100;
                    SumoDataGridViewCalculatedVariables.Columns[2].Width = 16 * SumoGBCalculatedVariables.Width / 100;
                    SumoDataGridViewCalculatedVariables.Columns[3].Width = 17 * SumoGBCalculatedVariables.Width / 100;
                }
            }
        }


        /// <summary>
        /// Paints the group box title without its border
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="p"></param>
        private void PaintBorderlessGroupBox(object sender, PaintEventArgs p)
        {
            // Clears the whole box in the control colour and writes only its caption at the top
            // left, so no frame is drawn; the docked grid paints over the rest.
            GroupBox box = (GroupBox)sender;
            p.Graphics.Clear(SystemColors.Control);
            p.Graphics.DrawString(box.Text, box.Font, Brushes.Black, new PointF(0, 0));
        }


        /// <summary>
        /// The resize.
        /// </summary>
        /// <param name="st">
        /// The st.
        /// </param>
        public void Resize(SumoTool st)
        {
            // Lays everything out relative to the client area, and returns early when the
            // constructor stopped before the controls were built.
            if (tbcResult == null)
            {
                return;
            }

            // The tab control takes 90% of the width and 70% of the height, 5% from the left and
            // 15% from the top.
            tbcResult.Height = (int)(st.ClientRectangle.Height * 0.7f);
            tbcResult.Width = (int)(st.ClientRectangle.Width * 0.9f);
            tbcResult.Left = (int)(st.ClientRectangle.Width * 0.05f);
            tbcResult.Top = (int)(st.ClientRectangle.Height * 0.15f);

            // The path box sits at 10% of the width and height; Paint places the setting buttons
            // from its Right and Top.
            customPUPathTb.Left = (int)(st.ClientRectangle.Width * 0.1);
            customPUPathTb.Font = GUIUtility.GetFont(_env.Form, 2f);
            // The path box leaves room on its right for the browse label measured at size 3.
            customPUPathTb.Width = (int)(st.ClientRectangle.Width * 0.75f - GUIUtility.GetSize(_env.Form, 3, Language.Entry("CUSTOMPUPATH_BROWSE")).Width);
            customPUPathTb.Top = (int)(st.ClientRectangle.Height * 0.1f);
            customPUPathTb.BorderStyle = BorderStyle.None;
            customPUPathTb.ReadOnly = true;
            customPUPathTb.SelectionStart = 0;


            // The title label's left edge is 60% of the client height, not of its width.
            LabelModelTitle.Top = (int)(st.ClientRectangle.Height * 0.63f / 8.5f);
            LabelModelTitle.Left = 60 * st.ClientRectangle.Height / 100;
            LabelModelTitle.Width = 50 * st.ClientRectangle.Width / 100;
            LabelModelTitle.Height = 5 * st.ClientRectangle.Height / 100;
            LabelModelTitle.Font = new Font("Arial", 24, FontStyle.Bold);
            LabelModelTitle.BackColor = Color.Transparent; 

            // In a 1000 x 500 px tab the gap is 25 px. The matrix box sits at top 37 with width
            // 600 and height 275, the balance box starts at 650 with width 300, and the elemental
            // box sits at top 328 with width 925 and height 125.
            SumoGBV.Top = (int)(tbcResult.Height * 0.63f / 8.5f);
            SumoGBV.Left = 5 * tbcResult.Height / 100;
            SumoGBV.Width = 60 * tbcResult.Width / 100;
            SumoGBV.Height = 55 * tbcResult.Height / 100;
            SumoGBV.Paint += PaintBorderlessGroupBox;

            int dxB = 5 * tbcResult.Height / 100;
            SumoGBBalance.Top = SumoGBV.Top;
            SumoGBBalance.Left = dxB + SumoGBV.Width + dxB;
            SumoGBBalance.Width = 30 * tbcResult.Width / 100;
            SumoGBBalance.Height = SumoGBV.Height;
            SumoGBBalance.Paint += PaintBorderlessGroupBox;

            int dxEl = 5 * tbcResult.Height / 100;
            int dyEl = 5 * tbcResult.Height / 100;
            SumoGBEl.Top = SumoGBBalance.Top + SumoGBBalance.Height + (int)(dyEl / 1.5);
            SumoGBEl.Left = 5 * tbcResult.Height / 100;
            SumoGBEl.Width = dxEl + 90 * tbcResult.Width / 100;
            SumoGBEl.Height = 25 * tbcResult.Height / 100;
            SumoGBEl.Paint += PaintBorderlessGroupBox;

            // The calculated variables box nearly fills the second tab: 98% wide and 90% high.
            SumoGBCalculatedVariables.Top = 2 * tbcResult.Height / 100;
            SumoGBCalculatedVariables.Left = tbcResult.Width / 100;
            SumoGBCalculatedVariables.Width = 98 * tbcResult.Width / 100;
            SumoGBCalculatedVariables.Height = 90 * tbcResult.Height / 100;
            SumoGBCalculatedVariables.Paint += PaintBorderlessGroupBox;
        }

        /// <summary>
        /// Runs ModelFileValidation and turns each error result into Finished, with a message box
        /// from Language.Entry. Ok is left as it is, so Paint offers CHECK.
        /// </summary>
        public void InitModelFile()
        {
            this.StateCheck = this.ModelFileValidation();
            switch (this.StateCheck)
            {
                case CheckState.Damaged:
                    this.StateCheck = CheckState.Finished;
                    this._checkFailed = Language.Entry("ERROR_DAMAGED");
                    MessageBox.Show(this._checkFailed, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;

                case CheckState.FileMissing:
                    this.StateCheck = CheckState.Finished;
                    this._checkFailed = Language.Entry("ERROR_FILEMISSING");
                    MessageBox.Show(this._checkFailed, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;

                case CheckState.NotChecked:
                    this.StateCheck = CheckState.Finished;
                    this._checkFailed = Language.Entry("ERROR_NOTCHECKED");
                    MessageBox.Show(this._checkFailed, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;

                case CheckState.DuplicateModels:
                    this.StateCheck = CheckState.Finished;
                    this._checkFailed = Language.Entry("ERROR_DUPLICATE_MODELFILE_IN_PROCESSCODE");
                    MessageBox.Show(this._checkFailed, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;

                case CheckState.ElementalSheetMissed:
                    this.StateCheck = CheckState.Finished;
                    this._checkFailed = Language.Entry("ERROR_ELEMENTALSHEETMISSED");
                    MessageBox.Show(this._checkFailed, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;

                case CheckState.InstallationFolderError:
                    this.StateCheck = CheckState.Finished;
                    this._checkFailed = Language.Entry("ERROR_SUMOINSTALLATION");
                    MessageBox.Show(this._checkFailed, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;

                case CheckState.PUFolderError:
                    this.StateCheck = CheckState.Finished;
                    this._checkFailed = Language.Entry("ERROR_PROCESS_UNIT_FOLDER");
                    MessageBox.Show(this._checkFailed, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;

                case CheckState.InvalidLicense:
                    this.StateCheck = CheckState.Finished;
                    this._checkFailed = Language.Entry("ERROR_LICENSE");
                    MessageBox.Show(this._checkFailed, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;

                case CheckState.BadVersion:
                    this.StateCheck = CheckState.Finished;
                    this._checkFailed = Language.Entry("ERROR_VERSION");
                    MessageBox.Show(this._checkFailed, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;

                case CheckState.XmlGeneratedError:
                    this.StateCheck = CheckState.Finished;
                    this._checkFailed = Language.Entry("ERROR_XML");
                    MessageBox.Show(this._checkFailed, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;
            }
        }
        /// <summary>
        ///     This method verifies the model files.
        /// </summary>
        /// <returns>
        ///     file verification ok or not.
        /// </returns>
        private CheckState ModelFileValidation()
        {
            // Returns Ok when a working copy was prepared and processCodeModelPath set. Otherwise
            // it returns FileMissing, DuplicateModels, ElementalSheetMissed, NotChecked (reported
            // in a message box) or Damaged.
            if (!SumoFileHandler.Exists(this.modelFile))
            {
                return CheckState.FileMissing;
            }
            try
            {
                try
                {
                    this.modelName = Path.GetFileName(this.modelFile);
                    this.modelNameWithoutExtension = Path.GetFileNameWithoutExtension(this.modelFile);
                    // Every configured process code folder is searched, active or not. A file of
                    // the same name at a different path, compared as an exact string, gives
                    // DuplicateModels, while the dropped file itself is accepted. E.g. dropping
                    // C:\a\m.xlsm while C:\codes\x\m.xlsm exists fails.
                    foreach (var code in _env.Settings.ProcessCodes)
                    {
                        if (Directory.Exists(code.Path))
                        {
                            var files = Directory.GetFiles(code.Path, modelName, SearchOption.AllDirectories);

                            if (files.Length == 0)
                            {
                                continue;
                            }

                            foreach (var f in files)
                            {
                                if (modelFile != f)
                                {
                                    return CheckState.DuplicateModels;
                                }
                            }


                        }
                    }
         
                    // The model is worked on as a copy in tmpLocalPath; any earlier copy and its
                    // DLL are deleted first.
                    this.modelUsed = Path.Combine(tmpLocalPath, this.modelName);
                    var generatedDllCopyWithFile = Path.Combine(this.modelUsed.Replace(".xlsm", ".dll"));

                    if (SumoFileHandler.Exists(this.modelUsed))
                    {
                        SumoFileHandler.Delete(this.modelUsed);
                    }

                    GC.Collect();

                    if (SumoFileHandler.Exists(generatedDllCopyWithFile))
                    {
                        SumoFileHandler.Delete(generatedDllCopyWithFile);
                    }

          
         
                    // The copy overwrites anything still at the target.
                    SumoFileHandler.Copy(modelFile, this.modelUsed, true);

                    Workbook wb = new Workbook();
                    wb.LoadExcel(modelUsed);
                    // emptyElSheet becomes true when a sheet named Elemental already exists; then
                    // the rewrite is skipped and the plain copy is used.
                    bool emptyElSheet = false;
                    foreach (KeyValuePair<string, List<Cell>> sheet in wb.Sheets)
                    {
                        if (sheet.Key.ToLowerInvariant() == "elemental".ToLowerInvariant())
                        {
                            emptyElSheet = true;
                            break;
                        }
                    }
                    if (!emptyElSheet)
                    {
                        DataTable dtV = new DataTable();
                        DataTable dtel = new DataTable();

                        int o = 0;
                        int p = 0;
                        int q = 0;

                        List<(int r,int c,string v)> couplesKVList = new List<(int r,int c,string v)>();
                        (int x, int y) vTitleLocation = (0, 0);
                        (int x, int y) elTitleLocation = (0, 0);
                        // Same scan as in printTable: the last matching cell wins for the title
                        // and for the j, Symbol and Name columns.
                        foreach (KeyValuePair<string, List<Cell>> sheet in wb.Sheets)
                        {
                            if (sheet.Key.ToLowerInvariant() == "Model".ToLowerInvariant())
                            {
                                List<List<Cell>> cellTable = sheet.Value.ToRows();
                                foreach (var c in cellTable)
                                {

                                    foreach (var cell in c)
                                    {
                                        if(cell.Value.ToString().ToLowerInvariant() == vTableTitle.ToLowerInvariant())
                                        {
                                            vTitleLocation = (cell.Row, cell.Column);
                                        }
                                        if (cell.Value.ToString().ToLowerInvariant() == "j".ToLowerInvariant())
                                        {
                                            o = cell.Column;
                                        }
                                        if (cell.Value.ToString().ToLowerInvariant() == "Symbol".ToLowerInvariant())
                                        {
                                            p = cell.Column;
                                        }
                                        if (cell.Value.ToString().ToLowerInvariant() == "Name".ToLowerInvariant())
                                        {
                                            q = cell.Column;
                                        }
                                    }
                                }

                                List<(int r, int c)> bufferPos = new List<(int r, int c)>();
                                foreach (var c in cellTable)
                                {

                                    foreach (var cell in c)
                                    {
                                        if (cell.Value.ToString().ToLowerInvariant() == elTableTitle.ToLowerInvariant())
                                        {
                                            bufferPos.Add((cell.Row, cell.Column));
                                        }
                                    }
                                }

                                // bufferPos is empty when the sheet has no elemental title. The
                                // error is reported and validation stops with ElementalSheetMissed.
                                try
                                {
                                    elTitleLocation = bufferPos[0];
                                }
                                catch(Exception e)
                                {
                                    MessageBox.Show("Elemental table not found " + e.StackTrace, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    return CheckState.ElementalSheetMissed;
                                }


                                // As in printTable, the header row below the matrix title is read
                                // only when the title and all three key columns were found.
                                if (vTitleLocation != (0, 0))
                                {
                                    if (o != 0 && p != 0 && q != 0)
                                    {

                                        int r = vTitleLocation.x + 1;
                             
                                        for (int i = 0; i < cellTable.Count; i++)
                                        {
                                            for (int j = 0; j < cellTable[i].Count; j++)
                                            {
                                                if (cellTable[i][j] != null)
                                                {
                                                    if ((cellTable[i][j].Row) == r)
                                                    {
                                                        List<string> defaultInvalid = new List<string>
                                                        {
                                                            "unit", "reaction", "rule"
                                                        };
                                                        if (!defaultInvalid.Contains(cellTable[i][j].Value.Trim().ToLowerInvariant()))
                                                        {
                                                            dtV.Columns.Add(cellTable[i][j].Value);
                                                            // Each accepted header cell is recorded with its
                                                            // column and text; the Elemental sheet later writes
                                                            // these texts as its second row.
                                                            couplesKVList.Add((cellTable[i][j].Row - 1, cellTable[i][j].Column, cellTable[i][j].Value));
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }

                                // Filling Elemental through Model
                                var countList = dtV.Columns.Count;
                                if (countList > 0)
                                {
                                    for (int i = 0; i < countList; i++)
                                    {
                                        if ((dtV.Columns[i].ColumnName != "j") && (dtV.Columns[i].ColumnName.ToLower() != "symbol"))
                                        {
                                            dtel.Columns.Add(dtV.Columns[i].ColumnName);
                                        }
                                    }
                                }
                            }
                        }

                        // The rewrite goes to "<name>_tmp" with the same extension, beside the
                        // copy, e.g. m.xlsm becomes m_tmp.xlsm.
                        if (SumoFileHandler.Exists(modelUsed))
                        {
                            var wsRes = new Workbook();
                            wsRes.LoadExcel(modelUsed);

                            string newModelName = Path.GetFileNameWithoutExtension(modelUsed) + "_tmp";
                            string newModelPath = Path.Combine(Path.GetDirectoryName(modelUsed), newModelName + Path.GetExtension(modelUsed));

                            using (XlRipper.Writer.Workbook wbW = new XlRipper.Writer.Workbook(Path.Combine(tmpLocalPath, ".tmp_model"), newModelPath))
                            {
                                // One plain style with no borders is used for every written cell.
                                XlRipper.Writer.Style normalStyle = wbW.AddStyle(wbW.NormalFill, wbW.NormalFont, wbW.AddBorder(null, null, null, null));
                                foreach (KeyValuePair<string, List<Cell>> sheet in wsRes.Sheets)
                                {
                                    if (sheet.Key.ToLowerInvariant() == "elemental")
                                    {
                                        continue;
                                    }
                                    using (XlRipper.Writer.Worksheet worksheet = wbW.AddWorksheet(sheet.Key))
                                    {
                                        if (sheet.Key.ToLowerInvariant() == "model")
                                        {
                                            // The Model sheet is copied until the first row at or
                                            // below the elemental title that contains the balance
                                            // title, "j" or "name". Cells before the stop word in
                                            // that row are still written, and every later row is
                                            // dropped.
                                            List<List<Cell>> cellTable = sheet.Value.ToRows();
                                            int shift = 0;

                                            bool emergencyExit = false;

                                            foreach (var c in cellTable)
                                            {
                                                if (!emergencyExit)
                                                {
                                                    // Each row is added with the difference between its
                                                    // own number and the previous source row's number,
                                                    // so rows 3, 4 and 7 are passed as 3, 1 and 3.
                                                    XlRipper.Writer.Row row = worksheet.AddRow(c[0].Row - shift);

                                                    foreach (var cell in c)
                                                    {
                                                        if (c[0].Row >= elTitleLocation.x)
                                                        {
                                                            if (cell.Value.ToLowerInvariant() == balanceTableTitle.ToLowerInvariant()
                                                            || cell.Value.ToLowerInvariant() == "j"
                                                            || cell.Value.ToLowerInvariant() == "name")
                                                            {
                                                                emergencyExit = true;
                                                                break;
                                                            }                                                            
                                                        }
                                                        row.AddCell(cell.Column, normalStyle, cell.Value);
                                                    }

                                                    shift = c[0].Row;
                                                }
                                            }
                                            continue;
                                        }

                                        // Other sheets are copied whole, using the same row
                                        // differences.
                                        int sS = 0;
                                        var cellSTable = sheet.Value.ToRows();
                                        foreach (var c in cellSTable)
                                        {
                                            XlRipper.Writer.Row row = worksheet.AddRow(c[0].Row - sS);
                                            foreach (var cell in c)
                                            {
                                                row.AddCell(cell.Column, normalStyle, cell.Value);
                                            }
                                            sS = c[0].Row;
                                        }
                                    }
                                }

                                // The new Elemental sheet is built from the Model sheet's
                                // elemental table: its title row, then a row of matrix header
                                // names at their original columns, then the rows below the title
                                // until a stop word.
                                using (XlRipper.Writer.Worksheet worksheet = wbW.AddWorksheet("Elemental"))
                                {
                                    // The values come from wsRes, the reading of the working copy,
                                    // not from the sheet being written.
                                    foreach (KeyValuePair<string, List<Cell>> sheet in wsRes.Sheets)
                                    {
                                        if (sheet.Key.ToLowerInvariant() == "model")
                                        {
                                            List<List<Cell>> cellTable = sheet.Value.ToRows();
                                            (int x, int y) vTitle = elTitleLocation;
                                            if (vTitle != (0, 0))
                                            {
                                                int shift = 1;
                                                bool emergencyExit = false;
                                                foreach (var c in cellTable)
                                                {
                                                    if (!emergencyExit)
                                                    {


                                                        // Inside the title row the copy also stops at a stop
                                                        // word, and the header-name row is added straight
                                                        // after it.
                                                        if (c[0].Row == elTitleLocation.x)
                                                        {
                                                            XlRipper.Writer.Row row = worksheet.AddRow(c[0].Row);
                                                            foreach (var cell in c)
                                                            {
                                                                if (cell.Value.ToLowerInvariant() == balanceTableTitle.ToLowerInvariant()
                                                                || cell.Value.ToLowerInvariant() == "j"
                                                                || cell.Value.ToLowerInvariant() == "name")
                                                                {
                                                                    emergencyExit = true;
                                                                    break;
                                                                }
                                                                row.AddCell(cell.Column, normalStyle, cell.Value);
                                                            }
                                                            // For a title in row 20, the title row is passed as
                                                            // 20, the header-name row as 1, and the first row
                                                            // below, row 21, as 21 − 20 = 1.
                                                            shift = c[0].Row - 1;

                                                            XlRipper.Writer.Row srcondRow = worksheet.AddRow(c[0].Row - shift);
                                                            foreach (var couples in couplesKVList)
                                                            {
                                                                string key = couples.v;
                                                                // j, rate, unit, reaction and rule are left out of
                                                                // the header-name row.
                                                                if (!new List<string>
                                                                {
                                                                "j", "rate", "unit", "reaction", "rule"
                                                                }.Contains(key.Trim().ToLowerInvariant()))
                                                                {
                                                                    srcondRow.AddCell(couples.c, normalStyle, key);
                                                                }
                                                            }
                                                            shift = c[0].Row;
                                                        }


                                                        if (c[0].Row > elTitleLocation.x)
                                                        {
                                                            XlRipper.Writer.Row row = worksheet.AddRow(c[0].Row - shift);
                                                            foreach (var cell in c)
                                                            {
                                                                if (cell.Value.ToLowerInvariant() == balanceTableTitle.ToLowerInvariant()
                                                                || cell.Value.ToLowerInvariant() == "j"
                                                                || cell.Value.ToLowerInvariant() == "name")
                                                                {
                                                                    emergencyExit = true;
                                                                    break;
                                                                }
                                                                // The cell in the title's column is written twice,
                                                                // once one column to the left, so each row's label
                                                                // also sits one column before its values.
                                                                if (cell.Column == elTitleLocation.y)
                                                                {
                                                                    row.AddCell(cell.Column - 1, normalStyle, cell.Value);
                                                                }
                                                                row.AddCell(cell.Column, normalStyle, cell.Value);
                                                            }
                                                            shift = c[0].Row;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            // From here on the "_tmp" workbook is the model every later step
                            // reads.
                            this.modelUsed = newModelPath;
                        }
                 
                    }
                    processCodeModelPath = this.modelUsed;
                }
                catch (Exception e)
                {
                    // Any failure while copying, reading or rewriting is shown in full and
                    // reported as NotChecked.
                    Console.WriteLine(e.ToString());
                    MessageBox.Show(e.ToString(), "Not checked", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return CheckState.NotChecked;
                }
            }
            catch (Exception)
            {
                return CheckState.Damaged;
            }
            return CheckState.Ok;
        }

        private Tuple<string, string> SeparateAlphaNumeric(string element)
        {
            // Splits the first run of letters directly followed by digits: "Ca2" gives ("Ca",
            // "2"), and with no such run both parts are empty.
            Regex r = new Regex(@"([a-zA-Z]+)(\d+)");
            Match match = r.Match(element);

            string letters = match.Groups[1].Value;
            string numbers = match.Groups[2].Value;

            return Tuple.Create(letters, numbers);
        }

        /// <summary>
        /// Builds the Model record from the workbook path; any exception, including one from a null
        /// processCode, yields null. "C:\tmp\m_tmp.xlsm" gets the name "m_tmp".
        /// </summary>
        private static Model LoadModel(string path)
        {
            try
            {
                Model model = new Model();

                // set friendly name & md5 check sum
                var splits = path.Replace("\\", "/").Split('/');
                model.Name = splits[splits.Length - 1].Replace(".xlsm", "");
                model.FullPath = path;
                model.MD5 = SafeStuff.MD5ofFile(path);

                // try to get pH Model if exists
                SourceCode scW = processCode.GetSourceCode(path);
                model.Loaded = true;
                // pHModel is true when the source code has at least one "pH" code entry.
                model.pHModel = scW.GetCode("pH").Count != 0;

                return model;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Applies the shared grid style: navy bold headers, read-only wrapping cells, no row
        /// headers or new-row line, single selection and DockStyle.Fill inside the parent group
        /// box. selectionCell true gives full-row selection; false only clears the current
        /// selection.
        /// </summary>
        private void SetUpDataGridView(DataGridView myDatagrid, bool selectionCell = true)
        {
            DataGridViewCellStyle columnHeaderStyle = myDatagrid.ColumnHeadersDefaultCellStyle;
            columnHeaderStyle.BackColor = Color.Navy;
            columnHeaderStyle.ForeColor = Color.White;
            columnHeaderStyle.Font = new Font(myDatagrid.Font, FontStyle.Bold);
            myDatagrid.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.DisplayedCellsExceptHeaders;
            myDatagrid.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.Single;
            myDatagrid.CellBorderStyle = DataGridViewCellBorderStyle.Single;
            myDatagrid.GridColor = SystemColors.ActiveBorder;
            if (!selectionCell)
            {
                myDatagrid.ClearSelection();
            }
            else
            {
                myDatagrid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            }
            myDatagrid.MultiSelect = false;
            myDatagrid.BackgroundColor = Color.White;
            myDatagrid.DefaultCellStyle.WrapMode = DataGridViewTriState.True;
            myDatagrid.RowHeadersVisible = false;
            myDatagrid.AllowUserToAddRows = false;
            myDatagrid.ReadOnly = true;
            // Set fill in the parent container
            myDatagrid.Dock = DockStyle.Fill;
        }
    }
}
