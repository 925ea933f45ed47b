using System;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Sumo.GUI.Basic.Drawingboards;
using Sumo.GUI.Panels.PlantConfiguration;
using Sumo.GUI.Panels.PlantConfiguration.Commands;
using Sumo.GUI.Panels.PlantWide;
using Sumo.GUI.Panels.WelcomeToSumo;
using Sumo.Logic;
using Sumo.Logic.Plants;
using Sumo.Logic.SystemCodes;
using Sumo.Plugins;
using Sumo.Plugins.Interfaces;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.EventArguments;
using Sumo.Support.Examples;
using Sumo.Support.Logging;
using Sumo.Support.Undomanager;
using SumoGUITools.Support;
using AlriBex.Support;
using System.Collections.Generic;
using System.Drawing;
using System.Diagnostics;
using Sumo.Logic.Projects.V1;
using System.Linq;
using Sumo.GUI.Basic.Panels;
using Sumo.GUI.Panels.ModelConfiguration;
using Sumo.GUI.Panels.Simulation;
using Sumo.GUI.Panels.OutputConfiguration;
using Sumo.GUI.Panels.InputConfiguration;
using DPI = Sumo.Support.DataManipulation.Constants.DPI;
#if _NO_MINIDUMP
#else
using Minidump;
#endif

namespace Sumo.GUI.Main
{
    partial class MainForm : Form
    {

        #region Private-Methods

        #region GUI-Tweaks

