namespace Sumo.GUI.Basic.Buttons
{
    partial class PictureButton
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
            this.components = new System.ComponentModel.Container();
            this.tm_hover = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // tm_hover
            // 
            this.tm_hover.Interval = 500;
            this.tm_hover.Tick += new System.EventHandler(this.tm_hover_Tick);
            // 
            // PictureButton
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Margin = new System.Windows.Forms.Padding(2);
            this.Name = "PictureButton";
            this.Size = new System.Drawing.Size(75, 81);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.PictureButton_Paint);
            this.MouseEnter += new System.EventHandler(this.PictureButton_MouseEnter);
            this.MouseLeave += new System.EventHandler(this.PictureButton_MouseLeave);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.PictureButton_MouseMove);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Timer tm_hover;
    }
}
