/*
 * Turns the configured process code into a compiled model and samples its variables, as one state
 * of a staged tool whose Enter runs the whole pipeline. CheckModel loads the model workbook with a
 * ProcessCode reader and translates the plant into an XML file. It then runs slcompiler.exe to
 * build a DLL from that XML, loads the DLL into the SumoCore engine, starts it and reads each
 * selected variable's value. Names and values are written as text files in the temporary local
 * folder and kept in public lists. A failed translation or model initialisation shows a message
 * box and returns the tool to the Init state; success moves it to the Table state.
 */
using AlriBex;
using ProcessCodeReader;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using AlriBex.Support;
using System.Globalization;
using SumoGUITools;
using SumoGUITools.Controls;

namespace ModelChecker.Pages
{
    class XmlCompilerPage : ISumoToolState
    {
        /// <summary>
        /// Static and replaced on every CheckModel call; LoadModel reads it, so it has to be
        /// assigned before LoadModel runs.
        /// </summary>
        static ProcessCode processCode = null;
        static CodeQueryFilter filter = new CodeQueryFilter();

        private ToolEnvironment _env;
        /// <summary>
        /// Both statics are shared by all instances and overwritten by each constructor.
        /// </summary>
        static string buildPath;
        static SumoCore sumoCore;
        /// <summary>
        /// Per instance, so LoadCore is retried on each check until it first returns true.
        /// </summary>
        private bool coreLoaded = false;
        public SumoLogger sumoLogger { get; set; }


        public IPreProcess PreProcessor { get;  set; }


        private float Progress { get; set; }
        public List<string> outputVariables { get; set; }
        public List<string> calculatedVariables { get; set; }
        public List<(string, double)> DataFromSumo { get; set; }
        public List<(string, double)> CalculatedVariablesFromSumo { get; set; }

        /// <summary>
        /// Text drawn by Paint; CheckModel swaps it between stages and calls Refresh so the current
        /// stage is shown.
        /// </summary>
        public string messageProgress { get; set; } = Language.Entry("MSG_PROGRESS_GENERATE_XML");

        public XmlCompilerPage(ToolEnvironment env)
        {
          _env = env;
            buildPath = _env.Settings.BuildPath;

            // The same logger is handed to the core, the process-code reader and the translator.
            sumoLogger = new SumoLogger(Path.Combine(_env.Settings.TempDirectory, "modelchecker.log"));
            sumoCore = new SumoCore(sumoLogger);
        }

        public void ButtonPressed(SumoTool st, string button)
        {
              
        }

        public void Enter(SumoTool st)
        {
          // The whole check runs synchronously here and ends by switching the tool to the Table or
          // the Init state.
          CheckModel();
        }

        public void Leave(SumoTool st)
        {
        }

        public void Paint(SumoTool st, PaintEventArgs e)
        {
            Graphics g = e.Graphics;

            using (Font f = GUIUtility.GetFont(_env.Form, 3.5f))
            {
                StringFormat format = new StringFormat();
                // The text starts at a fixed fraction of the usable height, and the 10000-pixel
                // rectangle height keeps long messages from being clipped.
                var y = st.ClientRectangle.Height * GUIUtility.UsableHeight / 3.5f;
                format.Alignment = StringAlignment.Center;
                format.LineAlignment = StringAlignment.Near;
                RectangleF logoRectangle = new RectangleF(0, y, st.ClientRectangle.Width, 10000);
                g.DrawString(messageProgress, f, ColorTheme.TextBrush, logoRectangle, format);
            }
        }

        public void Resize(SumoTool st)
        {
        }

