/*
 * Drives a model-configuration tab with four panes: model option labels (or a model library
 * browser), the plant drawing board, the list of the shown model's parameter tables, and two
 * parameter grids, one for global values and one for per-unit overrides. Init must run after
 * construction to bind the working table, engine and option collection, and ConnectBDBToPanel
 * hosts the drawing board; most handlers read _table and pn and need both set. Picking a model, in
 * the library or through an option string, loads it, raises ModelChanged and rebuilds the table
 * list. Choosing a table fills the global grid, and UpdateLocalTable derives the local grid from
 * the units selected on the board. Value, comment and flag edits, drag-drops, row deletions and
 * resets go through the UndoManager, with per-unit edits batched into one GroupCommand so they
 * undo as a single step.
 */
namespace Sumo.GUI.Panels.ModelConfiguration
{
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Drawing;
  using System.Drawing.Text;
  using System.Linq;
  using System.Text;
  using System.Windows.Forms;
  using System.Xml;
  using Sumo.GUI.Basic.CategoryViewers;
  using Sumo.GUI.Basic.Drawingboards;
  using Sumo.GUI.Basic.Panels;
  using Sumo.GUI.Basic.TableViews;
  using Sumo.GUI.Basic.TableViews.Interfaces;
  using Sumo.GUI.Basic.TableViews.ParameterDescriptors;
  using Sumo.Logic.Models;
  using Sumo.Logic.Plants;
  using Sumo.Logic.Projects.V1;
  using Sumo.Logic.SystemCodes;
  using Sumo.Support.Conversion;
  using Sumo.Support.DataManipulation;
  using Sumo.Support.EventArguments;
  using Sumo.Support.Logging;
  using Sumo.Support.Undomanager;
  using SumoGUITools.Support;
  using AlriBex.Support;

  /// <summary>
  /// A panel for setting up the model.
  /// </summary>
  internal class ModelSetup : SumoTabPanel
  {
    /// <summary>
    /// A SumoEvent to announce the change of the model.
    /// </summary>
    public AlriBex.Support.Event<Support.EventArguments.ModelChangedArgs> ModelChanged = new AlriBex.Support.Event<Support.EventArguments.ModelChangedArgs>(true);

    /// <summary>
    /// The drawingboard containing the plant.
    /// </summary>
    private BasicDrawingBoard pn;

    /// <summary>
    /// The table with input parameters
    /// </summary>
    private Sumo.Logic.Plants.WorkingTable _table;

    /// <summary>
    /// The currently displayed model
    /// </summary>
    private Sumo.Logic.Models.Model _modelshown;

    /// <summary>
    /// Handix back to the sources
    /// </summary>
    private Sumo.Engine.ProtoEngine _engine;

    /// <summary>
    /// The model option parameter opening the advanced model selection
    /// </summary>
    private ModelOptionParameter _advancedmop;

    /// <summary>
    /// The model options
    /// </summary>
    private ModelOptionTableCollection _modeloptions;

    /// <summary>
    /// Whether advanced model parameters are shown
    /// </summary>
    private bool _showadvancedparameters;

    /// <summary>
    /// Gets the project
    /// </summary>
    public Sumo.Logic.Projects.V1.BasicProject Project
    {
      // Set from outside; the comment, value and local-value commands take this project, while
      // drag-drop, row removal and reset pass _table.Project instead.
      get;
      set;
    }

    /// <summary>
    /// Gets the model option parameter opening the advanced model selection
    /// </summary>
    public ModelOptionParameter AdvancedMOP
    {
      // Holds the last option row in the option tables whose value is "advancedmodel", matched
      // case-insensitively. It is filled by Init and DPIChanged, and the global-model sync falls
      // back to it.
      get
      {
        return this._advancedmop;
      }
    }

    /// <summary>
    /// Gets the model options
    /// </summary>
    public ModelOptionTableCollection ModelOptions
    {
      // Null until Init receives a non-null collection.
      get
      {
        return this._modeloptions;
      }
    }

    /// <summary>
    /// Creates new instance of model setup panel, drawing board links need to be set
    /// and the Initiliser must be run.
    /// </summary>
    public ModelSetup()
    {
      // Builds the child controls first, because every following line wires up fields that it
      // creates.
      this.InitializeComponent();

      // Sets the initial pane order: option labels top-left, board host top-right, table list
      // bottom-left, parameter grids bottom-right. Init and the advanced/back buttons later swap
      // only the top-left pane.
      this.fp.SetControls(this.pn_modeloptions, this.pn_right, this.pn_locals, this.pn_table);
      this.fp.SplitterMoved.RegisterPermanent(this.fp_SplitterMoved);

      // The advanced pane's own scroll bar drives the library chooser by hand. Its value is copied
      // into ScrollUp, and its range is recomputed when the chooser's estimated height changes.
      this.pn_advanced.VerticalScrollBar.Show();
      this.lb_modellibrary.BringToFront();
      this.ml_chooser.BringToFront();
      this.pn_advanced.VerticalScrollBar.ValueChanged.RegisterPermanent(this.VerticalScrollBar_Scroll);
      this.pn_advanced.VerticalScrollBar.AttachedToControl = this.ml_chooser;
      this.ml_chooser.EstimatedHeightChanged.RegisterPermanent(this.pn_left_Resize);

      // Lets the table list mark entries in bold through lb_partable_IsBoldItem.
      this.lb_partable.IsBoldItem.RegisterPermanent(this.lb_partable_IsBoldItem);

      // Each model the palette loads is added to the chooser as it arrives; the end-of-load event
      // opens one category.
      ModelPalette.Instance().ModelLoaded.RegisterPermanent(this.ModelLoaded);
      ModelPalette.Instance().AllModelsLoaded.RegisterPermanent(this.ModelPalette_AllModelsLoaded);

      // The same handler serves undo and redo, since either can change parameter values or the
      // global model under the grids.
      Sumo.Support.Undomanager.UndoManager.Instance.Undone.RegisterPermanent(this.UndoManager_Undone);
      Sumo.Support.Undomanager.UndoManager.Instance.Redone.RegisterPermanent(this.UndoManager_Undone);

      this.ml_chooser.ObjectClick.RegisterPermanent(this.ModelClick);

      // Hooks painting of the local grid so a hint is drawn while it has no rows.
      this.stv_localparameters.DataGridView.Paint += new PaintEventHandler(this.stv_localparameters_Paint);

      this.stv_globalParameters.DataGridView.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;

      // Registers the scrollable lists and grids with the hover focus helper, passing null as its
      // second argument.
      HoverFocusHelper.RegisterControl(this.ml_chooser, null);
      HoverFocusHelper.RegisterControl(this.lb_partable, null);
      HoverFocusHelper.RegisterControl(this.pn_advanced, null);
      HoverFocusHelper.RegisterControl(this.pn_optionlabels, null);
      HoverFocusHelper.RegisterControl(this.stv_globalParameters.DataGridView, null);
      HoverFocusHelper.RegisterControl(this.stv_localparameters.DataGridView, null);
    }

    /// <summary>
    /// Gets create parameters
    /// </summary>
    protected override CreateParams CreateParams
    {
      get
      {
        // Clearing WS_CLIPCHILDREN and setting WS_EX_COMPOSITED makes Windows paint this window
        // and its descendants bottom-to-top into one buffer, which reduces flicker when the nested
        // panels redraw.
        CreateParams cp = base.CreateParams;
        cp.Style &= ~0x02000000;  // Turn off WS_CLIPCHILDREN
        cp.ExStyle |= 0x02000000; //// WS_EX_COMPOSITED
        return cp;
      }
    }

    #region Panel logic
    /// <summary>
    /// Gets or sets whether to show advanced model parameters
    /// </summary>
    public bool ShowAdvancedParameters
    {
      get
      {
        return this._showadvancedparameters;
      }

      // Changing the flag rebuilds the table list at once for the global model, so advanced tables
      // appear or vanish. Before Init, _table is null and only the flag is stored.
      set
      {
        this._showadvancedparameters = value;
        if (this._table != null)
        {
          this.ShowModel(this._table.GlobalModel);
        }
      }
    }

    /// <summary>
    /// On click on Model
    /// </summary>
    /// <param name="sender">The object.</param>
    /// <param name="e">The <see cref="ObjectSelectedEventArgs"/> instance containing the event data.</param>
    private void ModelClick(object sender, ObjectSelectedEventArgs e)
    {
      // Assumes the chooser only reports Model objects.
      Model m = (Model)e.Object;

      // A model must be fully loaded before its parameters are listed; on failure the current
      // model and list stay untouched.
      if (!this._table.ModelPalette.EnsureLoad(m))
      {
        GSE.Logger.LogError("SETUP", "Unable to load model: " + m.Name);
        SumoMessageBox.Show("Sumo was unable to load model " + m.Name);
        return;
      }

      // Raised only for a different model, so clicking the current global model only refreshes the
      // list. The args carry the table, the old global model and the new one; listeners do the
      // actual switch.
      if (m != this._table.GlobalModel)
      {
        // For some reason, we have to pass this here
        this.ModelChanged.Invoke(this, new ModelChangedArgs(this._table, this._table.GlobalModel, m));
      }

      // Runs even when the model is unchanged, so a click also resyncs the list and grids.
      this.ShowModel(m);
    }

