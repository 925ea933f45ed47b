/*
 * Draws the plant on the working table as a Sankey chart: every pipe is repainted with a width
 * proportional to one simulated variable, and every regular process unit gets an arrow whose
 * halves are as wide as its total inflow and outflow. Each paint clears and rebuilds the per-port,
 * per-unit and per-pipe caches under DataLock, in this order: port and arrow directions, pipe
 * values with their shared maximum, port offsets, then painting. The same pass paints pipe IDs as
 * colours into an offscreen bitmap, which mouse hover reads back to find the pipe under the cursor
 * and show its value. Scroll bars come in through SetScrollBars; wheel zoom, middle-button
 * dragging and resizing keep the plant view's scroll offsets and the bars in step, and
 * ForceBoundaryFix limits them to the plant bounds plus a margin. The chosen symbol, unit, scaling
 * function and cap are written to and read back from a single XML element.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Xml;
using SumoGUITools;
using SumoGUITools.Support;
using AlriBex.Support;
using Sumo.GUI.Basic.Drawingboards;
using Sumo.GUI.Basic.ScrollBars;
using Sumo.GUI.Basic.ToolTips;
using Sumo.Logic.Plants;
using Sumo.Logic.Projects.V1;
using Sumo.Support;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.Logging;

namespace Sumo.GUI.Charts.SankeyCharts
{
    /// <summary>
    /// Drawingboard with maximum margins based on the plant size. Where maximum margin is a bit extended maximum plant size
    /// Forces maximum/minimum boundaries on scroll bars.
    /// Also it controls draggable spaces around plant view.
    /// </summary>
    internal partial class SankeyContainer : UserControl
    {

        #region Defs

        //* Properties and fields *//

        private System.Func<double,double>[] functions = new System.Func<double, double>[] { f_identity, f_logarithmic };

        /// <summary>
        /// The symbol is joined with each pipe through HumanToAsciiConversion.SumoName to form the
        /// engine variable name read for that pipe, so changing it also changes the header label.
        /// </summary>
        public string SankeySymbol
        {
            get => _sankeySymbol;
            set 
            { 
                _sankeySymbol = value;
                PositionHeaders();
            }
        }
        private string _sankeySymbol = "";
        /// <summary>
        /// Unit that engine values are converted into before scaling, and the text appended to the
        /// header, tooltips and painted numbers.
        /// </summary>
        public string MUnit
        {
            get => _mUnit;
            set
            {
                _mUnit = value;
                PositionHeaders();
            }
        }
        private string _mUnit = "";
        /// <summary>
        /// Formats the unscaled values painted on the pipes when ShowNumbers is on.
        /// </summary>
        private DecimalFormatter _formatter = new DecimalFormatter(3);
        /// <summary>
        /// Written by SelectPUMargin as the offset from a unit's location to the mouse.
        /// </summary>
        private Vector2D _dragVec = Vector2D.UnitX;
        public IFormatter Formatter { get; set; }
        // redraw even if not necessary
        public bool Redraw { get; set; }

        public BasicProject Project { get; set; }

        /// <summary>
        /// Thread saftey locking for plant view. 
        /// </summary>
        public Lock DataLock { get; private set; } = new Lock();

        /// <summary>
        /// One style object is shared by every generated pipe, so its MaxValue and Value are reset
        /// just before each pipe paints and hold that pipe's numbers only at that moment.
        /// </summary>
        private SankeyPipeStyle _sankey = new SankeyPipeStyle("Sankey");
        /// <summary>
        /// These three caches are keyed by the real plant objects and are cleared and rebuilt on
        /// every paint, so their contents reflect the last paint.
        /// </summary>
        private Dictionary<Connector, SankeyPortData> _portData = new Dictionary<Connector, SankeyPortData>();
        private Dictionary<ProcUnit, SankeyProcUnitData> _unitData = new Dictionary<ProcUnit, SankeyProcUnitData>();

        /// <summary>
        /// Exposes the live cache, so callers see the values of the most recent paint.
        /// </summary>
        public Dictionary<Pipe, SankeyPipeData> PipeData => _pipeData;
        private Dictionary<Pipe, SankeyPipeData> _pipeData = new Dictionary<Pipe, SankeyPipeData>();

        public DragEnum DraggingState => _dragging;
        DragEnum _dragging = DragEnum.None;

        /// <summary>
        /// Mouse position in table coordinates; _mposstart holds the table point where a
        /// middle-button drag began and _mrealpos the last position in control pixels.
        /// </summary>
        PointF _mpos = new PointF();
        PointF _mposstart = new PointF();
        Point _mrealpos = new Point();
        
        PlantView _plantview = null;
        DyScrollBar _hscrollbar = null;
        DyScrollBar _vscrollbar = null;
        /// <summary>
        /// Set while this class writes scroll bar values itself, so BasicDrawingBoard_Scroll does
        /// not feed those values back into the plant view.
        /// </summary>
        bool _ignorescroll = false;

        /// <summary>
        /// Static and shared, so every fill first sets the colour it needs.
        /// </summary>
        static SolidBrush _br = new SolidBrush(System.Drawing.Color.Black);

        /// <summary>
        /// Offscreen hit-test image the size of the control; pipes are painted into it in ID
        /// colours and SelectPipe reads pixels back. It is recreated on resize.
        /// </summary>
        Bitmap _pipebitmap = null;

        /// <summary>
        /// Toggled by clicking pb_numbers; when set, each pipe's converted value is painted beside
        /// it.
        /// </summary>
        public bool ShowNumbers { get; set; }

        /// <summary>
        /// Static, so the value is shared by every instance of the control.
        /// </summary>
        static float _drawingboardmovespeed = 30;

        //* Parameters *//

        public static float DrawingBoardMoveSpeed
        {
            get => _drawingboardmovespeed;
            set
            {
                // NaN is ignored and the previous value kept; any other value, infinity included,
                // is accepted.
                if (!float.IsNaN(value))
                    _drawingboardmovespeed = value;
            }
        }

        static float _drawingboardmovemargin = 20;

        public static float DrawingBoardMoveMargin
        {
            get => _drawingboardmovemargin;
            set
            {
                if (!float.IsNaN(value))
                    _drawingboardmovemargin = value;
            }
        }

        #endregion

        #region Constructor and Init


        /// <summary>
        /// Constructor of SankeyContainer
        /// </summary>
        public SankeyContainer()
        {
            // Init must run after InitializeComponent, because it sizes the hit-test bitmap from
            // Width and Height and sets the header label.
            InitializeComponent();
            Init();
            SankeySymbol = "Q";
            DoubleBuffered = true;
            MouseWheel += SankeyContainer_MouseWheel;
            Formatter = new DecimalFormatter();
            GSE.Engine.SystemStateLoaded.RegisterProject(Engine_SystemStateLoaded);
            // Selecting the first entry makes paint use the identity function until the user or
            // FromXML picks another.
            cb_function.SelectedIndex = 0;
            HoverFocusHelper.RegisterControl(this, null);

            LanguageSupport.Instance().AddControl(cb_cap, LanguageSupport.ControlText, "@TR_SANKEY_CAPPEDAT");
            LanguageSupport.Instance().LanguageChanged.RegisterProject(SankeyContainer_LanguageChanged);
            // Called once directly so the designer's combo items are replaced with translated
            // names before the control is first shown.
            SankeyContainer_LanguageChanged(this, EventArgs.Empty);
        }

        private void SankeyContainer_LanguageChanged(object sender, EventArgs e)
        {
            // The selection is saved and restored around Clear; the item order must stay identity
            // then logarithmic, because the index picks from the functions array.
            int selected = cb_function.SelectedIndex;
            cb_function.Items.Clear();
            cb_function.Items.Add(LanguageSupport.Instance().Translate("@TR_SANKEY_IDENTITY"));
            cb_function.Items.Add(LanguageSupport.Instance().Translate("@TR_SANKEY_LOGARITHMIC"));
            cb_function.SelectedIndex = selected;
        }

        /// <summary>
        /// Sets the header label, then lines up the combo, the cap checkbox and the maximum field
        /// to its right, each vertically centred on the label's middle and separated by 10 pixels
        /// times the DPI scale (15 pixels at a scale of 1.5). Calls from other threads are
        /// marshalled to the UI thread.
        /// </summary>
        private void PositionHeaders()
        {
            if (InvokeRequired)
            {
                Invoke((MethodInvoker)delegate () { PositionHeaders(); });
                return;
            }
            string symbol;
            string tochange = SankeySymbol;
            // When variables are shown by name, the label takes the formatted name of the last
            // pipe that has a matching variable; otherwise it shows the raw symbol.
            if (SumoSettings.GUISettings.VariableIdentifier == SumoSettings.VarIdentifier_e.Name && GSE.Engine.Core.Variables != null)
            {
                // Every pipe is checked and the last one with a matching variable wins; if none
                // matches, the raw symbol stays.
                foreach (Pipe pipe in GSE.WorkingTable.Pipes.Values)
                {
                    symbol = HumanToAsciiConversion.SumoName(pipe, SankeySymbol);
                    if (GSE.Engine.Core.Variables.ContainsKey(symbol))
                        tochange = GSE.Engine.Core.Variables[symbol].FormattedName;
                }
            }
            lb_variable.Text = $"{tochange} ({MUnit})";
            int offset = (int)(Constants.DPI.DPIScale * 10);
            int middeYoffset = lb_variable.Top + lb_variable.Height / 2;

            cb_function.Left = lb_variable.Right + offset;
            cb_function.Top = middeYoffset - cb_function.Height / 2;

            cb_cap.Left = cb_function.Right + offset;
            cb_cap.Top = middeYoffset - cb_cap.Height / 2;

            nud_max.Left = cb_cap.Right + offset;
            nud_max.Top = middeYoffset - nud_max.Height / 2;
            
        }

        /// <summary>
        /// Initialise this drawing board view.
        /// </summary>
        public void Init()
        {
            // A new PlantView replaces any previous one, so zoom and scroll offsets start again
            // from its defaults.
            _plantview = new PlantView(GSE.WorkingTable);
            LanguageSupport.Instance();
            SankeySymbol = "Q";
            // The unit starts as whatever the converter currently maps the in-code flow unit
            // m3.d-1 to.
            MUnit = UnitConverter.MasterInstance.GetCurrentUnitForInCodeUnit("m3.d-1");
            _pipebitmap = new Bitmap(Width, Height);
            Load += SankeyContainer_Load;
        }

        private void SankeyContainer_Load(object sender, EventArgs e)
        {
            // Headers go first so cb_function.Bottom is final before ZoomToPlantView uses it to
            // reserve space.
            PositionHeaders();
            ZoomToPlantView();
        }

        #endregion

        public void Engine_SystemStateLoaded(object sender, Support.EventArguments.StringEventArgs e)
        {
            // Forced, so the chart repaints with the new state even when Redraw is false.
            PleaseRefresh(true);
        }

        #region User Interface

        private void nud_max_ValueChanged(object sender, EventArgs e)
        {
            // The cap, function and maximum are only read during paint, so a repaint is all a
            // change needs.
            Refresh();
        }

        private void cb_cap_CheckedChanged(object sender, EventArgs e)
        {
            nud_max.Enabled = cb_cap.Checked;
            Refresh();
        }

        private void cb_function_SelectedIndexChanged(object sender, EventArgs e)
        {
            Refresh();
        }

        public void Reset()
        {
        }

        /// <summary>
        /// Zooms only while Ctrl is held. The zoom grows by Delta times ZoomStep times
        /// MouseWheelMultiplier; with a delta of 120 and a step product of 0.001, the zoom rises by
        /// 0.12.
        /// </summary>
        private void SankeyContainer_MouseWheel(object sender, MouseEventArgs e)
        {
            if ((ModifierKeys & Keys.Control) != 0)
            {
                _mrealpos = e.Location;
                _mpos = _plantview.TableCoords(e.X, e.Y);
                switch (SumoSettings.GUISettings.ZoomType)
                {
                    // TopLeftCorner zooms around the table origin; every other setting zooms
                    // around the table point under the cursor.
                    case ZoomType.TopLeftCorner:
                        _plantview.ZoomAt(0, 0, _plantview.Zoom + e.Delta * SumoSettings.GUISettings.ZoomStep * SumoSettings.GUISettings.MouseWheelMultiplier);
                        break;
                    default:
                        _plantview.ZoomAt(_mpos.X, _mpos.Y, _plantview.Zoom + e.Delta * SumoSettings.GUISettings.ZoomStep * SumoSettings.GUISettings.MouseWheelMultiplier);
                        break;
                }
                // The bars are set from the plant view here, so the scroll handler must not copy
                // them back.
                _ignorescroll = true;
                _hscrollbar.Value = _plantview.ScrollHorizontal;
                _vscrollbar.Value = _plantview.ScrollVertical;
                _ignorescroll = false;
                // After the zoom the same pixel maps to a different table point, so the mouse
                // table position is recomputed.
                _mpos = _plantview.TableCoords(e.X, e.Y);
                ForceBoundaryFix();
                PleaseRefresh();
            }
        }


        /// <summary>
        /// Copies the bar values into the plant view and recomputes the table point under the last
        /// known mouse pixel.
        /// </summary>
        private void BasicDrawingBoard_Scroll(object sender, EventArgs e)
        {
            if (_ignorescroll) return;
            _plantview.ScrollHorizontal = _hscrollbar.Value;
            _plantview.ScrollVertical = _vscrollbar.Value;
            _mpos = _plantview.TableCoords(_mrealpos.X, _mrealpos.Y);
            ForceBoundaryFix();
            PleaseRefresh();
        }

        /// <summary>
        /// Main paint event
        /// </summary>
        private void SankeyContainer_Paint(object sender, PaintEventArgs e)
        {
            // Save graphics state.
            if (GSE.WorkingTable != null)
            {
                e.Graphics.Save();

                paintUnitsAndPipes(e.Graphics, _plantview);

                // The run's horizontal name is drawn only when run metadata exists and more than
                // one run is present.
                if(GSE.Engine.CurrentMeta != null && GSE.Simulate.Runs.Count > 1)
                {
                    e.Graphics.DrawString(GSE.Engine.CurrentMeta.HorizontalName, Font, SumoSettings.CommonColors.Br_Black, 5, 0);
                }
            }
        }

        #endregion

        #region Sankey Drawing

        /// <summary>
        /// Index 0 and 1 of the functions array, matching the combo order. The logarithm is
        /// natural: 1 maps to 0, values below 1 go negative, and 0 maps to negative infinity.
        /// </summary>
        private static Func<double, double> f_identity = (double x) => x;
        private static Func<double, double> f_logarithmic = (double x) => Math.Log(x);

        /// <summary>
        /// Each port's GUIPos lies in a 0 to 100 square cut by its diagonals: the top triangle
        /// points up (negative Y), the bottom triangle down, and the rest left when X is below 50,
        /// otherwise right. For example (50, 5) points up and (10, 50) points left. Mirroring flips
        /// one axis, then Right() is applied once per rotation step.
        /// </summary>
        private void CalculateDirections(ProcUnit pu)
        {
            SankeyProcUnitData data = new SankeyProcUnitData();
            _unitData[pu] = data;
            foreach (Connector port in pu.Connectors)
            {
                Vector2D direction = Vector2D.UnitX;
                if (port.GUIPos.Y < port.GUIPos.X && port.GUIPos.Y < 100 - port.GUIPos.X)
                {
                    direction = -1 * Vector2D.UnitY;
                }
                else if (port.GUIPos.Y > port.GUIPos.X && port.GUIPos.Y > 100 - port.GUIPos.X)
                {
                    direction = Vector2D.UnitY;
                }
                else if (port.GUIPos.X < 50)
                {
                    direction = -1 * Vector2D.UnitX;
                }

                // Transform vector based on mirroring and rotating

                if (pu.HorizontalMirror)
                {
                    direction = new Vector2D(-direction.X, direction.Y);
                }
                if (pu.VerticalMirror)
                {
                    direction = new Vector2D(direction.X, -direction.Y);
                }

                for(int i = 0; i < pu.Rotates; i++)
                {
                    direction = direction.Right();
                }

                // Each real port gets a generated copy at the same GUI position; generated pipes
                // attach to these copies, so the real connectors and their pipes are left
                // untouched.
                var pdata = new SankeyPortData();
                pdata.Port = port;
                pdata.GeneratedPort = new Connector(pu, port.OriginalName, port.Phase, port.CType, "", 0);
                pdata.GeneratedPort.SetGUIPos(port.GUIPos.X, port.GUIPos.Y, port.Direction);
                _portData[port] = pdata;
                pdata.ArrowDir = direction;
            }

            // The unit's arrow follows the direction of its SankeyPort and is reversed when the
            // first connector is an input. With a horizontal arrow the position becomes
            // (Location.X / 2, port Y); with a vertical one it becomes (port X / 2, Location.Y).
            // Units without connectors or a SankeyPort point right from (Location.X / 2,
            // Location.Y).
            if(pu.Connectors.Count > 0 && pu.SankeyPort != null)
            { 
                data.ArrowDir = _portData[pu.SankeyPort].ArrowDir;
                Connector port = pu.Connectors[0];
                if (port.CType == ConIO.Inp)
                    data.ArrowDir *= -1;
                data.ArrowPos = new Vector2D(
                    0.5f * (port.AbsPos.X * (1 - Math.Abs(data.ArrowDir.X)) + pu.Location.X * Math.Abs(data.ArrowDir.X)),
                    port.AbsPos.Y * (1 - Math.Abs(data.ArrowDir.Y)) + pu.Location.Y * Math.Abs(data.ArrowDir.Y));
            }
            else
            {
                data.ArrowDir = Vector2D.UnitX;
                data.ArrowPos = new Vector2D(pu.Location.X * 0.5f, pu.Location.Y);
            }

            // CompareValue is the angle between the unit arrow and the port direction, with input
            // directions reversed so inflow and outflow along the arrow measure alike before the
            // ports are sorted.
            foreach (Connector port in pu.Connectors)
            {
                var pdata = _portData[port];
                if(port.CType == ConIO.Outp)
                    pdata.CompareValue = data.ArrowDir.Angle(pdata.ArrowDir);
                else
                    pdata.CompareValue = data.ArrowDir.Angle(-1f * pdata.ArrowDir);
            }
        }

        /// <summary>
        /// Builds a generated pipe that copies the real pipe's geometry and links the generated
        /// ports. Its value stays 1 unless a model is loaded and a REAL variable exists. If so, the
        /// value is converted to MUnit and kept unscaled as NativeValue, then capped, raised to at
        /// least 0, passed through the chosen function, and used to raise the running maximum.
        /// Example: 250 with a cap of 200 and the logarithm gives NativeValue 250 and
        /// CalculatedValue about 5.30.
        /// </summary>
        private double CalculatePipe(Pipe pipe, double sankey_max)
        {
            string variableName = HumanToAsciiConversion.SumoName(pipe, SankeySymbol);
            double val = 1;
            var data = new SankeyPipeData();
            _pipeData[pipe] = data;
            data.NativeValue = 0;
            data.GeneratedPipe = new Pipe();

            data.GeneratedPipe.Parent = pipe.Parent;
            data.GeneratedPipe.Identifier = pipe.Identifier;

            data.GeneratedPipe.PipeStyle = _sankey;

            Connector input = _portData[pipe.Input].GeneratedPort;
            Connector output = _portData[pipe.Output].GeneratedPort;

            data.GeneratedPipe.InputDir = pipe.InputDir;
            data.GeneratedPipe.OutputDir = pipe.OutputDir;
            data.GeneratedPipe.InputStart = pipe.InputStart;
            data.GeneratedPipe.OutputStart = pipe.OutputStart;

            data.GeneratedPipe.Input = input;
            data.GeneratedPipe.Output = output;

            // Registering the generated pipe on both generated ports is what lets
            // CalculateProcessUnits reach it through port.Pipes.
            input.Pipes.Add(data.GeneratedPipe);
            output.Pipes.Add(data.GeneratedPipe);

            
            if (GSE.Engine.IsModelLoaded && GSE.Engine.Core.Variables.ContainsKey(variableName))
            {
                Engine.Variable variable = GSE.Engine.Core.Variables[variableName];
                if (variable.Type == Engine.CType_e.REAL)
                {
                    val = GSE.Engine.GetCurrentValue(variable.FullName);
                    try
                    {
                        val = UnitConverter.MasterInstance.FromInCode(val, MUnit, variable.InCodeUnit);
                        data.NativeValue = val;
                        if (cb_cap.Checked && val > (double)nud_max.Value) val = (double)nud_max.Value;
                        if (val < 0) val = 0;
                        val = functions[cb_function.SelectedIndex]((double) val);
                        if (val > sankey_max) sankey_max = val;
                    }
                    catch (Exception)
                    {
                        // A failed conversion or function yields a zero width and a NaN native
                        // value, so the pipe still draws and the hover shows NaN.
                        val = 0;
                        data.NativeValue = double.NaN;
                    }
                }
            }

            data.CalculatedValue = val;
            // The maximum starts at 1 in the caller, so when every value is below 1 widths are
            // relative to 1 instead of to the largest pipe.
            return sankey_max;  
        }

        /// <summary>
        /// Each port width is its first pipe's value times widthMulti, which is the maximum pipe
        /// width divided by the largest value; with a maximum width of 40 and a largest value of
        /// 500, a value of 250 gives 20. Inputs and outputs are summed separately to size the
        /// arrow's two halves.
        /// </summary>
        private void CalculateProcessUnits(ProcUnit pu, double widthMulti)
        {
            SankeyProcUnitData punit = _unitData[pu];
            punit.WidthIn = 0;
            punit.WidthOut = 0;
            
            List<SankeyPortData> ports = new List<SankeyPortData>();

            foreach (Connector port in pu.Connectors)
            {
                SankeyPortData portData = _portData[port];
                ports.Add(portData);
                if (port.Pipes.Count > 0)
                {
                    var data = _pipeData[port.Pipes[0]];
                    double width = data.CalculatedValue * widthMulti;

                    // NaN or infinite widths, such as from the logarithm of zero, fall back to
                    // half the maximum pipe width.
                    if (double.IsNaN(width) || double.IsInfinity(width))
                        width = SumoSettings.SankeySettings.SankeyPipeMaxWidth * 0.5;
                    portData.Width = (float)width;

                    if (port.CType == ConIO.Inp)
                        punit.WidthIn += width;
                    else
                        punit.WidthOut += width;
                }
            }

            ports.Sort(); // Sort ports by their angle respectively

            // Ports are stacked side by side across the arrow, starting at minus half the total.
            // For input widths 10 and 30 the running offset starts at -20, the first centre falls
            // at -15, then the offset moves to -10 and the second centre falls at +5.
            double inp = -punit.WidthIn * 0.5; 
            double outp = -punit.WidthOut * 0.5;

            Vector2D dir = punit.ArrowDir;
            Vector2D dirRight = punit.ArrowDir.Right();

            foreach (SankeyPortData port in ports)
            {
                double halfwidth = port.Width * 0.5;
                if (port.Port.CType == ConIO.Inp)
                {
                    inp += halfwidth;
                    // Inputs sit on the upstream edge, half the ArrowWidth behind the arrow
                    // position; outputs sit on the downstream edge and take the opposite side
                    // offset.
                    port.GeneratedPort.AbsPos = punit.ArrowPos -
                        punit.ArrowWidth * 0.5f * dir +
                        dirRight * (float)inp;
                    inp += halfwidth;
                }
                else
                {
                    outp += halfwidth;
                    port.GeneratedPort.AbsPos = punit.ArrowPos +
                        punit.ArrowWidth * 0.5f * dir -
                        dirRight * (float)outp;
                    outp += halfwidth;
                }
            }
        }

        /// <summary>
        /// D becomes half the ArrowWidth along the zoomed direction and N the half-length zoomed
        /// normal, so each overlay is a band as wide as the summed inflow or outflow covering one
        /// half of the arrow. N is then scaled by the ArrowWidth for the six-cornered arrow shape,
        /// drawn only for units with the Sankey role.
        /// </summary>
        private void DrawArrow(Graphics gr, ProcUnit pu, float zoom)
        {
            SankeyProcUnitData punit = _unitData[pu];
            float W = punit.ArrowWidth;
            Vector2D A = zoom * _unitData[pu].ArrowPos;
            Vector2D D = punit.ArrowDir;


            _br.Color = SumoSettings.SankeySettings.SankeyPipeColor;

            D *= zoom;
            Vector2D N = D.Right();
            D *= 0.5f * W;
            N *= 0.5f;
            
            using (GPWrapper gp = new GPWrapper())
            {
                // Inflow overlay
                gp.Start(A - D + N * (float)punit.WidthIn);
                gp.LineTo(A + N * (float)punit.WidthIn);
                gp.LineTo(A - N * (float)punit.WidthIn);
                gp.LineTo(A - D - N * (float)punit.WidthIn);
                gr.FillPath(_br, gp.ClosePath());


                // Outflow overlay
                gp.Start(A + D + N * (float)punit.WidthOut);
                gp.LineTo(A + N * (float)punit.WidthOut);
                gp.LineTo(A - N * (float)punit.WidthOut);
                gp.LineTo(A + D - N * (float)punit.WidthOut);
                gr.FillPath(_br, gp.ClosePath());

                N *= W;
                if (pu.Rule_SankeyRole)
                {
                    // Arrow
                    gp.Start(A - 0.5f * D);
                    gp.LineTo(A - D + N);
                    gp.LineTo(A + N + D * 0.5f);
                    gp.LineTo(A + D);
                    gp.LineTo(A - N + D * 0.5f);
                    gp.LineTo(A - D - N);

                    _br.Color = SumoSettings.SankeySettings.SankeyPUArrowColor;
                    gr.FillPath(_br, gp.ClosePath());
                }
            }
            // The name is centred horizontally and drawn above the arrow position, one zoomed
            // ArrowWidth plus the text height up.
            if (pu.ShowName)
            {
                _br.Color = Color.Black;
                SizeF measured = gr.MeasureString(pu.VisibleName, SumoGUITools.GUIUtility.DefaultFont);
                Vector2D offset = new Vector2D(measured.Width * 0.5f, measured.Height);
                gr.DrawString(pu.VisibleName, SumoGUITools.GUIUtility.DefaultFont, _br, A - W * zoom * Vector2D.UnitY - offset);
            }
        }

        /// <summary>
        /// Draw plant view.
        /// </summary>
        /// <param name="gr">WinForms graphics</param>
        /// <param name="plantview">Table to draw</param>
        public void paintUnitsAndPipes(Graphics gr, PlantView plantview)
        {
            // All work runs under DataLock. The steps depend on each other: directions fill the
            // port cache CalculatePipe reads, pipe values give the maximum CalculateProcessUnits
            // needs, and port positions must be set before generated pipes paint between them.
            DataLock.Protect(delegate ()
            {

                double sankey_max = 1;
                // The hit-test bitmap is cleared to black and shifted by the same scroll offset as
                // the screen, so its pixels line up with control coordinates.
                Graphics gm = Graphics.FromImage(_pipebitmap);
                _br.Color = Color.Black;
                gm.FillRectangle(_br, 0, 0, _pipebitmap.Width, _pipebitmap.Height);

                float zoom = 1.0f;
                gr.TranslateTransform(-plantview.ScrollHorizontal, -plantview.ScrollVertical);
                gm.TranslateTransform(-plantview.ScrollHorizontal, -plantview.ScrollVertical);

                GSE.Settings.INI.GetBoolean("ScaleText", false);
                zoom = plantview.Zoom;
                gr.SmoothingMode = SmoothingMode.AntiAlias;
                gr.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;

                _portData.Clear();
                _unitData.Clear();
                _pipeData.Clear();

                foreach (ProcUnit pu in GSE.WorkingTable.Units.Values)
                {
                    CalculateDirections(pu);
                }

                foreach (Pipe pipe in GSE.WorkingTable.Pipes.Values)
                {
                    sankey_max = CalculatePipe(pipe, sankey_max);
                }

                foreach (ProcUnit pu in GSE.WorkingTable.Units.Values)
                {
                    CalculateProcessUnits(pu, SumoSettings.SankeySettings.SankeyPipeMaxWidth / sankey_max);
                }

                foreach (Pipe pipe in GSE.WorkingTable.Pipes.Values)
                {
                    var data = _pipeData[pipe];

                    _sankey.MaxValue = (float)sankey_max;
                    _sankey.Value = (float)data.CalculatedValue;
                    // The selected pipe is painted highlighted; the same pipe is also drawn into
                    // the hit-test bitmap in its ID colour.
                    data.GeneratedPipe.Paint(gr, zoom, false, pipe == plantview.SelectedPipe);
                    data.GeneratedPipe.PipeStyle.DrawPipeID(gm, zoom, pipe, 1.2f);
                }

                foreach (ProcUnit pu in GSE.WorkingTable.Units.Values)
                {
                    // Only regular units get an arrow and name.
                    if (pu.Shared.MultiPU.ProcUnitType == ProcUnitType.Regular)
                    {
                        DrawArrow(gr, pu, zoom);
                    }
                }

                if (ShowNumbers)
                {
                    foreach (Pipe pipe in GSE.WorkingTable.Pipes.Values)
                    {
                        var data = _pipeData[pipe];
                        data.GeneratedPipe.PaintName(gr, zoom, _formatter.Format(data.NativeValue) + MUnit);
                    }
                }
                gm.Dispose();
            });
        }

        /// <summary>
        /// Maps a control pixel to a pipe by reading the hit-test bitmap colour and turning it into
        /// an ID. Pixels outside the bitmap, negative IDs and IDs not in the table all return null.
        /// </summary>
        public Pipe SelectPipe(int x, int y)
        {
            if (x >= _pipebitmap.Width || x < 0 || y >= _pipebitmap.Height || y < 0) return null;
            Color col = _pipebitmap.GetPixel(x, y);
            int id = DConv.IDFromColor(col);
            if (id >= 0)
            {
                if (GSE.WorkingTable.Pipes.ContainsKey(id))
                {
                    return GSE.WorkingTable.Pipes[id];
                }
            }
            return null;
        }

        /// <summary>
        /// Hovering selects the pipe under the mouse and shows its unscaled value in a tooltip; a
        /// repaint happens only when the selection changed, which moves the highlight.
        /// </summary>
        private void MsMove_None(float curx, float cury)
        {
            Connector oldselC = _plantview.SelectedConn;
            Pipe oldselP = _plantview.SelectedPipe;

            _plantview.SelectedPipe = SelectPipe(_mrealpos.X, _mrealpos.Y);
            if (_plantview.SelectedPipe != null)
            {
                ToolTipWindow.ShowToolTip(SankeySymbol, $"{ _pipeData[_plantview.SelectedPipe].NativeValue} {MUnit}", -5, -5, 5, 5);
            }

            if (oldselP != _plantview.SelectedPipe)
            {
                Refresh();
            }
        }

        #endregion

        #region Mouse Control and Dragging

        private void SankeyContainer_MouseMove(object sender, MouseEventArgs e)
        {
            // Both positions are stored first because the hover and drag handlers read them.
            _mrealpos = e.Location;
            _mpos = _plantview.TableCoords(e.X, e.Y);
            switch (_dragging)
            {
                case DragEnum.None:
                    MsMove_None(e.X, e.Y);
                    break;
                
                case DragEnum.DragBoard:
                    MsMove_DragBoard(e.Location);
                    break;
            } 
        }

        /// <summary>
        /// Scrolls by the mouse travel since the drag start, converted to pixels by the zoom, so
        /// the plant follows the cursor. Redraw is off while the bars change so each scroll handler
        /// call skips its repaint, leaving a single refresh at the end.
        /// </summary>
        private void MsMove_DragBoard(Point realmousepos)
        {
            Redraw = false;
            if (_hscrollbar != null) _hscrollbar.Value -= (int)((_mpos.X - _mposstart.X) * _plantview.Zoom);
            if (_vscrollbar != null) _vscrollbar.Value -= (int)((_mpos.Y - _mposstart.Y) * _plantview.Zoom);
            _mpos = _plantview.TableCoords(realmousepos.X, realmousepos.Y);
            Redraw = true;
            PleaseRefresh();
        }

        private void SankeyContainer_MouseDown(object sender, MouseEventArgs e)
        {
            _mrealpos = e.Location;
            _mpos = _plantview.TableCoords(e.X, e.Y);
            // Only the middle button starts board dragging, and only when no drag is active.
            if (e.Button == MouseButtons.Middle && _dragging == DragEnum.None)
            {
                _dragging = DragEnum.DragBoard;
                _mposstart = _mpos;
            }
        }
        

        /// <summary>
        /// Returns a selected unit when the table point lies within 20 units of its bounds and
        /// farther from its location than half its diagonal. For a 40 by 30 unit the diagonal is
        /// 50, so the point must be more than 25 away. _dragVec is updated for every unit whose
        /// margin contains the point.
        /// </summary>
        private ProcUnit SelectPUMargin(PointF mpos)
        {
            foreach (ProcUnit pu in _plantview.SelectedUnits)
            {
                if (mpos.X > pu.Left - 20 && mpos.Y > pu.Top - 20 && mpos.X < pu.Left + pu.Width + 20 && mpos.Y < pu.Top + pu.Height + 20)
                {
                    _dragVec = (Vector2D)mpos - (Vector2D)pu.Location;
                    if (_dragVec.Length * _dragVec.Length * 4 > pu.Width * pu.Width + pu.Height * pu.Height)
                    {
                        return pu;
                    }
                }
            }
            return null;
        }

        private void SankeyContainer_MouseUp(object sender, MouseEventArgs e)
        {
            // Releasing the middle button ends the drag and reapplies the scroll limits; any
            // button release then asks for a refresh.
            if (e.Button == MouseButtons.Middle)
            {
                if (_dragging == DragEnum.DragBoard)
                {
                    _dragging = DragEnum.None;
                }
                ForceBoundaryFix();
            }
            PleaseRefresh();
        }

        #endregion


        #region Control boundaries

        /// <summary>
        /// Zooms drawing board to collium plant view (that is visible)
        /// </summary>
        public void ZoomToPlantView()
        {
            Redraw = false;
            RectangleF boundaries = GSE.WorkingTable.GetPlantBoundaries();
            float scaleW = 2 * this.Width / boundaries.Width;
            float scaleH = (this.Height - cb_function.Bottom * 2) / boundaries.Height;
            float scale = scaleH < scaleW ? scaleH : scaleW;
            _plantview.ZoomAt(0, 0, scale);
            PointF p = new PointF(boundaries.Left * 0.5f + boundaries.Width * 0.25f, boundaries.Top + boundaries.Height * 0.5f);
            JumpToPoint(p);
            PleaseRefresh(true);
        }

        /// <summary>
        /// Force all object to be within boundaries
        /// </summary>
        public void ForceBoundaryFix()
        {
            // Does nothing while hidden. Limits are the plant bounds plus 10% on each side in
            // zoomed pixels, and the maximum subtracts the control size. With left 0, width 1000,
            // zoom 0.5 and control width 400, the horizontal range is -50 to 150.
            if (!Visible) { return; }
            RectangleF boundaries = GSE.WorkingTable.GetPlantBoundaries();
            float t = boundaries.Top - boundaries.Height * 0.1f;
            float l = boundaries.Left - boundaries.Width * 0.1f;
            float b = boundaries.Bottom + boundaries.Height * 0.1f;
            float r = boundaries.Right + boundaries.Width * 0.1f;
            if (_hscrollbar != null)
            {
                _hscrollbar.ViewArea = Width * _plantview.Zoom;
                _hscrollbar.PreferredMinimum = l * _plantview.Zoom;
                _hscrollbar.PreferredMaximum = r * _plantview.Zoom - Width;
            }
            if (_vscrollbar != null)
            {
                _vscrollbar.ViewArea = Height * _plantview.Zoom;
                _vscrollbar.PreferredMinimum = t * _plantview.Zoom;
                _vscrollbar.PreferredMaximum = b * _plantview.Zoom - Height;
            }
        }

        /// <summary>
        /// Handlers and attachments are removed from the previous bars so they stop driving this
        /// view. New bars are unbounded, start at the plant view offsets and get limits from
        /// ForceBoundaryFix. Only the horizontal bar is set to wheel-shift.
        /// </summary>
        public void SetScrollBars(DyScrollBar hscroll, DyScrollBar vscroll)
        {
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
                _hscrollbar.SmallChange = 20;
                _hscrollbar.AttachedToControl = this;
                _hscrollbar.Bounded = false;
                _hscrollbar.Value = _plantview.ScrollHorizontal;
                _hscrollbar.ValueChanged.RegisterProject(BasicDrawingBoard_Scroll);
                _hscrollbar.WheelShift = true;
            }
            if (_vscrollbar != null)
            {
                _vscrollbar.SmallChange = 20;
                _vscrollbar.AttachedToControl = this;
                _vscrollbar.Bounded = false;
                _vscrollbar.Value = _plantview.ScrollVertical;
                _vscrollbar.ValueChanged.RegisterProject(BasicDrawingBoard_Scroll);
                _vscrollbar.WheelShift = false;
            }
            ForceBoundaryFix();
        }

        #endregion

        #region Refresh control

        public void PleaseRefresh(bool forcerefresh = false)
        {
            // A forced request leaves Redraw true for later calls. Without it, nothing repaints
            // while Redraw is false; calls from other threads wait for the UI thread through
            // Invoke.
            Redraw |= forcerefresh;
            if (Redraw)
            {
                if (InvokeRequired)
                {
                    Invoke((MethodInvoker)delegate () { Refresh(); });
                }
                else
                {
                    Refresh();
                }
            }
        }
        #endregion

        #region Project Serialization

        public void ObjectXML(IStringBuilder sbuilder, string tab)
        {
            // Writes one self-closing element whose attribute names must match those FromXML
            // reads.
            ProjectXmlHelper.StartXmlTag(sbuilder, "sankey");
            ProjectXmlHelper.AddXmlParam(sbuilder, "sumosymbol", SankeySymbol);
            ProjectXmlHelper.AddXmlParam(sbuilder, "munit", MUnit);
            ProjectXmlHelper.AddXmlParam(sbuilder, "func", cb_function.SelectedIndex.ToString());
            ProjectXmlHelper.AddXmlParam(sbuilder, "cap", cb_cap.Checked.ToString());
            ProjectXmlHelper.AddXmlParam(sbuilder, "max", nud_max.Value.ToString());
            sbuilder.Append($"/>\n");
        }

        public void FromXML(XmlNode node, WorkingTable table)
        {
            // Missing attributes fall back to defaults. The setters and the combo and checkbox
            // handlers re-lay the headers and repaint, and checking the cap enables nud_max. The
            // stored maximum must fit nud_max's range, whose minimum is left at zero.
            SankeySymbol = ProjectXmlHelper.ReadParamString(node, "sumosymbol", "Q");
            MUnit = ProjectXmlHelper.ReadParamString(node, "munit", "!!SystemDefault!!");
            cb_function.SelectedIndex = ProjectXmlHelper.ReadParamInt(node, "func", 0);
            cb_cap.Checked = ProjectXmlHelper.ReadParamBool(node, "cap", false);
            nud_max.Value = (decimal)ProjectXmlHelper.ReadParamDouble(node, "max", 0.0);
        }

        #endregion

        private void SankeyContainer_Resize(object sender, EventArgs e)
        {
            
            try
            {
                GSE.Logger.LogDebug("GUI_OPERATION", "RESIZE: sankey");
                // Zero sizes, a missing table or missing plant view leave everything unchanged;
                // otherwise the bitmap is rebuilt at the new size and the plant refitted.
                if (Width <= 0 || Height <= 0 || GSE.WorkingTable == null || _plantview == null) { return; }
                if (_pipebitmap != null) { _pipebitmap.Dispose(); }
                _pipebitmap = new Bitmap(Width, Height);
                ZoomToPlantView();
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

        #region Userinterface support

        protected void JumpToPoint(PointF center)
        {
            // Shifts the scroll offsets by the distance between the table point at the control
            // centre and the target, times the zoom. Both scroll bars are written directly, so
            // SetScrollBars must have supplied them.
            PointF realcenter = _plantview.TableCoords(Width * 0.5f, Height * 0.5f);
            _plantview.ScrollHorizontal -= (int)((realcenter.X - center.X) * _plantview.Zoom);
            _plantview.ScrollVertical -= (int)((realcenter.Y - center.Y) * _plantview.Zoom);
            _ignorescroll = true;
            _hscrollbar.Value = _plantview.ScrollHorizontal;
            _vscrollbar.Value = _plantview.ScrollVertical;
            _ignorescroll = false;
        }

        #endregion

        #region Api support methods

        public void UpdateFromEngine(Engine.ProtoEngine engine)
        {
            // Re-resolving the headers picks up variable names from a newly loaded model.
            PositionHeaders();
        }

        public void RegisterListeners(bool simStart)
        {
        }
        #endregion

        #region Events

        private void pb_numbers_MouseEnter(object sender, EventArgs e)
        {
            PictureBox pictureBox = (PictureBox)sender;
            pictureBox.BackColor = System.Drawing.Color.LightBlue;
            Point mousePosition = pb_numbers.PointToClient(Cursor.Position);
            // The tooltip is anchored to the picture box, with the cursor position given relative
            // to it.
            ToolTipWindow.ShowToolTip("", LanguageSupport.Instance().Translate("@TR_SANKEYCHART_TOOLTIP_NUMBERS"), 0, 0, pb_numbers.Width, pb_numbers.Height, mousePosition.X, mousePosition.Y);
        }

        private void pb_numbers_MouseLeave(object sender, EventArgs e)
        {
            PictureBox pictureBox = (PictureBox)sender;
            // After hovering, the box colour shows whether numbers are on.
            pictureBox.BackColor = ShowNumbers ? System.Drawing.Color.Blue : System.Drawing.Color.White;
        }

        private void pb_numbers_Click(object sender, EventArgs e)
        {
            ShowNumbers = !ShowNumbers;
            // Not forced, so the change appears only when Redraw is already true.
            PleaseRefresh();
        }

        #endregion
        
        #region Current Externals
        public void UnregisterListeners()
        {
        }

        #region Dispose

        /// <summary>
        /// Used to Dispose all entries into the table.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            // The hit-test bitmap is disposed whether or not disposing is true.
            _pipebitmap.Dispose();
            base.Dispose(disposing);
        }

        #endregion


        #endregion
    }
}
