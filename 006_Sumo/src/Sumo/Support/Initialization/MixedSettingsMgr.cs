/*
 * Locates the installation and build directories, either from the registry or from the running
 * executable's folder. It then fills the shared INIManager with defaults and the user's ini file
 * to get the working directory and the process-code folders. LoadFromRegistry or
 * LoadFromCommonSense must run before the directory properties are read, because those are built
 * from fields these methods set. The Logs, temp and cache folders all sit under WorkingDirectory.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Diagnostics;
using System.IO;
using System.Globalization;
using System.Windows.Forms;

namespace Sumo.Support.Initialization
{
	internal class MixedSettingsMgr
	{
		/// <summary>
		/// LoadFromCommonSense leaves this true; LoadFromRegistry sets it false for a per-user
		/// install and true when the machine-wide key is used.
		/// </summary>
		public bool InstalledForAll = true;

		public MixedSettingsMgr ()
		{
		}

		public string RegistryPrefix { get; private set; }

		public string RegistryPrefixHKCU { get; private set; }

		private string _installationPath;
		private string _buildPath;
		private string _processCodePath;

		public string InstallPath {
			get { return _installationPath; }
		}

		public string WorkingDirectory { get; private set; }

		public List<string> ProcessCodes { get; private set; }

		public string LogDirectory {
			// Path.Combine throws on null, so this and the other derived paths fail until a load
			// method has set their base.
			get { return Path.Combine (WorkingDirectory, "Logs"); }
		}

		public string TempDirectory {
			get { return Path.Combine (WorkingDirectory, ".tmp"); }
		}

		public string CacheDirectory {
			get { return Path.Combine (WorkingDirectory, ".cache"); }
		}

		public string InstallCacheDirectory {
			get { return Path.Combine (_installationPath, ".installed-cache"); }
		}

		/// <summary>
		/// Sets all internal pointers to installation environment.
		/// Imports ini file in user's directory.
		/// </summary>
		public void LoadFromRegistry ()
		{
			// Per-user keys are tried first, and the machine-wide hive is used only when no INST
			// path is found there; RegistryPrefixHKCU keeps the per-user prefix either way.
			InstalledForAll = false;
			RegistryPrefixHKCU = RegistryPrefix = "HKEY_CURRENT_USER\\SOFTWARE\\Zenlania\\"+AddOnInstaller.Constants.Versioning.RegistryVersion+"\\";
			_installationPath = (string)Registry.GetValue (RegistryPrefix + "PATHS", "INST", null);
			if (String.IsNullOrEmpty (_installationPath)) {
				InstalledForAll = true;
				RegistryPrefix = string.Format ("HKEY_LOCAL_MACHINE\\SOFTWARE\\Zenlania\\{0}\\",AddOnInstaller.Constants.Versioning.RegistryVersion);
				_installationPath = (string)Registry.GetValue (RegistryPrefix + "PATHS", "INST", null);
				if (String.IsNullOrEmpty (_installationPath))
					throw new Exception ("Unable to load installation directory from registry.");
			}
			// The build path is read from the same hive in which the installation path was found.
			_buildPath = (string)Registry.GetValue (RegistryPrefix + "Core", "buildPath", null);
			if (String.IsNullOrEmpty (_buildPath))
				throw new Exception ("Unable to load build directory from registry.");
			LoadINI ();
		}

		/// <summary>
		/// Sets all internal pointers to the application environment, the application must run in build directory.
		/// WorkingDirectory defaults to current application path only these are not specified in ini file.
		/// </summary>
		public void LoadFromCommonSense ()
		{
			_buildPath = _installationPath = Path.GetDirectoryName (Application.ExecutablePath);
			LoadINI ();

			// Both registry prefixes are emptied, since neither hive was read.
			RegistryPrefixHKCU = RegistryPrefix = "";
		}


		private void LoadINI ()
		{
			_processCodePath = Path.Combine (_buildPath, "Process code");
			ProcessCodes = new List<string> ();
			ProcessCodes.Add (_processCodePath);

			// Defaults go in before the user file is read, so the file overrides them and they
			// remain when the file is absent.
			IniDefaults ();

			// load working dir from local ini file..
			INIManager.Instance.LoadINI (Path.Combine (Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Zenlania", AddOnInstaller.Constants.Versioning.RegistryVersion, "sumo.ini"));

			WorkingDirectory = INIManager.Instance ["WorkingDirectory"];

			// Entries are read from ProcessCode1 upward until the first missing number, so a gap
			// ends the list, and paths already listed are skipped. Since the defaults define
			// ProcessCode1 and ProcessCode2, at least those two are read.
			for (int i = 1; INIManager.Instance.ContainsKey ("ProcessCode" + i.ToString ()); i++) {
				string v = INIManager.Instance ["ProcessCode" + i.ToString ()];
				if (!ProcessCodes.Contains (v))
					ProcessCodes.Add (v);
			}

		}

		public void IniDefaults ()
		{
			string iniDir = Path.Combine (Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Zenlania", AddOnInstaller.Constants.Versioning.RegistryVersion);

			INIManager.Instance.AddCommentedValue ("WorkingDirectory", Path.Combine (Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Zenlania", AddOnInstaller.Constants.Versioning.RegistryVersion), "Directory for logs and temporary files");
			// The main program's custom process-code folders, so an add-on takes the next free slot.
			string local = Path.Combine (Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Zenlania", AddOnInstaller.Constants.Versioning.RegistryVersion);
			INIManager.Instance.AddCommentedValue ("ProcessCode1", Path.Combine (local, "Custom Process Code"), "The directory of the custom process code");
			INIManager.Instance.AddCommentedValue ("ProcessCode2", Path.Combine (local, "My Process Code"), "The directory of the custom process code");
		}

		/// <summary>
		/// Value inserts an empty Default_Language entry when none exists, so in that case this
		/// returns "".
		/// </summary>
		public string GetDefaultLanguage ()
		{
			string s = INIManager.Instance.Value ("Default_Language");
			if (s == "Automatic") {
				string l = CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
				return "English";
			}
			return s;
		}

		public string GetDefaultModel ()
		{
			return INIManager.Instance.Value ("Default_Model");
		}

		public string GetBuildFolderPath ()
		{
			return _buildPath;
		}


	}
}
