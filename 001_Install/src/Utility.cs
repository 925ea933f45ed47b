using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Diagnostics;
using Microsoft.Win32;
using Ionic.Zip;
using System.Threading;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Principal;
using System.Text.RegularExpressions; 
using System.Windows.Forms;

namespace Install
{
/// <summary>
/// Shared, mostly static state for the whole wizard. Some of it is written by the process-polling
/// thread and read by the UI, which is why those flags are volatile.
/// </summary>
static class Utility
{
    // Where to get the installed data.
    public const string MainVersion = "26";
    public const string VersionNumber = "26.1.1";
    public const string AppDataVersion = "Calsatia" + MainVersion;
    public const string RegistryVersion = "Calsatia" + MainVersion;
    /// <summary>
    /// Accepts only a bare drive root such as "C:", "C:\" or "C:/", or the root "/".
    /// </summary>
    static Regex AsciiDrive = new Regex(@"^([a-zA-Z]\:[\\/]?|/)$");
    /// <summary>
    /// Allows only ASCII letters, digits, '-' and '_' in each folder name. A space or a dot is
    /// rejected too, so "Program Files" fails on its space.
    /// </summary>
    static Regex AsciiFolder = new Regex(@"^[-a-zA-Z0-9_]+$", RegexOptions.Compiled);

    // form-related stuff
    static readonly Bitmap Empty = new Bitmap(1, 1);   // this image is returned when a bitmap cannot be created
    static Dictionary<Image, Dictionary<string, Bitmap>> _imageCache = new Dictionary<Image, Dictionary<string, Bitmap>>();

    /// <summary>
    /// Field initializers run before this body, so Hovered already exists here. The dash lengths
    /// scale with the pen width.
    /// </summary>
    static Utility()
    {
        Hovered.DashPattern = new float[] { 2.0F, 5.0F };
    }

    public const float UsableHeight = 0.63F;
    /// <summary>
    /// A negative value means not yet measured. The first GetFont call measures once, and every
    /// later size reuses the result.
    /// </summary>
    public static float FontScale = -1.0F;
    public static bool UseCustomFont = true;      // if this is false it will use the system's generic MS Sans Serif font
    public static Icon Icon = Properties.Resources.icon;
    public static Image SumoFigure = Properties.Resources.jumper;
    public static Image Background = Properties.Resources._610_background_install;
    public static Image User = Properties.Resources.user_tome;
    public static Image UserAll = Properties.Resources.user_all;

    public static readonly Color TextColor = Color.Navy;
    public static readonly Pen Selected = new Pen(Color.FromArgb(96, TextColor));
    public static readonly Pen Hovered = new Pen(Color.FromArgb(96, TextColor));
    public static readonly SolidBrush TextBrush = new SolidBrush(TextColor);
    public static readonly SolidBrush ErrorBrush = new SolidBrush(Color.Red);


    // commands
    public static string CommandConfig = null;     // -config "dir"
    public static bool CommandUninstall = false;   // -uninstall
    public static bool CommandExitOnFinish = false;  // -exit


    /// <summary>
    /// Measures with the same font GetFont gives for drawing, so measured and painted text agree.
    /// </summary>
    public static SizeF GetSize(Form1 form, float size, string text)
    {
      using (Font font = GetFont(form, size))
      {
        using (Graphics gr = form.CreateGraphics())
        {
          return gr.MeasureString(text, font);
        }
      }
    }

