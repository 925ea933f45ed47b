namespace Sumo.GUI.Panels.Simulation
{
    partial class Simulate
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.addUnitToDiagramToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.cm_unit = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.removeUnitFromDiagramToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.cm_tabs = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.mi_delete = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_rename = new System.Windows.Forms.ToolStripMenuItem();
            this.fp = new Sumo.GUI.Basic.Panels.FourPanelControl();
            this.tc_scenarios = new Sumo.GUI.Basic.Panels.DyPanelTC();
            this.tc = new Sumo.GUI.Basic.Panels.DyPanelTC();
            this.pn_right = new Sumo.GUI.Basic.Panels.DyPanel();
            this.pn_dynamic = new Sumo.GUI.Basic.Panels.DyVerticalLayout();
            this.bt_savestates = new Sumo.GUI.Basic.Buttons.SimulateButton();
            this.bt_loadstates = new Sumo.GUI.Basic.Buttons.SimulateButton();
            this.bt_report = new Sumo.GUI.Basic.Buttons.SimulateButton();
            this.cb_dcunit = new Sumo.GUI.Basic.InputFields.ThreadSafeComboBox();
            this.cb_stunit = new Sumo.GUI.Basic.InputFields.ThreadSafeComboBox();
            this.tb_stopTime = new Sumo.GUI.Basic.InputFields.ThreadSafeTextBox();
            this.tb_dataComm = new Sumo.GUI.Basic.InputFields.ThreadSafeTextBox();
            this.bt_pause = new Sumo.GUI.Basic.Buttons.SimulateButton();
            this.bt_reset = new Sumo.GUI.Basic.Buttons.SimulateButton();
            this.tb_renametab = new System.Windows.Forms.TextBox();
            this.tm_simulationTimer = new System.Windows.Forms.Timer(this.components);
            this.cm_unit.SuspendLayout();
            this.cm_tabs.SuspendLayout();
            this.fp.SuspendLayout();
            this.pn_right.SuspendLayout();
            this.pn_dynamic.SuspendLayout();
            this.SuspendLayout();
            // 
            // addUnitToDiagramToolStripMenuItem
            // 
            this.addUnitToDiagramToolStripMenuItem.Name = "addUnitToDiagramToolStripMenuItem";
            this.addUnitToDiagramToolStripMenuItem.Size = new System.Drawing.Size(253, 24);
            this.addUnitToDiagramToolStripMenuItem.Text = "add unit to diagram";
            // 
            // cm_unit
            // 
            this.cm_unit.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.cm_unit.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.addUnitToDiagramToolStripMenuItem,
            this.removeUnitFromDiagramToolStripMenuItem});
            this.cm_unit.Name = "cm_unit";
            this.cm_unit.Size = new System.Drawing.Size(254, 52);
            // 
            // removeUnitFromDiagramToolStripMenuItem
            // 
            this.removeUnitFromDiagramToolStripMenuItem.Name = "removeUnitFromDiagramToolStripMenuItem";
            this.removeUnitFromDiagramToolStripMenuItem.Size = new System.Drawing.Size(253, 24);
            this.removeUnitFromDiagramToolStripMenuItem.Text = "remove unit from diagram";
            // 
            // cm_tabs
            // 
            this.cm_tabs.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.cm_tabs.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mi_delete,
            this.mi_rename});
            this.cm_tabs.Name = "tabsContextMenu";
            this.cm_tabs.Size = new System.Drawing.Size(133, 52);
            // 
            // mi_delete
            // 
            this.mi_delete.Name = "mi_delete";
            this.mi_delete.Size = new System.Drawing.Size(132, 24);
            this.mi_delete.Text = "delete";
            this.mi_delete.Click += new System.EventHandler(this.mi_delete_Click);
            // 
            // mi_rename
            // 
            this.mi_rename.Name = "mi_rename";
            this.mi_rename.Size = new System.Drawing.Size(132, 24);
            this.mi_rename.Text = "rename";
            this.mi_rename.Click += new System.EventHandler(this.mi_rename_Click);
            // 
            // fp
            // 
            this.fp.AutoScroll = true;
            this.fp.BackColor = System.Drawing.Color.White;
            this.fp.Controls.Add(this.tc);
            this.fp.Controls.Add(this.tc_scenarios);
            this.fp.Controls.Add(this.pn_right);
            this.fp.Dock = System.Windows.Forms.DockStyle.Fill;
            this.fp.HorizontalSplit = 0.5F;
            this.fp.Location = new System.Drawing.Point(0, 0);
            this.fp.Margin = new System.Windows.Forms.Padding(4);
            this.fp.MinSize = 50;
            this.fp.Name = "fp";
            this.fp.Size = new System.Drawing.Size(1159, 779);
            this.fp.TabIndex = 5;
            this.fp.VerticalSplit = 0.5F;
            // 
            // tc_scenarios
            // 
            this.tc_scenarios.AllowReorder = true;
            this.tc_scenarios.BackColor = System.Drawing.Color.White;
            this.tc_scenarios.ButtonHeight = 20;
            this.tc_scenarios.ButtonLineRightMargin = 0;
            this.tc_scenarios.FirstButtonX = 0;
            this.tc_scenarios.Location = new System.Drawing.Point(10, 394);
            this.tc_scenarios.Name = "tc_scenarios";
            this.tc_scenarios.Padding = new System.Windows.Forms.Padding(0, 20, 0, 0);
            this.tc_scenarios.Size = new System.Drawing.Size(564, 375);
            this.tc_scenarios.TabButtonStyle = Sumo.GUI.Basic.Panels.TabButtonStyle.Normal;
            this.tc_scenarios.TabIndex = 6;
            this.tc_scenarios.TitleMargin = 2F;
            this.tc_scenarios.MouseClick += new System.Windows.Forms.MouseEventHandler(this.tc_scenarios_MouseClick);
            this.tc_scenarios.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.tc_MouseDoubleClick);
            this.tc_scenarios.Resize += new System.EventHandler(this.tc_scenarios_Resize);
            // 
            // tc
            // 
            this.tc.AllowDrop = true;
            this.tc.AllowReorder = true;
            this.tc.BackColor = System.Drawing.Color.White;
            this.tc.ButtonHeight = 20;
            this.tc.ButtonLineRightMargin = 20;
            this.tc.FirstButtonX = 0;
            this.tc.Location = new System.Drawing.Point(584, 394);
            this.tc.Margin = new System.Windows.Forms.Padding(15, 4, 15, 4);
            this.tc.Name = "tc";
            this.tc.Padding = new System.Windows.Forms.Padding(0, 20, 0, 0);
            this.tc.Size = new System.Drawing.Size(565, 375);
            this.tc.TabButtonStyle = Sumo.GUI.Basic.Panels.TabButtonStyle.Normal;
            this.tc.TabIndex = 1;
            this.tc.TitleMargin = 2F;
            this.tc.MouseClick += new System.Windows.Forms.MouseEventHandler(this.tc_MouseClick);
            this.tc.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.tc_MouseDoubleClick);
            // 
            // pn_right
            // 
            this.pn_right.AutoVertical = false;
            this.pn_right.BackColor = System.Drawing.Color.White;
            this.pn_right.Controls.Add(this.pn_dynamic);
            this.pn_right.ITCPage_Color = System.Drawing.Color.White;
            this.pn_right.Location = new System.Drawing.Point(584, 10);
            this.pn_right.Margin = new System.Windows.Forms.Padding(4);
            this.pn_right.Name = "pn_right";
            this.pn_right.ShowScrollbars = true;
            this.pn_right.Size = new System.Drawing.Size(565, 374);
            this.pn_right.TabIndex = 0;
            // 
            // pn_dynamic
            // 
            this.pn_dynamic.AutoHorizontal = false;
            this.pn_dynamic.AutoHorizontalVal = 0;
            this.pn_dynamic.AutoScrollMargin = new System.Drawing.Size(0, 5);
            this.pn_dynamic.AutoVertical = true;
            this.pn_dynamic.AutoVerticalVal = 0;
            this.pn_dynamic.BackColor = System.Drawing.Color.White;
            this.pn_dynamic.Controls.Add(this.bt_savestates);
            this.pn_dynamic.Controls.Add(this.bt_loadstates);
            this.pn_dynamic.Controls.Add(this.bt_report);
            this.pn_dynamic.Controls.Add(this.bt_pause);
            this.pn_dynamic.Controls.Add(this.bt_reset);
            this.pn_dynamic.ITCPage_Color = System.Drawing.Color.White;
            this.pn_dynamic.LayoutPaddingBetween = 5;
            this.pn_dynamic.LayoutPaddingLeft = 5;
            this.pn_dynamic.LayoutPaddingRight = 5;
            this.pn_dynamic.Location = new System.Drawing.Point(128, 27);
            this.pn_dynamic.Name = "pn_dynamic";
            this.pn_dynamic.ShowScrollbars = false;
            this.pn_dynamic.Size = new System.Drawing.Size(342, 311);
            this.pn_dynamic.TabIndex = 1;
            this.pn_dynamic.Resize += new System.EventHandler(this.pn_dynamic_SizeChanged);
            // 
            // bt_savestates
            // 
            this.bt_savestates.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(229)))), ((int)(((byte)(242)))), ((int)(((byte)(247)))));
            this.bt_savestates.Icon = null;
            this.bt_savestates.Location = new System.Drawing.Point(36, 214);
            this.bt_savestates.Margin = new System.Windows.Forms.Padding(0, 1, 1, 2);
            this.bt_savestates.Name = "bt_savestates";
            this.bt_savestates.Padding = new System.Windows.Forms.Padding(3);
            this.bt_savestates.Size = new System.Drawing.Size(174, 13);
            this.bt_savestates.TabIndex = 24;
            this.bt_savestates.Text = "";
            this.bt_savestates.Click += new System.EventHandler(this.bt_savestates_Click);
            // 
            // bt_loadstates
            // 
            this.bt_loadstates.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(229)))), ((int)(((byte)(242)))), ((int)(((byte)(247)))));
            this.bt_loadstates.Icon = null;
            this.bt_loadstates.Location = new System.Drawing.Point(24, 199);
            this.bt_loadstates.Margin = new System.Windows.Forms.Padding(0, 2, 1, 1);
            this.bt_loadstates.Name = "bt_loadstates";
            this.bt_loadstates.Padding = new System.Windows.Forms.Padding(3);
            this.bt_loadstates.Size = new System.Drawing.Size(174, 13);
            this.bt_loadstates.TabIndex = 25;
            this.bt_loadstates.Text = "";
            this.bt_loadstates.Click += new System.EventHandler(this.bt_loadstates_Click);
            // 
            // bt_report
            // 
            this.bt_report.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(229)))), ((int)(((byte)(242)))), ((int)(((byte)(247)))));
            this.bt_report.Icon = null;
            this.bt_report.Location = new System.Drawing.Point(44, 269);
            this.bt_report.Margin = new System.Windows.Forms.Padding(1);
            this.bt_report.Name = "bt_dreport";
            this.bt_report.Size = new System.Drawing.Size(361, 48);
            this.bt_report.TabIndex = 25;
            this.bt_report.Text = "";
            this.bt_report.Click += new System.EventHandler(this.bt_report_Click);
            // 
            // cb_dcunit
            // 
            this.cb_dcunit.Dock = System.Windows.Forms.DockStyle.Fill;
            this.cb_dcunit.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cb_dcunit.FormattingEnabled = true;
            this.cb_dcunit.Location = new System.Drawing.Point(231, 24);
            this.cb_dcunit.Margin = new System.Windows.Forms.Padding(8, 3, 3, 3);
            this.cb_dcunit.Name = "cb_dcunit";
            this.cb_dcunit.Size = new System.Drawing.Size(116, 24);
            this.cb_dcunit.TabIndex = 23;
            // 
            // cb_stunit
            // 
            this.cb_stunit.Dock = System.Windows.Forms.DockStyle.Fill;
            this.cb_stunit.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cb_stunit.FormattingEnabled = true;
            this.cb_stunit.Location = new System.Drawing.Point(231, 8);
            this.cb_stunit.Margin = new System.Windows.Forms.Padding(8, 3, 3, 3);
            this.cb_stunit.Name = "cb_stunit";
            this.cb_stunit.Size = new System.Drawing.Size(116, 24);
            this.cb_stunit.TabIndex = 22;
            // 
            // tb_stopTime
            // 
            this.tb_stopTime.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tb_stopTime.Location = new System.Drawing.Point(100, 9);
            this.tb_stopTime.Margin = new System.Windows.Forms.Padding(4);
            this.tb_stopTime.Name = "tb_stopTime";
            this.tb_stopTime.Size = new System.Drawing.Size(119, 22);
            this.tb_stopTime.TabIndex = 18;
            this.tb_stopTime.Text = "1";
            // 
            // tb_dataComm
            // 
            this.tb_dataComm.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tb_dataComm.Location = new System.Drawing.Point(100, 25);
            this.tb_dataComm.Margin = new System.Windows.Forms.Padding(4);
            this.tb_dataComm.Name = "tb_dataComm";
            this.tb_dataComm.Size = new System.Drawing.Size(119, 22);
            this.tb_dataComm.TabIndex = 20;
            this.tb_dataComm.Text = "1";
            // 
            // bt_pause
            // 
            this.bt_pause.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(229)))), ((int)(((byte)(242)))), ((int)(((byte)(247)))));
            this.bt_pause.Icon = null;
            this.bt_pause.Location = new System.Drawing.Point(24, 83);
            this.bt_pause.Margin = new System.Windows.Forms.Padding(1);
            this.bt_pause.Name = "bt_pause";
            this.bt_pause.Padding = new System.Windows.Forms.Padding(3);
            this.bt_pause.Size = new System.Drawing.Size(361, 48);
            this.bt_pause.TabIndex = 22;
            this.bt_pause.Text = "pause";
            this.bt_pause.Click += new System.EventHandler(this.bt_pause_Click);
            // 
            // bt_reset
            // 
            this.bt_reset.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(229)))), ((int)(((byte)(242)))), ((int)(((byte)(247)))));
            this.bt_reset.Icon = null;
            this.bt_reset.Location = new System.Drawing.Point(2, 2);
            this.bt_reset.Margin = new System.Windows.Forms.Padding(1);
            this.bt_reset.Name = "bt_coldstart";
            this.bt_reset.Size = new System.Drawing.Size(361, 48);
            this.bt_reset.TabIndex = 19;
            this.bt_reset.Text = "coldstart";
            this.bt_reset.Click += new System.EventHandler(this.bt_reset_Click);
            // 
            // tb_renametab
            // 
            this.tb_renametab.Location = new System.Drawing.Point(0, 0);
            this.tb_renametab.Margin = new System.Windows.Forms.Padding(4);
            this.tb_renametab.Name = "tb_renametab";
            this.tb_renametab.Size = new System.Drawing.Size(132, 22);
            this.tb_renametab.TabIndex = 0;
            this.tb_renametab.Visible = false;
            this.tb_renametab.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tb_renametab_KeyPress);
            this.tb_renametab.Leave += new System.EventHandler(this.tb_renametab_Leave);
            // 
            // tm_simulationTimer
            // 
            this.tm_simulationTimer.Interval = 500;
            this.tm_simulationTimer.Tick += new System.EventHandler(this.tm_simulationTimer_Tick);
            // 
            // Simulate
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tb_renametab);
            this.Controls.Add(this.fp);
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "Simulate";
            this.Size = new System.Drawing.Size(1159, 779);
            this.VisibleChanged += new System.EventHandler(this.Simulate_VisibleChanged);
            this.cm_unit.ResumeLayout(false);
            this.cm_tabs.ResumeLayout(false);
            this.fp.ResumeLayout(false);
            this.pn_right.ResumeLayout(false);
            this.pn_dynamic.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
        private System.Windows.Forms.ToolStripMenuItem addUnitToDiagramToolStripMenuItem;
        private System.Windows.Forms.ContextMenuStrip cm_unit;
        private System.Windows.Forms.ToolStripMenuItem removeUnitFromDiagramToolStripMenuItem;
        private Sumo.GUI.Basic.Panels.FourPanelControl fp;
        private Sumo.GUI.Basic.Panels.DyPanel pn_right;
        private Sumo.GUI.Basic.InputFields.ThreadSafeTextBox tb_dataComm;
        private Sumo.GUI.Basic.InputFields.ThreadSafeTextBox tb_stopTime;
        private Sumo.GUI.Basic.InputFields.ThreadSafeComboBox cb_dcunit;
        private Sumo.GUI.Basic.InputFields.ThreadSafeComboBox cb_stunit;
        private System.Windows.Forms.ContextMenuStrip cm_tabs;
        private System.Windows.Forms.ToolStripMenuItem mi_delete;
        private System.Windows.Forms.ToolStripMenuItem mi_rename;
        private System.Windows.Forms.TextBox tb_renametab;
        internal Sumo.GUI.Basic.Panels.DyPanelTC tc;
        private System.Windows.Forms.Timer tm_simulationTimer;
        public Sumo.GUI.Basic.Buttons.SimulateButton bt_reset;
        private Sumo.GUI.Basic.Buttons.SimulateButton bt_pause;  
        internal Sumo.GUI.Basic.Buttons.SimulateButton bt_report;
        private Sumo.GUI.Basic.Panels.DyVerticalLayout pn_dynamic;
        internal Sumo.GUI.Basic.Panels.DyPanelTC tc_scenarios;
        private Sumo.GUI.Basic.Buttons.SimulateButton bt_loadstates;
        private Sumo.GUI.Basic.Buttons.SimulateButton bt_savestates;
    }
}
