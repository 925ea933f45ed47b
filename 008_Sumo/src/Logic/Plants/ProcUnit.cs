using static Sumo.GSE;
using Sumo.GUI.Basic.EquationDefinitions;
using Sumo.Translation;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using static Sumo.Plugins.PluginList;
using Sumo.Logic.Models;
using Sumo.Logic.Projects;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.Logging;
using AlriBex.Support;
using SumoGUITools;
using SumoGUITools.Support;


namespace Sumo.Logic.Plants
{
	/// <summary>
	/// Implements IComparable through CompareTo so that sorting puts the highest Priority first;
	/// many members dereference Parent, Shared or ModelBased without a null check, so these are
	/// expected to be set before use.
	/// </summary>
	class ProcUnit : System.IComparable
	{
		/// <summary>
		/// Written as the mvunit and cvunit XML attributes and read back by FromXML, which leaves
		/// them empty when the attributes are absent.
		/// </summary>
		public string MVUnit = "";
		public string CVUnit = "";

		/// <summary>
		/// Connectors owned by this unit; Clone rebuilds them with the clone as owner, and
		/// GetConnector searches this list by OriginalName to resolve DisplayPort and SankeyPort.
		/// </summary>
		List<Connector> _connectors = new List<Connector>();
		String _decription = "";
		/// <summary>
		/// Stored unrotated size; the constructor overwrites this initial value with 50 by 50, and
		/// Width and Height map onto it depending on rotation.
		/// </summary>
		SizeF _size = new SizeF(100, 50);
		/// <summary>
		/// Center of the unit in unzoomed table coordinates, not its top-left corner; the edge
		/// properties are derived from it.
		/// </summary>
		PointF _pos = new PointF(0, 0);
		WorkingTable _parent;
		String _name = "";
		String _class = "";
		/// <summary>
		/// Set to the new name by the Name setter whenever the name changes; GetFullName builds the
		/// code-level name from it.
		/// </summary>
		String _calcsumoname = "";
		ParameterCollection _parameters;
		/// <summary>
		/// Number of clockwise quarter turns, kept in the range 0 to 3 by the Rotates setter.
		/// </summary>
		int _rotates = 0;
		int _id;
		Dictionary<ProcUnit, ProcUnit> _sameunit = new Dictionary<ProcUnit, ProcUnit>();

        /// <summary>
        /// The identifier of the PU.
        /// Valid states:
        /// - Identifier >= 0: this PU is part of the subsystem.
        /// </summary>
        public int Identifier { get { return _id; } set { _id = value; } }
		
		public Sumo.Support.DataManipulation.ParameterCollection Parameters { get { return _parameters; } set { _parameters = value; } }
		/// <summary>
		/// Computed on every access by scanning Shared.Images, so it follows the unit's current
		/// state rather than a cached choice.
		/// </summary>
		public Image Image { get { return GetCurrentImage(); } }
		public List<Connector> Connectors { get { return _connectors; } }

        /// <summary>
        /// Size WITHOUT ROTATION.
        /// </summary>
        public SizeF Size { get { return _size; } set { _size = value; } }

		/// <summary>
		/// Priority during the calculation: The unit with highest
		/// priority is calculated first etc.
		/// </summary>
		public double Priority { get; set; }
		
		/// <summary> Width of the unit WITH REGARD TO ROTATION.
        /// </summary>
		public float Width
		{
			// Example: stored size 80 by 40 with Rotates 1 gives Width 40, because the quarter
			// turn lays the stored height along the screen's x axis.
			get
			{
				if (HorizontalVerticalSwapped()) return _size.Height;
				else return _size.Width;
			}
			// On a unit with odd rotation this writes the stored height, so a size set before
			// changing Rotates lands on a different stored axis than one set after.
			set
			{
				if (HorizontalVerticalSwapped()) _size.Height = value;
				else _size.Width = value;
			}
		}
		/// <summary> Height of the unit WITH REGARD TO ROTATION.
        /// </summary>
		public float Height
		{
			// Counterpart of Width: for an odd rotation the stored width is the on-screen height.
			get
			{
				if (!HorizontalVerticalSwapped()) return _size.Height;
				else return _size.Width;
			}
			set
			{
				if (HorizontalVerticalSwapped()) _size.Width = value;
				else _size.Height = value;
			}
		}
		public PointF Location
		{
			get { return _pos; }
			set { _pos = value; }
		}
		public PointF TopLeftLocation
		{
			// Example: center (100, 50) with Width 80 and Height 40 gives top-left (60, 30); the
			// setter does the reverse and moves the center.
			get { return new PointF(_pos.X - Width / 2, _pos.Y - Height / 2); }
			set { _pos = new PointF(value.X + Width / 2, value.Y + Height / 2); }
		}
		public float Top
		{
			// Top and Left move the center so the chosen edge lands on the value, using the
			// rotation-aware Height and Width, so the result depends on the current Rotates.
			get { return _pos.Y - Height / 2; }
			set { _pos.Y = value + Height / 2; }
		}
		public float Left
		{
			get { return _pos.X - Width / 2; }
			set { _pos.X = value + Width / 2; }
		}
		public String Name
		{
			get { return _name; }
			set
			{
				// Only an actual change resets the calculated name, so assigning the same name
				// leaves CalculatedSumoName as it is.
				if (_name != value)
				{
					_name = value;
					_calcsumoname = _name;
				}
			}
		}
		public String VisibleName
		{
			get
			{
				// The label is used only when the table setting enables labels and the label has
				// non-whitespace characters; otherwise the internal name is returned.
				if (SumoSettings.WorkingTableSettings.UnitLabelVisible && !System.String.IsNullOrWhiteSpace(Label))
					return Label;
				else
					return Name;
			}
		}
		public String CalculatedSumoName
		{
			get { return _calcsumoname; }
		}
		public bool AutoChosenPU { get; set; }
		public ModelBasedProcUnit ModelBased { get; set; }
		public bool ShowName { get; set; }
		public String Label { get; set; }
		public String Class
		{
			get { return _class; }
			set { _class = value; }
		}
		public String Description
		{
			get { return _decription; }
			set { _decription = value; }
		}
		public WorkingTable Parent
		{
			get { return _parent; }
			set { _parent = value; }
		}
		public Dictionary<Parameter, Parameter> CustomParameters
		{
			get
			{
				// Custom parameters are grouped per global model name and an empty set is created
				// on first access, so changing the parent's global model changes which set is
				// seen; Parent and its GlobalModel must be set.
				if (!CustomModelParameters.ContainsKey(Parent.GlobalModel.Name))
					CustomModelParameters[Parent.GlobalModel.Name] = new Dictionary<Parameter,Parameter>();
				return CustomModelParameters[Parent.GlobalModel.Name];
			}
		}
		public Dictionary<string, Dictionary<Parameter,Parameter>> CustomModelParameters { get; set; }
		/// <summary>
		/// Its Conflicted flag feeds IsWorking, and its control ownership selects the control mark
		/// in PaintRec.
		/// </summary>
		public ControlData ControlData { get; set; } = new ControlData();

