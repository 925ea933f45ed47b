using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace Install.Pages
{
	/// <summary>
	/// Greets the user, names the version already installed and warns while our programs run. It
	/// loads the user's sumo.ini, which the install thread saves back, and leads to the EULA, or to
	/// the uninstall for the uninstaller.
	/// </summary>
	class WelcomePage : IPage
	{
		public static IPage Instance = new WelcomePage();
		StateInfo _info;
		Form1 _form;
		string _installed;

		public void Init(Form1 form, StateInfo info, string config)
		{
			_form = form;
			_info = info;
			// Timed refreshes let the running-programs warning follow the process check thread.
			_info.TimedRefreshes = true;
			_info.Config = string.IsNullOrWhiteSpace(config) ? "ok" : config;
			_info.NextState = Utility.IsUninstaller() ? UninstallingPage.Instance : EULAPage.Instance;

			INIManager.Instance.LoadINI(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
				"Zenlania", Utility.AppDataVersion, "sumo.ini"));
			_installed = Utility.DetectCurrentSumoVersion();
		}

		public void Paint(Graphics gr, List<RegisteredButton> buttons)
		{
			bool running = Utility.IsSumoOpen || Utility.IsEQPSOpen || Utility.IsExcelOpen;

			using (Font titleFont = Utility.GetFont(_form, 8))
			using (Font font = Utility.GetFont(_form, 3.5f))
			using (StringFormat stringFormat = new StringFormat())
			{
				stringFormat.Alignment = StringAlignment.Center;
				RectangleF area = new RectangleF(0, _form.ClientRectangle.Height * 0.05f, _form.ClientRectangle.Width, _form.ClientRectangle.Height);
				gr.DrawString(Language.Entry(Utility.IsUninstaller() ? "TITLE_UN" : "TITLE"), titleFont, Utility.TextBrush, area, stringFormat);

				stringFormat.Alignment = StringAlignment.Near;
				area = new RectangleF(_form.ClientRectangle.Width * 0.13f, _form.ClientRectangle.Height * 0.25f, _form.ClientRectangle.Width * 0.74f, _form.ClientRectangle.Height * 0.6f);
				string text = Language.Entry(Utility.IsUninstaller() ? "WELCOME_CONTENT_UN" : "WELCOME_CONTENT");
				if (_installed != "")
					text += "\n\n" + string.Format(Language.Entry("WELCOME_INSTALLED"), _installed);
				gr.DrawString(text, font, Utility.TextBrush, area, stringFormat);

				// Files of a running program can't be replaced, so Next waits until they are closed.
				if (running)
				{
					area.Y = _form.ClientRectangle.Height * 0.7f;
					gr.DrawString(Language.Entry("WELCOME_RUNNING"), font, Utility.ErrorBrush, area, stringFormat);
				}
			}
			_form.DrawControlButtons(gr, ButtonState.Enabled, running ? ButtonState.Disabled : ButtonState.Enabled);
		}

		public void ButtonPress(RegisteredButton button)
		{
		}
	}
}
