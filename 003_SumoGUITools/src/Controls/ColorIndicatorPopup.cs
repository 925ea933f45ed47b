using System.Windows.Forms;

namespace SumoGUITools.Controls.ColorDialogInternal
{
    /// <summary>
    /// Borderless topmost square beside the cursor that shows the colour under it while
    /// ColorDialog picks from the screen.
    /// </summary>
    public class ColorIndicatorPopup : Form
    {
        public ColorIndicatorPopup()
        {
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            TopMost = true;
            StartPosition = FormStartPosition.Manual;
        }

        protected override bool ShowWithoutActivation => true;
    }
}
