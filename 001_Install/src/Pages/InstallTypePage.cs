/*
 * Shows the install-scope choice as two rows, each with an icon, a localized label and a
 * selectable button, and records the pick in the shared StateInfo. Init sets a default or carries
 * over the earlier choice. Paint draws and registers the buttons from the current Config.
 * ButtonPress updates Config and the static AllInstall flag, which the installing step reads to
 * choose between all-users and current-user locations.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Install.Pages
{
	class InstallTypePage : IPage
	{
		public static InstallTypePage Instance = new InstallTypePage();
		StateInfo _info;
		Form1 _form;
		public bool AllInstall;
		 
		public void Init(Form1 form, StateInfo info, string config)
		{
			_form = form;
			// On the first visit _info is still null, so Config defaults to "tome". On later
			// visits the previous StateInfo's Config is copied into the new one, so the earlier
			// pick survives going back.
			if (_info == null)
			{
				info.Config = "tome";
			}
			else
			{
				info.Config = _info.Config;
			}
			_info = info;
			_info.TimedRefreshes = false;
			_info.NextState = PathPage.Instance;
			// A non-blank config argument overrides both, and AllInstall is true only for exactly
			// "all".
			if (!string.IsNullOrWhiteSpace(config))
			{
				AllInstall = config == "all";
				_info.Config = config;
			}
		}

		public void Paint(Graphics gr, List<RegisteredButton> buttons)
		{
			// Example: if the usable client height is 350 pixels, buttonHeight is 100 and
			// buttonInset 10. Button rows then start at y 110 and 210, and the icons and labels
			// start at 120 and 220, each 60 pixels tall.
			float buttonHeight = _form.ClientRectangle.Height * Utility.UsableHeight / 3.5f;
			float buttonInset = buttonHeight * 0.1f;
			float inset = _form.ClientRectangle.Width * 0.4f;

			Bitmap flag = Utility.GetBitmapWithHeight("user", Utility.User, (int)(buttonHeight - 4 * buttonInset));

			// Icons are right-aligned just left of the point 40% across the width, and labels
			// start at that point.
			gr.DrawImage(flag, inset - flag.Width - buttonInset, buttonHeight + 2 * buttonInset);

			flag = Utility.GetBitmapWithHeight("userall", Utility.UserAll, (int)(buttonHeight - 4 * buttonInset));
			gr.DrawImage(flag, inset - flag.Width - buttonInset, 2 * buttonHeight + 2 * buttonInset);

			Font drawFont;

			using (drawFont = Utility.GetFont(_form, 3.5f))
			{
				using (StringFormat stringFormat = new StringFormat())
				{
					stringFormat.Alignment = StringAlignment.Near;
					stringFormat.LineAlignment = StringAlignment.Center;
					RectangleF area = new RectangleF(inset, buttonHeight + 2 * buttonInset, _form.ClientRectangle.Width * 0.4f, buttonHeight - 4 * buttonInset);

					gr.DrawString(Language.Entry("INSTALLTYPE_TOME"), drawFont, Utility.TextBrush, area, stringFormat);
					area = new RectangleF(inset, 2 * buttonHeight + 2 * buttonInset, _form.ClientRectangle.Width * 0.4f, buttonHeight - 4 * buttonInset);
					gr.DrawString(Language.Entry("INSTALLTYPE_ALL"), drawFont, Utility.TextBrush, area, stringFormat);
				}

				// Buttons span 20% to 80% of the width and are drawn selected when their code
				// matches Config.
				buttons.Add(new RegisteredButton("tome", _form.ClientRectangle.Width * 0.2f, buttonHeight + buttonInset, _form.ClientRectangle.Width * 0.6f, buttonHeight - 2 * buttonInset, _info.Config == "tome"));
				buttons.Add(new RegisteredButton("all", _form.ClientRectangle.Width * 0.2f, 2 * buttonHeight + buttonInset, _form.ClientRectangle.Width * 0.6f, buttonHeight - 2 * buttonInset, _info.Config == "all"));
				_form.DrawControlButtons(gr, ButtonState.Enabled, ButtonState.Enabled);
			}
		}
		public void ButtonPress(RegisteredButton button)
		{
			_info.Config = button.Code;
			AllInstall = _info.Config == "all";
		}

	}
}
