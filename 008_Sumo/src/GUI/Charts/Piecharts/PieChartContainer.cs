/*
 * A WinForms control that draws a pie chart of slices that are either simulated values bound to
 * engine variables or fixed measured values, and lets the user inspect and edit them with the
 * mouse. Each simulated slice gets its own listener, kept in _simul. RegisterListeners later
 * attaches those listeners to engine variables. The listeners write new values into the slices and
 * set Redraw, and StopUpdate turns that flag into one repaint. Slice additions and engine
 * refreshes run under _modifyLock. ObjectXML and FromXML save and rebuild the slice list, and a
 * right-click selection in _selected feeds the context menu's delete and jump commands.
 */
using Sumo.Engine;
using Sumo.Engine.Interfaces;
using Sumo.GUI.Basic.ToolTips;
using Sumo.GUI.Charts.Piecharts.CustomCharts;
using Sumo.GUI.Charts.Styles;
using Sumo.Logic.Plants;
using Sumo.Logic.Projects;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.Logging;
using Sumo.Support.Undomanager;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Commands = Sumo.GUI.Charts.Piecharts.Commands;


namespace Sumo.GUI.Charts.Piecharts
{
  internal class PieChartContainer : UserControl, IVariablesListenersContainer
  {
    #region Members
    private IContainer components;
    private ContextMenuStrip cm_timeline;
    private ToolStripMenuItem mi_settings;
    private ToolStripMenuItem mi_delete;
    private ToolStripMenuItem mi_jumptounit;
    public SimpleDataStyleMgr Styler = new SimpleDataStyleMgr();

    /// <summary>
    /// Measured slices keyed by their name; Dictionary.Add throws on a repeated key, so a second
    /// measured slice with the same name is not accepted.
    /// </summary>
    protected Dictionary<string, PieData> _measuredSeries = new Dictionary<string, PieData>();
    protected PieChart _chart = new PieChart();
    /// <summary>
    /// Units owning simulated slices, filled in AddSimulatedParameter; a HashSet holds each unit
    /// once.
    /// </summary>
    protected HashSet<ProcUnit> _referencedUnits = new HashSet<ProcUnit>();
    protected HashSet<Connector> _referencedConnectors = new HashSet<Connector>();
    public AlriBex.Support.Lock _modifyLock = new AlriBex.Support.Lock();
    /// <summary>
    /// The pool that is actually attached to the engine; RegisterListeners clears and refills it
    /// from _simul.
    /// </summary>
    private IVariablesListenersCollection _simulatedListeners = new ListenersPool();
    /// <summary>
    /// Each simulated slice maps to its own listener, built once in AddSimulatedParameter or
    /// AddSerie. RegisterListeners only attaches slices found here.
    /// </summary>
    private Dictionary<PieData, IVariablesListener> _simul = new Dictionary<PieData, IVariablesListener>();
    /// <summary>
    /// ToList builds a new list, so changing the returned list does not change _measuredSeries.
    /// </summary>
    public List<string> MeasuredSeries
    {
      get { return _measuredSeries.Keys.ToList(); }
    }
    /// <summary>
    /// Set by the listeners when values arrive; StopUpdate repaints only while it is true and then
    /// resets it.
    /// </summary>
    public bool Redraw { get; set; }
    public PieChart Chart
    {
      get { return _chart; }
    }
    #endregion

    #region Contructor and Init
    public PieChartContainer()
    {
      InitializeComponent();
      // Double buffering matters here because MouseMoveHandler calls Refresh on every mouse move.
      DoubleBuffered = true;
      SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
      Redraw = true;
      // config event that is triggered when units system is changed
      UnitConverter.MasterInstance.CurrentUnitSystemChanged.RegisterProject(MasterInstance_CurrentUnitSystemChanged);

      LanguageSupport.Instance().AddControl(mi_jumptounit, LanguageSupport.MenuItemText, "@TR_TIMECHART_CONTEXT_TIMELINE_JUMPTOUNIT");
      LanguageSupport.Instance().AddControl(mi_delete, LanguageSupport.MenuItemText, "@TR_TIMECHART_CONTEXT_TIMELINE_DELETE");
    }

