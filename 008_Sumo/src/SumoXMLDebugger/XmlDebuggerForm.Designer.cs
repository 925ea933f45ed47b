namespace SumoXMLDebugger
{
    partial class XmlDebuggerForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.sc_main = new System.Windows.Forms.SplitContainer();
            this.sc_left = new System.Windows.Forms.SplitContainer();
            this.tc_left = new System.Windows.Forms.TabControl();
            this.tp_nspaces = new System.Windows.Forms.TabPage();
            this.tv_ns = new System.Windows.Forms.TreeView();
            this.tp_blocks = new System.Windows.Forms.TabPage();
            this.tv_blocks = new System.Windows.Forms.TreeView();
            this.vlc = new SumoXMLDebugger.VariableListControl();
            this.sc_right = new System.Windows.Forms.SplitContainer();
            this.dgv_section = new System.Windows.Forms.DataGridView();
            this.c_block = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.c_section = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.c_caller = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.c_known = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dgv_varattr = new System.Windows.Forms.DataGridView();
            this.c_varname = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.c_sumotype = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.c_datatype = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.c_defaultvalue = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.c_aliasedto = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.c_aliases = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.c_currentValue = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.pn_code = new System.Windows.Forms.Panel();
            this.menu = new System.Windows.Forms.MenuStrip();
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_loadcurrent = new System.Windows.Forms.ToolStripMenuItem();
            this.loadXMLToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripSeparator();
            this.mi_buildsorted = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_buildnonsorted = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            this.dependencyWalkerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_back = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_forward = new System.Windows.Forms.ToolStripMenuItem();
            this.ofd_xml = new System.Windows.Forms.OpenFileDialog();
            this.ss = new System.Windows.Forms.StatusStrip();
            this.lb_status = new System.Windows.Forms.ToolStripStatusLabel();
            ((System.ComponentModel.ISupportInitialize)(this.sc_main)).BeginInit();
            this.sc_main.Panel1.SuspendLayout();
            this.sc_main.Panel2.SuspendLayout();
            this.sc_main.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.sc_left)).BeginInit();
            this.sc_left.Panel1.SuspendLayout();
            this.sc_left.Panel2.SuspendLayout();
            this.sc_left.SuspendLayout();
            this.tc_left.SuspendLayout();
            this.tp_nspaces.SuspendLayout();
            this.tp_blocks.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.sc_right)).BeginInit();
            this.sc_right.Panel1.SuspendLayout();
            this.sc_right.Panel2.SuspendLayout();
            this.sc_right.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgv_section)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgv_varattr)).BeginInit();
            this.menu.SuspendLayout();
            this.ss.SuspendLayout();
            this.SuspendLayout();
            // 
            // sc_main
            // 
            this.sc_main.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.sc_main.Dock = System.Windows.Forms.DockStyle.Fill;
            this.sc_main.Location = new System.Drawing.Point(0, 24);
            this.sc_main.Name = "sc_main";
            this.sc_main.Panel1.Controls.Add(this.sc_left);
            this.sc_main.Panel2.Controls.Add(this.sc_right);
            this.sc_main.Size = new System.Drawing.Size(708, 335);
            this.sc_main.SplitterDistance = 235;
            this.sc_main.TabIndex = 0;
            // 
            // sc_left
            // 
            this.sc_left.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.sc_left.Dock = System.Windows.Forms.DockStyle.Fill;
            this.sc_left.Location = new System.Drawing.Point(0, 0);
            this.sc_left.Name = "sc_left";
            this.sc_left.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.sc_left.Panel1.Controls.Add(this.tc_left);
            this.sc_left.Panel2.Controls.Add(this.vlc);
            this.sc_left.Size = new System.Drawing.Size(235, 335);
            this.sc_left.SplitterDistance = 165;
            this.sc_left.TabIndex = 1;
            // 
            // tc_left
            // 
            this.tc_left.Controls.Add(this.tp_nspaces);
            this.tc_left.Controls.Add(this.tp_blocks);
            this.tc_left.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tc_left.Location = new System.Drawing.Point(0, 0);
            this.tc_left.Name = "tc_left";
            this.tc_left.SelectedIndex = 0;
            this.tc_left.Size = new System.Drawing.Size(233, 163);
            this.tc_left.TabIndex = 1;
            // 
            // tp_nspaces
            // 
            this.tp_nspaces.Controls.Add(this.tv_ns);
            this.tp_nspaces.Location = new System.Drawing.Point(4, 22);
            this.tp_nspaces.Name = "tp_nspaces";
            this.tp_nspaces.Padding = new System.Windows.Forms.Padding(3, 3, 3, 3);
            this.tp_nspaces.Size = new System.Drawing.Size(225, 137);
            this.tp_nspaces.TabIndex = 0;
            this.tp_nspaces.Text = "Namespaces";
            this.tp_nspaces.UseVisualStyleBackColor = true;
            // 
            // tv_ns
            // 
            this.tv_ns.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tv_ns.Location = new System.Drawing.Point(3, 3);
            this.tv_ns.Name = "tv_ns";
            this.tv_ns.Size = new System.Drawing.Size(219, 131);
            this.tv_ns.TabIndex = 0;
            this.tv_ns.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.tv_ns_NodeMouseClick);
            // 
            // tp_blocks
            // 
            this.tp_blocks.Controls.Add(this.tv_blocks);
            this.tp_blocks.Location = new System.Drawing.Point(4, 22);
            this.tp_blocks.Name = "tp_blocks";
            this.tp_blocks.Padding = new System.Windows.Forms.Padding(3, 3, 3, 3);
            this.tp_blocks.Size = new System.Drawing.Size(226, 139);
            this.tp_blocks.TabIndex = 1;
            this.tp_blocks.Text = "Blocks";
            this.tp_blocks.UseVisualStyleBackColor = true;
            // 
            // tv_blocks
            // 
            this.tv_blocks.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tv_blocks.Location = new System.Drawing.Point(3, 3);
            this.tv_blocks.Name = "tv_blocks";
            this.tv_blocks.Size = new System.Drawing.Size(220, 133);
            this.tv_blocks.TabIndex = 0;
            this.tv_blocks.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.tv_blocks_NodeMouseClick);
            // 
            // vlc
            // 
            this.vlc.Dock = System.Windows.Forms.DockStyle.Fill;
            this.vlc.Location = new System.Drawing.Point(0, 0);
            this.vlc.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.vlc.Name = "vlc";
            this.vlc.Size = new System.Drawing.Size(233, 164);
            this.vlc.SumoXML = null;
            this.vlc.TabIndex = 0;
            // 
            // sc_right
            // 
            this.sc_right.Dock = System.Windows.Forms.DockStyle.Fill;
            this.sc_right.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.sc_right.IsSplitterFixed = true;
            this.sc_right.Location = new System.Drawing.Point(0, 0);
            this.sc_right.Name = "sc_right";
            this.sc_right.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.sc_right.Panel1.Controls.Add(this.dgv_section);
            this.sc_right.Panel1.Controls.Add(this.dgv_varattr);
            this.sc_right.Panel2.AutoScroll = true;
            this.sc_right.Panel2.BackColor = System.Drawing.Color.White;
            this.sc_right.Panel2.Controls.Add(this.pn_code);
            this.sc_right.Size = new System.Drawing.Size(467, 333);
            this.sc_right.SplitterDistance = 70;
            this.sc_right.TabIndex = 0;
            // 
            // dgv_section
            // 
            this.dgv_section.AllowUserToAddRows = false;
            this.dgv_section.AllowUserToDeleteRows = false;
            this.dgv_section.AllowUserToResizeRows = false;
            this.dgv_section.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.AllCells;
            this.dgv_section.BackgroundColor = System.Drawing.SystemColors.Control;
            this.dgv_section.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.dgv_section.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.None;
            this.dgv_section.ColumnHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.None;
            this.dgv_section.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgv_section.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.c_block,
            this.c_section,
            this.c_caller,
            this.c_known});
            this.dgv_section.Location = new System.Drawing.Point(252, 0);
            this.dgv_section.Name = "dgv_section";
            this.dgv_section.RowHeadersVisible = false;
            this.dgv_section.RowHeadersWidth = 51;
            this.dgv_section.ScrollBars = System.Windows.Forms.ScrollBars.Horizontal;
            this.dgv_section.Size = new System.Drawing.Size(203, 50);
            this.dgv_section.TabIndex = 1;
            // 
            // c_block
            // 
            this.c_block.HeaderText = "Block";
            this.c_block.MinimumWidth = 6;
            this.c_block.Name = "c_block";
            this.c_block.Width = 59;
            // 
            // c_section
            // 
            this.c_section.HeaderText = "Section";
            this.c_section.MinimumWidth = 6;
            this.c_section.Name = "c_section";
            this.c_section.Width = 68;
            // 
            // c_caller
            // 
            this.c_caller.HeaderText = "Caller";
            this.c_caller.MinimumWidth = 6;
            this.c_caller.Name = "c_caller";
            this.c_caller.Width = 58;
            // 
            // c_known
            // 
            this.c_known.HeaderText = "KnownSections";
            this.c_known.MinimumWidth = 6;
            this.c_known.Name = "c_known";
            this.c_known.Width = 106;
            // 
            // dgv_varattr
            // 
            this.dgv_varattr.AllowUserToAddRows = false;
            this.dgv_varattr.AllowUserToDeleteRows = false;
            this.dgv_varattr.AllowUserToResizeRows = false;
            this.dgv_varattr.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dgv_varattr.BackgroundColor = System.Drawing.SystemColors.Control;
            this.dgv_varattr.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.dgv_varattr.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.None;
            this.dgv_varattr.ColumnHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.None;
            this.dgv_varattr.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgv_varattr.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.c_varname,
            this.c_sumotype,
            this.c_datatype,
            this.c_defaultvalue,
            this.c_aliasedto,
            this.c_aliases,
            this.c_currentValue});
            this.dgv_varattr.Location = new System.Drawing.Point(0, 0);
            this.dgv_varattr.Name = "dgv_varattr";
            this.dgv_varattr.RowHeadersVisible = false;
            this.dgv_varattr.RowHeadersWidth = 51;
            this.dgv_varattr.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.dgv_varattr.Size = new System.Drawing.Size(203, 50);
            this.dgv_varattr.TabIndex = 0;
            // 
            // c_varname
            // 
            this.c_varname.HeaderText = "Name";
            this.c_varname.MinimumWidth = 6;
            this.c_varname.Name = "c_varname";
            // 
            // c_sumotype
            // 
            this.c_sumotype.HeaderText = "Role";
            this.c_sumotype.MinimumWidth = 6;
            this.c_sumotype.Name = "c_sumotype";
            // 
            // c_datatype
            // 
            this.c_datatype.HeaderText = "Type";
            this.c_datatype.MinimumWidth = 6;
            this.c_datatype.Name = "c_datatype";
            // 
            // c_defaultvalue
            // 
            this.c_defaultvalue.HeaderText = "DefaultValue";
            this.c_defaultvalue.MinimumWidth = 6;
            this.c_defaultvalue.Name = "c_defaultvalue";
            // 
            // c_aliasedto
            // 
            this.c_aliasedto.HeaderText = "Aliased To";
            this.c_aliasedto.MinimumWidth = 6;
            this.c_aliasedto.Name = "c_aliasedto";
            this.c_aliasedto.ReadOnly = true;
            // 
            // c_aliases
            // 
            this.c_aliases.HeaderText = "Aliases";
            this.c_aliases.MinimumWidth = 6;
            this.c_aliases.Name = "c_aliases";
            this.c_aliases.ReadOnly = true;
            // 
            // c_currentValue
            // 
            this.c_currentValue.HeaderText = "Current Value";
            this.c_currentValue.MinimumWidth = 6;
            this.c_currentValue.Name = "c_currentValue";
            this.c_currentValue.ReadOnly = true;
            // 
            // pn_code
            // 
            this.pn_code.BackColor = System.Drawing.Color.White;
            this.pn_code.Location = new System.Drawing.Point(0, 0);
            this.pn_code.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.pn_code.Name = "pn_code";
            this.pn_code.Size = new System.Drawing.Size(298, 188);
            this.pn_code.TabIndex = 3;
            this.pn_code.Paint += new System.Windows.Forms.PaintEventHandler(this.pn_code_Paint);
            this.pn_code.MouseClick += new System.Windows.Forms.MouseEventHandler(this.pn_code_MouseClick);
            this.pn_code.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pn_code_MouseMove);
            // 
            // menu
            // 
            this.menu.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.menu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.mi_back,
            this.mi_forward});
            this.menu.Location = new System.Drawing.Point(0, 0);
            this.menu.Name = "menu";
            this.menu.Padding = new System.Windows.Forms.Padding(4, 2, 0, 2);
            this.menu.Size = new System.Drawing.Size(708, 24);
            this.menu.TabIndex = 1;
            this.menu.Text = "menuStrip1";
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mi_loadcurrent,
            this.loadXMLToolStripMenuItem,
            this.toolStripMenuItem2,
            this.mi_buildsorted,
            this.mi_buildnonsorted,
            this.toolStripMenuItem1,
            this.dependencyWalkerToolStripMenuItem});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Size = new System.Drawing.Size(37, 20);
            this.fileToolStripMenuItem.Text = "File";
            // 
            // mi_loadcurrent
            // 
            this.mi_loadcurrent.Name = "mi_loadcurrent";
            this.mi_loadcurrent.Size = new System.Drawing.Size(244, 22);
            this.mi_loadcurrent.Text = "Load Current XML";
            this.mi_loadcurrent.Click += new System.EventHandler(this.mi_loadcurrent_Click);
            // 
            // loadXMLToolStripMenuItem
            // 
            this.loadXMLToolStripMenuItem.Name = "loadXMLToolStripMenuItem";
            this.loadXMLToolStripMenuItem.Size = new System.Drawing.Size(244, 22);
            this.loadXMLToolStripMenuItem.Text = "Load Custom XML";
            this.loadXMLToolStripMenuItem.Click += new System.EventHandler(this.loadXMLToolStripMenuItem_Click);
            // 
            // toolStripMenuItem2
            // 
            this.toolStripMenuItem2.Name = "toolStripMenuItem2";
            this.toolStripMenuItem2.Size = new System.Drawing.Size(241, 6);
            // 
            // mi_buildsorted
            // 
            this.mi_buildsorted.Name = "mi_buildsorted";
            this.mi_buildsorted.Size = new System.Drawing.Size(244, 22);
            this.mi_buildsorted.Text = "Build Sorted XML";
            this.mi_buildsorted.Click += new System.EventHandler(this.mi_buildsorted_Click);
            // 
            // mi_buildnonsorted
            // 
            this.mi_buildnonsorted.Name = "mi_buildnonsorted";
            this.mi_buildnonsorted.Size = new System.Drawing.Size(244, 22);
            this.mi_buildnonsorted.Text = "Build Non-Sorted XML";
            this.mi_buildnonsorted.Click += new System.EventHandler(this.mi_buildnonsorted_Click);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(241, 6);
            // 
            // dependencyWalkerToolStripMenuItem
            // 
            this.dependencyWalkerToolStripMenuItem.Name = "dependencyWalkerToolStripMenuItem";
            this.dependencyWalkerToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Space)));
            this.dependencyWalkerToolStripMenuItem.Size = new System.Drawing.Size(244, 22);
            this.dependencyWalkerToolStripMenuItem.Text = "Dependency Walker";
            this.dependencyWalkerToolStripMenuItem.Click += new System.EventHandler(this.dependencyWalkerToolStripMenuItem_Click);
            // 
            // mi_back
            // 
            this.mi_back.Name = "mi_back";
            this.mi_back.Size = new System.Drawing.Size(27, 20);
            this.mi_back.Text = "<";
            this.mi_back.Click += new System.EventHandler(this.mi_back_Click);
            // 
            // mi_forward
            // 
            this.mi_forward.Name = "mi_forward";
            this.mi_forward.Size = new System.Drawing.Size(27, 20);
            this.mi_forward.Text = ">";
            this.mi_forward.Click += new System.EventHandler(this.mi_forward_Click);
            // 
            // ofd_xml
            // 
            this.ofd_xml.Filter = "*.xml|*.xml";
            // 
            // ss
            // 
            this.ss.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.ss.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.lb_status});
            this.ss.Location = new System.Drawing.Point(0, 359);
            this.ss.Name = "ss";
            this.ss.Size = new System.Drawing.Size(708, 22);
            this.ss.TabIndex = 2;
            this.ss.Text = "statusStrip1";
            // 
            // lb_status
            // 
            this.lb_status.Name = "lb_status";
            this.lb_status.Size = new System.Drawing.Size(39, 17);
            this.lb_status.Text = "Ready";
            // 
            // XmlDebuggerForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(708, 381);
            this.Controls.Add(this.sc_main);
            this.Controls.Add(this.menu);
            this.Controls.Add(this.ss);
            this.Name = "XmlDebuggerForm";
            this.Text = "XML Debugger";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
            this.Load += new System.EventHandler(this.Form1_Load);
            this.sc_main.Panel1.ResumeLayout(false);
            this.sc_main.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.sc_main)).EndInit();
            this.sc_main.ResumeLayout(false);
            this.sc_left.Panel1.ResumeLayout(false);
            this.sc_left.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.sc_left)).EndInit();
            this.sc_left.ResumeLayout(false);
            this.tc_left.ResumeLayout(false);
            this.tp_nspaces.ResumeLayout(false);
            this.tp_blocks.ResumeLayout(false);
            this.sc_right.Panel1.ResumeLayout(false);
            this.sc_right.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.sc_right)).EndInit();
            this.sc_right.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgv_section)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgv_varattr)).EndInit();
            this.menu.ResumeLayout(false);
            this.menu.PerformLayout();
            this.ss.ResumeLayout(false);
            this.ss.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.SplitContainer sc_main;
        private System.Windows.Forms.TreeView tv_ns;
        private System.Windows.Forms.MenuStrip menu;
        private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem loadXMLToolStripMenuItem;
        private System.Windows.Forms.OpenFileDialog ofd_xml;
        private System.Windows.Forms.SplitContainer sc_left;
        private System.Windows.Forms.StatusStrip ss;
        private System.Windows.Forms.ToolStripStatusLabel lb_status;
        private System.Windows.Forms.SplitContainer sc_right;
        private System.Windows.Forms.DataGridView dgv_varattr;
        private System.Windows.Forms.TabControl tc_left;
        private System.Windows.Forms.TabPage tp_nspaces;
        private System.Windows.Forms.TabPage tp_blocks;
        private System.Windows.Forms.TreeView tv_blocks;
        private System.Windows.Forms.DataGridView dgv_section;
        private VariableListControl vlc;
        private System.Windows.Forms.ToolStripMenuItem dependencyWalkerToolStripMenuItem;
        private System.Windows.Forms.DataGridViewTextBoxColumn c_block;
        private System.Windows.Forms.DataGridViewTextBoxColumn c_section;
        private System.Windows.Forms.DataGridViewTextBoxColumn c_caller;
        private System.Windows.Forms.DataGridViewTextBoxColumn c_known;
        private System.Windows.Forms.ToolStripMenuItem mi_loadcurrent;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem2;
        private System.Windows.Forms.ToolStripMenuItem mi_buildsorted;
        private System.Windows.Forms.ToolStripMenuItem mi_buildnonsorted;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem1;
        private System.Windows.Forms.Panel pn_code;
        private System.Windows.Forms.ToolStripMenuItem mi_back;
        private System.Windows.Forms.ToolStripMenuItem mi_forward;
        private System.Windows.Forms.DataGridViewTextBoxColumn c_varname;
        private System.Windows.Forms.DataGridViewTextBoxColumn c_sumotype;
        private System.Windows.Forms.DataGridViewTextBoxColumn c_datatype;
        private System.Windows.Forms.DataGridViewTextBoxColumn c_defaultvalue;
        private System.Windows.Forms.DataGridViewTextBoxColumn c_aliasedto;
        private System.Windows.Forms.DataGridViewTextBoxColumn c_aliases;
        private System.Windows.Forms.DataGridViewTextBoxColumn c_currentValue;
    }
}
