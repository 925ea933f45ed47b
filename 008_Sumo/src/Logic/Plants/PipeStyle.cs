/*
 * Holds the drawing logic that pipe styles share. A pipe passes its route in as DrawPipeStart, one
 * DrawPipeAdd per segment, then DrawPipeFinish and DrawGrabPoint, and the style paints the stored
 * segments once per layer. Segments are stored already scaled by the zoom given to DrawPipeStart,
 * so that call must come first for each pipe. Every call is also forwarded to an optional Inner
 * style, which finishes after this one and so draws on top. As a variables listener, the style
 * keeps the latest numeric value per symbol in Values, which Pipe.PaintData displays.
 */
using SumoGUITools.Support;
using AlriBex.Support;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using Sumo.Engine;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;

namespace Sumo.Logic.Plants
{
    internal abstract class PipeStyle : Sumo.Engine.Interfaces.IVariablesListener
    {
        public float GetWidth(bool selected)
        {
            // The first layer defines the style's width, so a style needs at least one layer
            // before it draws.
            return _layers[0].GetWidth(this, selected);
        }

        public string Name { get; set; }

        public Dictionary<string, double> Values { get; private set; } = new Dictionary<string, double>();

        public Color DefaultColor { get; set; }
        public PipeStyle Inner { get; set; }
        protected Pen _pn = new Pen(Color.Black);
        protected float _zoom = 1;
        /// <summary>
        /// Static brush shared by all styles; its color is set just before each fill.
        /// </summary>
        protected static SolidBrush _br = new SolidBrush(Color.Black);
        protected Lock _lock = new Lock();
        /// <summary>
        /// Segments stored as (later point, earlier point) pairs along the route, already
        /// multiplied by _zoom.
        /// </summary>
        protected List<KeyValuePair<PointF, PointF>> _pipelines = new List<KeyValuePair<PointF, PointF>>();
        protected List<IPipeStyleLayer> _layers = new List<IPipeStyleLayer>();
        protected bool _drawArrow = false;
        protected Color _grabColor = Color.Black;
        /// <summary>
        /// Fraction of the width by which the end of the first segment and the start of the last
        /// segment are pulled back from the connectors.
        /// </summary>
        protected float _pullRatio = 0.5f;

        public PipeStyle(string name)
        {
            this.Name = name;
        }

        public virtual void DrawPipeStart(float zoom)
        {
            _pipelines.Clear();
            _zoom = zoom;
            Inner?.DrawPipeStart(zoom);
        }

        public virtual void DrawPipeAdd(Vector2D p1, Vector2D p2)
        {
            // Inner gets the unscaled points and applies the zoom from its own DrawPipeStart.
            _pipelines.Add(new KeyValuePair<PointF, PointF>(p1 * _zoom, p2 * _zoom));
            Inner?.DrawPipeAdd(p1, p2);
        }

        public virtual void DrawAllowedNow(bool final)
        {

        }

        /// <summary>
        /// Draw the identification preview of the pipe (id of pipe as a RGB color)
        /// </summary>
        /// <param name="gr">Graphics object to draw to</param>
        /// <param name="zoomlevel">Zoom multiplier</param>
        /// <param name="pipe">Pipe that will be drawn</param>
        /// <param name="pipemulti">Size of the pipe thickness</param>
        public virtual void DrawPipeID(Graphics gr, float zoomlevel, Pipe pipe, float pipemulti)
        {
            var tempcol = _pn.Color;
            _pn.StartCap = LineCap.Round;
            _pn.Width = zoomlevel * this.GetWidth(false) * pipemulti;
            // Turns the identifier into a color, so the drawn color identifies the pipe. The pen
            // color is restored afterwards, but the width and caps stay changed.
            _pn.Color = DConv.ColorFromID(pipe.Identifier);
            int ind = 0;
            foreach (var item in _pipelines)
            {
                _pn.EndCap = ind == 0 && _drawArrow ? LineCap.Custom : LineCap.Round;
                gr.DrawLine(_pn, item.Key, item.Value);
                ind++;
            }
            _pn.Color = tempcol;
        }

