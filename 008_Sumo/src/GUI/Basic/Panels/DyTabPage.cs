/*
 * A double-buffered panel used as a page of DyTabControl. On every paint it fills its whole area
 * with a vertical gradient in the main tab colours. Through Owner it keeps itself registered in
 * that owner's Pages collection.
 */
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;

using Sumo.Support.DataManipulation;

namespace Sumo.GUI.Basic.Panels
{
	/// <summary>
	/// Summary description for DyTabPage.
	/// </summary>
	internal class DyTabPage: Panel
	{
        public string Title { get; set; }
        public int BlinkTime { get; set; }

        public bool ButtonVisible { get; set; }

        private DyTabControl _owner;
        public DyTabControl Owner
        {
            get
            {
                return _owner;
            }
            // Assigning Owner moves the page: it is removed from the previous owner's Pages and
            // then added to the new owner's Pages, and null simply detaches it.
            set 
            {
                if (_owner != null)
                {
                    _owner.Pages.Remove(this);
                }
                _owner = value;
                if (_owner != null)
                {
                    _owner.Pages.Add(this);
                }
            }
        }

        public DyTabPage()
        {
            Title = "dyTabPage";
            InitializeComponent();
            // Double buffering lets the full-area gradient fill be drawn off-screen before it is
            // shown.
            DoubleBuffered = true;
            BlinkTime = 0;
            BorderStyle = BorderStyle.None;
            ButtonVisible = true;
        }

		private void DyTabPage_Paint(object sender, PaintEventArgs e)
		{
            // The brush spans y 0 to Height, so the top colour is at the top edge and the bottom
            // colour at the bottom; the using block disposes it after every paint.
            using (LinearGradientBrush brush = new LinearGradientBrush(new Point(0, 0), new Point(0, Height), SumoSettings.MainTCColors.BackColorTop, SumoSettings.MainTCColors.BackColorBottom))
            {
                e.Graphics.FillRectangle(brush, 0, 0, Width, Height);
            }
		}

		#region Component Designer generated code

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;


		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#endregion

		/// <summary>
		/// Hooks DyTabPage_Paint, so the gradient is drawn only through this subscription.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// DyTabPage
			// 
			this.Size = new System.Drawing.Size(236, 231);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.DyTabPage_Paint);
			this.ResumeLayout(false);
		}
	}
}
