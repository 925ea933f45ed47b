/*
 * A tab strip drawn in its own top padding band, with the selected page's control docked to fill
 * the area below it. Each paint recomputes the horizontal extent of every page into _pagedata,
 * starting from FirstButtonX, and the mouse handlers hit-test against those extents, so they rely
 * on a paint having run. A press on a scroll arrow starts a timer that shifts FirstButtonX. A
 * press on a tab selects it, and dragging then moves it to a new position, applied on release. A
 * right click on an arrow opens a menu listing every page. Pages before FrozenTabs cannot be
 * dragged, and drop targets stay at or after them.
 */
using static Sumo.GSE;
using Sumo.Support.DataManipulation;
using Sumo.Support.Logging;
using AlriBex.Support;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;

namespace Sumo.GUI.Basic.Panels
{
  /// <summary>
  /// ITC or Individual Tab Control is an tab control where the tabs are drawn regardless of the tab controls (similar to VS)
  /// Uses ITCPage interface
  /// </summary>
  internal class DyPanelTC : Panel
  {
    #region Events

    /// <summary>
    /// Raised after each effective SelectTab with the previously selected index, which is -1 before
    /// any selection.
    /// </summary>
    public Event<int> TabSelected = new Event<int>(true);
    public Event PagesReordered = new Event(true);
    /// <summary>
    /// Raised when the release lands on the icon square of the page that is already selected.
    /// </summary>
    public Event<ITCPage> ImageClicked { get; private set; } = new Event<ITCPage>(true);

    #endregion Events

    #region Public Control

    #region Public Properties - Main

    private int _buttonheight = 20;
    /// <summary>
    /// Height of the tab buttons
    /// </summary>
    public int ButtonHeight
    {
      get { return _buttonheight; }
      set
      {
        _buttonheight = value;
        // The top padding reserves the button strip, so a page docked with Fill sits below the
        // buttons.
        this.Padding = new Padding(0, _buttonheight, 0, 0);
      }
    }

    /// <summary>
    /// Pages hosted by control
    /// </summary>
    public List<ITCPage> TabPages { get; private set; }

    /// <summary>
    /// -1 means nothing is selected; SelectTab also stores out-of-range values, and SelectedTab is
    /// then null.
    /// </summary>
    int _selectix = -1;
    /// <summary>
    /// Index of the currently selected tab
    /// </summary>
    public int SelectedIndex { get { return _selectix; } }

    /// <summary>
    /// x-coordinate of the  first tab button (meaning when scrolled all the way left)
    /// </summary>
    public int FirstButtonX { get; set; }

    /// <summary>
    /// Right margin for the buttons line (as a fixed panel the right margin for all controls should be required)
    /// </summary>
    public int ButtonLineRightMargin { get; set; }


    /// <summary>
    /// Left and right margin for the button text
    /// </summary>
    public float TitleMargin { get; set; }

    /// <summary>
    /// Currently selected tab control
    /// </summary>
    public Control SelectedTab { get; private set; }

    /// <summary>
    /// Number of tabs
    /// </summary>
    public int TabCount { get { return TabPages.Count; } }

    public TabButtonStyle TabButtonStyle { get; set; }

    /// <summary>
    /// Inited by the font - bold version is used for mouseover
    /// </summary>
    public Font HoverFont { get; private set; }

    /// <summary>
    /// Flag for dragging of buttons
    /// </summary>
    public bool AllowReorder { get; set; }

    #endregion Public Properties - Main

    /// <summary>
    /// Constructor
    /// </summary>
    public DyPanelTC()
    {
      InitializeComponent();

      this.ButtonHeight = 20;
      this.TitleMargin = 2;
      this.DoubleBuffered = true;
      this.TabPages = new List<ITCPage>();

      this.TabButtonStyle = TabButtonStyle.Normal;
      // Bold copy of the font, used for hovered and selected buttons; it is recreated and the old
      // one disposed whenever the font changes.
      HoverFont = new Font(this.Font, FontStyle.Bold);
      this.AllowReorder = true;

      this.FontChanged += (s, e) =>
      {
        this.HoverFont.Dispose();
        this.HoverFont = new Font(this.Font, FontStyle.Bold);
      };
    }

