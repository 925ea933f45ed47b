using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using Sumo.GUI.Panels.Simulation;
using Sumo.GUI.Panels.OutputConfiguration;
using Sumo.GUI.Panels.PlantConfiguration;
using Sumo.GUI.Panels.WelcomeToSumo;
using Sumo.GUI.Basic.Panels;
using Sumo.GUI.Panels.InputConfiguration;
using Sumo.GUI.Panels.ModelConfiguration;
using Sumo.GUI.Panels.PlantWide;
using Sumo.TheSumoGame;
using System.Web;
using Sumo.GUI.Panels;
using Microsoft.VisualBasic;


namespace Sumo.GUI.Main
{
    internal partial class MainForm : Form
    {
        #region init

        /// <summary>
        /// Layout is suspended until every property is set, and the Controls.Add order sets docking
        /// priority: menu and ss are added after tc, so they claim the edges first.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.mi_file = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_newProject = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_openProject = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.mi_save = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_saveasemail = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_saveAs = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_saveForSupport = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.mi_quit = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_edit = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_undo = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_redo = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripSeparator();
            this.mi_copy = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_paste = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem3 = new System.Windows.Forms.ToolStripSeparator();
            this.mi_selectAll = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_clearSelection = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_delete = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_findUnitOrPipe = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_view = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_pipenames = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_showProcUnitnames = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_directories = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_projectdir = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_installdir = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_tools = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_modellib = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_logdir = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_zoomToPlant = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem4 = new System.Windows.Forms.ToolStripSeparator();
            this.mi_welcomepage = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_notes = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_viewnametypes = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_switchtoGUInames = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_switchtoSUMOnames = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_corewindow = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_userscript = new System.Windows.Forms.ToolStripMenuItem();
            this.menu = new System.Windows.Forms.MenuStrip();
            this.mi_options = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_unitsystem = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_zoomtype = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_zoomtopleft = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_zoommouse = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_language = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_usersettings = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_advanced = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_variableIdentifier = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_variablename = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_variablesymbol = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_updateinitialconditions = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_help = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_about = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_debug = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_anallang = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_resetbuild = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_debugtooltip = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_procunitinfo = new System.Windows.Forms.ToolStripMenuItem();
            this.gCCollectToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_connectionCircles = new System.Windows.Forms.ToolStripMenuItem();
            this.showDPIToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_updateParameters = new System.Windows.Forms.ToolStripMenuItem();
            this.ss = new System.Windows.Forms.StatusStrip();
            this.ts_log = new System.Windows.Forms.ToolStripStatusLabel();
            this.lb_status = new System.Windows.Forms.ToolStripStatusLabel();
            this.lb_model = new System.Windows.Forms.ToolStripStatusLabel();
            this.bt_messagepane = new System.Windows.Forms.ToolStripSplitButton();
            this.lb_graphicsStatus = new System.Windows.Forms.ToolStripStatusLabel();
            this.sfd_savetsv = new System.Windows.Forms.SaveFileDialog();
            this.pn_popupundo = new System.Windows.Forms.Panel();
            this.lb_undo = new System.Windows.Forms.Label();
            this.lb_undopopuptext = new System.Windows.Forms.Label();
            this.tm_autosave = new System.Windows.Forms.Timer(this.components);
            this.lb_statusCopy = new System.Windows.Forms.Label();
            this.tm_saveTimer = new System.Windows.Forms.Timer(this.components);
            this._errorpanel = new Sumo.GUI.Basic.Panels.ProjectInfoPanel();
            this.tp_game = new Sumo.GUI.Basic.Panels.DyTabPage();
            this.theSumoPanel1 = new Sumo.TheSumoGame.TheSumoPanel();
            this.tp_base = new Sumo.GUI.Basic.Panels.DyTabPage();
            this._welcome = new Sumo.GUI.Panels.WelcomeToSumo.WelcomeScreen();
            this.lb_machinecode = new System.Windows.Forms.Label();
            this.tb_machinecode = new System.Windows.Forms.TextBox();
            this.tc = new Sumo.GUI.Basic.Panels.DyTabControl();
            this.tp_drawingboard = new Sumo.GUI.Basic.Panels.DyTabPage();
            this.dboard = new Sumo.GUI.Panels.PlantConfiguration.DrawingBoard();
            this.tp_modelsetup = new Sumo.GUI.Basic.Panels.DyTabPage();
            this.msetup = new Sumo.GUI.Panels.ModelConfiguration.ModelSetup();
            this.tp_input = new Sumo.GUI.Basic.Panels.DyTabPage();
            this.inputsetup = new Sumo.GUI.Panels.InputConfiguration.InputDynamicSetup();
            this.tp_inputconstants = new Sumo.GUI.Basic.Panels.DyTabPage();
            this.inputconstants = new Sumo.GUI.Panels.InputConfiguration.InputConstantsSetup();
            this.tp_monitor = new Sumo.GUI.Basic.Panels.DyTabPage();
            this.monitor = new Sumo.GUI.Panels.OutputConfiguration.Monitor();
            this.tp_plantwide = new Sumo.GUI.Basic.Panels.DyTabPage();
            this.plantwide = new Sumo.GUI.Panels.PlantWide.PlantWideCode();
            this.tp_simulate = new Sumo.GUI.Basic.Panels.DyTabPage();
            this.sim = new Sumo.GUI.Panels.Simulation.Simulate();
            this.mi_customlib = new System.Windows.Forms.ToolStripMenuItem();
            this.menu.SuspendLayout();
            this.ss.SuspendLayout();
            this.pn_popupundo.SuspendLayout();
            this.tp_game.SuspendLayout();
            this.tp_base.SuspendLayout();
            this.tp_drawingboard.SuspendLayout();
            this.tp_modelsetup.SuspendLayout();
            this.tp_input.SuspendLayout();
            this.tp_inputconstants.SuspendLayout();
            this.tp_monitor.SuspendLayout();
            this.tp_plantwide.SuspendLayout();
            this.tp_simulate.SuspendLayout();
            this.SuspendLayout();
            // 
            // mi_file
            // 
            this.mi_file.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mi_newProject,
            this.mi_openProject,
            this.toolStripSeparator1,
            this.mi_save,
            this.mi_saveasemail,
            this.mi_saveAs,
            this.mi_saveForSupport,
            this.toolStripSeparator3,
            this.mi_quit});
            this.mi_file.Name = "mi_file";
            this.mi_file.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.F | System.Windows.Forms.Keys.Alt)));
            this.mi_file.Size = new System.Drawing.Size(44, 24);
            this.mi_file.Text = "file";
            // 
            // mi_newProject
            // 
            this.mi_newProject.Name = "mi_newProject";
            this.mi_newProject.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.N | System.Windows.Forms.Keys.Control)));
            this.mi_newProject.Size = new System.Drawing.Size(229, 26);
            this.mi_newProject.Text = "newProject";
            this.mi_newProject.Click += new System.EventHandler(this.mi_newProject_Click);
            // 
            // mi_openProject
            // 
            this.mi_openProject.Name = "mi_openProject";
            this.mi_openProject.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.O | System.Windows.Forms.Keys.Control)));
            this.mi_openProject.Size = new System.Drawing.Size(229, 26);
            this.mi_openProject.Text = "openProject";
            this.mi_openProject.Click += new System.EventHandler(this.mi_openProject_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(226, 6);
            // 
            // mi_save
            // 
            this.mi_save.Name = "mi_save";
            this.mi_save.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.S | System.Windows.Forms.Keys.Control)));
            this.mi_save.Size = new System.Drawing.Size(229, 26);
            this.mi_save.Text = "save";
            // 
            // mi_saveasemail
            // 
            this.mi_saveasemail.Name = "mi_saveasemail";
            this.mi_saveasemail.Size = new System.Drawing.Size(229, 26);
            this.mi_saveasemail.Text = "save as email";
            // 
            // mi_saveAs
            // 
            this.mi_saveAs.Name = "mi_saveAs";
            this.mi_saveAs.ShortcutKeys = ((System.Windows.Forms.Keys)(((System.Windows.Forms.Keys.S | System.Windows.Forms.Keys.Shift)
                        | System.Windows.Forms.Keys.Control)));
            this.mi_saveAs.Size = new System.Drawing.Size(229, 26);
            this.mi_saveAs.Text = "save as";
            // 
            // mi_saveForSupport
            // 
            this.mi_saveForSupport.Name = "mi_saveForSupport";
            this.mi_saveForSupport.Size = new System.Drawing.Size(229, 26);
            this.mi_saveForSupport.Text = "save for support";
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(226, 6);
            // 
            // mi_quit
            // 
            this.mi_quit.Name = "mi_quit";
            this.mi_quit.ShortcutKeyDisplayString = "Alt+F4";
            this.mi_quit.Size = new System.Drawing.Size(229, 26);
            this.mi_quit.Text = "quit";
            this.mi_quit.Click += new System.EventHandler(this.mi_quit_Click);
            // 
            // mi_edit
            // 
            this.mi_edit.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mi_undo,
            this.mi_redo,
            this.toolStripMenuItem2,
            this.mi_copy,
            this.mi_paste,
            this.toolStripMenuItem3,
            this.mi_selectAll,
            this.mi_clearSelection,
            this.mi_delete,
            this.mi_findUnitOrPipe});
            this.mi_edit.Name = "mi_edit";
            this.mi_edit.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.E | System.Windows.Forms.Keys.Alt)));
            this.mi_edit.Size = new System.Drawing.Size(49, 24);
            this.mi_edit.Text = "edit";
            this.mi_edit.DropDownOpening += new System.EventHandler(this.mi_edit_DropDownOpening);
            // 
            // mi_undo
            // 
            this.mi_undo.Name = "mi_undo";
            this.mi_undo.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Z | System.Windows.Forms.Keys.Control)));
            this.mi_undo.Size = new System.Drawing.Size(248, 26);
            this.mi_undo.Text = "undo";
            this.mi_undo.Click += new System.EventHandler(this.mi_undo_Click);
            // 
            // mi_redo
            // 
            this.mi_redo.Name = "mi_redo";
            this.mi_redo.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Y | System.Windows.Forms.Keys.Control)));
            this.mi_redo.Size = new System.Drawing.Size(248, 26);
            this.mi_redo.Text = "redo";
            this.mi_redo.Click += new System.EventHandler(this.mi_redo_Click);
            // 
            // toolStripMenuItem2
            // 
            this.toolStripMenuItem2.Name = "toolStripMenuItem2";
            this.toolStripMenuItem2.Size = new System.Drawing.Size(245, 6);
            // 
            // mi_copy
            // 
            this.mi_copy.Name = "mi_copy";
            this.mi_copy.ShortcutKeyDisplayString = "Ctrl+C";
            this.mi_copy.Size = new System.Drawing.Size(248, 26);
            this.mi_copy.Text = "copy";
            this.mi_copy.Click += new System.EventHandler(this.mi_copy_Click);
            // 
            // mi_paste
            // 
            this.mi_paste.Name = "mi_paste";
            this.mi_paste.ShortcutKeyDisplayString = "Ctrl+V";
            this.mi_paste.Size = new System.Drawing.Size(248, 26);
            this.mi_paste.Text = "paste";
            this.mi_paste.Click += new System.EventHandler(this.mi_paste_Click);
            // 
            // toolStripMenuItem3
            // 
            this.toolStripMenuItem3.Name = "toolStripMenuItem3";
            this.toolStripMenuItem3.Size = new System.Drawing.Size(245, 6);
            // 
            // mi_selectAll
            // 
            this.mi_selectAll.Name = "mi_selectAll";
            this.mi_selectAll.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.A | System.Windows.Forms.Keys.Control)));
            this.mi_selectAll.Size = new System.Drawing.Size(248, 26);
            this.mi_selectAll.Text = "select all";
            this.mi_selectAll.Click += new System.EventHandler(this.mi_selectAll_Click);
            // 
            // mi_clearSelection
            // 
            this.mi_clearSelection.Name = "mi_clearSelection";
            this.mi_clearSelection.ShortcutKeyDisplayString = "ESC";
            this.mi_clearSelection.Size = new System.Drawing.Size(248, 26);
            this.mi_clearSelection.Text = "clear selection";
            this.mi_clearSelection.Click += new System.EventHandler(this.mi_clearSelection_Click);
            // 
            // mi_delete
            // 
            this.mi_delete.Name = "mi_delete";
            this.mi_delete.ShortcutKeyDisplayString = "Del";
            this.mi_delete.Size = new System.Drawing.Size(248, 26);
            this.mi_delete.Text = "delete selected";
            this.mi_delete.Click += new System.EventHandler(this.mi_delete_Click);
            // 
            // mi_findUnitOrPipe
            // 
            this.mi_findUnitOrPipe.Name = "mi_findUnitOrPipe";
            this.mi_findUnitOrPipe.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.F | System.Windows.Forms.Keys.Control)));
            this.mi_findUnitOrPipe.Size = new System.Drawing.Size(248, 26);
            this.mi_findUnitOrPipe.Text = "find unit or pipe";
            this.mi_findUnitOrPipe.Click += new System.EventHandler(this.mi_findUnitOrPipe_Click);
            // 
            // mi_view
            // 
            this.mi_view.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mi_pipenames,
            this.mi_showProcUnitnames,
            this.mi_directories,
            this.mi_zoomToPlant,
            this.toolStripMenuItem4,
            this.mi_welcomepage,
            this.mi_notes});
            this.mi_view.Name = "mi_view";
            this.mi_view.Size = new System.Drawing.Size(53, 24);
            this.mi_view.Text = "view";
            // 
            // mi_pipenames
            // 
            this.mi_pipenames.Name = "mi_pipenames";
            this.mi_pipenames.Size = new System.Drawing.Size(303, 26);
            this.mi_pipenames.Text = "show pipenames";
            this.mi_pipenames.Click += new System.EventHandler(this.mi_showPipenames_Click);
            // 
            // mi_showProcUnitnames
            // 
            this.mi_showProcUnitnames.Name = "mi_showProcUnitnames";
            this.mi_showProcUnitnames.Size = new System.Drawing.Size(303, 26);
            this.mi_showProcUnitnames.Text = "show procunitnames";
            this.mi_showProcUnitnames.Click += new System.EventHandler(this.mi_showProcUnitnames_Click);
            // 
            // mi_directories
            // 
            this.mi_directories.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mi_projectdir,
            this.mi_installdir,
            this.mi_tools,
            this.mi_modellib,
            this.mi_logdir,
            this.mi_customlib});
            this.mi_directories.Name = "mi_directories";
            this.mi_directories.Size = new System.Drawing.Size(303, 26);
            this.mi_directories.Text = "directories";
            // 
            // mi_projectdir
            // 
            this.mi_projectdir.Name = "mi_projectdir";
            this.mi_projectdir.Size = new System.Drawing.Size(231, 26);
            this.mi_projectdir.Text = "project directory";
            this.mi_projectdir.Click += new System.EventHandler(this.mi_projectdir_Click);
            // 
            // mi_installdir
            // 
            this.mi_installdir.Name = "mi_installdir";
            this.mi_installdir.Size = new System.Drawing.Size(231, 26);
            this.mi_installdir.Text = "install";
            this.mi_installdir.Click += new System.EventHandler(this.mi_installdir_Click);
            // 
            // mi_tools
            // 
            this.mi_tools.Name = "mi_tools";
            this.mi_tools.Size = new System.Drawing.Size(231, 26);
            this.mi_tools.Text = "tools";
            this.mi_tools.Click += new System.EventHandler(this.mi_tools_Click);
            // 
            // mi_modellib
            // 
            this.mi_modellib.Name = "mi_modellib";
            this.mi_modellib.Size = new System.Drawing.Size(231, 26);
            this.mi_modellib.Text = "model library";
            this.mi_modellib.Click += new System.EventHandler(this.mi_modellib_Click);
            // 
            // mi_logdir
            // 
            this.mi_logdir.Name = "mi_logdir";
            this.mi_logdir.Size = new System.Drawing.Size(231, 26);
            this.mi_logdir.Text = "logs";
            this.mi_logdir.Click += new System.EventHandler(this.mi_logdir_Click);
            // 
            // mi_zoomToPlant
            // 
            this.mi_zoomToPlant.Name = "mi_zoomToPlant";
            this.mi_zoomToPlant.ShortcutKeyDisplayString = "Ctrl+Home";
            this.mi_zoomToPlant.Size = new System.Drawing.Size(303, 26);
            this.mi_zoomToPlant.Text = "zoom to plant view";
            this.mi_zoomToPlant.Click += new System.EventHandler(this.mi_zoomToPlant_Click);
            // 
            // toolStripMenuItem4
            // 
            this.toolStripMenuItem4.Name = "toolStripMenuItem4";
            this.toolStripMenuItem4.Size = new System.Drawing.Size(300, 6);
            // 
            // mi_welcomepage
            // 
            this.mi_welcomepage.Name = "mi_welcomepage";
            this.mi_welcomepage.Size = new System.Drawing.Size(303, 26);
            this.mi_welcomepage.Text = "opening page";
            this.mi_welcomepage.Click += new System.EventHandler(this.mi_welcomepage_Click);
            // 
            // mi_notes
            // 
            this.mi_notes.Name = "mi_notes";
            this.mi_notes.Size = new System.Drawing.Size(303, 26);
            this.mi_notes.Text = "notes";
            this.mi_notes.Click += new System.EventHandler(this.mi_notes_Click);
            // 
            // mi_viewnametypes
            // 
            this.mi_viewnametypes.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mi_switchtoGUInames,
            this.mi_switchtoSUMOnames});
            this.mi_viewnametypes.Name = "mi_viewnametypes";
            this.mi_viewnametypes.Size = new System.Drawing.Size(245, 26);
            this.mi_viewnametypes.Text = "name types";
            // 
            // mi_switchtoGUInames
            // 
            this.mi_switchtoGUInames.Name = "mi_switchtoGUInames";
            this.mi_switchtoGUInames.Size = new System.Drawing.Size(244, 26);
            this.mi_switchtoGUInames.Text = "switch to GUI names";
            this.mi_switchtoGUInames.Click += new System.EventHandler(this.mi_switchtoGUInames_Click);
            // 
            // mi_switchtoSUMOnames
            // 
            this.mi_switchtoSUMOnames.Name = "mi_switchtoSUMOnames";
            this.mi_switchtoSUMOnames.Size = new System.Drawing.Size(244, 26);
            this.mi_switchtoSUMOnames.Text = "switch to SUMO names";
            this.mi_switchtoSUMOnames.Click += new System.EventHandler(this.mi_switchtoSUMOnames_Click);
            // 
            // mi_corewindow
            // 
            this.mi_corewindow.Name = "mi_corewindow";
            this.mi_corewindow.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.C | System.Windows.Forms.Keys.Alt)));
            this.mi_corewindow.Size = new System.Drawing.Size(245, 26);
            this.mi_corewindow.Text = "core window";
            this.mi_corewindow.Click += new System.EventHandler(this.mi_corewindow_Click);
            // 
            // mi_userscript
            // 
            this.mi_userscript.Name = "mi_userscript";
            this.mi_userscript.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.S | System.Windows.Forms.Keys.Alt)));
            this.mi_userscript.Size = new System.Drawing.Size(245, 26);
            this.mi_userscript.Text = "user script";
            this.mi_userscript.Click += new System.EventHandler(this.mi_userscript_Click);
            // 
            // menu
            // 
            this.menu.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.menu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mi_file,
            this.mi_edit,
            this.mi_view,
            this.mi_options,
            this.mi_advanced,
            this.mi_help,
            this.mi_debug});
            this.menu.Location = new System.Drawing.Point(0, 0);
            this.menu.Name = "menu";
            this.menu.Size = new System.Drawing.Size(1360, 28);
            this.menu.TabIndex = 1;
            this.menu.Text = "menuStrip1";
            // 
            // mi_options
            // 
            this.mi_options.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mi_unitsystem,
            this.mi_zoomtype,
            this.mi_language,
            this.mi_usersettings});
            this.mi_options.Name = "mi_options";
            this.mi_options.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.O | System.Windows.Forms.Keys.Alt)));
            this.mi_options.Size = new System.Drawing.Size(73, 24);
            this.mi_options.Text = "options";
            // 
            // mi_unitsystem
            // 
            this.mi_unitsystem.Name = "mi_unitsystem";
            this.mi_unitsystem.Size = new System.Drawing.Size(174, 26);
            this.mi_unitsystem.Text = "unitsystem";
            // 
            // mi_zoomtype
            // 
            this.mi_zoomtype.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mi_zoomtopleft,
            this.mi_zoommouse});
            this.mi_zoomtype.Name = "mi_zoomtype";
            this.mi_zoomtype.Size = new System.Drawing.Size(174, 26);
            this.mi_zoomtype.Text = "zoomtype";
            this.mi_zoomtype.Visible = false;
            // 
            // mi_zoomtopleft
            // 
            this.mi_zoomtopleft.Checked = true;
            this.mi_zoomtopleft.CheckState = System.Windows.Forms.CheckState.Checked;
            this.mi_zoomtopleft.Name = "mi_zoomtopleft";
            this.mi_zoomtopleft.Size = new System.Drawing.Size(194, 26);
            this.mi_zoomtopleft.Text = "top left corner";
            this.mi_zoomtopleft.Click += new System.EventHandler(this.mi_zoomtopleft_Click);
            // 
            // mi_zoommouse
            // 
            this.mi_zoommouse.Name = "mi_zoommouse";
            this.mi_zoommouse.Size = new System.Drawing.Size(194, 26);
            this.mi_zoommouse.Text = "mouse position";
            this.mi_zoommouse.Click += new System.EventHandler(this.mi_zoommouse_Click);
            // 
            // mi_language
            // 
            this.mi_language.Name = "mi_language";
            this.mi_language.Size = new System.Drawing.Size(174, 26);
            this.mi_language.Text = "language";
            this.mi_language.Visible = false;
            // 
            // mi_usersettings
            // 
            this.mi_usersettings.Name = "mi_usersettings";
            this.mi_usersettings.Size = new System.Drawing.Size(174, 26);
            this.mi_usersettings.Text = "user settings";
            this.mi_usersettings.Click += new System.EventHandler(this.mi_usersettings_Click);
            // 
            // mi_advanced
            // 
            this.mi_advanced.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mi_variableIdentifier,
            this.mi_viewnametypes,
            this.mi_corewindow,
            this.mi_userscript,
            this.mi_updateinitialconditions});
            this.mi_advanced.Name = "mi_advanced";
            this.mi_advanced.Size = new System.Drawing.Size(87, 24);
            this.mi_advanced.Text = "advanced";
            this.mi_advanced.DropDownOpening += new System.EventHandler(this.mi_advanced_DropDownOpening);
            // 
            // mi_variableIdentifier
            // 
            this.mi_variableIdentifier.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mi_variablename,
            this.mi_variablesymbol});
            this.mi_variableIdentifier.Name = "mi_variableIdentifier";
            this.mi_variableIdentifier.Size = new System.Drawing.Size(245, 26);
            this.mi_variableIdentifier.Text = "variable identifier";
            // 
            // mi_variablename
            // 
            this.mi_variablename.Name = "mi_variablename";
            this.mi_variablename.Size = new System.Drawing.Size(205, 26);
            this.mi_variablename.Text = "mi_variablename";
            this.mi_variablename.Click += new System.EventHandler(this.mi_variablename_Click);
            // 
            // mi_variablesymbol
            // 
            this.mi_variablesymbol.Name = "mi_variablesymbol";
            this.mi_variablesymbol.Size = new System.Drawing.Size(205, 26);
            this.mi_variablesymbol.Text = "symbol";
            this.mi_variablesymbol.Click += new System.EventHandler(this.mi_variablesymbol_Click);
            // 
            // mi_updateinitialconditions
            // 
            this.mi_updateinitialconditions.Name = "mi_updateinitialconditions";
            this.mi_updateinitialconditions.Size = new System.Drawing.Size(245, 26);
            this.mi_updateinitialconditions.Text = "updateinitialconditions";
            this.mi_updateinitialconditions.Click += new System.EventHandler(this.mi_updateinitialconditions_Click);
            // 
            // mi_help
            // 
            this.mi_help.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mi_about});
            this.mi_help.Name = "mi_help";
            this.mi_help.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.H | System.Windows.Forms.Keys.Alt)));
            this.mi_help.Size = new System.Drawing.Size(52, 24);
            this.mi_help.Text = "help";
            // 
            // mi_about
            // 
            this.mi_about.Name = "mi_about";
            this.mi_about.Size = new System.Drawing.Size(179, 26);
            this.mi_about.Text = "About SUMO";
            this.mi_about.Click += new System.EventHandler(this.mi_about_Click);
            // 
            // mi_debug
            // 
            this.mi_debug.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mi_anallang,
            this.mi_resetbuild,
            this.mi_debugtooltip,
            this.mi_procunitinfo,
            this.gCCollectToolStripMenuItem,
            this.mi_connectionCircles,
            this.showDPIToolStripMenuItem,
            this.mi_updateParameters});
            this.mi_debug.Name = "mi_debug";
            this.mi_debug.Size = new System.Drawing.Size(68, 24);
            this.mi_debug.Text = "Debug";
            // 
            // mi_anallang
            // 
            this.mi_anallang.Name = "mi_anallang";
            this.mi_anallang.Size = new System.Drawing.Size(254, 26);
            this.mi_anallang.Text = "Analyze Language";
            this.mi_anallang.Click += new System.EventHandler(this.mi_anallang_Click);
            // 
            // mi_resetbuild
            // 
            this.mi_resetbuild.Name = "mi_resetbuild";
            this.mi_resetbuild.Size = new System.Drawing.Size(254, 26);
            this.mi_resetbuild.Text = "Reset Build";
            this.mi_resetbuild.Click += new System.EventHandler(this.mi_resetbuild_Click);
            // 
            // mi_debugtooltip
            // 
            this.mi_debugtooltip.Name = "mi_debugtooltip";
            this.mi_debugtooltip.Size = new System.Drawing.Size(254, 26);
            this.mi_debugtooltip.Text = "Debug Tooltip Area";
            this.mi_debugtooltip.Click += new System.EventHandler(this.mi_debugtooltip_Click);
            // 
            // mi_procunitinfo
            // 
            this.mi_procunitinfo.Name = "mi_procunitinfo";
            this.mi_procunitinfo.Size = new System.Drawing.Size(254, 26);
            this.mi_procunitinfo.Text = "Process Unit Info";
            this.mi_procunitinfo.Click += new System.EventHandler(this.mi_procunitinfo_Click);
            // 
            // gCCollectToolStripMenuItem
            // 
            this.gCCollectToolStripMenuItem.Name = "gCCollectToolStripMenuItem";
            this.gCCollectToolStripMenuItem.Size = new System.Drawing.Size(254, 26);
            this.gCCollectToolStripMenuItem.Text = "GC.Collect";
            this.gCCollectToolStripMenuItem.Click += new System.EventHandler(this.gCCollectToolStripMenuItem_Click);
            // 
            // mi_connectionCircles
            // 
            this.mi_connectionCircles.Name = "mi_connectionCircles";
            this.mi_connectionCircles.Size = new System.Drawing.Size(254, 26);
            this.mi_connectionCircles.Text = "Show Connection Circles";
            this.mi_connectionCircles.Click += new System.EventHandler(this.mi_connectionCircles_Click);
            // 
            // showDPIToolStripMenuItem
            // 
            this.showDPIToolStripMenuItem.Name = "showDPIToolStripMenuItem";
            this.showDPIToolStripMenuItem.Size = new System.Drawing.Size(254, 26);
            this.showDPIToolStripMenuItem.Text = "Show DPI";
            this.showDPIToolStripMenuItem.Click += new System.EventHandler(this.showDPIToolStripMenuItem_Click);
            // 
            // mi_updateParameters
            // 
            this.mi_updateParameters.Name = "mi_updateParameters";
            this.mi_updateParameters.Size = new System.Drawing.Size(254, 26);
            this.mi_updateParameters.Text = "Update parameters";
            this.mi_updateParameters.Click += new System.EventHandler(this.mi_updateParameters_Click);
            // 
            // ss
            // 
            this.ss.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.ss.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ts_log,
            this.lb_status,
            this.lb_model,
            this.bt_messagepane,
            this.lb_graphicsStatus});
            this.ss.Location = new System.Drawing.Point(0, 661);
            this.ss.Name = "ss";
            this.ss.Padding = new System.Windows.Forms.Padding(1, 0, 19, 0);
            this.ss.Size = new System.Drawing.Size(1360, 26);
            this.ss.TabIndex = 2;
            this.ss.Text = "statusStrip1";
            // 
            // ts_log
            // 
            this.ts_log.Name = "ts_log";
            this.ts_log.Size = new System.Drawing.Size(0, 20);
            // 
            // lb_status
            // 
            this.lb_status.Name = "lb_status";
            this.lb_status.Size = new System.Drawing.Size(1140, 20);
            this.lb_status.Spring = true;
            this.lb_status.Text = "Ready for model setup";
            this.lb_status.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lb_status.TextChanged += new System.EventHandler(this.lb_status_TextChanged);
            // 
            // lb_model
            // 
            this.lb_model.Margin = new System.Windows.Forms.Padding(10, 3, 0, 2);
            this.lb_model.Name = "lb_model";
            this.lb_model.Size = new System.Drawing.Size(71, 21);
            this.lb_model.Text = "lb_model";
            // 
            // bt_messagepane
            // 
            this.bt_messagepane.AutoSize = false;
            this.bt_messagepane.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.None;
            this.bt_messagepane.DropDownButtonWidth = 0;
            this.bt_messagepane.Image = ((System.Drawing.Image)(resources.GetObject("bt_messagepane.Image")));
            this.bt_messagepane.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.bt_messagepane.Name = "bt_messagepane";
            this.bt_messagepane.Size = new System.Drawing.Size(30, 24);
            this.bt_messagepane.Text = " ";
            this.bt_messagepane.Click += new System.EventHandler(this.bt_messagepane_Click);
            this.bt_messagepane.Paint += new System.Windows.Forms.PaintEventHandler(this.bt_messagepane_Paint);
            // 
            // lb_graphicsStatus
            // 
            this.lb_graphicsStatus.Name = "lb_graphicsStatus";
            this.lb_graphicsStatus.Size = new System.Drawing.Size(89, 20);
            this.lb_graphicsStatus.Text = "Zoom 100%";
            // 
            // sfd_savetsv
            // 
            this.sfd_savetsv.Filter = "*.tsv|*.tsv";
            // 
            // pn_popupundo
            // 
            this.pn_popupundo.BackColor = System.Drawing.Color.Yellow;
            this.pn_popupundo.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pn_popupundo.Controls.Add(this.lb_undo);
            this.pn_popupundo.Controls.Add(this.lb_undopopuptext);
            this.pn_popupundo.Location = new System.Drawing.Point(209, 86);
            this.pn_popupundo.Margin = new System.Windows.Forms.Padding(4);
            this.pn_popupundo.Name = "pn_popupundo";
            this.pn_popupundo.Size = new System.Drawing.Size(270, 32);
            this.pn_popupundo.TabIndex = 1;
            this.pn_popupundo.Visible = false;
            // 
            // lb_undo
            // 
            this.lb_undo.AutoSize = true;
            this.lb_undo.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.lb_undo.ForeColor = System.Drawing.Color.Navy;
            this.lb_undo.Location = new System.Drawing.Point(211, 7);
            this.lb_undo.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lb_undo.Name = "lb_undo";
            this.lb_undo.Size = new System.Drawing.Size(40, 17);
            this.lb_undo.TabIndex = 1;
            this.lb_undo.Text = "undo";
            this.lb_undo.Click += new System.EventHandler(this.lb_undo_Click);
            // 
            // lb_undopopuptext
            // 
            this.lb_undopopuptext.AutoSize = true;
            this.lb_undopopuptext.Location = new System.Drawing.Point(4, 7);
            this.lb_undopopuptext.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lb_undopopuptext.Name = "lb_undopopuptext";
            this.lb_undopopuptext.Size = new System.Drawing.Size(158, 17);
            this.lb_undopopuptext.TabIndex = 0;
            this.lb_undopopuptext.Text = "Some text pops up here";
            // 
            // lb_statusCopy
            // 
            this.lb_statusCopy.AutoSize = true;
            this.lb_statusCopy.Location = new System.Drawing.Point(81, 90);
            this.lb_statusCopy.Name = "lb_statusCopy";
            this.lb_statusCopy.Size = new System.Drawing.Size(97, 17);
            this.lb_statusCopy.TabIndex = 4;
            this.lb_statusCopy.Text = "lb_statusCopy";
            this.lb_statusCopy.Visible = false;
            // 
            // tm_saveTimer
            // 
            this.tm_saveTimer.Interval = 1000;
            this.tm_saveTimer.Tick += new System.EventHandler(this.tm_saveTimer_Tick);
            // 
            // _errorpanel
            // 
            this._errorpanel.BackColor = System.Drawing.Color.LightBlue;
            this._errorpanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this._errorpanel.Location = new System.Drawing.Point(0, 474);
            this._errorpanel.Margin = new System.Windows.Forms.Padding(5);
            this._errorpanel.Name = "_errorpanel";
            this._errorpanel.Size = new System.Drawing.Size(1360, 187);
            this._errorpanel.TabIndex = 3;
            this._errorpanel.Visible = false;
            // 
            // tp_game
            // 
            this.tp_game.BlinkTime = 0;
            this.tp_game.ButtonVisible = true;
            this.tp_game.Controls.Add(this.theSumoPanel1);
            this.tp_game.Location = new System.Drawing.Point(563, 350);
            this.tp_game.Name = "tp_game";
            this.tp_game.Owner = null;
            this.tp_game.Padding = new System.Windows.Forms.Padding(10);
            this.tp_game.Size = new System.Drawing.Size(265, 97);
            this.tp_game.TabIndex = 6;
            this.tp_game.Title = "dyTabPage";
            // 
            // theSumoPanel1
            // 
            this.theSumoPanel1.BackColor = System.Drawing.Color.White;
            this.theSumoPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.theSumoPanel1.Location = new System.Drawing.Point(10, 10);
            this.theSumoPanel1.Margin = new System.Windows.Forms.Padding(0);
            this.theSumoPanel1.Name = "theSumoPanel1";
            this.theSumoPanel1.Size = new System.Drawing.Size(245, 77);
            this.theSumoPanel1.TabIndex = 0;
            // 
            // tp_base
            // 
            this.tp_base.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.tp_base.BlinkTime = 0;
            this.tp_base.ButtonVisible = true;
            this.tp_base.Controls.Add(this._welcome);
            this.tp_base.Controls.Add(this.lb_machinecode);
            this.tp_base.Controls.Add(this.tb_machinecode);
            this.tp_base.Location = new System.Drawing.Point(233, 28);
            this.tp_base.Margin = new System.Windows.Forms.Padding(4);
            this.tp_base.Name = "tp_base";
            this.tp_base.Owner = null;
            this.tp_base.Size = new System.Drawing.Size(741, 319);
            this.tp_base.TabIndex = 1;
            this.tp_base.Title = "dyTabPage";
            this.tp_base.Resize += new System.EventHandler(this.tp_base_Resize);
            // 
            // _welcome
            // 
            this._welcome.Dock = System.Windows.Forms.DockStyle.Fill;
            this._welcome.Location = new System.Drawing.Point(0, 0);
            this._welcome.Margin = new System.Windows.Forms.Padding(5);
            this._welcome.Name = "_welcome";
            this._welcome.Size = new System.Drawing.Size(741, 319);
            this._welcome.TabIndex = 3;
            // 
            // lb_machinecode
            // 
            this.lb_machinecode.AutoSize = true;
            this.lb_machinecode.Location = new System.Drawing.Point(5, 262);
            this.lb_machinecode.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lb_machinecode.Name = "lb_machinecode";
            this.lb_machinecode.Size = new System.Drawing.Size(92, 17);
            this.lb_machinecode.TabIndex = 2;
            this.lb_machinecode.Text = "machinecode";
            this.lb_machinecode.Visible = false;
            // 
            // tb_machinecode
            // 
            this.tb_machinecode.BackColor = System.Drawing.Color.White;
            this.tb_machinecode.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.tb_machinecode.Location = new System.Drawing.Point(108, 255);
            this.tb_machinecode.Margin = new System.Windows.Forms.Padding(4);
            this.tb_machinecode.Name = "tb_machinecode";
            this.tb_machinecode.ReadOnly = true;
            this.tb_machinecode.Size = new System.Drawing.Size(133, 15);
            this.tb_machinecode.TabIndex = 1;
            this.tb_machinecode.Text = "MachineCode";
            this.tb_machinecode.Visible = false;
            // 
            // tc
            // 
            this.tc.ButtonHeight = 42;
            this.tc.ButtonWidth = 180;
            this.tc.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tc.FirstButtonX = 0;
            this.tc.Location = new System.Drawing.Point(0, 28);
            this.tc.Logo = null;
            this.tc.Margin = new System.Windows.Forms.Padding(4);
            this.tc.Name = "tc";
            this.tc.SelectedTabIndex = 0;
            this.tc.Size = new System.Drawing.Size(1360, 633);
            this.tc.TabIndex = 0;
            // 
            // tp_drawingboard
            // 
            this.tp_drawingboard.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.tp_drawingboard.BlinkTime = 0;
            this.tp_drawingboard.ButtonVisible = true;
            this.tp_drawingboard.Controls.Add(this.dboard);
            this.tp_drawingboard.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tp_drawingboard.Location = new System.Drawing.Point(0, 0);
            this.tp_drawingboard.Name = "tp_drawingboard";
            this.tp_drawingboard.Owner = this.tc;
            this.tp_drawingboard.Size = new System.Drawing.Size(1360, 590);
            this.tp_drawingboard.TabIndex = 0;
            this.tp_drawingboard.Title = "drawingboard";
            // 
            // dboard
            // 
            this.dboard.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.dboard.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dboard.Location = new System.Drawing.Point(0, 0);
            this.dboard.Margin = new System.Windows.Forms.Padding(4);
            this.dboard.MyTabIndex = 0;
            this.dboard.Name = "dboard";
            this.dboard.NotesChanged = false;
            this.dboard.PanelSelected = false;
            this.dboard.Size = new System.Drawing.Size(1360, 590);
            this.dboard.TabIndex = 0;
            // 
            // tp_modelsetup
            // 
            this.tp_modelsetup.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.tp_modelsetup.BlinkTime = 0;
            this.tp_modelsetup.ButtonVisible = true;
            this.tp_modelsetup.Controls.Add(this.msetup);
            this.tp_modelsetup.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tp_modelsetup.Location = new System.Drawing.Point(0, 0);
            this.tp_modelsetup.Name = "tp_modelsetup";
            this.tp_modelsetup.Owner = this.tc;
            this.tp_modelsetup.Size = new System.Drawing.Size(763, 373);
            this.tp_modelsetup.TabIndex = 1;
            this.tp_modelsetup.Title = "modelsetup";
            // 
            // msetup
            // 
            this.msetup.Dock = System.Windows.Forms.DockStyle.Fill;
            this.msetup.Location = new System.Drawing.Point(0, 0);
            this.msetup.Margin = new System.Windows.Forms.Padding(4);
            this.msetup.MyTabIndex = 0;
            this.msetup.Name = "msetup";
            this.msetup.PanelSelected = false;
            this.msetup.Project = null;
            this.msetup.ShowAdvancedParameters = false;
            this.msetup.Size = new System.Drawing.Size(763, 373);
            this.msetup.TabIndex = 1;
            // 
            // tp_input
            // 
            this.tp_input.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.tp_input.BlinkTime = 0;
            this.tp_input.ButtonVisible = true;
            this.tp_input.Controls.Add(this.inputsetup);
            this.tp_input.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tp_input.Location = new System.Drawing.Point(0, 0);
            this.tp_input.Name = "tp_input";
            this.tp_input.Owner = this.tc;
            this.tp_input.Size = new System.Drawing.Size(769, 490);
            this.tp_input.TabIndex = 3;
            this.tp_input.Title = "inputsetup";
            // 
            // inputsetup
            // 
            this.inputsetup.Dock = System.Windows.Forms.DockStyle.Fill;
            this.inputsetup.Dynamics = false;
            this.inputsetup.Location = new System.Drawing.Point(0, 0);
            this.inputsetup.Margin = new System.Windows.Forms.Padding(4);
            this.inputsetup.MyTabIndex = 0;
            this.inputsetup.Name = "inputsetup";
            this.inputsetup.PanelSelected = false;
            this.inputsetup.Size = new System.Drawing.Size(769, 490);
            this.inputsetup.TabIndex = 3;
            // 
            // tp_inputconstants
            // 
            this.tp_inputconstants.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.tp_inputconstants.BlinkTime = 0;
            this.tp_inputconstants.ButtonVisible = true;
            this.tp_inputconstants.Controls.Add(this.inputconstants);
            this.tp_inputconstants.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tp_inputconstants.Location = new System.Drawing.Point(0, 0);
            this.tp_inputconstants.Name = "tp_inputconstants";
            this.tp_inputconstants.Owner = this.tc;
            this.tp_inputconstants.Size = new System.Drawing.Size(769, 490);
            this.tp_inputconstants.TabIndex = 3;
            this.tp_inputconstants.Title = "inputconstantssetup";
            // 
            // inputconstants
            // 
            this.inputconstants.Dock = System.Windows.Forms.DockStyle.Fill;
            this.inputconstants.ExpandedArray = null;
            this.inputconstants.Location = new System.Drawing.Point(0, 0);
            this.inputconstants.Margin = new System.Windows.Forms.Padding(4);
            this.inputconstants.MyTabIndex = 0;
            this.inputconstants.Name = "inputconstants";
            this.inputconstants.PanelSelected = false;
            this.inputconstants.Project = null;
            this.inputconstants.ShowAdvancedParameters = false;
            this.inputconstants.Size = new System.Drawing.Size(769, 490);
            this.inputconstants.TabIndex = 3;
            // 
            // tp_monitor
            // 
            this.tp_monitor.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.tp_monitor.BlinkTime = 0;
            this.tp_monitor.ButtonVisible = true;
            this.tp_monitor.Controls.Add(this.monitor);
            this.tp_monitor.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tp_monitor.Location = new System.Drawing.Point(0, 0);
            this.tp_monitor.Name = "tp_monitor";
            this.tp_monitor.Owner = this.tc;
            this.tp_monitor.Size = new System.Drawing.Size(769, 468);
            this.tp_monitor.TabIndex = 4;
            this.tp_monitor.Title = "not-monitor";
            // 
            // monitor
            // 
            this.monitor.BackColor = System.Drawing.Color.White;
            this.monitor.Dock = System.Windows.Forms.DockStyle.Fill;
            this.monitor.Location = new System.Drawing.Point(0, 0);
            this.monitor.Margin = new System.Windows.Forms.Padding(4);
            this.monitor.MyTabIndex = 0;
            this.monitor.Name = "monitor";
            this.monitor.PanelSelected = false;
            this.monitor.Project = null;
            this.monitor.Size = new System.Drawing.Size(769, 468);
            this.monitor.TabIndex = 4;
            // 
            // tp_plantwide
            // 
            this.tp_plantwide.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.tp_plantwide.BlinkTime = 0;
            this.tp_plantwide.ButtonVisible = true;
            this.tp_plantwide.Controls.Add(this.plantwide);
            this.tp_plantwide.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tp_plantwide.Location = new System.Drawing.Point(0, 0);
            this.tp_plantwide.Name = "tp_plantwide";
            this.tp_plantwide.Owner = this.tc;
            this.tp_plantwide.Size = new System.Drawing.Size(769, 468);
            this.tp_plantwide.TabIndex = 2;
            this.tp_plantwide.Title = "plantwide";
            // 
            // plantwide
            // 
            this.plantwide.Dock = System.Windows.Forms.DockStyle.Fill;
            this.plantwide.Location = new System.Drawing.Point(0, 0);
            this.plantwide.Margin = new System.Windows.Forms.Padding(4);
            this.plantwide.MyTabIndex = 0;
            this.plantwide.Name = "plantwide";
            this.plantwide.PanelSelected = false;
            this.plantwide.Project = null;
            this.plantwide.Size = new System.Drawing.Size(769, 468);
            this.plantwide.TabIndex = 3;
            // 
            // tp_simulate
            // 
            this.tp_simulate.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.tp_simulate.BlinkTime = 0;
            this.tp_simulate.ButtonVisible = true;
            this.tp_simulate.Controls.Add(this.sim);
            this.tp_simulate.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tp_simulate.Location = new System.Drawing.Point(0, 0);
            this.tp_simulate.Name = "tp_simulate";
            this.tp_simulate.Owner = this.tc;
            this.tp_simulate.Size = new System.Drawing.Size(769, 468);
            this.tp_simulate.TabIndex = 5;
            this.tp_simulate.Title = "simulate";
            // 
            // sim
            // 
            this.sim.Dock = System.Windows.Forms.DockStyle.Fill;
            this.sim.HasRun = false;
            this.sim.Location = new System.Drawing.Point(0, 0);
            this.sim.Margin = new System.Windows.Forms.Padding(4);
            this.sim.MyTabIndex = 0;
            this.sim.Name = "sim";
            this.sim.PanelSelected = false;
            this.sim.Size = new System.Drawing.Size(769, 468);
            this.sim.TabIndex = 5;
            // 
            // mi_customlib
            // 
            this.mi_customlib.Name = "mi_customlib";
            this.mi_customlib.Size = new System.Drawing.Size(231, 26);
            this.mi_customlib.Text = "custom process code";
            this.mi_customlib.Click += new System.EventHandler(this.mi_customlib_Click);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1360, 687);
            this.Controls.Add(this._errorpanel);
            this.Controls.Add(this.tp_game);
            this.Controls.Add(this.lb_statusCopy);
            this.Controls.Add(this.tp_base);
            this.Controls.Add(this.tc);
            this.Controls.Add(this.pn_popupundo);
            this.Controls.Add(this.menu);
            this.Controls.Add(this.ss);
            this.KeyPreview = true;
            this.MainMenuStrip = this.menu;
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "sumo gui";
            this.Activated += new System.EventHandler(this.MainForm_Activated);
            this.Shown += new System.EventHandler(this.MainForm_Shown);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.MainForm_KeyUp);
            this.Resize += new System.EventHandler(this.MainForm_Resize);
            this.menu.ResumeLayout(false);
            this.menu.PerformLayout();
            this.ss.ResumeLayout(false);
            this.ss.PerformLayout();
            this.pn_popupundo.ResumeLayout(false);
            this.pn_popupundo.PerformLayout();
            this.tp_game.ResumeLayout(false);
            this.tp_base.ResumeLayout(false);
            this.tp_base.PerformLayout();
            this.tp_drawingboard.ResumeLayout(false);
            this.tp_modelsetup.ResumeLayout(false);
            this.tp_input.ResumeLayout(false);
            this.tp_inputconstants.ResumeLayout(false);
            this.tp_monitor.ResumeLayout(false);
            this.tp_plantwide.ResumeLayout(false);
            this.tp_simulate.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
