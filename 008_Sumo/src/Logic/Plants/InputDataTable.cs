/*
 * Holds one time-indexed input table and moves it between pasted text, TSV files and the core
 * engine. PastedData parses tab-separated text into Columns: the first column is the time or
 * datetime axis, and each later header names a parameter, followed by an optional unit row and
 * data rows. WriteCoreTSV writes the engine file and sets Filename, which GetCoreCommand then
 * embeds. UpdateEngine sequences unload, write and load commands, keeping the shared Loaded flag
 * in step with the engine. Revalidate re-checks the parameter columns against a new owner, and the
 * ITTS members expose the columns to a GUI time table.
 */
using Sumo.Support.Conversion;
using Sumo.Support.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

#pragma warning disable CS0436

using static AlriBex.Support.SumoFileHandler;

namespace Sumo.Logic.Plants
{
    /// <summary>
    /// Utility to contain a single table for input data.
    /// </summary>
    internal class InputDataTable : SumoGUITools.LightControls.ITimeTableSource
    {
        /// <summary>
        /// When null, names use "Plant" and the file name uses -999 in place of the owner's
        /// identifier.
        /// </summary>
        public ProcUnit Owner { get; set; }
        public string Name { get; set; }
        public string LastError { get; set; }

        public  InterpolationType Interpolation { get; set; }
        public bool Cycle { get; set; }
        /// <summary>
        /// GetCoreCommand overwrites this with 0 whenever Cycle is set, so a value assigned here
        /// never reaches the engine.
        /// </summary>
        public long CycleStartMs { get; set; }
        public long CycleTimeMs { get; set; }
        public string Command { get; set; }
        /// <summary>
        /// Set by WriteCoreTSV to the written path; UpdateEngine clears it after a failed write, so
        /// the next update rewrites the file.
        /// </summary>
        public string Filename { get; set; }
        public bool Enabled { get; set; }
        /// <summary>
        /// Set by Revalidate when a column's parameter or unit conversion no longer resolves.
        /// </summary>
        public bool ModelError { get; set; }

        public Sumo.Logic.Projects.V1.BasicProject Project { get; set; }

        public string SaveFilename { get; set; }

        public string Fullname
        {
            get
            {
                return string.Format("{0} {1}", Owner == null ? "Plant" : Owner.VisibleName, Name);
            }
        }

        string UnsanitizedFile
        {
            get
            {
                // Arguments are reordered as owner name, identifier, then table name: owner "P1",
                // identifier 3 and Name "Feed" give "P1_3_Feed" before sanitizing.
                return string.Format("{0}_{2}_{1}", Owner == null ? "Plant" : Owner.CalculatedSumoName, Name, Owner == null ? -999 : Owner.Identifier);
            }
        }

        /// <summary>
        /// Index 0 is the time axis, and parameter columns start at index 1; the write and
        /// validation loops rely on this order.
        /// </summary>
        public System.Collections.Generic.List<InputDataColumn> Columns { get; private set; }

        /// <summary>
        /// Set only by PastedData when the first header is "datetime", and never reset to false
        /// afterwards.
        /// </summary>
        public bool HasDate { get; private set; }
        /// <summary>
        /// Tracks whether the engine currently holds this table; GetCoreCommand,
        /// GetCoreUnloadCommand and UpdateEngine all read and change it.
        /// </summary>
        public bool Loaded { get; set; }

        public InputDataTable(Sumo.Logic.Projects.V1.BasicProject project)
        {
            this.Interpolation = InterpolationType.None;
            this.Filename = string.Empty;
            this.Enabled = true;
            this.ModelError = false;
            this.Columns = new List<InputDataColumn>();
            this.Project = project;
            this.Loaded = false;
        }