        public bool UpdateLicenseDisplay()
        {
            switch (GSE.License.Result)
            {
                case Sumo.Engine.LicenseTypeResult.Close:
                    return false;

                case Sumo.Engine.LicenseTypeResult.Demo:
                {
                    DateTime edate = SumoConverter.FromCoreDate(GSE.Engine.Core.CSumo_License_Get_EndDate());
                    _welcome.SetLicenseInfo("@TR_LICENSE_VALID_DEMO", new string[] { edate.ToShortDateString() });
                    SetSaveEnabled(false);
                    sim.bt_report.Enabled = false;
                    _basicDrawingBoard.DemoMessage = true;
                    break;
                }

                case Sumo.Engine.LicenseTypeResult.Full:
                case Sumo.Engine.LicenseTypeResult.Viewer:
                {
                    _basicDrawingBoard.DemoMessage = false;
                    SetSaveEnabled(true);

                    if (GSE.License.End != DateTime.MinValue)
                    {
                        TimeSpan t = GSE.License.End - System.DateTime.Now;
                        if (t < TimeSpan.FromDays(1))
                            SumoMessageBox.Show(LanguageSupport.Instance().Translate("@TR_LICENSE_ABOUTTOEXPIRE_TONIGHT"), LanguageSupport.Instance().Translate("@TR_LICENSE_WARNING"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                        else if (t < TimeSpan.FromDays(30))
                            SumoMessageBox.Show(LanguageSupport.Instance().Translate("@TR_LICENSE_ABOUTTOEXPIRE", new string[] { t.Days.ToString() }), LanguageSupport.Instance().Translate("@TR_LICENSE_WARNING"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }

                    string s = "@TR_LICENSE_VALID_NORMAL";
                    if (GSE.License.Source == Sumo.Engine.LicenseSource.LS_Network)
                        s = "@TR_LICENSE_VALID_NETWORK";
                    else if (GSE.License.Source == Sumo.Engine.LicenseSource.LS_HardLock)
                        s = "@TR_LICENSE_VALID_HARDLOCK";

                    if (GSE.License.DTT)
                        s += "\n(DTT)";

                    _welcome.SetLicenseInfo(s, new string[] { GSE.License.End.ToShortDateString() });
                    tp_drawingboard.Enabled = tp_modelsetup.Enabled = tp_plantwide.Enabled = GSE.License.Result != Sumo.Engine.LicenseTypeResult.Viewer;
                    FixTabControl();
                    tc.Refresh();

                    SetupAutosave();
                    break;
                }

                default:
                    return false;
            }
            return true;
        }

        bool handleLicense()
        {
            if(!GSE.Engine.Core.CoreLoaded)
            {
                SumoMessageBox.Show("Sumo failed to load the core. This means you won't be able to load or save projects and you won't be able to simulate.\nPlease contact support@vendor.example.");
                _nocompile_forced = true;
                _welcome.SetLicenseInfo("Failed to load Core");
                SetSaveEnabled(false);
                mi_openProject.Enabled = false;
                return true;
            }

            string licensePath = GSE.Settings.LicensePath;
            _welcome.SetLicenseInfo("Checking license...");

            string machineID = GSE.Engine.Core.CSumo_License_Machine_Identification_Code();
            tb_machinecode.Text = machineID;
            if (string.IsNullOrEmpty(licensePath))
                NoLicenseWindow.Show("@TR_LICENSE_NOLICENSE", machineID, false);
            else if (!SumoFileHandler.Exists(licensePath))
                NoLicenseWindow.Show("@TR_LICENSE_NOFILE", machineID, false);
            else
            {
                NoLicenseWindow.CheckLicense(licensePath);
                if (GSE.License.Result == Sumo.Engine.LicenseTypeResult.Close)
                    NoLicenseWindow.Show("@TR_LICENSE_NOTVALID_" + GSE.License.ErrorCode.ToString().ToUpperInvariant(), machineID, false);
            }

            bool checkAgain = true;
            while (checkAgain)
            {
                checkAgain = false;
                if (!UpdateLicenseDisplay()) return false;

                // demo users are told until when the license is valid
                if (GSE.License.Result == Sumo.Engine.LicenseTypeResult.Demo
                    && SumoMessageBox.Show(LanguageSupport.Instance().Translate("@TR_LICENSE_DEMO_POPUP", new string[] { GSE.License.End.ToShortDateString() }), LanguageSupport.Instance().Translate("@ERROR_GUI_TITLE"), MessageBoxButtons.YesNo, MessageBoxIcon.None) == DialogResult.Yes)
                {
                    checkAgain = true;
                    NoLicenseWindow.Show("@TR_LICENSE_NOLICENSE", machineID, false);
                }
            }

            tp_base_Resize(this, EventArgs.Empty);
            return true;
        }

        private void _engine_SimulationFinished(object sender, EventArgs e)
        {
            if (_autosavemissed)
            {
                GSE.Logger.LogInfo("GUI_OPERATION", "Simulation finished, restarting autosave");
                if (GSE.Settings.INI.GetBoolean("AutoSave_On", false))
                    Invoke(new MethodInvoker(() =>
                    {
                        tm_autosave.Stop();
                        tm_autosave.Interval = 1;
                        tm_autosave.Start();
                    }));
            }
        }

        private void tm_autosave_Tick(object sender, EventArgs e)
        {
            if (tm_autosave.Interval <= 1)
                SetupAutosave();

            if (!GSE.Settings.INI.GetBoolean("AutoSave_On", false))
                return;
            if (GSE.License.Result == Sumo.Engine.LicenseTypeResult.Demo)
                return;

            if (!_currentProject.IsProjectModified)
            {
                GSE.Logger.LogInfo("SAVE", "Autosaved skipped because project is saved");
                return;
            }

            if (GSE.Engine.IsRunning || GSE.Simulate.ComplexSimulationRunning)
            {
                GSE.Logger.LogInfo("SAVE", "Autosaved missed because simulation is running");
                _autosavemissed = true;
                return;
            }

            if (SaveState == SaveState.None)
            {
                GSE.Logger.LogDebug("SAVE", "Autosaving");
                try
                {
                    SaveState = SaveState.AutoSave;
                    _currentProject.AutoSaveProjectDataPath = GSE.Settings.CreateNewTempDirectory();
                    _autosavedir = _currentProject.AutoSaveProjectDataPath;
                    _projectFactory.CreateFolderStructure(_currentProject.AutoSaveProjectDataPath);

                    foreach (string fileName in new string[] { "plantwide.xlsx", "plantwide.epc" })
                    {
                        string source = Path.Combine(_currentProject.ProjectDataPath, fileName);
                        if (File.Exists(source))
                            SumoFileHandler.Copy(source, Path.Combine(_autosavedir, fileName), true);
                    }

                    HashSet<string> savedFiles = new HashSet<string>();
                    foreach (ISumoPlugin plugin in PluginList.Plugins)
                        plugin.Save(_currentProject.AutoSaveProjectDataPath, savedFiles);

                    SumoFileHandler.CreateLocalDirectory(GSE.Settings.INI.GetString("AutoSave_Directory", ""), false);
                    AutoSaveInfo info = new AutoSaveInfo(_currentProject.Name);
                    _projectFactory.SaveAs(_currentProject, info.FileName, info.SaveType, false, true, null, savedFiles);
                    _autosaves.AddLast(info);
                    GSE.Logger.LogInfo("SAVE", "Autosave to " + info.FileName);

                    while (_autosaves.Count > GSE.Settings.INI.GetInteger("AutoSave_Count", 0))
                    {
                        _autosaves.First.Value.Delete();
                        _autosaves.RemoveFirst();
                    }
                    _autosavemissed = false;
                }
                catch (Exception ex)
                {
                    SaveState = SaveState.None;
                    if (form_wff != null)
                        form_wff.Quit();
                    SetSaveEnabled(true);
                    GSE.Logger.LogException(ex);
                    SumoMessageBox.Show(LanguageSupport.Instance().Translate("@ERROR_AUTOSAVE_FAILED", new string[] { ex.Message }), LanguageSupport.Instance().Translate("@ERROR_GUI_TITLE"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            else
            {
                GSE.Logger.LogDebug("SAVE", "Autosave skipped because we're saving already");
            }
        }

        #region Initialization

        private void MainForm_OldLoad()
        {
            if (!DesignMode)
            {

                {

                    SplashInfo("Polishing GUI");
                    tc.Base = tp_base;
                    tp_base_Resize(this, EventArgs.Empty);

                    mi_debug.Visible = GSE.CommandLineArguments.DebugMode;
                    mi_language.Visible = false;

                    //Add zoom-bar
                    _zoombar.AutoSize = false;
                    _zoombar.Height = 16;

                    _zoombar.Minimum = -100;
                    _zoombar.Maximum = 100;
                    _zoombar.ValueChanged += _zoombar_ValueChanged;
                    _zoombar.TickFrequency = 100;
                    _zoombar.SmallChange = 10;
                    _zoombar.LargeChange = 50;
                    ss.Items.Add(new ToolStripControlHost(_zoombar));

                    ApplyUserSettings();
                    SetupLanguage();


                    #region Examples
                    SplashInfo("Loading Examples");
                    _examples.LoadExamples(GSE.Settings.InstallPath + "/Examples");

                    foreach (ProcessCodeInfo i in GSE.Settings.ProcessCodes)
                    {
                        string path = System.IO.Path.Combine(i.Path, "Examples");
                        if (i.Active && SumoFileHandler.DirectoryExists(path))
                            _examples.LoadExamples(path);
                    }

                    foreach (Example i in _examples.Examples.Values)
                    {
                        ToolStripMenuItem mi = new ToolStripMenuItem { Text = i.Name };
                        mi.Click += mi_examples_Click;
                    }

                    _welcome.SetExamples(_examples);
                    #endregion Examples

                    _table.GlobalModelChanged.RegisterPermanent(_table_GlobalModelChanged);

                    #region Init ModelOption
                    SplashInfo("Initializing Model Options");
                    GSE.SystemCode.ModelOptions.Init(_currentProject);

                    foreach (ModelOptionTable t in GSE.SystemCode.ModelOptions.List)
                    {
                        if (t.StatusLabel != null)
                            t.StatusLabel.Click += lb_model_Click;
                    }
                    #endregion Init ModelOption

                    #region Global Models
                    SplashInfo("Initializing Global Models");
                    msetup.ClearControl();

                    msetup.Init(_table, GSE.Engine, GSE.SystemCode.ModelOptions);
                    _table.ModelPalette.LoadPalette(GSE.Settings.ProcessCodes);
                    assignDefaultGlobalModel();
                    msetup.CalculateMOPs();
                    #endregion Global Models

                    SplashInfo("Creating Welcome Screen");
                    _welcome.Init(_table);
                    dboard.ConnectBDBToPanel(_basicDrawingBoard);
                    dboard.ClearControl();
                    dboard.Init(_table);

                    sim.ClearControl();
                    sim.Init(_table, GSE.Engine);

                    monitor.ClearControl();
                    monitor.Init(_table, GSE.Engine);

                    plantwide.ClearControl();
                    plantwide.Init(_table);

                    inputsetup.ClearControl();
                    inputsetup.Init();

                    inputconstants.ClearControl();
                    inputconstants.Init(_table, GSE.Engine);

                    foreach (ISumoPlugin i in PluginList.Plugins)
                        i.Init(_currentProject);

                    #region Load System Codes
                    SplashInfo("Loading Process units");
                    _table.UnitPalette.LoadPalette(GSE.Settings.ProcessCodes, (double d) => { form_splash.project_LoadingEvent(this, new ProgressEventArgs("", (int)(d * 100))); });
                    #endregion Load System Codes

                    #region Filling Palette
                    SplashInfo("Filling Palette");
                    _table.NewPlantwide();

                    {
                        List<ICommand> commands = new List<ICommand>();
                        foreach (ProcUnit i in _table.Units.Values) if (i.AutoChosenPU)
                            {
                                Dictionary<string, Attribute<string>> list;
                                ProcUnit option = i.ModelBased.ChoosePrototype(_table, out list);
                                if (option.Shared.CompName != i.Shared.CompName)
                                    commands.Add(new ChangeProcessUnitCommand(_currentProject, i, option, true));
                            }
                        foreach (ICommand i in commands)
                            i.Execute();

                        dboard.FillCategoryViewer(new ProcUnitType[1]);
                        plantwide.FillControllers();

                        UndoManager.Instance.PopUpMessageToUndo.RegisterPermanent(UndoManager_PopUpMessageToUndo);
                        UndoManager.Instance.Executed.RegisterPermanent(UndoManager_Executed);
                        UndoManager.Instance.Undone.RegisterPermanent(UndoManager_Executed);
                        UndoManager.Instance.Redone.RegisterPermanent(UndoManager_Executed);
                        UndoManager.Instance.LicenseInactive.RegisterPermanent(Instance_LicenseInactive);
                        #endregion Filling Palette

                        #region CustomDrawTabs

                        dboard.PanelSelected = true;
                        dboard.MyTabIndex = 0;

                        msetup.PanelSelected = false;
                        msetup.MyTabIndex = 1;

                        plantwide.PanelSelected = false; plantwide.MyTabIndex = 2;

                        inputconstants.PanelSelected = false; inputconstants.MyTabIndex = 3;
                        inputsetup.PanelSelected = false; inputsetup.MyTabIndex = 3;

                        monitor.PanelSelected = false; monitor.MyTabIndex = 4;

                        sim.PanelSelected = false; sim.MyTabIndex = 5;

                        tc.CustomDrawing.RegisterPermanent(inputsetup.tc_CustomDraw);
                        tc.CustomDrawing.RegisterPermanent(sim.tc_CustomDraw);
                        tc.TabPageSelected.RegisterPermanent(tc_TabPageSelected);
                        #endregion CustomDrawTabs

                        #region Settings-Tab
                        SplashInfo("Initializing Unit conversions");
                        mi_unitsystem.DropDownItems.Clear();
                        foreach (string i in GSE.SystemCode.UnitConverter.UnitSystems)
                        {
                            if (i.StartsWith("!"))
                                continue;
                            ToolStripMenuItem mi = new ToolStripMenuItem(i);
                            LanguageSupport.Instance().AddControl(mi, LanguageSupport.MenuItemTextPC, i);
                            mi.Click += unitsystemmenuitem_Click;
                            mi.Tag = i;
                            mi_unitsystem.DropDownItems.Add(mi);
                        }
                        Sumo.Support.Conversion.UnitConverter.MasterInstance.CurrentUnitSystemChanged.RegisterPermanent(UnitConverter_SystemChanged);

                        if (UnitConverter.MasterInstance.UnitSystems.Contains(GSE.Settings.INI.GetString("Default_UnitSystem")))
                            UnitConverter.MasterInstance.CurrentUnitSystem = GSE.Settings.INI.GetString("Default_UnitSystem");
                        #endregion Settings-Tab

                        #region Finish
                        SplashInfo("Last section of GUI initialization");
                        mi_showProcUnitnames.Checked = true;
                        SumoSettings.WorkingTableSettings.ShowProcUnitNames = true;

                        tc.SetPage(tp_drawingboard);
                        tc.SetPage(tp_input);
                        tc.SetPage(tp_inputconstants);
                        tc.SetPage(tp_plantwide);
                        tc.SetPage(tp_modelsetup);
                        tc.SetPage(tp_monitor);
                        tc.SetPage(tp_simulate);

                        _table.Project.HorizontalSplitterPercentagle = 0.2f;
                        _table.Project.VerticalSplitterPercentagle = 0.5f;

                        dboard.PanelSelected = false;
                        msetup.PanelSelected = false;
                        plantwide.PanelSelected = false;
                        inputsetup.PanelSelected = false;
                        inputconstants.PanelSelected = false;
                        monitor.PanelSelected = false;
                        sim.PanelSelected = false;
                        tc.HideAllPages();

                        int q = 0; // find lb_model in ss.Items
                        for (int i = 0; i < ss.Items.Count; ++i)
                            if (ss.Items[i] == lb_model) { q = i + 1; break; }
                        foreach (ModelOptionTable cp in GSE.SystemCode.ModelOptions.List)
                            if (cp.StatusLabel != null)
                            {
                                cp.StatusLabel.Margin = lb_model.Margin;
                                ss.Items.Insert(q, cp.StatusLabel);
                                ++q;
                            }

                        List<string> recent = LoadRecentProjects();
                        if (recent != null)
                            _welcome.FillRecentProjects(recent);
                        Load_Recent_List_With_Context_Menu();
                        #endregion Finish

                        #region SetLast DPI
                        SplashInfo("Setting DPI");
                        _dpihandler.DPIChanged.RegisterPermanent(_dpihandler_DPIChanged);
                        _dpihandler.DPIChanged.RegisterPermanent(dboard.DPIChanged);
                        _dpihandler.DPIChanged.RegisterPermanent(msetup.DPIChanged);
                        _dpihandler.DPIChanged.RegisterPermanent(plantwide.DPIChanged);
                        _dpihandler.DPIChanged.RegisterPermanent(inputconstants.DPIChanged);
                        _dpihandler.DPIChanged.RegisterPermanent(inputsetup.DPIChanged);
                        _dpihandler.DPIChanged.RegisterPermanent(monitor.DPIChanged);
                        _dpihandler.DPIChanged.RegisterPermanent(sim.DPIChanged);
                        _dpihandler.DPIChanged.RegisterPermanent(_errorpanel.DPIChanged);
                        _dpihandler.TriggerEvents();
                        #endregion SetLast DPI

                        #region Plugins
                        SplashInfo("Initializing Plugins");
                        foreach (ISumoPlugin sp in PluginList.Plugins)
                            sp.GUILoaded(this);

                        form_acw.Init(GSE.Engine.Core);
                        #endregion Plugins

                    }
                }

            }
            _statusMgr.OnZoomChanged(this, new FloatEventArgs(1f));
            _statusMgr.OnModelUnloaded(this, EventArgs.Empty);
        }

         private void Load_Recent_List_With_Context_Menu()
        {
            foreach (KeyValuePair<Control, string> c in _welcome.GetRecentProject())
            {
                ContextMenuStrip cm = new ContextMenuStrip();
                ToolStripMenuItem dh = new ToolStripMenuItem();
                ToolStripMenuItem dd = new ToolStripMenuItem();
                ToolStripMenuItem of = new ToolStripMenuItem();

                LanguageSupport l = LanguageSupport.Instance();
                l.AddControl(of, LanguageSupport.MenuItemText, "@TR_WELCOME_LABEL_RECENT_OPEN_FOLDER");
                l.AddControl(dh, LanguageSupport.MenuItemText, "@TR_WELCOME_LABEL_RECENT_DELETE_FROM_HISTORY");
                l.AddControl(dd, LanguageSupport.MenuItemText, "@TR_WELCOME_LABEL_RECENT_DELETE_FROM_DISK");

                cm.Items.Add(of);
                cm.Items.Add(dh);
                cm.Items.Add(dd);

                of.Click += new EventHandler(mi_openFolder_Click);
                of.Tag = new object[] { c.Value };

                dh.Click += new EventHandler(mi_deleteFromHistory_Click);
                dh.Tag = new object[] { c.Value };

                dd.Click += new EventHandler(mi_deleteFromDisk_Click);
                dd.Tag = new object[] { c.Value };

                c.Key.ContextMenuStrip = cm;
            }
        }

        private void mi_openFolder_Click(object sender, EventArgs e)
        {
            try
            {
                string filepath = (string)((object[])((ToolStripMenuItem)sender).Tag)[0];
                string foldername = Path.GetDirectoryName(filepath);

                Process.Start(foldername);
            }
            catch (Exception ex)
            {
                GSE.Logger.LogException(ex);
            }
        }


        private void mi_deleteFromDisk_Click(object sender, EventArgs e)
        {
            string value = (string)((object[])((ToolStripMenuItem)sender).Tag)[0];

            try
            {
                if (File.Exists(value))
                    if (SumoMessageBox.Show(LanguageSupport.Instance().Translate("@TR_WELCOME_LABEL_RECENT_DELETE_FROM_DISK_CONFIRM"), LanguageSupport.Instance().Translate("@TR_WELCOME_LABEL_RECENT_DELETE_FROM_DISK"), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                    {
                        File.Delete(value);

                        List<string> recent = LoadRecentProjects();
                        if (recent.Remove(value))
                            SaveLoadedProjects(recent);

                        Load_Recent_List_With_Context_Menu();
                    }
            }
            catch (Exception ex)
            {
                GSE.Logger.LogException(ex);
            }
        }

        private void mi_deleteFromHistory_Click(object sender, EventArgs e)
        {
            string value = (string)((object[])((ToolStripMenuItem)sender).Tag)[0];

            List<string> recent = LoadRecentProjects();
            if (recent.Remove(value))
                SaveLoadedProjects(recent);

            Load_Recent_List_With_Context_Menu();
        }

        public void SaveLoadedProjects(List<string> recent)
        {
            if (recent == null)
                return;

            List<string> lst = new List<string>();
            int max = GSE.Settings.INI.GetInteger("RecentProjects_Max", 0);
            string path = GSE.Settings.INI.GetString("RecentProjects_Data");
            foreach (string i in recent)
            {
                lst.Add(i);
                if (max > 0 && lst.Count >= max)
                    break;
            }

            using (Mutex m = new Mutex(false, "Calsatia26recent"))
            {
                if (m.WaitOne(1000, true))
                {
                    try
                    {
                        using (StreamWriter sr = new StreamWriter(path))
                        {
                            GSE.Logger.LogDebug("SETUP", "saving recent");
                            foreach (string i in lst)
                            {
                                sr.WriteLine(i);
                                GSE.Logger.LogDebug("SETUP", i);
                            }
                            GSE.Logger.LogDebug("SETUP", "recent saved");
                        }

                        _welcome.FillRecentProjects(lst);
                    }
                    catch (Exception ex)
                    {
                        GSE.Logger.LogException(ex);
                        GSE.Logger.LogError("SETUP", "Unable to reach " + path + "for saving");
                    }
                    m.ReleaseMutex();
                }
                else
                {
                    GSE.Logger.LogError("SETUP", "Didn't get the mutex for saving");
                }
            }
        }
        #endregion

        private void Instance_LicenseInactive(object sender, IntEventArgs e)
        {
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(() => Instance_LicenseInactive(sender, e)));
                return;
            }

            int l;
            while ((l = GSE.Engine.Core.CSumo_License_Is_Active()) != 0)
                if (SumoMessageBox.Show(LanguageSupport.Instance().Translate("@WARNING_LICENSE_INACTIVE" + l.ToString()), LanguageSupport.Instance().Translate("@TR_LICENSE_TITLE"), MessageBoxButtons.OKCancel, MessageBoxIcon.Error) == DialogResult.Cancel)
                {
                    Close();
                    break;
                }
        }

        public void LoadNewProject(object sender, StringEventArgs e)
        {
            if (_loadingFile) return;

            if (_currentProject.Plant.RealUnitCount > 0 && GSE.Settings.INI.GetBoolean("OpenProjectInNewWindow", false))
            {
                ProcessStartInfo si = new ProcessStartInfo();
                si.FileName = Application.ExecutablePath;
                si.Arguments = string.Format("\"{0}\" -size {1} {2} {3} {4} {5}", e.Message, Left, Top, Width, Height, (int)WindowState) + GSE.CommandLineArguments.NoInstallArguments;

                Process.Start(si);
                return;
            }

            // A file that is gone leaves the open project in place; openProject reports it.
            if (!SumoFileHandler.Exists(e.Message))
                openProject(e.Message);
            else if (handleCloseProject(false))
            {
                openProject(e.Message);
                GSE.CommandLineArguments.StartOnConfigure = true;
                tc_TabPageSelected(this, new DyTabPageSelectedEventArgs(new System.Drawing.Point(), 0, tc.SelectedTabIndex, true));
            }
        }

        #endregion Initialization
                  #region DPI

        void _dpihandler_DPIChanged(object sender, DPIChangedEventArgs e)
        {
            DPI.DPICheck(_dpihandler, e.Graphics);
            tc.ButtonHeight = (int)(30 * DPI.DPIScale);
            tc.ButtonWidth = (int)(110 * DPI.DPIScale);
            bt_messagepane.Width = (int)(18 * DPI.DPIScale);
        }
        #endregion DPI
        #endregion Private-Methods


    }
}
