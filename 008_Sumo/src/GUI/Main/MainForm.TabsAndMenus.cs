/*
 * Handles the main window's tab switching, menu commands and language setup for the plant editor.
 * When a tab is selected, a single shared drawing board is detached from all seven panels and
 * attached to the one being shown. A single chart tab control is passed back and forth between the
 * monitor and simulate panels. Several tabs may trigger a model rebuild first. Setup code reads
 * INI settings into static drawing options, binds controls to translation keys and builds the help
 * and language menus. Opening a project resets the board and starts loading on a background
 * worker, while the loading form is shown on the UI thread.
 */
using Microsoft.VisualBasic.CompilerServices;
using Microsoft.Win32;
using Sumo.Engine;
using Sumo.GUI;
using Sumo.GUI.Basic;
using Sumo.GUI.Basic.Drawingboards;
using Sumo.GUI.Basic.Panels;
using Sumo.GUI.Charts.Popups;
using Sumo.Logic.Plants;
using Sumo.Logic.Projects;
using Sumo.Support;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using static Sumo.Support.DataManipulation.SumoSettings;
using Sumo.Support.EventArguments;
using Sumo.Support.Initialization;
using Sumo.Support.Logging;
using Sumo.Support.Undomanager;
using AlriBex;
using AlriBex.Support;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace Sumo.GUI.Main
{
    internal partial class MainForm : Form
    {
        /// <summary>
        /// Shows or hides panels depending on the tab that was just selected.
        /// </summary>
        public void tc_TabPageSelected(object sender, DyTabPageSelectedEventArgs e)
        {
            // The rebuild check runs only when the TranslationOptions string lacks the double-dash
            // marker, no-compile is not forced and the license is not a viewer license. Only the
            // input setup, monitor and simulate tabs can trigger it.
            if (!GSE.Settings.INI.GetString("TranslationOptions", "").Contains("--") && !_nocompile_forced && GSE.License.Result != LicenseTypeResult.Viewer)
                if (e.Index == inputsetup.MyTabIndex || e.Index == monitor.MyTabIndex || e.Index == sim.MyTabIndex)
                {
                    // By C# precedence this reads as modified plant, OR (no build in progress AND
                    // no model DLL on disk), OR modified custom text. For example, with an
                    // unmodified plant and text, a missing DLL and a build already running,
                    // nothing is rebuilt.
                    if (_currentProject != null)
                        if (_currentProject.IsPlantModified || !_builder.BuildingInProgress && !SumoFileHandler.Exists(_currentProject.ModelDllPath) || _currentProject.IsCustomTextModified)
                            Rebuild();
                }
            // These two buttons are hidden on every switch and shown again only on the dynamic
            // input page further down.
            _basicDrawingBoard.EnableAllDynamicTables.Visible = false;
            _basicDrawingBoard.DisableAllDynamicTables.Visible = false;
            // Every panel is detached first so that the board belongs to at most one panel once
            // the branch below attaches it again.
            dboard.DisconnectBDBFromPanel();
            msetup.DisconnectBDBFromPanel();
            plantwide.DisconnectBDBFromPanel();
            inputsetup.DisconnectBDBFromPanel();
            inputconstants.DisconnectBDBFromPanel();
            monitor.DisconnectBDBFromPanel();
            sim.DisconnectBDBFromPanel();

            // Runs after the board has already been detached, whenever the user leaves the drawing
            // board tab, whichever tab comes next.
            if (e.OldIndex == dboard.MyTabIndex)
                _basicDrawingBoard.EnterOnTextBox();

            // Each branch shows its page, attaches the board and sets PanelSelected so that
            // exactly one panel is true. The negative-index branch sets none to true.
            if (e.Index == dboard.MyTabIndex)
            {
                tc.SetPage(tp_drawingboard);
                dboard.ConnectBDBToPanel(_basicDrawingBoard);
                dboard.PanelSelected = true;
                msetup.PanelSelected = false;
                plantwide.PanelSelected = false;
                inputsetup.PanelSelected = false;
                inputconstants.PanelSelected = false;
                monitor.PanelSelected = false;
                sim.PanelSelected = false;
            }
            else if (e.Index == msetup.MyTabIndex)
            {
                tc.SetPage(tp_modelsetup);
                msetup.ConnectBDBToPanel(_basicDrawingBoard);
                dboard.PanelSelected = false;
                msetup.PanelSelected = true;
                plantwide.PanelSelected = false;
                inputsetup.PanelSelected = false;
                inputconstants.PanelSelected = false;
                monitor.PanelSelected = false;
                sim.PanelSelected = false;
            }
            else if (e.Index == plantwide.MyTabIndex)
            {
                tc.SetPage(tp_plantwide);
                plantwide.ConnectBDBToPanel(_basicDrawingBoard);
                dboard.PanelSelected = false;
                msetup.PanelSelected = false;
                plantwide.PanelSelected = true;
                inputsetup.PanelSelected = false;
                inputconstants.PanelSelected = false;
                monitor.PanelSelected = false;
                sim.PanelSelected = false;
            }
            else if (e.Index == inputsetup.MyTabIndex)
            {
                // Coming from another tab always opens the constants page, whichever button was
                // clicked. Only a second click on the same tab looks at TopButtonSelected.
                if (e.OldIndex != inputsetup.MyTabIndex)
                {
                    inputsetup.Dynamics = false;
                    inputconstants.PanelSelected = true; ;
                    inputsetup.PanelSelected = false;
                    tc.SetPage(tp_inputconstants);
                    inputconstants.ConnectBDBToPanel(_basicDrawingBoard);
                }
                else
                {
                    // On a repeated click, the top button shows constants and the other button
                    // shows the dynamic input page. Only that page brings back the enable and
                    // disable all tables buttons.
                    if (e.TopButtonSelected)
                    {
                        inputsetup.Dynamics = false;
                        inputsetup.PanelSelected = false;
                        inputconstants.PanelSelected = true;
                        tc.SetPage(tp_inputconstants);
                        inputconstants.ConnectBDBToPanel(_basicDrawingBoard);
                    }
                    else
                    {
                        inputsetup.Dynamics = true;
                        inputsetup.PanelSelected = true;
                        inputconstants.PanelSelected = false;
                        tc.SetPage(tp_input);
                        inputsetup.ConnectBDBToPanel(_basicDrawingBoard);
                        _basicDrawingBoard.EnableAllDynamicTables.Visible = true;
                        _basicDrawingBoard.DisableAllDynamicTables.Visible = true;
                    }
                }
                // Input setup stays unselected when the constants page is shown, because that page
                // has its own panel flag.
                dboard.PanelSelected = false;
                msetup.PanelSelected = false;
                plantwide.PanelSelected = false;
                monitor.PanelSelected = false;
                sim.PanelSelected = false;
            }
            else if (e.Index == monitor.MyTabIndex)
            {
                sim.PanelSelected = false;

                // A single chart tab control is shared. When _chartsOnOutputSetup is false, the
                // charts sit on the simulate panel and are taken from it. Without the flag, the
                // control would be moved from a panel that no longer holds it.
                if (!_chartsOnOutputSetup)
                {
                    DyPanelTC chartTcMonitor = sim.GetChartTabs();
                    monitor.SetCharts(chartTcMonitor);
                    _chartsOnOutputSetup = true; // remember that the charts are displayed on the monitor panel now
                }

                tc.SetPage(tp_monitor);
                monitor.ConnectBDBToPanel(_basicDrawingBoard);
                dboard.PanelSelected = false;
                msetup.PanelSelected = false;
                plantwide.PanelSelected = false;
                inputsetup.PanelSelected = false;
                inputconstants.PanelSelected = false;
                monitor.PanelSelected = true;
                sim.PanelSelected = false;
            }
            else if (e.Index == sim.MyTabIndex)
            {
                // On a repeated click, advanced mode turns on only for the lower button when a
                // scenario exists. When entering from another tab, a previous Advanced value is
                // kept unless there is no scenario.
                if (e.OldIndex == sim.MyTabIndex)
                {
                    sim.Advanced = !e.TopButtonSelected && sim.CurrentScenario != null;
                }
                else if (sim.CurrentScenario == null)
                    sim.Advanced = false;

                // This is the mirror of the monitor branch: the charts are taken back from the
                // monitor only if it currently holds them.
                if (_chartsOnOutputSetup)
                {
                    DyPanelTC chartTcMonitor = monitor.GetChartTabs();
                    sim.SetCharts(chartTcMonitor);
                    _chartsOnOutputSetup = false; // remember that the charts are displayed on the simulate panel now
                }

                tc.SetPage(tp_simulate);
                sim.ConnectBDBToPanel(_basicDrawingBoard);
                dboard.PanelSelected = false;
                msetup.PanelSelected = false;
                plantwide.PanelSelected = false;
                inputsetup.PanelSelected = false;
                inputconstants.PanelSelected = false;
                monitor.PanelSelected = false;
                sim.PanelSelected = true;
            }
            else if (e.Index >= 0)
            {
                tc.SetPage(tp_game);
                dboard.PanelSelected = false;
                msetup.PanelSelected = false;
                plantwide.PanelSelected = false;
                inputsetup.PanelSelected = false;
                inputconstants.PanelSelected = false;
                monitor.PanelSelected = false;
                sim.PanelSelected = false;
            }
            else
            {
                dboard.PanelSelected = false;
                msetup.PanelSelected = false;
                plantwide.PanelSelected = false;
                inputsetup.PanelSelected = false;
                inputconstants.PanelSelected = false;
                monitor.PanelSelected = false;
                sim.PanelSelected = false;
                tc.HideAllPages();
                dboard.ConnectBDBToPanel(_basicDrawingBoard);
            }

            tc.Refresh();
        }

        /// <summary>
        /// Detaches the board only when the given old index is the drawing board tab. Any other
        /// index does nothing.
        /// </summary>
        private void DisconnectBasicDrawingBoard(int oldTabIndex)
        {
            if (oldTabIndex == dboard.MyTabIndex)
            {
                dboard.DisconnectBDBFromPanel();
            }
        }

        /// <summary>
        /// Copies INI values into static settings, so it must run before boards and pipes rely on
        /// them. The pipe name and unit name menu checks start from their INI defaults.
        /// </summary>
        private void Init()
        {
            mi_pipenames.Checked = GSE.Settings.INI.GetBoolean("Default_ShowPipeNames");
            mi_showProcUnitnames.Checked = GSE.Settings.INI.GetBoolean("Default_ShowUnitNames");
            Pipe.DragPointRadius = GSE.Settings.INI.GetFloat("Default_PipeDragPointRadius");
            PipeColorPalette.Initialize();
            BasicDrawingBoard.SnapDistance = GSE.Settings.INI.GetFloat("SnapDistance");
            BasicDrawingBoard.DrawingBoardMoveMargin = GSE.Settings.INI.GetFloat("DrawingBoardMoveMargin");
            BasicDrawingBoard.DrawingBoardMoveSpeed = GSE.Settings.INI.GetFloat("DrawingBoardMoveSpeed");
            // The float margin and speed are truncated by the int cast, for example 12.7 becomes
            // 12, so table charts scroll in whole pixels.
            Constants.TableChart.MoveMargin = (int)BasicDrawingBoard.DrawingBoardMoveMargin;
            Constants.TableChart.MoveSpeed = (int)BasicDrawingBoard.DrawingBoardMoveSpeed;
            tc.Logo = ImageCache.TabLogo;
        }

        /// <summary>
        /// Adds one help menu item per PDF in dir. A missing directory adds nothing and raises no
        /// error.
        /// </summary>
        private void LoadDocuments(string dir)
        {
            DirectoryInfo di = new DirectoryInfo(dir);

            if (di.Exists)
            {
                foreach (FileInfo fi in di.GetFiles("*.pdf"))
                {
                    // Ignore peoples' files
                    if (SumoFileHandler.IgnoreFile(fi))
                        continue;

                    // The menu text is the file name without its extension. The Tag holds the full
                    // path, which the shared mi_manual_Click handler reads for the clicked item.
                    var tsmi_pdfdoc = new ToolStripMenuItem(Path.GetFileNameWithoutExtension(fi.Name));
                    tsmi_pdfdoc.Tag = fi.FullName;
                    tsmi_pdfdoc.Click += mi_manual_Click;
                    mi_help.DropDownItems.Add(tsmi_pdfdoc);
                }
            }
        }

        /// <summary>
        /// Registers every menu item, tab page and label with the language service under its
        /// translation key. It then builds the help and language menus and applies the default
        /// language.
        /// </summary>
        private void SetupLanguage()
        {
            // Tab pages take their title through this setter, which casts the control to
            // DyTabPage. It must only be used with tab pages.
            Action<object, string> languageTranslation = (x, val) => ((DyTabPage)x).Title = LanguageSupport.Instance().Translate(val);
            var lang = LanguageSupport.Instance();
            // Registered permanently, so lang_LanguageChanged runs for this language change and
            // for every later one.
            lang.LanguageChanged.RegisterPermanent(lang_LanguageChanged);
            Text = "DYNAMIZU";

            //MenuStrip##

            //File##
            lang.AddControl(mi_file, LanguageSupport.MenuItemText, "@TR_GUI_LABEL_MENU_FILEMENU");
            lang.AddControl(mi_language, LanguageSupport.MenuItemText, "@TR_GUI_LABEL_MENU_LANGUAGES");

            //Tabpages##
            lang.AddControl(tp_drawingboard, languageTranslation, "@TR_DRAWINGBOARD_LABEL_TITLE");
            lang.AddControl(tp_modelsetup, languageTranslation, "@TR_MODELSETUP_LABEL_TITLE");
            lang.AddControl(tp_plantwide, languageTranslation, "@TR_PLANTWIDE_LABEL_TITLE");
            lang.AddControl(tp_simulate, languageTranslation, "@TR_SIMULATE_LABEL_TITLE");

            //Edit##
            lang.AddControl(mi_edit, LanguageSupport.MenuItemText, "@TR_GUI_LABEL_MENU_EDIT");
            lang.AddControl(mi_delete, LanguageSupport.MenuItemText, "@TR_GUI_LABEL_MENUITEM_DELETE");
            lang.AddControl(mi_selectAll, LanguageSupport.MenuItemText, "@TR_GUI_LABEL_MENUITEM_SELECTALL");

            //View###
            lang.AddControl(mi_view, LanguageSupport.MenuItemText, "@TR_GUI_LABEL_MENU_VIEW");
            lang.AddControl(mi_pipenames, LanguageSupport.MenuItemText, "@TR_GUI_LABEL_MENUITEM_SHOWPIPENAMES");
            lang.AddControl(mi_showProcUnitnames, LanguageSupport.MenuItemText, "@TR_GUI_LABEL_MENUITEM_SHOWPROCUNITNAMES");

            //tp_monitor
            lang.AddControl(tp_monitor, languageTranslation, "@TR_MONITOR_LABEL_TITLE");
            //File menu##
            lang.AddControl(mi_newProject, LanguageSupport.MenuItemText, "@TR_GUI_LABEL_MENUITEM_NEWPROJECT");
            lang.AddControl(mi_openProject, LanguageSupport.MenuItemText, "@TR_GUI_LABEL_MENUITEM_OPENPROJECT");
            lang.AddControl(mi_save, LanguageSupport.MenuItemText, "@TR_GUI_LABEL_MENUITEM_SAVE");
            lang.AddControl(mi_saveAs, LanguageSupport.MenuItemText, "@TR_GUI_LABEL_MENUITEM_SAVEAS");
            lang.AddControl(mi_saveForSupport, LanguageSupport.MenuItemText, "@TR_GUI_LABEL_MENUITEM_SAVEFORSUPPORT");
            lang.AddControl(mi_saveasemail, LanguageSupport.MenuItemText, "@TR_GUI_LABEL_MENUITEM_SAVEASEMAIL");
            lang.AddControl(mi_quit, LanguageSupport.MenuItemText, "@TR_GUI_LABEL_MENUITEM_QUIT");
            lang.AddControl(mi_copy, LanguageSupport.MenuItemText, "@TR_GUI_LABEL_MENUITEM_COPY");
            lang.AddControl(mi_paste, LanguageSupport.MenuItemText, "@TR_GUI_LABEL_MENUITEM_PASTE");
            //Options
            lang.AddControl(mi_options, LanguageSupport.MenuItemText, "@TR_GUI_LABEL_MENU_OPTIONS");
            //Help####
            lang.AddControl(mi_help, LanguageSupport.MenuItemText, "@TR_GUI_LABEL_MENU_HELP");
            lang.AddControl(mi_unitsystem, LanguageSupport.MenuItemText, "@TR_GUI_LABEL_MENUITEM_UNITSYSTEMS");
            lang.AddControl(mi_zoomtype, LanguageSupport.MenuItemText, "@TR_GUI_LABEL_MENUITEM_ZOOMTYPE");
            lang.AddControl(mi_zoomtopleft, LanguageSupport.MenuItemText, "@TR_GUI_LABEL_MENUITEM_ZOOMTOPLEFT");
            lang.AddControl(mi_zoommouse, LanguageSupport.MenuItemText, "@TR_GUI_LABEL_MENUITEM_ZOOMMOUSE");
            lang.AddControl(mi_clearSelection, LanguageSupport.MenuItemText, "@TR_GUI_LABEL_MENUITEM_CLEARSELECTION");
            lang.AddControl(mi_advanced, LanguageSupport.MenuItemText, "@TR_GUI_LABEL_MENUITEM_ADVANCED");
            lang.AddControl(mi_variableIdentifier, LanguageSupport.MenuItemText, "@TR_GUI_LABEL_MENUITEM_VARIABLEID");
            lang.AddControl(mi_variablename, LanguageSupport.MenuItemText, "@TR_SETTINGS_LABEL_VARIABLEID_NAME");
            lang.AddControl(mi_variablesymbol, LanguageSupport.MenuItemText, "@TR_SETTINGS_LABEL_VARIABLEID_SYMBOL");
            lang.AddControl(mi_usersettings, LanguageSupport.MenuItemText, "@TR_GUI_LABEL_MENUITEM_USERSETTINGS");
            lang.AddControl(mi_welcomepage, LanguageSupport.MenuItemText, "@TR_GUI_LABEL_MENUITEM_WELCOMEPAGE");
            lang.AddControl(mi_zoomToPlant, LanguageSupport.MenuItemText, "@TR_GUI_LABEL_MENUITEM_ZOOMTOPLANT");
            lang.AddControl(mi_corewindow, LanguageSupport.MenuItemText, "@TR_GUI_LABEL_MENUITEM_COREWINDOW");
            lang.AddControl(mi_viewnametypes, LanguageSupport.MenuItemText, "@TR_GUI_LABEL_MENUITEM_NAMETYPES");
            lang.AddControl(mi_switchtoGUInames, LanguageSupport.MenuItemText, "@TR_GUI_LABEL_MENUITEM_SWITCHTOGUINAMES");
            lang.AddControl(mi_switchtoSUMOnames, LanguageSupport.MenuItemText, "@TR_GUI_LABEL_MENUITEM_SWITCHTOSUMONAMES");
            lang.AddControl(mi_findUnitOrPipe, LanguageSupport.MenuItemText, "@TR_GUI_LABEL_MENUITEM_FINDUNITORPIPE");
            lang.AddControl(mi_debug, LanguageSupport.MenuItemText, "@TR_GUI_LABEL_MENUITEM_DEBUG");
            lang.AddControl(mi_about, LanguageSupport.MenuItemText, "@TR_GUI_LABEL_MENUITEM_ABOUT");
            // Both input pages use the same title key, so the constants page and the dynamic page
            // show the same tab title.
            lang.AddControl(tp_input, languageTranslation, "@TR_INPUTSETUP_LABEL_TITLE");
            lang.AddControl(tp_inputconstants, languageTranslation, "@TR_INPUTSETUP_LABEL_TITLE");

            lang.AddControl(lb_undo, LanguageSupport.ControlText, "@TR_GUI_LABEL_POPUPPANEL_UNDO");

            lang.AddControl(mi_directories, LanguageSupport.MenuItemText, "@TR_GUI_LABEL_MENUITEM_DIRECTORIES");
            lang.AddControl(mi_installdir, LanguageSupport.MenuItemText, "@TR_GUI_LABEL_MENUITEM_DIRECTORIES_INSTALL");
            lang.AddControl(mi_modellib, LanguageSupport.MenuItemText, "@TR_GUI_LABEL_MENUITEM_DIRECTORIES_MODELLIB");
            lang.AddControl(mi_logdir, LanguageSupport.MenuItemText, "@TR_GUI_LABEL_MENUITEM_DIRECTORIES_LOGS");
            lang.AddControl(mi_tools, LanguageSupport.MenuItemText, "@TR_GUI_LABEL_MENUITEM_DIRECTORIES_TOOLS");
            lang.AddControl(mi_projectdir, LanguageSupport.MenuItemText, "@TR_GUI_LABEL_MENUITEM_DIRECTORIES_PROJECT");
            lang.AddControl(mi_customlib, LanguageSupport.MenuItemText, "@TR_GUI_LABEL_MENUITEM_DIRECTORIES_CUSTOM");

            lang.AddControl(form_script, LanguageSupport.ControlText, "@TR_GUI_LABEL_SCRIPTFORM_TITLE");
            // Placeholder script text is set before any user script is loaded. The false argument
            // is passed through to SetText unchanged.
            form_script.SetText("# This user-written script will be executed when one of the 'start' buttons are pressed\n# Consult the SumoCore Command documentation for available commands.\n\n# To get more information, remove # from the front of these lines:\n# set Sumo__Debug 1;\n# set Sumo__SilentSolvers 0;\n", false);
            lang.AddControl(mi_userscript, LanguageSupport.MenuItemText, "@TR_GUI_LABEL_MENUITEM_USERSCRIPT");

            lang.AddControl(mi_notes, LanguageSupport.MenuItemText, "@TR_GUI_LABEL_MENUITEM_NOTES");
            lang.AddControl(lb_machinecode, LanguageSupport.ControlText, "@TR_GUI_LABEL_MACHINECODE");
            lang.AddControl(mi_updateinitialconditions, LanguageSupport.MenuItemText, "@TR_GUI_LABEL_MENUITEM_OVERWRITEINIT");
            lang.AddControl(mi_exportDrawingboardImage, LanguageSupport.MenuItemText, "@TR_GUI_LABEL_MENUITEM_EXPORTDRAWINGBOARDIMAGE");

            // The chained assignment gives both label flags the same value: the opposite of the
            // Default_Advanced_ShowCoreNames INI setting.
            WorkingTableSettings.UnitLabelVisible = (WorkingTableSettings.PipeLabelVisible = !GSE.Settings.INI.GetBoolean("Default_Advanced_ShowCoreNames"));
            // Since both flags are equal, exactly one of the two name-mode items ends up checked.
            mi_switchtoGUInames.Checked = WorkingTableSettings.UnitLabelVisible & WorkingTableSettings.PipeLabelVisible;
            mi_switchtoSUMOnames.Checked = !WorkingTableSettings.UnitLabelVisible & !WorkingTableSettings.PipeLabelVisible;
            mi_variablename.Checked = GUISettings.VariableIdentifier == VarIdentifier_e.Name;
            mi_variablesymbol.Checked = GUISettings.VariableIdentifier == VarIdentifier_e.Symbol;
            // An identifier enum value of 0 selects search item 1, and any other value selects
            // item 2.
            monitor.vtree.cb_search.SelectedIndex = (int)GUISettings.VariableIdentifier == 0 ? 1 : 2;
            // The help menu is cleared and rebuilt. Install documents come first, then documents
            // from each active process code, and mi_about is added last.
            mi_help.DropDownItems.Clear();
            LoadDocuments(Path.Combine(GSE.Settings.InstallPath, "Documents"));

            foreach (var pcInfo in GSE.Settings.ProcessCodes)
            {
                if (pcInfo.Active)
                {
                    LoadDocuments(Path.Combine(pcInfo.Path, "Documents"));
                }
            }


            mi_help.DropDownItems.Add(mi_about);

            // If the language list cannot be read, the whole language menu is hidden instead of
            // the exception being passed on.
            try
            {
                foreach (string languageName in lang.GetLanguages())
                {
                    // The local variable shadows the field of the same name, so the field has to
                    // be reached through this.
                    var mi_language = new ToolStripMenuItem(languageName);
                    mi_language.Name = languageName;
                    mi_language.Click += langitem_Click;
                    this.mi_language.DropDownItems.Add(mi_language);
                }
            }
            catch (Exception)
            {
                this.mi_language.Visible = false;
            }
            // If the configured default language fails to load for any reason, English is used
            // instead.
            try
            {
                lang.ChangeLanguage(GSE.Settings.GetDefaultLanguage());
            }
            catch (Exception)
            {
                lang.ChangeLanguage("English");
            }
        }

        /// <summary>
        /// Refreshes strings cached outside the translated controls. The true and false words used
        /// by the converter are translated again, and a zoom change is raised with the current zoom
        /// so the status text is rebuilt.
        /// </summary>
        private void lang_LanguageChanged(object sender, EventArgs e)
        {
            SumoConverter.TrueString = LanguageSupport.Instance().Translate("@TR_GUI_GENERAL_TRUE");
            SumoConverter.FalseString = LanguageSupport.Instance().Translate("@TR_GUI_GENERAL_FALSE");
            _statusMgr.OnZoomChanged(this, new FloatEventArgs(_basicDrawingBoard.PlantView.Zoom));
            Refresh();
        }

        /// <summary>
        /// The clicked item's Text is used as the language name. It matches the name given when the
        /// menu was built.
        /// </summary>
        private void langitem_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem langitem = (ToolStripMenuItem)sender;
            string languageName = langitem.Text;

            try
            {
                LanguageSupport.Instance().ChangeLanguage(languageName);
                Refresh();
            }
            catch (Exception ex)
            {
                // A failed change is reported through the message broadcaster and logged, and the
                // current language stays active.
                TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.Initialization, "Exception during language change: " + ex.Message, "Please contact support@vendor.example and send them the log of this. You can reach the logs View->Directories->Logs. The needed log should be the latest.", BasicErrorTypes.Info));
                GSE.Logger.LogException(ex);
            }
        }

        //delete proc units, pipes and combinations of them
        private void mi_delete_Click(object sender, EventArgs e)
        {
            // When the drawing board is not visible, its tab blinks and nothing is deleted.
            if (!dboard.Visible)
            {
                tc.BlinkPage(tp_drawingboard);
                return;
            }
            _basicDrawingBoard.PlantView.RemoveSelected();
            dboard.Refresh();
        }

        private void mi_selectAll_Click(object sender, EventArgs e)
        {
            _basicDrawingBoard.PlantView.SelectAll();
            Refresh();
        }

        private void mi_undo_Click(object sender, EventArgs e)
        {
            // Undo and redo both pass null to the undo manager. The whole form is repainted
            // afterwards because any panel may have changed.
            UndoManager.Instance.Undo(null);
            Refresh();
        }

        private void mi_redo_Click(object sender, EventArgs e)
        {
            UndoManager.Instance.Redo(null);
            Refresh();
        }

        private void mi_edit_DropDownOpening(object sender, EventArgs e)
        {
            // The undo and redo labels are translated again each time the Edit menu opens, so they
            // always describe the current top of each stack.
            mi_undo.Text = LanguageSupport.Instance().Translate("@TR_GUI_LABEL_MENUITEM_UNDO", UndoManager.Instance.GetUndoString(null));
            mi_redo.Text = LanguageSupport.Instance().Translate("@TR_GUI_LABEL_MENUITEM_REDO", UndoManager.Instance.GetRedoString(null));
        }

        private void mi_clearSelection_Click(object sender, EventArgs e)
        {
            _basicDrawingBoard.PlantView.ClearUnitSelection();
            _basicDrawingBoard.SelectionCleared();
            Refresh();
        }

        private void mi_showPipenames_Click(object sender, EventArgs e)
        {
            // Toggles the global setting, mirrors it in the menu check and copies it onto every
            // pipe in the table.
            WorkingTableSettings.ShowPipeNames = !WorkingTableSettings.ShowPipeNames;
            mi_pipenames.Checked = WorkingTableSettings.ShowPipeNames;

            foreach (Pipe pipe in _table.Pipes.Values)
            {
                pipe.ShowName = WorkingTableSettings.ShowPipeNames;
            }

            // After the name change, each popup on the drawing board recomputes its size before
            // the board is redrawn.
            foreach (Popup popup in GSE.DrawingBoard.Popups)
            {
                popup.CalculateSizes();
            }
            _basicDrawingBoard.PleaseRefresh();
        }

        private void mi_showProcUnitnames_Click(object sender, EventArgs e)
        {
            // Works the same way as the pipe-name toggle, but for process units, and without
            // resizing popups.
            WorkingTableSettings.ShowProcUnitNames = !WorkingTableSettings.ShowProcUnitNames;
            mi_showProcUnitnames.Checked = WorkingTableSettings.ShowProcUnitNames;

            foreach (ProcUnit procUnit in _table.Units.Values)
            {
                procUnit.ShowName = WorkingTableSettings.ShowProcUnitNames;
            }
            _basicDrawingBoard.PleaseRefresh();
        }

        //copy/paste
        private void mi_copy_Click(object sender, EventArgs e)
        {
            // When the board has focus, the selected units are copied. Otherwise Ctrl+C is sent as
            // a keystroke, so the control that has focus does its own copy.
            if (DrawingBoardFocused())
            {
                if (!dboard.Visible)
                {
                    tc.BlinkPage(tp_drawingboard);
                    return;
                }
                _basicDrawingBoard.PlantView.ClipboardCopyUnits();
            }
            else
            {
                SendKeys.Send("^(c)");
            }
        }

        private void mi_paste_Click(object sender, EventArgs e)
        {
            if (DrawingBoardFocused())
            {
                if (!dboard.Visible)
                {
                    tc.BlinkPage(tp_drawingboard);
                    return;
                }

                // Redraws are held back while the units are pasted and allowed again afterwards,
                // so one Refresh draws the final state.
                _basicDrawingBoard.DoNotRefresh = true;
                _basicDrawingBoard.PlantView.ClipboardPasteUnits();
                _basicDrawingBoard.DoNotRefresh = false;
                Refresh();
            }
            else
            {
                // When the board does not have focus, Ctrl+V is sent to the control that has
                // focus.
                SendKeys.Send("^(v)");
            }
        }

        private void mi_newProject_Click(object sender, EventArgs e)
        {
            // An empty, unmodified project that was not loaded is not closed. Index 0 is simply
            // selected again as a top-button click.
            if (_table.RealUnitCount == 0 && !_currentProject.IsProjectModified && !_loaded)
            {
                tc_TabPageSelected(this, new DyTabPageSelectedEventArgs(new Point(0, 0), 0, tc.SelectedTabIndex, true));
                return;
            }

            // With OpenProjectInNewWindow set, a new copy of the program starts with -new and the
            // no-install arguments, and the current project stays open.
            if (GSE.Settings.INI.GetBoolean("OpenProjectInNewWindow"))
            {
                Process.Start(new ProcessStartInfo { FileName = Application.ExecutablePath, Arguments = "-new" + GSE.CommandLineArguments.NoInstallArguments });
            }
            else
            {
                handleCloseProject(true);
                tc_TabPageSelected(this, new DyTabPageSelectedEventArgs(new Point(0, 0), 0, tc.SelectedTabIndex, true));
            }
        }

        private void mi_openProject_Click(object sender, EventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            // The filter text offers the project extension, and the pattern matches any name
            // ending in mizu.
            dlg.Filter = "DYNAMIZU files (*.mizu)|*.*mizu";

            if (dlg.ShowDialog() == DialogResult.OK)
            {
                LoadNewProject(this, new StringEventArgs(dlg.FileName));
            }
        }

        /// <summary>
        /// Checks the path and starts loading it in the background. It returns right away, and the
        /// loading form shows progress.
        /// </summary>
        private void openProject(string path)
        {
            // ClosingProject is reset before the guards, so it is cleared even when this call
            // returns early.
            GSE.ClosingProject = false;
            // While _loadingFile is set, any further open request is ignored. It is set below
            // before the worker starts.
            if (_loadingFile)
            {
                return;
            }

            if (string.IsNullOrEmpty(path))
            {
                SumoMessageBox.Show("File path can not be empty", "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            if (!SumoFileHandler.Exists(path))
            {
                SumoMessageBox.Show("File does not exists", "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            _loadingFile = true;
            FileInfo _fileInfo = new FileInfo(path);
            // Stores the file's last write time at the moment it is opened.
            _loadedProjectStamp = _fileInfo.LastWriteTime;

            GSE.Logger.LogInfo("PROJECT", $"Opening project ... ({path})");
            _basicDrawingBoard.Reset();
            // The board is reset and a new loading project is created before the worker starts, so
            // the background load fills a fresh project.
            _currentProject = _projectFactory.CreateProjectForLoading();
            _currentProject.SaveFinished.RegisterProject(_currentProject_SaveFinished);
            var backgroundWorker = new BackgroundWorker();
            backgroundWorker.DoWork += bw_DoWork;
            // The path goes to the worker as its argument. The following calls run on the UI
            // thread while the load is still in progress.
            backgroundWorker.RunWorkerAsync(path);
            SavedProject(path);
            form_loading.ShowLoadingProject(_currentProject);
        }

        /// <summary>
        /// Runs on a pool thread. The thread is named only if it has no name, because .NET throws
        /// when a thread's name is set a second time.
        /// </summary>
        private void bw_DoWork(object sender, DoWorkEventArgs e)
        {
            if (Thread.CurrentThread.Name == null)
                Thread.CurrentThread.Name = "BackgroundWorker Thread";

            thread_loadProject((string)e.Argument);
            // The counter is incremented on the worker thread, and only after thread_loadProject
            // has returned.
            _lcount += 1;
        }

        /// <summary>
        /// Folds the parts from left to right, so ("a", "b", "c") becomes Combine(Combine("a",
        /// "b"), "c"). A single part comes back unchanged, and an empty array makes Aggregate throw
        /// InvalidOperationException.
        /// </summary>
        public static string CombinePaths(params string[] paths)
        {
            if (paths == null)
                throw new ArgumentNullException(nameof(paths));
            return paths.Aggregate(Path.Combine);
        }
    }
}
