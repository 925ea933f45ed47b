/*
 * Holds the geometry and fill data for Sankey chart ribbons and draws them with GDI+. SankeyData
 * turns one set of values into stacked band fractions in SetData and builds a waypoint route from
 * Start to End in SetPoints. Paint, CollectLabelData and DrawLabelData then walk the same
 * Fractions and Points, so SetData and SetPoints must run first, and Start and End must be set
 * before SetPoints. Index i of data, Fractions, colors, the label lists and symbolsToShow refers
 * to the same variable throughout. The smaller classes carry per-unit, per-port and per-pipe
 * values for the chart.
 */
using Sumo.Logic.Plants;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.EventArguments;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;

namespace Sumo.GUI.Charts.SankeyCharts
{
    class SankeyProcUnitData
    {
        public const float _minWidth = 1f;

        public double WidthIn { get; set; }
        public double WidthOut { get; set; }

        public SumoGUITools.Support.Vector2D ArrowDir { get; set; }
        /// <summary>
        /// Never below 1, so the arrow stays visible when both flows are zero or negative.
        /// </summary>
        public float ArrowWidth { get { return DConv.Max((float)1, (float)WidthIn, (float)WidthOut); } }
        public SumoGUITools.Support.Vector2D ArrowPos { get; set; }
    }

    /// <summary>
    /// Sorting a list of ports orders them by CompareValue alone.
    /// </summary>
    class SankeyPortData : IComparable
    {
        public SumoGUITools.Support.Vector2D ArrowDir { get; set; }
        public float CompareValue { get; set; }
        public float Width { get; set; }

        public Connector Port { get; set; }
        public Connector GeneratedPort { get; set; }

        public int CompareTo(object obj)
        {
            return CompareValue.CompareTo((obj as SankeyPortData).CompareValue);
        }
    }

    class SankeyPipeData
    {
        public double NativeValue { get; set; }
        public double CalculatedValue { get; set; }

        public Pipe GeneratedPipe { get; set; }
    }


    /// <summary>
    /// One ribbon split across its width into colored bands; Fractions and Points keep their values
    /// between calls until they are set again.
    /// </summary>
    class SankeyData
    {
        public float[] Fractions = new[] { 1f };
        public float TotalWidth;
        public SankeyPoint Start;
        public SankeyPoint End;
        public List<SankeyPoint> Points = new List<SankeyPoint>();
        /// <summary>
        /// Set by SetData when no visible positive value exists; Paint then draws a single outline
        /// with the empty pen instead of filled bands.
        /// </summary>
        public bool Empty = false;

        public void SetData(float width, double[] data, List<SankeyVariable> symbolsToShow)
        {
            TotalWidth = width;
            // Clamped to at least 3 so that even a zero flow is drawn as a thin ribbon.
            if (TotalWidth < 3)
                TotalWidth = 3;

            double totVal = 0;
            for (int i = 0; i < data.Length; i++)
            {
                // Only visible, positive values count toward the total, so negative or hidden
                // entries cannot shrink or invert the other bands.
                if (data[i] > 0 && symbolsToShow[i].Visible)
                    totVal += symbolsToShow[i].UnitConversion.ConvertFromNative(data[i]);
            }

            // The array is reallocated only when the variable count changes; otherwise every slot
            // is overwritten below.
            if (Fractions.Length != data.Length)
                Fractions = new float[data.Length];

            Empty = false;
            if (totVal <= 0)
            {
                Empty = true;
                // A total of 1 avoids dividing by zero; no visible value is positive here, so
                // every fraction comes out 0.
                totVal = 1;
            }

            for (int i = 0; i < data.Length; i++)
            {
                // Example: visible converted values 30 and 10 give fractions 0.75 and 0.25; a
                // hidden or negative entry gets 0, so the visible bands still fill the full width.
                Fractions[i] = symbolsToShow[i].Visible ? Math.Max(0, (float)(symbolsToShow[i].UnitConversion.ConvertFromNative(data[i]) / totVal)) : 0f;
            }
        }