    private void MasterInstance_CurrentUnitSystemChanged(object sender, EventArgs e)
    {
      Refresh();
    }
    #endregion


    #region Series

    /// <summary>
    /// Copies the chart settings, then rebuilds the slices through the Add methods so the copy gets
    /// its own PieData objects and listeners. Every slice with a Reference is added again as
    /// simulated, and every entry of _measuredSeries is added again as measured.
    /// </summary>
    public virtual object Clone()
    {
      var t = new PieChartContainer();
      _chart.CloneTo(t.Chart);
      // Emptied so that the copy holds only the slices added by the two loops below.
      t._chart.Data.Clear();

      foreach (var ch in _chart.Data)
      {
        if (ch.Reference != null)
        {
          t.AddSimulatedParameter(ch.Reference, ch.Value);
        }
      }
      foreach (var ch in _measuredSeries.Keys)
      {
        t.AddMeasuredParameter(ch, _measuredSeries[ch].Value);
      }
      return t;
    }

    /// <summary>
    /// Updates parameters from the engine
    /// </summary>
    /// <param name="engine"></param>
    public virtual void UpdateFromEngine(ProtoEngine engine)
    {
      // Measured slices have no Reference and are left unchanged; each simulated one re-reads its
      // variable and recomputes both of its names.
      _modifyLock.Protect(delegate
      {
        foreach (var s in _chart.Data)
        {
          if (s.Reference != null)
          {
            s.Reference.UpdateFromEngine(engine);
            s.Name = s.Reference.GetIndexedSumoName();
            s.FormattedName = s.Reference.ComputeFormattedName();
          }
        }
      });
    }
    #endregion

    #region Chart manipulation & getters
    protected virtual IVariablesListener GetNewVariableListener(PieData tl)
    {
      return new PieDataListener(this, tl);
    }


    /// <summary>
    /// Builds a slice for the variable, gives it the next Styler color and its own listener in
    /// _simul, adds it to the chart and records the owning unit and connector. The listener is not
    /// attached to the engine here; that happens in RegisterListeners. FromXML passes the saved
    /// value as initvalue, so the slice shows that value before any simulation runs.
    /// </summary>
    public PieData AddSimulatedParameter(VariableItem reference, double initvalue = 0)
    {
      return _modifyLock.Protect(delegate
      {
        var t = new PieData();
        t.Parent = _chart;
        t.Reference = reference;
        t.Name = reference.GetIndexedSumoName();
        t.FormattedName = t.Reference.ComputeFormattedName();
        t.Color = Styler.GetNextStyle();
        // GetNewVariableListener is virtual, so a subclass can change the listener type used for
        // new slices.
        _simul[t] = GetNewVariableListener(t);
        t.Value = initvalue;

        addSerieToChart(t);

        if (reference.OwnerUnit != null && !_referencedUnits.Contains(reference.OwnerUnit))
        {
          _referencedUnits.Add(reference.OwnerUnit);
        }

        if (reference.OwnerConnector != null && !_referencedConnectors.Contains(reference.OwnerConnector))
        {
          _referencedConnectors.Add(reference.OwnerConnector);
        }
        return t;
      });
    }

    private void OwnerConnector_NameChanged(object sender, EventArgs e)
    {
      //connector name has changed => the series names also need to be changed

      foreach (PieData v in _chart.Data)
      {
        // Compared by reference, so only slices owned by this exact connector object are renamed.
        if (v.Reference != null && v.Reference.OwnerConnector == sender)
        {
          v.Name = v.Reference.GetIndexedSumoName();
          v.FormattedName = v.Reference.ComputeFormattedName();
        }
      }
    }

