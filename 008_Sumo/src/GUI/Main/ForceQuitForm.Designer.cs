namespace Sumo.GUI.Main
{
    partial class ForceQuitForm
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
            this.bt_yes = new System.Windows.Forms.Button();
            this.bt_no = new System.Windows.Forms.Button();
            this.bt_cancel = new System.Windows.Forms.Button();
            this.pb_pause = new System.Windows.Forms.ProgressBar();
            this.lb_pause = new System.Windows.Forms.Label();
            this.lb_message = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // bt_yes
            // 
            this.bt_yes.Location = new System.Drawing.Point(12, 155);
            this.bt_yes.Name = "bt_yes";
            this.bt_yes.Size = new System.Drawing.Size(100, 23);
            this.bt_yes.TabIndex = 0;
            this.bt_yes.Text = "yes";
            this.bt_yes.UseVisualStyleBackColor = true;
            this.bt_yes.Click += new System.EventHandler(this.bt_yes_Click);
            // 
            // bt_no
            // 
            this.bt_no.Location = new System.Drawing.Point(118, 155);
            this.bt_no.Name = "bt_no";
            this.bt_no.Size = new System.Drawing.Size(100, 23);
            this.bt_no.TabIndex = 1;
            this.bt_no.Text = "no";
            this.bt_no.UseVisualStyleBackColor = true;
            this.bt_no.Click += new System.EventHandler(this.bt_no_Click);
            // 
            // bt_cancel
            // 
            this.bt_cancel.Location = new System.Drawing.Point(224, 155);
            this.bt_cancel.Name = "bt_cancel";
            this.bt_cancel.Size = new System.Drawing.Size(100, 23);
            this.bt_cancel.TabIndex = 2;
            this.bt_cancel.Text = "cancel";
            this.bt_cancel.UseVisualStyleBackColor = true;
            this.bt_cancel.Click += new System.EventHandler(this.bt_cancel_Click);
            // 
            // pb_pause
            // 
            this.pb_pause.Location = new System.Drawing.Point(12, 126);
            this.pb_pause.Name = "pb_pause";
            this.pb_pause.Size = new System.Drawing.Size(312, 23);
            this.pb_pause.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.pb_pause.TabIndex = 3;
            this.pb_pause.Value = 10;
            // 
            // lb_pause
            // 
            this.lb_pause.AutoSize = true;
            this.lb_pause.Location = new System.Drawing.Point(12, 106);
            this.lb_pause.Name = "lb_pause";
            this.lb_pause.Size = new System.Drawing.Size(71, 17);
            this.lb_pause.TabIndex = 4;
            this.lb_pause.Text = "Pausing...";
            // 
            // lb_message
            // 
            this.lb_message.Location = new System.Drawing.Point(12, 9);
            this.lb_message.Name = "lb_message";
            this.lb_message.Size = new System.Drawing.Size(312, 97);
            this.lb_message.TabIndex = 5;
            this.lb_message.Text = "Do you want to save your project? If you choose yes, you have to wait until the " +
    "simulation is paused.";
            // 
            // ForceQuitForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(339, 194);
            this.Controls.Add(this.lb_pause);
            this.Controls.Add(this.pb_pause);
            this.Controls.Add(this.bt_cancel);
            this.Controls.Add(this.bt_no);
            this.Controls.Add(this.bt_yes);
            this.Controls.Add(this.lb_message);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ForceQuitForm";
            this.Text = "quit sumo";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button bt_yes;
        private System.Windows.Forms.Button bt_no;
        private System.Windows.Forms.Button bt_cancel;
        private System.Windows.Forms.ProgressBar pb_pause;
        private System.Windows.Forms.Label lb_pause;
        private System.Windows.Forms.Label lb_message;
    }
}
