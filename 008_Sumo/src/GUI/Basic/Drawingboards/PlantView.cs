/*
 * Keeps the view state of one working table's drawing board: the selected units, pipe, pipe end
 * and connector, where a drag started, and the zoom and scroll. It also turns mouse coordinates
 * into hits on those objects. Changes to the plant go through the undo manager as commands:
 * removals, moves, pipe end drags and pastes. Several commands are often run inside one group
 * command, so that a single undo reverts them all. Selection is held as unit identifiers, so each
 * lookup goes back to the table and skips units that no longer exist, and Ev_SelectionChanged
 * raises SelectionChanged only when the set of live selected units differs from the last one
 * reported. A move runs from a Start call that records start positions to a Stop call that turns
 * them into a command; unit moves and pipe end drags share that record, so only one can be
 * pending, while the static export methods draw the global table's plant into a metafile or
 * bitmap.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Sumo.GUI.Charts.Popups;
using Sumo.Logic.Plants;
using Sumo.Logic.Plants.Commands;
using Sumo.Support;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.EventArguments;
using Sumo.Support.Undomanager;
using SumoGUITools.Support;
using AlriBex.Support;

namespace Sumo.GUI.Basic.Drawingboards
{
    internal class PlantView
    {
        #region Definitions

        public enum PlantImageType
        {
            Normal,
            Box,
            HighRes
        }

        /// <summary>
        /// Value of _selected meaning no current unit; the Selected setter writes it when given
        /// null.
        /// </summary>
        private const int NoneSelected = -999;
        #endregion

        private WorkingTable _table;

        private Connector _selcon;
        private Pipe _selpipe; //Selected pipe is where the selection has started
        private PointF _selpoint;
        /// <summary>
        /// Start positions of a pending move, filled by StartMoveSelectedUnits (one entry per
        /// selected unit, in SelectedUnits order) or StartPipePointMove (one entry). While it is
        /// non-null, both Start methods return without doing anything, so a Stop call must clear it
        /// first.
        /// </summary>
        private PointF[] _movestart;
        private bool _floatingSelected;

        private const string _clipboard_id = "dynamizuguiclipboard";
        /// <summary>
        /// The single current unit, kept apart from the multi-selection in _selectedunits;
        /// SelectUnit changes this without touching the set.
        /// </summary>
        private int _selected = NoneSelected;
        private HashSet<int> _selectedunits = new HashSet<int>();
        public ProcUnit Selected
        {
            // Returns null when the stored id is not, or is no longer, a key of the table, for
            // example after the unit was deleted.
            get => _table.Units.ContainsKey(_selected) ? _table.Units[_selected] : null;
            set => _selected = value == null ? NoneSelected : value.Identifier;
        }

        public bool FloatingSelected => _floatingSelected;
        public Connector SelectedConn { get => _selcon; set => _selcon = value; }
        public Pipe SelectedPipe { get => _selpipe; set => _selpipe = value; }
        public PipeSelection SelectedPipePart { get; set; }
        public PointF SelectedPoint { get => _selpoint; set => _selpoint = value; }

        public IEnumerable<ProcUnit> SelectedUnits
        {
            get
            {
                // A new list is built on every access and stale ids are skipped, so its count can
                // be smaller than _selectedunits.Count.
                var u = new List<ProcUnit>();
                foreach (var uid in _selectedunits)
                {
                    if (_table.Units.ContainsKey(uid))
                        u.Add(_table.Units[uid]);
                }
                return u;
            }
        }

        public float ConnCirclesRadiusDivider { get; set; }
        public float ScrollHorizontal { get; set; }
        public float ScrollVertical { get; set; }

        /// <summary>
        /// Setting this will disable calls of event functions in order to prevent
        /// recursive loops (because of two way binding in property grid).
        /// </summary>
        public bool DisableEvents { get; set; }

        public float Zoom { get; set; }

        /// <summary>
        /// Counts raw ids, including ids of units that are no longer in the table.
        /// </summary>
        public bool IsSelectedAny => _selectedunits.Count > 0;

        /// <summary>
        /// Raised when user changes selection on the drawingboard.
        /// </summary>
        public Event<EventArgs> SelectionChanged = new Event<EventArgs>(true);

        /// <summary>
        /// Emitted when user changes zoom.
        /// </summary>
        public Event<FloatEventArgs> ZoomChanged = new Event<FloatEventArgs>(true);

        /// <summary>
        /// Snapshot of the live selection at the last raised SelectionChanged; Ev_SelectionChanged
        /// compares against it.
        /// </summary>
        private HashSet<ProcUnit> _oldselected = new HashSet<ProcUnit>(); //Used to ensure change of selection

        public PlantView(WorkingTable table)
        {
            _table = table;
            Zoom = 1.0f;
            DisableEvents = false;
        }

        /// <summary>
        /// Raises SelectionChanged when forced, when the number of live selected units changed, or
        /// when the count is equal but the members differ. Example: old {A,B}, new {A,C}: the
        /// counts match, the intersection is {A}, 1 ≠ 2, so the event fires. With new {A,B} it does
        /// not fire.
        /// </summary>
        public void Ev_SelectionChanged(bool forced = false)
        {
            if (DisableEvents || SelectionChanged == null)
                return;

            var newselected = new HashSet<ProcUnit>();
            // A second set is needed because IntersectWith changes sametest in place, while
            // newselected must stay whole to become the new snapshot.
            var sametest = new HashSet<ProcUnit>();
            foreach (var sid in _selectedunits)
            {
                if (_table.Units.ContainsKey(sid))
                {
                    newselected.Add(_table.Units[sid]);
                    sametest.Add(_table.Units[sid]);
                }
            }
            if (!forced && newselected.Count == _oldselected.Count)
            {
                sametest.IntersectWith(_oldselected);
                if (sametest.Count != _oldselected.Count)
                {
                    SelectionChanged.Invoke(this, EventArgs.Empty);
                    _oldselected = newselected;
                    return;
                }
            }
            else
            {
                SelectionChanged.Invoke(this, EventArgs.Empty);
                _oldselected = newselected;
            }

            return;
        }

        /// <summary>
        /// Hit-tests visible non-pipe units. The hit box starts 12 units above Top and, with
        /// expandedDown, reaches 20 units below the bottom edge. Each hit overwrites Selected, so
        /// the last hit unit in dictionary order wins, unless a hit unit is already in the
        /// multi-selection; that one is returned at once. A miss sets Selected to null.
        /// _selectedunits is never changed here.
        /// </summary>
        public ProcUnit SelectUnit(float x, float y, bool expandedDown = false)
        {
            var missedunit = true;

            var extra = expandedDown ? 20 : 0;
            foreach (var pu in _table.Units.Values)
            {
                if (!UnitPalette.Instance().IsPipeUnit(pu) && _table.IsUnitShown(pu) && 
                    x >= pu.Left && x < pu.Left + pu.Width && 
                    y > pu.Top - 12 && y < pu.Top + pu.Height + extra)
                {
                    _selpoint.X = x;
                    _selpoint.Y = y;

                    Selected = pu;
                    missedunit = false;
                    if (_selectedunits.Contains(pu.Identifier))
                        return pu;
                }
            }
            if (missedunit)
            {
                Selected = null;
            }
            return Selected;
        }

        /// <summary>
        /// Removes every selected unit that has a non-negative id as one undoable group. Each
        /// unit's pipes are disconnected first, then RemoveUnitCommands run, then whatever commands
        /// UnitBeingDeleted listeners add, in that order.
        /// </summary>
        public void RemoveSelected()
        {
            var groupc = new GroupCommand();
            var acommands2 = new List<ICommand>();
            var remove = new List<ProcUnit>();
            var affectedpipeids = new HashSet<int>();
            foreach (var u in SelectedUnits)
            {
                if (u.Identifier < 0)
                    continue;
                remove.Add(u);
            }
            if (remove.Count == 0)
                return;

            //Disconnect units
            UndoManager.Instance.BeginGroupCommandExecution(groupc);

            foreach (var u in remove)
            {
                // A pipe unit is removed only by disconnecting the pipe stored under its id; it
                // gets no RemoveUnitCommand.
                if (UnitPalette.Instance().IsPipeUnit(u))
                {
                    _table.Disconnect(_table.Pipes[u.Identifier]);
                }
                else
                {
                    foreach (var c in u.Connectors)
                    {
                        var affected = new List<Pipe>();
                        foreach (var p in c.Pipes)
                        {
                            // affectedpipeids spans all removed units, so a pipe joining two
                            // removed units, or two connectors of one unit, is disconnected only
                            // once.
                            if (!affectedpipeids.Contains(p.Identifier))
                            {
                                affectedpipeids.Add(p.Identifier);
                                affected.Add(p);
                            }
                        }

                        // Pipes are collected first and disconnected afterwards, so no disconnect
                        // happens while c.Pipes is being enumerated.
                        foreach (var p in affected)
                        {
                            _table.Disconnect(p);
                        }
                    }

                    acommands2.Add(new RemoveUnitCommand(this._table.Project, _table, u));
                }
            }
            // The group takes its message from the first removal command, or keeps its own message
            // when only pipe units were removed.
            if (acommands2.Count > 0)
                groupc.SetMessage(acommands2[0].Message());
            else
                groupc.SetMessage(groupc.Message());
            // The selection is cleared before listeners are told, so they see the deleted units as
            // no longer selected.
            ClearUnitSelection();

            foreach (var u in remove)
            {
                var e = new ProcUnitDeletionArgs(u);
                _table.UnitBeingDeleted.Invoke(this, e);
                // Commands from listeners are appended after the removal commands and run in that
                // order.
                acommands2.AddRange(e.Commands);
            }

            foreach (var com in acommands2)
            {
                UndoManager.Instance.Execute(com);
            }
            UndoManager.Instance.FinishGroupCommandExecution();

            Ev_SelectionChanged();
        }

        /// <summary>
        /// Same steps as RemoveSelected for one given unit. It does not skip negative ids and sets
        /// no group message. Only this unit is dropped from the selection, and Selected is cleared
        /// only if it pointed at this unit.
        /// </summary>
        public void Remove(ProcUnit pu)
        {
            var groupc = new GroupCommand();
            var acommands2 = new List<ICommand>();
            var remove = new List<ProcUnit>();
            var affectedpipeids = new HashSet<int>();
            remove.Add(pu);


            //Disconnect units
            UndoManager.Instance.BeginGroupCommandExecution(groupc);

            foreach (var u in remove)
            {
                if (UnitPalette.Instance().IsPipeUnit(u))
                {
                    _table.Disconnect(_table.Pipes[u.Identifier]);
                }
                else
                {
                    foreach (var c in u.Connectors)
                    {
                        var affected = new List<Pipe>();
                        foreach (var p in c.Pipes)
                        {
                            if (!affectedpipeids.Contains(p.Identifier))
                            {
                                affectedpipeids.Add(p.Identifier);
                                affected.Add(p);
                            }
                        }

                        foreach (var p in affected)
                        {
                            _table.Disconnect(p);
                        }
                    }
                    acommands2.Add(new RemoveUnitCommand(this._table.Project, _table, u));
                }
            }

            if (Selected == pu)
                Selected = null;
            if (_selectedunits.Contains(pu.Identifier))
            {
                _selectedunits.Remove(pu.Identifier);
            }

            var e = new ProcUnitDeletionArgs(pu);
            _table.UnitBeingDeleted.Invoke(this, e);
            acommands2.AddRange(e.Commands);

            foreach (var com in acommands2)
            {
                UndoManager.Instance.Execute(com);
            }

            UndoManager.Instance.FinishGroupCommandExecution();

            Ev_SelectionChanged();
        }

        /// <summary>
        /// Selects every visible non-pipe unit with a non-negative id. _selected is left as it was.
        /// </summary>
        public void SelectAll()
        {
            ClearUnitSelection();
            foreach (var b in _table.Units.Values)
            {
                if (b.Identifier >= 0 &&
                    !UnitPalette.Instance().IsPipeUnit(b) &&
                    _table.IsUnitShown(b))
                {
                    // All ids here are non-negative, so if a floating selection was active, the
                    // first call resets the floating flag.
                    AddUnitToSelection(b);
                }
            }

            Ev_SelectionChanged();
        }

        /// <summary>
        /// Selects the units that lie fully inside the rectangle; the inequalities are strict, so a
        /// unit touching an edge is left out. The corners are first swapped into top-left and
        /// bottom-right. Example: p1=(100,50), p2=(10,200) become p1=(10,50), p2=(100,200). PointF
        /// is a struct, so the caller's points are not changed.
        /// </summary>
        public void SelectRectangle(PointF p1, PointF p2)
        {
            float tempy;
            if (p1.X > p2.X)
            {
                tempy = p1.X;
                p1.X = p2.X;
                p2.X = tempy;
            }
            if (p1.Y > p2.Y)
            {
                tempy = p1.Y;
                p1.Y = p2.Y;
                p2.Y = tempy;
            }

            ClearUnitSelection();
            foreach (var b in _table.Units.Values)
            {
                if (b.Identifier >= 0 &&
                    !UnitPalette.Instance().IsPipeUnit(b) &&
                    _table.IsUnitShown(b) &&
                    b.Left > p1.X && b.Top > p1.Y &&
                    b.Left + b.Width < p2.X && b.Top + b.Height < p2.Y)
                {
                    AddUnitToSelection(b);
                }
            }

            // The current unit becomes the first id in HashSet enumeration order, which is not
            // tied to position on the board.
            if (_selectedunits.Count > 0)
                _selected = _selectedunits.First();
            else
                _selected = NoneSelected;
            Ev_SelectionChanged();
        }

        /// <summary>
        /// Records each selected unit's top-left corner so that StopMoveSelectedUnits can build one
        /// undoable move. The array is sized by the raw id count but filled from the live units.
        /// </summary>
        public void StartMoveSelectedUnits()
        {
            if (_movestart != null) return;

            _movestart = new PointF[_selectedunits.Count];
            var i = 0;
            foreach (var pu in SelectedUnits)
            {
                _movestart[i] = pu.TopLeftLocation;
                i++;
            }
        }

        /// <summary>
        /// executecommand 0 only discards the recorded positions. 1 records a move only when the
        /// first unit's position differs from its start. Any value above 1 always records it.
        /// Nothing is done unless the live selection still has as many units as were recorded.
        /// </summary>
        public bool StopMoveSelectedUnits(int executecommand = 1)
        {
            var moved = false;

            if (_movestart != null && SelectedUnits.Count() == _movestart.Length)
            {
                if (executecommand > 0)
                {
                    var i = 0;
                    if (executecommand > 1 ||
                        SelectedUnits.First().Left != _movestart[0].X ||
                        SelectedUnits.First().Top != _movestart[0].Y)
                    {
                        var cmd = new GroupCommand();
                        foreach (var pu in SelectedUnits)
                        {
                            // Pairs start and current positions by index, which relies on
                            // SelectedUnits enumerating in the same order as when the move
                            // started. The units already stand at their new places; the command
                            // carries both positions for undo.
                            cmd.AddCommand(new MoveUnitCommand(this._table.Project, pu, _movestart[i], pu.TopLeftLocation));
                            i++;
                        }
                        UndoManager.Instance.Execute(cmd);
                    }
                }
                _movestart = null;
            }
            return moved;
        }

        //function for moving pipe points
        public void StartPipePointMove(Pipe p, PipeSelection sel)
        {
            if (_movestart != null) return;
            if (sel != PipeSelection.InputPoint && sel != PipeSelection.OutputPoint)
            {
                throw new InvalidOperationException("Cannot drag " + sel);
            }
            _selpipe = p;
            SelectedPipePart = sel;
            _movestart = new PointF[1];
            if (sel == PipeSelection.InputPoint)
            {
                _movestart[0] = new PointF(p.InputPoint.X, p.InputPoint.Y);
            }
            else
            {
                _movestart[0] = new PointF(p.OutputPoint.X, p.OutputPoint.Y);
            }
        }

        /// <summary>
        /// Records the drag as one DragPipePointCommand and ends it. The end position is cast to
        /// int, which truncates toward zero: (12.7, -3.4) becomes (12, -3).
        /// </summary>
        public void StopPipePointMove(PointF pos)
        {
            if (_movestart != null && _movestart.Length == 1)
            {
                UndoManager.Instance.Execute(new DragPipePointCommand(_table.Project, _selpipe, SelectedPipePart,
                    _movestart[0], new PointF((int)pos.X, (int)pos.Y)));
                _movestart = null;
            }
        }

        /// <summary>
        /// Hit-tests pipes whose two end units are both shown. For each pipe, the name label box is
        /// tried first, then the input point, then the output point. The first pipe in enumeration
        /// order that matches is returned, and SelectedPipe is cleared first, so a miss leaves it
        /// null.
        /// </summary>
        public Pipe SelectPipe(float x, float y)
        {
            SelectedPipe = null;
            foreach (var p in _table.Pipes.Values)
            {
                if (_table.IsUnitShown ( p.Output.Owner) && _table.IsUnitShown(p.Input.Owner))
                {
                    if (p.ShowName)
                    {
                        if (x >= p.MidPoint.X && x <= p.MidPoint.X + p.MidSize.Width && 
                            y >= p.MidPoint.Y && y <= p.MidPoint.Y + p.MidSize.Height)
                        {
                            _selpoint.X = x;
                            _selpoint.Y = y;

                            SelectedPipePart = PipeSelection.MidPoint;
                            // A label hit belongs to no connector, so any previous connector
                            // selection is dropped.
                            _selcon = null;
                            SelectedPipe = p;
                            return p;
                        }
                    }
                    var tempx = x - p.InputPoint.X;
                    var tempy = y - p.InputPoint.Y;
                    var dist = Math.Abs(tempx * tempx + tempy * tempy);
                    // The squared distance is compared with 25, so a point counts as a hit within
                    // less than 5 units: an offset of (3,3) gives 18 and hits, an offset of (3,4)
                    // gives 25 and misses.
                    if (dist < 5 * 5)
                    {
                        _selpoint.X = x;
                        _selpoint.Y = y;

                        SelectedPipePart = PipeSelection.InputPoint;
                        _selcon = p.Input;
                        SelectedPipe = p;
                        return p;
                    }
                    tempx = (x - p.OutputPoint.X);
                    tempy = (y - p.OutputPoint.Y);
                    dist = Math.Abs(tempx * tempx + tempy * tempy);
                    if (dist < 5 * 5)
                    {
                        _selpoint.X = x;
                        _selpoint.Y = y;

                        SelectedPipePart = PipeSelection.OutputPoint;
                        _selcon = p.Output;
                        SelectedPipe = p;
                        return p;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first connector whose circle, of the unit's shared ConnectorRadius, contains
        /// the point; the boundary counts as a hit. Unlike the other hit tests, it stores the
        /// connector's centre in _selpoint instead of the click point, and a miss leaves _selcon
        /// unchanged.
        /// </summary>
        public Connector SelectConnector(float x, float y)
        {
            float px, py;
            float tempx, tempy;
            foreach (var p in _table.Units.Values)
            {
                if (!_table.IsUnitShown(p))
                    continue;
                foreach (var con in p.Connectors)
                {
                    // Energy-mode connectors cannot be hit while the table's "Energy" attribute is
                    // off, unless a pipe is already attached to them.
                    if (con.Rule_EnergyMode && !_table.GetGlobalAttributeValue("Energy"))
                        if (con.Pipes.Count == 0)
                            continue;

                    px = con.AbsPos.X;
                    py = con.AbsPos.Y;
                    tempx = x - px;
                    tempy = y - py;
                    if (tempx * tempx + tempy * tempy <= p.Shared.ConnectorRadius * p.Shared.ConnectorRadius)
                    {
                        _selcon = con;
                        _selpoint.X = px;
                        _selpoint.Y = py;
                        return con;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The zoom is clamped to the table's limits, and both scrolls move so that the table point
        /// (x,y) keeps its screen position. Example: x=100, zoom 1 → 2, ScrollHorizontal 0 → 100;
        /// the screen position 100·2−100 = 100 is unchanged.
        /// </summary>
        public void ZoomAt(float x, float y, float newzoom)
        {
            if (newzoom < Constants.WorkingTable.MinZoom) newzoom = Constants.WorkingTable.MinZoom;
            else if (newzoom > Constants.WorkingTable.MaxZoom) newzoom = Constants.WorkingTable.MaxZoom;
            ScrollHorizontal += x * (newzoom - Zoom);
            ScrollVertical += y * (newzoom - Zoom);
            Zoom = newzoom;
            ZoomChanged.Invoke(this, new FloatEventArgs(Zoom));
        }

        /// <summary>
        /// Converts picture box pixels to table coordinates; PictureBoxCoords is its exact inverse.
        /// </summary>
        public PointF TableCoords(float px, float py)
        {
            return new PointF((px + ScrollHorizontal) / Zoom, (py + ScrollVertical) / Zoom);
        }

        public PointF PictureBoxCoords(float dx, float dy)
        {
            return new PointF(dx * Zoom - ScrollHorizontal, dy * Zoom - ScrollVertical);
        }

        /// <summary>
        /// Reads the live keyboard state, so the answer depends on the keys held down when it is
        /// called.
        /// </summary>
        public bool NeedToClearSelection()
        {
            return (Control.ModifierKeys & Keys.Shift) == 0 && (Control.ModifierKeys & Keys.Control) == 0;
        }

        /// <summary>
        /// Clears only the id set; _selected and the floating flag stay as they are.
        /// </summary>
        public void ClearSelectedIfNeeded()
        {
            if (NeedToClearSelection())
            {
                _selectedunits.Clear();
            }
        }

        /// <summary>
        /// Writes the selected units, apart from those with negative ids and plantwide units, as
        /// XML under a root element named by _clipboard_id. Each output pipe is added when the unit
        /// at its input end is also selected, so only pipes inside the selection are copied, once
        /// each. Resetting _pasteDiff makes the next paste start at a 10-unit offset again.
        /// </summary>
        public void ClipboardCopyUnits()
        {
            _pasteDiff = 10;
            IStringBuilder sb = new StringBuilderWrap();
            sb.Append($"<{_clipboard_id}>\n");
            foreach (var pu in SelectedUnits)
            {
                if (pu.Identifier >= 0 &&
                    pu.Shared.MultiPU.ProcUnitType != ProcUnitType.Plantwide)
                {
                    pu.ObjectXML(sb, "  ", _table.Project.ProjectDataPath);
                    foreach (var con in pu.Connectors)
                    {
                        if (con.CType == ConIO.Outp)
                        {
                            foreach (var p in con.Pipes)
                            {
                                if (_selectedunits.Contains(p.Input.Owner.Identifier))
                                    p.ObjectXML(sb, "  ");
                            }
                        }
                    }
                }
            }
            sb.Append($"</{_clipboard_id}>\n");
            ClipboardWrapper.SetText(sb.ToString());
        }
        /// <summary>
        /// Does nothing unless exactly one live unit is selected.
        /// </summary>
        public void ClipboardCopyIncodeName()
        {
            if (SelectedUnits.Count() != 1)
                return;
            ClipboardWrapper.SetText(SelectedUnits.First().Name);
        }

        /// <summary>
        /// Offset applied to pasted units. It grows by 10 after each successful paste, so repeated
        /// pastes land at 10, 20, 30 units from the copy.
        /// </summary>
        private int _pasteDiff = 10;

        /// <summary>
        /// Rebuilds units and pipes from clipboard XML inside one group command, gives them new
        /// names, shifts them by _pasteDiff and selects them. If any step throws, the group is
        /// finished and undone at once, and the redo entry is dropped, so the failed paste leaves
        /// no trace in the history.
        /// </summary>
        public void ClipboardPasteUnits()
        {
            if (!ClipboardWrapper.ContainsText())
                return;
            var xs = ClipboardWrapper.GetText();

            var xdoc = new XmlDocument();
            var puid = new Dictionary<int, ProcUnit>();

            _selectedunits.Clear();

            UndoManager.Instance.BeginGroupCommandExecution(
                new GroupCommand("@TR_GUI_UNDO_PASTE")
            );
            try
            {
                xdoc.LoadXml(xs);
                foreach (XmlNode node in xdoc.SelectNodes($"/{_clipboard_id}/procunit"))
                {
                    int oldid;
                    // Units get new ids. puid maps each copied id to its new unit so that
                    // LoadPipeFromNode can reattach the copied pipes; a duplicated copied id makes
                    // Dictionary.Add throw, which rolls back the whole paste.
                    var pu = _table.LoadProcUnitXMLNode(node, WorkingTable.LoadUnit.DontLoadId, out oldid);
                    if (pu != null)
                        puid.Add(oldid, pu);
                }

                foreach (XmlNode node in xdoc.SelectNodes($"/{_clipboard_id}/pipe"))
                {
                    _table.LoadPipeFromNode(puid, node);
                }

                _selectedunits.Clear();
                foreach (var pu in puid.Values)
                {
                    var nc = 1;
                    var ulstid = pu.Name;
                    // The unit is renamed to the translated component name before its copied name
                    // is checked. That translated name becomes the base when the check returns a
                    // result other than the four listed.
                    pu.Name = HumanToAsciiConversion.Translate(pu.Shared.CompName, "");
                    var ss = _table.AllowedName(ulstid, pu);
                    if (ss != AllowedNameResult.Valid &&
                        ss != AllowedNameResult.SameAsPrev &&
                        ss != AllowedNameResult.ProcUnitName &&
                        ss != AllowedNameResult.PipeName)
                        ulstid = pu.Name;

                    // Finds the smallest n from 1 up whose base_n name is Valid, so a pasted name
                    // always carries a suffix: with "Pump_1" taken and "Pump_2" free, the unit
                    // becomes "Pump_2".
                    while (_table.AllowedName(ulstid + "_" + nc, pu) != AllowedNameResult.Valid)
                        ++nc;

                    pu.Name = ulstid + "_" + nc;

                    pu.Left += _pasteDiff;
                    pu.Top += _pasteDiff;
                    foreach (var con in pu.Connectors)
                    {
                        // Only pipes on output connectors are renamed, so each pasted pipe is
                        // handled once, from its output side. The fallback base for pipes is
                        // "pipe".
                        if (con.CType == ConIO.Outp)
                        {
                            foreach (var pipe in con.Pipes)
                            {
                                nc = 1;
                                ulstid = pipe.Name;
                                pipe.Name = "pipe";
                                ss = _table.AllowedName(ulstid, pipe);
                                if (ss != AllowedNameResult.Valid &&
                                    ss != AllowedNameResult.SameAsPrev &&
                                    ss != AllowedNameResult.ProcUnitName &&
                                    ss != AllowedNameResult.PipeName)
                                    ulstid = pipe.Name;
                                while (_table.AllowedName(ulstid + "_" + nc, pipe) != AllowedNameResult.Valid)
                                    ++nc;
                                pipe.Name = ulstid + "_" + nc;
                            }
                        }
                    }
                    // Adds the new ids, not the copied ones.
                    _selectedunits.Add(pu.Identifier);
                }
            }
            catch (Exception ex)
            {
                // situace kdy schranku nelze otevrit? (jsou tam data v nevalidnim formatu)
                UndoManager.Instance.FinishGroupCommandExecution();
                // The failed group is undone right after it is finished. _pasteDiff is not
                // increased, so the next paste uses the same offset.
                UndoManager.Instance.Undo();
                UndoManager.Instance.DropRedoCommand(null);
                GSE.Logger.LogException(ex);
                return;
            }
            _pasteDiff += 10;
            UndoManager.Instance.FinishGroupCommandExecution();
        }

        public void ClearUnitSelection()
        {
            _selectedunits.Clear();
        }

        /// <summary>
        /// A negative id marks a floating unit. Selecting one replaces the whole selection and sets
        /// the flag, and the next non-negative id clears it again, so floating and ordinary units
        /// are never selected together.
        /// </summary>
        public void AddUnitToSelection(int id)
        {
            ///Clearing floating selection
            if (id < 0)
            {
                _selectedunits.Clear();
                _floatingSelected = true;               
            }
            else if (_floatingSelected)
            {
                _selectedunits.Clear();                
                _floatingSelected = false;               
            }
            _selectedunits.Add(id);
        }

        public void AddUnitToSelection(ProcUnit pu)
        {
            AddUnitToSelection(pu.Identifier);
        }

        public void RemoveUnitFromSelection(ProcUnit pu)
        {
            _selectedunits.Remove(pu.Identifier);
        }

        /// <summary>
        /// Adds ids directly, bypassing the floating-selection handling of AddUnitToSelection.
        /// </summary>
        public void AddRangeToSelection(IEnumerable<ProcUnit> lst)
        {
            foreach (var pu in lst)
                _selectedunits.Add(pu.Identifier);
        }

        public bool IsSelected(int id)
        {
            return _selectedunits.Contains(id);
        }

        /// <summary>
        /// Hands out the live set, not a copy, so a caller's changes alter the selection.
        /// </summary>
        public HashSet<int> SelectedIds => _selectedunits;

        /// <summary>
        /// Walks the pipes on pu's non-output connectors in connector order and looks only at those
        /// in pipes. The result is true if test comes before any other pipe of the same
        /// orientation, horizontal or vertical by the larger InputDir component. Example:
        /// horizontal pipes A then B into one unit: for B, A is met first, so the result is false.
        /// If test is never met, the result is false.
        /// </summary>
        private bool IsFirstInput(ProcUnit pu, IEnumerable<Pipe> pipes, Pipe test)
        {
            foreach (var c in pu.Connectors)
            {
                if (c.CType != ConIO.Outp)
                {
                    foreach (var p in c.Pipes)
                    {
                        if (pipes.Contains(p))
                        {
                            if (p == test)
                                return true;
                            if (Math.Abs(p.InputDir.X) > Math.Abs(p.InputDir.Y) == Math.Abs(test.InputDir.X) > Math.Abs(test.InputDir.Y))
                                return false;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Computes the connector's position from its owner's current location, size, rotation and
        /// mirroring, so it reflects units moved earlier in the same pass.
        /// </summary>
        private Vector2D GetConnectorPos(Connector con)
        {
            return con.GetAbsolutePosition(con.Owner.Location.X, con.Owner.Location.Y, con.Owner.Size.Width,
                con.Owner.Size.Height, con.Owner.Rotates, con.Owner.HorizontalMirror, con.Owner.VerticalMirror);
        }

        /// <summary>
        /// Straightens pipes between selected units. For each straight pipe chosen, the unit at its
        /// input end is shifted sideways until both connectors line up. The unit positions recorded
        /// at the start make the whole change one undoable move.
        /// </summary>
        public void BeautifulizePipes()
        {
            if (_selectedunits.Count < 2)
                return; //Makes no sense.

            StartMoveSelectedUnits(); //Store values now, before any change
            
            //collect straight pipes
            var pipes = new Dictionary<Pipe, Pipe>();
            foreach (var p in _table.Pipes.Values)
            {
                // A pipe is straight when its two end directions cancel within 0.1. The two
                // direction tests and the selection test are nested without braces, so all of them
                // must hold. The dictionary only serves as a set; its values stay null.
                if ((p.InputDir + p.OutputDir).CloseEnough(Vector2D.Null, 0.1f))  //opposite ends
                {
                    if (p.InputDir.X * (p.Input.Owner.Location.X - p.Output.Owner.Location.X) <= 0)                    //right direction
                    
                    if (p.InputDir.Y * (p.Input.Owner.Location.Y - p.Output.Owner.Location.Y) <= 0)        //right direction
                        if (_selectedunits.Contains(p.Input.Owner.Identifier) && _selectedunits.Contains(p.Output.Owner.Identifier))
                    { 
                        pipes.Add(p, null);
                    }
                }
            }
            //find all 'first' pipes from the group (to be processed later)
            var list = new List<Pipe>();
            foreach (var p in pipes.Keys)
            {
                // Only one pipe per orientation is kept for each receiving unit, so a unit is
                // never pulled toward two horizontal or two vertical pipes at once.
                if (IsFirstInput(p.Input.Owner, pipes.Keys, p))
                    list.Add(p);
            }

            //repeat until we're done with all, but maximum for 500 circles
            var moved = 1;
            var loops = 0;
            // Moving a unit can misalign pipes aligned earlier, so passes repeat until a pass
            // moves nothing or 500 passes have run.
            while (moved > 0 && loops < 500)
            {
                moved = 0;
                foreach (var p in list)
                {
                    if (Math.Abs(p.InputDir.X) > Math.Abs(p.InputDir.Y))
                    {
                        // For a horizontal pipe, the vertical offset between the connectors is
                        // corrected. Example: output connector at y=120, input connector at y=100,
                        // so d=20 and the input-side unit moves 20 down. Offsets of 0.001 or less
                        // and NaN or infinite values are ignored.
                        var d = GetConnectorPos(p.Output).Y - GetConnectorPos(p.Input).Y;
                        if (!float.IsNaN(d) && !float.IsInfinity(d) && Math.Abs(d) > 0.001) //there was a division by zero
                        {

                            var pu = p.Input.Owner;
                            pu.Location += new Vector2D(0, d);
                            moved++;
                        }
                    }
                    else
                    {
                        var d = GetConnectorPos(p.Output).X - GetConnectorPos(p.Input).X;
                        if (!float.IsNaN(d) && !float.IsInfinity(d) && Math.Abs(d) > 0.001)
                        {
                            var pu = p.Input.Owner;
                            pu.Location += new Vector2D(d, 0);
                            moved++;
                        }
                    }
                }
                loops++;
            }

            // loops > 1 means the first pass moved something, so the move is always recorded. With
            // one pass nothing moved, and mode 1 finds the first unit at its start and records
            // nothing.
            StopMoveSelectedUnits(loops > 1 ? 2 : 1);
        }

        /// <summary>
        /// Drops selection and any pending move. Zoom, scroll, the floating flag and the last
        /// reported selection are kept.
        /// </summary>
        public void Reset()
        {
           
            _selcon = null;
            Selected = null;
            _selectedunits.Clear();
            _selpipe = null;
            _movestart = null;
           
        }

        #region ExportImages

        /// <summary>
        /// Draws the global working table into an EMF file sized to the plant boundaries, with
        /// pixel frame units. The device context comes from the main form's Graphics. Drawing
        /// order: units, then pipes, then pipe names, then pipe popups.
        /// </summary>
        public static void ExportPlantImageEMF(string path, bool shownames)
        {
            //read coordinates and size from attributes
            var area = GSE.WorkingTable.GetPlantBoundaries();
            //create metafile
            var graph = GSE.MainForm.CreateGraphics();
            using (var emf = new Metafile(path, graph.GetHdc(), area, MetafileFrameUnit.Pixel))
            {
                using (var g = Graphics.FromImage(emf))
                {
                    // Switched on only while drawing and off again before the metafile is closed.
                    SumoSettings.WorkingTableSettings.UseEMFImages = true; //vector PU icon
                    g.TextRenderingHint = TextRenderingHint.AntiAlias;
                    g.SmoothingMode = SmoothingMode.AntiAlias;

                    foreach (var pu in GSE.WorkingTable.Units.Values)
                    {
                        if (pu.Identifier >= 0 && !UnitPalette.Instance().IsPipeUnit(pu))
                        {
                            // Sets each painted unit's SpecAngles to 0 on the unit itself; the
                            // value is not restored afterwards.
                            pu.SpecAngles = 0;
                            pu.Paint(g, 1.0f, pu.ShowName & shownames);
                        }
                    }

                    foreach (var p in GSE.WorkingTable.Pipes.Values)
                        p.Paint(g, 1.0f, true, false);

                    if (shownames)
                    {
                        foreach (var p in GSE.WorkingTable.Pipes.Values)
                        {
                            if (p.ShowName)
                                p.PaintName(g, 1.0f);
                        }
                    }

                    foreach (var popup in GSE.DrawingBoard.Popups)
                    {
                        // Only popups whose filler type id is "PipePopupFiller" are drawn.
                        if (popup.PopupFiller.GetTypeId() == "PipePopupFiller")
                            popup.Paint(g, popup.X, popup.Y, false);
                    }
                    SumoSettings.WorkingTableSettings.UseEMFImages = false;
                }
            }
            // The device context is released only after the metafile that uses it has been
            // disposed.
            graph.ReleaseHdc();
            graph.Dispose();
        }

        //FUNCTION FOR PLANT IMAGES
        public static void ExportPlantImage(string path, bool shownames = true, int maxdimension = 0, PlantImageType pit = PlantImageType.Normal)
        {
            var area = GSE.WorkingTable.GetPlantBoundaries();
            float scale = (pit == PlantImageType.HighRes) ? 16 : 1;
            var w = area.Width;
            var h = area.Height;

            if (maxdimension > 0)
            {
                if (w * scale > maxdimension)
                    scale = maxdimension / w;
                if (h * scale > maxdimension)
                    scale = maxdimension / h;
            }

            SumoSettings.WorkingTableSettings.UseEMFImages = true;//vector PU icon
            Bitmap bmp = null;
            if (pit == PlantImageType.Box)
                bmp = new Bitmap(maxdimension, maxdimension);
            else
                bmp = new Bitmap((int)(w * scale), (int)(h * scale));
            var g = Graphics.FromImage(bmp);
            g.TextRenderingHint = TextRenderingHint.AntiAlias;

            // Without names, the new 32-bit bitmap keeps its transparent background.
            if (shownames)
            {
                g.FillRectangle(SumoSettings.CommonColors.Br_Back, 0, 0, bmp.Width, bmp.Height);//bacground white if letters
            }

            if (pit == PlantImageType.Box)
            {
                // GDI+ prepends each transform, so points undergo them in reverse order: shift by
                // the area origin, centre on the area's middle, scale, then move to the bitmap
                // centre. The plant's centre lands on the square's centre.
                g.TranslateTransform(maxdimension * 0.5f, maxdimension * 0.5f);
                g.ScaleTransform(scale, scale);
                g.TranslateTransform(-w * 0.5f, -h * 0.5f);
                g.TranslateTransform(-area.Left, -area.Top);
            }
            else
            {
                // The area's top-left corner maps to pixel (0,0). The units are painted at zoom 1
                // because the Graphics transform already carries the scale.
                g.ScaleTransform(scale, scale);
                g.TranslateTransform(-area.Left, -area.Top);
            }

            g.SmoothingMode = SmoothingMode.AntiAlias;
            var zoom = 1.0f;
            foreach (var pu in GSE.WorkingTable.Units.Values)
            {
                if (pu.Identifier >= 0 && !UnitPalette.Instance().IsPipeUnit(pu))
                {
                    pu.SpecAngles = 0;
                    pu.Paint(g, zoom, pu.ShowName & shownames);
                }
            }

            foreach (var p in GSE.WorkingTable.Pipes.Values)
                p.Paint(g, zoom, true, false);

            if (shownames)
            {
                foreach (var p in GSE.WorkingTable.Pipes.Values)
                {
                    if (p.ShowName)
                        p.PaintName(g, zoom);
                }
            }

            foreach (var popup in GSE.DrawingBoard.Popups)
            {
                if (popup.PopupFiller.GetTypeId() == "PipePopupFiller")
                    popup.Paint(g, popup.X, popup.Y, false);
            }

            bmp.Save(path);
            bmp.Dispose();
            g.Dispose();
            SumoSettings.WorkingTableSettings.UseEMFImages = false;
        }

        /// <summary>
        /// Draws one unit at twice its size, centred in a bitmap of twice its size plus one pixel,
        /// with name, marks and no surroundings. The Errorous flag is added when the unit reports
        /// it is not working.
        /// </summary>
        private void ExportPUImage(ProcUnit pu, string path)
        {
            var bmp = new Bitmap((int)pu.Size.Width * 2 + 1, (int)pu.Size.Height * 2 + 1);
            var g = Graphics.FromImage(bmp);

            var flags = ProcUnit.PUPaintOptions.ShowName | ProcUnit.PUPaintOptions.Envless | ProcUnit.PUPaintOptions.ShowMarks;
                if (!pu.IsWorking()) flags |= ProcUnit.PUPaintOptions.Errorous;
            pu.PaintRec(g, pu.Size.Width * 2f * 0.5f, pu.Size.Height * 2f * 0.5f, pu.Size.Width * 2f, pu.Size.Height * 2f, 2.0f, flags);
            
            bmp.Save(path);
            bmp.Dispose();
            g.Dispose();
        }

        #endregion

    }
}