    /// <summary>
    /// Updates the parameter table for a new model.
    /// </summary>
    /// <param name="model">A model.</param>
    private void ShowModel(Model model)
    {
      // Remembers the selection by index, not by table, because the list is rebuilt from scratch
      // below.
      int i = this.lb_partable.SelectedIndex;

      this.lb_partable.Items.Clear();
      foreach (ParameterTable pt in model.Parameters.Tables)
      {
        // Tables marked advanced are listed only while ShowAdvancedParameters is on.
        if (this.ShowAdvancedParameters || !pt.MarkedAdvanced)
        {
          this.lb_partable.Items.Add(new InputConfiguration.ParameterTableEntry(pt));
        }
      }

      // Restores the old index only if it still exists. With index 3 and only 2 entries after
      // filtering, the list stays unselected and the grids are not refilled.
      if (i < this.lb_partable.Items.Count)
      {
        this.lb_partable.SelectedIndex = i;
      }

      // Must be set before the refresh call below, which returns early while no model is shown.
      this._modelshown = model;
      this.lb_partable_SelectedIndexChanged(this, EventArgs.Empty);
      // The label always names the global model, even if a different model was passed in.
      this.lb_global.Text = LanguageSupport.Instance().Translate("@TR_MODELSETUP_LABEL_GLOBAL", this._table.GlobalModel.Name);
      this.SelectUnitForWatching();
    }
    #endregion

    #region Event handling
    /// <summary>
    /// Entering the tab rebuilds the grids from the board's current selection, which may have
    /// changed on another tab.
    /// </summary>
    protected override void OnTabPanelEntered()
    {
      this.pn_SelectionChanged(this, EventArgs.Empty);
    }

    /// <summary>
    /// Handles visibility change
    /// </summary>
    /// <param name="sender">The sender</param>
    /// <param name="e">The event data</param>
    private void ModelSetup_VisibleChanged(object sender, EventArgs e)
    {
      // Nothing is restored while hidden or before Init.
      if (this.Visible && this._table != null)
      {
        // Recomputes the chooser's scroll range, since its size may have changed while hidden.
        this.pn_left_Resize(sender, e);


        // Restores the splitter fractions stored in the project; fp_SplitterMoved writes them
        // back.
        this.fp.HorizontalSplit = this._table.Project.HorizontalSplitterPercentagle;
        this.fp.VerticalSplit = this._table.Project.VerticalSplitterPercentagle;

        // Rebuilds the list and grids, since models or parameters may have changed on other tabs.
        this.ShowModel(this._table.GlobalModel);
      }
    }

    /// <summary>
    /// Handles undo commands
    /// </summary>
    /// <param name="sender">The sender</param>
    /// <param name="e">The event data</param>
    private void UndoManager_Undone(object sender, UndoableCommandEventArgs e)
    {
      // Hidden panels skip the refresh; VisibleChanged rebuilds them later.
      if (this.Visible)
      {
        // Group commands carry the batched per-unit edits made here, so the grids are regenerated
        // from the model to show the restored values.
        if (this._modelshown != null && this.stv_globalParameters.Visible && e.Command is GroupCommand)
        {
          this.lb_partable_SelectedIndexChanged(sender, e);
        }
        else if (e.Command is Commands.ChangeGlobalModelCommand)
        {
          // Undoing or redoing a global model switch moves the chooser highlight back to the model
          // that is now global.
          this.ml_chooser.SelectObject(this._table.GlobalModel);
          this.ml_chooser.Refresh();
        }
      }
    }
    #endregion

    /// <summary>
    /// Handles scrolling on the left panel
    /// </summary>
    /// <param name="sender">The sender</param>
    /// <param name="e">The event data</param>
    private void VerticalScrollBar_Scroll(object sender, EventArgs e)
    {
      // The scroll bar value is used directly as the chooser's pixel offset.
      this.ml_chooser.ScrollUp = (int)this.pn_advanced.VerticalScrollBar.Value;
      this.ml_chooser.Refresh();
    }

    /// <summary>
    /// Handles a model being loaded into the palette
    /// </summary>
    /// <param name="sender">The sender</param>
    /// <param name="e">The event data</param>    
    private void ModelLoaded(object sender, ModelEventArgs e)
    {
      this.ml_chooser.AddObject(e.Model, e.Model.Name, e.Model.Category);
    }

    #region Setting up the panel
    /// <summary>
    /// Handles a new selection made on the drawingboard
    /// </summary>
    /// <param name="sender">Object raising the event.</param>
    /// <param name="e">Event arguments.</param>
    private void pn_SelectionChanged(object sender, EventArgs e)
    {
      // Before Init only the grids are hidden and the preview is cleared.
      if (this._table != null)
      {
        // A rectangle selection can leave units selected without a primary one. The first unit is
        // promoted so code that reads Selected has a unit.
        if (this.pn.PlantView.SelectedUnits.Any() && this.pn.PlantView.Selected == null)
        {
          this.pn.PlantView.Selected = this.pn.PlantView.SelectedUnits.First();
        }

        this.SelectUnitForWatching();
      }
      else
      {
        this.stv_globalParameters.Hide();
        this.stv_localparameters.Hide();
        this.pb_elemshow.Refresh();
      }

      // Repaints the table list, since bold marks depend on which units are selected.
      this.lb_partable.Refresh();
    }

    /// <summary>
    /// Handles resizing of the left side panel
    /// </summary>
    /// <param name="sender">The sender</param>
    /// <param name="e">The event data</param>
    private void pn_left_Resize(object sender, EventArgs e)
    {
      try
      {
        GSE.Logger.LogDebug("GUI_OPERATION", "RESIZE: model setup pn_left");
        // Max scroll is content height minus visible height. With estimated height 500 and visible
        // height 182, max is 318; content that fits gives a negative value, clamped to 0.
        float max = this.ml_chooser.EstimatedHeight - this.ml_chooser.Height;

        if (max < 0)
        {
          max = 0;
        }

        // Shrinking can leave the scroll position beyond the new range. A value of 400 against max
        // 318 is pulled back to 318, and the chooser offset is moved with it.
        if (max < this.pn_advanced.VerticalScrollBar.Value)
        {
          this.pn_advanced.VerticalScrollBar.Value = max;
          this.ml_chooser.ScrollUp = max;
        }

        this.pn_advanced.VerticalScrollBar.PreferredMaximum = max;
        // ViewArea tells the scroll bar how much of the content is visible, which sizes its thumb.
        this.pn_advanced.VerticalScrollBar.ViewArea = this.ml_chooser.Height;
        this.pn_advanced.VerticalScrollBar.Refresh();
      }
      catch (Exception ex)
      {
        // Layout failures are logged and reported to the user instead of propagating out of the
        // resize event.
        GSE.Logger.LogError("GUI_OPERATION", "Resize Error");
        GSE.Logger.LogException(ex);
        SumoMessageBox.Show("Resize error occured. Please send the log to support@helpdesk.example (logs are found at View->Directories->Logs)");
      }
    }
    #endregion

    #region lb_partable events
    /// <summary>
    /// Handles selected index changed on the global parameter table.
    /// </summary>
    /// <param name="sender">Object sending the event</param>
    /// <param name="e">The event.</param>
    private void lb_partable_SelectedIndexChanged(object sender, EventArgs e)
    {
      // Without a shown model no table can be resolved, so the selection is cleared.
      if (this._modelshown == null)
      {
        this.lb_partable.SelectedIndex = -1;
        return;
      }

      if (this.lb_partable.SelectedIndex >= 0)
      {
        // Entries are ParameterTableEntry wrappers created in ShowModel; Table gives back the
        // model's parameter table.
        ParameterTable pt = ((InputConfiguration.ParameterTableEntry)this.lb_partable.SelectedItem).Table;
        List<TableViewParameter> list = new List<TableViewParameter>();
        // One grid row per parameter, in the order of the table's dictionary values.
        foreach (Parameter p in pt.Table.Values)
        {
          list.Add(TableViewParameter.FromParameter(p));
        }

        this.stv_globalParameters.DataSource = list;

        // The local grid is derived from the global rows just assigned, so it must be rebuilt
        // after them.
        this.UpdateLocalTable();

        this.stv_globalParameters.Show();
        this.stv_globalParameters.BringToFront();
        this.stv_localparameters.Show();
        this.stv_localparameters.BringToFront();
      }
    }

    /// <summary>
    /// Updates the contents of the local parameters table
    /// </summary>
    private void UpdateLocalTable()
    {
      // Clears the list that the grid is bound to, then refills it and calls Reconstruct.
      this.stv_localparameters.DataSource.Clear();
      if (this.stv_globalParameters.DataSource != null)
      {
        // Each global row yields at most one local row, and only if some selected unit overrides
        // that parameter. The row's Tag is the global parameter used as the key into each unit's
        // CustomParameters.
        foreach (TableViewParameter table in this.stv_globalParameters.DataSource)
        {
          Parameter cp = null;
          bool found = false;
          double val = double.NaN;
          string com = string.Empty;
          // Merges the overrides of all selected units. Values 2 and 2 give 2; values 2 and 3 give
          // NaN; an override on one unit and none on the other gives NaN. Any NaN shows that the
          // units disagree.
          foreach (ProcUnit pu in this.pn.PlantView.SelectedUnits)
          {
            Parameter gp = table.Tag; // same parameters
            if (pu.CustomParameters.ContainsKey(gp))
            {
              // cp ends as the last override seen and supplies name, unit and other metadata for
              // the local row. The value and comment come from the merge.
              cp = pu.CustomParameters[gp];
              if (!found)
              {
                val = SumoConverter.ToDouble(cp.Value);
                com = cp.Comment;
                found = true;
              }
              else if (val != SumoConverter.ToDouble(cp.Value))
              {
                val = double.NaN;
              }
            }
            else
            {
              // A unit without an override marks the value as mixed. If it comes first, a later
              // override is compared against NaN, which never equals, so the result stays NaN and
              // the comment stays empty.
              found = true;
              val = double.NaN;
            }
          }

          if (cp != null)
          {
            TableViewParameter tcp = TableViewParameter.FromParameter(cp);
            tcp.Value = val;
            tcp.Comment = com;
            this.stv_localparameters.DataSource.Add(tcp);
          }
        }
      }

      this.stv_localparameters.Reconstruct();
    }
    #endregion

