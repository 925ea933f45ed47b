/*
 * One series of a time chart. It holds its drawing style, legend geometry and one or more point
 * lists in Data, each paired with run metadata. Points is always the last entry of Data. Paint
 * draws every list in turn, with earlier lists blended further toward white. It converts
 * coordinates through unit conversion and optional log10. A per-list bit mask from SET and IS
 * skips points that land on an already-used pixel. The Min/Max methods combine all lists for axis
 * scaling.
 */
using Sumo.Engine;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Design;
using UnitConverter = Sumo.Support.Conversion.UnitConverter;

namespace Sumo.GUI.Charts.Timecharts.CustomCharts
{ 
    internal class TimeLine : ILegendRow
    {
        /// <summary>
        /// Shared by every instance and recoloured or resized before each draw.
        /// </summary>
        private static Pen _pn = new Pen(Color.Black);
        private static SolidBrush _br = new SolidBrush(Color.Black);
        private static PointF[] _diamond = new PointF[4];

        #region SerieBrowserV9
        public string Name { get; set; }
        public string FormattedName { get; set; }
        public float Line;
        public float PRadius = 1.0f;
        public bool DrawCheckBox { get; set; } = true;
        /// <summary>
        /// Data starts with one empty entry, so a new line already has a Points list to add to.
        /// </summary>
        public PointDList Points => Data[Data.Count - 1].Item2;

        public TimeChart Parent { get; set; }

        public bool HighLighted { get; set; }
        public bool DrawHL { get; set; }

        

        public RectangleF LegendPosition { get; set; }
        public RectangleF LegendCheckbox { get; set; }
        public RectangleF LegendSwitchbox { get; set; }
        // Item1 is Scenario prefix for simdata
        public List<(SimRunMeta, PointDList)> Data = new List<(SimRunMeta, PointDList)> { (SimRunMeta.Empty, new PointDList()) };
        public bool Visible { get; set; }
        public VariableItem Reference { get; set; }
        public UnitConverter.Conversion UnitConversion { get; set; }
        public bool IsRight { get; set; }

        public Color Color = Color.Red;

        string[] _hostXY = new string[2];
        string _name = "";

        #endregion

        public PointStyle PointStyle;
        public int skipped;

        public TimeLine(UnitConverter.Conversion uc)
        {
            UnitConversion = uc;
            _hostXY[0] = "t";
            Visible = true;
        }

        string[] _delimit = new string[] { "__" };

        /// <summary>
        /// Copies style, Reference, Visible and IsRight, and copies the points of Points into the
        /// clone's own initial list. Other Data entries, Name and the legend and highlight state
        /// are not copied.
        /// </summary>
        public TimeLine Clone(TimeChart newparent)
        {
            var ret = new TimeLine(this.UnitConversion);
            ret._name = this._name;
            ret.Line = this.Line;
            ret.PRadius = this.PRadius;
            ret.FormattedName = this.FormattedName;
            ret.Color = this.Color;
            ret.PointStyle = this.PointStyle;
            ret.skipped = this.skipped;
            ret.Parent = newparent;
            ret.Visible = this.Visible;
            ret.Reference = this.Reference;
            ret.IsRight = this.IsRight;

            var index = 0;
            var eof = Points.Count;
            // Bounded by both the end of the chain and Count.
            for (var tp = Points.Start; tp != null && index < eof; tp = tp.Next, index++)
            {
                ret.Points.Add(tp.Value);
            }
            return ret;
        }

        /// <summary>
        /// Takes over the look and the visibility of tl, but not its data.
        /// </summary>
        public void ApplyStyle(TimeLine tl)
        {
            Line = tl.Line;
            PRadius = tl.PRadius;
            Color = tl.Color;
            this.PointStyle = tl.PointStyle;
            this.Visible = tl.Visible;
        }

        /// <summary>
        /// Legend sample: a point at the centre of the box, plus a horizontal line across the
        /// middle when Line &gt; 0.
        /// </summary>
        public void DrawStyle(Graphics gr, float x, float y, float w, float h)
        {
            _br.Color = Color;
            DrawPoint(gr, _br, x + w * 0.5f, y + h * 0.5f, PRadius, PointStyle);
            if (Line > 0)
            {
                _pn.Width = Line;
                _pn.Color = Color;

                gr.DrawLine(_pn, x, y + h * 0.5f, x + w, y + h * 0.5f);
            }
        }
  
