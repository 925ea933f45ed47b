namespace Sumo.GUI.Charts.Barcharts
{
    partial class BarChartContainer
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.cm_barchart = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.mi_colorrow = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_delrow = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_delcol = new System.Windows.Forms.ToolStripMenuItem();
            this.cd_row = new SumoGUITools.Controls.ColorDialog();
            this.mi_jumptounit = new System.Windows.Forms.ToolStripMenuItem();
            this.cm_barchart.SuspendLayout();
            this.SuspendLayout();
            // 
            // cm_barchart
            // 
            this.cm_barchart.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mi_colorrow,
            this.mi_delrow,
            this.mi_delcol,
            this.mi_jumptounit});
            this.cm_barchart.Name = "cm_barchart";
            this.cm_barchart.Size = new System.Drawing.Size(182, 128);
            // 
            // mi_colorrow
            // 
            this.mi_colorrow.Name = "mi_colorrow";
            this.mi_colorrow.Size = new System.Drawing.Size(181, 24);
            this.mi_colorrow.Text = "choose color";
            this.mi_colorrow.Click += new System.EventHandler(this.mi_colorrow_Click);
            // 
            // mi_delrow
            // 
            this.mi_delrow.Name = "mi_delrow";
            this.mi_delrow.Size = new System.Drawing.Size(181, 24);
            this.mi_delrow.Text = "remove row";
            this.mi_delrow.Click += new System.EventHandler(this.mi_delrow_Click);
            // 
            // mi_delcol
            // 
            this.mi_delcol.Name = "mi_delcol";
            this.mi_delcol.Size = new System.Drawing.Size(181, 24);
            this.mi_delcol.Text = "remove column";
            this.mi_delcol.Click += new System.EventHandler(this.mi_delcol_Click);
            // 
            // mi_jumptounit
            // 
            this.mi_jumptounit.Name = "mi_jumptounit";
            this.mi_jumptounit.Size = new System.Drawing.Size(181, 24);
            this.mi_jumptounit.Text = "jump to unit";
            this.mi_jumptounit.Click += new System.EventHandler(this.mi_jumptounit_Click);
            // 
            // BarChartContainer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "BarChartContainer";
            this.Size = new System.Drawing.Size(200, 185);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.BarChartContainer_Paint);
            this.MouseClick += new System.Windows.Forms.MouseEventHandler(this.MouseClickHandler);
            this.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.MouseDoubleClickHandler);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.BarChartContainer_MouseDown);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.MouseMoveHandler);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.BarChartContainer_MouseUp);
            this.Resize += new System.EventHandler(this.BarChartContainer_Resize);
            this.cm_barchart.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
