/*
 * Install starts from OnShown and runs on the UI thread, so the window is already painted when the
 * work begins. Each Refresh call forces a repaint, because no paint messages are handled until
 * Install returns. OnPaint decides what to draw from Message: the parachute with its progress
 * while Message is null, then the figure and the outcome text. Failed picks the error brush for
 * that text.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Ionic.Zip;
using Sumo.Support.Conversion;
using Sumo.Support.Initialization;

namespace AddOnInstaller {
    /// <summary>
    /// The installer's window. When shown it unzips the package into a process-code folder of the
    /// working directory named after it, writes the "addon" manifest (each path with its MD5, or
    /// DIR) and adds the folder as the next ProcessCodeN of sumo.ini.
    /// </summary>
    class Form1 : Form {
        private readonly string _package;
        /// <summary>
        /// Drawn while the install runs. Install sets its progress to the fraction of zip entries
        /// handled so far.
        /// </summary>
        private readonly GIF _parachute = new GIF(Utility.SumoParachute);

        /// <summary>
        /// The outcome shown once the install has ended; null while it runs.
        /// </summary>
        internal string Message { get; private set; }
        internal bool Failed { get; private set; }

        public Form1(string package) {
            _package = package;
            Text = "Add-on installer";
            ClientSize = new Size(610, 380);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            DoubleBuffered = true;
        }

        protected override void OnShown(EventArgs e) {
            base.OnShown(e);
            // Runs to the end before OnShown returns, so the window gets no input while it works.
            Install();
        }

        private void Install() {
            try {
                var settings = new MixedSettingsMgr();
                try {
                    settings.LoadFromRegistry();
                }
                catch (Exception) {//No registry install (the main program runs with -noinstall): sumo.ini alone
                    settings.LoadFromCommonSense();
                }
                using (ZipFile zip = ZipFile.Read(_package)) {
                    // A package "D:\pkgs\tools.zip" goes to WorkingDirectory\tools, so
                    // reinstalling the same package reuses that folder.
                    string folder = Path.Combine(settings.WorkingDirectory, Path.GetFileNameWithoutExtension(_package));
                    var manifest = new List<string>();
                    for (int i = 0; i < zip.Count; i++) {
                        // Overwriting silently lets a reinstall replace files left from an earlier
                        // install.
                        zip[i].Extract(folder, ExtractExistingFileAction.OverwriteSilently);
                        string path = Path.GetFullPath(Path.Combine(folder, zip[i].FileName));
                        manifest.Add(path + "\t" + (zip[i].IsDirectory ? "DIR" : DConv.MD5ofFile(path)));
                        // The 1f makes the division floating point. With 4 entries, the third
                        // gives (2 + 1) / 4 = 0.75, and the last gives 1.
                        _parachute.SetProgress((i + 1f) / zip.Count);
                        Refresh();
                    }
                    // The manifest is written only after every entry is extracted, so a failure
                    // partway leaves no manifest.
                    File.WriteAllLines(Path.Combine(folder, "addon"), manifest);
                    if (!settings.ProcessCodes.Contains(folder)) {
                        int n = 1;
                        // Finds the lowest free number, not the one after the highest. With
                        // ProcessCode1 and ProcessCode3 set, n stops at 2.
                        while (INIManager.Instance.ContainsKey("ProcessCode" + n)) {
                            n++;
                        }
                        INIManager.Instance["ProcessCode" + n] = folder;
                        // Saves to the file the settings came from.
                        INIManager.Instance.SaveINI(INIManager.Instance.LastLoadedFile);
                    }
                }
                Message = "The add-on is installed. Restart the program to use it.";
            }
            catch (Exception e) {
                Failed = true;
                Message = "The add-on could not be installed:\n" + e.Message;
            }
            // Repaints with the outcome, which replaces the parachute with the figure.
            Refresh();
        }

        protected override void OnPaint(PaintEventArgs e) {
            int w = ClientSize.Width, h = ClientSize.Height;
            e.Graphics.DrawImage(Utility.GetBitmap("background", Utility.Background, w, h), 0, 0);
            if (Message == null) {
                e.Graphics.DrawImage(_parachute.Image, w / 20, h / 10, h / 3, h / 3);
            }
            else {
                e.Graphics.DrawImage(Utility.GetBitmapWithHeight("figure", Utility.SumoFigure, h / 3), w / 20, h / 2);
            }
            using (Font f = Utility.GetFont(this, 6)) {
                // Until the install ends, the package's file name stands in place of the message.
                e.Graphics.DrawString(Message ?? Path.GetFileName(_package), f, Failed ? Utility.ErrorBrush : Utility.TextBrush,
                    new RectangleF(w / 2.5f, h / 10f, w / 1.8f, h * 0.8f));
            }
        }
    }
}