        /// <summary>
        /// Builds the loadtsv line from the interpolation, cycle and Command settings. With Linear
        /// interpolation, Cycle on and CycleTimeMs 60000, it returns: loadtsv "&lt;Filename&gt;"
        /// -interpolation linear -cyclestart 0 -cycletime 60000 ; with a space before the semicolon
        /// when Command is empty.
        /// </summary>
        public string GetCoreCommand()
        {
            string inter = "";
            string cyc = "";
            switch (Interpolation)
            {
                case InterpolationType.Linear:
                    inter = " -interpolation linear";
                    break;
                case InterpolationType.Cubic:
                    inter = " -interpolation cubic";
                    break;
            }

            if(Cycle)
            {
                CycleStartMs =  0;
                cyc = string.Format(" -cyclestart {0} -cycletime {1}", CycleStartMs, CycleTimeMs);
            }

            // Only an enabled table that is not yet loaded gets the active form, and that call
            // marks it loaded. Every other call returns the same line prefixed with '#' instead of
            // returning nothing.
            if (Enabled && !Loaded)
            {
                Loaded = true;
                return string.Format("loadtsv \"{0}\"{1}{2} {3};", Filename, inter, cyc, Command);
            }
            else
            {
                return string.Format("#loadtsv \"{0}\"{1}{2} {3};", Filename, inter, cyc, Command);
            }            
        }

        /// <summary>
        /// Prefixes '#' when nothing is loaded. In both cases Loaded ends as false.
        /// </summary>
        public string GetCoreUnloadCommand()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            if (!Loaded)
            {
                sb.Append("#");
            }
            sb.Append("unloadtsv \"");
            sb.Append(Filename);
            sb.Append("\";");

            Loaded = false;

           return sb.ToString();
        }

