using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Sumo.Support.DataManipulation;
using AlriBex.Support;

namespace Sumo.GUI.Basic.ScrollBars
{
    /// <summary>
    /// Custom Scrollbar conrol. It serves as preffered scrollbar, and it overwrites orignal Windows Forms scrollbar control.
    /// </summary>
    class DyScrollBar : UserControl
    {

        /// <summary>
        /// Set on a left-button press from the press position (see GetState), and reset to None on
        /// release.
        /// </summary>
        private enum ScrollbarState
        {
            None,
            ArrowDecrease,
            ArrowIncrease,
            ViewAreaDecrease,
            ViewAreaIncrease,
            ThumbnailDrag

        }

        /// <summary>
        /// Specifies size of button area at the ends of scrollbar.
        /// </summary>
        public float ButtonArea
        {
            get; set;
        }
        

        /// <summary>
        /// Specifies maximum value of slider. If the value set to slider is bigger, the maximum is also set to value. If Bounded is set to true, than it is not possible to set value bigger, than maximum.
        /// </summary>
        public float Maximum { get; protected set; }

        /// <summary>
        /// Specifies minimum value of slider. IF the value set to slider is lower, the minimum is also set to value. If Bounded is set to true, than it is not possible to set value lower, than minimum.
        /// </summary>
        public float Minimum { get; protected set; }

        /// <summary>
        /// Specifies size of the visible area, which determines thumbnail size and page scrolling.
        /// </summary>
        public float ViewArea { get; set; }

        /// <summary>
        /// Proportion of view area that should be scrolled upon click beside the thumbnail.
        /// </summary>
        public float LargeViewProportion { get; set; }

        /// <summary>
        /// Proportion of scroll control that should be scrolled by mouse-wheel.
        /// </summary>
        public float WheelViewProportion { get; set; }

        /// <summary>
        /// Value by which should be the slider increased/decreased upon arrow click.
        /// </summary>
        public float SmallChange { get; set; }

        float _value;

        /// <summary>
        /// Slider value.
        /// </summary>
        public float Value
        {
            get { return _value; }
            // Bounded clamps before the NaN check. Both comparisons are false for NaN, so NaN
            // passes the clamp and is rejected afterwards.
            set
            {
                float oldvalue = _value;
                if (Bounded)
                {
                    if (value > Maximum)
                        value = Maximum;
                    if (value < Minimum)
                        value = Minimum;
                }
                if (float.IsNaN(value))
                    throw new InvalidOperationException("Can't set scrollbar value to NaN");

                
                _value = value;

                // Update Minimum and Maximum if requested.

                if (_state != ScrollbarState.ThumbnailDrag)
                {
                    // The range stays fixed while the thumb is dragged, so the pointer-to-value
                    // mapping does not shift under the mouse. MouseUp reassigns Value to stretch
                    // the range afterwards.
                    if (_value < PreferredMinimum)
                        Minimum = _value;
                    else
                        Minimum = PreferredMinimum;

                    if (_value > PreferredMaximum)
                        Maximum = _value;
                    else
                        Maximum = PreferredMaximum;
                }

                // Fire event loop
                if (oldvalue!=_value)
                    ValueChanged.Invoke(this, EventArgs.Empty);
                
            }
        }

        float _preferredMin = 0;

        /// <summary>
        /// Preffered minimum value. If an attached controll scrolls to lower values, than Minimum is adjusted automatically.
        /// </summary>
        public float PreferredMinimum
        {
            get { return _preferredMin; }
            // Minimum becomes the lower of the preferred minimum and the current value, so the
            // value always stays inside the range.
            set { _preferredMin = value; if (value<_value) Minimum = value;else Minimum=_value; }
        }

        private float _preferredMax=100;

        /// <summary>
        /// Preffered maximum value. If an attached controll scrolls to bigger values, than Maximum is adjusted automatically.
        /// </summary>
        public float PreferredMaximum
        {
            get { return _preferredMax; }
            // Maximum becomes the higher of the preferred maximum and the current value.
            set { _preferredMax = value; if (value > _value) Maximum = value; else Maximum = _value; }
        }

    

        /// <summary>
        /// Upon event slider value has changed.
        /// </summary>
        public Event ValueChanged = new Event(true);

        /// <summary>
        /// Bounds slider value. If true, than the value of slider can't be bigger than Maximum and can't be lower than Minimum.
        /// </summary>
        public bool Bounded { get; set; }

        /// <summary>
        /// Vertical=true displays vertical scrollbar, Vertical=false Horizontal.
        /// </summary>
        public bool Vertical { get; set; }

        /// <summary>
        /// Thumbnail difference.
        /// </summary>
        float _thumbnaildiff;

        /// <summary>
        /// Timer ticks to wait before a held button starts repeating.
        /// </summary>
        int _delay;

        /// <summary>
        /// Thumbnail area at left-edge
        /// </summary>
        private float _layout_start;
        
        /// <summary>
        /// Entire thumbnail area.
        /// </summary>
        private float _layout_area;