    private void OwnerUnit_NameChanged(object sender, EventArgs e)
    {
      //unit name has changed => the series names also need to be changed

      foreach (PieData v in _chart.Data)
      {
        // Same reference test as for connectors, applied to the owning unit.
        if (v.Reference != null && v.Reference.OwnerUnit == sender)
        {
          v.Name = v.Reference.GetIndexedSumoName();
          v.FormattedName = v.Reference.ComputeFormattedName();
        }
      }
    }

    /// <summary>
    /// Every add path ends here; Refresh is called only after the locked block has returned.
    /// </summary>
    private void addSerieToChart(PieData s)
    {
      _modifyLock.Protect(delegate
      {
        _chart.Data.Add(s);
        s.Parent = _chart;
      });

      Refresh();
    }

    /// <summary>
    /// A measured slice has no Reference, which is how ObjectXML, Clone and UpdateFromEngine tell
    /// it apart from a simulated one. A duplicate name makes Add throw before the slice reaches the
    /// chart.
    /// </summary>
    protected PieData AddMeasuredParameter(string name, double value)
    {
      var t = new PieData();
      t.Parent = _chart;
      t.Name = name;
      t.Value = value;
      _measuredSeries.Add(name, t);
      addSerieToChart(t);
      return t;
    }
    /// <summary>
    /// Clears the chart's slice list, _measuredSeries and _simul; the referenced unit and
    /// connector sets keep their entries.
    /// </summary>
    public void Clear()
    {
      Chart.Data.Clear();
      _measuredSeries.Clear();
      _simul.Clear();
    }



    /// <summary>
    /// Only the first slice with that Name is recolored; an unknown name is ignored.
    /// </summary>
    public void SetParameterColor(string name, Color color)
    {
      var t = ContainsParameter(name);
      if (t != null)
      {
        t.Color = color;
      }
    }
    public void SetParameterSimulatedData(string name, double time, double value)
    {
      doSetParameterData(name, time, value);
    }
    /// <summary>
    /// time is not used; a slice holds one number, so each call overwrites the previous value.
    /// </summary>
    private void doSetParameterData(string name, double time, double value)
    {
      var t = ContainsParameter(name);
      if (t != null)
      {
        t.Value = value;
      }
    }

    /// <summary>
    /// Linear search by Name; returns the first match, or null when none matches.
    /// </summary>
    public PieData ContainsParameter(string name)
    {
      foreach (PieData ch in _chart.Data)
      {
        if (ch.Name == name)
        {
          return ch;
        }
      }
      return null;
    }
    #endregion

    #region Painting and Mouse handling
    /// <summary>
    /// Shows the chart's text for the point under the cursor in a tooltip whose box reaches 5
    /// pixels around the pointer, moves it while it stays visible, hides it when there is no text,
    /// and repaints on every move.
    /// </summary>
    private void MouseMoveHandler(object sender, MouseEventArgs e)
    {
      string info = _chart.Pointing(e.X, e.Y);
      if (!String.IsNullOrEmpty(info))
      {
        if (ToolTipWindow.IsVisible)
        {
          ToolTipWindow.UpdateToolTip("", info);
          ToolTipWindow.UpdateToolTipPosition(e.X - 5, e.Y - 5, e.X + 5, e.Y + 5, e.X, e.Y);
        }
        else
        {
          ToolTipWindow.ShowToolTip("", info, e.X - 5, e.Y - 5, e.X + 5, e.Y + 5, e.X, e.Y);
        }
      }
      else
      {
        if (ToolTipWindow.IsVisible)
        {
          ToolTipWindow.HideToolTip();
        }
      }
      Refresh();
    }

    /// <summary>
    /// A left double-click on the legend's open/close box toggles the legend. Otherwise it toggles
    /// the visibility of the first slice whose legend checkbox contains the point.
    /// </summary>
    private void MouseDoubleClickHandler(object sender, MouseEventArgs e)
    {

      if (e.Button == MouseButtons.Left)
      {
        if (_chart.Legend.OpenClose.Contains(e.X, e.Y))
        {
          _chart.Legend.Open = !_chart.Legend.Open;
          return;
        }

        foreach (PieData rData in _chart.Data)
        {
          if (rData.LegendCheckbox.Contains(e.Location))
          {
            rData.Visible = !rData.Visible;
            Refresh();
            return;
          }
        }
      }

    }

