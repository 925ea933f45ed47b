/*
 * Shows a grid of flag buttons for choosing the installer language. The choice is applied at once
 * to Language.CurrentIndex and the window title, and stored in StateInfo.Config as the language
 * index in text. Init keeps an earlier choice or "auto", and the next page is WelcomePage.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Install.Pages
{
	class LanguagePage : IPage
	{
		public static IPage Instance = new LanguagePage();
		StateInfo _info;
		Form1 _form;

		public void ButtonPress(RegisteredButton button)
		{
			// Button codes are language indices in text, so they parse back to the index.
			Language.CurrentIndex = Convert.ToInt32(button.Code);
			_form.Text = string.Format("{0} {1}", Utility.IsUninstaller() ? Language.Entry("TITLE_UN") : Language.Entry("TITLE"), Utility.VersionNumber);
			_info.Config = button.Code;
		}

		public void Init(Form1 form, StateInfo info, string config)
		{
			_form = form;
			if (_info == null)
			{
				info.Config = "auto";
			}
			else
			{
				info.Config = _info.Config;
			}
			_info = info;
			_info.TimedRefreshes = false;
			_info.NextState = WelcomePage.Instance;
			// Any value other than blank or "auto" must be an integer string, or Convert.ToInt32
			// throws. form may be null, in which case only the language index is set.
			if (!string.IsNullOrWhiteSpace(config) && config != "auto")
			{
				_info.Config = config;
				Language.CurrentIndex = Convert.ToInt32(config);
				if (form != null)
				{
					form.Text = string.Format("{0} {1}", Utility.IsUninstaller() ? Language.Entry("TITLE_UN") : Language.Entry("TITLE"), Utility.VersionNumber);
				}
			}
		}

		public void Paint(Graphics gr, List<RegisteredButton> buttons)
		{
			// The grid has three columns when there are more than three languages, otherwise two;
			// for example, 5 languages give 3 per row and 2 rows. Cells are square and at most
			// half the usable height tall, and the grid is centred both ways.
			int PER_ROW = (Language.TotalLanguages > 3) ? 3 : 2;
			int x = 0, y = 0;
			int rows = (Language.TotalLanguages + PER_ROW - 1) / PER_ROW;
			float height = _form.ClientRectangle.Height * Utility.UsableHeight;
			float buttonSize = height / Math.Max(2, rows);
			float buttonInset = buttonSize / 8;
			float topInset = (_form.ClientRectangle.Width - buttonSize * PER_ROW) * 0.5f;
			int flagSize = (int)(buttonSize - buttonInset * 2);
			float topHeightInset = (height - rows * buttonSize) / 2;

			using (Font drawFont = Utility.GetFont(_form, 5))
			{
				using (StringFormat stringFormat = new StringFormat())
				{
					stringFormat.Alignment = StringAlignment.Center;
					stringFormat.LineAlignment = StringAlignment.Far;
					// Index 0 is skipped and languages without a flag get no cell. x and y advance
					// only for drawn cells, so the grid stays packed.
					for (int i = 1; i < Language.Langs.Length; i++)
					{
						if (Language.Flags[i] != null)
						{
							RegisteredButton rb = new RegisteredButton(i.ToString(), x * buttonSize + buttonInset + topInset, 
								y * buttonSize + buttonInset + topHeightInset, 
								flagSize, flagSize, false);
							buttons.Add(rb);

							// The flag is drawn at three quarters by one half of the cell's inner
							// size, offset by an eighth, with the language name aligned to the
							// bottom of the cell.
							gr.DrawImage(Utility.GetBitmap(Language.Langs[i], Language.Flags[i], flagSize * 3 / 4, flagSize * 2 / 4),
								x * buttonSize + buttonInset + topInset + flagSize * 0.125f, 
								y * buttonSize + buttonInset + topHeightInset + flagSize * 0.125f);
							gr.DrawString(Language.Langs[i], drawFont, Utility.TextBrush, new RectangleF(x * buttonSize + topInset, 
								y * buttonSize + topHeightInset + flagSize * 0.2f, 
								buttonSize, flagSize), stringFormat);
							if (Language.Langs[i] == Language.CurrentLanguage)
							{
								rb.Selected = true;
							}
							x++;
							if (x >= PER_ROW)
							{
								x = 0;
								y++;
							}
						}
					}
				}
			}
			_form.DrawControlButtons(gr, ButtonState.Enabled, ButtonState.Enabled);
		}
	}
}