        /// <summary>
        /// Writes the array to a tsv file ready to be loaded to the core engine.
        /// </summary>
        /// <param name="datapath">Project data path where the file should be written to.</param>
        /// <returns>True if saved, false otherwise</returns>
        public bool WriteCoreTSV(string datapath)
        {
            // Filename is replaced before writing, so it names the new path even if the write
            // fails.
            Filename = System.IO.Path.Combine(datapath, SanitizeFileName(UnsanitizedFile) + ".tsv");
            try
            {
                using (System.IO.StreamWriter sw = new System.IO.StreamWriter(Filename))
                {
                    // Only columns with a non-empty core header are written. Row values are read
                    // from usedCols starting at index 1, while time comes from Columns[0], so the
                    // first used column stands for the time axis.
                    List<InputDataColumn> usedCols = new List<InputDataColumn>();
                    string line = "";
                    foreach(InputDataColumn c in Columns)
                    {
                        string t = c.GetCoreHeader();
                        if (!string.IsNullOrEmpty(t))
                        {
                            line += "\t" + t;
                            usedCols.Add(c);
                        }
                    }
                    // Substring(1) drops the leading tab. If no column has a header, it throws on
                    // the empty string, and the catch returns false.
                    sw.WriteLine(line.Substring(1));

                    string prev = "";
                    // With interpolation this starts as true, so no synthetic zero row is ever
                    // inserted.
                    bool firstzero = Interpolation != InterpolationType.None;
                    string lastNeg = "";
                    for(int t = 0; t < Columns[0].Count; t++)
                    {
                        double time = Columns[0].GetNativeValue(t);
                        line = "";
                        for (int i = 1; i < usedCols.Count; i++)
                        {
                            double v = usedCols[i].GetNativeValue(t);
                            if (Double.IsNaN(v))
                            {
                                line += "\t" + "?";
                            }
                            else
                            {
                                line += "\t" + AlriBex.Support.SumoConverter.ToString(v);
                            }
                        }
                        // Without interpolation, values are held stepwise. For rows at times -5
                        // (a), 2 (b), 3 (b) and 4 (c): -5 is only remembered, 2 first emits "0 a"
                        // and then "2 b", 3 is skipped as unchanged, and 4 emits "4 c".
                        if (Interpolation == InterpolationType.None)
                        {
                            if (time < 0)
                            {
                                lastNeg = line;
                            }
                            else if (time == 0)
                            {
                                firstzero = true;
                            }
                            else if (!firstzero)
                            {
                                // Seeds time zero with the last negative-time row. When there was
                                // none, this row is just "0" with no values.
                                sw.WriteLine("0" + lastNeg);
                                prev = lastNeg;
                                firstzero = true;
                            }

                            // Negative times are never written. A row equal to the last written
                            // one adds nothing under step-hold and is dropped.
                            if (time >= 0 && line != prev)
                            {
                                sw.WriteLine(AlriBex.Support.SumoConverter.ToString(time) + line);
                                prev = line;
                            }
                        }
                        else
                        {
                            // Interpolated tables are written row for row, including negative
                            // times and repeated values.
                            sw.WriteLine(AlriBex.Support.SumoConverter.ToString(time) + line);
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                // Write or IO failures are logged rather than thrown; UpdateEngine turns false
                // into a retry prompt.
                GSE.Logger.LogException(ex);
                return false;
            }
        }

        /// <summary>
        /// Similar to WriteCoreTSV, but uses a different filename; used for saving the actual table.
        /// This only works if the table has a proper Name assigned.
        /// </summary>
        /// <param name="datapath">Project data path where the file should be written to.</param>
        /// <returns>True if saved, false otherwise</returns>
        public bool WriteSaveTSV(string datapath)
        {
            // Uses the "Save_" prefix and adds no ".tsv" extension, so it never overwrites the
            // engine file written by WriteCoreTSV.
            SaveFilename = System.IO.Path.Combine(datapath, "Save_" + SanitizeFileName(UnsanitizedFile));
            try
            {
                using (System.IO.StreamWriter sw = new System.IO.StreamWriter(SaveFilename))
                {
                    List<InputDataColumn> usedCols = new List<InputDataColumn>();
                    string line = "";
                    foreach (InputDataColumn c in Columns)
                    {
                        // Headers here are the user-facing TSV form, built with the owner's
                        // visible name, which PastedData can read back.
                        string t = c.GetTSVHeader(Owner == null ? "" : Owner.VisibleName);
                        if (!string.IsNullOrEmpty(t))
                        {
                            line += "\t" + t;
                            usedCols.Add(c);
                        }
                    }
                    sw.WriteLine(line.Substring(1));
                    line = "";
                    // The second line lists each used column's current display unit, mirroring the
                    // unit row PastedData expects.
                    foreach (InputDataColumn c in usedCols)
                    {
                        line += "\t" + c.UnitConversion.CurrentUnit;
                    }
                    sw.WriteLine(line.Substring(1));

                    // Rows hold display strings rather than native values, and unlike
                    // WriteCoreTSV, every row is written with no zero-row or duplicate handling.
                    for (int t = 0; t < Columns[0].Count; t++)
                    {
                        line = Columns[0].GetVisualString(t);
                        for (int i = 1; i < usedCols.Count; i++)
                        {
                            line += "\t" + usedCols[i].GetVisualString(t);
                        }
                        sw.WriteLine(line);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                GSE.Logger.LogException(ex);
                return false;
            }
        }

        /// <summary>
        /// Re-parses each parameter column header, built with the current owner's name, against pu
        /// and its parent. It then rebuilds the column's conversion from its in-code unit to the
        /// unit shown before. The first failure sets ModelError and stops the scan, leaving later
        /// columns unchanged.
        /// </summary>
        public void Revalidate(Sumo.Logic.Plants.ProcUnit pu)
        {
            ModelError = false;

            for (int i = 1; i < Columns.Count; i++)
            {
                UnitConverter.Conversion oldConvert = Columns[i].UnitConversion;
                Sumo.Support.DataManipulation.Parameter newparam = Columns[i].ParseTSVHeader(pu.Parent, pu, Columns[i].GetTSVHeader(Owner == null ? "" : Owner.VisibleName));
                // A header that no longer resolves, or that resolves to a parameter whose rule
                // carries a Static value, cannot take input data.
                if (newparam == null || !string.IsNullOrEmpty(newparam.Rule.Static))
                {
                    ModelError = true;
                    break;
                }

                string oldUnitFrom = Columns[i].UnitConversion.InCodeUnit;
                // The in-code unit is read after parsing, so it reflects the re-resolved parameter
                // while the display unit is kept.
                Columns[i].UnitConversion = UnitConverter.MasterInstance.GetConversion(oldUnitFrom, oldConvert.CurrentUnit);
                if (Columns[i].UnitConversion == null)
                {
                    // On a failed conversion the previous one is put back, so the column is never
                    // left without a conversion.
                    Columns[i].UnitConversion = oldConvert;
                    ModelError = true;
                    break;
                }
            }

            // The owner switches to pu even when validation stopped early.
            Owner = pu;
        }

        /// <summary>
        /// Called when there is a paste event on the controlling edit box.  Attempts to read the clipboard as a TSV in a relatively lax manner.
        /// </summary>
        /// <param name="data">The new data.</param>
        /// <param name="validateHeaders">If true, new parameters are required to have unlocked parameters</param>
        /// <param name="owner">The InputData method that owns these columns.</param>
        /// <returns><c>true</c> if valid table <c>false</c> otherwise.</returns>
        public bool PastedData(string data, bool validateHeaders, ProcUnit owner)
        {
            Owner = owner;
            // Removing carriage returns lets both CRLF and LF text split on '\n'.
            data = Support.Conversion.HumanToAsciiConversion.NormalizeUserString(data.Replace("\r", ""));
            string[] lines = data.Split('\n');
            // At least a header line and a second line are required. The second line may be empty,
            // which skips unit handling.
            if (lines == null || lines.Length < 2 || lines[0] == "")
            {
                LastError = "@ERROR_DATAINPUT_NODATAONCLIPBOARD";
                return false;
            }
            string[] tokens = lines[0].Split('\t');
            if (tokens == null || tokens.Length < 2)
            {
                LastError = "@ERROR_DATAINPUT_NODATAONCLIPBOARD";
                return false;
            }
            for (int j = 0; j < tokens.Length; j++)
            {
                tokens[j] = tokens[j].Trim();
            }
            // The first header is matched case-insensitively and decides both the time column type
            // and HasDate.
            if (tokens[0].ToLowerInvariant() == "datetime")
            {
                Columns.Add(new InputDataDateTimeColumn());
                HasDate = true;
            }
            else if (tokens[0].ToLowerInvariant() == "time")
            {
                Columns.Add(new InputDataTimeColumn());
            }
            else
            {
                LastError = "@ERROR_DATAINPUT_FIRSTROWNOTIME";
                return false;
            }
            for (int i = 1; i < tokens.Length; i++)
            {
                InputDataColumn t = new InputDataColumn();
                tokens[i].Trim();
                // When validating, each header must resolve to a plant parameter without a Static
                // rule. The error text appends the rule's Static value to the message key.
                if (validateHeaders)
                {
                    Sumo.Support.DataManipulation.Parameter param = t.ParseTSVHeader(Project.Plant, Owner, tokens[i]);
                    if (param == null)
                    {
                        LastError = "@ERROR_DATAINPUT_PARAMETERMISSING " + tokens[i];
                        return false;
                    }
                    if (!string.IsNullOrEmpty(param.Rule.Static))
                    {
                        LastError = tokens[i] + " - @ERROR_DATAINPUT_PARAMETERSTATIC_" + param.Rule.Static;
                        return false;
                    }
                }
                else
                {
                    // Without validation, the header is kept as a raw symbol with an identity
                    // conversion that has empty units.
                    t.WTable = Project.Plant;
                    t.ParameterSymbol = tokens[i];
                    t.UnitConversion = new UnitConverter.Conversion("", "", "", 1);
                }
                Columns.Add(t);
            }

            // every first token : header
            // second row is unit row
            if (!string.IsNullOrEmpty(lines[1]))
            {
                // The unit row must have exactly one token per column, time column included.
                tokens = lines[1].Split('\t');

                if (tokens.Length != Columns.Count)
                {
                    LastError = "@ERROR_DATAINPUT_UNITROW_COUNTMISMATCH";
                    return false;
                }

                for (int j = 0; j < tokens.Length; j++)
                {
                    string unitFrom = Columns[j].UnitConversion.InCodeUnit;
                    // Converts into a token's unit only for a plain time column at index 0, or for
                    // parameter columns when headers were validated. Otherwise the column gets the
                    // token's unit mapped to itself; for example, a datetime column or an
                    // unvalidated "bar" column gets bar to bar.
                    if (j == 0 ? !HasDate : validateHeaders)
                    {
                        Columns[j].UnitConversion = UnitConverter.MasterInstance.GetConversion(unitFrom, tokens[j]);
                        if (Columns[j].UnitConversion == null)
                        {
                            LastError = LanguageSupport.Instance().Translate(
                                "@ERROR_DATAINPUT_UNITROW_CONVERSIONERROR",
                                new string[] { Columns[j].ParameterSymbol, tokens[j], unitFrom }
                            );
                            return false;
                        }
                    }
                    else
                    {
                        Columns[j].UnitConversion = UnitConverter.MasterInstance.GetConversion(tokens[j], tokens[j]);
                    }
                }
            }

            // Data starts at the third line, and blank lines such as a trailing newline are
            // skipped. The reported row number is the zero-based line index.
            for (int i = 2; i < lines.Length; i++)
            {
                if (lines[i] == "")
                {
                    continue;
                }

                tokens = lines[i].Split('\t');
                if (tokens.Length != Columns.Count)
                {
                    LastError = "@ERROR_DATAINPUT_DATAROW_COUNTMISMATCH " + i.ToString();
                    return false;
                }
                for (int j = 0; j < Columns.Count && j < tokens.Length; j++)
                {
                    // Values of remapped symbols are parsed, converted through GetNewValue and
                    // stored back as text. Other tokens are stored as pasted.
                    if (Columns[j].SymbolCompatibilty != null)
                    {
                        double v = AlriBex.Support.SumoConverter.ToDouble(tokens[j]);
                        v = Columns[j].SymbolCompatibilty.GetNewValue(v);
                        Columns[j].Add(AlriBex.Support.SumoConverter.ToString(v));
                    }
                    else
                    {
                        Columns[j].Add(tokens[j]);
                    }
                }
            }

            // A header and unit row with no data rows count as no data.
            if (Columns.Count < 1 || Columns[0].Count < 1)
            {
                LastError = "@ERROR_DATAINPUT_NODATAONCLIPBOARD";
                return false;
            }
            if (validateHeaders)
            {
                // Validated plain-time tables must start at native time 0; datetime tables are
                // exempt from this check.
                if (!HasDate && Columns[0].GetNativeValue(0) != 0)
                {
                    LastError = "@ERROR_DATAINPUT_NOZEROTIME";
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Updates the engine.
        /// </summary>
        /// <param name="project">The current project.</param>
        /// <param name="engine">The engine.</param>
        /// <param name="writeanyway">Flag; if true, then write the TSV file no matter what</param>
        public void UpdateEngine(Sumo.Logic.Projects.V1.BasicProject project, Sumo.Engine.ProtoEngine engine, bool writeanyway)
        {
            if (!engine.IsModelLoaded)
            {
                // No Model loaded - no update
                return;
            }

            if (!Enabled)
            {
                // do not load, cancel operation
                if(Loaded)
                {
                    engine.SendCommand(GetCoreUnloadCommand());
                    Loaded = false;
                }
                return;
            }

            // does data file NOT exist?
            if (writeanyway || string.IsNullOrEmpty(Filename) || !Exists(Filename))
            {
                if (Loaded)
                {
                    engine.SendCommand(GetCoreUnloadCommand());
                    Loaded = false;
                }

                // Each failure clears Filename and asks the user. Retry writes again; cancel
                // returns without loading, leaving Loaded false.
                while (!WriteCoreTSV(project.ProjectDataPath))
                {
                    System.Windows.Forms.DialogResult res = SumoMessageBox.Show(
                        LanguageSupport.Instance().Translate("@ERROR_INPUTSETUP_FILEREADONLY", Filename),
                        LanguageSupport.Instance().Translate("@ERROR_GUI_TITLE"),
                        System.Windows.Forms.MessageBoxButtons.RetryCancel,
                        System.Windows.Forms.MessageBoxIcon.Error
                    );
                    Filename = "";
                    if (res != System.Windows.Forms.DialogResult.Retry)
                    {
                        return;
                    }
                }
            }
            else if (Loaded)
            {
                // The existing file is reused but reloaded, so changed interpolation, cycle or
                // command settings take effect.
                engine.SendCommand(GetCoreUnloadCommand());
                Loaded = false;
            }
            // Every path that reaches here has Enabled true and Loaded false, so GetCoreCommand
            // returns the active loadtsv form.
            engine.SendCommand(GetCoreCommand());
            Loaded = true;
        }
        #region ITimeTableSource Members

        public int ITTS_GetColumnCount()
        {
            return Columns.Count;
        }

        public int ITTS_GetRowCount()
        {
            // An empty table reports zero rows. Otherwise the row count is taken from the time
            // column alone.
            if (Columns.Count <= 0)
            {
                return 0;
            }
            return Columns[0].ITTC_Count;
        }

        public SumoGUITools.LightControls.ITimeTableColumn ITTS_GetColumn(int index)
        {
            return Columns[index];
        }

        #endregion
    }
}
#pragma warning restore CS0436
