/*
 * Imports measured data from tab-separated files in a chosen folder, and can later undo that
 * import. Files named input*.tsv change plant parameters: rows whose Time cell is not a number set
 * static values, and rows with a numeric time build an input data table that is sent to the
 * engine. Files named output*.tsv fill two lookups of measured values, keyed by core variable name
 * and array index. Those lookups then add "Measured" columns to tables and bar charts and
 * "Measured" lines to time charts. Each change is recorded in the private lists, so the clear
 * command can reverse it and Save and Load can persist which chart items were added.
 */
using Sumo.GUI.Basic.TableViews.OutputDescriptors;
using Sumo.GUI.Charts;
using Sumo.GUI.Charts.Barcharts;
using Sumo.GUI.Charts.Barcharts.CustomCharts;
using Sumo.GUI.Charts.Tables;
using Sumo.GUI.Charts.Timecharts;
using Sumo.GUI.Charts.Timecharts.CustomCharts;
using Sumo.GUI.Main;
using Sumo.Engine;
using Sumo.Logic.Plants;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using ParameterTables = Sumo.Support.DataManipulation.Constants.ParameterTables;
using Sumo.Support.Logging;
using Sumo.Support.Undomanager;
using Sumo.Plugins.Interfaces;
using AlriBex.Support;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using Sumo.Logic.Projects;

namespace Sumo.Plugins.PRITAVIK
{
    /// <summary>
    /// Plugin entry point. GUILoaded reads the root directory through the settings stored by
    /// SetDefaultINI, so SetDefaultINI has to run first or _settings is still null.
    /// </summary>
    class PRITAVIKMain : ISumoPlugin
    {
        /// <summary>
        /// Project given to Init. Load, the import and the clear command all read the plant, the
        /// error manager and the modified flags through it.
        /// </summary>
        BasicProject _project;

        /// <summary>
        /// Folder preselected in the import dialog. It is read once from the INI in GUILoaded and
        /// may be empty.
        /// </summary>
        string _rootdir;

        /// <summary>
        /// Serves as the INI key prefix ("Database_Root") and as the last folder name of the
        /// default root directory.
        /// </summary>
        const string _name = "Database";

        AlriBex.Support.MixedSettingsMgr _settings;
        MainForm _mainform;

        /// <summary>
        /// Keeps the settings manager for GUILoaded and registers the root-directory key. The
        /// default path is a folder under the user's local application data that ends in _name.
        /// </summary>
        public void SetDefaultINI(AlriBex.Support.MixedSettingsMgr settings)
        {
            _settings = settings;
            _settings.INI.AddCommentedValue(_name + "_Root",
                Path.Combine(Environment.GetFolderPath(
                Environment.SpecialFolder.LocalApplicationData), "Zenlania", "Sumo22", _name),
                "The root directory of database tsvs");
        }

        /// <summary>
        /// Adds the plugin's three-item submenu under the main form's advanced menu and binds the
        /// menu texts to translation keys. It then reads the import root folder and wires the click
        /// handlers.
        /// </summary>
        public void GUILoaded(MainForm mainform)
        {
            LanguageSupport.Instance().AddControl(mi_main, LanguageSupport.MenuItemText, "@TR_PLUGIN_DATABASE_MAIN");
            LanguageSupport.Instance().AddControl(mi_import, LanguageSupport.MenuItemText, "@TR_PLUGIN_DATABASE_IMPORT");
            LanguageSupport.Instance().AddControl(mi_clear, LanguageSupport.MenuItemText, "@TR_PLUGIN_DATABASE_CLEAR");
            LanguageSupport.Instance().AddControl(mi_about, LanguageSupport.MenuItemText, "@TR_PLUGIN_DATABASE_ABOUT");

            mi_main.DropDownItems.Add(mi_import);
            mi_main.DropDownItems.Add(mi_clear);
            mi_main.DropDownItems.Add(mi_about);
            mainform.mi_advanced.DropDownItems.Add(mi_main);

            // An empty string is returned when the key is missing; the folder dialog then starts
            // without a preselected path.
            _rootdir = _settings.INI.GetString(_name + "_Root", "");

            mi_import.Click += mi_import_Click;
            mi_clear.Click += new EventHandler(mi_clear_Click);
            mi_about.Click += new EventHandler(mi_about_Click);
            // Clear stays disabled until an import succeeds or Load restores imported input
            // entries or tables.
            mi_clear.Enabled = false;

            _mainform = mainform;
        }

        public void GUIClosing()
        {
        }

        /// <summary>
        /// A new project starts with no import bookkeeping. Clear only empties the lists and does
        /// not touch parameters or charts.
        /// </summary>
        public void Init(BasicProject project)
        {
            _project = project;
            Clear();
        }

        /// <summary>
        /// Writes Plugin_Database.xml with one child element per static input entry, per dynamic
        /// input table, and per line or column added to a chart. Charts are named by their
        /// UniqueIdentifier and items by their displayed name, so Load can find them again. The
        /// static and dynamic output values themselves are not written.
        /// </summary>
        public void Save(string directory, HashSet<string> includedFiles)
        {
            // Registers the file name with the caller's set of files that belong to the saved
            // project.
            includedFiles.Add("Plugin_Database.xml");
            FileBuilder file = new FileBuilder(Path.Combine(directory, "Plugin_Database.xml"));
            file.Append("<DatabaseMain>\n");

            foreach (StaticInputModificationEntry entry in _inputentries.Values)
                entry.ObjectXML(file, "  ");

            // Only the table name is stored. Load matches it against the plant's input data by
            // exact name.
            foreach (InputDataTable table in _dynamicentries)
            {
                file.Append("  ");
                ProjectXmlHelper.StartXmlTag(file, "InputDataTable");
                ProjectXmlHelper.AddXmlParam(file, "name", table.Name);
                file.Append("/>\n");
            }

            // Time lines are identified by FormattedName, which is the same property Load compares
            // against.
            foreach (KeyValuePair<TimeChartTab, TimeLine> item in _linesaddedtocharts)
            {
                file.Append("  ");
                ProjectXmlHelper.StartXmlTag(file, "LineAddedToChart");
                ProjectXmlHelper.AddXmlParam(file, "Chart", item.Key.UniqueIdentifier.ToString());
                ProjectXmlHelper.AddXmlParam(file, "Line", item.Value.FormattedName);
                file.Append("/>\n");
            }

            foreach (KeyValuePair<BarChartTab, HistoColumn> item in _columnsaddedtobarcharts)
            {
                file.Append("  ");
                ProjectXmlHelper.StartXmlTag(file, "ColumnAddedToBarchart");
                ProjectXmlHelper.AddXmlParam(file, "Chart", item.Key.UniqueIdentifier.ToString());
                ProjectXmlHelper.AddXmlParam(file, "Line", item.Value.Name);
                file.Append("/>\n");
            }

            foreach (KeyValuePair<TableTab, ColumnDescriptor> item in _columnsaddedtotables)
            {
                file.Append("  ");
                ProjectXmlHelper.StartXmlTag(file, "ColumnAddedToTable");
                ProjectXmlHelper.AddXmlParam(file, "Chart", item.Key.UniqueIdentifier.ToString());
                ProjectXmlHelper.AddXmlParam(file, "Line", item.Value.Title);
                file.Append("/>\n");
            }

            file.Append("</DatabaseMain>");
            file.Close();
        }