    public delegate void ParameterActionPossible(Object myObject, List<int> myArgs);

    /// <summary>
    /// Rebuilds the engine subscriptions from scratch. A slice is attached only if it has a
    /// listener in _simul, a Reference, and a variable present in the engine's table; all other
    /// slices are skipped. An array element is keyed as FullName(index), so a variable X with
    /// ArrayIndex 2 is listened to as "X(2)"; a negative index means a scalar. simStart is passed
    /// on to the pool.
    /// </summary>
    public void RegisterListeners(bool simStart)
    {
      // Cleared first so that calling this method again does not add each listener a second time.
      _simulatedListeners.Clear();
      foreach (PieData d in _chart.Data)
      {
        if (_simul.ContainsKey(d) && d.Reference != null && GSE.Engine.Core.Variables.ContainsKey(d.Reference.FullName))
        {
          Variable v = GSE.Engine.Core.Variables[d.Reference.FullName];
          if (d.Reference.ArrayIndex >= 0)
          {
            _simulatedListeners.AddListener(string.Format("{0}({1})", v.FullName, d.Reference.ArrayIndex), _simul[d]);
          }
          else
          {
            _simulatedListeners.AddListener(v.FullName, _simul[d]);
          }

        }
      }
      _simulatedListeners.RegisterListeners(simStart);
    }

    public bool IsRegistered
    {
      get { return _simulatedListeners.IsRegistered; }
    }
    public void UnregisterListeners()
    {
      _simulatedListeners.UnregisterListeners();
    }
    /// <summary>
    /// Adds a series for pie chart
    /// </summary>
    /// <param name="series"></param>
    public void AddSeries(List<PieData> series)
    {
      foreach (var td in series)
      {
        AddSerie(td);
      }
    }
    public void AddSerie(PieData serie)
    {
      // Keyed by slice Name rather than the variable full name; also entered in _simul, so
      // RegisterListeners attaches it again on the next rebuild.
      var listener = new PieDataListener(this, serie);
      _simul[serie] = listener;
      _simulatedListeners.AddListener(serie.Name, listener);
      addSerieToChart(serie);
    }


    public void StartUpdate()
    {
    }

    /// <summary>
    /// Called after a batch of values. It repaints once if any listener set Redraw, and only while
    /// the control is visible. Redraw is reset even when the control is hidden, so a hidden chart
    /// skips that repaint.
    /// </summary>
    public void StopUpdate()
    {
      if (Redraw)
      {
        Redraw = false;
        if (Visible)
        {
          Refresh();
        }
      }
    }

    /// <summary>
    /// Writes one element per slice, tagged simulated_serie when the slice has a Reference and
    /// measured_serie otherwise, opened and closed with no content. The root element has no
    /// autoscale attribute, so FromXML keeps the chart's current AutoScale when it reads this
    /// output.
    /// </summary>
    public virtual void ObjectXML(IStringBuilder sbuilder, string tab)
    {
      sbuilder.Append(tab + "<piechart title=\"\">\n");
      foreach (var ch in _chart.Data)
      {
        string name = null;
        if (ch.Reference != null)
        {
          name = "simulated_serie";
        }
        else
        {
          name = "measured_serie";
        }

        sbuilder.Append(tab + "  <" + name);
        ProjectXmlHelper.AddXmlParam(sbuilder, "name", ch.Name);
        // A measured slice is saved with index -1, the same value FromXML uses as its default.
        ProjectXmlHelper.AddXmlParam(sbuilder, "arrayindex", ch.Reference == null ? "-1" : ch.Reference.ArrayIndex.ToString());
        ProjectXmlHelper.AddXmlParam(sbuilder, "color22", DConv.ColorToHex4(ch.Color));
        ProjectXmlHelper.AddXmlParam(sbuilder, "value", ch.Value.ToString());
        // Written under "unit", which FromXML reads back; a missing conversion is saved as "?".
        ProjectXmlHelper.AddXmlParam(sbuilder, "unit", ch.UnitConversion == null ? "?" : ch.UnitConversion.InCodeUnit);
        if (ch.Reference != null)
        {
          ProjectXmlHelper.AddXmlParam(sbuilder, "sumopath", ch.Reference.FullName);
        }
        sbuilder.Append(">\n");
        sbuilder.Append(tab + "  </" + name + ">");
      }
      sbuilder.Append(tab + "</piechart>\n");
    }

