/*
 * Hosts the plantwide equation tabs: a tab control of equation charts, a drawing board showing the
 * plant, a list of variable choices for the current chart, and a left column of buttons that
 * create new tabs from named schemes. Every creation button goes through CreateTabFromScheme,
 * which picks an unused name and adds the tab through an undoable command. The controller and
 * calculation buttons also copy a palette unit into the plant and link it to its tab through
 * PlantwideOwner, all inside one undo group. Selecting a tab refills the variables list and, for
 * CONTROLLER and CALCULATION tabs, selects on the drawing board each unit whose label matches the
 * tab title. Tabs are saved to and loaded from XML under a PlantWide element. Init must run before
 * the handlers that read _table, and ConnectBDBToPanel attaches the shared drawing board.
 */
using Sumo.GUI.Basic.Buttons;
using Sumo.GUI.Basic.Drawingboards;
using Sumo.GUI.Basic.EquationDefinitions;
using Sumo.GUI.Basic.EquationDefinitions.Commands;
using Sumo.GUI.Basic.EquationDefinitions.Generalized;
using Sumo.GUI.Basic.Panels;
using Sumo.GUI.Panels.PlantWide.Commands;
using Sumo.Logic.Plants;
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.EventArguments;
using Sumo.Support.Undomanager;
using AlriBex.Support;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml;

namespace Sumo.GUI.Panels.PlantWide
{
  internal class PlantWideCode : SumoTabPanel
  {
    /// <summary>
    /// Set by Init; supplies the project, the plant units and AddUnit, so most handlers need Init
    /// to have run first.
    /// </summary>
    private WorkingTable _table;
    /// <summary>
    /// Drawing board attached by ConnectBDBToPanel; only the first non-null board passed in is
    /// stored.
    /// </summary>
    private BasicDrawingBoard pn;
    /// <summary>
    /// Tab whose chart's ChoicesInvalidated event is currently registered; it is swapped on every
    /// tab selection so only one chart drives the variables list.
    /// </summary>
    private GeneralEquationTab _lastSelected;
    /// <summary>
    /// Last unit placed by a controller or calculation button; the next placed unit is stacked
    /// below it.
    /// </summary>
    private ProcUnit _lastPlacedController = null;
    private bool _controllersShown = false;
    private bool _calcsShown = false;

    private IContainer components;
    private DyPanel pn_right;
    private Label lb_variables;
    private DyPanel pn_table;
    private DyPanelTC tc;
    private TextBox tb_renametab;
    private ContextMenuStrip tabsContextMenu;
    private ToolStripMenuItem mi_delete;
    private ToolStripMenuItem mi_rename;
    private FourPanelControl fp;
    private DyScrollArea pn_variables;
    private SimulateButton bt_srt;
    private SimulateButton bt_sum;
    private SimulateButton bt_ratio;
    private SimulateButton bt_plantwide;
    private SimulateButton bt_flowdep;
    private DyVerticalLayout pn_left;
    private SimulateButton bt_openControllers;
    private SimulateButton bt_openCalcs;
    private SimulateButton bt_map;
    private SimulateButton bt_openMath;
    private SimulateButton bt_advratio;

    public BasicProject Project { get; set; }

    /// <summary>
    /// Copies the pages into a new list in tab order, so changing the list does not change the tab
    /// control.
    /// </summary>
    public List<GeneralEquationTab> GetEquationPages()
    {
      var st = new List<GeneralEquationTab>();
      foreach (GeneralEquationTab chp in tc.TabPages)
      {
        st.Add(chp);
      }
      return st;
    }

    /// <summary>
    /// Replaces all tabs and tries to keep the old selected index. Example: index 3 selected and a
    /// new list of 2 tabs, so 3 is not below 2 and the last tab (index 1) is selected; with no
    /// prior selection (-1) index 0 is used.
    /// </summary>
    public void SetEquationPages(List<GeneralEquationTab> tabs)
    {
      var idx = tc.SelectedIndex;
      if (idx == -1) {
        idx = 0;
      }

      // Layout is suspended so adding many tabs causes one layout pass at ResumeLayout.
      tc.SuspendLayout();
      tc.TabPages.Clear();
      foreach (GeneralEquationTab chp in tabs)
      {
        tc.TabPages.Add(chp);
      }
      if (tabs.Count > idx) {
        tc.SelectTab(idx, true);
      } else {
        tc.SelectTab(tc.TabPages.Count - 1, true);
      }
      tc.ResumeLayout(true);
      tc.Refresh();
    }

    /// <summary>
    /// Per-unit buttons built by FillControllers; the open buttons show or hide each list as a
    /// whole.
    /// </summary>
    private List<SimulateButton> _controllerButtons = [];
    private List<SimulateButton> _calcButtons = [];

    /// <summary>
    /// Not created in InitializeComponent; the constructor hooks its click and adds it to pn_left.
    /// </summary>
    private SimulateButton bt_hrt = new SimulateButton();

    /// <summary>
    /// Raised by mi_delete_Click with the chart of a tab about to be deleted, while the delete's
    /// group command is open.
    /// </summary>
    public Event<GeneralEquation> TabBeingDeleted = new(true);

    public PlantWideCode()
    {
      InitializeComponent();

      // bt_hrt gets its handler here because InitializeComponent does not create it.
      bt_hrt.Click += bt_hrt_Click;
      pn_left.Controls.Add(bt_hrt);

      // Hands the four panels to fp, which sizes them by its split ratios.
      fp.SetControls(pn_left, pn_right, pn_variables, pn_table);
      // Each splitter move writes the ratios back to the project through fp_SplitterMoved.
      fp.SplitterMoved.RegisterPermanent(fp_SplitterMoved);

      pn_table.Padding = new Padding(0, 0, 0, 0);

      HoverFocusHelper.RegisterBreaker(tb_renametab);
      tc.TabSelected.RegisterPermanent(tc_TabSelected);

      bt_sum.Icon = ImageCache.Sum;
      bt_ratio.Icon = ImageCache.Ratio;
      bt_advratio.Icon = ImageCache.AdvRatio;
      bt_map.Icon = ImageCache.Map;
      bt_openControllers.Icon = ImageCache.OpenControllers;
      bt_openCalcs.Icon = ImageCache.OpenStatistics;
      bt_openMath.Icon = ImageCache.OpenMath;

      // An empty menu replaces the text box's default context menu while a tab is being renamed.
      tb_renametab.ContextMenu = new ContextMenu();

      // Execute, undo and redo all route to one handler, so the tab control repaints after any of
      // them.
      UndoManager.Instance.Executed.RegisterPermanent(UndoManager_Executed);
      UndoManager.Instance.Undone.RegisterPermanent(UndoManager_Executed);
      UndoManager.Instance.Redone.RegisterPermanent(UndoManager_Executed);
    }

