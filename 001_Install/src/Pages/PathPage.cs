using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Install.Pages
{
	/// <summary>
	/// Asks for the install folder and the working folder. Its config is both paths joined with
	/// ';', which no accepted path holds. A folder with characters other than ASCII letters,
	/// digits, '-' and '_', or one that can't be written, keeps the wizard on this page.
	/// </summary>
	class PathPage : IPage
	{
		public static PathPage Instance = new PathPage();
		StateInfo _info;
		Form1 _form;
		TextBox _install;
		TextBox _working;
		string _installError = "";
		string _workingError = "";
		public string InstallPath;
		public string WorkingPath;

		public void Init(Form1 form, StateInfo info, string config)
		{
			_form = form;
			// On the first visit the defaults are the recorded install and working folders, else
			// folders named after the version. On later visits the previous choice is kept.
			if (_info == null)
			{
				Environment.SpecialFolder root = InstallTypePage.Instance.AllInstall ? Environment.SpecialFolder.CommonApplicationData : Environment.SpecialFolder.Personal;
				string working = INIManager.Instance.Value("WorkingDirectory");
				info.Config = (Utility.GetCurrentSumoInstall(InstallTypePage.Instance.AllInstall) ?? Path.Combine(Environment.GetFolderPath(root), "Zenlania", "Programs", Utility.RegistryVersion))
					+ ";" + (working != "" ? working : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Zenlania", Utility.AppDataVersion));
			}
			else
			{
				info.Config = _info.Config;
			}
			_info = info;
			_info.TimedRefreshes = false;
			if (!string.IsNullOrWhiteSpace(config))
			{
				_info.Config = config;
			}
			string[] paths = _info.Config.Split(';');
			InstallPath = paths[0];
			WorkingPath = paths.Length > 1 ? paths[1] : "";
			Validate();

			if (form == null)
			{
				return;
			}
			_install = AddBox(0.3f, InstallPath);
			_working = AddBox(0.55f, WorkingPath);
		}

		TextBox AddBox(float top, string text)
		{
			TextBox box = new TextBox();
			box.Font = Utility.GetFont(_form, 3.0f);
			box.Text = text;
			box.Left = (int)(_form.ClientRectangle.Width * 0.13f);
			box.Top = (int)(_form.ClientRectangle.Height * top);
			box.Width = (int)(_form.ClientRectangle.Width * 0.74f);
			box.TextChanged += (s, e) =>
			{
				InstallPath = _install.Text;
				WorkingPath = _working.Text;
				Validate();
				_form.Refresh();
			};
			_form.Controls.Add(box);
			return box;
		}

		void Validate()
		{
			_installError = Check(InstallPath);
			_workingError = Check(WorkingPath);
			_info.Config = InstallPath + ";" + WorkingPath;
			_info.NextState = (_installError == "" && _workingError == "") ? InstallingPage.Instance : this;
		}

		/// <summary>
		/// The reason a folder is refused, or "" when it is accepted.
		/// </summary>
		static string Check(string path)
		{
			if (string.IsNullOrWhiteSpace(path))
				return Language.Entry("PATH_EMPTY");
			string bad = Utility.ContainsInvalidCharacter(path);
			if (bad != "")
				return string.Format(Language.Entry("PATH_INVALID"), bad);
			if (!Utility.IsAccessible(path))
				return Language.Entry("PATH_NOACCESS");
			return "";
		}

		public void Paint(Graphics gr, List<RegisteredButton> buttons)
		{
			using (Font titleFont = Utility.GetFont(_form, 4.0f))
			using (Font font = Utility.GetFont(_form, 3.5f))
			{
				gr.DrawString(Language.Entry("PATH_TITLE"), titleFont, Utility.TextBrush, _form.ClientRectangle.Width * 0.13f, _form.ClientRectangle.Height * 0.05f);
				DrawField(gr, font, "PATH_INSTALL", _install, _installError);
				DrawField(gr, font, "PATH_WORKING", _working, _workingError);
			}
			_form.DrawControlButtons(gr, ButtonState.Enabled, _info.NextState == InstallingPage.Instance ? ButtonState.Enabled : ButtonState.Disabled);
		}

		void DrawField(Graphics gr, Font font, string key, TextBox box, string error)
		{
			string label = Language.Entry(key);
			gr.DrawString(label, font, Utility.TextBrush, box.Left, box.Top - Utility.GetSize(_form, 3.5f, label).Height);
			if (error != "")
				gr.DrawString(error, font, Utility.ErrorBrush, box.Left, box.Bottom);
		}

		public void ButtonPress(RegisteredButton button)
		{
		}
	}
}
