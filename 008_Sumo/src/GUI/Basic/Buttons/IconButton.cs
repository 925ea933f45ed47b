using Sumo.GUI.Basic.ToolTips;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Sumo.GUI.Basic.Buttons
{
    /// <summary>
    /// A square 30 px button that draws Icon inset by a 10% margin on each side. It takes the hover
    /// colour while the pointer is inside and returns to the background colour on leave. On enter
    /// it shows the translated Tooltip text next to the pointer when one is set.
    /// </summary>
    internal class IconButton : UserControl
    {
        private const float _margin = 0.1F;

        public string Tooltip { get; set; }

        public Image Icon { get; set; }

        public IconButton()
        {
            Width = Height = 30;
            MouseEnter += IconButton_MouseEnter;
            MouseLeave += IconButton_MouseLeave;
            Paint += IconButton_Paint;
        }

        void IconButton_Paint(object sender, PaintEventArgs e)
        {
            if (Icon != null)
            {
                e.Graphics.SmoothingMode = SmoothingMode.HighQuality;
                // For a 30 px control the icon is drawn at (3, 3) with a size of 24 x 24.
                e.Graphics.DrawImage(Icon, ClientRectangle.Width * _margin, ClientRectangle.Height * _margin, ClientRectangle.Width * (1 - 2 * _margin), ClientRectangle.Height * (1 - 2 * _margin));
            }
        }

        void IconButton_MouseLeave(object sender, EventArgs e)
        {
            BackColor = SumoSettings.CommonColors.Col_Back;           
        }

        void IconButton_MouseEnter(object sender, EventArgs e)
        {
            BackColor = SumoSettings.CommonColors.Col_Hover;
            if (!String.IsNullOrEmpty(Tooltip))
            {
                var p = PointToClient(Cursor.Position);
                // The Tooltip value is passed through the translator first; the control size and
                // the pointer position in client coordinates place the tooltip window.
                ToolTipWindow.ShowToolTip("", LanguageSupport.Instance().Translate(Tooltip), 0, 0, Width, Height, p.X, p.Y);
            }
        }
    }
}