        private static string GetSymbolFromFull(string full)
        {
            // Keeps the text after the last double underscore, or the whole name when there is
            // none. Example: P1__XTSS gives XTSS.
            int ind = full.LastIndexOf("__");
            if (ind < 0) return full;
            return full.Substring(ind + 2);
        }

        #region IVarListener
        public void LoadSystemStateValue(ListenedVariable lv, double value)
        {
            // Both numeric callbacks overwrite the stored value for the symbol, so Values holds
            // only the latest. String values and Empty leave Values unchanged.
            Values[GetSymbolFromFull(lv.Host.FullName)] = value;
        }
        public void SetVariable(ListenedVariable lv, double time, double value)
        {
            Values[GetSymbolFromFull(lv.Host.FullName)] = value;
        }
        public void SetVariable(ListenedVariable lv, double time, string value)
        {
        }

        public void Empty(bool dropData)
        {
        }

        public bool GetAlways()
        {
            return false;
        }
        #endregion

        public virtual void DrawPipeFinish(Graphics gr, bool selected)
        {
            float wid = GetWidth(selected);
            // With an Inner style, the arrow flag comes from Inner and the trim uses Inner's
            // width, which keeps the outer layers in line with the inner ones.
            if (Inner != null)
            {
                _drawArrow = Inner._drawArrow;
                wid = Inner.GetWidth(selected);
            }

            _pn.StartCap = LineCap.Round;

            foreach (IPipeStyleLayer pstl in _layers)
            {
                float layerwidth = pstl.GetWidth(this, selected);
                _pn.Width = _zoom * layerwidth;
                _pn.Color = pstl.GetColor(this, selected);

                int counter = 0;
                foreach (var item in _pipelines)
                {
                    Vector2D v1 = item.Key;
                    Vector2D v2 = item.Value;

                    _pn.EndCap = LineCap.Round;
                    if (counter == 0)
                    {
                        // The second point of the first segment is the input connector. It is
                        // pulled back toward the stub by width * zoom * _pullRatio.
                        var rem = v2 - v1;
                        rem.SetLength(wid * _zoom * _pullRatio);
                        v2 -= rem;
                        // With an arrow, the line is shortened further so a filled triangle can
                        // sit in front of it. Example: width and layer width 4, zoom 1 and ratio
                        // 0.5 make rem 2 and rem2 2. The end moves back 2 and then 4 more, and the
                        // tip, 3 * rem2 = 6 ahead, reaches the original connector point.
                        if (_drawArrow)
                        {
                            var rem2 = rem;
                            rem2.SetLength(layerwidth * _zoom * 0.5f);
                            v2 -= rem + rem2;
                            using (GPWrapper m = new GPWrapper())
                            {
                                m.Start(v2 + 3 * rem2);
                                var cv = rem2.Right();
                                m.LineTo(v2 - 1.73f * cv);
                                m.LineTo(v2 + 1.73f * cv);
                                var cp = m.ClosePath();
                                _br.Color = _pn.Color;
                                gr.FillPath(_br, cp);
                            }
                        }
                    }
                    else
                    {
                        // The first point of the last segment is the output connector, and it is
                        // pulled back the same way. Middle segments are drawn whole.
                        if (counter == _pipelines.Count - 1)
                        {
                            var rem = v1 - v2;
                            rem.SetLength(wid * _zoom * _pullRatio);
                            v1 -= rem;
                        }
                    }
                    gr.DrawLine(_pn, v1, v2);
                    counter++;
                }
            }
            Inner?.DrawPipeFinish(gr, selected);
        }

        public virtual void DrawGrabPoint(Graphics gr, PointF p, float multi, bool selected)
        {
            // With an Inner style, only Inner draws the grab point.
            if (Inner != null)
            {
                Inner.DrawGrabPoint(gr, p, multi, selected);
                return;
            }

            float wid = GetWidth(selected);
            _br.Color = _grabColor;
            // Draws a circle centred on the zoomed point with a diameter of multi * zoom * width.
            gr.FillEllipse(_br, p.X * _zoom - 0.5f * multi * _zoom * wid,
                p.Y * _zoom - 0.5f * multi * _zoom * wid,
                multi * _zoom * wid * 1,
                multi * _zoom * wid * 1);
        }
    }
}
