/*
 * Scrollable panel that scrolls by moving its child controls rather than through the built-in
 * Panel scrolling. A custom vertical bar is docked on the right, and a horizontal bar sits in a
 * split container docked along the bottom. UpdateScrollbar measures the children, sizes each bar's
 * range and hides a bar when the content fits. The bars' ValueChanged handlers shift every child
 * by the change in value and record the running offset in _autoVerticalVal or _autoHorizontalVal.
 * UpdateScrollbar adds those offsets back, so extents are measured in unscrolled coordinates.
 * Resizing and the Auto* setters both trigger a recalculation.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Sumo.GUI.Basic.ScrollBars;
using Sumo.Support.DataManipulation;

namespace Sumo.GUI.Basic.Panels
{
    /// <summary>
    /// Used as a tab page through ITCPage: the page control is the panel itself, and the page text
    /// is the panel's Text.
    /// </summary>
    class DyScrollArea : Panel, ITCPage
    {


        #region ITCPage Members

        public Control ITCPage_Control
        {
            get { return this; }
        }

        public Image ITCPage_Icon { get; set; }

        public string ITCPage_Text
        {
            get
            {
                return this.Text;
            }
            set
            {
                this.Text = value;
            }
        }

        public Color ITCPage_Color { get; set; } = SumoSettings.CommonColors.Col_Back;
        public bool ITCPage_Enabled { get; set; } = true;

        #endregion

        public DyScrollBar VerticalScrollBar
        {
            get { return vbar; }
        }

        public DyScrollBar HorizontalScrollBar
        {
            get { return hbar; }
        }


        /// <summary>
        /// Corner radius used for the top and bottom padding and for the minimum size of the bottom
        /// strip's second panel. It stays 0 here, so that padding is 0.
        /// </summary>
        int _radius = 0;
        bool _showscroll;
        public bool ShowScrollbars
        {
            get { return _showscroll; }
            set
            {
                // The field is set before anything is laid out, so the getter reflects the request
                // even if one of the calls below throws.
                _showscroll = value;
                if (_showscroll)
                {
                    Padding = new Padding(0, _radius, 0, 0);
                    
                    sc_bottom.Show();
                    vbar.Show();
                    // Putting the splitter at the vertical bar's left edge keeps the horizontal
                    // bar from running under the vertical bar. Making the strip as tall as the
                    // vertical bar is wide gives both bars the same thickness.
                    sc_bottom.Panel2MinSize = _radius / 2;
                    sc_bottom.SplitterDistance=sc_bottom.Width-vbar.Width;
                    sc_bottom.Height = vbar.Width;
                }
                else
                {
                    // With the bars hidden, the bottom is padded as well, so content keeps the
                    // same gap at the top and bottom.
                    Padding = new Padding(0, _radius, 0, _radius);
                    sc_bottom.Hide();
                    vbar.Hide();
                }

            }
        }

        /// <summary>
        /// Scroll offset already applied to the children, in pixels. The change between this and
        /// the bar's new value is what gets subtracted from each child's Top.
        /// </summary>
        int _autoVerticalVal = 0;
        bool _autoVertical = false;
        /// <summary>
        /// Automaticly scrollbar settings acording to contains. Overwrites scroll settings.
        /// </summary>
        public bool AutoVertical
        {
            get { return _autoVertical; }
            set
            {
                // Setting the current value again does nothing, so the wheel handler is not
                // re-attached and no recalculation happens.
                if (value == _autoVertical)
                    return;
                _autoVertical = value;
                if (_autoVertical)
                {
                    vbar.Bounded = true;
                    vbar.PreferredMinimum = 0;

                    // Attaching the bar lets the mouse wheel over this panel scroll it. The offset
                    // is reset before the recalculation so the content is measured from its
                    // current positions.
                    vbar.AttachedToControl = this;
                    _autoVerticalVal = 0;
                    DyPanel_Resize(this, EventArgs.Empty);
                }
                else
                {
                    // Detaching removes the wheel handler, so this panel no longer drives the bar.
                    vbar.AttachedToControl = null;
                    vbar.Hide();
                }

            }
        }

        int _autoHorizontalVal = 0;
        bool _autoHorizontal = false;
        /// <summary>
        /// Automaticly scroll settings according to contains. Overwrites scroll settings.
        /// </summary>
        public bool AutoHorizontal
        {
            get { return _autoHorizontal; }
            set
            {
                if (value == _autoHorizontal)
                    return;
                _autoHorizontal = value;
                if (_autoHorizontal)
                {
                    hbar.Bounded = true;
                    hbar.PreferredMinimum = 0;

                    hbar.AttachedToControl = this;
                    _autoHorizontalVal = 0;
                    DyPanel_Resize(this, EventArgs.Empty);
                }
                else
                {
                    hbar.AttachedToControl = null;
                    hbar.Hide();
                }
            }
        }

        /// <summary>
        /// Setting this only records the offset and recalculates the bars. It does not move any
        /// child, so the value must match the offset the children already have.
        /// </summary>
        public int AutoVerticalVal
        {
            get { return _autoVerticalVal; }
            set { _autoVerticalVal = value; DyPanel_Resize(this, EventArgs.Empty); }
        }
        public int AutoHorizontalVal
        {
            get { return _autoHorizontalVal; }
            set { _autoHorizontalVal = value; DyPanel_Resize(this, EventArgs.Empty); }
        }

        /// <summary>
        /// Extra space kept above the topmost child and below the bottommost child when the
        /// vertical range is computed.
        /// </summary>
        protected int _autoVerticalMarginTop = 5, _autoVerticalMarginBottom = 5;

        public DyScrollArea()
        {
            InitializeComponent();
            // Brings the vertical bar to the front so it draws above the bottom strip where they
            // overlap.
            vbar.BringToFront();

            BackColor = SumoSettings.CommonColors.Col_Back;

            Resize += DyPanel_Resize;
            // Registers the handlers that translate bar movement into child movement.
            vbar.ValueChanged.RegisterPermanent(vbar_ValueChanged);
            hbar.ValueChanged.RegisterPermanent(hbar_ValueChanged);
            // AutoVertical starts as false, so this runs the setter and the first layout.
            // AutoHorizontal is already false, so the next line changes nothing.
            AutoVertical = true;
            AutoHorizontal = false;
        }

        private void hbar_ValueChanged(object sender, EventArgs e)
        {
            if (AutoHorizontal)
            {
                SuspendLayout();
                int newvalue = (int)hbar.Value;
                // Only the change since the last call is applied. For example, going from offset
                // 10 to value 30 moves each child 20 pixels left.
                int di = newvalue - _autoHorizontalVal;
                _autoHorizontalVal = newvalue;
                // This loop goes through every entry in Controls with no filter, so it runs over
                // the bars and the bottom strip too.
                foreach (Control c in Controls)
                {
                    c.Left -= di;
                }
                ResumeLayout();
            }
        }

        private void vbar_ValueChanged(object sender, EventArgs e)
        {
            if (AutoVertical)
            {
                SuspendLayout();
                int newvalue = (int)vbar.Value;
                // Same scheme as the horizontal handler: going from offset 0 to value 40 gives di
                // = 40, and each child's Top drops by 40.
                int di = newvalue - _autoVerticalVal;
                _autoVerticalVal = newvalue;
                foreach (Control c in Controls)
                {
                    c.Top -= di;
                }
                ResumeLayout();
            }
        }


        /// <summary>
        /// Repaints the panel area straight away, without invalidating the children, whenever the
        /// built-in Scroll event fires.
        /// </summary>
        private void DyPanel_Scroll(object sender, ScrollEventArgs e)
        {
            Invalidate(false);
            this.Update();
        }

        /// <summary>
        /// Any exception from the recalculation is logged and shown in a message box instead of
        /// escaping the Resize event.
        /// </summary>
        private void DyPanel_Resize(object sender, EventArgs e)
        {
            try
            {
                UpdateScrollbar();
            }
            catch (Exception ex)
            {
                GSE.Logger.LogError("GUI_OPERATION", "Resize Error");
                GSE.Logger.LogException(ex);
                Sumo.Support.Logging.SumoMessageBox.Show(
                    "Resize error occured. Please send the log to help@vendor.example (logs are found at View->Directories->Logs)");
            }
        }


        /// <summary>
        /// Computes both bars' ranges from the children's extents and the space the bars leave
        /// free. It is called from the resize handler, from the Auto* setters and from the
        /// AutoVerticalVal and AutoHorizontalVal setters.
        /// </summary>
        public void UpdateScrollbar()
        {
            
            // Re-adding the bars and the strip, then bringing them to the front, keeps them on top
            // of any children added since the last call.
            this.Controls.Add(vbar);
            this.Controls.Add(sc_bottom);
            sc_bottom.Panel1.Controls.Add(hbar);
            sc_bottom.BringToFront();
            vbar.BringToFront();

            // The usable width stops at the vertical bar when that bar may be shown. The usable
            // height excludes the bottom strip when it may be shown.
            int width = (AutoVertical||vbar.Visible) ? vbar.Left : this.Width;
            int height = (AutoHorizontal || sc_bottom.Visible) ? this.Height - sc_bottom.Height : this.Height;

            height = height - (Padding.Top - Padding.Bottom);
            

            if (AutoVertical)
            {

                
                // top starts at 0, so it only goes negative, which happens when content has been
                // scrolled or placed above the panel's top edge.
                int bottom = 0;
                int top = 0;
                foreach (Control c in this.Controls)
                {
                    if (c != hbar && c != vbar && c!=sc_bottom)
                    {
                        if (c.Top + c.Height > bottom)
                            bottom = c.Top + c.Height;
                        if (c.Top < top)
                            top = c.Top;
                    }
                }
                // Adding back the current offset turns the scrolled positions into unscrolled
                // ones. For example, a child at Top 0 with Height 500, offset 0 and margins of 5
                // gives top = -5 and bottom = 505.
                top = top + _autoVerticalVal - _autoVerticalMarginTop;
                bottom = bottom + _autoVerticalVal + _autoVerticalMarginBottom;
                // When everything fits, the value is reset to 0. If the value changes,
                // ValueChanged fires and the children are shifted back to offset 0 before the bar
                // is hidden.
                if (bottom - top <= height)
                {
                    vbar.Value = 0;
                    vbar.PreferredMaximum = 0;
                    vbar.Hide();
                }
                else
                {
                    // With a usable height of 200 and the example above, the view area is 200,
                    // PreferredMaximum is 305 and PreferredMinimum is -5. The value is then
                    // clamped to the new maximum.
                    vbar.ViewArea = height;

                    vbar.PreferredMaximum = bottom - height;
                    vbar.PreferredMinimum = top;
                    if (vbar.Value > vbar.PreferredMaximum)
                        vbar.Value = vbar.PreferredMaximum;
                    vbar.Show();
                }
            }
            if (AutoHorizontal)
            {
                
                // Only the right edge is measured horizontally. There are no margins, and the
                // minimum stays at the 0 set when AutoHorizontal was enabled.
                int far = 0;

                foreach (Control c in this.Controls)
                {
                    if (c != hbar && c != vbar && c != sc_bottom)
                    {
                        if (c.Left + c.Width > far)
                            far = c.Left + c.Width;
                    }
                }
                // For example, a child reaching x = 600 with offset 0 and a usable width of 400
                // gives PreferredMaximum = 200.
                far = far + _autoHorizontalVal;
                if (far <= width)
                {
                    hbar.Value = 0;
                    hbar.PreferredMaximum = 0;
                    hbar.Hide();
                }
                else
                {
                    hbar.ViewArea = width;

                    hbar.PreferredMaximum = far - width;
                    if (hbar.Value > hbar.PreferredMaximum)
                        hbar.Value = hbar.PreferredMaximum;
                    hbar.Show();
                }
            }
        }

        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Bottom strip docked along the panel's bottom edge. Its first panel holds the horizontal
        /// bar, and it starts hidden.
        /// </summary>
        private System.Windows.Forms.SplitContainer sc_bottom;
        private Sumo.GUI.Basic.ScrollBars.DyScrollBar hbar;
        private Sumo.GUI.Basic.ScrollBars.DyScrollBar vbar;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer setup. It creates the hidden bottom strip with the horizontal bar docked inside
        /// it and the vertical bar docked on the right, and it wires the Scroll event to
        /// DyPanel_Scroll.
        /// </summary>
        private void InitializeComponent()
        {
            this.sc_bottom = new System.Windows.Forms.SplitContainer();
            this.hbar = new Sumo.GUI.Basic.ScrollBars.DyScrollBar();
            this.vbar = new Sumo.GUI.Basic.ScrollBars.DyScrollBar();
            ((System.ComponentModel.ISupportInitialize)(this.sc_bottom)).BeginInit();
            this.sc_bottom.Panel1.SuspendLayout();
            this.sc_bottom.SuspendLayout();
            this.SuspendLayout();
            // 
            // sc_bottom
            // 
            this.sc_bottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.sc_bottom.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
            this.sc_bottom.IsSplitterFixed = true;
            this.sc_bottom.Location = new System.Drawing.Point(0, 0);
            this.sc_bottom.Name = "sc_bottom";
            // 
            // sc_bottom.Panel1
            // 
            this.sc_bottom.Panel1.Controls.Add(this.hbar);
            this.sc_bottom.Size = new System.Drawing.Size(180, 100);
            this.sc_bottom.SplitterDistance = 101;
            this.sc_bottom.SplitterWidth = 1;
            this.sc_bottom.TabIndex = 0;
            this.sc_bottom.Visible = false;
            // 
            // hbar
            // 
            this.hbar.AttachedToControl = null;
            this.hbar.Bounded = true;
            this.hbar.ButtonArea = 20F;
            this.hbar.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.hbar.LargeViewProportion = 0.5F;
            this.hbar.Location = new System.Drawing.Point(0, 80);
            this.hbar.Name = "hbar";
            this.hbar.PreferredMaximum = 100F;
            this.hbar.PreferredMinimum = 0F;
            this.hbar.Size = new System.Drawing.Size(101, 20);
            this.hbar.SmallChange = 1F;
            this.hbar.TabIndex = 0;
            this.hbar.Value = 0F;
            this.hbar.Vertical = false;
            this.hbar.ViewArea = 20F;
            this.hbar.WheelShift = true;
            this.hbar.WheelViewProportion = 0.000833F;
            // 
            // vbar
            // 
            this.vbar.AttachedToControl = null;
            this.vbar.Bounded = true;
            this.vbar.ButtonArea = 20F;
            this.vbar.Dock = System.Windows.Forms.DockStyle.Right;
            this.vbar.LargeViewProportion = 0.5F;
            this.vbar.Location = new System.Drawing.Point(180, 0);
            this.vbar.Name = "vbar";
            this.vbar.PreferredMaximum = 100F;
            this.vbar.PreferredMinimum = 0F;
            this.vbar.Size = new System.Drawing.Size(20, 100);
            this.vbar.SmallChange = 1F;
            this.vbar.TabIndex = 0;
            this.vbar.Value = 0F;
            this.vbar.Vertical = true;
            this.vbar.ViewArea = 20F;
            this.vbar.WheelShift = false;
            this.vbar.WheelViewProportion = 0.000833F;
            // 
            // DyScrollArea
            // 
            this.Controls.Add(this.sc_bottom);
            this.Controls.Add(this.vbar);
            this.Scroll += new System.Windows.Forms.ScrollEventHandler(this.DyPanel_Scroll);
            this.sc_bottom.Panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.sc_bottom)).EndInit();
            this.sc_bottom.ResumeLayout(false);
            this.ResumeLayout(false);

        }
    }
}
