/*
 * Routes and draws a pipe between an input and an output connector, and keeps its name, label and
 * layout in step with the parent table. Paint turns each connector's direction into drawing space
 * and picks a straight, U-shaped or L-shaped route from how the two directions relate. It then
 * hands the segments to the PipeStyle as DrawPipeStart, several DrawPipeAdd calls, DrawPipeFinish
 * and DrawGrabPoint. The route fills _pInp, _pOut and _point, and the drag, label and drag-point
 * members read those afterwards, so they reflect the last Paint. Name and Label live in the parent
 * table's unit record at index Identifier or on an external-port owner, so Parent, Input and
 * Output must be set before either is used, including by FromXML.
 */
using Sumo.Logic.Projects;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using SumoGUITools;
using SumoGUITools.Support;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Text;

namespace Sumo.Logic.Plants
{
    /// <summary>
    /// Pipe connects two connectors together
    /// </summary>
    class Pipe
    {
        int _id;
        Connector _inp;
        Connector _outp;
        /// <summary>
        /// Set only by the Name setter, so CalculatedSumoName stays null until a name is assigned.
        /// </summary>
        string _calcsumoname;
        /// <summary>
        /// Distance along the input direction from the input connector to the first bend. Paint
        /// raises it to at least 9 and the route methods rewrite it, so the stored value follows
        /// the last drawn layout.
        /// </summary>
        float _inputstart = 20;
        /// <summary>
        /// Same as _inputstart, but measured from the output connector along the output direction.
        /// </summary>
        float _outputstart = 20;

        /// <summary>
        /// Index of this pipe's record in the parent table's Units. The style's DrawPipeID also
        /// turns it into a color.
        /// </summary>
        public int Identifier
        { 
            get => _id;
            set => _id = value;
        }
        
        public Connector Input
        {
            get => _inp;
            set => _inp = value;
        }

        public Connector Output 
        { 
            get => _outp; 
            set => _outp = value; 
        }

        /// <summary>
        /// When false, Paint returns at once and the points from the last computed route stay as
        /// they were.
        /// </summary>
        public bool Visible { get; set; } 

        /// <summary>
        /// Draw style of the pipe
        /// </summary>
        public PipeStyle PipeStyle 
        {
            get => _pipestyle;
            set => _pipestyle = value;
        }

        private PipeStyle _pipestyle;


        /// <summary>
        /// Name of the pipe
        /// </summary>
        public string Name 
        { 
            get
            {
                // A pipe whose style is named Sankey gets an empty name, which then also shows up
                // in ToString, MidSize and PaintName.
                if (this.PipeStyle.Name == "Sankey") return "";

              
                // A pipe attached to an external port takes the port owner's name, and the input
                // side is checked first. The unit record is used only when neither end is a port.
                if (_inp.Owner.Shared.Category == "EXTERNALPORTS")
                {
 
                    return _inp.Owner.Name;
                }
                if (_outp.Owner.Shared.Category == "EXTERNALPORTS")
                {
                    return _outp.Owner.Name;
                }
                return _parent.Units[Identifier].Name; 
            }
            set
            {
                // Renames the external-port owner when there is one, input side first, but the
                // unit record and the cached calculated name are updated in every case. Unlike the
                // getter, the setter does not treat the Sankey style differently.
                if (_inp.Owner.Shared.Category == "EXTERNALPORTS")
                {
                    _inp.Owner.Name = value;
                }
                else if (_outp.Owner.Shared.Category == "EXTERNALPORTS")
                {
                    _outp.Owner.Name = value;
                }
                _parent.Units[Identifier].Name = value;
                _calcsumoname = value;
            }
        }
        public string CalculatedSumoName
        {
            get => _calcsumoname;
        }

        /// <summary>
        /// Direction of the pipe at input
        /// </summary>
        public Vector2D InputDir
        {
            get => _dInp;
            set => _dInp = value;
        }
        Vector2D _dInp;

        /// <summary>
        /// Point where the pipe leaves the input stub, as left by the last Paint. GetDragPoint
        /// returns it for the input connector.
        /// </summary>
        public PointF InputPoint => (PointF)_pInp;
        Vector2D _pInp;

