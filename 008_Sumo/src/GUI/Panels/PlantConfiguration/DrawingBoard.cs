/*
 * Hosts the plant configuration tab: a four-pane layout with a toolbox of process-unit thumbnails,
 * the drawing board, a tab control for process-unit options, and a rich-text notes editor. Units
 * are placed by dragging from the toolbox. Drag enter opens an undo group and adds a unit to the
 * working table, drag over moves it with the pointer, drop closes the group, and drag leave undoes
 * it. Plant-view selection changes decide which option tabs show, and option clicks become grouped
 * undoable commands over all selected units. Init and ConnectBDBToPanel must run before the panel
 * is entered, because most handlers read _table and pn.
 */
using Sumo.GUI.Basic;
using Sumo.GUI.Basic.CategoryViewers;
using Sumo.GUI.Basic.Drawingboards;
using Sumo.GUI.Basic.InputFields;
using Sumo.GUI.Basic.Panels;
using Sumo.GUI.Basic.ToolTips;
using Sumo.GUI.Panels.PlantConfiguration.Commands;
using Sumo.Logic.Plants;
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.EventArguments;
using Sumo.Support.Logging;
using Sumo.Support.Undomanager;
using SumoGUITools;
using SumoGUITools.Support;
using AlriBex.Support;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;

namespace Sumo.GUI.Panels.PlantConfiguration
{
	internal class DrawingBoard : SumoTabPanel
	{
		public DrawingBoard()
		{
			this.InitializeComponent();
			// Hands the four panes to the splitter control, which then lays them out from its
			// split fractions.
			this.fp.SetControls(this.pn_left, this.pn_right, this.tc_puoptions, this.pn_table);
			this.fp.SplitterMoved.RegisterPermanent(new EventHandler<EventArgs>(this.fp_SplitterMoved));
			this.tc_puoptions.TabSelected.RegisterPermanent(new EventHandler<int>(this.tc_puoptions_TabSelected));
			this.pn_puselect.AttributeClicked.RegisterPermanent(new EventHandler<DoubleStringEventArgs>(this.pn_puselect_AttributeClicked));
			// The toolbox scrollbar is kept visible, and each small step scrolls 20 units.
			this.pn_left.VerticalScrollBar.Show();
			this.lb_elementlist.BringToFront();
			this.cv_toolbox.BringToFront();
			this.pn_left.VerticalScrollBar.ValueChanged.RegisterPermanent(new EventHandler<EventArgs>(this.VerticalScrollBar_Scroll));
			this.pn_left.VerticalScrollBar.AttachedToControl = this.cv_toolbox;
			this.pn_left.VerticalScrollBar.SmallChange = 20f;
			this.cv_toolbox.ObjectClick.RegisterPermanent(new EventHandler<ObjectSelectedEventArgs>(this.UnitSelected));
			// When the toolbox content height changes, the same handler as a pane resize
			// recomputes the scroll range.
			this.cv_toolbox.EstimatedHeightChanged.RegisterPermanent(new EventHandler<EventArgs>(this.pn_left_Resize));
			// At this point _elementinfoshown is still null, so only the INI setting decides
			// whether the manual tab appears.
			this.ApplyManualOptions();
			HoverFocusHelper.RegisterControl(this.cv_toolbox, null);
			HoverFocusHelper.RegisterControl(this.pn_puselect, null);
			HoverFocusHelper.RegisterBreaker(this.rtb_notes);
			// When the notes box loses focus, its RTF is copied to the separate note form so both
			// stay in step.
			this.rtb_notes.LostFocus += new EventHandler(this.rtb_notes_LostFocus);
		}

		public bool NotesChanged { get; set; }

		/// <summary>
		/// Shows both the auto page (pn_locals) and the manual page (pn_puselect) when the setting
		/// is on or the shown unit was not auto-chosen; otherwise it shows only the auto page.
		/// Pages are rebuilt only when the page count must change, so repeated calls leave the
		/// current tabs alone.
		/// </summary>
		internal void ApplyManualOptions()
		{
			bool showManualOptions = GSE.Settings.INI.GetBoolean("Configure_ShowManualOptions", false);
			if (showManualOptions || this._elementinfoshown != null && !this._elementinfoshown.AutoChosenPU)
			{
				if (this.tc_puoptions.TabPages.Count != 2)
				{
					this.tc_puoptions.TabPages.Clear();
					this.tc_puoptions.TabPages.Add(this.pn_locals);
					this.tc_puoptions.TabPages.Add(this.pn_puselect);
				}
			}
			else
			{
				if (this.tc_puoptions.TabPages.Count != 1)
				{
					this.tc_puoptions.TabPages.Clear();
					this.tc_puoptions.TabPages.Add(this.pn_locals);
				}
			}
		}

		/// <summary>
		/// The scroll range is the estimated content height minus the visible height, clamped at 0.
		/// Example: EstimatedHeight 500 and Height 210 give 290, so a scrollbar value of 350 is
		/// pulled back to 290 and the toolbox offset follows. Content of 150 gives a range of 0.
		/// </summary>
		private void pn_left_Resize(object sender, EventArgs e)
		{
			try
			{
				GSE.Logger.LogDebug("GUI_OPERATION", "RESIZE: plant configuration pn_left");
				float scrollRange = this.cv_toolbox.EstimatedHeight - (float)this.cv_toolbox.Height;
				if (scrollRange < 0f)
				{
					scrollRange = 0f;
				}
				if (scrollRange < this.pn_left.VerticalScrollBar.Value)
				{
					this.pn_left.VerticalScrollBar.Value = scrollRange;
					this.cv_toolbox.ScrollUp = scrollRange;
				}
				this.pn_left.VerticalScrollBar.PreferredMaximum = scrollRange;
				this.pn_left.VerticalScrollBar.ViewArea = (float)this.cv_toolbox.Height;
				this.pn_left.VerticalScrollBar.Refresh();
			}
			catch (Exception ex)
			{
				GSE.Logger.LogError("GUI_OPERATION", "Resize Error");
				GSE.Logger.LogException(ex);
				// Any resize exception is logged first and then reported to the user instead of
				// being rethrown.
				SumoMessageBox.Show("Resize error occured. Please send the log to help@vendor.example (logs are found at View->Directories->Logs)");
			}
		}

