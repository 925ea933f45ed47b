/*
 * Init stops the app check and starts a worker thread. The worker picks the install to undo. It
 * removes the working-folder files, which move Progress from 0 to 10, then the install-folder
 * files, which move it from 10 to 90. After that it clears the registry, shortcut and settings
 * file. Its finally block always sets Progress to 100, even when nothing is installed or a step
 * throws. Paint reads that value to move the figure and switch the title, and at 100 it adds the
 * finish button.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;

namespace Install.Pages
{
	/// <summary>
	/// Undoes what InstallingPage wrote, on a worker thread: the files its manifests list, the
	/// folders they leave empty, the registry keys and file classes, the Start-menu shortcut and
	/// sumo.ini.
	/// </summary>
	class UninstallingPage : IPage
	{
		public static UninstallingPage Instance = new UninstallingPage();

		StateInfo _info;
		Form1 _form;
		/// <summary>
		/// 0 to 100, written by the worker thread and read by Paint and by Form1 when it closes.
		/// </summary>
		public volatile float Progress = 0;
		Thread _thread;

		static readonly string[] ClassKeys = { ".mizu", ".mmizu", ".dmizu", ".cmizu", ".epc", ".dya", "Dynamizu.Project", "Dynamizu.Project.Mail",
			"Dynamizu.Project.Custom", "Dynamizu.ProcessCode.Encrypted", "Zenlania.AddOn" };

		public void Init(Form1 form, StateInfo info, string config)
		{
			_form = form;
			_info = info;
			_info.TimedRefreshes = true;
			// A null config becomes "ok". Any other value, even an empty one, is kept as given.
			_info.Config = (config == null) ? "ok" : config;
			// No page follows this one; the page is left through the finish button that Paint
			// adds.
			_info.NextState = null;
			Utility.StopAppCheck();

			_thread = new Thread(thread_Start);
			_thread.Start();
		}

		public void Paint(Graphics gr, List<RegisteredButton> buttons)
		{
			using (Font titleFont = Utility.GetFont(_form, 8))
			using (Font font = Utility.GetFont(_form, 3.5f))
			using (StringFormat stringFormat = new StringFormat())
			{
				stringFormat.Alignment = StringAlignment.Center;
				RectangleF area = new RectangleF(0, _form.ClientRectangle.Height * 0.05f, _form.ClientRectangle.Width, _form.ClientRectangle.Height);
				gr.DrawString(Language.Entry(Progress < 100 ? "UNINSTALLING_TITLE" : "UNINSTALLING_TITLE_FINISHED"), titleFont, Utility.TextBrush, area, stringFormat);

				int sumoSize = (int)(_form.ClientRectangle.Height * 0.1f);
				// The figure slides from 5% of the width to 95% minus its own size. For example,
				// with an 800 by 600 client, sumoSize is 60, so at 50% drawX = 40 + (720 - 60) *
				// 0.5 = 370, and at 100% it is 700, putting the right edge at 760.
				float drawX = _form.ClientRectangle.Width * 0.05f + (_form.ClientRectangle.Width * 0.9f - sumoSize) * Progress / 100f;
				gr.DrawImage(Utility.GetBitmap("SumoFigure", Utility.SumoFigure, sumoSize, sumoSize), drawX, _form.ClientRectangle.Height * Utility.UsableHeight - 0.5f * sumoSize);
				gr.DrawString(Progress.ToString("0") + "%", font, Utility.TextBrush, drawX + sumoSize * 0.5f, _form.ClientRectangle.Height * Utility.UsableHeight + 0.5f * sumoSize, stringFormat);

				if (Progress >= 100)
				{
					string text = Language.Entry("FINISH");
					SizeF size = gr.MeasureString(text, font);
					float x = _form.ClientRectangle.Width * 0.95f - size.Width;
					float y = _form.ClientRectangle.Height * 0.9f;
					// The clickable rectangle reaches 10% of the text height past the text on
					// every side.
					float border = size.Height * 0.1f;
					gr.DrawString(text, font, Utility.TextBrush, x, y);
					// Like the installer's finish button, it closes the form.
					buttons.Add(new RegisteredButton("CANCEL", x - border, y - border, size.Width + 2 * border, size.Height + 2 * border, false));
				}
			}
		}

		public void ButtonPress(RegisteredButton button)
		{
		}

		/// <summary>
		/// The per-user install is undone when there is one, else the machine-wide one.
		/// </summary>
		private void thread_Start()
		{
			bool all = Utility.GetCurrentSumoInstall(false) == null;
			string installPath = Utility.GetCurrentSumoInstall(all);

			try
			{
				// Returning here still runs finally, so the page shows 100% and may close on its
				// own.
				if (installPath == null)
					return;
				string manifests = Path.Combine(installPath, "build", "mingw", "bin");
				// The working-folder manifest is handled first with the smaller share of the bar.
				// The last 10% comes only from the finally block.
				RemoveListed(Path.Combine(manifests, "local"), INIManager.Instance.Value("WorkingDirectory"), 0, 10);
				RemoveListed(Path.Combine(manifests, "data"), installPath, 10, 90);

				RegistryKey root = all ? Registry.LocalMachine : Registry.CurrentUser;
				// With false, DeleteSubKeyTree does nothing when the key is missing, so a partial
				// install does not throw here.
				root.DeleteSubKeyTree(@"Software\Zenlania\" + Utility.RegistryVersion, false);
				root.DeleteSubKeyTree(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\Dynamizu26", false);
				foreach (string key in ClassKeys)
					root.DeleteSubKeyTree(@"Software\Classes\" + key, false);

				string folder = Path.Combine(Environment.GetFolderPath(all ? Environment.SpecialFolder.CommonPrograms : Environment.SpecialFolder.Programs), "Zenlania", "Dynamizu26");
				File.Delete(Path.Combine(folder, "Dynamizu26.lnk"));
				// The shortcut folder is checked before its parent, so that once the child is
				// removed the parent can count as empty.
				foreach (string dir in new[] { folder, Path.GetDirectoryName(folder) })
					if (Directory.Exists(dir) && !Directory.EnumerateFileSystemEntries(dir).Any())
						Directory.Delete(dir);
				File.Delete(INIManager.Instance.LastLoadedFile);
				Utility.SHChangeNotify(Specification.SHCNE_ASSOCCHANGED, Specification.SHCNF_FLUSH, IntPtr.Zero, IntPtr.Zero);
			}
			catch (Exception e)
			{
				MessageBox.Show(e.Message + "\n" + e.StackTrace);
			}
			finally
			{
				Progress = 100;
				if (Utility.CommandExitOnFinish)
				{
					// Close has to run on the form's UI thread, so the worker hands it over
					// through Invoke.
					_form.Invoke(new MethodInvoker(() =>
					{
						_form.Close();
					}));
				}
			}
		}

		/// <summary>
		/// Deletes the files a manifest lists (installed files are read-only), the manifest, then
		/// every folder on their way up to root that is left empty, deepest first.
		/// </summary>
		void RemoveListed(string manifest, string root, float min, float max)
		{
			if (!File.Exists(manifest) || string.IsNullOrEmpty(root))
				return;

			// Trimming the separator lets the prefix test below match paths written with or
			// without a trailing slash.
			root = Path.GetFullPath(root).TrimEnd('/', '\\');
			// The manifest is added as one more entry, so it gets deleted and counts toward
			// progress. Its second field is not "DIR", so it is treated as a file.
			string[] lines = File.ReadAllLines(manifest).Concat(new[] { manifest + "\tmanifest" }).ToArray();
			HashSet<string> dirs = new HashSet<string>();

			for (int i = 0; i < lines.Length; i++)
			{
				string[] parts = lines[i].Split('\t');
				string path = parts[0].TrimEnd('/', '\\');
				// Each line holds a path, a tab and a type. Entries of type "DIR" are never
				// deleted directly; they are only collected as folders to try.
				bool isDir = parts.Length > 1 && parts[1] == "DIR";
				if (!isDir && File.Exists(path))
				{
					File.SetAttributes(path, FileAttributes.Normal);
					File.Delete(path);
				}
				// This walks upward while the folder still starts with root, ordinally. For root
				// C:\A and the file C:\A\b\c.txt it collects C:\A\b and C:\A. It stops at C:\,
				// which does not start with root.
				for (string dir = isDir ? path : Path.GetDirectoryName(path); dir != null && dir.StartsWith(root, StringComparison.Ordinal); dir = Path.GetDirectoryName(dir))
					dirs.Add(dir);
				// For example, with 4 lines, min 10 and max 90, the first line gives 10 + 1/4 * 80
				// = 30.
				Progress = min + (float)(i + 1) / lines.Length * (max - min);
			}

			// Longest paths go first, so children are removed before their parents. A folder still
			// holding unlisted entries is kept, and so are its ancestors.
			foreach (string dir in dirs.OrderByDescending(d => d.Length))
				if (Directory.Exists(dir) && !Directory.EnumerateFileSystemEntries(dir).Any())
					Directory.Delete(dir);
		}
	}
}
