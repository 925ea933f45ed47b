using System.Windows.Forms;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;

namespace Sumo.GUI.Main
{
    /// <summary>
    /// Shown while a save runs when the main window closes; the save (or the save watchdog)
    /// calls Quit, from any thread.
    /// </summary>
    internal class WaitForFinish : Form
    {
        public WaitForFinish()
        {
            Text = LanguageSupport.Instance().Translate("@TR_GUI_LABEL_MENUITEM_SAVE");
            Icon = ImageCache.Icon;
            ControlBox = false;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new System.Drawing.Size(300, 40);
            Controls.Add(new ProgressBar { Style = ProgressBarStyle.Marquee, Dock = DockStyle.Fill });
        }

        public void Quit()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(Quit));
                return;
            }
            Close();
        }
    }
}