        /// <summary>
        /// Current stumbnail location.
        /// </summary>
        private float _layout_location;

        /// <summary>
        /// Thumbnail size.
        /// </summary>
        private float _layout_thumbnailSize;

        /// <summary>
        /// Mouse position.
        /// </summary>
        private float _mpos;

        /// <summary>
        /// The handler is removed from the previous control before it is added to the new one, so a
        /// control is never subscribed twice.
        /// </summary>
        Control _attached;
        /// <summary>
        /// From attached control the attached scrollbar listenes to MouseWheel event.
        /// </summary>
        public Control AttachedToControl
        {
            get { return _attached; }
            set
            {
                if (_attached != null)
                    _attached.MouseWheel -= _attached_MouseWheel;
                _attached = value;
                if (_attached != null)
                    _attached.MouseWheel += _attached_MouseWheel;
            }
        }

        /// <summary>
        /// The wheel drives this bar only when the Shift state equals WheelShift. The scroll area
        /// sets it true for its horizontal bar and false for its vertical one.
        /// </summary>
        public bool WheelShift { get; set; }

        /// <summary>
        /// State of scrollbar.
        /// </summary>
        private ScrollbarState _state = ScrollbarState.None;
 
        public DyScrollBar()
        {
            DoubleBuffered = true;
            this.InitializeComponent();
            this.ButtonArea = 20;
            this.ViewArea = 20;
            this.SmallChange = 1;
            this.LargeViewProportion = 0.5f;
            // A standard wheel notch has a delta of 120, and 120 * 0.000833 ≈ 0.1, so one notch
            // scrolls about a tenth of ViewArea.
            this.WheelViewProportion = 0.000833f;
            this.Bounded = false;
            // The timer runs for the control's whole life. Ticks do nothing unless a button or
            // page area is held.
            this.tm_scroller.Start();
            this.GotFocus += DyScrollBar_GotFocus;
            BackColor = SumoSettings.ScrollbarColors.Col_Back;
        }

        /// <summary>
        /// Focus is passed to the attached control so that it keeps keyboard and wheel input.
        /// </summary>
        private void DyScrollBar_GotFocus(object sender, EventArgs e)
        {
            if(_attached!=null)
                _attached.Focus();
        }




        private void DyScrollBar_Paint(object sender, PaintEventArgs e)
        {
            // Drawing is done in horizontal coordinates. Vertical bars rotate and shift the
            // graphics, so "width" is always the long axis.
            var width = Vertical ? Height - 1 : Width - 1;
            var height = Vertical ? Width - 1 : Height - 1;
            Graphics g = e.Graphics;
            if (Vertical)
            {
                g.RotateTransform(90);
                g.TranslateTransform(0, -height);
            }

            // Calculate proportions.

            var coefficient = (Maximum - Minimum) / ViewArea;
            // Relative position from 0 to 1. With an empty range the thumb is drawn in the middle.
            var position = Maximum > Minimum ? (Value - Minimum) / (Maximum - Minimum) : 0.5f;

            // Set layout.

             _layout_area = width - 2 * ButtonArea;
            // Thumb size = area * ViewArea / (range + ViewArea). For example, area 400, range 60
            // and view 20 give coefficient 3, a thumb of 100 and 300 of travel.
            _layout_thumbnailSize = _layout_area / (coefficient + 1);
            _layout_area -= _layout_thumbnailSize;
            // _layout_start is the thumb centre at Minimum. These layout fields are also used for
            // hit-testing, so clicks use the last painted layout.
            _layout_start = ButtonArea + _layout_thumbnailSize / 2;
            _layout_location = _layout_start + position * _layout_area;

            // Draw edge arrows.

            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

            
            g.DrawLine(SumoSettings.ScrollbarColors.Pen_Arrow, ButtonArea * 0.4f, height * 0.5f, ButtonArea * 0.6f, height * 0.25f);
            g.DrawLine(SumoSettings.ScrollbarColors.Pen_Arrow, ButtonArea * 0.4f, height * 0.5f, ButtonArea * 0.6f, height * 0.75f);

            g.DrawLine(SumoSettings.ScrollbarColors.Pen_Arrow, width - ButtonArea * 0.4f, height * 0.5f, width - ButtonArea * 0.6f, height * 0.25f);
            g.DrawLine(SumoSettings.ScrollbarColors.Pen_Arrow, width - ButtonArea * 0.4f, height * 0.5f, width - ButtonArea * 0.6f, height * 0.75f);

            g.FillRectangle(SumoSettings.ScrollbarColors.Br_Thumb, _layout_location - _layout_thumbnailSize / 2, 0, _layout_thumbnailSize, height);

        }


        private void _attached_MouseWheel(object sender, MouseEventArgs e)
        {
            // Exactly one of WheelShift and Shift being set means the wheel belongs to the other
            // bar.
            if (WheelShift ^ ModifierKeys.HasFlag(Keys.Shift))
                return;
            if (ModifierKeys.HasFlag(Keys.Control))
                return;
            // A positive delta (wheel pushed away) lowers Value, scrolling toward the start.
            Value -= e.Delta * ViewArea * WheelViewProportion;
            this.Refresh();
        }