    #region Methods and events, relevant to unit selection change
    /// <summary>
    /// Selects given unit to show it on the parameter table
    /// </summary>
    private void SelectUnitForWatching()
    {
      // Falls back to the drawing board held by GSE when none has been connected.
      if (this.pn == null)
      {
        this.pn = GSE.DrawingBoard;
      }

      // With nothing selected, or a floating selection, there are no units to edit. The split view
      // is hidden and the global grid, reset button and label are moved straight into pn_table, so
      // the global grid fills the pane.
      if (!this.pn.PlantView.SelectedUnits.Any() || this.pn.PlantView.FloatingSelected)
      {
        this.sc_table.Hide();
        this.pn_table.Controls.Add(this.stv_globalParameters);
        this.pn_table.Controls.Add(this.bt_resetglobal);
        this.pn_table.Controls.Add(this.lb_global);
        this.stv_globalParameters.DragRows = false;
        return;
      }

      // Moves the global controls back into the left half of the split view. Row dragging is
      // switched on so rows can be dropped onto the local grid.
      this.sc_table.Panel1.Controls.Add(this.stv_globalParameters);
      this.sc_table.Panel1.Controls.Add(this.bt_resetglobal);
      this.sc_table.Panel1.Controls.Add(this.lb_global);
      this.stv_globalParameters.DragRows = true;
      this.sc_table.Show();

      // Each name is prefixed with ", " and Substring(2) strips the first separator. Units A and B
      // give ", A, B", which becomes "A, B". The list is non-empty here because the early return
      // handled an empty selection.
      StringBuilder namelist = new StringBuilder();
      foreach (ProcUnit pu in this.pn.PlantView.SelectedUnits)
      {
        namelist.Append(", ");
        namelist.Append(pu.VisibleName);
      }

      this.lb_local.Text = LanguageSupport.Instance().Translate("@TR_MODELSETUP_LABEL_LOCAL", namelist.ToString().Substring(2));

      // The preview is 20 px wider than the first unit; pb_elemshow_Paint centers the unit at half
      // its width plus 10, leaving a 10 px margin on each side.
      this.pb_elemshow.Width = (int)(this.pn.PlantView.SelectedUnits.First().Width + 20);
      this.pb_elemshow.Refresh();

      this.UpdateLocalTable();
    }
    #endregion

    #region PB_elemshow
    /// <summary>
    /// Handles painting of the element shown
    /// </summary>
    /// <param name="sender">The object sending event.</param>
    /// <param name="e">Arguments for paint event.</param>
    private void pb_elemshow_Paint(object sender, PaintEventArgs e)
    {
      // Only the first selected unit is previewed.
      if (this.pn.PlantView.SelectedUnits.Count() > 0)
      {
        e.Graphics.TextRenderingHint = TextRenderingHint.AntiAlias;

        ProcUnit eShow = this.pn.PlantView.SelectedUnits.First();

        // Paints the unit without its surroundings, with name and marks, flagged as erroneous when
        // IsWorking reports false.
        ProcUnit.PUPaintOptions option = ProcUnit.PUPaintOptions.ShowName | ProcUnit.PUPaintOptions.Envless | ProcUnit.PUPaintOptions.ShowMarks;

        if (!eShow.IsWorking())
        {
          option |= ProcUnit.PUPaintOptions.Errorous;
        }

        // Passes the unit's center, offset by 10 horizontally and 20 vertically, along with its
        // size at scale 1.
        eShow.PaintRec(e.Graphics, (eShow.Size.Width / 2f) + 10, (eShow.Size.Height / 2f) + 20, (float)eShow.Size.Width, (float)eShow.Size.Height, 1, option);
      }
    }
    #endregion

    /// <summary>
    /// Handles necessary bolds on the parameter table
    /// </summary>
    /// <param name="sender">The sending object</param>
    /// <param name="e">Event Args event</param>
    private void lb_partable_IsBoldItem(object sender, BoldItemEventArgs e)
    {
      // Before Init or before a model is shown, no item is made bold.
      if (this._table == null || this._modelshown == null)
      {
        return;
      }

      // An entry is bold once any parameter in its table is overridden by any selected unit, or
      // holds a value that differs from its default under !=. The first hit returns.
      foreach (Parameter p in ((InputConfiguration.ParameterTableEntry)this.lb_partable.Items[e.Index]).Table.Table.Values)
      {
        foreach (ProcUnit pu in this.pn.PlantView.SelectedUnits)
        {
          if (pu.CustomParameters.ContainsKey(p))
          {
            e.Bold = true;
            return;
          }
        }

        if (p.DefaultValue != p.Value)
        {
          e.Bold = true;
          return;
        }
      }
    }

    /// <summary>
    /// Clears the control for a different flowsheet
    /// </summary>
    public void ClearControl()
    {
      // Empties the table list and hides both grids; the model and board bindings are kept.
      this.lb_partable.Items.Clear();
      this.stv_globalParameters.Hide();
      this.stv_localparameters.Hide();
    }

    /// <summary>
    /// Selects the given global model and drops the resulting undo command.
    /// </summary>
    /// <param name="modelname">The name of the model</param>
    public void ForceGlobalModel(string modelname)
    {
      // Reuses the option-string path, so the model is selected in the chooser and applied exactly
      // as a click would.
      this.modeloptions_SpecialValue(this, new Support.EventArguments.StringEventArgs("model " + modelname));
      // Removes the undo command produced by the line above, so this switch cannot be undone.
      UndoManager.Instance.DropUndoCommand(null);
    }

    /// <summary>
    /// Connects the drawingboard to the Model setup panel.
    /// </summary>
    /// <param name="drawingBoard">The drawingboard that should be connected.</param>
    public void ConnectBDBToPanel(BasicDrawingBoard drawingBoard)
    {
      // A null board is ignored and the current one is kept.
      if (drawingBoard == null)
      {
        return;
      }

      // Only a first board is adopted; a later call with a different board keeps the existing one
      // but still reattaches scroll bars on it.
      if (this.pn == null)
      {
        this.pn = drawingBoard;
      }

      // Scroll bars are rebound on every call, even if the board is already hosted.
      this.pn.SetScrollBars(this.pn_right.HorizontalScrollBar, this.pn_right.VerticalScrollBar);
      // If the board is already hosted, its settings and the selection handler are already in
      // place, so the setup below runs only once per hosting.
      if (this.pn_right.Contains(this.pn))
      {
        return;
      }

      // Units can be selected singly or by rectangle and moved, but plant modifiers and popup
      // panels are off, so the plant structure is not edited here.
      this.pn.AllowBasicUnitSelect = true;
      this.pn.WarnEmptyPorts = true;

      this.pn.AllowMoveElements = true;
      this.pn.AllowPopupPanels = false;
      this.pn.AllowRectangleUnitSelect = true;

      this.pn.EnablePlantModifiers(false);

      this.pn.TabIndex = 1;

      // The selection handler is removed again in DisconnectBDBFromPanel, so each reconnect
      // registers it once.
      this.pn.PlantView.SelectionChanged.RegisterPermanent(this.pn_SelectionChanged);

      this.pn_right.Controls.Add(this.pn);
      this.pn.BringToFront();
      this.pn.Focus();
    }

    /// <summary>
    /// Disconnects the drawingboard from the Model setup panel.
    /// </summary>
    public void DisconnectBDBFromPanel()
    {
      // Only a board actually hosted here is detached; otherwise nothing is done.
      if (this.pn != null && this.pn_right.Contains(this.pn))
      {
        this.pn.PlantView.SelectionChanged.Unregister(this.pn_SelectionChanged);
        this.pn_right.Controls.Remove(this.pn);
      }
    }

