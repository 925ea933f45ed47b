/*
 * Performs the installation on a worker thread that Init starts, while Paint, driven by timed
 * refreshes, animates a figure moving along a progress track. The worker saves INI settings,
 * extracts two embedded zip resources and copies the running executable as the uninstaller. It
 * then writes uninstall, settings and file-association registry keys, registers a COM type library
 * with regasm when running as administrator, and adds a Start menu shortcut. Paths come from
 * PathPage.Instance and the all-users choice from InstallTypePage.Instance, so both must be
 * settled before Init. The worker reports to Paint through the volatile Progress field.
 */
using System;
using System.IO;
using System.Threading;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using IWshRuntimeLibrary;
using Ionic.Zip;
using Microsoft.Win32;

namespace Install.Pages
{
	class InstallingPage : IPage
	{
		public static IPage Instance = new InstallingPage();

		StateInfo _info;
		Form1 _form;
		/// <summary>
		/// Written by the worker thread and read by Paint on the UI thread, hence volatile; runs
		/// from 0 to 100.
		/// </summary>
		volatile float Progress = 0;
		/// <summary>
		/// ShownProgress, JumpTarget and JumpStart are easing state used only by Paint, so the
		/// displayed value glides from JumpStart toward JumpTarget instead of jumping straight to
		/// Progress.
		/// </summary>
		float ShownProgress = 0;
		float JumpTarget = 0;
		float JumpStart = 0;
		Thread _thread;
		/// <summary>
		/// Total bytes of extracted files, summed by ExtractZip across both archives and reported
		/// as the uninstall entry's EstimatedSize; reset at the start of each run.
		/// </summary>
		static long install_size = 0;
		#region IPage Members

		public void ButtonPress(RegisteredButton button)
		{
		}

		public void Init(Form1 form, StateInfo info, string config)
		{
			_form = form;
			_info = info;
			// Timed refreshes keep Paint running so the animation advances while the worker runs;
			// NextState is null because no page follows this one.
			_info.TimedRefreshes = true;
			_info.Config = (config == null) ? "ok" : config;
			_info.NextState = null;
			Utility.StopAppCheck();

			// The worker begins immediately and reads PathPage and InstallTypePage state, so those
			// choices are fixed from here on.
			_thread = new Thread(thread_Start);
			_thread.Start();
		}

