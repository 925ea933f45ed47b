// Stand-in for the Windows taskbar COM object (coclass TaskbarList, CLSID
// 56FDF344-FD6D-11d0-958A-006097C9A090) that TaskbarProgress creates: there is no Windows taskbar
// under Mono, so each call does nothing. Compiled into Sumo.exe (008_Sumo/Sumo.csproj).
using System;

namespace Sumo.GUI.Basic.ProgressBars
{
    static partial class TaskbarProgress
    {
        private class TaskbarInstance : ITaskbarList3
        {
            public void HrInit() { }
            public void AddTab(IntPtr hwnd) { }
            public void DeleteTab(IntPtr hwnd) { }
            public void ActivateTab(IntPtr hwnd) { }
            public void SetActiveAlt(IntPtr hwnd) { }
            public void MarkFullscreenWindow(IntPtr hwnd, bool fFullscreen) { }
            public void SetProgressValue(IntPtr hwnd, UInt64 ullCompleted, UInt64 ullTotal) { }
            public void SetProgressState(IntPtr hwnd, TaskbarStates state) { }
        }
    }
}
