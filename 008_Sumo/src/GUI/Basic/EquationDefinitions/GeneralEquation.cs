/*
 * Shows an equation tree of IEqElement objects as one horizontal line, optionally after a title,
 * and lets the user drop objects onto it, mark elements or delete them from a right-click menu.
 * Every edit goes through UndoManager commands, and Instance_Executed reacts to executed, undone
 * and redone commands. Each paint rebuilds the drop rectangles that the drag handlers test
 * against. For each VariableChoices entry there is a GUIChoiceEntry holding a label, a primary
 * combo, a secondary combo and a custom textbox. InitChoices must build these before Reinit or
 * PlaceVariableChoices use them, because the entries are paired with VariableChoices by position.
 * The control also writes and reads its state as XML and adds its expression to the plant-wide
 * code.
 */
using AlriBex.Support;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.Linq;
using System.Windows.Forms;
using Sumo.GUI.Basic.EquationDefinitions.Commands;
using Sumo.GUI.Basic.EquationDefinitions.Generalized;
using Sumo.GUI.Basic.Panels;
using Sumo.GUI.Basic.ToolTips;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.EventArguments;
using Sumo.Support.Undomanager;
using Sumo.Translation;
using ProcessCodeReader;
using SumoGUITools;
using Sumo.GUI.Basic.ScrollBars;
using Sumo.Logic.Plants;
using System.Text;
using System.Xml;
using Constants = Sumo.Support.DataManipulation.Constants;
using Timer = System.Threading.Timer;
using Sumo.Engine;

namespace Sumo.GUI.Basic.EquationDefinitions
{
    internal partial class GeneralEquation : UserControl, IEqMarkOwner
    {
        /// <summary>
        /// The element under the cursor at the last right-click on a leaf; mi_mark_Click and
        /// mi_delete_Click act on it, and it keeps that value after the menu closes.
        /// </summary>
        private IEqElement _menuElement;

        /// <summary>
        /// The font used to display the title of the equation. This is in case
        /// the title is shown.
        /// </summary>
        private Font _titleFont;

        /// <summary>
        /// The project whose plant supplies unit-deletion events, the energy center drawing and the
        /// global "Energy" attribute; it is also handed to every mark and choice command.
        /// </summary>
        private BasicProject _project;

        /// <summary>
        /// Root of the displayed tree; painting, hit testing, drop-area registration, code
        /// generation and XML all go through it.
        /// </summary>
        private IEqElement _rootElement;

        private GeneralEquationTab _page;

        /// <summary>
        /// True while Reinit or PlaceVariableChoices drive the combo handlers from code; in that
        /// state the handlers run selection commands directly instead of passing them to the
        /// UndoManager.
        /// </summary>
        private bool _underInit;

        /// <summary>
        /// Set by OnSuccessfulModelLoad.
        /// </summary>
        public Engine.ProtoEngine Engine { get; set; }

        /// <summary>
        /// One entry per VariableChoices, in the same order, appended by InitChoices; Reinit reads
        /// them by index.
        /// </summary>
        private List<GUIChoiceEntry> GUIChoiceEntries { get; set; }

        /// <summary>
        /// Caches one menu item per mark prototype so the context menu reuses items and attaches
        /// each Click handler once.
        /// </summary>
        private Dictionary<IEqMark, ToolStripMenuItem> MarkMenu { get; set; }

        /// <summary>
        /// Written in order as "variablechoices" children; FromXml gives the nth such child to the
        /// nth list item, so the order must be the same when saving and loading.
        /// </summary>
        public List<VariableChoices> VariableChoices { get; private set; }

        /// <summary>
        /// Maps each mark prototype to the marks it holds; the list's MaxCount limits how many
        /// elements carry that mark, enforced in mi_mark_Click.
        /// </summary>
        public Dictionary<IEqMark, MaxedList<IEqMark>> Marks { get; private set; }

        /// <summary>
        /// Its rows are saved as "eqparam" values in row order and restored by position; saved
        /// values beyond the current row count are ignored.
        /// </summary>
        public ParameterTable Parameters { get; private set; }

        /// <summary>
        /// Callbacks run with the PlantwideInfo before this equation's own code is added, and only
        /// when the root element reports it is working.
        /// </summary>
        public List<Action<PlantwideInfo>> ExtraEquations { get; private set; }

        /// <summary>
        /// The sentinel "!!SystemDefault!!" set in the constructor makes CreatePlantWideCode take
        /// the unit from the root element instead.
        /// </summary>
        public string ForcedUnit { get; set; }

        /// <summary>
        /// Key into SchemeStore used by every method in the Status region.
        /// </summary>
        public string Scheme { get; set; }

        /// <summary>
        /// When not empty, PlaceVariableChoices adds a wrapping label with this text below the
        /// choice controls.
        /// </summary>
        public string LabelHelp { get; set; }

        /// <summary>
        /// Get the project.
        /// </summary>
        public BasicProject Project => _project;

        /// <summary>
        /// Whether or not to show title.
        /// </summary>
        public bool ShowTitle { get; set; }

        /// <summary>
        /// When true, Instance_Executed still forwards CommandDone but skips refreshing the
        /// choices.
        /// </summary>
        public bool Deleted { get; set; }

        public bool ExportsParameters { get; set; } = true;

        /// <summary>
        /// Translation key; CreatePlantWideCode translates it into the "$name" property.
        /// </summary>
        public string EquationTableName = "@TR_OUTPUTSETUP_DISPLAYTREE_PLANTWIDE";

        /// <summary>
        /// Get the corresponding tab for this window.
        /// </summary>
        public GeneralEquationTab Page => _page;