        /// <summary>
        /// Rebuilds Points as Start, then any turning waypoints, then End, each with a direction;
        /// Paint joins neighbours with equal directions by a curve and unequal ones by an arc. sy
        /// is read only when a reversed route must detour past both ends.
        /// </summary>
        public void SetPoints(float sy, float ey)
        {
            Points.Clear();
            Points.Add(Start);


            // Both ends face the same way: a nearly straight path needs no waypoint, an end lying
            // ahead gets an S-bend through the midpoint, and an end lying behind makes the ribbon
            // loop back.
            if (Start.Dir == End.Dir)
            {
                var diff = End.Pos - Start.Pos;
                var mid = Start.Pos + 0.5f * diff;
                var qu1 = Start.Pos + 0.25f * diff;

                diff.SetLength(1f);

                // Within 0.1 of the unit direction to End, the ribbon counts as straight and only
                // Start and End remain.
                if (!Start.Dir.CloseEnough(diff, 0.1f))
                {
                    var rotDiff = diff.Right();
                    var rotStart = Start.Dir.Right();

                    // For unit vectors |a-b|² = 2 - 2cos(angle), so a value below 2 means End lies
                    // less than 90 degrees off the start direction.
                    if ((diff - Start.Dir).LengthSquared < 2)
                    {
                        //same direction
                        var rotdet = rotDiff.X * rotStart.Y - rotDiff.Y * rotStart.X;
                        // Intersects the line through Start perpendicular to its direction with
                        // the line through the quarter point perpendicular to the chord; the
                        // midpoint's direction is perpendicular to the radius from that
                        // intersection and is flipped when the intersection lies on the other
                        // side.
                        var slength = (rotDiff.X * (qu1.Y - Start.Pos.Y) - rotDiff.Y * (qu1.X - Start.Pos.X)) / rotdet;
                        var intersection = Start.Pos + slength * rotStart;
                        var newDir = (mid - intersection).Right();
                        if (slength < 0) newDir = new SumoGUITools.Support.Vector2D( -1f * newDir.X, -1f * newDir.Y);
                        newDir.SetLength(1);

                        Points.Add(new SankeyPoint(mid, newDir));
                    }
                    else
                    {
                        //turn around
                        var dir = SumoGUITools.Support.Vector2D.Null.AngularDirection(Start.Dir, diff);
                        var dir2 = Start.Pos.AngularDirection(Start.Pos + Start.Dir, mid - dir * TotalWidth * rotStart);

                        // When both side tests agree and are non-zero, the loop turns sideways and
                        // back through four quarter-turn waypoints, sized by half the vertical gap
                        // to the midpoint; otherwise the route detours vertically past both ends.
                        if (dir != 0 && dir == dir2)
                        {
                            var length = Math.Abs(mid.Y - Start.Pos.Y) * 0.5f;
                            Points.Add(new SankeyPoint(Start.Pos + Start.Dir * length + dir * rotStart * length, dir * rotStart));
                            Points.Add(new SankeyPoint(Start.Pos + 2 * dir * rotStart * length, -1 * Start.Dir));
                            Points.Add(new SankeyPoint(End.Pos - 2 * dir * rotStart * length, -1 * End.Dir));
                            Points.Add(new SankeyPoint(End.Pos - End.Dir * length - dir * rotStart * length, dir * rotStart));
                        }
                        else
                        {
                            float yPos;
                            int dir2a;
                            // sy picks the side: if it is greater than Start's Y, the detour runs
                            // TotalWidth beyond the smaller of the two Y values, otherwise beyond
                            // the larger, so the loop clears both ribbon ends.
                            if (sy > (float)Start.Pos.Y)
                            {
                                yPos = Math.Min(Start.Pos.Y, End.Pos.Y) - TotalWidth;
                                dir2a = -1;
                            }
                            else
                            {
                                yPos = Math.Max(Start.Pos.Y, End.Pos.Y) + TotalWidth;
                                dir2a = 1;
                            }

                            var length = Math.Abs(yPos - Start.Pos.Y) * 0.5f;
                            Points.Add(new SankeyPoint(Start.Pos + Start.Dir * length + SumoGUITools.Support.Vector2D.UnitY * dir2a * length, SumoGUITools.Support.Vector2D.UnitY * dir2a));
                            Points.Add(new SankeyPoint(Start.Pos + 2 * SumoGUITools.Support.Vector2D.UnitY * dir2a * length, -1 * Start.Dir));

                            length = Math.Abs(yPos - End.Pos.Y) * 0.5f;
                            Points.Add(new SankeyPoint(End.Pos + 2 * SumoGUITools.Support.Vector2D.UnitY * dir2a * length, -1 * End.Dir));
                            Points.Add(new SankeyPoint(End.Pos - End.Dir * length + SumoGUITools.Support.Vector2D.UnitY * dir2a * length, SumoGUITools.Support.Vector2D.UnitY * -dir2a));
                        }
                    }
                }
            }
            //start and end point in opposite horizontal directions
            else if ((Start.Dir.X == -End.Dir.X) && (Start.Dir.Y == 0))
            {
                // distFrac is positive when End lies ahead of Start along its direction. Example:
                // Start (0,0) facing (1,0) and End (10,20) facing (-1,0) give distFrac 10, dY 10,
                // dX 10, dSign 1, so waypoints (10,0) facing +X and (20,10) facing +Y form a
                // U-turn of radius 10 into End.
                var distFrac = (End.Pos.X - Start.Pos.X) * Start.Dir.X;
                var dY = (End.Pos.Y - Start.Pos.Y) * 0.5f;
                var dX = Math.Abs(dY) * Start.Dir.X;
                var dSign = Math.Sign(End.Pos.Y - Start.Pos.Y);

                if (distFrac > 0)
                {
                    Points.Add(new SankeyPoint(End.Pos.X, Start.Pos.Y, Start.Dir.X, 0));
                    Points.Add(new SankeyPoint(End.Pos.X + dX, Start.Pos.Y + dY, 0, dSign));
                }
                else
                {
                    // End is level with Start or behind it, so the U-turn is made at Start's X
                    // before the ribbon runs along End's Y.
                    Points.Add(new SankeyPoint(Start.Pos.X + dX, Start.Pos.Y + dY, 0, dSign));
                    Points.Add(new SankeyPoint(Start.Pos.X, End.Pos.Y, End.Dir.X, 0));
                }
            }

            // Any other pair of directions gets no waypoints and is joined directly.
            Points.Add(End);
        }