		public void Paint(Graphics gr, List<RegisteredButton> buttons)
		{
			Font titleFont;

			using (titleFont = Utility.GetFont(_form, 8))
			{
				Font font;

				using (font = Utility.GetFont(_form, 3.5f))
				{
					using (StringFormat stringFormat = new StringFormat())
					{
						string displayText;

						// Once the shown value has caught up, a new segment starts from the old
						// target to the latest Progress. Each Paint then advances a quarter of the
						// segment, so reaching its end takes four paints. Example: with JumpStart
						// 5 and JumpTarget 25 the steps are 5, giving 10, 15, 20 and 25.
						if (ShownProgress >= JumpTarget)
						{
							JumpStart = JumpTarget;
							JumpTarget = Progress;
						}
						if (ShownProgress <= JumpTarget)
						{
							ShownProgress = Math.Min(JumpTarget, ShownProgress + (JumpTarget - JumpStart) * 0.25f);
						}

						float frac = 1;

						// frac is |1 − 2r|² for segment fraction r, so it is 1 at both ends of a
						// segment, 0 at the middle, and 0.25 at r = 0.25. It lowers the figure by
						// up to 10% of its size, making it hop once per segment. Segments of 0.01
						// or less keep frac at 1.
						if (JumpTarget > JumpStart + 0.01f)
						{
							frac = (ShownProgress - JumpStart) / (JumpTarget - JumpStart);
							frac = Math.Abs(1 - frac * 2);
							frac *= frac;
						}

						stringFormat.Alignment = StringAlignment.Center;
						stringFormat.LineAlignment = StringAlignment.Near;
						RectangleF area = new RectangleF(0, _form.ClientRectangle.Height * 0.05f, _form.ClientRectangle.Width, _form.ClientRectangle.Height);
						gr.DrawString(ShownProgress < 100 ? Language.Entry("INSTALLING_TITLE") : Language.Entry("INSTALLING_TITLE_FINISHED"), titleFont, Utility.TextBrush, area, stringFormat);

						area = new RectangleF(_form.ClientRectangle.Width * 0.13f, _form.ClientRectangle.Height * 0.2f, _form.ClientRectangle.Width * 0.74f, _form.ClientRectangle.Height * 0.6f);
						stringFormat.Alignment = StringAlignment.Near;
						gr.DrawString(ShownProgress < 100 ? string.Format(Language.Entry("INSTALLING_CONTENT"),new string[]{}) : Language.Entry("INSTALLING_CONTENT_FINISHED"), font, Utility.TextBrush, area, stringFormat);

						// The figure's left edge runs from 5% of the width at 0% to 95% of the
						// width minus its own size at 100%. For example, a width of 800 and a size
						// of 60 give x 40 at 0% and x 700 at 100%. Its centre sits on the
						// usable-height line, and the percentage label is centred below it.
						int sumoSize = (int)(_form.ClientRectangle.Height * 0.1f);
						Bitmap b = Utility.GetBitmap("SumoFigure", Utility.SumoFigure, sumoSize, sumoSize);
						float drawX = _form.ClientRectangle.Width * 0.05f + (_form.ClientRectangle.Width * 0.9f - sumoSize) * ShownProgress / 100f;
						float drawY = _form.ClientRectangle.Height * Utility.UsableHeight - 0.5f * sumoSize + frac * sumoSize * 0.1f;
						gr.DrawImage(b, drawX, drawY);
						displayText = ShownProgress.ToString("0") + "%";
						var stringSize = gr.MeasureString(displayText, font);
						gr.DrawString(displayText, font, Utility.TextBrush, drawX + sumoSize * 0.5f - stringSize.Width * 0.5f, _form.ClientRectangle.Height * Utility.UsableHeight + 0.5f * sumoSize);
					}
				}
			}
			// The finish button appears only once the displayed value, not just Progress, reaches
			// 100. It is right-aligned at 95% of the width, registered under the code "CANCEL",
			// and its hit area is padded by a tenth of the text height.
			if (ShownProgress >= 100)
			{
				using (Font buttonFont = Utility.GetFont(_form, 3.5f))
				{
					var y = _form.ClientRectangle.Height * 0.9f;
					string text = Language.Entry("FINISH");
					var stringSize = gr.MeasureString(text, buttonFont);
					var x = _form.ClientRectangle.Width * 0.95f - stringSize.Width;
					var border = stringSize.Height * 0.1f;
					gr.DrawString(text, buttonFont, Utility.TextBrush, x, y);
					buttons.Add(new RegisteredButton("CANCEL", x - border, y - border, stringSize.Width + 2 * border, stringSize.Height + 2 * border, false));
				}
			}
		}

		#endregion

		static void CreateStartMenuItem(string installPath)
		{
			// All-users installs use the common Programs folder and others use the current user's
			// Programs folder. The subfolder is created if missing before the shortcut is written
			// into it.
			var p = Environment.SpecialFolder.CommonPrograms;

			if (!InstallTypePage.Instance.AllInstall)
			{
				p = Environment.SpecialFolder.Programs;
			}
			var folder = Path.Combine(Environment.GetFolderPath(p), "Zenlania", "Dynamizu26");

			Directory.CreateDirectory(folder);
			CreateShortcut(Path.Combine(Utility.GetShortName(folder), "Dynamizu26.lnk"), installPath, "Sumo.exe");
		}

		static void CreateShortcut(string shortcutAddress, string installPath, string target)
		{
			// Uses the Windows Script Host shell object through COM interop. Save writes the .lnk
			// file at shortcutAddress, which points at target inside installPath and starts in
			// that folder.
			WshShell shell = new WshShell();
			IWshShortcut shortcut = (IWshShortcut)shell.CreateShortcut(shortcutAddress);

			shortcut.Description = "Dynamizu26";
			shortcut.TargetPath = Path.Combine(Utility.GetShortName(installPath), target);
			shortcut.WorkingDirectory = Utility.GetShortName(installPath);
			shortcut.Save();
		}

