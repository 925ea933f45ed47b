/*
 * Shows a form without activating it and places it in the topmost window layer through two user32
 * calls. The constants are the Win32 values passed to ShowWindow and SetWindowPos.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace SumoGUITools.Support
{
    public static class NativeGUIMethods
    {
        private const int SW_SHOWNOACTIVATE = 4;
        /// <summary>
        /// Passed as an IntPtr in the insert-after slot, where -1 selects the topmost layer.
        /// </summary>
        private const int HWND_TOPMOST = -1;
        private const uint SWP_NOACTIVATE = 0x0010;

        [DllImport("user32.dll", EntryPoint = "SetWindowPos")]
        private static extern bool SetWindowPos(
             IntPtr hWnd,          // window handle
             IntPtr hWndInsertAfter, // placement-order handle
             int X,                // horizontal position
             int Y,                // vertical position
             int cx,               // width
             int cy,               // height
             uint uFlags);         // window positioning flags
        [DllImport("user32.dll", EntryPoint = "ShowWindow")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        public static void ShowInactiveTopmost(Form frm)
        {
            ShowWindow(frm.Handle, SW_SHOWNOACTIVATE);
            // Reading frm.Handle creates the window handle if it does not exist yet.
            SetWindowPos(frm.Handle, new IntPtr(HWND_TOPMOST), frm.Left, frm.Top, frm.Width, frm.Height, SWP_NOACTIVATE);
        }
    }
}
