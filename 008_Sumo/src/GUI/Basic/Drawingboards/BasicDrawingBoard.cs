/*
 * Hosts the interactive plant diagram: it paints units, pipes, names, selection marks, fixed
 * corner icons and value popups from a WorkingTable seen through a PlantView, and turns mouse,
 * keyboard, file drops and context-menu choices into edits. Mouse input runs as a state machine
 * held in _dragging: MouseDown decides what was hit and sets a Prepare or drag state, MouseMove
 * advances it, and MouseUp or a timer completes it, mostly through UndoManager commands or
 * WorkingTable calls. Two positions are tracked side by side, _mrealpos in control pixels and
 * _mpos in table units. Each paint also rebuilds _pipebitmap, a per-pixel map of pipe identifiers
 * used for hit testing. Init must run before any mouse input, and painting does nothing until it
 * has.
 */
#region NameSpaces
using Sumo.GUI.Basic.EquationDefinitions.Generalized;
using Sumo.GUI.Basic.ScrollBars;
using Sumo.GUI.Charts.Popups;
using Sumo.GUI.Charts.Tables;
using Sumo.Logic.Plants;
using Sumo.Support.DataManipulation;
using Sumo.Support.EventArguments;
using Sumo.Support.Undomanager;
using Sumo.Support.Conversion;
using Sumo.GUI.Panels.InputConfiguration.Commands;
using Sumo.GUI.Basic.Drawingboards.Commands;
using Sumo.GUI.Basic.InputFields;
using Sumo.Logic.Plants.Commands;
using Sumo.GUI.Charts.Popups.Commands;
using Sumo.Support.Logging;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using ProcessCodeReader;
using Sumo.GUI.Basic.ToolTips;
using SumoGUITools.Support;
using AlriBex.Support;

#endregion

namespace Sumo.GUI.Basic.Drawingboards
{
    internal partial class BasicDrawingBoard : UserControl
    {
        #region Events

        #region ManifacturingEngineBlink
        /// <summary>
        /// is invoked when the plant may not be modified by user
        /// </summary>
        public AlriBex.Support.Event<EventArgs> PlantModifyingBlink = new AlriBex.Support.Event<EventArgs>(true);
        #endregion ManifacturingEngineBlink

        #region ManifacturingEngineBlink
        /// <summary>
        /// is invoked when manifacturing control elements does not want to be moved
        /// by user
        /// </summary>
        public AlriBex.Support.Event<EventArgs> ElementMovementBlink = new AlriBex.Support.Event<EventArgs>(true);
        #endregion ManifacturingEngineBlink

        #region ManifacturingEngineBlink
        /// <summary>
        /// is invoked when manifacturing control elements does not want to be opened
        /// by user
        /// </summary>
        public AlriBex.Support.Event<EventArgs> ElementClickBlink = new AlriBex.Support.Event<EventArgs>(true);
        #endregion ManifacturingEngineBlink

        #region ConsoleoutputEvent

        #region ButtonClicked
        /// <summary>
        /// is invoked when a button is clicked by user
        /// </summary>
        public AlriBex.Support.Event<StringEventArgs> ButtonClicked = new AlriBex.Support.Event<StringEventArgs>(true);
        #endregion ButtonClicked

        #region Warning
        /// <summary>
        /// is invoked when a warning occurs
        /// </summary>
        public AlriBex.Support.Event<StringEventArgs> Warning = new AlriBex.Support.Event<StringEventArgs>(true);
        #endregion Warning

        #endregion ConsoleoutputEvent

        #endregion Events

        #region Rolling text box

        /// <summary>
        /// Gets the current state of dragging.
        /// </summary>
        /// <value>
        /// The current state of dragging.
        /// </value>
        public DragEnum DraggingState { get { return _dragging; } }

        /// <summary>
        /// Gets or sets the snap distance.
        /// </summary>
        /// <value>
        /// The snap distance.
        /// </value>
        public static float SnapDistance
        {
            // Shared by every board because the backing field is static; MsMove_UnitMove and
            // MsMove_PipeDragPoint snap an axis when the gap on that axis is below this value, in
            // table units.
            get { return _snapdistance; }
            // A NaN assignment is silently ignored and the previous value stays, so the snapping
            // comparisons never see NaN.
            set
            {
                if (!Single.IsNaN(value))
                    _snapdistance = value;
            }
        }

        /// <summary>
        /// Number of scroll-bar units tm_scroller_Tick moves the view per tick while a drag sits
        /// near the edge; a value below 1 makes the next tick stop that timer altogether.
        /// </summary>
        public static float DrawingBoardMoveSpeed
        {
            get { return _drawingboardmovespeed; }
            set
            {
                // NaN is rejected here so the speed test "< 1" in tm_scroller_Tick, which is false
                // for NaN, never lets a NaN step reach the scroll bars.
                if (!Single.IsNaN(value))
                    _drawingboardmovespeed = value;
            }
        }

        /// <summary>
        /// Width of the edge band, in control pixels, inside which tm_scroller_Tick starts
        /// auto-scrolling; it is converted to table units with TableCoords before comparing with
        /// the mouse.
        /// </summary>
        public static float DrawingBoardMoveMargin
        {
            // Static like the other two speed settings, so one change applies to all drawing
            // boards at once.
            get { return _drawingboardmovemargin; }
            set
            {
                if (!Single.IsNaN(value))
                    _drawingboardmovemargin = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to [do not refresh].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [do not refresh]; otherwise, <c>false</c>.
        /// </value>
        public bool DoNotRefresh { get { return _dontrefresh; } set { _dontrefresh = value; } }

        /// <summary>
        /// Gets the plant view. (The user selection etc)
        /// </summary>
        /// <value>
        /// The plant view.
        /// </value>
        public PlantView PlantView { get { return _plantview; } }

        #region PopupPanels
        /// <summary>
        /// Gets the list of popups.
        /// </summary>
        /// <value>
        /// The popups.
        /// </value>
        public List<Popup> Popups { get { return _popups; } }

        /// <summary>
        /// Gets the currently shown popup.
        /// </summary>
        /// <value>
        /// The current popup.
        /// </value>
        public Popup CurrentPopup { get { return _currentpopup; } }
        #endregion PopupPanels

        #region TextBox
        /// <summary>
        /// Clickable icon areas for the current frame, in control pixels; Paint clears the list and
        /// paintUnitsAndPipes adds the "Script" entry, so it is only correct after at least one
        /// paint.
        /// </summary>
        private List<RegisteredButton> _buttons = new List<RegisteredButton>();
        #endregion TextBox

        /// <summary>
        /// Gets or sets a value indicating whether [demo message].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [demo message]; otherwise, <c>false</c>.
        /// </value>
        public bool DemoMessage { get; set; }

        #region UnitSelection
        public bool AllowBasicUnitSelect { get; set; }
        /// <summary>
        /// Read in BasicDrawingBoard_MouseDown: when false, a left press on empty space never
        /// starts the rubber-band rectangle selection.
        /// </summary>
        public bool AllowRectangleUnitSelect { get; set; }
        #endregion UnitSelection

        #region PopupPanels
        /// <summary>
        /// Gets or sets a value indicating whether [allow popup panels].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [allow popup panels]; otherwise, <c>false</c>.
        /// </value>
        public bool AllowPopupPanels { get; set; }
        #endregion PopupPanels

        #region AllowMoveion
        /// <summary>
        /// Gets or sets a value indicating whether this instance is movable.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is movable; otherwise, <c>false</c>.
        /// </value>
        public bool AllowMoveElements { get; set; }

        /// <summary>
        /// Lets MsMove_UnitMove run even when AllowMoveElements is false; in MsDown_None_Unit it
        /// only makes a press movable with Ctrl held and when every selected unit is of Plantwide
        /// type. EnablePlantModifiers sets it to the modifiers flag.
        /// </summary>
        public bool AllowMoveControllers { get; set; }
        #endregion AllowMoveion

        /// <summary>
        /// When true, paintLayer draws a warning icon beside every connector that has no pipe, with
        /// energy-only connectors counted only in energy mode.
        /// </summary>
        public bool WarnEmptyPorts { get; set; }

        #region ScrollBars
        /// <summary>
        /// Swaps the pair of scroll bars that drive this board; a null argument leaves that axis
        /// without a bar. Needs Init to have run when a bar is given, because it reads _plantview.
        /// </summary>
        public void SetScrollBars(DyScrollBar hscroll, DyScrollBar vscroll)
        {
            // The old bars are detached and unsubscribed first, otherwise they would keep calling
            // BasicDrawingBoard_Scroll and move this view after being replaced.
            if (_hscrollbar != null)
            {
                _hscrollbar.AttachedToControl = null;
                _hscrollbar.ValueChanged.Unregister(BasicDrawingBoard_Scroll);
            }
            if (_vscrollbar != null)
            {
                _vscrollbar.AttachedToControl = null;
                _vscrollbar.ValueChanged.Unregister(BasicDrawingBoard_Scroll);
            }

            _hscrollbar = hscroll;
            _vscrollbar = vscroll;

            if (_hscrollbar != null)
            {
                // Unbounded bars let the view scroll past the plant; ForceBoundaryFix at the end
                // only sets the preferred range. The horizontal bar reacts to the wheel in shift
                // mode, the vertical one not.
                _hscrollbar.SmallChange = 20;
                _hscrollbar.AttachedToControl = this;
                _hscrollbar.Bounded = false;
                // The bar starts from the view's current scroll so attaching does not jump the
                // picture.
                _hscrollbar.Value = _plantview.ScrollHorizontal;
                _hscrollbar.ValueChanged.RegisterPermanent(BasicDrawingBoard_Scroll);
                _hscrollbar.WheelShift = true;
            }
            if (_vscrollbar != null)
            {
                _vscrollbar.SmallChange = 20;
                _vscrollbar.AttachedToControl = this;
                _vscrollbar.Bounded = false;
                _vscrollbar.Value = _plantview.ScrollVertical;
                _vscrollbar.ValueChanged.RegisterPermanent(BasicDrawingBoard_Scroll);
                _vscrollbar.WheelShift = false;
            }
            // Recomputes both bars' ranges from the plant boundaries now that they are attached.
            ForceBoundaryFix();
        }
        #endregion ScrollBars
        #endregion Rolling text box

        #region Events and Overrides and setup
        /// <summary>
        /// Sets the default permissions, double buffering and extra event wiring; the
        /// model-dependent setup is left to Init because no WorkingTable exists yet.
        /// </summary>
        public BasicDrawingBoard()
        {
            InitializeComponent();
            AllowBasicUnitSelect = true;
            AllowRectangleUnitSelect = true;
            AllowPopupPanels = false;
            WarnEmptyPorts = false;

            // The popup timer polls hover state every 500 ms; MouseMove stops it on every move, so
            // a hover popup only appears once the pointer has rested that long.
            _popupTimer.Tick += new System.EventHandler(_popupTimer_Tick);
            _popupTimer.Interval = 500;
            DoubleBuffered = true;

            #region Events
            MouseWheel += new MouseEventHandler(BasicDrawingBoard_MouseWheel);
            MouseLeave += new EventHandler(BasicDrawingBoard_MouseLeave);
            MouseMove += new MouseEventHandler(BasicDrawingBoard_MouseMove);
            // Key presses in the rename box are forwarded to tb_KeyPress, which commits the edit
            // on Enter.
            tb_rolling.TBKeyPress.RegisterPermanent(tb_KeyPress);
            HoverFocusHelper.RegisterBreaker(tb_rolling);

            // File drops from outside are accepted through DragEnter, which sets the effect, and
            // DragDrop, which raises ReceivedSumoFile.
            DragEnter += new DragEventHandler(BasicDrawingBoard_DragEnter);
            DragDrop += new DragEventHandler(BasicDrawingBoard_DragDrop);
            #endregion Events
            DemoMessage = false;
            // The colour comes from the shared colour settings, so it is read once here and not on
            // each paint.
            BackColor = SumoSettings.CommonColors.Col_Back;

            // Save main unitpopup menu
            foreach (ToolStripItem item in cm_unit.Items)
                _unitMenuPersistent.Add(item);
        }

        /// <summary>
        /// Raises ReceivedSumoFile once for each dropped path whose lower-cased name ends with
        /// "mizu", so dropping three matching files fires three events; other files are ignored.
        /// </summary>
        private void BasicDrawingBoard_DragDrop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                IEnumerable<string> stringdata = (IEnumerable<string>)e.Data.GetData(DataFormats.FileDrop);

                // Go thru the list and if at least one satisfies the requirement it is accepted
                foreach (string filename in stringdata)
                {
                    // EndsWith on the whole lower-cased path with no dot, so any name ending in
                    // those letters passes, whatever precedes them.
                    if (filename.ToLowerInvariant().EndsWith("mizu"))
                    {
                        ReceivedSumoFile.Invoke(this, new StringEventArgs(filename));
                    }
                }
            }
        }

        /// <summary>
        /// Accepts the drag as Copy as soon as one dropped path matches; if none does, Effect is
        /// left as it was and Windows Forms does not raise DragDrop for this drag.
        /// </summary>
        private void BasicDrawingBoard_DragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                IEnumerable<string> stringdata = (IEnumerable<string>)e.Data.GetData(DataFormats.FileDrop);