        /// <summary>
        /// Empties all bookkeeping without reverting anything. Init and Load use it; mi_clear_Click
        /// reverts the changes before it empties the lists.
        /// </summary>
        void Clear()
        {
            _inputentries.Clear();
            _columnsaddedtotables.Clear();
            _columnsaddedtobarcharts.Clear();
            _dynamicentries.Clear();
            _dynamicoutputentries.Clear();
            _linesaddedtocharts.Clear();
            _modifiedbarcharts.Clear();
            _modifiedtables.Clear();
            _outputentries.Clear();
            mi_clear.Enabled = false;
        }

        /// <summary>
        /// Linear search over the output tabs. It returns null for an unknown id, including the -1
        /// that Load uses when the Chart attribute is missing.
        /// </summary>
        OutputTab GetChartTabById(int id)
        {
            foreach (OutputTab tab in GSE.OutputSetup.GetChartTabs().TabPages)
                if (tab.UniqueIdentifier == id)
                    return tab;
            return null;
        }

        /// <summary>
        /// Rebuilds the bookkeeping from Plugin_Database.xml by matching the stored names against
        /// the plant's input data and the current chart tabs. Unmatched items are reported to the
        /// project's error manager and skipped. The measured values are not read again. Any
        /// exception is logged and leaves the plugin with empty state.
        /// </summary>
        public void Load(string directory)
        {
            string file = Path.Combine(directory, "Plugin_Database.xml");

            // Clearing first makes a missing file mean "nothing imported" rather than keeping the
            // previous project's entries.
            Clear();

            if (!SumoFileHandler.Exists(file))
                return;

            try
            {
                XmlDocument doc = new XmlDocument();
                StreamReader reader = new StreamReader(file);
                doc.LoadXml(reader.ReadToEnd());
                reader.Close();

                // The first child node is taken as the DatabaseMain root. Element names not
                // handled below are ignored.
                foreach (XmlNode node in doc.ChildNodes[0].ChildNodes)
                {
                    switch (node.Name)
                    {
                        case "StaticInputModificationEntry":
                            StaticInputModificationEntry entry = new StaticInputModificationEntry();
                            entry.FromXml(node, _project.Plant, this);
                            // Dictionary.Add throws on a repeated Key. That lands in the catch
                            // below, which empties all state loaded so far.
                            _inputentries.Add(entry.Key, entry);
                            break;
                        case "InputDataTable":
                            InputDataTable inputdatatable = null;
                            string inputdata_name = ProjectXmlHelper.ReadParamString(node, "name", "");
                            foreach (InputDataTable table in _project.Plant.Plantwide.InputData)
                                if (table.Name == inputdata_name)
                                {
                                    inputdatatable = table;
                                    break;
                                }
                            if (inputdatatable == null)
                                _project.ErrorManager.AddError(BasicErrorTypes.Error, LanguageSupport.Instance().Translate("@ERROR_DATABASE_FAILIDDYNAMICINPUT", inputdata_name), LanguageSupport.Instance().Translate("@ERROR_DATABASE_FAILIDDYNAMICINPUT_SUGGESTION"), 0);
                            else
                                _dynamicentries.Add(inputdatatable);
                            break;
                        case "ColumnAddedToTable":
                            {
                                string line = ProjectXmlHelper.ReadParamString(node, "Line", ""); 
                                int chartid = ProjectXmlHelper.ReadParamInt(node, "Chart", -1);

                                // The as-cast yields null if the id belongs to a different tab
                                // type, so a mismatched tab is reported the same way as a missing
                                // one.
                                TableTab table = GetChartTabById(chartid) as TableTab;
                                if (table == null)
                                    _project.ErrorManager.AddError(BasicErrorTypes.Error, LanguageSupport.Instance().Translate("@ERROR_DATABASE_TABLENOTFOUND", chartid.ToString()), LanguageSupport.Instance().Translate("@ERROR_DATABASE_TABLENOTFOUND_SUGGESTION"), 0);
                                else
                                {
                                    ColumnDescriptor column = null;
                                    // The first column whose Title equals the stored name is
                                    // taken, so duplicate titles resolve to the earliest one.
                                    foreach (ColumnDescriptor col in table.Chart.Columns)
                                        if (col.Title == line)
                                        {
                                            column = col;
                                            break;
                                        }
                                    if (column == null)
                                        _project.ErrorManager.AddError(BasicErrorTypes.Error, LanguageSupport.Instance().Translate("@ERROR_DATABASE_TABLECOLUMNNOTFOUND", line), LanguageSupport.Instance().Translate("@ERROR_DATABASE_TABLECOLUMNNOTFOUND_SUGGESTION"), 0);
                                    else
                                    {
                                        _columnsaddedtotables.Add(new KeyValuePair<TableTab, ColumnDescriptor>(table, column));
                                        // Recorded so the clear command calls RefreshColumns on
                                        // this table after removing the column.
                                        _modifiedtables.Add(table);
                                    }
                                }
                            }
                            break;
                        case "ColumnAddedToBarchart":
                            {
                                string colname = ProjectXmlHelper.ReadParamString(node, "Line", "");
                                int chartid = ProjectXmlHelper.ReadParamInt(node, "Chart", -1);

                                BarChartTab barchart = GetChartTabById(chartid) as BarChartTab;
                                if (barchart == null)
                                    _project.ErrorManager.AddError(BasicErrorTypes.Error, LanguageSupport.Instance().Translate("@ERROR_DATABASE_BARCHARTNOTFOUND", chartid.ToString()), LanguageSupport.Instance().Translate("@ERROR_DATABASE_BARCHARTNOTFOUND_SUGGESTION"), 0);
                                else
                                {
                                    HistoColumn column = null;
                                    // Matching is by HistoColumn.Name, the property Save wrote.
                                    foreach (HistoColumn col in barchart.Chart.Chart.Columns)
                                        if (col.Name == colname)
                                        {
                                            column = col;
                                            break;
                                        }
                                    if (column == null)
                                        _project.ErrorManager.AddError(BasicErrorTypes.Error, LanguageSupport.Instance().Translate("@ERROR_DATABASE_BARCHARTCOLUMNNOTFOUND", colname), LanguageSupport.Instance().Translate("@ERROR_DATABASE_BARCHARTCOLUMNNOTFOUND_SUGGESTION"), 0);
                                    else
                                    {
                                        _columnsaddedtobarcharts.Add(new KeyValuePair<BarChartTab, HistoColumn>(barchart, column));
                                        _modifiedbarcharts.Add(barchart);
                                    }
                                }
                            }
                            break;
                        case "LineAddedToChart":
                            {
                                string line = ProjectXmlHelper.ReadParamString(node, "Line", "");
                                int chartid = ProjectXmlHelper.ReadParamInt(node, "Chart", -1);

                                TimeChartTab chart = GetChartTabById(chartid) as TimeChartTab;
                                if (chart == null)
                                    _project.ErrorManager.AddError(BasicErrorTypes.Error, LanguageSupport.Instance().Translate("@ERROR_DATABASE_TIMECHARTNOTFOUND", chartid.ToString()), LanguageSupport.Instance().Translate("@ERROR_DATABASE_TIMECHARTNOTFOUND_SUGGESTION"), 0);
                                else
                                {
                                    TimeLine timeline = null;
                                    // Compared against FormattedName, as written by Save.
                                    foreach (TimeLine tl in chart.Chart.Chart.TimeLines)
                                        if (tl.FormattedName == line)
                                        {
                                            timeline = tl;
                                            break;
                                        }
                                    if (timeline == null)
                                        _project.ErrorManager.AddError(BasicErrorTypes.Error, LanguageSupport.Instance().Translate("@ERROR_DATABASE_TIMECHARTLINENOTFOUND", line), LanguageSupport.Instance().Translate("@ERROR_DATABASE_TIMECHARTLINENOTFOUND_SUGGESTION"), 0);
                                    else
                                        _linesaddedtocharts.Add(new KeyValuePair<TimeChartTab, TimeLine>(chart, timeline));
                                }
                            }
                            break;
                    }
                }
                // Load never fills _outputentries, so only restored input entries or dynamic
                // tables enable Clear here. Restored chart items alone leave it disabled.
                if (_inputentries.Count > 0 || _dynamicentries.Count > 0 || _outputentries.Count > 0)
                    mi_clear.Enabled = true;
            }
            catch (Exception ex)
            {
                GSE.Logger.LogException(ex);
                Clear();
            }
        }

