/*
 * Draws and drives a scroll bar that can lie horizontally or vertically. Each paint works out the
 * thumb layout from Value, Minimum, Maximum and ViewArea and caches it, and the mouse handlers use
 * that cached layout to hit-test and to turn positions back into values. Arrow and track presses
 * are repeated by a timer that steps Value while the press state is held, and dragging moves the
 * thumb through SetBoundedValue. Minimum and Maximum follow the preferred range but widen to
 * include Value, except during a thumb drag. Wheel input on an attached control also scrolls, and
 * each change of Value raises ValueChanged.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using AlriBex.Support;

#nullable enable
namespace SumoGUITools.Controls
{
    public class DyScrollBar : UserControl
    {
        /// <summary>
        /// Current press mode, set on left mouse down and reset to None on mouse up; the timer and
        /// mouse-move handlers act on it.
        /// </summary>
        private ScrollbarState _state = ScrollbarState.None;

        private float _value = 0;

        private float _preferredMin = 0;
        private float _preferredMax = 100;

        /// <summary>
        /// Offset between Value and the value under the cursor when a drag starts, so the thumb
        /// keeps its grip point instead of jumping to centre on the cursor.
        /// </summary>
        private float _thumbnaildiff = 0f;
        /// <summary>
        /// Timer ticks to skip before auto-repeat begins; MouseDown sets it to 5 after taking the
        /// first step at once.
        /// </summary>
        private int _delay = 0;

        //Layout
        private float _layout_start;
        /// <summary>
        /// Layout cached by the last paint, in pixels along the scroll axis: _layout_start is the
        /// thumb centre at Minimum, _layout_area is how far that centre can travel,
        /// _layout_location is the current centre and _layout_thumbnailSize is the thumb length.
        /// </summary>
        private float _layout_area;
        private float _layout_location;
        private float _layout_thumbnailSize;

        /// <summary>
        /// Last mouse coordinate along the scroll axis: Y when vertical, X otherwise.
        /// </summary>
        private float _mpos = 0;
        private Control? _attached = null;

        private IContainer? components = null;
        private System.Windows.Forms.Timer tm_scroller;

        /// <summary>
        /// Pixel length of each arrow button at the two ends of the bar.
        /// </summary>
        public float ButtonArea { get; set; } = 20f;

        public float MinimumThumbnailSize { get; set; } = 10;

        /// <summary>
        /// Effective range, written only by the setters of Value, PreferredMinimum and
        /// PreferredMaximum.
        /// </summary>
        public float Minimum { get; protected set; }
        public float Maximum { get; protected set; }

        /// <summary>
        /// Amount of value visible at once; it sets the thumb size relative to the range and scales
        /// track steps and wheel steps.
        /// </summary>
        public float ViewArea { get; set; }

        public float LargeViewProportion { get; set; }

        /// <summary>
        /// Wheel scroll per unit of wheel delta, as a fraction of ViewArea; at 1/1200 a 120-delta
        /// notch moves ViewArea / 10.
        /// </summary>
        public float WheelViewProportion { get; set; }

        public float SmallChange { get; set; }

        public Event ValueChanged = new Event(true);

        /// <summary>
        /// When Bounded, the value is clamped to [Minimum, Maximum] first. Outside a drag, Minimum
        /// becomes min(value, PreferredMinimum) and Maximum becomes max(value, PreferredMaximum).
        /// For example, with a preferred range of 0–100 and Bounded false, setting 150 makes
        /// Maximum 150, and setting 50 afterwards restores it to 100. ValueChanged fires only when
        /// the stored value actually changes.
        /// </summary>
        public float Value
        {
            get => _value;
            set
            {
                float oldValue = _value;

                if (this.Bounded)
                {
                    if (value > this.Maximum)
                    {
                        value = this.Maximum;
                    }

                    if (value < this.Minimum)
                    {
                        value = this.Minimum;
                    }
                }

                if (float.IsNaN(value))
                {
                    throw new InvalidOperationException("Can't set scrollbar value to NaN");
                }


                _value = value;

                if (_state != ScrollbarState.ThumbnailDrag)
                {
                    if (_value < PreferredMinimum)
                    {
                        this.Minimum = _value;
                    }
                    else
                    {
                        this.Minimum = this.PreferredMinimum;
                    }

                    if (_value > PreferredMaximum)
                    {
                        this.Maximum = _value;
                    }
                    else
                    {
                        this.Maximum = this.PreferredMaximum;
                    }
                }

                if (oldValue != _value)
                {
                    this.ValueChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// The effective Minimum becomes the smaller of the new preferred value and the current
        /// value, so the current value always stays inside the range.
        /// </summary>
        public float PreferredMinimum
        {
            get => this._preferredMin; set
            {
                this._preferredMin = value;
                if (value < this._value)
                {
                    this.Minimum = value;
                }
                else
                {
                    this.Minimum = this._value;
                }
            }
        }

        /// <summary>
        /// The effective Maximum becomes the larger of the new preferred value and the current
        /// value.
        /// </summary>
        public float PreferredMaximum
        {
            get => _preferredMax; set
            {
                this._preferredMax = value;
                if (value > this._value)
                {
                    this.Maximum = value;
                }
                else
                {
                    this.Maximum = this._value;
                }
            }
        }

        /// <summary>
        /// When true, the Value setter clamps; when false, an out-of-range value widens Minimum or
        /// Maximum instead.
        /// </summary>
        public bool Bounded { get; set; }

        public bool Vertical { get; set; }

        /// <summary>
        /// Moves the wheel subscription from the previous control to the new one, so that only one
        /// control is hooked at a time.
        /// </summary>
        public Control? AttachedToControl
        {
            get { return _attached; }
            set
            {
                if (_attached != null)
                {
                    _attached.MouseWheel -= this.Attached_MouseWheel;
                }

                _attached = value;

                if (_attached != null)
                {
                    _attached.MouseWheel += this.Attached_MouseWheel;
                }
            }
        }

        /// <summary>
        /// Wheel scrolling applies only when the Shift key state equals this flag.
        /// </summary>
        public bool WheelShift { get; set; }

        public DyScrollBar()
        {
            DoubleBuffered = true;
            InitializeComponent();


            this.ButtonArea = 20;
            this.ViewArea = 20;
            this.SmallChange = 1;
            this.LargeViewProportion = 0.5f;
            this.WheelViewProportion = 1.0f / 1200.0f;
            this.Bounded = false;
            // The repeat timer runs for the whole life of the control; ticks do nothing while the
            // state is None.
            this.tm_scroller.Start();

            this.GotFocus += DyScrollBar_GotFocus;
            this.BackColor = ColorTheme.ScrollbarColors.Col_Back;
        }

        /// <summary>
        /// Passes focus on to the attached control, so keyboard input keeps going there.
        /// </summary>
        private void DyScrollBar_GotFocus(object? sender, EventArgs e)
        {
            if (this._attached != null)
            {
                this._attached.Focus();
            }
        }

        /// <summary>
        /// Drawing is done in horizontal coordinates, and a vertical bar is rotated 90° and shifted
        /// so the same code applies. real_width is the length along the axis and fake_height the
        /// thickness. Thumb length = track / (range / ViewArea + 1), never less than
        /// MinimumThumbnailSize. Example: length 219 with ButtonArea 20 gives a track of 179; with
        /// range 100 and ViewArea 100 the thumb is 89.5, the start is 64.75, and Value at 50% puts
        /// the centre at 109.5. An empty range puts the thumb in the middle.
        /// </summary>
        private void DyScrollBar_Paint(object? sender, PaintEventArgs e)
        {
            float real_width = this.Vertical ? (this.Height - 1) : (this.Width - 1);
            float fake_height = this.Vertical ? (this.Width - 1) : (this.Height - 1);

            Graphics g = e.Graphics;

            if (this.Vertical)
            {
                g.RotateTransform(90);
                g.TranslateTransform(0, -fake_height);
            }

            float sum_val_view = (this.Maximum - this.Minimum) / this.ViewArea;
            float rel_val = this.Maximum > this.Minimum ? (this.Value - this.Minimum) / (this.Maximum - this.Minimum) : 0.5f;

            float area = real_width - 2 * this.ButtonArea;
            this._layout_thumbnailSize = Math.Max(area / (sum_val_view + 1), this.MinimumThumbnailSize);
            this._layout_area = area - this._layout_thumbnailSize;
            this._layout_start = this.ButtonArea + this._layout_thumbnailSize / 2;
            this._layout_location = this._layout_start + rel_val * this._layout_area;

            g.SmoothingMode = SmoothingMode.AntiAlias;

            // Two chevrons are drawn at each end for the arrow buttons, then the thumb.
            g.DrawLine(ColorTheme.ScrollbarColors.Pen_Arrow, (ButtonArea * 0.4f), fake_height * 0.50f, (ButtonArea * 0.6f), (fake_height * 0.25f));
            g.DrawLine(ColorTheme.ScrollbarColors.Pen_Arrow, (ButtonArea * 0.4f), fake_height * 0.50f, (ButtonArea * 0.6f), (fake_height * 0.75f));
            g.DrawLine(ColorTheme.ScrollbarColors.Pen_Arrow, real_width - (ButtonArea * 0.4f), fake_height * 0.50f, real_width - (ButtonArea * 0.6f), (fake_height * 0.25f));
            g.DrawLine(ColorTheme.ScrollbarColors.Pen_Arrow, real_width - (ButtonArea * 0.4f), fake_height * 0.50f, real_width - (ButtonArea * 0.6f), (fake_height * 0.75f));
            g.FillRectangle(ColorTheme.ScrollbarColors.Br_Thumb, _layout_location - (_layout_thumbnailSize / 2), 0, _layout_thumbnailSize, fake_height);
        }

        /// <summary>
        /// Ignored when the Shift state differs from WheelShift or when Ctrl is held. A positive
        /// delta (wheel up) lowers Value, which is clamped only if Bounded.
        /// </summary>
        private void Attached_MouseWheel(object? sender, MouseEventArgs e)
        {
            if ((this.WheelShift ^ ModifierKeys.HasFlag(Keys.Shift)))
            {
                return;
            }


            if (ModifierKeys.HasFlag(Keys.Control))
            {
                return;
            }

            Value -= e.Delta * this.ViewArea * this.WheelViewProportion;
            Refresh();
        }

        /// <summary>
        /// On a thumb hit, records the grip offset using the inverse of the paint mapping; if there
        /// is no travel or the range is empty, the drag is cancelled. Any other hit runs one tick
        /// right away with no delay, then sets a delay of five ticks before auto-repeat starts.
        /// </summary>
        private void DyScrollBar_MouseDown(object? sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {

                _mpos = Vertical ? e.Y : e.X;
                this._state = this.GetState(this._mpos);

                if (this._state == ScrollbarState.ThumbnailDrag)
                {
                    if (this._layout_area > 0 && (this.Maximum - this.Minimum) > 0)
                    {
                        float insertedValue = (this._mpos - this._layout_start) / this._layout_area * (this.Maximum - this.Minimum) + this.Minimum;
                        this._thumbnaildiff = this.Value - insertedValue;
                    }
                    else
                    {
                        this._state = ScrollbarState.None;
                    }
                }
                else
                {
                    this._delay = 0;
                    tm_scroller_Tick(sender, e);
                    this._delay = 5;
                }

            }
        }

        private void DyScrollBar_MouseUp(object? sender, MouseEventArgs e)
        {
            bool refresh = true;
            ScrollbarState oldState = this._state;
            this._state = ScrollbarState.None;

            // Assigning Value to itself after leaving drag state lets the setter recompute Minimum
            // and Maximum, which were frozen during the drag.
            if (oldState == ScrollbarState.ThumbnailDrag)
            {
                this.Value = _value;
            }
            else
            {
                refresh = false;
            }

            if (refresh)
            {
                this.Refresh();
            }
        }

        /// <summary>
        /// During a drag, maps the cursor back to a value, adds the grip offset and clamps it to
        /// the current range.
        /// </summary>
        private void DyScrollBar_MouseMove(object? sender, MouseEventArgs e)
        {
            bool refresh = true;
            this._mpos = Vertical ? e.Y : e.X;
            if (this._state == ScrollbarState.ThumbnailDrag)
            {
                if (this._layout_area > 0 && this.Maximum > this.Minimum)
                {
                    this.SetBoundedValue(((this._mpos - this._layout_start) / this._layout_area) * (this.Maximum - this.Minimum) + this.Minimum + this._thumbnaildiff);
                }
            }
            else
            {
                refresh = false;
            }

            if (refresh)
            {
                this.Refresh();
            }

        }


        /// <summary>
        /// Arrow states step by SmallChange through Value, clamped only if Bounded. Track states
        /// step by a fraction of ViewArea and stop once the thumb reaches the cursor, because
        /// GetState then stops returning the same zone.
        /// </summary>
        private void tm_scroller_Tick(object? sender, EventArgs e)
        {
            if (this._delay > 0)
            {
                this._delay--;
                return;
            }

            bool refresh = true;

            switch (this._state)
            {
                case ScrollbarState.ArrowIncrease:
                    this.Value += this.SmallChange;
                    break;
                case ScrollbarState.ArrowDecrease:
                    this.Value -= this.SmallChange;
                    break;
                case ScrollbarState.ViewAreaIncrease:
                    if (this.GetState(this._mpos) == this._state)
                    {
                        this.SetBoundedValue(this.Value + this.ViewArea * this.LargeViewProportion);
                    }
                    else
                    {
                        refresh = false;
                    }
                    break;
                case ScrollbarState.ViewAreaDecrease:
                    if (this.GetState(this._mpos) == this._state)
                    {
                        this.SetBoundedValue(this.Value - this.ViewArea * this.LargeViewProportion);
                    }
                    else
                    {
                        refresh = false;
                    }

                    break;

                default: refresh = false; break;
            }

            if (refresh)
            {
                this.Refresh();
            }
        }

        /// <summary>
        /// Checks the arrow zones first, then the track on either side of the thumb, using the
        /// layout from the last paint; anything left over is the thumb.
        /// </summary>
        private ScrollbarState GetState(float mpos)
        {
            float real_width = this.Vertical ? (this.Height - 1) : (this.Width - 1);

            if (mpos < this.ButtonArea)
            {
                return ScrollbarState.ArrowDecrease;
            }

            if (mpos > (real_width - this.ButtonArea))
            {
                return ScrollbarState.ArrowIncrease;
            }

            if (mpos < (this._layout_location - (this._layout_thumbnailSize / 2)))
            {
                return ScrollbarState.ViewAreaDecrease;
            }

            if (mpos > (this._layout_location + (this._layout_thumbnailSize / 2)))
            {
                return ScrollbarState.ViewAreaIncrease;
            }

            return ScrollbarState.ThumbnailDrag;
        }

        /// <summary>
        /// Clamps to the current Minimum and Maximum whether or not Bounded is set, then assigns
        /// through Value.
        /// </summary>
        public void SetBoundedValue(float value)
        {
            if (value > this.Maximum)
            {
                value = this.Maximum;
            }

            if (value < this.Minimum)
            {
                value = this.Minimum;
            }

            this.Value = value;
        }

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
            this.components = new Container();
            this.tm_scroller = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            this.tm_scroller.Tick += new EventHandler(this.tm_scroller_Tick);
            this.AutoScaleDimensions = new SizeF(8F, 16F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Name = "DyScrollBar";
            this.Size = new Size(459, 20);
            this.Paint += new PaintEventHandler(this.DyScrollBar_Paint);
            this.MouseDown += new MouseEventHandler(this.DyScrollBar_MouseDown);
            this.MouseMove += new MouseEventHandler(this.DyScrollBar_MouseMove);
            this.MouseUp += new MouseEventHandler(this.DyScrollBar_MouseUp);
            this.ResumeLayout(false);
        }

        private enum ScrollbarState
        {
            None,
            ArrowDecrease,
            ArrowIncrease,
            ViewAreaDecrease,
            ViewAreaIncrease,
            ThumbnailDrag
        }
    }
}