    /// <summary>
    /// Used to initialize model setup panel
    /// </summary>
    /// <param name="table">flowsheet working table</param>
    /// <param name="engine">engine</param>
    /// <param name="modeloptions">model options</param>
    public void Init(Sumo.Logic.Plants.WorkingTable table, Sumo.Engine.ProtoEngine engine, Sumo.Logic.SystemCodes.ModelOptionTableCollection modeloptions)
    {
      this._table = table;
      this._engine = engine;

      #region Set variables, register events, etc
      LanguageSupport lang = LanguageSupport.Instance();

      // Registers each label and button with the language service so its text is re-translated on
      // language change.
      lang.AddControl(this.lb_modelinfo, LanguageSupport.ControlText, "@TR_MODELSETUP_LABEL_MODELPARAMETERS");
      lang.AddControl(this.lb_modellibrary, LanguageSupport.ControlText, "@TR_MODELSETUP_LABEL_MODELLIBRARY");
      lang.AddControl(this.lb_modeloptions, LanguageSupport.ControlText, "@TR_MODELSETUP_LABEL_MODELOPTIONS");

      lang.AddControl(this.bt_advanced, LanguageSupport.ControlText, "@TR_MODELOPTION_BUTTON_ADVANCED");
      lang.AddControl(this.bt_backtomodeloptions, LanguageSupport.ControlText, "@TR_MODELOPTION_BUTTON_BACK");
      lang.AddControl(this.bt_resetglobal, LanguageSupport.ControlText, "@TR_INPUTSETUP_BUTTON_RESETTODEFAULT");

      // The button shows the action that would follow: "show important" while all are shown, "show
      // all" otherwise.
      lang.AddControl(this.bt_modelparams, LanguageSupport.ControlText, this.ShowAdvancedParameters ?
        "@TR_MODELSETUP_PARAMETERS_SHOWIMPORTANT" : "@TR_MODELSETUP_PARAMETERS_SHOWALL");
      lang.LanguageChanged.RegisterPermanent(this.lang_LanguageChanged);

      // Keeps the chooser and option selection in step whenever the table's global model changes.
      this._table.GlobalModelChanged.RegisterProject(this._table_GlobalModelChanged);

      // The global grid has six columns: name, default, value, unit, the simulate-tab flag and
      // comment. The local grid below has the same without the default column.
      List<Sumo.GUI.Basic.TableViews.Interfaces.IColumnDescriptor<Sumo.GUI.Basic.TableViews.TableViewParameter>> list = new List<Basic.TableViews.Interfaces.IColumnDescriptor<TableViewParameter>>();
      list.Add(NameDescriptor.Instance);
      list.Add(DefaultDescriptor.Instance);
      list.Add(ValueDescriptor.Instance);
      list.Add(UnitDescriptor.Instance);
      list.Add(AOSTDescriptor.Instance);
      list.Add(CommentDescriptor.Instance);
      this.stv_globalParameters.ParameterDescriptor = Sumo.GUI.Basic.TableViews.ParameterDescriptors.ParameterDescriptor.Instance;
      this.stv_globalParameters.Columns = list;

      list = new List<Basic.TableViews.Interfaces.IColumnDescriptor<TableViewParameter>>();
      list.Add(NameDescriptor.Instance);
      list.Add(ValueDescriptor.Instance);
      list.Add(UnitDescriptor.Instance);
      list.Add(AOSTDescriptor.Instance);
      list.Add(CommentDescriptor.Instance);
      this.stv_localparameters.Columns = list;
      this.stv_localparameters.ParameterDescriptor = Sumo.GUI.Basic.TableViews.ParameterDescriptors.ParameterDescriptor.Instance;

      // Accepts rows dragged from the global grid, handled in the DragEnter and DragDrop handlers.
      this.stv_localparameters.AllowDrop = true;

      this.stv_globalParameters.UnitConverter = Sumo.Support.Conversion.UnitConverter.MasterInstance;
      this.stv_localparameters.UnitConverter = Sumo.Support.Conversion.UnitConverter.MasterInstance;

      // The local grid always has a list, which UpdateLocalTable and the paint handler rely on.
      this.stv_localparameters.DataSource = new List<TableViewParameter>();

      // Value and cell edits from both grids go to shared handlers, which tell the grids apart by
      // sender.
      this.stv_globalParameters.ValueChanged.RegisterPermanent(this.stv_tableView_ValueChanged);
      this.stv_globalParameters.FormatChanged.RegisterPermanent(this.stv_tableView_FormatChanged);
      this.stv_globalParameters.CellChanged.RegisterPermanent(this.stv_tableView_CellChanged);
      this.stv_localparameters.CellChanged.RegisterPermanent(this.stv_tableView_CellChanged);

      this.stv_localparameters.ValueChanged.RegisterPermanent(this.stv_tableView_ValueChanged);
      // Deleting a local row removes the override from the selected units through
      // stv_localparameters_RowDeleted.
      this.stv_localparameters.AllowRemoveRows = true;
      this.stv_localparameters.RowDeleted.RegisterPermanent(this.stv_localparameters_RowDeleted);
      #endregion

      this.pn_modeloptions.Dock = DockStyle.Fill;
      this.pn_modeloptions.BackColor = Color.White;
      if (modeloptions != null)
      {
        // Option labels are stacked from y=10 in 16 px steps: table name at x=5, visible rows
        // indented to x=15, and a 10 px gap after each table. A table with two visible rows
        // starting at 10 puts its name at 10, rows at 26 and 42, and the next table at 68.
        int top = 10;
        this._modeloptions = modeloptions;
        modeloptions.SpecialValue.RegisterPermanent(this.modeloptions_SpecialValue);
        foreach (ModelOptionTable mot in modeloptions.List)
        {
          this.pn_optionlabels.Controls.Add(mot.NameLabel);
          mot.NameLabel.Top = top;
          mot.NameLabel.Left = 5;
          mot.NameLabel.AutoSize = true;
          top += 16;
          int count = 0;
          foreach (ModelOptionParameter mop in mot.Rows)
          {
            if (!mop.Rule_Hidden)
            {
              this.pn_optionlabels.Controls.Add(mop.Label);
              mop.Label.Top = top;
              mop.Label.Left = 15;
              mop.Label.AutoSize = true;
              top += 16;
              count++;
            }

            // Checked for hidden rows too, so the advanced entry is found even when it is not
            // displayed.
            if (mop.Value.ToLowerInvariant() == "advancedmodel")
            {
              this._advancedmop = mop;
            }
          }

          // A table with no visible rows hides its name and gives back its 16 px. It then uses
          // only the 10 px gap: starting at 10, the next table begins at 20.
          if (count == 0)
          {
            mot.NameLabel.Hide();
            top -= 16;
          }

          top += 10;
        }
      }

      // Puts the option pane back in the top-left slot and keeps the other three panes as they
      // are.
      this.fp.SetControls(this.pn_modeloptions, this.fp.TopRight, this.fp.BottomLeft, this.fp.BottomRight);

      // Restores splitter fractions saved in the project when it has a project.
      if (this._table.Project != null)
      {
        this.fp.HorizontalSplit = this._table.Project.HorizontalSplitterPercentagle;
        this.fp.VerticalSplit = this._table.Project.VerticalSplitterPercentagle;
      }

      this.sc_table.SplitterDistance = this.sc_table.Width / 2;
      // Syncs the chooser and option selection with the global model already set on the table.
      this._table_GlobalModelChanged(this, EventArgs.Empty);

      SumoSettings.GUISettings.VariableIdentifierChanged.RegisterPermanent(this.VariableIdentifierChanged);
    }

    /// <summary>
    /// Handles language change
    /// </summary>
    /// <param name="sender">The object raising the event</param>
    /// <param name="e">The event args</param>
    private void lang_LanguageChanged(object sender, EventArgs e)
    {
      // Re-translates the labels with the current names; the local label is rewritten only under
      // the same selection rule as SelectUnitForWatching.
      if (this._table != null && this._table.GlobalModel != null)
      {
        this.lb_global.Text = LanguageSupport.Instance().Translate("@TR_MODELSETUP_LABEL_GLOBAL", this._table.GlobalModel.Name);
        StringBuilder namelist = new StringBuilder();
        if (this.pn.PlantView.SelectedUnits.Any() && !this.pn.PlantView.FloatingSelected)
        {
          foreach (ProcUnit pu in this.pn.PlantView.SelectedUnits)
          {
            namelist.Append(", ");
            namelist.Append(pu.VisibleName);
          }

          this.lb_local.Text = LanguageSupport.Instance().Translate("@TR_MODELSETUP_LABEL_LOCAL", namelist.ToString().Substring(2));
        }
      }
    }

    #region tableView events for parameter changes
    /// <summary>
    /// Handles cell update for the table view
    /// </summary>
    /// <param name="sender">The object sending the event</param>
    /// <param name="e">The event data</param>
    private void stv_tableView_CellChanged(object sender, EventArgsTableGeneralArgs<TableViewParameter> e)
    {
      // Columns are told apart by descriptor instance, since both grids share the singleton
      // descriptors.
      if (e.Column == Sumo.GUI.Basic.TableViews.ParameterDescriptors.AOSTDescriptor.Instance)
      {
        if (sender == this.stv_globalParameters)
        {
          // A global flag change is one command with a null unit.
          UndoManager.Instance.Execute(new InputConfiguration.Commands.ChangeParameterAOSTCommand(this._table.GlobalModel, null, e.Parameter.Tag, e.Parameter.AOST));
        }
        else
        {
          // Local rows are clones, so ClonedFrom gives back the global parameter that keys each
          // unit's overrides.
          Parameter glp = e.Parameter.Tag.ClonedFrom.Parameter;
          List<ICommand> comms = new List<ICommand>();
          bool autudr = e.Parameter.AOST;
          // Only units that already override the parameter and whose flag differs get a command.
          // All of them run in one group, so a single undo restores every unit.
          foreach (ProcUnit pu in this.pn.PlantView.SelectedUnits)
          {
            if (pu.CustomParameters.ContainsKey(glp))
            {
              if (pu.CustomParameters[glp].AvailableOnSimulateTab != autudr)
              {
                comms.Add(new InputConfiguration.Commands.ChangeParameterAOSTCommand(this._table.GlobalModel, pu, pu.CustomParameters[glp], autudr));
              }
            }
          }

          if (comms.Count > 0)
          {
            UndoManager.Instance.BeginGroupCommandExecution(new GroupCommand());
            foreach (ICommand comm in comms)
            {
              UndoManager.Instance.Execute(comm);
            }

            UndoManager.Instance.FinishGroupCommandExecution();
          }
        }
      }
      else if (e.Column == CommentDescriptor.Instance)
      {
        string newc = e.Parameter.Comment;
        if (sender == this.stv_globalParameters)
        {
          // The global grid is passed to the command so it can refresh that view.
          UndoManager.Instance.Execute(new InputConfiguration.Commands.ChangeParameterCommentCommand(this.Project, e.Parameter.Tag, newc, this.stv_globalParameters));
        }
        else
        {
          Parameter glp = e.Parameter.Tag.ClonedFrom.Parameter;
          List<ICommand> comms = new List<ICommand>();
          foreach (ProcUnit pu in this.pn.PlantView.SelectedUnits)
          {
            if (pu.CustomParameters.ContainsKey(glp))
            {
              // Units whose override already carries the new comment are skipped, so a no-op edit
              // adds no undo step.
              if (pu.CustomParameters[glp].Comment != newc)
              {
                comms.Add(new InputConfiguration.Commands.ChangeParameterCommentCommand(this.Project, pu.CustomParameters[glp], newc, this.stv_localparameters));
              }
            }
          }

          if (comms.Count > 0)
          {
            UndoManager.Instance.BeginGroupCommandExecution(new GroupCommand());
            foreach (ICommand comm in comms)
            {
              UndoManager.Instance.Execute(comm);
            }

            UndoManager.Instance.FinishGroupCommandExecution();
          }
        }
      }

      // Redraws the board, whose units may show marks for the changed parameters.
      this.pn.Refresh();
    }