		public int Rotates
		{
			get { return _rotates; }
			set
			{
				// The C# remainder keeps the dividend's sign, so -1 % 4 is -1 and adding 4 turns
				// it into 3; a value of 5 becomes 1.
				_rotates = value % 4;
				if (_rotates < 0) _rotates += 4;
			}
		}
		/// <summary>
		/// Additional rotation angle, in degrees.
		/// </summary>
		public float SpecAngles { get; set; }
		/// <summary>
		/// True if the process unit is horizontally mirrored.
		/// <seealso cref="VerticalMirror"/>
		/// </summary>
		public bool HorizontalMirror { get; set; }
		/// <summary>
		/// True if the process unit is vertically mirrored.
		/// <seealso cref="HorizontalMirror"/>
		/// </summary>
		public bool VerticalMirror { get; set; }
		/// <summary>
		/// Built in the constructor with this unit as owner; Clone replaces it on the copy with a
		/// clone bound to that copy.
		/// </summary>
		public ProcUnitAttributes Attributes;
		/// <summary>
		/// When set, GetFullName prefixes this unit's calculated name with the owner's full name.
		/// </summary>
		public ProcUnit Owner { get; set; }
        public List<InputDataTable> InputData { get; private set; }
		public Dictionary<ProcUnit, ProcUnit> SameUnit
		{
			get { return _sameunit; }
			set { _sameunit = value; }
		}
		public Connector DisplayPort { get; set; }
		public Connector SankeyPort { get; set; }
		public CodeCollection Code { get; set; }
		public ExpanderCacheID ParameterExpanderCacheID { get; set; }
		public ExpanderCacheID CodeExpanderCacheID { get; set; }
		public int CodeExpanderCacheHit { get; set; }
		public int ParameterExpanderCacheHit { get; set; }

		public bool IsValidForModel { get; set; }
		public bool CALLEMEXError { get; set; }
		public SharedPUData Shared { get; set; }
		public bool Rule_SankeyRole { get; set; }
		public bool ShowManualMark
		{
			// The manual mark is shown only for a unit not chosen automatically when the shared
			// data lists more than one process unit.
			get { return !AutoChosenPU && Shared.MultiPU.ProcessUnits.Count > 1; }
		}
		public GeneralEquationTab PlantwideOwner { get; set; }
		public readonly AlriBex.Support.Lock ParameterLock = new AlriBex.Support.Lock();
		public readonly AlriBex.Support.Lock CodeLock = new AlriBex.Support.Lock();

		public ProcUnit(SharedPUData spud)
		{
			// Only Shared comes from the argument; Parent, ModelBased and Parameters stay null
			// until assigned by the caller, and Attributes is created last, after Shared is set.
			Owner = null;
			CustomModelParameters = new Dictionary<string, Dictionary<Parameter, Parameter>>();
			InputData = new List<InputDataTable>();
			// -1 marks a unit without an identifier; PaintRec draws the name and FromXML checks
			// the label only for identifiers of 0 or more.
			Identifier = -1;
			ShowName = true;
			Label = "";
			SpecAngles = 0.0f;
			Code = new CodeCollection();
			AutoChosenPU = false;
			IsValidForModel = true;
			Size = new SizeF(50, 50);
			Shared = spud;
			Rule_SankeyRole = true;
			CALLEMEXError = false;
			Attributes = new ProcUnitAttributes(this);
		}


		/// <summary>
		/// Returns image correspoding to the current state of the PU consulting <see cref="Shared.Images"/> conditions.
		/// </summary>
		public Image GetCurrentImage()
		{
			// Entries are tested in list order and the first whose condition holds for this unit
			// wins, so the order of Shared.Images decides ties; null when none match.
			foreach (var e in Shared.Images)
				if (e.Condition.GetValue(this))
					return e.Image;
			return null;
		}

		public string GetCurrentTooltip()
		{
			// Uses the same first-match rule as GetCurrentImage, so the tooltip is the name of the
			// entry whose image is shown.
			foreach (var e in Shared.Images)
				if (e.Condition.GetValue(this))
					return e.Name;
			return null;
		}

		/// <summary>
		/// Returns default image which is fallback image (last finall else)
		/// </summary>
		public Image GetStandardImage()
		{
			// The last entry is taken as the fallback image; null when the list is empty.
			if (Shared.Images.Count > 0)
				return Shared.Images[Shared.Images.Count - 1].Image;
			return null;
		}

		/// <summary>
		/// Returns the full name of the unit in the system, as it is refered
		/// in the code. (Used for example in Options, AntiSurge, Pump, etc)
		/// </summary>
		/// <returns></returns>
		public string GetFullName()
		{
			// A unit the parent treats as plantwide gets the fixed plant name, regardless of its
			// owner or own name.
			if (Parent.IsPlantwide(this))
				return "<<Plant";
			// Recurses through the owner chain with ".." as separator: owner A and this unit B
			// give A..B, and an owner C above A gives C..A..B.
			if (Owner != null)
				return Owner.GetFullName() + ".." + CalculatedSumoName;
			return CalculatedSumoName;
		}

		public bool IsWorking()
		{
			// All three conditions must hold; Paint adds the error cross when any of them fails.
			return IsValidForModel && !CALLEMEXError && !ControlData.Conflicted;
		}

		#region Graphics

		/// <summary> Flags for detailed PU drawing </summary>
		[Flags]
		public enum PUPaintOptions
		{
			/// <summary> Default PU drawing </summary>
			Default = 0,
			/// <summary> Display name of PU </summary>
			ShowName = 1 << 0,
			/// <summary> Don't calculate with rotations </summary>
			Envless = 1 << 1,
			/// <summary> Display X mark on a PU </summary>
			Errorous = 1 << 2,
			/// <summary> Display environmental markers </summary>
			ShowMarks = 1 << 3,
		}

