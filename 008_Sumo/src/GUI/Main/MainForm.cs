/*
 * Builds the main window. The constructor installs a DPI handler, hands the engine to GSE and
 * hides the form, then creates the designer controls and wires menu, timer, notes and
 * welcome-screen events. Any failure in that setup is logged, shown and rethrown. After that it
 * keeps the model builder, re-attaches the tab pages and asks Windows to keep the system awake.
 * The rest covers the save-state flag, add-on and image-export menu actions, and merging extra
 * chart XML into the current project and the chart tabs of the output-setup and simulation panels.
 */
using Sumo.GUI.Basic.Drawingboards;
using Sumo.Logic.Plants;
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.Examples;
using Sumo.Support.Logging;
using Sumo.Translation;
using SumoGUITools.Support;
using AlriBex.Support;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using String = System.String;

namespace Sumo.GUI.Main
{
	internal partial class MainForm : Form
	{
		public bool Initialized = false;
		private WorkingTable _table;
		private BackgroundModelBuilder _builder = null;
		private BasicProjectFactory _projectFactory;
		private bool _quiting = false;
		/// <summary>
		/// Static, so every instance and outside code read the same project through CurrentProject.
		/// The property has no setter, so only code inside this class can change it.
		/// </summary>
		private static BasicProject _currentProject;

		public static BasicProject CurrentProject
		{
			get { return _currentProject; }
		}

		public BackgroundModelBuilder Builder
		{
			get { return _builder; }
		}

		public ExampleCollection Examples
		{
			get { return _examples; }
		}

		LoadingForm form_splash;
		private BasicDrawingBoard _basicDrawingBoard;
		private TrackBar _zoombar = new TrackBar();
		private ExampleCollection _examples = new ExampleCollection();
		private StatusBarMgr _statusMgr;

		AdvancedCoreWindow form_acw = new AdvancedCoreWindow();
		NoteForm form_notes = new NoteForm(true);
		NoteForm form_script = new NoteForm(false);

		/// <summary>
		/// Picks the branch in LoadExtraCharts. When true, new charts go straight to the monitor
		/// panel. When false, the chart tabs are first taken from the simulation panel and handed
		/// back afterwards.
		/// </summary>
		bool _chartsOnOutputSetup = true;

		internal DPIHandler _dpihandler;

		private WaitForFinish form_wff;
		private LoadingForm form_loading;
		private int _lcount;
		private bool _loadingFile;
		private bool _loaded;
		/// <summary>
		/// Declared volatile because the SaveState setter can run on threads other than "Main
		/// Thread", as its logging shows. Volatile makes reads see the latest value written from
		/// any of them.
		/// </summary>
		private volatile SaveState _savestate;
		private bool _forcedClear;
		private bool _initialized;
		private long _memory;
		private long _maxmemory;
		/// <summary>
		/// 1048576 is 1024 × 1024, the number of bytes in one mebibyte.
		/// </summary>
		private const long _mega = 1048576L;
		private bool _nocompile_forced;
		private bool _autosavemissed;

		private LinkedList<AutoSaveInfo> _autosaves = new LinkedList<AutoSaveInfo>();
		private string _autosavedir = "";
		private SettingsForm form_settings = new SettingsForm();

