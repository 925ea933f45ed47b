/*
 * Declares the advapi32 and kernel32 entry points and the values needed to open a process token,
 * read its elevation type or linked token, and duplicate it. Tokens come back wrapped in
 * SafeTokenHandle, which closes them with CloseHandle when released, so callers need no explicit
 * close.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace CSUACSelfElevation
{
	/// <summary>
	/// The Windows token calls behind Utility.IsUserInAdminGroup.
	/// </summary>
	internal static class NativeMethods
	{
		public const uint TOKEN_QUERY = 0x0008;
		public const uint TOKEN_DUPLICATE = 0x0002;

		[DllImport("advapi32.dll", SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		public static extern bool OpenProcessToken(IntPtr processHandle, uint desiredAccess, out SafeTokenHandle tokenHandle);

		[DllImport("advapi32.dll", SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		public static extern bool GetTokenInformation(SafeTokenHandle tokenHandle, TOKEN_INFORMATION_CLASS tokenInformationClass,
			IntPtr tokenInformation, int tokenInformationLength, out int returnLength);

		[DllImport("advapi32.dll", SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		public static extern bool DuplicateToken(SafeTokenHandle existingTokenHandle, SECURITY_IMPERSONATION_LEVEL impersonationLevel,
			out SafeTokenHandle duplicateTokenHandle);

		[DllImport("kernel32.dll", SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		public static extern bool CloseHandle(IntPtr handle);
	}

	internal class SafeTokenHandle : SafeHandleZeroOrMinusOneIsInvalid
	{
		/// <summary>
		/// The interop marshaller builds the wrapper for out parameters through this parameterless
		/// constructor. Passing true makes the wrapper own the handle and close it.
		/// </summary>
		private SafeTokenHandle() : base(true)
		{
		}

		public SafeTokenHandle(IntPtr handle) : base(true)
		{
			SetHandle(handle);
		}

		protected override bool ReleaseHandle()
		{
			return NativeMethods.CloseHandle(handle);
		}
	}

	internal enum TOKEN_ELEVATION_TYPE
	{
		TokenElevationTypeDefault = 1,
		TokenElevationTypeFull,
		TokenElevationTypeLimited
	}

	internal enum TOKEN_INFORMATION_CLASS
	{
		/// <summary>
		/// These numbers match the Windows TOKEN_INFORMATION_CLASS values, so they go to
		/// GetTokenInformation as they stand.
		/// </summary>
		TokenElevationType = 18,
		TokenLinkedToken = 19
	}

	internal enum SECURITY_IMPERSONATION_LEVEL
	{
		SecurityAnonymous,
		SecurityIdentification,
		SecurityImpersonation,
		SecurityDelegation
	}
}