		/// <summary> Paints the PU regarding the currect operation mode of the unit and parent workingtable. </summary>
		/// <param name="gr"> Canvas drawing to. </param>
		/// <param name="zoom"> Current zoom level. </param>
		/// <param name="showname"> Show process unit name? </param>
		public void Paint(Graphics gr, float zoom, bool showname)
		{
            // Connector positions are refreshed on each paint from the stored center and unrotated
            // size in unzoomed coordinates, while the drawing below works with zoomed values.
            CalculateConnectionPorts(_pos.X, _pos.Y, _size.Width, _size.Height, _rotates);
            // Status marks are always requested from here; the name only on request, and the error
            // cross only for a unit that is not working.
            PUPaintOptions options = PUPaintOptions.ShowMarks;
            if (showname) options |= PUPaintOptions.ShowName;
            if (!IsWorking()) options |= PUPaintOptions.Errorous;
            // Center and size are multiplied by zoom here, so PaintRec works in screen units and
            // zoom is passed only to scale port images, pens and marks.
            PaintRec(
				gr, 
				_pos.X * zoom, 
				_pos.Y * zoom, 
				_size.Width * zoom, 
				_size.Height * zoom, 
				zoom, 
				options
			);
		}

		/// <summary> Checks if rotation makes unit horizontal or vertical. </summary>
		public bool HorizontalVerticalSwapped(int rotates = -999)
		{
			// -999 is a sentinel meaning this unit's own rotation; other arguments are expected in
			// 0 to 3, where odd values mean a quarter turn that swaps the axes.
			if (rotates == -999) return _rotates % 2 == 1;
			else return rotates % 2 == 1;
		}

