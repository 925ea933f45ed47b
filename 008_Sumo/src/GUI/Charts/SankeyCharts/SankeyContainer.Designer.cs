namespace Sumo.GUI.Charts.SankeyCharts
{
    partial class SankeyContainer
    {
        private System.ComponentModel.IContainer components = null;

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.cb_cap = new System.Windows.Forms.CheckBox();
            this.cb_function = new System.Windows.Forms.ComboBox();
            this.nud_max = new System.Windows.Forms.NumericUpDown();
            this.lb_variable = new System.Windows.Forms.Label();
            this.pb_numbers = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.nud_max)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pb_numbers)).BeginInit();
            this.SuspendLayout();
            // 
            // cb_cap
            // 
            this.cb_cap.AutoSize = true;
            this.cb_cap.Location = new System.Drawing.Point(322, 5);
            this.cb_cap.Name = "cb_cap";
            this.cb_cap.Size = new System.Drawing.Size(126, 21);
            this.cb_cap.TabIndex = 2;
            this.cb_cap.Text = "maximum value";
            this.cb_cap.UseVisualStyleBackColor = true;
            this.cb_cap.CheckedChanged += new System.EventHandler(this.cb_cap_CheckedChanged);
            // 
            // cb_function
            // 
            this.cb_function.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cb_function.FormattingEnabled = true;
            this.cb_function.Items.AddRange(new object[] {
            "Identity",
            "Logaritmic"});
            this.cb_function.Location = new System.Drawing.Point(109, 4);
            this.cb_function.Name = "cb_function";
            this.cb_function.Size = new System.Drawing.Size(159, 24);
            this.cb_function.TabIndex = 3;
            this.cb_function.SelectedIndexChanged += new System.EventHandler(this.cb_function_SelectedIndexChanged);
            // 
            // nud_max
            // 
            this.nud_max.Enabled = false;
            this.nud_max.Location = new System.Drawing.Point(443, 4);
            this.nud_max.Maximum = new decimal(new int[] {
            -1,
            -1,
            -1,
            0});
            this.nud_max.Name = "nud_max";
            this.nud_max.Size = new System.Drawing.Size(120, 22);
            this.nud_max.TabIndex = 4;
            this.nud_max.ValueChanged += new System.EventHandler(this.nud_max_ValueChanged);
            // 
            // lb_variable
            // 
            this.lb_variable.AutoSize = true;
            this.lb_variable.Location = new System.Drawing.Point(3, 6);
            this.lb_variable.Name = "lb_variable";
            this.lb_variable.Size = new System.Drawing.Size(64, 17);
            this.lb_variable.TabIndex = 5;
            this.lb_variable.Text = "Q (m3/d)";
            // 
            // pb_numbers
            // 
            this.pb_numbers.BackgroundImage = global::Sumo.Support.DataManipulation.ImageCache.TimeChart_Full;
            this.pb_numbers.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pb_numbers.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pb_numbers.Location = new System.Drawing.Point(6, 36);
            this.pb_numbers.Name = "pb_numbers";
            this.pb_numbers.Size = new System.Drawing.Size(30, 30);
            this.pb_numbers.TabIndex = 6;
            this.pb_numbers.TabStop = false;
            this.pb_numbers.Click += new System.EventHandler(this.pb_numbers_Click);
            this.pb_numbers.MouseEnter += new System.EventHandler(this.pb_numbers_MouseEnter);
            this.pb_numbers.MouseLeave += new System.EventHandler(this.pb_numbers_MouseLeave);
            // 
            // SankeyContainer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.pb_numbers);
            this.Controls.Add(this.lb_variable);
            this.Controls.Add(this.nud_max);
            this.Controls.Add(this.cb_function);
            this.Controls.Add(this.cb_cap);
            this.Name = "SankeyContainer";
            this.Size = new System.Drawing.Size(616, 392);
            this.Load += new System.EventHandler(this.SankeyContainer_Load);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.SankeyContainer_Paint);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.SankeyContainer_MouseDown);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.SankeyContainer_MouseMove);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.SankeyContainer_MouseUp);
            this.Resize += new System.EventHandler(this.SankeyContainer_Resize);
            ((System.ComponentModel.ISupportInitialize)(this.nud_max)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pb_numbers)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        private System.Windows.Forms.CheckBox cb_cap;
        private System.Windows.Forms.ComboBox cb_function;
        private System.Windows.Forms.NumericUpDown nud_max;
        private System.Windows.Forms.Label lb_variable;
        private System.Windows.Forms.PictureBox pb_numbers;
    }
}