		private System.ComponentModel.IContainer components;
		internal Sumo.GUI.Basic.Panels.DyTabControl tc;
		private Sumo.GUI.Basic.Panels.DyTabPage tp_drawingboard;
		private Sumo.GUI.Basic.Panels.DyTabPage tp_plantwide;
		private Sumo.GUI.Panels.PlantConfiguration.DrawingBoard dboard;
		private Sumo.GUI.Basic.Panels.DyTabPage tp_modelsetup;
		private Sumo.GUI.Panels.ModelConfiguration.ModelSetup msetup;
		private System.Windows.Forms.ToolStripMenuItem mi_file;
		private System.Windows.Forms.ToolStripMenuItem mi_save;
		private System.Windows.Forms.ToolStripMenuItem mi_saveAs;
		private System.Windows.Forms.ToolStripMenuItem mi_saveForSupport;
		private System.Windows.Forms.ToolStripMenuItem mi_edit;
		private System.Windows.Forms.ToolStripMenuItem mi_undo;
		private System.Windows.Forms.ToolStripMenuItem mi_redo;
		private System.Windows.Forms.ToolStripMenuItem mi_delete;
		private System.Windows.Forms.ToolStripMenuItem mi_selectAll;
		private System.Windows.Forms.ToolStripMenuItem mi_clearSelection;
		private System.Windows.Forms.ToolStripMenuItem mi_copy;
		private System.Windows.Forms.ToolStripMenuItem mi_paste;
		private System.Windows.Forms.ToolStripMenuItem mi_view;
		private System.Windows.Forms.ToolStripMenuItem mi_pipenames;
		internal System.Windows.Forms.MenuStrip menu;
		private System.Windows.Forms.StatusStrip ss;
		private System.Windows.Forms.ToolStripStatusLabel ts_log;
		private System.Windows.Forms.SaveFileDialog sfd_savetsv;
		private Sumo.GUI.Basic.Panels.DyTabPage tp_input;
		private Sumo.GUI.Basic.Panels.DyTabPage tp_inputconstants;
		private Sumo.GUI.Basic.Panels.DyTabPage tp_monitor;
		private Sumo.GUI.Basic.Panels.DyTabPage tp_simulate;
		private Sumo.GUI.Panels.Simulation.Simulate sim;
		private Sumo.GUI.Panels.OutputConfiguration.Monitor monitor;
		private Sumo.GUI.Panels.PlantWide.PlantWideCode plantwide;
		private System.Windows.Forms.ToolStripStatusLabel lb_status;
		private System.Windows.Forms.Panel pn_popupundo;
		private System.Windows.Forms.Label lb_undo;
		private System.Windows.Forms.Label lb_undopopuptext;
		private Sumo.GUI.Panels.InputConfiguration.InputDynamicSetup inputsetup;
		private Sumo.GUI.Panels.InputConfiguration.InputConstantsSetup inputconstants;
		private System.Windows.Forms.ToolStripMenuItem mi_newProject;
		private System.Windows.Forms.ToolStripMenuItem mi_openProject;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
		private System.Windows.Forms.ToolStripMenuItem mi_quit;
		private System.Windows.Forms.ToolStripStatusLabel lb_graphicsStatus;
		internal System.Windows.Forms.ToolStripMenuItem mi_help;
		private System.Windows.Forms.ToolStripMenuItem mi_about;
		private System.Windows.Forms.ToolStripMenuItem mi_showProcUnitnames;
		private System.Windows.Forms.ToolStripMenuItem mi_anallang;
		private System.Windows.Forms.ToolStripMenuItem mi_resetbuild;
		private Sumo.GUI.Basic.Panels.DyTabPage tp_base;
		private System.Windows.Forms.TextBox tb_machinecode;
		private System.Windows.Forms.Label lb_machinecode;
		private System.Windows.Forms.ToolStripMenuItem mi_debugtooltip;
		private System.Windows.Forms.ToolStripMenuItem mi_directories;
		private System.Windows.Forms.ToolStripMenuItem mi_installdir;
		private System.Windows.Forms.ToolStripMenuItem mi_logdir;
		private System.Windows.Forms.ToolStripStatusLabel lb_model;
		private System.Windows.Forms.ToolStripMenuItem mi_procunitinfo;
		public System.Windows.Forms.ToolStripMenuItem mi_advanced;
		private System.Windows.Forms.ToolStripMenuItem mi_viewnametypes;
		private System.Windows.Forms.ToolStripMenuItem mi_switchtoGUInames;
		private System.Windows.Forms.ToolStripMenuItem mi_switchtoSUMOnames;
		private System.Windows.Forms.Timer tm_autosave;
		private Sumo.GUI.Basic.Panels.ProjectInfoPanel _errorpanel;
		private System.Windows.Forms.ToolStripSplitButton bt_messagepane;
		private Sumo.GUI.Panels.WelcomeToSumo.WelcomeScreen _welcome;
		private System.Windows.Forms.ToolStripMenuItem gCCollectToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem mi_options;
		private System.Windows.Forms.ToolStripMenuItem mi_unitsystem;
		private System.Windows.Forms.ToolStripMenuItem mi_zoomtype;
		private System.Windows.Forms.ToolStripMenuItem mi_zoomtopleft;
		private System.Windows.Forms.ToolStripMenuItem mi_zoommouse;
		private System.Windows.Forms.ToolStripMenuItem mi_language;
		private System.Windows.Forms.ToolStripMenuItem mi_usersettings;
		private System.Windows.Forms.ToolStripSeparator toolStripMenuItem2;
		private System.Windows.Forms.ToolStripSeparator toolStripMenuItem3;
		private System.Windows.Forms.ToolStripMenuItem mi_zoomToPlant;
		private System.Windows.Forms.ToolStripMenuItem mi_findUnitOrPipe;
		private System.Windows.Forms.ToolStripMenuItem mi_corewindow;
		private System.Windows.Forms.ToolStripMenuItem mi_projectdir;
		private System.Windows.Forms.ToolStripMenuItem mi_modellib;
		private System.Windows.Forms.ToolStripMenuItem mi_connectionCircles;
		private System.Windows.Forms.ToolStripMenuItem mi_saveasemail;
		private System.Windows.Forms.Label lb_statusCopy;
		public System.Windows.Forms.ToolStripMenuItem mi_debug;
		private System.Windows.Forms.ToolStripMenuItem mi_userscript;
		private System.Windows.Forms.ToolStripMenuItem showDPIToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem mi_updateParameters;
		private System.Windows.Forms.ToolStripMenuItem mi_notes;
		private System.Windows.Forms.ToolStripMenuItem mi_variableIdentifier;
		private System.Windows.Forms.ToolStripMenuItem mi_variablename;
		private System.Windows.Forms.ToolStripMenuItem mi_variablesymbol;
		private System.Windows.Forms.ToolStripSeparator toolStripMenuItem4;
		private System.Windows.Forms.ToolStripMenuItem mi_welcomepage;
		private System.Windows.Forms.Timer tm_saveTimer;
		private Sumo.GUI.Basic.Panels.DyTabPage tp_game;
		private Sumo.TheSumoGame.TheSumoPanel theSumoPanel1;
		private System.Windows.Forms.ToolStripMenuItem mi_tools;
		private System.Windows.Forms.ToolStripMenuItem mi_updateinitialconditions;
		private System.Windows.Forms.ToolStripMenuItem mi_customlib;