    /// <summary>
    /// Reruns the tab-selection logic so the variables list and the drawing-board selection match
    /// the current tab; the int argument is not read.
    /// </summary>
    protected override void OnTabPanelEntered()
    {
      tc_TabSelected(this, 0);
      pn_left.UpdateLayout();
    }

    protected override void OnTabPanelLeft()
    {
    }

    /// <summary>
    /// Undo events may arrive off the UI thread; the call is re-posted through Invoke before
    /// touching the tab control.
    /// </summary>
    private void UndoManager_Executed(object? sender, UndoableCommandEventArgs e)
    {
      if (this.InvokeRequired) {
        this.Invoke(() => UndoManager_Executed(sender, e));
      } else {
        tc.Refresh();
      }
    }


    /// <summary>
    /// Each call creates new buttons and appends layout rows; nothing removes earlier ones. The
    /// icons are looked up by palette key and taken from the first image of each entry.
    /// </summary>
    public void FillControllers()
    {
      bt_hrt.Icon = UnitPalette.Instance().Units["hrticon"].Shared.Images[0].Image;
      bt_flowdep.Icon = UnitPalette.Instance().Units["flowdepicon"].Shared.Images[0].Image;
      bt_plantwide.Icon = UnitPalette.Instance().Units["plantfactory"].Shared.Images[0].Image;

      // bt_srt is taken out of the panel, so the SRT scheme has no button in this layout.
      this.pn_left.Controls.Remove(this.bt_srt);
      this.pn_left.Rows.Add(new DyLayoutRow(bt_hrt, 32, true, 0));

      this.pn_left.Rows.Add(new DyLayoutRow(bt_flowdep, 32, true, 0));

      this.pn_left.Rows.Add(new DyLayoutRow(bt_map, 32, true, 0));

      pn_left.Rows.Add(new DyLayoutRow(bt_openMath, 32, true, 0));
      // The math, controller and calculation sub-buttons start hidden and are shown by their open
      // buttons.
      bt_sum.Visible = false;
      pn_left.Rows.Add(new DyLayoutRow(bt_sum, 32, true, 20));
      bt_ratio.Visible = false;
      pn_left.Rows.Add(new DyLayoutRow(bt_ratio, 32, true, 20));
      bt_advratio.Visible = false;
      pn_left.Rows.Add(new DyLayoutRow(bt_advratio, 32, true, 20));

      pn_left.Rows.Add(new DyLayoutRow(bt_openControllers, 32, true, 0));
      // A palette unit becomes a controller button only when it is a Plantwide unit in category
      // Controllers and its ValidModels does not contain the marker string; the palette prototype
      // is kept in Tag for ControllerButton_Click.
      foreach (var pu in UnitPalette.Instance().Units.Values) {
        if (((pu.Shared.MultiPU.ProcUnitType == ProcUnitType.Plantwide) && (pu.Shared.MultiPU.Category == "Controllers")) && !pu.Shared.ValidModels.Contains("!-none-!")) {
          SimulateButton bt = new SimulateButton();
          bt.Icon = pu.GetStandardImage();
          bt.Tag = pu;
          LanguageSupport.Instance().AddControl(bt, LanguageSupport.ControlTextPC, pu.Shared.CompName);
          bt.Visible = false;
          bt.Click += ControllerButton_Click;
          pn_left.Controls.Add(bt);
          pn_left.Rows.Add(new DyLayoutRow(bt, 32, true, 20));
          _controllerButtons.Add(bt);
        }
      }

      pn_left.Rows.Add(new DyLayoutRow(bt_openCalcs, 32, true, 0));
      // Same filter as for controllers, but for category Statistics and wired to CalcButton_Click.
      foreach (var pu in UnitPalette.Instance().Units.Values) {
        if (((pu.Shared.MultiPU.ProcUnitType == ProcUnitType.Plantwide) && (pu.Shared.MultiPU.Category == "Statistics")) && !pu.Shared.ValidModels.Contains("!-none-!")) {
          SimulateButton bt = new SimulateButton();
          bt.Icon = pu.GetStandardImage();
          bt.Tag = pu;
          LanguageSupport.Instance().AddControl(bt, LanguageSupport.ControlTextPC, pu.Shared.CompName);
          bt.Visible = false;
          bt.Click += CalcButton_Click;
          pn_left.Controls.Add(bt);
          pn_left.Rows.Add(new DyLayoutRow(bt, 32, true, 20));
          _calcButtons.Add(bt);
        }
      }

      this.pn_left.Rows.Add(new DyLayoutRow(bt_plantwide, 32, true, 0));
    }

    /// <summary>
    /// Does nothing while the panel is hidden; OnTabPanelEntered calls it again once the panel is
    /// shown.
    /// </summary>
    private void tc_TabSelected(object? sender, int e)
    {
      if (this.Visible == false) {
        return;
      }

      tb_renametab.Visible = false;
      if (_lastSelected != null) {
        // Unregisters the old chart first so an invalidation on a tab that is no longer shown
        // cannot rebuild the list.
        _lastSelected.Chart.ChoicesInvalidated.Unregister(Chart_ChoicesInvalidated);
      }

      // Stored before the null check so _lastSelected becomes null when no tab is selected, and
      // the next selection skips the unregister.
      _lastSelected = tc.SelectedTab as GeneralEquationTab;
      if (tc.SelectedTab == null) {
        // With no tab selected the variables list is emptied and its scrollbar reset.
        pn_variables.Controls.Clear();
        pn_variables.UpdateScrollbar();
        return;
      }

      _lastSelected.Chart.PlaceVariableChoices(pn_variables);
      _lastSelected.Chart.ChoicesInvalidated.RegisterProject(Chart_ChoicesInvalidated);
      if (_lastSelected != null) {
        string scheme = _lastSelected.Chart.Scheme;
        switch (scheme) {
          case ("CONTROLLER") or ("CALCULATION"): {
              // Controller and calculation tabs are tied to a plant unit by title; for each unit
              // whose Label equals the tab title, the old selection is cleared if needed and the
              // unit is added.
              foreach (ProcUnit pu in _table.Project.Plant.Units.Values) {
                if (pu.Label == _lastSelected.Title) {
                  this.pn.PlantView.ClearSelectedIfNeeded();
                  this.pn.PlantView.AddUnitToSelection(pu);
                  this.pn.PleaseRefresh();
                }
              }
              break;
            }
        }
      }
    }

    /// <summary>
    /// Rebuilds the variables list whenever the selected chart reports that its choices changed.
    /// </summary>
    void Chart_ChoicesInvalidated(object? sender, EventArgs e)
    {
      _lastSelected.Chart.PlaceVariableChoices(pn_variables);
    }