		/// <summary> Mirrors unit on provided axis. </summary>
		/// <param name="vertical"> Mirror vertically OF THE IMAGE, that is, mirror the unit on provided line. 
		/// If it's horizontal line, mirror horizontally. </param>
		public void Mirror(bool vertical)
		{
			// The request names a screen axis, while the mirror flags act on the image before
			// rotation; for a quarter-turned unit the axes are swapped, so the XOR flips the
			// choice, e.g. with Rotates 1 a vertical request toggles HorizontalMirror.
			vertical ^= HorizontalVerticalSwapped();
			if (vertical) VerticalMirror = !VerticalMirror;
			else HorizontalMirror = !HorizontalMirror;
		}
		/// <summary> Paints the unit using the provided size, center and options, not just rotates and relation to parent table owner. </summary>
		/// <param name="gr"> Canvas drawing to. </param>
		/// <param name="cx"> Center X, not necessarily corresponding to <see cref="PointF"/>. </param>
		/// <param name="cy"> Center Y, not necessarily corresponding to <see cref="PointF"/>. </param>
		/// <param name="width"> Width of the unit, not necessarily corresponding to <see cref="SizeF"/>. </param>
		/// <param name="height"> Height of the unit, not necessarily corresponding to <see cref="SizeF"/>. </param>
		/// <param name="zoom"> Current zoom level. </param>
		/// <param name="options"> Drawing options. </param>
		public void PaintRec(Graphics gr, float cx, float cy, float width, float height, float zoom, PUPaintOptions options)
		{
			// The saved state lets the translation, rotation and mirroring be undone before the
			// marks, which are placed in untransformed coordinates.
			var saveval = gr.Save();

			// From here on, unit drawing uses coordinates relative to the unit's center.
			gr.TranslateTransform(cx, cy);
            int rotater = 0;
            // Envless skips rotation and mirroring, and rotater stays 0 so the name is later
            // placed as for an unrotated unit.
            if(!options.HasFlag(PUPaintOptions.Envless))
            {
                // GDI+ prepends each new transform, so the mirror scaling is applied to points
                // before the rotation and acts on the image's own axes, matching the Mirror
                // method.
                gr.RotateTransform(90 * _rotates + SpecAngles);
                if (HorizontalMirror) gr.ScaleTransform(-1, 1);
                if (VerticalMirror) gr.ScaleTransform(1, -1);
                rotater = _rotates;
            }
			foreach (var connector in _connectors)
			{
				// A port is drawn only when it has a positive image size and its image entry
				// exists in the port image cache.
				if (connector.ImageSize > 0 && ImageCache.PortImages.ContainsKey(connector.ImageEntry))
				{
					// Energy-mode ports need a parent and are shown only while the parent's global
					// Energy attribute is on; other ports skip both checks.
					if (!connector.Rule_EnergyMode || (Parent != null))
                    {
                        //Enegy mode check
                        if (!connector.Rule_EnergyMode || Parent.GetGlobalAttributeValue("Energy"))
                        {
                            // GUIPos is in percent of the unit size and subtracting 0.5 moves the
                            // origin to the center; e.g. GUIPos (100, 50) on width 80 gives offset
                            // (40, 0), the middle of the right edge.
                            var pos = new Vector2D((0.01f * connector.GUIPos.X - 0.5f) * width, (0.01f * connector.GUIPos.Y - 0.5f) * height);

                            var save2 = gr.Save();
                            gr.TranslateTransform(pos.X, pos.Y);
                            // The angle from the x axis to the connector direction is converted
                            // from radians to degrees and negated before the port image is
                            // rotated.
                            gr.RotateTransform(-Vector2D.UnitX.Angle(connector.Direction) * 180.0f / 3.1415926535897932f);
                            var actualsize = connector.ImageSize * zoom + .5f; // Just 1 -> One-pixel rect there; otherwise often not visible.
                            // Adding 0.5 keeps very small ports at least a pixel wide, and
                            // offsetting by half of actualsize minus one centers the square image
                            // on the port position.
                            ImageCache.DrawImage(gr, "port-" + connector.ImageEntry, ImageCache.PortImages[connector.ImageEntry].Image, -(actualsize - 1) / 2, -(actualsize - 1) / 2, actualsize, actualsize);
                            gr.Restore(save2);
                        }
                    }
                }
			}
            Image img = GetCurrentImage();
            // Without a matching image the unit is drawn as an outline with the component name
            // placed 20 units below the top edge.
            if (img == null)
            {
                gr.DrawRectangle(SumoSettings.CommonColors.Pen_Black, -width / 2, -height / 2, width, height);
                PointF strpos = new PointF();
                strpos = new PointF(-width / 2, 20 - height / 2);
                gr.DrawString(Shared.CompName, GUIUtility.DefaultFont, SumoSettings.DrawingBoardColors.Br_GUIName, strpos);
            }
            else ImageCache.DrawImage(gr, "PU: " + Name, img, -width / 2, -height / 2, width, height);

            // Errors: an X drawn across the unit
			if(options.HasFlag(PUPaintOptions.Errorous))
            { 
                // The shared not-working pen gets a width proportional to zoom before both
                // diagonals are drawn, so the cross scales with the view.
                SumoSettings.DrawingBoardColors.ResizablePen_NotWorking.Width = zoom * 3;
				gr.DrawLine(SumoSettings.DrawingBoardColors.ResizablePen_NotWorking, -width / 2, -height / 2, width / 2, height / 2);
				gr.DrawLine(SumoSettings.DrawingBoardColors.ResizablePen_NotWorking, -width / 2, height / 2, width / 2, -height / 2);
			}

			// Each mark is a square 20 table units wide, scaled by zoom; marks are placed in a row
			// under the bottom-left corner of the on-screen box.
			float letterheight = zoom * 20;
			gr.Restore(saveval);
            if (options.HasFlag(PUPaintOptions.ShowMarks))
			{		
                // And now some environmental markers
				int incrementalmark = 0;
				if (ShowManualMark)
				{
					// The rotation-aware Width and Height are used because the transform has been
					// restored and the marks are laid out in screen orientation.
					ImageCache.DrawImage(gr, "ManualMark", ImageCache.Mark_Manual, cx - Width / 2 * zoom + incrementalmark * letterheight, cy + Height / 2 * zoom, letterheight, letterheight);
					incrementalmark++;
				}
				if (InputData.Count > 0)
				{
					// The dynamic input mark uses its enabled image if at least one table is
					// enabled and the disabled image otherwise.
					bool anyenabled = false;
					foreach (InputDataTable idt in InputData)
					{
						if (idt.Enabled)
						{
							anyenabled = true;
							break;
						}
					}
					ImageCache.DrawImage(
						gr,
						"DynamicMark",
						anyenabled ? ImageCache.Mark_DynamicInput : ImageCache.Mark_DynamicInput_disabled,
						cx - Width / 2 * zoom + incrementalmark * letterheight,
						cy + Height / 2 * zoom,
						letterheight,
						letterheight);
					incrementalmark++;
				}
				// Counts the custom parameters of the parent's current global model through the
				// CustomParameters property.
				if (CustomParameters.Count > 0)
				{
					ImageCache.DrawImage(gr, "LocalMark", ImageCache.Mark_LocalModel, cx - Width / 2 * zoom + incrementalmark * letterheight, cy + Height / 2 * zoom, letterheight, letterheight);
					incrementalmark++;
				}
                // Active ownership shows the manipulated mark; any other owned state shows its
                // disabled variant.
                ControlOwnership ctype = ControlData.IsControlled();
                if(ctype != ControlOwnership.NotOwned)
                {
                    ImageCache.DrawImage(
                        gr, 
                        "ControlMark",
                        ctype == ControlOwnership.Active ? ImageCache.Mark_Manipulated : ImageCache.Mark_Manipulated_disabled, 
                        cx - Width / 2 * zoom + incrementalmark * letterheight, 
                        cy + Height / 2 * zoom, 
                        letterheight, 
                        letterheight);
                    incrementalmark++;
                }
                // Shown only when a plantwide owner's chart needs energy while the table's global
                // Energy attribute is off; it paints the table's energy center unit Envless at
                // zoom 1 and 1.2 mark sizes, shifted half a mark right and down.
                if (PlantwideOwner != null && 
					!_parent.GetGlobalAttributeValue("Energy") && 
					PlantwideOwner.Chart.RootElement.RequiresEnergy())
				{
                    // Energy mark
                    _parent.EnergyCenter.PaintRec(gr, 
						cx - Width / 2 * zoom + (incrementalmark + 0.5f) * letterheight, 
						cy + Height / 2 * zoom + letterheight * 0.5f, 
						letterheight * 1.2f, letterheight * 1.2f, 1.0f, PUPaintOptions.Envless);
					incrementalmark++;
				}
			}
			// The name is drawn outside the restored transform and only for units with an
			// identifier, using the rotation captured earlier.
			if (options.HasFlag(PUPaintOptions.ShowName) && Identifier >= 0)
				PaintName(gr, cx, cy, width, height, rotater);
		}
		/// <summary> Calculates the connection port centers, given the bounds and rotation. </summary>
		/// <param name="cx"> Center X of unit, not necessarily corresponding to <see cref="PointF"/>. </param>
		/// <param name="cy"> Center Y of unit, not necessarily corresponding to <see cref="PointF"/>. </param>
		/// <param name="width"> Width of the unit, not necessarily corresponding to <see cref="SizeF"/>. </param>
		/// <param name="height"> Height of the unit, not necessarily corresponding to <see cref="SizeF"/>. </param>
		/// <param name="rotates"> Number of clockwise quarter turns, range 0-3. </param>
        private void CalculateConnectionPorts(float cx, float cy, float width, float height, int rotates)
        {
            PointF pos = new PointF();
            // Top-left of the on-screen bounding box; for an odd rotation the stored width and
            // height trade places.
            float topleftx = cx - width / 2;
            float toplefty = cy - height / 2;
            if (HorizontalVerticalSwapped(rotates))
            {
                topleftx = cx - height / 2;
                toplefty = cy - width / 2;
            }
            // Mirroring moves the origin to the far edge and negates the extent, so the percent
            // offsets below count from the opposite side; these axis checks use the unit's own
            // rotation.
            if (HorizontalMirror)
            {
                if (!HorizontalVerticalSwapped()) topleftx += width;
                else toplefty += width;
                width = -width;
            }
            if (VerticalMirror)
            {
                if (!HorizontalVerticalSwapped()) toplefty += height;
                else topleftx += height;
                height = -height;
            }
            foreach (Connector conn in _connectors)
            {
                // Each case maps the unrotated percent position into the turned box. Example:
                // center (100, 50), size 80 by 40, GUIPos (100, 50): rotation 0 gives (140, 50),
                // the right edge; rotation 1 gives top-left (80, 10) and (100, 90), the bottom
                // edge, a clockwise quarter turn with y pointing down.
                switch (rotates)
                {
                    case 3:
                        pos.X = topleftx + height * conn.GUIPos.Y / 100;
                        pos.Y = toplefty + width - width * conn.GUIPos.X / 100;
                        break;
                    case 2:
                        pos.X = topleftx + width - width * conn.GUIPos.X / 100;
                        pos.Y = toplefty + height - height * conn.GUIPos.Y / 100;
                        break;
                    case 1:
                        pos.X = topleftx + height - height * conn.GUIPos.Y / 100;
                        pos.Y = toplefty + width * conn.GUIPos.X / 100;
                        break;
                    case 0:
                        pos.X = topleftx + width * conn.GUIPos.X / 100;
                        pos.Y = toplefty + height * conn.GUIPos.Y / 100;
                        break;
                }
                // Stored on the connector as its absolute position, in the same coordinates as cx
                // and cy.
                conn.AbsPos = (Vector2D)pos;
            }
        }

