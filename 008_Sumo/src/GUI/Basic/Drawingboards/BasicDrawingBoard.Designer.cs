namespace Sumo.GUI.Basic.Drawingboards
{
    partial class BasicDrawingBoard
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        internal System.Windows.Forms.ContextMenuStrip cm_conn;
        private System.Windows.Forms.ToolStripMenuItem mi_disconnectPipes;
        internal System.Windows.Forms.ContextMenuStrip cm_pipe;
        private System.Windows.Forms.ToolStripMenuItem mi_changePipeName;
        private System.Windows.Forms.ToolStripMenuItem mi_disconnectPipe;
        internal System.Windows.Forms.ContextMenuStrip cm_unit;
        private System.Windows.Forms.ToolStripMenuItem mi_deleteUnit;
        private System.Windows.Forms.ToolStripMenuItem mi_rotateAntiClockwise;
        private System.Windows.Forms.ToolStripMenuItem mi_rotateClockwise;
        private System.Windows.Forms.ToolStripMenuItem mi_renameUnit;
        private System.Windows.Forms.ToolStripMenuItem mi_horizontalmirror;
        private System.Windows.Forms.ToolStripMenuItem mi_verticalmirror;
        private System.Windows.Forms.ToolStripMenuItem mi_showname;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem1;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem2;
        private System.Windows.Forms.ToolStripMenuItem mi_cut;
        private System.Windows.Forms.ToolStripMenuItem mi_copy;
        private System.Windows.Forms.ToolStripMenuItem mi_copy_incode_name;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem3;
        internal System.Windows.Forms.ContextMenuStrip cm_space;
        private System.Windows.Forms.ToolStripMenuItem mi_paste;
        private System.Windows.Forms.Timer tm_connect;
        private Sumo.GUI.Basic.InputFields.RollingTextBox tb_rolling;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem4;
        private System.Windows.Forms.ToolStripMenuItem mi_hdistribute;
        private System.Windows.Forms.ToolStripMenuItem mi_vdistribute;
        private System.Windows.Forms.Timer tm_scroller;
        private System.Windows.Forms.ToolStripMenuItem mi_showpipename;
        private System.Windows.Forms.PictureBox pb_seach;
        private System.Windows.Forms.ComboBox cb_search;
        private System.Windows.Forms.ToolStripMenuItem mi_portCopySV;
        private System.Windows.Forms.ToolStripMenuItem mi_unitPasteSV;
        private System.Windows.Forms.ToolStripMenuItem mi_disconnectall;
        private System.Windows.Forms.ToolStripMenuItem mi_beautifulize;
        private System.Windows.Forms.ContextMenuStrip cm_plantwide;
        private System.Windows.Forms.ToolStripMenuItem mi_opencode;
        private System.Windows.Forms.ContextMenuStrip cm_energy;
        private System.Windows.Forms.ToolStripMenuItem mi_energyOnOff;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem5;
        private System.Windows.Forms.ToolStripMenuItem mi_enableAllDynamicTables;
        private System.Windows.Forms.ToolStripMenuItem mi_disableAllDynamicTables;
        private System.Windows.Forms.ToolStripMenuItem mi_showPipeData;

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
            _pipebitmap?.Dispose();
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
            this.cm_conn = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.mi_portCopySV = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_disconnectPipes = new System.Windows.Forms.ToolStripMenuItem();
            this.cm_pipe = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.mi_changePipeName = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_disconnectPipe = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_showpipename = new System.Windows.Forms.ToolStripMenuItem();
            this.cm_unit = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.mi_cut = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_copy = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_copy_incode_name = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem3 = new System.Windows.Forms.ToolStripSeparator();
            this.mi_renameUnit = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_showname = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            this.mi_deleteUnit = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_disconnectall = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripSeparator();
            this.mi_rotateAntiClockwise = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_rotateClockwise = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_horizontalmirror = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_verticalmirror = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem4 = new System.Windows.Forms.ToolStripSeparator();
            this.mi_hdistribute = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_vdistribute = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_beautifulize = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem5 = new System.Windows.Forms.ToolStripSeparator();
            this.mi_unitPasteSV = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_enableAllDynamicTables = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_disableAllDynamicTables = new System.Windows.Forms.ToolStripMenuItem();
            this.cm_space = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.mi_paste = new System.Windows.Forms.ToolStripMenuItem();
            this.tm_connect = new System.Windows.Forms.Timer(this.components);
            this.tm_scroller = new System.Windows.Forms.Timer(this.components);
            this.pb_seach = new System.Windows.Forms.PictureBox();
            this.cb_search = new System.Windows.Forms.ComboBox();
            this.tb_rolling = new Sumo.GUI.Basic.InputFields.RollingTextBox();
            this.cm_plantwide = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.mi_opencode = new System.Windows.Forms.ToolStripMenuItem();
            this.cm_energy = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.mi_energyOnOff = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_showPipeData = new System.Windows.Forms.ToolStripMenuItem();
            this.cm_conn.SuspendLayout();
            this.cm_pipe.SuspendLayout();
            this.cm_unit.SuspendLayout();
            this.cm_space.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pb_seach)).BeginInit();
            this.cm_plantwide.SuspendLayout();
            this.cm_energy.SuspendLayout();
            this.SuspendLayout();
            // 
            // cm_conn
            // 
            this.cm_conn.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.cm_conn.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mi_portCopySV,
            this.mi_disconnectPipes});
            this.cm_conn.Name = "cm_conn";
            this.cm_conn.Size = new System.Drawing.Size(239, 52);
            // 
            // mi_portCopySV
            // 
            this.mi_portCopySV.Name = "mi_portCopySV";
            this.mi_portCopySV.Size = new System.Drawing.Size(238, 24);
            this.mi_portCopySV.Text = "copy states to clipboard";
            this.mi_portCopySV.Click += new System.EventHandler(this.mi_portCopySV_Click);
            // 
            // mi_disconnectPipes
            // 
            this.mi_disconnectPipes.Name = "mi_disconnectPipes";
            this.mi_disconnectPipes.Size = new System.Drawing.Size(238, 24);
            this.mi_disconnectPipes.Text = "disconnect pipes";
            this.mi_disconnectPipes.Click += new System.EventHandler(this.mi_disconnectPipes_Click);
            // 
            // cm_pipe
            // 
            this.cm_pipe.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.cm_pipe.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mi_changePipeName,
            this.mi_disconnectPipe,
            this.mi_showpipename,
            this.mi_showPipeData});
            this.cm_pipe.Name = "cm_pipe";
            this.cm_pipe.Size = new System.Drawing.Size(226, 128);
            // 
            // mi_changePipeName
            // 
            this.mi_changePipeName.Name = "mi_changePipeName";
            this.mi_changePipeName.ShortcutKeyDisplayString = "F2";
            this.mi_changePipeName.Size = new System.Drawing.Size(225, 24);
            this.mi_changePipeName.Text = "change pipe name";
            this.mi_changePipeName.Click += new System.EventHandler(this.mi_changePipeName_Click);
            // 
            // mi_disconnectPipe
            // 
            this.mi_disconnectPipe.Name = "mi_disconnectPipe";
            this.mi_disconnectPipe.Size = new System.Drawing.Size(225, 24);
            this.mi_disconnectPipe.Text = "disconnect pipe";
            this.mi_disconnectPipe.Click += new System.EventHandler(this.mi_disconnectPipe_Click);
            // 
            // mi_showpipename
            // 
            this.mi_showpipename.Name = "mi_showpipename";
            this.mi_showpipename.Size = new System.Drawing.Size(225, 24);
            this.mi_showpipename.Text = "show/hide name";
            this.mi_showpipename.Click += new System.EventHandler(this.mi_showpipename_Click);
            // 
            // cm_unit
            // 
            this.cm_unit.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.cm_unit.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mi_cut,
            this.mi_copy,
            this.mi_copy_incode_name,
            this.toolStripMenuItem3,
            this.mi_renameUnit,
            this.mi_showname,
            this.toolStripMenuItem1,
            this.mi_deleteUnit,
            this.mi_disconnectall,
            this.toolStripMenuItem2,
            this.mi_rotateAntiClockwise,
            this.mi_rotateClockwise,
            this.mi_horizontalmirror,
            this.mi_verticalmirror,
            this.toolStripMenuItem4,
            this.mi_hdistribute,
            this.mi_vdistribute,
            this.mi_beautifulize,
            this.toolStripMenuItem5,
            this.mi_unitPasteSV,
            this.mi_enableAllDynamicTables,
            this.mi_disableAllDynamicTables});
            this.cm_unit.Name = "cm_unit";
            this.cm_unit.Size = new System.Drawing.Size(261, 418);
            // 
            // mi_cut
            // 
            this.mi_cut.Name = "mi_cut";
            this.mi_cut.Size = new System.Drawing.Size(260, 24);
            this.mi_cut.Text = "cut";
            this.mi_cut.Click += new System.EventHandler(this.mi_cut_Click);
            // 
            // mi_copy
            // 
            this.mi_copy.Name = "mi_copy";
            this.mi_copy.Size = new System.Drawing.Size(260, 24);
            this.mi_copy.Text = "copy";
            this.mi_copy.Click += new System.EventHandler(this.mi_copy_Click);
            // 
            // mi_copy_incode_name
            // 
            this.mi_copy_incode_name.Name = "mi_copy_incode_name";
            this.mi_copy_incode_name.Size = new System.Drawing.Size(260, 24);
            this.mi_copy_incode_name.Text = "copy in-code name";
            this.mi_copy_incode_name.Click += new System.EventHandler(this.mi_copy_incode_Click);
            // 
            // toolStripMenuItem3
            // 
            this.toolStripMenuItem3.Name = "toolStripMenuItem3";
            this.toolStripMenuItem3.Size = new System.Drawing.Size(257, 6);
            // 
            // mi_renameUnit
            // 
            this.mi_renameUnit.Name = "mi_renameUnit";
            this.mi_renameUnit.ShortcutKeyDisplayString = "F2";
            this.mi_renameUnit.Size = new System.Drawing.Size(260, 24);
            this.mi_renameUnit.Text = "rename unit";
            this.mi_renameUnit.Click += new System.EventHandler(this.mi_renameUnit_Click);
            // 
            // mi_showname
            // 
            this.mi_showname.Name = "mi_showname";
            this.mi_showname.Size = new System.Drawing.Size(260, 24);
            this.mi_showname.Text = "show/hide name";
            this.mi_showname.Click += new System.EventHandler(this.mi_showname_Click);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(257, 6);
            // 
            // mi_deleteUnit
            // 
            this.mi_deleteUnit.Name = "mi_deleteUnit";
            this.mi_deleteUnit.Size = new System.Drawing.Size(260, 24);
            this.mi_deleteUnit.Text = "deleteunit";
            this.mi_deleteUnit.Click += new System.EventHandler(this.mi_deleteUnit_Click);
            // 
            // mi_disconnectall
            // 
            this.mi_disconnectall.Name = "mi_disconnectall";
            this.mi_disconnectall.Size = new System.Drawing.Size(260, 24);
            this.mi_disconnectall.Text = "disconnect all pipes";
            this.mi_disconnectall.Click += new System.EventHandler(this.mi_disconnectall_Click);
            // 
            // toolStripMenuItem2
            // 
            this.toolStripMenuItem2.Name = "toolStripMenuItem2";
            this.toolStripMenuItem2.Size = new System.Drawing.Size(257, 6);
            // 
            // mi_rotateAntiClockwise
            // 
            this.mi_rotateAntiClockwise.Name = "mi_rotateAntiClockwise";
            this.mi_rotateAntiClockwise.ShortcutKeyDisplayString = "";
            this.mi_rotateAntiClockwise.Size = new System.Drawing.Size(260, 24);
            this.mi_rotateAntiClockwise.Text = "rotateanticlockwise";
            this.mi_rotateAntiClockwise.Click += new System.EventHandler(this.mi_rotateAntiClockwise_Click);
            // 
            // mi_rotateClockwise
            // 
            this.mi_rotateClockwise.Name = "mi_rotateClockwise";
            this.mi_rotateClockwise.ShortcutKeyDisplayString = "";
            this.mi_rotateClockwise.Size = new System.Drawing.Size(260, 24);
            this.mi_rotateClockwise.Text = "rotateclockwise";
            this.mi_rotateClockwise.Click += new System.EventHandler(this.mi_rotateClockwise_Click);
            // 
            // mi_horizontalmirror
            // 
            this.mi_horizontalmirror.Name = "mi_horizontalmirror";
            this.mi_horizontalmirror.ShortcutKeyDisplayString = "F7";
            this.mi_horizontalmirror.Size = new System.Drawing.Size(260, 24);
            this.mi_horizontalmirror.Text = "horizontal mirror";
            this.mi_horizontalmirror.Click += new System.EventHandler(this.mi_horizontalmirror_Click);
            // 
            // mi_verticalmirror
            // 
            this.mi_verticalmirror.Name = "mi_verticalmirror";
            this.mi_verticalmirror.ShortcutKeyDisplayString = "F8";
            this.mi_verticalmirror.Size = new System.Drawing.Size(260, 24);
            this.mi_verticalmirror.Text = "vertical mirror";
            this.mi_verticalmirror.Click += new System.EventHandler(this.mi_verticalmirror_Click);
            // 
            // toolStripMenuItem4
            // 
            this.toolStripMenuItem4.Name = "toolStripMenuItem4";
            this.toolStripMenuItem4.Size = new System.Drawing.Size(257, 6);
            // 
            // mi_hdistribute
            // 
            this.mi_hdistribute.Name = "mi_hdistribute";
            this.mi_hdistribute.Size = new System.Drawing.Size(260, 24);
            this.mi_hdistribute.Text = "distribute horizontaly";
            this.mi_hdistribute.Click += new System.EventHandler(this.mi_hdistribute_Click);
            // 
            // mi_vdistribute
            // 
            this.mi_vdistribute.Name = "mi_vdistribute";
            this.mi_vdistribute.Size = new System.Drawing.Size(260, 24);
            this.mi_vdistribute.Text = "distrubute vertically";
            this.mi_vdistribute.Click += new System.EventHandler(this.mi_vdistribute_Click);
            // 
            // mi_beautifulize
            // 
            this.mi_beautifulize.Name = "mi_beautifulize";
            this.mi_beautifulize.ShortcutKeyDisplayString = "F9";
            this.mi_beautifulize.Size = new System.Drawing.Size(260, 24);
            this.mi_beautifulize.Text = "beautifulize";
            this.mi_beautifulize.Click += new System.EventHandler(this.mi_beautifulize_Click);
            // 
            // toolStripMenuItem5
            // 
            this.toolStripMenuItem5.Name = "toolStripMenuItem5";
            this.toolStripMenuItem5.Size = new System.Drawing.Size(257, 6);
            // 
            // mi_unitPasteSV
            // 
            this.mi_unitPasteSV.Name = "mi_unitPasteSV";
            this.mi_unitPasteSV.Size = new System.Drawing.Size(260, 24);
            this.mi_unitPasteSV.Text = "paste states from clipboard";
            this.mi_unitPasteSV.Click += new System.EventHandler(this.mi_unitPasteSV_Click);
            // 
            // mi_enableAllDynamicTables
            // 
            this.mi_enableAllDynamicTables.Name = "mi_enableAllDynamicTables";
            this.mi_enableAllDynamicTables.Size = new System.Drawing.Size(260, 24);
            this.mi_enableAllDynamicTables.Text = "Enable all dynamic tables";
            this.mi_enableAllDynamicTables.Visible = false;
            this.mi_enableAllDynamicTables.Click += new System.EventHandler(this.mi_enableAllDynamicTables_Click);
            // 
            // mi_disableAllDynamicTables
            // 
            this.mi_disableAllDynamicTables.Name = "mi_disableAllDynamicTables";
            this.mi_disableAllDynamicTables.Size = new System.Drawing.Size(260, 24);
            this.mi_disableAllDynamicTables.Text = "Disable all dynamic tables";
            this.mi_disableAllDynamicTables.Visible = false;
            this.mi_disableAllDynamicTables.Click += new System.EventHandler(this.mi_disableAllDynamicTables_Click);
            // 
            // cm_space
            // 
            this.cm_space.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.cm_space.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mi_paste});
            this.cm_space.Name = "cm_space";
            this.cm_space.Size = new System.Drawing.Size(115, 28);
            // 
            // mi_paste
            // 
            this.mi_paste.Name = "mi_paste";
            this.mi_paste.Size = new System.Drawing.Size(114, 24);
            this.mi_paste.Text = "paste";
            this.mi_paste.Click += new System.EventHandler(this.mi_paste_Click);
            // 
            // tm_connect
            // 
            this.tm_connect.Interval = 200;
            this.tm_connect.Tick += new System.EventHandler(this.tm_connect_Tick);
            // 
            // tm_scroller
            // 
            this.tm_scroller.Enabled = true;
            this.tm_scroller.Interval = 50;
            this.tm_scroller.Tick += new System.EventHandler(this.tm_scroller_Tick);
            // 
            // pb_seach
            // 
            this.pb_seach.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.pb_seach.BackgroundImage = global::Sumo.Properties.Resources.search;
            this.pb_seach.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pb_seach.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pb_seach.Location = new System.Drawing.Point(379, 0);
            this.pb_seach.Name = "pb_seach";
            this.pb_seach.Size = new System.Drawing.Size(30, 30);
            this.pb_seach.TabIndex = 7;
            this.pb_seach.TabStop = false;
            this.pb_seach.MouseClick += new System.Windows.Forms.MouseEventHandler(this.pb_seach_MouseClick);
            // 
            // cb_search
            // 
            this.cb_search.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.cb_search.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
            this.cb_search.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.CustomSource;
            this.cb_search.Font = new System.Drawing.Font("Calibri", 10.2F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.cb_search.Location = new System.Drawing.Point(252, 1);
            this.cb_search.Name = "cb_search";
            this.cb_search.Size = new System.Drawing.Size(121, 29);
            this.cb_search.Sorted = true;
            this.cb_search.TabIndex = 8;
            this.cb_search.Visible = false;
            this.cb_search.DropDown += new System.EventHandler(this.cb_search_DropDown);
            this.cb_search.SelectedIndexChanged += new System.EventHandler(this.cb_search_SelectedIndexChanged);
            this.cb_search.KeyDown += new System.Windows.Forms.KeyEventHandler(this.cb_search_KeyDown);
            this.cb_search.KeyUp += new System.Windows.Forms.KeyEventHandler(this.cb_search_KeyUp);
            // 
            // tb_rolling
            // 
            this.tb_rolling.Current = 0;
            this.tb_rolling.Location = new System.Drawing.Point(197, 135);
            this.tb_rolling.Margin = new System.Windows.Forms.Padding(4);
            this.tb_rolling.Name = "tb_rolling";
            this.tb_rolling.Size = new System.Drawing.Size(150, 20);
            this.tb_rolling.TabIndex = 6;
            this.tb_rolling.Visible = false;
            // 
            // cm_plantwide
            // 
            this.cm_plantwide.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.cm_plantwide.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mi_opencode});
            this.cm_plantwide.Name = "cm_plantwide";
            this.cm_plantwide.Size = new System.Drawing.Size(150, 28);
            // 
            // mi_opencode
            // 
            this.mi_opencode.Name = "mi_opencode";
            this.mi_opencode.Size = new System.Drawing.Size(149, 24);
            this.mi_opencode.Text = "open code";
            this.mi_opencode.Click += new System.EventHandler(this.mi_opencode_Click);
            // 
            // cm_energy
            // 
            this.cm_energy.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.cm_energy.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mi_energyOnOff});
            this.cm_energy.Name = "cm_plantwide";
            this.cm_energy.Size = new System.Drawing.Size(215, 28);
            // 
            // mi_energyOnOff
            // 
            this.mi_energyOnOff.Name = "mi_energyOnOff";
            this.mi_energyOnOff.Size = new System.Drawing.Size(214, 24);
            this.mi_energyOnOff.Text = "toggle energy mode";
            this.mi_energyOnOff.Click += new System.EventHandler(this.mi_energyOnOff_Click);
            // 
            // mi_showPipeData
            // 
            this.mi_showPipeData.Name = "mi_showPipeData";
            this.mi_showPipeData.Size = new System.Drawing.Size(225, 24);
            this.mi_showPipeData.Text = "show/hide data";
            this.mi_showPipeData.Click += new System.EventHandler(this.mi_showPipeData_Click);
            // 
            // BasicDrawingBoard
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 19F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.cb_search);
            this.Controls.Add(this.pb_seach);
            this.Controls.Add(this.tb_rolling);
            this.Font = new System.Drawing.Font("Calibri", 9.75F, System.Drawing.FontStyle.Underline);
            this.Name = "BasicDrawingBoard";
            this.Size = new System.Drawing.Size(409, 271);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.BasicDrawingBoard_Paint);
            this.MouseClick += new System.Windows.Forms.MouseEventHandler(this.BasicDrawingBoard_MouseClick);
            this.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.BasicDrawingBoard_MouseDoubleClick);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.BasicDrawingBoard_MouseDown);
            this.MouseEnter += new System.EventHandler(this.BasicDrawingBoard_MouseEnter);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.BasicDrawingBoard_MouseMove);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.BasicDrawingBoard_MouseUp);
            this.Resize += new System.EventHandler(this.BasicDrawingBoard_Resize);
            this.cm_conn.ResumeLayout(false);
            this.cm_pipe.ResumeLayout(false);
            this.cm_unit.ResumeLayout(false);
            this.cm_space.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pb_seach)).EndInit();
            this.cm_plantwide.ResumeLayout(false);
            this.cm_energy.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
