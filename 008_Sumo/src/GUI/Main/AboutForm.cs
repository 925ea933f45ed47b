/*
 * A fixed dialog whose controls dock in turn. The logo docks at the top, OK at the bottom, and the
 * text label fills the space between.
 */
using System.Windows.Forms;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;

namespace Sumo.GUI.Main
{
    /// <summary>
    /// Help > About: the logo, the program's name and version, and the licence details.
    /// </summary>
    internal class AboutForm : Form
    {
        public AboutForm()
        {
            Text = LanguageSupport.Instance().Translate("@TR_GUI_LABEL_MENUITEM_ABOUT");
            Icon = ImageCache.Icon;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new System.Drawing.Size(420, 200);
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            Controls.Add(new Label
            {
                Dock = DockStyle.Fill,
                TextAlign = System.Drawing.ContentAlignment.MiddleCenter,
                Text = Constants.Versioning.AppName + " " + Constants.Versioning.VersionNumber + "\n\n" + (GSE.License?.Details ?? "")
            });
            Controls.Add(new PictureBox { Image = ImageCache.LongLogo, SizeMode = PictureBoxSizeMode.Zoom, Dock = DockStyle.Top, Height = 80 });
            // Added after the label, so the logo and the button dock first and the label fills
            // what is left.
            Controls.Add(ok);
            // Enter presses OK, which closes the dialog with DialogResult.OK.
            AcceptButton = ok;
        }
    }
}