    /// <summary>
    /// Registers translation keys for the fixed controls, empties the tabs, restores the splitter
    /// ratios when a project is present and enables dropping on the tab control.
    /// </summary>
    public void Init(Sumo.Logic.Plants.WorkingTable table)
    {
      _table = table;

      var ls = LanguageSupport.Instance();
      ls.AddControl(lb_variables, LanguageSupport.ControlText, "@TR_PLANTWIDE_LABEL_VARIABLES_LIST");
      ls.AddControl(bt_srt, LanguageSupport.ControlText, "@TR_PLANTWIDE_LABEL_BUTTON_SRT");
      ls.AddControl(bt_hrt, LanguageSupport.ControlText, "@TR_PLANTWIDE_LABEL_BUTTON_HRT");
      ls.AddControl(bt_sum, LanguageSupport.ControlText, "@TR_PLANTWIDE_LABEL_BUTTON_SUM");
      ls.AddControl(bt_ratio, LanguageSupport.ControlText, "@TR_PLANTWIDE_LABEL_BUTTON_RATIO");
      ls.AddControl(bt_advratio, LanguageSupport.ControlText, "@TR_PLANTWIDE_LABEL_BUTTON_ADVRATIO");
      ls.AddControl(bt_flowdep, LanguageSupport.ControlText, "@TR_PLANTWIDE_LABEL_BUTTON_FLOWDEP");
      ls.AddControl(bt_map, LanguageSupport.ControlText, "@TR_PLANTWIDE_LABEL_BUTTON_MAP");
      ls.AddControl(bt_openControllers, LanguageSupport.ControlText, "@TR_PLANTWIDE_LABEL_BUTTON_CONTROLLERS");
      ls.AddControl(bt_openCalcs, LanguageSupport.ControlText, "@TR_PLANTWIDE_LABEL_BUTTON_CALS");
      ls.AddControl(bt_openMath, LanguageSupport.ControlText, "@TR_PLANTWIDE_LABEL_BUTTON_MATH");
      ls.AddControl(bt_plantwide, LanguageSupport.ControlText, "@TR_PLANTWIDE_LABEL_BUTTON_XLSX");
      ls.AddControl(this.mi_delete, LanguageSupport.MenuItemText, "@TR_OUTPUTSETUP_TABMENU_DELETE");
      ls.AddControl(this.mi_rename, LanguageSupport.MenuItemText, "@TR_OUTPUTSETUP_TABMENU_RENAME");

      this.tc.TabPages.Clear();
      // Selection is reset to -1 so no tab counts as selected until one is added.
      this.tc.SelectTab(-1, false);

      if (_table.Project != null) {
        this.fp.VerticalSplit = _table.Project.VerticalSplitterPercentagle;
        this.fp.HorizontalSplit = _table.Project.HorizontalSplitterPercentagle;
      }

      tc.AllowDrop = true;
    }

    /// <summary>
    /// Null boards are ignored. The board is stored only if none is stored yet, and the method
    /// returns early when it is already hosted in pn_right.
    /// </summary>
    public void ConnectBDBToPanel(BasicDrawingBoard? drawingBoard)
    {
      if (drawingBoard == null) {
        return;
      }
      if (this.pn == null) {
        this.pn = drawingBoard;
      }
      if (this.pn_right.Contains(this.pn)) {
        return;
      }

      // Sets the board up for plantwide use: units can be selected singly or by rectangle, only
      // controllers can be moved, and popups and plant modifiers are off.
      this.pn.AllowBasicUnitSelect = true;
      this.pn.WarnEmptyPorts = false;
      this.pn.AllowMoveElements = false;
      this.pn.AllowPopupPanels = false;
      this.pn.AllowRectangleUnitSelect = true;
      this.pn.EnablePlantModifiers(false);
      this.pn.AllowMoveControllers = true;
      this.pn.BackColor = Color.White;
      this.pn.Dock = DockStyle.Fill;
      this.pn.Location = new System.Drawing.Point(0, 10);
      this.pn.Name = "pn";
      this.pn.Size = new System.Drawing.Size(530, 28);
      this.pn.TabIndex = 1;

      // The board scrolls with pn_right's scrollbars rather than its own.
      this.pn.SetScrollBars(pn_right.HorizontalScrollBar, pn_right.VerticalScrollBar);

      this.pn.MouseDown += this.pn_MouseDown;
      this.pn.DragDrop += this.pn_DragDrop;
      this.pn.DragEnter += this.pn_DragEnter;

      this.pn.AllowDrop = true;

      this.pn_right.Controls.Add(this.pn);
      this.pn.BringToFront();
    }

    /// <summary>
    /// Accepts the drag only when the data under the first format is a DropDrawingboardObjectArgs
    /// with at least one unit; otherwise the effect is left unchanged.
    /// </summary>
    private void pn_DragEnter(object? sender, DragEventArgs e)
    {
      if (e.Data.GetData(e.Data.GetFormats(false)[0]) is DropDrawingboardObjectArgs pocket) {
        if (pocket.ProcUnits.Count < 1) {
          return;
        }
        e.Effect = DragDropEffects.Move;
      }
    }

    /// <summary>
    /// Only the first dropped unit is used, and only if it is a Plantwide unit; every CONTROLLER or
    /// CALCULATION tab whose title equals that unit's label is selected in turn, so with several
    /// matches the last one stays selected.
    /// </summary>
    private void pn_DragDrop(object? sender, DragEventArgs e)
    {
      if (e.Data.GetData(e.Data.GetFormats(false)[0]) is DropDrawingboardObjectArgs pocket) {
        if (pocket.ProcUnits.Count < 1) {
          return;
        }

        var pu = pocket.ProcUnits[0];

        if (pu.Shared.MultiPU.ProcUnitType != ProcUnitType.Plantwide) {
          return;
        }

        var st = GSE.PlantWide.GetEquationPages();
        if (pu != null && st.Count > 0)
        {
          for (int i = 0; i < st.Count; i++)
          {
            string scheme = st[i].Chart.Scheme;
            switch (scheme)
            {
              case ("CONTROLLER") or ("CALCULATION"):
                {
                  if (pu.Label == st[i].Title)
                  {
                    tc.SelectTab(i, false);
                    tc.Refresh();
                  }
                  break;
                }
            }
          }
        }
      }
    }

    /// <summary>
    /// Unhooks the three handlers added by ConnectBDBToPanel and removes the board; the pn field
    /// keeps the board, so a later connect reuses it.
    /// </summary>
    public void DisconnectBDBFromPanel()
    {
      if (this.pn != null && this.pn_right.Contains(this.pn)) {
        this.pn.MouseDown -= this.pn_MouseDown;
        this.pn.DragDrop -= this.pn_DragDrop;
        this.pn.DragEnter -= this.pn_DragEnter;
        this.pn_right.Controls.Remove(this.pn);
      }
    }

