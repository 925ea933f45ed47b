/*
 * Drives an OPC UA plugin through two of its interfaces: IOpc for connecting, browsing and file
 * operations, and IOpcDatabinding for the mapping lists and connection state. After any change to
 * the lists, Rebind gives each grid a fresh copy of its list and ShowCodes fills the type cells.
 * The type columns are combo boxes that show display names, while each mapping stores an integer
 * code. ShowCodes writes names into the cells, and CellValueChanged writes the chosen code back by
 * reflection on the column name. Init must run after construction to set the core, the server URL
 * and the mapping file path.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Sumo.Engine;
using SumoOpc;

namespace Sumo.Plugins.OpcUa
{
  /// <summary>
  /// The OPC dashboard: connects the plugin to the server, edits the output (simulation to OPC) and
  /// input (OPC to simulation) mappings and loads or saves them as CSV. The exchange itself runs in
  /// the plugin on each core callback; the grids show the errors of the last exchange.
  /// </summary>
  class OpcDashboard : Form
  {
    /// <summary>
    /// _opc and _binding hold the same plugin object, seen through two interfaces.
    /// </summary>
    private readonly IOpc _opc;
    private readonly IOpcDatabinding _binding;
    /// <summary>
    /// Set only in Init; while it is null, FillFromNames skips the lookup of simulation names.
    /// </summary>
    private SumoCore _core;
    private readonly TextBox tb_url = new TextBox { Width = 300 };
    /// <summary>
    /// With its check box cleared, the picker makes Connect receive DateTime.MinValue instead of a
    /// start time.
    /// </summary>
    private readonly DateTimePicker dtp_start = new DateTimePicker { ShowCheckBox = true, Checked = false, Format = DateTimePickerFormat.Custom, CustomFormat = "yyyy-MM-dd HH:mm:ss", Width = 170 };
    private readonly Button bt_connect = new Button { Text = "Connect", AutoSize = true };
    private readonly Button bt_disconnect = new Button { Text = "Disconnect", AutoSize = true };
    private readonly Button bt_check = new Button { Text = "Check tags", AutoSize = true };
    private readonly TextBox tb_file = new TextBox { Width = 400 };
    private readonly Button bt_browse = new Button { Text = "...", AutoSize = true };
    private readonly Button bt_load = new Button { Text = "Load mappings", AutoSize = true };
    private readonly Button bt_save = new Button { Text = "Save mappings", AutoSize = true };
    private readonly Label lb_mappingError = new Label { Text = "Mapping errors in the last exchange", AutoSize = true, ForeColor = System.Drawing.Color.Red, Visible = false };
    private readonly Button bt_add = new Button { Text = "Add mapping", AutoSize = true };
    private readonly Button bt_remove = new Button { Text = "Remove mapping", AutoSize = true };
    private readonly Label lb_status = new Label { Dock = DockStyle.Bottom, Height = 20 };
    private readonly TabControl tabs = new TabControl { Dock = DockStyle.Fill };
    private readonly DataGridView dgv_outputs;
    private readonly DataGridView dgv_inputs;

    public OpcDashboard(OpcUaPlugin plugin)
    {
      _opc = plugin;
      _binding = plugin;
      Text = "OPC Dashboard";
      Width = 1000;
      Height = 600;

      var top = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
      top.Controls.AddRange(new Control[] { new Label { Text = "Server", AutoSize = true }, tb_url, new Label { Text = "Start", AutoSize = true }, dtp_start, bt_connect, bt_disconnect, bt_check });
      top.SetFlowBreak(bt_check, true);
      top.Controls.AddRange(new Control[] { new Label { Text = "Mapping file", AutoSize = true }, tb_file, bt_browse, bt_load, bt_save, bt_add, bt_remove, lb_mappingError });

      // This must come after _binding is assigned, because ComboColumn reads its type lists.
      // Outputs become tab 0 and inputs tab 1, and the add and remove buttons rely on that index.
      dgv_outputs = NewGrid("Outputs (Sumo to OPC)");
      dgv_inputs = NewGrid("Inputs (OPC to Sumo)");
      // The Fill tab control is added first so that WinForms docks the top panel and the status
      // bar before the tabs fill the space that remains.
      Controls.Add(tabs);
      Controls.Add(top);
      Controls.Add(lb_status);

      // The plugin raises HasMappingError on the UI thread after each exchange.
      plugin.PropertyChanged += Plugin_PropertyChanged;

      bt_connect.Click += bt_connect_Click;
      bt_disconnect.Click += bt_disconnect_Click;
      bt_check.Click += (s, e) => ShowResult(_opc.CheckMandatoryTags(), "Mandatory tags are readable.");
      bt_browse.Click += bt_browse_Click;
      bt_load.Click += bt_load_Click;
      bt_save.Click += bt_save_Click;
      bt_add.Click += bt_add_Click;
      bt_remove.Click += bt_remove_Click;
    }

    public void Init(SumoCore core)
    {
      _core = core;
      tb_url.Text = GSE.Settings.INI.GetString(OpcUaPlugin.ServerIniKey, "");
      tb_file.Text = string.IsNullOrEmpty(_opc.OldFileName) ? Path.Combine(_opc.ProjectDirectory, "OpcMapping.csv") : _opc.OldFileName;
      UpdateState();
    }

    /// <summary>
    /// A grid on a new tab. Rows are added and removed with the buttons, and the grid is bound again
    /// whenever its list changes.
    /// </summary>
    private DataGridView NewGrid(string title)
    {
      // The grid has no add or delete rows of its own; bt_add and bt_remove change the plugin's
      // lists and then rebind.
      var grid = new DataGridView { Dock = DockStyle.Fill, AutoGenerateColumns = false, AllowUserToAddRows = false, AllowUserToDeleteRows = false };
      grid.Columns.Add(ComboColumn("IOType", _binding.IOTypes));
      grid.Columns.Add(new DataGridViewTextBoxColumn { DataPropertyName = "SumoName", HeaderText = "SumoName", Width = 200 });
      grid.Columns.Add(ComboColumn("SumoType", _binding.SumoTypes));
      grid.Columns.Add(new DataGridViewTextBoxColumn { DataPropertyName = "SumoUnit", HeaderText = "SumoUnit" });
      grid.Columns.Add(new DataGridViewTextBoxColumn { DataPropertyName = "OpcTag", HeaderText = "OpcTag", Width = 200 });
      grid.Columns.Add(ComboColumn("OpcType", _binding.OpcTypes));
      grid.Columns.Add(new DataGridViewTextBoxColumn { DataPropertyName = "OpcUnit", HeaderText = "OpcUnit" });
      grid.Columns.Add(new DataGridViewCheckBoxColumn { DataPropertyName = "IsArray", HeaderText = "IsArray" });
      grid.Columns.Add(new DataGridViewTextBoxColumn { DataPropertyName = "Scaling", HeaderText = "Scaling" });
      grid.Columns.Add(new DataGridViewTextBoxColumn { DataPropertyName = "Offset", HeaderText = "Offset" });
      grid.Columns.Add(new DataGridViewTextBoxColumn { DataPropertyName = "Comment", HeaderText = "Comment" });
      grid.Columns.Add(new DataGridViewTextBoxColumn { DataPropertyName = "Error", HeaderText = "Error", ReadOnly = true, AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill, MinimumWidth = 400 });
      // Combo columns have no DataPropertyName, so for them FillFromNames fills nothing and only
      // refreshes the type cells.
      grid.CellEndEdit += (s, e) => FillFromNames(grid.Rows[e.RowIndex].DataBoundItem as VariableMapping, grid.Columns[e.ColumnIndex].DataPropertyName);
      // Handling DataError shows a bad cell value in the status bar instead of the grid's default
      // error dialog.
      grid.DataError += (s, e) => lb_status.Text = e.Exception.Message;
      // A grid on a hidden tab makes its rows only when shown, so the type cells are filled whenever rows are made.
      grid.DataBindingComplete += (s, e) => ShowCodes(grid);
      grid.CellValueChanged += (s, e) =>
      {
        // Only combo columns carry a ComboItem list in Tag, and each such column is named after
        // its VariableMapping property. The display name in the cell is therefore turned back into
        // its code and stored on the bound mapping.
        if (e.RowIndex >= 0 && grid.Columns[e.ColumnIndex].Tag is IReadOnlyList<ComboItem> items && grid.Rows[e.RowIndex].DataBoundItem is VariableMapping vm)
          typeof(VariableMapping).GetProperty(grid.Columns[e.ColumnIndex].Name).SetValue(vm, items.First(i => i.DisplayName == (string)grid[e.ColumnIndex, e.RowIndex].Value).Value);
      };
      var page = new TabPage(title);
      page.Controls.Add(grid);
      tabs.TabPages.Add(page);
      return grid;
    }

    /// <summary>
    /// A type column lists the display names and is filled by ShowCodes; a choice sets the mapping's
    /// code.
    /// </summary>
    private static DataGridViewComboBoxColumn ComboColumn(string property, IReadOnlyList<ComboItem> items)
    {
      // The item list stays in Tag so that ShowCodes and the CellValueChanged handler can
      // translate between codes and names.
      var column = new DataGridViewComboBoxColumn { Name = property, HeaderText = property, Tag = items };
      column.Items.AddRange(items.Select(i => (object)i.DisplayName).ToArray());
      return column;
    }

    private static void ShowCodes(DataGridView grid)
    {
      foreach (DataGridViewColumn column in grid.Columns)
      {
        if (!(column.Tag is IReadOnlyList<ComboItem> items))
          continue;
        var property = typeof(VariableMapping).GetProperty(column.Name);
        foreach (DataGridViewRow row in grid.Rows)
        {
          // A code that matches no item, such as one loaded from a file, leaves the cell empty.
          int code = (int)property.GetValue(row.DataBoundItem);
          row.Cells[column.Index].Value = items.FirstOrDefault(i => i.Value == code)?.DisplayName;
        }
      }
    }

    /// <summary>
    /// A simulation name the core knows fills the unit and type; a browsed OPC tag fills the OPC type
    /// and the array flag.
    /// </summary>
    private void FillFromNames(VariableMapping vm, string property)
    {
      if (vm == null)
        return;
      // An array variable is recorded as REAL with IsArray set, so the type column never shows
      // REALARRAY.
      if (property == "SumoName" && _core?.GetVariable(vm.SumoName) is Variable v)
      {
        vm.SumoUnit = v.InCodeUnit;
        vm.SumoType = v.Type == CType_e.REALARRAY ? (int)CType_e.REAL : (int)v.Type;
        vm.IsArray = v.Type == CType_e.REALARRAY;
      }
      else if (property == "OpcTag" && _binding.IsConnected)
      {
        // The browse arrays are parallel: a tag's index in Identifiers selects its data type and
        // array flag. An unknown tag leaves the mapping unchanged.
        int i = Array.IndexOf(_opc.BrowseInfo.Identifiers, vm.OpcTag);
        if (i >= 0)
        {
          vm.OpcType = _opc.FindOpcType(_opc.BrowseInfo.DataTypes[i]);
          vm.IsArray = _opc.BrowseInfo.ArrayFlags[i];
        }
      }
      // The grids are bound to plain lists that raise no change events, so the changed fields
      // appear only after the cells are refilled and the grids redrawn.
      ShowCodes(dgv_outputs);
      ShowCodes(dgv_inputs);
      dgv_outputs.Invalidate();
      dgv_inputs.Invalidate();
    }

    private void bt_add_Click(object sender, EventArgs e)
    {
      (tabs.SelectedIndex == 0 ? _binding.OutputMappings : _binding.InputMappings).Add(new VariableMapping());
      Rebind();
    }

    private void bt_remove_Click(object sender, EventArgs e)
    {
      // Removal goes through the plugin's list; the grid only identifies the mapping to remove
      // through its current row.
      var grid = tabs.SelectedIndex == 0 ? dgv_outputs : dgv_inputs;
      if (grid.CurrentRow?.DataBoundItem is VariableMapping vm)
      {
        (tabs.SelectedIndex == 0 ? _binding.OutputMappings : _binding.InputMappings).Remove(vm);
        Rebind();
      }
    }

    private void bt_connect_Click(object sender, EventArgs e)
    {
      var err = _opc.Connect(tb_url.Text, dtp_start.Checked ? dtp_start.Value : DateTime.MinValue);
      // The message is built after Connect returns, so it shows the count of tags just browsed.
      // With no browse result, the ?. leaves the count blank.
      ShowResult(err, "Connected to " + tb_url.Text + ", " + _opc.BrowseInfo.Identifiers?.Length + " tags.");
    }

    private void bt_disconnect_Click(object sender, EventArgs e)
    {
      _opc.Disconnect();
      lb_status.Text = "Disconnected.";
      UpdateState();
    }

    private void bt_browse_Click(object sender, EventArgs e)
    {
      using (var dlg = new SaveFileDialog { Filter = "Mapping *.csv|*.csv", InitialDirectory = _opc.ProjectDirectory, OverwritePrompt = false })
      {
        if (dlg.ShowDialog(this) == DialogResult.OK)
          tb_file.Text = dlg.FileName;
      }
    }

    private void bt_load_Click(object sender, EventArgs e)
    {
      _opc.OldFileName = tb_file.Text;
      // Arguments are evaluated left to right, so LoadMappings runs before the mappings are
      // counted, and the message shows the newly loaded total.
      ShowResult(_opc.LoadMappings(), "Loaded " + (_binding.OutputMappings.Count + _binding.InputMappings.Count) + " mappings.");
    }

    private void bt_save_Click(object sender, EventArgs e)
    {
      // Validate ends an edit still open in a grid cell, so that it reaches the mapping before
      // SaveMappings writes it.
      Validate();
      _opc.OldFileName = tb_file.Text;
      ShowResult(_opc.SaveMappings(), "Saved " + tb_file.Text + ".");
    }

    private void ShowResult(IError err, string success)
    {
      // A null error means success; otherwise the error's own text replaces the success message.
      lb_status.Text = err == null ? success : err.Error();
      UpdateState();
    }

    private void UpdateState()
    {
      // Connect is enabled only when the plugin reports it is disconnected; Disconnect and Check
      // tags only when it reports a connection.
      bt_connect.Enabled = _binding.IsDisconnected;
      bt_disconnect.Enabled = bt_check.Enabled = _binding.IsConnected;
      Rebind();
    }

    /// <summary>
    /// Each binding gets a copy of the list, holding the same mappings, so that no stale row position
    /// of an earlier binding is kept.
    /// </summary>
    private void Rebind()
    {
      // The copies hold the same VariableMapping objects, so edits in the grids still change the
      // plugin's mappings.
      dgv_outputs.DataSource = new List<VariableMapping>(_binding.OutputMappings);
      dgv_inputs.DataSource = new List<VariableMapping>(_binding.InputMappings);
      ShowCodes(dgv_outputs);
      ShowCodes(dgv_inputs);
      lb_mappingError.Visible = _binding.HasMappingError;
    }

    private void Plugin_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // No rebind is needed here: the exchange only changes fields of existing mappings, such as
      // Error, so a redraw shows them.
      lb_mappingError.Visible = _binding.HasMappingError;
      dgv_outputs.Invalidate();
      dgv_inputs.Invalidate();
    }

    protected override void OnFormClosed(FormClosedEventArgs e)
    {
      ((INotifyPropertyChanged)_binding).PropertyChanged -= Plugin_PropertyChanged;
      _opc.ClearDialog();
      base.OnFormClosed(e);
    }
  }
}