        /// <summary>
        /// Looks up the conversion from the referred variable's in-code unit to
        /// "!!SystemDefault!!". It does so when forced, or when fast drawing has not yet set
        /// TagFast on Points.
        /// </summary>
        public void CheckUnitConv(bool force)
        {
            if (((Points.TagFast == null) | force) && (Reference != null) && (Reference.ReferredVariable != null))
            {
                UnitConversion = UnitConverter.MasterInstance.GetConversion(Reference.ReferredVariable.InCodeUnit, "!!SystemDefault!!");
            }
        }

        /// <summary>
        /// Masks for bit positions 0 to 7 within a byte.
        /// </summary>
        static byte[] pw2 = { 1, 2, 4, 8, 16, 32, 64, 128 };

        /// <summary>
        /// Reads one bit per pixel from a row-major bitmap width pixels wide. Example: width 100, X
        /// 3, Y 2 give offs 203, which is byte 25 with mask 8. Coordinates outside the bitmap read
        /// as false.
        /// </summary>
        static public bool IS(int X, int Y, int width, byte[] matrix)
        {
            try
            {
                if ((X < 0) || (X >= width) || (Y < 0))
                {
                    return false;
                }
                else
                {
                    var offs = X + Y * width;
                    var offsival = offs / 8;
                    if ((offsival < 0) || (offsival >= matrix.Length))
                    {
                        return false;
                    }
                    return ((matrix[offsival] & pw2[offs % 8]) != 0);
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Uses the same addressing as IS. Coordinates outside the bitmap are ignored.
        /// </summary>
        static public void SET(int X, int Y, int width, byte[] matrix)
        {
            try
            {
                if ((X < 0) || (X >= width) || (Y < 0))
                {
                    return;
                }
                else
                {
                    var offs = X + Y * width;
                    var offsival = offs / 8;
                    if ((offsival < 0) || (offsival >= matrix.Length))
                    {
                        return;
                    }
                    matrix[offsival] |= pw2[offs % 8];
                }
            }
            catch (Exception)
            {
            }
        }

        static public void DrawPoint(Graphics gr, Brush br, float x, float y, float r, PointStyle style)
        {
            if (r <= 0)
            {
                return;
            }
            // Points this small are drawn as squares whatever style is asked for.
            if (r <= 2)
            {
                style = PointStyle.Square;
            }
            switch (style)
            {
                case PointStyle.Circle:
                    {
                        gr.FillEllipse(br, x - r, y - r, 2 * r, 2 * r);
                    }
                    break;
                case PointStyle.Diamond:
                    {
                        // The vertices are left, bottom, right and top of the centre.
                        _diamond[0].X = x - r;
                        _diamond[0].Y = y;
                        _diamond[1].X = x;
                        _diamond[1].Y = y + r;
                        _diamond[2].X = x + r;
                        _diamond[2].Y = y;
                        _diamond[3].X = x;
                        _diamond[3].Y = y - r;
                        gr.FillPolygon(br, _diamond);
                    }
                    break;
                case PointStyle.Square:
                    {
                        gr.FillRectangle(br, x - r, y - r, 2 * r, 2 * r);
                    }
                    break;
            }
        }
        /// <summary>
        /// Returns the largest value over all lists in Data, or negative infinity when Data has no
        /// lists.
        /// </summary>
        public double MaxX(UnitConverter.Conversion uc)
        {
            double max = double.NegativeInfinity;
            double tm;
            for (int i = 0; i < Data.Count; i++)
            {
                tm = Data[i].Item2.MaxX(uc);
                if (tm > max)
                {
                    max = tm;
                }
            }
            return max;
        }

        public double MinX(UnitConverter.Conversion uc)
        {
            double min = double.PositiveInfinity;
            double tm;
            for (int i = 0; i < Data.Count; i++)
            {
                tm = Data[i].Item2.MinX(uc);
                if (tm < min)
                {
                    min = tm;
                }
            }
            return min;
        }

        /// <summary>
        /// Applies the AlterFunction in each list, as in MinY below.
        /// </summary>
        public double MaxY(UnitConverter.Conversion uc, AlterFunction af)
        {
            double max = double.NegativeInfinity;
            double tm;
            for (int i = 0; i < Data.Count; i++)
            {
                tm = Data[i].Item2.MaxY(uc, af);
                if (tm > max)
                {
                    max = tm;
                }
            }
            return max;
        }
        public double MinY(UnitConverter.Conversion uc, AlterFunction af)
        {
            double min = double.PositiveInfinity;
            double tm;
            for (int i = 0; i < Data.Count; i++)
            {
                tm = Data[i].Item2.MinY(uc, af);
                if (tm < min)
                {
                    min = tm;
                }
            }
            return min;
        }

        public void Paint(Graphics gr,
            float ui_x0, float ui_y0, double scale_x, double scale_y, double start_point_x, double start_point_y, bool fast,
            int ui_width, int ui_height, UnitConverter.Conversion xaxleconversion)
        {
            // One bit per pixel, plus one byte for the remainder. Example: 101 × 3 gives 303 / 8 =
            // 37, plus 1, so 38 bytes.
            byte[] page = new byte[(ui_width * ui_height / 8) + 1];
            skipped = 0;

            PointF tmppointf = new PointF(0, 0), last = new PointF(0, 0);
            var stream = 0f;
            for (int i = 0; i < Data.Count; i++)
            {
                PointDList plist = Data[i].Item2;
                stream += 1f;
                // Later lists are stronger. With two lists, alpha is 0.6 then 1.0, giving 153 and
                // 255 as the blend toward Color.
                float alpha = (stream / Data.Count) * 0.8f + 0.2f;
                bool move = true;
                _pn.Color = _br.Color = Support.Conversion.DConv.ColorBetween(Color.White, Color, (int)(alpha * 255));
                _pn.Width = DrawHL ? 2 * Line : Line;
                int index = 0;
                int eof = plist.Count;
                // Cleared for each list, so points are skipped only against other points of the
                // same list.
                System.Array.Clear(page, 0, page.Length);
                // In fast mode a list that has TagFast resumes from its last drawn node. Otherwise
                // drawing starts again from Start.
                if ((plist.TagFast == null) | (!fast))
                {
                    plist.TagFast = plist.Start;
                }

                for (var tp = plist.TagFast; tp != null && index < eof; tp = tp.Next, index++)
                {
                    PointD tmppoint = tp.Value;
                    // Y goes through the line's conversion and the parent's AlterFunction. X uses
                    // only the axis conversion.
                    tmppoint.Y = ConvertFromInCode(tmppoint.Y, UnitConversion, Parent.AlterFunction);
                    tmppoint.X = ConvertFromInCode(tmppoint.X, xaxleconversion, AlterFunction.Identity);

                    tmppointf.X = (float)(ui_x0 + scale_x * (tmppoint.X - start_point_x));
                    // Screen Y grows downward, so larger values move up.
                    tmppointf.Y = (float)(ui_y0 - scale_y * (tmppoint.Y - start_point_y));
                    int x = (int)Math.Round(tmppointf.X), y = (int)Math.Round(tmppointf.Y);
                    // A point on an already-marked pixel is counted in skipped and is not drawn.
                    // It does not become last, so the next segment starts from the last drawn
                    // point.
                    if (IS(x, y, ui_width, page))
                    {
                        skipped++;
                    }
                    else
                    {
                        // Marking the four neighbours as well also skips later points one pixel
                        // away horizontally or vertically.
                        SET(x, y, ui_width, page);
                        SET(x - 1, y, ui_width, page);
                        SET(x + 1, y, ui_width, page);
                        SET(x, y - 1, ui_width, page);
                        SET(x, y + 1, ui_width, page);
                        // Points or segments with screen Y beyond ±65000 are not drawn, but such a
                        // point still becomes last.
                        if ((tmppointf.Y < 65000) && (tmppointf.Y > -65000) && (last.Y < 65000) && (last.Y > -65000))
                        {
                            if (Points.FirstPointMode & move)
                            {
                                float PR = 0;
                                PR = (Math.Max(PRadius, Line) + 3f) * 2;
                                DrawPoint(gr, _br, tmppointf.X, tmppointf.Y, PR, PointStyle.Circle);
                            }
                            else
                            {
                                if (PRadius > 0)
                                {
                                    DrawPoint(gr, _br, tmppointf.X, tmppointf.Y, DrawHL ? 2 * PRadius : PRadius, PointStyle);
                                }
                            }
                            // Segments start only with the second drawn point of a list.
                            if (!move && Line > 0)
                            {
                                // note on error in Drawline
                                try
                                {
                                    gr.DrawLine(_pn, last, tmppointf);
                                }
                                catch (Exception e)
                                {
                                    GSE.Logger.LogException(e);
                                }
                            }
                        }
                        move = false;
                        last.X = tmppointf.X;
                        last.Y = tmppointf.Y;
                        // Moved to each drawn node so that the next fast paint resumes there.
                        plist.TagFast = tp;
                    }
                }
            }
        }

        /// <summary>
        /// Applies the unit conversion when there is one, then log10 if asked. Math.Log10 gives NaN
        /// for negative values and negative infinity for 0.
        /// </summary>
        public static double ConvertFromInCode(double native, UnitConverter.Conversion uc, AlterFunction af)
        {
            double d = native;
            if (uc != null)
            {
                d = uc.ConvertFromNative(d);
            }
            if (af == AlterFunction.Log10)
            {
                d = Math.Log10(d);
            }
            return d;
        }
    }
}
