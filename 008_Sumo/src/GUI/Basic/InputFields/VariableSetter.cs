/*
 * Edits one numeric parameter through a value box, min and max boxes, a slider over the min–max
 * range, a unit box with a single entry, and an optional steps box. Value, MinValue and MaxValue
 * are held in the parameter's in-code unit. Typed text is converted from the parameter's current
 * unit with UnitConverter and clamped by Bounded to the parameter's limits. UpdateFields writes
 * formatted values back to the controls while holding _sliderLock; the slider and validation
 * handlers return at once while it is held, so those programmatic writes do not feed back into the
 * values. Init must run before any other member, because most of them read _tvp. Resize lays the
 * controls out and reports the height it needs to DyLayoutRow.
 */
using Sumo.Engine;
using Sumo.GUI.Basic.Panels;
using Sumo.GUI.Basic.TableViews;
using Sumo.GUI.Basic.TableViews.ParameterDescriptors;
using Sumo.Logic.Models;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using SumoGUITools;
using AlriBex.Support;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;


namespace Sumo.GUI.Basic.InputFields;

internal class VariableSetter : UserControl
{
    public DyLayoutRow DyLayoutRow { get; set; }

    /// <summary>
    /// Process-unit id; stays -1 until Init sets it.
    /// </summary>
    private int _pu = -1;
    private TableViewParameter _tvp;
    /// <summary>
    /// The three decimals are replaced by _tvp.Decimals each time GetStringValue runs.
    /// </summary>
    private IFormatter _formatter = new DecimalFormatter(3);
    /// <summary>
    /// Held by UpdateFields so that setting tb_slider.Value does not re-enter
    /// tb_slider_ValueChanged.
    /// </summary>
    private WeakLock _sliderLock = new WeakLock();

    private Model _model;
    private bool _stepsPresent = false;

    private IContainer components;
    private TextBox tb_value;
    private ComboBox cb_unit;
    public TextBox tb_min;
    public TextBox tb_max;
    private TrackBar tb_slider;
    private CheckBox cb_type;
    public TextBox tb_steps;
    private Label lb_steps;

    /// <summary>
    /// Count of steps, kept positive by Tb_steps_Validating.
    /// </summary>
    public int Steps { get; set; } = 3;

    public int ExpectedRows { get; private set; }
    public int ExpectedHeight { get; private set; }

    public bool Selected { 
        get { return cb_type.Checked; }
        set { cb_type.Checked = value;}
    }
    public double MinValue { get; set; }
    public double MaxValue { get; set; }

    private double _value;
    public double Value {
        get { return _value; }
        // Assigning an equal value returns early and raises no event. ValueChanged receives the
        // previous value.
        set { 
            if (value == _value) {
                return;
            }

            var old = _value;
            _value = value;
            ValueChanged.Invoke(this, old);
        }
    }
    public Event<double> ValueChanged = new Event<double>(false);

    public int ProcUnitId => _pu;
    public bool IsModelParam { get => _model != null; }

    public Parameter Parameter { get => _tvp.Tag; }

    public VariableSetter() {
        InitializeComponent();
        HoverFocusHelper.RegisterBreaker(tb_value);

        HoverFocusHelper.RegisterBreaker(tb_min);
        HoverFocusHelper.RegisterBreaker(tb_max);
        HoverFocusHelper.RegisterBreaker(tb_steps);
        tb_steps.Hide();
        cb_type.CheckedChanged += Cb_type_CheckedChanged;

        tb_steps.Text = "3";
        tb_steps.Validating += Tb_steps_Validating;

        tb_max.Validating += Tb_max_Validating;
        tb_min.Validating += Tb_min_Validating;
    }

