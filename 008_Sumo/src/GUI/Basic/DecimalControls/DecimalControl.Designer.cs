namespace Sumo.GUI.Basic.DecimalControls
{
    partial class DecimalControl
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
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "DecimalControl";
            this.Size = new System.Drawing.Size(40, 20);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.DecimalControl_Paint);
            this.MouseClick += new System.Windows.Forms.MouseEventHandler(this.DecimalControl_MouseClick);
            this.ResumeLayout(false);
        }
    }
}