		/// <summary>
		/// Any tooltip is hidden before the toolbox offset changes. The int cast drops fractional
		/// scroll values.
		/// </summary>
		private void VerticalScrollBar_Scroll(object sender, EventArgs e)
		{
			ToolTipWindow.HideToolTip();
			this.cv_toolbox.ScrollUp = (int)this.pn_left.VerticalScrollBar.Value;
			this.cv_toolbox.Refresh();
		}

		/// <summary>
		/// Each time the panel becomes visible, the scroll range is recomputed and the splitter
		/// positions are restored from the project.
		/// </summary>
		private void DrawingBoard_VisibleChanged(object sender, EventArgs e)
		{
			if (this.Visible && this._table != null)
			{
				this.pn_left_Resize(this, null);
				this.fp.VerticalSplit = (float)this._table.Project.VerticalSplitterPercentagle;
				this.fp.HorizontalSplit = (float)this._table.Project.HorizontalSplitterPercentagle;
			}
		}

		/// <summary>
		/// Draws text centred in a 50x50 bitmap by offsetting from 25 by half the measured size.
		/// Example: text measuring 30x12 is drawn at (10, 19).
		/// </summary>
		private Bitmap BitmapStr(string text)
		{
			Bitmap bitmap = new Bitmap(50, 50);
			Size size = TextRenderer.MeasureText(text, GUIUtility.CaptionFont);
			Graphics graphics = Graphics.FromImage(bitmap);
			graphics.DrawString(text, GUIUtility.CaptionFont, new SolidBrush(Color.Black), (float)(25 - size.Width / 2), (float)(25 - size.Height / 2));
			return bitmap;
		}

		private void rtb_notes_LostFocus(object sender, EventArgs e)
		{
			GSE.NoteForm.SetText(this.rtb_notes.Rtf, true);
		}

		/// <summary>
		/// Only the first non-null board is ever stored, so later calls with a different board
		/// reuse the stored one. Setup runs only while the board is not yet a child of pn_right,
		/// which keeps the drag handlers from being attached twice. A null argument does nothing.
		/// </summary>
		public void ConnectBDBToPanel(BasicDrawingBoard drawingBoard)
		{
			if (drawingBoard != null)
			{
				if (this.pn == null)
				{
					this.pn = drawingBoard;
				}
				if (!this.pn_right.Contains(this.pn))
				{
					this.pn.AllowBasicUnitSelect = true;
					this.pn.WarnEmptyPorts = true;
					this.pn.AllowMoveElements = true;
					this.pn.AllowPopupPanels = false;
					this.pn.AllowRectangleUnitSelect = true;
					this.pn.EnablePlantModifiers(true);
					this.pn.TabIndex = 4;
					this.pn.SetScrollBars(this.pn_right.HorizontalScrollBar, this.pn_right.VerticalScrollBar);
					this.pn_right.Controls.Add(this.pn);
					this.pn.BringToFront();
					this.pn.Focus();
					this.pn_ActivateDragDrop();
				}
			}
		}

		/// <summary>
		/// Removes the drag handlers that pn_ActivateDragDrop added. The pn field is kept, so a
		/// later ConnectBDBToPanel reattaches the same board.
		/// </summary>
		public void DisconnectBDBFromPanel()
		{
			if (this.pn != null && this.pn_right.Contains(this.pn))
			{
				this.pn.DragEnter -= new DragEventHandler(this.pn_DragEnter);
				this.pn.DragDrop -= new DragEventHandler(this.pn_DragDrop);
				this.pn.DragOver -= new DragEventHandler(this.pn_DragOver);
				this.pn.DragLeave -= new EventHandler(this.pn_DragLeave);
				this.pn_right.Controls.Remove(this.pn);
			}
		}

		private void pn_ActivateDragDrop()
		{
			if (this.pn != null)
			{
				this.pn.AllowDrop = true;
				this.pn.DragEnter += new DragEventHandler(this.pn_DragEnter);
				this.pn.DragDrop += new DragEventHandler(this.pn_DragDrop);
				this.pn.DragOver += new DragEventHandler(this.pn_DragOver);
				this.pn.DragLeave += new EventHandler(this.pn_DragLeave);
			}
		}

		/// <summary>
		/// Converts screen coordinates to board client coordinates and then to table coordinates.
		/// It keeps the dragged unit selected so MsCreate_UnitMove moves that unit.
		/// </summary>
		private void pn_DragOver(object sender, DragEventArgs e)
		{
			if (this._unitDraggedOntoTheBoard != null)
			{
				Point p = this.pn.PointToClient(new Point(e.X, e.Y));
				PointF pointF = this.pn.PlantView.TableCoords(p.X, p.Y);
				this.pn.PlantView.Selected = this._unitDraggedOntoTheBoard;
				this.pn.MsCreate_UnitMove(pointF);
				this.pn.Refresh();
			}
		}