        /// <summary>
        /// Raised for UndoManager commands whose context is this control, and raised with null
        /// arguments at the end of FromXml.
        /// </summary>
        public Event<UndoableCommandEventArgs> CommandDone = new Event<UndoableCommandEventArgs>(false);

        /// <summary>
        /// Raised by OnSuccessfulModelLoad after Engine has been set.
        /// </summary>
        public Event<EventArgs> ModelSuccessfullyLoaded = new Event<EventArgs>(false);

        /// <summary>
        /// Raised by InvalidateChoices.
        /// </summary>
        public Event<EventArgs> ChoicesInvalidated = new Event<EventArgs>(false);

        /// <summary>
        /// The font used to display the title of the equation. This is in case
        /// the title is shown.
        /// </summary>
        public Font TitleFont
        {
            get
            {
                return _titleFont;
            }
            set
            {
                _titleFont = value;
            }
        }

        /// <summary>
        /// Used as the code symbol, the "sumoname" XML attribute, the display-tree symbol and full
        /// name, and as the title when unit labels are hidden.
        /// </summary>
        public string SumoName { get; set; }

        /// <summary>
        /// The root element of the equation. This is basically the whole
        /// </summary>
        public IEqElement RootElement
        {
            get
            {
                return _rootElement;
            }
            set
            {
                _rootElement = value;
            }
        }

        /// <summary>
        /// Horizontal margin scaled by DPI; the constructor sets it to 20 times the DPI ratio.
        /// </summary>
        public float InnerMargin { get; set; }

        /// <summary>
        /// X position where the tree starts drawing; each paint recomputes it from the margin and
        /// the title width, so 100 only applies before the first paint.
        /// </summary>
        private float _startx = 100;

        /// <summary>
        /// Gives the tab title, which the Busy text of the mark menu lists for each control
        /// claiming a mark.
        /// </summary>
        public string GetBlameName()
        {
            return _page.Title;
        }

        /// <summary>
        /// Drop rectangles that elements register through RegisterDropArea while painting; cleared
        /// and rebuilt on every paint so the drag handlers use the latest layout.
        /// </summary>
        private List<KeyValuePair<Rectangle, IEqElement>> _registeredAreas = new List<KeyValuePair<Rectangle, IEqElement>>();

        /// <summary>
        /// Subscribes to the scroll bar, the plant's unit deletion and the three UndoManager
        /// events. Dispose removes only the three undo subscriptions; the plant subscription is
        /// removed by UnregisterEvents.
        /// </summary>
        public GeneralEquation(BasicProject project, GeneralEquationTab page)
        {
            _page = page;

            InitializeComponent();

            hscroll.ValueChanged.RegisterProject(hscroll_ValueChanged);

            DoubleBuffered = true;

            TitleFont = new Font(GUIUtility.DefaultFont.FontFamily, 24);

            AllowDrop = true;

            _project = project;

            HoverFocusHelper.RegisterControl(this, null);

            // Links the scroll bar to this control at runtime; the designer code leaves it null.
            hscroll.AttachedToControl = this;

            InnerMargin = SumoSettings.GUISettings.DPIHandler.DPIRatio * 20;

            VariableChoices = new List<VariableChoices>();

            ExtraEquations = new List<Action<PlantwideInfo>>();

            GUIChoiceEntries = new List<GUIChoiceEntry>();

            Marks = new Dictionary<IEqMark, MaxedList<IEqMark>>();

            MarkMenu = new Dictionary<IEqMark, ToolStripMenuItem>();

            LanguageSupport.Instance().AddControl(mi_delete, LanguageSupport.MenuItemText, "@TR_PLANTWIDE_GENERALEQUATION_DELETEELEMENT");

            // Sentinel meaning "use the root element's measurement unit"; see CreatePlantWideCode.
            ForcedUnit = "!!SystemDefault!!";

            Parameters = new ParameterTable(null);

            _project.Plant.UnitBeingDeleted.RegisterProject(Plant_UnitBeingDeleted);

            // Executed, undone and redone commands all go to the same handler, so the view and
            // choices refresh after any of them.
            UndoManager.Instance.Undone.RegisterProject(Instance_Executed);
            UndoManager.Instance.Redone.RegisterProject(Instance_Executed);
            UndoManager.Instance.Executed.RegisterProject(Instance_Executed);

            ShowTitle = true;
        }

        /// <summary>
        /// Counterpart to the constructor's subscriptions; it removes the plant handler as well as
        /// the three undo handlers.
        /// </summary>
        public void UnregisterEvents()
        {
            _project.Plant.UnitBeingDeleted.Unregister(Plant_UnitBeingDeleted);

            UndoManager.Instance.Undone.Unregister(Instance_Executed);
            UndoManager.Instance.Redone.Unregister(Instance_Executed);
            UndoManager.Instance.Executed.Unregister(Instance_Executed);
        }

        /// <summary>
        /// Asks the tree for commands that remove everything depending on the unit being deleted,
        /// then runs each one through the UndoManager one at a time, without the group command that
        /// mi_delete_Click uses.
        /// </summary>
        private void Plant_UnitBeingDeleted(object sender, ProcUnitDeletionArgs e)
        {
            List<ICommand> commands = new List<ICommand>();
            _rootElement.RemoveDependents(e.Unit, commands);

            foreach (ICommand command in commands)
                UndoManager.Instance.Execute(command);
        }