        private void DyScrollBar_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                _mpos = Vertical ? e.Y : e.X;
                _state = GetState(_mpos);

                if (_state == ScrollbarState.ThumbnailDrag)
                {
                    // Without thumb travel or a range, a drag cannot map the pointer to a value,
                    // so the press is ignored.
                    if (_layout_area > 0 && Maximum - Minimum > 0)
                    {
                        var calcpos = (_mpos - _layout_start) / _layout_area * (Maximum - Minimum) + Minimum;
                        // Keeps the offset between the grab point and the thumb centre, so the
                        // thumb does not jump to the pointer.
                        _thumbnaildiff = Value - (calcpos);
                    }
                    else
                        _state = ScrollbarState.None;
                }
                else
                {
                    // The first step applies at once. Five ticks then pass before the held button
                    // repeats.
                    _delay = 0;
                    tm_scroller_Tick(sender, e);
                    _delay = 5;
                }
            }
        }

        /// <summary>
        /// Reassigning the same Value after a drag applies the range stretch skipped during the
        /// drag without firing ValueChanged.
        /// </summary>
        private void DyScrollBar_MouseUp(object sender, MouseEventArgs e)
        {
            bool refresh = true;
            var retrostate = this._state;
            _state = ScrollbarState.None;
            if (retrostate == ScrollbarState.ThumbnailDrag)
                Value = _value;
            else
                refresh = false;
            if (refresh)
                Refresh();
        }

        private void DyScrollBar_MouseMove(object sender, MouseEventArgs e)
        {
            bool refresh = true;
            _mpos=Vertical?e.Y:e.X;
            if (_state == ScrollbarState.ThumbnailDrag)
            {
                
                if (_layout_area > 0 && Maximum > Minimum)
                {
                    var calcpos = (_mpos - _layout_start)/_layout_area*(Maximum-Minimum)+Minimum+_thumbnaildiff;
                    SetBoundedValue(calcpos);
                }
            }
            else
            {
                refresh = false;
            }

            if (refresh)
                Refresh();

        }

        private void tm_scroller_Tick(object sender, EventArgs e)
        {


            if (_delay > 0)
            {
                _delay--;
                return;
            }
            bool refresh = true;
            switch (_state)
            {
                // Arrow steps use the Value setter directly, so when Bounded is false they can go
                // past the range and stretch Minimum or Maximum.
                case ScrollbarState.ArrowIncrease:
                    Value += SmallChange;
                    break;
                case ScrollbarState.ArrowDecrease:
                    Value -= SmallChange;
                    break;
                case ScrollbarState.ViewAreaIncrease:
                    // Page scrolling stops once the thumb reaches the held pointer, because the
                    // hit state at that position changes.
                    if (GetState(_mpos) == _state)
                        this.SetBoundedValue(this.Value + this.ViewArea * LargeViewProportion);
                    else
                        refresh = false;
                    break;
                case ScrollbarState.ViewAreaDecrease:
                    if (GetState(_mpos) == _state)
                        this.SetBoundedValue(Value - ViewArea * LargeViewProportion);
                    else
                        refresh = false;
                    break;
                default:
                    refresh = false;
                    break;
            }
            if (refresh)
                Refresh();
        }

        /// <summary>
        /// Arrow zones are tested first, then the sides of the last painted thumb. Anything left
        /// over is the thumb itself.
        /// </summary>
        private ScrollbarState GetState(float mpos)
        {
            float width = Vertical ? this.Height - 1 : this.Width - 1;
            if (mpos < ButtonArea) return ScrollbarState.ArrowDecrease;
            if (mpos > width - ButtonArea) return ScrollbarState.ArrowIncrease;
            if (mpos < _layout_location - _layout_thumbnailSize / 2) return ScrollbarState.ViewAreaDecrease;
            if (mpos > _layout_location + _layout_thumbnailSize / 2) return ScrollbarState.ViewAreaIncrease;
            return ScrollbarState.ThumbnailDrag;
        }


        /// <summary>
        /// Clamps to the current range whatever Bounded is set to.
        /// </summary>
        public void SetBoundedValue(float value)
        {
            if (value > this.Maximum) value = this.Maximum;
            if (value < this.Minimum) value = this.Minimum;
            this.Value = value;
        }

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Timer tm_scroller;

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
            this.components = new System.ComponentModel.Container();
            this.tm_scroller = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // tm_scroller
            // 
            this.tm_scroller.Tick += new System.EventHandler(this.tm_scroller_Tick);
            // 
            // DyScrollBar
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "DyScrollBar";
            this.Size = new System.Drawing.Size(459, 20);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.DyScrollBar_Paint);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.DyScrollBar_MouseDown);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.DyScrollBar_MouseMove);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.DyScrollBar_MouseUp);
            this.ResumeLayout(false);

        }

    }
}