    public void UpdateFields() {
        using(_sliderLock.Lock()) {
            tb_value.Text = GetStringValue(Value);
            tb_min.Text = GetStringValue(MinValue);
            tb_max.Text = GetStringValue(MaxValue);
            tb_steps.Text = Steps.ToString();

            tb_value.BackColor = SumoSettings.CommonColors.Col_Back;
            tb_min.BackColor = SumoSettings.CommonColors.Col_Back;
            tb_max.BackColor = SumoSettings.CommonColors.Col_Back;
            tb_steps.BackColor = SumoSettings.CommonColors.Col_Back;

            // Bold marks a value that differs from the parameter's default.
            tb_value.Font = Value == _tvp.Default ? GUIUtility.DefaultFont : Constants.DPI.BoldFont;

            // tb_slider.Maximum is 10000. For example, with Min 5, Max 15 and Value 12.5, the
            // slider is set to 2.5*10000/10 = 7500. An empty or inverted range puts the slider in
            // the middle, at 5000.
            var range = MaxValue - MinValue;
            if (range <= 0) {
                tb_slider.Value = tb_slider.Maximum / 2;
                return;
            }
            tb_slider.Value = (int)((Value - MinValue) * tb_slider.Maximum / range);
        }
    }

    private void Tb_min_Validating(object sender, CancelEventArgs e) {
        if (_sliderLock.IsLocked) {
            return;
        }

        // Unparseable text cancels validation, which keeps focus in the box, and UpdateFields
        // restores the last good text.
        var d = SumoConverter.ToDouble(tb_min.Text);

        if (double.IsNaN(d)) {
            e.Cancel = true;
            UpdateFields();
            return;
        }

        var nextValue = UnitConverter.MasterInstance.ToInCode(d, _tvp.CurrentUnit, _tvp.InCodeUnit);
        (MinValue, var ok) = Bounded(nextValue);
        if (MinValue > Value) {
            Value = MinValue;
        }
        if (MinValue > MaxValue) {
            MaxValue = MinValue;
        }

        UpdateFields();
    }

    /// <summary>
    /// A NaN limit means no limit on that side. The flag is false when clamping happened. For
    /// example, with LowLimit 0, an input of -3 gives (0, false).
    /// </summary>
    public (double, bool) Bounded(double d) {
        if (!double.IsNaN(_tvp.Tag.LowLimit) && d < _tvp.Tag.LowLimit) {
            return (_tvp.Tag.LowLimit, false);
        }
        if (!double.IsNaN(_tvp.Tag.HighLimit) && d > _tvp.Tag.HighLimit) {
            return (_tvp.Tag.HighLimit, false);
        }
        return (d, true);
    }

    private void Tb_max_Validating(object sender, CancelEventArgs e) {
        if (_sliderLock.IsLocked) {
            return;
        }

        var d = SumoConverter.ToDouble(tb_max.Text);

        if (double.IsNaN(d)) {
            e.Cancel = true;
            UpdateFields();
            return;
        }

        var nextValue = UnitConverter.MasterInstance.ToInCode(d, _tvp.CurrentUnit, _tvp.InCodeUnit);
        (MaxValue, var ok) = Bounded(nextValue);
        // Mirrors Tb_min_Validating: Value and MinValue are pulled down to the new maximum.
        if (MaxValue < Value) {
            Value = MaxValue;
        }
        if (MinValue > MaxValue) {
            MinValue = MaxValue;
        }

        UpdateFields();
    }

    private void Cb_type_CheckedChanged(object sender, System.EventArgs e) {
        UpdateSteps();
    }

    /// <summary>
    /// Briefly stores the value in _tvp so that ValueDescriptor formats it the same way it formats
    /// the parameter, then restores the original value, leaving _tvp unchanged.
    /// </summary>
    public string GetStringValue(double value) {
        var oldValue = _tvp.Value;
        _tvp.Value = value;
        _formatter.Decimals = _tvp.Decimals;
        var s = ValueDescriptor.Instance.GetStringValue(_tvp, _formatter, UnitConverter.MasterInstance);

        _tvp.Value = oldValue;
        return s;
    }

