/*
 * A WinForms user control that shows one input data table in a TimeTableControl and edits it. The
 * user can paste a new table from the clipboard, rename it, pick an interpolation, toggle cycling
 * and set a cycle time in hours. Interpolation, cycle flag and cycle time changes go through
 * UndoManager commands. A paste or a new name is only announced through NewInputData or
 * InputNameChange, and the listener acts on it. While the form writes control values itself it
 * raises _applying, so the cycle handlers do not turn those writes back into commands. After every
 * execute, undo or redo, the cycle fields are reread from InputData.
 */
using Sumo.GUI.Panels.InputConfiguration.Commands;
using Sumo.Logic.Plants;
using Sumo.Logic.Projects;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.EventArguments;
using Sumo.Support.Logging;
using Sumo.Support.Undomanager;
using SumoGUITools.Controls;
using SumoGUITools.Support;
using AlriBex.Support;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Sumo.GUI.Panels.InputConfiguration
{
    // main content page in a container for the input data tables (displays only one table at the time, changeable)

    /// <summary>
    /// form for the input data in the input configuration panel
    /// </summary>
    internal class DataInputForm : UserControl
    {
        #region Data
        /// <summary>
        /// event triggered when a new input is pasted
        /// </summary>
        public Event NewInputData = new Event(true);
        /// <summary>
        /// event triggered when the name should be set for the input table
        /// </summary>
        public Event<StringEventArgs> InputNameChange = new Event<StringEventArgs>(true);

        /// <summary>
        /// table displaying the input data
        /// </summary>
        private TimeTableControl tt_table = new TimeTableControl();

        /// <summary>
        /// are we currently setting new values (inhibits setting data to prevent loops)
        /// </summary>
        private bool _applying;
        /// <summary>
        /// do we validate headers when pasting data (or do we just try to interpret data directly)
        /// </summary>
        public bool ValidateHeaders {get;set;}

        /// <summary>
        /// ID of the process unit that owns this input data
        /// </summary>
        public int OwnerProcUnit {get;set;}

        /// <summary>
        /// actual input data to view
        /// </summary>
        public InputDataTable InputData {get;set;}
        #endregion

        #region Construction
        /// <summary>
        /// form for the input data in the input configuration panel
        /// </summary>
        public DataInputForm()
        {
            // Raised while controls are built and labelled; InputData is still null here, so the
            // change handlers return early anyway.
            _applying = true;
            InitializeComponent();

            LanguageSupport.Instance().LanguageChanged.RegisterPermanent(DataInputForm_LanguageChanged);
            LanguageSupport.Instance().AddControl(bt_paste,LanguageSupport.ControlText,"@TR_DATAINPUT_PASTE");
            LanguageSupport.Instance().AddControl(cb_cycle,LanguageSupport.ControlText,"@TR_DATAINPUT_CYCLE_START");
            LanguageSupport.Instance().AddControl(lb_cycleend,LanguageSupport.ControlText,"@TR_DATAINPUT_CYCLE_END");

            _applying = false;

            // Called once directly so the interpolation list is filled and the controls are laid
            // out in the current language before any language change happens.
            DataInputForm_LanguageChanged(this,EventArgs.Empty);

            // Any executed, undone or redone command may have changed the cycle settings, so all
            // three events share one refresh handler.
            UndoManager.Instance.Executed.RegisterPermanent(Instance_Executed);
            UndoManager.Instance.Undone.RegisterPermanent(Instance_Executed);
            UndoManager.Instance.Redone.RegisterPermanent(Instance_Executed);


            ValidateHeaders = true;

            HoverFocusHelper.RegisterBreaker(tb_cycletime);
            HoverFocusHelper.RegisterBreaker(tb_name);
            // The table keeps its first two rows frozen.
            tt_table.Table.FrozenRows = 2;
            // The table is added after the designer controls; its bounds are set only in
            // DataInputForm_Resize.
            Controls.Add(tt_table);
        }

        /// <summary>
        /// function that hides extra info
        /// </summary>
        public void HideExtra(bool hide = true)
        {
            // Hides or shows every control except the paste button and the table.
            lb_cycleend.Visible = cb_interpolation.Visible= tb_cycletime.Visible= tb_name.Visible = bt_help.Visible= cb_cycle.Visible = !hide;
        }
        #endregion

        #region Internal functions
        private void Instance_Executed(object sender, UndoableCommandEventArgs e)
        {
            if(InputData == null)
            {
                return;
            }
            _applying = true;
            // The cycle time is stored in milliseconds and shown in hours, for example 5,400,000
            // ms over 3,600,000 ms per hour shows 1.5.
            tb_cycletime.Text = SumoConverter.ToString(InputData.CycleTimeMs / (double) Sumo.Support.DataManipulation.Constants.UnitConversion.HOURS_TO_MS);
            // Done under _applying so cb_cycle_CheckedChanged does not execute a new command from
            // inside an undo or redo.
            cb_cycle.Checked = InputData.Cycle;

            _applying = false;
        }

        private void DataInputForm_LanguageChanged(object sender, EventArgs e)
        {
            _applying = true;
            // Clearing Items resets the selection, so it is saved first; with nothing selected
            // yet, as on the first call, it falls back to 0.
            int selIndex = cb_interpolation.SelectedIndex;
            if(selIndex<0)
            {
                selIndex = 0;
            }
            cb_interpolation.Items.Clear();
            // Adds one entry per InterpolationType from None up to, but not including, Last, in
            // enum order, so an item index equals the enum value cast to int; the interpolation
            // handlers rely on that.
            for(InterpolationType current = InterpolationType.None;current<InterpolationType.Last;current++)
            {
                cb_interpolation.Items.Add(LanguageSupport.Instance().Translate("@TR_DATAINPUT_INTERPOLATION_" + current.ToString().ToUpperInvariant()));
            }
            // This raises SelectedIndexChanged, but the handler only issues a command when the
            // index differs from InputData.Interpolation.
            cb_interpolation.SelectedIndex = selIndex;

            // Translated text can change the widths of the auto-sized controls, so every control
            // is re-chained left to right with 5 pixel gaps, starting at the paste button's right
            // edge.
            tb_name.Left = bt_paste.Right + 5;
            cb_interpolation.Left = tb_name.Right+5;
            cb_cycle.Left = cb_interpolation.Right+5;
            tb_cycletime.Left = cb_cycle.Right + 5;
            lb_cycleend.Left = tb_cycletime.Right + 5;

            bt_help.Left = lb_cycleend.Right+5;
            _applying = false;
        }

        private void MessageError(string msg, params string[] args)
        {
            SumoMessageBox.Show(LanguageSupport.Instance().Translate(msg,args), LanguageSupport.Instance().Translate("@TR_DATAINPUT_INFORMATIONTITLE"), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }

        private void bt_paste_Click(object sender, EventArgs e)
        {
            // InputData is cleared first and restored if the paste fails, so the form keeps
            // pointing at the table it still shows.
            InputDataTable previous = InputData;
            InputData = null;
            // Built before the clipboard checks and dropped if any check or the parse fails.
            InputDataTable table = new InputDataTable(GSE.Project);
            if(ClipboardWrapper.ContainsText()==false)
            {
                InputData = previous;
                MessageError("@ERROR_DATAINPUT_NODATAONCLIPBOARD");
                return;
            }
            // Strips carriage returns, so CRLF line ends become plain \n before parsing.
            string input = ClipboardWrapper.GetText().Replace("\r", "");
            if(input=="")
            {
                InputData = previous;
                MessageError("@ERROR_DATAINPUT_NODATAONCLIPBOARD");
                return;
            }
            ProcUnit owner = GSE.WorkingTable.GetUnitByID(OwnerProcUnit);
            
            // On failure PastedData leaves its reason in LastError, which is shown as a
            // translatable message key.
            if(table.PastedData(input, ValidateHeaders,owner)==false)
            {
                InputData = previous;
                MessageError(table.LastError);
                return;
            }

            // The grid shows the new table before InputData is set and before NewInputData fires,
            // so listeners find it already displayed.
            ShowTableInternal(table);
            InputData = table;
            NewInputData.Invoke(this, EventArgs.Empty);

            // Checked again because the NewInputData handlers run in between and may have changed
            // InputData.
            if(InputData !=null)
            {
                tb_name.Text = InputData.Name;
                // The pasted table takes the interpolation currently selected in the combo box;
                // this is a direct assignment, not an undo command.
                InputData.Interpolation = (InterpolationType)cb_interpolation.SelectedIndex;
            }

            _applying = true;
            tt_table.VerticalScrollbar.Value = 0f;
            _applying = false;

            Refresh();
        }

        private void ShowTableInternal(InputDataTable table)
        {
            tt_table.Table.Source = table;
            tt_table.Visible = table!=null;
            // Row height is 16 pixels scaled for DPI, for example 24 at a scale of 1.5.
            tt_table.Table.ItemHeight = (int)(16*Sumo.Support.DataManipulation.Constants.DPI.DPIScale);
        }
        #endregion

        #region Public functions
        /// <summary>
        /// shows a data-input table in this form
        /// </summary>
        public void ShowTable(InputDataTable table)
        {
            // Assigned before the null check, so a null table drops the reference while the grid
            // and fields keep showing the old content.
            InputData = table;
            if(table==null)
            {
                SumoMessageBox.Show("no table");
                return;
            }
            _applying = true;
            // InputData already equals table here, so the interpolation handler sees no difference
            // and adds no undo step.
            cb_interpolation.SelectedIndex = (int)table.Interpolation;
            
            ShowTableInternal(table);
            // Clears any red marking left by an earlier invalid cycle time.
            tb_cycletime.BackColor = Color.White;
            tb_cycletime.Text = SumoConverter.ToString(table.CycleTimeMs / (double) Sumo.Support.DataManipulation.Constants.UnitConversion.HOURS_TO_MS);
            cb_cycle.Checked = table.Cycle;
            tb_name.Text = table.Name;
            _applying = false;

            Refresh();
        }
        /// <summary>
        /// clears the table
        /// </summary>
        public void ClearTable()
        {
            // Under _applying because InputData is still set until the end, and unchecking
            // cb_cycle would otherwise execute a command on it.
            _applying = true;
            tt_table.Table.Source = null;
            tt_table.Hide();
            tb_name.Clear();
            tb_cycletime.Clear();
            cb_cycle.Checked = false;
            InputData = null;
            _applying = false;
        }
        #endregion

        #region Event handling

        private void tb_name_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Enter confirms the name; marking the key handled keeps it from reaching the text
            // box.
            if(e.KeyChar == '\r' && InputData != null)
            {
                if (tb_name.Text != InputData.Name)
                {
                    // The form does not rename the table itself; the InputNameChange listener
                    // does.
                    InputNameChange?.Invoke(this, new StringEventArgs(tb_name.Text));
                }
                e.Handled = true;
            }
        }

        private void cb_interpolation_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (InputData==null)
            { 
                return;
            }
            // The bounds keep the cast to InterpolationType valid; the equality test avoids a
            // redundant command.
            if(cb_interpolation.SelectedIndex >= 0 && cb_interpolation.SelectedIndex < (int)InterpolationType.Last && cb_interpolation.SelectedIndex != (int)InputData.Interpolation)
            {
                UndoManager.Instance.Execute(new ChangeInputInterpolationCommand(InputData, (InterpolationType)cb_interpolation.SelectedIndex, GSE.Engine, GSE.Project));
            }
         }

        private void tb_name_Validated(object sender, EventArgs e)
        {
            // Unlike Leave and Enter, Validated ignores blank or whitespace-only names.
            if (InputData == null ||string.IsNullOrWhiteSpace(tb_name.Text))
            {
                return;
            }
            if (tb_name.Text != InputData.Name)
            {
                InputNameChange?.Invoke(this, new StringEventArgs(tb_name.Text));
            }
        }

        private void tb_cycletime_Leave(object sender, EventArgs e)
        {
            // The guard returns when InputData is null or while the form itself is applying
            // values.
            if (InputData == null || _applying)
            {
                return;
            }
            double cycle = 0;
            if (SumoConverter.DoubleTryParse(tb_cycletime.Text, out cycle))
            {
                // Hours become whole milliseconds; Convert.ToInt64 rounds to the nearest value,
                // for example 0.5 hours gives 1,800,000 ms.
                long cycleMS = Convert.ToInt64(cycle * Sumo.Support.DataManipulation.Constants.UnitConversion.HOURS_TO_MS);
                // An unchanged value adds no undo step, but still clears any red marking.
                if(cycleMS!=InputData.CycleTimeMs)
                {
                    UndoManager.Instance.Execute(new ChangeCycleTimeCommand(InputData, cycleMS, GSE.Engine, GSE.Project));
                }
                tb_cycletime.BackColor = Color.White;
            }
            else
            {
                // Unparsable text is only marked red; the stored cycle time stays as it was.
                tb_cycletime.BackColor = Color.Red;
            }
        }

        private void tb_cycletime_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == '\r')
            {
                // Enter applies the value by the same path as leaving the box.
                tb_cycletime_Leave(sender, e);
                e.Handled = true;
            }
        }

        private void tb_name_Leave(object sender, EventArgs e)
        {
            if (InputData != null && tb_name.Text != InputData.Name)
            {
                InputNameChange?.Invoke(this, new StringEventArgs(tb_name.Text));
            }
        }
        private void cb_cycle_CheckedChanged(object sender, EventArgs e)
        {
            if (InputData != null && _applying==false)
            {
                // The new checked state becomes an undoable command; on undo, Instance_Executed
                // sets the box back under _applying.
                UndoManager.Instance.Execute(new ChangeCycleActiveCommand(InputData,cb_cycle.Checked, GSE.Engine, GSE.Project));
            }
        }

        /// <summary>
        /// handles DPI change
        /// </summary>
        public void DPIChanged(object sender, DPIChangedEventArgs e)
        {
            // Reruns the resize layout so the table's top offset uses the new scale.
            DataInputForm_Resize(sender, e);
        }

        private void bt_help_Click(object sender, EventArgs e)
        {
            // The help button broadcasts a translated QuickHelp info message rather than opening a
            // dialog.
            TextBroadcaster.Broadcast(this, new Sumo.Support.DataManipulation.SumoMessage(SumoMessageCategory.QuickHelp,LanguageSupport.Instance().Translate("@TR_QUICKHELP_DYNAMICDATA_GENERAL"),"", BasicErrorTypes.Info));
        }
        #endregion

        #region Internals
        private void DataInputForm_Resize(object sender, EventArgs e)
        {
            tt_table.Left = 0;
            // The table starts 40 DPI-scaled pixels down, below the row of controls, and fills the
            // rest; at a height of 280 and scale 1 it is 240 high.
            tt_table.Top = (int)(40 * Sumo.Support.DataManipulation.Constants.DPI.DPIScale);
            tt_table.Width = ClientRectangle.Width;
            tt_table.Height = ClientRectangle.Height- tt_table.Top;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            // Unregistered so the language singleton no longer calls into a disposed control.
            LanguageSupport.Instance().LanguageChanged.Unregister(DataInputForm_LanguageChanged);
            
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private System.ComponentModel.IContainer components = null;
        private Button bt_paste;
        private TextBox tb_name;
        private ComboBox cb_interpolation;
        private CheckBox cb_cycle;
        private Label lb_cycleend;
        private TextBox tb_cycletime;
        private Button bt_help;

        private void InitializeComponent()
        {
            bt_help = new Button();
            lb_cycleend = new Label();
            tb_cycletime = new TextBox();
            cb_cycle = new CheckBox();
            cb_interpolation = new ComboBox();
            tb_name = new TextBox();
            bt_paste = new Button();
            SuspendLayout();
            // 
            // bt_help
            // 
            bt_help.BackColor = System.Drawing.SystemColors.Control;
            bt_help.Location = new System.Drawing.Point(646, 13);
            bt_help.Margin = new Padding(2);
            bt_help.Name = "bt_help";
            bt_help.Size = new System.Drawing.Size(20, 22);
            bt_help.TabIndex = 8;
            bt_help.Text = "?";
            bt_help.UseVisualStyleBackColor = false;
            bt_help.Click += bt_help_Click;
            // 
            // lb_cycleend
            // 
            lb_cycleend.AutoSize = true;
            lb_cycleend.Location = new System.Drawing.Point(590, 19);
            lb_cycleend.Name = "lb_cycleend";
            lb_cycleend.Size = new System.Drawing.Size(33, 13);
            lb_cycleend.TabIndex = 7;
            lb_cycleend.Text = "hours";
            // 
            // tb_cycletime
            // 
            tb_cycletime.Location = new System.Drawing.Point(539, 15);
            tb_cycletime.Name = "tb_cycletime";
            tb_cycletime.Size = new System.Drawing.Size(45, 20);
            tb_cycletime.TabIndex = 7;
            tb_cycletime.KeyPress += tb_cycletime_KeyPress;
            tb_cycletime.Leave += tb_cycletime_Leave;
            // 
            // cb_cycle
            // 
            cb_cycle.AutoSize = true;
            cb_cycle.Location = new System.Drawing.Point(422, 17);
            cb_cycle.Name = "cb_cycle";
            cb_cycle.Size = new System.Drawing.Size(111, 17);
            cb_cycle.TabIndex = 4;
            cb_cycle.Text = "cycle starting from";
            cb_cycle.UseVisualStyleBackColor = true;
            cb_cycle.CheckedChanged += cb_cycle_CheckedChanged;
            // 
            // cb_interpolation
            // 
            cb_interpolation.DropDownStyle = ComboBoxStyle.DropDownList;
            cb_interpolation.FormattingEnabled = true;
            cb_interpolation.Location = new System.Drawing.Point(295, 15);
            cb_interpolation.Name = "cb_interpolation";
            cb_interpolation.Size = new System.Drawing.Size(121, 21);
            cb_interpolation.TabIndex = 3;
            cb_interpolation.SelectedIndexChanged += cb_interpolation_SelectedIndexChanged;
            // 
            // tb_name
            // 
            tb_name.Location = new System.Drawing.Point(168, 16);
            tb_name.Name = "tb_name";
            tb_name.Size = new System.Drawing.Size(121, 20);
            tb_name.TabIndex = 2;
            tb_name.KeyPress += tb_name_KeyPress;
            tb_name.Leave += tb_name_Leave;
            tb_name.Validated += tb_name_Validated;
            // 
            // bt_paste
            // 
            bt_paste.AutoSize = true;
            bt_paste.Location = new System.Drawing.Point(15, 12);
            bt_paste.Name = "bt_paste";
            bt_paste.Size = new System.Drawing.Size(147, 27);
            bt_paste.TabIndex = 0;
            bt_paste.Text = "paste from clipboard";
            bt_paste.UseVisualStyleBackColor = true;
            bt_paste.Click += bt_paste_Click;
            // 
            // DataInputForm
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            Controls.Add(bt_help);
            Controls.Add(lb_cycleend);
            Controls.Add(tb_cycletime);
            Controls.Add(cb_cycle);
            Controls.Add(cb_interpolation);
            Controls.Add(tb_name);
            Controls.Add(bt_paste);
            Name = "DataInputForm";
            Size = new System.Drawing.Size(1280, 280);
            Resize += DataInputForm_Resize;
            ResumeLayout(false);
            PerformLayout();
        }
        #endregion
        #endregion
    }
}