    /// <summary>
    /// Returns the index of a tab from the mouse location
    /// </summary>
    /// <param name="e">The points to check</param>
    /// <returns>Index of the tab under the point, -1 if no page is under the point</returns>
    public int CheckTabIndex(Point e)
    {
      // Returns the first enabled page whose extent contains X and ignores Y; adjacent buttons
      // share an edge, so a point on the boundary goes to the left one.
      int ix = 0;

      foreach (var page in this.TabPages)
      {
        if (_pagedata[page].StartX <= e.X && _pagedata[page].EndX >= e.X && page.ITCPage_Enabled)
        {
          return ix;
        }

        ix++;
      }
      return -1;
    }

    /// <summary>
    /// Rebuilt on every paint and keyed by page; code that indexes it assumes a paint has run since
    /// the page list last changed.
    /// </summary>
    private Dictionary<ITCPage, PageData> _pagedata = new Dictionary<ITCPage, PageData>();
    /// <summary>
    /// Tab button extra
    /// </summary>
    private class PageData
    {
      /// <summary>
      /// Client x coordinates from the last paint, already shifted by FirstButtonX.
      /// </summary>
      public float StartX;
      public float EndX;
      public int Index;

      public PageData(int index, float startx, float endx)
      {
        this.Index = index;
        this.StartX = startx;
        this.EndX = endx;
      }
    }
    #endregion Public Control

    #region Events

    #region Button click

    /// <summary>
    /// Tab button click
    /// </summary>
    /// <param name="e">Mouse location</param>
    /// <param name="selectix">Last selected tab</param>
    private void ClickToSelectTab(Point e, int selectix)
    {
      int ix = 0;

      foreach (ITCPage page in this.TabPages)
      {
        if (_pagedata[page].StartX <= e.X && _pagedata[page].EndX >= e.X && page.ITCPage_Enabled)
        {
          if (selectix == ix)
          {
            this.SelectTab(ix, false);

            // The icon takes a square ButtonHeight wide at the button's left, so a release inside
            // that square raises ImageClicked.
            if (page.ITCPage_Icon != null && this._pagedata[page].StartX + this.ButtonHeight > e.X)
              this.ImageClicked.Invoke(this, page);
          }

          return;
        }
        ix++;
      }
    }
    #endregion Button click

    #endregion Events

    #region Various functions

    /// <summary>
    /// Gets the index of the pointed tab
    /// </summary>
    /// <param name="x">x index to check</param>
    /// <returns>selected index</returns>
    public int GetTabIndex(int x)
    {
      int ix = 0;

      foreach (ITCPage page in this.TabPages)
      {
        if (_pagedata[page].StartX <= x && _pagedata[page].EndX >= x && page.ITCPage_Enabled)
        {
          return ix;
        }

        ix++;
      }
      return -1;
    }

    /// <summary>
    /// Maps a drag x to the index of the page after which the dragged page lands. Beyond the last
    /// button gives the last index; left of FirstButtonX or over no page gives FrozenTabs-1. Within
    /// a button the left half picks the previous index, so a button spanning 100 to 160 maps x 120
    /// to ix-1 and x 140 to ix.
    /// </summary>
    private int GetTabTarget(int x)
    {
      int ix = 0;

      if (this._lastx <= x) return this.TabPages.Count - 1;
      if (this.FirstButtonX > x) return this.FrozenTabs - 1;

      foreach (ITCPage page in this.TabPages)
      {
        if (_pagedata[page].StartX <= x && _pagedata[page].EndX >= x && page.ITCPage_Enabled)
        {
          return Math.Max(this.FrozenTabs - 1, (2 * x < _pagedata[page].StartX + _pagedata[page].EndX ? ix - 1 : ix));
        }

        ix++;
      }
      return this.FrozenTabs - 1;
    }