		private void thread_Start()
		{
			// Runs on the worker thread. The INI values are derived from WorkingPath and saved to
			// the last loaded INI file before any files are extracted.
			install_size = 0;
			INIManager.Instance.AddCommentedValue("Default_Language", Language.CurrentLanguage, "Startup language");
			INIManager.Instance.AddCommentedValue("ProcessCode1", Path.Combine(PathPage.Instance.WorkingPath, "Custom Process Code"), "The directory of the custom process code");
			INIManager.Instance.AddCommentedValue("ProcessCode2", Path.Combine(PathPage.Instance.WorkingPath, "My Process Code"), "The directory of the custom process code");
			INIManager.Instance.AddCommentedValue("AutoSave_Directory", Path.Combine(PathPage.Instance.WorkingPath, "AutoSave"), "The directory for autosaves");
			INIManager.Instance.AddCommentedValue("WorkingDirectory", PathPage.Instance.WorkingPath, "Directory for logs and temporary files");
			INIManager.Instance.SaveINI(INIManager.Instance.LastLoadedFile);
			// The first archive goes into WorkingPath and covers 0–5% of progress without
			// read-only marking; its file list is written under the install tree.
			bool success = ExtractZip(Properties.Resources.local, PathPage.Instance.WorkingPath, 0, 5, false,
				Path.Combine(new String[] { PathPage.Instance.InstallPath, "build", "mingw", "bin", "local" }));

			// Returning here, on exit or failed extraction, leaves Progress below 100, so the
			// finish button never appears and no registry or shortcut changes are made.
			if (_form.Exiting || !success)
			{
				return;
			}

			// VersionNumber has no "~nb", so this is false and the installed files are
			// marked read-only.
			bool isExperimental = Utility.VersionNumber.Contains("~nb");

			// The main archive covers 5–98%; Progress then stays there until the registry, regasm
			// and shortcut steps are done.
			success = ExtractZip(Properties.Resources.install, PathPage.Instance.InstallPath, 5, 98, !isExperimental,
				Path.Combine(new String[] { PathPage.Instance.InstallPath, "build", "mingw", "bin", "data" }));

			if (_form.Exiting || !success)
			{
				return;
			}

			string UNINST_BASE_KEY = string.Format(@"Software\Zenlania\{0}", Utility.RegistryVersion);
			string UNINST_KEY = string.Format(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\{0}", "Dynamizu26");
			string CLASS_KEY = @"Software\Classes";
			string uninstallLocation = Path.Combine(PathPage.Instance.InstallPath, "uninstall.exe");
			// The uninstaller is this program, with its config, under the name the key registers.
			File.Copy(Application.ExecutablePath, uninstallLocation, true);
			File.Copy(Application.ExecutablePath + ".config", uninstallLocation + ".config", true);
			// AllInstall picks the hive: machine-wide keys for all users, per-user keys otherwise.
			string baseRegistry = InstallTypePage.Instance.AllInstall ? "HKEY_LOCAL_MACHINE" : "HKEY_CURRENT_USER";
			// Registry.SetValue expects the full key name: the hive name, '\' and the subkey.
			string baseKey = baseRegistry + "\\" + UNINST_BASE_KEY;

			// Path.Combine only joins registry key segments with a backslash here, and
			// Registry.SetValue creates any missing keys along the way.
			Registry.SetValue(baseKey, "InstallLocation", PathPage.Instance.InstallPath, RegistryValueKind.String);
			Registry.SetValue(Path.Combine(baseKey, "PATHS"), "INST", PathPage.Instance.InstallPath, RegistryValueKind.String);
			Registry.SetValue(Path.Combine(baseKey, @"Core"), "buildPath", PathPage.Instance.InstallPath, RegistryValueKind.String);

			string uninstKey = baseRegistry + "\\" + UNINST_KEY;

			Registry.SetValue(uninstKey, "DisplayName", "Dynamizu26", RegistryValueKind.String);
			Registry.SetValue(uninstKey, "DisplayIcon", string.Format("\"{0}\"", uninstallLocation));
			Registry.SetValue(uninstKey, "UninstallString", uninstallLocation, RegistryValueKind.String);
			Registry.SetValue(uninstKey, "Publisher", "Zenlania SARL", RegistryValueKind.String);
			Registry.SetValue(uninstKey, "HelpLink", "http://www.zenlania.com", RegistryValueKind.String);
			Registry.SetValue(uninstKey, "DisplayVersion", Utility.VersionNumber, RegistryValueKind.String);
			// install_size is counted in bytes, so dividing by 1024 gives the kilobyte figure the
			// uninstall entry carries.
			Registry.SetValue(uninstKey, "EstimatedSize", install_size / 1024, RegistryValueKind.DWord);

			// Keys under Software\Classes in the chosen hive register file types. Each extension's
			// default value names a ProgID, and each ProgID gets a description, a DefaultIcon and
			// a shell\open\command that passes the opened file as a quoted "%1".
			string classBaseKey = baseRegistry + "\\" + CLASS_KEY;

			Registry.SetValue(Path.Combine(classBaseKey, ".mizu"), "", "Dynamizu.Project", RegistryValueKind.String);
			Registry.SetValue(Path.Combine(classBaseKey, ".mmizu"), "", "Dynamizu.Project.Mail", RegistryValueKind.String);
			Registry.SetValue(Path.Combine(classBaseKey, ".dmizu"), "", "Dynamizu.Project", RegistryValueKind.String);
			Registry.SetValue(Path.Combine(classBaseKey, ".cmizu"), "", "Dynamizu.Project.Custom", RegistryValueKind.String);
			Registry.SetValue(Path.Combine(classBaseKey, ".dya"), "", "Zenlania.AddOn", RegistryValueKind.String);

			Registry.SetValue(Path.Combine(classBaseKey, "Dynamizu.Project"), "", "Dynamizu Project File", RegistryValueKind.String);
			Registry.SetValue(Path.Combine(classBaseKey, "Dynamizu.Project", "DefaultIcon"), "", Path.Combine(PathPage.Instance.InstallPath, "mizu_icon.ico"), RegistryValueKind.String);
			Registry.SetValue(Path.Combine(classBaseKey, "Dynamizu.Project", "shell", "open", "command"), "", string.Format("\"{0}\" \"%1\"", Path.Combine(PathPage.Instance.InstallPath, "Sumo.exe")), RegistryValueKind.String);

			Registry.SetValue(Path.Combine(classBaseKey, "Dynamizu.Project.Mail"), "", "Dynamizu Project File for Email", RegistryValueKind.String);
			Registry.SetValue(Path.Combine(classBaseKey, "Dynamizu.Project.Mail", "DefaultIcon"), "", Path.Combine(PathPage.Instance.InstallPath, "mmizu_icon.ico"), RegistryValueKind.String);
			Registry.SetValue(Path.Combine(classBaseKey, "Dynamizu.Project.Mail", "shell", "open", "command"), "", string.Format("\"{0}\" \"%1\"", Path.Combine(PathPage.Instance.InstallPath, "Sumo.exe")), RegistryValueKind.String);

			Registry.SetValue(Path.Combine(classBaseKey, "Dynamizu.Project.Custom"), "", "Dynamizu Project File with Custom Code", RegistryValueKind.String);
			Registry.SetValue(Path.Combine(classBaseKey, "Dynamizu.Project.Custom", "DefaultIcon"), "", Path.Combine(PathPage.Instance.InstallPath, "mizu_icon.ico"), RegistryValueKind.String);
			Registry.SetValue(Path.Combine(classBaseKey, "Dynamizu.Project.Custom", "shell", "open", "command"), "", string.Format("\"{0}\" \"%1\"", Path.Combine(PathPage.Instance.InstallPath, "Sumo.exe")), RegistryValueKind.String);

			Registry.SetValue(Path.Combine(classBaseKey, ".epc"), "", "Dynamizu.ProcessCode.Encrypted", RegistryValueKind.String);
			Registry.SetValue(Path.Combine(classBaseKey, "Dynamizu.ProcessCode.Encrypted"), "", "Encrypted Dynamizu Process Code", RegistryValueKind.String);
			Registry.SetValue(Path.Combine(classBaseKey, "Dynamizu.ProcessCode.Encrypted", "DefaultIcon"), "", Path.Combine(PathPage.Instance.InstallPath, "mizu_icon.ico"), RegistryValueKind.String);
			Registry.SetValue(Path.Combine(classBaseKey, "Dynamizu.ProcessCode.Encrypted", "shell", "open", "command"), "", string.Format("\"{0}\" \"%1\"", Path.Combine(PathPage.Instance.InstallPath, "epcopener.exe")), RegistryValueKind.String);

			Registry.SetValue(Path.Combine(classBaseKey, ".dya"), "", "Zenlania.AddOn", RegistryValueKind.String);
			Registry.SetValue(Path.Combine(classBaseKey, "Zenlania.AddOn"), "", "Zenlania Add-On", RegistryValueKind.String);
			Registry.SetValue(Path.Combine(classBaseKey, "Zenlania.AddOn", "DefaultIcon"), "", Path.Combine(PathPage.Instance.InstallPath, "mizu_icon.ico"), RegistryValueKind.String);
			Registry.SetValue(Path.Combine(classBaseKey, "Zenlania.AddOn", "shell", "open", "command"), "", string.Format("\"{0}\" \"%1\"", Path.Combine(PathPage.Instance.InstallPath, "addoninstaller.exe")), RegistryValueKind.String);

			try
			{
				// Type-library registration is attempted only with administrator rights. The
				// current directory is switched to the install folder while regasm runs from the
				// framework's runtime directory, then restored.
				if (Utility.IsAdministrator())
				{
					string regasmFolder = System.Runtime.InteropServices.RuntimeEnvironment.GetRuntimeDirectory();
					string cwd = Directory.GetCurrentDirectory();

					Directory.SetCurrentDirectory(PathPage.Instance.InstallPath);

					// /tlb exports and registers a type library next to the assembly, and
					// /codebase records the assembly's file path in the registration.
					ProcessStartInfo startRegasmProcess = new ProcessStartInfo()
					{
						Arguments = string.Format(@"""{0}"" /tlb:""{1}"" /codebase",
									Path.Combine(PathPage.Instance.InstallPath, @"CALLEMEX.exe"), Path.Combine(PathPage.Instance.InstallPath, @"CALLEMEX.tlb")),
						FileName = Path.Combine(regasmFolder, "regasm.exe"),
						CreateNoWindow = true,
						UseShellExecute = false
					};
					Process regasmProcess = Process.Start(startRegasmProcess);

					regasmProcess.WaitForExit();
					Directory.SetCurrentDirectory(cwd);
					// A non-zero regasm exit code or an exception is only reported in a message
					// box; the install continues either way.
					if (regasmProcess.ExitCode != 0)
					{
						MessageBox.Show(string.Format("regasm.exe exited with code {0}", regasmProcess.ExitCode));
					}
				}
			}
			catch (Exception e)
			{
				MessageBox.Show(e.Message + "\n" + e.StackTrace);
			}

			try
			{
				CreateStartMenuItem(PathPage.Instance.InstallPath);
				// SHCNE_ASSOCCHANGED tells the shell that file associations changed, so the new
				// icons and open commands take effect.
				Utility.SHChangeNotify(Specification.SHCNE_ASSOCCHANGED, Specification.SHCNF_FLUSH, IntPtr.Zero, IntPtr.Zero);
			}
			catch (Exception e)
			{
				MessageBox.Show(e.Message + "\n" + e.StackTrace);
			}

			// Progress reaches 100 only here, after every step above has run.
			Progress = 100;
			if (Utility.CommandExitOnFinish)
			{
				// Closing must happen on the UI thread, so the call is marshalled from the worker
				// through Invoke.
				_form.Invoke(new MethodInvoker(() =>
				{
					_form.Close();
				}));
			}
		}

		/// <summary>
		/// Unpacks a zip held as a byte array into extractPath, overwriting existing files, and
		/// writes a tab-separated manifest to entryFileOut. Each extracted file gets its full path
		/// and MD5, and each entry that is not a file gets its full path and DIR. Returns false if
		/// the form is exiting, or if any step throws, in which case it first shows the failing
		/// entry's name.
		/// </summary>
		bool ExtractZip(byte [] resource, string extractPath, float min, float max, bool protect, string entryFileOut)
		{
			string currentFile = "";

			try
			{
				// The manifest's folder may not exist yet, and the StreamWriter replaces any
				// earlier manifest at that path.
				Directory.CreateDirectory(Path.GetDirectoryName(entryFileOut));
				using (StreamWriter entryFile = new StreamWriter(entryFileOut))
				{
					using (Stream dataStream = new MemoryStream(resource))
					{
						using (ZipFile zip = ZipFile.Read(dataStream))
						{
							int total = zip.Entries.Count;
							int i = 0;

							foreach (ZipEntry entry in zip.Entries)
							{
								if (_form.Exiting)
								{
									return false;
								}
								currentFile = entry.FileName;
								entry.Extract(extractPath, ExtractExistingFileAction.OverwriteSilently);
								FileInfo fi = new FileInfo(Path.Combine(extractPath, currentFile));
								if (fi.Exists)
								{
									// The hash is taken before the file is marked read-only.
									entryFile.WriteLine("{0}\t{1}", fi.FullName, DConv.MD5ofFile(fi.FullName));
									if(protect)
									{
										fi.IsReadOnly = true;
									}
									install_size += fi.Length;
								}
								else
								{
									entryFile.WriteLine("{0}\tDIR", fi.FullName);
								}
								i++;
								// Progress is interpolated across [min, max] by the number of
								// entries done. For example, min 5, max 98 and 10 of 31 entries
								// give 5 + 10/31 × 93 = 35. An empty archive skips the loop and
								// goes straight to max.
								Progress = min + (float)i / total * (max - min);
							}
						}
					}
				}
				Progress = max;
				return true;
			}
			catch (Exception e)
			{
				MessageBox.Show(string.Format("{0} {1}\n{2}", Language.Entry("ERROR_UNZIP"), currentFile, e.Message));
				return false;
			}
		}
	}
}