    // Get a font of a given size, be it the more aesthetic Segoe UI font or the < XP MS Sans Serif.
    public static Font GetFont(Form1 form, float size)
    {
      // The Sans Serif fonts can sometimes be too small. Then we should try the worse font.
      if (FontScale < 0)
      {
        using (Graphics gr = form.CreateGraphics())
        {
          try
          {
            // Each branch uses its own divisor, and UseCustomFont records which one applied. Later
            // fonts must come from the same family the scale was measured on.
            using (Font testFont = new Font("Segoe UI", form.ClientRectangle.Height * UsableHeight * size * .01F))
            {
              FontScale = gr.MeasureString("T", testFont).Height / testFont.Size / 2.425F;
              UseCustomFont = true;
            }
          }
          catch (Exception) /* No Segoe UI Font */
          {
            FontScale = gr.MeasureString("T", SystemFonts.DefaultFont).Height / SystemFonts.DefaultFont.Size / 2.09F;
            UseCustomFont = false;
          }
        }
      }

      if (UseCustomFont)
      {
        // size is a percent of 63% of the client height. For a height of 500 and size 4: 500 *
        // 0.63 * 4 * 0.01 = 12.6, then divided by FontScale.
        return new Font("Segoe UI", form.ClientRectangle.Height * UsableHeight * size * .01F / FontScale);
      }
      else
      {
        return new Font(SystemFonts.DefaultFont.FontFamily, form.ClientRectangle.Height * UsableHeight * size * .01F / FontScale);
      }
    }

    //Check if safe app is run with elevated privileges on Vista
    public static bool IsAdministrator()
    {
      // Checks only the current token. Under UAC, an administrator running unelevated gets false
      // here; IsUserInAdminGroup covers that case.
      WindowsPrincipal principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
      return principal.IsInRole(WindowsBuiltInRole.Administrator);
    }

    #region Create/Write Access Management
    /// <summary>
    /// Walks up to the nearest existing ancestor. child becomes the first missing folder below it,
    /// which is then created and removed. A drive that does not exist runs out of parents, and
    /// IsAccessible catches the resulting exception as false.
    /// </summary>
    private static bool IsAccessible_Rec(DirectoryInfo di, DirectoryInfo child)
    {
      if (!di.Exists)
      {
        return IsAccessible_Rec(di.Parent, di);
      }

      // We do a recursive writability-check.
      try
      {
        Directory.CreateDirectory(child.FullName);

        DirectoryInfo d = new DirectoryInfo(child.FullName);
        if (!Directory.Exists(child.FullName)) { return false; }
        // The non-recursive delete removes only the empty probe folder and fails on anything with
        // content.
        Directory.Delete(child.FullName, false);

        return true;
      }
      catch (Exception)
      {
        return false;
      }
    }

    public static bool IsAccessible(string path)
    {
      try
      {
        // Picks the first unused name among "0", "1", ... so the probe never creates over, or
        // deletes, an existing folder. If path\0 and path\1 exist, path\2 is used.
        DirectoryInfo newDir = new DirectoryInfo(Path.Combine(path, "0"));
        int idx = 0;
        while (newDir.Exists)
        {
          ++idx;   // we keep testing if the project folders in the Program Files or wherever already exist. If they do, we need to test in other directories.
          newDir = new DirectoryInfo(Path.Combine(path, idx.ToString()));
        }

        return IsAccessible_Rec(new DirectoryInfo(path), newDir);
      }
      catch (Exception) { return false; }
    }

    /// <summary>
    /// Returns the first bad segment, checking from the leaf upward. "" means every segment passed.
    /// </summary>
    private static string ContainsInvalidCharacter_Rec(DirectoryInfo di)
    {
      if (di == null) { return ""; }
      if (di.Parent == null)
      {
        if (!AsciiDrive.Match(di.Name).Success) { return di.Name; }     // rooted C:\ typically   
        return "";
      }
      if (!AsciiFolder.Match(di.Name).Success) { return di.Name; }      // bad character has been detected!
      return ContainsInvalidCharacter_Rec(di.Parent);
    }

    public static string ContainsInvalidCharacter(string path)
    {
      try
      {
        return ContainsInvalidCharacter_Rec(new DirectoryInfo(path));
      }
      catch (Exception e) { Unused(e); return ""; }      // Errors related to IO need to be handled in IsAccessible as well anyways, so we don't care.
    }
    #endregion