    /// <summary>
    /// Gets the index of the tab hosting a control
    /// </summary>
    /// <param name="c">Control to check</param>
    /// <returns>tab index, -1 if not found</returns>
    public int GetTabIndex(Control c)
    {
      for (int i = 0; i < this.TabPages.Count; i++)
      {
        if (this.TabPages[i].ITCPage_Control == c)
          return i;
      }

      return -1;
    }

    /// <summary>
    /// Changes a tab
    /// </summary>
    /// <param name="index">Index to change</param>
    /// <param name="page">New page of the tab</param>
    public void SwapTab(int index, ITCPage page)
    {
      // Replacing the selected page forces reselection so the new page's control replaces the old
      // one on screen.
      TabPages[index] = page;

      if (index == _selectix)
        SelectTab(index, true);
      else
        RefreshButtons();
    }

    /// <summary>
    /// Selects a tab
    /// </summary>
    /// <param name="index">Tab index</param>
    public void SelectTab(int index, bool force = false)
    {
      // Without force, reselecting the current index does nothing and raises no event.
      if (index == this.SelectedIndex && !force) return;

      int oldix = this.SelectedIndex;
      // The outgoing control is detached; a page's control is parented here only while that page
      // is selected.
      if (this.SelectedTab != null) { this.SelectedTab.Focus(); this.Controls.Remove(this.SelectedTab); };
      this._selectix = index;
      // An out-of-range index such as -1 clears the selection but is still stored.
      if (index >= 0 && index < this.TabPages.Count)
      {
        this.SelectedTab = this.TabPages[index].ITCPage_Control;
        this.SelectedTab.Dock = DockStyle.Fill;
        this.Controls.Add(this.SelectedTab);
      }
      else this.SelectedTab = null;

      if (index >= 0 && index < this.TabPages.Count && this._pagedata.ContainsKey(this.TabPages[index]))
      {
        // Scrolls the strip so the chosen button is fully visible: a button starting at -40 raises
        // FirstButtonX by 40, and one ending at 520 in a 500 wide client lowers it by 20.
        if (this._pagedata[this.TabPages[index]].StartX < 0) this.FirstButtonX -= (int)this._pagedata[this.TabPages[index]].StartX;
        else if (this._pagedata[this.TabPages[index]].EndX > ClientRectangle.Width) this.FirstButtonX -= ((int)this._pagedata[this.TabPages[index]].EndX - ClientRectangle.Width);
      }

      this.RefreshButtons();
      // The new index is read from SelectedIndex; the event only carries the old one.
      this.TabSelected.Invoke(this, oldix);
    }

    /// <summary>
    /// Initializes the tabs (removes them from other containers)
    /// </summary>
    public void InitTabs()
    {
      foreach (var page in this.TabPages)
      {
        if (page.ITCPage_Control.Parent != null)
          page.ITCPage_Control.Parent.Controls.Remove(page.ITCPage_Control);
      }
    }

    /// <summary>
    /// Gets the rectangle of a tab
    /// </summary>
    /// <param name="k">Tab index</param>
    /// <returns>Rectangle</returns>
    public Rectangle GetTabRect(int k)
    {
      if (k >= 0 && k < this.TabPages.Count)
      {
        PageData dat = this._pagedata[this.TabPages[k]];

        // The button rectangle always starts at y 0 and is ButtonHeight tall.
        return new Rectangle((int)dat.StartX, 0, (int)(dat.EndX - dat.StartX), this.ButtonHeight);
      }
      else
      {
        return Rectangle.Empty;
      }
    }
    #endregion Various functions

