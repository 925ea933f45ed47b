namespace Sumo.GUI.Main
{
	partial class NoLicenseWindow
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.pb = new System.Windows.Forms.PictureBox();
			this.bt_obtain = new System.Windows.Forms.Button();
			this.bt_demo = new System.Windows.Forms.Button();
			this.bt_licensefile = new System.Windows.Forms.Button();
			this.bt_close = new System.Windows.Forms.Button();
			this.lb_text = new System.Windows.Forms.Label();
			this.ofd_license = new System.Windows.Forms.OpenFileDialog();
			this.lb_copyandsend = new System.Windows.Forms.Label();
			this.tb_mic = new System.Windows.Forms.TextBox();
			this.bt_copy = new System.Windows.Forms.Button();
			this.pn = new System.Windows.Forms.Panel();
			this.bt_apply = new System.Windows.Forms.Button();
			this.bt_network = new System.Windows.Forms.Button();
			this.pn_mic = new System.Windows.Forms.Panel();
			this.bt_showmic = new System.Windows.Forms.Button();
			this.pn_network = new System.Windows.Forms.Panel();
			this.cb_json = new System.Windows.Forms.CheckBox();
			this.cb_dtt = new System.Windows.Forms.CheckBox();
			this.bt_connect = new System.Windows.Forms.Button();
			this.tb_name = new System.Windows.Forms.TextBox();
			this.tb_port = new System.Windows.Forms.TextBox();
			this.tb_network = new System.Windows.Forms.TextBox();
			this.lb_username = new System.Windows.Forms.Label();
			this.lb_serverip = new System.Windows.Forms.Label();
			this.pn_apply = new System.Windows.Forms.Panel();
			this.bt_updatedongle = new System.Windows.Forms.Button();
			this.bt_dongle = new System.Windows.Forms.Button();
			this.ofd_dongleupdate = new System.Windows.Forms.OpenFileDialog();
			((System.ComponentModel.ISupportInitialize)(this.pb)).BeginInit();
			this.pn.SuspendLayout();
			this.pn_mic.SuspendLayout();
			this.pn_network.SuspendLayout();
			this.pn_apply.SuspendLayout();
			this.SuspendLayout();
			// 
			// pb
			// 
			this.pb.Location = new System.Drawing.Point(12, 12);
			this.pb.Name = "pb";
			this.pb.Size = new System.Drawing.Size(32, 32);
			this.pb.TabIndex = 0;
			this.pb.TabStop = false;
			this.pb.Paint += new System.Windows.Forms.PaintEventHandler(this.pb_Paint);
			// 
			// bt_obtain
			// 
			this.bt_obtain.Location = new System.Drawing.Point(52, 46);
			this.bt_obtain.Name = "bt_obtain";
			this.bt_obtain.Size = new System.Drawing.Size(90, 43);
			this.bt_obtain.TabIndex = 2;
			this.bt_obtain.Text = "obtain license";
			this.bt_obtain.UseVisualStyleBackColor = true;
			this.bt_obtain.Click += new System.EventHandler(this.bt_obtain_Click);
			// 
			// bt_demo
			// 
			this.bt_demo.Location = new System.Drawing.Point(244, 46);
			this.bt_demo.Name = "bt_demo";
			this.bt_demo.Size = new System.Drawing.Size(90, 43);
			this.bt_demo.TabIndex = 0;
			this.bt_demo.Text = "run demo";
			this.bt_demo.UseVisualStyleBackColor = true;
			this.bt_demo.Click += new System.EventHandler(this.bt_demo_Click);
			// 
			// bt_licensefile
			// 
			this.bt_licensefile.Location = new System.Drawing.Point(52, 6);
			this.bt_licensefile.Name = "bt_licensefile";
			this.bt_licensefile.Size = new System.Drawing.Size(90, 79);
			this.bt_licensefile.TabIndex = 3;
			this.bt_licensefile.Text = "apply license";
			this.bt_licensefile.UseVisualStyleBackColor = true;
			this.bt_licensefile.Click += new System.EventHandler(this.bt_licensefile_Click);
			// 
			// bt_close
			// 
			this.bt_close.Location = new System.Drawing.Point(340, 47);
			this.bt_close.Name = "bt_close";
			this.bt_close.Size = new System.Drawing.Size(90, 43);
			this.bt_close.TabIndex = 1;
			this.bt_close.Text = "close sumo";
			this.bt_close.UseVisualStyleBackColor = true;
			this.bt_close.Click += new System.EventHandler(this.bt_close_Click);
			// 
			// lb_text
			// 
			this.lb_text.Location = new System.Drawing.Point(50, 12);
			this.lb_text.Name = "lb_text";
			this.lb_text.Size = new System.Drawing.Size(380, 32);
			this.lb_text.TabIndex = 4;
			this.lb_text.Text = "You have no license file. You need a license from Zenlania to run Sumo.";
			// 
			// ofd_license
			// 
			this.ofd_license.FileName = "license.sumodyn";
			this.ofd_license.Filter = "Zenlania License Files (*.dynlic)|*.dynlic";
			// 
			// lb_copyandsend
			// 
			this.lb_copyandsend.Location = new System.Drawing.Point(52, 3);
			this.lb_copyandsend.Name = "lb_copyandsend";
			this.lb_copyandsend.Size = new System.Drawing.Size(378, 47);
			this.lb_copyandsend.TabIndex = 5;
			this.lb_copyandsend.Text = "This is your Machine Identification Code. Please copy and paste it into an email" +
    " to support@licensing.example";
			// 
			// tb_mic
			// 
			this.tb_mic.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.tb_mic.Location = new System.Drawing.Point(151, 37);
			this.tb_mic.Multiline = true;
			this.tb_mic.Name = "tb_mic";
			this.tb_mic.ReadOnly = true;
			this.tb_mic.Size = new System.Drawing.Size(280, 79);
			this.tb_mic.TabIndex = 6;
			// 
			// bt_copy
			// 
			this.bt_copy.Location = new System.Drawing.Point(55, 54);
			this.bt_copy.Name = "bt_copy";
			this.bt_copy.Size = new System.Drawing.Size(90, 79);
			this.bt_copy.TabIndex = 7;
			this.bt_copy.Text = "copy to clipboard";
			this.bt_copy.UseVisualStyleBackColor = true;
			this.bt_copy.Click += new System.EventHandler(this.bt_copy_Click);
			// 
			// pn
			// 
			this.pn.Controls.Add(this.bt_apply);
			this.pn.Controls.Add(this.lb_text);
			this.pn.Controls.Add(this.bt_close);
			this.pn.Controls.Add(this.bt_demo);
			this.pn.Controls.Add(this.bt_obtain);
			this.pn.Controls.Add(this.pb);
			this.pn.Dock = System.Windows.Forms.DockStyle.Top;
			this.pn.Location = new System.Drawing.Point(0, 0);
			this.pn.Name = "pn";
			this.pn.Size = new System.Drawing.Size(445, 100);
			this.pn.TabIndex = 8;
			// 
			// bt_apply
			// 
			this.bt_apply.Location = new System.Drawing.Point(148, 46);
			this.bt_apply.Name = "bt_apply";
			this.bt_apply.Size = new System.Drawing.Size(90, 43);
			this.bt_apply.TabIndex = 4;
			this.bt_apply.Text = "apply license";
			this.bt_apply.UseVisualStyleBackColor = true;
			this.bt_apply.Click += new System.EventHandler(this.bt_apply_Click);
			// 
			// bt_network
			// 
			this.bt_network.Location = new System.Drawing.Point(148, 6);
			this.bt_network.Name = "bt_network";
			this.bt_network.Size = new System.Drawing.Size(90, 79);
			this.bt_network.TabIndex = 5;
			this.bt_network.Text = "select license server";
			this.bt_network.UseVisualStyleBackColor = true;
			this.bt_network.Click += new System.EventHandler(this.bt_network_Click);
			// 
			// pn_mic
			// 
			this.pn_mic.Controls.Add(this.bt_showmic);
			this.pn_mic.Controls.Add(this.tb_mic);
			this.pn_mic.Controls.Add(this.bt_copy);
			this.pn_mic.Controls.Add(this.lb_copyandsend);
			this.pn_mic.Dock = System.Windows.Forms.DockStyle.Top;
			this.pn_mic.Location = new System.Drawing.Point(0, 100);
			this.pn_mic.Margin = new System.Windows.Forms.Padding(2);
			this.pn_mic.Name = "pn_mic";
			this.pn_mic.Size = new System.Drawing.Size(445, 147);
			this.pn_mic.TabIndex = 9;
			// 
			// bt_showmic
			// 
			this.bt_showmic.Location = new System.Drawing.Point(151, 54);
			this.bt_showmic.Name = "bt_showmic";
			this.bt_showmic.Size = new System.Drawing.Size(90, 79);
			this.bt_showmic.TabIndex = 5;
			this.bt_showmic.Text = "show MIC";
			this.bt_showmic.UseVisualStyleBackColor = true;
			this.bt_showmic.Click += new System.EventHandler(this.bt_showmic_Click);
			// 
			// pn_network
			// 
			this.pn_network.Controls.Add(this.cb_json);
			this.pn_network.Controls.Add(this.cb_dtt);
			this.pn_network.Controls.Add(this.bt_connect);
			this.pn_network.Controls.Add(this.tb_name);
			this.pn_network.Controls.Add(this.tb_port);
			this.pn_network.Controls.Add(this.tb_network);
			this.pn_network.Controls.Add(this.lb_username);
			this.pn_network.Controls.Add(this.lb_serverip);
			this.pn_network.Dock = System.Windows.Forms.DockStyle.Top;
			this.pn_network.Location = new System.Drawing.Point(0, 337);
			this.pn_network.Margin = new System.Windows.Forms.Padding(2);
			this.pn_network.Name = "pn_network";
			this.pn_network.Size = new System.Drawing.Size(445, 99);
			this.pn_network.TabIndex = 10;
			// 
			// cb_json
			// 
			this.cb_json.AutoSize = true;
			this.cb_json.Location = new System.Drawing.Point(245, 38);
			this.cb_json.Name = "cb_json";
			this.cb_json.Size = new System.Drawing.Size(63, 17);
			this.cb_json.TabIndex = 10;
			this.cb_json.Text = "+ JSON";
			this.cb_json.UseVisualStyleBackColor = true;
			// 
			// cb_dtt
			// 
			this.cb_dtt.AutoSize = true;
			this.cb_dtt.Location = new System.Drawing.Point(245, 22);
			this.cb_dtt.Name = "cb_dtt";
			this.cb_dtt.Size = new System.Drawing.Size(57, 17);
			this.cb_dtt.TabIndex = 9;
			this.cb_dtt.Text = "+ DTT";
			this.cb_dtt.UseVisualStyleBackColor = true;
			// 
			// bt_connect
			// 
			this.bt_connect.Location = new System.Drawing.Point(340, 6);
			this.bt_connect.Name = "bt_connect";
			this.bt_connect.Size = new System.Drawing.Size(90, 79);
			this.bt_connect.TabIndex = 8;
			this.bt_connect.Text = "connect";
			this.bt_connect.UseVisualStyleBackColor = true;
			this.bt_connect.Click += new System.EventHandler(this.bt_connect_Click);
			// 
			// tb_name
			// 
			this.tb_name.Location = new System.Drawing.Point(53, 66);
			this.tb_name.Margin = new System.Windows.Forms.Padding(2);
			this.tb_name.Name = "tb_name";
			this.tb_name.Size = new System.Drawing.Size(133, 20);
			this.tb_name.TabIndex = 4;
			// 
			// tb_port
			// 
			this.tb_port.Location = new System.Drawing.Point(189, 19);
			this.tb_port.Margin = new System.Windows.Forms.Padding(2);
			this.tb_port.Name = "tb_port";
			this.tb_port.Size = new System.Drawing.Size(51, 20);
			this.tb_port.TabIndex = 3;
			this.tb_port.Text = "9001";
			// 
			// tb_network
			// 
			this.tb_network.Location = new System.Drawing.Point(52, 19);
			this.tb_network.Margin = new System.Windows.Forms.Padding(2);
			this.tb_network.Name = "tb_network";
			this.tb_network.Size = new System.Drawing.Size(133, 20);
			this.tb_network.TabIndex = 2;
			this.tb_network.Text = "127.0.0.1";
			// 
			// lb_username
			// 
			this.lb_username.AutoSize = true;
			this.lb_username.Location = new System.Drawing.Point(50, 50);
			this.lb_username.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
			this.lb_username.Name = "lb_username";
			this.lb_username.Size = new System.Drawing.Size(58, 13);
			this.lb_username.TabIndex = 1;
			this.lb_username.Text = "Username:";
			// 
			// lb_serverip
			// 
			this.lb_serverip.AutoSize = true;
			this.lb_serverip.Location = new System.Drawing.Point(50, 2);
			this.lb_serverip.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
			this.lb_serverip.Name = "lb_serverip";
			this.lb_serverip.Size = new System.Drawing.Size(82, 13);
			this.lb_serverip.TabIndex = 0;
			this.lb_serverip.Text = "Server Address:";
			// 
			// pn_apply
			// 
			this.pn_apply.Controls.Add(this.bt_updatedongle);
			this.pn_apply.Controls.Add(this.bt_dongle);
			this.pn_apply.Controls.Add(this.bt_licensefile);
			this.pn_apply.Controls.Add(this.bt_network);
			this.pn_apply.Dock = System.Windows.Forms.DockStyle.Top;
			this.pn_apply.Location = new System.Drawing.Point(0, 247);
			this.pn_apply.Margin = new System.Windows.Forms.Padding(2);
			this.pn_apply.Name = "pn_apply";
			this.pn_apply.Size = new System.Drawing.Size(445, 90);
			this.pn_apply.TabIndex = 11;
			// 
			// bt_updatedongle
			// 
			this.bt_updatedongle.Location = new System.Drawing.Point(340, 6);
			this.bt_updatedongle.Name = "bt_updatedongle";
			this.bt_updatedongle.Size = new System.Drawing.Size(90, 79);
			this.bt_updatedongle.TabIndex = 7;
			this.bt_updatedongle.Text = "update dongle";
			this.bt_updatedongle.UseVisualStyleBackColor = true;
			this.bt_updatedongle.Click += new System.EventHandler(this.bt_updatedongle_Click);
			// 
			// bt_dongle
			// 
			this.bt_dongle.Location = new System.Drawing.Point(244, 6);
			this.bt_dongle.Name = "bt_dongle";
			this.bt_dongle.Size = new System.Drawing.Size(90, 79);
			this.bt_dongle.TabIndex = 6;
			this.bt_dongle.Text = "use dongle";
			this.bt_dongle.UseVisualStyleBackColor = true;
			this.bt_dongle.Click += new System.EventHandler(this.bt_dongle_Click);
			// 
			// ofd_dongleupdate
			// 
			this.ofd_dongleupdate.FileName = "hardlock.dynhlu";
			this.ofd_dongleupdate.Filter = "Zenlania Hardlock Update Files (*.dynhlu)|*.dynhlu";
			// 
			// NoLicenseWindow
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(445, 425);
			this.ControlBox = false;
			this.Controls.Add(this.pn_network);
			this.Controls.Add(this.pn_apply);
			this.Controls.Add(this.pn_mic);
			this.Controls.Add(this.pn);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "NoLicenseWindow";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "NoLicenseWindow";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.NoLicenseWindow_FormClosing);
			this.Shown += new System.EventHandler(this.NoLicenseWindow_Shown);
			((System.ComponentModel.ISupportInitialize)(this.pb)).EndInit();
			this.pn.ResumeLayout(false);
			this.pn_mic.ResumeLayout(false);
			this.pn_mic.PerformLayout();
			this.pn_network.ResumeLayout(false);
			this.pn_network.PerformLayout();
			this.pn_apply.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		#endregion

		private System.Windows.Forms.PictureBox pb;
		private System.Windows.Forms.Button bt_obtain;
		private System.Windows.Forms.Button bt_demo;
		private System.Windows.Forms.Button bt_licensefile;
		private System.Windows.Forms.Button bt_close;
		private System.Windows.Forms.Label lb_text;
		private System.Windows.Forms.OpenFileDialog ofd_license;
		private System.Windows.Forms.Label lb_copyandsend;
		private System.Windows.Forms.TextBox tb_mic;
		private System.Windows.Forms.Button bt_copy;
		private System.Windows.Forms.Panel pn;
		private System.Windows.Forms.Panel pn_mic;
		private System.Windows.Forms.Panel pn_network;
		private System.Windows.Forms.Button bt_network;
		private System.Windows.Forms.TextBox tb_name;
		private System.Windows.Forms.TextBox tb_port;
		private System.Windows.Forms.TextBox tb_network;
		private System.Windows.Forms.Label lb_username;
		private System.Windows.Forms.Label lb_serverip;
		private System.Windows.Forms.Button bt_connect;
		private System.Windows.Forms.Button bt_apply;
		private System.Windows.Forms.Panel pn_apply;
		private System.Windows.Forms.Button bt_dongle;
		private System.Windows.Forms.Button bt_updatedongle;
		private System.Windows.Forms.OpenFileDialog ofd_dongleupdate;
		private System.Windows.Forms.Button bt_showmic;
		private System.Windows.Forms.CheckBox cb_json;
		private System.Windows.Forms.CheckBox cb_dtt;
	}
}
