/*
 * Declares Win32 entry points for loading native libraries and calling their exports, setting the
 * process error mode, keeping the system awake, switching a rich edit control between plain and
 * rich text, and getting short paths. GetFunction combines GetProcAddress with
 * Marshal.GetDelegateForFunctionPointer. A library handle from LoadLibrary must therefore not be
 * passed to FreeLibrary while a delegate built from it is still in use.
 */
using Microsoft.Win32.SafeHandles;
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Runtime.ConstrainedExecution;
using System.Text;

namespace AlriBex.Support
{
    internal static class NativeMethods
    {
        /// <summary>
        /// Ansi marshalling with BestFitMapping off stops characters outside the system code page
        /// from being mapped to similar-looking characters.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Ansi, BestFitMapping = false, EntryPoint = "LoadLibrary")]
        public static extern IntPtr LoadLibrary(string dllToLoad);

        [DllImport("kernel32.dll", CharSet = CharSet.Ansi, BestFitMapping = false, EntryPoint = "GetProcAddress")]
        public static extern IntPtr GetProcAddress(IntPtr hModule, string procedureName);

        [DllImport("kernel32.dll", EntryPoint = "FreeLibrary")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool FreeLibrary(IntPtr hModule);

        [Flags]
        public enum ErrorModes : uint
        {
            SYSTEM_DEFAULT = 0x0,
            SEM_FAILCRITICALERRORS = 0x0001,
            SEM_NOALIGNMENTFAULTEXCEPT = 0x0004,
            SEM_NOGPFAULTERRORBOX = 0x0002,
            SEM_NOOPENFILEERRORBOX = 0x8000
        }

        [DllImport("kernel32.dll", EntryPoint = "SetErrorMode")]
        public static extern ErrorModes SetErrorMode(ErrorModes uMode);

        public static Delegate GetFunction(IntPtr pDll, string name, Type type)
        {
            IntPtr address = GetProcAddress(pDll, name);
            // A missing export throws InvalidOperationException with the function name instead of
            // returning null, so callers never receive an unusable delegate.
            if (address == IntPtr.Zero)
                throw new InvalidOperationException(name + " not found");

            Delegate method = Marshal.GetDelegateForFunctionPointer(address, type);
            if (method == null)
                throw new InvalidOperationException(name + " not found");
            return method;
        }

        /// <summary>
        /// When these are combined in SetThreadExecutionState, ES_CONTINUOUS keeps the
        /// ES_SYSTEM_REQUIRED request active until another call changes it, which stops the system
        /// from sleeping.
        /// </summary>
        public const uint ES_SYSTEM_REQUIRED = 0x00000001;
        public const uint ES_CONTINUOUS = 0x80000000;
 
        [DllImport("kernel32.dll", EntryPoint = "SetThreadExecutionState")]
        public static extern uint SetThreadExecutionState(uint esFlags);

        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int wMsg, IntPtr wParam, IntPtr lParam);

        public const int TM_PLAINTEXT = 1;
        public const int TM_RICHTEXT = 2;
        public const int TM_SINGLELEVELUNDO = 4;
        public const int TM_MULTILEVELUNDO = 8;
        public const int TM_SINGLECODEPAGE = 16;
        public const int TM_MULTICODEPAGE = 32;

        public const int WM_USER = 0x0400;
        public const int EM_SETTEXTMODE = WM_USER + 89;
        public const int EM_GETTEXTMODE = WM_USER + 90;

        public static void SetTextRichness(IntPtr handle, bool rich)
        {
            // Sends EM_SETTEXTMODE (WM_USER + 89) with TM_RICHTEXT or TM_PLAINTEXT as the mode and
            // no lParam. The return value is ignored.
            SendMessage(handle, EM_SETTEXTMODE, (IntPtr)(rich ? TM_RICHTEXT : TM_PLAINTEXT), IntPtr.Zero);
        }

        [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern int GetShortPathName(string longPath, StringBuilder shortPath, int bufSize);

        public static string GetShortName(string sLongFileName)
        {
            StringBuilder shortNameBuffer = new StringBuilder(259);
            // GetShortPathName returns 0 on failure. SetLastError lets Win32Exception pick up the
            // matching error code and message.
            if (GetShortPathName(sLongFileName, shortNameBuffer, shortNameBuffer.Capacity) == 0)
                throw new Win32Exception();

            return shortNameBuffer.ToString();
        }
    }
}