		public MainForm(BackgroundModelBuilder builder, Engine.ProtoEngine engine)
		{
			// The same DPIHandler instance is stored in both the GUI settings and this field, and
			// it exists before InitializeComponent builds the controls.
			SumoSettings.GUISettings.DPIHandler = _dpihandler = new DPIHandler(this);
			GSE.Engine = engine;
			// The form is both invisible and fully transparent at this point, so nothing shows
			// until later code reveals it.
			this.Visible = false;
			this.Opacity = 0;
			try
			{
				// The name is set only if the thread has none. The SaveState setter compares
				// against this exact string, so renaming it would make every change look
				// off-thread and log a stack trace.
				if (Thread.CurrentThread.Name == null)
					Thread.CurrentThread.Name = "Main Thread";


				InitializeComponent();

				mi_anallang.Visible = false;

				tm_autosave.Tick += tm_autosave_Tick;
				mi_save.Click += mi_save_Click;
				mi_saveAs.Click += mi_saveAs_Click;
				mi_saveasemail.Click += mi_saveasemail_Click;
				mi_saveForSupport.Click += mi_saveForSupport_Click;
				// Debug-menu entry with Ctrl+Shift+L that lets the user pick a .sumochart file and
				// merge its charts into the open project.
				ToolStripMenuItem extra = new ToolStripMenuItem("Load Extra Charts");
				mi_debug.DropDownItems.Add(extra);
				extra.ShortcutKeys = (Keys.L | Keys.Shift | Keys.Control);
				extra.Click += mi_loadExtraChart_Click;

				// This item is created in a field initializer rather than by InitializeComponent,
				// so it must be added to the Advanced menu here by hand.
				mi_exportDrawingboardImage.Click += mi_exportDrawingboardImage_Click;
				mi_exportDrawingboardImage.Text = "export drawingboard image";
				mi_advanced.DropDownItems.Add(mi_exportDrawingboardImage);

				// Adds one item per process code that is both an add-on and active. Its text is
				// the file name without extension, and its Tag holds the full path that
				// mi_openaddon_Click later reads back. The submenu is added only when at least one
				// such item exists.
				List<ToolStripMenuItem> extraOpenDirectories = new List<ToolStripMenuItem>();
				foreach(var pc in GSE.Settings.ProcessCodes)
				{
					if(pc.Source == ProcessCodeSource.AddOn && pc.Active)
					{
						ToolStripMenuItem tsmi = new ToolStripMenuItem(Path.GetFileNameWithoutExtension(pc.Path));
						tsmi.Tag = pc.Path;
						tsmi.Click += mi_openaddon_Click;
						extraOpenDirectories.Add(tsmi);
					}
				}

				if(extraOpenDirectories.Count > 0)
				{
					var subMenu = new ToolStripMenuItem();
					// The submenu text comes from LanguageSupport through a translation key
					// instead of being set directly.
					LanguageSupport.Instance().AddControl(subMenu, LanguageSupport.MenuItemText, "@TR_GUI_LABEL_MENUITEM_DIRECTORIES_ADDONS");
					foreach(var tsmi in extraOpenDirectories)
					{
						subMenu.DropDownItems.Add(tsmi);
					}
					mi_directories.DropDownItems.Add(subMenu);
				}


				// Permanent registrations on the error panel and welcome screen. For example,
				// choosing a recent project runs LoadNewProject, and the new/open buttons reuse
				// the File menu handlers.
				_errorpanel.ProjectInfoPanelClose.RegisterPermanent(_errorpanel_ProjectInfoPanelClose);
				_welcome.WE_RecentProject.RegisterPermanent(LoadNewProject);
				_welcome.WE_NewProject.RegisterPermanent(mi_newProject_Click);
				_welcome.WE_OpenProject.RegisterPermanent(mi_openProject_Click);
				_welcome.WE_ManualClicked.RegisterPermanent(_welcome_WE_ManualClicked);
				_welcome.WE_LicenseExtend.RegisterPermanent(_welcome_WE_LicenseExtend);

				this.Icon = ImageCache.Icon;
			}
			catch (Exception e)
			{
				// The exception is logged and shown, then rethrown with "throw;" so its stack
				// trace is kept and construction fails. The code after the try block never runs in
				// that case.
				GSE.Logger.LogException(e);
				SumoMessageBox.Show("Sumo failed to start. Please contact support@vendor.example.\n" + e.Message);
				throw;
			}

			_builder = builder;

			// Must run after InitializeComponent, because it uses the tab pages and the tab
			// control created there.
			FixTabControl();

			// ES_CONTINUOUS with ES_SYSTEM_REQUIRED asks Windows to keep the system from sleeping
			// until the state is changed again. A return of 0 means failure, which is only logged,
			// and startup continues.
			if (0 == NativeMethods.SetThreadExecutionState(NativeMethods.ES_CONTINUOUS | NativeMethods.ES_SYSTEM_REQUIRED))
				GSE.Logger.LogError("GUI_OPERATION", "SetThreadExecutionState failed");
			// Power-mode changes are only written to the log, and nothing else reacts to them.
			Microsoft.Win32.SystemEvents.PowerModeChanged += SystemEvents_PowerModeChanged;

			// When the notes window loses focus, its RTF text is copied into the plant setup.
			form_notes.FocusChanged.RegisterPermanent(form_notes_FocusChanged);
		}