    #region Already running?
    /// <summary>
    /// These flags start true, so callers see the apps as running until the first scan has
    /// finished.
    /// </summary>
    private static volatile bool _isSumoOpen = true;
    private static volatile bool _isExcelOpen = true;
    private static volatile bool _isEQPSOpen = true;
    public static bool IsSumoOpen { get { return _isSumoOpen; } }
    public static bool IsExcelOpen { get { return _isExcelOpen; } }
    public static bool IsEQPSOpen { get { return _isEQPSOpen; } }

    private static volatile bool _appCheckStop = false;

    /// <summary>
    /// Blocks until StopAppCheck is called, so it must run on its own thread. Each pass rebuilds
    /// the flags from scratch, so a closed app clears on the next scan.
    /// </summary>
    public static void IsAnyOfOurProcessesOpen()
    {
      string me = Process.GetCurrentProcess().ProcessName;
      // Sumo License Server can be safely ignored, we can reinstall above that without problems.

      while (!_appCheckStop)
      {
        bool sumo = false;
        bool excel = false;
        bool eqps = false;
        foreach (Process p in Process.GetProcesses())
        {
          string name;
          // A process that ended since the list was taken has no name to read any more.
          try { name = p.ProcessName; }
          catch (InvalidOperationException) { continue; }
          // Lower-casing and stripping '_' and ' ' let spaced or underscored variants match. For
          // example, "Dynamizu_Network License Server" becomes "dynamizunetworklicenseserver".
          string lower = name.ToLowerInvariant().Replace("_", "").Replace(" ", "");
          if (lower == "sumonetworklicenseserver" || lower == "sumonetworklicenseservice" || lower == "sumocontainerlicenseservice"
            || lower == "dynamizunetworklicenseserver" || lower == "dynamizunetworklicenseservice" || lower == "dynamizucontainerlicenseservice"
            || name == me)
          {
            continue;
          }

          // The licence services also start with "dynamizu", so they must be skipped above before
          // this prefix test. A process sets at most one flag.
          if (lower.StartsWith("dynamizu")) { sumo = true; }
          else if (lower.StartsWith("eqps")) { eqps = true; }
          else if (lower.StartsWith("excel")) { excel = true; }
        }

        _isSumoOpen = sumo;
        _isExcelOpen = excel;
        _isEQPSOpen = eqps;

        Thread.Sleep(500);
      }
    }

    /// <summary>
    /// Takes effect only after the current sleep, up to about 500 ms later.
    /// </summary>
    public static void StopAppCheck() { _appCheckStop = true; }
    #endregion

    #region Installed/Uninstaller?
    /// <summary>
    /// all = true checks the machine-wide install (HKLM); false checks the current user's.
    /// </summary>
    public static bool IsSumoInstalled(bool all)
    {
      return GetCurrentSumoInstall(all) != null;
    }

    public static bool IsUninstaller()
    {
      // The same executable serves as installer and uninstaller. The name comparison is
      // case-insensitive.
      return CommandUninstall || Path.GetFileName(Application.ExecutablePath).ToLowerInvariant() == "uninstall.exe";     // Uninstallers use the install.exe code.
    }

    public static string GetCurrentSumoInstall(bool all)
    {
      string hive = all ? "HKEY_LOCAL_MACHINE" : "HKEY_CURRENT_USER";
      string key = string.Format(@"Software\Zenlania\{0}", Utility.RegistryVersion);

      // Registry.GetValue takes a full key name that starts with the hive and '\'. The value INST
      // is read from the PATHS subkey.
      return DConv.ToSafeString(Registry.GetValue(Path.Combine(hive + "\\" + key, @"PATHS"), "INST", null), null);
    }

    /// <summary>
    /// Tries the per-user install first, then the machine one. Returns "" when neither is recorded
    /// and "Version Unknown" when the file is missing or unreadable. An empty file gives null from
    /// ReadLine.
    /// </summary>
    public static string DetectCurrentSumoVersion()
    {
      string reg = GetCurrentSumoInstall(false);
      if (reg == null)
      {
        reg = GetCurrentSumoInstall(true);
      }

      if (reg == null)
      {
        return "";
      }

      string file = Path.Combine(reg, "versioninfo.txt");

      if (File.Exists(file))
      {
        try
        {
          using (StreamReader sr = new StreamReader(file))
          {
            return sr.ReadLine();
          }
        }
        catch (Exception)
        {
          return "Version Unknown";
        }
      }
      else
      {
        return "Version Unknown";
      }
    }