        /// <summary>
        /// Each band is traced as a closed path: out along its near edge at offset pos from the
        /// centre line, across the arrow head, and back along its far edge at pos + width, then
        /// filled with colors[i]. Equal-direction neighbours are joined by a Bezier whose control
        /// arms are 0.4 of the chord; other neighbours are joined by an arc about GetTurnCenter.
        /// Bands stack upward from -TotalWidth/2.
        /// </summary>
        public void Paint(Graphics gr, GPWrapper gp, List<SankeyVariable> colors, Pen empty, float arrowLength = 0.0f)
        {
            float pos = -TotalWidth * 0.5f;
            for (int i = 0; i < Fractions.Length; i++)
            {
                float width = Fractions[i] * TotalWidth;
                var oldPos = Points[0].Dir.Right();
                gp.Start(Points[0].Pos + oldPos * pos);
                for (int j = 1; j < Points.Count; j++)
                {
                    var newPos = Points[j].Dir.Right();
                    if (Points[j].Dir == Points[j - 1].Dir)
                    {
                        var length = (Points[j].Pos - Points[j - 1].Pos).Length * 0.4f;
                        var pst = Points[j].Pos + pos * newPos;
                        gp.BezierTo(gp.Last + Points[j - 1].Dir * length, pst - Points[j].Dir * length, pst);
                    }
                    else
                    {
                        var center = GetTurnCenter(Points[j - 1].Pos, Points[j - 1].Dir, Points[j].Pos, Points[j].Dir);

                        var pst = Points[j].Pos + pos * newPos;
                        gp.ArcTo(pst, center, 100);

                    }

                    oldPos = newPos;
                }

                var arr = ArrowPoint(pos, TotalWidth, arrowLength);
                SankeyPoint last = Points[Points.Count - 1];
                gp.LineTo(last.Pos + pos * oldPos + arr * last.Dir);

                // An empty ribbon draws only the first band's edge path with the empty pen and
                // returns.
                if (Empty)
                {
                    gr.DrawPath(empty, gp.GetPath());
                    return;
                }
                else
                {
                    pos += width;

                    arr = ArrowPoint(pos, TotalWidth, arrowLength);
                    // When this band straddles the centre line, the arrow tip at the centre is
                    // added so the outline follows both sides of the point.
                    if (pos > 0 && pos < width)
                        gp.LineTo(last.Pos + arrowLength * last.Dir);
                    gp.LineTo(last.Pos + pos * oldPos + arr * last.Dir);

                    gp.LineTo(last.Pos + oldPos * pos);

                    // The return edge walks the points backwards, so the Bezier arms and arc
                    // centres use the neighbours in swapped order.
                    for (int j = Points.Count - 2; j >= 0; j--)
                    {
                        var newPos = Points[j].Dir.Right();
                        if (Points[j].Dir == Points[j + 1].Dir)
                        {
                            var length = (Points[j].Pos - Points[j + 1].Pos).Length * 0.4f;
                            var pst = Points[j].Pos + pos * newPos;
                            gp.BezierTo(gp.Last - Points[j + 1].Dir * length, pst + Points[j].Dir * length, pst);
                        }
                        else
                        {
                            var center = GetTurnCenter(Points[j + 1].Pos, Points[j + 1].Dir, Points[j].Pos, Points[j].Dir);

                            var pst = Points[j].Pos + pos * newPos;
                            gp.ArcTo(pst, center, 100);

                        }

                        oldPos = newPos;
                    }

                    var pth = gp.ClosePath();

                    // The shared brush is recolored before each band is filled.
                    SumoSettings.CommonColors.Common_Brush.Color = colors[i].Color;
                    gr.FillPath(SumoSettings.CommonColors.Common_Brush, pth);
                }
            }
        }