    /// <summary>
    /// The initial range is 50% to 150% of the original value; Min/Max keeps it ordered for
    /// negative values, so -4 gives -6..-2. A value of 0 gives 0..0, which is widened to 0..1.
    /// Setting Value here raises ValueChanged whenever the original value differs from the current
    /// one. Returns this so the call can be chained.
    /// </summary>
    public VariableSetter Init(TableViewParameter param, Model m, int pu) {
        _tvp = param;
        _pu = pu;
        _model = m;
        var orig = param.Value;
        Value = orig;
        (MinValue, var ok) = Bounded(Math.Min(orig * 0.5, orig * 1.5));
        (MaxValue, ok) = Bounded(Math.Max(orig * 0.5, orig * 1.5));

        if (MinValue == MaxValue) {
            (MaxValue, ok) = Bounded(MinValue + 1);
        }

        Steps = 3;
        UpdateFields();

        tb_value.BackColor = SumoSettings.CommonColors.Col_Back;
        cb_unit.Items.Clear();
        var unitString = UnitDescriptor.Instance.GetStringValue(_tvp, _formatter, UnitConverter.MasterInstance);
        var i = 0;
        cb_unit.Items.Add(unitString);
        cb_unit.SelectedIndex = i;
        // Lays the controls out now, because the Resize handler returns early until _tvp is set.
        VariableSetter_Resize(this, null);
        return this;
    }

    public void VariableSetter_Resize(object sender, System.EventArgs e) {
        if (_tvp == null) {
            return;
        }

        // From the bottom up: the min/slider/steps/max row, then the checkbox/value/unit row; the
        // name label fills the space above.
        cb_unit.Top = Height - cb_unit.Height - tb_max.Height - 5;
        cb_type.Top = cb_unit.Top + (cb_unit.Height - cb_type.Height) / 2;
        tb_value.Top = cb_unit.Top + (cb_unit.Height - tb_value.Height) / 2;

        tb_min.Left = cb_type.Left = 0;
        tb_slider.Left = (int)(Width * 0.2);
        // The selection checkbox is shown only in advanced simulate mode; otherwise the value box
        // moves into its place.
        if (GSE.Simulate.Advanced) {
            tb_value.Left = cb_type.Right + 5;
            cb_type.Show();
        } else {
            cb_type.Hide();
            tb_value.Left = cb_type.Left;
        }

        tb_min.Width = tb_slider.Left - 5;
        tb_slider.Width = (int)(Width * 0.5f);
        tb_value.Width = (int)(Width * 0.7f) - tb_value.Left;
        tb_max.Left = cb_unit.Left = tb_value.Right + 5;
        tb_max.Width = cb_unit.Width = Width - cb_unit.Left;

        tb_min.Top = tb_max.Top = cb_unit.Bottom + 5;
        tb_steps.Top = tb_slider.Top = tb_min.Top;

        lb_steps.Text = LanguageSupport.Instance().Translate("@TR_SIMULATE_ANALYZE_STEPS");
        lb_steps.Top = tb_steps.Top + (tb_steps.Height - lb_steps.Height) / 2;
        lb_steps.Left = tb_max.Left - 10 - lb_steps.Width;

        tb_steps.Left = tb_min.Right + 10;
        tb_steps.Width = lb_steps.Left - 5 - tb_steps.Left;

        // Integer division estimates how many lines the label wraps to. For example, text 450 px
        // wide in a 200 px control gives 450/200 + 1 = 3 rows.
        var textSize = TextRenderer.MeasureText(GetString(), GUIUtility.DefaultFont);
        ExpectedRows = (textSize.Width / Width) + 1;
        ExpectedHeight = ExpectedRows * textSize.Height + cb_unit.Height + 5 + tb_max.Height;

        if (DyLayoutRow != null) {
            // The height is stored without DPI scaling; the +1 covers the truncation of the cast.
            DyLayoutRow.UnscaledHeight = (int)(ExpectedHeight / Constants.DPI.DPIScale) + 1;
        }
    }