        /// <summary>
        /// Direction of the pipe at output
        /// </summary>
        public Vector2D OutputDir
        {
            get => _dOut;
            set => _dOut = value;
        }
        Vector2D _dOut;
        /// <summary>
        /// Point where the pipe leaves the output stub, as left by the last Paint. GetDragPoint
        /// returns it for any connector other than Input.
        /// </summary>
        public PointF OutputPoint => (PointF)_pOut;

        Vector2D _pOut;

        /// <summary>
        /// Point where the name should be
        /// </summary>
        public PointF MidPoint
        {
            // Route midpoint where PaintName draws the text; each routing method recomputes it.
            get => _point;
        }
        PointF _point;

        /// <summary>
        /// Size of the label
        /// </summary>
        public SizeF MidSize
        {
            // Text size of Name in the default font, measured on each Paint of a visible pipe.
            get => _midsize;
        }
        SizeF _midsize;

        /// <summary>
        /// Reference to the parent working table
        /// </summary>
        public WorkingTable Parent 
        {
            get => _parent;
            set => _parent = value;
        }
        WorkingTable _parent;

        /// <summary>
        /// Size of point on the connector where adjustments are possible
        /// for the pipe start
        /// </summary>
        public static float DragPointRadius { get; set; }

        /// <summary>
        /// Local parameter that shows how much the pipe starts
        /// forward from the input connector
        /// </summary>
        public float InputStart 
        {
            get => _inputstart;
            set => _inputstart = value;
        }
        /// <summary>
        /// Local parameter that shows how much the pipe starts
        /// forward from the output connector
        /// </summary>
        public float OutputStart
        {
            get => _outputstart;
            set => _outputstart = value;
        }

        /// <summary>
        /// Custom label when displaying for a user
        /// </summary>
        public string Label
        {
            // Stored on the parent table's unit record, so it needs Parent set and shares that
            // record with Name.
            get => _parent.Units[Identifier].Label;
            set => _parent.Units[Identifier].Label = value;
        }

        /// <summary>
        /// If true shows name even if "show hideden names" setting is false
        /// </summary>
        public bool ShowName { get ; set; }
        
        public bool ShowData { get; set; } = true;

        public GUI.Charts.Popups.Popup DataPopup { get; set; }

        public string VisibleName
        {
            get
            {
                // Falls back to Name when labels are switched off in settings or the label is
                // blank or only whitespace.
                if (!SumoSettings.WorkingTableSettings.PipeLabelVisible || string.IsNullOrWhiteSpace(Label))
                {
                    return Name;
                }
                return Label;
            }
        }

        public Pipe()
        {
            Visible = true;
        }

        /// <summary>
        /// Remove the pipe from input and output connector
        /// </summary>
        public void Dispose()
        {
            // Detaches the pipe from the pipe lists of both connectors.
            _inp.Pipes.Remove(this);
            _outp.Pipes.Remove(this);
        }

        public string GetParameterSumoName(string symbol)
        {
            return Support.Conversion.HumanToAsciiConversion.SumoName(this, symbol);
        }

        #region Maths for jigging it up :)