                // Go thru the list and if at least one satisfies the requirement it is accepted
                foreach (string filename in stringdata)
                {
                    if (filename.ToLowerInvariant().EndsWith("mizu"))
                    {
                        e.Effect = DragDropEffects.Copy;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Binds the board to a table and settings: creates the PlantView, registers menu texts for
        /// translation, subscribes to undo, unit-deletion and zoom events, and sizes the pipe hit
        /// bitmap. It has to run once before mouse input arrives.
        /// </summary>
        public void Init(WorkingTable table, MixedSettingsMgr settings)
        {
            _table = table;
            _settings = settings;
            _plantview = new PlantView(_table);

            #region TRANSLATIONS
            // Each context-menu item is registered with a translation key so its Text follows the
            // current language instead of the designer text.
            LanguageSupport.Instance().AddControl(mi_deleteUnit, LanguageSupport.MenuItemText,
                                                  "@TR_DRAWINGBOARD_CONTEXTMENU_UNIT_DELETE");
            LanguageSupport.Instance().AddControl(mi_rotateAntiClockwise, LanguageSupport.MenuItemText,
                                                  "@TR_DRAWINGBOARD_CONTEXTMENU_UNIT_ROTATEANTICLOCKWISE");
            LanguageSupport.Instance().AddControl(mi_rotateClockwise, LanguageSupport.MenuItemText,
                                                  "@TR_DRAWINGBOARD_CONTEXTMENU_UNIT_ROTATECLOCKWISE");
            LanguageSupport.Instance().AddControl(mi_renameUnit, LanguageSupport.MenuItemText,
                                                  "@TR_DRAWINGBOARD_CONTEXTMENU_UNIT_RENAME");
            LanguageSupport.Instance().AddControl(mi_showname, LanguageSupport.MenuItemText,
                                                  "@TR_DRAWINGBOARD_CONTEXTMENU_UNIT_SHOWNAME");
            LanguageSupport.Instance().AddControl(mi_cut, LanguageSupport.MenuItemText,
                                                  "@TR_DRAWINGBOARD_CONTEXTMENU_UNIT_CUT");
            LanguageSupport.Instance().AddControl(mi_copy, LanguageSupport.MenuItemText,
                                                  "@TR_DRAWINGBOARD_CONTEXTMENU_UNIT_COPY");
            LanguageSupport.Instance().AddControl(mi_copy_incode_name, LanguageSupport.MenuItemText,
                                                  "@TR_DRAWINGBOARD_CONTEXTMENU_UNIT_COPY_INCODE_NAME");
            LanguageSupport.Instance().AddControl(mi_hdistribute, LanguageSupport.MenuItemText,
                                                  "@TR_DRAWINGBOARD_CONTEXTMENU_UNIT_HDISTRIBUTE");
            LanguageSupport.Instance().AddControl(mi_vdistribute, LanguageSupport.MenuItemText,
                                                  "@TR_DRAWINGBOARD_CONTEXTMENU_UNIT_VDISTRIBUTE");
            LanguageSupport.Instance().AddControl(mi_beautifulize, LanguageSupport.MenuItemText,
                                                  "@TR_DRAWINGBOARD_CONTEXTMENU_UNIT_BEAUTIFULIZE");
            LanguageSupport.Instance().AddControl(mi_paste, LanguageSupport.MenuItemText,
                                                  "@TR_DRAWINGBOARD_CONTEXTMENU_SPACE_PASTE");
            LanguageSupport.Instance().AddControl(mi_disconnectPipe, LanguageSupport.MenuItemText,
                                                  "@TR_DRAWINGBOARD_CONTEXTMENU_PIPE_DISCONNECT");
            LanguageSupport.Instance().AddControl(mi_disconnectPipes, LanguageSupport.MenuItemText,
                                                  "@TR_DRAWINGBOARD_CONTEXTMENU_PORT_DISCONNECT");
            LanguageSupport.Instance().AddControl(mi_disconnectall, LanguageSupport.MenuItemText,
                                                  "@TR_DRAWINGBOARD_CONTEXTMENU_UNIT_DISCONNECT");
            LanguageSupport.Instance().AddControl(mi_portCopySV, LanguageSupport.MenuItemText,
                                                  "@TR_DRAWINGBOARD_CONTEXTMENU_PORT_COPYSTATES");
            LanguageSupport.Instance().AddControl(mi_unitPasteSV, LanguageSupport.MenuItemText,
                                                  "@TR_DRAWINGBOARD_CONTEXTMENU_PORT_PASTESTATES");
            LanguageSupport.Instance().AddControl(mi_changePipeName, LanguageSupport.MenuItemText,
                                                  "@TR_DRAWINGBOARD_CONTEXTMENU_PIPE_RENAME");
            LanguageSupport.Instance().AddControl(mi_showpipename, LanguageSupport.MenuItemText,
                                                  "@TR_DRAWINGBOARD_CONTEXTMENU_PIPE_SHOWNAME");
            LanguageSupport.Instance().AddControl(mi_showPipeData, LanguageSupport.MenuItemText,
                                                  "@TR_DRAWINGBOARD_CONTEXTMENU_PIPE_SHOWDATA");
            LanguageSupport.Instance().AddControl(mi_horizontalmirror, LanguageSupport.MenuItemText,
                                                  "@TR_DRAWINGBOARD_CONTEXTMENU_UNIT_HORIZONTALMIRROR");
            LanguageSupport.Instance().AddControl(mi_verticalmirror, LanguageSupport.MenuItemText,
                                                  "@TR_DRAWINGBOARD_CONTEXTMENU_UNIT_VERTICALMIRROR");
            LanguageSupport.Instance().AddControl(mi_opencode, LanguageSupport.MenuItemText,
                                                  "@TR_DRAWINGBOARD_CONTEXTMENU_UNIT_OPENCODE");
            #endregion TRANSLATIONS

            // Undo, redo and plain execution all route to one handler, so any command from
            // anywhere triggers a repaint and a selection-changed notification.
            UndoManager.Instance.Undone.RegisterPermanent(UndoManager_Undone);
            UndoManager.Instance.Redone.RegisterPermanent(UndoManager_Undone);
            UndoManager.Instance.Executed.RegisterPermanent(UndoManager_Undone);
            // The hit bitmap matches the control's current size in pixels;
            // BasicDrawingBoard_Resize replaces it when the size changes.
            _pipebitmap = new Bitmap(Width, Height);
            // Lets this board add popup-closing commands when a unit is removed, see
            // _table_UnitDeleted.
            _table.UnitBeingDeleted.RegisterPermanent(_table_UnitDeleted);
            _plantview.ZoomChanged.RegisterPermanent(_table_ZoomChanged);
        }

        /// <summary>
        /// Keeps scroll bars, mouse position and search highlight consistent after the PlantView
        /// zoom changes, marshalling to the UI thread first when raised elsewhere.
        /// </summary>
        private void _table_ZoomChanged(object sender, FloatEventArgs e)
        {
            if (InvokeRequired)
            {
                Invoke((MethodInvoker)delegate { _table_ZoomChanged(sender, e); });
            }
            else
            {
                // Cached bitmaps were built for the old zoom (warning icons are requested at 20 *
                // zoom pixels), so they are discarded.
                ImageCache.ClearImageCache();
                // Setting bar values raises ValueChanged, which would call
                // BasicDrawingBoard_Scroll and write the values straight back; the flag makes that
                // handler return early during the update.
                _ignorescroll = true;
                if (_hscrollbar != null)
                {
                    _hscrollbar.Value = _plantview.ScrollHorizontal;
                    _hscrollbar.Refresh();
                }
                if (_vscrollbar != null)
                {
                    _vscrollbar.Value = _plantview.ScrollVertical;
                    _vscrollbar.Refresh();
                }
                _ignorescroll = false;

                _foundUnit = null;
                _foundPipe = null;
                // The screen pointer has not moved, but its table position has, so _mpos is
                // rebuilt from the saved pixel position.
                _mpos = _plantview.TableCoords(_mrealpos.X, _mrealpos.Y);
                ForceBoundaryFix();
                PleaseRefresh();
            }
        }

        /// <summary>
        /// Reacts to a unit about to be deleted: a hover popup attached to it is simply dropped,
        /// while each docked popup attached to it gets a CommandClosePopup added to e.Commands, so
        /// the closing is executed by whoever raised the event together with the deletion.
        /// </summary>
        private void _table_UnitDeleted(object sender, ProcUnitDeletionArgs e)
        {
            if (_currentpopup != null)
                if (_currentpopup.PopupFiller.IsAttachedToUnit(e.Unit))
                    _currentpopup = null;
            // Closing commands are collected into a list before being appended so _popups is not
            // altered while it is enumerated.
            List<ICommand> cmds = new List<ICommand>();
            foreach (Popup p in _popups)
                if (p.PopupFiller.IsAttachedToUnit(e.Unit))
                    cmds.Add(new CommandClosePopup(p));
            e.Commands.AddRange(cmds);
        }



        /// <summary>
        /// Resets the drawingboard.
        /// </summary>
        public void Reset()
        {
            // Only the docked popups are cleared; the hover popup in _currentpopup is left as is.
            _popups.Clear();
        }
        #endregion Events and Overrides

        #region Manifacturing Engine state

        /// <summary>
        /// Enables the plant modifiers.
        /// </summary>
        /// <param name="enable">if set to <c>true</c> [enable].</param>
        public void EnablePlantModifiers(bool enable)
        {
            // Every editing item follows the flag, including paste and the disconnect items;
            // MouseClick later uses mi_paste.Enabled and mi_disconnectPipe.Enabled to decide what
            // a right click may offer.
            mi_cut.Enabled = enable;
            mi_copy.Enabled = enable;
            mi_copy_incode_name.Enabled = enable;
            mi_paste.Enabled = enable;
            mi_deleteUnit.Enabled = enable;
            mi_disconnectPipe.Enabled = enable;
            mi_disconnectPipes.Enabled = enable;
            mi_disconnectall.Enabled = enable;
            // Controls drag-to-connect in MsDown_None_Conn and automatic connecting in
            // tm_connect_Tick.
            _allowPipeConnections = enable;

            // Renaming is switched on in both cases; nothing in this code turns _allowRenameUnits
            // off, and until this method first runs ShowTextbox shows nothing because the flag
            // starts false.
            mi_changePipeName.Enabled = true;
            mi_renameUnit.Enabled = true;
            _allowRenameUnits = true;
            AllowMoveControllers = enable;
        }
        #endregion Manifacturing Engine

        #region Popups
        /// <summary>
        /// Handles the Tick event of the _popupTimer control. Identifies what is selected and tries to assign the popup to the
        /// selection.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void _popupTimer_Tick(object sender, EventArgs e)
        {
            // Chooses what the hover popup should show, with priority connector, then unit, then
            // pipe found through the hit bitmap. SelectConnector and SelectUnit change the
            // PlantView selection as a side effect, which is why the focused unit is saved first
            // and put back at the end.
            if (!GSE.Engine.IsModelLoaded)
                return;
            ProcUnit saveselection = _plantview.Selected;
            bool refresh = false;
            // Once the pointer has left the board the hover popup is removed and the timer stops;
            // MouseLeave restarts it only to reach this branch.
            if (!_mouseHere)
            {
                refresh = _currentpopup != null;
                _currentpopup = null;

                _popupTimer.Stop();
            }
            else if (_plantview.SelectConnector(_mpos.X, _mpos.Y) != null)
            {
                // A new popup is built only when none is shown or the shown one belongs to another
                // owner, so resting on the same connector keeps the existing popup and its tab.
                if (_currentpopup == null || !_currentpopup.PopupFiller.IsOwnerConnecterSelected(_plantview))
                {
                    _currentpopup = new Popup(GSE.Engine, new ExcelPoweredPopupFiller(_plantview.SelectedConn.Owner, _plantview.SelectedConn), _popuptabname);
                    // The tab name is remembered in _popuptabname and passed to the next popup, so
                    // moving between objects keeps the same tab open.
                    _popuptabname = _currentpopup.Tabs.Root.Children[_currentpopup.SelectedTab].FormattedName;
                    refresh = true;
                }
            }
            else if (_plantview.SelectUnit(_mpos.X, _mpos.Y, false) != null)
            {
                if (_currentpopup == null || !_currentpopup.PopupFiller.IsOwnerUnitSelected(_plantview))
                {
                    _currentpopup = new Popup(GSE.Engine, new ExcelPoweredPopupFiller(_plantview.Selected, null), _popuptabname);
                    _popuptabname = _currentpopup.Tabs.Root.Children[_currentpopup.SelectedTab].FormattedName;
                    refresh = true;
                }
            }
            else
            {
                // The pipe lookup uses the pixel map, which is indexed in control pixels, so _mpos
                // is converted back; a point outside the bitmap leaves the current popup
                // untouched.
                PointF picsel = _plantview.PictureBoxCoords(_mpos.X, _mpos.Y);
                if (picsel.X >= 0 && picsel.X < _pipebitmap.Width && picsel.Y >= 0 && picsel.Y < _pipebitmap.Height)
                {
                    // DrawPipeID painted each pipe in a colour derived from its identifier;
                    // DConv.IDFromColor turns the pixel back into that identifier, negative
                    // meaning no pipe.
                    int identifier = DConv.IDFromColor(_pipebitmap.GetPixel((int)picsel.X, (int)picsel.Y));
                    if (identifier >= 0 && _table.Pipes.ContainsKey(identifier))
                    {
                        // A pipe is shown through its Output connector, so the popup lists the
                        // values at that connector's owner.
                        _plantview.SelectedConn = _table.Pipes[identifier].Output;
                        if (_currentpopup == null || !_currentpopup.PopupFiller.IsOwnerConnecterSelected(_plantview))
                        {
                            _currentpopup = new Popup(GSE.Engine, new ExcelPoweredPopupFiller(_plantview.SelectedConn.Owner, _plantview.SelectedConn), _popuptabname);
                            _popuptabname = _currentpopup.Tabs.Root.Children[_currentpopup.SelectedTab].FormattedName;
                            refresh = true;
                        }
                    }
                    else
                    {
                        // Empty space under the pointer removes the hover popup and repaints only
                        // if one was shown.
                        refresh = _currentpopup != null;
                        _currentpopup = null;
                    }
                }
            }
            // Restores the focused unit changed by the Select calls above, so hovering never
            // changes what the user selected.
            _plantview.Selected = saveselection;
            if (refresh)
                PleaseRefresh();
        }
        #endregion Popups



        /// <summary>
        /// Starts suppressing PleaseRefresh; the state is a single flag, not a counter, so the
        /// first StopUpdate ends any number of StartUpdate calls.
        /// </summary>
        public void StartUpdate()
        {
            _dontrefresh = true;
        }

        /// <summary>
        /// Ends suppression; passing true repaints immediately, false leaves the next repaint to
        /// the next PleaseRefresh.
        /// </summary>
        public void StopUpdate(bool refresh)
        {
            _dontrefresh = false;
            if (refresh)
                PleaseRefresh();
        }

        #region Mouse Input
        #region MouseAction_Global
        /// <summary>
        /// Clears the search highlight, cancels a rubber band and commits an open rename on every
        /// wheel turn; only with Ctrl held does it zoom, otherwise nothing further happens here.
        /// </summary>
        private void BasicDrawingBoard_MouseWheel(object sender, MouseEventArgs e)
        {
            _foundUnit = null;
            _foundPipe = null;

            _rectselect = false;

            if (tb_rolling.Visible)
                EnterOnTextBox();

            if ((Control.ModifierKeys & Keys.Control) != 0)
            {
                // The pointer position is refreshed first so ZoomAt receives the table point under
                // the cursor.
                _mrealpos = e.Location;
                _mpos = _plantview.TableCoords(e.X, e.Y);
                switch (SumoSettings.GUISettings.ZoomType)
                {
                    // New zoom = Zoom + Delta * ZoomStep * MouseWheelMultiplier; with, say, zoom
                    // 1, one notch Delta 120, step 0.001 and multiplier 1, the result is 1.12.
                    // TopLeftCorner anchors the zoom at table origin, the default anchors it at
                    // the cursor.
                    case ZoomType.TopLeftCorner:
                        _plantview.ZoomAt(0, 0, _plantview.Zoom + e.Delta * SumoSettings.GUISettings.ZoomStep * SumoSettings.GUISettings.MouseWheelMultiplier);
                        break;
                    case ZoomType.MousePosition:
                    default:
                        _plantview.ZoomAt(_mpos.X, _mpos.Y, _plantview.Zoom + e.Delta * SumoSettings.GUISettings.ZoomStep * SumoSettings.GUISettings.MouseWheelMultiplier);
                        break;
                }
            }
        }

        /// <summary>
        /// When the pointer leaves during a drag or rubber band, the gesture is finished through a
        /// synthetic left MouseUp and then rolled back: if that produced a new undo entry it is
        /// undone and its redo dropped, and the earlier selection and focus are restored.
        /// </summary>
        private void BasicDrawingBoard_MouseLeave(object sender, EventArgs e)
        {
            _mouseHere = false;
            // Returning before anything else keeps the open rename box from being committed or
            // redrawn, as the existing note says.
            if (tb_rolling.Visible) //no drawing stuff around this or it will not unfocus the textboxes
                return;
            if (_dragging != DragEnum.None || _rectselect) //remove unwanted editing
            {
                // The last command is captured before the synthetic MouseUp; a different value
                // afterwards proves the MouseUp executed something that must be reverted.
                ICommand last = UndoManager.Instance.GetLastExecutedInContext(null);
                List<ProcUnit> selectedunits = new List<ProcUnit>(_plantview.SelectedUnits);
                ProcUnit foc = _plantview.Selected;
                MouseEventArgs args = new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0);
                BasicDrawingBoard_MouseUp(this, args);
                if (last != UndoManager.Instance.GetLastExecutedInContext(null))
                {
                    UndoManager.Instance.Undo(null);
                    UndoManager.Instance.DropRedoCommand(null);
                }
                _plantview.ClearUnitSelection();
                foreach (ProcUnit pu in selectedunits)
                    _plantview.AddUnitToSelection(pu);
                _plantview.Selected = foc;
                _plantview.Ev_SelectionChanged(false);

                _dragging = DragEnum.None;
                PleaseRefresh();
            }
            // The timer restarts only when a hover popup exists, so its next tick sees _mouseHere
            // false and removes the popup.
            _popupTimer.Stop();
            if (_currentpopup != null)
                _popupTimer.Start();
        }

        /// <summary>
        /// Runs after undo, redo or execute; popups reload their values only when the command
        /// belongs to the VariablesOnPipeLabels context, while the repaint and selection
        /// notification happen for every command.
        /// </summary>
        private void UndoManager_Undone(object sender, UndoableCommandEventArgs e)
        {
            if (InvokeRequired)
            {
                Invoke((MethodInvoker)delegate { UndoManager_Undone(sender, e); });
            }
            else
            {
                if (VariablesOnPipeLabels != null)
                    if (e.Command.InContext(VariablesOnPipeLabels))
                    {
                        foreach (Popup p in _popups)
                        {
                            p.UpdateFromEngine();
                        }
                    }
                PleaseRefresh();
                _plantview.Ev_SelectionChanged(false);
            }
        }
        #endregion MouseAction_Global

        #region Scroll
        /// <summary>
        /// Handles the Scroll event of the BasicDrawingBoard control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs" /> instance containing the event data.</param>
        private void BasicDrawingBoard_Scroll(object sender, EventArgs e)
        {
            // Skips updates the board caused itself (zoom change, JumpToPoint); otherwise copies
            // both bar values into the PlantView, rebuilds _mpos, recomputes the bar ranges and
            // repaints.
            if (_ignorescroll)
                return;
            if (tb_rolling.Visible)
                EnterOnTextBox();
            if (_hscrollbar != null)
                _plantview.ScrollHorizontal = _hscrollbar.Value;
            if (_vscrollbar != null)
                _plantview.ScrollVertical = _vscrollbar.Value;
            _mpos = _plantview.TableCoords(_mrealpos.X, _mrealpos.Y);
            _foundUnit = null;
            _foundPipe = null;
            ForceBoundaryFix();
            PleaseRefresh();
        }
        #endregion Scroll
        #endregion Events and Mouse actions

        #region Drawing        
        #region Paint
        /// <summary>
        /// Returns true when the script text has at least one non-empty line that, after trimming,
        /// does not start with '#'. Example: "# note\r\n\r\n  x = 1" has lines "# note" and "  x =
        /// 1", and the second makes it true; "#a\n   #b" gives false because trimming happens
        /// before the '#' test.
        /// </summary>
        private bool HasCustomScript()
        {
            char[] sep = "\n".ToCharArray();
            string script = GSE.ScriptForm.GetText();
            if (string.IsNullOrEmpty(script)) return false;
            // Carriage returns are removed so Windows line endings split on '\n' alone.
            script = script.Replace("\r", "");
            string[] scripts = script.Split(sep, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < scripts.Length; i++)
            {
                scripts[i] = DConv.SafeTrim(scripts[i]);
                if (!String.IsNullOrEmpty(scripts[i]))
                {
                    if (!scripts[i].StartsWith("#"))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Paints this instance of the Drawborad.
        /// </summary>
        private void BasicDrawingBoard_Paint(object sender, PaintEventArgs e)
        {
            // The registered buttons are cleared first because paintUnitsAndPipes adds them again
            // for this frame.
            e.Graphics.TextRenderingHint = TextRenderingHint.AntiAlias;
            _buttons.Clear();

            if (_table != null)
            {
                // bh is the on-screen icon height, 20 pixels scaled for DPI. Each fixed icon is a
                // unit whose size is bh divided by zoom, so after the drawing zoom it stays bh
                // pixels high, with the width kept to the image's aspect ratio.
                float bh = 20 * Constants.DPI.DPIScale;
                // Despite its name, ypadding is the running horizontal screen offset for the next
                // icon. Example: bh 20 at DPI scale 1 starts it at 4; an icon image 40 by 20 is 40
                // pixels wide, so the next icon starts at 4 + 4 + 40 = 48.
                float ypadding = bh * 0.2f;
                _table.EnergyCenter.Size = new SizeF(bh / _plantview.Zoom * _table.EnergyCenter.Image.Size.Width / _table.EnergyCenter.Image.Size.Height, bh / _plantview.Zoom);
                // The icon's table position is recomputed from a fixed screen point each paint, so
                // it stays pinned at the top left of the control while scrolling and zooming.
                _table.EnergyCenter.TopLeftLocation = _plantview.TableCoords(ypadding, 5);
                // Rotation and mirroring are reset every frame so these icons are never drawn
                // turned or flipped.
                _table.EnergyCenter.Rotates = 0;
                _table.EnergyCenter.HorizontalMirror = false;
                _table.EnergyCenter.VerticalMirror = false;
                ypadding += 0.2f * bh + bh * _table.EnergyCenter.Image.Size.Width / _table.EnergyCenter.Image.Size.Height;


                _table.CostCenter.Size = new SizeF(bh / _plantview.Zoom * _table.CostCenter.Image.Size.Width / _table.CostCenter.Image.Size.Height, bh / _plantview.Zoom);
                _table.CostCenter.TopLeftLocation = _plantview.TableCoords(ypadding, 5);
                _table.CostCenter.Rotates = 0;
                _table.CostCenter.HorizontalMirror = false;
                _table.CostCenter.VerticalMirror = false;
                ypadding += 0.2f * bh + bh * _table.CostCenter.Image.Size.Width / _table.CostCenter.Image.Size.Height;

                _table.Plantwide.Size = new SizeF(bh / _plantview.Zoom * _table.Plantwide.Image.Size.Width / _table.Plantwide.Image.Size.Height, bh / _plantview.Zoom);
                _table.Plantwide.TopLeftLocation = _plantview.TableCoords(ypadding, 5);
                _table.Plantwide.Rotates = 0;
                _table.Plantwide.HorizontalMirror = false;
                _table.Plantwide.VerticalMirror = false;
                // The "Changed" flag is only written when the attribute exists, and is true when
                // the project's plant-wide MD5 differs from the template constant.
                if (_table.Plantwide.Attributes.IsAttributePresent("Changed") == AttributePresent.AsAttribute)
                    _table.Plantwide.Attributes.PULevelAttributes["Changed"].Value = (_table.Project.PlantwideMD5 != Constants.Versioning.PlantwideTemplateMD5);

                ypadding += 0.2f * bh + bh * _table.Plantwide.Image.Size.Width / _table.Plantwide.Image.Size.Height;

                // SRTUnit gets zero size at the table point under the control's top-left corner
                // and does not advance the icon row.
                _table.SRTUnit.Size = new SizeF(0, 0);
                _table.SRTUnit.TopLeftLocation = _plantview.TableCoords(0, 0);
                _table.HRTUnit.Size = new SizeF(bh / _plantview.Zoom * _table.HRTUnit.Image.Size.Width / _table.HRTUnit.Image.Size.Height, bh / _plantview.Zoom);
                _table.HRTUnit.TopLeftLocation = _plantview.TableCoords(ypadding, 5);
                _table.HRTUnit.Rotates = 0;
                _table.HRTUnit.HorizontalMirror = false;
                _table.HRTUnit.VerticalMirror = false;
                // HRTUnit counts as changed as soon as it holds any parameter.
                if (_table.HRTUnit.Attributes.IsAttributePresent("Changed") == AttributePresent.AsAttribute)
                    _table.HRTUnit.Attributes.PULevelAttributes["Changed"].Value = (_table.HRTUnit.Parameters.ParameterBySymbol.Count > 0);

                ypadding += 0.2f * bh + bh * _table.HRTUnit.Image.Size.Width / _table.HRTUnit.Image.Size.Height;

                _table.FlowDepUnit.Size = new SizeF(bh / _plantview.Zoom * _table.FlowDepUnit.Image.Size.Width / _table.FlowDepUnit.Image.Size.Height, bh / _plantview.Zoom);
                _table.FlowDepUnit.TopLeftLocation = _plantview.TableCoords(ypadding, 5);
                _table.FlowDepUnit.Rotates = 0;
                _table.FlowDepUnit.HorizontalMirror = false;
                _table.FlowDepUnit.VerticalMirror = false;
                if (_table.FlowDepUnit.Attributes.IsAttributePresent("Changed") == AttributePresent.AsAttribute)
                    _table.FlowDepUnit.Attributes.PULevelAttributes["Changed"].Value = (_table.FlowDepUnit.Parameters.ParameterBySymbol.Count > 0);

                ypadding += 0.2f * bh + bh * _table.FlowDepUnit.Image.Size.Width / _table.FlowDepUnit.Image.Size.Height;
                // CFPUnit is also given zero size, yet its Top is used by paintUnitsAndPipes to
                // place the script icon, which is why its location is still set.
                _table.CFPUnit.Size = new SizeF(0, 0);
                _table.CFPUnit.TopLeftLocation = _plantview.TableCoords(0, 0);

                // An optional text shown at the top left, only when _debugmessage is non-empty.
                if (!String.IsNullOrEmpty(_debugmessage)) e.Graphics.DrawString(_debugmessage, Font, SumoSettings.CommonColors.Br_Black, 10 + bh, 10);

                // Units
                var s = e.Graphics.Save();
                // paintUnitsAndPipes applies its own translate and possibly scale transforms, so
                // the graphics state is saved and restored around it.
                paintUnitsAndPipes(e.Graphics, ypadding, bh);
                e.Graphics.Restore(s);
                s = e.Graphics.Save();
                // The overlays below are drawn in scrolled screen space, so table positions are
                // multiplied by zoom by hand.
                e.Graphics.TranslateTransform(-_plantview.ScrollHorizontal, -_plantview.ScrollVertical);

                // The rectangle is normalised to its minimum corner and absolute size. Example:
                // start (10, 50), pointer (4, 20), zoom 2 gives x 8, y 40, width 12, height 60.
                if (_rectselect)
                    e.Graphics.DrawRectangle(SumoSettings.DrawingBoardColors.Pen_Selection
                        , _mpos.X < _mposstart.X ? _mpos.X * _plantview.Zoom : _mposstart.X * _plantview.Zoom
                        , _mpos.Y < _mposstart.Y ? _mpos.Y * _plantview.Zoom : _mposstart.Y * _plantview.Zoom
                        , Math.Abs(_mpos.X - _mposstart.X) * _plantview.Zoom, Math.Abs(_mpos.Y - _mposstart.Y) * _plantview.Zoom);
                // During pipe creation or reconnection a straight line joins the fixed end to the
                // pointer; the real pipe is hidden meanwhile by MsDown_None_Conn.
                if (_dragging == DragEnum.CreatePipe || _dragging == DragEnum.PipeReconnectInput || _dragging == DragEnum.PipeReconnectOutput)
                    e.Graphics.DrawLine(SumoSettings.DrawingBoardColors.Pen_Selection, _mpos.X * _plantview.Zoom, _mpos.Y * _plantview.Zoom, _pipeCreateStartPoint.X * _plantview.Zoom, _pipeCreateStartPoint.Y * _plantview.Zoom);
                e.Graphics.Restore(s);


                // The hover popup is drawn in plain control pixels, 4 pixels in from the
                // bottom-right corner, and only while a model is loaded.
                if (AllowPopupPanels)
                    if (GSE.Engine.IsModelLoaded)
                    {
                        if (_currentpopup != null)
                            _currentpopup.Paint(e.Graphics, Width - _currentpopup.Size.Width - 4, Height - _currentpopup.Size.Height - 4, false);
                        // An open tooltip is refreshed each paint so it follows the popup row
                        // under the pointer.
                        if (ToolTipWindow.IsVisible)
                        {
                            Point mp = PointToClient(Cursor.Position);
                            MsMove_CheckPopups(mp.X, mp.Y);
                        }
                    }
                e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
                // The found unit has just been centred by JumpToUnit, so the ring is drawn around
                // the control's centre. Radius = 0.6 * max(width, height) * zoom: a 50 by 30 unit
                // at zoom 2 gets a 60-pixel ring with a 10-pixel pen.
                if (_foundUnit != null)
                {
                    SumoSettings.DrawingBoardColors.ResizablePen_Search.Width = 5 * PlantView.Zoom;
                    float tempsize = _foundUnit.Width > _foundUnit.Height ? _foundUnit.Width : _foundUnit.Height;
                    tempsize *= 0.6f * PlantView.Zoom;
                    e.Graphics.DrawEllipse(SumoSettings.DrawingBoardColors.ResizablePen_Search, Width / 2 - tempsize, Height / 2 - tempsize, 2 * tempsize, 2 * tempsize);
                }
                // The overlay text and font are created per paint and disposed at once.
                if (DemoMessage)
                {
                    using (StringFormat sf = new StringFormat())
                    {
                        using (Font font = new Font(Font.FontFamily, 100))
                        {
                            sf.Alignment = StringAlignment.Center;
                            sf.LineAlignment = StringAlignment.Center;
                            e.Graphics.DrawString("DEMO", font, SumoSettings.DrawingBoardColors.Br_Demo, new Rectangle(0, 0, Width, Height), sf);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A pipe belongs to the layer of its higher-valued end, comparing the enum values of the
        /// two connectors' ProcUnitType, so a pipe between a lower-layer and a higher-layer unit is
        /// drawn and hit-mapped with the higher layer.
        /// </summary>
        private bool IsPipeOnLayer(Pipe w, ProcUnitType layer)
        {
            return Math.Max((int)w.Input.ProcUnitType, (int)w.Output.ProcUnitType) == (int)layer;
        }

        /// <summary>
        /// Draws one layer: first its units, which excludes units that stand for pipes, then the
        /// pipes. Pipes on this layer also write their identifier colour into grmap, the hit map.
        /// </summary>
        private void paintLayer(Graphics gr, ProcUnitType layer, bool energyMode, Graphics grmap, float zoom, bool scaletext)
        {
            foreach (ProcUnit pu in _table.Units.Values)
            {
                if (!UnitPalette.Instance().IsPipeUnit(pu) && pu.Shared.MultiPU.ProcUnitType == layer)
                {
                    // Only the focused unit may keep a rotation preview angle; all others are
                    // reset each paint.
                    if (pu != _plantview.Selected)
                        pu.SpecAngles = 0;
                    pu.Paint(gr, zoom, false);
                    if (WarnEmptyPorts)
                    {
                        foreach (Connector c in pu.Connectors)
                        {
                            // Connectors flagged energy-only count as empty only when energy mode
                            // is on.
                            if (c.Rule_EnergyMode == false || energyMode == true)
                            {
                                if (c.Pipes.Count == 0)
                                {
                                    // The connector's offset from the unit location is normalised
                                    // by width and height and the larger component picks the side.
                                    // Example: location (100, 100), width 50, connector at (150,
                                    // 110) gives posx 1 and posy 0.2, so the icon goes to the
                                    // right.
                                    float posx = (c.AbsPos.X - pu.Location.X) / pu.Width;
                                    float posy = (c.AbsPos.Y - pu.Location.Y) / pu.Height;
                                    Vector2D move;
                                    if (Math.Abs(posx) > Math.Abs(posy))
                                        move = posx > 0 ? Vector2D.UnitX : -1 * Vector2D.UnitX;
                                    else
                                        move = posy > 0 ? Vector2D.UnitY : -1 * Vector2D.UnitY;
                                    float size = 20;
                                    // The icon centre is 24 table units (20 * 1.2) beyond the
                                    // connector; with text scaling the position and icon size are
                                    // multiplied by zoom, otherwise both are used unscaled.
                                    if (scaletext)
                                    {
                                        move = (size * 1.2f * move + c.AbsPos) * zoom;
                                        Bitmap warning = ImageCache.GetBitmap("warning", ImageCache.DBoardWarning, 20 * zoom, 20 * zoom);
                                        gr.DrawImage(warning, move.X - size / 2 * zoom, move.Y - size / 2 * zoom);
                                    }
                                    else
                                    {
                                        move = size * 1.2f * move + c.AbsPos;
                                        Bitmap warning = ImageCache.GetBitmap("warning", ImageCache.DBoardWarning, 20, 20);
                                        gr.DrawImage(warning, move.X - size / 2, move.Y - size / 2);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            foreach (Pipe pipe in _table.Pipes.Values)
            {
                bool layerpipe = IsPipeOnLayer(pipe, layer);

                // The found pipe and selected pipes swap in a highlight style that wraps their own
                // style as Inner, draw, and then get their own style back, so the highlight never
                // persists in the model. These two kinds are drawn in every layer call, not only
                // on their own layer.
                if (pipe == _foundPipe)
                {
                    PipeStyle inner = pipe.PipeStyle;
                    _foundPipeStyle.Inner = inner;
                    pipe.PipeStyle = _foundPipeStyle;
                    pipe.Paint(gr, zoom, true, pipe == _plantview.SelectedPipe);
                    pipe.PipeStyle = inner;
                }
                else if (_plantview.IsSelected(pipe.Identifier))
                {
                    PipeStyle inner = pipe.PipeStyle;
                    _selectedPipeStyle.Inner = inner;
                    pipe.PipeStyle = _selectedPipeStyle;
                    pipe.Paint(gr, zoom, true, pipe == _plantview.SelectedPipe);
                    pipe.PipeStyle = inner;
                }
                else if (layerpipe)
                    pipe.Paint(gr, zoom, true, pipe == _plantview.SelectedPipe);
                // Only pipes of this layer enter the hit map, drawn 1.2 times wide, so a pipe is
                // hit-tested on its own layer even when drawn highlighted elsewhere.
                if (layerpipe)
                    pipe.PipeStyle.DrawPipeID(grmap, zoom, pipe, 1.2f);
            }
        }

        /// <summary>
        /// Paints everything that moves with the plant: the layers in order, pipe and unit names,
        /// selection marks, the script icon and the docked popups. It also rebuilds the pipe hit
        /// map from scratch, so the map is only valid after a paint at the current size and scroll.
        /// </summary>
        private void paintUnitsAndPipes(Graphics gr, float iconx, float bw)
        {
            Graphics grmap = Graphics.FromImage(_pipebitmap);
            // The map is filled with the zeroed colour first so pipes from the previous frame
            // cannot be hit.
            grmap.FillRectangle(SumoSettings.DrawingBoardColors.Br_PipeBitmapZeroed, 0, 0, _pipebitmap.Width, _pipebitmap.Height);

            float zoom = 1; //it has to be primarily set to 1 because of correct location of unit name (unitname has to be placed according to non-zoomed boundaries)
            gr.TranslateTransform(-_plantview.ScrollHorizontal, -_plantview.ScrollVertical);
            // Both surfaces get the same scroll offset so a map pixel lines up with the screen
            // pixel at the same control position.
            grmap.TranslateTransform(-_plantview.ScrollHorizontal, -_plantview.ScrollVertical);
            // Text scaling is read from the INI file on every paint, defaulting to false.
            bool scaletext = _settings.INI.GetBoolean("ScaleText", false);
            zoom = _plantview.Zoom;
            gr.SmoothingMode = SmoothingMode.AntiAlias;
            // Smoothing is off for the map because anti-aliased edges would blend colours and
            // decode to wrong identifiers.
            grmap.SmoothingMode = SmoothingMode.None;


            // showall reflects the global "Energy" attribute; it decides whether the Energy layer
            // is painted and caps which pipe names are shown.
            bool showall = _table.GetGlobalAttributeValue("Energy");
            ProcUnitType displayLevel = showall ? ProcUnitType.Energy : ProcUnitType.Plantwide;
            float namesize = Constants.DPI.DefaultFontHeight;

            // Later layers paint over earlier ones: Regular, then Plantwide, then Energy when
            // enabled, then Hidden on top.
            paintLayer(gr, ProcUnitType.Regular, showall, grmap, zoom, scaletext);
            paintLayer(gr, ProcUnitType.Plantwide, showall, grmap, zoom, scaletext);

            if (showall)
                paintLayer(gr, ProcUnitType.Energy, showall, grmap, zoom, scaletext);

            paintLayer(gr, ProcUnitType.Hidden, showall, grmap, zoom, scaletext);


            // From here, with text scaling, the transform does the zooming and zoom is set to 1,
            // so names and marks scale with the plant; without it positions are multiplied by zoom
            // but text and marks stay pixel-sized.
            if (scaletext)
            {
                zoom = 1;
                gr.ScaleTransform(_plantview.Zoom, _plantview.Zoom);
                grmap.ScaleTransform(_plantview.Zoom, _plantview.Zoom);
            }

            //PIPE NAMES
            foreach (Pipe pipe in _table.Pipes.Values)
                if (pipe.Input.Owner.Shared.MultiPU.ProcUnitType <= displayLevel && pipe.Output.Owner.Shared.MultiPU.ProcUnitType <= displayLevel && pipe.ShowName)
                    pipe.PaintName(gr, zoom, null);
            //UNIT NAMES
            foreach (ProcUnit unit in _table.Units.Values)
                if (!UnitPalette.Instance().IsPipeUnit(unit))
                    if (unit.ShowName)
                        if (showall || unit.Shared.MultiPU.ProcUnitType != ProcUnitType.Energy)
                            unit.PaintName(gr, unit.Location.X * zoom, unit.Location.Y * zoom, unit.Size.Width * zoom, unit.Size.Height * zoom, unit.Rotates);

            #region SelectionRectangles
            // Selected units get four 5-pixel corner squares and four edge lines, extended by the
            // name height above and below when the name is shown. The focused unit during a rotate
            // drag instead shows a circle of radius |_dragVec| around its location and a small
            // handle at the drag point.
            foreach (ProcUnit unit in _plantview.SelectedUnits)
            {
                if (!UnitPalette.Instance().IsPipeUnit(unit))
                {
                    if (_dragging == DragEnum.UnitRotate && unit == _plantview.Selected)
                    {
                        float size = _dragVec.Length;
                        gr.DrawEllipse(SumoSettings.DrawingBoardColors.Pen_Selection, unit.Location.X - size, unit.Location.Y - size, size * 2, size * 2);
                        gr.DrawEllipse(SumoSettings.DrawingBoardColors.Pen_Selection, unit.Location.X + _dragVec.X - 3, unit.Location.Y + _dragVec.Y - 3, 5, 5);
                    }
                    else if (unit.ShowName)
                    {
                        gr.DrawRectangle(SumoSettings.DrawingBoardColors.Pen_Selection, unit.Left * zoom - 8, unit.Top * zoom - namesize - 4, 5, 5);
                        gr.DrawRectangle(SumoSettings.DrawingBoardColors.Pen_Selection, unit.Left * zoom + unit.Width * zoom + 3, unit.Top * zoom - namesize - 4, 5, 5);
                        gr.DrawRectangle(SumoSettings.DrawingBoardColors.Pen_Selection, unit.Left * zoom - 8, unit.Top * zoom + unit.Height * zoom + namesize + 3, 5, 5);
                        gr.DrawRectangle(SumoSettings.DrawingBoardColors.Pen_Selection, unit.Left * zoom + unit.Width * zoom + 3, unit.Top * zoom + unit.Height * zoom + namesize + 3, 5, 5);

                        gr.DrawLine(SumoSettings.DrawingBoardColors.Pen_Selection, unit.Left * zoom, unit.Top * zoom - namesize - 2, unit.Left * zoom + unit.Width * zoom, unit.Top * zoom - namesize - 2);
                        gr.DrawLine(SumoSettings.DrawingBoardColors.Pen_Selection, unit.Left * zoom - 5, unit.Top * zoom - namesize + 4, unit.Left * zoom - 5, unit.Top * zoom + unit.Height * zoom + namesize);
                        gr.DrawLine(SumoSettings.DrawingBoardColors.Pen_Selection, unit.Left * zoom, unit.Top * zoom + unit.Height * zoom + 5 + namesize, unit.Left * zoom + unit.Width * zoom, unit.Top * zoom + unit.Height * zoom + 5 + namesize);
                        gr.DrawLine(SumoSettings.DrawingBoardColors.Pen_Selection, unit.Left * zoom + unit.Width * zoom + 5, unit.Top * zoom - namesize + 4, unit.Left * zoom + unit.Width * zoom + 5, unit.Top * zoom + unit.Height * zoom + namesize);
                    }
                    else
                    {
                        gr.DrawRectangle(SumoSettings.DrawingBoardColors.Pen_Selection, unit.Left * zoom - 8, unit.Top * zoom - 4, 5, 5);
                        gr.DrawRectangle(SumoSettings.DrawingBoardColors.Pen_Selection, unit.Left * zoom + unit.Width * zoom + 3, unit.Top * zoom - 4, 5, 5);
                        gr.DrawRectangle(SumoSettings.DrawingBoardColors.Pen_Selection, unit.Left * zoom - 8, unit.Top * zoom + unit.Height * zoom + 3, 5, 5);
                        gr.DrawRectangle(SumoSettings.DrawingBoardColors.Pen_Selection, unit.Left * zoom + unit.Width * zoom + 3, unit.Top * zoom + unit.Height * zoom + 3, 5, 5);

                        gr.DrawLine(SumoSettings.DrawingBoardColors.Pen_Selection, unit.Left * zoom, unit.Top * zoom - 2, unit.Left * zoom + unit.Width * zoom, unit.Top * zoom - 2);
                        gr.DrawLine(SumoSettings.DrawingBoardColors.Pen_Selection, unit.Left * zoom - 5, unit.Top * zoom + 4, unit.Left * zoom - 5, unit.Top * zoom + unit.Height * zoom);
                        gr.DrawLine(SumoSettings.DrawingBoardColors.Pen_Selection, unit.Left * zoom, unit.Top * zoom + unit.Height * zoom + 5, unit.Left * zoom + unit.Width * zoom, unit.Top * zoom + unit.Height * zoom + 5);
                        gr.DrawLine(SumoSettings.DrawingBoardColors.Pen_Selection, unit.Left * zoom + unit.Width * zoom + 5, unit.Top * zoom + 4, unit.Left * zoom + unit.Width * zoom + 5, unit.Top * zoom + unit.Height * zoom);
                    }
                }
            }
            #endregion SelectionRectangles
            // The script icon sits right of FlowDepUnit at CFPUnit's top, sized like the other
            // icons; it shows a filled or empty image depending on HasCustomScript.
            RectangleF rscript = new RectangleF(_table.FlowDepUnit.Left + _table.FlowDepUnit.Size.Width, _table.CFPUnit.Top,
                bw / _plantview.Zoom * _table.CFPUnit.Image.Size.Width / _table.CFPUnit.Image.Size.Height,
                bw / _plantview.Zoom);
            if (HasCustomScript())
                gr.DrawImage(ImageCache.Script_Filled, rscript.Left, rscript.Top, rscript.Width, rscript.Height);
            else
                gr.DrawImage(ImageCache.Script_Empty, rscript.Left, rscript.Top, rscript.Width, rscript.Height);
            // The registered hit area is a bw by bw square at the screen offset iconx, 5,
            // independent of the drawn icon's aspect-based width.
            _buttons.Add(new RegisteredButton("Script", iconx, 5, bw, bw));
            iconx += bw;

            #region Popups
            // Docked popups are drawn in table space after the other content, so they sit above
            // units and pipes, with the one under the pointer highlighted.
            if (AllowPopupPanels)
            {
                foreach (Popup popup in _popups)
                {
                    popup.Paint(gr, popup.X, popup.Y, popup == _hoveredPopup);
                }
            }
            #endregion Popups
            grmap.Dispose();
        }
        #endregion Paint

        #region MousMove Action
        /// <summary>
        /// Records both pointer positions, then dispatches on the drag state. The popup timer is
        /// stopped on every move and only MsMove_None may restart it, so hover popups wait for the
        /// pointer to rest.
        /// </summary>
        private void BasicDrawingBoard_MouseMove(object sender, MouseEventArgs e)
        {
            _mrealpos = e.Location;
            _mpos = _plantview.TableCoords(e.X, e.Y);
            _popupTimer.Stop();
            // A press on a movable unit becomes a move only once the pointer actually moves; a
            // press and release without movement is handled as a click in MouseUp.
            if (_dragging == DragEnum.PrepareUnitMove)
                _dragging = DragEnum.UnitMove;
            // The move handlers and the popup hover check set this when something visible changed,
            // so a plain move over empty space does not repaint.
            _refreshAtEnd = false;
            switch (_dragging)
            {
                case DragEnum.PipeReconnectInput:
                case DragEnum.PipeReconnectOutput:
                case DragEnum.CreatePipe:
                    MsMove_Pipe(e.X, e.Y);
                    break;
                case DragEnum.None:
                    MsMove_None(e.X, e.Y);
                    break;
                case DragEnum.PipePointDrag:
                    MsMove_PipeDragPoint();
                    break;
                case DragEnum.UnitMove:
                case DragEnum.CreateUnit:
                    MsMove_UnitMove();
                    break;
                case DragEnum.DragBoard:
                    MsMove_DragBoard(e.Location);
                    break;
                case DragEnum.UnitRotate:
                    MsMove_UnitRotate();
                    break;
                case DragEnum.PopupMove:
                case DragEnum.PreparePopupMove:
                    MsMove_PopupMove();
                    break;
                // A press on a unit that may not be moved ends at the first movement, with
                // ElementMovementBlink telling listeners the move was refused.
                case DragEnum.PrepareUnitMoveDisabled:
                    ElementMovementBlink?.Invoke(this, EventArgs.Empty);
                    _dragging = DragEnum.None;
                    break;
            }
            if (AllowPopupPanels)
            {
                if (_dragging == DragEnum.PopupMove)
                {
                    if (_hoveredPopup != _draggingpopup)
                    {
                        _hoveredPopup = _draggingpopup;
                        _refreshAtEnd = true;
                    }
                }
                else
                {
                    // Docked popups are searched from last to first because later ones are drawn
                    // on top.
                    bool found = false;
                    //in case of overlaping we need to go backwards
                    for (int i = (_popups.Count - 1); i >= 0; i--)
                    {
                        Popup p = _popups[i];
                        if (p.LastBoundaries.Contains(_mpos))
                        {
                            found = true;
                            if (_hoveredPopup != p)
                            {
                                _hoveredPopup = p;
                                _refreshAtEnd = true;
                            }
                            break;
                        }
                    }
                    if (!found)
                        if (_hoveredPopup != null)
                        {
                            _hoveredPopup = null;
                            _refreshAtEnd = true;
                        }
                }
            }

            if (_rectselect || _refreshAtEnd)
                PleaseRefresh();
        }

        #region MouseMove Drag Functions        
        /// <summary>
        /// Moves a popup with the pointer. The undo command is created at the first movement and
        /// executed on mouse up in MsUp_CheckPopups, so the whole drag is one undo step.
        /// </summary>
        private void MsMove_PopupMove()
        {
            if (_draggingpopup == null)
                return;
            if (_commandPending == null)
                _commandPending = new DraggedPopupCommand(_table.Project, this, _draggingpopup);
            // Dragging the hover popup docks it: it is marked attached, added to _popups and stops
            // being the hover popup.
            if (!_draggingpopup.Attached)
            {
                _draggingpopup.Attached = true;
                _popups.Add(_draggingpopup);
                _currentpopup = null;
            }
            // _dragVec holds the grab offset recorded in MsDown_CheckPopups, so the popup keeps
            // the same point under the pointer.
            _draggingpopup.X = _mpos.X - _dragVec.X;
            _draggingpopup.Y = _mpos.Y - _dragVec.Y;
            //put on top
            if (_dragging == DragEnum.PreparePopupMove)
            {
                Popup p = _draggingpopup;
                _popups.Remove(_draggingpopup);
                _popups.Add(p);
            }
            _dragging = DragEnum.PopupMove;
            PleaseRefresh();
        }

        /// <summary>
        /// Shows the tooltip for the popup row under the pointer. Returns true when the pointer is
        /// not over the hover popup nor one of its tab buttons, telling MsMove_None it may start
        /// the popup timer; over the hover popup it returns false and leaves that popup as it is.
        /// </summary>
        private bool MsMove_CheckPopups(float curx, float cury)
        {
            bool refreshandfinish = true;
            PointF cur = new PointF(curx, cury);
            if (_currentpopup != null)
            {
                RectangleF b = _currentpopup.LastBoundaries;
                if (b.Contains(cur))
                {
                    foreach (PopupEntry entry in _currentpopup.FullValues)
                    {
                        // A row matches only strictly between its top and bottom, so a point
                        // exactly on a row border shows no tooltip.
                        if (cury > entry.Top && cury < entry.Bottom)
                        {
                            if (ToolTipWindow.IsVisible)
                            {
                                ToolTipWindow.UpdateToolTip(String.Format("{0} ({1})", entry.Name, entry.Unit), entry.FullValue);
                                ToolTipWindow.UpdateToolTipPosition((int)b.Left, (int)entry.Top, (int)b.Right, (int)entry.Bottom, (int)curx, (int)cury);
                            }
                            else
                                ToolTipWindow.ShowToolTip(String.Format("{0} ({1})", entry.Name, entry.Unit), entry.FullValue, (int)b.Left, (int)entry.Top, (int)b.Right, (int)entry.Bottom, (int)cur.X, (int)cury);
                            break;
                        }
                    }
                    refreshandfinish = false;
                }
                else
                {
                    foreach (RectangleF butt in _currentpopup.LastButtonBoundaries)
                        if (butt.Contains(cur))
                        {
                            refreshandfinish = false;
                            break;
                        }
                }
            }
            if (!refreshandfinish) return false;

            // Docked popups store bounds in table units, so the pointer is converted before
            // testing them.
            PointF cur2 = _plantview.TableCoords(curx, cury);

            // Docked popups are checked in list order and only the first one containing the point
            // answers. A newly opened tooltip has its rows scaled by zoom, an already open one is
            // only updated.
            foreach (Popup popup in Popups)
            {
                RectangleF b = popup.LastBoundaries;
                if (b.Contains(cur2))
                {
                    foreach (PopupEntry entry in popup.FullValues)
                    {
                        if (cur2.Y > entry.Top && cur2.Y < entry.Bottom)
                        {
                            if (ToolTipWindow.IsVisible)
                            {
                                ToolTipWindow.UpdateToolTip(String.Format("{0} ({1})", entry.Name, entry.Unit), entry.FullValue);
                                ToolTipWindow.UpdateToolTipPosition((int)b.Left, (int)entry.Top, (int)b.Right, (int)entry.Bottom, (int)curx, (int)cury);
                            }
                            else
                                ToolTipWindow.ShowToolTip(String.Format("{0} ({1})", entry.Name, entry.Unit), entry.FullValue, (int)(b.Left * _plantview.Zoom), (int)(entry.Top * _plantview.Zoom), (int)(b.Right * _plantview.Zoom), (int)(entry.Bottom * _plantview.Zoom), (int)(cur2.X * _plantview.Zoom), (int)(cury * _plantview.Zoom));
                            break;
                        }
                    }
                    break;
                }
            }
            return refreshandfinish;
        }

        /// <summary>
        /// While dragging a pipe end, hovering over a connector selects it and shows its translated
        /// name once per newly reached connector; leaving all connectors clears the selection.
        /// </summary>
        private void MsMove_Pipe(float curx, float cury)
        {
            _refreshAtEnd = true;
            Connector selectedconn = _plantview.SelectedConn;
            if (_plantview.SelectConnector(_mpos.X, _mpos.Y) != null)
            {
                if (selectedconn != _plantview.SelectedConn)
                {
                    selectedconn = _plantview.SelectedConn;
                    PointF mousepos = _plantview.PictureBoxCoords(_mpos.X, _mpos.Y);
                    // The tooltip area is the connector circle in control pixels: AbsPos * zoom ±
                    // radius * zoom minus scroll. Example: AbsPos.X 100, zoom 2, radius 5, scroll
                    // 50 gives left 140 and right 160.
                    float csize = selectedconn.Owner.Shared.ConnectorRadius * _plantview.Zoom;
                    float hscr = _plantview.ScrollHorizontal;
                    float vscr = _plantview.ScrollVertical;
                    float copx = selectedconn.AbsPos.X * _plantview.Zoom;
                    float copy = selectedconn.AbsPos.Y * _plantview.Zoom;
                    if (!AllowPopupPanels)
                        ToolTipWindow.ShowToolTip("", selectedconn.TranslatedName, (int)(copx - csize - hscr), (int)(copy - csize - vscr), (int)(copx + csize - hscr), (int)(copy + csize - vscr), (int)mousepos.X, (int)mousepos.Y);
                }
            }
            else
                _plantview.SelectedConn = null;
        }
        /// <summary>
        /// True when the table point lies under a popup. The hover popup keeps its bounds in
        /// control pixels, so the point is converted for it, while docked popups are tested in
        /// table units. With popups disabled the answer is false.
        /// </summary>
        private bool HiddenByPopup(PointF point)
        {
            if (!AllowPopupPanels)
                return false;
            if (_currentpopup != null)
            {
                PointF p = _plantview.PictureBoxCoords(point.X, point.Y);
                if (_currentpopup.LastBoundaries.Contains(p))
                    return true;
            }

            foreach (Popup popup in _popups)
                if (popup.LastBoundaries.Contains(point))
                    return true;
            return false;
        }

        /// <summary>
        /// Handles an idle pointer: sets the cursor, shows tooltips for buttons, connectors, unit
        /// marks and unit bodies, and finally may start the popup timer.
        /// </summary>
        private void MsMove_None(float curx, float cury)
        {
            Connector selectedconn = _plantview.SelectedConn;
            Pipe selectedpipe = _plantview.SelectedPipe;

            //units
            RegisteredButton button = GetRegisteredButtonAtPoint(new PointF(curx, cury));
            // The cross cursor appears over a pipe's draggable end points; the midpoint does not
            // count.
            if (_plantview.SelectPipe(_mpos.X, _mpos.Y) != null && _plantview.SelectedPipePart != PipeSelection.MidPoint)
            {
                Cursor = Cursors.Cross;
            }
            else if (SelectPUMargin(_mpos) != null || button != null)
            {
                Cursor = Cursors.Hand;
                if (button != null)
                    ToolTipWindow.ShowToolTip("", button.Name, (int)button.Rec.Left, (int)button.Rec.Top, (int)button.Rec.Right, (int)button.Rec.Bottom, (int)curx, (int)cury);
            }
            else
            {
                Cursor = Cursors.Arrow;
            }

            // The hit map is indexed by control pixels, hence the raw position.
            if (_plantview.SelectedPipe == null)
                _plantview.SelectedPipe = SelectPipeWhole(_mrealpos.X, _mrealpos.Y);
            if (selectedpipe != _plantview.SelectedPipe)
                _refreshAtEnd = true;

            // Same connector tooltip as in MsMove_Pipe, shown only when the hovered connector
            // changes and only when popups are off.
            if (_plantview.SelectConnector(_mpos.X, _mpos.Y) != null)
            {
                if (selectedconn != _plantview.SelectedConn)
                {
                    selectedconn = _plantview.SelectedConn;
                    PointF mousepos = _plantview.PictureBoxCoords(_mpos.X, _mpos.Y);
                    float csize = selectedconn.Owner.Shared.ConnectorRadius * _plantview.Zoom;
                    float hscr = _plantview.ScrollHorizontal;
                    float vscr = _plantview.ScrollVertical;
                    float copx = selectedconn.AbsPos.X * _plantview.Zoom;
                    float copy = selectedconn.AbsPos.Y * _plantview.Zoom;
                    if (!AllowPopupPanels)
                        ToolTipWindow.ShowToolTip("", selectedconn.TranslatedName
                            , (int)(copx - csize - hscr), (int)(copy - csize - vscr), (int)(copx + csize - hscr), (int)(copy + csize - vscr), (int)mousepos.X, (int)mousepos.Y);
                }
            }
            else
                _plantview.SelectedConn = null;
            if (_plantview.SelectedConn == null)
            {
                foreach (ProcUnit pc in _table.Units.Values)
                {
                    if (_table.IsUnitShown(pc))
                    {
                        if (_mpos.X >= pc.Left && _mpos.X <= pc.Left + pc.Width)
                        {
                            ControlOwnership conOwner = pc.ControlData.IsControlled();

                            // The mark strip is the 20 table units directly below a unit, where
                            // unit marks sit; it only counts when at least one mark condition
                            // holds.
                            if (_mpos.Y >= pc.Top + pc.Height && _mpos.Y <= pc.Top + pc.Height + 20)
                            {
                                if (pc.CustomParameters.Count > 0 || pc.ShowManualMark || pc.InputData.Count > 0 || conOwner != ControlOwnership.NotOwned || pc.PlantwideOwner != null && !_table.GetGlobalAttributeValue("Energy") && pc.PlantwideOwner.Chart.RootElement.RequiresEnergy())
                                {
                                    // Each present mark appends ", " and its text, and
                                    // Substring(2) drops the first separator: two marks A and B
                                    // build ", A, B" and show "A, B".
                                    string message = "";
                                    if (pc.ShowManualMark)
                                        message += ", " + LanguageSupport.Instance().Translate("@TR_DRAWINGBOARD_MARK_MANUAL");
                                    if (pc.InputData.Count > 0)
                                    {
                                        bool somethingenabled = false;
                                        foreach (var item in pc.InputData)
                                        {
                                            // One enabled input table is enough to show the
                                            // dynamic-input mark; otherwise the disabled variant
                                            // is shown.
                                            if (item.Enabled == true)
                                            {
                                                somethingenabled = true;
                                                break;
                                            }
                                        }
                                        if (somethingenabled)
                                            message += ", " + LanguageSupport.Instance().Translate("@TR_DRAWINGBOARD_MARK_DYNAMICINPUT");
                                        else
                                            message += ", " + LanguageSupport.Instance().Translate("@TR_DRAWINGBOARD_MARK_DYNAMICINPUT_DISABLED");
                                    }
                                    if (pc.CustomParameters.Count > 0)
                                        message += ", " + LanguageSupport.Instance().Translate("@TR_DRAWINGBOARD_MARK_LOCALMODELPARAMS");
                                    if (conOwner == ControlOwnership.Active)
                                        message += ", " + LanguageSupport.Instance().Translate("@TR_DRAWINGBOARD_MARK_MANIPULATED");
                                    else if (conOwner == ControlOwnership.Owned)
                                        message += ", " + LanguageSupport.Instance().Translate("@TR_DRAWINGBOARD_MARK_MANIPULATED_OFF");
                                    if (pc.PlantwideOwner != null && !_table.GetGlobalAttributeValue("Energy") && pc.PlantwideOwner.Chart.RootElement.RequiresEnergy())
                                        message += ", " + LanguageSupport.Instance().Translate("@TR_DRAWINGBOARD_MARK_ENERGYREQUIRED");
                                    PointF mousepos = _plantview.PictureBoxCoords(_mpos.X, _mpos.Y);
                                    ToolTipWindow.ShowToolTip("Marks", message.Substring(2)
                                        , (int)(pc.Left * _plantview.Zoom), (int)((pc.Top + pc.Height) * _plantview.Zoom), (int)((pc.Left + pc.Width) * _plantview.Zoom), (int)((pc.Top + pc.Height + 20) * _plantview.Zoom), (int)mousepos.X, (int)mousepos.Y);
                                    // A unit whose marks tooltip was shown skips its body tooltip
                                    // check.
                                    continue;
                                }
                            }
                            if (_mpos.Y >= pc.Top && _mpos.Y <= pc.Top + pc.Height)
                            {
                                // The body tooltip is suppressed when a popup covers that spot, so
                                // popups are not overlaid by unit tooltips.
                                if (!HiddenByPopup(_mpos))
                                {
                                    string message = pc.GetCurrentTooltip();
                                    if (!string.IsNullOrEmpty(message))
                                    {
                                        ToolTipWindow.ShowToolTip(pc.VisibleName,
                                            LanguageSupport.Instance().TranslateEntryWithDefault(message, message)
                                            , -5, -5, 5, 5, 0, 0);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // The timer only starts while the pointer is away from the hover popup, so resting
            // inside it does not rebuild it.
            if (AllowPopupPanels)
            {
                if (MsMove_CheckPopups(curx, cury))
                    _popupTimer.Start();
            }
        }

        /// <summary>
        /// Middle-button drag: shifts both bars by the pointer's table movement since the press
        /// times zoom, then reads _mpos again. Because the view moved with the pointer, the new
        /// _mpos is back near _mposstart, so each step only applies the latest movement. Example:
        /// start X 100, now 110, zoom 2: the horizontal value drops by 20.
        /// </summary>
        private void MsMove_DragBoard(Point realmousepos)
        {
            // Repaints are held back while the bar handlers run, so the board repaints once at the
            // end.
            _dontrefresh = true;
            if (_hscrollbar != null)
                _hscrollbar.Value -= (int)((_mpos.X - _mposstart.X) * _plantview.Zoom);
            if (_vscrollbar != null)
                _vscrollbar.Value -= (int)((_mpos.Y - _mposstart.Y) * _plantview.Zoom);
            _mpos = _plantview.TableCoords(realmousepos.X, realmousepos.Y);
            _dontrefresh = false;

            PleaseRefresh();
        }


        /// <summary>
        /// Create a unit ready to be moved.
        /// </summary>
        /// <param name="mousepos">The position of the unit.</param>
        public void MsCreate_UnitMove(PointF mousepos)
        {
            // Starts or continues placing a newly created unit, which must already be the focused
            // unit; otherwise nothing happens. The grab point is the unit's centre, so the unit
            // hangs centred under the pointer, and repeated calls at the same position in
            // CreateUnit state are ignored.
            if (_plantview.Selected == null)
                return;
            if (_dragging != DragEnum.CreateUnit || _mpos != mousepos)
            {
                _mpos = mousepos;
                _dragging = DragEnum.CreateUnit;
                _dragVec.X = _plantview.Selected.Width / 2;
                _dragVec.Y = _plantview.Selected.Height / 2;
                cb_search.Hide();
                MsMove_UnitMove();
            }
        }


        /// <summary>
        /// Ends placement; the call passes 0 to StopMoveSelectedUnits where a mouse-driven move
        /// passes 1.
        /// </summary>
        public void MsCreate_UnitDropped()
        {
            _dragging = DragEnum.None;
            _plantview.StopMoveSelectedUnits(0);
        }

        /// <summary>
        /// Turns the rotation preview: newdir points from the unit location to the pointer, scaled
        /// to the previous arm length, and the angle between old and new arm, converted from
        /// radians to degrees, is taken off SpecAngles. A quarter turn of the pointer changes the
        /// preview by 90 degrees; MsUp_UnitRotate rounds the total.
        /// </summary>
        private void MsMove_UnitRotate()
        {
            if (AllowMoveElements && _plantview.Selected != null)
            {
                Vector2D newdir = (Vector2D)_mpos - (Vector2D)_plantview.Selected.Location;
                newdir.SetLength(_dragVec.Length);
                float dest = _dragVec.Angle(newdir);
                _plantview.Selected.SpecAngles -= dest * (180 / (float)Math.PI);
                _dragVec = newdir;
                PleaseRefresh();
            }
        }

        /// <summary>
        /// Moves every selected unit so the focused unit's top-left follows the pointer minus the
        /// grab offset, with axis snapping of pipe ends. tm_connect is stopped and restarted on
        /// every step, so its tick, and any automatic connection, only happens 200 ms after
        /// movement pauses.
        /// </summary>
        private void MsMove_UnitMove()
        {
            if (AllowMoveElements || AllowMoveControllers)
            {
                tm_connect.Stop();
                if (_plantview.Selected != null)
                {
                    float stlocx = _mpos.X - _dragVec.X;
                    float stlocy = _mpos.Y - _dragVec.Y;
                    // diff is how far the focused unit must move back; subtracting it from Left
                    // and Top places it at the target.
                    float diffX = _plantview.Selected.Left - stlocx;
                    float diffY = _plantview.Selected.Top - stlocy;

                    foreach (Connector conn in _plantview.Selected.Connectors)
                    {
                        foreach (Pipe p in conn.Pipes)
                        {
                            Connector c = p.OtherConnector(conn);
                            //don't try to connect pipes if they are moved together
                            if (_plantview.SelectedUnits.Contains(c.Owner)) continue;
                            PointF start = p.GetDragPoint(conn);
                            PointF end = p.GetDragPoint(c);

                            float postx = start.X - diffX;
                            float posty = start.Y - diffY;

                            // If the moved end would land within SnapDistance of the fixed end on
                            // an axis, diff is changed so the two ends line up exactly. Example:
                            // start.X 100, end.X 107, diffX 0: |100 - 107| = 7 < 10, so diffX
                            // becomes -7 and the units shift 7 right. A later pipe can replace an
                            // earlier snap.
                            if (Math.Abs(postx - end.X) < SnapDistance)
                                diffX = start.X - end.X;

                            if (Math.Abs(posty - end.Y) < SnapDistance)
                                diffY = start.Y - end.Y;
                        }
                    }

                    foreach (ProcUnit pc in _plantview.SelectedUnits)
                    {
                        pc.Left -= diffX;
                        pc.Top -= diffY;
                    }

                    // Informs the PlantView that the selected units are being moved; MouseUp ends
                    // this with StopMoveSelectedUnits.
                    _plantview.StartMoveSelectedUnits();
                    PleaseRefresh();
                    tm_connect.Start();
                }
            }
        }

        /// <summary>
        /// Drags one end of the selected pipe to the pointer, snapping each axis to the other end
        /// when closer than SnapDistance. Example: output point (200, 50), pointer (120, 54): only
        /// Y snaps, giving (120, 50) and a straight horizontal segment.
        /// </summary>
        private void MsMove_PipeDragPoint()
        {
            _plantview.StartPipePointMove(_plantview.SelectedPipe, _plantview.SelectedPipePart);
            if (_plantview.SelectedPipePart == PipeSelection.InputPoint)
            {
                PointF n = _mpos;

                //snapping
                if (Math.Abs(n.X - _plantview.SelectedPipe.OutputPoint.X) < SnapDistance)
                    n.X = _plantview.SelectedPipe.OutputPoint.X;

                if (Math.Abs(n.Y - _plantview.SelectedPipe.OutputPoint.Y) < SnapDistance)
                    n.Y = _plantview.SelectedPipe.OutputPoint.Y;

                _plantview.SelectedPipe.MoveInputPoint(n);
            }
            else if (_plantview.SelectedPipePart == PipeSelection.OutputPoint)
            {
                PointF n = _mpos;

                //snapping
                if (Math.Abs(n.X - _plantview.SelectedPipe.InputPoint.X) < SnapDistance)
                    n.X = _plantview.SelectedPipe.InputPoint.X;

                if (Math.Abs(n.Y - _plantview.SelectedPipe.InputPoint.Y) < SnapDistance)
                    n.Y = _plantview.SelectedPipe.InputPoint.Y;

                _plantview.SelectedPipe.MoveOutputPoint(n);

            }
            PleaseRefresh();
        }
        #endregion MouseMove Drag Functions

        #endregion MousMove Action

        #region ContextMenu
        /// <summary>
        /// Updates the unit context menu.
        /// </summary>
        /// <returns>The contextmenu to be shown.</returns>
        public ContextMenuStrip UpdateUnitContextMenu()
        {
            // Picks and prepares the context menu for the focused unit, which must not be null.
            // The plant-wide and energy icons get their own small menus, with the energy item
            // relabelled for EnergyCenter or CFPUnit. Regular units, those with Identifier >= 0,
            // get cm_unit rebuilt; any other unit gets null.
            if (_plantview.Selected == _table.Plantwide)
            {
                return cm_plantwide;
            }
            if (_plantview.Selected == _table.EnergyCenter)
            {
                mi_energyOnOff.Text = LanguageSupport.Instance().Translate(_table.GetGlobalAttributeValue("Energy") ? "@TR_DRAWINGBOARD_CONTEXTMENU_UNIT_TURNENERGYOFF" : "@TR_DRAWINGBOARD_CONTEXTMENU_UNIT_TURNENERGYON");
                return cm_energy;
            }
            if (_plantview.Selected == _table.CFPUnit)
            {
                mi_energyOnOff.Text = LanguageSupport.Instance().Translate(_table.GetGlobalAttributeValue("CFPcalc") ? "@TR_DRAWINGBOARD_CONTEXTMENU_UNIT_TURNCFPOFF" : "@TR_DRAWINGBOARD_CONTEXTMENU_UNIT_TURNCFPON");
                return cm_energy;
            }

            if (_plantview.Selected.Identifier >= 0)
            {
                // Distribution needs at least three selected units, tidying pipes at least two,
                // and copying an in-code name exactly one.
                mi_hdistribute.Enabled = _plantview.SelectedUnits.Count() >= 3;
                mi_vdistribute.Enabled = _plantview.SelectedUnits.Count() >= 3;
                mi_beautifulize.Enabled = _plantview.SelectedUnits.Count() >= 2;
                mi_copy_incode_name.Enabled = _plantview.SelectedUnits.Count() == 1;
                // Pasting states is offered only when the clipboard text begins with the root tag
                // mi_portCopySV_Click writes.
                mi_unitPasteSV.Enabled = ClipboardWrapper.GetText().StartsWith("<copiedparams");
                // The menu is rebuilt from the saved designer items each time, so the controller
                // entries added below for the previous unit disappear.
                cm_unit.Items.Clear();
                foreach (ToolStripItem item in _unitMenuPersistent)
                    cm_unit.Items.Add(item);
                // Each key in the unit's ControlData gets a submenu listing its possible
                // controllers, acting like radio choices.
                foreach (var key2 in _plantview.Selected.ControlData.Data)
                {
                    string shortKey = key2.Key;
                    //replace shortnames by longnames
                    if (SumoSettings.GUISettings.VariableIdentifier == SumoSettings.VarIdentifier_e.Name)
                    {
                        // When names are preferred, the key's parameter name replaces its C++
                        // symbol if the unit has such a parameter, and the result is translated if
                        // a translation exists.
                        if (_plantview.Selected.Parameters.ParameterByCppSymbol.ContainsKey(key2.Key))
                            shortKey = _plantview.Selected.Parameters.ParameterByCppSymbol[shortKey].Name;
                        shortKey = LanguageSupport.Instance().TranslateEntryWithDefault(shortKey, shortKey);
                    }
                    ToolStripMenuItem master = new ToolStripMenuItem(LanguageSupport.Instance().Translate("@TR_DRAWINGBOARD_MANIPULATED_ITEM", shortKey));
                    cm_unit.Items.Add(master);

                    // The "none" choice starts checked and is unchecked as soon as an owner
                    // reports itself active; it is only offered when the key's ownership is not
                    // Unique.
                    ToolStripMenuItem child = new ToolStripMenuItem(LanguageSupport.Instance().Translate("@TR_DRAWINGBOARD_MANIPULATED_NONE"));
                    child.Checked = true;
                    if (_plantview.Selected.ControlData.Owned(key2.Key) != ControlOwnership.Unique)
                    {
                        child.Tag = new KeyValuePair<string, IEqMarkOwner>(key2.Key, null);
                        child.Click += mi_mark_Click;
                        master.DropDownItems.Add(child);
                    }

                    foreach (IEqMarkOwner owner in key2.Value)
                    {
                        ToolStripMenuItem sub = new ToolStripMenuItem(owner.GetBlameName());
                        sub.Tag = new KeyValuePair<string, IEqMarkOwner>(key2.Key, owner);
                        sub.Click += mi_mark_Click;
                        master.DropDownItems.Add(sub);
                        if (owner.GetActive())
                        {
                            sub.Checked = true;
                            child.Checked = false;
                        }
                    }
                }
                return cm_unit;
            }
            return null;
        }

        /// <summary>
        /// The Tag holds the key and the chosen owner, null for "none"; the change is executed as
        /// an undoable SetActiveController on the focused unit.
        /// </summary>
        private void mi_mark_Click(object sender, EventArgs e)
        {
            KeyValuePair<string, IEqMarkOwner> owner = (KeyValuePair<string, IEqMarkOwner>)((ToolStripMenuItem)sender).Tag;
            UndoManager.Instance.Execute(new SetActiveController(_table.Project, _plantview.Selected, owner.Key, owner.Value));
        }
        #endregion ContextMenu

        #region ControlButtons

        /// <summary>
        /// Returns the button under a point in control pixels. During a rubber band, a button
        /// counts only if the press that started the band was also on it, so ending a rectangle
        /// over an icon does not trigger it.
        /// </summary>
        private RegisteredButton GetRegisteredButtonAtPoint(PointF point)
        {
            foreach (RegisteredButton button in _buttons)
                if (button.Rec.Contains(point))
                {
                    if (_rectselect)
                    {
                        //Check whether the mousedowned point was on top of the button
                        PointF p = _plantview.PictureBoxCoords(_mposstart.X, _mposstart.Y);
                        if (!button.Rec.Contains(p))
                            continue;
                    }
                    return button;
                }
            return null;
        }

        /// <summary>
        /// Handles the MouseClick event of the BasicDrawingBoard control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Forms.MouseEventArgs" /> instance containing the event data.</param>
        private void BasicDrawingBoard_MouseClick(object sender, MouseEventArgs e)
        {
            #region Control buttons
            // Left click on an idle board fires ButtonClicked with the button name, for example
            // "Script", and ends any rubber band.
            if (e.Button == MouseButtons.Left)
            {
                if (_dragging == DragEnum.None)
                {
                    RegisteredButton button = GetRegisteredButtonAtPoint(e.Location);
                    if (button != null)
                    {
                        _rectselect = false;
                        ButtonClicked.Invoke(this, new StringEventArgs(button.Name));
                    }
                }
            }
            #endregion Control buttons
            #region PipeEditNames
            else if (e.Button == MouseButtons.Right && _dragging == DragEnum.None && !_rectselect)
            {
                if (_plantview.SelectPipe(_mpos.X, _mpos.Y) != null)
                {
                    mi_showPipeData.Visible = VariablesOnPipeLabels != null;
                    mi_showname.Checked = _plantview.SelectedPipe.ShowName;
                    mi_showPipeData.Checked = _plantview.SelectedPipe.ShowData && _plantview.SelectedPipe.DataPopup != null;
                    cm_pipe.Show(Cursor.Position);
                }
                else if (_plantview.SelectConnector(_mpos.X, _mpos.Y) != null)
                {
                    mi_portCopySV.Enabled = GSE.Engine.IsModelLoaded;
                    // Disconnecting a connector's pipes follows the single-pipe item's enabled
                    // state, which EnablePlantModifiers sets, and also needs at least one pipe.
                    mi_disconnectPipes.Enabled = mi_disconnectPipe.Enabled && _plantview.SelectedConn.Pipes.Any();
                    cm_conn.Show(Cursor.Position);
                    PleaseRefresh();
                }
                else if (_plantview.SelectUnit(_mpos.X, _mpos.Y, true) != null)
                {
                    // A right click on an unselected unit selects it first, so the menu acts on
                    // what the user clicked.
                    if (!_plantview.SelectedUnits.Contains(_plantview.Selected))
                    {
                        _plantview.ClearSelectedIfNeeded();
                        _plantview.AddUnitToSelection(_plantview.Selected);
                    }
                    var menu = UpdateUnitContextMenu();
                    if (menu != null) menu.Show(Cursor.Position);
                    _dragging = DragEnum.None;
                    PleaseRefresh();
                }
                else //selects also masked pipes
                {
                    Pipe pipe = SelectPipeWhole(e.X, e.Y);
                    if (pipe != null)
                    {
                        _plantview.SelectedPipe = pipe;
                        mi_showPipeData.Visible = VariablesOnPipeLabels != null;
                        mi_showname.Checked = _plantview.SelectedPipe.ShowName;
                        mi_showPipeData.Checked = _plantview.SelectedPipe.ShowData && _plantview.SelectedPipe.DataPopup != null;
                        cm_pipe.Show(Cursor.Position);
                        PleaseRefresh();
                    }
                    else if (mi_paste.Enabled)
                    {
                        cm_space.Show(Cursor.Position);
                        // The empty-space position is stored so mi_paste_Click can place pasted
                        // units there.
                        _mposstart = _mpos;
                        _plantview.ClearSelectedIfNeeded();
                        PleaseRefresh();
                    }
                    else
                        PlantModifyingBlink?.Invoke(this, EventArgs.Empty);
                }
            }
            else if (e.Button == MouseButtons.Right)
            {
                ICommand last = UndoManager.Instance.GetLastExecutedInContext(null);
                List<ProcUnit> selectedunits = new List<ProcUnit>(_plantview.SelectedUnits);
                ProcUnit foc = _plantview.Selected;
                MouseEventArgs args = new MouseEventArgs(MouseButtons.Left, e.Clicks, e.X, e.Y, e.Delta);
                BasicDrawingBoard_MouseUp(this, args);
                if (last != UndoManager.Instance.GetLastExecutedInContext(null))
                {
                    UndoManager.Instance.Undo(null);
                    UndoManager.Instance.DropRedoCommand(null);
                }
                _plantview.ClearUnitSelection();
                foreach (ProcUnit pu in selectedunits)
                    _plantview.AddUnitToSelection(pu);
                _plantview.Selected = foc;
                _plantview.Ev_SelectionChanged(false);
            }

            #endregion PipeEditNames
        }

        /// <summary>
        /// Looks up a pipe in the hit map at control pixel coordinates; positions outside the
        /// bitmap, or pixels that decode to no known pipe, give null.
        /// </summary>
        public Pipe SelectPipeWhole(int x, int y)
        {
            if (x >= _pipebitmap.Width || x < 0 || y >= _pipebitmap.Height || y < 0)
                return null;
            int identifier = DConv.IDFromColor(_pipebitmap.GetPixel(x, y));

            if (identifier >= 0 && _table.Pipes.ContainsKey(identifier))
                return _table.Pipes[identifier];
            return null;
        }

        /// <summary>
        /// Handles the MouseDoubleClick event of the _BasicDrawingBoard control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Forms.MouseEventArgs" /> instance containing the event data.</param>
        internal void BasicDrawingBoard_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // Left double click: the special icons fire ButtonClicked with "Plantwide",
            // "EnergyMode" or "CFPMode". A regular unit starts a rename only when the point is
            // above the unit's top, where its name sits; a pipe starts a rename at its midpoint.
            // Hit tests use _mpos, which the preceding MouseDown has set.
            if (e.Button == MouseButtons.Left)
            {
                _plantview.TableCoords(e.X, e.Y);

                if (_plantview.SelectUnit(_mpos.X, _mpos.Y, false) != null)
                {
                    if (_plantview.Selected == _table.Plantwide)
                    {
                        ButtonClicked.Invoke(this, new StringEventArgs("Plantwide"));
                    }
                    else if (_plantview.Selected == _table.EnergyCenter)
                    {
                        ButtonClicked.Invoke(this, new StringEventArgs("EnergyMode"));
                    }
                    else if (_plantview.Selected == _table.CFPUnit)
                    {
                        ButtonClicked.Invoke(this, new StringEventArgs("CFPMode"));
                    }
                    else
                    {
                        if (_mpos.Y < _plantview.Selected.Top)
                        {
                            // The rolling box gets name and label; index 1 is chosen when labels
                            // are visible, so editing starts on the label.
                            _dragging = DragEnum.UnitRename;
                            _renamingunit = _plantview.Selected;
                            ShowTextbox(_plantview.Selected.Left, _plantview.Selected.Top
                                - tb_rolling.Height, SumoSettings.WorkingTableSettings.UnitLabelVisible ? 1 : 0, _plantview.Selected.Name, _plantview.Selected.Label);
                        }
                    }
                }
                else if (_plantview.SelectPipe(_mpos.X, _mpos.Y) != null)
                {
                    _dragging = DragEnum.PipeRename;
                    _renamingpipe = _plantview.SelectedPipe;
                    ShowTextbox(_plantview.SelectedPipe.MidPoint.X, _plantview.SelectedPipe.MidPoint.Y
                        , SumoSettings.WorkingTableSettings.PipeLabelVisible ? 1 : 0, _renamingpipe.Name, _renamingpipe.Label);
                }

                PleaseRefresh();
            }
        }

        /// <summary>
        /// Entering the board re-arms hover popups; MouseLeave clears _mouseHere again.
        /// </summary>
        private void BasicDrawingBoard_MouseEnter(object sender, EventArgs e)
        {
            _mouseHere = true;
            if (AllowPopupPanels)
                _popupTimer.Start();
        }
        #endregion ControlButtons

        #region MouseDown
        /// <summary>
        /// Starts a left or middle press. A pending rename is committed first; then a left press
        /// tests, in order, icon buttons, popups, pipes, connectors, rotate margins and units, with
        /// the &amp;&amp; chain stopping at the first handler that claims the press. Nothing
        /// claimed means empty space: the selection is cleared if needed and a rubber band may
        /// start.
        /// </summary>
        private void BasicDrawingBoard_MouseDown(object sender, MouseEventArgs e)
        {
            cb_search.Hide();
            _foundUnit = null;
            _foundPipe = null;
            _mrealpos = e.Location;
            _mpos = _plantview.TableCoords(e.X, e.Y);

            ProcUnit oldunit = _plantview.Selected;
            Pipe pipe = _plantview.SelectedPipe;

            if (tb_rolling.Visible)
                EnterOnTextBox();
            if (e.Button == MouseButtons.Left)
            {
                bool popup = false;
                // A press on an icon button returns at once, so it neither selects nor starts a
                // rectangle; MouseClick handles the button.
                if (GetRegisteredButtonAtPoint(e.Location) != null)
                    return;
                else if (MsDown_CheckPopups(e.Location))
                    popup = true;
                else if (!MsDown_None_Pipe() && !MsDown_None_Conn() && !MsDown_None_Selected() && !MsDown_None_Unit())
                {
                    _plantview.ClearSelectedIfNeeded();

                    if (tb_rolling.Visible)
                    {
                        if (oldunit != null)
                            EnterOnTextBox(oldunit);
                        else if (pipe != null)
                            EnterOnTextBox(pipe);
                    }

                    _mposstart = _mpos;
                    _plantview.Ev_SelectionChanged(false);
                    PleaseRefresh();
                }
                else
                {
                    // popup is set here as a plain flag meaning "something was hit", which stops
                    // the rubber band below.
                    _plantview.Ev_SelectionChanged(false);
                    popup = true;
                }
                // A rubber band starts only when nothing set a drag state and no popup or element
                // was hit.
                if (AllowRectangleUnitSelect && !_rectselect && _dragging == DragEnum.None && !popup)
                {
                    _mposstart = _plantview.TableCoords(e.X, e.Y);
                    _rectselect = true;
                }
            }
            else if (e.Button == MouseButtons.Middle)
                if (_dragging == DragEnum.None)
                {
                    // The middle button drags the view, but only from an idle state.
                    _dragging = DragEnum.DragBoard;
                    _mposstart = _mpos;
                }
        }

        #region MousDown function
        /// <summary>
        /// Handles a left press on popups. The hover popup is tested in control pixels, docked
        /// popups in table units from last to first so the topmost wins. A press on a popup body
        /// prepares a move and records the grab offset; a press on a tab button is claimed here and
        /// acted on in MsUp_CheckPopups.
        /// </summary>
        private bool MsDown_CheckPopups(Point mouse)
        {
            if (!AllowPopupPanels)
                return false;
            //check if something current
            if (_currentpopup != null)
            {
                RectangleF bb = _currentpopup.LastBoundaries;
                if (bb.Contains(mouse))
                {
                    _dragging = DragEnum.PreparePopupMove;
                    _dragVec.X = mouse.X - _currentpopup.X;
                    _dragVec.Y = mouse.Y - _currentpopup.Y;
                    _draggingpopup = _currentpopup;
                    return true;
                }

                foreach (RectangleF boundaries in _currentpopup.LastButtonBoundaries)
                    if (boundaries.Contains(mouse))
                    {
                        return true;
                    }
            }
            _mpos = _plantview.TableCoords(mouse.X, mouse.Y);
            for (int i = (_popups.Count - 1); i >= 0; i--)
            {
                RectangleF bb = _popups[i].LastBoundaries;
                if (bb.Contains(_mpos))
                {
                    _dragging = DragEnum.PreparePopupMove;
                    _dragVec.X = _mpos.X - _popups[i].X;
                    _dragVec.Y = _mpos.Y - _popups[i].Y;
                    _draggingpopup = _popups[i];
                    // Grabbing a docked popup removes the hover popup.
                    _currentpopup = null;
                    return true;
                }

                foreach (RectangleF boundaries in _popups[i].LastButtonBoundaries)
                    if (boundaries.Contains(_mpos))
                    {
                        return true;
                    }

            }

            return false;
        }

        /// <summary>
        /// Starts pipe creation or reconnection from the connector under the pointer and returns
        /// true whenever a connector is hit, even when connections are disabled, so the press never
        /// selects a unit or starts a rectangle.
        /// </summary>
        private bool MsDown_None_Conn()
        {
            //pipe creation or modification

            if (_plantview.SelectConnector(_mpos.X, _mpos.Y) != null)
            {
                if (tb_rolling.Visible)
                    EnterOnTextBox();

                if (_allowPipeConnections)
                {
                    // Unit selection is cleared so the pipe drag starts from a clean selection.
                    _plantview.ClearUnitSelection();
                    // A free output starts a new pipe; an output with pipes picks up its first
                    // pipe and the user drags the end at this connector while the pipe's Input end
                    // stays fixed.
                    if (_plantview.SelectedConn.CType == ConIO.Outp)
                    {
                        if (_plantview.SelectedConn.Pipes.Count == 0)
                        {
                            _pipeCreateStartPoint = _plantview.SelectedPoint;
                            _pipeCreateStartCon = _plantview.SelectedConn;
                            _dragging = DragEnum.CreatePipe;
                        }
                        else
                        {
                            _dragging = DragEnum.PipeReconnectOutput;
                            _plantview.SelectedPipe = _plantview.SelectedConn.Pipes[0];
                            // The real pipe is hidden during the drag and the rubber-band line in
                            // Paint stands in for it; MsUp_PipeReconnect* makes it visible again.
                            _plantview.SelectedPipe.Visible = false;
                            _plantview.SelectedPoint = new PointF(_plantview.SelectedPipe.Input.AbsPos.X, _plantview.SelectedPipe.Input.AbsPos.Y);
                            _pipeCreateStartPoint = _plantview.SelectedPoint;
                            _pipeCreateStartCon = _plantview.SelectedConn;
                        }
                    }
                    else
                    {
                        // An input connector is only picked up when it has exactly one pipe, with
                        // the pipe's Output end fixed; an input with none or several does nothing.
                        if (_plantview.SelectedConn.Pipes.Count == 1)
                        {
                            _dragging = DragEnum.PipeReconnectInput;
                            _plantview.SelectedPipe = _plantview.SelectedConn.Pipes[0];
                            _plantview.SelectedPoint = new PointF(_plantview.SelectedPipe.Output.AbsPos.X, _plantview.SelectedPipe.Output.AbsPos.Y);
                            _plantview.SelectedPipe.Visible = false;
                            _pipeCreateStartPoint = _plantview.SelectedPoint;
                            _pipeCreateStartCon = _plantview.SelectedConn;
                        }
                    }
                    PleaseRefresh();
                }
                return true;
            }
            return false;
        }


        /// <summary>
        /// Handles a press on a unit. Pressing an unselected unit selects it; pressing an already
        /// selected one while NeedToClearSelection is false removes it from the selection, and such
        /// a toggle-off press is never allowed to move.
        /// </summary>
        private bool MsDown_None_Unit()
        {
            ProcUnit oldunit = _plantview.Selected;
            bool wasSelected = false;
            if (_plantview.SelectUnit(_mpos.X, _mpos.Y, false) != null)
            {
                if (tb_rolling.Visible)
                    EnterOnTextBox(oldunit);
                if (!_plantview.SelectedUnits.Contains(_plantview.Selected))
                {
                    _plantview.ClearSelectedIfNeeded();
                    _plantview.AddUnitToSelection(_plantview.Selected);
                }
                else if (!_plantview.NeedToClearSelection())
                {
                    _plantview.RemoveUnitFromSelection(_plantview.Selected);
                    wasSelected = true;
                }
                // The grab offset from the unit's top-left is what MsMove_UnitMove subtracts to
                // keep the unit under the pointer.
                _dragVec.X = _mpos.X - _plantview.Selected.Left;
                _dragVec.Y = _mpos.Y - _plantview.Selected.Top;

                // Movement follows AllowMoveElements; failing that, Ctrl with AllowMoveControllers
                // allows it only when every selected unit is of Plantwide type.
                bool movable = AllowMoveElements;
                //Allow specific controlelements to be always movable
                if (!movable)
                    if (AllowMoveControllers && Control.ModifierKeys.HasFlag(Keys.Control))
                    {
                        movable = true;
                        foreach (ProcUnit item in _plantview.SelectedUnits)
                            if (item.Shared.MultiPU.ProcUnitType != ProcUnitType.Plantwide)
                            {
                                movable = false;
                                break;
                            }
                    }
                // A movable press waits in PrepareUnitMove; otherwise PrepareUnitMoveDisabled
                // makes MouseMove or MouseUp fire the matching blink event.
                if (movable && !wasSelected)
                    _dragging = DragEnum.PrepareUnitMove;
                else
                    _dragging = DragEnum.PrepareUnitMoveDisabled;

                PleaseRefresh();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Handles a press on a pipe. Pressing a draggable end point starts PipePointDrag;
        /// otherwise, when no pipe is selected, the hit map is tried at the raw pointer position.
        /// Any selected pipe then becomes the only selected unit.
        /// </summary>
        private bool MsDown_None_Pipe()
        {
            Pipe oldpipe = _plantview.SelectedPipe;
            if (_plantview.SelectPipe(_mpos.X, _mpos.Y) != null)
            {
                if (tb_rolling.Visible)
                    EnterOnTextBox(oldpipe);
                if (_plantview.SelectedPipePart == PipeSelection.InputPoint || _plantview.SelectedPipePart == PipeSelection.OutputPoint)
                {
                    _dragging = DragEnum.PipePointDrag;
                    _draggedPipe = _plantview.SelectedPipe;
                }
            }
            else if (_plantview.SelectedPipe == null)
                _plantview.SelectedPipe = SelectPipeWhole(_mrealpos.X, _mrealpos.Y);
            if (_plantview.SelectedPipe != null)
            {
                _plantview.ClearUnitSelection();
                _plantview.AddUnitToSelection(_plantview.SelectedPipe.Identifier);
                // Pipes are also entries in _table.Units under the same identifier, which is how
                // the pipe becomes the focused unit.
                _plantview.Selected = _table.Units[_plantview.SelectedPipe.Identifier];
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the first shown selected unit whose rotate margin contains the point: inside the
        /// unit box grown by 20 units and the font height, but outside the ellipse given by 4·|d|²
        /// &gt; W² + (H+F)·H + F, with d measured from the unit location. Example: 40 by 40 unit, F
        /// 15: the right side is 3815, so |d| must exceed about 30.9. _dragVec is overwritten for
        /// every unit inside the grown box, even when null is returned.
        /// </summary>
        private ProcUnit SelectPUMargin(PointF mpos)
        {
            foreach (ProcUnit u in _plantview.SelectedUnits)
            {
                if (_table.IsUnitShown(u))
                {
                    if (mpos.X > u.Left - 20 && mpos.Y > u.Top - Constants.DPI.DefaultFontHeight - 20 && mpos.X < u.Left + u.Width + 20
                        && mpos.Y < u.Top + Constants.DPI.DefaultFontHeight + u.Height + 20)
                    {
                        _dragVec = (Vector2D)mpos - (Vector2D)u.Location;
                        if (_dragVec.Length * _dragVec.Length * 4 >
                            u.Width * u.Width + (u.Height + Constants.DPI.DefaultFontHeight) * u.Height + Constants.DPI.DefaultFontHeight)
                            return u;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// A press in a selected unit's rotate margin starts a rotation; units with negative
        /// identifiers, such as the fixed icons, never rotate.
        /// </summary>
        private bool MsDown_None_Selected()
        {
            //rotating
            ProcUnit u = SelectPUMargin(_mpos);
            if (u != null)
            {
                if (u.Identifier < 0)
                    return false;
                _dragging = DragEnum.UnitRotate;
                _plantview.Selected = u;
                return true;
            }
            return false;
        }
        #endregion MousDown function

        #endregion MouseDown

        #region MouseUp
        /// <summary>
        /// Finishes the left-button gesture in progress, then applies a pending rubber band and
        /// refreshes the scroll ranges; the middle button ends a board drag. Any left-button state
        /// without its own case, such as a rename, sets b and skips the range refresh.
        /// </summary>
        private void BasicDrawingBoard_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                bool b = false;
                switch (_dragging)
                {
                    case DragEnum.CreatePipe:
                        MsUp_PipeCreate();
                        break;
                    case DragEnum.PipeReconnectInput:
                        MsUp_PipeReconnectInput();
                        break;
                    case DragEnum.PipeReconnectOutput:
                        MsUp_PipeReconnectOutput();
                        break;
                    case DragEnum.PipePointDrag:
                        MsUp_PipePointDragEnd();
                        break;
                    // A press without movement is a click: the selection is cleared if needed and
                    // the focused unit is made sure to be selected.
                    case DragEnum.PrepareUnitMove:
                        _plantview.ClearSelectedIfNeeded();
                        if (_plantview.Selected != null)
                            if (_plantview.SelectedUnits.Count() == 0)
                                _plantview.AddUnitToSelection(_plantview.Selected);
                        _dragging = DragEnum.None;
                        break;
                    // One last move at the release point is applied before
                    // StopMoveSelectedUnits(1) closes the move.
                    case DragEnum.UnitMove:
                        _dragging = DragEnum.None;
                        _mrealpos = e.Location;
                        _mpos = _plantview.TableCoords(e.X, e.Y);
                        MsMove_UnitMove();
                        _plantview.StopMoveSelectedUnits(1);
                        break;
                    case DragEnum.PopupMove:
                    case DragEnum.PreparePopupMove:
                        MsUp_CheckPopups(e.Location);
                        _dragging = DragEnum.None;
                        break;
                    case DragEnum.UnitRotate:
                        MsUp_UnitRotate();
                        break;
                    // A click on a unit that may not be moved fires ElementClickBlink and changes
                    // nothing.
                    case DragEnum.PrepareUnitMoveDisabled:
                        ElementClickBlink?.Invoke(this, EventArgs.Empty);
                        _dragging = DragEnum.None;
                        break;
                    case DragEnum.None:
                        MsUp_CheckPopups(e.Location);
                        break;
                    default:
                        b = true;
                        break;
                }
                if (_rectselect)
                {
                    _plantview.SelectRectangle(_mpos, _mposstart);
                    _rectselect = false;
                }
                if (!b)
                    ForceBoundaryFix();
            }
            else if (e.Button == MouseButtons.Middle)
            {
                if (_dragging == DragEnum.DragBoard)
                {
                    _dragging = DragEnum.None;
                }
                ForceBoundaryFix();
            }



            PleaseRefresh();
        }

        /// <summary>
        /// Zooms to plant view.
        /// </summary>
        public void ZoomToPlantView()
        {
            // Fits the plant into the control: zoom = min(Width / bounds width, Height / bounds
            // height), then centres on the bounds. Example: 800 by 600 control, bounds 400 by 200:
            // zoomx 2, zoomy 3, zoom 2. Float division makes a zero-sized axis infinite, so the
            // other axis decides. Refreshes are held back until the end.
            _dontrefresh = true;
            _foundUnit = null;
            _foundPipe = null;
            RectangleF bounds = _table.GetPlantBoundaries();
            float zoomx = Width / bounds.Width;
            float zoomy = Height / bounds.Height;
            float zoom = zoomy < zoomx ? zoomy : zoomx;
            _plantview.ZoomAt(0, 0, zoom);
            PointF center = new PointF(bounds.Left + bounds.Width * 0.5f, bounds.Top + bounds.Height * 0.5f);
            JumpToPoint(center);
            _dontrefresh = false;
            PleaseRefresh();
        }



        /// <summary>
        /// Forces the boundary fix.
        /// </summary>
        public void ForceBoundaryFix()
        {
            // Sets the scroll ranges to the plant boundaries plus 10 percent on each side, in
            // scrolled pixels. Example: bounds from 0 to 1000 wide, zoom 1, Width 400: left -100,
            // right 1100, giving minimum -100 and maximum 700, so the far right lines up with the
            // control's right edge. Nothing happens while the board is hidden or before Init.
            if (!Visible || _table == null)
                return;
            RectangleF bounds = _table.GetPlantBoundaries();

            float btop = bounds.Top - bounds.Height * 0.1f;
            float bleft = bounds.Left - bounds.Width * 0.1f;
            float bbottom = bounds.Bottom + bounds.Height * 0.1f;
            float bright = bounds.Right + bounds.Width * 0.1f;

            if (_hscrollbar != null)
            {
                _hscrollbar.ViewArea = Width * _plantview.Zoom;
                _hscrollbar.PreferredMinimum = bleft * _plantview.Zoom;
                _hscrollbar.PreferredMaximum = bright * _plantview.Zoom - Width;
                _hscrollbar.Refresh();
            }
            if (_vscrollbar != null)
            {
                _vscrollbar.ViewArea = Height * _plantview.Zoom;
                _vscrollbar.PreferredMinimum = btop * _plantview.Zoom;
                _vscrollbar.PreferredMaximum = bbottom * _plantview.Zoom - Height;
                _vscrollbar.Refresh();
            }
        }


        /// <summary>
        /// Completes a release over popups. A pending drag command is executed first, closing the
        /// drag as one undo step. On the hover popup the close button removes it and a tab button
        /// switches tabs; on docked popups, topmost first, the close button executes
        /// CommandClosePopup and a tab button runs a grouped tab change.
        /// </summary>
        private void MsUp_CheckPopups(Point mouse)
        {
            if (!AllowPopupPanels)
                return;
            if (_commandPending != null)
            {
                UndoManager.Instance.Execute(_commandPending);
                _commandPending = null;
            }
            //check if something current
            if (_currentpopup != null)
            {
                RectangleF bb = _currentpopup.LastBoundaries;
                if (bb.Contains(mouse))
                {
                    bb = _currentpopup.AbsCloseButtonBoundaries;
                    if (bb.Contains(mouse))
                    {
                        _currentpopup = null;
                        return;
                    }
                }
                // i counts buttons in order, so it equals the tab index of the button that was
                // hit.
                int i = 0;
                foreach (RectangleF boundaries in _currentpopup.LastButtonBoundaries)
                    if (boundaries.Contains(mouse))
                    {
                        _currentpopup.SelectedTab = i;
                        _popuptabname = _currentpopup.Tabs.Root.Children[_currentpopup.SelectedTab].FormattedName;
                        return;
                    }
                    else
                        i++;
            }
            // Docked popups store bounds in table units, so the release point is converted before
            // testing them.
            _mrealpos = mouse;
            _mpos = _plantview.TableCoords(mouse.X, mouse.Y);
            for (int p = (_popups.Count - 1); p >= 0; p--)
            {
                bool doclick = false;
                bool createCommand = false;
                RectangleF bb = _popups[p].LastBoundaries;
                if (bb.Contains(_mpos))
                {
                    doclick = true;
                    bb = _popups[p].AbsCloseButtonBoundaries;
                    if (bb.Contains(_mpos))
                    {
                        UndoManager.Instance.Execute(new CommandClosePopup(_popups[p]));
                        return;
                    }
                }
                int i = 0;
                foreach (RectangleF boundaries in _popups[p].LastButtonBoundaries)
                    if (boundaries.Contains(_mpos))
                    {
                        // The tab selection and a possible bring-to-front are grouped into one
                        // undo entry; the group is only opened when a tab button was hit and is
                        // finished below.
                        var cmpd = new GroupCommand();
                        cmpd.SetMessage("@TR_GUI_UNDO_SELECTPOPUPTAB");
                        UndoManager.Instance.BeginGroupCommandExecution(cmpd);
                        UndoManager.Instance.Execute(new SelectPopupTabCommand(_table.Project, this, _popups[p], i));
                        doclick = true;
                        createCommand = true;
                        break;
                    }
                    else
                        i++;
                if (doclick)
                {
                    if (_dragging == DragEnum.PreparePopupMove || _dragging == DragEnum.None)
                    {
                        // A clicked popup that is not already last is moved to the front through
                        // an undoable command; the last one is left alone.
                        if (p < _popups.Count - 1)
                        {
                            Popup actualPopup = _popups[p];
                            UndoManager.Instance.Execute(new CommandBringPopupToFront(actualPopup));
                        }
                    }

                    if (createCommand)
                        UndoManager.Instance.FinishGroupCommandExecution();

                    return;
                }
            }
        }

        /// <summary>
        /// Rounds the accumulated preview angle to quarter turns and executes one rotate command.
        /// Example: 130 degrees gives 1.44, rounded to 1; 360 gives 4 and 4 % 4 == 0, so no command
        /// runs. Math.Round rounds halves to even, so 135 degrees rotates twice but 45 degrees not
        /// at all.
        /// </summary>
        private void MsUp_UnitRotate()
        {
            if (_plantview.Selected == null)
                return;
            _dragging = DragEnum.None;
            int diff = (int)Math.Round(_plantview.Selected.SpecAngles / 90);
            if (diff % 4 != 0)
                UndoManager.Instance.Execute(new RotateUnitCommand(_table.Project, _plantview.Selected, diff));
            _plantview.Selected.SpecAngles = 0;
        }

        /// <summary>
        /// Connects the start connector to the connector under the release point; releasing
        /// elsewhere creates nothing, and pairing rules are left to WorkingTable.Connect.
        /// </summary>
        private void MsUp_PipeCreate()
        {
            _dragging = DragEnum.None;
            Connector selectedconn = _pipeCreateStartCon;
            if (_plantview.SelectConnector(_mpos.X, _mpos.Y) != null)
            {
                _table.Connect(selectedconn, _plantview.SelectedConn, null);
            }
        }


        /// <summary>
        /// Releasing the dragged end on a connector moves the pipe's input there; releasing
        /// anywhere else disconnects, and so removes, the pipe. Pipes[0] is the pipe picked up in
        /// MsDown_None_Conn.
        /// </summary>
        private void MsUp_PipeReconnectInput()
        {
            _dragging = DragEnum.None;
            Connector thisendofpipe = _pipeCreateStartCon;
            _plantview.SelectedPipe.Visible = true;
            if (_plantview.SelectConnector(_mpos.X, _mpos.Y) != null)
                _table.ChangePipeInput(thisendofpipe.Pipes[0], _plantview.SelectedConn);
            else
            {
                _table.Disconnect(_plantview.SelectedPipe);
                _plantview.SelectedPipe = null;
            }
        }

        /// <summary>
        /// Same as MsUp_PipeReconnectInput for the other end: a connector moves the pipe's output,
        /// anything else disconnects it.
        /// </summary>
        private void MsUp_PipeReconnectOutput()
        {
            _dragging = DragEnum.None;
            Connector thisendofpipe = _pipeCreateStartCon;
            _plantview.SelectedPipe.Visible = true;
            if (_plantview.SelectConnector(_mpos.X, _mpos.Y) != null)
                _table.ChangePipeOutput(thisendofpipe.Pipes[0], _plantview.SelectedConn);
            else
            {
                _table.Disconnect(_plantview.SelectedPipe);
                _plantview.SelectedPipe = null;
            }
        }
        private void MsUp_PipePointDragEnd()
        {
            // The final point is the pipe's own end point, which already includes snapping, not
            // the raw pointer.
            _mpos = _plantview.SelectedPipePart == PipeSelection.InputPoint ? _draggedPipe.InputPoint : _draggedPipe.OutputPoint;
            _plantview.StopPipePointMove(_mpos);
            _dragging = DragEnum.None;
        }
        #endregion MouseUp

        #endregion MouseDown

        #region ContextMenuFunctionality
        private void mi_deleteUnit_Click(object sender, EventArgs e)
        {
            _plantview.RemoveSelected();
            PleaseRefresh();
        }

        /// <summary>
        /// Flags each selected unit's mirror as one grouped undo step; the commands are built first
        /// and executed afterwards, so SelectedUnits is not enumerated while commands run. false
        /// selects the horizontal mirror, true the vertical one in the next handler.
        /// </summary>
        public void mi_horizontalmirror_Click(object sender, EventArgs e)
        {
            UndoManager.Instance.BeginGroupCommandExecution(new GroupCommand());
            List<ICommand> cmds = new List<ICommand>();
            foreach (ProcUnit unit in _plantview.SelectedUnits)
                cmds.Add(new MirrorUnitCommand(_table.Project, unit, false));
            foreach (ICommand c in cmds)
                UndoManager.Instance.Execute(c);
            UndoManager.Instance.FinishGroupCommandExecution();
            PleaseRefresh();
        }

        public void mi_verticalmirror_Click(object sender, EventArgs e)
        {
            if (_plantview.SelectedUnits.Count() == 0)
                return;
            UndoManager.Instance.BeginGroupCommandExecution(new GroupCommand());
            List<ICommand> cmds = new List<ICommand>();
            foreach (ProcUnit unit in _plantview.SelectedUnits)
                cmds.Add(new MirrorUnitCommand(_table.Project, unit, true));
            foreach (ICommand c in cmds)
                UndoManager.Instance.Execute(c);
            UndoManager.Instance.FinishGroupCommandExecution();
            PleaseRefresh();
        }

        /// <summary>
        /// Turns each selected unit a quarter turn with -1, grouped into one undo step; an empty
        /// selection returns early.
        /// </summary>
        public void mi_rotateAntiClockwise_Click(object sender, EventArgs e)
        {
            if (_plantview.SelectedUnits.Count() == 0)
                return;
            UndoManager.Instance.BeginGroupCommandExecution(new GroupCommand());
            List<ICommand> cmds = new List<ICommand>();
            foreach (ProcUnit unit in _plantview.SelectedUnits)
                cmds.Add(new RotateUnitCommand(_table.Project, unit, -1));
            foreach (ICommand c in cmds)
                UndoManager.Instance.Execute(c);
            UndoManager.Instance.FinishGroupCommandExecution();
            PleaseRefresh();
        }

        /// <summary>
        /// Same as the anticlockwise handler with +1.
        /// </summary>
        public void mi_rotateClockwise_Click(object sender, EventArgs e)
        {
            UndoManager.Instance.BeginGroupCommandExecution(new GroupCommand());
            List<ICommand> cmds = new List<ICommand>();
            foreach (ProcUnit unit in _plantview.SelectedUnits)
                cmds.Add(new RotateUnitCommand(_table.Project, unit, 1));
            foreach (ICommand c in cmds)
                UndoManager.Instance.Execute(c);
            UndoManager.Instance.FinishGroupCommandExecution();

            PleaseRefresh();
        }

        /// <summary>
        /// Opens the rolling box at the selected pipe's midpoint with name and label; a selected
        /// pipe is required.
        /// </summary>
        private void mi_changePipeName_Click(object sender, EventArgs e)
        {
            _dragging = DragEnum.PipeRename;
            _renamingpipe = _plantview.SelectedPipe;
            ShowTextbox(_plantview.SelectedPipe.MidPoint.X, _plantview.SelectedPipe.MidPoint.Y
                , SumoSettings.WorkingTableSettings.PipeLabelVisible ? 1 : 0, _renamingpipe.Name, _renamingpipe.Label);
        }

        private void mi_disconnectPipe_Click(object sender, EventArgs e)
        {
            _table.Disconnect(_plantview.SelectedPipe);
            PleaseRefresh();
        }

        private void mi_disconnectPipes_Click(object sender, EventArgs e)
        {
            _table.DisconnectAll(_plantview.SelectedConn);
            PleaseRefresh();
        }

        /// <summary>
        /// Renames the focused unit, falling back to the first selected one. Units with negative
        /// identifiers cannot be renamed, and a unit that stands for a pipe redirects to the pipe
        /// rename using the pipe of the same identifier.
        /// </summary>
        public void mi_renameUnit_Click(object sender, EventArgs e)
        {
            if (!_allowRenameUnits)
                return;
            if (_plantview.Selected == null && _plantview.SelectedUnits.Count() > 0)
                _plantview.Selected = _plantview.SelectedUnits.First();
            if (_plantview.Selected != null)
            {
                if (_plantview.Selected.Identifier < 0) return;
                if (UnitPalette.Instance().IsPipeUnit(_plantview.Selected))
                {
                    _plantview.SelectedPipe = _table.Pipes[_plantview.Selected.Identifier];
                    mi_changePipeName_Click(sender, e);
                    return;
                }
                _dragging = DragEnum.UnitRename;
                _renamingunit = _plantview.Selected;
                ShowTextbox(_plantview.Selected.Left, _plantview.Selected.Top - tb_rolling.Height
                    , SumoSettings.WorkingTableSettings.UnitLabelVisible ? 1 : 0, _plantview.Selected.Name, _plantview.Selected.Label);
            }
        }
        #endregion ContextMenu

        #region TextBox
        #region TextBoxMethodsInputData

        /// <summary>
        /// Commits the open rename box to whichever target the current rename state names; in any
        /// other state it shows an error box and just hides the rolling box.
        /// </summary>
        public void EnterOnTextBox()
        {
            if (!tb_rolling.Visible)
                return;
            if (_dragging == DragEnum.UnitRename)
            {
                EnterOnTextBox(_renamingunit);
            }
            else if (_dragging == DragEnum.PipeRename)
            {
                EnterOnTextBox(_renamingpipe);
            }
            else
            {
                SumoMessageBox.Show("Crash-Crash-Booom! Please report to info@vendor.example how you managed to get this error so we can fix it.");
                tb_rolling.Visible = false;
            }
            PleaseRefresh();
        }

        public void ChangeUnitName(ProcUnit unit, string newname)
        {
            AllowedNameResult r = _table.AllowedName(newname, unit);
            if (r == AllowedNameResult.Valid) //Can change it
                UndoManager.Instance.Execute(new ChangeUnitNameCommand(_table.Project, unit, newname));
            else if (r != AllowedNameResult.SameAsPrev)
                Warning.Invoke(this, new StringEventArgs(LanguageSupport.Instance().Translate("@ERROR_DRAWINGBOARD_INVALIDNAME_" + r.ToString().ToUpperInvariant(), newname)));
        }

        /// <summary>
        /// Applies the rename box to a unit. The label, entry 1, is checked first; if it changed,
        /// only the label change is applied even if the name changed too. Otherwise a changed name,
        /// entry 0, goes through ChangeUnitName. The box is hidden either way and focus returns to
        /// the board.
        /// </summary>
        private void EnterOnTextBox(ProcUnit unit)
        {
            if (_dragging == DragEnum.UnitRename)
            {
                if (unit.Label != tb_rolling.GetText(1))
                {
                    AllowedNameResult r = _table.AllowedLabel(tb_rolling.GetText(1), unit.Identifier);
                    if (r == AllowedNameResult.Valid) //Can change it
                        UndoManager.Instance.Execute(new ChangeUnitLabelCommand(_table.Project, unit, tb_rolling.GetText(1)));
                    else
                        Warning.Invoke(this, new StringEventArgs(LanguageSupport.Instance().Translate("@ERROR_DRAWINGBOARD_INVALIDLABEL_" + r.ToString().ToUpperInvariant(), tb_rolling.GetText(1))));

                }
                else if (unit.Name != tb_rolling.Texts[0])
                    ChangeUnitName(unit, tb_rolling.Texts[0]);
            }
            tb_rolling.Visible = false;
            _dragging = DragEnum.None;
            PleaseRefresh();
            Select();
        }

        /// <summary>
        /// Same validation and warning rules as ChangeUnitName, applied to a pipe.
        /// </summary>
        public void ChangePipeName(Pipe pipe, string newname)
        {
            AllowedNameResult r = _table.AllowedName(newname, pipe);
            if (r == AllowedNameResult.Valid) //Can change it
                UndoManager.Instance.Execute(new ChangePipeNameCommand(_table.Project, pipe, newname, _table.GlobalModel));
            else if (r != AllowedNameResult.SameAsPrev)
                Warning.Invoke(this, new StringEventArgs(LanguageSupport.Instance().Translate("@ERROR_DRAWINGBOARD_INVALIDNAME_" + r.ToString().ToUpperInvariant(), newname)));
        }

        /// <summary>
        /// Pipe version of the unit commit: label first, name only when the label is unchanged,
        /// then the box is hidden and the board refocused.
        /// </summary>
        private void EnterOnTextBox(Pipe pipe)
        {
            if (_dragging == DragEnum.PipeRename)
            {
                if (pipe.Label != tb_rolling.GetText(1))
                {
                    AllowedNameResult r = _table.AllowedLabel(tb_rolling.GetText(1), pipe.Identifier);
                    if (r == AllowedNameResult.Valid) //Can change it
                        UndoManager.Instance.Execute(new ChangePipeLabelCommand(_table.Project, pipe, tb_rolling.GetText(1)));
                    else
                        Warning.Invoke(this, new StringEventArgs(LanguageSupport.Instance().Translate("@ERROR_DRAWINGBOARD_INVALIDLABEL_" + r.ToString().ToUpperInvariant(), tb_rolling.GetText(1))));

                }
                else if (pipe.Name != tb_rolling.Texts[0])
                    ChangePipeName(pipe, tb_rolling.Texts[0]);
            }
            tb_rolling.Visible = false;
            _dragging = DragEnum.None;
            PleaseRefresh();
            Select();
        }

        private void ShowTextbox(float x, float y, int curr, params string[] str)
        {
            if (_allowRenameUnits)
            {
                PointF translated = _plantview.PictureBoxCoords((int)x, (int)y);

                tb_rolling.Left = Left + (int)translated.X;
                tb_rolling.Top = Top + (int)translated.Y;
                for (int i = 0; i < str.Length; i++)
                    if (String.IsNullOrEmpty(str[i]))
                        str[i] = "%¨!" + LanguageSupport.Instance().Translate("@TR_DRAWINGBOARD_GRAYINPUT_" + _dragging.ToString().ToUpperInvariant() + "_" + i);
                tb_rolling.ShowTexts(curr, str);
                PleaseRefresh();
            }
        }

        /// <summary>
        /// Enter commits the rename and is marked handled so the box does not process it too.
        /// </summary>
        private void tb_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == '\r')
            {
                EnterOnTextBox();
                e.Handled = true;
            }
        }

        #endregion TextBoxMethodsInputData
        #endregion TextBox

        #region MenueFunctionalitiy
        /// <summary>
        /// Toggles names of all selected units to one shared value, the inverse of the focused
        /// unit's or else the first selected unit's; only units that differ get a command, all in
        /// one undo group.
        /// </summary>
        public void mi_showname_Click(object sender, EventArgs e)
        {
            if (!_plantview.SelectedUnits.Any())
                return;
            bool ch = _plantview.Selected == null ? !_plantview.SelectedUnits.First().ShowName : !_plantview.Selected.ShowName;
            UndoManager.Instance.BeginGroupCommandExecution(new GroupCommand());
            List<ICommand> cmds = new List<ICommand>();
            foreach (ProcUnit unit in _plantview.SelectedUnits)
                if (unit.ShowName != ch)
                    cmds.Add(new ShowUnitNameCommand(_table.Project, unit, ch));
            foreach (ICommand c in cmds)
                UndoManager.Instance.Execute(c);
            UndoManager.Instance.FinishGroupCommandExecution();
            PleaseRefresh();
        }

        /// <summary>
        /// Copies the selected units to the clipboard and then removes them.
        /// </summary>
        private void mi_cut_Click(object sender, EventArgs e)
        {
            _plantview.ClipboardCopyUnits();
            _plantview.RemoveSelected();
            PleaseRefresh();
        }

        private void mi_copy_Click(object sender, EventArgs e)
        {
            _plantview.ClipboardCopyUnits();
        }

        private void mi_copy_incode_Click(object sender, EventArgs e)
        {
            _plantview.ClipboardCopyIncodeName();
        }

        /// <summary>
        /// Pastes units from the clipboard and shifts the pasted, now selected, units so their
        /// bounding box's top-left lands on _mposstart, the last right-click point. Example: pasted
        /// box starts at (300, 200), click at (50, 80): all units move by (-250, -120).
        /// </summary>
        private void mi_paste_Click(object sender, EventArgs e)
        {
            _dontrefresh = true;
            _plantview.ClipboardPasteUnits();
            float left = float.MaxValue, top = float.MaxValue;
            foreach (ProcUnit unit in _plantview.SelectedUnits)
            {
                if (unit.Left < left)
                    left = unit.Left;
                if (unit.Top < top)
                    top = unit.Top;
            }
            left = _mposstart.X - left;
            top = _mposstart.Y - top;
            foreach (ProcUnit unit in _plantview.SelectedUnits)
            {
                unit.Left += left;
                unit.Top += top;
            }
            _dontrefresh = false;
            PleaseRefresh();
        }

        /// <summary>
        /// Repaints at once unless suppressed; calls from other threads are marshalled to the UI
        /// thread. Refresh paints synchronously, so each call costs a full paint.
        /// </summary>
        public void PleaseRefresh()
        {
            if (!_dontrefresh)
            {
                if (InvokeRequired)
                {
                    Invoke((MethodInvoker)delegate { PleaseRefresh(); });
                }
                else
                {
                    Refresh();
                }
            }
        }

        /// <summary>
        /// Runs once, 200 ms after unit movement pauses. It looks for an open connector of the
        /// focused unit and an open connector of another unit, of opposite type, within 10 screen
        /// pixels: squared distance &lt;= 100 / zoom². At zoom 2 that is 5 table units. The first
        /// pair found is connected output to input and the tick ends; with connections disabled the
        /// first pair only triggers PlantModifyingBlink.
        /// </summary>
        private void tm_connect_Tick(object sender, EventArgs e)
        {
            tm_connect.Stop();
            if (_dragging == DragEnum.UnitMove || _dragging == DragEnum.CreateUnit)
                if (_plantview.Selected != null)
                    foreach (ProcUnit pu in _table.Units.Values)
                        if (pu != _plantview.Selected)
                            foreach (Connector c1 in pu.Connectors)
                                foreach (Connector c2 in _plantview.Selected.Connectors)
                                {
                                    if (c1.IsOpenForConnection() && c2.IsOpenForConnection() && c2.CType != c1.CType)
                                    {
                                        if (DConv.DistanceSquared(c1.AbsPos, c2.AbsPos) <= 100 / (_plantview.Zoom * _plantview.Zoom))
                                        {
                                            if (_allowPipeConnections)
                                            {
                                                if (c2.CType == ConIO.Outp)
                                                    _table.Connect(c2, c1, null);
                                                else
                                                    _table.Connect(c1, c2, null);
                                                PleaseRefresh();
                                                return;
                                            }
                                            else
                                            {
                                                PlantModifyingBlink?.Invoke(this, EventArgs.Empty);
                                                return;
                                            }
                                        }
                                    }
                                }
        }

        /// <summary>
        /// Hides the rename box without committing it and resets the drag state.
        /// </summary>
        public void SelectionCleared()
        {
            if (tb_rolling.Visible)
            {
                tb_rolling.Visible = false;
                _dragging = DragEnum.None;
            }

        }

        /// <summary>
        /// Distributes the units horizontal.
        /// </summary>
        public void mi_hdistribute_Click(object sender, EventArgs e)
        {
            // One undoable command spreads the selected units evenly; the menu only enables this
            // with three or more units.
            UndoManager.Instance.Execute(new DistributeProcUnits(_table.Project, _plantview.SelectedUnits, true));
            PleaseRefresh();
        }

        /// <summary>
        /// Distributes the units vertically.
        /// </summary>
        public void mi_vdistribute_Click(object sender, EventArgs e)
        {
            UndoManager.Instance.Execute(new DistributeProcUnits(_table.Project, _plantview.SelectedUnits, false));
            PleaseRefresh();
        }

        /// <summary>
        /// Runs every 50 ms. During any drag or rubber band, a pointer within
        /// DrawingBoardMoveMargin of an edge scrolls by DrawingBoardMoveSpeed and replays the
        /// current move handler, so the dragged item keeps following the pointer. Example: Width
        /// 400, margin 20: at x 390 the view scrolls right by 30 per tick.
        /// </summary>
        private void tm_scroller_Tick(object sender, EventArgs e)
        {
            bool refresh = false;
            Point mouse = PointToClient(Cursor.Position);
            // A speed below 1 stops the timer for good, since nothing here starts it again.
            if (DrawingBoardMoveSpeed < 1)
            {
                tm_scroller.Stop();
                return;
            }
            else if (_dragging == DragEnum.UnitMove || _dragging == DragEnum.CreateUnit || _dragging == DragEnum.PopupMove || _dragging == DragEnum.CreatePipe
                || _dragging == DragEnum.PipePointDrag || _dragging == DragEnum.PipeReconnectInput || _dragging == DragEnum.PipeReconnectOutput || _rectselect)
            {
                PointF marginmin = _plantview.TableCoords(DrawingBoardMoveMargin, DrawingBoardMoveMargin);
                PointF marginmax = _plantview.TableCoords(Width - DrawingBoardMoveMargin, Height - DrawingBoardMoveMargin);
                PointF pos = _plantview.TableCoords(mouse.X, mouse.Y);
                _dontrefresh = true;
                // The comparisons are made in table units; the bars are used without null checks
                // here, so both must be set while such a drag runs.
                if (pos.X > marginmax.X)
                {
                    _hscrollbar.Value += (int)DrawingBoardMoveSpeed;
                    refresh = true;
                }
                if (pos.Y > marginmax.Y)
                {
                    _vscrollbar.Value += (int)DrawingBoardMoveSpeed;
                    refresh = true;
                }
                if (pos.X < marginmin.X)
                {
                    _hscrollbar.Value -= (int)DrawingBoardMoveSpeed;
                    refresh = true;
                }
                if (pos.Y < marginmin.Y)
                {
                    _vscrollbar.Value -= (int)DrawingBoardMoveSpeed;
                    refresh = true;
                }
                if (refresh)
                {
                    _mrealpos = mouse;
                    _mpos = _plantview.TableCoords(mouse.X, mouse.Y);
                    switch (_dragging)
                    {
                        case DragEnum.UnitMove:
                        case DragEnum.CreateUnit:
                            MsMove_UnitMove();
                            break;
                        case DragEnum.PipePointDrag:
                            MsMove_PipeDragPoint();
                            break;
                        case DragEnum.PopupMove:
                            MsMove_PopupMove();
                            break;
                    }
                    if (_hscrollbar != null)
                        _hscrollbar.Refresh();
                    if (_vscrollbar != null)
                        _vscrollbar.Refresh();
                }
                _dontrefresh = false;
            }
            if (refresh)
                PleaseRefresh();
        }
        #endregion MenueFunctionalitiy

        #region Persistence
        /// <summary>
        /// Writes the docked popups as "popup22" elements holding the tab index as "page", the
        /// position as "top" and "left", plus whatever the popup's filler adds. The hover popup is
        /// not saved.
        /// </summary>
        public void ObjectXML(IStringBuilder sbuilder, string tab)
        {
            sbuilder.Append(tab);
            ProjectXmlHelper.StartXmlTag(sbuilder, "basicdrawingboard");
            sbuilder.Append(">\n");
            Dictionary<string, string> addition = new Dictionary<string, string>();
            foreach (Popup p in _popups)
            {
                sbuilder.Append(tab); sbuilder.Append(tab);
                addition.Clear();
                p.PopupFiller.GetData(addition);
                ProjectXmlHelper.StartXmlTag(sbuilder, "popup22");
                ProjectXmlHelper.AddXmlParam(sbuilder, "page", p.SelectedTab.ToString());
                ProjectXmlHelper.AddXmlParam(sbuilder, "top", AlriBex.Support.SumoConverter.ToString((double)p.Y));
                ProjectXmlHelper.AddXmlParam(sbuilder, "left", AlriBex.Support.SumoConverter.ToString((double)p.X));
                foreach (KeyValuePair<string, string> pair in addition)
                    ProjectXmlHelper.AddXmlParam(sbuilder, pair.Key, pair.Value);
                sbuilder.Append("/>\n");
            }

            sbuilder.Append(tab);
            ProjectXmlHelper.CloseXmlTag(sbuilder, "basicdrawingboard");
        }

        /// <summary>
        /// Restores docked popups from "popup" or "popup22" elements. A missing filler attribute
        /// means ExcelPoweredPopupFiller; unknown fillers are skipped. Any exception, such as an
        /// unknown unit or pipe id, silently drops that one popup.
        /// </summary>
        public void FromXML(XmlNode node)
        {

            _popups.Clear();
            foreach (XmlNode child in node.ChildNodes)
            {
                string name = child.Name;
                if (name == "popup" || name == "popup22")
                {
                    try
                    {
                        IPopupFiller filler = null;
                        string test = ProjectXmlHelper.ReadParamString(child, "filler", "ExcelPoweredPopupFiller");
                        Popup p;
                        if (test == "ExcelPoweredPopupFiller")
                        {
                            ProcUnit pu = _table.Units[ProjectXmlHelper.ReadParamInt(child, "unitid", -1)];
                            Connector c = pu.GetConnector(ProjectXmlHelper.ReadParamString(child, "location", "Unit"));
                            filler = new ExcelPoweredPopupFiller(pu, c);
                        } else if (test == "PipePopupFiller")
                        {
                            Pipe pipe = _table.Pipes[ProjectXmlHelper.ReadParamInt(child, "pipeid", -1)];
                            filler = new PipePopupFiller(pipe);
                            pipe.ShowData = true;
                        }
                        else
                            continue;
                        // "page" is read twice: as a string passed as the tab name, and as an
                        // integer for the selected tab.
                        p = new Popup(GSE.Engine, filler, ProjectXmlHelper.ReadParamString(child, "page", ""));
                        p.SelectedTab= ProjectXmlHelper.ReadParamInt(child, "page", 0);
                        p.Y = (float)ProjectXmlHelper.ReadParamDouble(child, "top", 0.0);
                        p.X = (float)ProjectXmlHelper.ReadParamDouble(child, "left", 0.0);
                        _popups.Add(p);
                    }
                    catch (Exception) { ;}
                }
            }

        }
        #endregion Persistence

        /// <summary>
        /// After a successful model load every docked popup reloads its values; a failed load
        /// leaves them untouched.
        /// </summary>
        public void OnModelLoaded(object sender, ModelLoadedArgs e)
        {
            if (!e.Success)
                return;
            foreach (Popup pop in _popups)
                pop.UpdateFromEngine();
            PleaseRefresh();
        }

        /// <summary>
        /// Replaces the hit bitmap with one matching the new size, as GetPixel lookups rely on it,
        /// and refreshes scroll ranges. Zero or negative sizes and calls before Init are ignored;
        /// failures are logged and reported to the user.
        /// </summary>
        private void BasicDrawingBoard_Resize(object sender, EventArgs e)
        {
            try
            {
                if (Width <= 0 || Height <= 0 || _table == null)
                    return;
                if (_pipebitmap != null)
                    _pipebitmap.Dispose();
                _pipebitmap = new Bitmap(Width, Height);
                ForceBoundaryFix();
                PleaseRefresh();
            }
            catch (Exception ex)
            {
                GSE.Logger.LogError("GUI_OPERATION", "Resize Error");
                GSE.Logger.LogException(ex);
                
                SumoMessageBox.Show("Resize error occured. Please send the log to support@vendor.example (logs are found at View->Directories->Logs)");
            }
        }

        /// <summary>
        /// Flips the selected pipe's name flag directly, outside UndoManager; an open data popup
        /// recomputes its size because the name changes its layout.
        /// </summary>
        private void mi_showpipename_Click(object sender, EventArgs e)
        {
            _plantview.SelectedPipe.ShowName = !_plantview.SelectedPipe.ShowName;
            if (_plantview.SelectedPipe.ShowData && _plantview.SelectedPipe.DataPopup != null)
                _plantview.SelectedPipe.DataPopup.CalculateSizes();
            PleaseRefresh();
        }

        /// <summary>
        /// Like SelectPipeWhole but without a range check, so x and y must lie inside the bitmap;
        /// Bitmap.GetPixel throws ArgumentOutOfRangeException otherwise.
        /// </summary>
        public Pipe GetPipeAtPos(int x, int y)
        {
            int identifier = DConv.IDFromColor(_pipebitmap.GetPixel(x, y));

            if (identifier >= 0 && _table.Pipes.ContainsKey(identifier))
                return _table.Pipes[identifier];
            return null;

        }

        /// <summary>
        /// Abandons a rubber band or drag without finishing or undoing anything.
        /// </summary>
        public void CancelState()
        {
            _rectselect = false;
            _dragging = DragEnum.None;
        }

        public void JumpToUnit(ProcUnit pu)
        {
            JumpToPoint(pu.Location);
            PleaseRefresh();
        }

        public void JumpToPipe(Pipe p)
        {
            JumpToPoint(p.MidPoint);
            PleaseRefresh();
        }

        /// <summary>
        /// Scrolls so a table point sits at the control's centre: the scroll changes by (centre -
        /// point) * zoom. Example: centre at (100, 100), target (150, 80), zoom 2: horizontal
        /// scroll +100, vertical -40. Both bars are updated under _ignorescroll and must exist;
        /// _dontrefresh is cleared, which ends any pending suppression.
        /// </summary>
        protected void JumpToPoint(PointF center)
        {
            PointF vector = _plantview.TableCoords(Width * 0.5f, Height * 0.5f); //get center
            _plantview.ScrollHorizontal -= (int)((vector.X - center.X) * _plantview.Zoom);
            _plantview.ScrollVertical -= (int)((vector.Y - center.Y) * _plantview.Zoom);

            _ignorescroll = true;
            _hscrollbar.Value = _plantview.ScrollHorizontal;
            _vscrollbar.Value = _plantview.ScrollVertical;
            _ignorescroll = false;
            _dontrefresh = false;
        }

        /// <summary>
        /// First click shows an empty search box with the full list; further clicks while it is
        /// shown jump to the next match.
        /// </summary>
        private void pb_seach_MouseClick(object sender, MouseEventArgs e)
        {
            if (cb_search.Visible)
                SearchNext();
            else
            {
                _foundUnit = null;
                _foundPipe = null;
                cb_search.Text = "";
                SearchFilter("");
                cb_search.Visible = true;
                cb_search.Focus();
            }
        }

        public void ActivateSearchField()
        {
            _foundUnit = null;
            _foundPipe = null;
            cb_search.Text = "";
            SearchFilter("");
            cb_search.Visible = true;
            cb_search.Focus();

        }

        /// <summary>
        /// Finds the first unit, or else pipe, whose visible name equals the text ignoring case,
        /// highlights it and centres the view on it.
        /// </summary>
        private void SearchFor(string text)
        {
            string name = text.ToLowerInvariant();
            _foundUnit = null;
            _foundPipe = null;
            foreach (ProcUnit pu in _table.Units.Values)
                if (!UnitPalette.Instance().IsPipeUnit(pu) && pu.VisibleName.ToLowerInvariant() == name)
                {
                    _foundUnit = pu;
                    JumpToUnit(pu);
                    return;
                }
            foreach (Pipe p in _table.Pipes.Values)
                if (p.VisibleName.ToLowerInvariant() == name)
                {
                    _foundPipe = p;
                    JumpToPipe(p);
                    return;
                }
        }

        /// <summary>
        /// Steps through the dropdown items in order, wrapping to the start, and jumps to the unit
        /// or pipe with that name; the index only advances when a match is found. An empty list
        /// shows a message instead.
        /// </summary>
        private void SearchNext()
        {
            _foundUnit = null;
            _foundPipe = null;
            if (cb_search.Items.Count < 1)
            {
                SumoMessageBox.Show("no unit with this name");
                return;
            }
            if (_searchindex >= cb_search.Items.Count) _searchindex = 0;
            string name = cb_search.Items[_searchindex].ToString().ToLowerInvariant();
            foreach (ProcUnit pu in _table.Units.Values)
                if (!UnitPalette.Instance().IsPipeUnit(pu) && pu.VisibleName.ToLowerInvariant() == name)
                {
                    _foundUnit = pu;
                    JumpToUnit(pu);
                    _searchindex += 1;
                    return;
                }
            foreach (Pipe p in _table.Pipes.Values)
                if (p.VisibleName.ToLowerInvariant() == name)
                {
                    _foundPipe = p;
                    JumpToPipe(p);
                    _searchindex += 1;
                    return;
                }
        }

        /// <summary>
        /// Fills the dropdown with all visible names, or those containing the text ignoring case,
        /// and restarts SearchNext at the first item. The designer sets Sorted, so items, and with
        /// them SearchNext, follow alphabetical order.
        /// </summary>
        private void SearchFilter(string text)
        {
            _searchindex = 0;
            cb_search.Items.Clear();
            if (string.IsNullOrEmpty(text))
            {
                foreach (ProcUnit pu in _table.Units.Values)
                    if (!UnitPalette.Instance().IsPipeUnit(pu))
                        cb_search.Items.Add(pu.VisibleName);
                foreach (Pipe pu in _table.Pipes.Values)
                    cb_search.Items.Add(pu.VisibleName);
            }
            else
            {
                text = text.ToLowerInvariant();
                foreach (ProcUnit pu in _table.Units.Values)
                    if (!UnitPalette.Instance().IsPipeUnit(pu) && pu.VisibleName.ToLowerInvariant().Contains(text))
                        cb_search.Items.Add(pu.VisibleName);
                foreach (Pipe pu in _table.Pipes.Values)
                    if (pu.VisibleName.ToLowerInvariant().Contains(text))
                        cb_search.Items.Add(pu.VisibleName);
            }
        }

        /// <summary>
        /// Picking an item jumps to it; _ignoresearch stops the reentry caused when code changes
        /// SelectedIndex.
        /// </summary>
        private void cb_search_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_ignoresearch)
                return;
            if (cb_search.SelectedIndex >= 0)
            {
                _ignoresearch = true;
                string str = cb_search.Text;
                SearchFor(str);
                _ignoresearch = false;
            }
        }

        /// <summary>
        /// Refilters when the text differs from the value saved in KeyDown. Clearing the items and
        /// selection resets the text and caret, so both are saved first and restored afterwards.
        /// </summary>
        private void cb_search_KeyUp(object sender, KeyEventArgs e)
        {
            //inner filtering...
            if (_searchtext != cb_search.Text)
            {
                _ignoresearch = true;
                cb_search.DroppedDown = false;

                string str = cb_search.Text;
                int begin = cb_search.SelectionStart;
                int length = cb_search.SelectionLength;
                SearchFilter(cb_search.Text);
                cb_search.SelectedIndex = -1;
                cb_search.Text = str;
                cb_search.SelectionStart = begin;
                cb_search.SelectionLength = length;
                _ignoresearch = false;
            }
        }

        /// <summary>
        /// Clearing the selection when the list opens lets choosing the same item again raise
        /// SelectedIndexChanged.
        /// </summary>
        private void cb_search_DropDown(object sender, EventArgs e)
        {
            _ignoresearch = true;
            cb_search.SelectedIndex = -1;
            _ignoresearch = false;
        }

        /// <summary>
        /// Copies the current values of the selected connector's state variables as XML: the
        /// expression "SV" is expanded to symbols, each is mapped to its engine name at this
        /// connector, and each real-valued variable the engine knows becomes a parameter element.
        /// Nothing happens without a loaded model.
        /// </summary>
        private void mi_portCopySV_Click(object sender, EventArgs e)
        {
            if (!GSE.Engine.IsModelLoaded)
                return;
            Connector conn = _plantview.SelectedConn;
            string expression = "SV";
            IList<SumoCode> symbols = GSE.UnitExpander.ExpandExpression(expression, _table, null);
            IStringBuilder data = new StringBuilderWrap();
            ProjectXmlHelper.StartXmlTag(data, "copiedparams");
            data.Append(">\n");
            foreach (SumoCode parameter in symbols)
            {
                string local = parameter.GetProperty("Symbol");
                string param = HumanToAsciiConversion.SumoName(conn, local, false);
                // Only plain values are copied, keyed by their local symbol so they can be
                // pasted onto another unit's initial values.
                if (GSE.Engine.Variables.ContainsKey(param))
                    if (GSE.Engine.Variables[param].Type == Sumo.Engine.CType_e.REAL)
                    {
                        string value = GSE.Engine.Core.CSumo_Var_Get(param);
                        ProjectXmlHelper.StartXmlTag("  ", data, "parameter");
                        ProjectXmlHelper.AddXmlParam(data, "symbol", local);
                        ProjectXmlHelper.AddXmlParam(data, "value", value);
                        data.Append("/>\n");
                    }
            }
            ProjectXmlHelper.CloseXmlTag(data, "copiedparams");
            ClipboardWrapper.SetText(data.ToString());
        }

        /// <summary>
        /// Applies copied values to every selected unit that has a scalar parameter with the copied
        /// symbol, or failing that the symbol plus "_0". Example: symbol "T" sets "T" or else
        /// "T_0". Values that do not parse as numbers are skipped, and all changes form one undo
        /// group.
        /// </summary>
        private void mi_unitPasteSV_Click(object sender, EventArgs e)
        {
            XmlDocument doc = new XmlDocument();
            // With the resolver removed, XmlDocument does not fetch external resources named in
            // the clipboard text.
            doc.XmlResolver = null;
            string content = ClipboardWrapper.GetText();
            if (!content.StartsWith("<copiedparams")) return;
            List<ICommand> cmd = new List<ICommand>();
            try
            {
                doc.LoadXml(content);
                foreach (XmlNode n in doc.ChildNodes[0].ChildNodes)
                {
                    string sym = ProjectXmlHelper.ReadParamString(n, "symbol", "");
                    double val = ProjectXmlHelper.ReadParamDouble(n, "value", double.NaN);
                    if (!double.IsNaN(val))
                        foreach (ProcUnit pu in _plantview.SelectedUnits)
                        {
                            Parameter p = null;
                            if (pu.Parameters.ParameterBySymbol.ContainsKey(sym))
                                p = pu.Parameters.ParameterBySymbol[sym];
                            else if (pu.Parameters.ParameterBySymbol.ContainsKey(sym + "_0"))
                                p = pu.Parameters.ParameterBySymbol[sym + "_0"];
                            if (p != null && p.Rule.Dimensions.Count == 0)
                                cmd.Add(new ChangeSetParameterValueCommand(_table.Project, p, val, GSE.InputConstants.stv_parameters, GSE.Engine));
                        }
                }
            }
            catch (Exception ex)
            {
                GSE.Logger.LogException(ex);
            }
            if (cmd.Count > 0)
                {
                UndoManager.Instance.BeginGroupCommandExecution(new GroupCommand());
                foreach (ICommand c in cmd)
                    UndoManager.Instance.Execute(c);
                UndoManager.Instance.FinishGroupCommandExecution();
            }

        }

        private void mi_disconnectall_Click(object sender, EventArgs e)
        {
            // Each connector with pipes on each selected unit is disconnected through
            // WorkingTable.DisconnectAll; the group command is then executed.
            GroupCommand cmd = new NameManipulatingGroupCommand();
            foreach (ProcUnit pu in _plantview.SelectedUnits)
                foreach (Connector c in pu.Connectors)
                    if (c.Pipes.Count > 0)
                        _table.DisconnectAll(c);
            UndoManager.Instance.Execute(cmd);
        }

        internal void mi_beautifulize_Click(object sender, EventArgs e)
        {
            // PlantView rearranges the pipes of the selection; the menu enables this for two or
            // more units.
            _plantview.BeautifulizePipes();
            PleaseRefresh();
        }


        /// <summary>
        /// The plant-wide icon's "open code" item raises the same "Plantwide" button event as a
        /// double click.
        /// </summary>
        private void mi_opencode_Click(object sender, EventArgs e)
        {
            if (_plantview.Selected == _table.Plantwide)
            {
                ButtonClicked.Invoke(this, new StringEventArgs("Plantwide"));
            }
        }

        /// <summary>
        /// The shared energy menu serves both icons, so the focused unit decides which event name
        /// is raised.
        /// </summary>
        private void mi_energyOnOff_Click(object sender, EventArgs e)
        {
            if (_plantview.Selected == _table.EnergyCenter)
            {
                ButtonClicked.Invoke(this, new StringEventArgs("EnergyMode"));
            }
            else if (_plantview.Selected == _table.CFPUnit)
            {
                ButtonClicked.Invoke(this, new StringEventArgs("CFPMode"));
            }
        }

        /// <summary>
        /// The text is saved before the key takes effect so KeyUp can tell whether filtering is
        /// needed; Enter jumps to the next match and Escape hides the box.
        /// </summary>
        private void cb_search_KeyDown(object sender, KeyEventArgs e)
        {
            _searchtext = cb_search.Text;
            if (e.KeyCode == Keys.Return)
            {
                e.Handled = true;
                SearchNext();
                cb_search.DroppedDown = false;
            }
            else if (e.KeyCode == Keys.Escape)
            {
                cb_search.DroppedDown = false;
                cb_search.Hide();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Exposes the dynamic-table menu items, hidden by the designer, so an owner can show them
        /// or swap them.
        /// </summary>
        public ToolStripMenuItem EnableAllDynamicTables
        {
            get { return mi_enableAllDynamicTables; }
            set { mi_enableAllDynamicTables = value; }
        }
        public ToolStripMenuItem DisableAllDynamicTables
        {
            get { return mi_disableAllDynamicTables; }
            set { mi_disableAllDynamicTables = value; }
        }

        /// <summary>
        /// Enables every input table of every selected unit, each as its own undo step rather than
        /// one group.
        /// </summary>
        private void mi_enableAllDynamicTables_Click(object sender, EventArgs e)
        {
            foreach (ProcUnit toenable in _plantview.SelectedUnits)
            {
                var list = toenable.InputData;
                if (list.Count > 0)
                    foreach (InputDataTable table in list)
                        UndoManager.Instance.Execute(new ToggleEnabledInputTableCommand(table, true));
            }
            PleaseRefresh();
        }

        /// <summary>
        /// Closes the selected pipe's data popup when shown, or otherwise, when
        /// VariablesOnPipeLabels is set, adds one at the current pointer position.
        /// </summary>
        private void mi_showPipeData_Click(object sender, EventArgs e)
        {
            if (_plantview.SelectedPipe.ShowData && _plantview.SelectedPipe.DataPopup != null)
            {
                UndoManager.Instance.Execute(new CommandClosePopup(_plantview.SelectedPipe.DataPopup));
            }
            else if (VariablesOnPipeLabels != null)
            {
                UndoManager.Instance.Execute(new CommandAddDataPopup(_plantview.SelectedPipe, (Vector2D)_mpos));
            }
            PleaseRefresh();
        }

        /// <summary>
        /// Disables every input table of every selected unit, each as its own undo step.
        /// </summary>
        private void mi_disableAllDynamicTables_Click(object sender, EventArgs e)
        {
            foreach (ProcUnit toenable in _plantview.SelectedUnits)
            {
                var list = toenable.InputData;
                if (list.Count > 0)
                    foreach (InputDataTable table in list)
                        UndoManager.Instance.Execute(new ToggleEnabledInputTableCommand(table, false));
            }
            PleaseRefresh();
        }
        #region fields
        /// <summary>
        /// Raised once per matching file dropped onto the board, carrying its path.
        /// </summary>
        public AlriBex.Support.Event<StringEventArgs> ReceivedSumoFile = new AlriBex.Support.Event<StringEventArgs>(true);
        /// <summary>
        /// When set, pipe data popups become available and popups reload after commands in this
        /// context.
        /// </summary>
        public TableTab VariablesOnPipeLabels;
        /// <summary>
        /// Docked popups; list order is paint order, so the last entry is drawn on top and wins hit
        /// tests.
        /// </summary>
        private List<Popup> _popups = new List<Popup>();
        /// <summary>
        /// Current gesture; most handlers branch on it, and it must return to None when a gesture
        /// ends or later input is misread.
        /// </summary>
        private DragEnum _dragging;
        private PlantView _plantview;
        private WorkingTable _table;
        private bool _rectselect;
        /// <summary>
        /// Pointer in table units, kept current by mouse handlers and rebuilt after scroll or zoom.
        /// </summary>
        private PointF _mpos;
        /// <summary>
        /// Start of a rubber band or board drag, or the paste anchor after a right click on empty
        /// space.
        /// </summary>
        private PointF _mposstart;
        /// <summary>
        /// Pointer in control pixels, used for the hit map and to rebuild _mpos.
        /// </summary>
        private Point _mrealpos;
        private DyScrollBar _hscrollbar;
        private DyScrollBar _vscrollbar;
        /// <summary>
        /// Suppresses PleaseRefresh while set.
        /// </summary>
        private bool _dontrefresh;
        /// <summary>
        /// Set while code writes bar values so BasicDrawingBoard_Scroll ignores the echo.
        /// </summary>
        private bool _ignorescroll;
        /// <summary>
        /// Shared for several uses: grab offset for unit or popup moves, and rotation arm from unit
        /// location to pointer.
        /// </summary>
        private Vector2D _dragVec = Vector2D.UnitX;
        /// <summary>
        /// Tab name carried from one hover popup to the next.
        /// </summary>
        private string _popuptabname = "";

        private ProcUnit _renamingunit;
        private Pipe _renamingpipe;
        //Canvas popups
        private Popup _currentpopup;
        /// <summary>
        /// Popup being moved, set on press in MsDown_CheckPopups.
        /// </summary>
        private Popup _draggingpopup;
        /// <summary>
        /// Docked popup under the pointer, drawn highlighted.
        /// </summary>
        private Popup _hoveredPopup;
        /// <summary>
        /// Drives _popupTimer_Tick; started by rest or entry, stopped on every move.
        /// </summary>
        private System.Windows.Forms.Timer _popupTimer = new System.Windows.Forms.Timer();

        /// <summary>
        /// Popup drag command built on first move and executed on release.
        /// </summary>
        private ICommand _commandPending;
        /// <summary>
        /// Per-pixel pipe identifier map matching the control's size, rebuilt each paint.
        /// </summary>
        private Bitmap _pipebitmap;
        /// <summary>
        /// Position in the search dropdown for SearchNext.
        /// </summary>
        private int _searchindex;
        /// <summary>
        /// Guards the search box handlers against events raised by their own changes.
        /// </summary>
        private bool _ignoresearch;
        /// <summary>
        /// Search result highlighted in paint; cleared by most navigation.
        /// </summary>
        private ProcUnit _foundUnit;
        private Pipe _foundPipe;
        /// <summary>
        /// Set by move handlers when the frame must be repainted.
        /// </summary>
        private bool _refreshAtEnd;
        /// <summary>
        /// Defaults for the static snapping and auto-scroll settings.
        /// </summary>
        private static float _snapdistance = 10;
        private static float _drawingboardmovespeed = 30;
        private static float _drawingboardmovemargin = 20;
        /// <summary>
        /// Both start false and are set by EnablePlantModifiers.
        /// </summary>
        private bool _allowPipeConnections;
        private bool _allowRenameUnits;
        /// <summary>
        /// Connector where the current pipe drag started.
        /// </summary>
        private Connector _pipeCreateStartCon;
        /// <summary>
        /// False after MouseLeave, which makes the popup tick drop the hover popup.
        /// </summary>
        private bool _mouseHere = false;
        private AlriBex.Support.MixedSettingsMgr _settings;
        /// <summary>
        /// Pipe whose end is being dragged, used to read its snapped end on release.
        /// </summary>
        private Pipe _draggedPipe;
        /// <summary>
        /// Fixed end of the rubber-band line during pipe creation or reconnection.
        /// </summary>
        private PointF _pipeCreateStartPoint = new PointF();
        /// <summary>
        /// Search text captured at KeyDown for comparison in KeyUp.
        /// </summary>
        private string _searchtext = "";

        //Symbol colorings 
        private RedPipeStyle _foundPipeStyle = new RedPipeStyle("RedPipeStyle");
        /// <summary>
        /// Highlight styles swapped in during paint for selected and found pipes.
        /// </summary>
        private SelectedPipeStyle _selectedPipeStyle = new SelectedPipeStyle("SelectedPipeStyle");
        
        /// <summary>
        /// Designer items of cm_unit, saved by the constructor so UpdateUnitContextMenu can rebuild
        /// the menu without the dynamic entries.
        /// </summary>
        private List<ToolStripItem> _unitMenuPersistent = new List<ToolStripItem>();

        /// <summary>
        /// Drawn at the top left when non-empty.
        /// </summary>
        private string _debugmessage = "";
        #endregion fields

        /// <summary>
        /// An icon hit area in control pixels, rebuilt every paint and matched by name in
        /// ButtonClicked.
        /// </summary>
        private class RegisteredButton
        {
            public string Name { get; private set; }
            public RectangleF Rec { get; private set; }

            public RegisteredButton(string name, float x, float y, float w, float h)
            {
                Rec = new RectangleF(x, y, w, h);
                Name = name;
            }
        }

    }

}