    public string GetString() {
        string procUnit = "";
        // Uses the unit's visible name when the id is known to the working table, then the model
        // name, and otherwise "plantwide".
        if (GSE.WorkingTable.Units.ContainsKey(_pu)) {
            procUnit = GSE.WorkingTable.Units[_pu].VisibleName;
        } else if (_model != null) {
            procUnit = _model.Name;
        } else {
            procUnit = "plantwide";
        }
        return _tvp.Name + "(" + procUnit + ")";
    }

    public VariableItem GetVariableItem(bool removeParamNS) {
        var varName = _tvp.Tag.SumoName;
        if (removeParamNS) {
            varName = varName.Replace("__param__", "__");
        }
        return VariableItem.Create(GSE.Engine, GSE.WorkingTable, varName);
    }

    private void VariableSetter_Paint(object sender, PaintEventArgs e) {
        e.Graphics.TextRenderingHint = TextRenderingHint.AntiAlias;
        // The name is drawn bottom-aligned in the area above the unit row, wrapping within it as
        // ExpectedRows assumes.
        var rect = new Rectangle(0, 0, Width, cb_unit.Top);
        using(StringFormat sf = new StringFormat()) {
            sf.Alignment = StringAlignment.Near;
            sf.LineAlignment = StringAlignment.Far;
            e.Graphics.DrawString(GetString(), GUIUtility.DefaultFont, SumoSettings.CommonColors.Br_Black, rect, sf);
        }
    }

    private void Tb_steps_Validating(object sender, CancelEventArgs e) {
        try {
            // Zero, negative or unparseable input restores the previous Steps and cancels
            // validation.
            var s = SumoConverter.ToInt(tb_steps.Text);
            if (s > 0) {
                Steps = s;
            } else {
                tb_steps.Text = Steps.ToString();
                e.Cancel = true;
            }

        } catch (Exception) {
            tb_steps.Text = Steps.ToString();
            e.Cancel = true;
        }
    }

    private void tb_value_Validating(object sender, CancelEventArgs e) {
        if (_sliderLock.IsLocked) {
            return;
        }

        var d = SumoConverter.ToDouble(tb_value.Text);

        if(double.IsNaN(d)) {
            e.Cancel = true;
            UpdateFields();
            return;
        }

        var nextValue = UnitConverter.MasterInstance.ToInCode(d, _tvp.CurrentUnit, _tvp.InCodeUnit);
        (Value, var ok) = Bounded(nextValue);
        if (MaxValue < Value) {
            MaxValue = Value;
        }
        if (Value < MinValue) {
            MinValue = Value;
        }
        UpdateFields();
    }

    private void tb_value_KeyPress(object sender, KeyPressEventArgs e) {
        // Enter validates at once, and marking the key handled keeps it out of the text box.
        if (e.KeyChar == '\n' || e.KeyChar == '\r') {
            e.Handled = true;
            tb_value_Validating(sender, new CancelEventArgs());
        }
    }

    private void tb_slider_ValueChanged(object sender, System.EventArgs e) {
        if (_sliderLock.IsLocked) {
            return;
        }

        // Inverse of the mapping in UpdateFields: slider 2500 with Min 5 and Max 15 gives 7.5. The
        // value passes through text and tb_value_Validating, so it is rounded to the displayed
        // decimals and clamped just like typed input.
        tb_value.Text = GetStringValue((tb_slider.Value * (MaxValue - MinValue) / tb_slider.Maximum) + MinValue);

        tb_value_Validating(this, new CancelEventArgs());
    }

    private void tb_max_KeyPress(object sender, KeyPressEventArgs e) {
        (sender as TextBox).BackColor = System.Drawing.Color.SandyBrown;
        if (e.KeyChar == '\n' || e.KeyChar == '\r') {
            e.Handled = true;
            if (sender == tb_max) {
                Tb_max_Validating(sender, new CancelEventArgs());
            } else if (sender == tb_min) {
                Tb_min_Validating(this, new CancelEventArgs());
            }
        }
    }

    public void SetStepsPresent(bool b) {
        _stepsPresent = b;
        UpdateSteps();
    }