        /// <summary>
        /// Forwards commands in this control's context to CommandDone, then, for commands that
        /// change the plant, rebuilds every choice list from the model and repaints the containing
        /// control.
        /// </summary>
        private void Instance_Executed(object sender, UndoableCommandEventArgs e)
        {
            if (e.Command.InContext(this))
                CommandDone.Invoke(this, e);

            if (Deleted)
                return;

            if (e.Command.InContext(Constants.UndoManager.PlantModifyingCommand))
            {
                foreach (VariableChoices choice in VariableChoices)
                {
                    // Saves the current selection as XML before UpdateToModel rebuilds the choices
                    // from the plant, then reads it back so the earlier selection is applied again
                    // to the new choice lists; swapping these steps would lose the selection.
                    StringBuilderWrap sb = new StringBuilderWrap();
                    choice.ObjectXml(sb, "");
                    choice.UpdateToModel();
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(sb.ToString());
                    // The first child node of the parsed document is the element ObjectXml just
                    // wrote.
                    choice.FromXml(doc.ChildNodes[0]);
                }

                // Pushes the rebuilt choice lists into the combo boxes.
                Reinit();
            }

            Parent?.Parent?.Refresh();
        }

        /// <summary>
        /// Draws the optional energy icon, the unit count, the title and the tree around the
        /// vertical middle of the control, then rebuilds the drop areas and the scroll range from
        /// the layout just drawn.
        /// </summary>
        private void GeneralEquation_Paint(object sender, PaintEventArgs e)
        {
            if (_rootElement == null)
                return;
            if (GSE.ClosingProject == true)
            {
                return;
            }
            float midle = (Height / 2f);

            e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            e.Graphics.TextRenderingHint = TextRenderingHint.AntiAlias;

            if (_rootElement.RequiresEnergy())
            {
                float scale = Constants.DPI.DPIScale;
                ProcUnit.PUPaintOptions puoption = ProcUnit.PUPaintOptions.Envless;
                // The icon is flagged as erroneous when the plant's global "Energy" attribute is
                // off.
                if (!_project.Plant.GetGlobalAttributeValue("Energy"))
                {
                    puoption |= ProcUnit.PUPaintOptions.Errorous;
                }
                // Icon width is 20 times the image's width/height ratio in integer arithmetic,
                // scaled by DPI; a 40x20 image gives 20*40/20 = 40, so it is 40*scale wide,
                // 20*scale tall and drawn at y = 20*scale + 10.
                _project.Plant.EnergyCenter.PaintRec(e.Graphics, (20 * _project.Plant.EnergyCenter.Image.Size.Width / _project.Plant.EnergyCenter.Image.Size.Height) * scale, ((20f) * scale + 10), (20 * _project.Plant.EnergyCenter.Image.Size.Width / _project.Plant.EnergyCenter.Image.Size.Height) * scale, 20f * scale, 1.0f, puoption);
            }

            HashSet<int> objectids = new HashSet<int>();
            // GetElementCount returns the total number of elements and fills the set with their
            // distinct ids, so a unit used twice reads "2 units (1 unique)".
            int unitcount = _rootElement.GetElementCount(objectids);
            e.Graphics.DrawString($"{unitcount} units ({objectids.Count} unique)", Font, SumoSettings.CommonColors.Br_Black, 10, 10);

            if (ShowTitle == true)
            {
                // Uses the tab title when unit labels are visible, otherwise the symbol name,
                // followed by " =".
                string title = (SumoSettings.WorkingTableSettings.UnitLabelVisible ? _page.Title : _page.SumoName) + " =";
                SizeF titlesize = e.Graphics.MeasureString(title, TitleFont);
                // The tree starts after the title plus the margin, so a longer title pushes the
                // expression to the right.
                _startx = InnerMargin + titlesize.Width;
                // Drawn a quarter margin from the left, shifted by the scroll value so it scrolls
                // with the tree, and centered on the middle line.
                e.Graphics.DrawString(title, TitleFont, SumoSettings.CommonColors.Br_Black, InnerMargin * 0.25f - hscroll.Value, midle - titlesize.Height / 2);
            }
            else
                _startx = InnerMargin;

            _rootElement.Paint(e.Graphics, _startx - hscroll.Value, midle);
            // Areas are cleared only after the tree has painted, and then registered again, so the
            // rectangles match the positions just drawn.
            _registeredAreas.Clear();
            _rootElement.RegisterDropAreas(this);

            SizeF size = _rootElement.GetElementSize();

            // Scroll range is the part of the tree that does not fit: a tree 800 wide, control
            // 361, margin 20 and start 120 give 800-361+40+120 = 599; a negative result, meaning
            // the tree fits, becomes 0.
            float requiredsize = size.Width - this.Width + 2.0f * InnerMargin + _startx;
            hscroll.PreferredMaximum = requiredsize > 0 ? requiredsize : 0;
            hscroll.ViewArea = Width;
        }

        private void GeneralEquation_DragEnter(object sender, DragEventArgs e)
        {
        }

        /// <summary>
        /// Clears every registered element's drop highlight and repaints once the drag leaves the
        /// control.
        /// </summary>
        private void GeneralEquation_DragLeave(object sender, EventArgs e)
        {

            foreach (KeyValuePair<Rectangle, IEqElement> location in _registeredAreas)
            {
                location.Value.DropReset();
            }

            Refresh();
        }

        /// <summary>
        /// Allows a Move effect only when the cursor lies inside a registered rectangle whose
        /// element accepts the data; only the first format the data reports is tested.
        /// </summary>
        private void GeneralEquation_DragOver(object sender, DragEventArgs e)
        {
            Point point = PointToClient(new Point(e.X, e.Y));

            e.Effect = DragDropEffects.None;

            foreach (KeyValuePair<Rectangle, IEqElement> location in _registeredAreas)
            {
                bool drop = location.Value.WillAcceptDrop(e.Data.GetData(e.Data.GetFormats(false)[0]));
                if ((location.Key.Contains(point) && (drop == true)))
                {
                    e.Effect = DragDropEffects.Move;
                }
            }
            Refresh();
        }