    /// <summary>
    /// Appends slices to whatever the chart already holds, without clearing it first. Child
    /// elements with other names are ignored.
    /// </summary>
    public virtual void FromXML(XmlNode node)
    {
      _chart.AutoScale = ProjectXmlHelper.ReadParamBool(node, "autoscale", _chart.AutoScale);
      foreach (XmlNode prc in node.ChildNodes)
      {
        string paramname = null;
        int arrayIndex = -1;
        switch (prc.Name)
        {
          case "simulated_serie":
            {
              paramname = ProjectXmlHelper.ReadParamString(prc, "name", string.Empty);
              string sumoname = paramname;
              arrayIndex = ProjectXmlHelper.ReadParamInt(prc, "arrayindex", -1);
              // The saved name may carry an index suffix. It is cut at the first '(' to get the
              // variable name, and the index comes from the arrayindex attribute instead: "A.B(3)"
              // gives "A.B" with arrayindex 3.
              int arrayStart = paramname.IndexOf('(');
              if (arrayStart >= 0)
              {
                sumoname = paramname.Substring(0, arrayStart);
              }
              var variableItem = VariableItem.Create(null, GSE.WorkingTable, sumoname);
              // A variable the working table does not know is reported as a warning that names the
              // parent element's name attribute (or "(null)"), and is then skipped, so loading
              // goes on with the next element.
              if (variableItem.Type == VariableType.Undefined)
              {
                GSE.Project.ErrorManager.AddError(BasicErrorTypes.Warning, LanguageSupport.Instance().Translate("@PROJECTISSUES_TIMELINEMISSING", node.ParentNode.Attributes["name"] == null ? "(null)" : node.ParentNode.Attributes["name"].Value, prc.Attributes["name"].Value), LanguageSupport.Instance().Translate("@PROJECTISSUES_TIMELINEMISSING_SUGGESTION"), Constants.IssuePriorities.Chart);
                continue;
              }
              variableItem.ArrayIndex = arrayIndex;
              var pdata = AddSimulatedParameter(variableItem, ProjectXmlHelper.ReadParamDouble(prc, "value"));
              // The stored color replaces the Styler color set in AddSimulatedParameter; when the
              // attribute is missing, the Styler color stays.
              pdata.Color = ProjectXmlHelper.ReadParamColor(prc, "color22", pdata.Color);
              pdata.UnitConversion = UnitConverter.MasterInstance.GetConversion(ProjectXmlHelper.ReadParamString(prc, "unit", "?"), 
              "!!SystemDefault!!");
            }
            break;
          case "measured_serie":
            {
              paramname = ProjectXmlHelper.ReadParamString(prc, "name", string.Empty);
              var pdata = AddMeasuredParameter(paramname, ProjectXmlHelper.ReadParamDouble(prc, "value"));
              pdata.Color = ProjectXmlHelper.ReadParamColor(prc, "color22", pdata.Color);
            }
            break;
        }
      }
    }
    #endregion

    #region Event handler
    private void TimeChart_Paint(object sender, PaintEventArgs e)
    {
      try
      {
        Graphics graphics = e.Graphics;
        graphics.TextRenderingHint = TextRenderingHint.AntiAlias;
        graphics.SmoothingMode = SmoothingMode.AntiAlias;
        // TimeChart_Resize sizes the pie to 70% of the width left beside a 150-pixel legend strip
        // and 70% of the height; Paint gets 15% of each, half of the remaining 30%. For the
        // 511x298 design size: 361 wide, pie 252.7x208.6, offsets 54.15 and 44.7.
        _chart.Paint(graphics, (Width - 150) * 0.15f, Height * 0.15f);
        _chart.Legend.PaintFromRight(graphics, Width, 0, true);
      }
      catch (Exception ex)
      {
        GSE.Logger.LogException(ex);
      }
    }