        /// <summary>
        /// Returns the first unit, in the dictionary's value order, whose Name or Label equals the
        /// text, or null if none does.
        /// </summary>
        ProcUnit GetProcUnit(string name)
        {
            foreach (ProcUnit unit in _project.Plant.Units.Values)
                if (name == unit.Name || name == unit.Label)
                    return unit;
            return null;
        }

        /// <summary>
        /// Resolves entry.Parameter from the symbol. With Model set, the model's parameter is used
        /// directly; if ProcessUnit is also set, a clone of it bound to that unit is stored in the
        /// unit's CustomParameters and used instead. Without Model, the unit's own parameter set is
        /// searched, so ProcessUnit must not be null then. Parameter stays null when the symbol is
        /// unknown.
        /// </summary>
        public void SetParameterForEntry(StaticInputModificationEntry entry, string parametername)
        {
            entry.Parameter = null;
            if (entry.Model != null)
            {
                if (entry.Model.Parameters.ParameterBySymbol.ContainsKey(parametername))
                {
                    Parameter origparam = entry.Model.Parameters.ParameterBySymbol[parametername];
                    if (entry.ProcessUnit != null) //custom parameter
                        entry.Parameter = entry.ProcessUnit.CustomParameters[origparam] = origparam.Clone(entry.ProcessUnit);
                    else
                        entry.Parameter = origparam;
                }
            }
            else
            {
                if (entry.ProcessUnit.Parameters.ParameterBySymbol.ContainsKey(parametername))
                    entry.Parameter = entry.ProcessUnit.Parameters.ParameterBySymbol[parametername];
                else
                    entry.Parameter = null;
            }
        }

        /// <summary>
        /// Parses one input TSV: a header row of "unit..parameter" names starting with Time, a
        /// units row, then data rows. The first error in a header, a cell count or a repeated
        /// static column stops the file, but changes from earlier rows stay applied. Static rows
        /// change parameters at once and send them to the engine. Numeric-time rows collect into
        /// one data table named after the file, which is added only if at least one time was read.
        /// </summary>
        void ReadInputFile(string file)
        {
            StreamReader reader = new StreamReader(file);

            Dictionary<string, StaticInputModificationEntry> staticcolumns = new Dictionary<string, StaticInputModificationEntry>();
            DynamicTableEntry dynamicentry = new DynamicTableEntry(Path.GetFileNameWithoutExtension(file), _project);
            Dictionary<string, DynamicInputEntry> dynamiccolumns = new Dictionary<string, DynamicInputEntry>();

            string line = reader.ReadLine();
            string[] columns = line.Split('\t');
            line = reader.ReadLine();
            string[] units = line.Split('\t'); //this can happen, no checks are possible
            // The first cell of the units row gives the time unit of the dynamic table.
            dynamicentry.TimeUnit = units[0];

            string modelname = _project.Plant.GlobalModel.Name;

            // Counts lines read; it starts at 2 for the two header lines and rises before each
            // data line, so the first data line reports 3.
            int cnt = 2;
            double value = 0.0;
            if (columns[0] != "Time")
            {
                TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.Other, LanguageSupport.Instance().Translate("@ERROR_DATABASE_INVALIDHEADER_TIME", file, columns[0]), LanguageSupport.Instance().Translate("@ERROR_DATABASE_INVALIDHEADER_TIME_SUGGESTION"), BasicErrorTypes.Error));
                return;
            }

