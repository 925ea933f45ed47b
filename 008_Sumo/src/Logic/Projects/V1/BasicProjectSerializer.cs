/*
 * Saves and loads a project through its data folder and an archive. Save collects the names of
 * files to archive in includedFiles and writes storages, plant parameters, plant XML, an optional
 * JSON export and process code attachments into the data folder. WriteProject then writes the
 * project file as hand-built XML, and the packager archives the folder; when the save is not on
 * the same thread, the outcome arrives later through SaveFinished. Load runs ReadProject, which
 * parses that XML and rebuilds the plant. It then applies the version check, unit system, notes,
 * layouts, model options and charts, and loads the simulate settings last. WriteProject and
 * ReadProject must agree on every element and attribute name.
 */
using System;
using System.IO;
using System.Xml;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using Sumo.Support;
using Sumo.Engine;
using Sumo.Plugins;
using Sumo.GUI.Charts;
using Sumo.GUI.Charts.Tables;
using AlriBex.Support;
using SumoGUITools;
using Sumo.GUI.Charts.Timecharts;
using Sumo.GUI.Charts.Piecharts;
using Sumo.GUI.Charts.Barcharts;
using Sumo.GUI.Charts.SankeyCharts;
using Sumo.Support.DataManipulation;
using Sumo.Support.EventArguments;
using Sumo.Support.Conversion;
using Sumo.Support.Undomanager;
using Sumo.Logic.SystemCodes;

namespace Sumo.Logic.Projects.V1
{
    /// <summary>
    /// Serializer for a project.
    /// </summary>
    internal class BasicProjectSerializer
    {
        #region data

        /// <summary>
        /// Packager
        /// </summary>
        protected BasicProjectPackager _packager;

        /// <summary>
        /// Raised with the packager's result each time its CreateArchiveFinished fires while
        /// _packager_CreateArchiveFinished is registered. Save registers it only for saves that are
        /// not on the same thread.
        /// </summary>
        public Event<SaveEventArgs> SaveFinished = new Event<SaveEventArgs>(false);

        #endregion data

        /// <summary>
        /// Construct a new instance of the class BasicProjectSerializer.
        /// </summary>
        public BasicProjectSerializer(BasicProjectPackager packager)
        {
            _packager = packager;
        }

        /// <summary>
        /// Local function to save custom process code.
        /// </summary>
        /// <param name="customFile">Custom file to be copied.</param>
        /// <param name="targetDirectory">Target's root directory.</param>
        private void SaveCustomProcessCode(string customFile, string targetDirectory)
        {
            // Uses the first active process code folder whose full path plus a trailing separator
            // is a prefix of customFile, and keeps the remainder as the relative path. For
            // example, root "C:\codes\" and file "C:\codes\sub\a.txt" give "sub\a.txt", which is
            // copied to targetDirectory\sub\a.txt. The prefix test is case-sensitive.
            string relative = "";

            // Determine relative location
            foreach (ProcessCodeInfo activeProcessCode in GSE.Settings.ProcessCodes)
            {
                if (activeProcessCode.Active)
                {
                    DirectoryInfo dirInfo = new DirectoryInfo(activeProcessCode.Path);
                    string root = dirInfo.FullName + System.IO.Path.DirectorySeparatorChar;
                    if (customFile.StartsWith(root))
                    {
                        relative = customFile.Substring(root.Length);
                        break;
                    }
                }
            }

            // With no matching folder, relative stays empty and an IOException is thrown, which
            // also stops Save before the project file is written.
            if (string.IsNullOrEmpty(relative))
            {
                throw new IOException(string.Format("'{0}' is not part of the process code", customFile));
            }
            // Determine target location for file
            string target = System.IO.Path.Combine(targetDirectory, relative);
            // The target's folder is created first so copies into nested subfolders succeed; an
            // existing target file is overwritten.
            SumoFileHandler.CreateLocalDirectory(System.IO.Path.GetDirectoryName(target), false);
            SumoFileHandler.Copy(customFile, target, true);
        }