    /// <summary>
    /// Unlike IsAdministrator, this checks the linked elevated token when the process runs limited.
    /// An administrator who is not yet elevated therefore counts as true. Any failed API call
    /// returns false, and the finally block releases everything acquired so far.
    /// </summary>
    public static bool IsUserInAdminGroup()
    {
      bool fInAdminGroup = false;
      CSUACSelfElevation.SafeTokenHandle hToken = null;
      CSUACSelfElevation.SafeTokenHandle hTokenToCheck = null;
      IntPtr pElevationType = IntPtr.Zero;
      IntPtr pLinkedToken = IntPtr.Zero;
      int cbSize = 0;

      try
      {
        // Open the access token of the current process for query and duplicate.
        if (!CSUACSelfElevation.NativeMethods.OpenProcessToken(Process.GetCurrentProcess().Handle,
            CSUACSelfElevation.NativeMethods.TOKEN_QUERY | CSUACSelfElevation.NativeMethods.TOKEN_DUPLICATE, out hToken))
          return false;

        // Determine whether system is running Windows Vista or later (major version >= 6) 
        // because they support linked tokens, but previous versions (major version < 6) do not.
        if (Environment.OSVersion.Version.Major >= 6)
        {
          // Running Windows Vista or later (major version >= 6). 
          // Determine token type: limited, elevated, or default.

          // Allocate a buffer for the elevation type information.
          cbSize = sizeof(CSUACSelfElevation.TOKEN_ELEVATION_TYPE);
          pElevationType = Marshal.AllocHGlobal(cbSize);
          if (pElevationType == IntPtr.Zero)
            return false;

          // Retrieve token elevation type information.
          if (!CSUACSelfElevation.NativeMethods.GetTokenInformation(hToken, CSUACSelfElevation.TOKEN_INFORMATION_CLASS.TokenElevationType,
              pElevationType, cbSize, out cbSize))
            return false;

          // Marshal the TOKEN_ELEVATION_TYPE enum from native to .NET.   
          CSUACSelfElevation.TOKEN_ELEVATION_TYPE elevType = (CSUACSelfElevation.TOKEN_ELEVATION_TYPE)Marshal.ReadInt32(pElevationType);

          // If limited, get the linked elevated token for further check.
          if (elevType == CSUACSelfElevation.TOKEN_ELEVATION_TYPE.TokenElevationTypeLimited)
          {
            //// Allocate a buffer for the linked token.
            cbSize = IntPtr.Size;
            pLinkedToken = Marshal.AllocHGlobal(cbSize);
            if (pLinkedToken == IntPtr.Zero)
              return false;

            // Get the linked token.
            if (!CSUACSelfElevation.NativeMethods.GetTokenInformation(hToken, CSUACSelfElevation.TOKEN_INFORMATION_CLASS.TokenLinkedToken,
                pLinkedToken, cbSize, out cbSize))
              return false;

            // Marshal the linked token value from native to .NET.
            IntPtr hLinkedToken = Marshal.ReadIntPtr(pLinkedToken);
            // Wrapping the linked token in the handle class makes the finally block close it.
            hTokenToCheck = new CSUACSelfElevation.SafeTokenHandle(hLinkedToken);
          }
        }

        // CheckTokenMembership requires an impersonation token. If we just got a linked token, it already is an 
        // impersonation token.  If we did not get a linked token, duplicate the original into an impersonation 
        // token for CheckTokenMembership.
        if (hTokenToCheck == null && !CSUACSelfElevation.NativeMethods.DuplicateToken(hToken, CSUACSelfElevation.SECURITY_IMPERSONATION_LEVEL.SecurityIdentification, out hTokenToCheck))
          return false;

        // Check if the token to be checked contains admin SID.
        WindowsIdentity identity = new WindowsIdentity(hTokenToCheck.DangerousGetHandle());
        WindowsPrincipal principal = new WindowsPrincipal(identity);
        fInAdminGroup = principal.IsInRole(WindowsBuiltInRole.Administrator);
      }
      finally
      {
        // Centralized cleanup for all allocated resources.
        if (hToken != null)
        {
          hToken.Close();
          hToken = null;
        }
        if (hTokenToCheck != null)
        {
          hTokenToCheck.Close();
          hTokenToCheck = null;
        }
        if (pElevationType != IntPtr.Zero)
        {
          Marshal.FreeHGlobal(pElevationType);
          pElevationType = IntPtr.Zero;
        }
        if (pLinkedToken != IntPtr.Zero)
        {
          Marshal.FreeHGlobal(pLinkedToken);
          pLinkedToken = IntPtr.Zero;
        }
      }

      return fInAdminGroup;
    }
    #endregion