    private void DyPanel_Paint(object sender, PaintEventArgs e)
    {
      e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
      e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;

      int w = this.Width, h = this.Height;
      int bh = this.ButtonHeight - 1;

      var sf = new StringFormat();
      sf.LineAlignment = StringAlignment.Center;
      sf.Alignment = StringAlignment.Center;

      // The usable strip ends ButtonLineRightMargin from the right; UIButtonStartX and
      // UIButtonEndX start at the full strip and shrink when arrows are drawn below.
      this._clipWidth = this.Width - ButtonLineRightMargin;

      UIButtonEndX = _clipWidth;
      UIButtonStartX = 0;

      Graphics g = e.Graphics;

      // Extents are rebuilt from scratch, so removed pages drop out and new pages gain entries
      // here.
      _pagedata.Clear();

      if (this.TabButtonStyle == TabButtonStyle.Stretch)
        this.FirstButtonX = 0;

      // Buttons are laid end to end, starting one pixel left of FirstButtonX.
      float xsc = FirstButtonX - 1;

      for (int ix = 0; ix < this.TabPages.Count; ix++)
      {
        ITCPage t = this.TabPages[ix];
        if (t.ITCPage_Text != "")
        {
          SizeF bsize = g.MeasureString(t.ITCPage_Text, this.Font);

          float maxsize = bsize.Width;

          bsize = g.MeasureString(t.ITCPage_Text, this.HoverFont);
          if (bsize.Width > maxsize) maxsize = bsize.Width;

          // Width uses the wider of the normal and bold text plus both margins, so bolding on
          // hover does not shift buttons; an icon adds ButtonHeight. Bold text 60 wide, margin 2
          // and height 20 give 84.
          float bw = xsc + maxsize + 2 * this.TitleMargin;
          if (t.ITCPage_Icon != null) bw += ButtonHeight;
          this._pagedata.Add(t, new PageData(ix, xsc, bw));
          xsc = bw;
        }
        else
        {
          // A page with empty text gets zero width at the current x and takes no space.
          this._pagedata.Add(t, new PageData(ix, xsc, xsc));
        }
      }

      this._lastx = xsc;

      if (this.TabButtonStyle == TabButtonStyle.Stretch)
      {
        float width = this._lastx - this.FirstButtonX;
        // Stretch scales every button by panel width over total width, so buttons totalling 200 in
        // a 400 wide panel each double.
        float ratio = this.Width / width;

        xsc = FirstButtonX - 1;

        for (int ix = 0; ix < this.TabPages.Count; ix++)
        {
          ITCPage t = this.TabPages[ix];
          PageData dat = this._pagedata[t];

          float pagesize = dat.EndX - dat.StartX;
          pagesize *= ratio;

          dat.StartX = xsc;
          xsc += pagesize;
          dat.EndX = xsc;
        }
      }

      g.SmoothingMode = SmoothingMode.None;
      //backgrounds
      for (int ix = 0; ix < this.TabPages.Count; ix++)
      {
        ITCPage t = this.TabPages[ix];
        PageData dat = this._pagedata[t];

        if (!t.ITCPage_Enabled)
          g.FillRectangle(SumoSettings.PanelColors.Br_ITCPageDisabled, dat.StartX, 0, (dat.EndX - dat.StartX), this.ButtonHeight);
        else if (ix == this.SelectedIndex)
        {
          // The selected button fades from its page colour at the top to the common background
          // colour at the bottom.
          using (LinearGradientBrush br = new LinearGradientBrush(new PointF(0, 0), new PointF(0, this.ButtonHeight), this.TabPages[ix].ITCPage_Color, SumoSettings.CommonColors.Col_Back))
            g.FillRectangle(br, dat.StartX, 0, (dat.EndX - dat.StartX), this.ButtonHeight);
        }
        else
        {
          // The shared brush is recoloured for each page before filling.
          SumoSettings.CommonColors.Common_Brush.Color = this.TabPages[ix].ITCPage_Color;
          g.FillRectangle(SumoSettings.CommonColors.Common_Brush, dat.StartX, 0, (dat.EndX - dat.StartX), this.ButtonHeight);
        }

      }
      //lines and tabs

      for (int ix = 0; ix < this.TabPages.Count; ix++)
      {
        g.SmoothingMode = SmoothingMode.None;

        ITCPage t = this.TabPages[ix];
        PageData dat = this._pagedata[t];
        //lines
        if (ix < this.SelectedIndex)
          g.DrawLine(SumoSettings.CommonColors.Pen_Black, dat.StartX, 0, dat.StartX, bh);
        else if (ix > this.SelectedIndex)
          g.DrawLine(SumoSettings.CommonColors.Pen_Black, dat.EndX, 0, dat.EndX, bh);
        else
        {
          g.DrawLine(SumoSettings.CommonColors.Pen_Black, 0, bh, dat.StartX, bh);
          g.DrawLine(SumoSettings.CommonColors.Pen_Black, dat.EndX, bh, this.Width, bh);
          g.DrawLine(SumoSettings.CommonColors.Pen_Black, dat.EndX, 0, dat.EndX, bh);
          g.DrawLine(SumoSettings.CommonColors.Pen_Black, dat.StartX, 0, dat.StartX, bh);
        }
        g.SmoothingMode = SmoothingMode.AntiAlias;
        //text
        Font fnt = this.Font;
        if (ix == this._hoverindex || ix == this._selectix) fnt = this.HoverFont;
        float imagePadding = 0;

        if (t.ITCPage_Icon != null)
        {
          // The icon is inset by a tenth of ButtonHeight on each side: height 20 gives a 2 pixel
          // inset and a 16 by 16 bitmap.
          int imageBorderPadding = (int)(ButtonHeight * 0.1);
          imagePadding = ButtonHeight;
          var picBitmap = ImageCache.GetBitmap("ITC_Icon", t.ITCPage_Icon, ButtonHeight - 2 * imageBorderPadding, ButtonHeight - 2 * imageBorderPadding);

          g.DrawImage(picBitmap, dat.StartX + imageBorderPadding, imageBorderPadding);
        }
        SumoSettings.CommonColors.Common_Brush.Color = this.ForeColor;
        // Text is centred in the part of the button right of the icon.
        g.DrawString(t.ITCPage_Text, fnt, SumoSettings.CommonColors.Common_Brush, new RectangleF(dat.StartX + imagePadding, 0, dat.EndX - dat.StartX - imagePadding, bh), sf);
      }
      //arrows left and right
      if (this.TabButtonStyle != TabButtonStyle.Stretch)
      {
        // When buttons run past the usable width, a right arrow box bh wide is drawn at its end
        // and UIButtonEndX moves to the box's left edge.
        if (_lastx > this._clipWidth)
        {
          g.SmoothingMode = SmoothingMode.None;
          if (this._clickstate == ClickState.RightButton) g.FillRectangle(SumoSettings.PanelColors.Br_ArrowClick, this._clipWidth - bh, 0, bh, bh);
          else g.FillRectangle(SumoSettings.CommonColors.Br_Back, this._clipWidth - bh, 0, bh, bh);
          g.DrawRectangle(SumoSettings.CommonColors.Pen_Black, this._clipWidth - bh, 0, bh, bh);
          var size = g.MeasureString(">", this.Font);

          g.SmoothingMode = SmoothingMode.AntiAlias;
          g.DrawString(">", this.Font, SumoSettings.CommonColors.Br_Black, this._clipWidth - (bh + size.Width) / 2f, (bh - size.Height) / 2f);
          UIButtonEndX = this._clipWidth - bh;
        }

        // When the strip is scrolled left, a left arrow box is drawn at x 0 and UIButtonStartX
        // moves to bh.
        if (FirstButtonX < 0)
        {
          g.SmoothingMode = SmoothingMode.None;
          g.Clip = new Region(new Rectangle(0, 0, 2 * bh, ButtonHeight));

          var size = g.MeasureString("<", this.Font);
          if (this._clickstate == ClickState.LeftButton) g.FillRectangle(SumoSettings.PanelColors.Br_ArrowClick, 0, 0, bh, bh);
          else g.FillRectangle(SumoSettings.CommonColors.Br_Back, 0, 0, bh, bh);
          g.DrawRectangle(SumoSettings.CommonColors.Pen_Black, 0, 0, bh, bh);


          g.SmoothingMode = SmoothingMode.AntiAlias;
          g.DrawString("<", this.Font, SumoSettings.CommonColors.Br_Black, (bh - size.Width) / 2f, (bh - size.Height) / 2f);

          UIButtonStartX = bh;
        }
      }
      //drag
      if (this._clickstate == ClickState.Drag)
      {
        // Two lines mark the dragged button's width around the pointer, and a pair 3 pixels either
        // side of the target page's right edge marks the drop point; a target of -1 marks x 0.
        g.DrawLine(SumoSettings.PanelColors.Pen_DragPen, this._dragStart - this._dragSize * 0.5f, 0, this._dragStart - this._dragSize * 0.5f, bh);
        g.DrawLine(SumoSettings.PanelColors.Pen_DragPen, this._dragStart + this._dragSize * 0.5f, 0, this._dragStart + this._dragSize * 0.5f, bh);

        xsc = 0;
        if (this._dragTarget >= 0 && this._dragTarget <= this._pagedata.Count)
          xsc = this._pagedata[this.TabPages[this._dragTarget]].EndX;

        g.DrawLine(SumoSettings.PanelColors.Pen_DragPen, xsc - 3, 0, xsc - 3, bh);
        g.DrawLine(SumoSettings.PanelColors.Pen_DragPen, xsc + 3, 0, xsc + 3, bh);
      }
    }