        /// <summary>
        /// Local function to determine if a directory is a subdirectory to another.
        /// </summary>
        /// <param name="main">Main directory.</param>
        /// <param name="sub">Sub directory which we wish to test to see if exists under the Main directory.</param>
        /// <returns>True if sub is found under main</returns>
        /// <remarks>Not done with GetDirectories and Search option due to prior problems with empty directories dissapearing.</remarks>
        private bool IsDirectoryInDirectory(DirectoryInfo main, DirectoryInfo sub)
        {
            // Compares full paths case-insensitively, then recurses up sub's parents until one
            // equals main or the root is passed. For example, main C:\a and sub C:\a\b\c test c,
            // then b, then a, which matches. A path equal to main counts as inside it.
            if (main.FullName.ToLowerInvariant() == sub.FullName.ToLowerInvariant())
            {
                return true;
            }

            if (sub.Parent == null)
            {
                return false;
            }

            return IsDirectoryInDirectory(main, sub.Parent);
        }

        /// <summary>
        /// Save in Project.
        /// </summary>
        /// <param name="project"></param>
        /// <param name="savetype"></param>
        /// <param name="onSameThread"></param>
        /// <param name="autosave"></param>
        /// <param name="customFiles"></param>
        /// <param name="includedFiles"></param>
        /// <returns></returns>
        public virtual bool Save(BasicProject project, SaveType savetype, bool onSameThread, bool autosave, List<string> customFiles, HashSet<string> includedFiles)
        {
            // includedFiles names the entries the packager archives from the data folder. These
            // fixed names are added without checking that each file exists, and the HashSet keeps
            // later repeats out.
            includedFiles.Add("sumoproject.proj");
            includedFiles.Add("sumoproject.plant");
            includedFiles.Add("parameters.txt");
            includedFiles.Add("notes.txt");
            includedFiles.Add("notes.rtf"); 
            includedFiles.Add("plant.png");
            includedFiles.Add("plantwide.xlsx");
            includedFiles.Add("plantwide.epc");

            // A folder name; the storages command below writes into it.
            includedFiles.Add("storages");

            includedFiles.Add("userscript.txt");                 
            includedFiles.Add("plant.ovl");            

            // Email saves leave these two files out of the archive.
            if (savetype != SaveType.Email)
            {
                includedFiles.Add("variables.var");
                includedFiles.Add("sumoproject.dll");
            }

            //Save storages first
            if (GSE.Engine.IsModelLoaded)
            {
                // The storages are written into the data folder that is archived (the autosave
                // folder for an autosave) before anything else, and only while a model is loaded.
                GSE.Engine.Core.CSumo_Command_Send_Blocking("savestorages \"" + (autosave ? project.AutoSaveProjectDataPath : project.ProjectDataPath) + @"/storages""");
            }

            // Stays empty when there is no plant, and is written as the IntegrityCheck attribute.
            string seccode = "";

            if (project.Plant != null)
            {
                // Data files go into the autosave data folder for an autosave and into the project
                // data folder otherwise, matching the folder CreateArchive packs below.
                project.Plant.ExportPlantParameters(project.GetParametersExportFilePath(), autosave ? project.AutoSaveProjectDataPath : project.ProjectDataPath);
                seccode = project.Plant.SavePlantXML(project.GetPlantFilePath(), autosave ? project.AutoSaveProjectDataPath : project.ProjectDataPath, includedFiles);
            }

            // The JSON export needs the DTT license flag, a loaded model and a non-email save;
            // only then is exported.json listed for archiving.
            if (GSE.License.DTT && savetype != SaveType.Email && GSE.Engine.IsModelLoaded)
            {
                PluginList.JSONExporter.ExportJSON(Path.Combine(autosave ? project.AutoSaveProjectDataPath : project.ProjectDataPath, "exported.json"));

                includedFiles.Add("exported.json");
            }

            //Additional info - Empty process code - Delete before adding new files
            string realcustom = Path.Combine(autosave ? project.AutoSaveProjectDataPath : project.ProjectDataPath, "Attachments", "Process Code");
            // The old Process Code attachment folder is removed before copying, so files from an
            // earlier save that are not in customFiles don't end up in the archive. With
            // customFiles null, the folder stays deleted.
            if (Directory.Exists(realcustom))
            {
                SumoFileHandler.DeleteDirectory(realcustom, true);
            }
            //Additional info - Process Code
            if (customFiles != null)
            {
                SaveCustomFiles(realcustom, customFiles);
            }

            // Must run before CreateArchive: it writes the project file and adds the files its
            // FileBuilder reports to includedFiles.
            WriteProject(project, project.GetSumoProjectFilePath(), seccode, includedFiles);

            if (!onSameThread)
            {
                // Registered before the archive is started so its finish event reaches the
                // handler, which unregisters itself once no retry follows.
                _packager.CreateArchiveFinished.RegisterPermanent(_packager_CreateArchiveFinished);
            }

            if (autosave)
            {
                // An autosave packs the autosave data folder into AutoSaveFilePath; a normal save
                // packs the project data folder into SumoFilePath.
                _packager.CreateArchive(project.AutoSaveProjectDataPath, project.AutoSaveFilePath, savetype, includedFiles, onSameThread);
            }
            else
            {
                _packager.CreateArchive(project.ProjectDataPath, project.SumoFilePath, savetype, includedFiles, onSameThread);
            }

            // An asynchronous save returns true here and reports its real outcome through
            // SaveFinished. A save on the same thread returns whether the packager reached
            // Succeeded.
            return !onSameThread || _packager.PackageStatus == PackageStatus.Succeeded;
        }

