/*
 * Empty user-control page for a tabbed container: it returns itself as the page control, forwards
 * the page text to the control's Text, and keeps an icon, a colour (white by default) and an
 * enabled flag (true by default), all with no behaviour of their own.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Sumo.Support.DataManipulation;

namespace Sumo.GUI.Basic.Panels
{
    /// <summary>
    /// A user-control panel. Just an empty panel.
    /// </summary>
    public class DyPanelTCPage : UserControl,ITCPage
    {
        public DyPanelTCPage()
        {
            InitializeComponent();
        }

        #region ITCPage Members

        public Control ITCPage_Control
        {
            get { return this; }
        }

        public Image ITCPage_Icon { get; set; }

        public string ITCPage_Text
        {
            get
            {
                return this.Text;
            }
            set
            {
                this.Text = value;
            }
        }

        public Color ITCPage_Color { get; set; } = Color.White;
        public bool ITCPage_Enabled { get; set; } = true;

        #endregion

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
            components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        }
    }
}