    /// <summary>
    /// Activates the model options
    /// </summary>
    public void CalculateMOPs()
    {
      // Calls MakeYourChoice on each option table in list order; it needs Init to have stored a
      // non-null option collection.
      foreach (ModelOptionTable mot in this._modeloptions.List)
      {
        mot.MakeYourChoice();
      }
    }

    /// <summary>
    /// Handles event for the change in the global model
    /// </summary>
    /// <param name="sender">The sender object</param>
    /// <param name="e">The event data</param>
    private void _table_GlobalModelChanged(object sender, EventArgs e)
    {
      // The global model can change off the UI thread, so the call is marshalled back and
      // re-entered there.
      if (this.InvokeRequired)
      {
        this.Invoke(new MethodInvoker(() =>
        {
          this._table_GlobalModelChanged(sender, e);
        }));
        return;
      }

      if (this._table.GlobalModel == null)
      {
        return;
      }

      // Highlights the global model in the chooser unless it is already selected; the match is by
      // name.
      if (this.ml_chooser.Selected == null || this.ml_chooser.Selected.Description != this._table.GlobalModel.Name)
      {
        this.ml_chooser.SelectDescription(this._table.GlobalModel.Name);
      }

      // Looks for an option row whose value is "model <name>", compared in lower case. If none
      // matches, the advanced entry is selected, so a model not listed in the options still shows
      // as picked through the advanced choice.
      ModelOptionParameter selected = this._advancedmop;
      string gname = "model " + this._table.GlobalModel.Name;
      gname = gname.ToLowerInvariant();
      // Without an advanced entry an empty list is scanned and selected stays null, so no option
      // changes.
      foreach (ModelOptionParameter mop in this._advancedmop != null ? this._advancedmop.Table.Rows : new List<ModelOptionParameter>())
      {
        if (gname == mop.Value.ToLowerInvariant())
        {
          selected = mop;
          break;
        }
      }

      // Applies the selection only when it differs, so owners are not notified again for the same
      // row.
      if (selected != null && selected.Table.Selected != selected)
      {
        selected.Table.Selected = selected;
        selected.Label.ForeColor = Sumo.Support.DataManipulation.SumoSettings.ModelOptionColors.Col_Selected;
        selected.Table.Owner.SelectionChanged();
      }

      // Hides both grids because their rows may belong to the previous model; ShowModel shows them
      // again once a table is selected.
      this.stv_globalParameters.Hide();
      this.stv_localparameters.Hide();
    }

    /// <summary>
    /// Handles scroll on options
    /// </summary>
    /// <param name="sender">The sender</param>
    /// <param name="e">The event data</param>
    private void pn_optionlabels_Scroll(object sender, ScrollEventArgs e)
    {
      // Repaints the option pane so labels drawn over it follow the scroll.
      this.pn_modeloptions.Refresh();
    }

    /// <summary>
    /// Handles click over special string in model options
    /// </summary>
    /// <param name="sender">The sender</param>
    /// <param name="e">Event data</param>
    private void modeloptions_SpecialValue(object sender, Support.EventArguments.StringEventArgs e)
    {
      // The prefix test ignores case, but Substring(6) drops the 6 characters of "model " and
      // keeps the original case of the name, which SelectDescription then matches.
      if (e.Message.ToLowerInvariant().StartsWith("model "))
      {
        this.ml_chooser.SelectDescription(e.Message.Substring(6));
        // Applies the selection through the same path as a user click.
        this.ModelClick(this, this.ml_chooser.Selected);
      }
      else if (e.Message.ToLowerInvariant() == "advancedmodel")
      {
        // "advancedmodel" swaps the top-left pane to the model library.
        this.fp.SetControls(this.pn_advanced, this.fp.TopRight, this.fp.BottomLeft, this.fp.BottomRight);
        this.pn_advanced.Show();
      }
    }

    /// <summary>
    /// Handles event for end of loading all models
    /// </summary>
    /// <param name="sender">The sender</param>
    /// <param name="e">Event data</param>
    private void ModelPalette_AllModelsLoaded(object sender, EventArgs e)
    {
      // Opens one category by exact name once loading is done; if it is absent nothing happens.
      if (this.ml_chooser.Categories.ContainsKey("Full plant models"))
      {
        this.ml_chooser.Categories["Full plant models"].Closed = false;
      }
    }

    /// <summary>
    /// Handles a change in the parameters in the data grid, whehter it is in local or global parameter table.
    /// </summary>
    /// <param name="sender">GUI control that called the event.</param>
    /// <param name="e">Arguments for this event.</param>
    private void stv_tableView_ValueChanged(object sender, EventArgsTableParameterArgs<TableViewParameter> e)
    {
      // The new value as a string, compared with each unit's stored override text.
      string s = SumoConverter.ToString(e.Parameter.Value);
      if (sender == this.stv_globalParameters)
      {
        // A global edit is one command; it gets the engine and the grid so it can apply and show
        // the change.
        UndoManager.Instance.Execute(new Commands.ChangeGlobalParameterCommand(this.Project, this._table.GlobalModel, e.Parameter.Tag,
          e.Parameter.Value, this.stv_globalParameters, this._engine));
      }
      else
      {
        Parameter glp = (e.Parameter.Tag.ClonedFrom.Parameter);
        List<ICommand> comms = new List<ICommand>();
        // Every selected unit gets a command unless it already overrides with the same text. With
        // A at "2", B without an override and a new value of 2, only B gets a command, which
        // creates its override.
        foreach (ProcUnit pu in this.pn.PlantView.SelectedUnits)
        {
          if (!(pu.CustomParameters.ContainsKey(glp) && pu.CustomParameters[glp].Value == s))
          {
            comms.Add(new Commands.ChangeLocalParameterCommand(this.Project, pu, glp, e.Parameter.Value, this.stv_localparameters, this._engine));
          }
        }

        if (comms.Count > 0)
        {
          UndoManager.Instance.BeginGroupCommandExecution(new GroupCommand());
          foreach (ICommand comm in comms)
          {
            UndoManager.Instance.Execute(comm);
          }

          UndoManager.Instance.FinishGroupCommandExecution();
        }
      }

      // Repaints the table list, since the edit may change which entries are bold.
      this.lb_partable.Refresh();
    }

    /// <summary>
    /// Handles a change in the view format in the data grid, whehter it is in local or global parameter table.
    /// </summary>
    /// <param name="sender">GUI control that called the event.</param>
    /// <param name="e">Arguments for this event.</param>
    private void stv_tableView_FormatChanged(object sender, EventArgsFormatChanged<TableViewParameter> e)
    {
      // The chained assignment stores the new decimal count on both the grid row and the
      // underlying parameter.
      e.Parameter.Tag.Decimals = e.Parameter.Decimals = e.Format.Decimals;
    }
    #endregion

    /// <summary>
    /// Creates the xml object
    /// </summary>
    /// <param name="sbuilder">The writing buffer</param>
    /// <param name="tab">The tabulator</param>
    public void ObjectXML(IStringBuilder sbuilder, string tab)
    {
    }

    /// <summary>
    /// Loads node from XML file
    /// </summary>
    /// <param name="node">XML node to read</param>
    public void FromXML(XmlNode node)
    {
    }

    /// <summary>
    /// Handles vairable identifier change event
    /// </summary>
    /// <param name="sender">The sender</param>
    /// <param name="e">Event arguments</param>
    private void VariableIdentifierChanged(object sender, EventArgs e)
    {
      // Rebuilds the grid rows so they use the new identifier setting; nothing happens while no
      // table is selected.
      if (this.lb_partable.SelectedIndex >= 0)
      {
        this.lb_partable_SelectedIndexChanged(sender, e);
      }
    }

    /// <summary>
    /// Handles click on back to model options button
    /// </summary>
    /// <param name="sender">The sender</param>
    /// <param name="e">The event data</param>
    private void bt_backtomodeloptions_Click(object sender, EventArgs e)
    {
      // Swaps only the top-left pane back to the option labels.
      this.fp.SetControls(this.pn_modeloptions, this.fp.TopRight, this.fp.BottomLeft, this.fp.BottomRight);
    }

    /// <summary>
    /// Handles click on model advanced button
    /// </summary>
    /// <param name="sender">The sender</param>
    /// <param name="e">The event data</param>
    private void bt_advanced_Click(object sender, EventArgs e)
    {
      this.fp.SetControls(this.pn_advanced, this.fp.TopRight, this.fp.BottomLeft, this.fp.BottomRight);
    }

    /// <summary>
    /// Handles click on show advanced model parameters button
    /// </summary>
    /// <param name="sender">The sender</param>
    /// <param name="e">The event data</param>
    private void bt_modelparams_Click(object sender, EventArgs e)
    {
      // The setter re-runs ShowModel, so the table list updates before the button text is swapped.
      this.ShowAdvancedParameters = !this.ShowAdvancedParameters;
      LanguageSupport.Instance().AddControl(this.bt_modelparams, LanguageSupport.ControlText, this.ShowAdvancedParameters ?
        "@TR_MODELSETUP_PARAMETERS_SHOWIMPORTANT" : "@TR_MODELSETUP_PARAMETERS_SHOWALL");
    }