        private void SaveCustomFiles(string rootCustom, List<string> customFiles)
        {
            // Files are copied in list order. The first one outside every active process code
            // folder throws and leaves the earlier copies in place.
            if (customFiles.Count > 0)
            {
                foreach (string file in customFiles)
                {
                    SaveCustomProcessCode(file, rootCustom);
                }
            }
        }

        void _packager_CreateArchiveFinished(object sender, SaveEventArgs e)
        {
            // Forwards every packager result to SaveFinished, then unregisters only once the save
            // succeeded or no retry will follow, so the result of a retried archive is still
            // delivered.
            GSE.Logger.LogDebug("SAVE", string.Format("_packager_CreateArchiveFinished: {0} {1}", e.Succeed, e.Retry));
            SaveFinished.Invoke(this, e);
            if (e.Succeed || !e.Retry)
            {
                _packager.CreateArchiveFinished.Unregister(_packager_CreateArchiveFinished);
            }
        }

        /// <summary>
        /// Load in Project.
        /// </summary>
        /// <param name="project"></param>
        public virtual bool Load(BasicProject project)
        {
            // ReadProject returns true or throws, so Load never returns false; load failures reach
            // the caller as exceptions after being logged.
            bool succeed = ReadProject(project);

            return succeed;
        }

        /// <summary>
        /// Write project to file.
        /// </summary>
        /// <param name="project"></param>
        /// <param name="fileName"></param>
        /// <param name="seccode"></param>
        /// <param name="includedFiles"></param>
        protected virtual void WriteProject(BasicProject project, string fileName, string seccode, HashSet<string> includedFiles)
        {
            // The writer is opened before the FileBuilder so that any failure to open is reported
            // as an IOException naming the file.
            StreamWriter fsh = null;
            try
            {
                fsh = new StreamWriter(fileName);
            }
            catch (Exception )
            {
                throw new IOException(string.Format("Unable to write file '{0}'.", fileName));
            }
            BasicResultsData results = project.Results;
            using (FileBuilder fb = new FileBuilder(fsh))
            {
                // ReadProject reads these root attributes back from the first child node.
                // NeedsRebuild becomes IsPlantModified (true when no model was loaded at save
                // time), and SumoVersion is checked with OnlyBuildNumberDiff.
                fb.Append("<SumoProject");
                ProjectXmlHelper.AddXmlParam(fb, "Version", project.Version);
                ProjectXmlHelper.AddXmlParam(fb, "NeedsRebuild", (!GSE.Engine.IsModelLoaded).ToString());
                ProjectXmlHelper.AddXmlParam(fb, "UnitSystem", UnitConverter.MasterInstance.CurrentUnitSystem);
                ProjectXmlHelper.AddXmlParam(fb, "ShowPipeNames", SumoSettings.WorkingTableSettings.ShowPipeNames.ToString());
                ProjectXmlHelper.AddXmlParam(fb, "ShowUnitNames", SumoSettings.WorkingTableSettings.ShowProcUnitNames.ToString());
                ProjectXmlHelper.AddXmlParam(fb, "SumoVersion", "26.1.1");
                ProjectXmlHelper.AddXmlParam(fb, "PlantwideMD5", project.PlantwideMD5);
                ProjectXmlHelper.AddXmlParam(fb, "LabelVisible", SumoSettings.WorkingTableSettings.UnitLabelVisible.ToString());

                ProjectXmlHelper.AddXmlParam(fb, "IntegrityCheck", seccode);
                // A comma-joined list, which ReadProject splits on commas back into
                // SystemCodeMD5Check.
                ProjectXmlHelper.AddXmlParam(fb, "md5check", string.Join(",", project.SystemCodeMD5Check));
                fb.Append(">\n");

                ProjectXmlHelper.StartXmlTag("  ", fb, "SimRunMetas");
                fb.Append(">\n");
                foreach (SimRunMeta srm in GSE.Simulate.Runs)
                {
                    ProjectXmlHelper.StartXmlTag(fb, "runmeta");
                    ProjectXmlHelper.AddXmlParam(fb, "id", srm.ID.ToString());
                    // Newlines in the run name become '|', and LoadCharts splits on '|' to rebuild
                    // the name list; for example, "Run 1\nWinter" is saved as "Run 1|Winter" and
                    // read back as two names.
                    ProjectXmlHelper.AddXmlParam(fb, "name", srm.VerticalName.Replace('\n', '|'));
                    // The highlight attributes are written only for runs with a highlighted
                    // variable; LoadCharts falls back to 0 and 100 when hmin and hmax are missing.
                    if (srm.HighlightedVariable != null)
                    {
                        ProjectXmlHelper.AddXmlParam(fb, "highlight", srm.HighlightedVariable.FullName);
                        ProjectXmlHelper.AddXmlParam(fb, "hmin", SumoConverter.ToString(srm.HighlightedMin));
                        ProjectXmlHelper.AddXmlParam(fb, "hmax", SumoConverter.ToString(srm.HighlightedMax));
                    }
                    fb.Append("/>\n");
                }
                ProjectXmlHelper.CloseXmlTag(fb, "SimRunMetas");
               
                //results
                fb.Append("<ResultsData>");
                // Each output tab writes its own element, and LoadCharts rebuilds only tabs whose
                // element name matches one of its switch cases.
                foreach (OutputTab outputTab in results.Outputs)
                {
                    outputTab.ObjectXML(fb, "");
                }
                fb.Append("</ResultsData>\n");

                //layout
                fb.Append("<Layout>\n");


                // Each form writes its own Layout section. ReadProject looks up DrawingBoard,
                // ModelSetup, PlantWide, InputSetup, OutputSetup, basicdrawingboard and Simulate
                // under Layout and skips any that are missing.
                GSE.PlantSetup.ObjectXML(fb, "");
                GSE.ModelSetup.ObjectXML(fb, "");
                GSE.PlantWide.ObjectXML(fb, "");

				GSE.InputSetup.ObjectXML(fb,"");
				GSE.OutputSetup.ObjectXML(fb, "");
				GSE.Simulate.ObjectXML(fb,"");

				GSE.DrawingBoard.ObjectXML(fb, "");

                // Notes and the user script go to separate files rather than into this XML; both
                // names are among the fixed entries Save adds to includedFiles.
                GSE.PlantSetup.SaveNote(project, "notes.rtf", true);
                GSE.ScriptForm.SaveNote(project, "userscript.txt", false);

                fb.Append("<Splitters");
                // Both splitter attributes are read back without defaults, so each must be present
                // whenever Splitters exists.
                ProjectXmlHelper.AddXmlParam(fb, "HorizontalPerc", SumoConverter.ToString(project.HorizontalSplitterPercentagle));
                ProjectXmlHelper.AddXmlParam(fb, "VerticalPerc", SumoConverter.ToString(project.VerticalSplitterPercentagle));
                fb.Append("/>\n");

                fb.Append("</Layout>\n");

                //model options
                foreach (ModelOptionTable modelopt in GSE.SystemCode.ModelOptions.List)
                {
                    fb.Append("<ModelOptions ");
                    ProjectXmlHelper.AddXmlParam(fb, "name", modelopt.Name);
                    // A model option with nothing selected is written as the text "null", which
                    // ReadProject skips.
                    ProjectXmlHelper.AddXmlParam(fb, "value", modelopt.Selected == null ? "null" : modelopt.Selected.Symbol);
                    fb.Append("/>\n");
                }

                fb.Append("</SumoProject>\n");
                // The stream is closed before the files reported by the FileBuilder are added to
                // includedFiles for the archive.
                fsh.Close();

                foreach (var f in fb.Files)
                {
                    includedFiles.Add(f);
                }
            }
        }

