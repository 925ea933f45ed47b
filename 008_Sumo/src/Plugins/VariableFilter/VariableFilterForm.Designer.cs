namespace Sumo.Plugins.VariableFilter
{
    partial class VariableFilterForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.cb_filterTarget = new System.Windows.Forms.ComboBox();
            this.cb_operator = new System.Windows.Forms.ComboBox();
            this.tb_value = new System.Windows.Forms.TextBox();
            this.bt_add = new System.Windows.Forms.Button();
            this.lb_filters = new System.Windows.Forms.ListBox();
            this.cb_include = new System.Windows.Forms.ComboBox();
            this.SuspendLayout();
            // 
            // cb_filterTarget
            // 
            this.cb_filterTarget.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cb_filterTarget.FormattingEnabled = true;
            this.cb_filterTarget.Location = new System.Drawing.Point(139, 12);
            this.cb_filterTarget.Name = "cb_filterTarget";
            this.cb_filterTarget.Size = new System.Drawing.Size(121, 24);
            this.cb_filterTarget.TabIndex = 0;
            this.cb_filterTarget.SelectedIndexChanged += new System.EventHandler(this.cb_filterTarget_SelectedIndexChanged);
            // 
            // cb_operator
            // 
            this.cb_operator.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cb_operator.FormattingEnabled = true;
            this.cb_operator.Location = new System.Drawing.Point(266, 12);
            this.cb_operator.Name = "cb_operator";
            this.cb_operator.Size = new System.Drawing.Size(121, 24);
            this.cb_operator.TabIndex = 1;
            this.cb_operator.SelectedIndexChanged += new System.EventHandler(this.cb_operator_SelectedIndexChanged);
            // 
            // tb_value
            // 
            this.tb_value.Location = new System.Drawing.Point(393, 12);
            this.tb_value.Name = "tb_value";
            this.tb_value.Size = new System.Drawing.Size(134, 22);
            this.tb_value.TabIndex = 2;
            // 
            // bt_add
            // 
            this.bt_add.Location = new System.Drawing.Point(533, 11);
            this.bt_add.Name = "bt_add";
            this.bt_add.Size = new System.Drawing.Size(93, 23);
            this.bt_add.TabIndex = 3;
            this.bt_add.Text = "Add";
            this.bt_add.UseVisualStyleBackColor = true;
            this.bt_add.Click += new System.EventHandler(this.bt_add_Click);
            // 
            // lb_filters
            // 
            this.lb_filters.FormattingEnabled = true;
            this.lb_filters.ItemHeight = 16;
            this.lb_filters.Location = new System.Drawing.Point(12, 42);
            this.lb_filters.Name = "lb_filters";
            this.lb_filters.Size = new System.Drawing.Size(614, 196);
            this.lb_filters.TabIndex = 4;
            // 
            // cb_include
            // 
            this.cb_include.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cb_include.FormattingEnabled = true;
            this.cb_include.Items.AddRange(new object[] {
            "Require",
            "Remove"});
            this.cb_include.Location = new System.Drawing.Point(12, 12);
            this.cb_include.Name = "cb_include";
            this.cb_include.Size = new System.Drawing.Size(121, 24);
            this.cb_include.TabIndex = 5;
            // 
            // VariableFilterForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(632, 423);
            this.Controls.Add(this.cb_include);
            this.Controls.Add(this.lb_filters);
            this.Controls.Add(this.bt_add);
            this.Controls.Add(this.tb_value);
            this.Controls.Add(this.cb_operator);
            this.Controls.Add(this.cb_filterTarget);
            this.Name = "VariableFilterForm";
            this.Text = "VariableFilterForm";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.VariableFilterForm_FormClosing);
            this.Load += new System.EventHandler(this.VariableFilterForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.ComboBox cb_filterTarget;
        private System.Windows.Forms.ComboBox cb_operator;
        private System.Windows.Forms.TextBox tb_value;
        private System.Windows.Forms.Button bt_add;
        private System.Windows.Forms.ListBox lb_filters;
        private System.Windows.Forms.ComboBox cb_include;
    }
}