    /// <summary>
    /// Starts a drag from the board on a single left press while no other drag is in progress. The
    /// hit test tries a connector first, then a unit; for a unit it drags the whole selection if
    /// there is one, otherwise the single selected unit.
    /// </summary>
    private void pn_MouseDown(object? sender, MouseEventArgs e)
    {
      if (e.Button != MouseButtons.Left) {
        return;
      }

      if ((this.pn.DraggingState == DragEnum.None) || (this.pn.DraggingState == DragEnum.PrepareUnitMoveDisabled)) {
        if (e.Clicks == 2)
        {
          return;
        }

        PointF tableCoords = this.pn.PlantView.TableCoords(e.X, e.Y);
        if (this.pn.PlantView.SelectConnector(tableCoords.X, tableCoords.Y) != null)
        {
          var pocket = new DropDrawingboardObjectArgs(this.pn.PlantView.SelectedConn);
          this.pn.DoDragDrop(pocket, DragDropEffects.All);
        }
        else if (this.pn.PlantView.SelectUnit(tableCoords.X, tableCoords.Y, false) != null) {
          if (this.pn.PlantView.SelectedUnits.Any()) {
            var pocket = new DropDrawingboardObjectArgs(this.pn.PlantView.SelectedUnits);
            this.pn.DoDragDrop(pocket, DragDropEffects.All);
          } else if (this.pn.PlantView.Selected != null) {
            var pocket = new DropDrawingboardObjectArgs(this.pn.PlantView.Selected);
            this.pn.DoDragDrop(pocket, DragDropEffects.All);
          }
        }
      }
    }

    /// <summary>
    /// Only a successful load is forwarded to each tab, together with the global engine.
    /// </summary>
    public void OnModelLoaded(object? sender, ModelLoadedArgs e)
    {
      if (!e.Success) {
        return;
      }

      foreach (GeneralEquationTab pt in tc.TabPages) {
        pt.OnSuccessfulModelLoad(GSE.Engine);
      }
    }

    /// <summary>
    /// Re-applies the project's splitter ratios each time the panel becomes visible, once Init has
    /// stored a table.
    /// </summary>
    void Monitor_VisibleChanged(object? sender, EventArgs e)
    {
      if (this.Visible && _table != null) {
        this.fp.VerticalSplit = _table.Project.VerticalSplitterPercentagle;
        this.fp.HorizontalSplit = _table.Project.HorizontalSplitterPercentagle;
      }
    }

    /// <summary>
    /// A right click selects the tab under the cursor and opens the delete and rename menu there.
    /// </summary>
    private void tc_MouseClick(object? sender, MouseEventArgs e)
    {
      if (e.Button == MouseButtons.Right) {
        for (int i = 0; i < tc.TabCount; i++) {
          if (tc.GetTabRect(i).Contains(e.Location)) {
            tc.SelectTab(i, false);
            tabsContextMenu.Show(tc, e.Location);
          }
        }
      }
    }

    /// <summary>
    /// Disposes each page's control before removing the pages, unlike ClearPages, which removes
    /// them without disposing.
    /// </summary>
    public void ClearControl()
    {
      foreach (ITCPage page in tc.TabPages) {
        page.ITCPage_Control.Dispose();
      }
      tc.TabPages.Clear();
      tc.SelectTab(-1, false);
    }

    /// <summary>
    /// Writes the opening tag, each tab two spaces deeper than tab, then the closing tag; tabs are
    /// written in tab order.
    /// </summary>
    public void ObjectXML(IStringBuilder sbuilder, string tab)
    {
      sbuilder.Append(tab);

      ProjectXmlHelper.StartXmlTag(sbuilder, "PlantWide");
      sbuilder.Append(">\n");

      foreach (GeneralEquationTab pt in tc.TabPages) {
        pt.ObjectXML(sbuilder, tab + "  ");
      }

      ProjectXmlHelper.CloseXmlTag(sbuilder, "PlantWide");
    }

    /// <summary>
    /// Each child is loaded in its own try block, so one bad element is reported and logged and
    /// loading continues with the next one.
    /// </summary>
    public void FromXML(XmlNode node)
    {
      foreach (XmlNode childNode in node.ChildNodes) {
        GeneralEquationTab? gt = null;
        try {
          if (childNode.Name == "generalequation") {
            string scheme = ProjectXmlHelper.ReadParamString(childNode, "scheme", "");
            // CreateTabFromScheme adds the tab through the undo manager before its content is
            // read; an unknown scheme gives null and nothing is loaded into it.
            gt = CreateTabFromScheme(scheme);

            if (gt != null) {
              gt.FromXML(childNode);
            }

            // SRT tabs get the upper operand of their root division set to M_XTSSforSRT after
            // loading.
            if (scheme == "SRT")
            {
              ((gt.Chart.RootElement as EqDivision).Upper).SetParameters(["M_XTSSforSRT"]);
            }
            else if (scheme == "CONTROLLER")
            {
              // A controller tab is kept only when its controller target resolves to a unit, which
              // then points back at the tab; otherwise the tab is removed, any control data entry
              // on the MV unit is removed and the chart's events are unregistered.
              var ct = gt.Chart.RootElement as EqController;
              if (ct == null || ct.Controller == null || ct.Controller.Target == null || ct.Controller.Target.Unit == null) {
                tc.RemoveTab(gt);
                if (ct.MV != null && ct.MV.Target != null && ct.MV.Target.Unit != null)
                {
                  ct.MV.Target.Unit.ControlData.Remove(ct.GetParameter(0), gt.Chart);
                }
                 gt.Chart.UnregisterEvents();
              }
              else
              {
                ct.Controller.Target.Unit.PlantwideOwner = gt;
              }

            }
            else if (scheme == "CALCULATION")
            {
              // Calculation tabs follow the same target check as controllers, without the MV
              // cleanup.
              var ct = gt.Chart.RootElement as EqCalc;
              if (ct == null || ct.Controller == null || ct.Controller.Target == null || ct.Controller.Target.Unit == null) {
                tc.RemoveTab(gt);
              }
              else
              {
                ct.Controller.Target.Unit.PlantwideOwner = gt;
              }
            }
          } else {
            _table.Project.ErrorManager.AddError(BasicErrorTypes.Error, LanguageSupport.Instance().Translate("@PROJECTISSUES_UNKNOWNPLANTWIDE", childNode.Name), LanguageSupport.Instance().Translate("@PROJECTISSUES_UNKNOWNPLANTWIDE_SUGGESTION"), Constants.IssuePriorities.PlantWide);
          }
        }
        catch (Exception e) {
          // Fallback name for an error that happens before a tab exists.
          string eqName = "a plantwide equation";
          if (gt != null) {
            eqName = gt.Title;
            tc.RemoveTab(gt);
          }
          _table.Project.ErrorManager.AddError(BasicErrorTypes.Error, $"could not load {eqName} in plantwide", "", Constants.IssuePriorities.PlantWide);
          GSE.Logger.LogException(e);
        }
      }
    }