        void PaintNormalReversed(Graphics gr, float zoom, float dis, bool selected)
        {
            // Used when the connectors face each other but the output is less than 18 units ahead
            // of the input, so a straight Z route cannot fit. Both stubs keep their current
            // lengths, and the route detours through the midline between them.
            _pInp = Input.AbsPos + _inputstart * _dInp;
            _pOut = Output.AbsPos + _outputstart * _dOut;

            // For a horizontal input direction, this gives v1 = (_pInp.X, mid Y). Example: _pInp
            // (120,0) and _pOut (90,50) give v1 (120,25).
            var v1 = new Vector2D(Math.Abs(_dInp.X) * _pInp.X + Math.Abs(_dInp.Y) * (_pInp.X + _pOut.X) * 0.5f,
                Math.Abs(_dInp.Y) * _pInp.Y + Math.Abs(_dInp.X) * (_pInp.Y + _pOut.Y) * 0.5f);

            // The matching point on the output side. In the same example v2 is (90,25), and the
            // label point becomes (105,25).
            var v2 = new Vector2D(Math.Abs(_dOut.X) * _pOut.X + Math.Abs(_dOut.Y) * (_pOut.X + _pInp.X) * 0.5f,
                Math.Abs(_dOut.Y) * _pOut.Y + Math.Abs(_dOut.X) * (_pOut.Y + _pInp.Y) * 0.5f);
            // Each segment is passed as (later point, earlier point) going from input to output.
            // DrawPipeFinish relies on this order to trim the ends and to put the arrowhead at the
            // input connector.
            PipeStyle.DrawPipeStart(zoom);
            PipeStyle.DrawPipeAdd(_pInp, Input.AbsPos);
            PipeStyle.DrawPipeAdd(v1, _pInp);
            PipeStyle.DrawPipeAdd(v2, v1);
            PipeStyle.DrawPipeAdd(_pOut, v2);
            PipeStyle.DrawPipeAdd(Output.AbsPos, _pOut);
            PipeStyle.DrawPipeFinish(gr, selected);
            PipeStyle.DrawGrabPoint(gr, _pInp, DragPointRadius, selected);
            PipeStyle.DrawGrabPoint(gr, _pOut, DragPointRadius, selected);
            _point = (PointF)(0.5f * (v2 + v1));
        }

        void PaintNormal(Graphics gr, float zoom, bool selected)
        {
            float dis;
            // The gap is measured along the axis the input faces and signed by the output
            // direction, so it is positive when the output sits ahead of the input. Example: input
            // X 100, output X 200 and output direction (-1,0) give (100 - 200) * -1 = 100.
            if (Math.Abs(_dInp.X) > 0.1f)
            {
                dis = (Input.AbsPos.X - Output.AbsPos.X) * _dOut.X;
            }
            else
            {
                dis = (Input.AbsPos.Y - Output.AbsPos.Y) * _dOut.Y;
            }
            // After Paint's clamp of 9 each, the two stubs together are at least 18 long, so a
            // smaller gap takes the detour route instead.
            if (dis < 3 * 6)
            {
                PaintNormalReversed(gr, zoom, dis, selected);
                return;
            }

            // Rescales both stubs so they keep their ratio but together span exactly dis, which
            // makes both bends share one coordinate. hdis cannot be zero because Paint clamps each
            // start to at least 9. Example: starts 20 and 20 with dis 100 become 50 and 50, so
            // input (100,0) and output (200,40) bend at x = 150.
            float hdis = _inputstart + _outputstart;
            _inputstart = (_inputstart / hdis) * dis;
            _outputstart = (_outputstart / hdis) * dis;

            _pInp = Input.AbsPos + _inputstart * _dInp;
            _pOut = Output.AbsPos + _outputstart * _dOut;
            _point = (PointF)(0.5f * (_pInp + _pOut));

            PipeStyle.DrawPipeStart(zoom);
            PipeStyle.DrawPipeAdd(_pInp, Input.AbsPos);
            PipeStyle.DrawPipeAdd(_pOut, _pInp);
            PipeStyle.DrawPipeAdd(Output.AbsPos, _pOut);

            PipeStyle.DrawPipeFinish(gr, selected);
            PipeStyle.DrawGrabPoint(gr, _pInp, DragPointRadius, selected);
            PipeStyle.DrawGrabPoint(gr, _pOut, DragPointRadius, selected);
        }