    /// <summary>
    /// Handles splitter move event for the fourpanel control
    /// </summary>
    /// <param name="sender">The sender</param>
    /// <param name="e">The event data</param>
    private void fp_SplitterMoved(object sender, EventArgs e)
    {
      // Writes the current split fractions into the project, from which VisibleChanged and Init
      // restore them; _table must be set by the time a splitter moves.
      this._table.Project.VerticalSplitterPercentagle = this.fp.VerticalSplit;
      this._table.Project.HorizontalSplitterPercentagle = this.fp.HorizontalSplit;
    }

    /// <summary>
    /// Handles drag event on the local parameters datagrid view
    /// </summary>
    /// <param name="sender">The sender</param>
    /// <param name="e">The event data</param>
    private void stv_localparameters_DragEnter(object sender, DragEventArgs e)
    {
      // Only grid rows are accepted; any other payload leaves the effect at None.
      if (e.Data.GetDataPresent(typeof(TableViewParameter)))
      {
        e.Effect = DragDropEffects.Move;
      }
    }

    /// <summary>
    /// Handles drag-drop event on the local parameters datagrid view
    /// </summary>
    /// <param name="sender">The sender</param>
    /// <param name="e">The event data</param>
    private void stv_localparameters_DragDrop(object sender, DragEventArgs e)
    {
      if (e.Data.GetDataPresent(typeof(TableViewParameter)))
      {
        // The dragged row's Tag is the global parameter, which is also the key for unit overrides.
        Parameter p = (e.Data.GetData(typeof(TableViewParameter)) as TableViewParameter).Tag;

        List<ICommand> comms = new List<ICommand>();
        foreach (ProcUnit pu in this.pn.PlantView.SelectedUnits)
        {
          // Units that already override the parameter are left alone. The others get an override
          // seeded with the parameter's current view value, all in one undo group.
          if (!pu.CustomParameters.ContainsKey(p))
          {
            comms.Add(new Commands.ChangeLocalParameterCommand(this._table.Project, pu, p, p.View.Value,
            this.stv_localparameters, this._engine));
          }
        }

        if (comms.Count > 0)
        {
          UndoManager.Instance.BeginGroupCommandExecution(new GroupCommand());
          foreach (ICommand comm in comms)
          {
            UndoManager.Instance.Execute(comm);
          }

          UndoManager.Instance.FinishGroupCommandExecution();
        }

        this.stv_localparameters.Focus();
        // Rebuilds the local grid and labels so the new overrides appear.
        this.SelectUnitForWatching();
      }
    }

    /// <summary>
    /// Handles row deletion in the local parameter table
    /// </summary>
    /// <param name="sender">The sender object</param>
    /// <param name="e">The event</param>
    private void stv_localparameters_RowDeleted(object sender, EventArgsTableParameterArgs<TableViewParameter> e)
    {
      // The deleted row is a clone; its source's symbol is looked up in the current global model.
      // A symbol the model lacks makes the delete a no-op.
      Parameter p = e.Parameter.Tag.ClonedFrom.Parameter;
      if (this._table.GlobalModel.Parameters.ParameterBySymbol.ContainsKey(p.Symbol))
      {
        Parameter gp = this._table.GlobalModel.Parameters.ParameterBySymbol[p.Symbol];
        List<ICommand> comms = new List<ICommand>();
        foreach (ProcUnit pu in this.pn.PlantView.SelectedUnits)
        {
          // Only units holding the override get a remove command, grouped so one undo restores
          // them all.
          if (pu.CustomParameters.ContainsKey(gp))
          {
            comms.Add(new Commands.RemoveLocalParameterCommand(this._table.Project, pu, gp, this.stv_localparameters, this._engine));
          }
        }

        if (comms.Count > 0)
        {
          UndoManager.Instance.BeginGroupCommandExecution(new GroupCommand());
          foreach (ICommand comm in comms)
          {
            UndoManager.Instance.Execute(comm);
          }

          UndoManager.Instance.FinishGroupCommandExecution();
          // The grid is rebuilt only when something was removed.
          this.UpdateLocalTable();
        }
      }
    }

    /// <summary>
    /// Handles resize event on the local parameters panel
    /// </summary>
    /// <param name="sender">The sender</param>
    /// <param name="e">The event data</param>
    private void pn_locals_Resize(object sender, EventArgs e)
    {
      try
      {
        GSE.Logger.LogDebug("GUI_OPERATION", "RESIZE: model setup pn_locals");
        if (this._table != null && this._table.GlobalModel != null)
        {
          // Rebuilds the table list and grids on resize; layout failures are caught, logged and
          // shown instead of escaping the event.
          this.ShowModel(this._table.GlobalModel);
        }
      }
      catch (Exception ex)
      {
        GSE.Logger.LogError("GUI_OPERATION", "Resize Error");
        GSE.Logger.LogException(ex);
        SumoMessageBox.Show("Resize error occured. Please send the log to support@helpdesk.example (logs are found at View->Directories->Logs)");
      }
    }

    /// <summary>
    /// Handles DPI change
    /// </summary>
    /// <param name="sender">The sender object</param>
    /// <param name="e">The event data</param>
    public void DPIChanged(object sender, DPIChangedEventArgs e)
    {
      // Nothing to lay out until Init has stored option tables.
      if (this._modeloptions == null)
      {
        return;
      }

      // Same stacking as Init, scaled: rows 12 px apart, indents 5 and 11, a start and gap of 8.
      // At scale 1.5 that is 18 px rows, a 12 px start, indents 7 and 16, and a 12 px gap between
      // tables.
      int imt = (int)(12 * Sumo.Support.DataManipulation.Constants.DPI.DPIScale);
      int top = (int)(8 * Sumo.Support.DataManipulation.Constants.DPI.DPIScale);
      int origtop = top;

      foreach (ModelOptionTable mot in this._modeloptions.List)
      {
        mot.NameLabel.Top = top;
        mot.NameLabel.Left = (int)(5 * Sumo.Support.DataManipulation.Constants.DPI.DPIScale);
        mot.NameLabel.AutoSize = true;
        top += imt;
        int count = 0;
        foreach (ModelOptionParameter mop in mot.Rows)
        {
          if (!mop.Rule_Hidden)
          {
            mop.Label.Top = top;
            mop.Label.Left = (int)(11 * Sumo.Support.DataManipulation.Constants.DPI.DPIScale);
            mop.Label.AutoSize = true;
            top += imt;
            count++;
          }

          // The advanced entry is picked up again during relayout, by the same rule as Init.
          if (mop.Value.ToLowerInvariant() == "advancedmodel")
          {
            this._advancedmop = mop;
          }
        }

        // Empty tables hide their name and give back one row step, as in Init.
        if (count == 0)
        {
          mot.NameLabel.Hide();
          top -= imt;
        }

        top += origtop;
      }

      // List row heights scale with DPI; 16 px at scale 1.
      this.lb_partable.ItemHeight = (int)(16 * Sumo.Support.DataManipulation.Constants.DPI.DPIScale);

      this.ml_chooser.ItemHeight = (int)(16 * Sumo.Support.DataManipulation.Constants.DPI.DPIScale);
      this.ml_chooser.CategorySpace = (int)(16 * Sumo.Support.DataManipulation.Constants.DPI.DPIScale);
    }

    /// <summary>
    /// Handles reset to default button for global model parameters
    /// </summary>
    /// <param name="sender">The sender object</param>
    /// <param name="e">The event data</param>
    private void bt_resetglobal_Click(object sender, EventArgs e)
    {
      // The group is opened before anything runs, so the grid reset and every override removal
      // become one undo step. It is finished even when nothing ran.
      UndoManager.Instance.BeginGroupCommandExecution(new GroupCommand());
      this.SuspendLayout();
      // Acts only when the global grid is showing a selected table.
      if (this.stv_globalParameters.Visible && this.lb_partable.SelectedIndex >= 0)
      {
        this.stv_globalParameters.Reset();
        List<ICommand> comms = new List<ICommand>();
        foreach (ProcUnit pu in this.pn.PlantView.SelectedUnits)
        {
          // Removes, for every selected unit, each override belonging to a parameter of the
          // selected table.
          foreach (Parameter p in ((InputConfiguration.ParameterTableEntry)this.lb_partable.SelectedItem).Table.Rows)
          {
            if (pu.CustomParameters.ContainsKey(p))
            {
              comms.Add(new Commands.RemoveLocalParameterCommand(this._table.Project, pu, p, this.stv_localparameters, this._engine));
            }
          }
        }

        foreach (ICommand comm in comms)
        {
          UndoManager.Instance.Execute(comm);
        }
      }

      this.ResumeLayout();
      UndoManager.Instance.FinishGroupCommandExecution();
      // Refreshes the grids, labels and bold marks after the reset.
      this.pn_SelectionChanged(this, e);
    }

    /// <summary>
    /// Handles paint event to write the no parameters sign at the iniial state
    /// </summary>
    /// <param name="sender">The sender</param>
    /// <param name="e">The event data</param>
    private void stv_localparameters_Paint(object sender, PaintEventArgs e)
    {
      // With no overrides, a centered hint asking to drag parameters here is drawn over the empty
      // grid.
      if (this.stv_localparameters.DataSource.Count == 0)
      {
        System.Drawing.RectangleF rectangle = ((Control)sender).ClientRectangle;
        System.Drawing.StringFormat format = new StringFormat();
        format.Alignment = StringAlignment.Center;
        format.LineAlignment = StringAlignment.Center;
        e.Graphics.DrawString(LanguageSupport.Instance().Translate("@TR_MODELSETUP_LABEL_DRAGPARAMETERSHERE"), this.Font, new SolidBrush(Color.Black), rectangle, format);
      }
    }