    private void UpdateSteps() {
        // The steps box appears only when steps are present and this setter is selected. In that
        // case the value box is disabled and the slider is hidden.
        lb_steps.Visible = tb_steps.Visible = _stepsPresent && Selected;
        tb_value.Enabled = tb_slider.Visible = !tb_steps.Visible;
    }

    protected override void Dispose(bool disposing) {
        if (disposing && components != null) {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Designer layout; VariableSetter_Resize overrides the positions and widths set here once Init
    /// has run.
    /// </summary>
    private void InitializeComponent() {
        tb_value = new TextBox();
        cb_unit = new ComboBox();
        tb_min = new TextBox();
        tb_max = new TextBox();
        tb_slider = new TrackBar();
        cb_type = new CheckBox();
        tb_steps = new TextBox();
        lb_steps = new Label();
        ((ISupportInitialize)tb_slider).BeginInit();
        SuspendLayout();

        tb_value.Location = new Point(71, 75);
        tb_value.Margin = new Padding(2);
        tb_value.Name = "tb_value";
        tb_value.Size = new Size(73, 20);
        tb_value.TabIndex = 0;
        tb_value.KeyPress += tb_value_KeyPress;
        tb_value.Validating += tb_value_Validating;

        cb_unit.DropDownStyle = ComboBoxStyle.DropDownList;
        cb_unit.FormattingEnabled = true;
        cb_unit.Location = new Point(148, 75);
        cb_unit.Margin = new Padding(2);
        cb_unit.Name = "cb_unit";
        cb_unit.Size = new Size(75, 21);
        cb_unit.TabIndex = 1;

        tb_min.Location = new Point(2, 100);
        tb_min.Margin = new Padding(2);
        tb_min.Name = "tb_min";
        tb_min.Size = new Size(73, 20);
        tb_min.TabIndex = 3;
        tb_min.KeyPress += tb_max_KeyPress;

        tb_max.Location = new Point(151, 100);
        tb_max.Margin = new Padding(2);
        tb_max.Name = "tb_max";
        tb_max.Size = new Size(73, 20);
        tb_max.TabIndex = 4;
        tb_max.KeyPress += tb_max_KeyPress;

        tb_slider.AutoSize = false;
        tb_slider.Location = new Point(80, 100);
        tb_slider.Maximum = 10000;
        tb_slider.Name = "tb_slider";
        tb_slider.Size = new Size(66, 25);
        tb_slider.TabIndex = 5;
        tb_slider.TickFrequency = 0;
        tb_slider.TickStyle = TickStyle.None;
        tb_slider.ValueChanged += tb_slider_ValueChanged;

        cb_type.AutoSize = true;
        cb_type.Location = new Point(3, 78);
        cb_type.Name = "cb_type";
        cb_type.Size = new Size(15, 14);
        cb_type.TabIndex = 6;
        cb_type.UseVisualStyleBackColor = true;

        tb_steps.Location = new Point(77, 51);
        tb_steps.Margin = new Padding(2);
        tb_steps.Name = "tb_steps";
        tb_steps.Size = new Size(73, 20);
        tb_steps.TabIndex = 7;

        lb_steps.AutoSize = true;
        lb_steps.Location = new Point(159, 27);
        lb_steps.Name = "lb_steps";
        lb_steps.Size = new Size(35, 13);
        lb_steps.TabIndex = 8;
        lb_steps.Text = "label1";

        AutoScaleDimensions = new SizeF(6f, 13f);
        AutoScaleMode = AutoScaleMode.Font;
        Controls.Add(lb_steps);
        Controls.Add(tb_steps);
        Controls.Add(cb_type);
        Controls.Add(tb_slider);
        Controls.Add(tb_max);
        Controls.Add(tb_min);
        Controls.Add(cb_unit);
        Controls.Add(tb_value);
        Margin = new Padding(2);
        Name = "VariableSetter";
        Size = new Size(226, 122);
        Paint += VariableSetter_Paint;
        Resize += VariableSetter_Resize;
        ((ISupportInitialize)tb_slider).EndInit();
        ResumeLayout(false);
        PerformLayout();
    }
}
