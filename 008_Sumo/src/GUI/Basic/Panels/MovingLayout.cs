/*
 * A resizable top-level form with a tool-window border and an 800 by 450 client area; beyond
 * designer setup it adds no behaviour of its own.
 */
using System.Windows.Forms;
using System.Drawing;

namespace Sumo.GUI.Basic.Panels
{
    /// <summary>
    /// Movable floating dialog - separate window
    /// </summary>
    internal class MovingLayout: Form
    {     

        public MovingLayout()
        {
            InitializeComponent();         
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;


        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #endregion

        /// <summary>
        /// SizableToolWindow gives a thin caption and a resizable frame; AutoScaleMode.Font
        /// rescales the design size when the system font differs from the 8x16 design metrics.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // MovingLayout
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(800, 450);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.Name = "MovingLayout";
            this.Text = "MovingLayout";
            this.ResumeLayout(false);

        }
    }
    
}