        private static bool OnlyBuildNumberDiff(string a, string b)
        {
            // When both strings match VersionRegex, only the first capture group is compared, so
            // versions that differ just outside it count as equal; if either fails to match, the
            // strings must be identical.
            Match am = Constants.Versioning.VersionRegex.Match(a);
            Match bm = Constants.Versioning.VersionRegex.Match(b);

            if (am.Success && bm.Success)
            {
                return am.Groups[1].Value == bm.Groups[1].Value;
            }

            return a == b;
        }

        /// <summary>
        /// Read project from file based on the info given.
        /// </summary>
        /// <param name="project"></param>
        /// <returns></returns>
        protected virtual bool ReadProject(BasicProject project)
        {
            try
            {
                // The whole project file is parsed at once. Below, xml.ChildNodes[0] is taken as
                // the SumoProject root, which holds because WriteProject writes no declaration or
                // other node before it.
                StreamReader sr = new StreamReader(project.GetSumoProjectFilePath());
                string fileContents = sr.ReadToEnd();
                sr.Close();
                XmlDocument xml = new XmlDocument();
                xml.LoadXml(fileContents);

                // One saved flag sets both unit and pipe label visibility, although it is saved
                // from UnitLabelVisible only.
                SumoSettings.WorkingTableSettings.UnitLabelVisible =
                SumoSettings.WorkingTableSettings.PipeLabelVisible = ProjectXmlHelper.ReadParamBool(xml.ChildNodes[0], "LabelVisible", true);

                // The plant becomes the shared working table, which NewDocument resets before the
                // plant XML and data folder are loaded into it.
                project.Plant = GSE.WorkingTable;

                project.Ev_LoadingEvent("Loading Plant", Constants.Loading.LoadingPlant);

                project.Plant.NewDocument(project);
                project.Plant.LoadPlantXML(project.GetPlantFilePath(), project.ProjectDataPath);

                project.Ev_LoadingEvent("Loading Layouts", Constants.Loading.LoadingLayout);

                project.IsPlantModified = ProjectXmlHelper.ReadParamBool(xml.ChildNodes[0], "NeedsRebuild", true);
                SumoSettings.WorkingTableSettings.ShowPipeNames = ProjectXmlHelper.ReadParamBool(xml.ChildNodes[0], "ShowPipeNames", false);
                SumoSettings.WorkingTableSettings.ShowProcUnitNames = ProjectXmlHelper.ReadParamBool(xml.ChildNodes[0], "ShowUnitNames", false);

                var sumoVersion = ProjectXmlHelper.ReadParamString(xml.ChildNodes[0], "SumoVersion", "");
                project.PlantwideMD5 = ProjectXmlHelper.ReadParamString(xml.ChildNodes[0], "PlantwideMD5", "");

                // A version outside what OnlyBuildNumberDiff accepts adds a project issue: one
                // kind for a missing version and another naming the saved version. No issue is
                // added when the saved version equals GSE.CommandLineArguments.NoChange.
                if (!OnlyBuildNumberDiff(sumoVersion, "26.1.1"))
                {
                    if (String.IsNullOrEmpty(sumoVersion))
                    {
                        project.ErrorManager.AddError(BasicErrorTypes.Main,
                            LanguageSupport.Instance().Translate("@PROJECTISSUES_SUMOVERSION_NONE"),
                            LanguageSupport.Instance().Translate("@PROJECTISSUES_SUMOVERSION_SUGGESTION"), 100);
                    }
                    else if (sumoVersion != GSE.CommandLineArguments.NoChange)
                    {
                        project.ErrorManager.AddError(BasicErrorTypes.Main,
                            LanguageSupport.Instance().Translate("@PROJECTISSUES_SUMOVERSION_OTHER", sumoVersion),
                            LanguageSupport.Instance().Translate("@PROJECTISSUES_SUMOVERSION_SUGGESTION"), 100);
                    }
                }

                string usystem = ProjectXmlHelper.ReadParamString(xml.ChildNodes[0], "UnitSystem", string.Empty);
                // An unknown or missing unit system leaves the current one unchanged.
                if (UnitConverter.MasterInstance.UnitSystems.Contains(usystem))
                {
                    UnitConverter.MasterInstance.CurrentUnitSystem = usystem;
                }

                // Get the MD5 codes for the systemcodes to check for changed system codes
                foreach (string p in ProjectXmlHelper.ReadParamString(xml.ChildNodes[0], "md5check", "").Split(",".ToCharArray()))
                {
                    // Entries are appended to whatever the project's list already holds; a missing
                    // attribute splits into one empty entry.
                    project.SystemCodeMD5Check.Add(p);
                }

                //read note
                string localeaddon = LanguageSupport.Instance().Translate("@CULTUREINFO");
                // Tries notes-<culture>.rtf, then notes.rtf, then plain notes.txt, stopping at the
                // first one the plant setup loads; the note form then loads that same file.
                if (GSE.PlantSetup.LoadNote(project, "notes-" + localeaddon + ".rtf", true))
                {
                    GSE.NoteForm.LoadNote(project, "notes-" + localeaddon + ".rtf", true);
                }
                else if (GSE.PlantSetup.LoadNote(project, "notes.rtf", true))
                {
                    GSE.NoteForm.LoadNote(project, "notes.rtf", true);
                }
                else if (GSE.PlantSetup.LoadNote(project, "notes.txt", false))
                {
                    GSE.NoteForm.LoadNote(project, "notes.txt", false);
                }

                GSE.ScriptForm.LoadNote(project, "userscript.txt", false);

                //layout
                XmlNode drawingBoardNode = xml.SelectSingleNode("SumoProject/Layout/DrawingBoard");
                if (drawingBoardNode != null)
                {
                    // The DrawingBoard section is applied to PlantSetup, always through Invoke,
                    // while PlantWide below checks InvokeRequired first.
                    GSE.PlantSetup.Invoke((MethodInvoker)delegate
                    {
                        GSE.PlantSetup.FromXML(drawingBoardNode);
                    });
                }

                XmlNode modelSetupNode = xml.SelectSingleNode("SumoProject/Layout/ModelSetup");
                if (modelSetupNode != null)
                {
                    GSE.ModelSetup.FromXML(modelSetupNode);
                }

                XmlNode plantWideNode = xml.SelectSingleNode("SumoProject/Layout/PlantWide");
                if (plantWideNode != null)
                {
                    if (GSE.PlantWide.InvokeRequired)
                    {
                        GSE.PlantWide.Invoke((MethodInvoker)delegate
                        {
                            GSE.PlantWide.FromXML(plantWideNode);
                        });
                    }
                    else
                    {
                        GSE.PlantWide.FromXML(plantWideNode);
                    }
                }
                
                project.Plant.LoadDelayedData();

                //layout
                XmlNode inputSetupNode = xml.SelectSingleNode("SumoProject/Layout/InputSetup");
                if (inputSetupNode != null)
                {
                    GSE.InputSetup.FromXML(inputSetupNode);
                }

                XmlNode outputSetupNode = xml.SelectSingleNode("SumoProject/Layout/OutputSetup");
                if (outputSetupNode != null)
                {
                    GSE.OutputSetup.FromXML(outputSetupNode);
                }

                XmlNode basicDBNode = xml.SelectSingleNode("SumoProject/Layout/basicdrawingboard");
                if (basicDBNode != null)
                {
                    GSE.DrawingBoard.FromXML(basicDBNode);
                }

                XmlNode paneNode = xml.SelectSingleNode("SumoProject/Layout/Splitters");
                if (paneNode != null)
                {
                    // Both attributes must be present; a missing one throws, and the outer catch
                    // logs and rethrows it, aborting the load.
                    project.HorizontalSplitterPercentagle = (float)SumoConverter.ToDouble(paneNode.Attributes["HorizontalPerc"].Value);
                    project.VerticalSplitterPercentagle = (float)SumoConverter.ToDouble(paneNode.Attributes["VerticalPerc"].Value);
                }

                //Get altered model settings
                project.Ev_LoadingEvent("Loading Model Options", Constants.Loading.LoadingModelOptions);
                XmlNodeList modelNodes = xml.SelectNodes("SumoProject/ModelOptions");
                foreach (XmlNode node in modelNodes)
                {
                    // Options saved as "null" keep the current selection.
                    if (node.Attributes["value"].Value != null && node.Attributes["value"].Value != "null")
                    {
                        string modeloptiontablename = ProjectXmlHelper.ReadParamString(node, "name", "(null)"); //Get the name of the modeloptiontable
                        try
                        {
                            string tableValue = node.Attributes["value"].Value;
                            // The values PreOther and NoneSPrep are mapped to NoPrecipitation
                            // before lookup.
                            if (tableValue == "PreOther" || tableValue == "NoneSPrep") { tableValue = "NoPrecipitation"; }

                            // Name and value are mapped through PUConverter against the current
                            // table keys and then applied through the undo manager. An unknown
                            // name or value throws and is reported below instead of aborting the
                            // load.
                            modeloptiontablename = PluginList.PUConverter.GetAttribute(modeloptiontablename, GSE.SystemCode.ModelOptions.Tables.Keys).ToSymbol;
                            tableValue = PluginList.PUConverter.GetAttribute(tableValue, GSE.SystemCode.ModelOptions.Tables[modeloptiontablename].Table.Keys).ToSymbol;

                            UndoManager.Instance.Execute(new Sumo.Logic.SystemCodes.Commands.ChangeModelOptionCommand(project, GSE.SystemCode.ModelOptions.Tables[modeloptiontablename], GSE.SystemCode.ModelOptions.Tables[modeloptiontablename].Table[tableValue]));
                        }
                        catch (Exception)
                        {
                            // Chemical P removal gets a Fix entry with a fixed message; any other
                            // failing option gets a translated Error entry.
                            if (modeloptiontablename == "Chemical P removal")
                            {
                                project.ErrorManager.AddError(BasicErrorTypes.Fix,
                                    "chemical P removal is automatic from Sumo19 if iron or aluminium is dosed",
                                    "-", 110);
                            }
                            else
                            {
                                project.ErrorManager.AddError(BasicErrorTypes.Error,
                                    LanguageSupport.Instance().Translate("@PROJECTISSUES_PARAMETERTABLE_MODELOPTIONPROBLEM", modeloptiontablename),
                                    LanguageSupport.Instance().Translate("@PROJECTISSUES_PARAMETERTABLE_MODELOPTIONPROBLEM_SUGGESTION"), 110);
                            }
                        }
                    }
                }

                project.Ev_LoadingEvent("Loading Charts", Constants.Loading.LoadingCharts);
                // LoadCharts is marshalled onto the output setup's thread when called from another
                // thread.
                if (GSE.OutputSetup.InvokeRequired)
                {
                    GSE.OutputSetup.Invoke((MethodInvoker)delegate
                    {
                        LoadCharts(xml, project);
                    });
                }
                else
                {
                    LoadCharts(xml, project);
                }

                //load simulate setup last since the loading of charts will change the Stop time of the simulate
                XmlNode simulateNode = xml.SelectSingleNode("SumoProject/Layout/Simulate");
                if (simulateNode != null)
                {
                    GSE.Simulate.FromXML(simulateNode);
                }

                return true;
            }
            catch (Exception ex)
            {
                // Every failure is logged and rethrown with its stack trace kept, so ReadProject
                // never returns false.
                GSE.Logger.LogException(ex);
                throw;
            }
        }