        void PaintCornerReversed(Graphics gr, float zoom, bool selected)
        {
            // Fallback for perpendicular connectors when a single L bend would sit behind a
            // connector or too close to the input. Both stubs keep the length of 9 that
            // PaintCorner set, and one extra corner joins them.
            _pInp = Input.AbsPos + _inputstart * _dInp;
            _pOut = Output.AbsPos + _outputstart * _dOut;

            // The corner takes X from whichever stub is horizontal and Y from the vertical one.
            // Example: input stub end (9,0) with direction (1,0) and vertical output stub end
            // (50,29) give a corner at (9,29).
            _point = (PointF)new Vector2D(Math.Abs(_dInp.X) * _pInp.X + Math.Abs(_dOut.X) * _pOut.X,
                Math.Abs(_dInp.Y) * _pInp.Y + Math.Abs(_dOut.Y) * _pOut.Y);

            PipeStyle.DrawPipeStart(zoom);
            PipeStyle.DrawPipeAdd(_pInp, Input.AbsPos);
            PipeStyle.DrawPipeAdd(_point, _pInp);
            PipeStyle.DrawPipeAdd(_pOut, _point);
            PipeStyle.DrawPipeAdd(Output.AbsPos, _pOut);

            PipeStyle.DrawPipeFinish(gr, selected);
            PipeStyle.DrawGrabPoint(gr, _pInp, DragPointRadius, selected);
            PipeStyle.DrawGrabPoint(gr, _pOut, DragPointRadius, selected);
        }

        void PaintCorner(Graphics gr, float zoom, bool selected)
        {
            // Both stubs are reset to 9 here, so any length dragged on a perpendicular pipe is
            // replaced on every paint.
            _inputstart = _outputstart = 9;
            // The single bend lies on both the input's line and the output's line. For input
            // direction (1,0) and output direction (0,-1) it is (Output.X, Input.Y). Example:
            // input (0,0) and output (50,40) bend at (50,0), and _pInp, _pOut and _point all share
            // this point.
            _pInp = new Vector2D(Math.Abs(_dInp.Y) * Input.AbsPos.X + Math.Abs(_dOut.Y) * Output.AbsPos.X, Math.Abs(_dInp.X) * Input.AbsPos.Y + Math.Abs(_dOut.X) * Output.AbsPos.Y);
            _pOut = _point = _pInp;
            var t = (_pOut - Output.AbsPos);
            t.SetLength(1);
            // Falls back when the bend lies behind the output, that is, when the unit vector from
            // the output to the bend roughly cancels the output direction. In the example, (0,-1)
            // plus (0,-1) is not near zero, so this check passes.
            if (Vector2D.Null.CloseEnough(t + _dOut, 0.1f))
            {
                PaintCornerReversed(gr, zoom, selected);
                return;
            }
            t = _pInp - Input.AbsPos;
            // Also falls back when the bend is closer than 9 to the input, which means a squared
            // length below 81. In the example the distance is 50, so the check passes.
            if (t.LengthSquared < 9 * 9)
            {
                PaintCornerReversed(gr, zoom, selected);
                return;
            }
            t.SetLength(1);
            // The bend must not lie behind the input either. In the example, (1,0) plus (1,0) is
            // not near zero, so the L route is drawn.
            if (Vector2D.Null.CloseEnough(t + _dInp, 0.1f))
            {
                PaintCornerReversed(gr, zoom, selected);
                return;
            }

            // Only two segments and one grab point are drawn, because both stub ends coincide at
            // the bend.
            PipeStyle.DrawPipeStart(zoom);
            PipeStyle.DrawPipeAdd(_pInp, Input.AbsPos);
            PipeStyle.DrawPipeAdd(Output.AbsPos, _pOut);
            PipeStyle.DrawPipeFinish(gr, selected);
            PipeStyle.DrawGrabPoint(gr, _pOut, DragPointRadius, selected);
        }