		/// <summary>
		/// Paints the name of PU using the provided size, center and rotates.
		/// </summary>
		public void PaintName(Graphics gr, float cx, float cy, float width, float height, int rotates)
		{
			// The text starts at the top-left of the on-screen box; for an odd rotation width and
			// height are swapped, as in CalculateConnectionPorts.
			float labelx = cx - width / 2;
			float labely = cy - height / 2;  // Y coordinate in Top-Left
			if (HorizontalVerticalSwapped(rotates))
			{
				labelx = cx - height / 2;
				labely = cy - width / 2;
			}
			// The text is raised by one default font height so it sits above the top edge.
			float dh = Constants.DPI.DefaultFontHeight;
			// With labels enabled the Label is drawn with the GUI name brush; otherwise the
			// internal name is drawn with the in-code name brush.
			if (SumoSettings.WorkingTableSettings.UnitLabelVisible)
				gr.DrawString(Label, GUIUtility.DefaultFont, SumoSettings.DrawingBoardColors.Br_GUIName, labelx, labely - dh);
			else
				gr.DrawString(_name, GUIUtility.DefaultFont, SumoSettings.DrawingBoardColors.Br_IncodeName, labelx, labely - dh); 
		}

		public ProcUnit Clone(WorkingTable newparent)
		{
			// The copy shares the same SharedPUData and receives a clone of ModelBased, which must
			// therefore be set on the source.
			var proc = new ProcUnit(Shared);
			proc.Parent = newparent;
			proc.AutoChosenPU = AutoChosenPU;
			proc.ModelBased = ModelBased.Clone();

            // Without a new parent the clone keeps the constructor's identifier of -1.
            if (newparent != null)
                proc.Identifier = newparent.NextPID;
			foreach (var c in _connectors)
			{
				// Connectors are rebuilt with the clone as owner before DisplayPort and SankeyPort
				// are resolved by original name, so those ports refer to the clone's own
				// connectors.
				var nc = new Connector(proc, c.OriginalName, c.Phase, c.CType, c.ImageEntry, c.ImageSize);
				nc.Rule_EnergyMode = c.Rule_EnergyMode;
				nc.SetGUIPos(c.GUIPos.X, c.GUIPos.Y, c.Direction);
				proc.Connectors.Add(nc);
			}
			// The clone still has rotation 0 here, so Width and Height write its stored width and
			// height directly; Rotates is copied later.
			proc.Width = _size.Width;
			proc.Height = _size.Height;
			proc.Name = _name;
			if (DisplayPort != null)
				proc.DisplayPort = proc.GetConnector(DisplayPort.OriginalName);
			if (SankeyPort != null)
				proc.SankeyPort = proc.GetConnector(SankeyPort.OriginalName);

			// Left and Top are applied while the clone's rotation is still 0, so the center is
			// placed using its unrotated size.
			proc.Left = Left;
			proc.Top = Top;
			proc.Rule_SankeyRole = Rule_SankeyRole;
			proc.Rotates = _rotates;
			proc.HorizontalMirror = HorizontalMirror;
			proc.VerticalMirror = VerticalMirror;
			proc.ShowName = ShowName;
			proc.Attributes = Attributes.Clone(proc);
			// The parameter collection is constructed new for the clone from the source
			// collection's name.
			proc.Parameters = new ParameterCollection(proc, Parameters.Name);
			proc.IsValidForModel = IsValidForModel;
			proc.CALLEMEXError = CALLEMEXError;
			proc.Shared = Shared;
			return proc;
		}
		#endregion

		public override string ToString()
		{
			// A named unit shows its name together with its Volumeless attribute value; an unnamed
			// one falls back to the component name.
			if (!String.IsNullOrEmpty(_name))
				return _name + " Volumeless: " + Attributes.GetAttributeValue("Volumeless");

			return Shared.CompName;
		}

		public Connector GetConnector(string name)
		{
			// Linear search returning the first connector whose OriginalName matches exactly, or
			// null when none does.
			foreach (var dp in _connectors)
			{
				if (dp.OriginalName == name) return dp;
			}
			return null;
		}

		/// <summary>
		/// Save the object to an XML Stream.
		/// </summary>


