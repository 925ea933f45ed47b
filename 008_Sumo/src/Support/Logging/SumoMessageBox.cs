using System.Linq;
using System.Windows.Forms;

namespace Sumo.Support.Logging
{
    static class SumoMessageBox
    {
        /// <summary>
        /// In HitNRun mode a dialog is treated as fatal: it is logged and the main form is closed
        /// instead of waiting for input.
        /// </summary>
        public static void Show(string str)
        {
            // when user input is overwritten, dialog should not come up.
            if (GSE.CommandLineArguments.HitNRun)
            {
                GSE.Logger.LogFatal("GUI_OPERATION", "Dialog came up: " + str);
                CloseMainForm();
            }
            else
            {
                MessageBox.Show(str);
            }
        }

        /// <summary>
        /// Closes the main form from the main message loop, once no window is modal: a close
        /// inside a modal window's loop (the loading window's) leaves the main loop waiting.
        /// </summary>
        internal static void CloseMainForm()
        {
            var closer = new Timer { Interval = 100 };
            closer.Tick += delegate
            {
                if (Application.OpenForms.Cast<Form>().Any(f => f.Modal))
                    return;
                closer.Dispose();
                if (!GSE.MainForm.IsDisposed)
                    GSE.MainForm.Close();
            };
            closer.Start();
        }

        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            // when user input is overwritten, dialog should not come up.
            if (GSE.CommandLineArguments.HitNRun)
            {
                GSE.Logger.LogFatal("GUI_OPERATION", "Dialog came up: " + caption + ": " + text);
                CloseMainForm();
                return DialogResult.None;
            }
            else
            {
                return MessageBox.Show(text, caption, buttons, icon);
            }
        }

        /// <summary>
        /// Unlike the other overloads, this one logs but does not close the main form in HitNRun
        /// mode.
        /// </summary>
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton button)
        {
            // when user input is overwritten, dialog should not come up.
            if (GSE.CommandLineArguments.HitNRun)
            {
                GSE.Logger.LogFatal("GUI_OPERATION", "Dialog came up: " + caption + ": " + text);
                // None is returned in place of any button, so callers must handle it.
                return DialogResult.None;
            }
            else
            {
                return MessageBox.Show(text, caption, buttons, icon, button);
            }
        }
    }
}
