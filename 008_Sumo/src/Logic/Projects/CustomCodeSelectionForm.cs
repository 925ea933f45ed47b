/*
 * Shows custom code files as checkable nodes in a tree and returns the ones left checked. The tree
 * is filled through AddInfoToSTV, AddSaveInfoToSTV or AddOpenInfoToSTV, and SetTitleAndText can
 * add a caption and a prompt. Each node's Tag holds the CustomCodeFileInfo that the OK handler
 * copies into SelectedCode before setting DialogResult. Clicking a check box flips only that node,
 * Clear unchecks the top-level nodes that are True, and IsEmpty reports whether any node was
 * added.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using SumoGUITools.Controls;
using Sumo.Support.DataManipulation;
using Sumo.Support.Conversion;
using AlriBex.Support;
using static SumoGUITools.Controls.SumoCheckStateExtender;

namespace Sumo.Logic.Projects
{
	class CustomCodeSelectionForm : Form
	{
		/// <summary>
		/// The tree's root children are the only nodes the handlers read or change.
		/// </summary>
		SumoTreeView stv = new SumoTreeView();

		Label label = new Label();
		/// <summary>
		/// Filled only by the OK handler, with the Tags of top-level nodes whose state is True.
		/// </summary>
		public List<CustomCodeFileInfo> SelectedCode { get; private set; } = new List<CustomCodeFileInfo>();

		public CustomCodeSelectionForm() 
		{
			InitializeComponent();
			this.Icon = ImageCache.Icon;

			// The Fill tree is added first. WinForms docks from the back of the z-order, so the
			// bottom panel and top label added later take their edges before the tree fills the
			// space that is left.
			Controls.Add(stv);
			stv.Dock = DockStyle.Fill;
			// Check clicks go to stv_CheckClicked, which flips the clicked node's state.
			stv.CheckClicked.RegisterPermanent(stv_CheckClicked);

			Panel pan = new Panel();
			Controls.Add(pan);
			pan.Dock = DockStyle.Bottom;
			pan.Padding = new Padding(10);
			pan.Height = 50;

			Button ok = new Button();
			ok.Text = LanguageSupport.Instance().Translate("@TR_GUI_GENERALBUTTON_OK");
			ok.Width = 130;
			ok.Height = 30;
			ok.Left = 10;
			pan.Controls.Add(ok);
			ok.Top = pan.Padding.Top;
			ok.Click += Bt_ok_Click;

			Button clear = new Button();
			clear.Text = LanguageSupport.Instance().Translate("@TR_GUI_GENERALBUTTON_CLEAR");
			clear.Width = 130;
			clear.Height = 30;
			pan.Controls.Add(clear);
			clear.Top = pan.Padding.Top;
			// Clear sits 10 px to the right of OK, so with both buttons 130 px wide it spans 150
			// to 280.
			clear.Left = ok.Right + 10;
			clear.Click += Bt_clear_Click;

			// The panel is resized to fit the buttons: vertical padding 10 + 10 plus the 30 px
			// button height gives 50.
			pan.Height = pan.Padding.Vertical + ok.Height;

			label.Dock = DockStyle.Top;
			// The label stays a 1 px strip until SetTitleAndText gives it text and turns on
			// AutoSize.
			label.Height = 1;
			Controls.Add(label);
		}

		private void Bt_clear_Click(object sender, EventArgs e)
		{
			foreach (SumoTreeNode stn in stv.Root.Children)
			{
				// Only True is reset, so Mixed nodes keep their state.
				if (stn.Checked == SumoCheckState.True)
					stn.Checked = SumoCheckState.False;
			}
			this.Refresh();
		}

		private void Bt_ok_Click(object sender, EventArgs e)
		{
			foreach( SumoTreeNode stn in stv.Root.Children)
			{
				// Mixed nodes are never returned.
				if ( stn.Checked == SumoCheckState.True)
				{
					// Every Add method stores a CustomCodeFileInfo in Tag, so the `as` cast finds
					// one here.
					SelectedCode.Add(stn.Tag as CustomCodeFileInfo);
				}
			}
			// Setting DialogResult closes the form when it is shown modally.
			DialogResult = DialogResult.OK;
		}

		private void stv_CheckClicked(object sender, SumoTreeNode e)
		{
			e.Checked = e.Checked.Negate();
			stv.Refresh();
		}

		public void SetTitleAndText( string title, string text)
		{
			Text = title;
			label.Text = text;
			// Limiting the width to the client area makes the auto-sized label wrap onto several
			// lines, and the large height bound lets it grow as tall as the text needs.
			label.MaximumSize = new System.Drawing.Size(ClientRectangle.Width, 999999);
			label.AutoSize = true;
			label.Padding = new System.Windows.Forms.Padding(10);
		}

		public void AddInfoToSTV( List<(string,bool)> lst)
		{
			foreach( var item in lst)
			{
				SumoTreeNode stn = new SumoTreeNode();
				stn.Text = item.Item1;
				// The Tag below carries the same flag, so the node's initial state and the info's
				// Selected value agree.
				stn.Checked = item.Item2 ? SumoCheckState.True : SumoCheckState.False;
				// The Tag is a file info named by the text, so OK returns it as it does the others.
				stn.Tag = new CustomCodeFileInfo(item.Item1, null, null, null, item.Item2);
				stv.Root.AddChildren(stn);
			}
		}

		public void AddSaveInfoToSTV( List<CustomCodeFileInfo> lst)
		{
			foreach( var item in lst)
			{
				SumoTreeNode stn = new SumoTreeNode();
				stn.Tag = item;
				// With a process code the text is prefixed by that file's name; for example Path
				// "dir/plant.xlsx" and File "x.cs" give "plant.xlsx" joined with "x.cs".
				stn.Text = item.ProcessCodeInfo == null ? item.File :System.IO.Path.Combine( System.IO.Path.GetFileName(item.ProcessCodeInfo.Path), item.File);
				stn.Checked = item.Selected ? SumoCheckState.True : SumoCheckState.False;
				stv.Root.AddChildren(stn);
			}
		}

		public void AddOpenInfoToSTV( List<CustomCodeFileInfo> lst, ProcessCodeInfo target_pci)
		{
			foreach ( var item in lst)
			{
				// A file whose attached copy has the same MD5 as its original is unchanged and
				// gets no node. Without an Original, an empty string is compared instead.
				string cur_md5 = item.Attached.FullName.MD5ofFile();
				string org_md5 = item.Original == null ? "" : item.Original.FullName.MD5ofFile();
				if ( org_md5 == cur_md5)
					continue;

				SumoTreeNode stn = new SumoTreeNode();
				stn.Tag = item;
				if ( item.ProcessCodeInfo == null)
				{
					stn.Text = item.File;
					stn.Checked = item.Selected ? SumoCheckState.True : SumoCheckState.False;
				}
				else if ( item.ProcessCodeInfo == target_pci)
				{
					// Both UTC write times appear in the text so the user can see which copy is
					// newer before choosing. The node starts unchecked.
					string info = item.Attached.LastWriteTimeUtc > item.Original.LastWriteTimeUtc ? "newer" : "older";
					stn.Text = string.Format( "{0} ({1}: {2} vs {3})", item.File, info, item.Attached.LastWriteTimeUtc, item.Original.LastWriteTimeUtc);
					stn.Checked = SumoCheckState.False;
				}
				else
				{
					// Files belonging to another process code are shown in the error color and set
					// to Mixed, so OK never returns them.
					stn.Text = item.File + " (" + System.IO.Path.GetFileName(item.ProcessCodeInfo.Path) + ")";
					stn.Color = SumoGUITools.ColorTheme.ErrorBrush.Color;
					stn.Checked = SumoCheckState.Mixed;
				}
				stv.Root.AddChildren(stn);
			}
		}

		public bool IsEmpty()
		{
			// Counts only root children.
			return stv.Root.Children.Count == 0;
		}

		#region Designer
		private IContainer components;

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			components = new Container();
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(800, 450);
			this.Text = "CustomCodeSelection";
		}
		#endregion
	}
}