        /// <summary>
        /// Drops onto the first registered area that contains the point and accepts the data, then
        /// stops looking. That element's commands run as one group with a message naming the tab;
        /// an empty command list runs nothing. Every area is then reset and the view repainted.
        /// </summary>
        private void GeneralEquation_DragDrop(object sender, DragEventArgs e)
        {
            Point point = PointToClient(new Point(e.X, e.Y));
            foreach (KeyValuePair<Rectangle, IEqElement> location in _registeredAreas)
            {
                object data = e.Data.GetData(e.Data.GetFormats(false)[0]);
                if ((location.Key.Contains(point) && (location.Value.WillAcceptDrop(data) == true)))
                {
                    List<ICommand> commands = new List<ICommand>();
                    location.Value.ObjectDropped(data, commands);
                    GroupCommand command = new GroupCommand();
                    command.SetMessage("@TR_PLANTWIDE_GENERALEQUATION_ELEMENTADDED", _page.Title);
                    if (commands.Count > 0)
                    {
                        UndoManager.Instance.BeginGroupCommandExecution(command);
                        foreach (ICommand cmd in commands)
                        {
                            UndoManager.Instance.Execute(cmd);
                        }
                        UndoManager.Instance.FinishGroupCommandExecution();
                    }
                    break;
                }
            }

            foreach (KeyValuePair<Rectangle, IEqElement> location in _registeredAreas)
            {
                location.Value.DropReset();
            }

            Refresh();
        }

        /// <summary>
        /// Adds nothing when there is no root or the root is not working. The extra equations run
        /// even when the root yields no expression, but a SumoCode entry is added only for a
        /// non-empty expression.
        /// </summary>
        public void CreatePlantWideCode(PlantwideInfo pinfo)
        {
            if (_rootElement != null)
            {
                if (_rootElement.IsWorking())
                {
                    foreach (Action<PlantwideInfo> extra in ExtraEquations)
                    {
                        extra(pinfo);
                    }

                    string infoname = "$info";
                    string infolocvalue = "Codelocation(Dynamic)";
                    List<string> vars = new List<string>();
                    // The variable list is filled by the root element; it is not used further
                    // here.
                    string equation = _rootElement.GetElementCode(vars, false);
                    if (!string.IsNullOrEmpty(equation))
                    {
                        SumoCode code = new SumoCode();
                        string unit = ForcedUnit;
                        // The sentinel asks the root element for its unit; any other value is
                        // written unchanged.
                        if (ForcedUnit == "!!SystemDefault!!")
                        {
                            unit = _rootElement.GetMeasurementUnit();
                        }
                        code.SetProperty("Unit", unit);
                        code.SetProperty(infoname, infolocvalue);
                        code.SetProperty("Expression", equation);
                        code.SetProperty("Symbol", SumoName);
                        code.SetProperty("Name", _page.Title);
                        code.SetProperty("$name", LanguageSupport.Instance().Translate(EquationTableName));
                        pinfo.PlantwideCode.Add(code);
                    }
                }
            }
        }

        /// <summary>
        /// Repaints so the scroll range and drop areas are recomputed for the new size.
        /// </summary>
        private void GeneralEquation_Resize(object sender, EventArgs e)
        {
            GSE.Logger.LogDebug("GUI_OPERATION", "RESIZE: general equation " + _page.Title + " - refresh()");
            Refresh();
        }

        /// <summary>
        /// Shows a tooltip only for a unit-or-port leaf under the cursor. When that element has no
        /// tooltip of its own, the names of its marks are joined instead.
        /// </summary>
        private void GeneralEquation_MouseMove(object sender, MouseEventArgs e)
        {
            IEqElement element = _rootElement.GetLeafElementAtPosition(e.X, e.Y);

            if (element is EqUnitOrPort uop)
            {
                string name = uop.Name;
                string tooltip = uop.GetTooltip();
                if (string.IsNullOrEmpty(tooltip) && uop.Marks.Count > 0)
                {
                    foreach (IEqMark uopmark in uop.Marks)
                    {
                        tooltip += ", " + (uopmark.TranslatedName);
                    }
                    // Removes the leading ", ": marks A and B build ", A, B", which becomes "A,
                    // B".
                    tooltip = tooltip.Substring(2);
                }
                ToolTipWindow.ShowToolTip(name, tooltip, -5, -5, 5, 5);
            }
        }