		public void ObjectXML(IStringBuilder sbuilder, String tab, string datapath)
		{
			// Registers the unit's overlay file, named from its identifier, e.g. unit3.ovl for
			// identifier 3, before the element is written.
			sbuilder.IncludeFile(System.String.Format("unit{0}.ovl", Identifier));
			sbuilder.Append(tab);
            ProjectXmlHelper.StartXmlTag(sbuilder, "procunit");
            ProjectXmlHelper.AddXmlParam(sbuilder, "id", Identifier.ToString());
            ProjectXmlHelper.AddXmlParam(sbuilder, "md5check", Shared.MD5Check);
            ProjectXmlHelper.AddXmlParam(sbuilder, "name", _name);
            ProjectXmlHelper.AddXmlParam(sbuilder, "label", Label);
            ProjectXmlHelper.AddXmlParam(sbuilder, "class", Shared.CompName);
            // The center is written, not the top-left corner; FromXML also accepts left and top
            // attributes when it reads the element.
            ProjectXmlHelper.AddXmlParam(sbuilder, "centerx", SumoConverter.ToString(_pos.X));
            ProjectXmlHelper.AddXmlParam(sbuilder, "centery", SumoConverter.ToString(_pos.Y));
            ProjectXmlHelper.AddXmlParam(sbuilder, "rotates", _rotates.ToString());
            ProjectXmlHelper.AddXmlParam(sbuilder, "horizontalmirror", HorizontalMirror.ToString());
            ProjectXmlHelper.AddXmlParam(sbuilder, "verticalmirror", VerticalMirror.ToString());
            ProjectXmlHelper.AddXmlParam(sbuilder, "showname", ShowName.ToString());
            ProjectXmlHelper.AddXmlParam(sbuilder, "autochosen", AutoChosenPU.ToString());
            ProjectXmlHelper.AddXmlParam(sbuilder, "cvunit", CVUnit);
            ProjectXmlHelper.AddXmlParam(sbuilder, "mvunit", MVUnit);
            // Closing the opening tag here lets attributes, options, tool files, custom
            // parameters, parameters and input data follow as child elements.
            sbuilder.Append(">\n");
			foreach (var k in Attributes.PULevelAttributes)
			{
				sbuilder.Append(tab + "  ");
                ProjectXmlHelper.StartXmlTag(sbuilder, "attribute");
                ProjectXmlHelper.AddXmlParam(sbuilder, "key", k.Key);
                ProjectXmlHelper.AddXmlParam(sbuilder, "value", k.Value.Value.ToString());
				sbuilder.Append("/>\n");
			}
			foreach (var agr in Attributes.AttributeGroups)
			{
				// GUI groups are not written as attributegroup elements; FromXML sets such groups
				// from ModelBased.GUIGroups when it reads an options element.
				if (!agr.Value.Rule_GUIGroup)
				{
					sbuilder.Append(tab + "  ");
                    ProjectXmlHelper.StartXmlTag(sbuilder, "attributegroup");            
                    ProjectXmlHelper.AddXmlParam(sbuilder, "key", agr.Key);
                    ProjectXmlHelper.AddXmlParam(sbuilder, "value", agr.Value.Selected.Symbol);
					sbuilder.Append("/>\n");
				}
			}
            ModelBased.ObjectXML(sbuilder, tab + "  ");         
			// Only tools present for this unit add their unit-specific file to the include list.
			foreach (var tool in Shared.Tools)
			{
                if (tool.IsToolPresentForPU(this))
                {
                    sbuilder.IncludeFile(tool.GetPUSpecificTool(this));
                }
			}
			// Only the custom parameters of the parent's current global model are written, keyed
			// by the global symbol with the unit-local value and comment.
			foreach (var k in CustomParameters)
			{
                ProjectXmlHelper.StartXmlTag(sbuilder, "custommodelparameter");
                ProjectXmlHelper.AddXmlParam(sbuilder, "key", k.Key.Symbol);
                ProjectXmlHelper.AddXmlParam(sbuilder, "value", k.Value.Value);
                ProjectXmlHelper.AddXmlParam(sbuilder, "comment", k.Value.Comment);
				sbuilder.Append("/>\n");
			}
			_parameters.ObjectXml(sbuilder, tab + "  ");
			//InputData
			foreach (var inpt in InputData)
			{
				// The source file is registered, then the table's data is saved under datapath;
				// while saving fails the user is asked to retry, and Cancel leaves the loop.
				sbuilder.IncludeFile(inpt.Filename);

				bool val = false;
				while (!inpt.WriteSaveTSV(datapath))
				{
                    if (SumoMessageBox.Show(LanguageSupport.Instance().Translate("@ERROR_INPUTSETUP_FILEREADONLY", inpt.SaveFilename),
                        LanguageSupport.Instance().Translate("@ERROR_GUI_TITLE"), MessageBoxButtons.RetryCancel, MessageBoxIcon.Error) != DialogResult.Retry)
                        break;
                }
				if (val) continue;

				// The saved data file is registered and an inputdata element records both file
				// names plus interpolation, cycle settings and the enabled flag.
				sbuilder.IncludeFile(inpt.SaveFilename);
				sbuilder.Append(tab + "  ");
                ProjectXmlHelper.StartXmlTag(sbuilder, "inputdata");
                ProjectXmlHelper.AddXmlParam(sbuilder, "name", inpt.Name);
                ProjectXmlHelper.AddXmlParam(sbuilder, "data", inpt.SaveFilename);
                ProjectXmlHelper.AddXmlParam(sbuilder, "filename", inpt.Filename);
                // Interpolation is written as its integer value; FromXML passes it through
                // DConv.Hardbound with bounds 0 and 1.
                ProjectXmlHelper.AddXmlParam(sbuilder, "interpolation", ((int)inpt.Interpolation).ToString());
                ProjectXmlHelper.AddXmlParam(sbuilder, "cyclestartms", inpt.CycleStartMs.ToString());
                ProjectXmlHelper.AddXmlParam(sbuilder, "cycletimems", inpt.CycleTimeMs.ToString());
                ProjectXmlHelper.AddXmlParam(sbuilder, "cycle", inpt.Cycle.ToString());
                ProjectXmlHelper.AddXmlParam(sbuilder, "enabled", inpt.Enabled.ToString());
				sbuilder.Append("/>\n");
			}
			sbuilder.Append(tab);
            ProjectXmlHelper.CloseXmlTag(sbuilder, "procunit");
		}

