/*
 * An image control split into two halves: a click on the right half raises MoreDecimals, and a
 * click anywhere else raises LessDecimals. Paint stretches the shared ImageCache.DCImage over the
 * whole control.
 */
using Sumo.Support.DataManipulation;
using AlriBex.Support;
using System.Windows.Forms;

namespace Sumo.GUI.Basic.DecimalControls
{
    internal partial class DecimalControl : UserControl
    {
        /// <summary>
        /// Increased decimal
        /// </summary>
        public Event<System.EventArgs> MoreDecimals = new Event<System.EventArgs>(true);
        /// <summary>
        /// Decreased decimal
        /// </summary>
        public Event<System.EventArgs> LessDecimals = new Event<System.EventArgs>(true);

        public DecimalControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Sets the height and changes width so the aspect ratio of image is preserved
        /// </summary>
        /// <param name="height">New height</param>
        public void SetHeightPreserveRato(int height)
        {
            // The width is computed from the old Height, so it must be set before Height changes.
            // Integer math: resizing 40x20 to height 30 gives width 40*30/20 = 60.
            this.Width = this.Width*height/this.Height;
            this.Height = height;
        }

        private void DecimalControl_MouseClick(object sender, MouseEventArgs e)
        {
            // A click on the exact middle pixel counts as the left half.
            if (e.X > this.Width/2)
            {
                MoreDecimals.Invoke(this, System.EventArgs.Empty);
            }
            else
            {
                LessDecimals.Invoke(this, System.EventArgs.Empty);
            }
        }

        private void DecimalControl_Paint(object sender, PaintEventArgs e)
        {
            var img = ImageCache.DCImage;
            if (img != null)
            {
                // Nothing is drawn while the cached image is null.
                e.Graphics.DrawImageSafe(img, 0, 0, this.Width, this.Height);
            }
        }

    }
}