        /// <summary>
        /// On a right-click over a leaf element, rebuilds the context menu: one item for each mark
        /// prototype whose state for that element is not Hidden, followed by the delete item.
        /// </summary>
        private void GeneralEquation_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                Point ScreenPoint = e.Location;
                IEqElement element = _rootElement.GetLeafElementAtPosition(ScreenPoint.X, ScreenPoint.Y);
                if (element != null)
                {
                    _menuElement = element;

                    cm.Items.Clear();
                    foreach (var item in Marks)
                    {

                        ToolStripMenuItem menuitem;
                        if (MarkMenu.ContainsKey(item.Key))
                        {
                            menuitem = MarkMenu[item.Key];
                        }
                        else
                        {
                            menuitem = MarkMenu[item.Key] = new ToolStripMenuItem();
                            menuitem.Click += mi_mark_Click;
                            menuitem.Tag = item.Key;
                        }

                        // Default text, kept for any mark state the switch below does not handle.
                        menuitem.Text = LanguageSupport.Instance().Translate("@TR_PLANTWIDE_GENERALEQUATION_MARKELEMENT", item.Key.TranslatedName);

                        // The element is passed as a unit-or-port; for other element kinds the
                        // "as" cast gives null.
                        Markable_e canmark = item.Key.Markable((_menuElement as EqUnitOrPort));
                        switch (canmark)
                        {
                            case Markable_e.Marked:
                                menuitem.Text = LanguageSupport.Instance().Translate("@TR_PLANTWIDE_GENERALEQUATION_MARK_REMOVE", item.Key.TranslatedName);
                                break;
                            case Markable_e.Enabled:
                                menuitem.Text = LanguageSupport.Instance().Translate("@TR_PLANTWIDE_GENERALEQUATION_MARK_ADD", item.Key.TranslatedName);
                                break;
                            case Markable_e.Disabled:
                                menuitem.Text = LanguageSupport.Instance().Translate("@TR_PLANTWIDE_GENERALEQUATION_MARK_DISABLED", item.Key.TranslatedName);
                                break;
                            case Markable_e.Busy:
                                // Lists the blame names of all controls holding this mark for the
                                // element, separated by ", ".
                                bool first = true;
                                StringBuilder sb = new StringBuilder();
                                foreach (IEqMarkOwner claimer in item.Key.Claimer(_menuElement as EqUnitOrPort))
                                {
                                    if (!first)
                                    {
                                        sb.Append(", ");
                                    }
                                    else
                                    {
                                        first = false;
                                    }
                                    sb.Append(claimer.GetBlameName());
                                }
                                menuitem.Text = LanguageSupport.Instance().Translate("@TR_PLANTWIDE_GENERALEQUATION_MARK_BUSY", item.Key.TranslatedName, sb.ToString());
                                break;
                        }

                        // Marked items stay clickable so the mark can be removed; Disabled and
                        // Busy items are shown greyed out.
                        menuitem.Enabled = canmark == Markable_e.Enabled || canmark == Markable_e.Marked;

                        if (canmark != Markable_e.Hidden)
                        {
                            cm.Items.Add(menuitem);
                        }
                    }
                    cm.Items.Add(mi_delete);
                    cm.Show(this, e.Location);
                }
            }
        }

        /// <summary>
        /// Reads the mark's state again when the item is clicked. Marked removes the mark. Enabled
        /// adds it inside one group, first clearing every mark of this prototype when its list is
        /// full. Any other state does nothing.
        /// </summary>
        private void mi_mark_Click(object sender, EventArgs e)
        {
            IEqMark mark = (sender as ToolStripMenuItem).Tag as IEqMark;

            Markable_e canmark = mark.Markable((_menuElement as EqUnitOrPort));
            if (canmark == Markable_e.Marked)
            {
                UndoManager.Instance.Execute(new RemoveMarkCommand(_project, _menuElement as EqUnitOrPort, mark, this));
            }
            else if (canmark == Markable_e.Enabled)
            {
                UndoManager.Instance.BeginGroupCommandExecution(new GroupCommand());
                // With MaxCount 1 and one element already marked, the clear and the add form one
                // undo step, so the mark moves to the new element.
                if (Marks[mark].Count >= Marks[mark].MaxCount)
                {
                    UndoManager.Instance.Execute(new ClearMarksCommand(_project, mark, this));
                }
                UndoManager.Instance.Execute(new AddMarkCommand(_project, _menuElement as EqUnitOrPort, mark, this));

                UndoManager.Instance.FinishGroupCommandExecution();
            }

            Refresh();
        }

        /// <summary>
        /// Asks the tree for the commands that remove the clicked element and its dependents and
        /// runs them as one group whose message names the element and the tab; the group is begun
        /// and finished even when no commands are returned.
        /// </summary>
        private void mi_delete_Click(object sender, EventArgs e)
        {
            if (_menuElement == null)
                return;

            List<ICommand> commands = new List<ICommand>();
            _rootElement.RemoveDependents(_menuElement, commands);
            GroupCommand command = new GroupCommand();
            command.SetMessage("@TR_PLANTWIDE_GENERALEQUATION_ELEMENTDELETED", _menuElement.Name, _page.Title);
            UndoManager.Instance.BeginGroupCommandExecution(command);
            foreach (ICommand cmd in commands)
            {
                UndoManager.Instance.Execute(cmd);
            }
            UndoManager.Instance.FinishGroupCommandExecution();

            Refresh();
        }

        /// <summary>
        /// Writes a "generalequation" element with scheme, symbol, title and tab color, then nests
        /// the tree, each choice and each parameter value two spaces deeper; FromXml reads the
        /// children back in this order.
        /// </summary>
        public void ObjectXML(IStringBuilder sbuilder, string tab)
        {
            sbuilder.Append(tab);
            ProjectXmlHelper.StartXmlTag(sbuilder, "generalequation");
            ProjectXmlHelper.AddXmlParam(sbuilder, "scheme", Scheme);
            ProjectXmlHelper.AddXmlParam(sbuilder, "sumoname", SumoName);
            ProjectXmlHelper.AddXmlParam(sbuilder, "title", _page.Title);
            ProjectXmlHelper.AddXmlParam(sbuilder, "color", DConv.ColorToHex4(_page.ITCPage_Color));
            sbuilder.Append(">\n");
            _rootElement.ObjectXml(sbuilder, tab + "  ");

            foreach (VariableChoices choice in VariableChoices)
            {
                choice.ObjectXml(sbuilder, tab + "  ");
            }

            foreach (Parameter param in Parameters.Rows)
            {
                sbuilder.Append(tab + "  ");
                ProjectXmlHelper.StartXmlTag(sbuilder, "eqparam");
                ProjectXmlHelper.AddXmlParam(sbuilder, "value", param.Value);
                sbuilder.Append("/>\n");
            }

            sbuilder.Append(tab);
            ProjectXmlHelper.CloseXmlTag(sbuilder, "generalequation");
        }

        /// <summary>
        /// Restores title, symbol and, when present, the tab color. Children are sent by name:
        /// choices and parameters by position, anything else to the root element. The choice
        /// controls are then synced and listeners told through CommandDone.
        /// </summary>
        public void FromXml(XmlNode node, WorkingTable table)
        {
            SumoName = ProjectXmlHelper.ReadParamString(node, "sumoname", "");
            _page.Title = ProjectXmlHelper.ReadParamString(node, "title", "");

            string colstr = ProjectXmlHelper.ReadParamString(node, "color", "");
            if (!string.IsNullOrEmpty(colstr))
            {
                _page.ITCPage_Color = DConv.HexToColor(colstr);
            }

            int c = 0, par = 0;

            foreach (XmlNode child in node.ChildNodes)
            {
                switch (child.Name)
                {
                    case "variablechoices":
                        // Assumes VariableChoices already has at least as many items as the saved
                        // "variablechoices" children.
                        VariableChoices[c].FromXml(child);
                        c++;
                        break;
                    case "eqparam":
                        if (par >= Parameters.Rows.Count)
                            break;
                        Parameters.Rows[par].Value = ProjectXmlHelper.ReadParamString(child, "value", Parameters.Rows[par].Value);
                        par++;
                        break;
                    default:
                        _rootElement.FromXml(child, this);
                        break;
                }
            }

            // Copies the restored selections into the controls: primary index, secondary index
            // when the chosen item has secondary choices, and custom text.
            foreach (GUIChoiceEntry entry in GUIChoiceEntries)
            {
                entry.ComboBox.SelectedIndex = entry.Choices.SelectedIndex;
                // An index equal to Choices.Count is the appended custom item, which has no
                // secondary list, so the secondary combo is left alone.
                if (entry.Choices.SelectedIndex < entry.Choices.Choices.Count && entry.Choices.Choices[entry.Choices.SelectedIndex].SecondaryChoices.Count > 0)
                {
                    entry.ComboBox2.SelectedIndex = entry.Choices.Choices[entry.Choices.SelectedIndex].SecondaryIndex;
                }
                entry.TextBox.Text = entry.Choices.CustomChoice;
            }

            CommandDone.Invoke(this, null);
        }

        /// <summary>
        /// Called by elements from RegisterDropAreas while Paint runs.
        /// </summary>
        public void RegisterDropArea(IEqElement element, Rectangle rect)
        {
            _registeredAreas.Add(new KeyValuePair<Rectangle, IEqElement>(rect, element));
        }

        /// <summary>
        /// Returns the first mark prototype whose Symbol equals the name, or null if none does.
        /// </summary>
        public IEqMark GetMarkPrototype(string name)
        {
            foreach (IEqMark mark in Marks.Keys)
            {
                if (mark.Symbol == name)
                {
                    return mark;
                }
            }
            return null;
        }

        /// <summary>
        /// Adds this equation as a variable node with 3 decimals under the first child of the
        /// root's first child, which must already exist in the tree.
        /// </summary>
        public void AddToTree(DisplayParameterTree dpt)
        {
            DisplayTreeNode node = new DisplayTreeNode();
            node.Alive = true;
            node.Category = DisplayNodeType.Variable;
            node.Decimals = 3;
            node.FormattedName = _page.Title;
            node.FullName = HumanToAsciiConversion.Translate("Sumo__Plant__" + SumoName, new string[] { "_" });
            node.Symbol = SumoName;
            DisplayTreeNode plantnode = dpt.Root.Children[0].Children[0];
            node.Parent = plantnode;
            plantnode.Children.Add(node);
        }

        /// <summary>
        /// Stores the engine before raising the event so handlers can read Engine.
        /// </summary>
        public void OnSuccessfulModelLoad(ProtoEngine engine)
        {
            Engine = engine;
            ModelSuccessfullyLoaded.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Repaints so the tree and title are drawn at the new scroll offset.
        /// </summary>
        private void hscroll_ValueChanged(object sender, EventArgs e)
        {
            Refresh();
        }

        private void GeneralEquation_Load(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Refills each entry's label and combo from its choice list, reselects the stored index
        /// and restores the custom text. _underInit is set so the handlers run commands without the
        /// UndoManager.
        /// </summary>
        public void Reinit()
        {

            SuspendLayout();
            _underInit = true;
            int i = 0;
            foreach (VariableChoices vc in VariableChoices)
            {
                GUIChoiceEntry entry = GUIChoiceEntries[i];

                entry.Label.Text = vc.TranslatedName;
                entry.ComboBox.Items.Clear();
                foreach (VariableChoice choice in vc.Choices)
                {
                    entry.ComboBox.Items.Add(choice);
                }
                if (vc.AllowCustom)
                {
                    entry.ComboBox.Items.Add(LanguageSupport.Instance().Translate("@TR_GUI_GENERALBUTTON_CUSTOM"));
                }
                entry.ComboBox.SelectedIndex = vc.SelectedIndex;
                entry.TextBox.Text = vc.CustomChoice;

                // Called explicitly so the secondary combo, the textbox visibility and the choice
                // action are refreshed whether or not setting SelectedIndex raised the event.
                cb_SelectedIndexChanged(entry.ComboBox, EventArgs.Empty);

                i++;
            }
            _underInit = false;
            ResumeLayout();
        }

        /// <summary>
        /// Creates the controls for each VariableChoices and appends an entry per item. Each choice
        /// list must give the combo at least one item, because index 0 is selected.
        /// </summary>
        public void InitChoices()
        {
            foreach (VariableChoices vc in VariableChoices)
            {

                Label label = new Label();
                label.Text = vc.TranslatedName;
                label.AutoSize = true;

                ComboBox cb = new ComboBox();
                cb.DropDownStyle = ComboBoxStyle.DropDownList;
                foreach (VariableChoice choice in vc.Choices)
                {
                    cb.Items.Add(choice);
                }
                if (vc.AllowCustom)
                {
                    cb.Items.Add(LanguageSupport.Instance().Translate("@TR_GUI_GENERALBUTTON_CUSTOM"));
                }
                // Selected before the handlers are attached, so building the controls runs no
                // choice command.
                cb.SelectedIndex = 0;

                TextBox tb = new TextBox();
                tb.Text = vc.CustomChoice;

                bool textchanged = false;

                ComboBox cb2 = new ComboBox();
                cb2.DropDownStyle = ComboBoxStyle.DropDownList;

                GUIChoiceEntry entry = new GUIChoiceEntry(vc, label, cb, cb2, tb, textchanged);
                GUIChoiceEntries.Add(entry);

                HoverFocusHelper.RegisterBreaker(tb);
                // Every control of the entry carries the entry in Tag; the shared handlers read it
                // back from there.
                tb.Tag = cb2.Tag = cb.Tag = label.Tag = entry;
                cb.SelectedIndexChanged += new EventHandler(cb_SelectedIndexChanged);
                cb2.SelectedIndexChanged += new EventHandler(cb2_SelectedIndexChanged);
                tb.TextChanged += new EventHandler(tb_TextChanged);
            }
        }

        /// <summary>
        /// Marks the entry as changed when the text differs from the stored custom choice, then
        /// stores it. The action runs and the view repaints only while the textbox is visible,
        /// which is when the custom item is selected.
        /// </summary>
        private void tb_TextChanged(object sender, EventArgs e)
        {
            TextBox tb = (TextBox)sender;
            GUIChoiceEntry entry = (GUIChoiceEntry)tb.Tag;

            entry.TextChanged = (tb.Text != entry.Choices.CustomChoice);
            entry.Choices.CustomChoice = tb.Text;
            if (tb.Visible)
            {
                entry.Choices.Action(tb.Text);
                Refresh();
                Parent?.Parent?.Refresh();
            }

            // When the root element is not working, the changed flag is cleared again.
            if (_rootElement.IsWorking() == false)
            {
                entry.TextChanged = false;
                return;
            }
        }

        /// <summary>
        /// Applies a secondary selection for the primary item currently selected, which is assumed
        /// not to be the custom item, and passes the secondary choice's CppSymbol to the command.
        /// </summary>
        private void cb2_SelectedIndexChanged(object sender, EventArgs e)
        {

            ComboBox cb = (ComboBox)sender;
            GUIChoiceEntry entry = (GUIChoiceEntry)cb.Tag;
            VariableChoice choice = entry.Choices.Choices[entry.ComboBox.SelectedIndex];

            entry.TextBox.Hide();
            if (choice.SecondaryChoices.Count > cb.SelectedIndex && cb.SelectedIndex >= 0)
            {
                // Runs the command directly when the combo is hidden, while init is running, or
                // when the UndoManager state is not Undo; otherwise executes it through the
                // UndoManager.
                if (cb.Visible == false || UndoManager.Instance.State != UndoState.Undo || _underInit == true)
                {
                    ICommand command = new SelectVariableChoiceCommand(_project, this, entry, entry.ComboBox.SelectedIndex, cb.SelectedIndex, entry.Choices.CustomChoice, choice.SecondaryChoices[cb.SelectedIndex].CppSymbol);
                    command.Execute();
                }
                else
                {
                    UndoManager.Instance.Execute(new SelectVariableChoiceCommand(_project, this, entry, entry.ComboBox.SelectedIndex, cb.SelectedIndex, entry.Choices.CustomChoice, choice.SecondaryChoices[cb.SelectedIndex].CppSymbol));
                }

                Refresh();
            }
        }

        /// <summary>
        /// Applies a primary selection. An index at or past Choices.Count means the custom item,
        /// which shows the textbox; otherwise the secondary combo is filled, or the choice's
        /// CppSymbol is applied when it has no secondaries.
        /// </summary>
        private void cb_SelectedIndexChanged(object sender, EventArgs e)
        {

            ComboBox cb = (ComboBox)sender;
            GUIChoiceEntry entry = (GUIChoiceEntry)cb.Tag;
            bool custom = false;
            int secind = 0;
            if (cb.SelectedIndex < entry.Choices.Choices.Count)
            {
                secind = entry.Choices.Choices[cb.SelectedIndex].SecondaryIndex;
                // Out-of-range stored secondary indices fall back to 0; SecondaryIndex 5 with 3
                // secondary choices gives 0.
                if (secind < 0 || secind >= entry.Choices.Choices[cb.SelectedIndex].SecondaryChoices.Count)
                {
                    secind = 0;
                }
            }
            else
            {
                custom = true;
            }

            // Stored before branching, so the choice list already holds the new index when
            // commands or actions run.
            entry.Choices.SelectedIndex = cb.SelectedIndex;
            if (custom == true)
            {

                entry.ComboBox2.Hide();
                entry.TextBox.Show();

                // In custom mode a command is created only when the UndoManager state is Undo or
                // Command; it runs directly during init and through the UndoManager otherwise.
                if (UndoManager.Instance.State == UndoState.Undo || UndoManager.Instance.State == UndoState.Command)
                {
                    ICommand command = new SelectVariableChoiceCommand(_project, this, entry, entry.ComboBox.SelectedIndex, entry.ComboBox2.SelectedIndex, entry.Choices.CustomChoice, entry.Choices.CustomChoice);
                    if (_underInit == true)
                    {
                        command.Execute();
                    }
                    else
                    {
                        UndoManager.Instance.Execute(command);
                    }
                    Refresh();
                }
            }
            else
            {

                VariableChoice choice = entry.Choices.Choices[cb.SelectedIndex];
                entry.TextBox.Hide();

                if (choice.SecondaryChoices.Count > 0)
                {

                    entry.ComboBox2.Items.Clear();
                    foreach (VariableChoice secchoice in choice.SecondaryChoices)
                    {
                        entry.ComboBox2.Items.Add(secchoice);
                    }

                    // Outside init and in Undo state, a command selects the secondary index.
                    // Otherwise setting the secondary combo's index, which Items.Clear reset,
                    // raises cb2_SelectedIndexChanged to apply it.
                    if (UndoManager.Instance.State == UndoState.Undo && _underInit == false)
                    {
                        UndoManager.Instance.Execute(new SelectVariableChoiceCommand(_project, this, entry, entry.ComboBox.SelectedIndex, secind < entry.ComboBox2.Items.Count ? secind : 0, entry.Choices.CustomChoice, null));
                    }
                    else
                    {
                        entry.ComboBox2.SelectedIndex = secind < entry.ComboBox2.Items.Count ? secind : 0;
                    }

                    entry.ComboBox2.Show();
                }
                else
                {
                    entry.ComboBox2.Hide();
                    // Same choice between a command and a direct call as above, here applying the
                    // primary choice's own symbol.
                    if (UndoManager.Instance.State == UndoState.Undo && _underInit == false)
                    {
                        UndoManager.Instance.Execute(new SelectVariableChoiceCommand(_project, this, entry, entry.ComboBox.SelectedIndex, entry.ComboBox2.SelectedIndex, entry.Choices.CustomChoice, choice.CppSymbol));
                    }
                    else
                    {
                        entry.Choices.Action(choice.CppSymbol);
                    }

                    Refresh();
                }
            }
        }

        /// <summary>
        /// Clears the tab and stacks the visible entries from the top: label, primary combo, then
        /// one row that the secondary combo and the textbox share, since only one of them is shown
        /// at a time. _underInit covers the handler calls made here.
        /// </summary>
        public void PlaceVariableChoices(DyScrollArea tab)
        {
            _underInit = true;
            int marginx = (int)(SumoSettings.GUISettings.DPIHandler.DPIRatio * 30);
            int marginy = (int)(SumoSettings.GUISettings.DPIHandler.DPIRatio * 5);
            tab.Controls.Clear();
            int curry = 10;
            // Width left after the combo indent, a 10 pixel gap and the vertical scroll bar, with
            // 50 as the minimum; at DPI ratio 1 a 300 wide tab with a 17 wide bar gives
            // 300-30-10-17 = 243.
            int maxwidth = (tab.ClientSize.Width - marginx - 10 - tab.VerticalScrollBar.Width);
            AnchorStyles anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
            if (maxwidth < 50)
            {
                maxwidth = 50;
            }
            foreach (GUIChoiceEntry entry in GUIChoiceEntries)
            {
                if (entry.Choices.Visible)
                {
                    tab.Controls.Add(entry.Label);
                    tab.Controls.Add(entry.ComboBox);
                    tab.Controls.Add(entry.ComboBox2);
                    tab.Controls.Add(entry.TextBox);

                    entry.Label.Top = curry;
                    entry.Label.Left = 10;
                    curry += marginy + entry.Label.Height;

                    entry.ComboBox.Top = curry;
                    entry.ComboBox.Left = marginx;
                    entry.ComboBox.Width = maxwidth;
                    entry.ComboBox.Anchor = anchor;
                    curry += marginy + entry.ComboBox.Height;

                    entry.ComboBox2.Top = curry;
                    entry.ComboBox2.Left = marginx;
                    entry.ComboBox2.Width = maxwidth;
                    entry.ComboBox2.Anchor = anchor;
                    entry.TextBox.Left = marginx;
                    entry.TextBox.Top = curry;
                    entry.TextBox.Width = maxwidth;
                    entry.TextBox.Anchor = anchor;


                    // The shared row is advanced by the primary combo's height.
                    curry += marginy + entry.ComboBox.Height;

                    // Leaves a gap of one and a half label heights between entries, e.g. 24 for a
                    // 16 pixel label.
                    curry += entry.Label.Height * 3 / 2;
                    // Shows or hides the secondary combo and the textbox for the current selection
                    // now that the controls are on the tab.
                    cb_SelectedIndexChanged(entry.ComboBox, EventArgs.Empty);
                }
            }
            if (string.IsNullOrEmpty(LabelHelp) == false)
            {
                Label label = new Label();
                label.Text = LabelHelp;
                tab.Controls.Add(label);
                label.Left = 10;
                // A maximum height of 0 leaves the height unbounded, so the auto-sized label wraps
                // at the width and grows downward.
                label.MaximumSize = new Size(maxwidth + marginx, 0);
                label.Width = maxwidth;
                label.AutoSize = true;
                label.Top = curry;
            }
            _underInit = false;
        }

        public void InvalidateChoices()
        {
            ChoicesInvalidated?.Invoke(this, EventArgs.Empty);
        }

        #region Status
        /// <summary>
        /// All Status methods look up the scheme named by Scheme in SchemeStore and pass this
        /// control to it.
        /// </summary>
        public bool GetActive()
        {
            return SchemeStore.GetScheme(Scheme).IsActive(this);
        }

        public void SetActive(bool active)
        {
            SchemeStore.GetScheme(Scheme).SetActive(this, active);
        }

        public ProcUnit GetManipulatedUnit()
        {
            return SchemeStore.GetScheme(Scheme).GetManipulatedUnit(this);
        }

        public string GetManipulatedSymbol()
        {
            return SchemeStore.GetScheme(Scheme).GetManipulatedSymbol(this);
        }

        public bool IsUnique()
        {
            return SchemeStore.GetScheme(Scheme).IsUniqueController(this);
        }
        #endregion
    }
}
