/*
 * Dialog for editing the color, point style, line width and point radius of each line of a
 * TimeChart. ApplyChart clones the chart and fills the line selector; choosing a line loads its
 * values into the controls, and each control handler writes straight into that line of the copy
 * and repaints the preview in pb_axles. The edited copy is exposed through ModifiedChart, while
 * the OK and Cancel buttons close the form with their dialog results. ApplyChart has to be called
 * before the form is shown, because painting uses the copy without a null check.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Sumo.GUI.Charts.Timecharts.CustomCharts;
using Sumo.Support.DataManipulation;
using Sumo.Support.Conversion;
using Sumo.Support.Logging;

namespace Sumo.GUI.Charts.Timecharts
{
    class LineSettingsForm : Form
    {
        /// <summary>
        /// Working copy that all edits go to and the preview draws.
        /// </summary>
        CustomCharts.TimeChart _chart = null;
        CustomCharts.TimeChart _appliedchart = null;

        bool _loaded = false;
        /// <summary>
        /// Line of _chart that the style controls currently edit; null until a line is selected.
        /// </summary>
        TimeLine _currentLine = null;

        public CustomCharts.TimeChart ModifiedChart
        {
            get { return _chart; }
        }

        public LineSettingsForm()
        {
            InitializeComponent();

            this.Icon = ImageCache.Icon;
        }

        /// <summary>
        /// The selected line is matched by reference and defaults to index 0 when it is null or not
        /// found. Setting cb_lines.SelectedIndex fires cb_lines_SelectedIndexChanged, which loads
        /// that line into the controls.
        /// </summary>
        public void ApplyChart(CustomCharts.TimeChart chart, TimeLine selectedtimeline = null)
        {
            _appliedchart = chart;
            _chart = chart.Clone();
            _chart.Width = pb_axles.Width;
            _chart.Height = pb_axles.Height;

            int j = 0;
            int selectedindex = 0;

            // point styles
            cb_pointstyle.Items.Clear();
            // The handlers convert between combo index and PointStyle with a plain cast, so this
            // list must keep the enum order starting at Square. Max is left out.
            for (PointStyle i = PointStyle.Square; i < PointStyle.Max; i++)
                cb_pointstyle.Items.Add(i.ToString());

            // lines
            cb_lines.Items.Clear();
            // Names are read from the original chart, but the selection handler indexes
            // _chart.TimeLines, so the clone must keep the lines in the same order.
            foreach (TimeLine t in chart.TimeLines)
            {
                if (t == selectedtimeline)
                    selectedindex = j;
                cb_lines.Items.Add(t.FormattedName);
                j++;
            }

            // With no lines, the editing panel is disabled and no line is ever selected.
            if (chart.TimeLines.Count > 0)
            {
                cb_lines.SelectedIndex = selectedindex;
                pn_lines.Enabled = true;
            }
            else
                pn_lines.Enabled = false;
        }

        private void AxesConfiguration_Load(object sender, EventArgs e)
        {
            // The guard keeps the language bindings from being registered again if Load fires more
            // than once.
            if (_loaded)
                return;
            _loaded = true;
            LanguageSupport.Instance().AddControl(this, LanguageSupport.ControlText, "@TR_LINESETTINGSFORM_TITLE");
            LanguageSupport.Instance().AddControl(bt_ok, LanguageSupport.ControlText, "@TR_GUI_GENERALBUTTON_OK");
            LanguageSupport.Instance().AddControl(bt_cancel, LanguageSupport.ControlText, "@TR_GUI_GENERALBUTTON_CANCEL");

            // Runs the resize handler once so the panel position and the chart size match the
            // laid-out preview.
            pb_axles_Resize(sender, e);
        }

        private void pb_axles_Paint(object sender, PaintEventArgs e)
        {
            _chart.Paint(e.Graphics, 0f, 0f, 0f);
        }

        /// <summary>
        /// Examples: "0" without zeroallowed gives false with num 0; "-3" gives false with num -3;
        /// "abc" makes Convert throw, which is caught and gives false with num 0. The box turns red
        /// on failure and white on success.
        /// </summary>
        public bool CheckForPositiveInteger(TextBox tb, out int num, bool zeroallowed = false)
        {
            try
            {
                num = Convert.ToInt32(tb.Text);
                if (num < 0)
                {
                    tb.BackColor = Color.Red;
                    return false;
                }
                if ((num == 0) && (!zeroallowed))
                {
                    tb.BackColor = Color.Red;
                    return false;
                }
                else
                    tb.BackColor = Color.White;

                return true;
            }
            catch (Exception)
            {
                tb.BackColor = Color.Red;
                num = 0;
                return false;
            }
        }

        public bool CheckForDouble(TextBox tb, out double num)
        {
            // NaN is rejected even when the parser accepts it.
            if (AlriBex.Support.SumoConverter.DoubleTryParse(tb.Text, out num) && !double.IsNaN(num))
            {
                tb.BackColor = Color.White;
                return true;
            }
            tb.BackColor = Color.Red;
            return false;
        }

        #region event handlers

        private void pb_axles_Resize(object sender, EventArgs e)
        {
            try
            {
                // _chart is null until ApplyChart runs, and the resize can fire before that.
                if (pb_axles != null && _chart != null)
                {
                    // Keeps the line panel against the right edge of the preview: 466 - 178 = 288
                    // with the designer sizes.
                    pn_lines.Left = pb_axles.Width - pn_lines.Width;

                    _chart.Width = pb_axles.Width;
                    _chart.Height = pb_axles.Height;
                    this.Refresh();
                }

            }
            catch (Exception ex)
            {
                GSE.Logger.LogError("GUI_OPERATION", "Resize Error");
                GSE.Logger.LogException(ex);
                SumoMessageBox.Show("Resize error occured. Please send the log to support@vendor.example (logs are found at View->Directories->Logs)");
            }
        }

        private void cb_lines_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Ignores -1, which the combo reports after Items.Clear, and any index past the copy's
            // lines.
            if (cb_lines.SelectedIndex < 0 || cb_lines.SelectedIndex >= _chart.TimeLines.Count)
                return;

            _currentLine = _chart.TimeLines[cb_lines.SelectedIndex];

            bt_color.BackColor = _currentLine.Color;
            // Setting these controls fires their own handlers, which write the same values back
            // into _currentLine because it is already assigned.
            cb_pointstyle.SelectedIndex = (int)_currentLine.PointStyle;
            nud_linewidth.Value = (decimal)_currentLine.Line;
            nud_pradius.Value = (decimal)_currentLine.PRadius;
            cb_lineunit.Items.Clear();
            cb_lineunit.Enabled = false;
        }

        private void bt_color_Click(object sender, EventArgs e)
        {
            // Sets the AlriBex language to the application's current language before its color
            // dialog opens.
            AlriBex.Language.SetLanguage(LanguageSupport.Instance().CurrentLanguage);

            SumoGUITools.Controls.ColorDialog cd = new SumoGUITools.Controls.ColorDialog();
            cd.SelectedColor = bt_color.BackColor;

            if (cd.ShowDialog() == DialogResult.OK)
            {
                bt_color.BackColor = cd.SelectedColor;
                _currentLine.Color = cd.SelectedColor;
                // Each style handler clears _chart.Fast before refreshing the preview; keep that
                // order in any new style control.
                _chart.Fast = false;
                pb_axles.Refresh();
            }
        }

        private void cb_pointstyle_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_currentLine == null)
                return;

            // The index maps directly onto the enum because ApplyChart fills the list in enum
            // order.
            _currentLine.PointStyle = (PointStyle)cb_pointstyle.SelectedIndex;
            _chart.Fast = false;
            pb_axles.Refresh();
        }

        private void nud_linewidth_ValueChanged(object sender, EventArgs e)
        {
            if (_currentLine == null)
                return;

            // The NumericUpDown decimal is converted to the float the line stores;
            // nud_pradius_ValueChanged does the same for the point radius.
            _currentLine.Line = (float)nud_linewidth.Value;
            _chart.Fast = false;
            pb_axles.Refresh();
        }

        private void nud_pradius_ValueChanged(object sender, EventArgs e)
        {
            if (_currentLine == null)
                return;

            _currentLine.PRadius = (float)nud_pradius.Value;
            _chart.Fast = false;
            pb_axles.Refresh();
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        #region autogenerated code
        private void InitializeComponent()
        {
            this.pb_axles = new System.Windows.Forms.PictureBox();
            this.pn_lines = new System.Windows.Forms.Panel();
            this.cb_lineunit = new System.Windows.Forms.ComboBox();
            this.lb_lineunit = new System.Windows.Forms.Label();
            this.cb_lines = new System.Windows.Forms.ComboBox();
            this.lb_color = new System.Windows.Forms.Label();
            this.nud_pradius = new System.Windows.Forms.NumericUpDown();
            this.bt_color = new System.Windows.Forms.Button();
            this.lb_pradius = new System.Windows.Forms.Label();
            this.lb_linewidth = new System.Windows.Forms.Label();
            this.cb_pointstyle = new System.Windows.Forms.ComboBox();
            this.nud_linewidth = new System.Windows.Forms.NumericUpDown();
            this.lb_pointstyle = new System.Windows.Forms.Label();
            this.pn_buttons = new System.Windows.Forms.Panel();
            this.bt_ok = new System.Windows.Forms.Button();
            this.bt_cancel = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.pb_axles)).BeginInit();
            this.pn_lines.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nud_pradius)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nud_linewidth)).BeginInit();
            this.pn_buttons.SuspendLayout();
            this.SuspendLayout();
            // 
            // pb_axles
            // 
            this.pb_axles.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pb_axles.Location = new System.Drawing.Point(0, 0);
            this.pb_axles.Name = "pb_axles";
            this.pb_axles.Size = new System.Drawing.Size(466, 308);
            this.pb_axles.TabIndex = 0;
            this.pb_axles.TabStop = false;
            this.pb_axles.Paint += new System.Windows.Forms.PaintEventHandler(this.pb_axles_Paint);
            this.pb_axles.Resize += new System.EventHandler(this.pb_axles_Resize);
            // 
            // pn_lines
            // 
            this.pn_lines.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.pn_lines.Controls.Add(this.cb_lineunit);
            this.pn_lines.Controls.Add(this.lb_lineunit);
            this.pn_lines.Controls.Add(this.cb_lines);
            this.pn_lines.Controls.Add(this.lb_color);
            this.pn_lines.Controls.Add(this.nud_pradius);
            this.pn_lines.Controls.Add(this.bt_color);
            this.pn_lines.Controls.Add(this.lb_pradius);
            this.pn_lines.Controls.Add(this.lb_linewidth);
            this.pn_lines.Controls.Add(this.cb_pointstyle);
            this.pn_lines.Controls.Add(this.nud_linewidth);
            this.pn_lines.Controls.Add(this.lb_pointstyle);
            this.pn_lines.Location = new System.Drawing.Point(0, 0);
            this.pn_lines.Margin = new System.Windows.Forms.Padding(2);
            this.pn_lines.Name = "pn_lines";
            this.pn_lines.Size = new System.Drawing.Size(178, 162);
            this.pn_lines.TabIndex = 16;
            // 
            // cb_lineunit
            // 
            this.cb_lineunit.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cb_lineunit.FormattingEnabled = true;
            this.cb_lineunit.Location = new System.Drawing.Point(78, 137);
            this.cb_lineunit.Name = "cb_lineunit";
            this.cb_lineunit.Size = new System.Drawing.Size(96, 21);
            this.cb_lineunit.TabIndex = 18;
            // 
            // lb_lineunit
            // 
            this.lb_lineunit.AutoSize = true;
            this.lb_lineunit.Location = new System.Drawing.Point(3, 140);
            this.lb_lineunit.Name = "lb_lineunit";
            this.lb_lineunit.Size = new System.Drawing.Size(29, 13);
            this.lb_lineunit.TabIndex = 17;
            this.lb_lineunit.Text = "Unit:";
            // 
            // cb_lines
            // 
            this.cb_lines.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cb_lines.FormattingEnabled = true;
            this.cb_lines.Location = new System.Drawing.Point(2, 2);
            this.cb_lines.Margin = new System.Windows.Forms.Padding(2);
            this.cb_lines.Name = "cb_lines";
            this.cb_lines.Size = new System.Drawing.Size(172, 21);
            this.cb_lines.TabIndex = 16;
            this.cb_lines.SelectedIndexChanged += new System.EventHandler(this.cb_lines_SelectedIndexChanged);
            // 
            // lb_color
            // 
            this.lb_color.AutoSize = true;
            this.lb_color.Location = new System.Drawing.Point(3, 36);
            this.lb_color.Name = "lb_color";
            this.lb_color.Size = new System.Drawing.Size(34, 13);
            this.lb_color.TabIndex = 8;
            this.lb_color.Text = "Color:";
            // 
            // nud_pradius
            // 
            this.nud_pradius.Location = new System.Drawing.Point(78, 113);
            this.nud_pradius.Name = "nud_pradius";
            this.nud_pradius.Size = new System.Drawing.Size(96, 20);
            this.nud_pradius.TabIndex = 15;
            this.nud_pradius.ValueChanged += new System.EventHandler(this.nud_pradius_ValueChanged);
            // 
            // bt_color
            // 
            this.bt_color.BackColor = System.Drawing.Color.Red;
            this.bt_color.Location = new System.Drawing.Point(78, 31);
            this.bt_color.Name = "bt_color";
            this.bt_color.Size = new System.Drawing.Size(96, 23);
            this.bt_color.TabIndex = 9;
            this.bt_color.UseVisualStyleBackColor = false;
            this.bt_color.Click += new System.EventHandler(this.bt_color_Click);
            // 
            // lb_pradius
            // 
            this.lb_pradius.AutoSize = true;
            this.lb_pradius.Location = new System.Drawing.Point(2, 115);
            this.lb_pradius.Name = "lb_pradius";
            this.lb_pradius.Size = new System.Drawing.Size(70, 13);
            this.lb_pradius.TabIndex = 14;
            this.lb_pradius.Text = "Point Radius:";
            // 
            // lb_linewidth
            // 
            this.lb_linewidth.AutoSize = true;
            this.lb_linewidth.Location = new System.Drawing.Point(2, 62);
            this.lb_linewidth.Name = "lb_linewidth";
            this.lb_linewidth.Size = new System.Drawing.Size(61, 13);
            this.lb_linewidth.TabIndex = 10;
            this.lb_linewidth.Text = "Line Width:";
            // 
            // cb_pointstyle
            // 
            this.cb_pointstyle.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cb_pointstyle.FormattingEnabled = true;
            this.cb_pointstyle.Location = new System.Drawing.Point(78, 86);
            this.cb_pointstyle.Name = "cb_pointstyle";
            this.cb_pointstyle.Size = new System.Drawing.Size(96, 21);
            this.cb_pointstyle.TabIndex = 13;
            this.cb_pointstyle.SelectedIndexChanged += new System.EventHandler(this.cb_pointstyle_SelectedIndexChanged);
            // 
            // nud_linewidth
            // 
            this.nud_linewidth.Location = new System.Drawing.Point(78, 60);
            this.nud_linewidth.Name = "nud_linewidth";
            this.nud_linewidth.Size = new System.Drawing.Size(96, 20);
            this.nud_linewidth.TabIndex = 11;
            this.nud_linewidth.ValueChanged += new System.EventHandler(this.nud_linewidth_ValueChanged);
            // 
            // lb_pointstyle
            // 
            this.lb_pointstyle.AutoSize = true;
            this.lb_pointstyle.Location = new System.Drawing.Point(3, 89);
            this.lb_pointstyle.Name = "lb_pointstyle";
            this.lb_pointstyle.Size = new System.Drawing.Size(60, 13);
            this.lb_pointstyle.TabIndex = 12;
            this.lb_pointstyle.Text = "Point Style:";
            // 
            // pn_buttons
            // 
            this.pn_buttons.Controls.Add(this.bt_ok);
            this.pn_buttons.Controls.Add(this.bt_cancel);
            this.pn_buttons.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pn_buttons.Location = new System.Drawing.Point(0, 308);
            this.pn_buttons.Name = "pn_buttons";
            this.pn_buttons.Size = new System.Drawing.Size(466, 29);
            this.pn_buttons.TabIndex = 1;
            // 
            // bt_ok
            // 
            this.bt_ok.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.bt_ok.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.bt_ok.Location = new System.Drawing.Point(307, 3);
            this.bt_ok.Name = "bt_ok";
            this.bt_ok.Size = new System.Drawing.Size(75, 23);
            this.bt_ok.TabIndex = 1;
            this.bt_ok.Text = "ok";
            this.bt_ok.UseVisualStyleBackColor = true;
            // 
            // bt_cancel
            // 
            this.bt_cancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.bt_cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.bt_cancel.Location = new System.Drawing.Point(388, 3);
            this.bt_cancel.Name = "bt_cancel";
            this.bt_cancel.Size = new System.Drawing.Size(75, 23);
            this.bt_cancel.TabIndex = 0;
            this.bt_cancel.Text = "cancel";
            this.bt_cancel.UseVisualStyleBackColor = true;
            // 
            // LineSettingsForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(466, 337);
            this.Controls.Add(this.pn_lines);
            this.Controls.Add(this.pb_axles);
            this.Controls.Add(this.pn_buttons);
            this.Name = "LineSettingsForm";
            this.Text = "line settings";
            this.Load += new System.EventHandler(this.AxesConfiguration_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pb_axles)).EndInit();
            this.pn_lines.ResumeLayout(false);
            this.pn_lines.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nud_pradius)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nud_linewidth)).EndInit();
            this.pn_buttons.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.PictureBox pb_axles;
        private System.Windows.Forms.Panel pn_buttons;
        private System.Windows.Forms.Button bt_cancel;
        private System.Windows.Forms.Button bt_ok;
        private System.Windows.Forms.NumericUpDown nud_pradius;
        private System.Windows.Forms.Label lb_pradius;
        private System.Windows.Forms.ComboBox cb_pointstyle;
        private System.Windows.Forms.Label lb_pointstyle;
        private System.Windows.Forms.NumericUpDown nud_linewidth;
        private System.Windows.Forms.Label lb_linewidth;
        private System.Windows.Forms.Button bt_color;
        private System.Windows.Forms.Label lb_color;
        private System.Windows.Forms.Panel pn_lines;
        private System.Windows.Forms.ComboBox cb_lines;
        private System.Windows.Forms.ComboBox cb_lineunit;
        private System.Windows.Forms.Label lb_lineunit;
        #endregion

    }
}
