/*
 * Runs the simulation tab: it builds the left control column (start button, reset and pause, start
 * and end dates, stop time and data communication interval with time units), hosts the drawing
 * board, scenario tabs and output chart tabs in a four-pane layout, and drives the engine from
 * them. A start either goes straight to a steady or dynamic run or pushes an ISimulationControl
 * (analyzer, optimizer, scenario analyzer, steady-plus-dynamic) onto _simcontrolstack. When the
 * engine reports SimulationFinished, the top controller is asked for its next run until it
 * declines and is popped. Core messages arrive through _engine_CoreMessageArrived and are routed
 * by code to the pause, continue, start and reset handlers. Init must run before the
 * engine-dependent handlers, since it assigns _table and _engine. Settings persist through
 * ObjectXML and FromXML, and stop-time and data-comm edits go through the UndoManager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Windows.Forms;
using System.Drawing;
using System.Diagnostics;
using System.IO;


using Sumo.GUI.Basic.Drawingboards;
using Sumo.GUI.Charts;
using Sumo.Support.Conversion;
using Sumo.GUI.Basic.Panels;
using Sumo.Logic.Plants;
using Sumo.GUI.Basic.Buttons;
using Sumo.Support.Logging;
using Sumo.GUI.Basic.InputFields;
using Sumo.Support.DataManipulation;
using Sumo.Logic.Optimization;
using AlriBex.Support;
using Sumo.GUI.Panels.Simulation.Commands;
using Sumo.Support.Undomanager;
using Sumo.Logic.Projects;
using Sumo.Engine;
using Sumo.GUI.Charts.ObjFuns;
using Sumo.Engine.Interfaces;
using Sumo.GUI.Basic.ProgressBars;
using Sumo.GUI.Panels.InputConfiguration.Commands;
using Sumo.Support.EventArguments;
using System.Xml;
using SumoGUITools.Support;
using Sumo.GUI.Charts.Timecharts;
using Sumo.GUI.Charts.Popups;
using Sumo.GUI.Basic.TableViews.OutputDescriptors;


namespace Sumo.GUI.Panels.Simulation
{
    partial class Simulate : SumoTabPanel, IVariablesListener
    {
        /// <summary>
        /// Button states applied by SetButtonState: only ReadyForSimulation enables report, reset,
        /// save, load and the time inputs; pause is handled separately.
        /// </summary>
        internal enum SimButtonsState { NoModel, ReadyForSimulation, SimulationRunning }

        /// <summary>
        /// Settings of the most recent run, kept as display strings rather than parsed values.
        /// </summary>
        public class LastSimSettings
        {
            public DateTime StartTime { get; set; }
            public string StartType { get; set; }
            public string StopTime { get; set; }
            public string StopUnit { get; set; }
            public string DataComm { get; set; }
            public string DataUnit { get; set; }
            public string Scenario { get; set; }

            public void Reset()
            {
                StartType = "none";
                // Chained assignment: DataComm and DataUnit become "-", and dash receives that
                // same "-", which is then copied to StopTime and StopUnit.
                string dash = DataUnit = DataComm = "-";
                StopUnit = StopTime = dash;
                Scenario = "";
                // DateTime.MinValue marks that no dynamic start time has been recorded.
                StartTime = DateTime.MinValue;
            }
        }

        /// <summary>
        /// Set from the engine's Initialized flag after starts, true after a state load and false
        /// after an array resize; Txt_StopTime_Changed uses it to bring the buttons back to ready.
        /// </summary>
        public bool HasRun { get; set; }
        public LastSimSettings LastSimulation { get; private set; }
        /// <summary>
        /// Sent verbatim to the core by SendScripts before the user script, but only when it is not
        /// blank.
        /// </summary>
        public string DTT_StartCommand { get; set; } = "";

        /// <summary>
        /// Drawing board attached by ConnectBDBToPanel; only the first non-null board is ever
        /// stored.
        /// </summary>
        private BasicDrawingBoard pn;

        private WorkingTable _table;
        private ProtoEngine _engine;
        private bool _isRunning = false;
        /// <summary>
        /// Raised by LoadSystemStateValue and DrawAllowedNow; ResumeDrawing checks it to decide
        /// whether to repaint through doResumeDrawing, which clears it again.
        /// </summary>
        private bool _refreshneeded = false;
        /// <summary>
        /// Pending BeginInvoke of doResumeDrawing; it is completed with EndInvoke before a new one
        /// is queued, so at most one is outstanding.
        /// </summary>
        IAsyncResult _endinvoke;
        /// <summary>
        /// Run progress as a fraction from OnCallbackEnded, e.g. time 30 of stop time 120 gives
        /// 0.25, shown as 25 percent.
        /// </summary>
        double _simprog = 0;
        /// <summary>
        /// True from the moment a start, reset or pause command is issued until the engine reports
        /// running or paused, or the command throws; CheckIfIsCoreBusy refuses clicks meanwhile.
        /// </summary>
        bool _coreIsBusy = false;
        Stopwatch _simTimer = new Stopwatch();
        /// <summary>
        /// Milliseconds per unit, indexed by the unit combo box index in the order Init adds the
        /// items (0 week to 4 second); e.g. 2 at index 2 (hour) gives 7,200,000 ms.
        /// </summary>
        private static double[] _toms = { 604800000, 86400000, 3600000, 60000, 1000 }; //1 week, 1 day, 1 hour, 1 minute, 1 second

        DyPanelTC _context;

        /// <summary>
        /// Set for the reset run so _engine_SimulationFinished does not save the system state for
        /// it.
        /// </summary>
        bool _resetRun = false;
        /// <summary>
        /// Shared count of error and warning messages; passing 100 stops the run and drops it to
        /// -999999 so another stop is not sent right after.
        /// </summary>
        int _errors;
        /// <summary>
        /// Set by codes 530022 and 530040; acted on once in _engine_CoreMessageStopped after the
        /// message burst ends.
        /// </summary>
        bool _arrayResized = false;

        SimButtonsState _lastbuttonstate;
        /// <summary>
        /// Counter kept by IncDynamicInputWithDate and DecDynamicInputWithDate; while above zero
        /// the date pickers and stop-time radio button are shown instead of the plain stop-time
        /// label.
        /// </summary>
        int _dynamicInputWithDate = 0;
        /// <summary>
        /// Highest steady-state progress broadcast so far; the timer reports only increases.
        /// </summary>
        double _steadyProgress = 0;
        bool _advanced = false;

        /// <summary>
        /// Last committed stop time text; used as the old value of the undo command and written to
        /// the project XML.
        /// </summary>
        string _lastStopTime;
        string _lastDataComm;
        int _lastStopUnit;
        int _lastDataUnit;
        /// <summary>
        /// After the first warning of a run is broadcast, further warnings are counted but not
        /// broadcast; OnEngineContinue clears both flags.
        /// </summary>
        bool _surpresswarnings;
        bool _surpresserrors;
        /// <summary>
        /// Scenario page last sent to the core; it gets the hover colour and is saved as the active
        /// scenario.
        /// </summary>
        ITCPage _lastScenarioPage;

        /// <summary>
        /// Start date from the date picker, trimmed by the thread-safe picker.
        /// </summary>
        public DateTime StartTime { get { return dtp_startdate.ThreadSafeTrimmedDateTime; } }

        /// <summary>
        /// Multi-run controllers; the top one chooses the next run each time a simulation finishes.
        /// </summary>
        Stack<ISimulationControl> _simcontrolstack = new Stack<ISimulationControl>();

        /// <summary>
        /// Objective function tab whose listeners ActivateOutputs registered, kept so
        /// InactivateOutputs can unregister the same one.
        /// </summary>
        ObjFunTab _registeredObjFun;
        public bool ComplexSimulationRunning {
            get {
                // True while any controller remains on the stack, i.e. during analysis,
                // optimization or steady-plus-dynamic sequences.
                return _simcontrolstack.Count > 0;
            }
        }

        /// <summary>
        /// Scenario per scenario tab page, including the "+" page that works as an add button.
        /// </summary>
        public Dictionary<Control, Scenario> Scenarios { get; private set; } = new Dictionary<Control, Scenario>();

        /// <summary>
        /// The scenario of the selected scenario tab, or null when no tab is selected.
        /// </summary>
        public Scenario CurrentScenario {
            get {
                if (tc_scenarios.SelectedTab == null) return null;
                return Scenarios[tc_scenarios.SelectedTab];
            }
        }

        /// <summary>
        /// Stop time in milliseconds, or NaN when the input is invalid.
        /// </summary>
        public double StopTime
        {
            get
            {
                if (rb_stoptime.ThreadSafeChecked)
                {
                    // Text is converted to a number; NaN or negative input gives NaN, then it is
                    // scaled by the chosen unit.
                    double t = SumoConverter.ToDouble(tb_stopTime.ThreadSafeText);
                    if (double.IsNaN(t) || t < 0) return double.NaN;
                    t *= _toms[cb_stunit.ThreadSafeSelectedIndex];
                    // Zero is accepted, but a positive time under 1 ms is not; e.g. 0.0001 seconds
                    // gives 0.1 ms and so NaN, while 0.5 seconds gives 500.
                    if (t != 0 && t < 1) return double.NaN;
                    return t;
                }
                else
                {
                    // In end-date mode the stop time is the span between the two pickers, clamped
                    // to 0 when the end precedes the start.
                    TimeSpan ts = dtp_enddate.ThreadSafeTrimmedDateTime - dtp_startdate.ThreadSafeTrimmedDateTime;
                    double result = ts.TotalMilliseconds;
                    return Math.Max(0, result);
                }
            }
        }

        /// <summary>
        /// Data communication interval in milliseconds, or NaN; unlike StopTime, zero is rejected,
        /// e.g. 1 with the hour unit gives 3,600,000.
        /// </summary>
        public double DataComm
        {
            get
            {
                double t = SumoConverter.ToDouble(tb_dataComm.ThreadSafeText);
                if (double.IsNaN(t) || t  <= 0) return double.NaN;
                t *= _toms[cb_dcunit.ThreadSafeSelectedIndex];
                if (t < 1) return double.NaN;
                return t;
            }
        }

        LoadStateForm form_loadstate = new LoadStateForm();
        
        
        
        /// <summary>
        /// Formats the steady-state progress percentage shown by the timer.
        /// </summary>
        DecimalFormatter _progressFormatter = new DecimalFormatter(1);

        ParameterSelection _parameterSelection;
        /// <summary>
        /// Its CollectionModified event creates the default and "+" scenario tabs the first time
        /// entries appear.
        /// </summary>
        public ParameterSelection ParameterSelection
        { get { return _parameterSelection; } }

        /// <summary>
        /// Switches the scenario tabs between basic and advanced mode; advanced scenarios run
        /// analysis or optimization.
        /// </summary>
        public bool Advanced
        {
            get
            {
                return _advanced;
            }
            set
            {
                // Only a real change re-lays out the scenarios.
                if (value != _advanced)
                {
                    _advanced = value;
                    UpdateScenariosLayout();
                }
            }
        }


        /// <summary>
        /// Context-menu entry created in code; tc_MouseClick fills its submenu with the recorded
        /// runs.
        /// </summary>
        ToolStripMenuItem mi_selectRun = new ToolStripMenuItem();
        /// <summary>
        /// Runs recorded since the last start or reset; each start adds the current meta, and
        /// tc_MouseClick offers them for restoring.
        /// </summary>
        public List<SimRunMeta> Runs { get; private set; } = new List<SimRunMeta>();
        ThreadSafeRadioButton rb_enddate = new ThreadSafeRadioButton();
        ThreadSafeRadioButton rb_stoptime = new ThreadSafeRadioButton();
        ThreadSafeDateTimePicker dtp_startdate = new ThreadSafeDateTimePicker();
        ThreadSafeDateTimePicker dtp_enddate = new ThreadSafeDateTimePicker();

        /// <summary>
        /// Start button whose click reports a mode number handled by isb_start_Clicked.
        /// </summary>
        internal WelmeroStartButton isb_start = new WelmeroStartButton();
        Label lb_datacomm = new Label();
        Label lb_startdate = new Label();
        Label lb_stoptime = new Label();

        private ToolStripMenuItem mi_clone = new ToolStripMenuItem();

        /// <summary>
        /// Raised after each engine callback once drawing has resumed.
        /// </summary>
        public AlriBex.Support.Event<CallbackEndedEventArgs> CallbackProcessed = new AlriBex.Support.Event<CallbackEndedEventArgs>(true);


        /// <summary>
        /// Builds the controls that are created in code, adds them to the left column and wires the
        /// events; Init must still be called before simulation use.
        /// </summary>
        public Simulate()
        {
            InitializeComponent();

            // The clone item is added here; it is shown only on the scenario tabs' context menu.
            cm_tabs.Items.Add(mi_clone);
            mi_clone.Click += new EventHandler(mi_clone_Click);

            isb_start.Clicked.RegisterPermanent(isb_start_Clicked);
            bt_reset.Icon = ImageCache.Reset;

            mi_selectRun.Text = "select run";
            cm_tabs.Items.Add(mi_selectRun);

            lb_startdate.Text = "start date";
            pn_dynamic.Controls.Add(isb_start);
            pn_dynamic.Controls.Add(lb_startdate);
            lb_datacomm.AutoSize = false;
            lb_stoptime.AutoSize = false;
            lb_datacomm.TextAlign = ContentAlignment.MiddleLeft;
            lb_stoptime.TextAlign = ContentAlignment.MiddleLeft;
            lb_startdate.TextAlign = ContentAlignment.MiddleLeft;
            lb_startdate.AutoSize = false;
            pn_dynamic.Controls.Add(dtp_startdate);
            dtp_startdate.Format = DateTimePickerFormat.Custom;
            dtp_startdate.CustomFormat = "yyyy.MM.dd. HH:mm";
            dtp_enddate.Format = DateTimePickerFormat.Custom;
            dtp_enddate.CustomFormat = "yyyy.MM.dd. HH:mm";
            dtp_enddate.Enabled = false;
            rb_enddate.Text = "end date";
            rb_enddate.AutoSize = false;
            rb_stoptime.AutoSize = false;
            rb_stoptime.Checked = true;
            pn_dynamic.Controls.Add(rb_enddate);
            pn_dynamic.Controls.Add(dtp_enddate);
            pn_dynamic.Controls.Add(rb_stoptime);
            pn_dynamic.Controls.Add(lb_datacomm);
            pn_dynamic.Controls.Add(this.tb_stopTime);
            pn_dynamic.Controls.Add(this.tb_dataComm);
            pn_dynamic.Controls.Add(this.cb_dcunit);
            pn_dynamic.Controls.Add(this.cb_stunit);
            pn_dynamic.Controls.Add(lb_stoptime);

            fp.SplitterMoved.RegisterPermanent(fp_SplitterMoved);
            tc_scenarios.TabSelected.RegisterPermanent(tc_scenarios_TabSelected);
            tc.TabSelected.RegisterPermanent(tc_TabSelected);

            // The dynamic column is taken into the four-pane control, and SetControls assigns it
            // and the board, scenario and chart panes.
            fp.Controls.Add(pn_dynamic);
            pn_dynamic.Dock = DockStyle.None;
            fp.SetControls(pn_dynamic, pn_right, tc_scenarios, tc);

            HasRun = false;

            pn_dynamic.Text = "dynamic";

            pn_dynamic.Scroll += new ScrollEventHandler(pn_left_Scroll);

            // Seeds the last values with the designer defaults so the first edit records them as
            // the undo's old value.
            _lastStopTime = tb_stopTime.Text;
            _lastDataComm = tb_dataComm.Text;

            // Text and unit changes share one handler, so an undo step always carries the value
            // and unit together.
            this.tb_stopTime.TextChanged += new EventHandler(Txt_StopTime_Changed);
            this.cb_stunit.SelectedIndexChanged += new EventHandler(Txt_StopTime_Changed);
            this.tb_dataComm.TextChanged += new EventHandler(Txt_DataComm_Changed);
            this.cb_dcunit.SelectedIndexChanged += new EventHandler(Txt_DataComm_Changed);

            _parameterSelection = new ParameterSelection();

            HoverFocusHelper.RegisterBreaker(tb_renametab);
            HoverFocusHelper.RegisterBreaker(this.tb_stopTime);
            HoverFocusHelper.RegisterBreaker(this.tb_dataComm);

            HoverFocusHelper.RegisterControl(pn_dynamic);

            HoverFocusHelper.RegisterBreaker(this.dtp_startdate);
            HoverFocusHelper.RegisterBreaker(this.dtp_enddate);
            HoverFocusHelper.RegisterControl(tc);


            LastSimulation = new LastSimSettings();

            bt_pause.Icon = ImageCache.Pause;
            bt_report.Icon = ImageCache.Excel;
            bt_savestates.Icon = ImageCache.FloppySave;
            bt_loadstates.Icon = ImageCache.FloppyLoad;

            rb_stoptime.CheckedChanged += new EventHandler(rb_stoptime_CheckedChanged);
            rb_enddate.CheckedChanged += new EventHandler(rb_enddate_CheckedChanged);


            // Reset and pause are hidden; start button modes 7 and 8 call their click handlers
            // instead.
            this.bt_reset.Hide();
            this.bt_pause.Hide();

            // Rows of the vertical layout with their heights; lb_stoptime and rb_stoptime share a
            // row and SetButtonState shows only one of them.
            pn_dynamic.Rows.Add(new DyLayoutRow(isb_start, 64, true));
            pn_dynamic.Rows.Add(new DyLayoutRow(bt_reset, bt_pause, 32, true));
            pn_dynamic.Rows.Add(new DyLayoutRow(new Control[] { lb_startdate, dtp_startdate, dtp_startdate }, 16, true));
            pn_dynamic.Rows.Add(new DyLayoutRow(new Control[] { rb_enddate, dtp_enddate, dtp_enddate }, 16, true));
            pn_dynamic.Rows.Add(new DyLayoutRow(new Control[] { lb_stoptime, rb_stoptime, tb_stopTime, cb_stunit }, 20, true));
            pn_dynamic.Rows.Add(new DyLayoutRow(new Control[] { lb_datacomm, tb_dataComm, cb_dcunit }, 20, true));
            // Hidden until a dynamic input with dates exists, as decided in SetButtonState.
            rb_stoptime.Visible = false;
            pn_dynamic.Rows.Add(new DyLayoutRow(new Control[] { bt_report, bt_savestates, bt_loadstates }, 32, false));

            pn_dynamic.UpdateLayout();

            tc.PagesReordered.RegisterPermanent(tc_PagesReordered);

            // An empty context menu gives the rename box no right-click edit menu.
            this.tb_renametab.ContextMenu = new ContextMenu();

            //redirecting the handling of a mouse wheel command for the unit comboboxes 
            this.cb_stunit.MouseWheel += new MouseEventHandler(cb_disable_mousewheel);
            // Same wheel suppression as for the stop-time unit box.
            this.cb_dcunit.MouseWheel += new MouseEventHandler(cb_disable_mousewheel);

            //kezdő állapotba véve
            SetButtonState(SimButtonsState.NoModel);

            // Clicking a scenario tab's image toggles that scenario's analysis selection.
            tc_scenarios.ImageClicked.RegisterPermanent(tc_scenarios_ImageClicked);

            // Undo and redo both re-lay out the current scenario so its fields show the restored
            // values.
            UndoManager.Instance.Undone.RegisterPermanent(Undomanager_Undone);
            UndoManager.Instance.Redone.RegisterPermanent(Undomanager_Undone);
        }

        private void Undomanager_Undone(object sender, UndoableCommandEventArgs e)
        {
            // Null-conditional call: nothing happens while no scenario tab is selected.
            this.CurrentScenario?.UpdateLayout(true);
        }

        public SimRunMeta GetSimRunMetaById(int id)
        {
            // Linear search by ID; SimRunMeta.Empty is returned when no run matches.
            foreach(SimRunMeta meta in Runs)
            {
                if (meta.ID == id) return meta;
            }
            return SimRunMeta.Empty;
        }

        private void tc_scenarios_ImageClicked(object sender, ITCPage page)
        {
            // Selection for analysis can only be toggled in basic mode and while the engine is not
            // running.
            if (this.Advanced) return;
            if (GSE.Engine.IsRunning) return;
            Scenarios[page.ITCPage_Control].SelectedForAnalysis = !Scenarios[page.ITCPage_Control].SelectedForAnalysis;
            Scenarios[page.ITCPage_Control].RefreshIcon();
            this.Refresh();
        }

        void SetButtonState(SimButtonsState sbs)
        {
            // Calls from other threads are marshalled once the handle exists; before that the
            // state is applied on the calling thread.
            if (this.InvokeRequired && this.IsHandleCreated)
            {
                this.Invoke((MethodInvoker)(() => SetButtonState(sbs)));
                return;
            }

            // Chained assignments: a, b and c all equal sbs == ReadyForSimulation, and so do the
            // report, reset, save and load buttons.
            bool a = bt_report.Enabled = bt_reset.Enabled = sbs == SimButtonsState.ReadyForSimulation;
            bool b = bt_savestates.Enabled = a;
            bool c = bt_loadstates.Enabled = b;
            bool d;

            isb_start.OnSimulationStateChanged(sbs);

            // The time inputs follow the same flag; stop time and unit also need the stop-time
            // radio checked, and the end date needs the end-date radio.
            cb_dcunit.Enabled = tb_dataComm.Enabled = rb_enddate.Enabled = rb_stoptime.Enabled = d = c;
            tb_stopTime.Enabled = cb_stunit.Enabled = d && rb_stoptime.Checked;
            dtp_enddate.Enabled = d && rb_enddate.Checked;

            double t = GSE.Engine.GetCurrentSimTimeInMs();
            // Pause is enabled while running, or when ready in dynamic mode with the core time
            // strictly between 0 and the stop time, e.g. 1 h into a 1 day run; at 0, at the end,
            // or with an invalid (NaN) stop time it stays disabled.
            bt_pause.Enabled = (sbs == SimButtonsState.SimulationRunning) || (sbs == SimButtonsState.ReadyForSimulation && (_engine.RunningMode == "dynamic" && (StopTime > t) && t > 0));

            // Remembered so the date counter methods and OnArrayResized can re-apply or compare
            // the current state.
            _lastbuttonstate = sbs;

            // Date pickers and the stop-time radio appear only when a dynamic input uses dates;
            // otherwise the plain stop-time label is shown.
            rb_stoptime.Visible = dtp_startdate.Visible = lb_startdate.Visible = dtp_enddate.Visible = rb_enddate.Visible = _dynamicInputWithDate > 0;
            lb_stoptime.Visible = _dynamicInputWithDate <= 0;

            pn_dynamic.UpdateLayout();
        }

        public void IncDynamicInputWithDate()
        {
            _dynamicInputWithDate++;
            // The layout is refreshed only on the 0 to 1 step; e.g. two increments refresh once,
            // on the first.
            if (_dynamicInputWithDate == 1) SetButtonState(_lastbuttonstate);
        }

        public void DecDynamicInputWithDate()
        {
            _dynamicInputWithDate--;
            // Refreshes only when the counter returns to zero, so the date controls disappear
            // after the last dated input is removed.
            if (_dynamicInputWithDate == 0) SetButtonState(_lastbuttonstate);
        }

        public void OnModelLoaded(object sender, ModelLoadedArgs e)
        {
            // A new model drops any running controllers and the recorded runs.
            _simcontrolstack.Clear();
            Runs.Clear();
        }

        private void isb_start_Clicked(object sender, int mode)
        {
            // Modes 5 and 6 select one of two mutually exclusive solver settings read later by
            // SendScripts, and modes 7 and 8 forward to reset and pause; all other modes start a
            // new run.
            switch (mode)
            {
                case 5:
                    isb_start.Pressed[5] = true;
                    isb_start.Pressed[6] = false;
                    isb_start.Refresh();
                    return;
                case 6:
                    isb_start.Pressed[5] = false;
                    isb_start.Pressed[6] = true;
                    isb_start.Refresh();
                    return;
                case 7:
                    bt_reset_Click(this, EventArgs.Empty);
                    return;
                case 8:
                    bt_pause_Click(this, EventArgs.Empty);
                    return;
            }

            // ChangeToOld is called on the current meta when it has no horizontal name, before
            // that meta is replaced below.
            if (string.IsNullOrWhiteSpace(GSE.Engine.CurrentMeta.HorizontalName)) GSE.Engine.CurrentMeta.ChangeToOld();
            _simTimer.Reset();
            // Every new start sends this command to the core and clears the recorded runs and
            // controllers, so only runs from this start can be restored.
            GSE.Engine.SendCommand("delprestore sc_");
            Runs.Clear();
            GSE.Engine.CurrentMeta = new SimRunMeta(new List<string>(), 0, null, 0, 0);
            _simcontrolstack.Clear();

            // Sent before any start path is chosen, including paths that then fail Init and
            // return.
            GSE.Engine.SendCommand("store startbutton");
            Scenario scenario = CurrentScenario;

            // In advanced mode the scenario's type selects analysis or optimization; if Init
            // fails, a message is shown and nothing starts.
            if (Advanced && scenario != null)
            {
                if (scenario.IsAnalyze)
                {
                    SimulationAnalyzer analyzer = new SimulationAnalyzer();

                    if (!analyzer.Init(scenario))
                    {
                        SumoMessageBox.Show("Select parameters to analyze");
                        return;
                    }

                    LastSimulation.StartType = "Analysis";
                    _simcontrolstack.Push(analyzer);
                    analyzer.NextSimulation();

                }
                else
                {
                    SimulationOptimizer optimizer = new SimulationOptimizer();

                    if (!optimizer.Init(scenario, scenario.ObjFunTab))
                    {
                        SumoMessageBox.Show("Select parameters to optimize");
                        return;
                    }

                    LastSimulation.StartType = "Optimization";
                    _simcontrolstack.Push(optimizer);
                    optimizer.Start();
                }
                return;
            }

            // In basic mode, any selected scenario runs through a ScenarioAnalyzer; the mode only
            // sets the start-type label here.
            if (scenario != null)
            {
                ScenarioAnalyzer analyzer = new ScenarioAnalyzer();

                if(!analyzer.Init(scenario))
                {
                    SumoMessageBox.Show(LanguageSupport.Instance().Translate("@TR_SIMULATE_LABEL_SELECTSCENARIO"));
                    return;
                    
                }
                switch(mode)
                {
                    case 0:
                        LastSimulation.StartType = "Steady";
                        break;
                    case 1:
                        LastSimulation.StartType = "Start";
                        break;
                    case 2:
                        LastSimulation.StartType = "Start from steady";
                        break;
                }
                _simcontrolstack.Push(analyzer);
                analyzer.NextSimulation();
                return;
            }

            // Without scenarios the mode picks the run directly: 0 steady, 1 dynamic, 2 steady
            // then dynamic; mode 3 and unknown modes start nothing after the preparation above.
            switch (mode)
            {
                case 0:
                    LastSimulation.StartType = "Steady";
                    bt_steady_Click(sender, null);
                    return;
                case 1:
                    LastSimulation.StartType = "Start";
                    bt_hotstart_Click(sender, null);
                    return;
                case 2:
                    LastSimulation.StartType = "Start from steady";
                    bt_steadyAndDynamic_Click(sender, null);
                    return;
                case 3:
                    return;
            }


        }
       
        /// <summary>
        /// Marks the wheel event handled so scrolling over a unit box does not change the unit; it
        /// relies on WinForms passing HandledMouseEventArgs for MouseWheel.
        /// </summary>
        private void cb_disable_mousewheel(object sender, MouseEventArgs e)
        {
            ((HandledMouseEventArgs)e).Handled = true;
        }

        private void rb_enddate_CheckedChanged(object sender, EventArgs e)
        {
            // The end-date picker is editable only while its radio button is checked.
            this.dtp_enddate.Enabled = this.rb_enddate.Checked;
        }

        private void rb_stoptime_CheckedChanged(object sender, EventArgs e)
        {
            // Stop-time text and unit are editable only while the stop-time radio is checked.
            this.tb_stopTime.Enabled = this.cb_stunit.Enabled = this.rb_stoptime.Checked;
        }

        /// <summary>
        /// Rebuilds the output list in the new tab order. The frozen first tab (the fake page or
        /// the objective function) is no output and is left out.
        /// </summary>
        private void tc_PagesReordered(object sender, EventArgs e)
        {
            // The list is emptied first so it ends up holding exactly the current page order.
            GSE.Project.Results.Outputs.Clear();
            foreach (ITCPage page in tc.TabPages.Skip(tc.FrozenTabs))
            {
                GSE.Project.Results.Outputs.Add(page as OutputTab);
            }
        }

        private void pn_left_Scroll(object sender, ScrollEventArgs e)
        {
        }

        public void ConnectBDBToPanel(BasicDrawingBoard drawingBoard)
        {
            // A null board is ignored; once a board is stored, later calls keep configuring the
            // stored one.
            if (drawingBoard == null) return;
            if (pn == null) pn = drawingBoard;

            // Already attached boards are left as they are, so repeated calls do nothing.
            if (pn_right.Contains(pn)) return;

            // Simulation view settings: units can be selected singly or by rectangle, but not
            // moved or modified, and empty ports raise no warnings.
            pn.AllowBasicUnitSelect = true;
            pn.WarnEmptyPorts = false;
            pn.AllowMoveElements = false;
            pn.AllowRectangleUnitSelect = true;
            pn.EnablePlantModifiers(false);

            pn.BackColor = Color.White;
            pn.Dock = DockStyle.Fill;
            pn.Location = new Point(0, 10);
            // The board scrolls with the surrounding panel's scroll bars instead of its own.
            pn.SetScrollBars(pn_right.HorizontalScrollBar, pn_right.VerticalScrollBar);

            pn_right.Controls.Add(pn);
            pn.BringToFront();
            pn.Focus();

        }

        public void DisconnectBDBFromPanel()
        {
        }

        private void Txt_StopTime_Changed(object sender, EventArgs e)
        {
            // Acts only when the text or the unit really differs from the last committed pair.
            if (tb_stopTime.Text != _lastStopTime || _lastStopUnit != cb_stunit.SelectedIndex)
            {
                try
                {
                    // After a run, any edit returns the buttons to ready, so pause/continue
                    // availability is recomputed against the new stop time.
                    if (HasRun)
                    {
                        SetButtonState(SimButtonsState.ReadyForSimulation);
                    }

                    // An undo command carrying the old and new text and unit indices is recorded
                    // only when the undo manager is Inactive and a project exists.
                    if (UndoManager.Instance.State == UndoState.Inactive && GSE.Project != null)
                        UndoManager.Instance.Execute(new CommandChangeStopTime(
                            GSE.Project, _lastStopTime, _lastStopUnit, tb_stopTime.Text, cb_stunit.SelectedIndex, tb_stopTime, cb_stunit, "@TR_SIMULATE_LABEL_CHANGE_STOP_TIME_COMMAND"));

                    // The last values are updated after recording, so the next command gets these
                    // as its old values.
                    _lastStopTime = tb_stopTime.Text;
                    _lastStopUnit = cb_stunit.SelectedIndex;

                    // The box turns red for invalid input, e.g. a negative value or under 1 ms.
                    if (double.IsNaN(StopTime)) tb_stopTime.BackColor = Color.Red;
                    else tb_stopTime.BackColor = Color.White;

                }
                catch (Exception)
                {
                    // Any exception while recording or validating also marks the input as invalid.
                    tb_stopTime.BackColor = Color.Red;
                }
            }

        }

        private void Txt_DataComm_Changed(object sender, EventArgs e)
        {
            // Same flow as the stop time, reusing CommandChangeStopTime with its own label key,
            // but without touching the button state.
            if (tb_dataComm.Text != _lastDataComm || _lastDataUnit != cb_dcunit.SelectedIndex)
            {
                try
                {
                    if (UndoManager.Instance.State == UndoState.Inactive && GSE.Project != null)
                        UndoManager.Instance.Execute(new CommandChangeStopTime(
                            GSE.Project, _lastDataComm, _lastDataUnit, tb_dataComm.Text, cb_dcunit.SelectedIndex, tb_dataComm, cb_dcunit, "@TR_SIMULATE_LABEL_CHANGE_DATA_COMM_COMMAND"));

                    _lastDataComm = tb_dataComm.Text;
                    _lastDataUnit = cb_dcunit.SelectedIndex;

                    if (double.IsNaN(DataComm)) tb_dataComm.BackColor = Color.Red;
                    else tb_dataComm.BackColor = Color.White;
                }
                catch (Exception)
                {
                    tb_dataComm.BackColor = Color.Red;
                }
            }
        }

        public void Init(WorkingTable table, ProtoEngine engine)
        {
            // Stores the table and engine that most handlers dereference, so Init has to precede
            // starts, message handling and timer ticks.
            _table = table;
            _engine = engine;
            _engine.SimulationFinished.RegisterPermanent(_engine_SimulationFinished);

            LanguageSupport lang = LanguageSupport.Instance();
            lang.AddControl(bt_reset, LanguageSupport.ControlText, "@TR_SIMULATE_LABEL_RESET_BUTTON");
            lang.AddControl(bt_pause, LanguageSupport.ControlText, "@TR_SIMULATE_LABEL_PAUSE_BUTTON");
            lang.AddControl(rb_stoptime, LanguageSupport.ControlText, "@TR_SIMULATE_LABEL_STOPTIME_LABEL");
            lang.AddControl(lb_stoptime, LanguageSupport.ControlText, "@TR_SIMULATE_LABEL_STOPTIME_LABEL");
            lang.AddControl(lb_datacomm, LanguageSupport.ControlText, "@TR_SIMULATE_LABEL_DATACOMM_LABEL");
            lang.AddControl(lb_startdate, LanguageSupport.ControlText, "@TR_SIMULATE_LABEL_STARTDATE_LABEL");
            lang.AddControl(rb_enddate, LanguageSupport.ControlText, "@TR_SIMULATE_LABEL_ENDDATE_LABEL");
            lang.AddControl(pn_dynamic, LanguageSupport.ControlText, "@TR_SIMULATE_LABEL_DYNAMIC_TABTITLE");
            bt_savestates.Tooltip = "@TR_SIMULATE_LABEL_SAVESTATES_BUTTON";
            bt_loadstates.Tooltip = "@TR_SIMULATE_LABEL_LOADSTATES_BUTTON";
            lang.AddControl(mi_delete, LanguageSupport.MenuItemText, "@TR_OUTPUTSETUP_TABMENU_DELETE");
            lang.AddControl(mi_rename, LanguageSupport.MenuItemText, "@TR_OUTPUTSETUP_TABMENU_RENAME");
            lang.AddControl(mi_clone,  LanguageSupport.MenuItemText, "@TR_OUTPUTSETUP_TABMENU_CLONE");
            lang.AddControl(mi_selectRun, LanguageSupport.MenuItemText, "@TR_OUTPUTSETUP_TABMENU_SELECTRUN");
            
            // The unit boxes are refilled in the fixed order week, day, hour, minute, second,
            // which matches the _toms indices.
            cb_dcunit.Items.Clear();
            cb_stunit.Items.Clear();

            cb_dcunit.Items.Add(LanguageSupport.Instance().Translate("@TR_SIMULATE_LABEL_TIMEUNIT_WEEK"));
            cb_dcunit.Items.Add(LanguageSupport.Instance().Translate("@TR_SIMULATE_LABEL_TIMEUNIT_DAY"));
            cb_dcunit.Items.Add(LanguageSupport.Instance().Translate("@TR_SIMULATE_LABEL_TIMEUNIT_HOUR"));
            cb_dcunit.Items.Add(LanguageSupport.Instance().Translate("@TR_SIMULATE_LABEL_TIMEUNIT_MINUTE"));
            cb_dcunit.Items.Add(LanguageSupport.Instance().Translate("@TR_SIMULATE_LABEL_TIMEUNIT_SECOND"));


            cb_stunit.Items.Add(LanguageSupport.Instance().Translate("@TR_SIMULATE_LABEL_TIMEUNIT_WEEK"));
            cb_stunit.Items.Add(LanguageSupport.Instance().Translate("@TR_SIMULATE_LABEL_TIMEUNIT_DAY"));
            cb_stunit.Items.Add(LanguageSupport.Instance().Translate("@TR_SIMULATE_LABEL_TIMEUNIT_HOUR"));
            cb_stunit.Items.Add(LanguageSupport.Instance().Translate("@TR_SIMULATE_LABEL_TIMEUNIT_MINUTE"));
            cb_stunit.Items.Add(LanguageSupport.Instance().Translate("@TR_SIMULATE_LABEL_TIMEUNIT_SECOND"));

            // Defaults: data communication in hours, stop time in days; FromXML uses the same
            // defaults.
            cb_dcunit.SelectedIndex = 2;
            cb_stunit.SelectedIndex = 1;

            bt_report.Tooltip = "@TR_SIMULATE_LABEL_REPORT_BUTTON";

            // Selecting -1 leaves both tab controls with no selection after clearing.
            tc.TabPages.Clear();
            tc.SelectTab(-1);

            tc_scenarios.TabPages.Clear();
            ParameterSelection.CollectionModified.RegisterProject(ParameterSelection_CollectionModified);
            tc_scenarios.SelectTab(-1);


            // Restores the project's saved splitter positions.
            if (_table.Project != null)
            {
                fp.VerticalSplit = _table.Project.VerticalSplitterPercentagle;
                fp.HorizontalSplit = _table.Project.HorizontalSplitterPercentagle;
            }
            _engine.CoreMessageArrived.RegisterPermanent(_engine_CoreMessageArrived);
            _engine.CoreMessagesStopped.RegisterPermanent(_engine_CoreMessageStopped);
            lang.LanguageChanged.RegisterPermanent(_lang_LanguageChanged);
            // Called once directly so the unit items get their translated text.
            _lang_LanguageChanged(this, EventArgs.Empty);
            // LastSimulation starts with placeholders until the first run.
            LastSimulation.Reset();

            // The first chart tab is frozen: context menus, renaming and the reorder rebuild skip
            // it.
            tc.FrozenTabs = 1;
        }

        public void UpdateScenariosLayout()
        {
            // Each scenario is told whether it belongs to the selected tab.
            foreach (KeyValuePair<Control, Scenario> pair in Scenarios) pair.Value.UpdateLayout(pair.Key == this.tc_scenarios.SelectedTab);

        }

        public List<ITCPage> GetScenarios() { return this.tc_scenarios.TabPages; }

        void ParameterSelection_CollectionModified(object sender, EventArgs e)
        {
            //az első input kitételekor lesz belőle scenario, a többi inputot már bele lehet vinni a Scenarioba
            if (ParameterSelection.Entries.Count  == 0) return;
            // The first time entries appear, a default scenario with ID 0 and a "+" tab with the
            // next ID are created; later changes only re-lay out.
            if (Scenarios.Count == 0)
            {
                Scenario scenario = new Scenario(0);
                scenario.Layout.Text = LanguageSupport.Instance().Translate("@TR_SIMULATE_LABEL_TITLE_DEFAULTSCENARIO");
                this.tc_scenarios.TabPages.Add(scenario.Layout);
                Scenarios[scenario.Layout] = scenario;
                scenario.RefreshIcon();
                scenario = new Scenario(Scenario.GetId());
                scenario.Layout.Text = "+";
                this.tc_scenarios.TabPages.Add(scenario.Layout);
                Scenarios[scenario.Layout] = scenario;
                scenario.RefreshIcon();


                tc_scenarios.SelectTab(0);
            }

            this.UpdateScenariosLayout();
        }

        private void _lang_LanguageChanged(object sender, EventArgs e)
        {
            // Clearing the items resets the selection, so both indices are kept and restored after
            // the translated items are re-added.
            int n = this.cb_dcunit.SelectedIndex;
            int m = this.cb_stunit.SelectedIndex;

            cb_dcunit.Items.Clear();
            cb_stunit.Items.Clear();

            cb_dcunit.Items.Add(LanguageSupport.Instance().Translate("@TR_SIMULATE_LABEL_TIMEUNIT_WEEK"));
            cb_dcunit.Items.Add(LanguageSupport.Instance().Translate("@TR_SIMULATE_LABEL_TIMEUNIT_DAY"));
            cb_dcunit.Items.Add(LanguageSupport.Instance().Translate("@TR_SIMULATE_LABEL_TIMEUNIT_HOUR"));
            cb_dcunit.Items.Add(LanguageSupport.Instance().Translate("@TR_SIMULATE_LABEL_TIMEUNIT_MINUTE"));
            cb_dcunit.Items.Add(LanguageSupport.Instance().Translate("@TR_SIMULATE_LABEL_TIMEUNIT_SECOND"));


            cb_stunit.Items.Add(LanguageSupport.Instance().Translate("@TR_SIMULATE_LABEL_TIMEUNIT_WEEK"));
            cb_stunit.Items.Add(LanguageSupport.Instance().Translate("@TR_SIMULATE_LABEL_TIMEUNIT_DAY"));
            cb_stunit.Items.Add(LanguageSupport.Instance().Translate("@TR_SIMULATE_LABEL_TIMEUNIT_HOUR"));
            cb_stunit.Items.Add(LanguageSupport.Instance().Translate("@TR_SIMULATE_LABEL_TIMEUNIT_MINUTE"));
            cb_stunit.Items.Add(LanguageSupport.Instance().Translate("@TR_SIMULATE_LABEL_TIMEUNIT_SECOND"));

            cb_dcunit.SelectedIndex = n;
            cb_stunit.SelectedIndex = m;
        }



        /// <summary>
        /// Az engineből jött üzenetekre reagál le
        /// </summary>

        private void OnEngineReset()
        {
            // After an engine reset, every input data table of every unit is marked as not loaded.
            foreach (ProcUnit pu in GSE.WorkingTable.Units.Values)
            {
                foreach (InputDataTable idt in pu.InputData)
                {
                    idt.Loaded = false;
                }
            }
        }

        private void OnEngineStarted()
        {
            // Steady progress restarts at zero so the first progress value is broadcast.
            _steadyProgress = 0;
            // The variables pool is reset with a flag that is true when the engine has a positive
            // stop time or is not in dynamic mode.
            RunTimeVariablesPool.Instance.Reset(_engine.GetStopTimeInMs() > 0 || _engine.RunningMode != "dynamic");

            OnEngineContinue();
        }

        private void OnEngineContinue()
        {
            // The core has answered, so clicks are accepted again and the first error and warning
            // of this run will be broadcast.
            _coreIsBusy = false;
            _surpresserrors = _surpresswarnings = false;
            SetButtonState(SimButtonsState.SimulationRunning);
            _isRunning = true;
            this.HasRun = GSE.Engine.Initialized;

            // Charts are scaled to the engine's own stop time in dynamic mode and to the panel's
            // StopTime otherwise.
            double simtime = (_engine.RunningMode == "dynamic") ? _engine.GetStopTimeInMs() : StopTime;
            foreach (ITCPage itc in tc.TabPages)
            {
                if (itc is TimeChartTab)
                {
                    ((itc as TimeChartTab)).Scale(simtime, _engine.RunningMode);
                }
                else if (itc is XYChartTab)
                {
                    ((itc as XYChartTab)).Scale(simtime, _engine.RunningMode);
                }
            }

            // The button text goes back to pause on the UI thread.
            this.Invoke((MethodInvoker)(() =>
                {
                    LanguageSupport.Instance().AddControl(bt_pause, LanguageSupport.ControlText, "@TR_SIMULATE_LABEL_PAUSE_BUTTON");
                }));
        }

        void OnEnginePaused()
        {
            // Stops the run timer so paused time is not counted in the finish message.
            _coreIsBusy = false;
            _isRunning = false;
            _simTimer.Stop();
            SetButtonState(SimButtonsState.ReadyForSimulation);
            
            if (this.InvokeRequired && this.IsHandleCreated)
                this.Invoke((MethodInvoker)(() =>
                    { LanguageSupport.Instance().AddControl(bt_pause, LanguageSupport.ControlText, "@TR_SIMULATE_LABEL_CONTINUE_BUTTON"); }));
            else LanguageSupport.Instance().AddControl(bt_pause, LanguageSupport.ControlText, "@TR_SIMULATE_LABEL_CONTINUE_BUTTON");

            // The status shows the progress as a whole percent, e.g. 0.254 becomes "25".
            TextBroadcaster.Broadcast(this, this, BroadCastType.Status, LanguageSupport.Instance().Translate("@TR_STATUS_SIMPAUSED", (_simprog * 100).ToString("0")));


            // Pausing re-enables all scenario tabs that SendScripts disabled.
            this.setScenariosEnabled(true);


        }

        void OnArrayResized()
        {
            // On a worker thread, any pending resume-drawing call is completed first, then the
            // method re-runs synchronously on the UI thread.
            if (this.InvokeRequired)
            {
                if (_endinvoke != null)
                {
                    this.EndInvoke(_endinvoke);
                    _endinvoke = null;
                }

                this.Invoke((MethodInvoker)(() => OnArrayResized()));
                return;
            }

            // Only with a project and a loaded model: outputs are resized, charts replaced, popups
            // updated and listeners re-registered.
            if (GSE.Project != null && GSE.Engine.IsModelLoaded)
            {
                GSE.OutputSetup.OnArraysResized();

                SetCharts(GSE.OutputSetup.GetChartTabs());
                // The resized arrays invalidate earlier results, so HasRun is cleared.
                this.HasRun = false;

                // A running simulation keeps its running button state.
                if (_lastbuttonstate != SimButtonsState.SimulationRunning) SetButtonState(SimButtonsState.ReadyForSimulation);

                foreach (Popup popup in GSE.DrawingBoard.Popups) popup.UpdateFromEngine();
                if (GSE.DrawingBoard.CurrentPopup != null) GSE.DrawingBoard.CurrentPopup.UpdateFromEngine();


                // Listeners are rebuilt for the new arrays and the engine is asked to push the
                // listened values again.
                ActivateOutputs(false);
                _engine.PollListenerValues();
            }
        }

        void OnEngineMessage(CoreMessageEventArgs e)
        {
            // A message ending in "updateparameters " (with the trailing space) copies core values
            // into every unit parameter the core knows, with ";" replaced by spaces and array
            // values rebuilt.
            if (e.Message.EndsWith("updateparameters "))
            {
                foreach (ProcUnit pu in _table.Units.Values)
                {
                    foreach (var entry in pu.Parameters.ParameterBySymbol.Values)
                    {
                        if (_engine.Core.Variables.ContainsKey(entry.SumoName))
                        {
                            // The parameter's view is dropped before the value is replaced.
                            entry.View = null;
                            entry.Value = _engine.Core.CSumo_Var_Get(entry.SumoName).Replace(";", " ");
                            if (entry.Rule.IsArray()) entry.CreateArrayValues(true);
                        }

                    }
                }
            }
            else if (!e.Message.StartsWith("!"))
            {
                SumoMessageBox.Show(e.Message, "SUMOCORE MESSAGE", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }

        void _engine_CoreMessageStopped(object sender, EventArgs e)
        {
            // Array resizes are handled once per message burst instead of for each resize code.
            if (_arrayResized)
            {
                OnArrayResized();
            }
            _arrayResized = false;
        }

        void _engine_CoreMessageArrived(object sender, CoreMessageEventArgs e)
        {
            // Codes starting with "2" are errors and codes starting with "4" are warnings; both
            // raise the same counter, so e.g. 60 errors and 41 warnings together reach 101 and
            // stop the run.
            if (e.Code.StartsWith("2"))
            {
                _errors++;
                if (_errors > 100)
                {
                    _errors = -999999;
                    _engine.SendCommand("stop");
                    _engine.SendCommand("message \"! simulation stopped due to the number of errors received\"");
                }
                // Only the first error of a run is broadcast, followed by a notice that later ones
                // are suppressed.
                if (!_surpresserrors)
                {
                    TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.CoreMessages,
                        LanguageSupport.Instance().Translate("@ERROR_CORE", e.Code, e.Message),
                        LanguageSupport.Instance().Translate("@ERROR_CORE_SUGGESTION"), BasicErrorTypes.Error));
                    _surpresserrors = true;
                    TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.CoreMessages,
                        LanguageSupport.Instance().Translate("@INFO_CORE_SURPRESSERRORS"),
                        LanguageSupport.Instance().Translate("@INFO_CORE_SURPRESSERRORS_SUGGESTION"),
                        BasicErrorTypes.Info));
                }
            }
            else if (e.Code.StartsWith("4"))
            {
                _errors++;
                if (_errors > 100)
                {
                    _errors = -999999;
                    _engine.SendCommand("stop");
                    _engine.SendCommand("message \"! simulation stopped due to the number of warnings received\"");
                }
                if (!_surpresswarnings)
                {
                    TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.CoreMessages,
                        LanguageSupport.Instance().Translate("@WARNING_CORE", e.Code, e.Message),
                        LanguageSupport.Instance().Translate("@WARNING_CORE_SUGGESTION"), BasicErrorTypes.Warning));
                    _surpresswarnings = true;
                    TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.CoreMessages,
                        LanguageSupport.Instance().Translate("@INFO_CORE_SURPRESSWARNINGS"),
                        LanguageSupport.Instance().Translate("@INFO_CORE_SURPRESSWARNINGS_SUGGESTION"),
                        BasicErrorTypes.Info));
                }
            }
            else
            {
                // Remaining codes are matched exactly and routed to their handlers; unknown codes
                // are ignored.
                switch (e.Code)
                {
                    case "530001":
                        OnEngineMessage(e);
                        break;
                    case "530003":
                        OnEnginePaused();
                        break;
                    case "530008":
                        OnEngineContinue();
                        break;
                    case "530002":
                        OnEngineStarted();
                        break;
                    case "530011":
                        OnEngineReset();
                        break;

                    // Both codes only flag the resize; _engine_CoreMessageStopped does the work.
                    case "530022":
                    case "530040":
                        _arrayResized = true;
                        break;
                    case "530051":
                        TextBroadcaster.Broadcast(this, this, BroadCastType.Status, LanguageSupport.Instance().Translate("@WARNING_LICENSE_INACTIVE1"));
                        SumoMessageBox.Show(LanguageSupport.Instance().Translate("@WARNING_LICENSE_INACTIVE1"), LanguageSupport.Instance().Translate("@TR_LICENSE_TITLE"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        break;
                    case "530052":
                        TextBroadcaster.Broadcast(this, this, BroadCastType.Status, LanguageSupport.Instance().Translate("@WARNING_LICENSE_INACTIVE2"));
                        SumoMessageBox.Show(LanguageSupport.Instance().Translate("@WARNING_LICENSE_INACTIVE2"), LanguageSupport.Instance().Translate("@TR_LICENSE_TITLE"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        break;
                    default:
                        break;
                }
            }
        }

        void _engine_SimulationFinished(object sender, EventArgs e)
        {
            // The final state of a run is saved for the running mode, except after a reset run;
            // the reset flag is then cleared for the next run.
            if (_engine.Initialized && !(_resetRun)) _engine.SaveSystemState(GSE.Project.GetSystemStatesPathInvariant(_engine.RunningMode), false);
            _resetRun = false;
            // The top controller decides on the UI thread whether to start another run; true ends
            // the handler, false pops it and the controller below is asked next.
            while (_simcontrolstack.Count > 0)
            {
                bool still_running = false;
                if (this.InvokeRequired)
                {
                    this.Invoke((MethodInvoker)(() =>
                        {
                            still_running = _simcontrolstack.Peek().NextSimulation();
                        }));
                }
                else
                {
                    still_running = _simcontrolstack.Peek().NextSimulation();
                }
                if (still_running) return;
                _simcontrolstack.Pop();
            }


            // Once no controller continues, the UI returns to ready and the taskbar progress is
            // cleared.
            this.Invoke((MethodInvoker)(() =>
                    {
                        LanguageSupport.Instance().AddControl(bt_pause, LanguageSupport.ControlText, "@TR_SIMULATE_LABEL_CONTINUE_BUTTON");
                        TaskbarProgress.SetState(this.ParentForm.Handle, TaskbarProgress.TaskbarStates.NoProgress);
                    }));
            SetButtonState(SimButtonsState.ReadyForSimulation);
            _isRunning = false;
            if (_engine.Initialized)
            {
                _simTimer.Stop();
                TimeSpan ts = _simTimer.Elapsed;
                // Short runs are reported in milliseconds; longer ones as hours, minutes, seconds
                // and tenths, e.g. 3725.4 s gives 1, 2, 5 and 4.
                if (ts.TotalMilliseconds < 100)
                {
                    TextBroadcaster.Broadcast(this, _table, BroadCastType.Status, LanguageSupport.Instance().Translate("@TR_STATUS_SIMFINISHED_QUICK", ((int)ts.TotalMilliseconds).ToString()));
                }
                else
                {
                    TextBroadcaster.Broadcast(this, _table, BroadCastType.Status, LanguageSupport.Instance().Translate("@TR_STATUS_SIMFINISHED", ((int)ts.TotalHours).ToString(), ts.Minutes.ToString(), ts.Seconds.ToString(), (ts.Milliseconds / 100).ToString()));
                }
            }

            // On the marshalled path the output setup is refreshed as well.
            if (this.InvokeRequired)
                this.Invoke((MethodInvoker)(() =>
                {
                    this.setScenariosEnabled(true);
                    GSE.OutputSetup.Refresh();
                    this.Refresh();
                }));
            else
            {
                this.setScenariosEnabled(true);
                this.Refresh();
            }
        }

        protected override void OnTabPanelEntered()
        {
            // Entering the tab with a loaded model enables popups and re-registers listeners.
            if (pn != null && _engine.IsModelLoaded)
            {
                pn.AllowPopupPanels = true;
                ActivateOutputs(false);
            }
            this.UpdateScenariosLayout();

            pn_dynamic.UpdateLayout();
        }

        protected override void OnTabPanelLeft()
        {
        }

        private void ActivateOutputs(bool simStart)
        {
            // InactivateOutputs does nothing while running, so the flag is briefly cleared to
            // force unregistering before registering again, which avoids duplicate listeners.
            bool wasRunning = _isRunning;
            _isRunning = false;
            InactivateOutputs();
            _isRunning = wasRunning;

            // Every chart tab registers its variables; simStart is passed through.
            foreach (ITCPage itc in tc.TabPages)
            {
                (itc as IVariablesListenersContainer).RegisterListeners(simStart);
            }


            #region Visszaállitva az előző, ezt már nem gondolom, hogy sokszor kéne hívni

            bool first = true;

            // Liquid pipes listen to their colour variable; only the first such pipe's variable
            // also registers this panel.
            foreach (Pipe pipe in _table.Pipes.Values)
            {
                if (pipe.PipeStyle is LiquidPipeStyle)
                {
                    RunTimeVariablesPool.Instance.ListenToVariable(pipe.GetParameterSumoName(PipeColorPalette.PipeVar), pipe.PipeStyle);
                    if (first)
                    {
                        RunTimeVariablesPool.Instance.ListenToVariable(pipe.GetParameterSumoName(PipeColorPalette.PipeVar), this);
                        first = false;
                    }
                }
                // Each variable shown on pipe labels is listened to for every pipe.
                if (GSE.DrawingBoard.VariablesOnPipeLabels != null)
                {
                    foreach (OutputRow or in GSE.DrawingBoard.VariablesOnPipeLabels.Chart.Rows)
                    {
                        if (or.Variable != null)
                            RunTimeVariablesPool.Instance.ListenToVariable(pipe.GetParameterSumoName(or.Variable.Symbol), pipe.PipeStyle);
                    }
                }

            }
            #endregion


            // In advanced mode with an optimizing scenario, its objective function is registered
            // and remembered for unregistering.
            if (this.Advanced && this.CurrentScenario.IsOptimize)
            {
                _registeredObjFun = CurrentScenario.ObjFunTab;
                CurrentScenario.ObjFunTab.RegisterListeners(simStart);
            }
            else _registeredObjFun = null;
            // The panel always listens to the core's simulation time variable.
            RunTimeVariablesPool.Instance.ListenToVariable("Sumo__Time", this);
        }

        private void InactivateOutputs()
        {
            // While a run is going, listeners stay registered.
            if (!_isRunning)
            {
                foreach (ITCPage itc in tc.TabPages)
                {
                    (itc as IVariablesListenersContainer).UnregisterListeners();
                }

                // Unregisters the pipe colour variable for both the pipe style and this panel,
                // mirroring ActivateOutputs.
                foreach (Pipe pipe in _table.Pipes.Values)
                {
                    if (pipe.PipeStyle is LiquidPipeStyle)
                    {
                        RunTimeVariablesPool.Instance.UnlistenToVariable(pipe.GetParameterSumoName(PipeColorPalette.PipeVar), pipe.PipeStyle as LiquidPipeStyle);
                        RunTimeVariablesPool.Instance.UnlistenToVariable(pipe.GetParameterSumoName(PipeColorPalette.PipeVar), this);
                    }
                }

                RunTimeVariablesPool.Instance.UnlistenToVariable("Sumo__Time", this);

                if (_registeredObjFun != null)
                {
                    _registeredObjFun.UnregisterListeners();
                    _registeredObjFun = null;
                }
            }
        }

        public DyPanelTC GetChartTabs()
        {
            return tc;
        }

        public void SetCharts(DyPanelTC chartTabs)
        {
            // The remembered tab index is used when it fits the new tab count, otherwise the
            // source's selection; e.g. with 5 tabs an index of 7 falls back. It is read before
            // Clear, which changes the selection.
            int idx = (GSE.OutputTabIndex < 0 || GSE.OutputTabIndex >= chartTabs.TabPages.Count) ? chartTabs.SelectedIndex : GSE.OutputTabIndex;
            tc.TabPages.Clear();
            tc.TabPages.AddRange(chartTabs.TabPages);
            tc.SelectTab(idx, true);
        }

        public void OnCallbackStarted(object sender, EventArgs e)
        {
            // Drawing is suspended for the duration of an engine callback and resumed in
            // OnCallbackEnded.
            SuspendDrawing();
        }

        public void OnCallbackEnded(object sender, CallbackEndedEventArgs e)
        {

            // With no positive stop time the progress counts as complete (1).
            _simprog = (e.StopTime > 0) ? (e.Time / e.StopTime) : 1;
            ResumeDrawing();
            CallbackProcessed.Invoke(this, e);

            // Every controller on the stack, not only the top one, is notified of the callback
            // end.
            foreach (ISimulationControl isc in _simcontrolstack)
            {
                isc.DatacommEnd(e);
            }
        }

        private void SuspendDrawing()
        {
            // Suspension is done synchronously on the UI thread so it is in effect before the
            // callback data arrives.
            if (this.InvokeRequired)
            {
                this.Invoke((MethodInvoker)(() => doSuspendDrawing()));
                return;
            }

            doSuspendDrawing();

        }

        private void doSuspendDrawing()
        {
            if (pn != null)
                pn.StartUpdate();

            if (tc.SelectedTab != null)
                (tc.SelectedTab as OutputTab).StartUpdate();

        }

        private void ResumeDrawing()
        {
            // The previous asynchronous resume is completed first, keeping repaints in order.
            if (_endinvoke != null)
            {
                this.EndInvoke(_endinvoke);
                _endinvoke = null;
            }
            // With a pending refresh the repaint is queued asynchronously from worker threads;
            // otherwise only the board's update is ended, passing false.
            if (_refreshneeded)
            {
                if (this.InvokeRequired)
                {
                    _endinvoke = this.BeginInvoke((MethodInvoker)(() => doResumeDrawing()));
                    return;
                }
                doResumeDrawing();
                return;
            }

            if (pn != null)
                pn.StopUpdate(_refreshneeded);
        }

        private void doResumeDrawing()
        {
            try
            {
                // The board's update ends with repainting when a refresh is pending.
                if (pn != null)
                    pn.StopUpdate(_refreshneeded);

                if (_refreshneeded)
                {
                    // The taskbar is touched only when the whole percent changes, e.g. 0.257 and
                    // 0.259 both give 25 and cause one update.
                    int val = (int)(_simprog * 100);
                    if (val != _lastprog)
                    {
                        TaskbarProgress.SetValue(this.ParentForm.Handle, val, 100);
                        TaskbarProgress.SetState(this.ParentForm.Handle, TaskbarProgress.TaskbarStates.Normal);
                        _lastprog = val;
                    }
                }

                if (tc.SelectedTab != null)
                    (tc.SelectedTab as OutputTab).StopUpdate();
                
                // Cleared last so a failure above leaves the refresh pending; exceptions are
                // logged instead of thrown.
                _refreshneeded = false;
            }
            catch (Exception e)
            {
                GSE.Logger.LogException(e);
            }
        }


        /// <summary>
        /// Last percent sent to the taskbar.
        /// </summary>
        int _lastprog = 0;


        public void ClearControl()
        {
            // Disposes every scenario, including the "+" one, before the tabs are cleared.
            foreach (var pair in Scenarios)
            {
                pair.Value.Dispose();
            }

            Scenarios.Clear();

            this.tc.TabPages.Clear();
            this.tc.SelectTab(-1);
            this.tc_scenarios.TabPages.Clear();
            this.tc_scenarios.SelectTab(-1);

            // Clearing the selection and run flag leaves the panel as after Init.
            ParameterSelection.Clear();
            HasRun = false;
        }


        /// <summary>
        /// Arra való hogy dönni lehessen miszerint elindulhat-e a szimuláció. Ugyanis amikor a perzisztencia nem érkezik meg, akkor nem indulhat el a szimuláció sem
        /// </summary>
        public void OnModelInitialized(object sender, ModelLoadedArgs e)
        {
            // A failed initialization disables starting; SetButtonState marshals this itself.
            if (!e.Success)
            {
                SetButtonState(SimButtonsState.NoModel);
                return;
            }

            if (this.InvokeRequired)
            {
                this.Invoke((MethodInvoker)(() => OnModelInitialized(sender, e)));
                return;
            }

            SetButtonState(SimButtonsState.ReadyForSimulation);
            if (pn != null)
                pn.AllowPopupPanels = true;

            // Each chart tab reads its data from the engine before listeners are registered with
            // simStart true.
            foreach (ITCPage itc in tc.TabPages)
            {
                ((OutputTab)itc).UpdateFromEngine(GSE.Engine);
            }

            ActivateOutputs(true);

            // The status timer (500 ms in the designer) runs only while a model is initialized.
            this.tm_simulationTimer.Start();
        }

        public void OnModelUnloaded(object sender, EventArgs e)
        {
            // Unloading stops status updates and unregisters listeners unless a run is going.
            this.tm_simulationTimer.Stop();
            SetButtonState(SimButtonsState.NoModel);
            InactivateOutputs();
        }

        void setScenariosEnabled(bool enabled)
        {
            // Marshals to the scenario tab control's thread once its handle exists.
            if (this.tc_scenarios.InvokeRequired && this.tc_scenarios.IsHandleCreated)
            {
                this.tc_scenarios.Invoke((MethodInvoker)(() => this.setScenariosEnabled(enabled)));
                return;
            }

            foreach (ITCPage itcp in this.tc_scenarios.TabPages)
            {
                // Disabling skips the selected tab so the running scenario stays usable; enabling
                // applies to all tabs.
                if (enabled || itcp.ITCPage_Control != this.tc_scenarios.SelectedTab) itcp.ITCPage_Enabled = enabled;

            }

            this.tc_scenarios.RefreshButtons();
        }

        #region Gomb kattintások
        //RESET
        internal void bt_reset_Click(object sender, EventArgs e)
        {
            // Invalid stop time or data communication blocks the reset with an error message.
            if (double.IsNaN(this.StopTime) || double.IsNaN(this.DataComm))
            {
                SumoMessageBox.Show(LanguageSupport.Instance().Translate("@ERROR_SIMULATE_INVALIDTIMES"), LanguageSupport.Instance().Translate("@ERROR_GUI_TITLE"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }


            if (CheckIfIsCoreBusy()) return;

            // Every output tab clears its series before the reset run.
            foreach (ITCPage itc in tc.TabPages)
            {
                (itc as OutputTab).SimulationReset();
            }



            _simcontrolstack.Clear();

            _coreIsBusy = true;

            // The reset run is recorded with zero times and the current unit texts.
            LastSimulation.StartType = "Reset";
            LastSimulation.DataComm = "0";
            LastSimulation.DataUnit = this.cb_dcunit.Text;
            LastSimulation.StopTime = "0";
            LastSimulation.StopUnit = this.cb_stunit.Text;

            // Runs then holds exactly one meta labelled "Reset".
            Runs.Clear();
            GSE.Engine.CurrentMeta = new SimRunMeta(new List<string> { "Reset" }, 0, null, 0, 0);
            Runs.Add(GSE.Engine.CurrentMeta);
            SetButtonState(SimButtonsState.SimulationRunning);
            // Prevents the state saving in _engine_SimulationFinished for this run.
            _resetRun = true;
            _engine.SendCommand("reset;");
            _engine.SendCommand("mode dynamic;");




            // Initialize commands (with true) go before cold-start commands (with false), after
            // the core has been reset into dynamic mode.
            var dict = this._table.GetInputCommandsForCore(_engine.Core, SCSType.Initialize, true);
            foreach (string command in dict)
            {
                _engine.Core.CSumo_Command_Send(command);
            }

            dict = this._table.GetInputCommandsForCore(_engine.Core, SCSType.ColdStart, false);
            foreach (string command in dict)
            {
                _engine.Core.CSumo_Command_Send(command);
            }

            // Old listened values are dropped and listeners re-registered for the new run.
            RunTimeVariablesPool.Instance.Clear();
            ActivateOutputs(true);

            bt_reset.BackColor = Color.Blue;

            // Starts with stop time 0 and a data communication interval of one hour in
            // milliseconds.
            this.StartContinueCore(true, 0, Constants.UnitConversion.HOURS_TO_MS);
        }

        private void SendScripts()
        {
            // Dynamic inputs are refreshed before any script is sent.
            GSE.WorkingTable.RefreshDynamicInputs();

            bool coloringScenario = false;
            // The previously run scenario loses its highlight.
            if (_lastScenarioPage != null)
            {
                _lastScenarioPage.ITCPage_Color = SumoSettings.CommonColors.Col_Back;
                coloringScenario = true;
            }
            if (this.tc_scenarios.SelectedTab != null)
            {
                // The selected scenario's script is written to scenario.scs in the project data
                // folder and executed by the core; the other scenario tabs are then disabled.
                this.CurrentScenario.WriteScriptForCore(Path.Combine(GSE.Project.ProjectDataPath, "scenario.scs"), this.Scenarios[tc_scenarios.SelectedTab].Identifier);

                _engine.Core.CSumo_Command_Send(string.Format("execute \"{0}\"", Path.Combine(GSE.Project.ProjectDataPath, "scenario.scs")));
                setScenariosEnabled(false);
                LastSimulation.Scenario = tc_scenarios.SelectedTab.Text;
                _lastScenarioPage = this.tc_scenarios.SelectedTab as ITCPage;
                if (_lastScenarioPage != null)
                {
                    _lastScenarioPage.ITCPage_Color = SumoSettings.CommonColors.Col_Hover;
                    coloringScenario = true;
                }
            }
            else LastSimulation.Scenario = "default";

            // Pressed[5] selects Jacobian mode 3 with the longer solver sequence; otherwise mode 1
            // with the shorter one.
            if (isb_start.Pressed[5])
            {
                _engine.Core.CSumo_Command_Send("set Sumo__JacobianApproxMode 3;");
                _engine.Core.CSumo_Command_Send("set Sumo__CompositeSolverSequence_SteadyState \"1d3c2d\";");
            }
            else
            {
                _engine.Core.CSumo_Command_Send("set Sumo__JacobianApproxMode 1;");
                _engine.Core.CSumo_Command_Send("set Sumo__CompositeSolverSequence_SteadyState \"3c2d\";");
            }

            if (!string.IsNullOrWhiteSpace(DTT_StartCommand))
            {
                _engine.Core.CSumo_Command_Send(DTT_StartCommand);
            }

            // The user script is saved and executed last, after the scenario script and solver
            // settings.
            GSE.ScriptForm.SaveNote(GSE.Project, "userscript.txt", false);
            _engine.Core.CSumo_Command_Send(string.Format("execute \"{0}\"", Path.Combine(GSE.Project.ProjectDataPath, "userscript.txt")));
            // Tab buttons are redrawn only when a highlight changed.
            if (coloringScenario) this.tc_scenarios.RefreshButtons();
        }

        private void StartContinueCore(bool start, double stopTime, double dataComm)
        {
            try
            {
                // Each start or continue begins with a zero error count.
                _errors = 0;
                SendScripts();


                // The timer resumes rather than restarts; isb_start_Clicked resets it for a new
                // start.
                _simTimer.Start();
                if (start)
                {
                    _engine.Start(stopTime, dataComm);
                }
                else
                {
                    _engine.Continue(stopTime, dataComm);
                }
                // HasRun follows whether the engine initialized.
                HasRun = _engine.Initialized;
            }
            catch (Exception e)
            {
                // If scripts or the engine throw, the busy flag and buttons are restored before
                // the error is shown.
                _coreIsBusy = false;
                SetButtonState(SimButtonsState.ReadyForSimulation);
                SumoMessageBox.Show("Core error:\n\n" + e.Message + "", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void bt_pause_Click(object sender, EventArgs e)
        {
            if (CheckIfIsCoreBusy()) return;
            _coreIsBusy = true;
            // While running the click pauses; the busy flag is cleared when the pause arrives in
            // OnEnginePaused, or here if Pause throws.
            if (_isRunning)
            {
                try
                {
                    _engine.Pause();
                }
                catch (Exception ce)
                {
                    _coreIsBusy = false;
                    SumoMessageBox.Show("Core error:\n\n" + ce.Message + "", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            else
            {
                // Continuing uses the current stop time and data communication, so both must be
                // valid.
                if (double.IsNaN(StopTime) || double.IsNaN(DataComm))
                {
                    _coreIsBusy = false;
                    SumoMessageBox.Show(LanguageSupport.Instance().Translate("@ERROR_SIMULATE_INVALIDTIMES"), LanguageSupport.Instance().Translate("@ERROR_GUI_TITLE"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                TextBroadcaster.Broadcast(this, this, BroadCastType.Status, LanguageSupport.Instance().Translate("@TR_STATUS_SIMCONTINUE"));
                LastSimulation.DataComm = tb_dataComm.Text;
                LastSimulation.DataUnit = this.cb_dcunit.Text;
                LastSimulation.StopTime = tb_stopTime.Text;
                LastSimulation.StopUnit = this.cb_stunit.Text;
                SetButtonState(SimButtonsState.SimulationRunning);
                RunTimeVariablesPool.Instance.Clear();
                ActivateOutputs(true);

                bt_pause.BackColor = Color.Blue;

                // Continue instead of Start keeps the engine's current state.
                this.StartContinueCore(false, this.StopTime, this.DataComm);

            }
        }
        #endregion

        #region XML
        public void ObjectXML(IStringBuilder sbuilder, string tab)
        {
            sbuilder.Append(tab + "<" + "Simulate");

            // The last committed values are saved rather than the live text.
            ProjectXmlHelper.AddXmlParam(sbuilder, "StopTime", _lastStopTime);
            ProjectXmlHelper.AddXmlParam(sbuilder, "StopTimeUnit", _lastStopUnit.ToString());
            ProjectXmlHelper.AddXmlParam(sbuilder, "DataComm", _lastDataComm);
            ProjectXmlHelper.AddXmlParam(sbuilder, "DataCommUnit", _lastDataUnit.ToString());
            ProjectXmlHelper.AddXmlParam(sbuilder, "ScenarioIndex", tc_scenarios.SelectedIndex.ToString());
            ProjectXmlHelper.AddXmlParam(sbuilder, "DynamicJacobianMode", isb_start.Pressed[5].ToString());
            // The start date is saved in DateTime.ToBinary form and read back with FromBinary.
            ProjectXmlHelper.AddXmlParam(sbuilder, "StartDate", this.StartTime.ToBinary().ToString());

            sbuilder.Append(">\n");

            // The "+" tab is not saved; the page last sent to the core is marked active.
            foreach (ITCPage itc in tc_scenarios.TabPages)
            {
                if (itc.ITCPage_Text == "+") continue;
                Scenarios[itc.ITCPage_Control].ObjectXml(sbuilder, tab + "  ", itc == _lastScenarioPage);
            }

            ProjectXmlHelper.CloseXmlTag(sbuilder, "Simulate");

        }

        public void FromXML(XmlNode node)
        {
            // Loading must run on the UI thread because it creates tab pages.
            if (this.InvokeRequired)
            {
                this.Invoke((MethodInvoker)(() => FromXML(node)));
                return;
            }
            // Defaults match Init: 1 day stop time and 1 hour data communication.
            tb_stopTime.Text = ProjectXmlHelper.ReadParamString(node, "StopTime", "1");
            tb_dataComm.Text = ProjectXmlHelper.ReadParamString(node, "DataComm", "1");
            cb_stunit.SelectedIndex = ProjectXmlHelper.ReadParamInt(node, "StopTimeUnit", 1);
            cb_dcunit.SelectedIndex = ProjectXmlHelper.ReadParamInt(node, "DataCommUnit", 2);
            isb_start.Pressed[5] = ProjectXmlHelper.ReadParamBool(node, "DynamicJacobianMode", true);
            // The two solver options are kept mutually exclusive.
            isb_start.Pressed[6] = !isb_start.Pressed[5];

            // -1 means no saved date, and then the picker is left unchanged.
            long ldt = ProjectXmlHelper.ReadParamLong(node, "StartDate", -1);
            if (ldt != -1) dtp_startdate.Value = DateTime.FromBinary(ldt);

            tc_scenarios.TabPages.Clear();
            int maxId = 0;
            // Child nodes are read in order: scenario nodes become tabs, runmeta nodes rebuild
            // Runs with their saved IDs.
            foreach (XmlNode subnode in node.ChildNodes)
            {
                if (subnode.Name == "scenario")
                {
                    int id = ProjectXmlHelper.ReadParamInt(subnode, "id", 0);
                    Scenario scenario = new Scenario(id);
                    if (ProjectXmlHelper.ReadParamBool(subnode, "active", false))
                    {
                        _lastScenarioPage = scenario.Layout;
                        scenario.Layout.ITCPage_Color = SumoSettings.CommonColors.Col_Hover;
                    }
                    Scenarios[scenario.Layout] = scenario;
                    if (id > maxId) maxId = id;
                    this.tc_scenarios.TabPages.Add(scenario.Layout);

                    scenario.FromXML(subnode);
                }
                else if (subnode.Name == "runmeta")
                {
                    SimRunMeta meta = new SimRunMeta(new List<string> { ProjectXmlHelper.ReadParamString(subnode, "name", "unknown") },0 ,null ,0 ,0);
                    meta.UpdateID(ProjectXmlHelper.ReadParamInt(subnode, "id", 0));
                    Runs.Add(meta);
                }
            }
            // New IDs continue after the highest loaded one, e.g. IDs 0 and 3 give 4.
            Scenario.NextID = maxId + 1;
            // The "+" tab is only added when at least one scenario was loaded.
            if (tc_scenarios.TabPages.Count > 0)
            {
                Scenario plus = new Scenario(Scenario.GetId());
                plus.Layout.Text = "+";
                Scenarios[plus.Layout] = plus;
                this.tc_scenarios.TabPages.Add(plus.Layout);

                ParameterSelection_CollectionModified(this, null); //csak azért, hogy legyen első több scenario és az output tabs picture ne egymás fölött legyen
                int idx = ProjectXmlHelper.ReadParamInt(node, "ScenarioIndex", 0);
                // An out-of-range saved index falls back to the first tab.
                if (idx < 0 || idx >= tc_scenarios.TabPages.Count) idx = 0;
                this.tc_scenarios.SelectTab(idx);
            }
        }
        #endregion

        public void SetVariable(ListenedVariable lv, double time, double value)
        {
        }

        public void SetVariable(ListenedVariable lv, double time, string value)
        {
        }

        private bool HasEnabledTable(List<InputDataTable> tables)
        {
            // Any enabled table gives true; an empty list gives false.
            foreach (InputDataTable idt in tables)
            {
                if (idt.Enabled) return true;
            }
            return false;
        }

        public bool GetAlways()
        {
            return false;
        }



        public void LoadSystemStateValue(ListenedVariable lv, double value)
        {
            // The next ResumeDrawing repaints.
            _refreshneeded = true;
        }

        public void OnEngineSystemStateLoaded(object sender, StringEventArgs e)
        {
            // A loaded state counts as a run; the buttons become ready unless a run is going.
            HasRun = true;
            if (_lastbuttonstate != SimButtonsState.SimulationRunning) SetButtonState(SimButtonsState.ReadyForSimulation);
        }


        public void Empty(bool dropData)
        {
            // Only a call with dropData repaints the board.
            if (!dropData)
            {
                return;
            }

            if (this.InvokeRequired)
            {
                this.Invoke((MethodInvoker)(() => Empty(dropData)));
                return;
            }

            if (pn != null) pn.Refresh();
        }

        private void Simulate_VisibleChanged(object sender, EventArgs e)
        {
            // Reapplies the project's splitter positions whenever the panel becomes visible.
            if (this.Visible && _table != null)
            {
                if (_table.Project != null)
                {
                    fp.VerticalSplit = _table.Project.VerticalSplitterPercentagle;
                    fp.HorizontalSplit = _table.Project.HorizontalSplitterPercentagle;
                }
            }
        }

        public void DrawAllowedNow(bool final)
        {
            // Only marks that the next ResumeDrawing must repaint.
            _refreshneeded = true;
        }

        private string CreateReport(string fileName)
        {
                // The path returned is the report's own FileName, which the caller opens.
                RipperReport rr = new RipperReport();
                rr.Report(fileName);
                return rr.FileName;
        }

        /// <summary>
        /// Riport kattintás
        /// </summary>
        private void bt_report_Click(object sender, EventArgs e)
        {
            // Suggests the project name with .xlsx as the file name.
            SaveFileDialog sfd = new SaveFileDialog
            {
                Title = "Choose report location",
                FileName = GSE.Project.Name + ".xlsx",
                Filter = "Excel files (*.xlsx)|*.xlsx"
            };
            if (sfd.ShowDialog() != DialogResult.OK)
                return;

            string s = CreateReport(sfd.FileName);
            if (SumoMessageBox.Show(LanguageSupport.Instance().Translate("@TR_MSGBOX_REPORTSUCCEED", s), LanguageSupport.Instance().Translate("@TR_MSGBOX_TITLE"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                // Opens the written report with the program the shell associates with it.
                Process.Start(s);
            }
        }

        #region ContextMenus
        private void tc_scenarios_MouseClick(object sender, MouseEventArgs e)
        {
            // A right-click over a scenario tab selects it and opens the menu with clone; clicks
            // beside the tabs do nothing.
            if (e.Button == MouseButtons.Right)
            {
                _context = sender as DyPanelTC;
                int idx = _context.GetTabIndex(e.Location.X);
                mi_selectRun.Visible = false;
                if (idx != -1)
                {
                    _context.SelectTab(idx);
                    mi_clone.Visible = true;
                    cm_tabs.Show(_context, e.Location);
                }

            }
        }
        private void tc_MouseClick(object sender, MouseEventArgs e)
        {
            // A right-click on a chart tab other than the frozen first one selects it and opens
            // the menu; clone is hidden.
            if (e.Button == MouseButtons.Right)
            {
                _context = sender as DyPanelTC;
                int idx = _context.GetTabIndex(e.Location.X);
                mi_delete.Enabled = true;
                if (idx != -1 && idx >= _context.FrozenTabs)
                {
                    _context.SelectTab(idx);
                    // Run selection is offered only with more than one recorded run and the engine
                    // idle; the submenu is rebuilt each time, with the current run checked.
                    mi_selectRun.Visible = Runs.Count > 1 && !GSE.Engine.IsRunning;
                    mi_selectRun.DropDownItems.Clear();
                    foreach(SimRunMeta meta in Runs)
                    {
                        ToolStripMenuItem mi = new ToolStripMenuItem();
                        mi.Tag = meta;
                        mi.Checked = meta == GSE.Engine.CurrentMeta;
                        mi.Text = meta.HorizontalName;
                        mi.Click += mi_selectRun_Click;
                        mi_selectRun.DropDownItems.Add(mi);
                    }
                    mi_clone.Visible = false;
                    cm_tabs.Show(_context, e.Location);
                }
            }
        }

        private void mi_selectRun_Click(object sender, EventArgs e)
        {
            // While running the choice is ignored; otherwise the state stored under "sc_" plus the
            // run ID is restored and becomes current.
            if (GSE.Engine.IsRunning) return;
            SimRunMeta meta = ((ToolStripMenuItem)sender).Tag as SimRunMeta;
            GSE.Engine.SendCommand($"restore sc_{meta.ID}");
            GSE.Engine.CurrentMeta = meta;
        }

        private void tc_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            _context = sender as DyPanelTC;
            if (e.Button == MouseButtons.Left)
            {
                // A left double-click on a non-frozen tab starts in-place renaming.
                int idx = _context.GetTabIndex(e.Location.X);
                if (idx != -1 && idx >= _context.FrozenTabs)
                {
                    _context.SelectTab(idx);
                    RenameOutputTab(sender, e);
                }
            }
        }

        private void tb_renametab_Leave(object sender, EventArgs e)
        {
            // Leaving the box cancels the rename without applying it.
            tb_renametab.Visible = false;
            _context.RefreshButtons();
        }

        private void RenameOutputTab(object sender, EventArgs e)
        {
            // The hidden box is placed over the tab's rectangle, converted from tab control
            // coordinates to screen and then to this panel's coordinates, and all its text
            // selected.
            if (_context.SelectedIndex >= 0)
            {
                int idx = _context.SelectedIndex;
                Rectangle tabRect = _context.GetTabRect(idx);
                Point p = _context.PointToScreen(new Point(tabRect.Left, tabRect.Top));
                p = this.PointToClient(p);
                this.tb_renametab.Left = p.X;
                this.tb_renametab.Top = p.Y;
                this.tb_renametab.Width = tabRect.Width;
                this.tb_renametab.Height = tabRect.Height;
                this.tb_renametab.Text = _context.SelectedTab.Text;
                this.tb_renametab.Visible = true;
                this.tb_renametab.Focus();
                this.tb_renametab.SelectionStart = 0;
                this.tb_renametab.SelectionLength = tb_renametab.Text.Length;
            }
        }

        private void tb_renametab_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Enter (13) applies a non-blank name through an undo command for the chart or
            // scenario tab; Escape (27) cancels. The keys are marked handled so the box does not
            // process them.
            if (e.KeyChar == 13)
            {
                if (_context.SelectedIndex >= 0)
                {
                    if (!string.IsNullOrWhiteSpace(tb_renametab.Text))
                    {
                        if (_context == tc)
                        {
                            UndoManager.Instance.Execute(new Sumo.GUI.Panels.OutputConfiguration.Commands.CommandRenameOutputTab(GSE.Project, this.tc.SelectedTab as OutputTab, tc, this.tb_renametab.Text));
                        }
                        else if (_context == this.tc_scenarios)
                        {
                            UndoManager.Instance.Execute(new CommandRenameScenario(GSE.Project, this.tc_scenarios, this.tc_scenarios.SelectedTab as DyVerticalLayout, this.tb_renametab.Text));
                        }
                    }
                }
                e.Handled = true;
                tb_renametab.Visible = false;
                _context.RefreshButtons();
            }
            else if (e.KeyChar == 27)
            {
                tb_renametab.Visible = false;
                e.Handled = true;
                tc.RefreshButtons();
            }
        }

        private void mi_rename_Click(object sender, EventArgs e)
        {
            RenameOutputTab(sender, e);
        }

        private void mi_delete_Click(object sender, EventArgs e)
        {
            // Chart tabs are deleted through an undo command.
            if (_context.SelectedIndex >= 0)
            {
                if (_context == tc)
                {
                    UndoManager.Instance.Execute(new Sumo.GUI.Panels.OutputConfiguration.Commands.CommandDeleteOutputTab(GSE.Project, this.tc.SelectedTab as OutputTab, tc));
                }
                else if (_context == this.tc_scenarios)
                {
                    // A scenario is deleted only while more than two tabs exist (with the "+"
                    // tab); the last scenario stays, and instead all parameter selections are
                    // removed in one group command so a single undo restores them.
                    if (this.tc_scenarios.TabPages.Count > 2)
                    {
                        UndoManager.Instance.Execute(new CommandDeleteScenario(this.tc_scenarios, this.tc_scenarios.SelectedTab, this.Scenarios[this.tc_scenarios.SelectedTab]));
                    }
                    else
                    {
                        if (this.ParameterSelection.Entries.Count > 0)
                        {
                            UndoManager.Instance.BeginGroupCommandExecution(new GroupCommand());
                            // ToList copies the entries because each command changes the
                            // collection; a unit ID of int.MinValue means no unit.
                            foreach (ParameterSelectionEntry pse in this.ParameterSelection.Entries.ToList())
                            {
                                UndoManager.Instance.Execute(new ChangeParameterAOSTCommand(pse.Model, pse.ProcessUnitID == int.MinValue ? null : GSE.WorkingTable.Units[pse.ProcessUnitID], pse.Parameter, false));
                            }
                            UndoManager.Instance.FinishGroupCommandExecution();
                            this.Scenarios[this.tc_scenarios.SelectedTab].UpdateLayout(true);
                        }
                    }
                }
            }
        }

        private void mi_exportData_Click(object sender, EventArgs e)
        {
            // Only the chart tab control can export; a selected tab that is not a time chart
            // writes nothing.
            if (this._context != tc) return;
            if (_context.SelectedIndex >= 0)
            {

                SaveFileDialog save = new SaveFileDialog();
                save.Filter = "*.tsv|*.tsv";
                if (save.ShowDialog() != DialogResult.OK) return;

                (tc.SelectedTab as TimeChartTab)?.ExportTSV(save.FileName);
            }
        }
        #endregion

        /// <summary>
        /// Ez azért kellett hogy elmentődjön a fourpanel split valahova
        /// </summary>
        private void fp_SplitterMoved(object sender, EventArgs e)
        {
            // Stores the split positions in the project so Init and VisibleChanged can restore
            // them.
            _table.Project.VerticalSplitterPercentagle = fp.VerticalSplit;
            _table.Project.HorizontalSplitterPercentagle = fp.HorizontalSplit;
        }

        #region GombKattintás
        //STEADY
        private void bt_steady_Click(object sender, EventArgs e)
        {
            // The current meta is added to Runs before the steady run starts.
            if (CheckIfIsCoreBusy()) return;
            Runs.Add(GSE.Engine.CurrentMeta);
            _coreIsBusy = true;
            // A steady run clears the recorded times, so LastSimulation holds placeholders.
            LastSimulation.Reset();
            RunTimeVariablesPool.Instance.Clear();
            ActivateOutputs(true);

            this.HasRun = _engine.Initialized;

            StartSteadySimulation();
        }

        //HOTSTART
        internal void bt_hotstart_Click(object sender, EventArgs e)
        {
            // Dynamic runs need a valid stop time and data communication interval.
            if (double.IsNaN(this.StopTime) || double.IsNaN(this.DataComm))
            {
                SumoMessageBox.Show(LanguageSupport.Instance().Translate("@ERROR_SIMULATE_INVALIDTIMES"), LanguageSupport.Instance().Translate("@ERROR_GUI_TITLE"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            if (CheckIfIsCoreBusy()) return;
            Runs.Add(GSE.Engine.CurrentMeta);
            _coreIsBusy = true;
            SetButtonState(SimButtonsState.SimulationRunning);
            RunTimeVariablesPool.Instance.Clear();
            ActivateOutputs(true);

            StartDynamicSimulation();
        }

        private void tc_scenarios_Resize(object sender, EventArgs e)
        {
            GSE.Logger.LogDebug("GUI_OPERATION", "RESIZE: simulate tc_scenarios");
            // Only a selected scenario layout is re-laid out on resize.
            var o = tc_scenarios.SelectedTab as DyVerticalLayout;
            if (o != null)
            {
                o.UpdateLayout();
            }
        }

        internal void StartSteadySimulation()
        {
            // The core is given the "maptoic" command and steady mode, then started with stop time
            // 0 and a data communication interval of one day in milliseconds.
            _engine.SendCommand("maptoic");
            _engine.SendCommand("mode steady");
            StartContinueCore(true, 0, Constants.UnitConversion.DAY_TO_MS);
        }

        internal void StartDynamicSimulation()
        {
            // The run's settings, including the start date, are recorded before the dynamic start.
            LastSimulation.DataComm = tb_dataComm.Text;
            LastSimulation.DataUnit = this.cb_dcunit.Text;
            LastSimulation.StopTime = tb_stopTime.Text;
            LastSimulation.StopUnit = this.cb_stunit.Text;
            LastSimulation.StartTime = this.StartTime;

            _engine.SendCommand("maptoic");
            _engine.SendCommand("mode dynamic");
            StartContinueCore(true, this.StopTime, this.DataComm);
        }

        internal void StartSteadyPlusDynamicSimulation()
        {
            // The controller is pushed before its first run so _engine_SimulationFinished asks it
            // for the following runs.
            _simcontrolstack.Push(new SteadyPlusDynamicSimulation());
            LastSimulation.DataComm = tb_dataComm.Text;
            LastSimulation.DataUnit = this.cb_dcunit.Text;
            LastSimulation.StopTime = tb_stopTime.Text;
            LastSimulation.StopUnit = this.cb_stunit.Text;

            _simcontrolstack.Peek().NextSimulation();
        }

        internal void StartSelectedSimulation()
        {
            // Uses the same option numbers as isb_start_Clicked: 0 steady, 1 dynamic, 2 steady
            // then dynamic.
            switch(isb_start.SelectedOption)
            {
                case 0:
                    bt_steady_Click(this, null);
                    break;
                case 1:
                    bt_hotstart_Click(this, null);
                    break;
                case 2:
                    bt_steadyAndDynamic_Click(this, null);
                    break;
                default:
                    break;
            }
        }
        internal void bt_steadyAndDynamic_Click(object sender, EventArgs e)
        {
            // Listeners are registered and the run recorded before the steady-plus-dynamic
            // sequence starts.
            if (CheckIfIsCoreBusy()) return;
            ActivateOutputs(true);
            Runs.Add(GSE.Engine.CurrentMeta);
            StartSteadyPlusDynamicSimulation();
        }
        #endregion

        #region DPI

        public void DPIChanged(object sender, DPIChangedEventArgs e)
        {
            // Tab button height is 16 scaled by the DPI factor, e.g. 24 at 1.5.
            this.tc_scenarios.ButtonHeight = this.tc.ButtonHeight = (int) (16 * Constants.DPI.DPIScale);
            ResizeTopLeft();
        }

        private void ResizeTopLeft()
        {
            pn_dynamic.UpdateLayout();
        }
        #endregion

        #region Policies

        private System.ValueTuple<long, long> DivMod(long div, long mod) {
            // Returns quotient and remainder, e.g. (3725, 60) gives 62 and 5.
            return new System.ValueTuple<long, long>(div / mod, div % mod );
        }


        private void tm_simulationTimer_Tick(object sender, EventArgs e)
        {
            // The timer only reports while the engine is running.
            if (!_engine.IsRunning) return;

            if (_engine.RunningMode == "dynamic")
            {

                // The core time is split into days, hours, minutes, seconds and milliseconds, e.g.
                // 90,061,001 ms gives "1d 1h 1m 1.001s".
                long t = _engine.GetCurrentSimTimeInMs();

                var tmp = DivMod(t, (long)1000);
                t = tmp.Item1;
                long ms = tmp.Item2;

                tmp = DivMod(t, 60);
                t = tmp.Item1;
                long s = tmp.Item2;

                tmp = DivMod(t, 60);
                t = tmp.Item1;
                long min = tmp.Item2;

                tmp = DivMod(t, 24);
                t = tmp.Item1;
                long h = tmp.Item2;


                string time = string.Format("{0}d {1}h {2}m {3}.{4}s", t, h, min, s, ms.ToString("D3"));
                TextBroadcaster.Broadcast(this, this, BroadCastType.Status, LanguageSupport.Instance().Translate("@TR_STATUS_SIMINPROGRESS", time) + GSE.Engine.CurrentMeta.StatusText);
            }
            else if (_engine.RunningMode == "steady")
            {
                // In steady mode the solver's progress variable is read from the core when it
                // exists, and broadcast only when it grows, capped at 100.
                if (_engine.Variables.ContainsKey("Sumo__AlgebraicSolver_Progress"))
                {
                    double prog = _engine.Core.CSumo_Var_Get_PVT_Pos(_engine.Core.Variables["Sumo__AlgebraicSolver_Progress"].ArrayIndex);
                    if (prog > _steadyProgress)
                    {
                        _steadyProgress = System.Math.Min(prog, 100);
                        TextBroadcaster.Broadcast(this, this, BroadCastType.Status, LanguageSupport.Instance().Translate("@TR_SIMULATE_LABEL_STEADYSTATESTATUS", _progressFormatter.Format(_steadyProgress)) + GSE.Engine.CurrentMeta.StatusText);
                    }
                }
            }
        }

        private bool CheckIfIsCoreBusy()
        {
            // Shows a warning and returns true while a core command is pending.
            if (_coreIsBusy)
            {
                SumoMessageBox.Show(LanguageSupport.Instance().Translate("@WARNING_SIMULATE_COREISBUSY"), LanguageSupport.Instance().Translate("@WARNING_GUI_TITLE"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return true;
            }

            return false;
        }

        private void pn_dynamic_SizeChanged(object sender, EventArgs e)
        {
            // Any size change re-lays out the dynamic column.
            GSE.Logger.LogDebug("GUI_OPERATION", "RESIZE: simulate pn_dynamic");
            ResizeTopLeft();
        }

        private void pn_steady_Resize(object sender, EventArgs e)
        {
            GSE.Logger.LogDebug("GUI_OPERATION", "RESIZE: simulate pn_steady");
            ResizeTopLeft();
        }

        private void pn_algebraic_Resize(object sender, EventArgs e)
        {
            GSE.Logger.LogDebug("GUI_OPERATION", "RESIZE: simulate pn_algebraic");
            ResizeTopLeft();
        }

        private void mi_clone_Click(object sender, EventArgs e)
        {
            // The "+" tab is turned into a new scenario through an undo command, then takes the
            // selected scenario's type, a clone of its objective function and every variable
            // setter's value, range, steps and selection; i counts tabs up to "+", so the copy is
            // selected afterwards.
            int i = 0;
            foreach (DyVerticalLayout c in this.tc_scenarios.TabPages)
            {
                if (c.Text == "+")
                {
                    Scenario original = Scenarios[this.tc_scenarios.SelectedTab];

                    UndoManager.Instance.Execute(new CommandAddScenario(GSE.Project, this.tc_scenarios, c, Scenarios[c]));
                    Scenario copy = Scenarios[c];

                    copy.CB_ScenarioType.SelectedIndex = original.CB_ScenarioType.SelectedIndex;
                    copy.ObjFunTab = (ObjFunTab)original.ObjFunTab.Clone();

                    foreach (KeyValuePair<Parameter, VariableSetter> pair in original.VariableSetters)
                    {
                        copy.VariableSetters[pair.Key].Value = pair.Value.Value;
                        copy.VariableSetters[pair.Key].MinValue = pair.Value.MinValue;
                        copy.VariableSetters[pair.Key].MaxValue = pair.Value.MaxValue;
                        copy.VariableSetters[pair.Key].Steps = pair.Value.Steps;
                        copy.VariableSetters[pair.Key].Selected = pair.Value.Selected;
                        copy.VariableSetters[pair.Key].UpdateFields();
                    }

                    this.tc_scenarios.SelectTab(i);
                    break;
                }
                i++;
            }
        }

        private void tc_scenarios_TabSelected(object sender, int e)
        {
            // Switching scenarios closes any open rename box.
            this.tb_renametab.Visible = false;
            DyVerticalLayout dv = this.tc_scenarios.SelectedTab as DyVerticalLayout;
            if (dv != null)
            {
                // Selecting the "+" tab turns it into a real scenario through an undo command.
                if (dv.Text == "+")
                {
                    UndoManager.Instance.Execute(new CommandAddScenario(GSE.Project, this.tc_scenarios, dv, Scenarios[dv]));
                }
                Scenarios[dv].UpdateLayout(true);
            }
        }

        private void tc_TabSelected(object sender, int e)
        {
            this.tb_renametab.Visible = false;
            // The chosen chart tab index is stored globally so SetCharts can restore it.
            GSE.OutputTabIndex = tc.SelectedIndex;
        }

        private void bt_savestates_Click(object sender, EventArgs e)
        {
            using (var dlg = new SaveFileDialog())
            {
                dlg.Filter = "Sumo System States *.ss|*.ss";
                dlg.Title = "save states dialog";
                dlg.InitialDirectory = _table.Project.ProjectDataPath;
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    // The dialog returns a full path, so Path.Combine leaves it as chosen.
                    _engine.SaveSystemState(Path.Combine(_table.Project.ProjectDataPath, dlg.FileName), true);
                }
            }
        }

        private void bt_loadstates_Click(object sender, EventArgs e)
        {
            using (var dlg = new OpenFileDialog())
            {
                dlg.Filter = "Sumo System States *.ss|*.ss";
                dlg.Title = "open state dialog";
                dlg.InitialDirectory = _table.Project.ProjectDataPath;
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    // The chosen file is loaded through LoadState after a confirmation.
                    LoadState(dlg.FileName);
                }
            }
        }

        #endregion

        private void LoadState(string state)
        {
            // Cancel leaves the engine untouched.
            if (SumoMessageBox.Show(LanguageSupport.Instance().Translate("@TR_SIMULATE_MESSAGE_LOADSTATE")
                , LanguageSupport.Instance().TranslateEntryWithDefault("DYNAMIZU", "DYNAMIZU")
                , MessageBoxButtons.OKCancel
                , MessageBoxIcon.Warning) == DialogResult.Cancel) return;

            // Buttons are disabled while the state loads; OnEngineSystemStateLoaded makes them
            // ready again.
            SetButtonState(SimButtonsState.NoModel);
            // Initialize commands are sent before the state is loaded, then a dynamic start with
            // stop time 0.
            var dict = this._table.GetInputCommandsForCore(_engine.Core, SCSType.Initialize, false);
            foreach (string command in dict)
            {
                _engine.Core.CSumo_Command_Send(command);
            }

            _engine.LoadSystemState(Path.Combine(_table.Project.ProjectDataPath, state), false);
            _engine.Core.CSumo_Command_Send("mode dynamic; set Sumo__StopTime 0; start");

        }

        public void tc_CustomDraw(object sender, CustomDyTabPageTitleEventArgs e)
        {
            // Only this panel's own tab title is drawn, and only while it is the selected tab.
            if (e.Index == MyTabIndex)
            {
                if (!(sender is DyTabControl)) return;
                DyTabControl tabControl = (DyTabControl)sender;

                if (tabControl.SelectedTabIndex != MyTabIndex) return;

                // The advanced half is selected in advanced mode, disabled without a scenario, and
                // hovered when the pointer is below half the button height.
                DySelected selected = DySelected.Normal;

                if (Advanced)
                {
                    selected = DySelected.Selected;
                }
                else if (this.CurrentScenario == null)
                {
                    selected = DySelected.Disabled;
                }
                else if (tabControl.HoveredTabIndex == e.Index)
                {
                    if (tabControl.HoverPoint.Y > e.ButtonPos.Height / 2)
                        selected = DySelected.Hovered;
                }

                // The basic half is selected in basic mode and hovered when the pointer is in the
                // upper half; e.g. with height 40, Y 10 hovers basic and Y 30 hovers advanced, and
                // Y 20 hovers neither.
                tabControl.DrawDoubleButton(LanguageSupport.Instance().Translate("@TR_SIMULATE_LABEL_TITLE_BASIC"),
                    LanguageSupport.Instance().Translate("@TR_SIMULATE_LABEL_TITLE_ADVANCED"), (!Advanced) ? DySelected.Selected : (tabControl.HoveredTabIndex != e.Index || tabControl.HoverPoint.Y >= e.ButtonPos.Height / 2) ? DySelected.Normal : DySelected.Hovered, selected, e);
                e.CustomDraw = true;
            }
        }

        public bool DMQ_Data(string data, ThreadSafeTextBox t, ThreadSafeComboBox c)
        {
            double value;
            string unit;

            // A value that cannot be parsed gives false and nothing changes.
            SumoConverter.ToDoubleWithUnits(data, double.NaN, out value, out unit);
            if (double.IsNaN(value)) return false;

            int index = -1;
            int n = 0;
            // English unit names map to the fixed indices; any other unit must equal a translated
            // item text, the last match winning.
            if (unit == "week")
            {
                index = 0;
            }
            else if (unit == "day")
            {
                index = 1;
            }
            else if (unit == "hour")
            {
                index = 2;
            }
            else if (unit == "minute")
            {
                index = 3;
            }
            else if (unit == "second")
            {
                index = 4;
            }
            else
                foreach (object o in c.Items)
                {
                    if (o.ToString() == unit) index = n;
                    n++;
                }
            // An unknown unit gives false; otherwise setting the text and index raises the change
            // handlers, e.g. value 3 with unit "hour" writes "3" and index 2.
            if (index < 0) return false;
            t.Text = SumoConverter.ToString(value);
            c.SelectedIndex = index;
            return true;
        }

        public bool DMQ_PressButton(string button)
        {
            // From other threads the command runs synchronously on the UI thread and its result is
            // returned.
            if (this.InvokeRequired)
            {
                bool b = false;
                this.Invoke((MethodInvoker)(() => b = this.DMQ_PressButton(button)));
                return b;
            }
            switch(button)
            {
                // Tab names are accepted without any action.
                case "dynamic_tab":
                case "stady_tab":
                case "algebraic_tab":
                    return true;
                case "start":
                    bt_hotstart_Click(this, null);
                    return true;
                case "reset":
                    bt_reset_Click(this, null);
                    return true;
                case "steadystart":
                    bt_steadyAndDynamic_Click(this, null);
                    return true;
                case "steady":
                    bt_steady_Click(this, null);
                    return true;
                case "fast":
                    isb_start.Pressed[5] = true;
                    isb_start.Pressed[6] = false;
                    this.Refresh();
                    return true;
                case "accurate":
                    isb_start.Pressed[5] = false;
                    isb_start.Pressed[6] = true;
                    this.Refresh();
                    return true;
                // Pause and continue both toggle through the same handler.
                case "pause":
                case "continue":
                    bt_pause_Click(this, null);
                    return true;
            }

            // Prefixed commands carry an argument after the space: "datacom " is 8 characters,
            // "stoptime " 9 and "report " 7.
            if (button.StartsWith("datacom "))
            {
                return DMQ_Data(button.Substring(8), this.tb_dataComm, this.cb_dcunit);
            }
            if (button.StartsWith("stoptime "))
            {
                return DMQ_Data(button.Substring(9), this.tb_stopTime, this.cb_stunit);
            }

            if (button.StartsWith("report ")) {
                CreateReport(button.Substring(7));
                return true;
            }

            // Unknown commands return false.
            return false;
        }
    }
}