    private void TimeChart_Resize(object sender, EventArgs e)
    {
      try
      {
        GSE.Logger.LogDebug("GUI_OPERATION", string.Format("RESIZE: piechart"));
        if (_chart != null)
        {
          _chart.Width = (Width - 150) * 0.7f;
          _chart.Height = Height * 0.7f;
          Refresh();
        }
      }
      catch (Exception ex)
      {
        GSE.Logger.LogError("GUI_OPERATION", "Resize Error");
        GSE.Logger.LogException(ex);

        SumoMessageBox.Show("Resize error occured. Please send the log to support@vendor.example (logs are found at View->Directories->Logs)");
      }
    }

    private void TimeChart_Load(object sender, EventArgs e)
    {
      // Runs the resize logic once on load, so the pie has a size before the first paint.
      TimeChart_Resize(sender, e);
    }

    private void TimeChart_VisibleChanged(object sender, EventArgs e)
    {
    }
    #endregion


    /// <summary>
    /// A right-click puts the slice under the pointer into _selected and opens the menu. A hit on a
    /// slice's legend row wins and enables settings; otherwise GetPieDataFromPoint is tried, and no
    /// menu opens if neither finds a slice. A left-click toggles the legend or a slice's
    /// visibility, like the double-click handler.
    /// </summary>
    private void MouseClickHandler(object sender, MouseEventArgs e)
    {
      if (e.Button == MouseButtons.Right)
      {
        // The selection is rebuilt on every right-click, so the menu commands act on the slice
        // that was clicked last.
        _selected.Clear();
        //check legend for series selection 
        foreach (PieData pdata in _chart.Data)
        {
          var t = pdata.LegendPosition;
          // Inclusive bounds test against the slice's legend row rectangle.
          if (pdata.LegendPosition.Left <= e.X)
            if (pdata.LegendPosition.Top <= e.Y)
              if (pdata.LegendPosition.Right >= e.X)
                if (pdata.LegendPosition.Bottom >= e.Y)
                {
                  _selected.Add(pdata);
                  mi_settings.Enabled = true;
                 cm_timeline.Show(System.Windows.Forms.Cursor.Position);
                  return;
                }
        }

        var res = _chart.GetPieDataFromPoint(e.X, e.Y);
        if (res != null)
        {
          _selected.Add(res);
        }

        if (_selected.Count > 0)
        {
          mi_settings.Enabled = _selected.Count == 1;
          cm_timeline.Show(System.Windows.Forms.Cursor.Position);
        }
      }
      else if (e.Button == MouseButtons.Left)
      {
        if (_chart.Legend.OpenClose.Contains(e.X, e.Y))
        {
          _chart.Legend.Open = !_chart.Legend.Open;
          return;
        }

        foreach (PieData rData in _chart.Data)
        {
          if (rData.LegendCheckbox.Contains(e.Location))
          {
            rData.Visible = !rData.Visible;
            Refresh();
            return;
          }
        }
      }
    }

    /// <summary>
    /// Slices the context menu acts on; MouseClickHandler leaves at most one entry in it.
    /// </summary>
    private List<PieData> _selected = new List<PieData>();
    private void mi_settings_Click(object sender, EventArgs e)
    {
    }

    private void mi_delete_Click(object sender, EventArgs e)
    {
      // Removal goes through UndoManager as a command and receives the live _selected list.
      UndoManager.Instance.Execute(new Commands.CommandRemovePieChartParameters(GSE.Project, this, _selected));
    }