        public void LoadCharts(XmlDocument xml, BasicProject project)
        {
            //load mappings
            foreach (XmlNode n0 in xml.SelectNodes("SumoProject/SimRunMetas"))
            {
                // Each runmeta becomes a new SimRunMeta that is appended to GSE.Simulate.Runs and
                // made CurrentMeta, so the last run read ends up current; Runs is not cleared
                // here.
                foreach (XmlNode n in n0.ChildNodes)
                {
                    if (n.Name == "runmeta")
                    {
                        List<string> names = new List<string>();
                        names.AddRange(ProjectXmlHelper.ReadParamString(n, "name", "unknown").Split('|'));
                        SimRunMeta meta = new SimRunMeta(names, 0, null, 0, 0);
                        string varname = ProjectXmlHelper.ReadParamString(n, "highlight", "");
                        if (!String.IsNullOrEmpty(varname))
                        {
                            // The highlighted variable is recreated by name with type S, and hmax
                            // and hmin default to 100 and 0.
                            VariableItem variable = VariableItem.Create(GSE.Engine, GSE.WorkingTable, varname, (int)VariableTypes.S, null);
                            meta.HighlightedVariable = variable;
                            meta.HighlightedMax = ProjectXmlHelper.ReadParamDouble(n, "hmax", 100);
                            meta.HighlightedMin = ProjectXmlHelper.ReadParamDouble(n, "hmin", 0);
                        }
                        // The saved id is restored through UpdateID, or 0 when the attribute is
                        // missing.
                        meta.UpdateID(ProjectXmlHelper.ReadParamInt(n, "id", 0));
                        GSE.Simulate.Runs.Add(meta);
                        GSE.Engine.CurrentMeta = meta;
                    }
                }
            }

            //load results
            foreach (XmlNode rv in xml.SelectNodes("SumoProject/ResultsData"))
            {
                foreach (XmlNode n in rv.ChildNodes)
                {
                    // Unknown element names are ignored; each known one creates its tab, fills it
                    // from XML and adds it to the project results.
                    switch (n.Name)
                    {
                        case "tabletab":
                            TableTab tabletab = new TableTab();
                            tabletab.FromXML(n);
                            project.Results.Outputs.Add(tabletab);
                            break;
                        case "timecharttab":
                            TimeChartTab timecharttab = new TimeChartTab(10);
                            timecharttab.FromXML(n);
                            // Time and XY charts are rescaled with "dynamic" to the current stop
                            // time only when it is positive; ReadProject loads the Simulate
                            // section only after this.
                            if (GSE.Simulate.StopTime > 0)
                            {
                                timecharttab.Scale(GSE.Simulate.StopTime, "dynamic");
                            }
                            project.Results.Outputs.Add(timecharttab);
                            break;
                        case "xycharttab":
                            XYChartTab xychartTab = new XYChartTab(10);
                            xychartTab.FromXML(n);
                            if (GSE.Simulate.StopTime > 0)
                            {
                                xychartTab.Scale(GSE.Simulate.StopTime, "dynamic");
                            }
                            project.Results.Outputs.Add(xychartTab);
                            break;

                        case "barcharttab":
                            BarChartTab barcharttab = new BarChartTab();
                            barcharttab.FromXML(n);
                            project.Results.Outputs.Add(barcharttab);
                            break;
                        case "piecharttab":
                            PieChartTab piecharttab = new PieChartTab();
                            piecharttab.FromXML(n);
                            project.Results.Outputs.Add(piecharttab);
                            break;
                        case "sankeytab":
                            SankeyTab sankeycharttab = new SankeyTab();
                            sankeycharttab.FromXML(n);
                            project.Results.Outputs.Add(sankeycharttab);
                            break;
                        case "spatab":
                            SPATab spatab = new SPATab();
                            spatab.FromXML(n);
                            project.Results.Outputs.Add(spatab);
                            break;
                        case "blocksankeytab":
                            BlockSankeyTab blocksankeyTab = new BlockSankeyTab();
                            blocksankeyTab.FromXML(n);
                            project.Results.Outputs.Add(blocksankeyTab);
                            break;
                    }
                }
            }
        }
    }
}