        void PaintUWay(Graphics gr, float zoom, bool selected)
        {
            // The connectors face the same way, so both stubs run to one shared crossing line that
            // starts midway between the two stub ends. _outputstart is computed with the input
            // direction because the two directions match.
            if (Math.Abs(_dInp.X) > 0.1f)
            {
                // Example with direction (1,0): input (0,0), output (30,50) and both starts 20
                // give x = 0.5 * (20 + 50) = 35. That makes the input stub 35 and the output stub
                // 5.
                var x = 0.5f * (Input.AbsPos.X + _inputstart * _dInp.X + Output.AbsPos.X + _outputstart * _dOut.X);
                _inputstart = _dInp.X * (x - Input.AbsPos.X);
                _outputstart = _dInp.X * (x - Output.AbsPos.X);
                // The short side is raised to 9 and the line moves outward with it, which also
                // lengthens the other stub. In the example the output stub becomes 9, x becomes 39
                // and the input stub 39.
                if (_inputstart < 9)
                {
                    _inputstart = 9;
                    x = Input.AbsPos.X + _inputstart * _dInp.X;
                    _outputstart = _dInp.X * (x - Output.AbsPos.X);
                }
                else if (_outputstart < 9)
                {
                    _outputstart = 9;
                    x = Output.AbsPos.X + _outputstart * _dOut.X;
                    _inputstart = _dInp.X * (x - Input.AbsPos.X);
                }
                _pInp = new Vector2D(x, Input.AbsPos.Y);
                _pOut = new Vector2D(x, Output.AbsPos.Y);
            }
            else
            {
                // Here _pInp and _pOut are set from the midline after any clamp below moves y.
                var y = 0.5f * (Input.AbsPos.Y + _inputstart * _dInp.Y + Output.AbsPos.Y + _outputstart * _dOut.Y);
                // Vertical counterpart of the branch above, using Y with the same minimum of 9.
                _inputstart = _dInp.Y * (y - Input.AbsPos.Y);
                _outputstart = _dInp.Y * (y - Output.AbsPos.Y);
                if (_inputstart < 9)
                {
                    _inputstart = 9;
                    y = Input.AbsPos.Y + _inputstart * _dInp.Y;
                    _outputstart = _dInp.Y * (y - Output.AbsPos.Y);
                }
                else if (_outputstart < 9)
                {
                    _outputstart = 9;
                    y = Output.AbsPos.Y + _outputstart * _dOut.Y;
                    _inputstart = _dInp.Y * (y - Input.AbsPos.Y);
                }
                _pInp = new Vector2D(Input.AbsPos.X, y);
                _pOut = new Vector2D(Output.AbsPos.X, y);
            }

            _point = (PointF)(0.5f * (_pInp + _pOut));

            PipeStyle.DrawPipeStart(zoom);
            PipeStyle.DrawPipeAdd(_pInp, Input.AbsPos);
            PipeStyle.DrawPipeAdd(_pOut, _pInp);
            PipeStyle.DrawPipeAdd(Output.AbsPos, _pOut);
            PipeStyle.DrawPipeFinish(gr, selected);
            PipeStyle.DrawGrabPoint(gr, _pInp, DragPointRadius, selected);
            PipeStyle.DrawGrabPoint(gr, _pOut, DragPointRadius, selected);
        }

        public void Paint(Graphics gr, float zoom, bool calcDir = true, bool selected = false)
        {
            if (!Visible)
            {
                return;
            }

            // MidSize is refreshed here even when the directions are not recomputed, so it always
            // follows the current Name.
            _midsize = gr.MeasureString(Name, GUIUtility.DefaultFont);
            if (calcDir)
            {
                // Connector directions are local to the owning unit. Each is mirrored first and
                // then rotated by -π/2 times the owner's Rotates, in that order. With calcDir
                // false, the values already in InputDir and OutputDir are used unchanged.
                _dInp = Input.Direction;
                if (Input.Owner.HorizontalMirror)
                {
                    _dInp = new Vector2D(-_dInp.X, _dInp.Y);
                }
                if (Input.Owner.VerticalMirror)
                {
                    _dInp = new Vector2D(_dInp.X, -_dInp.Y);
                }
                _dInp.Rotate(-(float)Math.PI / 2 * Input.Owner.Rotates);

                _dOut = Output.Direction;
                if (Output.Owner.HorizontalMirror)
                {
                    _dOut = new Vector2D(-_dOut.X, _dOut.Y);
                }
                if (Output.Owner.VerticalMirror)
                {
                    _dOut = new Vector2D(_dOut.X, -_dOut.Y);
                }
                _dOut.Rotate(-(float)Math.PI / 2 * Output.Owner.Rotates);
            }

            // Restores the minimum of 9 that the route methods and PaintNormal's nonzero sum
            // depend on. MoveInputPoint and MoveOutputPoint can leave these values as low as 0.
            if (_inputstart < 9)
            {
                _inputstart = 9;
            }
            if (_outputstart < 9)
            {
                _outputstart = 9;
            }

            // Directions that sum to about zero face each other and take the straight or detour
            // route, equal ones take the U route, and any other pair takes the L route. The 0.1
            // tolerance absorbs rounding from the rotation.
            if (Vector2D.Null.CloseEnough(_dInp + _dOut, 0.1f))
            {
                PaintNormal(gr, zoom, selected);
            }
            else
            {
                if (Vector2D.Null.CloseEnough(_dInp - _dOut, 0.1f))
                {
                    PaintUWay(gr, zoom, selected);
                }
                else
                {
                    PaintCorner(gr, zoom, selected);
                }
            }
        }
        #endregion

