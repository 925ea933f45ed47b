namespace Sumo.GUI.Basic.Buttons
{
    partial class ExplorerLikeDropDown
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
            this.pn = new System.Windows.Forms.Panel();
            this.SuspendLayout();
            // 
            // pn
            // 
            this.pn.AutoScroll = true;
            this.pn.BackColor = Sumo.Support.DataManipulation.SumoSettings.CommonColors.Col_Back;
            this.pn.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pn.Location = new System.Drawing.Point(0, 0);
            this.pn.Name = "pn";
            this.pn.Size = new System.Drawing.Size(145, 124);
            this.pn.TabIndex = 0;
            // 
            // ExplorerLikeDropDown
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(145, 124);
            this.Controls.Add(this.pn);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "ExplorerLikeDropDown";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "ExplorerLikeDropDown";
            this.TopMost = true;
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Panel pn;
    }
}
