/*
 * Shows one shared modal dialog through which the user supplies a license, and reports the outcome
 * through the global GSE.License object. The static Show and CheckLicense build the window once
 * through CheckInstance, then either display it or check a file silently, and both return
 * GSE.License afterwards. Every license route (picked file, demo file, network server, dongle)
 * ends in ApplyLicense, which runs the engine check, loads the license and, on success, sets
 * DialogResult to OK, which ends the modal dialog. The window grows and shrinks by showing docked
 * panels below pn and fitting the form to the bottom of the lowest visible one.
 */
using Sumo.Engine;
using Sumo.Support.Conversion;
using Sumo.Support.Logging;
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Sumo.GUI.Main
{
	internal partial class NoLicenseWindow : Form
	{
		/// <summary>
		/// Built by the first CheckInstance call and reused by every later one; nothing here sets
		/// it back to null.
		/// </summary>
		static NoLicenseWindow _instance = null;
		/// <summary>
		/// Set by each Show call; when true, the demo button only closes the dialog and keeps the
		/// current license.
		/// </summary>
		private bool _cont;

		public NoLicenseWindow()
		{
			InitializeComponent();
		}

		private void pb_Paint(object sender, PaintEventArgs e)
		{
			e.Graphics.DrawIcon(SystemIcons.Exclamation, 0, 0);
		}

		/// <summary>
		/// Translation registrations happen only once, together with construction. bt_demo is left
		/// out because its text key depends on each Show call.
		/// </summary>
		static void CheckInstance()
		{
			if (_instance == null)
			{
				_instance = new NoLicenseWindow();

				LanguageSupport lsupp = LanguageSupport.Instance();
				lsupp.AddControl(_instance.bt_apply, LanguageSupport.ControlText, "@TR_LICENSE_BUTTON_APPLY");
				lsupp.AddControl(_instance.bt_licensefile, LanguageSupport.ControlText, "@TR_LICENSE_BUTTON_FILE");
				lsupp.AddControl(_instance.bt_close, LanguageSupport.ControlText, "@TR_LICENSE_BUTTON_CLOSE");
				lsupp.AddControl(_instance.bt_obtain, LanguageSupport.ControlText, "@TR_LICENSE_BUTTON_OBTAIN");
				lsupp.AddControl(_instance.bt_copy, LanguageSupport.ControlText, "@TR_LICENSE_BUTTON_COPY");
				lsupp.AddControl(_instance.lb_copyandsend, LanguageSupport.ControlText, "@TR_LICENSE_MICTOZENLANIA");
				lsupp.AddControl(_instance.bt_network, LanguageSupport.ControlText, "@TR_LICENSE_BUTTON_NETWORK");
				lsupp.AddControl(_instance.bt_dongle, LanguageSupport.ControlText, "@TR_LICENSE_BUTTON_DONGLE");
				lsupp.AddControl(_instance.bt_updatedongle, LanguageSupport.ControlText, "@TR_LICENSE_BUTTON_UPDATEDONGLE");
				lsupp.AddControl(_instance.bt_connect, LanguageSupport.ControlText, "@TR_LICENSE_BUTTON_CONNECT");
				lsupp.AddControl(_instance.bt_showmic, LanguageSupport.ControlText, "@TR_LICENSE_BUTTON_SHOWMIC");
			}
		}
		/// <summary>
		/// Checks a file without showing the dialog: newLicense false suppresses every message box,
		/// and the license is cleared first so a failed check leaves no earlier license behind.
		/// </summary>
		public static License CheckLicense(string licensefilepath)
		{
			CheckInstance();
			GSE.License.Clear();
			_instance.ApplyLicense(licensefilepath, false);
			return GSE.License;
		}
		/// <summary>
		/// Blocks until the dialog closes. Unless cont is true the license is cleared first, so
		/// closing without applying anything returns an empty license; with cont the existing
		/// license is kept.
		/// </summary>
		public static License Show(string text, string mic, bool cont = false)
		{
			CheckInstance();
			LanguageSupport.Instance().AddControl(_instance.bt_demo, LanguageSupport.ControlText, cont ? "@TR_LICENSE_BUTTON_CONT" : "@TR_LICENSE_BUTTON_DEMO");
			_instance.Text = LanguageSupport.Instance().Translate("@TR_LICENSE_TITLE");

			_instance.lb_text.Text = LanguageSupport.Instance().Translate(text);
			_instance.tb_mic.Text = mic;
			_instance.tb_mic.Hide();
			_instance.bt_showmic.Show();
			_instance.tb_name.Text = Environment.UserName;
			if (!cont)
			{
				GSE.License.Clear();
			}
			_instance._cont = cont;
			_instance.ShowDialog();
			return GSE.License;
		}

		/// <summary>
		/// The shared instance stays usable for later calls to Show and CheckLicense: closing the
		/// modal window only hides it, and ends its ShowDialog, which gives the other windows back;
		/// any other close is turned into hiding.
		/// </summary>
		private void NoLicenseWindow_FormClosing(object sender, FormClosingEventArgs e)
		{
			this.DialogResult = DialogResult.Cancel;
			if (Modal)
				return;
			Hide();
			e.Cancel = true;
		}

		/// <summary>
		/// The license is cleared even when Show was called with cont, so the caller receives no
		/// license.
		/// </summary>
		private void bt_close_Click(object sender, EventArgs e)
		{
			GSE.License.Clear();
			DialogResult = DialogResult.Cancel;
		}

		private void bt_demo_Click(object sender, EventArgs e)
		{
			if (_cont)
			{
				DialogResult = DialogResult.Cancel;
				return;
			}
			GSE.License.Clear();
			// When the demo file loads successfully, ApplyLicense sets OK; the Cancel below then
			// ends the dialog only if the result is a demo license.
			ApplyLicense(Path.Combine(GSE.Settings.InstallPath, "demo.dynlic"), true);
			if (GSE.License.Result == LicenseTypeResult.Demo)
			{
				DialogResult = DialogResult.Cancel;
			}
		}

		private void bt_licensefile_Click(object sender, EventArgs e)
		{
			var lang = LanguageSupport.Instance();
			ofd_license.Title = lang.Translate("@TR_LICENSE_APPLYTITLE");
			if (ofd_license.ShowDialog() != DialogResult.OK)
			{
				return;
			}
			ApplyLicense(ofd_license.FileName, true);
		}

		private void bt_copy_Click(object sender, EventArgs e)
		{
			SumoGUITools.Support.ClipboardWrapper.SetText(tb_mic.Text);
		}

		private void NoLicenseWindow_Shown(object sender, EventArgs e)
		{
			pn_mic.Hide();
			pn_network.Hide();
			pn_apply.Hide();
			// Height minus the client height is the size of the border and title bar, so the
			// client area ends up exactly as tall as pn: with a 39-pixel frame and pn at 100,
			// Height becomes 139.
			Height = pn.Height + Height - ClientRectangle.Height;
		}

		private void bt_obtain_Click(object sender, EventArgs e)
		{
			pn_mic.Show();
			pn_network.Hide();
			pn_apply.Hide();
			// pn_mic docks directly under pn, so its Bottom (100 + 147 = 247) is the client height
			// needed.
			Height = pn_mic.Bottom + Height - ClientRectangle.Height;
		}

		private void bt_network_Click(object sender, EventArgs e)
		{
			pn_network.Show();
			pn_mic.Hide();
			pn_apply.Show();
			// pn_network is the lowest docked panel, so its Bottom also covers pn_apply above it;
			// with pn_mic hidden that is 100 + 90 + 99 = 289.
			Height = pn_network.Bottom + Height - ClientRectangle.Height;
		}

		private void bt_apply_Click(object sender, EventArgs e)
		{
			pn_network.Hide();
			pn_mic.Hide();
			pn_apply.Show();
			Height = pn_apply.Bottom + Height - ClientRectangle.Height;
		}

		private void bt_connect_Click(object sender, EventArgs e)
		{
			var p = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Zenlania", "Calsatia26", "networklicense.sumolic");
			var sw = new StreamWriter(p);

			sw.Write("N" + tb_network.Text.Trim() + "|" + tb_port.Text.Trim() + "|" + tb_name.Text.Trim());
			if (cb_dtt.Checked)
			{
				sw.Write("|DTT");
			}
			sw.Close();
			ApplyLicense(p);
		}

		public void ApplyLicense(string file, bool newLicense = true)
		{
			// The value comes from today's year, month and day and is passed to the engine before
			// each license load.
			var confidential = DateTime.Now.Year * 303 + DateTime.Now.Month * 1314 + DateTime.Now.Day * 53424;
			GSE.Engine.Core.CGUIValidation(confidential);
			GSE.License.ApplyLicense(file, newLicense);
			// Failures with newLicense false show nothing; the caller reads the error from
			// GSE.License.
			if (GSE.License.ErrorCode == LicenseResult.LR_Success)
			{
				if (newLicense)
				{
					SumoMessageBox.Show(LanguageSupport.Instance().Translate("@TR_LICENSE_SELECTEDVALID"), LanguageSupport.Instance().Translate("@TR_LICENSE_TITLE"), MessageBoxButtons.OK, MessageBoxIcon.Information);
				}
				DialogResult = DialogResult.OK;
			}
			else if (newLicense)
			{
				if (GSE.License.ErrorCode == LicenseResult.LR_Expired)
				{
					SumoMessageBox.Show(LanguageSupport.Instance().Translate("@TR_LICENSE_SELECTEDEXPIRED", GSE.License.Start.ToShortDateString(), GSE.License.End.ToShortDateString()), LanguageSupport.Instance().Translate("@TR_LICENSE_TITLE"), MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
				else
				{
					SumoMessageBox.Show("Error #" + GSE.License.ErrorCode + ": " + GSE.License.Details);
				}
			}
		}

		private void bt_dongle_Click(object sender, EventArgs e)
		{
			// This descriptor holds only the word "Dongle".
			var p = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Zenlania", "Calsatia26", "donglelicense.sumolic");
			var sw = new StreamWriter(p);
			sw.Write("Dongle");
			sw.Close();
			ApplyLicense(p);
		}

		private void bt_updatedongle_Click(object sender, EventArgs e)
		{
			if (ofd_dongleupdate.ShowDialog() != DialogResult.OK)
			{
				return;
			}
			int res = GSE.Engine.Core.CSumo_License_Update_Dongle(ofd_dongleupdate.FileName);
			// The result code is appended to the message key, so res 3 looks up
			// "@TR_LICENSE_DONGLEUPGRADE3"; only 0 counts as success and leads to loading the
			// dongle license.
			SumoMessageBox.Show(LanguageSupport.Instance().Translate("@TR_LICENSE_DONGLEUPGRADE" + res), LanguageSupport.Instance().Translate("@TR_LICENSE_TITLE"), MessageBoxButtons.OK, res == 0 ? MessageBoxIcon.Information : MessageBoxIcon.Error);
			if (res == 0)
			{
				var p = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Zenlania", "Calsatia26", "donglelicense.sumolic");
				var sw = new StreamWriter(p);
				sw.Write("Dongle");
				sw.Close();
				ApplyLicense(p);
			}
		}

		/// <summary>
		/// The code stays hidden until the user asks for it, and the button goes away once it is
		/// shown.
		/// </summary>
		private void bt_showmic_Click(object sender, EventArgs e)
		{
			tb_mic.Show();
			bt_showmic.Hide();
		}
	}
}
