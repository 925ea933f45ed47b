/*
 * Draws a tilted 3D pie for a list of PieData, keeps an offscreen hit map for tooltips, and writes
 * or reads the data as a small R script. Paint converts each value to the system default unit and
 * sums the visible positive ones, then setGrPars stores each slice's angles, edge points, push
 * offset and depth keys on its PieData. Side faces become PieEntity objects that are sorted by
 * depth and drawn back to front, and the top faces are drawn after them. Each face is also filled
 * into _mapbmp in a colour that encodes the entry's Index, which Pointing decodes, so Pointing
 * needs a prior Paint.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using UnitConverter = Sumo.Support.Conversion.UnitConverter;

namespace Sumo.GUI.Charts.Piecharts.CustomCharts
{
	class PieChart : IDisposable
	{
		/// <summary>
		/// _br and _pn are static and shared by every PieChart, so each drawing step sets their
		/// Color just before use.
		/// </summary>
		protected static SolidBrush _br = new SolidBrush (Color.White);
		
		public float Width { get { return _width; } set { _width = value;}}
		public float Height { get { return _height; } set { _height = value;}}
		public Font Font{set{_font = value;} get{return _font;}}
		public Color ForeColor{set{_foreColor = value;} get{return _foreColor;}}
		public Color BackColor{set{_backColor = value;} get{return _backColor;}}
		/// <summary>
		/// Always reports true and ignores assignments.
		/// </summary>
		public bool AutoScale { get { return true;} set {}}
		public List<PieData> Data = new List<PieData>();

		public Legend<PieData> Legend { get; private set;}

		private float _width = 200; private float _height = 100; private Font _font = SumoGUITools.GUIUtility.DefaultFont;
		private Color _backColor = Color.White; private Color _foreColor = Color.Black;
		/// <summary>
		/// Hit map rebuilt on every Paint, sized to the chart's offset plus its size, so pixel
		/// positions match the coordinates given to Pointing.
		/// </summary>
		private Bitmap _mapbmp;
		protected List<PieEntity> ents = new List<PieEntity>();
		protected static Pen _pn = new Pen (Color.Black);
		private LastDrawedPointing _ldp = new LastDrawedPointing();
		/// <summary>
		/// Sum of the converted visible values from the last Paint that had a positive sum;
		/// Pointing uses it for percentages.
		/// </summary>
		public double TotalValue;
		private double sum;
		/// <summary>
		/// Size of the top ellipse after removing the push margins and Deep.
		/// </summary>
		private float W; private float H;
		private IFormatter _formatter = new DecimalFormatter(0);

		/// <summary>
		/// Height in pixels of the pie's side wall; it is taken from the ellipse height.
		/// </summary>
		public float Deep = 20;

		public PieChart() {
			Legend = new Legend<PieData>(new ListInterface<ILegendRow, PieData>(Data));
		}
		
		/// <summary>
		/// Legend rows are hit-tested first through each entry's LegendPosition; only if none
		/// matches is the pie hit map consulted.
		/// </summary>
		public string Pointing(float x, float y) {
			if (Legend.Open) {
				foreach (PieData pd in Data) {
					if (pd.LegendPosition.Contains(x, y)) {
						if (pd.UnitConversion == null || pd.UnitConversion.CurrentUnit == "?") {
							return pd.FormattedName + ": " + _formatter.Format(pd.S_val);
						}
						return string.Format("{0}: {1}\nValue: {2}\nPercentage: {3}%",
							pd.FormattedName, _formatter.Format(pd.S_val), pd.UnitConversion.CurrentUnit, _formatter.Format(pd.S_val / TotalValue * 100));
					}
				}
			}
			
			if (x < 0 || y < 0 || _mapbmp == null || x >= _mapbmp.Width || y >= _mapbmp.Height)
				return "";
			// The pixel colour is decoded back to a list index; background pixels or indexes
			// outside 0..Count-1 give an empty string.
			int id = DConv.IDFromColor (_mapbmp.GetPixel ((int)x, (int)y));
			if (id >= 0 && id < Data.Count) {
				PieData dat = Data[id];
				if (dat.UnitConversion != null) {
					return string.Format ("{0}: {1} {2}", dat.FormattedName, _formatter.Format(dat.S_val), dat.UnitConversion.CurrentUnit);
				}
				return dat.FormattedName + ": " + _formatter.Format(dat.S_val);
			}
			return "";
		}

		/// <summary>
		/// Measures the point's angle in degrees from _ldp's centre, in (-180, 180], and returns
		/// the first slice whose range S_oang2..S_ang2 contains it. The second test shifts by 360
		/// for slices whose S_oang2 was pushed below -180: with S_oang2 -190 and S_ang2 -170, a
		/// point at 175 degrees gives -185 and matches.
		/// </summary>
		public PieData GetPieDataFromPoint (float x, float y) {
			double ang = Math.Atan2 (y - _ldp.Y0, x - _ldp.X0) * 180 / Math.PI;
			foreach (PieData pd in Data)
				if (pd.S_ang2 >= ang && pd.S_oang2 <= ang || pd.S_ang2 >= ang-360 && pd.S_oang2 <= ang-360)
					return pd;
			return null;
		}

		/// <summary>
		/// Copies display settings only, not Data, size or legend state.
		/// </summary>
		public void CloneTo (PieChart other) {
			other.Deep = Deep;
			other.Font = Font;
			other.ForeColor = ForeColor;
			other.BackColor = BackColor;
			other.AutoScale = AutoScale;
		}

		public void Paint(Graphics gr, float X, float Y) {
			gr.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
			gr.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
			if (_backColor != Color.Transparent) {
				_br.Color = _backColor;
				gr.FillRectangle (_br, X, Y, _width, _height);
			}
			if (GSE.Engine.CurrentMeta != null && GSE.Simulate.Runs.Count > 1) {
				_br.Color = Color.Black;
				gr.DrawString (GSE.Engine.CurrentMeta.HorizontalName, Font, _br, 5, 0);
			}
			if (_mapbmp != null)
				_mapbmp.Dispose ();
			// Disposing the old bitmap first keeps one hit map alive per chart.
			_mapbmp = new Bitmap ((int)(X + _width), (int)(Y + _height));
			Graphics mg = Graphics.FromImage (_mapbmp);
			sum = 0;
			float maxPush = 0;
			_pn.Color = Color.LightSlateGray;
			int counter = 0;
			foreach (PieData pd in Data) {
				if (pd.Reference != null && pd.Reference.ReferredVariable != null) {
					// Every entry gets a conversion to the "!!SystemDefault!!" unit, from its
					// variable's in-code unit when it has one and otherwise from MeasuredUnit;
					// with no conversion S_val stays the raw Value.
					pd.UnitConversion = UnitConverter.MasterInstance.GetConversion(pd.Reference.ReferredVariable.InCodeUnit, "!!SystemDefault!!");
				} else {
					pd.UnitConversion = UnitConverter.MasterInstance.GetConversion(pd.MeasuredUnit, "!!SystemDefault!!");
				}
				
				double newValue = pd.UnitConversion == null ? pd.Value : pd.UnitConversion.ConvertFromNative(pd.Value);
				pd.S_val = newValue;

				// Only visible entries with a raw Value above zero count toward the sum and the
				// largest push; the same test picks the slices drawn below.
				if (pd.Visible && !(pd.Value <= 0)) { 
					sum += pd.S_val;
					if (maxPush < pd.Push)
						maxPush = pd.Push;
				}
				// Index is set for hidden entries too, so it always equals the list position that
				// the hit-map colour encodes.
				pd.Index = counter;
				counter++;
			}
			// With nothing to show, only the background is drawn, the hit map stays blank and
			// TotalValue keeps its previous value.
			if (sum <= 0)
				return;
			
			// Leaves room for pushed slices on all sides and for the wall under the ellipse: width
			// 200, height 100, Deep 20 and a largest push of 10 give W 180 and H 60.
			W = _width - maxPush * 2;
			H = _height - Deep - maxPush * 2;
			X += maxPush;
			Y += maxPush;

			_ldp.Init (X + W/2, Y + H/2, W/2, H/2, -W/2, -H/2, W/2, H/2, -W/2, -H/2, W/2, H/2);

			float radiusX = W / 2; float radiusY = H / 2; 
			double ang = 0; double oang = 0; 
			// The first slice starts at (W, radiusY), the ellipse's rightmost point, in
			// coordinates relative to the ellipse's box.
			float odx = W; float ody = radiusY;  
			float oang2 = 0;

			foreach (PieData pd in Data) {
				if (pd.Visible && !(pd.Value <= 0)) { 
					_br.Color = pd.Color;

					double nang = ang + pd.S_val;
					// Cumulative share turned into an end angle in radians: values 30 and 10 give
					// 1.5π for the first slice and 2π for the second.
					double dif2 = nang / sum * 2 * Math.PI;

					float nx = radiusX * (float) Math.Cos (dif2) + radiusX;
					float ny = radiusY * (float) Math.Sin (dif2) + radiusY;
					// End angle in degrees as seen on the squashed ellipse; it lies in the same
					// quadrant as dif2 but equals it in degrees only on the axes.
					float ang2 = (float) (Math.Atan2 (ny - radiusY, nx - radiusX) * 180 / Math.PI);
					pd.setGrPars (oang2, ang2, radiusX, radiusY, nx, ny, odx, ody, oang, dif2);
					ang = nang; odx = nx; ody = ny;  oang2 = ang2;
					oang = dif2;
				}
			}
			// A single entry is drawn unpushed, centred in its box.
			if (Data.Count == 1)
				Data[0].S_PushX = Data[0].S_PushY = 0;
			
			ents.Clear();
			foreach (PieData pd in Data) {
				if (pd.Visible && !(pd.Value <= 0))
					InnerPaint (gr, X, Y, pd);
			}
			var arr = ents.ToArray();
			// PieEntity orders by ascending depth key, so faces further back are filled first and
			// nearer ones paint over them.
			Array.Sort (arr);
			foreach (PieEntity pe in arr) {
				_pn.Color = DConv.ColorBetween (pe.color, Color.Black, 65);
				_br.Color = pe.color;
				gr.FillPath (_br, pe.GP);
				gr.DrawPath (_pn, pe.GP);
				// The hit map gets the same shape in the colour that encodes the owner's Index.
				_br.Color = DConv.ColorFromID (pe.owner.Index);
				mg.FillPath (_br, pe.GP);
			}
			// Top faces come last so they cover the walls below them.
			foreach(PieData pd in Data) {
				if (pd.Visible && !(pd.Value <= 0)) {
					_pn.Color = DConv.ColorBetween (pd.Color, Color.Black, 65);
					CirclePaint (gr, X, Y, pd);
					Color t = pd.Color;
					// CirclePaint uses p.Color, so the ID colour is swapped in for the hit-map
					// pass and the real colour restored afterwards.
					pd.Color = DConv.ColorFromID (pd.Index);
					_pn.Color = Color.Black;
					CirclePaint (mg, X, Y, pd);
					pd.Color = t;
				}
			}
			mg.Dispose ();
			TotalValue = sum;
		}

		/// <summary>
		/// Emits an R script with values, names and colour vectors plus a pie() call; Substring(1)
		/// drops each leading comma, so an empty Data makes it throw.
		/// </summary>
		public string RCode () {
			string cols = "";
			string values = ""; string names = "";
			foreach (PieData pd in Data) {
				values += "," + DConv.DoubleToStr (pd.Value);
				names += ",\"" + pd.Name + "\"";
				cols += "," + DConv.ColToR (pd.Color);
			}
			string s = "#PieChart" + 
				"\n#Generated by Sumo" +
				"\n#Modify at your own risk" +
				"\n#Data" +
				"\nvalues = c(" + values.Substring (1) + ")" +
				"\nnames = c(" + names.Substring (1) + ")" +
				"\ncols = c(" + cols.Substring (1) + ")" +
				"\n#Display" +
				"\npie (values, names, col=cols)" +
				"\n";
			return s;
		}

		public void SaveToFile (string filename) {
			System.IO.StreamWriter sw = new System.IO.StreamWriter (filename);
			sw.Write (RCode());
			sw.Close ();
		}

		/// <summary>
		/// Reads the script written by RCode. Lines after "#Display" are ignored until a later
		/// "#Data", and other lines starting with "#" are skipped.
		/// </summary>
		public void LoadFromStream (System.IO.StreamReader sr) {
			Data.Clear();
			bool disp = false;
			string line;
			double[] dubs = null;
			List<string> nams = new List<string>();
			Color[] cols = null;
			while((line = sr.ReadLine()) != null) {
				line = line.Trim();
				if (line == "#Display") { disp = true; }
				if (line == "#Data") { disp = false; }
				if (!disp && !line.StartsWith ("#")) {
					if (line.StartsWith ("values = ")) {
						dubs = DConv.DVecFromR (line.Substring (9));
					} else if (line.StartsWith ("names = c(")) {
						getNames (nams, line.Substring (10));
					} else if (line.StartsWith ("cols = c(rgb")) {
						// Strips the "cols = c(rgb" prefix and the closing bracket, then splits on
						// ",rgb" and adds "rgb" back: "cols = c(rgb(1,0,0),rgb(0,1,0))" yields
						// "rgb(1,0,0)" and "rgb(0,1,0)".
						string[] str = line.Substring (12, line.Length - 13).Replace (",rgb", "|").Split ('|');
						cols = new Color[str.Length];
						for (int i = 0; i < cols.Length; i++)
							cols[i] = DConv.ColFromR ("rgb" + str[i]);
					}
				}
			}
			// Entries follow the names by position, so the values and cols lines must be present
			// with at least as many items as there are names.
			int ic = 0;
			foreach (string nam in nams) {
				Data.Add (new PieData (nam, cols[ic], dubs[ic]));
				ic++;
			}
		}

		/// <summary>
		/// Paints a slice's top face. A slice holding the whole sum is drawn as a full ellipse: its
		/// end point is at angle 2π, so S_dx equals W and the box spans X..X+W by H.
		/// </summary>
		private void CirclePaint (Graphics gr, float X, float Y, PieData p) {
			_br.Color = p.Color;
			if (p.S_val == sum) {
				gr.FillEllipse (_br, X + p.S_ox - p.S_dx / 2, Y + p.S_oy - p.S_dx * H / W / 2,
					p.S_dx, p.S_dx * H / W);
				gr.DrawEllipse (_pn, X + p.S_ox - p.S_dx / 2, Y + p.S_oy - p.S_dx * H / W / 2,
					p.S_dx, p.S_dx * H / W);
			} else {
				// Outline runs from the start edge point to the centre, on to the end edge point,
				// and back along the arc from S_ang2 to S_oang2.
				var gp = new System.Drawing.Drawing2D.GraphicsPath();
				gp.AddLine (p.S_odx + X + p.S_PushX, p.S_ody + Y + p.S_PushY, p.S_ox + X + p.S_PushX, p.S_oy + Y + p.S_PushY);
				gp.AddLine (p.S_ox + X + p.S_PushX, p.S_oy + Y + p.S_PushY, p.S_dx + X + p.S_PushX, p.S_dy + Y + p.S_PushY);
				gp.AddArc (X + p.S_PushX, Y + p.S_PushY, W, H, p.S_ang2, p.S_oang2 - p.S_ang2);
				gr.FillPath (_br, gp);
				gr.DrawPath (_pn, gp);
			}
		}

		/// <summary>
		/// Each visible slice gives three side faces: the walls along its start and end radii and
		/// its outer wall.
		/// </summary>
		private void InnerPaint (Graphics gr, float X, float Y, PieData p) {
			InPaintStart (gr, X, Y, p);
			InPaintEnd (gr, X, Y, p);
			WallPaint (gr, X, Y, p);
		}
		
		/// <summary>
		/// Vertical quad under the radius from the centre to the start point, ordered by the start
		/// point's y so it is painted before faces lower on screen.
		/// </summary>
		private void InPaintStart (Graphics gr, float X, float Y, PieData p) {
			var gp = new System.Drawing.Drawing2D.GraphicsPath();
			gp.AddLine (p.S_ox + X + p.S_PushX, p.S_oy + Y + p.S_PushY, p.S_odx + X + p.S_PushX, p.S_ody + Y + p.S_PushY);
			gp.AddLine (p.S_odx + X + p.S_PushX, p.S_ody + Y + p.S_PushY, p.S_odx + X + p.S_PushX, p.S_ody + Y + Deep + p.S_PushY);
			gp.AddLine (p.S_odx + X + p.S_PushX, p.S_ody + Y + Deep + p.S_PushY, p.S_ox + X + p.S_PushX, p.S_oy + Y + p.S_PushY + Deep);
			gp.AddLine (p.S_ox + X + p.S_PushX, p.S_oy + Y + p.S_PushY + Deep, p.S_ox + X + p.S_PushX, p.S_oy + Y + p.S_PushY);
			ents.Add (new PieEntity (gp, p.Color, p.S_ody, p, 0));
		}

		/// <summary>
		/// Same quad under the end radius, ordered by the end point's y.
		/// </summary>
		private void InPaintEnd (Graphics gr, float X, float Y, PieData p) {
			var gp = new System.Drawing.Drawing2D.GraphicsPath();
			gp.AddLine (p.S_ox + X + p.S_PushX, p.S_oy + Y + p.S_PushY, p.S_dx + X + p.S_PushX, p.S_dy + Y + p.S_PushY);
			gp.AddLine (p.S_dx + X + p.S_PushX, p.S_dy + Y + p.S_PushY, p.S_dx + X + p.S_PushX, p.S_dy + Y + Deep + p.S_PushY);
			gp.AddLine (p.S_dx + X + p.S_PushX, p.S_dy + Y + Deep + p.S_PushY, p.S_ox + X + p.S_PushX, p.S_oy + Y + p.S_PushY + Deep);
			gp.AddLine (p.S_ox + X + p.S_PushX, p.S_oy + Y + p.S_PushY + Deep, p.S_ox + X + p.S_PushX, p.S_oy + Y + p.S_PushY);
			ents.Add (new PieEntity (gp, p.Color, p.S_dy, p, 1));
		}

		/// <summary>
		/// Builds the curved outer wall between the top arc and the same arc shifted down by Deep,
		/// joined by vertical edges.
		/// </summary>
		private void WallPaint (Graphics gr, float X, float Y, PieData p) {
			var gp = new System.Drawing.Drawing2D.GraphicsPath();
			float ang2 = p.S_ang2;
			float drx = p.S_dx;
			float dry = p.S_dy;
			// A full slice is given the half turn from -180 to -360 degrees; S_oang2 is
			// overwritten on the PieData itself.
			if (sum == p.S_val) {
				ang2 = -180f;
				drx = 0;
				dry = H / 2;
				p.S_oang2 = -360f;
			} else if (p.S_ang2 > -180 && p.S_oang2 < -180) {
				ang2 = -180f;
				drx = 0;
				dry = H / 2;
			} else if (p.S_ang2 < -180) {
				return;
			}
			gp.AddArc (X + p.S_PushX, Y + p.S_PushY, W, H, ang2, p.S_oang2 - ang2);
			gp.AddLine (X + p.S_PushX + p.S_odx, Y + p.S_PushY + p.S_ody, X + p.S_PushX + p.S_odx, Y + p.S_PushY + p.S_ody + Deep);
			gp.AddArc (X + p.S_PushX, Y + Deep + p.S_PushY, W, H, p.S_oang2, ang2 - p.S_oang2);
			gp.AddLine (X + p.S_PushX + drx, Y + p.S_PushY + dry + Deep, X + p.S_PushX + drx, Y + p.S_PushY + dry);
			// Depth key is the centre's y plus C_Z times H, so walls whose middle is lower on
			// screen come later in the sort.
			ents.Add (new PieEntity (gp, p.Color, p.S_oy + (float)p.C_Z * H, p, 2));
		}

		/// <summary>
		/// Collects the text between successive pairs of double quotes, clearing the list first; an
		/// unmatched quote ends the scan. For "\"a\",\"b\")" it yields a and b.
		/// </summary>
		private static void getNames (List<string> er, string line) {
			int nb;
			int oldni = 0;
			er.Clear ();
			while ((nb = line.IndexOf ('"', oldni)) >= 0) {
				int ne = line.IndexOf ('"', nb + 1);
				if (ne < 0)
					break;
				er.Add (line.Substring (nb + 1, ne - nb - 1));
				oldni = ne + 1;
			}
		}

		public void Dispose() {
			if (_mapbmp != null)
				_mapbmp.Dispose();
		}
	}

	/// <summary>
	/// One side face of a slice with the key used to order painting.
	/// </summary>
	class PieEntity : IComparable {
		public PieData owner;
		public Color color;
		public System.Drawing.Drawing2D.GraphicsPath GP;
		public float order;
		public int tag;

		/// <summary>
		/// Ascending by order; two entities never compare as equal, even with the same key, and any
		/// other object gives 0.
		/// </summary>
		public int CompareTo (object o) {
			if (!(o is PieEntity))
				return 0;
			if (((PieEntity)o).order - order > 0)
				return -1;
			return 1;
		}
		public PieEntity (System.Drawing.Drawing2D.GraphicsPath gp, Color col, float Z, PieData owner, int tag) {
			GP = gp;
			color = col;
			order = Z;
			this.owner = owner;
			this.tag = tag;
		}
	}

	class PieData : IComparable, ILegendRow {
		public Color Color;
		/// <summary>
		/// The S_ fields hold geometry from the last Paint, relative to the ellipse box: start and
		/// end angles in degrees, centre, end point, start point and push offset.
		/// </summary>
		public float S_oang2;
		public float S_ang2;
		public float S_ox;
		public float S_oy;
		public float S_dx;
		public float S_dy;
		public float S_odx;
		public float S_ody;
		public float S_PushX;
		public float S_PushY;
		public float Push;
		/// <summary>
		/// Sine of the slice's mid angle, or 1 when the slice spans π/2; it weights the outer
		/// wall's depth key.
		/// </summary>
		public double C_Z;
		public double S_val;
		/// <summary>
		/// Ordering key that CompareTo sorts by.
		/// </summary>
		public double C_Y;
		public PieChart Parent { get; set; }
		public RectangleF LegendPosition { get; set; }
		public RectangleF LegendCheckbox { get; set; }
		public UnitConverter.Conversion UnitConversion { get; set; }
		/// <summary>
		/// List position set by Paint and encoded into hit-map colours.
		/// </summary>
		public int Index { get; set; }
		private double _value;
		public double Value { get { return _value; } set { _value = value;}}
		
		public string Name;
		public string FormattedName { get; set; }
		public RectangleF LegendSwitchbox { get; set; }
		public bool DrawCheckBox => true;
		public bool Visible { get; set; } = true;
		public bool IsRight => false;

		public Sumo.Engine.VariableItem Reference;
		public string MeasuredUnit;

		public PieData() {
			Visible = true;
			Push = 10;
		}
	
		/// <summary>
		/// Ascending by C_Y; equal keys still return 1.
		/// </summary>
		public int CompareTo(object o) {
			if (!(o is PieData))
				return 0;
			if ((((PieData) o).C_Y - C_Y) > 0)
				return -1;
			return 1;
		}

		/// <summary>
		/// Applies the color, push and visibility of another PieData to this PieData, not its name and value
		/// </summary>
		/// <param name="other">Other PieData</param>
		public void ApplyStyle (PieData other) {
			Color = other.Color;
			Push = other.Push;
			Visible = other.Visible;
		}

		public PieData(string name, Color color, double value) {
			Value = value;
			Name = name;
			Color = color;
			Visible = true;
			Push = 10;
		}
		
		public PieData(string name, Color color, double value, float push) {
			Value = value;
			Name = name;
			Color = color;
			Push = push;
			Visible = true;
		}

		/// <summary>
		/// Takes the start and end angles in degrees and radians, the centre, and the end and start
		/// points. If the start angle in degrees exceeds the end one, 360 is subtracted so S_oang2
		/// &lt;= S_ang2: from 180 to -90 it becomes -180. The push offset points along the mid
		/// angle: Push 10 over 0..π/2 gives about (7.07, 7.07).
		/// </summary>
		public void setGrPars (float oang2, float ang2, float ox, float oy, float dx, float dy, float odx, float ody, double oang, double ang) {
			if (oang2 - ang2 > 0) oang2 -= 360;
			double grPos = (ang + oang) / 2;
			S_oang2 = oang2;
			S_ang2 = ang2;
			S_ox = ox;
			S_oy = oy;
			S_dx = dx;
			S_dy = dy;
			S_odx = odx;
			S_ody = ody;
			C_Z = Math.Sin (grPos);
			S_PushX = Push * (float) Math.Cos (grPos);
			S_PushY = Push * (float) C_Z;
			// A slice spanning π/2 gets C_Y 1 and one spanning 3π/2 gets -1; otherwise C_Y is the
			// sine of whichever end point is lower on screen.
			if (oang < Math.PI / 2 && ang > Math.PI / 2) {
				C_Y = 1;
				C_Z = 1;
			} else if (oang < 3 * Math.PI / 2 && ang > 3 * Math.PI / 2) {
				C_Y = -1;
			} else {
				if (ody > dy)
					C_Y = Math.Sin (oang);
				else
					C_Y = Math.Sin (ang);
			}
		}

		/// <summary>
		/// Fills the legend swatch with the slice colour.
		/// </summary>
		public void DrawStyle (Graphics gr, float x, float y, float w, float h) {
			using (var br = new SolidBrush (this.Color)) {
				gr.FillRectangle (br, x, y, w, h);
			}
		}
	}
}
