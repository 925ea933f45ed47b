/*
 * Runs the installer wizard as one form that paints each page itself and does not use child
 * controls. A StateInfo holds the current page. StateMachine records it in the _states history and
 * hands it to the page's Init; Next builds a new StateInfo from the page's NextState, and Previous
 * pops the history. While painting, the page registers clickable rectangles into _regbuttons.
 * Mouse clicks hit-test those rectangles and route to Next, Previous, Cancel or the page's own
 * ButtonPress. A "|" separated config replays page choices without showing them, and elevation
 * restarts the process carrying that config.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Install.Pages;
using SumoSettings;

namespace Install
{
	internal partial class Form1 : Form
	{
		private StateInfo           _state  = new StateInfo(null);
		/// <summary>
		/// Pages visited, in order, including the current one; Previous and RestartAsAdmin depend
		/// on this history.
		/// </summary>
		private List<StateInfo>     _states = new List<StateInfo>();
		private List<RegisteredButton> _regbuttons = new List<RegisteredButton>();

		public volatile bool Exiting = false;

		public Form1()
		{
			DoubleBuffered = true;

			InitializeComponent();
			Icon = Utility.Icon;
		}

		public void LoadConfig(string config)
		{
			string[] cmds = config.Split("|".ToCharArray());

			foreach (string cmd in cmds)
			{
				// Replay stops in front of the install or uninstall page, so that page is only
				// started by the interactive StateMachine call in Form1_Load.
				if (_state.State == InstallingPage.Instance || _state.State == UninstallingPage.Instance)
					return; //No backtracking to reinstall

				// Passing refresh false makes Init receive null instead of the form, so the
				// segment is applied without drawing the page.
				StateMachine(cmd, false);
				_state = new StateInfo(_state.NextState);
				
			}
		}
		
		private void Form1_Load(object sender, EventArgs e)
		{
			Text = $"{(Utility.IsUninstaller() ? Language.Entry("TITLE_UN") : Language.Entry("TITLE"))} {Utility.VersionNumber}";

			Rectangle screen = Screen.PrimaryScreen.WorkingArea;

			// The client area is half the working-area width and two thirds of that high, e.g.
			// 1920 wide gives 960x640; the border sizes are added back so the client area, not the
			// window, gets those sizes.
			int clientWidth = screen.Width / 2;
			Left = screen.Left + (screen.Width - clientWidth) / 2;
			Top = screen.Top + (screen.Height - clientWidth) / 2;

			int deltaw = Width  - ClientRectangle.Width;
			int deltah = Height - ClientRectangle.Height;
			Width  = clientWidth   + deltaw;
			Height = clientWidth*2/3 + deltah;

			BackColor = CommonColors.Col_Back;

			_state.State = LanguagePage.Instance;

			// With at most one language column (column 0 is not a language), the language page is
			// replayed with "1" and not shown.
			if (Utility.CommandConfig == null && Language.Langs.Length <= 2)
				Utility.CommandConfig = "1";
			if (Utility.CommandConfig != null)
			{
				LoadConfig(Utility.CommandConfig);
				// The title is rebuilt so it reflects any language chosen during replay.
				Text = $"{(Utility.IsUninstaller() ? Language.Entry("TITLE_UN") : Language.Entry("TITLE"))} {Utility.VersionNumber}";
			}

			tm.Start();
			
			Thread cap = new Thread(Utility.IsAnyOfOurProcessesOpen);
			cap.Start();
			
			StateMachine();
		}

		public void RestartAsAdmin()
		{
			tm.Stop();
			// A null state makes Paint, MouseClick and StateMachine stop acting while this process
			// shuts down.
			_state = null;
			
			ProcessStartInfo psiAdmin = new ProcessStartInfo();
			psiAdmin.FileName = Application.ExecutablePath;
			// With exitonfinish the original command config is passed on; otherwise the visited
			// pages are joined with "|" using each entry's string form.
			if (Utility.CommandExitOnFinish)
				psiAdmin.Arguments = $" config \"{Utility.CommandConfig}\" exitonfinish";
			else
				psiAdmin.Arguments = $" config \"{String.Join("|", _states)}\"";
			psiAdmin.Verb = "runas";
			Process.Start(psiAdmin);

			Close();
		}


		public void StateMachine(string conf=null, bool refresh=true)
		{
			// A null state or null page ends the wizard by closing the form.
			if (_state == null || _state.State == null)
			{
				Close();
				return;
			}

			// The check runs only on entering the install or uninstall page, so any elevation
			// restart happens before work begins.
			if (_state.State == InstallingPage.Instance || _state.State == UninstallingPage.Instance)
                if (InstallTypePage.Instance.AllInstall || Utility.IsUserInAdminGroup())
                {
                    //Elevate if we intend to install to program files, or are already in an admin group.
                    if (!Utility.IsAdministrator())
                    {
                        RestartAsAdmin();
                        return;
                    }
                }

			// Controls added by the previous page are removed before the next page's Init.
			Controls.Clear();
			_states.Add(_state);
			_state.State.Init(refresh ? this : null, _state, conf);
		}

		private void Form1_Paint(object sender, PaintEventArgs e)
		{
			e.Graphics.DrawImage(Utility.GetBitmap("background", Utility.Background, ClientRectangle.Width, ClientRectangle.Height), 0, 0);
			e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
			// Buttons are rebuilt on every paint, so only what the current page draws is
			// clickable.
			_regbuttons.Clear();

			if (_state == null || _state.State == null)
				return;
			
			_state.State.Paint(e.Graphics, _regbuttons);
			foreach (RegisteredButton rb in _regbuttons)
			{
				if (rb.Selected)
					e.Graphics.DrawRectangle(Utility.Selected, rb.Rectangle.Left, rb.Rectangle.Top, rb.Rectangle.Width, rb.Rectangle.Height);
				// Hover is decided from the last mouse position. MouseLeave moves it to -999,-999
				// so that nothing matches.
				if (rb.Rectangle.Contains(_mpos))
				{
					rb.Hovered = true;
					e.Graphics.DrawRectangle(Utility.Hovered, rb.Rectangle.Left, rb.Rectangle.Top, rb.Rectangle.Width, rb.Rectangle.Height);
				}
				else
					rb.Hovered = false;
			}
		}

		/** Draws the "Cancel","Previous" and "Next" buttons. */
		public void DrawControlButtons(Graphics gr, ButtonState prev, ButtonState next)
		{
			using (Font font = Utility.GetFont(this, 3.5f))
			{

				//Cancel button is always enabled.
				float  height1 = ClientRectangle.Height * 0.9f;
				string entry1  = Language.Entry("CANCEL");
				SizeF  size1   = gr.MeasureString(entry1, font);
                
				// Buttons are laid out right to left, starting from 95% of the width at 90% of the
				// height. Each gap is three text heights, and each hit rectangle is padded by a
				// tenth of the text height.
				float  startX  = ClientRectangle.Width * (19.0f/20.0f) - size1.Width;
				float  deltaX  = size1.Height * 0.1f;

                gr.DrawString(entry1, font, Utility.TextBrush, startX, height1);
                
                _regbuttons.Add(new RegisteredButton("CANCEL", startX-deltaX, height1-deltaX, size1.Width+2.0f*deltaX, size1.Height+2.0f*deltaX));

				if (next != ButtonState.NotPresent || prev != ButtonState.NotPresent)
				{
					using (SolidBrush brush = new SolidBrush(Utility.TextColor))
					{
                        if (next == ButtonState.Disabled)
							brush.Color = CommonColors.Col_GrayTextbox;
						else
							brush.Color = Utility.TextColor;
						
						
                        
                        startX -= 3.0f * size1.Height;
                        
						entry1 =  Language.Entry("NEXT");
						size1  =  gr.MeasureString(entry1, font);
                        startX -= size1.Width;

                        gr.DrawString(entry1, font, brush, startX, height1);
                
                        // A disabled button is drawn gray but not registered, so clicks on it do
                        // nothing.
                        if (next == ButtonState.Enabled)
                            _regbuttons.Add(new RegisteredButton("NEXT", startX-deltaX, height1-deltaX, size1.Width+2.0f*deltaX, size1.Height+2.0f*deltaX));
                        


                        // With only the current page in history, no Previous is drawn, which keeps
                        // Previous from running with fewer than two entries.
                        if (_states.Count <= 1)
                            return; //No previous screens
                        
						if (prev == ButtonState.Disabled)
							brush.Color = CommonColors.Col_GrayTextbox;
						else
							brush.Color = Utility.TextColor;
						
						
                        startX -= 3.0f * size1.Height;
                        if (prev != ButtonState.NotPresent)
						{
                            entry1 =  Language.Entry("PREV");
                            size1  =  gr.MeasureString(entry1, font);
                            startX -= size1.Width;

                            gr.DrawString(entry1, font, brush, startX, height1);

						}
						
                        if (prev == ButtonState.Enabled)
                            _regbuttons.Add(new RegisteredButton("PREV", startX-deltaX, height1-deltaX, size1.Width+2.0f*deltaX, size1.Height+2.0f*deltaX));

					}
				}
			}
		}

		public void Next()
		{
			_state = new StateInfo(_state.NextState);
			StateMachine();
		}

		public void Previous()
		{
			// With history [A,B,C], conf becomes B.Config and both C and B are removed.
			// StateMachine re-adds B, leaving [A,B], and replays B's earlier choice.
			string conf = _states[_states.Count - 2].Config;
			_states.RemoveAt(_states.Count-1);
			_state = _states[_states.Count-1];
			_states.RemoveAt(_states.Count-1);
			StateMachine(conf);
		}

		public void Cancel()
		{
			Close();
		}

		private Point _mpos;
		
		private void Form1_MouseMove(object sender, MouseEventArgs e)
		{
			_mpos = e.Location;
			Refresh();
		}

		private void Form1_MouseLeave(object sender, EventArgs e)
		{
			_mpos = new Point(-999, -999);
		}

		private void Form1_MouseClick(object sender, MouseEventArgs e)
		{
			if (_state == null)
				return;

			_mpos = e.Location;
			// Iterating a copy keeps the loop unaffected if a handler causes a repaint that
			// rebuilds the list.
			foreach (RegisteredButton rb in _regbuttons.ToList())
				if (rb.Rectangle.Contains(_mpos))
				{
					if      (rb.Code == "NEXT")
						Next();
					else if (rb.Code == "PREV")
						Previous();
					else if (rb.Code == "CANCEL")
						Cancel();
                    else
					    _state.State.ButtonPress(rb);
					// Only the first matching rectangle acts on a click.
					return;
				}
		}

		private void tm_Tick(object sender, EventArgs e)
		{
			// Periodic repaints happen only for pages whose StateInfo asks for them.
			if (Visible && _state.TimedRefreshes)
				Refresh();
		}

		private void Form1_FormClosing(object sender, FormClosingEventArgs e)
		{
			Utility.StopAppCheck();
			// Exiting is volatile so other threads can see the shutdown.
			Exiting = true;
			// Self-deletion only runs for the interactive uninstaller after it finished; cmd waits
			// about a second so this process can exit before its exe, its config, Ionic.Zip.dll and
			// folder are removed.
			if (Utility.IsUninstaller() && !Utility.CommandUninstall)
			{
				// Progress must have reached 100, so a cancelled uninstall leaves its files in
				// place.
				if (UninstallingPage.Instance.Progress >= 100f)
				{
					string exedir = Path.GetDirectoryName(Application.ExecutablePath);
					ProcessStartInfo startInfo = new ProcessStartInfo();
					startInfo.Arguments = $"/C choice /C Y /N /D Y /T 1 & Del {Utility.GetShortName(Application.ExecutablePath)} & Del {Path.Combine(Utility.GetShortName(exedir), "Ionic.Zip.dll")} & Del {Utility.GetShortName(Application.ExecutablePath + ".config")} & RmDir {Utility.GetShortName(exedir)}";
					startInfo.WindowStyle = ProcessWindowStyle.Hidden;
					startInfo.CreateNoWindow = true;
					startInfo.FileName = "cmd.exe";
					Process.Start(startInfo);
				}
			}
		}
	}
}