    #region Bitmaps
    /// <summary>
    /// The cache key is the image instance plus "WxH". Entries are never evicted. Callers share the
    /// cached bitmap, so disposing it would break later lookups.
    /// </summary>
    public static Bitmap GetBitmap(string identifier, Image im, int width, int height)
    {
      try
      {
        if (!_imageCache.ContainsKey(im))
        {
          _imageCache[im] = new Dictionary<string, Bitmap>();
        }

        // Requests below 2 pixels are raised to 2, so 0x1 is cached as "2x2".
        if (width < 2) { width = 2; }
        if (height < 2) { height = 2; }

        string index = string.Format("{0}x{1}", width, height);

        if (_imageCache[im].ContainsKey(index))
        {
          return _imageCache[im][index];
        }

        // create new image instead
        Bitmap bm = new Bitmap(width + 1, height + 1);
        Graphics gr = Graphics.FromImage(bm);
        gr.SmoothingMode = SmoothingMode.AntiAlias;
        gr.DrawImage(im, 0, 0, width, height);
        gr.Dispose();

        _imageCache[im][index] = bm;

        return bm;
      }
      catch (Exception e) { Unused(e); return Empty; }
    }

    public static Bitmap GetBitmapWithHeight(string identifier, Image im, int height)  // constant aspect ratio
    {
      try
      {
        // Integer arithmetic: a 300x200 image at height 50 gives 300 * 50 / 200 = 75. A
        // zero-height image throws, and the catch returns Empty.
        int width = im.Width * height / im.Height;
        return GetBitmap(identifier, im, width, height);
      }
      catch (Exception e) { Unused(e); return Empty; }
    }
    #endregion

    #region UAC: Microsoft CodeProj
    [DllImport("kernel32", SetLastError = true, CharSet = CharSet.Auto)]
    private static extern int GetShortPathName(
        [MarshalAs(UnmanagedType.LPTStr)]
            string longPath,
        System.Text.StringBuilder shortPath,
        int bufSize);

    public static string GetShortName(string sLongFileName)
    {
      try
      {
        System.Text.StringBuilder sShortFileName = new System.Text.StringBuilder(259);

        if (GetShortPathName(sLongFileName, sShortFileName, sShortFileName.Capacity) == 0)
        {
          // The error must be read right after the call. SetLastError = true on the import is what
          // preserves it.
          int Error = Marshal.GetLastWin32Error();  //GetLastError() => returns 0
          System.ComponentModel.Win32Exception w32ex = new System.ComponentModel.Win32Exception(Error);
          throw w32ex;
        }

        return sShortFileName.ToString();
      }
      catch (Exception e) { Unused(e); throw; }
    }

    [DllImport("Shell32.dll")]
    internal static extern int SHChangeNotify(int eventId, int flags, IntPtr item1, IntPtr item2);
 
    #endregion

    #region Utility
    /// <summary>
    /// Returns its argument unchanged; it gives caught exceptions a use.
    /// </summary>
    public static object Unused(object o) { return o; }
    #endregion
}
}