    /// <summary>
    /// Decides what mouse move and mouse up do: plain hover, a pending click, a tab drag, or a held
    /// arrow.
    /// </summary>
    private ClickState _clickstate;
    /// <summary>
    /// Right edge of the last button from the last paint.
    /// </summary>
    private float _lastx;
    private int _hoverindex = -1;
    //drag and scroll
    private int _dragStart, _dragSize;
    /// <summary>
    /// Signed scroll speed; negative scrolls toward the first pages, zero means the timer does not
    /// move the strip.
    /// </summary>
    private int _dragSpeed;
    /// <summary>
    /// Timer ticks since the arrow press, used to tell a quick click from a held press.
    /// </summary>
    private int _dragCount;
    private int _dragTarget, _dragSource;
    private int _clipWidth;

    private IContainer components;
    private System.Windows.Forms.Timer tm_scroll;
    private ContextMenuStrip cm_tabs;


    private void DyPanelTC_MouseDown(object sender, MouseEventArgs e)
    {
      // The left arrow area is the first ButtonHeight pixels and is only live while the strip is
      // scrolled left.
      if (FirstButtonX < 0)
      {
        if (e.X < ButtonHeight)
        {
          this._clickstate = ClickState.LeftButton;
          // A left press reads the speed from the MainTabControl_ScrollingSpeed setting, negated
          // for this arrow; other buttons set 0 so only the release behaviour applies.
          this._dragSpeed = e.Button == MouseButtons.Left ? -GSE.Settings.INI.GetInteger("MainTabControl_ScrollingSpeed", 0) : 0;
          this._dragCount = 0;
          if (!this.tm_scroll.Enabled)
            this.tm_scroll.Start();
          return;
        }
      }
      if (this._lastx > _clipWidth)
      {
        if (e.X > _clipWidth - ButtonHeight && e.X < _clipWidth)
        {
          this._clickstate = ClickState.RightButton;
          this._dragSpeed = e.Button == MouseButtons.Left ? GSE.Settings.INI.GetInteger("MainTabControl_ScrollingSpeed", 0) : 0;
          this._dragCount = 0;
          if (!this.tm_scroll.Enabled)
            this.tm_scroll.Start();
          return;
        }

      }

      // A press on a tab selects it at once and records the drag start, the tab width and a target
      // just before the tab, which is where it would land unchanged.
      int ix = CheckTabIndex(e.Location);
      if (ix >= 0)
      {
        this.SelectTab(ix);
        this._clickstate = ClickState.Click;

        this._dragStart = e.X;
        this._dragSize = this.GetTabRect(this._selectix).Width;
        this._dragTarget = _selectix - 1;
        this._dragSource = _selectix;
      }
    }

