/*
 * Holds a set of time lines and plots them as a chart with an X axis, a left Y axis and an
 * optional right Y axis; each axis range is either fixed or computed from the data. Points enter
 * through AddDataPoint. Paint calls SetMax when auto-scaling to recompute the ranges, draws the
 * axes, ticks and grid into a new bitmap, plots the visible lines and keeps that bitmap as a
 * cache. Most property setters clear _fast so the next Paint redraws everything; otherwise the
 * cached image is reused. Pointing maps the cursor through the pixel-to-data mapping set by the
 * last Paint, so it gives results only after a Paint. RCode exports the lines as an R script.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using System.IO;
using System.Drawing.Drawing2D;
using System.Text;
using Sumo.Engine;

namespace Sumo.GUI.Charts.Timecharts.CustomCharts
{
	internal class TimeChart
	{
		#region TimeLines
		/// <summary>
		/// Lines are plotted, hovered and exported in list order; the constructor builds the legend
		/// from this list instance.
		/// </summary>
		public List<TimeLine> TimeLines = new List<TimeLine>();
		#endregion

		#region Values
		public int Tag;
		VariableItem _sumonamexaxle = null;
		string _xAxle = "t";
		string _yAxle = "Data";
		/// <summary>
		/// When true, Paint copies the cached _bmp instead of redrawing the axes, labels and grid;
		/// setters clear it and every completed Paint sets it again.
		/// </summary>
		bool _fast = false;
		bool _autoscale = false;
		/// <summary>
		/// Last rendered chart image, owned here; Paint disposes the previous image when it stores
		/// a new one.
		/// </summary>
		Bitmap _bmp = null;
		public bool HideMeasuredData { get; set; }
		IntervalFormatter _yFormat = new IntervalFormatter();
		IntervalFormatter _xFormat = new IntervalFormatter();
		
		/// <summary>
		/// Formats right-axis tick labels and the hover values of lines whose IsRight is set.
		/// </summary>
		public IntervalFormatter YFormat_Right { get; private set; } = new IntervalFormatter();
		float _width = 200;
		float _height = 200;
		PointD _mins = new PointD (0,0);
		PointD _maxs = new PointD(5,5);
		/// <summary>
		/// Packs the right axis range: X holds the maximum and Y holds the minimum, as read by
		/// MaxY_Right and MinY_Right.
		/// </summary>
		PointD _right = new PointD(36000, 12000);
		/// <summary>
		/// The Y components start at opposite infinities, so the first compared value replaces
		/// them.
		/// </summary>
		PointD _biggest = new PointD(0,double.NegativeInfinity);
		PointD _smallest = new PointD (0,double.PositiveInfinity);
		Font _font = SumoGUITools.GUIUtility.DefaultFont;
		Color _backColor = Color.White;
		Color _foreColor = Color.Black;
		/// <summary>
		/// Requested tick interval counts for X and Y; Paint may lower them in a local copy when
		/// the labels do not fit.
		/// </summary>
		Point _splitCount = new Point(10,10);
		AlterFunction _alterfunction = AlterFunction.Identity;

		/// <summary>
		/// Converts between screen pixels and data coordinates; Paint initialises it and Pointing
		/// reads it.
		/// </summary>
		LastDrawedPointing _ldp = new LastDrawedPointing();

		/// <summary>
		/// Only positive values that differ from the current one are stored, and they invalidate
		/// the cache; zero or negative values are ignored.
		/// </summary>
		public float Width {
			get {
				return _width;
			}

			set {
				if (value > 0 && value != _width) {
					_fast = false;
					_width = value;
				}
			}
		}

		/// <summary>
		/// Same rule as Width: non-positive or unchanged values are ignored.
		/// </summary>
		public float Height {
			get {
				return _height;
			}

			set {
				if (value > 0 && value != _height) {
					_fast = false;
					_height = value;
				}
			}
		}

		public bool Fast {
			get {
				return _fast;
			}

			set {
				_fast = value;
			}
		}

		public double MaxX {
			get {
				return _maxs.X;
			}

			set {
				_fast = false;
				_maxs.X = value;
			}
		}

		public double MaxY {
			get {
				return _maxs.Y;
			}

			set {
				_fast = false;
				_maxs.Y = value;
			}
		}
		
		public double MinX {
			get {
				return _mins.X;
			}

			set {
				_fast = false;
				_mins.X = value;
			}
		}

		public double MinY {
			get {
				return _mins.Y;
			}

			set {
				_fast = false;
				_mins.Y = value;
			}
		}
		public double MaxY_Right {
			get {
				return _right.X;
			}

			set {
				_fast = false;
				_right.X = value;
			}
		}
		public double MinY_Right {
			get {
				return _right.Y;
			}

			set {
				_fast = false;
				_right.Y = value;
			}
		}

		public Font Font {
			get {
				return _font;
			}

			set {
				_fast = false;
				_font = value;
			}
		}

		public IFormatter XFormat {
			get {
				return _xFormat;
			}
		}
		public IFormatter YFormat {
			get {
				return _yFormat;
			}
		}


		/// <summary>
		/// Unlike the other setters this one does not clear _fast, so a new label appears only
		/// after something else forces a full redraw.
		/// </summary>
		public string XAxle {
			get {
				return _xAxle;
			}
			set {
				_xAxle = value;
		}
	}



		public string YAxle {
			get {
				return _yAxle;
			}

			set {
				_fast = false;
				_yAxle = value;
			}
		}

		public Color ForeColor {
			get {
				return _foreColor;
			}

			set {
				_fast = false;
				_foreColor = value;
			}
		}
		public Color BackColor {
			get {
				return _backColor;
			}

			set {
				_fast = false;
				_backColor = value;
			}
		}

		public int SplitX {
			get {
				return _splitCount.X;
			}

			set {
				_fast = false;
				_splitCount.X = value;
			}
		}
		public int SplitY {
			get {
				return _splitCount.Y;
			}

			set {
				_fast = false;
				_splitCount.Y = value;
			}
		}

		public AlterFunction AlterFunction {
			get {
				return _alterfunction;
			}

			set {
				_fast = false;
				_alterfunction = value;
			}
		}
		#endregion

		#region Extended values
		/// <summary>
		/// Assigning a variable with the same FullName as the current one does nothing; any other
		/// assignment stores it and runs UpdateXAxis.
		/// </summary>
		public VariableItem SumoNameXAxle {
			get {
				return _sumonamexaxle;
			}

			set {
				if (_sumonamexaxle != null && value != null)
				{
					if (_sumonamexaxle.FullName == value.FullName)
						return;
				}

				_sumonamexaxle = value;

				UpdateXAxis();
			}
		}
		#endregion


		#region Axles position
		/// <summary>
		/// Pixel positions of the axes, recorded during the last full redraw in Paint.
		/// </summary>
		public float XAxleY { get; private set; }
		public float YAxleX { get; private set; }
		public float XAxleXMax { get; private set; }
		public float YAxleYMax { get; private set; }
		#endregion


		#region Auto values
		public bool AutoYMin { get; set; }
		public bool AutoYMax { get; set; }
		public bool AutoYMin_Right { get; set; } = true;
		public bool AutoYMax_Right { get; set; } = true;
		/// <summary>
		/// Growing lets the bound only widen toward the data, Window makes MinX equal MaxX minus
		/// AutoXWindow, and None leaves the bound untouched.
		/// </summary>
		public AutoMode AutoXMin { get; set; }
		public float AutoXWindow { get; set; }
		public AutoMode AutoXMax { get; set; }




		/// <summary>
		/// When positive and the X variable's FullName is "Sumo__Time", SetMax in Growing mode sets
		/// MaxX to this native value converted to display units instead of using the data maximum.
		/// </summary>
		public double HackFixXMaxAuto { get; set; }

		/// <summary>
		/// When set, AddDataPoint keeps only the latest non-measured point of each line.
		/// </summary>
		public bool FirstPointMode { get; set; }

		/// <summary>
		/// Turning this on reseeds each auto-managed bound, with minimums at 0 and maximums at
		/// negative infinity, and then calls SetMax. Because minimums only shrink toward the data,
		/// data spanning 5 to 20 leaves MinY at 0.
		/// </summary>
		public bool AutoScale {
			get {
				return _autoscale;
			}

			set {
				_autoscale = value;
				if (_autoscale)
				{
					if (AutoYMin)
						_mins.Y = 0;
					if (AutoYMax)
						_maxs.Y = double.NegativeInfinity;

					if (AutoYMin_Right)
						this.MinY_Right = 0;
					if (AutoYMax_Right)
						this.MaxY_Right = double.NegativeInfinity;

					if (AutoXMin != AutoMode.None)
						_mins.X = 0;
					if (AutoXMax != AutoMode.None)
						_maxs.X = double.NegativeInfinity;
					SetMax();
				}
			}
		}

		/// <summary>
		/// Largest visible data values, recomputed by SetMax and widened by AddDataPoint.
		/// </summary>
		public PointF DataMaxs {
			get {
				return (PointF)_biggest;
			}
		}

		/// <summary>
		/// Pointing clears this at its start and sets it when any line's highlight flips, which
		/// tells the caller a repaint is needed.
		/// </summary>
		public bool Changed { get; set; }
		/// <summary>
		/// While set, AddDataPoint drops every point not flagged as measured.
		/// </summary>
		public bool Locked { get; set; }

		/// <summary>
		/// When set, Paint draws no text labels.
		/// </summary>
		public bool Oversimplified { get; set; }

		public UnitConverter.Conversion XAxleConversion { get; set; }

		public LastDrawedPointing LastDrawedPointing {
			get {
				return _ldp;
			}
		}
		public Legend<TimeLine> Legend { get; private set; }
		#endregion

		/// <summary>
		/// Static, so every chart instance shares them; Paint sets their colour and end cap before
		/// each use.
		/// </summary>
		static SolidBrush _br = new SolidBrush(Color.White);
		static Pen _pn = new Pen(Color.Black);

		SizeF _lastlegendsize = SizeF.Empty;

		/// <summary>
		/// Both axes start in automatic mode, and X labels use two decimals.
		/// </summary>
		public TimeChart()
		{
			_xFormat.Decimals = 2;
			Oversimplified = false;
			AutoYMax = AutoYMin = true;
			AutoXMin = AutoXMax = AutoMode.Growing;
			Legend = new Legend<TimeLine>(new ListInterface<ILegendRow, TimeLine>(TimeLines));
			Legend.HasLeftRightSwitch = true;

		}

		public TimeChart Clone()
		{
			var result = new TimeChart();
			CloneTo(result);
			return result;
		}
		/// <summary>
		/// SumoNameXAxle is copied first because its setter runs UpdateXAxis, which resets the
		/// ranges; the range values copied afterwards then survive. _autoscale is assigned
		/// directly, which skips the AutoScale setter and its reseeding and SetMax call. Each time
		/// line is cloned with result as its owner.
		/// </summary>
		public TimeChart CloneTo(TimeChart result)
		{
			result.SumoNameXAxle = SumoNameXAxle;
			result.YAxle = YAxle;
			result.SplitX = SplitX;
			result.SplitY = SplitY;
			result.Width = Width;
			result.Height = Height;
			result.Font = Font;
			result.XFormat.Decimals = XFormat.Decimals;
			result.YFormat.Decimals = YFormat.Decimals;
			result.ForeColor = ForeColor;
			result.BackColor = BackColor;
			result._autoscale = _autoscale;
			result.AutoXMax = this.AutoXMax;
			result.AutoXWindow = this.AutoXWindow;
			result.AutoYMax = this.AutoYMax;
			result.AutoXMin = this.AutoXMin;
			result.AutoYMin = this.AutoYMin;
			result.MaxX = this.MaxX;
			result.MaxY = this.MaxY;
			result.MinX = MinX;
			result.MinY = MinY;
			result._biggest = _biggest;
			result.XAxleConversion = this.XAxleConversion.Clone();
			result.TimeLines.Clear();
			result.HackFixXMaxAuto = HackFixXMaxAuto;
			result.AlterFunction = this.AlterFunction;
			foreach (TimeLine tl in TimeLines)
			{
				result.TimeLines.Add(tl.Clone(result));
			}
			return result;
		}

		/// <summary>
		/// With no referred variable, the X conversion goes from ms to d; otherwise it goes from
		/// the variable's in-code unit to the system default. Reset then clears the points of
		/// reference lines and reseeds the auto bounds.
		/// </summary>
		public void UpdateXAxis()
		{
			_xAxle = _sumonamexaxle.ComputeFormattedName();

			if (_sumonamexaxle.ReferredVariable == null)
				this.XAxleConversion = Sumo.Support.Conversion.UnitConverter.MasterInstance.GetConversion("ms", "d");
			else
				this.XAxleConversion = Sumo.Support.Conversion.UnitConverter.MasterInstance.GetConversion(_sumonamexaxle.ReferredVariable.InCodeUnit, "!!SystemDefault!!");

			Reset();
			Fast = false;
		}

		/// <summary>
		/// Only lines with a Reference lose their points; other lines keep theirs. Auto bounds are
		/// seeded at infinities, with minimums at positive and maximums at negative infinity, so
		/// the next SetMax replaces them from the data.
		/// </summary>
		public void Reset()
		{
			foreach (TimeLine tl in TimeLines)
			{
				if (tl.Reference != null)
					tl.Points.Clear();
			}
			if (AutoYMin)
				_mins.Y = double.PositiveInfinity;
			if(AutoYMax)
				_maxs.Y = double.NegativeInfinity;
			if (AutoXMin != AutoMode.None)
				_mins.X = double.PositiveInfinity;
			if (AutoXMax != AutoMode.None)
				_maxs.X = double.NegativeInfinity;

			_fast = false;
		}

		/// <summary>
		/// The AutoScale assignment runs SetMax, but the assignments after it overwrite those
		/// results with infinity seeds, so the actual ranges come from the SetMax call in the next
		/// Paint.
		/// </summary>
		public void FullView()
		{
			AutoXMin = AutoMode.Growing;
			AutoYMin = true;
			AutoXMax = AutoMode.Growing;
			AutoYMax = true;
			AutoYMin_Right = true;
			AutoYMax_Right = true;
			AutoScale = true;

			MaxX = double.NegativeInfinity;
			MaxY = double.NegativeInfinity;
			MinX = double.PositiveInfinity;
			MinY = 0;

			MinY_Right = 0;
			MaxY_Right = double.NegativeInfinity;

			Fast = false;
		}

		/// <summary>
		/// A hidden line never counts; a visible line with a Reference always counts; any other
		/// visible line counts only while HideMeasuredData is false.
		/// </summary>
		public bool IsLineVisible(TimeLine tl)
		{
			if (!tl.Visible)
				return false;
			if (tl.Reference != null)
				return true;
			return !HideMeasuredData;
		}

		/// <summary>
		/// Scans the visible lines in display units, with X through XAxleConversion and Y through
		/// each line's conversion and AlterFunction. Left-axis extremes go to _biggest and
		/// _smallest, right-axis extremes to locals. Auto bounds then only move outward (maximums
		/// grow, minimums shrink), except in Window modes, so narrowing the view after the data
		/// shrinks needs a Reset or AutoScale reseed.
		/// </summary>
		public void SetMax()
		{
			double maxY_Right = double.NegativeInfinity;
			double minY_Right = double.PositiveInfinity;
			_biggest.X = double.NegativeInfinity;
			_biggest.Y = double.NegativeInfinity;
			_smallest.X = double.PositiveInfinity;
			_smallest.Y = double.PositiveInfinity;
			foreach (TimeLine tl in TimeLines)
			{
				if (IsLineVisible(tl))
				{
					double maxX = tl.MaxX(XAxleConversion);
					double l = tl.MaxY(tl.UnitConversion, this.AlterFunction);
					if (maxX > _biggest.X)
						_biggest.X = maxX;
					if (tl.IsRight)
					{
						if (l > maxY_Right)
							maxY_Right = l;
					}
					else if (l > _biggest.Y)
						_biggest.Y = l;


					l = tl.MinY(tl.UnitConversion, this.AlterFunction);
					if (tl.IsRight)
					{
						if (l < minY_Right)
							minY_Right = l;
					}
					else if (l < _smallest.Y)
						_smallest.Y = l;

					maxX = tl.MinX(XAxleConversion);
					if (maxX < _smallest.X)
						_smallest.X = maxX;
				}
			}
			if (_biggest.X == _smallest.X)
				_biggest.X = _smallest.X + 1E-50;
			// In Growing mode MaxX only rises, to DConv.FirstBiggerRound of the data maximum with
			// factor 1.2; Window mode makes it follow the data maximum exactly, both up and down.
			if (AutoXMax == AutoMode.Growing)
			{
				// This pins MaxX at a fixed value whatever the data holds.
				if (HackFixXMaxAuto > 0 && SumoNameXAxle.FullName == "Sumo__Time")
				{
					var target = XAxleConversion.ConvertFromNative(HackFixXMaxAuto);
					if (target != MaxX)
					{
						MaxX = target;
					}
				}
				else
				if (_maxs.X < _biggest.X)
					MaxX = DConv.FirstBiggerRound(_biggest.X, 1.2d);
			}
			else if (AutoXMax == AutoMode.Window)
			{
				MaxX = _biggest.X;
			}

			// The left Y bounds follow the same grow-only rule, using FirstSmallerRound for the
			// minimum.
			if (_maxs.Y < _biggest.Y && AutoYMax)
				MaxY = DConv.FirstBiggerRound(_biggest.Y, 1.2d);


			if (_mins.Y > _smallest.Y && AutoYMin)
				MinY = DConv.FirstSmallerRound(_smallest.Y, 1.2d);


			// The right-axis bounds are built from the local extremes with the same rules.
			if (MaxY_Right < maxY_Right && AutoYMax_Right)
				MaxY_Right = DConv.FirstBiggerRound(maxY_Right, 1.2d);

			if (MinY_Right > minY_Right && AutoYMin_Right)
				MinY_Right = DConv.FirstSmallerRound(minY_Right, 1.2d);


			// In Window mode with MaxX 120 and AutoXWindow 60, MinX becomes 60.
			if (_mins.X > _smallest.X && AutoXMin == AutoMode.Growing)
				MinX = DConv.FirstSmallerRound(_smallest.X, 1.2d);
			else if (AutoXMin == AutoMode.Window)
				MinX = MaxX - AutoXWindow;
            // When no visible line contributed, the bounds are still infinite: minimums fall back
            // to 0 and maximums to the minimum plus 1E-50.
            if (double.IsInfinity(MinX))
                MinX = 0;
			if (double.IsInfinity(MinY))
				MinY = 0;
			if (double.IsInfinity(MinY_Right))
				MinY_Right = 0;
			if (double.IsInfinity(MaxX))
				MaxX = MinX + 1E-50;
			if (double.IsInfinity(MaxY))
				MaxY = MinY + 1E-50;
			if (double.IsInfinity(MaxY_Right))
				MaxY_Right = MinY_Right + 1E-50;
		}

		/// <summary>
		/// Finds the nearest point by squared distance in data units, with no pixel scaling between
		/// the axes. It reports the point only if it lies inside the ±10 pixel box around the
		/// cursor, and sets or clears the highlight, setting Changed only when the highlight flips.
		/// </summary>
		private void PointingNonMonoton(StringBuilder er, TimeLine tl, (SimRunMeta, PointDList) line_pair, PointF p, PointF topleft, PointF botright)
		{
			if (line_pair.Item2.Count == 0)
			{
				tl.HighLighted = false;
				return;
			}

			double minimumq = double.PositiveInfinity;
			var bestPoint = new PointD(-999, -999);

			for (var current = line_pair.Item2.Start; current != null; current = current.Next)
			{
				double sm = tl.UnitConversion.ConvertFromNative(current.Value.Y);
				double m = XAxleConversion == null ? current.Value.X : XAxleConversion.ConvertFromNative(current.Value.X);
				double q = (m - p.X) * (m - p.X) + (sm - p.Y) * (sm - p.Y);
				if (q < minimumq)
				{
					minimumq = q;
					bestPoint = new PointD((float)m, (float)sm);
				}
			}
			// Screen Y grows downward, so topleft maps to the larger data Y; that is why the Y
			// comparisons are reversed.
			if (bestPoint.X >= topleft.X && bestPoint.X <= botright.X && bestPoint.Y <= topleft.Y && bestPoint.Y >= botright.Y)
			{
				// The run name is shown only when more than one simulation run exists and this
				// run's name is not blank.
				if (GSE.Simulate.Runs.Count > 1 && !string.IsNullOrWhiteSpace(line_pair.Item1.VerticalName))
				{
					er.Append(line_pair.Item1.VerticalName);
					er.Append("\n");
				}
				er.Append(tl.FormattedName);
				er.Append(": (");
				if (XAxleConversion != null)
				{
					er.Append(_xFormat.Format(bestPoint.X));
					er.Append(" ");
					er.Append(Sumo.Support.DataManipulation.Constants.UnitConversion.ToText(XAxleConversion));
				}
				else
				{
					er.Append(_xFormat.Format(bestPoint.X));
				}
				er.Append("; ");
				er.Append((tl.IsRight ? YFormat_Right : _yFormat).Format(bestPoint.Y));
				er.Append(" ");
				er.Append(Sumo.Support.DataManipulation.Constants.UnitConversion.ToText(tl.UnitConversion));
				er.Append(")\n");
				if (!tl.HighLighted)
				{
					tl.HighLighted = true;
					Changed = true;
				}
			}
			else
			{
				if (tl.HighLighted)
				{
					tl.HighLighted = false;
					Changed = true;
				}
			}
		}


		/// <summary>
		/// For strictly increasing X, walks to the first point beyond the cursor's X, interpolates
		/// Y between it and the previous point, and if that Y lies in the box's band, takes
		/// whichever neighbour is closer in X. With previous (2,10), next (4,20) and cursor X 2.5:
		/// ratio 0.25, q 12.5, and 0.5 &lt; 1.5 picks (2,10). The walk stops at the first point
		/// past the cursor either way.
		/// </summary>
		private void PointingMonoton(StringBuilder er, TimeLine tl, (SimRunMeta, PointDList) line_pair, PointF p, PointF topleft, PointF botright)
		{
			if (line_pair.Item2.Count == 0)
			{
				tl.HighLighted = false;
				return;
			}
			PointD p0;
			PointD bestpoint = new PointD(-999,-999);

			var e = line_pair.Item2.Start;

			p0 = e.Value;
			var sm = tl.UnitConversion.ConvertFromNative(p0.Y);
			var m = XAxleConversion == null ?  p0.X : XAxleConversion.ConvertFromNative(p0.X);


			// If the first point already lies inside the box, it is kept as the hit unless the
			// walk below picks another.
			if (topleft.X <= m && topleft.Y >= sm && botright.X >= m && botright.Y <= sm)
			{
				bestpoint.X = m;
				bestpoint.Y = sm;
			}
			for (e = line_pair.Item2.Start; e != null; e = e.Next)
			{
				sm = tl.UnitConversion.ConvertFromNative(e.Value.Y);
				m = XAxleConversion == null ? e.Value.X : XAxleConversion.ConvertFromNative(e.Value.X);
				if (m > p.X)
				{
					// Cursor position between the two neighbours; equal X gives 0 instead of
					// dividing by zero.
					var ratio = m == p0.X ? 0 : (p.X - p0.X) / (m - p0.X);
					var q = (1 - ratio) * p0.Y + ratio * sm;

					if (topleft.Y >= q && botright.Y <= q)
					{
						if (p.X - p0.X < m - p.X)
						{
							bestpoint.X = p0.X;
							bestpoint.Y = p0.Y;
						}
						else
						{
							bestpoint.X = m;
							bestpoint.Y = sm;
						}
						break;
					}
					else
					{
						break;
					}
				}
				p0.X = m;
				p0.Y = sm;
			}
			// -999 in both coordinates marks that no point was chosen.
			if (bestpoint.X != -999 || bestpoint.Y != -999)
			{

				if (GSE.Simulate.Runs.Count > 1 && !string.IsNullOrWhiteSpace(line_pair.Item1.VerticalName))
				{
					er.Append(line_pair.Item1.VerticalName);
					er.Append("\n");
				}
				er.Append(tl.FormattedName);
				er.Append(": (");
				if (XAxleConversion != null)
				{
					er.Append(_xFormat.Format(bestpoint.X));
					er.Append(" ");
					er.Append(Sumo.Support.DataManipulation.Constants.UnitConversion.ToText(XAxleConversion));
				}
				else
				{
					// Without a conversion the X value is appended unformatted.
					er.Append(bestpoint.X);
				}
				var formatter = tl.IsRight ? YFormat_Right : _yFormat;
				er.Append("; ");
				er.Append(formatter.Format(bestpoint.Y));
				er.Append(" ");
				er.Append(Sumo.Support.DataManipulation.Constants.UnitConversion.ToText(tl.UnitConversion));
				er.Append(")");
				// Also reports the whole run's maximum, average and minimum in the line's units,
				// after AlterFunction.
				er.Append("\n  Max: ");
				er.Append(formatter.Format(line_pair.Item2.MaxY(tl.UnitConversion, this.AlterFunction)));
				er.Append(Sumo.Support.DataManipulation.Constants.UnitConversion.ToText(tl.UnitConversion));
				er.Append("\n  Avg: ");
				er.Append(formatter.Format(line_pair.Item2.Avg(tl.UnitConversion, this.AlterFunction)));
				er.Append(Sumo.Support.DataManipulation.Constants.UnitConversion.ToText(tl.UnitConversion));
				er.Append("\n  Min: ");
				er.Append(formatter.Format(line_pair.Item2.MinY(tl.UnitConversion, this.AlterFunction)));
				er.Append(Sumo.Support.DataManipulation.Constants.UnitConversion.ToText(tl.UnitConversion));
				er.Append("\n");
				if (!tl.HighLighted)
				{
					tl.HighLighted = true;
					Changed = true;
				}
			}
			else
			{
				if (tl.HighLighted)
				{
					tl.HighLighted = false;
					Changed = true;
				}
			}


		}

		/// <summary>
		/// x and y are pixel coordinates in the frame of the last Paint. Left-axis lines use the
		/// Pointing mapping and right-axis lines the Pointing2 mapping, each with a ±10 pixel box.
		/// Lines are filtered by Visible alone, not IsLineVisible, so measured lines hidden by
		/// HideMeasuredData are still reported.
		/// </summary>
		public string Pointing(float x, float y)
		{
			// An empty or inverted range returns "" and leaves every highlight unchanged.
			if (_mins.X >= _maxs.X || _mins.Y >= _maxs.Y)
				return string.Empty;

			StringBuilder er = new StringBuilder();

			Changed = false;

			PointF p = _ldp.Pointing(x, y);
			PointF topleft = _ldp.Pointing(x - 10, y - 10);
			PointF botright = _ldp.Pointing(x + 10, y + 10);
			PointF rq = _ldp.Pointing2(x, y);
			PointF topleft_right = _ldp.Pointing2(x - 10, y - 10);
			PointF botright_right = _ldp.Pointing2(x + 10, y + 10);

			foreach (var tl in TimeLines)
			{
				if (tl.Visible)
				{
					for (int i = 0; i < tl.Data.Count; i++)
					{
						var line_pair = tl.Data[i];

						if (line_pair.Item2.StrictMonotonGrowing)
						{
							if (tl.IsRight)
								PointingMonoton(er, tl, line_pair, rq, topleft_right, botright_right);
							else
								PointingMonoton(er, tl, line_pair, p, topleft, botright);
						}
						else
						{
							if (tl.IsRight)
								PointingNonMonoton(er, tl, line_pair, rq, topleft_right, botright_right);
							else
								PointingNonMonoton(er, tl, line_pair, p, topleft, botright);
						}
					}
				}
			}
			return er.ToString();
		}

		/// <summary>
		/// Extremes are updated with the raw point values, not the converted ones SetMax uses; the
		/// next SetMax overwrites them.
		/// </summary>
		public void AddDataPoint(TimeLine tl, PointD p,bool measured = false)
		{
			if (Locked && !measured)
				return;

			if (FirstPointMode && !measured)
			{
				tl.Points.Clear();
				tl.Points.FirstPointMode = true;
				tl.Points.Add(new PointD(p.X, p.Y));
				Fast = false;
			}
			else
			{
				tl.Points.Add(p);
			}


			if (p.X > _biggest.X)
			{
				_biggest.X = p.X;
			}
			if (p.Y > _biggest.Y)
			{
				_biggest.Y = p.Y;
			}

			if (p.X < _smallest.X)
			{
				_smallest.X = p.X;
			}

			if (p.Y < _smallest.Y)
			{
				_smallest.Y = p.Y;
			}
		}

		/// <summary>
		/// Looks the line up by list index, so an out-of-range index throws from the List indexer.
		/// </summary>
		public void AddDataPoint(int tl, PointD p)
		{
			AddDataPoint(TimeLines[tl], p,false);
		}

		/// <summary>
		/// Infinite bounds are first reset to automatic, then SetMax runs if auto-scaling is on.
		/// Next come layout (the kots margins and the kko corner), the mapping initialisation, a
		/// full redraw of axes, ticks and grid unless the cache is usable, and the line plots. The
		/// bitmap then becomes the cache and is drawn at X0, Y0, and highlighted lines are drawn
		/// over it straight onto Gr.
		/// </summary>
		public void Paint(Graphics Gr, float X0, float Y0, float fitLegend = 0)
		{
			Gr.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
			bool right = false;
			// These resets run before SetMax, so SetMax can then fill the reseeded bounds from the
			// data.
			if (double.IsInfinity(MaxX) || double.IsInfinity(MaxY))
			{
				AutoScale = true;
				AutoXMin = AutoXMax = AutoMode.Growing;
				MinX = double.PositiveInfinity;
				MaxX = double.NegativeInfinity;
				Fast = false;
			}

			if (double.IsInfinity(MinX) || double.IsInfinity(MinY))
			{
				AutoScale = true;
				AutoYMin = true;
				AutoYMax = true;
				MinY = 0;
				MaxY = double.NegativeInfinity;
				Fast = false;
			}

			if (double.IsInfinity(MinY_Right) || double.IsInfinity(MaxY_Right))
			{
				AutoScale = true;
				AutoYMin_Right = true;
				AutoYMax_Right = true;
				MinY_Right = 0;
				MaxY_Right = double.NegativeInfinity;
				Fast = false;
			}

			// Allocated on every call; the extra pixel lets drawing at exactly _width or _height
			// stay inside the image.
			Bitmap tb = new Bitmap((int)_width + 1, (int)_height + 1);
			Graphics tg = Graphics.FromImage(tb);
			tg.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
			tg.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

			foreach (var tl in TimeLines)
			{
				// A full redraw asks each line to refresh its unit conversion.
				tl.CheckUnitConv(!_fast);
				if (tl.IsRight)
					right = true;
			}

			if (_autoscale)
				SetMax();

			var maximum = MaxY;
			var minimum = MinY;
			var maximum_R = MaxY_Right;
			var minimum_R = MinY_Right;

			// Keeps (maximum - minimum) non-zero for the tick step and scale, also as a float, in
			// which Pointing maps the cursor; a constant series at 5 plots against 5 .. 6.
			if ((float)maximum == (float)minimum)
				maximum = minimum + 1;
			if ((float)maximum_R == (float)minimum_R)
				maximum_R = minimum_R + 1;

			// With no cached bitmap the fast path is abandoned; formatter ranges are updated only
			// on full redraws.
			if (_fast) //we can draw the original bitmap
			{
				if (_bmp == null)
				{
					_fast = false;
				}
				else
				{
					tg.DrawImage(_bmp, 0, 0);
				}
			}
			else
			{
				_yFormat.Minimum = minimum;
				_yFormat.Maximum = maximum;

				_xFormat.Minimum = MinX;
				_xFormat.Maximum = MaxX;

				YFormat_Right.Minimum = this.MinY_Right;
				YFormat_Right.Maximum = this.MaxY_Right;
			}

			var size = tg.MeasureString(_yFormat.Format(maximum), _font);
			var width = size.Width;
			size = tg.MeasureString(_yFormat.Format(minimum), _font);
			if (width < size.Width)
				width = size.Width;

			// X is the widest left label, used as the left margin; Y is 1.5 text heights, used as
			// the margin unit above and below.
			PointF kots = new PointF(width, size.Height * 1.5f);
			// The unit is added in parentheses unless there is no conversion or its unit is "?".
			var xaxle_text = XAxleConversion == null || XAxleConversion.CurrentUnit == "?" ? _xAxle : $"{_xAxle} ({XAxleConversion.CurrentUnit})";

			size = tg.MeasureString(xaxle_text, _font);
			var nxk = size.Width;

			// A right axis reserves room for its widest label plus fitLegend.
			if (right)
			{
				var s = tg.MeasureString(YFormat_Right.Format(maximum_R), _font);
				nxk = Math.Max(nxk, s.Width + fitLegend);
			}



			//pocatek label osy X 
			PointF kko = new PointF(_width - nxk - kots.Y, _height - kots.Y);

			// The plot area starts at (X0 + kots.X, Y0 + 2·kots.Y) and spans up to kko; both
			// mappings share the X range but have their own Y ranges.
			_ldp.Init(X0 + kots.X, Y0 + 2 * kots.Y, kko.X - kots.X, kko.Y - 2 * kots.Y, _mins.X, minimum, _maxs.X, maximum,
				_mins.X, minimum_R, _maxs.X, maximum_R);

			if (!_fast)
			{
				PointF CG = _splitCount;
				float move_y = 0, move_x = 0, y;

				y = _height - kots.Y;
				// The X axis sits at data zero when the Y range spans zero, otherwise at the
				// bottom.
				if (minimum < 0 && maximum > 0)
					y = _ldp.RealWorldCoord(0, 0).Y;

				XAxleY = y;
				YAxleX = kots.X;
				YAxleYMax = kots.Y;
				XAxleXMax = _width - size.Width;
				//vychozi inicializace
				_br.Color = _backColor;
				tg.FillRectangle(_br, 0, 0, _width, _height);
				_pn.Color = _foreColor;
				_pn.EndCap = LineCap.ArrowAnchor;
				tg.SmoothingMode = SmoothingMode.None;
				tg.DrawLine(_pn, kots.X, _height - kots.Y, kots.X, kots.Y);//osa Y
				if (right)
				{
					//osa Y pro prave osy
					tg.DrawLine(_pn, kko.X, _height - kots.Y, kko.X, kots.Y);
					tg.DrawLine(_pn, kots.X, y, kko.X, y);
				}
				else
				{
					tg.DrawLine(_pn, kots.X, y, _width - size.Width, y);//osa X
				}
				tg.SmoothingMode = SmoothingMode.AntiAlias;
				_pn.EndCap = LineCap.NoAnchor;
				_br.Color = _foreColor;
				if (!Oversimplified)
				{
					if (right)
						tg.DrawString(xaxle_text, _font, _br, kko.X + kots.Y, y + size.Height / 2);
					else
						tg.DrawString(xaxle_text, _font, _br, _width - size.Width, y - size.Height / 2);
				}
				size = tg.MeasureString(_yAxle, _font);
				if (!Oversimplified)
					tg.DrawString(_yAxle, _font, _br, kots.X, 0);
				//Mezicary osy X
				size = tg.MeasureString(_xFormat.Format(_maxs.X), Font);
				move_y = size.Height + 5;
				move_x = size.Width + 5;
				double move;
				// If labels are wider than the spacing, the tick count is lowered to the largest
				// divisor of the requested count that fits. Width 400, 10 requested, 65-pixel
				// labels: maxpis = 400/65 − 1 = 5, 10 % 5 == 0, so 5 intervals of 80 pixels. If
				// not even one fits, Paint returns here without storing or drawing the new bitmap.
				move = (kko.X - kots.X) / CG.X;
				if (move < move_x)
				{
					int maxpis = (int)((kko.X - kots.X) / move_x) - 1;
					if (maxpis < 1) { CG.X = 1; return; }
					while (CG.X % maxpis != 0)
					{
						maxpis--;
					}
					CG.X = maxpis;
					move = (kko.X - kots.X) / CG.X;
				}

					
				double maxint;
				// Data value covered by each X interval.
				maxint = (_maxs.X - _mins.X) / CG.X;
				int i;
				string poms;
				for (i = 0; i <= CG.X; i++)
				{
					tg.SmoothingMode = SmoothingMode.None;

					tg.DrawLine(_pn, (float)(move * i + kots.X), y - kots.Y * .25f, (float)(move * i + kots.X), y + kots.Y * .25f);

					poms = _xFormat.Format(maxint * i + _mins.X);
					size = tg.MeasureString(poms, _font);
					tg.SmoothingMode = SmoothingMode.AntiAlias;
					if (!Oversimplified)
						tg.DrawString(poms, _font, _br, (float)(move * i + kots.X - size.Width / 2), y + size.Height / 2);
				}

				//osa Y mezicarky
				move = (kko.Y - kots.Y * 2) / CG.Y;
				// Same reduction for Y ticks, using label height instead of width.
				if (move < move_y)
				{
					int maxpis = (int)((kko.Y - kots.Y * 2) / move_y) - 1;
					if (maxpis < 1)
					{
						CG.Y = 1;
						return;
					}
					while (CG.Y % maxpis != 0)
					{
						maxpis--;
					}

					CG.Y = maxpis;
					move = (kko.Y - kots.Y * 2) / CG.Y;
				}

					

				maxint = (maximum - minimum) / CG.Y;
				// Right-axis labels share the left tick positions, each with its own step.
				var maxint_right = (maximum_R - minimum_R) / CG.Y;
				_pn.Color = Color.LightGray;
				for (i = 0; i <= CG.Y; i++)
				{
					tg.SmoothingMode = SmoothingMode.None;
					// A grid line is drawn at every tick except the lowest.
					if (i > 0)
						tg.DrawLine(_pn, kots.X - kots.Y * .25f, (float)(kko.Y - move * i), kko.X, (float)(kko.Y - move * i));
					poms = _yFormat.Format(maxint * i + minimum);
					size = tg.MeasureString(poms, _font);

					tg.SmoothingMode = SmoothingMode.AntiAlias;

					if (!Oversimplified)
					{
						tg.DrawString(poms, _font, _br, kots.X - size.Width, (float)(kko.Y - move * i - size.Height / 2));
						if (right)
							tg.DrawString(YFormat_Right.Format(maxint_right * i + minimum_R), _font, _br, kko.X, (float)(kko.Y - move * i - size.Height / 2));
					}
				}

			}

			// Prepare image with plots - the important part, if no plots... no time chart

			var scale_x = (kko.X - kots.X) / (_maxs.X - _mins.X);
			// Degenerate Y ranges were widened above, so this divisor is never zero; an X range
			// where MaxX equals MinX still yields an infinite or NaN scale, and the NaN check
			// below then skips plotting.
			var scale_y = (kko.Y - 2 * kots.Y) / (maximum - minimum);
			// Right-axis lines get their own vertical scale over the same pixel height.
			var scale_y_R = (kko.Y - 2 * kots.Y) / (maximum_R - minimum_R);

			// Clipping to the plot area cuts off line segments that fall outside the ranges.
			tg.Clip = new Region(new RectangleF(kots.X, 0, kko.X - kots.X, kko.Y));


			// Any NaN in layout, scale or origin skips plotting, leaving only the axes.
			if (
				!double.IsNaN(kots.X) &&
				!double.IsNaN(kko.Y) &&
				!double.IsNaN(scale_x) &&
				!double.IsNaN(scale_y) &&
				!double.IsNaN(scale_y_R) &&
				!double.IsNaN(_mins.X) &&
				!double.IsNaN(minimum) 
			)
			{

				foreach (var tl in TimeLines)
				{
					if (IsLineVisible(tl)) {
						if (tl.IsRight)
							tl.Paint(
								tg, kots.X, kko.Y, scale_x, scale_y_R, _mins.X, minimum_R, _fast,
								(int)_width, (int)_height, XAxleConversion
							);
						else
							tl.Paint(
								tg, kots.X, kko.Y, scale_x, scale_y, _mins.X, minimum, _fast,
								(int)_width, (int)_height, XAxleConversion
							);
					}

				}
			}


			// From here the fresh bitmap is the cache, and _fast stays true until a setter clears
			// it.
			if (_bmp != null)
				_bmp.Dispose();
			_bmp = tb;
			_fast = true;

			Gr.DrawImage(_bmp, X0, Y0);

			// Now the highlighted parts

			foreach (var tl in TimeLines)
			{
				// Highlighted lines are drawn straight onto Gr with DrawHL set, never into the
				// cache, so each Paint redraws them over the cached image.
				if (tl.HighLighted && IsLineVisible(tl))
				{
					tl.DrawHL = true;
					if (tl.IsRight)
						tl.Paint(Gr, X0 + kots.X, Y0 + kko.Y, scale_x, scale_y_R, _mins.X, minimum_R, false,
							(int)_width, (int)_height, XAxleConversion);
					else
						tl.Paint(Gr, X0 + kots.X, Y0 + kko.Y, scale_x, scale_y, _mins.X, minimum, false,
							(int)_width, (int)_height, XAxleConversion);
					tl.DrawHL = false;
				}
			}
		}

		/// <summary>
		/// Writes the R script from RCode; the StreamWriter replaces any existing file.
		/// </summary>
		public void SaveToFile(string filename)
		{
			StreamWriter sw=new StreamWriter(filename);
			sw.Write(RCode());
			sw.Close();
		}

		/// <summary>
		/// Builds an R script: axis labels, an empty frame over the X minimum to data maximum
		/// range, then per line its colour, type and raw point values. Points with a line give type
		/// "o", points alone "p", a line alone "l", and neither "n".
		/// </summary>
		public string RCode()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("#TimeChart\n#Generated by Sumo\n#Modify at your own risk\n");
			sb.Append("#Data\n");
			sb.Append("xAxle = \"" + _xAxle.ToString() + "\"\n");

			sb.Append("yAxle = \"" + _yAxle.ToString() + "\"\n");

			sb.Append("xMinMax = c(" + DConv.DoubleToStr(_mins.X) + "," + DConv.DoubleToStr(_biggest.X) + ")\n");
			sb.Append("yMinMax = c(" + DConv.DoubleToStr(_mins.Y) + "," + DConv.DoubleToStr(_biggest.Y) + ")\n");
			sb.Append("autoScale = " + _autoscale.ToString().ToUpperInvariant() + "\n");
			sb.Append("#Display\n");
			sb.Append("plot(xMinMax,yMinMax,type=\"n\",xlab=xAxle,ylab=yAxle)\n");
			string txr, tyr, k, zh = "";
			foreach (var tl in TimeLines)
			{
				zh = "";

				sb.Append("#TimeLine\n#Data\n");
				sb.Append("tl_name = \"" + tl.Name + "\"\n");
				sb.Append("tl_col = " + DConv.ColToR(tl.Color) + "\n");
				k = "n";
				
				if (tl.PRadius > 0)
				{
					zh += ",pch=46";
					if (tl.Line > 0)
					{
						k = "o";
						zh += ",lwd=tl_lwd";
					}
					else
					{
						k = "p";
						zh += ",lwd=tl_prad";
					}
				}
				else if (tl.Line > 0)
				{
					k = "l";
					zh += ",lwd=tl_lwd";
				}
				sb.Append("tl_lwd = " + DConv.DoubleToStr(tl.Line) + "\n");
				sb.Append("tl_prad = " + DConv.DoubleToStr(tl.PRadius) + "\n");
				sb.Append("tl_type = \"" + k + "\"\n");
				txr = "";
				tyr = "";
				int sc = 0;
				for (var e=tl.Points.Start; e!=null; e=e.Next)
				{
					txr += "," + DConv.DoubleToStr(e.Value.X);
					tyr += "," + DConv.DoubleToStr(e.Value.Y);
					sc++;
					// Breaks the value lists after every 50 values to keep the script lines short.
					if (sc % 50 == 0)
					{
						txr += "\n";
						tyr += "\n";
					}
				}
				// Substring(1) drops the leading comma; an empty line gives c().
				sb.Append("tl_x = c(" + (txr.Length > 0 ? txr.Substring(1, txr.Length - 1) : "") + ")\n");
				sb.Append("tl_y = c(" + (tyr.Length > 0 ? tyr.Substring(1, tyr.Length - 1) : "") + ")\n");
				sb.Append("#Display\n");
				sb.Append("par(col=tl_col)\n");
				sb.Append("lines(tl_x,tl_y,type=\"" + k + "\"" + zh + ")\n");
			}
			return sb.ToString();
		}
		/// <summary>
		/// Returns the first line with that exact Name, or null when none matches.
		/// </summary>
		public TimeLine FindTimelineByName(string name)
		{
			foreach (TimeLine tl in TimeLines)
				if (tl.Name == name)
					return tl;
			return null;
		}
	}
}
