namespace Sumo.GUI.Charts.Timecharts
{
   partial class AxisSettingsForm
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

      private void InitializeComponent()
      {
         this.nud_min = new System.Windows.Forms.NumericUpDown();
         this.cb_min = new System.Windows.Forms.CheckBox();
         this.cb_max = new System.Windows.Forms.CheckBox();
         this.nud_max = new System.Windows.Forms.NumericUpDown();
         this.bt_ok = new System.Windows.Forms.Button();
         this.cb_unit = new System.Windows.Forms.ComboBox();
         this.lb_unit = new System.Windows.Forms.Label();
         this.lb_splits = new System.Windows.Forms.Label();
         this.nud_splits = new System.Windows.Forms.NumericUpDown();
         ((System.ComponentModel.ISupportInitialize)(this.nud_min)).BeginInit();
         ((System.ComponentModel.ISupportInitialize)(this.nud_max)).BeginInit();
         ((System.ComponentModel.ISupportInitialize)(this.nud_splits)).BeginInit();
         this.SuspendLayout();
         // 
         // nud_min
         // 
         this.nud_min.Location = new System.Drawing.Point(88, 7);
         this.nud_min.Name = "nud_min";
         this.nud_min.Size = new System.Drawing.Size(67, 20);
         this.nud_min.TabIndex = 1;
         // 
         // cb_min
         // 
         this.cb_min.AutoSize = true;
         this.cb_min.Location = new System.Drawing.Point(12, 8);
         this.cb_min.Name = "cb_min";
         this.cb_min.Size = new System.Drawing.Size(69, 17);
         this.cb_min.TabIndex = 2;
         this.cb_min.Text = "minimum:";
         this.cb_min.UseVisualStyleBackColor = true;
         this.cb_min.CheckedChanged += new System.EventHandler(this.cb_min_CheckedChanged);
         // 
         // cb_max
         // 
         this.cb_max.AutoSize = true;
         this.cb_max.Location = new System.Drawing.Point(12, 34);
         this.cb_max.Name = "cb_max";
         this.cb_max.Size = new System.Drawing.Size(72, 17);
         this.cb_max.TabIndex = 3;
         this.cb_max.Text = "maximum:";
         this.cb_max.UseVisualStyleBackColor = true;
         this.cb_max.CheckedChanged += new System.EventHandler(this.cb_max_CheckedChanged);
         // 
         // nud_max
         // 
         this.nud_max.Location = new System.Drawing.Point(88, 33);
         this.nud_max.Name = "nud_max";
         this.nud_max.Size = new System.Drawing.Size(67, 20);
         this.nud_max.TabIndex = 4;
         // 
         // bt_ok
         // 
         this.bt_ok.DialogResult = System.Windows.Forms.DialogResult.OK;
         this.bt_ok.Location = new System.Drawing.Point(7, 112);
         this.bt_ok.Name = "bt_ok";
         this.bt_ok.Size = new System.Drawing.Size(148, 23);
         this.bt_ok.TabIndex = 5;
         this.bt_ok.Text = "Ok";
         this.bt_ok.UseVisualStyleBackColor = true;
         // 
         // cb_unit
         // 
         this.cb_unit.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
         this.cb_unit.FormattingEnabled = true;
         this.cb_unit.Location = new System.Drawing.Point(58, 85);
         this.cb_unit.Name = "cb_unit";
         this.cb_unit.Size = new System.Drawing.Size(99, 21);
         this.cb_unit.TabIndex = 6;
         // 
         // lb_unit
         // 
         this.lb_unit.AutoSize = true;
         this.lb_unit.Location = new System.Drawing.Point(9, 88);
         this.lb_unit.Name = "lb_unit";
         this.lb_unit.Size = new System.Drawing.Size(24, 13);
         this.lb_unit.TabIndex = 7;
         this.lb_unit.Text = "unit";
         // 
         // lb_splits
         // 
         this.lb_splits.AutoSize = true;
         this.lb_splits.Location = new System.Drawing.Point(9, 61);
         this.lb_splits.Name = "lb_splits";
         this.lb_splits.Size = new System.Drawing.Size(33, 13);
         this.lb_splits.TabIndex = 8;
         this.lb_splits.Text = "splits:";
         // 
         // nud_splits
         // 
         this.nud_splits.Location = new System.Drawing.Point(88, 59);
         this.nud_splits.Name = "nud_splits";
         this.nud_splits.Size = new System.Drawing.Size(67, 20);
         this.nud_splits.TabIndex = 9;
         // 
         // AxisSettingsForm
         // 
         this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
         this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
         this.ClientSize = new System.Drawing.Size(169, 145);
         this.Controls.Add(this.nud_splits);
         this.Controls.Add(this.lb_splits);
         this.Controls.Add(this.lb_unit);
         this.Controls.Add(this.cb_unit);
         this.Controls.Add(this.bt_ok);
         this.Controls.Add(this.nud_max);
         this.Controls.Add(this.cb_max);
         this.Controls.Add(this.cb_min);
         this.Controls.Add(this.nud_min);
         this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
         this.Name = "AxisSettingsForm";
         this.Text = "AxisSettingsForm";
         this.Load += new System.EventHandler(this.AxisSettingsForm_Load);
         ((System.ComponentModel.ISupportInitialize)(this.nud_min)).EndInit();
         ((System.ComponentModel.ISupportInitialize)(this.nud_max)).EndInit();
         ((System.ComponentModel.ISupportInitialize)(this.nud_splits)).EndInit();
         this.ResumeLayout(false);
         this.PerformLayout();
      }

      #endregion

      private System.Windows.Forms.NumericUpDown nud_min;
      private System.Windows.Forms.CheckBox cb_min;
      private System.Windows.Forms.CheckBox cb_max;
      private System.Windows.Forms.NumericUpDown nud_max;
      private System.Windows.Forms.Button bt_ok;
      private System.Windows.Forms.ComboBox cb_unit;
      private System.Windows.Forms.Label lb_unit;
      private System.Windows.Forms.Label lb_splits;
      private System.Windows.Forms.NumericUpDown nud_splits;
   }
}