    #region Component Designer generated code
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private IContainer components;

    private DyPanel pn_advanced;
    private Label lb_modellibrary;
    private DyPanel pn_right;
    private DyPanel pn_locals;
    private Label lb_modelinfo;
    private DyPanel pn_table;
    /// <summary>
    /// Library browser; its scrolling comes from pn_advanced's scroll bar, not its own.
    /// </summary>
    private ModelLibraryViewer ml_chooser;
    private DyListBox lb_partable;
    /// <summary>
    /// Left half holds the global grid; right half holds the unit preview and the local grid.
    /// SelectUnitForWatching moves the global controls in and out of it.
    /// </summary>
    private SplitContainer sc_table;
    private PictureBox pb_elemshow;
    private SumoFinalTableView stv_globalParameters;
    private DyPanel pn_modeloptions;
    private Label lb_modeloptions;
    private DyScrollArea pn_optionlabels;
    private Button bt_backtomodeloptions;
    private Button bt_advanced;
    private Button bt_modelparams;
    /// <summary>
    /// Four-pane container whose splitter fractions are stored in the project.
    /// </summary>
    private FourPanelControl fp;
    private Label lb_global;
    private Label lb_local;
    private SumoFinalTableView stv_localparameters;
    private Button bt_resetglobal;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
      // Only designer-tracked components are disposed here; the child controls are released by the
      // base class.
      if (disposing && this.components != null)
      {
        this.components.Dispose();
      }

      base.Dispose(disposing);
    }

