/*
 * Shows the first screen of the model checker: it asks for an .xlsm model to be dropped, validates
 * it, and then offers a pH option and a CHECK button that switches the tool to the environment's
 * XML compiler state. The constructor finds the process-unit workbook under the "Process code"
 * folder of the install path. Enter wires the drag-drop handlers and the path text box. A drop
 * stores the model path and runs InitModelFile, which calls ModelFileValidation and turns any
 * failure code into an error message and the Finished state. When the model has no "elemental"
 * sheet, validation writes a rebuilt copy in which the elemental composition table moves from the
 * "Model" sheet to a new "Elemental" sheet headed by the Gujer matrix column names. Paint chooses
 * what to draw from StateCheck and registers clickable regions, which come back through
 * ButtonPressed by name.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using SumoGUITools.Controls;
using AlriBex;
using AlriBex.Support;
using SumoGUITools;
using XlRipper.Writer;
using XlRipper.Reader;
using Row = XlRipper.Writer.Row;


namespace ModelChecker.Pages
{
    internal class InitPage : ISumoToolState
    {
        #region Constructor
        /// <summary>
        /// Paint draws content only for Ok and None. InitModelFile turns each failure code it
        /// handles into Finished, and Paint draws nothing for Finished.
        /// </summary>
        public enum CheckState
        {
            None,
            Ok,
            Progressing,
            Damaged,
            FileMissing,
            Finished,
            NotChecked,
            DuplicateModels,
            ElementalSheetMissed,
            InstallationFolderError,
            PUFolderError,
            InvalidLicense,
            BadVersion,
            XmlGeneratedError,
            ShowCV
        }

        /// <summary>
        /// Starts as None, or as PUFolderError when the constructor cannot find a single
        /// process-unit workbook. Afterwards it is set only by InitModelFile.
        /// </summary>
        public CheckState StateCheck { get; set; }

        /// <summary>
        /// Its order matches the three items that Enter adds to comboPHFlag, so combo index 0, 1
        /// and 2 map onto these values in turn.
        /// </summary>
        public enum PHandIS { PH_OFF_IS_OFF, PH_ON_IS_OFF, PH_ON_IS_ON}

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="env">Tool environment to use.</param>
        public InitPage(ToolEnvironment env)
        {
            _env = env;

            // Each page instance gets its own temporary directory. The model copy, the rebuilt
            // "_tmp" workbook and the writer's ".tmp_model" path are all placed there.
            tmpLocalPath = _env.Settings.CreateNewTempDirectory();

            installationPath = _env.Settings.InstallPath;
            // Directory.GetFiles throws DirectoryNotFoundException when this folder does not
            // exist, and the constructor does not catch that exception.
            processCodePath = System.IO.Path.Combine(installationPath, "Process code");

            // None makes Paint show the drop prompt and the process-unit setting buttons.
            StateCheck = CheckState.None;

            // set terms for titles
            vTableTitle = "Gujer kinetic matrix";
            balanceTableTitle = "Balances per processes";
            elTableTitle = "Elemental composition";

            // search for custom PU path
            string[] files = System.IO.Directory.GetFiles(processCodePath, customPUfileName, System.IO.SearchOption.AllDirectories);

            // Exactly one match is required. With zero or with two or more matches, the rest of
            // the setup below is skipped, processCodePUPath stays empty and StateCheck is
            // PUFolderError.
            if (files.Length != 1)
            {
                StateCheck = CheckState.PUFolderError;
                return;
            }

            customPUFullPath = files[0];

            // set path tb text indicating library path in default
            customPUPathTb.Text = customPUFullPath;
            // processCodePUPath is the value that ModelFileValidation tests for emptiness. It
            // always receives the text box value, so the two stay equal.
            processCodePUPath = customPUPathTb.Text;

            // hide textbox for custom PU path
            customPUPathTb.Visible = false;

            // set dropdown list style for combobox
            comboPHFlag.DropDownStyle = ComboBoxStyle.DropDownList;
        }
        #endregion

        /// <summary>
        /// Each button name here matches a RegisterButton call in Paint, or else is handled as the
        /// tool's finish action. Names that are not listed fall through to default and do nothing.
        /// </summary>
        public void ButtonPressed(SumoTool st, string button)
        {
            switch (button)
            {
                case "FINISH":
                    Application.Exit();
                    break;
                case "PU_SETTING":
                    // settingOn controls whether Paint draws and registers the browse button.
                    // browseButton holds that button's label, and puSettingEntry holds the
                    // toggle's own label.
                    settingOn = !settingOn;

                    if(settingOn)
                    {
                        browseButton           = AlriBex.Language.Entry("CUSTOMPUPATH_BROWSE");
                        customPUPathTb.Visible = true;
                        puSettingEntry         = "Hide Setting";
                        _env.Tool.Refresh();
                    }
                    else
                    {
                        browseButton           = "";
                        customPUPathTb.Visible = false;
                        // Clearing the rectangle leaves no stale browse area. Paint computes the
                        // rectangle again only while settingOn is true.
                        rectButtonBrowse       = new RectangleF(0, 0, 0, 0);
                        // Both toggle labels are fixed English strings. The first label, set by
                        // the property initializer, comes from the language table.
                        puSettingEntry         = "Show Setting";
                        _env.Tool.Refresh();
                    }
                    break;
                case "CUSTOMPU_PATH":
                    // select library path of custom PU 
                    OpenFileDialog selectLibPu = new OpenFileDialog();
                    // The "*.xlsx*" pattern matches .xlsx files and also names that continue after
                    // ".xlsx".
                    selectLibPu.Filter      = "Process Unit File (*.xlsx*)|*.xlsx*";
                    selectLibPu.FilterIndex = 1;
                    selectLibPu.Multiselect = false;

                    // if the file is selected, procede
                    if (selectLibPu.ShowDialog() == DialogResult.OK)
                    {
                        string libPUPath = selectLibPu.FileName;

                        customPUPathTb.Text = libPUPath;
                        // The text box, customPUFullPath and processCodePUPath are kept equal, as
                        // the constructor also does.
                        customPUFullPath    = customPUPathTb.Text;
                        processCodePUPath   = customPUPathTb.Text;
                    }
                    
                    break;
                case "CHECK":

                    // override pH flag as combo box command
                    switch (comboPHFlag.SelectedIndex)
                    {
                        case 0:
                            pHFlagCalculation = PHandIS.PH_OFF_IS_OFF;
                            break;
                        case 1:
                            pHFlagCalculation = PHandIS.PH_ON_IS_OFF;
                            break;
                        case 2:
                            pHFlagCalculation = PHandIS.PH_ON_IS_ON;
                            break;
                    }

                    // Setting the tool state hands control to the XML compiler state. That state
                    // can read processCodeModelPath, processCodePUPath and pHFlagCalculation from
                    // this page's public properties.
                    _env.Tool.State = _env.XmlCompiler;
                    break;

                default:
                    break;
            }
        }

        #region Interface implementation
        /// <summary>
        /// Leave undoes each of these registrations. comboPHFlag is not added here: Paint adds it
        /// only when the model has a pH sheet.
        /// </summary>
        public void Enter(SumoTool st)
        {
            st.AllowDrop = true;
            st.DragEnter += Form1_DragEnter;
            st.DragDrop += Form1_DragDrop;
            st.Controls.Add(customPUPathTb);

            // Resize runs first so that the text box and combo box have their size and position
            // before they are shown.
            Resize(st);

            // defined items for the pH flag
            comboPHFlag.Items.Clear();
            comboPHFlag.Items.Add(AlriBex.Language.Entry("PH_OFF_IS_OFF"));
            comboPHFlag.Items.Add(AlriBex.Language.Entry("PH_ON_IS_OFF"));
            comboPHFlag.Items.Add(AlriBex.Language.Entry("PH_ON_IS_ON"));
            // Index 0 maps to PH_OFF_IS_OFF when CHECK is pressed, unless the user changes it.
            comboPHFlag.SelectedIndex = 0;
        }

        /// <summary>
        /// False at start, so the browse button stays hidden until PU_SETTING is pressed.
        /// </summary>
        protected bool settingOn;
        protected string browseButton { get; set; } = "";
        protected string puSettingEntry { get; set; } = AlriBex.Language.Entry("PU_SETTING_ENTRY");

        /// <summary>
        /// Returns the first problem found, in this order: a missing model file, an empty
        /// process-unit path, a model name duplicated inside a process-code folder, then any
        /// exception raised while copying and rebuilding the model. Along the way it sets
        /// modelName, modelUsed, pHFlagIfExistInModelFile and, on success, processCodeModelPath.
        /// </summary>
        private CheckState ModelFileValidation()
        {
            if (!SumoFileHandler.Exists(modelFile))
                return CheckState.FileMissing;

            if (string.IsNullOrEmpty(processCodePUPath))
                return CheckState.PUFolderError;

            // The inner handler catches every Exception. The outer one therefore returns Damaged
            // only when the inner handler itself throws.
            try
            {
                try
                {
                    // get model name before
                    modelName = System.IO.Path.GetFileName(modelFile);
                    modelNameWithoutExtension = System.IO.Path.GetFileNameWithoutExtension(modelFile);

                    // model and pu are not exist in the same names
                    foreach (var pi in _env.Settings.ProcessCodes)
                    {
                        if (System.IO.Directory.Exists(pi.Path))
                        {
                            string[] wrongFiles = System.IO.Directory.GetFiles(pi.Path, modelName, System.IO.SearchOption.AllDirectories);

                            if (wrongFiles.Length > 0)
                            {
                                foreach (var file in wrongFiles)
                                {
                                    if (modelFile != file)
                                    {
                                        return CheckState.DuplicateModels;
                                    }
                                }
                            }
                        }
                    }

                    // create directory to operate model tool
                    modelUsed = System.IO.Path.Combine(tmpLocalPath, modelName);

                    {   // if previous library is found, remove it because xls file is changed.
                        // For "Plant.xlsm" this gives "Plant.dll" beside the copy. Deleting both
                        // the old copy and that library means a re-dropped model always starts
                        // from a fresh copy.
                        var new_compiled_model_lib = modelUsed.Replace(".xlsm", ".dll");

                        if (SumoFileHandler.Exists(modelUsed))
                            SumoFileHandler.Delete(modelUsed);

                        GC.Collect();

                        if (SumoFileHandler.Exists(new_compiled_model_lib))
                            SumoFileHandler.Delete(new_compiled_model_lib);
                    }

                    // copy uploaded model into temporary path
                    SumoFileHandler.Copy(modelFile, modelUsed, true);

                    // start reading loaded model xls file
                    XlRipper.Reader.Workbook modelReadSheet = new XlRipper.Reader.Workbook();
                    // Reads the temporary copy, not the dropped file, so the user's file is only
                    // ever read by the copy step.
                    modelReadSheet.LoadExcel(modelUsed);

                    // check the existence of elemental sheet in model file
                    bool existFromStart = false;
                    // The loop visits every sheet, so a "pH" sheet that comes after the
                    // "elemental" sheet still sets the pH flag. The flag is also never reset, so it carries
                    // over from one drop to the next.
                    foreach (var sheet in modelReadSheet.Sheets)
                    {
                        // Sheet names are compared case-insensitively, so "Elemental" or
                        // "ELEMENTAL" also count as present.
                        if (sheet.Key.ToLowerInvariant() == "elemental".ToLowerInvariant())
                        {
                            existFromStart = true;
                            continue;
                        }
                        if (sheet.Key.ToLowerInvariant() == "ph".ToLowerInvariant())
                        {
                            pHFlagIfExistInModelFile = true;
                        }
                    }

                    // elemental sheet is missing
                    if (!existFromStart)
                    {
                        // temporary table for new columns
                        DataTable dataTableDynamicColumns = new DataTable();

                        DataTable elemSheetWriteTb = new DataTable();

                        // A value of 0 means the header has not been found. The dynamic columns
                        // are collected only when all three indexes are non-zero.
                        var jTableColumnIndex = 0;
                        var symbolTableColumnIndex = 0;
                        var nameTableColumnIndex = 0;

                        // Each entry records the row above the Gujer header row (the title row),
                        // the column and the header text. These entries become the header row of
                        // the new Elemental sheet.
                        List<(int dbr, int dbc, string name)> dynamicEquations = new List<(int dbr, int dbc, string name)>();

                        (int,int) vTableCoord = (0, 0);
                        (int,int) elTableCoord = (0, 0);

                        // calculate columns for elemental sheet

                        // enter sheet after sheet.
                        foreach (var sheet in modelReadSheet.Sheets)
                        {
                            // find Gujer's equation table in model sheet
                            if (sheet.Key.ToLowerInvariant() == "Model".ToLowerInvariant())
                            {
                                // brush up scheme of model sheet
                                var sheetRows = sheet.Value.ToRows();

                                // find Gujer(v) table coordiate to utilize for further dynamic row/column excavation
                                foreach (var row in sheetRows)
                                {
                                    // Every cell is checked. For each header the last match in
                                    // row-then-column order wins, so a "j" cell in row 30 replaces
                                    // one found in row 6.
                                    foreach (var cell in row)
                                    {
                                        if (cell.Value.ToString().ToLowerInvariant() == vTableTitle.ToLowerInvariant())
                                        {
                                            vTableCoord = (cell.Row, cell.Column);
                                        }
                                        if (cell.Value.ToString().ToLowerInvariant() == "j".ToLowerInvariant())
                                        {
                                            jTableColumnIndex = cell.Column;
                                        }
                                        if (cell.Value.ToString().ToLowerInvariant() == "Symbol".ToLowerInvariant())
                                        {
                                            symbolTableColumnIndex = cell.Column;
                                        }
                                        if (cell.Value.ToString().ToLowerInvariant() == "Name".ToLowerInvariant())
                                        {
                                            nameTableColumnIndex = cell.Column;
                                        }
                                    }
                                }

                                // Collects every cell that holds the elemental title. Only the
                                // first one in scan order is used.
                                var locationOfElementalTable = new List<(int,int)>();
                                // find elemental sheet coordiate to utilze for further dynamic row/column excavation
                                foreach (var row in sheetRows)
                                {
                                    foreach (var cell in row)
                                    {
                                        if (cell.Value.ToString().ToLowerInvariant() == elTableTitle.ToLowerInvariant())
                                        {
                                            locationOfElementalTable.Add((cell.Row, cell.Column));
                                        }
                                    }
                                }

                                // appending list
                                try
                                {
                                    // When the sheet has no elemental composition title, the list
                                    // is empty and indexing it throws. The error is shown to the
                                    // user and validation stops with ElementalSheetMissed.
                                    elTableCoord = locationOfElementalTable[0];
                                }
                                catch (Exception ex)
                                {
                                    MessageBox.Show("Elemental table not found " + ex.StackTrace, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    return CheckState.ElementalSheetMissed;
                                }

                                #region Dynamic Column Excavation
                                // w/o g/v table coordinate is no use
                                if (vTableCoord != (0,0))
                                {
                                    if (jTableColumnIndex != 0 && symbolTableColumnIndex != 0 && nameTableColumnIndex != 0)
                                    {
                                        // excavate available columns from its Gujer table
                                        var targetRowToIndex = vTableCoord.Item1 + 1;

                                        // The whole sheet is walked, but only cells on the header
                                        // row pass the row test, so columns are added in
                                        // row-then-column order.
                                        for (var excavatingRowLength = 0; excavatingRowLength < sheetRows.Count; excavatingRowLength++)
                                        {
                                            for (var excavatingCellLength = 0; excavatingCellLength < sheetRows[excavatingRowLength].Count; excavatingCellLength++)
                                            {
                                                if (sheetRows[excavatingRowLength][excavatingCellLength] != null)
                                                {
                                                    // making up columns and dynamic table that is interlocked with elemental sheet
                                                    if (sheetRows[excavatingRowLength][excavatingCellLength].Row == targetRowToIndex)
                                                    {
                                                        var impureString = sheetRows[excavatingRowLength][excavatingCellLength].Value.Trim().ToLowerInvariant();
                                                        // The text is trimmed and lower-cased only for this
                                                        // test. The stored column name and dynamicEquations
                                                        // use the original cell value.
                                                        if (!new List<string> {"unit", "reaction", "rule"}.Contains(impureString))
                                                        {
                                                            dataTableDynamicColumns.Columns.Add(sheetRows[excavatingRowLength][excavatingCellLength].Value);
                                                            // Row - 1 is the title row itself, so with the
                                                            // header in row 6 the entry records row 5.
                                                            dynamicEquations.Add((sheetRows[excavatingRowLength][excavatingCellLength].Row - 1,
                                                                sheetRows[excavatingRowLength][excavatingCellLength].Column,
                                                                sheetRows[excavatingRowLength][excavatingCellLength].Value));
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                // Copies every collected name except "j" (exact case) and "symbol"
                                // (any case) into elemSheetWriteTb.
                                var cnt = dataTableDynamicColumns.Columns.Count;
                                // erase unncessary columns
                                if (cnt > 0)
                                {
                                    for (int k = 0; k < cnt; k++)
                                    {
                                        if (dataTableDynamicColumns.Columns[k].ColumnName != "j" && dataTableDynamicColumns.Columns[k].ColumnName.ToLower() != "symbol")
                                        {
                                            elemSheetWriteTb.Columns.Add(dataTableDynamicColumns.Columns[k].ColumnName);
                                        }
                                    }
                                }
                                #endregion
                            }
                        }
                        
                        // store temp file into system directory.
                        if (SumoFileHandler.Exists(modelUsed))
                        {
                            XlRipper.Reader.Workbook readTempSys = new XlRipper.Reader.Workbook();
                            readTempSys.LoadExcel(modelUsed);

                            string libName = System.IO.Path.GetFileNameWithoutExtension(modelUsed) + "_tmp";
                            // For tmpLocalPath\Plant.xlsm this gives tmpLocalPath\Plant_tmp.xlsm,
                            // so the first copy is kept next to the rebuilt one.
                            string newModelPathSys = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(modelUsed), libName + System.IO.Path.GetExtension(modelUsed));

                            using (XlRipper.Writer.Workbook writeTempSys = new XlRipper.Writer.Workbook(System.IO.Path.Combine(tmpLocalPath, ".tmp_model"), newModelPathSys))
                            {
                                // style setting
                                var cs = writeTempSys.AddStyle(writeTempSys.NormalFill, writeTempSys.NormalFont, writeTempSys.AddBorder(null, null, null, null));

                                // adding sheets and its corresponding cells
                                foreach (var sheet in readTempSys.Sheets)
                                {
                                    if (sheet.Key.ToLowerInvariant() == "elemental")
                                        continue;

                                    // Each sheet of the copy is written out again under its own
                                    // name. The Model sheet is trimmed, and the other sheets are
                                    // copied whole.
                                    using (XlRipper.Writer.Worksheet writeSheetSys = writeTempSys.AddWorksheet(sheet.Key))
                                    {
                                        if (sheet.Key.ToLowerInvariant() == "model")
                                        {
                                            // end of the normal input table line variable
                                            var addRowIndex = 0;

                                            var sheetRows = sheet.Value.ToRows();

                                            var isEqTabled = false;

                                            // adding table equations
                                            // turn off when the dynamic element is applied.
                                            foreach (var row in sheetRows)
                                            {
                                                if (!isEqTabled)
                                                {
                                                    Row appRow = writeSheetSys.AddRow(row[0].Row - addRowIndex, 1);

                                                    foreach (XlRipper.Reader.Cell cell in row)
                                                    {
                                                        // Stop words are checked only from the elemental
                                                        // title row onward. The first cell there that reads
                                                        // the balance title, "j" or "name" ends that row,
                                                        // and every later row is skipped. Cells to its left
                                                        // have already been added.
                                                        if (row[0].Row >= elTableCoord.Item1)
                                                        {
                                                            if (cell.Value.ToLowerInvariant() == balanceTableTitle.ToLowerInvariant() ||
                                                                cell.Value.ToLowerInvariant() == "j" ||
                                                                cell.Value.ToLowerInvariant() == "name")
                                                            {
                                                                isEqTabled = true;
                                                                break;
                                                            }
                                                        }

                                                        appRow.AddCell(cell.Column, cs, cell.Value);
                                                    }

                                                    // Updated even for the row cut short by a stop word,
                                                    // but no later row is written after that.
                                                    addRowIndex = row[0].Row;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // for not model sheet

                                            var sheetRows = sheet.Value.ToRows();

                                            // end of the normal input table line variable
                                            var addRowIndex = 0;

                                            // adding table equations
                                            // turn off when the dynamic element is applied.
                                            foreach (var row in sheetRows)
                                            {
                                                // Sheets other than Model are copied row for row,
                                                // with the same gap scheme, and without any stop
                                                // test.
                                                Row appRow = writeSheetSys.AddRow(row[0].Row - addRowIndex, 1);

                                                foreach (XlRipper.Reader.Cell cell in row)
                                                {
                                                    appRow.AddCell(cell.Column, cs, cell.Value);
                                                }

                                                addRowIndex = row[0].Row;
                                            }
                                        }
                                    }
                                }

                                // write table on elemental classed_elements
                                using (XlRipper.Writer.Worksheet elementalClassWriteSheetSys = writeTempSys.AddWorksheet("Elemental"))
                                {
                                    foreach (var sheet in readTempSys.Sheets)
                                    {
                                        if (sheet.Key.ToLowerInvariant() == "model")
                                        {
                                            // brush up scheme of model sheet
                                            var sheetRows = sheet.Value.ToRows();

                                            // if location of elTable is detected
                                            if (elTableCoord != (0,0))
                                            {
                                                // The starting value is never used as an offset,
                                                // because the title row is added with its absolute
                                                // row number before any other row.
                                                var addRowIndex = 1;
                                                var isEqTabled = false;

                                                // adding table equations
                                                // turn off when the dynamic element is applied.
                                                foreach (var row in sheetRows)
                                                {
                                                    if (!isEqTabled)
                                                    {
                                                        // when the element row reached the editing point, new schemes are inserted
                                                        if (row[0].Row == elTableCoord.Item1)
                                                        {
                                                            Row appRow = elementalClassWriteSheetSys.AddRow(row[0].Row, 1);

                                                            foreach (XlRipper.Reader.Cell cell in row)
                                                            {
                                                                if (cell.Value.ToLowerInvariant() == balanceTableTitle.ToLowerInvariant() ||
                                                                    cell.Value.ToLowerInvariant() == "j" ||
                                                                    cell.Value.ToLowerInvariant() == "name")
                                                                {
                                                                    isEqTabled = true;
                                                                    break;
                                                                }

                                                                appRow.AddCell(cell.Column, cs, cell.Value);
                                                            }
                                                            // Setting this to Row - 1 makes the header row below
                                                            // be added with offset 1. For row 40 that is 40 -
                                                            // 39.
                                                            addRowIndex = row[0].Row - 1;

                                                            // insertion 
                                                            {
                                                                Row appRowSet = elementalClassWriteSheetSys.AddRow(row[0].Row - addRowIndex, 1);
                                                                
                                                                // Each Gujer header name goes to the column it had
                                                                // in the Model sheet. Names that are j, rate, unit,
                                                                // reaction or rule after trimming and lower-casing
                                                                // are left out.
                                                                foreach (var cell in dynamicEquations)
                                                                {
                                                                    var impureString = cell.name;
                                                                    // exclude j and symbol from app list
                                                                    if (!new List<string> {"j", "rate", "unit", "reaction", "rule"}.Contains(impureString.Trim().ToLowerInvariant()))
                                                                    {
                                                                        // append new column
                                                                        appRowSet.AddCell(cell.dbc, cs, impureString);
                                                                    }
                                                                }

                                                                addRowIndex = row[0].Row;
                                                            }
                                                        }

                                                        // append continued columns after previous ABCDEFG column
                                                        if (row[0].Row > elTableCoord.Item1)
                                                        {
                                                            Row appRow = elementalClassWriteSheetSys.AddRow(row[0].Row - addRowIndex, 1);

                                                            foreach (XlRipper.Reader.Cell cell in row)
                                                            {
                                                                if (cell.Value.ToLowerInvariant() == balanceTableTitle.ToLowerInvariant() ||
                                                                    cell.Value.ToLowerInvariant() == "j" ||
                                                                    cell.Value.ToLowerInvariant() == "name")
                                                                {
                                                                    isEqTabled = true;
                                                                    break;
                                                                }

                                                                // A cell in the title's column is also written one
                                                                // column to the left. With the title in column C,
                                                                // that value appears in both B and C.
                                                                if (cell.Column == elTableCoord.Item2)
                                                                {
                                                                    appRow.AddCell(cell.Column - 1, cs, cell.Value);
                                                                }

                                                                appRow.AddCell(cell.Column, cs, cell.Value);
                                                            }

                                                            addRowIndex = row[0].Row;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            // From here on modelUsed, and through it processCodeModelPath, point
                            // to the rebuilt "_tmp" workbook and no longer to the plain copy.
                            modelUsed = newModelPathSys;
                        }

                    }
                    // Reached only when every step above succeeded. Failures return earlier and
                    // leave processCodeModelPath as it was.
                    processCodeModelPath = modelUsed;
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                    // The full exception text is shown. InitModelFile then shows a second message
                    // for NotChecked.
                    MessageBox.Show(ex.ToString(), "Not checked", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return CheckState.NotChecked;
                }
            }
            catch (Exception)
            {
                return CheckState.Damaged;
            }
            return CheckState.Ok;
        }

        /// <summary>
        /// Runs validation and, for each failure code listed here, stores the localized text in
        /// _checkFailed, shows it, and sets Finished. Ok and any code not listed are kept as
        /// returned, so Ok makes Paint show the CHECK screen.
        /// </summary>
        public void InitModelFile()
        {
            // Call initial function
            StateCheck = ModelFileValidation();
            switch (StateCheck)
            {
                case CheckState.Damaged:
                    StateCheck = CheckState.Finished;
                    _checkFailed = Language.Entry("ERROR_DAMAGED");
                    MessageBox.Show(_checkFailed, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;
                case CheckState.FileMissing:
                    StateCheck = CheckState.Finished;
                    _checkFailed = Language.Entry("ERROR_FILEMISSING");
                    MessageBox.Show(_checkFailed, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;
                case CheckState.NotChecked:
                    StateCheck = CheckState.Finished;
                    _checkFailed = Language.Entry("ERROR_NOTCHECKED");
                    MessageBox.Show(_checkFailed, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;
                case CheckState.DuplicateModels:
                    StateCheck = CheckState.Finished;
                    _checkFailed = Language.Entry("ERROR_DUPLICATE_MODELFILE_IN_PROCESSCODE");
                    MessageBox.Show(_checkFailed, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;
                case CheckState.ElementalSheetMissed:
                    StateCheck = CheckState.Finished;
                    // A missing elemental title already showed its own message box during
                    // validation, so the user sees two messages for this case.
                    _checkFailed = Language.Entry("ERROR_ELEMENTALSHEETMISSED");
                    MessageBox.Show(_checkFailed, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;
                case CheckState.InstallationFolderError:
                    StateCheck = CheckState.Finished;
                    _checkFailed = Language.Entry("ERROR_SUMOINSTALLATION");
                    MessageBox.Show(_checkFailed, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;
                case CheckState.PUFolderError:
                    StateCheck = CheckState.Finished;
                    _checkFailed = Language.Entry("ERROR_PROCESS_UNIT_FOLDER");
                    MessageBox.Show(_checkFailed, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;
                case CheckState.InvalidLicense:
                    StateCheck = CheckState.Finished;
                    _checkFailed = Language.Entry("ERROR_LICENSE");
                    MessageBox.Show(_checkFailed, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;
                case CheckState.BadVersion:
                    StateCheck = CheckState.Finished;
                    _checkFailed = Language.Entry("ERROR_VERSION");
                    MessageBox.Show(_checkFailed, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;
                case CheckState.XmlGeneratedError:
                    StateCheck = CheckState.Finished;
                    _checkFailed = Language.Entry("ERROR_XML");
                    MessageBox.Show(_checkFailed, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;
                default:
                    break;
            }

        }

        /// <summary>
        /// Only the first dropped file ending in ".xlsm" (any case) is used. If no dropped file has
        /// that extension, nothing happens.
        /// </summary>
        private void Form1_DragDrop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop)) //is it a file?
            {
                string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
                foreach (string droppedfile in files)
                {
                    if (droppedfile.ToLowerInvariant().EndsWith(".xlsm"))
                    {
                        modelFile = droppedfile; //save name of uploaded file;
                        // Dropping is turned off before validation starts, so a second model
                        // cannot be dropped while the first one is checked.
                        _env.Form.AllowDrop = false;

                        // Caution: If a drag-and-dropped file is corrupted some unmanaged errors are rised at Excel's Packaging.dll
                        InitModelFile(); 

                        // Repaints so that Paint reflects the new StateCheck value.
                        _env.Tool.Refresh();

                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Shows the move cursor only when at least one dragged file ends in ".xlsm". Otherwise the
        /// effect is left unchanged.
        /// </summary>
        private void Form1_DragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop)) //is it a file?
            {
                string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
                foreach (string droppedfile in files)
                {
                    if (droppedfile.ToLowerInvariant().EndsWith(".xlsm"))
                    {
                        e.Effect = DragDropEffects.Move; //display the move cursor
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Removes both controls, including comboPHFlag, which only Paint adds, so the page leaves
        /// no controls of its own on the form.
        /// </summary>
        public void Leave(SumoTool st)
        {
            st.AllowDrop = false;
            st.DragEnter -= Form1_DragEnter;
            st.DragDrop -= Form1_DragDrop;
            st.Controls.Remove(customPUPathTb);
            st.Controls.Remove(comboPHFlag);
        }

        /// <summary>
        /// Drawing depends on StateCheck. Ok shows the model name, the pH option and the CHECK
        /// button. None shows the drop prompt and the process-unit setting buttons. Every other
        /// state draws nothing.
        /// </summary>
        public void Paint(SumoTool st, PaintEventArgs e)
        {
            var g = e.Graphics;
            using (var titleFont = GUIUtility.GetFont(_env.Form, 3.5f))
            {
                e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
                switch (StateCheck)
                {
                    case CheckState.Ok:
                        {
                            int y;
                            using (StringFormat sf = new StringFormat())
                            {
                                // The model title starts at 15% of the client height and is
                                // centered across the full width.
                                y = (int)(st.ClientRectangle.Height * 0.15);

                                sf.Alignment = StringAlignment.Center;
                                sf.LineAlignment = StringAlignment.Near;

                                RectangleF rect = new RectangleF(0, y, st.ClientRectangle.Width, 10000);

                                string title = Language.Entry("MSG_CHECK", modelName);

                                g.DrawString(title, titleFont, SumoGUITools.ColorTheme.TextBrush, rect, sf);
                            }

                            // The pH label and its combo box appear only when validation found a
                            // sheet named "pH". The label is drawn at 10% of the width and 30% of
                            // the height, just left of the combo box that Resize places.
                            if (pHFlagIfExistInModelFile)
                            {
                                using (StringFormat sf = new StringFormat())
                                {
                                    y = (int)(st.ClientRectangle.Height * 0.30);

                                    RectangleF rect = new RectangleF((int)(st.ClientRectangle.Width * 0.10), y, st.ClientRectangle.Width, 10000);

                                    string title = Language.Entry("PH_FLAG");

                                    g.DrawString(title, titleFont, SumoGUITools.ColorTheme.TextBrush, rect, sf);

                                    st.Controls.Add(comboPHFlag);
                                }
                            }
                            // The CHECK label sits at 90% of the height with its right edge at 95%
                            // of the width. Its clickable area is padded on every side by 10% of
                            // the text height: text of 100x20 gives d = 2 and a 104x24 box
                            // starting 2 pixels left of and above the text.
                            float vPos = st.ClientRectangle.Height * 0.9f;

                            var label = Language.Entry("BUTTON_CHECK");

                            var s = g.MeasureString(label, titleFont);
                            float x = st.ClientRectangle.Width * 0.95f - s.Width;

                            float d = s.Height * .1f;

                            g.DrawString(label, titleFont, ColorTheme.TextBrush, x, vPos);
                            st.RegisterButton("CHECK", x - d, vPos - d, s.Width + 2 * d, s.Height + 2 * d, false);
                        }
                        break;
                    case CheckState.None:
                        float yPos;
                        using (StringFormat sf = new StringFormat())
                        {
                            // The prompt's vertical position is the usable-height fraction divided
                            // by 3.5 and then scaled by the client height.
                            yPos = st.ClientRectangle.Height * GUIUtility.UsableHeight / 3.5f;
                            sf.Alignment = StringAlignment.Center;
                            sf.LineAlignment = StringAlignment.Near;

                            RectangleF rect = new RectangleF(0, yPos, st.ClientRectangle.Width, 10000);

                            string title = Language.Entry("MSG_NOFILE");

                            g.DrawString(title, titleFont, SumoGUITools.ColorTheme.TextBrush, rect, sf);

                            // Custom PU path button settings
                            var customPUbuttonWidthSize = SumoGUITools.GUIUtility.GetSize(_env.Form, 2, Language.Entry("CUSTOMPUPATH_BROWSE")).Width;
                            System.Drawing.Font buttonEntryFont = SumoGUITools.GUIUtility.GetFont(_env.Form, 2);

                            // The browse button is placed right of the path text box, with a gap
                            // of 10% of its own width and the same top and height. It is
                            // registered only while the setting is shown.
                            if (settingOn)
                            {
                                // set rect boundary of CUSTOMPU_OPEN button
                                rectButtonBrowse = new RectangleF(customPUPathTb.Right + customPUbuttonWidthSize * 0.1f, customPUPathTb.Top, customPUbuttonWidthSize, customPUPathTb.Height);
                                sf.Alignment = StringAlignment.Center;
                                sf.LineAlignment = StringAlignment.Center;
                                g.DrawString(browseButton, buttonEntryFont, SumoGUITools.ColorTheme.TextBrush, rectButtonBrowse, sf);
                                st.RegisterButton("CUSTOMPU_PATH", rectButtonBrowse.Left, rectButtonBrowse.Top, rectButtonBrowse.Width, rectButtonBrowse.Height, false);
                            }

                            // Register PU_SETTING button
                            var puSettingWidthSize = SumoGUITools.GUIUtility.GetSize(_env.Form, 2, puSettingEntry).Width;
                            // The offset always includes the browse button width, so the
                            // PU_SETTING button stays in the same place whether or not the browse
                            // button is shown.
                            RectangleF rectButtonPUSetting = new RectangleF(customPUPathTb.Right + customPUbuttonWidthSize + puSettingWidthSize * 0.4f, customPUPathTb.Top, puSettingWidthSize, customPUPathTb.Height);
                            sf.Alignment = StringAlignment.Center;
                            sf.LineAlignment = StringAlignment.Center;
                            g.DrawString(puSettingEntry, buttonEntryFont, SumoGUITools.ColorTheme.TextBrush, rectButtonPUSetting, sf);
                            st.RegisterButton("PU_SETTING", rectButtonPUSetting.Left, rectButtonPUSetting.Top, rectButtonPUSetting.Width, rectButtonPUSetting.Height, false);

                        }
                        break;
                    default:
                        break;
                }
            }
        }
        /// <summary>
        /// Positions both controls from the client size. The text box starts at 10% of the width
        /// and 10% of the height, and it is 75% of the width wide minus the browse label width.
        /// </summary>
        public void Resize(SumoTool st)
        {
            customPUPathTb.Left = (int)(st.ClientRectangle.Width * 0.1);
            customPUPathTb.Font = SumoGUITools.GUIUtility.GetFont(_env.Form, 2);
            customPUPathTb.Width = (int)(st.ClientRectangle.Width * 0.75f - SumoGUITools.GUIUtility.GetSize(_env.Form, 3, Language.Entry("CUSTOMPUPATH_BROWSE")).Width);
            customPUPathTb.Top = (int)(st.ClientRectangle.Height * 0.1f);
            customPUPathTb.BorderStyle = System.Windows.Forms.BorderStyle.None;
            // Read-only, so the path can change only through the browse dialog.
            customPUPathTb.ReadOnly = true;

            customPUPathTb.SelectionStart = 0;

            // Comboxbox size and pos setting
            SizeF phFlagFontSize = SumoGUITools.GUIUtility.GetSize(_env.Form, 3, Language.Entry("PH_FLAG"));
            // The combo box is 30% as wide as the pH label and as tall as that label's text.
            comboPHFlag.Width = (int)(phFlagFontSize.Width * 0.3);
            comboPHFlag.Height = (int)(phFlagFontSize.Height);
            // Left = 10% of the width + label width + another 10%. With a 1000-pixel client and a
            // 200-pixel label that is 400, right of the label that Paint draws at x = 100.
            comboPHFlag.Left = (int)((int)(st.ClientRectangle.Width * 0.1) + phFlagFontSize.Width + (int)(st.ClientRectangle.Width * 0.1));
            comboPHFlag.Top = (int)(st.ClientRectangle.Height * 0.317);

        }

        #endregion

        #region Data
        private ToolEnvironment _env;

        /// <summary>
        /// Name of the model file uploaded/drag and dropped.
        /// </summary>
        private string modelFile = "";
        /// <summary>
        /// Path of the working copy in the temporary directory. After a rebuild it becomes the
        /// "_tmp" workbook path.
        /// </summary>
        private string modelUsed = "";

        /// <summary>
        /// Name of the model loaded into tool from model file.
        /// </summary>
        public string modelName { get; set; } = "unnamed model";

        /// <summary>
        /// Name not using extension of the model loaded into tool from model file.
        /// </summary>
        public string modelNameWithoutExtension { get; set; } = "";
        
        /// <summary>
        /// Holds the localized text of the last failure that InitModelFile reported.
        /// </summary>
        private string _checkFailed = "";
        public string installationPath { get; set; }
        public string tmpLocalPath { get; set; } = "";

        public string processCodePath { get; set; } = "";
        public string processCodePUPath { get; set; } = "";
        /// <summary>
        /// Set only when validation succeeds. It points either to the plain temporary copy or to
        /// the rebuilt "_tmp" workbook.
        /// </summary>
        public string processCodeModelPath { get; set; } = "";

        /// <summary>
        /// These titles are matched against cell text by exact, case-insensitive comparison. The
        /// constructor sets them.
        /// </summary>
        public string vTableTitle { get; set; }
        public string balanceTableTitle   { get; set; }
        public string elTableTitle { get; set; }

        private TextBox customPUPathTb = new TextBox();
        private string customPUFullPath = "";

        /// <summary>
        /// The process-unit workbook must have exactly this file name somewhere under
        /// processCodePath for the constructor to accept it.
        /// </summary>
        public string customPUfileName { get; set; } = "Model checker PU.xlsx";
        /// <summary>
        /// Starts empty and is set in Paint only while the setting is shown.
        /// </summary>
        private RectangleF rectButtonBrowse { get; set; } = new RectangleF(0, 0, 0, 0);
        private ComboBox comboPHFlag = new ComboBox();

        /// <summary>
        /// Set from the combo box only when CHECK is pressed. Until then it holds PH_OFF_IS_OFF,
        /// the enum default.
        /// </summary>
        public PHandIS pHFlagCalculation { get; set; }
        /// <summary>
        /// Set to true during validation when the model has a "pH" sheet. Paint shows the pH combo
        /// box only while this is true.
        /// </summary>
        public bool pHFlagIfExistInModelFile { get; set; }

        #endregion

    }
}