    /// <summary>
    /// Matches on the displayed tab text.
    /// </summary>
    private bool ContainsTabWithTitle(string name)
    {
      foreach (GeneralEquationTab pt in tc.TabPages) {
        if (pt.Text == name) {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Matches on SumoName; CreateTabFromScheme uses it to pick an unused numbered name.
    /// </summary>
    private bool ContainsTabWithSumoName(string name)
    {
      foreach (GeneralEquationTab pt in tc.TabPages) {
        if (pt.SumoName == name) {
          return true;
        }
      }
      return false;
    }

    public List<GeneralEquationTab> GetPages()
    {
      var pages = new List<GeneralEquationTab>();
      foreach (GeneralEquationTab page in this.tc.TabPages) {
        pages.Add(page);
      }
      return pages;
    }

    /// <summary>
    /// Removes the pages without disposing their controls.
    /// </summary>
    public void ClearPages()
    {
      this.tc.TabPages.Clear();
    }

    /// <summary>
    /// Lays the hidden text box exactly over the selected tab's header, fills it with the tab text
    /// and selects all of it; the commit happens in tb_renametab_KeyPress.
    /// </summary>
    private void mi_rename_Click(object? sender, EventArgs e)
    {
      if (tc.SelectedTab != null)
      {
        int index = tc.SelectedIndex;
        Rectangle tabRect = tc.GetTabRect(index);
        tb_renametab.Left = tabRect.Left;
        tb_renametab.Top = tabRect.Top;
        tb_renametab.Width = tabRect.Width;
        tb_renametab.Height = tabRect.Height;
        tb_renametab.Text = tc.SelectedTab.Text;
        tb_renametab.Visible = true;
        tb_renametab.Focus();
        tb_renametab.SelectionStart = 0;
        tb_renametab.SelectionLength = tb_renametab.Text.Length;
      }
    }

    private void tb_renametab_KeyPress(object? sender, KeyPressEventArgs e)
    {
      // Enter renames through an undoable command only when the text is not blank; blank text just
      // closes the box.
      if (e.KeyChar == '\r') {
        if (tc.SelectedTab != null && !string.IsNullOrWhiteSpace(tb_renametab.Text)) {
          UndoManager.Instance.Execute(new RenamePlantwideTabCommand(_table.Project, this, tc.SelectedTab as GeneralEquationTab, tb_renametab.Text));
        }
        e.Handled = true;
        tb_renametab.Visible = false;
        pn_table.Refresh();
      } else if (e.KeyChar == '\x1b') {
        tb_renametab.Visible = false;
        e.Handled = true;
        pn_table.Refresh();
      }
    }

    private void mi_delete_Click(object? sender, EventArgs e)
    {
      // check if this is a controller or calc tab, if so, we need to remove the pu from the flowsheet
      var eq = tc.SelectedTab as GeneralEquationTab;
      // p stays null for tabs of any other scheme, which then take the plain delete path.
      ProcUnit? p = null;
      if (eq.Chart.Scheme == "CONTROLLER") {
        p = (eq.Chart.RootElement as EqController).Controller.Target?.Unit;
      } else if (eq.Chart.Scheme == "CALCULATION") {
        p = (eq.Chart.RootElement as EqCalc).Controller.Target?.Unit;
      }
      // A tab bound to a plant unit is handled by removing that unit from the global drawing
      // board, not by deleting the tab here.
      if (p != null) {
        GSE.DrawingBoard.PlantView.Remove(p);
      } else {
        // Listener work from TabBeingDeleted and the tab deletion run in one group, so one undo
        // restores both.
        UndoManager.Instance.BeginGroupCommandExecution(new GroupCommand());
        TabBeingDeleted.Invoke(this, eq.Chart);
        UndoManager.Instance.Execute(new DeletePlantwideTabCommand(_table.Project, this, (GeneralEquationTab)tc.SelectedTab));
        UndoManager.Instance.FinishGroupCommandExecution();
        tc.RefreshButtons();
        // Warning: Do not try grabbing fields on tc.TabPages[tc.SelectedIndex]. The instance will be gone by then.
      }
    }

    /// <summary>
    /// A left double click inside the tab-button strip selects the tab under the cursor and starts
    /// a rename.
    /// </summary>
    private void tc_MouseDoubleClick(object? sender, MouseEventArgs e)
    {
      if (e.Button != MouseButtons.Left) {
        return;
      }

      if (e.Location.X >= tc.UIButtonStartX && e.Location.X <= tc.UIButtonEndX) {
        for (int i = 0; i < tc.TabCount; i++) {
          if (tc.GetTabRect(i).Contains(e.Location)) {
            tc.SelectTab(i, false);
            mi_rename_Click(sender, e);
            return;
          }
        }
      }
    }

    internal void bt_plantwide_Click(object? sender, EventArgs e)
    {
      // Starts the path returned by the project as a process.
      Process.Start(_table.Project.GetPlantWideCodeFilePathInvariant());
    }

    /// <summary>
    /// Stores the ratios on the project, where Init and Monitor_VisibleChanged read them back.
    /// </summary>
    private void fp_SplitterMoved(object? sender, EventArgs e)
    {
      _table.Project.HorizontalSplitterPercentagle = fp.HorizontalSplit;
      _table.Project.VerticalSplitterPercentagle = fp.VerticalSplit;
    }

    public void DPIChanged(object? sender, SumoGUITools.Support.DPIChangedEventArgs e)
    {
      // Tab buttons are 16 units high scaled by DPI; at a scale of 1.5 this gives 24.
      tc.ButtonHeight = (int)(Constants.DPI.DPIScale * 16f);
      this.pn_left.UpdateLayout();
    }

    /// <summary>
    /// Returns null for an unknown scheme. The name is the scheme's Name plus the smallest integer
    /// from 1 not used as a SumoName: with X1 and X2 taken it gives X3, and with only X2 taken it
    /// gives X1.
    /// </summary>
    private GeneralEquationTab CreateTabFromScheme(string schemeName, bool addIt = true)
    {
      var scheme = SchemeStore.GetScheme(schemeName);
      if (scheme == null) {
        return null;
      }
      string orgName = scheme.Name;
      int index = 1;
      while (ContainsTabWithSumoName(orgName + index)) {
        index += 1;
      }

      var tabName = orgName + index;

      var tab = scheme.CreateEq(_table.Project, tabName);
      // Stores the requested key on the chart; tab selection, drag and drop, delete and loading
      // all branch on it.
      tab.Chart.Scheme = schemeName;

      // Callers pass false when they must add the tab themselves later inside their own undo
      // group.
      if (addIt)
      {
        UndoManager.Instance.Execute(new CommandAddEquationTab(_table.Project, tab, tc));
      }

      return tab;
    }

    // hrt
    private void bt_hrt_Click(object? sender, EventArgs e)
    {
      CreateTabFromScheme("HRT", true);
    }

    // srt
    private void bt_srt_Click(object? sender, EventArgs e)
    {
      CreateTabFromScheme("SRT", true);
    }

    // sum
    private void bt_sum_Click(object? sender, EventArgs e)
    {
      CreateTabFromScheme("SUM");
    }

    // ratio
    private void bt_ratio_Click(object? sender, EventArgs e)
    {
      CreateTabFromScheme("RATIO");
    }

    // advanced ratio
    private void bt_advratio_MouseClick(object? sender, MouseEventArgs e)
    {
      // Bound to MouseClick in InitializeComponent, unlike the Click-bound creation buttons.
      CreateTabFromScheme("ADVRATIO");
    }

    // map
    private void bt_map_Click(object? sender, EventArgs e)
    {
      CreateTabFromScheme("MAP");
    }

    // flowdependence
    private void bt_flowdependence_Click(object? sender, EventArgs e)
    {
      CreateTabFromScheme("FLOWDEPENDENCE");
    }

    /// <summary>
    /// Copies the palette prototype from the button's Tag into the plant, links unit and tab both
    /// ways, titles the tab after the unit, stacks the unit under the previous one, binds the
    /// controller to the unit's MV and adds the tab.
    /// </summary>
    private void ControllerButton_Click(object? sender, EventArgs e)
    {
      var pu = (sender as SimulateButton).Tag as ProcUnit;
      // Group stuff, otherwise the unit will snap back when placed during undo/redo
      UndoManager.Instance.BeginGroupCommandExecution(new GroupCommand());
      // The tab is not added yet, so its addition joins this group as the last command.
      var tab = CreateTabFromScheme("CONTROLLER", false);
      var npu = _table.AddUnit(pu, false);
      npu.PlantwideOwner = tab;
      tab.Title = npu.VisibleName;
      if (_lastPlacedController == null) {
        // The first controller is stacked under the table's plantwide unit.
        _lastPlacedController = _table.Plantwide;
      }
      // New Y is the previous Y plus 30 plus half of both heights: previous at Y 200 with height
      // 40 and a new unit of height 20 gives Y 260, with X unchanged.
      npu.Location = new PointF(_lastPlacedController.Location.X, _lastPlacedController.Location.Y + 30f + ((_lastPlacedController.Height + npu.Height) / 2f));
      _lastPlacedController = npu;
      var controller = tab.Chart.RootElement as EqController;
      GSE.UnitExpander.UpdateUnitCode(_table, npu);
      var unitOrPort = new EqUnitOrPort(npu, controller.Controller, tab.Chart);
      unitOrPort.SetParameters("MV");
      UndoManager.Instance.Execute(new SetTargetEqDropAreaCommand(_table.Project, unitOrPort, controller.Controller, tab.Chart));
      UndoManager.Instance.Execute(new CommandAddEquationTab(_table.Project, tab, this.tc));
      UndoManager.Instance.FinishGroupCommandExecution();
      this.Refresh();
    }

    /// <summary>
    /// Like ControllerButton_Click, but with no 30 gap, no fallback to the plantwide unit and a
    /// target with no variable; the first unit placed keeps the location AddUnit gave it. Example:
    /// previous at Y 260 with height 20 and a new unit of height 20 gives Y 280.
    /// </summary>
    private void CalcButton_Click(object? sender, EventArgs e)
    {
      var pu = (sender as SimulateButton).Tag as ProcUnit;
      UndoManager.Instance.BeginGroupCommandExecution(new GroupCommand());
      var npu = _table.AddUnit(pu, false);
      GSE.UnitExpander.UpdateUnitCode(_table, npu);
      var tab = CreateTabFromScheme("CALCULATION", false);
      tab.Title = npu.VisibleName;
      npu.PlantwideOwner = tab;
      if (_lastPlacedController != null) {
        npu.Location = new PointF(_lastPlacedController.Location.X, _lastPlacedController.Location.Y + ((_lastPlacedController.Height + npu.Height) / 2f));
      }

      _lastPlacedController = npu;
      var calc = tab.Chart.RootElement as EqCalc;
      var unitOrPort = new EqUnitOrPort(npu, calc.Controller, tab.Chart);
      unitOrPort.SetParameters(Constants.Equations.NoVariable);
      UndoManager.Instance.Execute(new SetTargetEqDropAreaCommand(_table.Project, unitOrPort, calc.Controller, tab.Chart));
      UndoManager.Instance.Execute(new CommandAddEquationTab(_table.Project, tab, this.tc));
      UndoManager.Instance.FinishGroupCommandExecution();
      this.Refresh();
    }

    /// <summary>
    /// The visibility of bt_ratio serves as the toggle state for all three math buttons.
    /// </summary>
    private void bt_openMath_MouseClick(object? sender, MouseEventArgs e)
    {
      bool show = !bt_ratio.Visible;
      this.bt_ratio.Visible = show;
      this.bt_sum.Visible = show;
      this.bt_advratio.Visible = show;
      this.pn_left.UpdateLayout();
    }

    /// <summary>
    /// Flips a stored flag and applies it to every controller button; the calculation toggle below
    /// works the same way.
    /// </summary>
    private void bt_openControllers_MouseClick(object? sender, MouseEventArgs e)
    {
      bool show = !this._controllersShown;
      this._controllersShown = show;
      foreach (var bt in _controllerButtons) {
        bt.Visible = show;
      }
      this.pn_left.UpdateLayout();
    }

    private void bt_openCalcs_MouseClick(object? sender, MouseEventArgs e)
    {
      bool show = !this._calcsShown;
      this._calcsShown = show;
      foreach (var bt in _calcButtons) {
        bt.Visible = show;
      }
      this.pn_left.UpdateLayout();
    }

    private void pn_left_Resize(object? sender, EventArgs e)
    {
      GSE.Logger.LogDebug("GUI_OPERATION", "RESIZE: plantwide code pn_left");
      this.pn_left.UpdateLayout();
    }

    /// <summary>
    /// Disposes the designer container, which owns the context menu.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Builds the fixed controls and wires their events; bt_hrt and the per-unit buttons are not
    /// created here. The rename text box sits in pn_table next to the tab control so it can cover a
    /// tab header.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new Container();
      this.tabsContextMenu = new ContextMenuStrip(this.components);
      this.mi_delete = new ToolStripMenuItem();
      this.mi_rename = new ToolStripMenuItem();
      this.bt_plantwide = new SimulateButton();
      this.bt_flowdep = new SimulateButton();
      this.bt_srt = new SimulateButton();
      this.bt_sum = new SimulateButton();
      this.bt_ratio = new SimulateButton();
      this.pn_right = new DyPanel();
      this.lb_variables = new Label();
      this.pn_table = new DyPanel();
      this.tb_renametab = new TextBox();
      this.tc = new DyPanelTC();
      this.fp = new FourPanelControl();
      this.pn_variables = new DyScrollArea();
      this.pn_left = new DyVerticalLayout();
      this.bt_advratio = new SimulateButton();
      this.bt_openMath = new SimulateButton();
      this.bt_map = new SimulateButton();
      this.bt_openCalcs = new SimulateButton();
      this.bt_openControllers = new SimulateButton();
      this.tabsContextMenu.SuspendLayout();
      this.pn_table.SuspendLayout();
      this.fp.SuspendLayout();
      this.pn_variables.SuspendLayout();
      this.pn_left.SuspendLayout();
      this.SuspendLayout();

      // tabsContextMenu
      this.tabsContextMenu.ImageScalingSize = new Size(20, 20);
      this.tabsContextMenu.Items.AddRange(new ToolStripItem[] { this.mi_delete, this.mi_rename });
      this.tabsContextMenu.Name = "tabsContextMenu";
      this.tabsContextMenu.Size = new Size(133, 52);

      // mi_delete
      this.mi_delete.Name = "mi_delete";
      this.mi_delete.Size = new Size(132, 24);
      this.mi_delete.Text = "Delete";
      this.mi_delete.Click += this.mi_delete_Click;

      // mi_rename
      this.mi_rename.Name = "mi_rename";
      this.mi_rename.Size = new Size(132, 24);
      this.mi_rename.Text = "Rename";
      this.mi_rename.Click += this.mi_rename_Click;

      // bt_plantwide
      this.bt_plantwide.BackColor = Color.FromArgb(229, 242, 247);
      this.bt_plantwide.Icon = null;
      this.bt_plantwide.Location = new Point(11, 173);
      this.bt_plantwide.Margin = new Padding(1);
      this.bt_plantwide.Name = "bt_plantwide";
      this.bt_plantwide.Size = new Size(439, 48);
      this.bt_plantwide.TabIndex = 15;
      this.bt_plantwide.Text = "plantwide";
      this.bt_plantwide.Click += this.bt_plantwide_Click;

      // bt_flowdep
      this.bt_flowdep.BackColor = Color.FromArgb(229, 242, 247);
      this.bt_flowdep.Icon = null;
      this.bt_flowdep.Location = new Point(0, 123);
      this.bt_flowdep.Margin = new Padding(1);
      this.bt_flowdep.Name = "bt_flowdep";
      this.bt_flowdep.Size = new Size(439, 48);
      this.bt_flowdep.TabIndex = 14;
      this.bt_flowdep.Text = "flowdep";
      this.bt_flowdep.Click += this.bt_flowdependence_Click;

      // bt_srt
      this.bt_srt.BackColor = Color.FromArgb(229, 242, 247);
      this.bt_srt.Icon = null;
      this.bt_srt.Location = new Point(1, 1);
      this.bt_srt.Margin = new Padding(1);
      this.bt_srt.Name = "bt_srt";
      this.bt_srt.Size = new Size(439, 48);
      this.bt_srt.TabIndex = 11;
      this.bt_srt.Text = "srt";
      this.bt_srt.Click += this.bt_srt_Click;

      // bt_sum
      this.bt_sum.BackColor = Color.FromArgb(229, 242, 247);
      this.bt_sum.Icon = null;
      this.bt_sum.Location = new Point(1, 10);
      this.bt_sum.Margin = new Padding(1);
      this.bt_sum.Name = "bt_sum";
      this.bt_sum.Size = new Size(439, 48);
      this.bt_sum.TabIndex = 12;
      this.bt_sum.Text = "sum";
      this.bt_sum.Click += this.bt_sum_Click;

      // bt_ratio
      this.bt_ratio.BackColor = Color.FromArgb(229, 242, 247);
      this.bt_ratio.Icon = null;
      this.bt_ratio.Location = new Point(1, 20);
      this.bt_ratio.Margin = new Padding(1);
      this.bt_ratio.Name = "bt_ratio";
      this.bt_ratio.Size = new Size(439, 48);
      this.bt_ratio.TabIndex = 13;
      this.bt_ratio.Text = "ratio";
      this.bt_ratio.Click += this.bt_ratio_Click;

      // pn_right
      this.pn_right.AutoVertical = false;
      this.pn_right.BackColor = Color.White;
      this.pn_right.ITCPage_Color = Color.White;
      this.pn_right.Location = new Point(471, 10);
      this.pn_right.Margin = new Padding(4);
      this.pn_right.Name = "pn_right";
      this.pn_right.ShowScrollbars = true;
      this.pn_right.Size = new Size(452, 354);
      this.pn_right.TabIndex = 0;

      // lb_variables
      this.lb_variables.AutoSize = true;
      this.lb_variables.BackColor = Color.White;
      this.lb_variables.Dock = DockStyle.Top;
      this.lb_variables.Font = new Font("Calibri", 9.75f, FontStyle.Regular, GraphicsUnit.Point, (byte)238);
      this.lb_variables.ForeColor = Color.Navy;
      this.lb_variables.Location = new Point(0, 0);
      this.lb_variables.Margin = new Padding(4, 0, 4, 0);
      this.lb_variables.Name = "lb_variables";
      this.lb_variables.Size = new Size(72, 21);
      this.lb_variables.TabIndex = 4;
      this.lb_variables.Text = "variables";

      // pn_table
      this.pn_table.AllowDrop = true;
      this.pn_table.AutoVertical = false;
      this.pn_table.BackColor = Color.White;
      this.pn_table.Controls.Add(this.tb_renametab);
      this.pn_table.Controls.Add(this.tc);
      this.pn_table.ITCPage_Color = Color.White;
      this.pn_table.Location = new Point(471, 374);
      this.pn_table.Margin = new Padding(4);
      this.pn_table.Name = "pn_table";
      this.pn_table.ShowScrollbars = false;
      this.pn_table.Size = new Size(452, 354);
      this.pn_table.TabIndex = 0;

      // tb_renametab
      this.tb_renametab.Location = new Point(4, 4);
      this.tb_renametab.Margin = new Padding(4);
      this.tb_renametab.Name = "tb_renametab";
      this.tb_renametab.Size = new Size(132, 22);
      this.tb_renametab.TabIndex = 1;
      this.tb_renametab.Visible = false;
      this.tb_renametab.KeyPress += this.tb_renametab_KeyPress;

      // tc
      this.tc.AllowDrop = true;
      this.tc.AllowReorder = true;
      this.tc.BackColor = Color.White;
      this.tc.ButtonHeight = 20;
      this.tc.ButtonLineRightMargin = 20;
      this.tc.Dock = DockStyle.Fill;
      this.tc.FirstButtonX = 0;
      this.tc.Location = new Point(0, 0);
      this.tc.Margin = new Padding(4);
      this.tc.Name = "tc";
      this.tc.Padding = new Padding(0, 20, 0, 0);
      this.tc.Size = new Size(452, 354);
      this.tc.TabButtonStyle = TabButtonStyle.Normal;
      this.tc.TabIndex = 1;
      this.tc.TitleMargin = 2f;
      this.tc.MouseClick += this.tc_MouseClick;
      this.tc.MouseDoubleClick += this.tc_MouseDoubleClick;

      // fp
      this.fp.BackColor = Color.White;
      this.fp.Controls.Add(this.pn_table);
      this.fp.Controls.Add(this.pn_variables);
      this.fp.Controls.Add(this.pn_left);
      this.fp.Controls.Add(this.pn_right);
      this.fp.Dock = DockStyle.Fill;
      this.fp.HorizontalSplit = 0.5f;
      this.fp.Location = new Point(0, 0);
      this.fp.Margin = new Padding(4);
      this.fp.MinSize = 50;
      this.fp.Name = "fp";
      this.fp.Size = new Size(933, 738);
      this.fp.TabIndex = 4;
      this.fp.VerticalSplit = 0.5f;

      // pn_variables
      this.pn_variables.AutoHorizontal = true;
      this.pn_variables.AutoHorizontalVal = 0;
      this.pn_variables.AutoVertical = true;
      this.pn_variables.AutoVerticalVal = 0;
      this.pn_variables.BackColor = Color.White;
      this.pn_variables.Controls.Add(this.lb_variables);
      this.pn_variables.ITCPage_Color = Color.White;
      this.pn_variables.Location = new Point(10, 374);
      this.pn_variables.Name = "pn_variables";
      this.pn_variables.ShowScrollbars = false;
      this.pn_variables.Size = new Size(451, 354);
      this.pn_variables.TabIndex = 5;

      // pn_left
      this.pn_left.AutoHorizontal = false;
      this.pn_left.AutoHorizontalVal = 0;
      this.pn_left.AutoScrollMargin = new Size(0, 5);
      this.pn_left.AutoVertical = true;
      this.pn_left.AutoVerticalVal = 0;
      this.pn_left.BackColor = Color.White;
      this.pn_left.Controls.Add(this.bt_advratio);
      this.pn_left.Controls.Add(this.bt_openMath);
      this.pn_left.Controls.Add(this.bt_map);
      this.pn_left.Controls.Add(this.bt_openCalcs);
      this.pn_left.Controls.Add(this.bt_openControllers);
      this.pn_left.Controls.Add(this.bt_plantwide);
      this.pn_left.Controls.Add(this.bt_flowdep);
      this.pn_left.Controls.Add(this.bt_sum);
      this.pn_left.Controls.Add(this.bt_ratio);
      this.pn_left.Controls.Add(this.bt_srt);
      this.pn_left.ITCPage_Color = Color.White;
      this.pn_left.LayoutPaddingBetween = 5;
      this.pn_left.LayoutPaddingLeft = 5;
      this.pn_left.LayoutPaddingRight = 5;
      this.pn_left.Location = new Point(10, 10);
      this.pn_left.Name = "pn_left";
      this.pn_left.ShowScrollbars = false;
      this.pn_left.Size = new Size(451, 354);
      this.pn_left.TabIndex = 1;
      this.pn_left.Resize += this.pn_left_Resize;

      // bt_advratio
      this.bt_advratio.BackColor = Color.FromArgb(229, 242, 247);
      this.bt_advratio.Icon = null;
      this.bt_advratio.Location = new Point(6, 153);
      this.bt_advratio.Margin = new Padding(1);
      this.bt_advratio.Name = "bt_advratio";
      this.bt_advratio.Size = new Size(439, 48);
      this.bt_advratio.TabIndex = 20;
      this.bt_advratio.Text = "advanced ratio";
      this.bt_advratio.MouseClick += this.bt_advratio_MouseClick;

      // bt_openMath
      this.bt_openMath.BackColor = Color.FromArgb(229, 242, 247);
      this.bt_openMath.Icon = null;
      this.bt_openMath.Location = new Point(0, 60);
      this.bt_openMath.Margin = new Padding(1);
      this.bt_openMath.Name = "bt_openMath";
      this.bt_openMath.Size = new Size(439, 48);
      this.bt_openMath.TabIndex = 19;
      this.bt_openMath.Text = "open calculations";
      this.bt_openMath.MouseClick += this.bt_openMath_MouseClick;

      // bt_map
      this.bt_map.BackColor = Color.FromArgb(229, 242, 247);
      this.bt_map.Icon = null;
      this.bt_map.Location = new Point(0, 207);
      this.bt_map.Margin = new Padding(1);
      this.bt_map.Name = "bt_map";
      this.bt_map.Size = new Size(439, 48);
      this.bt_map.TabIndex = 18;
      this.bt_map.Text = "map";
      this.bt_map.Click += this.bt_map_Click;

      // bt_openCalcs
      this.bt_openCalcs.BackColor = Color.FromArgb(229, 242, 247);
      this.bt_openCalcs.Icon = null;
      this.bt_openCalcs.Location = new Point(4, 296);
      this.bt_openCalcs.Margin = new Padding(1);
      this.bt_openCalcs.Name = "bt_openCalcs";
      this.bt_openCalcs.Size = new Size(439, 48);
      this.bt_openCalcs.TabIndex = 17;
      this.bt_openCalcs.Text = "calculations";
      this.bt_openCalcs.MouseClick += this.bt_openCalcs_MouseClick;

      // bt_openControllers
      this.bt_openControllers.BackColor = Color.FromArgb(229, 242, 247);
      this.bt_openControllers.Icon = null;
      this.bt_openControllers.Location = new Point(17, 246);
      this.bt_openControllers.Margin = new Padding(1);
      this.bt_openControllers.Name = "bt_openControllers";
      this.bt_openControllers.Size = new Size(439, 48);
      this.bt_openControllers.TabIndex = 16;
      this.bt_openControllers.Text = "controllers";
      this.bt_openControllers.MouseClick += this.bt_openControllers_MouseClick;

      // PlantWideCode
      this.AutoScaleDimensions = new SizeF(8f, 16f);
      this.AutoScaleMode = AutoScaleMode.Font;
      this.Controls.Add(this.fp);
      this.Margin = new Padding(4);
      this.Name = "PlantWideCode";
      this.Size = new Size(933, 738);
      this.VisibleChanged += this.Monitor_VisibleChanged;
      this.tabsContextMenu.ResumeLayout(false);
      this.pn_table.ResumeLayout(false);
      this.pn_table.PerformLayout();
      this.fp.ResumeLayout(false);
      this.pn_variables.ResumeLayout(false);
      this.pn_variables.PerformLayout();
      this.pn_left.ResumeLayout(false);
      this.ResumeLayout(false);
    }
  }
}