    private void DyPanelTC_MouseUp(object sender, MouseEventArgs e)
    {
      switch (_clickstate)
      {
        case ClickState.Click:
          ClickToSelectTab(e.Location, this._selectix);
          break;
        case ClickState.LeftButton:
        case ClickState.RightButton:
          this.tm_scroll.Stop();

          // A right click on an arrow lists every page in the menu, each item's Tag holding its
          // index.
          if (e.Button == MouseButtons.Right)
          {
            int ix = 0;
            cm_tabs.Items.Clear();

            foreach (var t in this.TabPages)
            {
              var mi = new ToolStripMenuItem();
              mi.Text = t.ITCPage_Text;
              mi.Tag = ix;
              mi.Click += this.Mi_Click;

              ix++;

              cm_tabs.Items.Add(mi);
            }

            this.cm_tabs.Show(System.Windows.Forms.Cursor.Position);
          }
          else if (this._dragCount < 2)
            this.DragButtons((int)(Math.Sign(this._dragSpeed) * this.Width * 0.9));
          _clickstate = ClickState.None;
          RefreshButtons();
          break;
        case ClickState.Drag:
          // Remove then insert. When the source is before the target, the removal shifts the
          // target down one, so inserting at the target lands after it. Moving index 1 to target 3
          // in A B C D E gives A C D B E.
          ITCPage s = this.TabPages[this._dragSource];
          this.TabPages.RemoveAt(this._dragSource);

          if (this._dragSource <= this._dragTarget)
          {
            this.TabPages.Insert(this._dragTarget, s);
            this.SelectTab(this._dragTarget, false);
          }
          else
          {
            this.TabPages.Insert(this._dragTarget + 1, s);
            this.SelectTab(this._dragTarget + 1, false);
          }
          this._clickstate = ClickState.None;
          this.RefreshButtons();

          PagesReordered?.Invoke(this, EventArgs.Empty);
          break;
      }
      // The state is reset whatever happened, so the next move starts as a hover.
      this._clickstate = ClickState.None;
    }

