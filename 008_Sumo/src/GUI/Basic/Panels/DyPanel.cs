/*
 * A panel that hosts a custom vertical scroll bar docked on the right and a horizontal one inside
 * a split container along the bottom. With AutoVertical on, each resize finds the lowest bottom
 * edge among the content controls and sets the vertical bar's range to how far that overflows the
 * panel, hiding the bar when everything fits. Moving the bar then shifts every child by the change
 * in value. _autoVerticalVal holds the offset already applied, so the resize and scroll handlers
 * must agree on it. The panel also serves as its own ITCPage, so it can be a tab page.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Sumo.Support.DataManipulation;
using Sumo.GUI.Basic.ScrollBars;
using AlriBex.Support;
using static Sumo.GSE;

namespace Sumo.GUI.Basic.Panels
{
  /// <summary>
  /// Dynamic panel with custom scroll bars
  /// </summary>
  internal class DyPanel : Panel, ITCPage
  {
    /// <summary>
    /// Scroll offset in pixels already applied to the children by vbar_ValueChanged; DyPanel_Resize
    /// adds it back to recover the unscrolled content height.
    /// </summary>
    int _autoVerticalVal = 0;

    private bool _autoVertical = false;

    private IContainer components;
    private SplitContainer sc_bottom;
    private DyScrollBar hbar;
    private DyScrollBar vbar;

    public Color ITCPage_Color { get; set; } = SumoSettings.CommonColors.Col_Back;
    public bool ITCPage_Enabled { get; set; } = true;

    public Control ITCPage_Control { get { return this; } }

    public Image ITCPage_Icon { get { return null; } }

    public string ITCPage_Text
    {
      get { return this.Text; }
      set { this.Text = value; }
    }

    /// <summary>
    /// The vertical scrollbar
    /// </summary>
    public DyScrollBar VerticalScrollBar { get { return this.vbar; } }

    /// <summary>
    /// The horizontal scroll bar
    /// </summary>
    public DyScrollBar HorizontalScrollBar { get { return this.hbar; } }

    private bool _showscroll;
    /// <summary>
    /// Should the scroll bars be shown
    /// </summary>
    public bool ShowScrollbars
    {

      get { return _showscroll; }

      set
      {
        _showscroll = value;
        if (_showscroll)
        {
          sc_bottom.Show();
          vbar.Show();
          sc_bottom.Panel2MinSize = vbar.Width;
          // Leaves a right-hand gap in the bottom strip as wide as the vertical bar, so the
          // horizontal bar ends where the vertical one begins; width 180, bar 20 and splitter 1
          // give a distance of 159.
          sc_bottom.SplitterDistance = sc_bottom.Width - vbar.Width - sc_bottom.SplitterWidth;
          sc_bottom.Height = vbar.Width;
        }
        else
        {
          sc_bottom.Hide();
          vbar.Hide();
        }
      }
    }

    public bool AutoVertical
    {
      get { return this._autoVertical; }
      set
      {
        // Returning early keeps a repeated set from zeroing the offset while the children are
        // still shifted.
        if (value == this._autoVertical) return;
        this._autoVertical = value;
        if (this._autoVertical)
        {
          vbar.Bounded = true;
          vbar.PreferredMinimum = 0;
          vbar.AttachedToControl = this;
          this._autoVerticalVal = 0;
          // Runs the resize logic directly so the range and visibility are right at once, not at
          // the next resize.
          DyPanel_Resize(this, EventArgs.Empty);
        } else
        {
          vbar.AttachedToControl = null;
          vbar.Hide();
        }
      }
    }

    /// <summary>
    /// Constructor
    /// </summary>
    public DyPanel()
    {
      InitializeComponent();

      vbar.BringToFront();

      this.DoubleBuffered = true;
      this.Resize += DyPanel_Resize;

      // Scroll value changes drive the child offsetting in vbar_ValueChanged.
      vbar.ValueChanged.RegisterPermanent(vbar_ValueChanged);
    }

    void DyPanel_Scroll(object sender, ScrollEventArgs e)
    {
      this.Invalidate(false);
      this.Update();
    }

    void DyPanel_Resize(object sender, EventArgs e)
    {
      Logger.LogDebug("GUI_OPERATION", "RESIZE: dypanel " + this.Name);
      try
      {


        if (this.AutoVertical )
        {
          int height = 0;
          // Only content controls count, not the bars or their container; c.Top already includes
          // the current scroll shift, which is why the offset is added next.
          foreach (Control c in this.Controls) if (c != hbar && c != vbar && c != sc_bottom && c.Top + c.Height > height) height = c.Top + c.Height;

          // A child whose bottom is at 150 after scrolling by 50 gives a content height of 200.
          height += this._autoVerticalVal;

          if (height <= this.Height)
          {
            vbar.Value = 0;
            vbar.PreferredMaximum = 0;
            vbar.Hide();
          }
          else
          {
            // The range is the overflow: content 200 in a 120 high panel gives a maximum of 80,
            // and the value is clamped when the panel grows.
            vbar.PreferredMaximum = height - this.Height;
            if (vbar.Value > vbar.PreferredMaximum)
              vbar.Value = vbar.PreferredMaximum;
            vbar.Show();
          }
        }
      }
      catch (Exception ex)
      {
        Logger.LogError("GUI_OPERATION", "Resize Error");
        Logger.LogException(ex);
        Support.Logging.SumoMessageBox.Show("Resize error occured. Please send the log to support@helpdesk.example (logs are found at View->Directories->Logs)");
      }
    }

    private void vbar_ValueChanged(object sender, EventArgs e)
    {
      if (this.AutoVertical)
      {
        this.SuspendLayout();
        int val = (int)vbar.Value;
        // Only the difference from the last applied offset is moved, so going from 30 to 50 shifts
        // each child up by 20 pixels.
        int diff = val - this._autoVerticalVal;
        this._autoVerticalVal = val;
        foreach (Control c in this.Controls)
          c.Top -= diff;
        this.ResumeLayout();
      }
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// The horizontal bar sits in the left panel of a hidden bottom split container whose fixed
    /// right panel holds the corner under the vertical bar.
    /// </summary>
    private void InitializeComponent()
    {
      this.sc_bottom = new SplitContainer();
      this.hbar = new DyScrollBar();
      this.vbar = new DyScrollBar();
      ((ISupportInitialize)(this.sc_bottom)).BeginInit();
      this.sc_bottom.Panel1.SuspendLayout();
      this.sc_bottom.SuspendLayout();
      this.SuspendLayout();
      // 
      // sc_bottom
      // 
      this.sc_bottom.Dock = DockStyle.Bottom;
      this.sc_bottom.FixedPanel = FixedPanel.Panel2;
      this.sc_bottom.IsSplitterFixed = true;
      this.sc_bottom.Location = new Point(0, 0);
      this.sc_bottom.Name = "sc_bottom";
      this.sc_bottom.Panel1.Controls.Add(this.hbar);
      this.sc_bottom.Size = new Size(180, 100);
      this.sc_bottom.SplitterDistance = 98;
      this.sc_bottom.SplitterWidth = 1;
      this.sc_bottom.TabIndex = 0;
      this.sc_bottom.Visible = false;
      // 
      // hbar
      // 
      this.hbar.AttachedToControl = null;
      this.hbar.Bounded = true;
      this.hbar.ButtonArea = 20F;
      this.hbar.Dock = DockStyle.Bottom;
      this.hbar.LargeViewProportion = 0.5F;
      this.hbar.Location = new Point(0, 80);
      this.hbar.Name = "hbar";
      this.hbar.PreferredMaximum = 100F;
      this.hbar.PreferredMinimum = 0F;
      this.hbar.Size = new Size(98, 20);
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
      this.vbar.Dock = DockStyle.Right;
      this.vbar.LargeViewProportion = 0.5F;
      this.vbar.Location = new Point(180, 0);
      this.vbar.Name = "vbar";
      this.vbar.PreferredMaximum = 100F;
      this.vbar.PreferredMinimum = 0F;
      this.vbar.Size = new Size(20, 100);
      this.vbar.SmallChange = 1F;
      this.vbar.TabIndex = 0;
      this.vbar.Value = 0F;
      this.vbar.Vertical = true;
      this.vbar.ViewArea = 20F;
      this.vbar.WheelShift = false;
      this.vbar.WheelViewProportion = 0.000833F;
      // 
      // DyPanel
      // 
      this.Controls.Add(this.sc_bottom);
      this.Controls.Add(this.vbar);
      this.Scroll += new ScrollEventHandler(this.DyPanel_Scroll);
      this.sc_bottom.Panel1.ResumeLayout(false);
      ((ISupportInitialize)(this.sc_bottom)).EndInit();
      this.sc_bottom.ResumeLayout(false);
      this.ResumeLayout(false);
    }
  }
}