        /// <summary>
        /// The name is the last path segment with ".xlsm" removed, e.g. "C:\models\plant.xlsm"
        /// gives "plant". pHModel is true when the source has any "pH" code. Any exception,
        /// including a missing file or an unset reader, yields null.
        /// </summary>
        private static Model LoadModel(string path)
        {
            try
            {
                Model mdl = new Model();

                var tmp = path.Replace("\\", "/").Split('/');
                mdl.Name = tmp[tmp.Length - 1].Replace(".xlsm", "");
                mdl.FullPath = path;
                mdl.MD5 = SafeStuff.MD5ofFile(path);
                var code = processCode.GetSourceCode(path);
                mdl.Loaded = true;

                mdl.pHModel = code.GetCode("pH").Count != 0;

                return mdl;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public void CheckModel()
        {
            _env.Tool.Refresh();
            filter.SetProperty("$name", null);
            // A fresh reader is built on every check, before LoadModel, which depends on it.
            processCode = new ProcessCodeReader.ProcessCode(sumoLogger, false, _env.Settings.CacheDirectory, _env.Settings.InstallCacheDirectory);

            var model = LoadModel(_env.Init.processCodeModelPath);

            Plant plant = new Plant();
            plant.Model = model;
            plant.ProcessCodePath = _env.Init.processCodePath;

            var processUnitName = Path.GetFileNameWithoutExtension(_env.Init.processCodePUPath);
            var xmlPath = Path.Combine(_env.Init.tmpLocalPath, _env.Init.modelNameWithoutExtension + ".xml");
            TranslatorWrapper trans = new TranslatorWrapper();

            // The callback only stores the translator's progress value.
            trans.OnProgress = progress =>
            {
                Progress = progress;
            };
            messageProgress = Language.Entry("MSG_PROGRESS_GENERATE_XML");
            plant.GasPhase = "Set";
            // Active process-code paths plus the temporary folder; the HashSet keeps one entry if
            // the temporary folder is also a configured path.
            HashSet<string> processCodes = new HashSet<string>();
            foreach (ProcessCodeInfo processCode in _env.Settings.ProcessCodes)
            {
                if (processCode.Active)
                {
                    processCodes.Add(processCode.Path);
                }
            }

            processCodes.Add(_env.Init.tmpLocalPath);

            // Only the exact string "OK" counts as success; any other result is treated as a
            // failed translation.
            var r = trans.Translate(plant, sumoLogger, processCodes, processUnitName, xmlPath, _env.Settings.CacheDirectory, _env.Settings.InstallCacheDirectory, _env.Init.pHFlagCalculation);
            // An early return goes back to the start page, where CHECK can be pressed again.
            if (r != "OK")
            {
                MessageBox.Show("The xml file is not generated correctly", "Generated XML File", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                _env.Tool.State = _env.Init;
                return;
            }

            // Kept so that later stages can reach the translator's preprocessor.
            PreProcessor = trans.PreProcessor;

            messageProgress = Language.Entry("MSG_PROGRESS_COMPILATION");
            // Repaints with the compilation message before the thread blocks on the compiler.
            _env.Tool.Refresh();
            var dllpath = Path.Combine(_env.Init.tmpLocalPath, _env.Init.modelNameWithoutExtension + ".dll");

            Process slc = new Process();
            slc.StartInfo.UseShellExecute = false;
            // Putting the installation folder first on the child's PATH makes DLLs there win over
            // same-named ones elsewhere.
            slc.StartInfo.EnvironmentVariables["PATH"] = _env.Init.installationPath + ";" + slc.StartInfo.EnvironmentVariables["PATH"];

            // Passes the XML input, the DLL output after -o, the source folder and the build path,
            // each quoted so paths with spaces survive.
            slc.StartInfo.Arguments = "\"" + xmlPath + "\"" + " -o " + "\"" + dllpath + "\"" + " -srcdir " + "\"" + _env.Init.tmpLocalPath + "\"" + " -bp " + "\"" + buildPath + "\"" + " -guessbuild -compileFlags -O0 -cp \"\"";
            slc.StartInfo.FileName = Path.Combine(buildPath, "slcompiler.exe");
            slc.StartInfo.RedirectStandardInput = true;
            slc.StartInfo.RedirectStandardOutput = true;
            slc.StartInfo.RedirectStandardError = true;
            slc.StartInfo.CreateNoWindow = true;
            slc.Start();
            // Reading both redirected streams asynchronously keeps their pipes drained, so the
            // compiler cannot stall on a full buffer while WaitForExit waits.
            slc.BeginOutputReadLine();
            slc.BeginErrorReadLine();

            slc.WaitForExit();

            // This changes the working directory of the whole process, not just this page.
            Directory.SetCurrentDirectory(_env.Init.installationPath);

            if (!coreLoaded)
            {
                coreLoaded =
                    sumoCore.LoadCore(Path.Combine(_env.Init.installationPath, "sumocore.dll"));
            }
            // Combines the current year, month and day with fixed weights; the result goes to
            // CGUIValidation before the licence call and InitModel.
            int n =
              DateTime.Now.Year * 302
              +
              DateTime.Now.Month * 1307
              +
              DateTime.Now.Day * 52712;
            sumoCore.CGUIValidation(n);
            _ = sumoCore.CSumo_License_Is_Valid(_env.Settings.LicensePath);

            // Any result other than OK shows the version error and sends the tool back to the Init
            // state.
            var ret = sumoCore.InitModel(dllpath, true);
            if (ret != InitModelReturnVal.OK)
            {
                MessageBox.Show(Language.Entry("ERROR_VERSION"), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                _env.Tool.State = _env.Init;
                return;
            }


            Dictionary<string, Variable> variables = sumoCore.Variables;

            outputVariables = new List<string>();
            calculatedVariables = new List<string>();

            // Lists every variable name the engine reports and overwrites the file from any
            // earlier run.
            using (StreamWriter variablesInTheModel = new StreamWriter(Path.Combine(_env.Init.tmpLocalPath, "allVariables.txt")))
            {
                foreach (KeyValuePair<string, Variable> entry in variables)
                {
                    variablesInTheModel.WriteLine(entry.Key);
                }
            }

            foreach (KeyValuePair<string, Variable> entry in variables)
            {
                // Names under processUnit that start with "el" or "balance", or with "v" or "r"
                // followed by a digit, are outputs. Other processUnit names are calculated unless
                // they start with the model's "_tmp" prefix; for "plant.xlsm", names starting with
                // "Sumo__Plant__processUnit__plant_tmp" are skipped. Names outside processUnit go
                // into neither list.
                if (entry.Key.StartsWith("Sumo__Plant__processUnit__el") || Regex.IsMatch(entry.Key, @"^Sumo__Plant__processUnit__v[0-9]") || entry.Key.StartsWith("Sumo__Plant__processUnit__balance") || Regex.IsMatch(entry.Key, @"^Sumo__Plant__processUnit__r[0-9]"))
                {
                    outputVariables.Add(entry.Key);
                }
                else if (entry.Key.StartsWith("Sumo__Plant__processUnit__") && !entry.Key.StartsWith("Sumo__Plant__processUnit__" + _env.Init.modelName.Replace(".xlsm", "_tmp")))
                {
                    calculatedVariables.Add(entry.Key);
                }
            }

            // The model is started before any values are read.
            sumoCore.CSumo_Command_Send("start");

            DataFromSumo = new List<(string, double)>();
            foreach (var output in outputVariables)
            {
                // Invariant-culture parsing accepts "1.5" under any locale; a value that does not
                // parse throws, and nothing here catches it.
                var currentValue = double.Parse((sumoCore.CSumo_Var_Get(output)), CultureInfo.InvariantCulture);
                DataFromSumo.Add((output, currentValue));
            }

            CalculatedVariablesFromSumo = new List<(string, double)>();
            foreach (var calculate in calculatedVariables)
            {
                var currentValue = double.Parse((sumoCore.CSumo_Var_Get(calculate)), CultureInfo.InvariantCulture);
                CalculatedVariablesFromSumo.Add((calculate, currentValue));
            }

            using (StreamWriter outputVariablesFile =
                          new StreamWriter(Path.Combine(_env.Init.tmpLocalPath, "outputVariables.txt")))
            {
                foreach (var output in outputVariables)
                {
                    outputVariablesFile.WriteLine(output);
                }
            }

            using (StreamWriter calculatedVariablesFile =
                          new StreamWriter(Path.Combine(_env.Init.tmpLocalPath, "calculatedVariables.txt")))
            {
                foreach (var calculate in calculatedVariables)
                {
                    calculatedVariablesFile.WriteLine(calculate);
                }
            }

            using (StreamWriter outputVariablesValuesFile =
                        new StreamWriter(Path.Combine(_env.Init.tmpLocalPath, "outputVariablesValues.txt")))
            {
                foreach (var output in DataFromSumo)
                {
                    // Values are formatted with the current culture, so the decimal separator may
                    // differ from the one used when parsing.
                    outputVariablesValuesFile.WriteLine(string.Format("{0} : {1}", output.Item1, output.Item2));
                }
            }

            using (StreamWriter calculatedVariablesValuesFile =
                          new StreamWriter(Path.Combine(_env.Init.tmpLocalPath, "calculatedVariablesValues.txt")))
            {
                foreach (var calculate in CalculatedVariablesFromSumo)
                {
                    calculatedVariablesValuesFile.WriteLine(string.Format("{0} : {1}", calculate.Item1, calculate.Item2));
                }
            }

            // Waiting for the core to finish after the unload lets it complete before the tool
            // moves on.
            sumoCore.CSumo_Model_Unload();

            sumoCore.CSumo_WaitForFinished();

            messageProgress = Language.Entry("MSG_PROGRESS_GENERATE_TABLE");
            _env.Tool.Refresh();

            // Moves to the Table state once every file has been written.
            _env.Tool.State = _env.Table;
        }
  }
}