		private bool _firstSave = true;

		/// <summary>
		/// Detaches every tab page from its owner and then re-attaches it to tc in the same order.
		/// It then sets each page's button visibility and hides all pages.
		/// </summary>
		private void FixTabControl()
		{
			tp_drawingboard.Owner = null;
			tp_modelsetup.Owner = null;
			tp_plantwide.Owner = null;
			tp_inputconstants.Owner = null;
			tp_input.Owner = null;
			tp_monitor.Owner = null;
			tp_simulate.Owner = null;
			tp_game.Owner = null;

			tp_drawingboard.Owner = tc;
			tp_modelsetup.Owner = tc;
			tp_plantwide.Owner = tc;
			tp_inputconstants.Owner = tc;
			tp_input.Owner = tc;
			tp_monitor.Owner = tc;
			tp_simulate.Owner = tc;
			tp_game.Owner = tc;


			// Every INI key defaults to false, so a missing entry hides that button. The
			// model-setup button is also hidden when the command line asks for no model options,
			// and three of the buttons additionally require their page to be enabled.
			tp_modelsetup.ButtonVisible = !GSE.CommandLineArguments.NoModelOptions && GSE.Settings.INI.GetBoolean("ModelSetup_Visible", false) && tp_modelsetup.Enabled;
			tp_drawingboard.ButtonVisible = GSE.Settings.INI.GetBoolean("Configure_Visible", false) && tp_drawingboard.Enabled;
			tp_plantwide.ButtonVisible = GSE.Settings.INI.GetBoolean("Plantwide_Visible", false) && tp_plantwide.Enabled;
			// The dynamic and constant input pages share one INI key, so they are always shown or
			// hidden together.
			tp_inputconstants.ButtonVisible = tp_input.ButtonVisible = GSE.Settings.INI.GetBoolean("InputSetup_Visible", false);
			tp_monitor.ButtonVisible = GSE.Settings.INI.GetBoolean("OutputSetup_Visible", false);
			// The game page's button is hidden whatever the settings say.
			tp_game.ButtonVisible = false;

			tc.HideAllPages();
			tc.ResetMap();


		}