		/// <summary>
		/// Create the object from an XML Stream.
		/// </summary>
		public bool FromXML(XmlNode node)
		{
			// integrity records whether stored attributes and groups fit this unit's definition
			// and is returned when no exception occurs; any exception is logged and gives false,
			// leaving whatever was read so far in place.
			bool integrity = true;
			try
			{
				// The name attribute is required; if it is missing, reading its value throws and
				// the catch below ends the load with false.
				Name = node.Attributes["name"].Value;
                string md5check = ProjectXmlHelper.ReadParamString(node, "md5check", "");
                // A differing checksum marks the parent's load as incompatible and adds an info
                // entry, but loading continues.
                if (Shared.MD5Check != md5check)
                {
                    _parent.IncompatibleLoad = true;
                    _parent.Project.ErrorManager.AddError(BasicErrorTypes.Info, LanguageSupport.Instance().Translate("@PROJECTISSUES_PROCESSUNIT_CHANGED", Shared.CompName + " - " + _name), LanguageSupport.Instance().Translate("@PROJECTISSUES_PROCESSUNIT_CHANGED_SUGGESTION"), 100);
                }
                // Left and top, when present, place the center from the edges; centerx and
                // centery, when present, then override that center.
                if (node.Attributes["left"] != null)
                {
                    Left = (float)ProjectXmlHelper.ReadParamDouble(node, "left", 0);
                    Top = (float)ProjectXmlHelper.ReadParamDouble(node, "top", 0);
                }
                if (node.Attributes["centerx"] != null)
                {
                    _pos.X = (float)ProjectXmlHelper.ReadParamDouble(node, "centerx", 0);
                    _pos.Y = (float)ProjectXmlHelper.ReadParamDouble(node, "centery", 0);
                }
                _rotates = ProjectXmlHelper.ReadParamInt(node, "rotates", 0);
                HorizontalMirror = ProjectXmlHelper.ReadParamBool(node, "horizontalmirror", false);
                VerticalMirror = ProjectXmlHelper.ReadParamBool(node, "verticalmirror", false);
                CVUnit = ProjectXmlHelper.ReadParamString(node, "cvunit", "");
                MVUnit = ProjectXmlHelper.ReadParamString(node, "mvunit", "");
                ShowName = ProjectXmlHelper.ReadParamBool(node, "showname", true);
                string label = ProjectXmlHelper.ReadParamString(node, "label", "");
                // Labels are checked only for units with an identifier; the parent returns the
                // first allowed label for it, and a change from the saved label is reported as a
                // warning.
                if (Identifier >= 0)
                {
                    Label = Parent.FirstAllowedLabel(label, Identifier);
                    if (Label != label)
                    {
                        _parent.Project.ErrorManager.AddError(BasicErrorTypes.Warning,
                                                 LanguageSupport.Instance().Translate("@PROJECTISSUE_NAMEUSEDRENAMED", label, Label),
                                                 LanguageSupport.Instance().Translate("@PROJECTISSUE_NAMEUSEDRENAMED_SUGGESTION"), 5);
                    }
                }

                // The stored flag is only a starting point; it is recomputed after all child
                // elements are read.
                AutoChosenPU = ProjectXmlHelper.ReadParamBool(node, "autochosen", false);
				foreach (XmlNode xnode in node.ChildNodes)
				{
					string name = xnode.Name;
					switch (name)
					{
						case "attribute":
                            string keya = ProjectXmlHelper.ReadParamString(xnode, "key", "");
                            // ResolveKey maps the stored key onto one of the current attribute
                            // keys before the lookup.
                            keya = PUConverter.ResolveKey(keya, Attributes.PULevelAttributes.Keys);
                            if (Attributes.PULevelAttributes.ContainsKey(keya))
							{
								// Constant, required and if-exists attributes keep their defined
								// value, and a differing saved value clears integrity instead of
								// being applied; inheriting attributes are skipped because
								// RefreshModelAttributes derives them, and unknown keys clear
								// integrity.
								if (Attributes.PULevelAttributes[keya].Rule_Constant || 
									Attributes.PULevelAttributes[keya].Rule_Required ||
									Attributes.PULevelAttributes[keya].Rule_IfExists)
								{
									if (Attributes.PULevelAttributes[keya].Value != 
										ProjectXmlHelper.ReadParamBool(xnode, "value", false))
										integrity = false;
								}
								else if (!Attributes.PULevelAttributes[keya].Rule_Inherit)
                                    Attributes.PULevelAttributes[keya].Value = ProjectXmlHelper.ReadParamBool(xnode, "value", false);
							}
							else
								integrity = false;
							break;
						case "attributegroup":
                            string key = ProjectXmlHelper.ReadParamString(xnode, "key", "");
							// Both the group key and the chosen value are resolved against current
							// keys before an exact lookup selects the value.
							key = PUConverter.ResolveKey(key, Attributes.AttributeGroups.Keys);
                            string val = ProjectXmlHelper.ReadParamString(xnode, "value", "");
							if (Attributes.AttributeGroups.ContainsKey(key))
								val = PUConverter.ResolveKey(val, Attributes.AttributeGroups[key].Values.Keys);
							if (Attributes.AttributeGroups.ContainsKey(key) && Attributes.AttributeGroups[key].Values.ContainsKey(val))
								Attributes.AttributeGroups[key].Selected = Attributes.AttributeGroups[key].Values[val];
							else
							{
								// Fallback: the key is compared case-insensitively against every
								// group key, and a match whose values contain val selects it and
								// restores integrity.
								integrity = false;
								key = key.ToLowerInvariant();
								foreach (string k in Attributes.AttributeGroups.Keys)
									if (k.ToLowerInvariant() == key)
									{
										key = k;
										if (Attributes.AttributeGroups[key].Values.ContainsKey(val))
										{
											Attributes.AttributeGroups[key].Selected = Attributes.AttributeGroups[key].Values[val];
											integrity = true;
											break;
										}
									}
							}
							break;
						case "parametertable":
						case "parameterset":
							// The expander builds the unit's parameter set before the saved values
							// from the element are applied to it.
							GSE.UnitExpander.UpdateUnitParameters(Parent, this);
							_parameters.UpdateParametersFromXMLNode(xnode, _parent.Project.ErrorManager, VisibleName);
							break;
						case "options":
							// A failed options read is only a warning; the GUI groups are
							// synchronised with the attributes either way.
							if (!ModelBased.FromXML(xnode))
								_parent.Project.ErrorManager.AddError(BasicErrorTypes.Warning,
                                                         LanguageSupport.Instance().Translate("@PROJECTISSUES_PROCESSUNIT_OPTIONS", VisibleName),
                                                         LanguageSupport.Instance().Translate("@PROJECTISSUES_PROCESSUNIT_OPTIONS_SUGGESTION"), 5);
                            foreach (var agr in ModelBased.GUIGroups)
							{
								// If the attribute group accepts the option's selected symbol it
								// is copied there; otherwise the option's selection is replaced by
								// the attribute group's current selection and the mismatch is
								// reported.
								if (Attributes.AttributeGroups.ContainsKey(agr.Key) && Attributes.AttributeGroups[agr.Key].Values.ContainsKey(agr.Value.Selected.Symbol))
									Attributes.AttributeGroups[agr.Key].Selected = Attributes.AttributeGroups[agr.Key].Values[agr.Value.Selected.Symbol];
								else
								{
									// Entity fix
									agr.Value.Selected = agr.Value.Values[Attributes.AttributeGroups[agr.Key].Selected.Symbol];
									_parent.Project.ErrorManager.AddError(BasicErrorTypes.Warning,
                                                                          LanguageSupport.Instance().Translate("@PROJECTISSUES_PROCESSUNIT_OPTIONS_MISMATCH", VisibleName, 
                                                                                                               LanguageSupport.Instance().TranslateEntryWithDefault(agr.Value.Name, agr.Value.Name),
                                                                                                               LanguageSupport.Instance().TranslateEntryWithDefault(agr.Value.Selected.Name, agr.Value.Selected.Name)),
                                                                          LanguageSupport.Instance().Translate("@PROJECTISSUES_PROCESSUNIT_OPTIONS_MISMATCH_SUGGESTION"), 5);
								}
							}
							break;
						case "custommodelparameter":
							{
								// The global model's parameters must be loaded before symbols can
								// be looked up in it.
								Logic.Models.ModelPalette.Instance().EnsureLoad(Parent.GlobalModel);

                                string parkey = ProjectXmlHelper.ReadParamString(xnode, "key", "");
                                string parval = ProjectXmlHelper.ReadParamString(xnode, "value", "");
                                string comment = ProjectXmlHelper.ReadParamString(xnode, "comment", "");

								if (Parent.GlobalModel.Parameters.ParameterBySymbol.ContainsKey(parkey))
								{
									var par = Parent.GlobalModel.Parameters.ParameterBySymbol[parkey];
									// The global parameter is the key and a unit-bound clone holds
									// the local value; the comment falls back to the global
									// parameter's comment when the element has none.
									CustomParameters[par] = par.Clone(this);
									(CustomParameters[par]).Value = parval;
                                    comment = ProjectXmlHelper.ReadParamString(xnode, "comment", par.Comment);
                                    CustomParameters[par].Comment = comment;
								}
								else
								{
									// Symbols missing from the global model are passed to
									// PUConverter.SetCustomParameter, and a warning is added only
									// when that also fails.
									if (!PUConverter.SetCustomParameter(CustomParameters, Parent.GlobalModel, parkey, parval, _parent.Project.ErrorManager, VisibleName, comment, this))
									{
										_parent.Project.ErrorManager.AddError(BasicErrorTypes.Warning,
                                                             LanguageSupport.Instance().Translate("@PROJECTISSUE_CUSTOMPARAMETER_SUMOSYMBOLMISSING", parkey, VisibleName, parval),
                                                             LanguageSupport.Instance().Translate("@PROJECTISSUE_CUSTOMPARAMETER_SUMOSYMBOLMISSING_SUGGESTION"), 5);
									}
								}
							}
							break;
						case "modelparameter":
							Logic.Models.ModelPalette.Instance().EnsureLoad(Parent.GlobalModel);								
							// Here parameters sit two levels down inside group elements; known
							// symbols become custom parameters as above and unknown ones give a
							// warning.
							foreach (var ag in xnode.ChildNodes)
							{
								foreach (XmlNode c in ((XmlNode)ag).ChildNodes)
								{
                                    string parkey = ProjectXmlHelper.ReadParamString(c, "key", "");
                                    string parval = ProjectXmlHelper.ReadParamString(c, "value", "");
									if (Parent.GlobalModel.Parameters.ParameterBySymbol.ContainsKey(parkey))
									{
                                        var par = (Parameter)Parent.GlobalModel.Parameters.ParameterBySymbol[parkey];
                                        CustomParameters[par] = par.Clone(this);
                                        CustomParameters[par].Value = parval;
                                        CustomParameters[par].Comment = ProjectXmlHelper.ReadParamString(c, "comment", par.Comment);
									}
									else
										_parent.Project.ErrorManager.AddError(BasicErrorTypes.Warning, 
                                                             LanguageSupport.Instance().Translate("@PROJECTISSUE_CUSTOMPARAMETER_SUMOSYMBOLMISSING", parkey, VisibleName),
                                                             LanguageSupport.Instance().Translate("@PROJECTISSUE_CUSTOMPARAMETER_SUMOSYMBOLMISSING_SUGGESTION"), 5);
								}
							}
							// Inheriting attributes are recomputed from the new count of custom
							// parameters.
							RefreshModelAttributes();
							break;
                        case "inputdata":
                            // Each input table is loaded in its own try, so a bad file is reported
                            // as an error without stopping the rest of the unit.
                            InputDataTable inpdata = new InputDataTable(Parent.Project);
                            try
                            {
                                inpdata.Name = xnode.Attributes["name"].Value;
                                inpdata.Owner = this;
                                inpdata.Interpolation =
                                    (InterpolationType)DConv.Hardbound(ProjectXmlHelper.ReadParamInt(xnode, "interpolation", 0), 0, 1);
                                inpdata.Cycle = ProjectXmlHelper.ReadParamBool(xnode, "cycle", false);
                                inpdata.CycleStartMs = ProjectXmlHelper.ReadParamLong(xnode, "cyclestartms", 0);
                                inpdata.CycleTimeMs = ProjectXmlHelper.ReadParamLong(xnode, "cycletimems", 0);
                                inpdata.Enabled = ProjectXmlHelper.ReadParamBool(xnode, "enabled", true);
                                try
                                {
                                    // Only the file name part of each stored path is kept and
                                    // joined to the project's data path; an ArgumentException here
                                    // is logged and the table continues with the names it has.
                                    inpdata.SaveFilename =
                                        System.IO.Path.Combine(_parent.Project.ProjectDataPath, Path.GetFileName(ProjectXmlHelper.ReadParamString(xnode, "data", "")));
                                    inpdata.Filename =
                                        System.IO.Path.Combine(_parent.Project.ProjectDataPath, Path.GetFileName(ProjectXmlHelper.ReadParamString(xnode, "filename", "")));
                                }
                                catch (ArgumentException argex)
                                {
                                    GSE.Logger.LogException(argex);
                                }

                                string str;
                                // The whole saved data file is read and parsed; a parse failure
                                // throws with the table's last error, which the catch below
                                // translates and reports.
                                using (StreamReader reader = new StreamReader(inpdata.SaveFilename))
                                    str = reader.ReadToEnd();

                                if (!inpdata.PastedData(str, true, this))
                                {
                                    throw new Exception(inpdata.LastError);
                                }
                                // A table with dates increments a simulation-wide count through
                                // Simulate.
                                if (inpdata.HasDate)
                                {
                                    Simulate.IncDynamicInputWithDate();
                                }
                                // Only tables that parsed successfully are added.
                                InputData.Add(inpdata);
                            }
                            catch (Exception ex)
                            {
                                _parent.Project.ErrorManager.AddError(BasicErrorTypes.Error,
                                                         LanguageSupport.Instance().Translate("@PROJECTISSUE_DYNAMICDATALOADFAILURE", _name, LanguageSupport.Instance().Translate(ex.Message)),
                                                         LanguageSupport.Instance().Translate("@PROJECTISSUE_DYNAMICDATALOADFAILURE_SUGGESTION"), 5);
                            }
                            break;
					}
				}
				// Array-valued parameters, both own and custom, get their element values built
				// after all child elements are read.
				foreach (Parameter par in Parameters.ParameterBySymbol.Values)
					if (par.Rule.IsArray())
						par.CreateArrayValues(true);
				foreach (KeyValuePair<Parameter, Parameter> cpar in CustomParameters)
					if (cpar.Value.Rule.IsArray())
						cpar.Value.CreateArrayValues(true);

				// A unit valid for the model always ends auto-chosen. Otherwise a saved true
				// survives only if the prototype the options choose has this unit's component
				// name, and is cleared with a warning if not; a saved false stays false.
				if (IsValidForModel) AutoChosenPU = true;
				if (AutoChosenPU)
				{
					// dummy only receives the out argument of ChoosePrototype.
					var dummy = new Dictionary<string, Attribute<string>>();
					string choice = ModelBased.ChoosePrototype(_parent, out dummy).Shared.CompName;
					if (Shared.CompName != choice && !IsValidForModel)
					{
						AutoChosenPU = false;
						_parent.Project.ErrorManager.AddError(BasicErrorTypes.Warning,
                                                 LanguageSupport.Instance().Translate("@PROJECTISSUES_PROCESSUNIT_OPTIONS_OTHERCHOICE", VisibleName), 
                                                 LanguageSupport.Instance().Translate("@PROJECTISSUES_PROCESSUNIT_OPTIONS_OTHERCHOICE_SUGGESTION"), 5);
					}
				}
				else
					AutoChosenPU = false;

				return integrity;
			}
			catch (Exception ex)
			{
				GSE.Logger.LogException(ex);
				return false;
			}
		}

		public void RefreshModelAttributes()
		{
			// Example: with no custom parameters every inheriting attribute becomes true; with one
			// or more they all become false.
			bool custom = (CustomParameters.Count == 0);
			foreach (var att in Attributes.PULevelAttributes.Values)
			{
				if (att.Rule_Inherit)
					att.Value = custom;
			}
		}

		public int CompareTo(object obj)
		{
			// Negated so that an ascending sort puts higher priority first; e.g. priorities 1 and
			// 5 sort as 5, then 1.
			return -Priority.CompareTo((obj as ProcUnit).Priority);
		}
	}
}