        public void PaintName(Graphics gr, float zoom, string nameOverride = null)
        {
            // Pipes on external ports get no text here, since their name is the port owner's name.
            if (Input.Owner.Shared.Category == "EXTERNALPORTS")
            {
                return;
            }

            if (Output.Owner.Shared.Category == "EXTERNALPORTS")
            {
                return;
            }

            string renderName = "";
            var renderBrush = SumoSettings.DrawingBoardColors.Br_GUIName;
            // An override always wins. Otherwise, with labels on, the Label is drawn with the GUI
            // brush even when it is blank; with labels off, the Name is drawn with the in-code
            // brush.
            if (nameOverride != null)
            {
                renderName = nameOverride;
            }
            else
            {
                if (SumoSettings.WorkingTableSettings.PipeLabelVisible )
                {
                    renderName = Label;
                }
                else
                {
                    renderName = Name;
                    renderBrush = SumoSettings.DrawingBoardColors.Br_IncodeName;
                }
            }
            // The position is the last route's midpoint scaled by zoom, so Paint must have run
            // first.
            gr.DrawString(renderName, GUIUtility.DefaultFont, renderBrush, _point.X * zoom, _point.Y * zoom);
        }

        public void PaintData(Graphics gr, float zoom, GUI.Charts.Tables.TableTab values)
        {
            if (values == null)
            {
                return;
            }
            var sn = new StringBuilder();
            // Adds one line per chart row whose symbol has a value in the style's Values, which
            // the style collects as a variables listener. Rows without a value are skipped.
            foreach (GUI.Basic.TableViews.OutputDescriptors.OutputRow r in values.Chart.Rows)
            {
                string sym = r.Variable.Symbol;
                if (this.PipeStyle.Values.ContainsKey(sym))
                {
                    // The !!SystemDefault!! marker makes the row use the converter's current unit
                    // for its in-code unit. The stored value is then converted from that in-code
                    // unit for display.
                    var mayUnit = r.CurrentUnit == "!!SystemDefault!!" ? Support.Conversion.UnitConverter.MasterInstance.GetCurrentUnitForInCodeUnit(r.InCodeUnit) : r.CurrentUnit;
                    var val = Support.Conversion.UnitConverter.MasterInstance.FromInCode(this.PipeStyle.Values[sym], mayUnit, r.InCodeUnit);

                    sn.Append(sym + " = " + r.Formatter.Format(val) + " " + mayUnit + "\n");
                }
            }
            string textToDraw = sn.ToString();
            SizeF midsize = gr.MeasureString(textToDraw, GUIUtility.DefaultFont);
            var renderBrush = SumoSettings.DrawingBoardColors.Br_GUIName;
            // The text block is placed so that its bottom edge sits at the output connector
            // position.
            gr.DrawString(textToDraw, GUIUtility.DefaultFont, renderBrush, Output.AbsPos.X, Output.AbsPos.Y - midsize.Height);
        }

        public override string ToString()
        {
            return Name;
        }

        public void MoveInputPoint(PointF pos)
        {
            // Projects the pointer's offset from the current input stub end onto the input
            // direction, so only movement along the pipe changes the stub. Example: direction
            // (1,0), stub end X 120 and pointer X 135 add 15. The result is floored at 0 here and
            // raised to 9 by the next Paint.
            _inputstart += (pos.Y - _pInp.Y) * _dInp.Y + (pos.X - _pInp.X) * _dInp.X;
            if (_inputstart < 0)
            {
                _inputstart = 0;
            }
        }