    private void Mi_Click(object sender, EventArgs e)
    {
      // The Tag set when the menu was built gives the index, and the selection is forced.
      int ix = (int)(sender as ToolStripMenuItem).Tag;

      this.SelectTab(ix, true);

    }

    private void DyPanelTC_MouseMove(object sender, MouseEventArgs e)
    {
      // With no paint yet there are no extents to hit-test.
      if (this._pagedata.Count == 0) return;
      switch (this._clickstate)
      {
        case ClickState.None:
          // Repaints only when the hovered index changes.
          int ix = this.GetTabIndex(e.X);
          if (ix != this._hoverindex)
          {
            this._hoverindex = ix;
            this.RefreshButtons();
          }
          break;
        case ClickState.Click:
        case ClickState.Drag:
          // Frozen pages, or reorder switched off, ignore movement; otherwise any horizontal
          // motion turns the click into a drag, so the release moves the page instead of running
          // click handling.
          if (this.AllowReorder && this._selectix >= FrozenTabs)
          {
            if (e.X != this._dragStart)
            {
              this._clickstate = ClickState.Drag;
              this._dragStart = e.X;
              _dragTarget = GetTabTarget(_dragStart);
              this.RefreshButtons();
            }
          }
          break;
        case ClickState.LeftButton:
        case ClickState.RightButton:
          // Re-running the press logic checks the pointer is still over an arrow; if it has left,
          // the timer stops and the state clears, and a press landing on a tab also selects that
          // tab.
          DyPanelTC_MouseDown(sender, e);
          if (this._clickstate != ClickState.LeftButton && this._clickstate != ClickState.RightButton)
          {
            tm_scroll.Stop();
            this._clickstate = ClickState.None;
          }
          break;
      }
    }