		/// <summary>
		/// Leaving the board reverts the placement: the add is cancelled, the undo group is closed
		/// and undone, and the redo entry is dropped so the add cannot be redone. The cursor that
		/// DragEnter hid is shown again.
		/// </summary>
		private void pn_DragLeave(object sender, EventArgs e)
		{
			if (this._unitDraggedOntoTheBoard != null)
			{
				this._table.CancelAddingUnit(this._unitDraggedOntoTheBoard);
				UndoManager.Instance.FinishGroupCommandExecution();
				UndoManager.Instance.Undo(null);
				UndoManager.Instance.DropRedoCommand(null);
			}
			Cursor.Show();
			this.pn.MsCreate_UnitDropped();
			this._unitDraggedOntoTheBoard = null;
		}

		/// <summary>
		/// The unit's data must be loaded before dragging starts. DoDragDrop runs the whole drag,
		/// and DragEnter reads the payload back as ObjectSelectedEventArgs.
		/// </summary>
		private void UnitSelected(object sender, ObjectSelectedEventArgs e)
		{
			if (!this._table.UnitPalette.EnsureLoad((ProcUnit)e.Object))
			{
				SumoMessageBox.Show(this._lang.Translate("@ERROR_DRAWINGBOARD_IO_CANNOTLOADUNIT", new string[0]), this._lang.Translate("@ERROR_GUI_TITLE", new string[0]), MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
			else
			{
				if (this.pn != null)
				{
					this.pn.DoDragDrop(this.cv_toolbox.Selected, DragDropEffects.Move);
				}
			}
		}

		/// <summary>
		/// Acts only on the first entry of a drag. The undo group opens before CreateUnit so the
		/// add becomes part of it.
		/// </summary>
		private void pn_DragEnter(object sender, DragEventArgs e)
		{
			if (this._unitDraggedOntoTheBoard == null)
			{
				ObjectSelectedEventArgs objectSelectedEventArgs = (ObjectSelectedEventArgs)e.Data.GetData(typeof(ObjectSelectedEventArgs));
				if (objectSelectedEventArgs != null)
				{
					UndoManager.Instance.BeginGroupCommandExecution(new GroupCommand());
					// The prototype is stored first because CreateUnit reads this field to add the
					// unit. The field is then replaced by the created unit, or by null if adding
					// failed.
					this._unitDraggedOntoTheBoard = (ProcUnit)objectSelectedEventArgs.Object;
					e.Effect = DragDropEffects.Move;
					Cursor.Hide();
					this._unitDraggedOntoTheBoard = this.CreateUnit(new Point(e.X, e.Y));
					this.pn.Focus();
				}
			}
		}

		private void pn_DragDrop(object sender, DragEventArgs e)
		{
			if (this._unitDraggedOntoTheBoard != null)
			{
				// If closing the undo group reports failure, the selection is cleared. The cursor
				// and create mode are reset in every case.
				if (!UndoManager.Instance.FinishGroupCommandExecution())
				{
					this.pn.PlantView.Selected = null;
				}
				this._unitDraggedOntoTheBoard = null;
				this.pn.Focus();
			}
			this.pn.MsCreate_UnitDropped();
			Cursor.Show();
		}

		/// <summary>
		/// Adds a copy of the dragged prototype and centres it on the drop point. Example: a table
		/// point of (100, 80) and a 40x30 unit give Left 80 and Top 65. Selection is set before the
		/// null check, so a failed add leaves nothing selected. Returns null when no board is
		/// connected.
		/// </summary>
		private ProcUnit CreateUnit(Point p)
		{
			ProcUnit result;
			if (this.pn != null)
			{
				Point point = this.pn.PointToClient(p);
				PointF pointF = this.pn.PlantView.TableCoords(point.X, point.Y);
				ProcUnit procUnit = this._table.AddUnit(this._unitDraggedOntoTheBoard, true);
				this.pn.PlantView.Selected = procUnit;
				this.pn.PlantView.ClearUnitSelection();
				this.pn.PlantView.AddUnitToSelection(procUnit);
				if (procUnit == null)
				{
					result = null;
				}
				else
				{
					procUnit.Left = pointF.X - procUnit.Width / 2f;
					procUnit.Top = pointF.Y - procUnit.Height / 2f;
					this.pn.Refresh();
					// Refreshes the option tabs for the new unit.
					this.table_SelectionChanged(this, EventArgs.Empty);
					result = procUnit;
				}
			}
			else
			{
				result = null;
			}
			return result;
		}

		/// <summary>
		/// Registers the translated captions and restores the splitters when a project exists.
		/// Saved category states are reset, and "10 Bioreactors" is marked open by default.
		/// </summary>
		public void Init(Logic.Plants.WorkingTable table)
		{
			this._table = table;
			this._lang.AddControl(this.lb_elementlist, LanguageSupport.ControlText, "@TR_DRAWINGBOARD_LABEL_ELEMENTLIST");
			this._lang.AddControl(this.lb_notes, LanguageSupport.ControlText, "@TR_DRAWINGBOARD_LABEL_NOTES");
			this._lang.AddControl(this.pn_locals, LanguageSupport.ControlText, "@TR_DRAWINGBOARD_BUTTON_AUTO");
			this._lang.AddControl(this.pn_puselect, LanguageSupport.ControlText, "@TR_DRAWINGBOARD_BUTTON_MANUAL");
			if (this._table.Project != null)
			{
				this.fp.HorizontalSplit = (float)this._table.Project.HorizontalSplitterPercentagle;
				this.fp.VerticalSplit = (float)this._table.Project.VerticalSplitterPercentagle;
			}
			this._categoryClosed.Clear();
			this._categoryClosed["10 Bioreactors"] = false;
		}

		/// <summary>
		/// Saves the open or closed state of the existing categories, then rebuilds the toolbox
		/// from palette prototypes whose type matches any argument. A type repeated in args adds
		/// its units again.
		/// </summary>
		public void FillCategoryViewer(params ProcUnitType[] args)
		{
			foreach (KeyValuePair<string, Category> keyValuePair in this.cv_toolbox.Categories)
			{
				this._categoryClosed[keyValuePair.Key] = keyValuePair.Value.Closed;
			}
			this.cv_toolbox.Clear();
			int thumbnailScale = 1;
			foreach (ProcUnitType wantedType in args)
			{
				foreach (MultiProcessUnit multiProcessUnit in UnitPalette.Instance().MultiPUs.Values)
				{
					ProcUnit defaultPrototype = multiProcessUnit.DefaultPrototype;
					if (defaultPrototype != null && defaultPrototype.Shared.MultiPU.ProcUnitType == wantedType)
					{
						// At a thumbnailScale of 1, a 40x30 prototype gives a 40x30
						// bitmap.
						Bitmap bitmap = new Bitmap((int)defaultPrototype.Width * thumbnailScale, (int)defaultPrototype.Height * thumbnailScale);
						Graphics graphics = Graphics.FromImage(bitmap);
						// The prototype's image list is cut to its last entry while the thumbnail
						// is painted, then restored in full, so only that image shows in the
						// toolbox.
						List<PUImageEntry> list = defaultPrototype.Shared.Images.ToList<PUImageEntry>();
						defaultPrototype.Shared.Images.Clear();
						if (list.Count > 0)
						{
							defaultPrototype.Shared.Images.Add(list[list.Count - 1]);
						}
						ProcUnit.PUPaintOptions option = ProcUnit.PUPaintOptions.Envless;
						// A proxy marked "_FAILED_" is painted with the error option.
						if (defaultPrototype.Shared.ProxyForFile == "_FAILED_")
						{
							option |= ProcUnit.PUPaintOptions.Errorous;
						}
						defaultPrototype.PaintRec(graphics, bitmap.Width / 2, bitmap.Height / 2, bitmap.Width, bitmap.Height, thumbnailScale, option);
						graphics.Dispose();
						defaultPrototype.Shared.Images.Clear();
						defaultPrototype.Shared.Images.AddRange(list);
						this.cv_toolbox.AddObject(defaultPrototype, bitmap, defaultPrototype.Shared.MultiPU.CompName, defaultPrototype.Shared.Category);
					}
				}
			}
			this.cv_toolbox.Sort();
			// After sorting, categories seen before get their saved state back. New categories
			// keep their default state.
			foreach (KeyValuePair<string, Category> keyValuePair2 in this.cv_toolbox.Categories)
			{
				if (this._categoryClosed.ContainsKey(keyValuePair2.Key))
				{
					keyValuePair2.Value.Closed = this._categoryClosed[keyValuePair2.Key];
				}
			}
		}

		/// <summary>
		/// The options scroll position resets only when a different unit is selected. Pipe units
		/// are treated as nothing selected unless the global Energy attribute is on.
		/// </summary>
		internal void table_SelectionChanged(object sender, EventArgs e)
		{
			if (this._elementinfoshown != this.pn.PlantView.Selected)
			{
				this.pn_puselect.VerticalScrollBar.Value = 0f;
			}
			this._elementinfoshown = this.pn.PlantView.Selected;
			if (this._elementinfoshown != null && !this._table.GetGlobalAttributeValue("Energy") && UnitPalette.Instance().IsPipeUnit(this._elementinfoshown))
			{
				this._elementinfoshown = null;
			}
			if (this._elementinfoshown != null)
			{
				// The manual tab is chosen when the unit was not auto-chosen, or when its model
				// has no GUI groups; in that case the auto tab is also disabled.
				bool manualTab = !this.pn.PlantView.Selected.AutoChosenPU;
				bool autoTabDisabled = false;
				if (this.pn.PlantView.Selected != null && this.pn.PlantView.Selected.Shared.MultiPU.ModelBased.GUIGroups.Count == 0)
				{
					autoTabDisabled = true;
					manualTab = true;
				}
				// The tab set is updated first so the selected index matches the pages that exist
				// for this unit.
				this.ApplyManualOptions();
				this.tc_puoptions.SelectTab(manualTab ? 1 : 0, true);
				this.pn_locals.Enabled = !autoTabDisabled;
			}
			else
			{
				this.pn_puselect.Clear();
				this.pn_locals.Enabled = true;
				this.ApplyManualOptions();
			}
			this.tc_puoptions.RefreshButtons();
			this.pn.Focus();
		}

		/// <summary>
		/// Subscribes to plant-view selection changes and syncs the options at once. A board must
		/// already be connected.
		/// </summary>
		protected override void OnTabPanelEntered()
		{
			DrawingBoard._debug_test = this.pn.PlantView;
			this.pn.PlantView.SelectionChanged.RegisterPermanent(new EventHandler<EventArgs>(this.table_SelectionChanged));
			this.table_SelectionChanged(this, EventArgs.Empty);
		}

		/// <summary>
		/// Unsubscribes so the panel stops reacting to selection changes while it is not the active
		/// tab.
		/// </summary>
		protected override void OnTabPanelLeft()
		{
			this.pn.PlantView.SelectionChanged.Unregister(new EventHandler<EventArgs>(this.table_SelectionChanged));
		}

		public void ClearControl()
		{
		}

		public void ObjectXML(IStringBuilder sbuilder, string tab)
		{
		}

		/// <summary>
		/// Calls GSE.PlantWide.FromXML with the given node once for each child named srtdefinition.
		/// </summary>
		public void FromXML(XmlNode node)
		{
			foreach (XmlNode xmlNode in node.ChildNodes)
			{
				if (xmlNode.Name == "srtdefinition")
				{
					GSE.PlantWide.FromXML(node);
				}
			}
		}

		/// <summary>
		/// RTF is saved through the RichTextBox, marshalled onto the UI thread when called from
		/// another thread. Plain text is written with a StreamWriter. On any failure, the text is
		/// copied to the clipboard so it is not lost, and an error box is shown.
		/// </summary>
		public void SaveNote(BasicProject project, string filename, bool rtf)
		{
			try
			{
				string path = Path.Combine(project.ProjectDataPath, filename);
				if (rtf)
				{
					if (base.InvokeRequired)
					{
						base.Invoke(new MethodInvoker(delegate
						{
							this.rtb_notes.SaveFile(path);
						}));
					}
					else
					{
						this.rtb_notes.SaveFile(path);
					}
				}
				else
				{
					using (StreamWriter streamWriter = new StreamWriter(path))
					{
						streamWriter.Write(this.rtb_notes.Text);
					}
				}
			}
			catch (Exception ex)
			{
				GSE.Logger.LogException(ex);
				ClipboardWrapper.SetText(this.rtb_notes.Text);
				SumoMessageBox.Show(LanguageSupport.Instance().Translate("@ERROR_NOTES_UNABLETOSAVENOTES", new string[0]), LanguageSupport.Instance().Translate("@ERROR_GUI_TITLE", new string[0]), MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
		}

		/// <summary>
		/// Returns true only when the file exists and was read. The text is assigned on the main
		/// form's thread. A missing file returns false without any warning. An exception is logged
		/// and recorded as a project warning.
		/// </summary>
		public bool LoadNote(BasicProject project, string filename, bool rtf)
		{
			try
			{
				string path = Path.Combine(project.ProjectDataPath, filename);
				if (SumoFileHandler.Exists(path))
				{
					using (StreamReader streamReader = new StreamReader(path))
					{
						string txt = streamReader.ReadToEnd();
						GSE.MainForm.Invoke(new MethodInvoker(delegate
						{
							if (rtf)
							{
								this.rtb_notes.Rtf = txt;
							}
							else
							{
								this.rtb_notes.Text = txt;
							}
						}));
					}
					return true;
				}
			}
			catch (Exception e)
			{
				GSE.Logger.LogException(e);
				project.ErrorManager.AddError(BasicErrorTypes.Warning, LanguageSupport.Instance().Translate("@PROJECTISSUE_UNABLETOLOADNOTES", new string[0]), LanguageSupport.Instance().Translate("@PROJECTISSUE_UNABLETOLOADNOTES_SUGGESTION", new string[0]), 0);
			}
			return false;
		}

		/// <summary>
		/// Stores the split fractions in the project so Init and VisibleChanged can restore them.
		/// </summary>
		private void fp_SplitterMoved(object sender, EventArgs e)
		{
			this._table.Project.VerticalSplitterPercentagle = this.fp.VerticalSplit;
			this._table.Project.HorizontalSplitterPercentagle = this.fp.HorizontalSplit;
		}

		/// <summary>
		/// Scales the base sizes by the DPI factor. Example: a scale of 1.5 gives CategorySpace 30,
		/// ItemSize 36, GridSize 42, ButtonHeight 24 and formatter height 30.
		/// </summary>
		public void DPIChanged(object sender, DPIChangedEventArgs e)
		{
			this.cv_toolbox.CategorySpace = 20f * Constants.DPI.DPIScale;
			this.cv_toolbox.ItemSize = 24f * Constants.DPI.DPIScale;
			this.cv_toolbox.GridSize = 28f * Constants.DPI.DPIScale;
			this.tc_puoptions.ButtonHeight = (int)(16f * Constants.DPI.DPIScale);
			this.rtb_formatter.Height = (int)(20f * Constants.DPI.DPIScale);
		}

		/// <summary>
		/// Msg2 names a palette unit. Each selected unit in the same multi-PU family with a
		/// different component gets a swap command. All swaps run in one undo group, so a single
		/// undo reverts them.
		/// </summary>
		private void AttributeClicked_Manual(DoubleStringEventArgs e)
		{
			ProcUnit procUnit = UnitPalette.Instance().Units[e.Msg2];
			List<ICommand> list = new List<ICommand>();
			foreach (ProcUnit procUnit2 in this.pn.PlantView.SelectedUnits)
			{
				if (procUnit2.Shared.MultiPU == procUnit.Shared.MultiPU && procUnit2.Shared.CompName != procUnit.Shared.CompName)
				{
					list.Add(new ChangeProcessUnitCommand(this._table.Project, procUnit2, procUnit, false));
				}
			}
			if (list.Count > 0)
			{
				UndoManager.Instance.BeginGroupCommandExecution(new GroupCommand());
				foreach (ChangeProcessUnitCommand cmd in list)
				{
					UndoManager.Instance.Execute(cmd);
				}
				UndoManager.Instance.FinishGroupCommandExecution();
			}
		}

		/// <summary>
		/// The new value is the inverse of the primary selection's value, applied to every selected
		/// unit that has the attribute and differs. Example: if the primary unit's value is true,
		/// all matching units are set to false.
		/// </summary>
		private void AttributeClicked_Attribute(DoubleStringEventArgs e)
		{
			List<ICommand> list = new List<ICommand>();
			bool newValue = !this.pn.PlantView.Selected.Attributes.PULevelAttributes[e.Msg2].Value;
			foreach (ProcUnit procUnit in this.pn.PlantView.SelectedUnits)
			{
				if (procUnit.Attributes.PULevelAttributes.ContainsKey(e.Msg2) && procUnit.Attributes.PULevelAttributes[e.Msg2].Value != newValue)
				{
					list.Add(new ChangeAttribute(procUnit, e.Msg2, newValue));
				}
			}
			if (list.Count > 0)
			{
				UndoManager.Instance.BeginGroupCommandExecution(new GroupCommand());
				foreach (ICommand cmd in list)
				{
					UndoManager.Instance.Execute(cmd);
				}
				UndoManager.Instance.FinishGroupCommandExecution();
			}
		}

		/// <summary>
		/// Msg1 names the GUI group and Msg2 the symbol. Only selected units with the primary
		/// unit's component name and a different current symbol are changed.
		/// </summary>
		private void AttributeClicked_GUIGroup(DoubleStringEventArgs e)
		{
			List<ICommand> list = new List<ICommand>();
			foreach (ProcUnit procUnit in this.pn.PlantView.SelectedUnits)
			{
				if (procUnit.Shared.CompName == this.pn.PlantView.Selected.Shared.CompName && procUnit.ModelBased.GUIGroups[e.Msg1].Selected.Symbol != e.Msg2)
				{
					list.Add(new ChangePUOption(this._table.Project, procUnit, e));
				}
			}
			if (list.Count > 0)
			{
				UndoManager.Instance.BeginGroupCommandExecution(new GroupCommand());
				foreach (ICommand cmd in list)
				{
					UndoManager.Instance.Execute(cmd);
				}
				UndoManager.Instance.FinishGroupCommandExecution();
			}
		}

		/// <summary>
		/// Msg1 carries a "__/" prefix that is stripped, so "__/Size" becomes "Size". If there is
		/// no primary selection but units are selected, the first of them becomes primary.
		/// </summary>
		private void AttributeClicked_AttributeGroup(DoubleStringEventArgs e)
		{
			string agname = e.Msg1.Substring(3);
			List<ICommand> list = new List<ICommand>();
			if (this.pn.PlantView.Selected == null && this.pn.PlantView.SelectedUnits.Any<ProcUnit>())
			{
				this.pn.PlantView.Selected = this.pn.PlantView.SelectedUnits.First<ProcUnit>();
			}
			foreach (ProcUnit procUnit in this.pn.PlantView.SelectedUnits)
			{
				if (procUnit.Shared.CompName == this.pn.PlantView.Selected.Shared.CompName && procUnit.Attributes.AttributeGroups[agname].Selected.Symbol != e.Msg2)
				{
					list.Add(new ChangeAttributeGroupSelection(procUnit, agname, e.Msg2, this._elementinfoshown.AutoChosenPU));
				}
			}
			if (list.Count > 0)
			{
				UndoManager.Instance.BeginGroupCommandExecution(new GroupCommand());
				foreach (ICommand cmd in list)
				{
					UndoManager.Instance.Execute(cmd);
				}
				UndoManager.Instance.FinishGroupCommandExecution();
			}
		}

		/// <summary>
		/// Routes by Msg1: "__Manual", "__Attributes", the "__/" prefix, and anything else as a GUI
		/// group. The options are then refreshed to show the new state.
		/// </summary>
		private void pn_puselect_AttributeClicked(object sender, DoubleStringEventArgs e)
		{
			if (e.Msg1 == "__Manual")
			{
				this.AttributeClicked_Manual(e);
			}
			else
			{
				if (e.Msg1 == "__Attributes")
				{
					this.AttributeClicked_Attribute(e);
				}
				else
				{
					if (e.Msg1.StartsWith("__/"))
					{
						this.AttributeClicked_AttributeGroup(e);
					}
					else
					{
						this.AttributeClicked_GUIGroup(e);
					}
				}
			}
			this.table_SelectionChanged(this, EventArgs.Empty);
			this.pn.PleaseRefresh();
		}

		/// <summary>
		/// Selecting the auto tab for a unit that was not auto-chosen picks a prototype
		/// automatically and runs an undoable swap to it. In both branches, the scroll position is
		/// saved and restored around SelectPU so rebuilding the list does not jump. The third
		/// SelectPU argument is false for the auto tab and true for the manual tab.
		/// </summary>
		private void tc_puoptions_TabSelected(object sender, int e)
		{
			if (this._elementinfoshown != null)
			{
				if (this.tc_puoptions.SelectedIndex == 0)
				{
					if (this.pn.PlantView.Selected != null)
					{
						this._elementinfoshown = this.pn.PlantView.Selected;
						bool autoChosenPU = this.pn.PlantView.Selected.AutoChosenPU;
						if (!autoChosenPU)
						{
							Dictionary<string, Attribute<string>> chosenAttributes;
							ProcUnit prototype = this._elementinfoshown.ModelBased.ChoosePrototype(this._table, out chosenAttributes);
							UndoManager.Instance.Execute(new ChangeProcessUnitCommand(this._table.Project, this._elementinfoshown, prototype, true));
						}
					}
					float value = this.pn_puselect.VerticalScrollBar.Value;
					this.pn_puselect.SelectPU(this.pn.PlantView.Selected, this.pn.PlantView.SelectedUnits, false);
					// Puts the options panel back under the auto page before the scroll value is
					// restored.
					this.pn_locals.Controls.Add(this.pn_puselect);
					this.pn_puselect.VerticalScrollBar.Value = value;
				}
				else
				{
					float value2 = this.pn_puselect.VerticalScrollBar.Value;
					this.pn_puselect.SelectPU(this.pn.PlantView.Selected, this.pn.PlantView.SelectedUnits, true);
					this.pn_puselect.VerticalScrollBar.Value = value2;
				}
				this.pn.PleaseRefresh();
			}
		}

		private void rtb_notes_TextChanged(object sender, EventArgs e)
		{
			// The flag is only set here; this class never resets it.
			this.NotesChanged = true;
		}

		public string GetNoteRtf()
		{
			return this.rtb_notes.Rtf;
		}

		public void SetNoteRtf(string rtf)
		{
			this.rtb_notes.Rtf = rtf;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer-style layout code that builds the four panes and their children and wires the
		/// TextChanged, Resize and VisibleChanged handlers.
		/// </summary>
		private void InitializeComponent()
		{
			this.fp = new FourPanelControl();
			this.tc_puoptions = new DyPanelTC();
			this.pn_table = new DyPanel();
			this.rtb_notes = new RichTextBox();
			this.lb_notes = new Label();
			this.rtb_formatter = new RTBFormatter();
			this.pn_left = new DyPanel();
			this.cv_toolbox = new CategoryViewer();
			this.lb_elementlist = new Label();
			this.pn_locals = new DyPanel();
			this.pn_puselect = new PUSelectPanel();
			this.pn_right = new DyPanel();
			this.fp.SuspendLayout();
			this.pn_table.SuspendLayout();
			this.pn_left.SuspendLayout();
			this.pn_locals.SuspendLayout();
			this.SuspendLayout();
			this.fp.BackColor = Color.White;
			this.fp.Controls.Add(this.pn_table);
			this.fp.Controls.Add(this.tc_puoptions);
			this.fp.Controls.Add(this.pn_left);
			this.fp.Controls.Add(this.pn_right);
			this.fp.Dock = DockStyle.Fill;
			this.fp.HorizontalSplit = 0.5f;
			this.fp.Location = new Point(0, 0);
			this.fp.Margin = new Padding(4);
			this.fp.MinSize = 50;
			this.fp.Name = "fp";
			this.fp.Size = new Size(933, 492);
			this.fp.TabIndex = 2;
			this.fp.VerticalSplit = 0.5f;
			this.tc_puoptions.AllowReorder = false;
			this.tc_puoptions.BackColor = Color.White;
			this.tc_puoptions.ButtonHeight = 20;
			this.tc_puoptions.ButtonLineRightMargin = 0;
			this.tc_puoptions.FirstButtonX = 0;
			this.tc_puoptions.Location = new Point(10, 251);
			this.tc_puoptions.Name = "tc_puoptions";
			this.tc_puoptions.Padding = new Padding(0, 20, 0, 0);
			this.tc_puoptions.Size = new Size(451, 231);
			this.tc_puoptions.TabButtonStyle = TabButtonStyle.Stretch;
			this.tc_puoptions.TabIndex = 3;
			this.tc_puoptions.TitleMargin = 2f;
			this.pn_table.AutoVertical = false;
			this.pn_table.BackColor = Color.White;
			this.pn_table.Controls.Add(this.rtb_notes);
			this.pn_table.Controls.Add(this.lb_notes);
			this.pn_table.Controls.Add(this.rtb_formatter);
			this.pn_table.ITCPage_Color = Color.White;
			this.pn_table.Location = new Point(471, 251);
			this.pn_table.Margin = new Padding(4);
			this.pn_table.Name = "pn_table";
			this.pn_table.ShowScrollbars = false;
			this.pn_table.Size = new Size(452, 231);
			this.pn_table.TabIndex = 0;
			this.rtb_notes.Dock = DockStyle.Fill;
			this.rtb_notes.Location = new Point(0, 51);
			this.rtb_notes.Name = "rtb_notes";
			this.rtb_notes.Size = new Size(452, 180);
			this.rtb_notes.TabIndex = 2;
			this.rtb_notes.Text = "";
			this.rtb_notes.TextChanged += new EventHandler(this.rtb_notes_TextChanged);
			this.lb_notes.AutoSize = true;
			this.lb_notes.BackColor = Color.White;
			this.lb_notes.Dock = DockStyle.Top;
			this.lb_notes.Font = new Font("Calibri", 9.75f, FontStyle.Regular, GraphicsUnit.Point, 238);
			this.lb_notes.ForeColor = Color.Navy;
			this.lb_notes.Location = new Point(0, 30);
			this.lb_notes.Margin = new Padding(4, 0, 4, 0);
			this.lb_notes.Name = "lb_notes";
			this.lb_notes.Size = new Size(49, 21);
			this.lb_notes.TabIndex = 4;
			this.lb_notes.Text = "notes";
			this.rtb_formatter.BackColor = Color.White;
			this.rtb_formatter.Dock = DockStyle.Top;
			this.rtb_formatter.Location = new Point(0, 0);
			this.rtb_formatter.Name = "rtb_formatter";
			this.rtb_formatter.RichTextBox = this.rtb_notes;
			this.rtb_formatter.Size = new Size(452, 30);
			this.rtb_formatter.TabIndex = 1;
			this.rtb_formatter.Visible = false;
			this.pn_left.AutoVertical = false;
			this.pn_left.BackColor = Color.White;
			this.pn_left.Controls.Add(this.cv_toolbox);
			this.pn_left.Controls.Add(this.lb_elementlist);
			this.pn_left.Controls.Add(this.pn_locals);
			this.pn_left.ITCPage_Color = Color.White;
			this.pn_left.Location = new Point(10, 10);
			this.pn_left.Margin = new Padding(4);
			this.pn_left.Name = "pn_left";
			this.pn_left.ShowScrollbars = false;
			this.pn_left.Size = new Size(451, 231);
			this.pn_left.TabIndex = 0;
			this.pn_left.Resize += new EventHandler(this.pn_left_Resize);
			this.cv_toolbox.CategorySpace = 24f;
			this.cv_toolbox.Dock = DockStyle.Fill;
			this.cv_toolbox.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold);
			this.cv_toolbox.GridSize = 40f;
			this.cv_toolbox.ItemSize = 36f;
			this.cv_toolbox.LanguageComponent = "DRAWINGBOARD";
			this.cv_toolbox.Location = new Point(0, 21);
			this.cv_toolbox.Margin = new Padding(5);
			this.cv_toolbox.Name = "cv_toolbox";
			this.cv_toolbox.ScrollUp = 0f;
			this.cv_toolbox.Selected = null;
			this.cv_toolbox.Size = new Size(451, 210);
			this.cv_toolbox.TabIndex = 2;
			this.lb_elementlist.AutoSize = true;
			this.lb_elementlist.BackColor = Color.White;
			this.lb_elementlist.Dock = DockStyle.Top;
			this.lb_elementlist.Font = new Font("Calibri", 9.75f, FontStyle.Regular, GraphicsUnit.Point, 238);
			this.lb_elementlist.ForeColor = Color.Navy;
			this.lb_elementlist.Location = new Point(0, 0);
			this.lb_elementlist.Margin = new Padding(4, 0, 4, 0);
			this.lb_elementlist.Name = "lb_elementlist";
			this.lb_elementlist.Size = new Size(92, 21);
			this.lb_elementlist.TabIndex = 3;
			this.lb_elementlist.Text = "element list";
			this.pn_locals.AutoVertical = false;
			this.pn_locals.BackColor = Color.White;
			this.pn_locals.Controls.Add(this.pn_puselect);
			this.pn_locals.ITCPage_Color = Color.White;
			this.pn_locals.Location = new Point(10, 251);
			this.pn_locals.Margin = new Padding(4);
			this.pn_locals.Name = "pn_locals";
			this.pn_locals.ShowScrollbars = false;
			this.pn_locals.Size = new Size(451, 231);
			this.pn_locals.TabIndex = 0;
			this.pn_puselect.AutoHorizontal = true;
			this.pn_puselect.AutoHorizontalVal = 0;
			this.pn_puselect.AutoVertical = true;
			this.pn_puselect.AutoVerticalVal = 0;
			this.pn_puselect.BackColor = Color.White;
			this.pn_puselect.Dock = DockStyle.Fill;
			this.pn_puselect.ITCPage_Color = Color.White;
			this.pn_puselect.Location = new Point(0, 0);
			this.pn_puselect.Manual = false;
			this.pn_puselect.Name = "pn_puselect";
			this.pn_puselect.ShowScrollbars = true;
			this.pn_puselect.Size = new Size(451, 231);
			this.pn_puselect.TabIndex = 2;
			this.pn_right.AutoVertical = false;
			this.pn_right.BackColor = Color.White;
			this.pn_right.ITCPage_Color = Color.White;
			this.pn_right.Location = new Point(471, 10);
			this.pn_right.Margin = new Padding(4);
			this.pn_right.Name = "pn_right";
			this.pn_right.ShowScrollbars = true;
			this.pn_right.Size = new Size(452, 231);
			this.pn_right.TabIndex = 0;
			base.AutoScaleDimensions = new SizeF(8f, 16f);
			base.AutoScaleMode = AutoScaleMode.Font;
			base.BackColor = Color.FromArgb(0, 0, 0, 0);
			base.Controls.Add(this.fp);
			base.Margin = new Padding(4);
			base.Name = "DrawingBoard";
			base.Size = new Size(933, 492);
			base.VisibleChanged += new EventHandler(this.DrawingBoard_VisibleChanged);
			this.fp.ResumeLayout(false);
			this.pn_table.ResumeLayout(false);
			this.pn_table.PerformLayout();
			this.pn_left.ResumeLayout(false);
			this.pn_left.PerformLayout();
			this.pn_locals.ResumeLayout(false);
			base.ResumeLayout(false);
		}

		/// <summary>
		/// The drawing board hosted in pn_right. It is set once by ConnectBDBToPanel.
		/// </summary>
		private BasicDrawingBoard pn;

		private Logic.Plants.WorkingTable _table;

		/// <summary>
		/// The unit whose options are shown. It is null when nothing is selected or when a pipe
		/// unit is hidden.
		/// </summary>
		private ProcUnit _elementinfoshown;

		public static PlantView _debug_test;

		/// <summary>
		/// Non-null only while a toolbox unit is being dragged over the board. It gates every drag
		/// handler.
		/// </summary>
		private ProcUnit _unitDraggedOntoTheBoard;

		private IContainer components;

		private DyPanel pn_table;

		private DyPanel pn_left;

		internal CategoryViewer cv_toolbox;

		private Label lb_elementlist;

		private DyPanel pn_right;

		private DyPanel pn_locals;

		private FourPanelControl fp;

		private PUSelectPanel pn_puselect;

		private DyPanelTC tc_puoptions;

		private RichTextBox rtb_notes;

		private RTBFormatter rtb_formatter;

		private Label lb_notes;

		private readonly LanguageSupport _lang = LanguageSupport.Instance();

		/// <summary>
		/// Maps category name to its closed state so it survives toolbox rebuilds.
		/// </summary>
		private readonly Dictionary<string, bool> _categoryClosed = new Dictionary<string, bool>();
	}
}
