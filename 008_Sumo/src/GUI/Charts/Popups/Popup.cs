using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using ProcessCodeReader;
using Sumo.Engine;
using Sumo.GUI.Basic.Drawingboards;
using Sumo.Logic.Plants;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using SumoGUITools;
using AlriBex.Support;

namespace Sumo.GUI.Charts.Popups
	{
	/// <summary>
	/// A class responsible for keeping
	/// information about what to draw
	/// and where to show this.
	/// </summary>
	class Popup
		{
		#region Constants

		/// <summary> The height of the close button.
		///            </summary>
		internal const float CloseButtonSize = 16f;

		/// <summary>
		/// Widest unit text measured in CalculateSizes; Paint reserves this much on the right of
		/// every row for the unit column.
		/// </summary>
		private int SpaceForUnits;    //!< The space needed to show the units

		#endregion

		/// <summary>
		/// Makes a new popup window with the specified engine
		/// as source and the specified filler as writer of the
		/// required data parts.
		/// </summary>
		/// <param name="engine">The engine to use as source of data.</param>
		/// <param name="filler">The filler to use as writer.</param>
		/// <param name="preferredtabname">The tab to select on opening.</param>
		public Popup(ProtoEngine engine, IPopupFiller filler, string preferredtabname)
			{
			// Fields are set before ClaimPopup because fillers read Font and overwrite TitleFont
			// and BackColor there.
			Attached = false;
			PopupFiller = filler;
			LastButtonBoundaries = new List<RectangleF>();
			ButtonSizes = new List<SizeF>();
			Tabs = new DisplayParameterTree();
			SelectedTab = 0;
			Font = GUIUtility.DefaultFont;
			TitleFont = new Font(Font.FontFamily, 13f);
			ForeColor = Color.Black;
			BackColor = filler.BackColor;
			ShadowColor = Color.FromArgb(128, 0, 0, 0);
			FullValues = new List<PopupEntry>();

			// do init first
			PopupFiller.ClaimPopup(this);
			// Runs after ClaimPopup, since the filler's UpdateFromEngine writes into this popup's
			// Tabs through the claimed reference.
			UpdateFromEngine();

			// select the preferred tab if it exists
			int i = 0;
			// Matching is on the formatted (display) name; if no tab matches, SelectedTab stays 0.
			foreach (DisplayTreeNode tab in Tabs.Root.Children)
				{
				if (tab.FormattedName == preferredtabname)
					{
					SelectedTab = i;
					return;
					}

				i++;
				}
			}

#region IPopupFiller interface property impl

		/// <summary>
		/// Gets/sets the y starting position of the contents for easier
		/// modification on resize.
		/// </summary>
		internal float ContentYStart
			{
			get;
			set;
			}

		/// <summary>
		/// Gets/sets the y starting position of the buttons for easier
		/// modification on resize.
		/// </summary>
		internal float ButtonYstart
			{
			get;
			set;
			}

		/// <summary>
		/// Gets/sets the height of a contents item.
		/// </summary>
		internal float ContentItemHeight
			{
			get;
			set;
			}


		/// <summary>
		/// Gets/sets the extra horizontal space left beside the tab buttons.
		/// </summary>
		internal float ExtraSpace
			{
			get;
			set;
			}

		/// <summary>Gets/sets whether the popup is attached to the pipe line. If true (default) than
		///           dragging the pipe will move the attachment point as well. If false the popup will stay
		///           in its original position.  </summary>
		///
		public bool Attached
			{
			get;
			set;
			}

		/// <summary>
		/// Gets/sets the X position of the upper left corner
		/// of the popup window being shown.
		/// </summary>
		public float X
			{
			get;
			set;
			}

		/// <summary>
		/// Gets/sets the Y position of the upper left corner
		/// of the popup window being shown.
		/// </summary>
		public float Y
			{
			get;
			set;
			}

		/// <summary>
		/// Gets the id of the tab being displayed.
		/// </summary>
		public int SelectedTab
			{
			get;
			set;
			}

		/// <summary>
		/// Gets the rectangle returned to the
		/// PlantView for checking whether the user
		/// is hovering over the popup.
		///
		/// Set in paint method.
		/// </summary>
		public RectangleF LastBoundaries
			{
			get;
			set;
			}

		/// <summary>
		/// Gets the rectangles of the last button items drawn.
		///
		/// Set in paint method.
		/// </summary>
		public List<RectangleF> LastButtonBoundaries
			{
			get;
			private set;
			}

		/// <summary>
		/// Gets the absolute boundaries of the close button.
		/// </summary>
		public RectangleF AbsCloseButtonBoundaries
			{
			get;
			private set;
			}

		/// <summary>
		/// Gets/sets the relative boundaries of the close button
		/// on paint.
		/// </summary>
		public RectangleF RelCloseButtonBoundaries
			{
			get;
			set;
			}

		/// <summary>
		/// Stores the previously calculated sizes of top level navigational items.
		/// </summary>
		public List<SizeF> ButtonSizes
			{
			get;
			private set;
			}

		/// <summary>
		/// Gets the list of displayed elements.
		/// </summary>
		public DisplayParameterTree Tabs
			{
			get;
			private set;
			}

		/// <summary>
		/// Gets/sets the size we need to show this
		/// popup completely.
		/// </summary>
		public SizeF Size
			{
			get;
			internal set;
			}

		/// <summary>
		/// Gets/sets the color we should use for background.
		/// We will not draw this, just this property is available.
		/// </summary>
		public Color BackColor
			{
			get;
			set;
			}

		/// <summary>
		/// Gets/sets the color we should use for foreground.
		/// We will not draw this, just this property is available.
		/// </summary>
		public Color ForeColor
			{
			get;
			set;
			}

		/// <summary>
		/// Gets/sets the color we should use for shadows.
		/// We will not draw this, just this property is available.
		/// </summary>
		public Color ShadowColor
			{
			get;
			set;
			}

		/// <summary>
		/// Gets/sets the font to use.
		/// </summary>
		public Font Font
			{
			get;
			set;
			}

		/// <summary>
		/// Gets/sets the bigger version of this font that
		/// is used in the title of the popup.
		/// </summary>
		public Font TitleFont
			{
			get;
			set;
			}

		/// <summary>
		/// Gets the full values of all variables shown
		/// on this particular popup.
		/// </summary>
		public List<PopupEntry> FullValues
			{
			get;
			private set;
			}

		/// <summary>
		/// Gets the count of cells we need to draw (in case of non-zero dimensions).
		/// </summary>
		public int CellCount
			{
			get;
			internal set;
			}

		/// <summary>
		/// Gets/sets the measured space we need for names to calculate
		/// the start of cells in case of array indexing.
		/// </summary>
		public float SpaceForNames
			{
			get;
			internal set;
			}

		#endregion

#region Cached bits for drawing pipes without loads of heap allocations

		/// <summary>
		/// Cached solidbrush to draw pipe with.
		/// </summary>
		static private SolidBrush _br = new SolidBrush(Color.Black);

		/// <summary>
		/// Cached pen to draw pipe with.
		/// </summary>
		static private Pen _pn = new Pen(Color.Black);

		/// <summary>
		/// Temporary rectangle array.
		/// </summary>
		static RectangleF[] _tmprec = new RectangleF[1];
#endregion

		#region Fields

		/// <summary>
		/// Gets the filltype that is used to fill this popup
		/// with runtime data.
		/// </summary>
		public IPopupFiller PopupFiller
			{
			get; private set;
			}

		#endregion

		/// <summary>
		/// The formatter to use.
		/// </summary>
		private IFormatter _formatter = new DecimalFormatter();

		/// <summary>
		/// Fits the name to the according width.
		/// </summary>
		private string Fit(Graphics gr, string full, string extra, float width, Font font)
			{
			string part = extra;

			// have a value at least
			if (string.IsNullOrEmpty(full))
				return "";

			// The check uses the Font property, not the font argument, so the passed font has no
			// effect on fitting.
			if (gr.MeasureString(full, Font).Width <= width)
				return full;

			// Grows the prefix one character at a time and returns the last one that still fit
			// with the suffix; if even one character plus the suffix is too wide, the suffix alone
			// comes back.
			for (int i = 1; i < full.Length; i++)
				{
				string testPart = full.Substring(0, i) + extra;

				if (gr.MeasureString(testPart, Font).Width > width)
					return part;

				part = testPart;
				}

			return full;
			}

		/// <summary>
		/// Paints the box with name - value pairs
		/// to the current context.
		/// </summary>
		/// <param name="gr">The graphics environment to use for drawing</param>
		/// <param name="x">The X position to start on.</param>
		/// <param name="y">The Y position to start on.</param>
		/// <param name="hovered">Whether this is hovered over.</param>
		/// <returns>True if we succeeded in drawing.</returns>
		public bool Paint(Graphics gr, float x, float y, bool hovered)
			{
			// tab correctness does not have emphases as well as size correctness
			// on drawing, just after loading.
			if (SelectedTab < 0 || SelectedTab >= Tabs.Root.Children.Count)
				SelectedTab = 0;

			// clear this. do this after the tab has been corrected
			// otherwise the main list will be emptied when there are no tabs.
			FullValues.Clear();

			X = x;
			Y = y;

			gr.TextRenderingHint = TextRenderingHint.AntiAlias;

			gr.SmoothingMode = SmoothingMode.None;
			_pn.Color = ForeColor;
			_br.Color = ShadowColor;

			// With one tab or none there is no tab strip, so the box stops at ButtonYstart;
			// otherwise it spans the full height including the tab strip.
			float boxheight = ((Tabs.Root.Children.Count <= 1) ? ButtonYstart : Size.Height);

			// draw the shadow in advance somewhat displaced to the background
			LastBoundaries = new RectangleF(x, y, Size.Width, ButtonYstart);
			// Only table popups get the drop shadow, offset 4 pixels right and down.
			if (PopupFiller.GetTypeId() == ExcelPoweredPopupFiller.TypeId)
				gr.FillRectangle(_br, x + 4, y + 4, Size.Width, boxheight);

			// draw the rectangle that represents the data area of the popup
			// only draw it for table popups or when hovered
			if (PopupFiller.GetTypeId() == ExcelPoweredPopupFiller.TypeId || hovered)
				{
				// draw the background as well
				_br.Color = BackColor;
				gr.FillRectangle(_br, x, y, Size.Width, boxheight);

				_tmprec[0] = LastBoundaries;
				gr.DrawRectangle(_pn, x, y, Size.Width, boxheight);
				}
			_br.Color = ForeColor;

			// write the title
			gr.SmoothingMode = SmoothingMode.AntiAlias;
			gr.DrawString(PopupFiller.GetPopupTitle(), TitleFont,
			              _br, x + 5, y + 5);

			// lists stuff
			int button = 0;
			// One StringFormat is reused for all rows; its Alignment is reset before each draw
			// because later steps switch it to Near for units.
			StringFormat frmt = new StringFormat();
			frmt.LineAlignment = StringAlignment.Center;
			if (Tabs.Root.Children.Count > 0)
				foreach (DisplayTreeNode lr in Tabs.Root.Children[SelectedTab].Children)
					{
					PopupEntry pe = new PopupEntry();

					// show the name
					gr.SmoothingMode = SmoothingMode.None;
					// Row slot: starts 5 pixels in, loses 10 pixels of padding plus the unit
					// column. Example: width 200, units 30 gives a 160 wide name area.
					RectangleF rec = new RectangleF(x + 5, y + (ContentItemHeight * button) + ContentYStart, Size.Width - 10 - SpaceForUnits,
					                                ContentItemHeight);
					frmt.Alignment = StringAlignment.Near;
					gr.SmoothingMode = SmoothingMode.AntiAlias;
					gr.DrawString(lr.FormattedName, Font, _br,
					              rec, frmt);
					pe.Name = lr.FormattedName;
					pe.Top = rec.Top;
					pe.Bottom = rec.Bottom;
					pe.SumoName = lr.FullName;
					pe.Decimals = lr.Decimals;

					SizeF measurement = gr.MeasureString(lr.FormattedName, Font);
					float fromleft = rec.Left + measurement.Width;

					// show the value
					frmt.Alignment = StringAlignment.Far;
					// The value cell starts right after the measured name and ends where the name
					// area ends, so values are right aligned against the unit column.
					rec = new RectangleF(fromleft, rec.Top, rec.Right - fromleft, rec.Height);

					// deal with special cases first.
					if (string.IsNullOrEmpty(lr.FullName))
						pe.Name = "";
					else if (lr.FullName == "#i")
						{
						// "#i" is a header row labelling cells #1 to #CellCount above array
						// columns.
						for (int i = 0; i < CellCount; i++)
							{
							rec = new RectangleF(x + SpaceForNames + Constants.Popup.SpaceForNumbers * i, rec.Top,
							                     Constants.Popup.SpaceForNumbers, rec.Height);
							gr.DrawString(string.Format("#{0}", (i + 1)), Font, _br, rec, frmt);
							}
						}
					else if (lr.FullName == "#b")
						{
						// "#b" is a header row whose first cell is the bulk column; following
						// cells are numbered from #1, so cell i has label #i.
						rec = new RectangleF(x + SpaceForNames, rec.Top, Constants.Popup.SpaceForNumbers, rec.Height);
						gr.DrawString(LanguageSupport.Instance().Translate("@TR_GUI_GENERAL_BULK"), Font, _br, rec, frmt);

						for (int i = 1; i < CellCount; i++)
							{
							rec = new RectangleF(x + SpaceForNames + Constants.Popup.SpaceForNumbers * i, rec.Top,
							                     Constants.Popup.SpaceForNumbers, rec.Height);
							gr.DrawString(string.Format("#{0}", i), Font, _br, rec, frmt);
							}
						}
					else
						{
						// ask engine if possible
						if (GSE.Engine.IsModelLoaded)
							{
							Variable variable = GSE.Engine.Core.GetVariable(lr.FullName);
							if (variable != null)
								{
								// The engine gives the value as text; REAL values are parsed,
								// converted from the in-code unit to the current display unit, and
								// formatted.
								string val = GSE.Engine.Core.CSumo_Var_Get(variable.FullName);
								if (variable.Type == CType_e.REAL)
									{
									double value;
									if ((SumoConverter.DoubleTryParse(val, out value)))
										{
										string unit = UnitConverter.MasterInstance.GetCurrentUnitForInCodeUnit(variable.InCodeUnit);
										value = UnitConverter.MasterInstance.FromInCode(value, unit, variable.InCodeUnit);

										_formatter.Decimals = lr.Decimals;
										string measured = _formatter.Format(value);

										// draw the value
										gr.DrawString(measured, Font, _br, rec, frmt);
										pe.FullValue = measured;
										frmt.Alignment = StringAlignment.Near;

										// draw the unit
										rec = new RectangleF(x + Size.Width - SpaceForUnits, y + (ContentItemHeight * button) + ContentYStart,
										                     SpaceForUnits, ContentItemHeight);
										gr.DrawString(unit, Font, _br, rec, frmt);
										pe.Unit = unit;
										}
									else
										{
										// Unparsable REAL text is shown raw with the in-code unit,
										// since no conversion could be applied.
										gr.DrawString(val, Font, _br, rec, frmt);
										pe.FullValue = val;
										pe.Unit = variable.InCodeUnit;
										frmt.Alignment = StringAlignment.Near;
										gr.DrawString(variable.InCodeUnit, Font, _br, new RectangleF(x + Size.Width - SpaceForUnits, y + (ContentItemHeight * button) + ContentYStart,
										                     SpaceForUnits, ContentItemHeight), frmt);
										}
									}
								else if (variable.Type == CType_e.REALARRAY)
									{
									// parse the array into items
									string[] values = val.Split(';');

									// join them later
									StringBuilder sb = new StringBuilder();

									// formatter
									string unit = UnitConverter.MasterInstance.GetCurrentUnitForInCodeUnit(variable.InCodeUnit);
									_formatter.Decimals = lr.Decimals;

									// go through all of them
									for (int i = 0; i < values.Length; i++)
										{
										string measured;
										double value;
										if ((SumoConverter.DoubleTryParse(values[i], out value)))
											{
											value = UnitConverter.MasterInstance.FromInCode(value, unit, variable.InCodeUnit);
											measured = _formatter.Format(value);
											}
										else
											{
											// Unparsable elements show as "NaN" so column
											// positions stay aligned with the header.
											measured = "NaN";
											}

										sb.Append(measured);
										if (i < values.Length - 1)
											{
											sb.Append("; ");
											}

										rec = new RectangleF(x + SpaceForNames + Constants.Popup.SpaceForNumbers * i, rec.Top,
										                     Constants.Popup.SpaceForNumbers, rec.Height);
										gr.DrawString(measured, Font, _br, rec, frmt);
										}

									// assemble the full value
									string fullValue = sb.ToString();

									// draw it
									pe.FullValue = fullValue;
									pe.Unit = unit;
									frmt.Alignment = StringAlignment.Near;
									gr.DrawString(unit, Font, _br, new RectangleF(x + Size.Width - SpaceForUnits, y + (ContentItemHeight * button) + ContentYStart,
										                     SpaceForUnits, ContentItemHeight), frmt);
									}
								else
									{
									pe.FullValue = val;
									pe.Unit = variable.InCodeUnit;
									gr.DrawString(val, Font, _br, rec, frmt);
									frmt.Alignment = StringAlignment.Near;
									gr.DrawString(variable.InCodeUnit, Font, _br, new RectangleF(x + Size.Width - SpaceForUnits, y + (ContentItemHeight * button) + ContentYStart,
										                     SpaceForUnits, ContentItemHeight), frmt);
									}
								}
							else
								{
								// Variable name not found in the model.
								pe.FullValue = "N/A";
								pe.Unit = "N/A";
								gr.DrawString("N/A", Font, _br, rec, frmt);
								}
							}
						}

					// finished. (skip empty rows)
					if (!string.IsNullOrEmpty(pe.Name))
						FullValues.Add(pe);
					// The row counter also advances for empty rows, so blank rows still take
					// vertical space.
					button++;
					}

			// close button
			AbsCloseButtonBoundaries = new RectangleF(x + RelCloseButtonBoundaries.X, y + RelCloseButtonBoundaries.Y, RelCloseButtonBoundaries.Width, RelCloseButtonBoundaries.Height);
			if (PopupFiller.GetTypeId() == ExcelPoweredPopupFiller.TypeId || hovered)
				gr.DrawImage(ImageCache.ClosePopup, AbsCloseButtonBoundaries);

			// draw buttons on top
			button = 0;
			float bx = x;
			LastButtonBoundaries.Clear();
			// The tab strip is only drawn when there are at least two tabs, matching the box
			// height rule above.
			if (Tabs.Root.Children.Count > 1)
				{
				foreach (DisplayTreeNode tab in Tabs.Root.Children)
					{
					// Each tab is its measured width plus 10 pixels of padding, laid left to right
					// from the popup's left edge.
					RectangleF bnd = new RectangleF(bx, y + ButtonYstart, ButtonSizes[button].Width + 10, Size.Height - ButtonYstart);
					gr.SmoothingMode = SmoothingMode.None;

					// just duplicate it twice. should not be needed again but who am I to care about micro-optimizations.
					if (button == SelectedTab)
						{
						frmt.Alignment = StringAlignment.Center;
						gr.SmoothingMode = SmoothingMode.AntiAlias;
						gr.DrawString(tab.FormattedName, Font, _br, bnd, frmt);
						}
					else
						{
						frmt.Alignment = StringAlignment.Center;
						gr.SmoothingMode = SmoothingMode.AntiAlias;
						gr.DrawString(tab.FormattedName, Font, _br, bnd, frmt);

						// Unselected tabs get a divider on the side facing the selected tab,
						// leaving the selected tab open on both sides.
						if (button < SelectedTab)
							{
							gr.DrawLine(_pn, bnd.Right, bnd.Top, bnd.Right, bnd.Bottom);
							}
						else
							{
							gr.DrawLine(_pn, bnd.Left, bnd.Top, bnd.Left, bnd.Bottom);
							}
						}

					LastButtonBoundaries.Add(bnd);

					// proceed with next button's section
					button++;
					bx += bnd.Width;
					}

				// draw perimeter lines in advance as these are different.
				gr.SmoothingMode = SmoothingMode.None;
				// The top edge is drawn over the tab strip except above the selected tab, which
				// gives it an open tab look; a shadow line is drawn 2 pixels inside.
				if (SelectedTab != 0)
					{
					_pn.Color = ForeColor;
					gr.DrawLine(_pn, LastButtonBoundaries[SelectedTab].Left, LastButtonBoundaries[SelectedTab].Top, x, LastButtonBoundaries[SelectedTab].Top);
					_pn.Color = ShadowColor;
					gr.DrawLine(_pn, LastButtonBoundaries[SelectedTab].Left - 2, LastButtonBoundaries[SelectedTab].Top + 2, LastButtonBoundaries[SelectedTab].Left - 2, LastButtonBoundaries[SelectedTab].Bottom);
					gr.DrawLine(_pn, LastButtonBoundaries[SelectedTab].Left - 2, LastButtonBoundaries[SelectedTab].Top + 2, x, LastButtonBoundaries[SelectedTab].Top + 2);
					}

				if (SelectedTab < (Tabs.Root.Children.Count - 1))
					{
					_pn.Color = ForeColor;
					gr.DrawLine(_pn, LastButtonBoundaries[SelectedTab].Right, LastButtonBoundaries[SelectedTab].Top, LastBoundaries.Right, LastButtonBoundaries[SelectedTab].Top);
					_pn.Color = ShadowColor;
					gr.DrawLine(_pn, LastButtonBoundaries[SelectedTab].Right + 2, LastButtonBoundaries[SelectedTab].Top + 2, LastButtonBoundaries[SelectedTab].Right + 2, LastButtonBoundaries[SelectedTab].Bottom);
					gr.DrawLine(_pn, LastButtonBoundaries[SelectedTab].Right + 2, LastButtonBoundaries[SelectedTab].Top + 2, LastBoundaries.Right, LastButtonBoundaries[SelectedTab].Top + 2);
					}

				_pn.Color = ForeColor;

				// Left and right outer edges are drawn over the full height; the earlier rectangle
				// only covered the content area.
				gr.DrawLine(_pn, LastBoundaries.Left, LastBoundaries.Top, LastBoundaries.Left, LastBoundaries.Bottom);
				gr.DrawLine(_pn, LastBoundaries.Right, LastBoundaries.Top, LastBoundaries.Right, LastBoundaries.Bottom);
				}

			return true;
			}

		/// <summary>
		/// Adds an empty info table when there are no tables available.
		/// </summary>
		private void AddSorry()
			{
			DisplayTreeNode info = new DisplayTreeNode();
			info.FormattedName = "Info";
			info.Parent = Tabs.Root;
			// Gives the popup one "Info" tab with one empty row so Paint and size calculation
			// always have a tab to index.
			Tabs.Root.Children.Add(info);

			DisplayTreeNode pie = new DisplayTreeNode();
			pie.FormattedName = "";
			pie.FullName = string.Empty;
			pie.Parent = info;
			info.Children.Add(pie);
			}

		/// <summary>
		/// Updates the actual measurements from the engine.
		/// </summary>
		public void UpdateFromEngine()
			{
			// The filler rebuilds Tabs; the empty fallback and size calculation must follow it.
			PopupFiller.UpdateFromEngine();

			// invent something if we did not find anything
			if (Tabs.Root.Children.Count == 0)
				{
				AddSorry();
				}

			this.CalculateSizes();
			}

		/// <summary>
		/// Updates the cached values with an explicit recalculation.
		/// </summary>
		public void CalculateSizes()
			{
			// calc the size we need
			float height = 0, width = 0, maxheight = 0;
			SizeF measure = new SizeF();
			ButtonSizes.Clear();

			// Starts at 1 so one numbers column is always reserved, even when no row is an array.
			int dim = 1;
			SpaceForUnits = 0;

			foreach (DisplayTreeNode tab in Tabs.Root.Children)
				{
				foreach (DisplayTreeNode row in tab.Children)
					{
					// dimensioning check
					Match match = Constants.ParameterTables.ArrayRegex.Match(row.Rule.OriginalText);
					if (match != null && match.Success)
						{
						string dimension = match.Groups[1].Value;

						// ask the filler. the filler asks the category.
						int curdim = this.PopupFiller.GetDimension(dimension);
						if (dim < curdim)
							dim = curdim;
						}

					measure = TextRenderer.MeasureText(row.FormattedName, Font);
					if (measure.Height > maxheight)
						maxheight = measure.Height;
					if (measure.Width > width)
						width = measure.Width;

					Variable variable = GSE.Engine.Core.GetVariable(row.FullName);
					if (variable != null)
						{
						Size unitWidth = TextRenderer.MeasureText(UnitConverter.MasterInstance.GetCurrentUnitForInCodeUnit(variable.InCodeUnit), Font);
						if (unitWidth.Width > SpaceForUnits)
							SpaceForUnits = unitWidth.Width;
						}
					}

				// Height uses the tallest row height seen so far times the row count of the
				// longest tab.
				if (maxheight * tab.Children.Count > height)
					height = maxheight * tab.Children.Count;
				}

			// we have the maximum now.
			ContentItemHeight = maxheight;
			float numwidth = Constants.Popup.SpaceForNumbers;
			CellCount = dim;
			SpaceForNames = width;
			// Example: names 100, 3 cells of SpaceForNumbers 40, units 30 gives 100+120+5+30 =
			// 255.
			width += (dim * numwidth) + 5 + SpaceForUnits;     // padding

			// do the title
			measure = TextRenderer.MeasureText(PopupFiller.GetPopupTitle(), TitleFont);
			// maxheight is reused here as the title width plus room for the close button.
			maxheight = measure.Width + CloseButtonSize;
			if (maxheight > width)
				width = maxheight;
			// ContentYStart is the title height plus 10 pixels of gap.
			height += measure.Height;
			ContentYStart = measure.Height + 10;

			// do the tabs as they are per tab
			maxheight = 0;
			foreach (DisplayTreeNode button in Tabs.Root.Children)
				{
				measure = TextRenderer.MeasureText(button.FormattedName, Font);
				ButtonSizes.Add(measure);
				maxheight += measure.Width + 10;
				}

			// last string's height is surely the highest that we need, otherwise we will go out of border
			height += measure.Height;

			// get some empty space at the top and the bottom (complying with the top spacing)
			height += 25;

			// Tabs sit just above the bottom: total height less one tab height less a 10 pixel
			// margin.
			ButtonYstart = height - measure.Height - 10;

			// is shorter than width? go with width
			width += 10;
			// If the tabs are wider than the content, the popup widens to fit them; otherwise the
			// tabs are stretched to fill the width.
			if (maxheight > width)
				{
				// completing the buttons to be of the same length as the full width
				width = maxheight;
				ExtraSpace = 0;
				}
			else
				{
				ExtraSpace = width - maxheight;

				// add extra width to buttons
				for (int i = 0; i < ButtonSizes.Count; i++)
					{
					// Each padded tab width scales by width/maxheight, then the 10 padding is
					// taken off again. Example: tabs 50 and 30 (+10 each, sum 100) in width 200
					// become 110 and 70.
					ButtonSizes[i] = new SizeF((ButtonSizes[i].Width + 10) / maxheight * width - 10, ButtonSizes[i].Height);
					}
				}

			// minimal size as well
			Size = new SizeF(width, height);

			// do extra computations if needed
			PopupFiller.CalculateSizeExtra();
			}
		}
	}
