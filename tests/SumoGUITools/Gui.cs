using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace Tests.SumoGUITools
{
    /// <summary>
    /// Runs a form in a real message loop, so that keys pass ProcessCmdKey and KeyPreview as in
    /// the program. Xvfb has no window manager, so the test marks the form active on the root
    /// window itself (_NET_ACTIVE_WINDOW), which is what a window manager would do.
    /// </summary>
    internal static class Gui
    {
        [DllImport("libX11.so.6")] private static extern IntPtr XOpenDisplay(IntPtr name);
        [DllImport("libX11.so.6")] private static extern IntPtr XDefaultRootWindow(IntPtr d);
        [DllImport("libX11.so.6")] private static extern IntPtr XInternAtom(IntPtr d, string name, bool onlyIfExists);
        [DllImport("libX11.so.6")] private static extern int XChangeProperty(IntPtr d, IntPtr w, IntPtr prop, IntPtr type, int format, int mode, ref IntPtr data, int n);
        [DllImport("libX11.so.6")] private static extern int XCloseDisplay(IntPtr d);

        /// <summary>
        /// Shows the form, makes it active and runs each step on its own timer tick; the first
        /// exception of a step fails the test.
        /// </summary>
        public static void Run(Form form, params Action[] steps)
        {
            form.Show();
            IntPtr d = XOpenDisplay(IntPtr.Zero);
            IntPtr w = form.Handle;
            XChangeProperty(d, XDefaultRootWindow(d), XInternAtom(d, "_NET_ACTIVE_WINDOW", false), (IntPtr)33, 32, 0, ref w, 1);
            XCloseDisplay(d);
            for (int i = 0; i < 100 && Form.ActiveForm != form; i++)
            {
                Thread.Sleep(10);
                Application.DoEvents();
            }
            Exception failure = null;
            int next = 0;
            var tm = new System.Windows.Forms.Timer { Interval = 50 };
            tm.Tick += (s, e) =>
            {
                try
                {
                    if (failure == null && next < steps.Length)
                    {
                        steps[next++]();
                        return;
                    }
                }
                catch (Exception ex)
                {
                    failure = ex;
                }
                tm.Stop();
                form.Close();
            };
            tm.Start();
            Application.Run(form);
            tm.Dispose();
            if (failure != null)
            {
                throw new Exception(failure.Message, failure);
            }
        }
    }
}