        /// <summary>
        /// Arrow head length at lateral offset y, falling linearly from arrowLength on the centre
        /// line to 0 at either edge. Example: TotalWidth 10 and arrowLength 4 give 4 at y 0, 2 at y
        /// 2.5 and 0 at y -5.
        /// </summary>
        float ArrowPoint(float y, float totalwidth, float arrowLength)
        {
            return (1 - Math.Abs(y) / totalwidth * 2) * arrowLength;
        }

        /// <summary>
        /// Intersects the line through p1 perpendicular to d1 with the line through p2
        /// perpendicular to d2; Paint uses that point as the centre of the arc between them.
        /// </summary>
        SumoGUITools.Support.Vector2D GetTurnCenter(SumoGUITools.Support.Vector2D p1, SumoGUITools.Support.Vector2D d1, SumoGUITools.Support.Vector2D p2, SumoGUITools.Support.Vector2D d2)
        {
            var rotD1 = d1.Right();
            var rotD2 = d2.Right();
            var det = rotD1.Y * rotD2.X - rotD1.X * rotD2.Y;

            var length = ((p1.X - p2.X) * rotD2.Y - (p1.Y - p2.Y) * rotD2.X) / det;

            return p1 + length * rotD1;
        }

        /// <summary>
        /// For every band, appends the Y of its centre at the start point and the text getVal
        /// returns for it, in band order, so both lists share the index i.
        /// </summary>
        public void CollectLabelData(Func<int, string> getVal, List<float> outCenters, List<string> outStrings)
        {
            float pos = -TotalWidth * 0.5f;
            for (int i = 0; i < Fractions.Length; i++)
            {
                float width = Fractions[i] * TotalWidth;
                var oldPos = Points[0].Dir.Right();

                pos += width * 0.5f;

                string str = getVal(i);
                var pst = Points[0].Pos + oldPos * pos;

                outCenters.Add((float)pst.Y);
                outStrings.Add(str);

                pos += width * 0.5f;
            }
        }

        /// <summary>
        /// Draws labels only for visible variables, each centred vertically on its band; a mirrored
        /// value of 1 starts the text at x, and any other value ends it at x.
        /// </summary>
        public void DrawLabelData(Graphics gr, Font font, List<float> centers, List<string> strings, float x, float mirrored, List<SankeyVariable> symbolsToShow)
        {
            for (int i = 0; i < Fractions.Length; i++)
            {
                if (symbolsToShow[i].Visible)
                {
                    var str = strings[i];
                    var center = centers[i];

                    var sz = gr.MeasureString(str, font);

                    if (mirrored == 1)
                        gr.DrawString(str, font, SumoSettings.CommonColors.Br_Black, x, center - sz.Height * 0.5f);
                    else
                        gr.DrawString(str, font, SumoSettings.CommonColors.Br_Black, x - sz.Width, center - sz.Height * 0.5f);
                }
            }
        }
    }

    struct SankeyPoint
    {
        public SankeyPoint(float x, float y, float dx, float dy)
        {
            Pos = new SumoGUITools.Support.Vector2D(x, y);
            Dir = new SumoGUITools.Support.Vector2D(dx, dy);
        }

        public SankeyPoint(SumoGUITools.Support.Vector2D p, SumoGUITools.Support.Vector2D d)
        {
            Pos = p;
            Dir = d;
        }

        public SumoGUITools.Support.Vector2D Pos;
        public SumoGUITools.Support.Vector2D Dir;
    }
}