    private void mi_jumptounit_Click(object sender, EventArgs e)
    {

      // Only the first selected slice is used, and it must be simulated and owned by a unit;
      // otherwise an information box is shown.
      if ((_selected.Count > 0) && (_selected[0].Reference != null) && (_selected[0].Reference.OwnerUnit != null))
      {
        // Replaces the plant view selection with that unit and raises the selection change before
        // the board jumps to it.
        GSE.DrawingBoard.PlantView.Selected = _selected[0].Reference.OwnerUnit;
        GSE.DrawingBoard.PlantView.ClearUnitSelection();
        GSE.DrawingBoard.PlantView.AddUnitToSelection(GSE.DrawingBoard.PlantView.Selected);
        GSE.DrawingBoard.PlantView.Ev_SelectionChanged(false);
        GSE.DrawingBoard.JumpToUnit(GSE.DrawingBoard.PlantView.Selected);
      }
      else
      {
        SumoMessageBox.Show(LanguageSupport.Instance().Translate("@TR_PIECHART_NOUNITASSOCIATEDWITHLINE"), LanguageSupport.Instance().Translate("@TR_GUI_INFO_TITLE", Array.Empty<string>()), MessageBoxButtons.OK, MessageBoxIcon.Information);
      }

    }

    protected override void Dispose(bool disposing)
    {
      // Undoes the registration made in the constructor, before base disposal.
      UnitConverter.MasterInstance.CurrentUnitSystemChanged.Unregister(MasterInstance_CurrentUnitSystemChanged);
      if (disposing && components != null)
      {
        components.Dispose();
      }
      // The chart is disposed whether or not disposing is true.
      _chart.Dispose();
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      this.cm_timeline = new System.Windows.Forms.ContextMenuStrip(this.components);
      this.mi_settings = new System.Windows.Forms.ToolStripMenuItem();
      this.mi_delete = new System.Windows.Forms.ToolStripMenuItem();
      this.mi_jumptounit = new System.Windows.Forms.ToolStripMenuItem();
      this.cm_timeline.SuspendLayout();
      this.SuspendLayout();
      // 
      // cm_timeline
      // 
      this.cm_timeline.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
        this.mi_delete,
        this.mi_jumptounit});
      this.cm_timeline.Name = "cm_timeline";
      this.cm_timeline.Size = new System.Drawing.Size(176, 104);
      // 
      // mi_settings
      // 
      this.mi_settings.Name = "mi_settings";
      this.mi_settings.Size = new System.Drawing.Size(175, 24);
      this.mi_settings.Text = "settings";
      this.mi_settings.Click += new System.EventHandler(this.mi_settings_Click);
      // 
      // mi_delete
      // 
      this.mi_delete.Name = "mi_delete";
      this.mi_delete.Size = new System.Drawing.Size(175, 24);
      this.mi_delete.Text = "delete";
      this.mi_delete.Click += new System.EventHandler(this.mi_delete_Click);
      // 
      // mi_jumptounit
      // 
      this.mi_jumptounit.Name = "mi_jumptounit";
      this.mi_jumptounit.Size = new System.Drawing.Size(175, 24);
      this.mi_jumptounit.Text = "jump to unit";
      this.mi_jumptounit.Click += new System.EventHandler(this.mi_jumptounit_Click);
      // 
      // PieChartContainer
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.BackColor = System.Drawing.Color.White;
      this.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
      this.Name = "PieChartContainer";
      this.Size = new System.Drawing.Size(511, 298);
      this.Load += new System.EventHandler(this.TimeChart_Load);
      this.VisibleChanged += new System.EventHandler(this.TimeChart_VisibleChanged);
      this.Paint += new System.Windows.Forms.PaintEventHandler(this.TimeChart_Paint);
      this.MouseClick += new System.Windows.Forms.MouseEventHandler(this.MouseClickHandler);
      this.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.MouseDoubleClickHandler);
      this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.MouseMoveHandler);
      this.Resize += new System.EventHandler(this.TimeChart_Resize);
      this.cm_timeline.ResumeLayout(false);
      this.ResumeLayout(false);
    }
  }
}