		/// <summary>
		/// Every change is logged with the calling thread's name. When that name is not "Main
		/// Thread", the full stack trace is logged too, to trace off-thread writers.
		/// </summary>
		private SaveState SaveState
		{
			get { return _savestate; }
			set
			{
				GSE.Logger.LogDebug("SAVE", String.Format("Setting Save State to {0} from thread {1}", value, Thread.CurrentThread.Name));
				if (Thread.CurrentThread.Name != "Main Thread")
				{
					GSE.Logger.LogDebug("SAVE", Environment.StackTrace);
				}
				_savestate = value;
			}
		}

		/// <summary>
		/// Tag holds the add-on path that the constructor stored, and that path is passed unchanged
		/// to Process.Start.
		/// </summary>
		private void mi_openaddon_Click(object sender, EventArgs e)
		{
			Process.Start((sender as ToolStripMenuItem).Tag as string);
		}

		/// <summary>
		/// Input ending in "%" is a percentage of the larger plant dimension. For example, with
		/// plant boundaries 400 × 250, "150%" gives 1.5 × 400 = 600, then 600.5 truncates to 600.
		/// The + 0.5 rounds positive values to the nearest integer. Any other text goes to
		/// SumoConverter.ToInt with 8000 as its second argument. The result is written as image.png
		/// in the project data folder.
		/// </summary>
		private void mi_exportDrawingboardImage_Click(object sender, EventArgs e)
		{
			String result = Microsoft.VisualBasic.Interaction.InputBox("Set Image zoom:", "Export Drawingboard Image", "100%", -1, -1);
			int imgZoom;
			if (result.EndsWith("%"))
			{
				var boundaries = GSE.WorkingTable.GetPlantBoundaries();
				float max = (float)Math.Max(boundaries.Width, boundaries.Height);
				imgZoom = (int)(SumoConverter.ToDouble(result.Substring(0, result.Length - 1), 100) * max * 0.01 + 0.5);
			}
			else
			{
				imgZoom = SumoConverter.ToInt(result, 8000);
			}
			PlantView.ExportPlantImage(System.IO.Path.Combine(CurrentProject.ProjectDataPath, "image.png"), false, imgZoom, PlantView.PlantImageType.HighRes);
		}

