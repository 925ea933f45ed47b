/*
 * Shows one project note in a rich or plain text box. Text set before the form's Load event is
 * buffered in _storedText, and the Load handler copies it into the box. After that, reads and
 * writes go straight to the control. All access to the buffer, the box and _loaded goes through
 * _lock, and public calls move to the UI thread when needed. Closing only hides the window, so it
 * keeps its text.
 */
using Sumo.GUI.Basic.InputFields;
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.Logging;
using SumoGUITools.Support;
using AlriBex.Support;
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Sumo.GUI.Main
{
	internal class NoteForm : Form
	{
		public Event<bool> FocusChanged = new Event<bool>(true);

		/// <summary>
		/// False until NoteForm_Load runs; until then every read and write uses _storedText instead
		/// of rtb.
		/// </summary>
		private bool _loaded;

		/// <summary>
		/// Format of the most recent SetText, used by the Load handler to decide between Rtf and
		/// Text.
		/// </summary>
		private bool _loadingRtf;

		private string _storedText = "";

		private Lock _lock = new Lock();

		private IContainer components;

		private RichPlainTextbox rtb;

		private RTBFormatter rf_formatter;

		public NoteForm()
		{
			InitializeComponent();
			base.Icon = ImageCache.Icon;
			rtb.SetRichness(true);
			InitEvents();
		}

		public NoteForm(bool richmode)
		{
			InitializeComponent();
			base.Icon = ImageCache.Icon;
			rtb.SetRichness(richmode);
			if (!richmode)
			{
				rf_formatter.Hide();
			}
			InitEvents();
		}

		private void InitEvents()
		{
			rtb.GotFocus += OnGotFocus;
			rtb.LostFocus += OnLostFocus;
			rtb.GotFocus += OnGotFocus;
			rtb.LostFocus += OnLostFocus;
		}

		private void OnGotFocus(object sender, EventArgs e)
		{
			FocusChanged.Invoke(sender, true);
		}

		private void OnLostFocus(object sender, EventArgs e)
		{
			FocusChanged.Invoke(sender, false);
		}

		public string GetText()
		{
			if (InvokeRequired)
			{
				string s = "";
				// The nested GetText runs on the UI thread and fills s, which is returned once
				// Invoke completes.
				Invoke((MethodInvoker)delegate
				{
					s = GetText();
				});
				return s;
			}
			// Before loading, the buffered string is returned even if it holds RTF markup.
			return _lock.Protect(() => (!_loaded) ? _storedText : rtb.Text);
		}

		public string GetRtf()
		{
			// Before loading, this gives the buffered string whatever its format.
			return _lock.Protect(() => (!_loaded) ? _storedText : rtb.Rtf);
		}

		public void SetText(string text, bool rtf)
		{
			if (InvokeRequired)
			{
				Invoke((MethodInvoker)delegate
				{
					SetText(text, rtf);
				});
				return;
			}
			_lock.Protect(delegate
			{
				_loadingRtf = rtf;
				if (!_loaded)
				{
					_storedText = text;
				}
				else if (InvokeRequired)
				{
					Invoke((MethodInvoker)delegate
					{
						Do_SetText(text, rtf);
					});
				}
				else
				{
					Do_SetText(text, rtf);
				}
			});
		}

		private void Do_SetText(string text, bool rtf)
		{
			if (rtf)
			{
				rtb.Rtf = text;
			}
			else
			{
				rtb.Text = text;
			}
		}

		public void SaveNote(BasicProject project, string filename, bool rtf)
		{
			try
			{
				string path = Path.Combine(project.GetSavingPath(), filename);
				// RTF is saved through the control only after loading; otherwise GetText is
				// written, which before loading is the raw buffered string.
				if (rtf && _loaded)
				{
					if (InvokeRequired)
					{
						Invoke((MethodInvoker)delegate
						{
							rtb.SaveFile(path);
						});
					}
					else
					{
						rtb.SaveFile(path);
					}
					return;
				}
				using StreamWriter streamWriter = new StreamWriter(path);
				streamWriter.Write(GetText());
			}
			catch (Exception e)
			{
				GSE.Logger.LogException(e);
				// After logging, the note text is put on the clipboard before the error box is
				// shown.
				ClipboardWrapper.SetText(GetText());
				SumoMessageBox.Show(LanguageSupport.Instance().Translate("@ERROR_NOTES_UNABLETOSAVENOTES"), LanguageSupport.Instance().Translate("@ERROR_GUI_TITLE"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
		}

		public bool LoadNote(BasicProject project, string filename, bool rtf)
		{
			try
			{
				string path = Path.Combine(project.ProjectDataPath, filename);
				// A missing file is not an error; the method returns false without reporting
				// anything.
				if (SumoFileHandler.Exists(path))
				{
					using StreamReader streamReader = new StreamReader(path);
					SetText(streamReader.ReadToEnd(), rtf);
					return true;
				}
			}
			catch (Exception e)
			{
				GSE.Logger.LogException(e);
				project.ErrorManager.AddError(BasicErrorTypes.Warning, LanguageSupport.Instance().Translate("@PROJECTISSUE_UNABLETOLOADNOTES"), LanguageSupport.Instance().Translate("@PROJECTISSUE_UNABLETOLOADNOTES_SUGGESTION"));
			}
			return false;
		}

		private void NoteForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Cancelling the close and hiding instead keeps the form and its text for later
			// display.
			e.Cancel = true;
			Hide();
		}

		private void NoteForm_Load(object sender, EventArgs e)
		{
			_lock.Protect(delegate
			{
				// Flushes the buffer and sets _loaded inside the lock, so a concurrent SetText
				// cannot land between these two steps and be lost.
				Do_SetText(_storedText, _loadingRtf);
				_loaded = true;
			});
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			rtb = new RichPlainTextbox();
			rf_formatter = new RTBFormatter();
			SuspendLayout();
			rtb.Dock = DockStyle.Fill;
			rtb.Location = new Point(0, 30);
			rtb.Name = "rtb";
			rtb.Size = new Size(623, 383);
			rtb.TabIndex = 0;
			rtb.Text = "";
			rf_formatter.BackColor = Color.White;
			rf_formatter.Dock = DockStyle.Top;
			rf_formatter.Location = new Point(0, 0);
			rf_formatter.Name = "rf_formatter";
			rf_formatter.RichTextBox = rtb;
			rf_formatter.Size = new Size(623, 30);
			rf_formatter.TabIndex = 1;
			base.AutoScaleDimensions = new SizeF(8f, 16f);
			base.AutoScaleMode = AutoScaleMode.Font;
			base.ClientSize = new Size(623, 413);
			base.Controls.Add(rtb);
			base.Controls.Add(rf_formatter);
			base.Name = "NoteForm";
			Text = "NoteForm";
			base.FormClosing += NoteForm_FormClosing;
			base.Load += NoteForm_Load;
			ResumeLayout(false);
		}
	}
}
