namespace Sumo.GUI.Basic.Buttons
{
    partial class ExplorerLikeTreePosition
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
            this.cb_children = new System.Windows.Forms.ComboBox();
            this.SuspendLayout();
            // 
            // cb_children
            // 
            this.cb_children.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;
            this.cb_children.DropDownHeight = 100;
            this.cb_children.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cb_children.DropDownWidth = 100;
            this.cb_children.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.cb_children.FormattingEnabled = true;
            this.cb_children.ItemHeight = 18;
            this.cb_children.Location = new System.Drawing.Point(46, 3);
            this.cb_children.Name = "cb_children";
            this.cb_children.Size = new System.Drawing.Size(121, 24);
            this.cb_children.TabIndex = 0;
            this.cb_children.Visible = false;
            this.cb_children.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.cb_children_DrawItem);
            this.cb_children.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.cb_children_MeasureItem);
            this.cb_children.SelectedIndexChanged += new System.EventHandler(this.cb_children_SelectedIndexChanged);
            this.cb_children.DropDownClosed += new System.EventHandler(this.cb_children_DropDownClosed);
            // 
            // ExplorerLikeTreePosition
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.cb_children);
            this.Name = "ExplorerLikeTreePosition";
            this.Size = new System.Drawing.Size(150, 30);
            this.Load += new System.EventHandler(this.ExplorerLikeTreePosition_Load);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.ComboBox cb_children;
    }
}