            for (int i = 1; i < columns.Length; i++)
            {
                // Splits at the first "..": "R1..Kla" gives unit "R1" and parameter "Kla".
                int pos = columns[i].IndexOf("..");
                if (pos < 0)
                {
                    TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.Other, LanguageSupport.Instance().Translate("@ERROR_DATABASE_INVALIDHEADER", file, columns[i]), LanguageSupport.Instance().Translate("@ERROR_DATABASE_INVALIDHEADER_SUGGESTION"), BasicErrorTypes.Error));
                    return;
                }

                string unitname = columns[i].Substring(0, pos);
                string parametername = columns[i].Substring(pos + 2);

                StaticInputModificationEntry entry = new StaticInputModificationEntry();

                entry.ArrayIndex = -1;
                Match arraymatch = ParameterTables.ArrayElementRegex.Match(parametername);
                if (arraymatch != null && arraymatch.Success)
                {
                    parametername = parametername.Substring(0, arraymatch.Index) + "[]";
                    // The element number in the header is 1-based and ArrayIndex is 0-based, so a
                    // matched element 3 becomes ArrayIndex 2; -1 means a scalar parameter.
                    entry.ArrayIndex = Convert.ToInt32(arraymatch.Groups[1].Value) - 1;
                }

                ProcUnit unit = GetProcUnit(unitname);
                // If the text before ".." is not a unit, the whole header is taken as a
                // global-model-qualified name and checked next.
                if (unit == null)
                    parametername = columns[i];

                // "<model>..<symbol>" selects the global model; with a unit found,
                // "<unit>..<model>..<symbol>" selects the model parameter as a custom copy on that
                // unit.
                if (parametername.StartsWith(modelname + ".."))
                {
                    entry.Model = _project.Plant.GlobalModel;
                    parametername = parametername.Substring(modelname.Length + 2);
                }
                entry.ProcessUnit = unit;
                if (entry.ProcessUnit == null && entry.Model == null)
                {
                    TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.Other, LanguageSupport.Instance().Translate("@ERROR_DATABASE_INVALIDHEADER_MISSINGUNITORMODEL", file, columns[0], unitname), LanguageSupport.Instance().Translate("@ERROR_DATABASE_INVALIDHEADER_MISSINGUNITORMODEL_SUGGESTION"), BasicErrorTypes.Error));
                    return;
                }
                SetParameterForEntry(entry, parametername);
                if (entry.Parameter == null)
                {
                    TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.Other, LanguageSupport.Instance().Translate("@ERROR_DATABASE_INVALIDHEADER_MISSINGPARAMETER", file, columns[0], parametername), LanguageSupport.Instance().Translate("@ERROR_DATABASE_INVALIDHEADER_MISSINGPARAMETER_SUGGESTION"), BasicErrorTypes.Error));
                    return;
                }

                // Each header also gets a dynamic column bound to the same resolved parameter, in
                // header order, for rows that carry a numeric time.
                DynamicInputEntry dyne = new DynamicInputEntry();
                dyne.Owner = dynamicentry;
                dyne.Parameter = entry.Parameter;
                dyne.FullName = columns[i];

                dynamiccolumns[columns[i]] = dyne;
                dynamicentry.Columns.Add(dyne);
                staticcolumns[columns[i]] = entry;
            }

            while ((line = reader.ReadLine()) != null)
            {
                cnt++;
                // Blank lines are skipped but still counted, so reported line numbers match the
                // file.
                if (string.IsNullOrWhiteSpace(line))
                    continue;

                string[] valuesinline = line.Split('\t');
                // Header, units and data row must have the same number of cells. A single mismatch
                // abandons the rest of the file.
                if (columns.Length != units.Length || units.Length != valuesinline.Length)
                {
                    TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.Other, LanguageSupport.Instance().Translate("@ERROR_DATABASE_CELLCOUNTMISSMATCH", file, columns.Length.ToString(), units.Length.ToString(), valuesinline.Length.ToString(), cnt.ToString(), line), LanguageSupport.Instance().Translate("@ERROR_DATABASE_CELLCOUNTMISSMATCH_SUGGESTION"), BasicErrorTypes.Error));
                    return;
                }

                // A non-numeric Time cell marks the row as static; a numeric one is appended as a
                // time point of the dynamic table.
                value = SumoConverter.ToDouble(valuesinline[0]);
                if (!double.IsNaN(value))
                    dynamicentry.Times.Add(value);

                for (int i = 1; i < columns.Length; i++)
                {
                    if (double.IsNaN(value))
                    {
                        // A header already present in the imported entries, from an earlier static
                        // row or another file, stops the file.
                        if (_inputentries.ContainsKey(columns[i]))
                        {
                            TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.Other, LanguageSupport.Instance().Translate("@ERROR_DATABASE_INVALIDDATA_STEADYSTATE", file, columns[i]), LanguageSupport.Instance().Translate("@ERROR_DATABASE_INVALIDDATA_STEADYSTATE_SUGGESTION"), BasicErrorTypes.Error));
                            return;
                        }
                        // The entry comes from the header loop; the old value is captured here so
                        // the clear command can restore it.
                        StaticInputModificationEntry entry = staticcolumns[columns[i]];
                        entry.Key = columns[i];
                        if (entry.ArrayIndex < 0)
                            entry.OldValue = entry.Parameter.Value;
                        else
                            entry.OldValue = entry.Parameter.ArrayValues[entry.ArrayIndex];
                        // Numeric cells are converted from the file unit to the parameter's unit.
                        // A unit with no conversion is reported and skips only this cell.
                        // Non-numeric text is stored as given.
                        double modifiedvalue = SumoConverter.ToDouble(valuesinline[i]);
                        if (!double.IsNaN(modifiedvalue))
                        {
                            if (UnitConverter.MasterInstance.GetAvailableConversions(entry.Parameter.Unit).Contains(units[i]))
                                entry.NewValue = SumoConverter.ToString(UnitConverter.MasterInstance.ToInCode(modifiedvalue, units[i], entry.Parameter.Unit));
                            else
                            {
                                TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.Other, LanguageSupport.Instance().Translate("@ERROR_DATABASE_UNITCONVERSION", file, columns[i], units[i], entry.Parameter.Unit), LanguageSupport.Instance().Translate("@ERROR_DATABASE_UNITCONVERSION_SUGGESTION"), BasicErrorTypes.Error));
                                continue;
                            }
                        }
                        else
                            entry.NewValue = valuesinline[i];
                        _inputentries.Add(entry.Key, entry);
                        if (entry.ArrayIndex < 0)
                        {
                            entry.Parameter.Value = entry.NewValue;
                            // CreateArrayValues is called after the change, and the updated
                            // parameter is then sent to the engine core.
                            entry.Parameter.CreateArrayValues(true);
                            GSE.Engine.Core.CSumo_Command_Send(entry.Parameter.GetCoreCommand(false));
                        }
                        else
                        {
                            entry.Parameter.ArrayValues[entry.ArrayIndex] = entry.NewValue;
                            entry.Parameter.CreateArrayValues(false);
                            GSE.Engine.Core.CSumo_Command_Send(entry.Parameter.GetCoreCommand(false));
                        }
                        // Parameters listed in Dimensionating have their arrays rebuilt after the
                        // change.
                        foreach (string dim in entry.Parameter.Dimensionating)
                            entry.Parameter.Collection.ParameterBySymbol[dim].CreateArrayValues(false);
                    }
                    else
                    {
                        // In numeric-time rows each cell is appended to its column. A non-numeric
                        // cell is kept as NaN, while an unconvertible unit throws and ends the
                        // file.
                        DynamicInputEntry dynamicentrycolumn = dynamiccolumns[columns[i]];
                        double val = SumoConverter.ToDouble(valuesinline[i]);
                        if (!double.IsNaN(val))
                        {
                            if (UnitConverter.MasterInstance.GetAvailableConversions(dynamicentrycolumn.Parameter.Unit).Contains(units[i]))
                                dynamicentrycolumn.Values.Add(UnitConverter.MasterInstance.ToInCode(val, units[i], dynamicentrycolumn.Parameter.Unit));
                            else
                                throw new FormatException($"Unit conversion error in \'{file}\': \'{columns[i]}\' - cannot convert {units[i]} to {dynamicentrycolumn.Parameter.Unit}");
                        }
                        else
                            dynamicentrycolumn.Values.Add(val); //NaNs
                    }
                }
            }
            reader.Close();

            // Only files with at least one timed row produce a table. It is added to the plant's
            // input data, sent to the engine and recorded so the clear command can unload it.
            if (dynamicentry.Times.Count > 0)
            {
                dynamicentry.InitializeDataTable();
                _project.Plant.Plantwide.InputData.Add(dynamicentry.DataTable);
                dynamicentry.DataTable.UpdateEngine(_project, GSE.Engine, true);
                _dynamicentries.Add(dynamicentry.DataTable);
            }
        }

        /// <summary>
        /// Parses one output TSV with the same layout as the input files into measured values keyed
        /// by core variable name and array index. Bad or unknown headers are reported and only that
        /// column is skipped. A static row stores one value per column; numeric-time rows collect
        /// time/value pairs. A non-numeric cell in a timed row, or a missing unit conversion there,
        /// throws and ends the file.
        /// </summary>
        void ReadOutputFile(string file)
        {
            StreamReader reader = new StreamReader(file);

            string line = reader.ReadLine();
            string[] columns = line.Split('\t');
            line = reader.ReadLine();
            string[] units = line.Split('\t'); //we can't do checks for this

            // Both arrays are indexed by file column. A null static slot marks a skipped column,
            // and the dynamic slot is filled on the column's first timed row.
            DynamicOutputEntry[] dynamiccolumns = new DynamicOutputEntry[columns.Length];
            StaticOutputEntry[] staticcolumns = new StaticOutputEntry[columns.Length];

            if (columns[0] != "Time")
            {
                TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.Other, LanguageSupport.Instance().Translate("@ERROR_DATABASE_INVALIDHEADER_TIME", file, columns[0]), LanguageSupport.Instance().Translate("@ERROR_DATABASE_INVALIDHEADER_TIME_SUGGESTION"), BasicErrorTypes.Error));
                return;
            }

            //read header
            int cnt = 2;
            for (int i = 1; i < columns.Length; i++) 
            {
                int pos = columns[i].IndexOf("..");
                if (pos < 0)
                {
                    TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.Other, LanguageSupport.Instance().Translate("@ERROR_DATABASE_INVALIDHEADER", file, columns[i]), LanguageSupport.Instance().Translate("@ERROR_DATABASE_INVALIDHEADER_SUGGESTION"), BasicErrorTypes.Error));
                    continue;
                }
                StaticOutputEntry entry = new StaticOutputEntry();

                entry.ArrayIndex = -1;

                string unitname = columns[i].Substring(0, pos);
                string parametername = columns[i].Substring(pos + 2);

                Match arraymatch = ParameterTables.ArrayElementRegex.Match(parametername);
                if (arraymatch != null && arraymatch.Success)
                {
                    // Unlike the input path, no "[]" is appended; the bare symbol is used for the
                    // core name and the element goes into ArrayIndex.
                    parametername = parametername.Substring(0, arraymatch.Index);
                    entry.ArrayIndex = Convert.ToInt32(arraymatch.Groups[1].Value) - 1;
                }

                // GetProcUnit may return null here when the text before ".." is not a unit.
                string corename = HumanToAsciiConversion.SumoName(GetProcUnit(unitname), parametername, false);

                // The dictionary for this name is created even when the variable is unknown. An
                // unknown name is reported and skips only that column.
                if (!_outputentries.ContainsKey(corename))
                    _outputentries[corename] = new Dictionary<int, StaticOutputEntry>();
                if (!GSE.Engine.Core.Variables.ContainsKey(corename))
                {
                    TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.Other, LanguageSupport.Instance().Translate("@ERROR_DATABASE_INVALIDHEADER_VARIABLE", file, columns[i], corename), LanguageSupport.Instance().Translate("@ERROR_DATABASE_INVALIDHEADER_VARIABLE_SUGGESTION"), BasicErrorTypes.Error));
                    continue;
                }
                entry.CoreName = corename;

                staticcolumns[i] = entry;
            }

            //read entries
            while ((line = reader.ReadLine()) != null)
            {
                cnt++;
                string[] valuesinline = line.Split('\t');
                // Any row whose cell count differs from the header or units row ends the file;
                // entries stored from earlier rows remain.
                if (columns.Length != units.Length || units.Length != valuesinline.Length)
                {
                    TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.Other, LanguageSupport.Instance().Translate("@ERROR_DATABASE_CELLCOUNTMISSMATCH", file, columns.Length.ToString(), units.Length.ToString(), valuesinline.Length.ToString(), cnt.ToString(), line), LanguageSupport.Instance().Translate("@ERROR_DATABASE_CELLCOUNTMISSMATCH_SUGGESTION"), BasicErrorTypes.Error));
                    return;
                }
                double val1 = SumoConverter.ToDouble(valuesinline[0]);
                for (int i = 1; i < columns.Length; i++)
                {
                    if (staticcolumns[i] == null)
                        continue;
                    if (double.IsNaN(val1))
                    {
                        if (_outputentries.ContainsKey(columns[i]))
                        {
                            TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.Other, LanguageSupport.Instance().Translate("@ERROR_DATABASE_INVALIDHEADER_LOADED", file, columns[i]), LanguageSupport.Instance().Translate("@ERROR_DATABASE_INVALIDHEADER_LOADED_SUGGESTION"), BasicErrorTypes.Error));
                            continue;
                        }
                        StaticOutputEntry entry = staticcolumns[i];
                        // Each core name and array index pair keeps one static value. A later row
                        // or file with the same pair is reported and that cell is skipped.
                        if (_outputentries[entry.CoreName].ContainsKey(entry.ArrayIndex))
                        {
                            TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.Other, LanguageSupport.Instance().Translate("@ERROR_DATABASE_INVALIDHEADER_LOADED", file, columns[i]), LanguageSupport.Instance().Translate("@ERROR_DATABASE_INVALIDHEADER_LOADED_SUGGESTION"), BasicErrorTypes.Error));
                            continue;
                        }
                        Variable var = GSE.Engine.Core.Variables[entry.CoreName];
                        double modifiedvalue = SumoConverter.ToDouble(valuesinline[i]);
                        if (!double.IsNaN(modifiedvalue))
                        {
                            // The value is converted to the variable's in-code unit and stored as
                            // text. Non-numeric cells are stored verbatim.
                            if (UnitConverter.MasterInstance.GetAvailableConversions(var.InCodeUnit).Contains(units[i]))
                                entry.Value = SumoConverter.ToString(UnitConverter.MasterInstance.ToInCode(modifiedvalue, units[i], var.InCodeUnit));
                            else
                            {
                                TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.Other, LanguageSupport.Instance().Translate("@ERROR_DATABASE_UNITCONVERSION", file, columns[i], units[i], var.InCodeUnit), LanguageSupport.Instance().Translate("@ERROR_DATABASE_UNITCONVERSION_SUGGESTION"), BasicErrorTypes.Error));
                                continue;
                            }
                        }
                        else
                            entry.Value = valuesinline[i];
                        _outputentries[entry.CoreName][entry.ArrayIndex] = entry;
                    }
                    else
                    {
                        DynamicOutputEntry entry = dynamiccolumns[i];
                        if (entry == null)
                        {
                            // The dynamic entry for a column is created on its first timed row and
                            // copies the column's core name and array index.
                            entry = dynamiccolumns[i] = new DynamicOutputEntry();
                            dynamiccolumns[i].ArrayIndex = staticcolumns[i].ArrayIndex;
                            dynamiccolumns[i].CoreName = staticcolumns[i].CoreName;
                            if (!_dynamicoutputentries.ContainsKey(entry.CoreName))
                                _dynamicoutputentries[entry.CoreName] = new Dictionary<int, DynamicOutputEntry>();
                            // A second file or column with the same variable and index is reported
                            // instead of overwriting the registered series.
                            if (_dynamicoutputentries[entry.CoreName].ContainsKey(staticcolumns[i].ArrayIndex))
                            {
                                TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.Other, LanguageSupport.Instance().Translate("@ERROR_DATABASE_INVALIDHEADER_LOADED", file, columns[i]), LanguageSupport.Instance().Translate("@ERROR_DATABASE_INVALIDHEADER_LOADED_SUGGESTION"), BasicErrorTypes.Error));
                                continue;
                            }
                            _dynamicoutputentries[dynamiccolumns[i].CoreName][dynamiccolumns[i].ArrayIndex] = dynamiccolumns[i];
                        }
                        Variable var = GSE.Engine.Core.Variables[entry.CoreName];
                        double val = SumoConverter.ToDouble(valuesinline[i]);
                        if (double.IsNaN(val))
                            throw new FormatException(string.Format("File: {0} Unable to add non-number dynamics data for ({1};{2})", file, val1, valuesinline[i]));
                        // Each timed cell adds a (time, value) pair with the value in the
                        // variable's in-code unit.
                        if (UnitConverter.MasterInstance.GetAvailableConversions(var.InCodeUnit).Contains(units[i]))
                            entry.TimedValues.Add(new KeyValuePair<double, double>(val1, UnitConverter.MasterInstance.ToInCode(val, units[i], var.InCodeUnit)));
                        else
                            throw new FormatException($"Unit conversion error in \'{file}\': \'{columns[i]}\' - cannot convert {units[i]} to {var.InCodeUnit}");
                    }
                }
            }
            reader.Close();
        }

        /// <summary>
        /// For each table column that refers to a namespace, adds at most one "Measured ..." column
        /// holding the static measured values of rows whose namespace plus symbol and array index
        /// match. The new columns are recorded for Save and for removal by the clear command.
        /// </summary>
        void UpgradeTable(TableTab table)
        {
            List<ColumnDescriptor> cols = new List<ColumnDescriptor>(table.Chart.Columns); //columns will be added for newly added ones
            foreach (ColumnDescriptor col in cols)
            {
                if (col.Reference == null)
                    continue;

                ColumnDescriptor targetcol = null;
                string cns = col.Reference.NameSpace;
                
                foreach (OutputRow row in table.Chart.Rows)
                {
                    if (row.Variable == null)
                        continue;

                    string fullname = cns + row.Variable.Symbol;
                    if (!_outputentries.ContainsKey(fullname))
                        continue;
                    foreach (StaticOutputEntry entry in _outputentries[fullname].Values)
                    {
                        if (entry.ArrayIndex != col.Reference.ArrayIndex)
                            continue;

                        if (targetcol == null)
                            targetcol = table.Chart.AddColumn("Measured " + col.Reference.ComputeColumnName(), null);

                        row.Cells[targetcol] = new OutputCell();
                        row.Cells[targetcol].Type = CType_e.REAL;
                        row.Cells[targetcol].Value = SumoConverter.ToDouble(entry.Value);
                    }
                }
                if (targetcol != null)
                {
                    _columnsaddedtotables.Add(new KeyValuePair<TableTab, ColumnDescriptor>(table, targetcol));
                    _modifiedtables.Add(table);
                }
            }
        }

        /// <summary>
        /// This follows the same rules as UpgradeTable, but for bar chart columns and rows.
        /// </summary>
        void UpgradeBarchart(BarChartTab barchart)
        {
            // Iterates over a copy because AddColumn changes the chart's column collection while
            // the loop runs.
            List<HistoColumn> cols = new List<HistoColumn>(barchart.Chart.Chart.Columns); //columns will be added for newly added ones
            foreach (HistoColumn col in cols)
            {
                if (col.Reference == null)
                    continue;

                HistoColumn targetcol = null;
                string cns = col.Reference.NameSpace;

                foreach (HistoRow row in barchart.Chart.Chart.Rows)
                {
                    if (row.Reference == null)
                        continue;

                    string fullname = cns + row.Reference.Symbol;
                    if (!_outputentries.ContainsKey(fullname))
                        continue;
                    foreach (StaticOutputEntry entry in _outputentries[fullname].Values)
                    {
                        if (entry.ArrayIndex != col.Reference.ArrayIndex)
                            continue;

                        if (targetcol == null)
                            targetcol = barchart.Chart.AddColumn("Measured " + col.Reference.ComputeColumnName(), null);

                        // Bar chart cells take the parsed double directly rather than an
                        // OutputCell.
                        row.Cells[targetcol] = SumoConverter.ToDouble(entry.Value);
                    }
                }
                if (targetcol != null)
                {
                    _columnsaddedtobarcharts.Add(new KeyValuePair<BarChartTab, HistoColumn>(barchart, targetcol));
                    _modifiedbarcharts.Add(barchart);
                }
            }
        }

        /// <summary>
        /// For each existing time line whose reference matches a dynamic measured series by full
        /// name and array index, adds a "Measured" line with the same unit conversion and color and
        /// fills it with the timed values. The chart's lock is released during the change and its
        /// previous state restored afterwards.
        /// </summary>
        void UpgradeTimeChart(TimeChartTab timechart)
        {
            var chart = timechart.Chart;
            List<TimeLine> oldlines = new List<TimeLine>();
            // The lines are copied first because AddMeasuredParameter adds to the same TimeLines
            // collection.
            oldlines.AddRange(chart.Chart.TimeLines);
            bool lck = chart.Chart.Locked;
            chart.Chart.Locked = false;
            foreach (TimeLine timeline in oldlines)
            {
                if (timeline.Reference == null || !_dynamicoutputentries.ContainsKey(timeline.Reference.FullName) || !_dynamicoutputentries[timeline.Reference.FullName].ContainsKey(timeline.Reference.ArrayIndex))
                    continue;

                TimeLine newtimeline = chart.AddMeasuredParameter("Measured " + timeline.FormattedName, timeline.UnitConversion);
                newtimeline.Color = timeline.Color;
                foreach (KeyValuePair<double, double> point in _dynamicoutputentries[timeline.Reference.FullName][timeline.Reference.ArrayIndex].TimedValues)
                {
                    chart.Chart.AddDataPoint(newtimeline, new PointD(point.Key, point.Value), false);
                }
                _linesaddedtocharts.Add(new KeyValuePair<TimeChartTab, TimeLine>(timechart, newtimeline));
            }
            chart.Chart.Locked = lck;
        }

        /// <summary>
        /// Dispatches on the tab type; any other tab type is left unchanged.
        /// </summary>
        void UpgradeChart(OutputTab charttab)
        {
            if (charttab is TableTab)
                UpgradeTable(charttab as TableTab);
            else if (charttab is BarChartTab)
                UpgradeBarchart(charttab as BarChartTab);
            else if (charttab is TimeChartTab)
                UpgradeTimeChart(charttab as TimeChartTab);
        }

        /// <summary>
        /// Runs a full import from a user-chosen folder: it reverts any previous import, reads the
        /// input files and then the output files, each in its own try so one failing file does not
        /// stop the rest, and then adds measured items to every chart tab. The output files must be
        /// read before the chart upgrade, since the upgrade reads the lookups they fill.
        /// </summary>
        void mi_import_Click(object sender, EventArgs e)
        {
            if (!GSE.Engine.IsModelLoaded)
            {
                SumoMessageBox.Show("Sumo should be ready for simulation before you can import data");
                return;
            }
            // The plant-modified flag is kept and restored at the end, so the import marks only
            // the project as modified.
            bool modified = _project.IsPlantModified;
            FolderBrowserDialog dlg = new FolderBrowserDialog();
            dlg.ShowNewFolderButton = false;
            dlg.Description = "Select Scenario folder";
            dlg.SelectedPath = _rootdir;
            if (dlg.ShowDialog() != DialogResult.OK)
                return;
            if (_inputentries.Count > 0 || _dynamicentries.Count > 0 || _outputentries.Count > 0)
                mi_clear_Click(sender, e);

            DirectoryInfo dir = new DirectoryInfo(dlg.SelectedPath);
            // GetFiles with a pattern searches only the selected folder, not its subfolders.
            foreach (FileInfo file in dir.GetFiles("input*.tsv"))
                try
                {
                    ReadInputFile(file.FullName);
                }
                catch (Exception ex)
                {
                    GSE.Logger.LogException(ex);
                    SumoMessageBox.Show("Exception logged during PRITAVIK load of " + file.FullName);
                }
            // Input tables are refreshed once after all input files, so they show the changed
            // parameter values.
            GSE.InputConstants.ForceRefreshTable();
            GSE.InputSetup.ForceRefreshTable();
            foreach (FileInfo file in dir.GetFiles("output*.tsv"))
                try
                {
                    ReadOutputFile(file.FullName);
                }
                catch (Exception ex)
                {
                    GSE.Logger.LogException(ex);
                    SumoMessageBox.Show("Exception logged during PRITAVIK load of " + file.FullName);
                }
            foreach (OutputTab charttab in GSE.OutputSetup.GetChartTabs().TabPages)
                UpgradeChart(charttab);
            // RefreshColumns runs once per table, since a table may have gained several columns.
            foreach (TableTab table in _modifiedtables)
                table.Chart.RefreshColumns();
            // The undo history is emptied after these parameter and chart changes.
            UndoManager.Instance.Clear();
            _project.IsPlantModified = modified;
            _project.IsProjectModified = true;
            mi_clear.Enabled = true;

            _mainform.Refresh();
        }

        /// <summary>
        /// Reverts everything the import or Load recorded, then empties the bookkeeping. The
        /// plant-modified flag is restored and the project is marked modified, as on import.
        /// </summary>
        void mi_clear_Click(object sender, EventArgs e)
        {
            bool modified = _project.IsPlantModified;
            foreach (StaticInputModificationEntry entry in _inputentries.Values)
            {
                if (entry.ArrayIndex < 0)
                {
                    // A parameter is restored only if it still holds the imported value; a value
                    // edited since the import is left as it is.
                    if (entry.NewValue == entry.Parameter.Value)
                    {
                        entry.Parameter.Value = entry.OldValue;
                        entry.Parameter.CreateArrayValues(true);
                        GSE.Engine.Core.CSumo_Command_Send(entry.Parameter.GetCoreCommand(false));
                    }
                }
                else if (entry.ArrayIndex < entry.Parameter.ArrayValues.Count && entry.NewValue == entry.Parameter.ArrayValues[entry.ArrayIndex])
                {
                    entry.Parameter.ArrayValues[entry.ArrayIndex] = entry.OldValue;
                    entry.Parameter.CreateArrayValues(false);
                    GSE.Engine.Core.CSumo_Command_Send(entry.Parameter.GetCoreCommand(false));
                }
                foreach (string dim in entry.Parameter.Dimensionating)
                    entry.Parameter.Collection.ParameterBySymbol[dim].CreateArrayValues(false);
            }
            foreach (KeyValuePair<TableTab, ColumnDescriptor> item in _columnsaddedtotables)
                item.Key.Chart.Columns.Remove(item.Value);
            foreach (TableTab table in _modifiedtables)
                table.Chart.RefreshColumns();
            _columnsaddedtotables.Clear();
            _modifiedtables.Clear();

            foreach (KeyValuePair<BarChartTab, HistoColumn> item in _columnsaddedtobarcharts)
            {
                List<HistoColumn> delcols = new List<HistoColumn>();
                // Every column whose Name equals the recorded one is removed through the bar chart
                // removal command, not only the recorded instance.
                foreach (HistoColumn col in item.Key.Chart.Chart.Columns)
                    if (col.Name == item.Value.Name)
                        delcols.Add(col);
                new Sumo.GUI.Charts.Barcharts.Commands.CommandRemoveBarChartColumn(_project, item.Key.Chart, delcols).Execute();
            }
            _columnsaddedtobarcharts.Clear();
            _modifiedbarcharts.Clear();

            foreach (InputDataTable dynamicentry in _dynamicentries)
            {
                // Each imported input table is unloaded from the engine before it is removed from
                // the plant's input data.
                GSE.Engine.SendCommand(dynamicentry.GetCoreUnloadCommand());
                _project.Plant.Plantwide.InputData.Remove(dynamicentry);
            }

            foreach (KeyValuePair<TimeChartTab, TimeLine> item in _linesaddedtocharts)
            {
                // After a line is removed, the chart's Fast flag is set to false.
                item.Key.Chart.Chart.TimeLines.Remove(item.Value);
                item.Key.Chart.Chart.Fast = false;
            }
            _linesaddedtocharts.Clear();

            _dynamicoutputentries.Clear();

            GSE.InputConstants.ForceRefreshTable();
            GSE.InputSetup.ForceRefreshTable();
            _inputentries.Clear();
            _outputentries.Clear();
            _dynamicentries.Clear();

            UndoManager.Instance.Clear();
            _project.IsPlantModified = modified;
            _project.IsProjectModified = true;
            mi_clear.Enabled = false;

            _mainform.Refresh();
        }

        private void mi_about_Click(object sender, EventArgs e)
        {
            SumoMessageBox.Show("The Hach WIMS database import feature was developed with the support of Lakeview Utility District, Lakeview (http://www.lakeviewutility.example/)", "Sumo", MessageBoxButtons.OK, MessageBoxIcon.None);
        }

        /// <summary>
        /// Applied static input changes, keyed by the full header text of the column. Each entry
        /// holds the old and new values the clear command needs to restore a parameter.
        /// </summary>
        private Dictionary<string, StaticInputModificationEntry> _inputentries = new Dictionary<string, StaticInputModificationEntry>();
        /// <summary>
        /// Static measured values by core variable name, then by array index (-1 for scalars).
        /// UpgradeTable and UpgradeBarchart read them.
        /// </summary>
        private Dictionary<string, Dictionary<int, StaticOutputEntry>> _outputentries = new Dictionary<string, Dictionary<int, StaticOutputEntry>>();
        /// <summary>
        /// Timed measured series with the same keys as _outputentries; UpgradeTimeChart reads them.
        /// </summary>
        private Dictionary<string, Dictionary<int, DynamicOutputEntry>> _dynamicoutputentries = new Dictionary<string, Dictionary<int, DynamicOutputEntry>>();
        /// <summary>
        /// Table columns added by the import or restored by Load; Save writes them and the clear
        /// command removes them.
        /// </summary>
        private List<KeyValuePair<TableTab, ColumnDescriptor>> _columnsaddedtotables = new List<KeyValuePair<TableTab, ColumnDescriptor>>();
        private List<KeyValuePair<BarChartTab, HistoColumn>> _columnsaddedtobarcharts = new List<KeyValuePair<BarChartTab, HistoColumn>>();
        /// <summary>
        /// Input data tables added to the plant; the clear command unloads and removes them.
        /// </summary>
        private List<InputDataTable> _dynamicentries = new List<InputDataTable>();
        private List<KeyValuePair<TimeChartTab, TimeLine>> _linesaddedtocharts = new List<KeyValuePair<TimeChartTab, TimeLine>>();
        /// <summary>
        /// Tables that gained columns. Being a set, each table is refreshed only once.
        /// </summary>
        private HashSet<TableTab> _modifiedtables = new HashSet<TableTab>();
        private HashSet<BarChartTab> _modifiedbarcharts = new HashSet<BarChartTab>();

        /// <summary>
        /// The menu item texts are replaced in GUILoaded through translation keys.
        /// </summary>
        private ToolStripMenuItem mi_main = new ToolStripMenuItem("Database");
        private ToolStripMenuItem mi_about = new ToolStripMenuItem("About");
        private ToolStripMenuItem mi_import = new ToolStripMenuItem("Import");
        private ToolStripMenuItem mi_clear = new ToolStripMenuItem("Clear imported values");
    }
}
