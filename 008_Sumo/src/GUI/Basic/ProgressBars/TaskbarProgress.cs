/*
 * Sets the progress state and progress value shown on a window's taskbar button through the COM
 * taskbar-list interface. The COM object is created once, when the class is first used, and only
 * on OS version 6.1 or later. On earlier versions both methods do nothing, because they check a
 * flag computed from the same version test.
 */
using System;
using System.Runtime.InteropServices;

namespace Sumo.GUI.Basic.ProgressBars
{
    static partial class TaskbarProgress
    {
        public enum TaskbarStates
        {
            NoProgress = 0,
            Indeterminate = 0x1,
            Normal = 0x2,
            Error = 0x4,
            Paused = 0x8
        }

        /// <summary>
        /// The COM interface declaration lists its methods in the interface's method order,
        /// ITaskbarList and ITaskbarList2 members first, so that the two progress methods used here
        /// map to the right slots.
        /// </summary>
        [ComImport()]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        [Guid("ea1afb91-9e28-4b86-90e9-9e9f8a5eefaf")]
        private interface ITaskbarList3
        {
            // ITaskbarList
            [PreserveSig]
            void HrInit();
            [PreserveSig]
            void AddTab(IntPtr hwnd);
            [PreserveSig]
            void DeleteTab(IntPtr hwnd);
            [PreserveSig]
            void ActivateTab(IntPtr hwnd);
            [PreserveSig]
            void SetActiveAlt(IntPtr hwnd);

            // ITaskbarList2
            [PreserveSig]
            void MarkFullscreenWindow(IntPtr hwnd,
              [MarshalAs(UnmanagedType.Bool)] bool fFullscreen);

            // ITaskbarList3
            [PreserveSig]
            void SetProgressValue(IntPtr hwnd, UInt64 ullCompleted,
              UInt64 ullTotal);
            [PreserveSig]
            void SetProgressState(IntPtr hwnd, TaskbarStates state);
        }

        /// <summary>
        /// Stays null on older systems. Every call through it is guarded by taskbarSupported, which
        /// uses the same version test.
        /// </summary>
        static ITaskbarList3 taskbarInstance = Environment.OSVersion.Version >= new Version(6, 1)
            ? (ITaskbarList3)new TaskbarInstance() : null;
        static bool taskbarSupported = Environment.OSVersion.Version >= new Version(6, 1);

        public static void SetState(IntPtr windowHandle, TaskbarStates taskbarState)
        {
            if (taskbarSupported)
                taskbarInstance.SetProgressState(windowHandle, taskbarState);
        }

        /// <summary>
        /// Both doubles are cast to ulong, so fractional parts are dropped: for example, 42.9 of
        /// 100.0 is sent as 42 of 100.
        /// </summary>
        public static void SetValue(IntPtr windowHandle, double progressValue,
           double progressMax)
        {
            if (taskbarSupported)
                taskbarInstance.SetProgressValue(windowHandle,
                  (ulong)progressValue, (ulong)progressMax);
        }
    }
}