        public void MoveOutputPoint(PointF pos)
        {
            // Same projection for the output stub end, taken along the output direction.
            _outputstart += (pos.Y - _pOut.Y) * _dOut.Y + (pos.X - _pOut.X) * _dOut.X;
            if (_outputstart < 0)
            {
                _outputstart = 0;
            }
        }

        public Connector OtherConnector(Connector mine)
        {
            // Any connector other than Input yields Input, including one that is not on this pipe.
            if (Input != mine)
            {
                return Input;
            }
            return Output;
        }

        public PointF GetDragPoint(Connector con)
        {
            // Only the Input connector gets InputPoint; every other argument gets OutputPoint.
            if (Input != con)
            {
                return OutputPoint;
            }
            return InputPoint;
        }

        public void ObjectXML(IStringBuilder sbuilder, string tab)
        {
            // Writes one self-closing pipe element. pipeversion 1 tells FromXML that the
            // inputstart and outputstart attributes are present.
            sbuilder.Append(tab + "<pipe");
            ProjectXmlHelper.AddXmlParam(sbuilder, "id", Identifier.ToString());
            ProjectXmlHelper.AddXmlParam(sbuilder, "name", Name);
            ProjectXmlHelper.AddXmlParam(sbuilder, "inputunit", Input.Owner.Identifier.ToString());
            ProjectXmlHelper.AddXmlParam(sbuilder, "inputconn", Input.OriginalName);
            ProjectXmlHelper.AddXmlParam(sbuilder, "outputunit", Output.Owner.Identifier.ToString());
            ProjectXmlHelper.AddXmlParam(sbuilder, "outputconn", Output.OriginalName);
            ProjectXmlHelper.AddXmlParam(sbuilder, "inputstart", AlriBex.Support.SumoConverter.ToString(_inputstart));
            ProjectXmlHelper.AddXmlParam(sbuilder, "outputstart", AlriBex.Support.SumoConverter.ToString(_outputstart));
            ProjectXmlHelper.AddXmlParam(sbuilder, "pipeversion", "1");
            ProjectXmlHelper.AddXmlParam(sbuilder, "label", Label);
            ProjectXmlHelper.AddXmlParam(sbuilder, "showname", ShowName.ToString());
            ProjectXmlHelper.AddXmlParam(sbuilder, "showdata", ShowData.ToString());
            sbuilder.Append("/>\n");
        }

        public void FromXML(System.Xml.XmlNode node)
        {
            // Assigning Name goes through the setter, which writes to the parent table and
            // possibly a port owner, so Parent, Identifier, Input and Output must already be set.
            Name = node.Attributes["name"].Value;
            // A file with no pipeversion, or with 0, leaves the current stub lengths as they are.
            if (ProjectXmlHelper.ReadParamString(node, "pipeversion", "0") != "0")
            {
                _inputstart = (float)AlriBex.Support.SumoConverter.ToDouble(node.Attributes["inputstart"].Value, 100);
                _outputstart = (float)AlriBex.Support.SumoConverter.ToDouble(node.Attributes["outputstart"].Value, 100);
            }

            ShowName = ProjectXmlHelper.ReadParamBool(node, "showname", false);
            ShowData = ProjectXmlHelper.ReadParamBool(node, "showdata", true);

            var lbl = ProjectXmlHelper.ReadParamString(node, "label", "");
            // The stored label goes through the parent's FirstAllowedLabel with this pipe's
            // identifier. If it comes back different, a warning naming the old and the new label
            // is added to the project's error list.
            Label = Parent.FirstAllowedLabel(lbl, Identifier);
            if (lbl != Label)
            {
                _parent.Project.ErrorManager.AddError(BasicErrorTypes.Warning, LanguageSupport.Instance().Translate("@PROJECTISSUE_NAMEUSEDRENAMED", lbl, Label), LanguageSupport.Instance().Translate("@PROJECTISSUE_NAMEUSEDRENAMED_SUGGESTION"), 5);
            }
        }
    }
}
