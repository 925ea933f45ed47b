namespace Sumo.GUI.Panels.OutputConfiguration
{
    partial class Monitor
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
            components = new System.ComponentModel.Container();
            this.cm_unit = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.addUnitToDiagramToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.removeUnitFromDiagramToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.cm_tabs = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.mi_delete = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_clone = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_rename = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_import = new System.Windows.Forms.ToolStripMenuItem();
            this.lb_diagrams = new System.Windows.Forms.Label();
            this.lb_variables = new System.Windows.Forms.Label();
            this.tb_renametab = new System.Windows.Forms.TextBox();
            this.fp = new Sumo.GUI.Basic.Panels.FourPanelControl();
            this.pn_locals = new Sumo.GUI.Basic.Panels.DyPanel();
            this.tc = new Sumo.GUI.Basic.Panels.DyPanelTC();
            this.tlp_buttons = new Basic.Panels.DyVerticalLayout();
            this.bt_sankey = new Basic.Buttons.SimulateButton();
            this.bt_barchart = new Basic.Buttons.SimulateButton();
            this.bt_piechart = new Basic.Buttons.SimulateButton();
            this.bt_table = new Basic.Buttons.SimulateButton();
            this.bt_xychart = new Basic.Buttons.SimulateButton();
            this.bt_timechart = new Basic.Buttons.SimulateButton();
            this.pn_right = new Sumo.GUI.Basic.Panels.DyPanel();
            this.vtree = new Sumo.GUI.Basic.VariableTrees.OutputSetupTree();
            this.mi_onpipes = new System.Windows.Forms.ToolStripMenuItem();
            this.cm_unit.SuspendLayout();
            this.cm_tabs.SuspendLayout();
            this.fp.SuspendLayout();
            this.tlp_buttons.SuspendLayout();
            this.SuspendLayout();
            // 
            // cm_unit
            // 
            this.cm_unit.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.cm_unit.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.addUnitToDiagramToolStripMenuItem,
            this.removeUnitFromDiagramToolStripMenuItem});
            this.cm_unit.Name = "cm_unit";
            this.cm_unit.Size = new System.Drawing.Size(70, 48);
            // 
            // addUnitToDiagramToolStripMenuItem
            // 
            this.addUnitToDiagramToolStripMenuItem.Name = "addUnitToDiagramToolStripMenuItem";
            this.addUnitToDiagramToolStripMenuItem.Size = new System.Drawing.Size(69, 22);
            // 
            // removeUnitFromDiagramToolStripMenuItem
            // 
            this.removeUnitFromDiagramToolStripMenuItem.Name = "removeUnitFromDiagramToolStripMenuItem";
            this.removeUnitFromDiagramToolStripMenuItem.Size = new System.Drawing.Size(69, 22);
            // 
            // cm_tabs
            // 
            this.cm_tabs.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.cm_tabs.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mi_delete,
            this.mi_clone,
            this.mi_rename,
            this.mi_import,
            this.mi_onpipes});
            this.cm_tabs.Name = "tabsContextMenu";
            this.cm_tabs.Size = new System.Drawing.Size(219, 152);
            // 
            // mi_delete
            // 
            this.mi_delete.Name = "mi_delete";
            this.mi_delete.Size = new System.Drawing.Size(218, 24);
            this.mi_delete.Text = "Delete";
            this.mi_delete.Click += new System.EventHandler(this.DeleteOutputTab);
            // 
            // mi_clone
            // 
            this.mi_clone.Name = "mi_clone";
            this.mi_clone.Size = new System.Drawing.Size(218, 24);
            this.mi_clone.Text = "Clone";
            this.mi_clone.Click += new System.EventHandler(this.CloneOutputTab);
            // 
            // mi_rename
            // 
            this.mi_rename.Name = "mi_rename";
            this.mi_rename.Size = new System.Drawing.Size(218, 24);
            this.mi_rename.Text = "Rename";
            this.mi_rename.Click += new System.EventHandler(this.RenameOutputTab);
            // 
            // mi_import
            // 
            this.mi_import.Name = "mi_import";
            this.mi_import.Size = new System.Drawing.Size(218, 24);
            this.mi_import.Text = "Import data";
            this.mi_import.Click += new System.EventHandler(this.mi_import_Click);
            // 
            // lb_diagrams
            // 
            this.lb_diagrams.AutoSize = true;
            this.lb_diagrams.BackColor = System.Drawing.Color.White;
            this.lb_diagrams.Dock = System.Windows.Forms.DockStyle.Top;
            this.lb_diagrams.Font = new System.Drawing.Font("Calibri", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.lb_diagrams.ForeColor = System.Drawing.Color.Navy;
            this.lb_diagrams.Location = new System.Drawing.Point(0, 10);
            this.lb_diagrams.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lb_diagrams.Name = "lb_diagrams";
            this.lb_diagrams.Size = new System.Drawing.Size(74, 21);
            this.lb_diagrams.TabIndex = 3;
            this.lb_diagrams.Text = "diagrams";
            // 
            // lb_variables
            // 
            this.lb_variables.AutoSize = true;
            this.lb_variables.BackColor = System.Drawing.Color.White;
            this.lb_variables.Dock = System.Windows.Forms.DockStyle.Top;
            this.lb_variables.Font = new System.Drawing.Font("Calibri", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.lb_variables.ForeColor = System.Drawing.Color.Navy;
            this.lb_variables.Location = new System.Drawing.Point(0, 10);
            this.lb_variables.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lb_variables.Name = "lb_variables";
            this.lb_variables.Size = new System.Drawing.Size(72, 21);
            this.lb_variables.TabIndex = 4;
            this.lb_variables.Text = "variables";
            // 
            // tb_renametab
            // 
            this.tb_renametab.Location = new System.Drawing.Point(11, 22);
            this.tb_renametab.Margin = new System.Windows.Forms.Padding(4);
            this.tb_renametab.Name = "tb_renametab";
            this.tb_renametab.Size = new System.Drawing.Size(132, 22);
            this.tb_renametab.TabIndex = 0;
            this.tb_renametab.Visible = false;
            this.tb_renametab.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tb_renametab_KeyPress);
            this.tb_renametab.Leave += new System.EventHandler(this.tb_renametab_Leave);
            // 
            // fp
            // 
            this.fp.BackColor = System.Drawing.Color.White;
            this.fp.Controls.Add(this.pn_locals);
            this.fp.Controls.Add(this.tc);
            this.fp.Controls.Add(this.tlp_buttons);
            this.fp.Controls.Add(this.pn_right);
            this.fp.Dock = System.Windows.Forms.DockStyle.Fill;
            this.fp.HorizontalSplit = 0.5F;
            this.fp.Location = new System.Drawing.Point(0, 0);
            this.fp.Margin = new System.Windows.Forms.Padding(4);
            this.fp.MinSize = 50;
            this.fp.Name = "fp";
            this.fp.Size = new System.Drawing.Size(933, 738);
            this.fp.TabIndex = 4;
            this.fp.VerticalSplit = 0.5F;
            // 
            // pn_locals
            // 
            this.pn_locals.AutoVertical = false;
            this.pn_locals.BackColor = System.Drawing.Color.White;
            this.pn_locals.ITCPage_Color = System.Drawing.Color.White;
            this.pn_locals.Location = new System.Drawing.Point(10, 374);
            this.pn_locals.Margin = new System.Windows.Forms.Padding(4);
            this.pn_locals.Name = "pn_locals";
            this.pn_locals.ShowScrollbars = false;
            this.pn_locals.Size = new System.Drawing.Size(451, 354);
            this.pn_locals.TabIndex = 0;
            // 
            // tc
            // 
            this.tc.AllowDrop = true;
            this.tc.AllowReorder = true;
            this.tc.BackColor = System.Drawing.Color.White;
            this.tc.ButtonHeight = 20;
            this.tc.ButtonLineRightMargin = 20;
            this.tc.FirstButtonX = 0;
            this.tc.Location = new System.Drawing.Point(471, 374);
            this.tc.Margin = new System.Windows.Forms.Padding(4);
            this.tc.Name = "tc";
            this.tc.Padding = new System.Windows.Forms.Padding(0, 20, 0, 0);
            this.tc.Size = new System.Drawing.Size(452, 354);
            this.tc.TabButtonStyle = Basic.Panels.TabButtonStyle.Normal;
            this.tc.TabIndex = 1;
            this.tc.TitleMargin = 2F;
            this.tc.DragDrop += new System.Windows.Forms.DragEventHandler(this.tc_DragDrop);
            this.tc.DragEnter += new System.Windows.Forms.DragEventHandler(this.tc_DragEnter);
            this.tc.DragOver += new System.Windows.Forms.DragEventHandler(this.tc_DragEnter);
            this.tc.MouseClick += new System.Windows.Forms.MouseEventHandler(this.tc_MouseClick);
            this.tc.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.tc_MouseDoubleClick);
            // 
            // tlp_buttons
            // 
            this.tlp_buttons.AutoHorizontal = false;
            this.tlp_buttons.AutoHorizontalVal = 0;
            this.tlp_buttons.AutoScrollMargin = new System.Drawing.Size(0, 5);
            this.tlp_buttons.AutoVertical = true;
            this.tlp_buttons.AutoVerticalVal = 0;
            this.tlp_buttons.BackColor = System.Drawing.Color.White;
            this.tlp_buttons.Controls.Add(this.bt_sankey);
            this.tlp_buttons.Controls.Add(this.bt_barchart);
            this.tlp_buttons.Controls.Add(this.bt_piechart);
            this.tlp_buttons.Controls.Add(this.bt_table);
            this.tlp_buttons.Controls.Add(this.bt_xychart);
            this.tlp_buttons.Controls.Add(this.bt_timechart);
            this.tlp_buttons.ITCPage_Color = System.Drawing.Color.White;
            this.tlp_buttons.LayoutPaddingBetween = 5;
            this.tlp_buttons.LayoutPaddingLeft = 5;
            this.tlp_buttons.LayoutPaddingRight = 5;
            this.tlp_buttons.Location = new System.Drawing.Point(10, 10);
            this.tlp_buttons.Name = "tlp_buttons";
            this.tlp_buttons.ShowScrollbars = false;
            this.tlp_buttons.Size = new System.Drawing.Size(451, 354);
            this.tlp_buttons.TabIndex = 1;
            this.tlp_buttons.Resize += new System.EventHandler(this.tlp_buttons_Resize);
            // 
            // bt_sankey
            // 
            this.bt_sankey.AutoScroll = true;
            this.bt_sankey.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(229)))), ((int)(((byte)(242)))), ((int)(((byte)(247)))));
            this.bt_sankey.Icon = null;
            this.bt_sankey.Location = new System.Drawing.Point(24, 200);
            this.bt_sankey.Margin = new System.Windows.Forms.Padding(1);
            this.bt_sankey.Name = "bt_sankey";
            this.bt_sankey.Size = new System.Drawing.Size(439, 48);
            this.bt_sankey.TabIndex = 5;
            this.bt_sankey.Text = "sankey";
            this.bt_sankey.Click += new System.EventHandler(this.Btn_AddSankey_Click);
            // 
            // bt_barchart
            // 
            this.bt_barchart.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(229)))), ((int)(((byte)(242)))), ((int)(((byte)(247)))));
            this.bt_barchart.Icon = null;
            this.bt_barchart.Location = new System.Drawing.Point(24, 128);
            this.bt_barchart.Margin = new System.Windows.Forms.Padding(1);
            this.bt_barchart.Name = "bt_barchart";
            this.bt_barchart.Size = new System.Drawing.Size(439, 48);
            this.bt_barchart.TabIndex = 3;
            this.bt_barchart.Text = "barchart";
            this.bt_barchart.Click += new System.EventHandler(this.Btn_AddBarchart_Click);
            // 
            // bt_piechart
            // 
            this.bt_piechart.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(229)))), ((int)(((byte)(242)))), ((int)(((byte)(247)))));
            this.bt_piechart.Icon = null;
            this.bt_piechart.Location = new System.Drawing.Point(24, 164);
            this.bt_piechart.Margin = new System.Windows.Forms.Padding(1);
            this.bt_piechart.Name = "bt_piechart";
            this.bt_piechart.Size = new System.Drawing.Size(439, 48);
            this.bt_piechart.TabIndex = 4;
            this.bt_piechart.Text = "piechart";
            this.bt_piechart.Click += new System.EventHandler(this.Btn_AddPiechart_Click);
            // 
            // bt_table
            // 
            this.bt_table.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(229)))), ((int)(((byte)(242)))), ((int)(((byte)(247)))));
            this.bt_table.Icon = null;
            this.bt_table.Location = new System.Drawing.Point(24, 15);
            this.bt_table.Margin = new System.Windows.Forms.Padding(1);
            this.bt_table.Name = "bt_table";
            this.bt_table.Size = new System.Drawing.Size(439, 48);
            this.bt_table.TabIndex = 0;
            this.bt_table.Text = "table";
            this.bt_table.Click += new System.EventHandler(this.Btn_AddTable_Click);
            // 
            // bt_xychart
            // 
            this.bt_xychart.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(229)))), ((int)(((byte)(242)))), ((int)(((byte)(247)))));
            this.bt_xychart.Icon = null;
            this.bt_xychart.Location = new System.Drawing.Point(24, 93);
            this.bt_xychart.Margin = new System.Windows.Forms.Padding(1);
            this.bt_xychart.Name = "bt_xychart";
            this.bt_xychart.Size = new System.Drawing.Size(439, 48);
            this.bt_xychart.TabIndex = 2;
            this.bt_xychart.Text = "xy chart";
            this.bt_xychart.Click += new System.EventHandler(this.Btn_AddXYChart_Click);
            // 
            // bt_timechart
            // 
            this.bt_timechart.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(229)))), ((int)(((byte)(242)))), ((int)(((byte)(247)))));
            this.bt_timechart.Icon = null;
            this.bt_timechart.Location = new System.Drawing.Point(24, 55);
            this.bt_timechart.Margin = new System.Windows.Forms.Padding(1);
            this.bt_timechart.Name = "bt_timechart";
            this.bt_timechart.Size = new System.Drawing.Size(439, 48);
            this.bt_timechart.TabIndex = 1;
            this.bt_timechart.Text = "timechart";
            this.bt_timechart.Click += new System.EventHandler(this.Btn_AddTimechart_Click);
            // 
            // pn_right
            // 
            this.pn_right.AutoVertical = false;
            this.pn_right.BackColor = System.Drawing.Color.White;
            this.pn_right.ITCPage_Color = System.Drawing.Color.White;
            this.pn_right.Location = new System.Drawing.Point(471, 10);
            this.pn_right.Margin = new System.Windows.Forms.Padding(4);
            this.pn_right.Name = "pn_right";
            this.pn_right.ShowScrollbars = true;
            this.pn_right.Size = new System.Drawing.Size(452, 354);
            this.pn_right.TabIndex = 0;
            // 
            // vtree
            // 
            this.vtree.Dock = System.Windows.Forms.DockStyle.Fill;
            this.vtree.Location = new System.Drawing.Point(0, 31);
            this.vtree.Margin = new System.Windows.Forms.Padding(5);
            this.vtree.Name = "vtree";
            this.vtree.Size = new System.Drawing.Size(137, 422);
            this.vtree.TabIndex = 5;
            // 
            // mi_onpipes
            // 
            this.mi_onpipes.Name = "mi_onpipes";
            this.mi_onpipes.Size = new System.Drawing.Size(218, 24);
            this.mi_onpipes.Text = "show values on pipes";
            this.mi_onpipes.Click += new System.EventHandler(this.mi_onpipes_Click);
            // 
            // Monitor
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.fp);
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "Monitor";
            this.Size = new System.Drawing.Size(933, 738);
            this.VisibleChanged += new System.EventHandler(this.Monitor_VisibleChanged);
            this.cm_unit.ResumeLayout(false);
            this.cm_tabs.ResumeLayout(false);
            this.fp.ResumeLayout(false);
            this.tlp_buttons.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
        private System.Windows.Forms.ContextMenuStrip cm_unit;
        private System.Windows.Forms.ToolStripMenuItem addUnitToDiagramToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem removeUnitFromDiagramToolStripMenuItem;
        private System.Windows.Forms.ContextMenuStrip cm_tabs;
        private System.Windows.Forms.ToolStripMenuItem mi_delete;
        private System.Windows.Forms.ToolStripMenuItem mi_clone;
        private System.Windows.Forms.ToolStripMenuItem mi_rename;
        private System.Windows.Forms.ToolStripMenuItem mi_import;
        private System.Windows.Forms.Label lb_diagrams;
        private System.Windows.Forms.Label lb_variables;
        public Sumo.GUI.Basic.VariableTrees.OutputSetupTree vtree;
        private System.Windows.Forms.TextBox tb_renametab;
        private Basic.Panels.FourPanelControl fp;
        private Basic.Panels.DyPanel pn_right;
        private Basic.Panels.DyPanel pn_locals;
        private Basic.Panels.DyPanelTC tc;
        Basic.Panels.DyVerticalLayout tlp_buttons;
        private Basic.Buttons.SimulateButton bt_sankey;
        private Basic.Buttons.SimulateButton bt_barchart;
        private Basic.Buttons.SimulateButton bt_piechart;
        private Basic.Buttons.SimulateButton bt_table;
        private Basic.Buttons.SimulateButton bt_xychart;
        private Basic.Buttons.SimulateButton bt_timechart;
        private System.Windows.Forms.ToolStripMenuItem mi_onpipes;
    }
}
