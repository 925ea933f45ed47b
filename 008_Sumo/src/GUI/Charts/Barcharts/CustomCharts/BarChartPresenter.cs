/*
 * Lays out and draws a grouped bar chart with GDI+: one group per HistoColumn along the x axis,
 * one bar per visible HistoRow inside each group, and a y axis with labelled grid lines. Paint can
 * first rebuild every row's unit conversion and can rescale through SetMax. It then writes each
 * column's horizontal extent and each bar's rectangle back into the column objects. Pointing reads
 * those stored rectangles, so its answers follow the most recent Paint.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using Sumo.Support.Conversion;
using Sumo.Engine;
using Sumo.Logic.Plants;

namespace Sumo.GUI.Charts.Barcharts.CustomCharts
{
    internal class Histogram
    {
        public float Width
        {
            get { return _width; }
            set { _width = value; }
        }
        private float _width = 200;

        public float Height
        {
            get { return _height; }
            set { _height = value; }
        }
        private float _height = 200;

        private int _splitCountY = 10;
        public int SplitY
        {
            get { return _splitCountY; }
            set { _splitCountY = value; }
        }

        private double _maxY = 0;
        public double MaxY
        {
            get { return _maxY; }
            set { _maxY = value; }
        }

        private double _minY = 0;
        public double MinY
        {
            get { return _minY; }
            set { _minY = value; }
        }

        /// <summary>
        /// Pixel y of the x axis, written by each Paint: the zero line when the value range spans
        /// zero, otherwise the bottom of the plot area.
        /// </summary>
        public float XAxleY { get; set; }

        private Color _backColor = Color.White;
        public Color ForeColor
        {
            get { return _foreColor; }
            set { _foreColor = value; }
        }

        private Color _foreColor = Color.Black;
        public Color BackColor
        {
            get { return _backColor; }
            set { _backColor = value; }
        }

        private string _yFormat = "0.00";
        public string YFormat
        {
            get { return _yFormat; }
            set { _yFormat = value; }
        }
        private string _yAxle = "Y";
        public string YAxle
        {
            get { return _yAxle; }
            set { _yAxle = value; }
        }

        private Support.DataManipulation.LastDrawedPointing _ldp = new Support.DataManipulation.LastDrawedPointing();
        public List<HistoColumn> Columns = new List<HistoColumn>();
        public List<HistoRow> Rows = new List<HistoRow>();

        public Legend<HistoRow> Legend { get; private set; }

        /// <summary>
        /// The legend is created once, from the Rows list present at construction; the bar chart
        /// commands refill that list in place.
        /// </summary>
        public Histogram()
        {
            Legend = new Legend<HistoRow>(new Support.DataManipulation.ListInterface<ILegendRow, HistoRow>(Rows));
        }

        /// <summary>
        /// Returns the text for the bar under the point, or an empty string if there is none. x and
        /// y are chart coordinates without the X0 and Y0 given to Paint, because startX, endX and
        /// Areas are stored inside its translate transform. Every visible row needs an Areas entry
        /// in each visible column.
        /// </summary>
        public string Pointing(float x, float y)
        {
            foreach(HistoColumn hc in Columns)
            {
                if(hc.Visible && x > hc.startX && x < hc.endX)
                {
                    foreach(HistoRow hr in Rows)
                    {
                        if(hr.Visible)
                        {
                            if (hc.Areas[hr].Bottom > y && hc.Areas[hr].Top < y && hc.Areas[hr].Left < x && hc.Areas[hr].Right > x)
                            {
                                String yString;
                                // A current unit of "?" shows the native value with no conversion
                                // and no unit suffix.
                                if (hr.UnitConversion.CurrentUnit == "?")
                                    yString = AlriBex.Support.SumoConverter.ToString(hr.Cells[hc]);
                                else
                                    yString = AlriBex.Support.SumoConverter.ToString(hr.UnitConversion.ConvertFromNative(hr.Cells[hc])) + " " + hr.UnitConversion.CurrentUnit;

                                return String.Format("{0} {1}: {2}", hc.Name, hr.FormattedName, yString);
                            }
                        }
                    }
                }
            }
            return "";
        }

        /// <summary>
        /// Scans the converted values of visible rows across all columns, visible or not. Because
        /// max and min start at 0, the range always includes zero. MinY is reset to 0 and lowered
        /// only for negative data, while MaxY is only ever raised here, so a larger earlier value
        /// stays after the data shrinks.
        /// </summary>
        public void SetMax()
        {
            double max = 0;
            double min = 0;
            double num = 0; 

            foreach(HistoColumn hc in Columns)
            {
                num = 0;
                foreach(HistoRow hr in Rows)
                {   
                    if(hr.Visible)
                    {
                        num = hr.UnitConversion.ConvertFromNative(hr.Cells[hc]);
                        if (num > max)
                            max = num;
                        if (num < min)
                            min = num;
                    }
                }
            }

            _minY = 0;
            
            if (max > _maxY)
                _maxY = Support.Conversion.DConv.FirstBiggerRound(max, 1.2f);
            
            if (min < _minY)
                _minY = Support.Conversion.DConv.FirstSmallerRound(min, 1.2f);
        }

        /// <summary>
        /// When false, the next Paint rebuilds every row's UnitConversion. Paint sets it back to
        /// true at its end, so it must be cleared again after unit settings change.
        /// </summary>
        private bool _fast;
        public bool Fast
        {
            get { return _fast; }
            set { _fast = value; }
        }

        public bool AutoScale
        {
            get { return _autoscale; }
            set { _autoscale = value; }
        }
        private bool _autoscale;

        /// <summary>
        /// Draws the chart with its top-left corner at X0, Y0. The margins come from the printed
        /// ymax label: xY0.X is its width and xY0.Y is one and a half times its height, so wider
        /// numbers push the plot area to the right.
        /// </summary>
        public void Paint(Graphics gr, float X0, float Y0)
        {
            gr.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;

            if(!_fast)
            {
                foreach(HistoRow hr in Rows)
                {
                    if (hr.Reference != null && hr.Reference.ReferredVariable != null)
                        hr.UnitConversion = UnitConverter.MasterInstance.GetConversion(hr.Reference.ReferredVariable.InCodeUnit, "!!SystemDefault!!");
                    else
                        hr.UnitConversion = UnitConverter.MasterInstance.GetConversion(hr.MeasuredUnit, "!!SystemDefault!!");
                }
            }

            if (_autoscale)
                SetMax();

            gr.TranslateTransform(X0, Y0);

            // r starts at the row count, or 1 when there are no rows. It is later reduced once for
            // each invisible row, giving the number of bars per group.
            int c = Columns.Count;
            int r = Rows.Count;
            if (r == 0)
                r = 1;
            double ymax = MaxY;
            double ymin = MinY;
            // An empty or inverted range becomes 0 to 1e-50, so the later value-to-pixel scale
            // divides by a non-zero span.
            if (ymax <= ymin)
            {
                ymin = 0;
                ymax = 1e-50;
            }
            SizeF Size = gr.MeasureString(ymax.ToString(_yFormat), SumoGUITools.GUIUtility.DefaultFont);
            PointF xY0 = new PointF(Size.Width, Size.Height * 1.5f);
            PointF XY1 = new PointF(_width - xY0.Y, _height - xY0.Y);

            // Maps value space (x from 0 to the column count, y from ymin to ymax) onto the plot
            // area in chart coordinates. X0 and Y0 are left out because RealWorldCoord results are
            // drawn inside the translate transform.
            _ldp.Init(xY0.X, 2 * xY0.Y, XY1.X - xY0.X, XY1.Y - 2 * xY0.Y
                , 0, ymin, Columns.Count, ymax, 0, ymin, Columns.Count, ymax);

            // When the range spans zero, the x axis is drawn at the pixel for value 0 and grid
            // lines are stepped from there; otherwise the axis sits on the bottom margin.
            float xAxleY = _height - xY0.Y;
            bool nullline = false;
            if (ymin < 0 && ymax >= 0)
            {
                PointF zeroInCanvas = _ldp.RealWorldCoord(0, 0);
                xAxleY = zeroInCanvas.Y;
                nullline = true;
            }
            double D = _splitCountY;

            _br.Color = _backColor;
            gr.FillRectangle(_br, 0, 0, _width, _height);
            _pn.Color = _foreColor;
            XAxleY = xAxleY;

            gr.DrawLine(_pn, xY0.X, _height - xY0.Y / 2f, xY0.X, xY0.Y);
            
            gr.DrawLine(_pn, xY0.X, xAxleY, _width - Size.Width, xAxleY);

            _pn.EndCap = System.Drawing.Drawing2D.LineCap.NoAnchor;

            _br.Color = _foreColor;
            Size = gr.MeasureString(_yAxle, SumoGUITools.GUIUtility.DefaultFont);
            float ttlheight = Size.Height;
            gr.DrawString(_yAxle, SumoGUITools.GUIUtility.DefaultFont, _br, xY0.X, 0);
            double Spaceing = (XY1.Y - xY0.Y * 2) / D;

            // If labels would overlap, D is cut to the largest divisor of the split count that
            // fits the label height. Example: D 10, plot height 100 and label height 14 give mx =
            // (int)(100 / 14) - 1 = 6; 10 % 6 fails and 10 % 5 passes, so D becomes 5 and the gap
            // 20.
            if (Spaceing < ttlheight)
            {
                int mx = (int)((XY1.Y - xY0.Y * 2) / ttlheight) - 1;
                // With room for no label at all, Paint stops here and draws no grid lines and no
                // bars.
                if(mx <1)
                {
                    D = 1;
                    return;
                }
                while (D % mx != 0)
                    --mx;

                D = mx;
                Spaceing = (XY1.Y - xY0.Y * 2) / D;
            }
            double _Y = (ymax - ymin) / D;

            _pn.Color = Color.LightGray;

            if (nullline)
            {
                // The first grid value is ymin truncated toward zero to a whole number of steps.
                // Example: ymin -2.5 with a step of 1 starts at -2.
                double neg = _Y * (int)(ymin / _Y);
                double n = (double)neg;
                while (n <= ymax)
                {
                    float y = _ldp.RealWorldCoord(0, (double)n).Y;
                    gr.DrawLine(_pn, xY0.X - xY0.Y / 4, y, XY1.X, y);

                    string yVal = n.ToString(_yFormat);
                    Size = gr.MeasureString(yVal, SumoGUITools.GUIUtility.DefaultFont);

                    if (Math.Abs(y - xAxleY) >= 0.1)
                    {
                        gr.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
                        gr.DrawLine(_pn, xY0.X - xY0.Y / 4f, y, XY1.X, y);
                        gr.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                    }

                    gr.DrawString(yVal, SumoGUITools.GUIUtility.DefaultFont, _br, xY0.X - Size.Width, y - Size.Height / 2);
                    n += _Y;
                }
            }
            else
            {
                // Without a zero line, the labels count up from 0 in steps of _Y, starting at the
                // bottom of the plot area.
                for (int n = 0; n <= D; n++)
                {
                    gr.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
                    gr.DrawLine(_pn, xY0.X - xY0.Y / 4, (float)(XY1.Y - Spaceing * n), XY1.X, (float)(XY1.Y - Spaceing * n));
                    string yVal = (_Y * n).ToString(_yFormat);
                    Size = gr.MeasureString(yVal, SumoGUITools.GUIUtility.DefaultFont);
                    gr.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                    gr.DrawString(yVal, SumoGUITools.GUIUtility.DefaultFont, _br, xY0.X - Size.Width, (float)(XY1.Y - Spaceing * n - Size.Height / 2));
                }
            }

            foreach (HistoRow hr in Rows)
            {
                if (!hr.Visible)
                    r--;
            }

            // From here on, Spaceing is the width of one column group and _Y is the number of
            // pixels per value unit.
            Spaceing = (XY1.X - xY0.X) / Columns.Count;
            _Y = (XY1.Y - xY0.Y * 2) / (ymax - ymin);
            int counter = 0;

            foreach (HistoColumn hc in Columns)
            {
                String name = DConv.LimitLength(gr, SumoGUITools.GUIUtility.DefaultFont, hc.Name, (float)Spaceing, "…");
                Size = gr.MeasureString(name, SumoGUITools.GUIUtility.DefaultFont);

                _br.Color = _foreColor;
                hc.startX = (float)(xY0.X + (counter * Spaceing));
                hc.endX = (float)(xY0.X + (counter * Spaceing) + Spaceing);
                gr.DrawString(name, SumoGUITools.GUIUtility.DefaultFont, _br, (float)(xY0.X + (counter * Spaceing) + Spaceing / 2 - Size.Width / 2), _height - Size.Height);
                gr.DrawLine(_pn, hc.endX, XY1.Y - xY0.Y / 2, (float)(xY0.X + (counter * Spaceing)+Spaceing), XY1.Y + xY0.Y / 2);
                if (nullline)
                {
                    gr.DrawLine(_pn, (float)(xY0.X + counter * Spaceing + Spaceing), xAxleY - xY0.Y / 2, (float)(xY0.X + counter * Spaceing + Spaceing), xAxleY + xY0.Y / 2);
                }

                // The bars share 90 percent of the group width, capped at half the group. Example:
                // a group 100 wide with one visible row gives 90, capped to 50 and centred at
                // offset 25; three rows give bars 30 wide starting at offset 5. With no visible
                // rows, r is 0 and the cap sets the width.
                float boxwidth = (float)(Spaceing * 0.9f) / r;
                if ((boxwidth) > (Spaceing * 0.5))
                    boxwidth = (float)Spaceing * 0.5f;
                float baseOffset = (float)((Spaceing - boxwidth * r) / 2);
                
                foreach (HistoRow hr in Rows)
                {
                    if (hr.Visible)
                    {
                        float height = (float)(hr.UnitConversion.ConvertFromNative(hr.Cells[hc]) * _Y);
                        _br.Color = hr.Color;
                        
                        if (nullline)
                        {
                            // A negative bar hangs below the zero line with its height flipped
                            // positive. This keeps Bottom below Top, which Pointing's hit test
                            // needs.
                            if (height < 0)
                                hc.Areas[hr] = new RectangleF((float)(xY0.X + counter * Spaceing + baseOffset), xAxleY, boxwidth, -height);
                            else
                                hc.Areas[hr] = new RectangleF((float)(xY0.X + counter * Spaceing + baseOffset), xAxleY - height, boxwidth, height);
                        }
                        else
                        {
                            hc.Areas[hr] = new RectangleF((float)(xY0.X + counter * Spaceing + baseOffset), _height - xY0.Y - height, boxwidth, height);
                        }
                        gr.FillRectangle(_br, hc.Areas[hr]);
                        baseOffset += boxwidth;
                    }
                }
                counter++;
            }

            gr.TranslateTransform(-X0, -Y0);
            // Later paints reuse the unit conversions built on this pass until Fast is set to
            // false.
            _fast = true;
        }

        /// <summary>
        /// The brush and pen are static and shared by every Histogram; Paint sets their color
        /// before each use.
        /// </summary>
        private static SolidBrush _br = new SolidBrush(Color.Black);
        private static Pen _pn = new Pen(Color.Black);

        /// <summary>
        /// Clears er and then collects each substring enclosed by a pair of double quotes; a final
        /// unmatched quote is ignored. Example: a "b" "c" yields b and c.
        /// </summary>
        private static void getNames(List<string> er, string line)
        {
            int index = 0;
            int start, stop;
            er.Clear();
            start = line.IndexOf('"', index);

            while (start >= 0)
            {
                stop = line.IndexOf('"', start + 1);
                if (stop < 0)
                    break;
                er.Add(line.Substring(start + 1, stop - start - 1));
                index = stop + 1;
                start = line.IndexOf('"', index);
            }
        }
    }

    /// <summary>
    /// One group on the x axis. Histogram.Paint writes startX, endX and Areas and lays out every
    /// column whether or not Visible is set; Pointing skips invisible columns.
    /// </summary>
    class HistoColumn
    {
        /// <summary>
        /// The name of the collumn
        /// </summary>
        public String Name = "";

        public float startX;
        public float endX;

        /// <summary>
        /// if the collumn is active
        /// </summary>
        public bool Visible = true;

        public Dictionary<HistoRow, RectangleF> Areas = new Dictionary<HistoRow, RectangleF>();

        public VariableItem Reference = null;
    }
    /// <summary>
    /// One data series, drawn as one bar per column in Color and listed in the legend. Cells holds
    /// its native value for each column and is read with the dictionary indexer, so every column on
    /// the chart needs an entry for each visible row.
    /// </summary>
    class HistoRow : ILegendRow
    {
        /// <summary>
        /// The color of the drawn rectangles
        /// </summary>
        public Color Color = Color.Blue;

        /// <summary>
        /// The name and unit of the row
        /// </summary>
        public String Name = "";

        /// <summary>
        /// The name and unit availble to register parameters, 
        /// like monitored variables and expect point tags
        /// </summary>
        public String UnifiedName = "";

        /// <summary>
        /// If a parameter is mapped like Upstream_Pump_1.Flow 
        /// </summary>
        public VariableItem Reference = null;

        /// <summary>
        /// The unit to make conversions
        /// </summary>
        public String MeasuredUnit;

        #region Legend
        public String FormattedName
        {
            get
            {
                if (Reference != null)
                    return Reference.FormattedName;
                return Name;
            }
        }

        public RectangleF LegendPosition { get; set; } = RectangleF.Empty;

        public bool DrawCheckBox
        {
            get { return true; }
        }

        public RectangleF LegendCheckbox { get; set; } = RectangleF.Empty;

        public bool Visible { get; set; } = true;

        public RectangleF LegendSwitchbox { get; set; } = RectangleF.Empty;

        public bool IsRight
        {
            get { return false; }
        }

        public UnitConverter.Conversion UnitConversion { get; set; } = null;

        public void DrawStyle(Graphics gr, float x, float y, float w, float h)
        {
            using (SolidBrush br = new SolidBrush(Color))
            {
                gr.FillRectangle(br, x, y, w, h);
            }
        }
        #endregion

        public Dictionary<HistoColumn, double> Cells = new Dictionary<HistoColumn, double>();

        public HistoRow(UnitConverter.Conversion uc)
        {
            UnitConversion = uc;
        }
    }
}