    private void DragButtons(int drag)
    {
      int scroll = this.FirstButtonX;
      // maxdrag is how far the strip can still move left before the last button's right edge meets
      // the clip edge; last edge 700 and clip 500 give 201. Positive drags are capped there, and
      // FirstButtonX never goes above 0.
      int maxdrag = (int)this._lastx - this._clipWidth + 1;
      if (maxdrag <= 0 && drag >= 0) return;
      if (drag > maxdrag && drag > 0) drag = maxdrag;
      this.FirstButtonX -= drag;
      if (FirstButtonX > 0) FirstButtonX = 0;

      this.RefreshButtons();
    }

    public void RefreshButtons()
    {
      // From another thread, once a handle exists, the repaint is marshalled to the UI thread;
      // otherwise it repaints synchronously.
      if (this.InvokeRequired && this.IsHandleCreated)
      {
        this.Invoke((MethodInvoker)(() => this.RefreshButtons()));
        return;
      }
      this.Invalidate(false);
      this.Update();
    }

    private void tm_scroll_Tick(object sender, EventArgs e)
    {
      // Speed is in thousandths of the panel width per second: speed 200, width 500 and a 50 ms
      // interval give 100 px/s, a 5 pixel step per tick.
      double px = this._dragSpeed * this.Width * 0.001;
      this._dragCount++;

      if (this._clickstate == ClickState.LeftButton || this._clickstate == ClickState.RightButton)
        this.DragButtons((int)(px * tm_scroll.Interval / 1000.0));
    }


    private void DyPanelTC_MouseLeave(object sender, EventArgs e)
    {
      if (this._hoverindex >= 0)
      {
        this._hoverindex = -1;
        this.RefreshButtons();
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

    public int UIButtonStartX { get; private set; }

    public int UIButtonEndX { get; private set; }

    /// <summary>
    /// Number of leading pages that cannot be dragged and before which no page can be dropped.
    /// </summary>
    public int FrozenTabs { get; set; } = 0;

    public void RemoveTab(ITCPage tab)
    {
      this.TabPages.Remove(tab);
      // Falls back to the first page, or to no selection when none remain.
      if (SelectedTab == tab)
        if (this.TabPages.Count > 0)
          SelectTab(0, true);
        else
          SelectTab(-1, true);
    }

    /// <summary>
    /// Creates the 50 ms scroll timer and the tabs menu, both in components so Dispose frees them,
    /// and wires the paint and mouse handlers.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new Container();
      this.tm_scroll = new System.Windows.Forms.Timer(this.components);
      this.cm_tabs = new ContextMenuStrip(this.components);
      this.SuspendLayout();
      // 
      // tm_scroll
      // 
      this.tm_scroll.Interval = 50;
      this.tm_scroll.Tick += new EventHandler(this.tm_scroll_Tick);
      // 
      // cm_tabs
      // 
      this.cm_tabs.Name = "cm_tabs";
      // 
      // DyPanelTC
      // 
      this.Paint += new PaintEventHandler(this.DyPanel_Paint);
      this.MouseDown += new MouseEventHandler(this.DyPanelTC_MouseDown);
      this.MouseLeave += new EventHandler(this.DyPanelTC_MouseLeave);
      this.MouseMove += new MouseEventHandler(this.DyPanelTC_MouseMove);
      this.MouseUp += new MouseEventHandler(this.DyPanelTC_MouseUp);
      this.ResumeLayout(false);
    }
  }

}