    /// <summary>
    /// Required method for Designer support.
    /// </summary>
    private void InitializeComponent()
    {
      this.pn_advanced = new DyPanel();
      this.ml_chooser = new ModelLibraryViewer();
      this.lb_modellibrary = new Label();
      this.bt_backtomodeloptions = new Button();
      this.pn_right = new DyPanel();
      this.pn_modeloptions = new DyPanel();
      this.pn_optionlabels = new DyScrollArea();
      this.bt_advanced = new Button();
      this.lb_modeloptions = new Label();
      this.pn_locals = new DyPanel();
      this.lb_partable = new DyListBox();
      this.lb_modelinfo = new Label();
      this.bt_modelparams = new Button();
      this.pn_table = new DyPanel();
      this.sc_table = new SplitContainer();
      this.stv_globalParameters = new SumoFinalTableView();
      this.lb_global = new Label();
      this.bt_resetglobal = new Button();
      this.stv_localparameters = new SumoFinalTableView();
      this.lb_local = new Label();
      this.pb_elemshow = new PictureBox();
      this.fp = new FourPanelControl();
      this.pn_advanced.SuspendLayout();
      this.pn_modeloptions.SuspendLayout();
      this.pn_locals.SuspendLayout();
      this.pn_table.SuspendLayout();
      ((ISupportInitialize)this.sc_table).BeginInit();
      this.sc_table.Panel1.SuspendLayout();
      this.sc_table.Panel2.SuspendLayout();
      this.sc_table.SuspendLayout();
      ((ISupportInitialize)this.pb_elemshow).BeginInit();
      this.fp.SuspendLayout();
      this.SuspendLayout();

      // pn_advanced
      this.pn_advanced.AutoVertical = false;
      this.pn_advanced.BackColor = Color.White;
      this.pn_advanced.Controls.Add(this.ml_chooser);
      this.pn_advanced.Controls.Add(this.lb_modellibrary);
      this.pn_advanced.Controls.Add(this.bt_backtomodeloptions);
      this.pn_advanced.ITCPage_Color = Color.White;
      this.pn_advanced.Location = new Point(10, 10);
      this.pn_advanced.Margin = new Padding(4);
      this.pn_advanced.Name = "pn_advanced";
      this.pn_advanced.ShowScrollbars = false;
      this.pn_advanced.Size = new Size(451, 231);
      this.pn_advanced.TabIndex = 0;
      this.pn_advanced.Resize += new EventHandler(this.pn_left_Resize);

      // ml_chooser
      this.ml_chooser.BackColor = Color.White;
      this.ml_chooser.CategorySpace = 24F;
      this.ml_chooser.Dock = DockStyle.Fill;
      this.ml_chooser.ItemHeight = 20F;
      this.ml_chooser.LanguageComponent = "MODELSETUP";
      this.ml_chooser.Location = new Point(0, 21);
      this.ml_chooser.Margin = new Padding(5);
      this.ml_chooser.Name = "ml_chooser";
      this.ml_chooser.ScrollUp = 0F;
      this.ml_chooser.Selected = null;
      this.ml_chooser.ShowModelOpen = true;
      this.ml_chooser.Size = new Size(451, 182);
      this.ml_chooser.TabIndex = 4;

      // lb_modellibrary
      this.lb_modellibrary.AutoSize = true;
      this.lb_modellibrary.BackColor = Color.White;
      this.lb_modellibrary.Dock = DockStyle.Top;
      this.lb_modellibrary.Font = new Font("Calibri", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
      this.lb_modellibrary.ForeColor = Color.Navy;
      this.lb_modellibrary.Location = new Point(0, 0);
      this.lb_modellibrary.Margin = new Padding(4, 0, 4, 0);
      this.lb_modellibrary.Name = "lb_modellibrary";
      this.lb_modellibrary.Size = new Size(103, 21);
      this.lb_modellibrary.TabIndex = 3;
      this.lb_modellibrary.Text = "model library";

      // bt_backtomodeloptions
      this.bt_backtomodeloptions.Dock = DockStyle.Bottom;
      this.bt_backtomodeloptions.Location = new Point(0, 203);
      this.bt_backtomodeloptions.Margin = new Padding(4);
      this.bt_backtomodeloptions.Name = "bt_backtomodeloptions";
      this.bt_backtomodeloptions.Size = new Size(451, 28);
      this.bt_backtomodeloptions.TabIndex = 5;
      this.bt_backtomodeloptions.Text = "back";
      this.bt_backtomodeloptions.UseVisualStyleBackColor = true;
      this.bt_backtomodeloptions.Click += new EventHandler(this.bt_backtomodeloptions_Click);

      // pn_right
      this.pn_right.AutoVertical = false;
      this.pn_right.BackColor = Color.White;
      this.pn_right.ITCPage_Color = Color.White;
      this.pn_right.Location = new Point(238, 10);
      this.pn_right.Margin = new Padding(4);
      this.pn_right.Name = "pn_right";
      this.pn_right.ShowScrollbars = true;
      this.pn_right.Size = new Size(685, 231);
      this.pn_right.TabIndex = 0;

      // pn_modeloptions
      this.pn_modeloptions.AutoVertical = false;
      this.pn_modeloptions.BackColor = Color.Gray;
      this.pn_modeloptions.Controls.Add(this.pn_optionlabels);
      this.pn_modeloptions.Controls.Add(this.bt_advanced);
      this.pn_modeloptions.Controls.Add(this.lb_modeloptions);
      this.pn_modeloptions.ITCPage_Color = Color.White;
      this.pn_modeloptions.Location = new Point(10, 10);
      this.pn_modeloptions.Margin = new Padding(4);
      this.pn_modeloptions.Name = "pn_modeloptions";
      this.pn_modeloptions.ShowScrollbars = false;
      this.pn_modeloptions.Size = new Size(218, 231);
      this.pn_modeloptions.TabIndex = 1;

      // pn_optionlabels
      this.pn_optionlabels.AutoHorizontal = true;
      this.pn_optionlabels.AutoHorizontalVal = 0;
      this.pn_optionlabels.AutoVertical = true;
      this.pn_optionlabels.AutoVerticalVal = 0;
      this.pn_optionlabels.BackColor = Color.FromArgb(0, 0, 0, 0);
      this.pn_optionlabels.Dock = DockStyle.Fill;
      this.pn_optionlabels.ITCPage_Color = Color.White;
      this.pn_optionlabels.Location = new Point(0, 21);
      this.pn_optionlabels.Margin = new Padding(4);
      this.pn_optionlabels.Name = "pn_optionlabels";
      this.pn_optionlabels.ShowScrollbars = true;
      this.pn_optionlabels.Size = new Size(218, 182);
      this.pn_optionlabels.TabIndex = 5;

      // bt_advanced
      this.bt_advanced.Dock = DockStyle.Bottom;
      this.bt_advanced.Location = new Point(0, 203);
      this.bt_advanced.Margin = new Padding(4);
      this.bt_advanced.Name = "bt_advanced";
      this.bt_advanced.Size = new Size(218, 28);
      this.bt_advanced.TabIndex = 6;
      this.bt_advanced.Text = "advanced";
      this.bt_advanced.UseVisualStyleBackColor = true;
      this.bt_advanced.Click += new EventHandler(this.bt_advanced_Click);

      // lb_modeloptions
      this.lb_modeloptions.AutoSize = true;
      this.lb_modeloptions.BackColor = Color.White;
      this.lb_modeloptions.Dock = DockStyle.Top;
      this.lb_modeloptions.Font = new Font("Calibri", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
      this.lb_modeloptions.ForeColor = Color.Navy;
      this.lb_modeloptions.Location = new Point(0, 0);
      this.lb_modeloptions.Margin = new Padding(4, 0, 4, 0);
      this.lb_modeloptions.Name = "lb_modeloptions";
      this.lb_modeloptions.Size = new Size(110, 21);
      this.lb_modeloptions.TabIndex = 4;
      this.lb_modeloptions.Text = "model options";

      // pn_locals
      this.pn_locals.AutoVertical = false;
      this.pn_locals.BackColor = Color.White;
      this.pn_locals.Controls.Add(this.lb_partable);
      this.pn_locals.Controls.Add(this.lb_modelinfo);
      this.pn_locals.Controls.Add(this.bt_modelparams);
      this.pn_locals.ITCPage_Color = Color.White;
      this.pn_locals.Location = new Point(10, 251);
      this.pn_locals.Margin = new Padding(4);
      this.pn_locals.Name = "pn_locals";
      this.pn_locals.ShowScrollbars = false;
      this.pn_locals.Size = new Size(218, 231);
      this.pn_locals.TabIndex = 0;
      this.pn_locals.Resize += new EventHandler(this.pn_locals_Resize);

      // lb_partable
      this.lb_partable.BorderStyle = BorderStyle.None;
      this.lb_partable.Dock = DockStyle.Fill;
      this.lb_partable.DrawMode = DrawMode.OwnerDrawFixed;
      this.lb_partable.FormattingEnabled = true;
      this.lb_partable.Location = new Point(0, 21);
      this.lb_partable.Margin = new Padding(4);
      this.lb_partable.Name = "lb_partable";
      this.lb_partable.Size = new Size(218, 182);
      this.lb_partable.TabIndex = 2;
      this.lb_partable.SelectedIndexChanged += new EventHandler(this.lb_partable_SelectedIndexChanged);

      // lb_modelinfo
      this.lb_modelinfo.AutoSize = true;
      this.lb_modelinfo.BackColor = Color.White;
      this.lb_modelinfo.Dock = DockStyle.Top;
      this.lb_modelinfo.Font = new Font("Calibri", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
      this.lb_modelinfo.ForeColor = Color.Navy;
      this.lb_modelinfo.Location = new Point(0, 0);
      this.lb_modelinfo.Margin = new Padding(4, 0, 4, 0);
      this.lb_modelinfo.Name = "lb_modelinfo";
      this.lb_modelinfo.Size = new Size(138, 21);
      this.lb_modelinfo.TabIndex = 4;
      this.lb_modelinfo.Text = "model parameters";

      // bt_modelparams
      this.bt_modelparams.Dock = DockStyle.Bottom;
      this.bt_modelparams.Location = new Point(0, 203);
      this.bt_modelparams.Margin = new Padding(4);
      this.bt_modelparams.Name = "bt_modelparams";
      this.bt_modelparams.Size = new Size(218, 28);
      this.bt_modelparams.TabIndex = 6;
      this.bt_modelparams.Text = "advanced";
      this.bt_modelparams.UseVisualStyleBackColor = true;
      this.bt_modelparams.Click += new EventHandler(this.bt_modelparams_Click);

      // pn_table
      this.pn_table.AutoVertical = false;
      this.pn_table.BackColor = Color.White;
      this.pn_table.Controls.Add(this.sc_table);
      this.pn_table.ITCPage_Color = Color.White;
      this.pn_table.Location = new Point(238, 251);
      this.pn_table.Margin = new Padding(4);
      this.pn_table.Name = "pn_table";
      this.pn_table.ShowScrollbars = false;
      this.pn_table.Size = new Size(685, 231);
      this.pn_table.TabIndex = 0;

      // sc_table
      this.sc_table.Dock = DockStyle.Fill;
      this.sc_table.Location = new Point(0, 0);
      this.sc_table.Margin = new Padding(4);
      this.sc_table.Name = "sc_table";
      this.sc_table.Panel1.Controls.Add(this.stv_globalParameters);
      this.sc_table.Panel1.Controls.Add(this.lb_global);
      this.sc_table.Panel1.Controls.Add(this.bt_resetglobal);
      this.sc_table.Panel2.Controls.Add(this.stv_localparameters);
      this.sc_table.Panel2.Controls.Add(this.lb_local);
      this.sc_table.Panel2.Controls.Add(this.pb_elemshow);
      this.sc_table.Size = new Size(685, 231);
      this.sc_table.SplitterDistance = 342;
      this.sc_table.SplitterWidth = 5;
      this.sc_table.TabIndex = 2;

      // stv_globalParameters
      this.stv_globalParameters.AllowRemoveColumns = false;
      this.stv_globalParameters.AllowRemoveRows = false;
      this.stv_globalParameters.Columns = null;
      this.stv_globalParameters.DataSource = null;
      this.stv_globalParameters.Dock = DockStyle.Fill;
      this.stv_globalParameters.DragRows = false;
      this.stv_globalParameters.FormatExponentialMaxLimit = 1000000D;
      this.stv_globalParameters.FormatExponentialMinLimit = 1E-05F;
      this.stv_globalParameters.Location = new Point(0, 17);
      this.stv_globalParameters.Margin = new Padding(5);
      this.stv_globalParameters.Name = "stv_globalParameters";
      this.stv_globalParameters.Padding = new Padding(0, 5, 0, 5);
      this.stv_globalParameters.ParameterDescriptor = null;
      this.stv_globalParameters.Size = new Size(342, 186);
      this.stv_globalParameters.TabIndex = 0;
      this.stv_globalParameters.UnitConverter = null;

      // lb_global
      this.lb_global.Dock = DockStyle.Top;
      this.lb_global.Location = new Point(0, 0);
      this.lb_global.Name = "lb_global";
      this.lb_global.Size = new Size(342, 17);
      this.lb_global.TabIndex = 2;
      this.lb_global.Text = "Global Model Parameters";
      this.lb_global.TextAlign = ContentAlignment.TopCenter;

      // bt_resetglobal
      this.bt_resetglobal.Dock = DockStyle.Bottom;
      this.bt_resetglobal.Location = new Point(0, 203);
      this.bt_resetglobal.Name = "bt_resetglobal";
      this.bt_resetglobal.Size = new Size(342, 28);
      this.bt_resetglobal.TabIndex = 3;
      this.bt_resetglobal.Text = "reset to default";
      this.bt_resetglobal.UseVisualStyleBackColor = true;
      this.bt_resetglobal.Click += new EventHandler(this.bt_resetglobal_Click);

      // stv_localparameters
      this.stv_localparameters.AllowRemoveColumns = false;
      this.stv_localparameters.AllowRemoveRows = false;
      this.stv_localparameters.BackColor = Color.White;
      this.stv_localparameters.Columns = null;
      this.stv_localparameters.DataSource = null;
      this.stv_localparameters.Dock = DockStyle.Fill;
      this.stv_localparameters.DragRows = false;
      this.stv_localparameters.FormatExponentialMaxLimit = 1000000D;
      this.stv_localparameters.FormatExponentialMinLimit = 1E-05F;
      this.stv_localparameters.Location = new Point(176, 17);
      this.stv_localparameters.Margin = new Padding(5);
      this.stv_localparameters.Name = "stv_localparameters";
      this.stv_localparameters.ParameterDescriptor = null;
      this.stv_localparameters.Size = new Size(162, 214);
      this.stv_localparameters.TabIndex = 4;
      this.stv_localparameters.UnitConverter = null;
      this.stv_localparameters.DragDrop += new DragEventHandler(this.stv_localparameters_DragDrop);
      this.stv_localparameters.DragEnter += new DragEventHandler(this.stv_localparameters_DragEnter);

      // lb_local
      this.lb_local.Dock = DockStyle.Top;
      this.lb_local.Location = new Point(176, 0);
      this.lb_local.Name = "lb_local";
      this.lb_local.Size = new Size(162, 17);
      this.lb_local.TabIndex = 3;
      this.lb_local.Text = "Local Model Parameters";
      this.lb_local.TextAlign = ContentAlignment.TopCenter;

      // pb_elemshow
      this.pb_elemshow.Dock = DockStyle.Left;
      this.pb_elemshow.Location = new Point(0, 0);
      this.pb_elemshow.Margin = new Padding(4);
      this.pb_elemshow.Name = "pb_elemshow";
      this.pb_elemshow.Size = new Size(176, 231);
      this.pb_elemshow.TabIndex = 1;
      this.pb_elemshow.TabStop = false;
      this.pb_elemshow.Paint += new PaintEventHandler(this.pb_elemshow_Paint);

      // fp
      this.fp.BackColor = Color.White;
      this.fp.Controls.Add(this.pn_locals);
      this.fp.Controls.Add(this.pn_table);
      this.fp.Controls.Add(this.pn_modeloptions);
      this.fp.Controls.Add(this.pn_right);
      this.fp.Dock = DockStyle.Fill;
      this.fp.HorizontalSplit = 0.25F;
      this.fp.Location = new Point(0, 0);
      this.fp.Margin = new Padding(4);
      this.fp.MinSize = 50;
      this.fp.Name = "fp";
      this.fp.Size = new Size(933, 492);
      this.fp.TabIndex = 3;
      this.fp.VerticalSplit = 0.5F;

      // ModelSetup
      this.AutoScaleDimensions = new SizeF(8F, 16F);
      this.AutoScaleMode = AutoScaleMode.Font;
      this.Controls.Add(this.fp);
      this.Margin = new Padding(4);
      this.Name = "ModelSetup";
      this.Size = new Size(933, 492);
      this.VisibleChanged += new EventHandler(this.ModelSetup_VisibleChanged);
      this.pn_advanced.ResumeLayout(false);
      this.pn_advanced.PerformLayout();
      this.pn_modeloptions.ResumeLayout(false);
      this.pn_modeloptions.PerformLayout();
      this.pn_locals.ResumeLayout(false);
      this.pn_locals.PerformLayout();
      this.pn_table.ResumeLayout(false);
      this.sc_table.Panel1.ResumeLayout(false);
      this.sc_table.Panel2.ResumeLayout(false);
      ((ISupportInitialize)this.sc_table).EndInit();
      this.sc_table.ResumeLayout(false);
      ((ISupportInitialize)this.pb_elemshow).EndInit();
      this.fp.ResumeLayout(false);
      this.ResumeLayout(false);
    }
    #endregion
  }
}