		/// <summary>
		/// The chosen file is read whole as text and passed to LoadExtraCharts. The reader is
		/// closed by the using block even if loading throws.
		/// </summary>
		private void mi_loadExtraChart_Click(object sender, EventArgs e)
		{
			OpenFileDialog ofd = new OpenFileDialog();
			ofd.Filter = "Sumo Chart (*.sumochart)|*.sumochart";
			if (ofd.ShowDialog() == DialogResult.OK)
			{
				using (var sr = new StreamReader(ofd.FileName))
				{
					string xmlCode = sr.ReadToEnd();
					LoadExtraCharts(xmlCode);
				}
			}
		}
		/// <summary>
		/// start records how many outputs existed before loading, so only outputs appended by
		/// LoadCharts get added as charts. For example, with 3 existing outputs and 2 loaded,
		/// indices 3 and 4 are added. Errors are logged and shown to the user but not rethrown.
		/// </summary>
		public void LoadExtraCharts(string xmlCode)
		{
			var start = _currentProject.Results.Outputs.Count;
			try
			{
				var serializer = new BasicProjectSerializer(null);

				XmlDocument doc = new XmlDocument();
				// With a null resolver, the document loads without resolving external DTDs or
				// entities.
				doc.XmlResolver = null;
				doc.LoadXml(xmlCode);

				serializer.LoadCharts(doc, _currentProject);

				if (_chartsOnOutputSetup)
				{
					for (int i = start; i < _currentProject.Results.Outputs.Count; ++i)
					{
						monitor.AddChart(_currentProject.Results.Outputs[i]);
					}
				}
				else
				{
					// The monitor temporarily takes the simulation panel's chart tabs, gains the
					// new charts, and then gives the tabs back. This way both panels end up with
					// the same set of charts.
					monitor.SetCharts(sim.GetChartTabs());
					for (int i = start; i < _currentProject.Results.Outputs.Count; ++i)
					{
						monitor.AddChart(_currentProject.Results.Outputs[i]);
					}
					sim.SetCharts(monitor.GetChartTabs());
				}
			}
			catch (Exception ex)
			{
				GSE.Logger.LogException(ex);
				SumoMessageBox.Show(ex.Message);
			}
		}
		void form_notes_FocusChanged(object sender, bool e)
		{
			// The flag is false when the notes window loses focus, which is the only time its
			// content is saved.
			if (!e)
			{
				GSE.PlantSetup.SetNoteRtf(form_notes.GetRtf());
			}
		}

		DateTime _loadedProjectStamp = DateTime.Now;

		BackgroundWorker _backgroundExpander = new BackgroundWorker();
		ToolStripMenuItem mi_exportDrawingboardImage = new ToolStripMenuItem();
		System.Windows.Forms.Timer _loadtimer = new System.Windows.Forms.Timer();
		System.Windows.Forms.Timer _plantwideChecker = new System.Windows.Forms.Timer();
		System.Windows.Forms.Timer _performanceTimer = new System.Windows.Forms.Timer();
		bool _firstbuild = true;
		bool needinit = true;
		private string _expanding = "!";

		/// <summary>
		/// Only logs the new power mode, such as Suspend or Resume, for diagnostics.
		/// </summary>
		void SystemEvents_PowerModeChanged(object sender, Microsoft.Win32.PowerModeChangedEventArgs e)
		{
			GSE.Logger.LogInfo("GUI_OPERATION", "Powermode: " + e.Mode.ToString());
		}
	}
}
