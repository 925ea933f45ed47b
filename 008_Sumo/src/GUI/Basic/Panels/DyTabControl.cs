/*
 * Draws a row of chevron-shaped tab buttons in a picture box on the fixed top panel of a
 * horizontal split container, and docks every page in the lower panel, where the selected page is
 * shown and the others are hidden. Pages live in an EventfulList whose add and remove handlers
 * move them in and out of the lower panel. Each paint lays out a round-ended leading "home"
 * button, then one button per distinct, visible page, coloured by state, and stores the layout
 * edges that the scroll arrows and dragging rely on. Mouse hits are found through an off-screen
 * bitmap in which each button is filled with a colour made from its display index. A ClickState
 * field drives mouse-down, move and up as a small state machine, and two timers drive blinking and
 * arrow scrolling.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Drawing.Drawing2D;
using System.Media;
using Sumo.Support.DataManipulation;
using Sumo.Support.Conversion;
using Sumo.Support.Logging;

namespace Sumo.GUI.Basic.Panels
{
    /// <summary>
    /// Custom tab control which shows tabs as buttons on top of a panel instaed of default placing the tabs on top of the tab control. 
    /// </summary>
    internal class DyTabControl : UserControl
    {

        /// <summary>
        /// Horizontal gap between buttons. Painting, CreateMap and GetTabAt all use it, so the
        /// drawn row and the hit map stay aligned.
        /// </summary>
        private int _buttonmargin = 10;
        /// <summary>
        /// How far a button's arrow tip reaches past ButtonWidth, and how deep the notch on its
        /// left end is. Fill widths add it to ButtonWidth.
        /// </summary>
        private int _buttonarrow = 10;

        /// <summary>
        /// Page count the hit map was built for. -1 never equals Pages.Count, so setting it to -1
        /// forces GetTabAt to rebuild the map.
        /// </summary>
        private int map_pages = -1;
        /// <summary>
        /// TabIndex of the last page with a visible button, set while painting. That button gets a
        /// round right end instead of an arrow.
        /// </summary>
        private int _lastdrawnbuttonid = -1;
        /// <summary>
        /// TabIndex of the first page with a visible button. Painting resets it to -1 and sets it
        /// again, and it is used to trim the text offset.
        /// </summary>
        private int _fistdrawnbuttonid = -1;
        /// <summary>
        /// X just past the last button after the latest paint. When it exceeds _clipWidth the row
        /// overflows, the right scroll button appears and dragging is allowed.
        /// </summary>
        private int _lastx = -1;

        /// <summary>
        /// Width of the each button
        /// </summary>
        public int ButtonWidth
        {
            get { return _buttonwidth; }
            // Changing the width moves every button, so the hit map is invalidated.
            set
            {
                _buttonwidth = value;
                map_pages = -1;
            }
        }
        private int _buttonwidth;
        /// <summary>
        /// X coordinate of the first button (this coordinate can be less than 0 which means some part of the first button is not visible. )
        /// </summary>
        public int FirstButtonX { get; set; }
        /// <summary>
        /// Selected tab/Page control
        /// </summary>
        public int SelectedTabIndex
        {
            get { return _selectedtabindex; }
            set
            {
                // Values at or above Pages.Count are ignored. Negative values are accepted, and -1
                // marks the leading home button as selected. Only the highlight changes here; no
                // page is shown or hidden.
                if (value < Pages.Count)
                {
                    _selectedtabindex = value;
                    Refresh();
                }
            }
        }
        /// <summary>
        /// Space between the buttons.
        /// </summary>
        private void SetButtonMargin(int value)
        {
            // Button positions depend on the margin, so the hit map is invalidated.
            _buttonmargin = value;
            map_pages = -1;
        }
        /// <summary>
        /// Mapping bitmap, where the buttons are drawn with the each color representing the ids of the buttons there.
        /// This is used to find the buttons by  position instead of iterating through all the buttons.
        /// </summary>
        private Bitmap map_bmp;
        /// <summary>
        /// Id of button currently being hovered onto
        /// </summary>
        public int HoveredTabIndex { get; private set; }
        /// <summary>
        /// Point of mouse from pb_buttons
        /// </summary>
        public System.Drawing.Point HoverPoint { get; private set; }
        /// <summary>
        /// Base page. This control is always shown. 
        /// </summary>
        public DyTabPage Base
        {
            get { return _base; }
            set
            {
                // The old base page is detached before the new one is docked in its place. Each
                // base starts hidden, and HideAllPages shows it.
                this.sc.Panel2.Controls.Remove(_base);
                _base = value;
                this.sc.Panel2.Controls.Add(_base);
                _base.Dock = DockStyle.Fill;
                _base.Hide();
            }
        }
        /// <summary>
        /// Created and docked into the lower panel by the constructor, so a base page exists even
        /// if Base is never set.
        /// </summary>
        private DyTabPage _base = new DyTabPage();
        /// <summary>
        /// Count of blink ticks. Its parity picks the blink colour phase, and BlinkPage resets it
        /// to 0 when a new blink starts.
        /// </summary>
        private int _time;
        /// <summary>
        /// Whether the buttons are blinking
        /// </summary>
        private bool _blinking = false;

        public void BlinkPage(DyTabPage page)
        {
            // tm_blink ticks every 200 ms and each tick lowers BlinkTime by one, so 12 gives about
            // 2.4 seconds of blinking.
            page.BlinkTime = 12;
            // Only a call made while nothing is blinking starts the timer and plays the sound.
            // Later calls just reset that page's counter.
            if (!_blinking)
            {
                _blinking = true;
                _time = 0;
                this.tm_blink.Start();
                SystemSounds.Exclamation.Play();
                this.pb_buttons.Refresh();
            }
        }

        /// <summary>
        /// Hides all pages and shows the base page
        /// </summary>
        public void HideAllPages()
        {
            // Writes the backing field directly, so the setter's range check and Refresh are
            // skipped.
            _selectedtabindex = -1;
            _base.Show();
            foreach (var item in Pages)
            {
                item.Hide();
            }
            // Later SetPage calls see the base page as the previous page and hide it.
            _selectedtab = _base;
        }

        /// <summary>
        /// Shows the given page and hides the previously selected one
        /// </summary>
        public void SetPage(DyTabPage page)
        {
            // The previous page is kept so it can be hidden only after the new one is shown.
            DyTabPage previous = _selectedtab;
            if (page != _selectedtab)
            {
                // Find returns the page only if it is in Pages; otherwise _selectedtab becomes
                // null and nothing else changes.
                _selectedtab = Pages.Find(x => x == page);
                if (_selectedtab != null)
                {
                    // The page's TabIndex becomes the selection index, so button highlighting
                    // follows TabIndex rather than list position.
                    _selectedtabindex = _selectedtab.TabIndex;
                    _selectedtab.Show();
                    if (previous != null && previous != _selectedtab)
                    {
                        previous.Hide();
                    }
                    Refresh();
                }
            }
        }

        /// <summary>
        ///Point where the mouse button has been pressed / dragging starting position. 
        /// </summary>
        private Point _dragpoint;
        /// <summary>
        /// State of the click on top buttons
        /// </summary>
        private ClickState _clickstate;
        /// <summary>
        /// Static Logo to be shown at the right side
        /// </summary>
        public Image Logo { get; set; }

        /// <summary>
        /// height of buttons
        /// </summary>
        public int ButtonHeight
        {
            get
            {
                // pb_buttons fills the top panel, so its height equals the splitter distance.
                return pb_buttons.Height;
            }
            set
            {
                try
                {
                    // Shifts the splitter by the difference between the new and current heights.
                    // For example, distance 40, height 40 and value 50 give 50 + 40 − 40 = 50. If
                    // the split container rejects the distance, the exception is discarded and the
                    // old height stays.
                    sc.SplitterDistance = value + sc.SplitterDistance - pb_buttons.Height;
                }
                catch (Exception e)
                {

                }
                // A new height changes the map bitmap's size and the corner radius, so the map is
                // invalidated.
                this.map_pages = -1;
            }
        }
        /// <summary>
        /// Scaled logo width, or 0 when there is no logo.
        /// </summary>
        private float _logoWidth;
        /// <summary>
        /// Right edge of the area available to buttons. It is the control width, or 2 px left of
        /// the logo when one is drawn.
        /// </summary>
        private float _clipWidth;
        /// <summary>
        /// List of pages
        /// </summary>
        public EventfulList<DyTabPage> Pages { get; private set; }
        /// <summary>
        /// Event that is invoked when a tab is selected. This event is invoked even if the tab is already selected
        /// </summary>
        public AlriBex.Support.Event<DyTabPageSelectedEventArgs> TabPageSelected = new AlriBex.Support.Event<DyTabPageSelectedEventArgs>(true);
        /// <summary>
        /// Whether the drag is used in drawing
        /// </summary>
        private bool _dragUsed;
        /// <summary>
        /// Event that is invoked before a tab is drawn. If e.Handle is set to true, default drawing method is not called. 
        /// </summary>
        public AlriBex.Support.Event<CustomDyTabPageTitleEventArgs> CustomDrawing = new AlriBex.Support.Event<CustomDyTabPageTitleEventArgs>(true);
        /// <summary>
        /// Scroll rate taken from settings, negative for the left button and positive for the right
        /// one. tm_scroll_Tick turns it into pixels per tick.
        /// </summary>
        private int _dragSpeed;
        private int _selectedtabindex;

        /// <summary>
        /// This is the currently selected <see cref="DyTabPage"/>._
        /// </summary>
        private DyTabPage _selectedtab;
        /// <summary>
        /// Font that is used for button texts. 
        /// </summary>
        public Font ButtonFont;
        /// <summary>
        /// Tab under the pointer at mouse-down. MouseUp selects only if the release is over the
        /// same tab, so pressing on one tab and releasing on another does nothing.
        /// </summary>
        private int _selectix = -1;
        public DyTabControl()
        {
            // Goes through the property so that map_pages is also reset.
            ButtonWidth = 180;
            try
            {
                // Uses 1.4 times the default GUI font size. If that lookup throws, an 11.25 pt
                // bold font on the control's own font family is used instead.
                ButtonFont = new Font(SumoGUITools.GUIUtility.DefaultFont.FontFamily, SumoGUITools.GUIUtility.DefaultFont.SizeInPoints * 1.4f);
            }
            catch (Exception e)
            {
                ButtonFont = new Font(this.Font.FontFamily, 11.25f, FontStyle.Bold, GraphicsUnit.Point, ((byte)(238)));
            }
            // Pages must exist before the handlers are registered, and the handlers use sc, which
            // InitializeComponent creates. That is the reason for this order.
            this.Pages = new EventfulList<DyTabPage>();
            InitializeComponent();
            this.Pages.Event_Add.RegisterPermanent(Pages_Event_Add);
            this.Pages.Event_Remove.RegisterPermanent(Pages_Event_Remove);
            this._base.Dock = DockStyle.Fill;
            this.sc.Panel2.Controls.Add(_base);
        }

        /// <summary>
        /// Sets up the colors to be used for text, border, upper background and lower background
        /// </summary>
        private void SetColors(DySelected selected, out Color textcolor, out Color bordercolor, out Color uppercolor, out Color lowercolor)
        {
            // default (normal)
            textcolor = SumoSettings.MainTCColors.ButtonText;
            // Normal colours are set first, so an unknown state or an odd blink tick keeps them.
            bordercolor = SumoSettings.MainTCColors.ButtonBorder;
            uppercolor = SumoSettings.MainTCColors.ButtonBackTop;
            lowercolor = SumoSettings.MainTCColors.ButtonBackBottom;

            switch (selected)
            {
                case DySelected.Blinking:
                    // Blinking colours apply only on even ticks, and tm_blink advances _time, so a
                    // blinking button alternates between these colours and the normal ones.
                    if (_time % 2 == 0)
                    {
                        bordercolor = SumoSettings.MainTCColors.BlinkingButtonBorder;
                        uppercolor = SumoSettings.MainTCColors.BlinkingButtonBackTop;
                        lowercolor = SumoSettings.MainTCColors.BlinkingButtonBackBottom;
                        textcolor = SumoSettings.MainTCColors.BlinkingButtonText;
                    }
                    break;
                case DySelected.Disabled:
                    bordercolor = SumoSettings.MainTCColors.DisabledButtonBorder;
                    uppercolor = SumoSettings.MainTCColors.DisabledButtonBackTop;
                    lowercolor = SumoSettings.MainTCColors.DisabledButtonBackBottom;
                    textcolor = SumoSettings.MainTCColors.DisabledButtonText;
                    break;
                case DySelected.Selected:
                    bordercolor = SumoSettings.MainTCColors.SelectedButtonBorder;
                    uppercolor = SumoSettings.MainTCColors.SelectedButtonBackTop;
                    lowercolor = SumoSettings.MainTCColors.SelectedButtonBackBottom;
                    textcolor = SumoSettings.MainTCColors.SelectedButtonText;
                    break;
                case DySelected.Hovered:
                    bordercolor = SumoSettings.MainTCColors.HoveredButtonBorder;
                    uppercolor = SumoSettings.MainTCColors.HoveredButtonBackTop;
                    lowercolor = SumoSettings.MainTCColors.HoveredButtonBackBottom;
                    textcolor = SumoSettings.MainTCColors.HoveredButtonText;
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Draws one button split into an upper and a lower half, each with its own text and state.
        /// It uses the same layout fields as the main paint, and e.Index is the display index
        /// passed to CustomDrawing.
        /// </summary>
        public void DrawDoubleButton(string uppertext, string lowertext, DySelected upperselected, DySelected lowerselected, CustomDyTabPageTitleEventArgs e)
        {
            GraphicsPath gp = new GraphicsPath();
            // One pixel less than the strip height, so the bottom border stays inside the picture
            // box.
            int ybottom = pb_buttons.Height - 1; // y coordinate of bottom of the button

            // TOP BUTTON
            AddLeftArrowTop(gp, e.ButtonPos.Left, e.ButtonPos.Y, ButtonWidth, ybottom, this._buttonarrow);
            // The top half gets the notched left end and, if this is the last visible button, a
            // rounded top-right corner.
            if (e.Index == _lastdrawnbuttonid)
            {
                AddRightCircleTop(gp, e.ButtonPos.Left, e.ButtonPos.Y, ButtonWidth, ybottom, ybottom / 4);
            }
            else
            {
                AddRightArrowTop(gp, e.ButtonPos.Left, e.ButtonPos.Y, ButtonWidth, ybottom, this._buttonarrow);
            }
            Color text, border, uppercolor, lowercolor;
            SetColors(upperselected, out text, out border, out uppercolor, out lowercolor);
            using (Pen p = new Pen(border, 2))
            {
                // The fill is wider than ButtonWidth by _buttonarrow so the arrow tip is covered.
                FillButton(e.Graphics, gp, p, uppercolor, lowercolor, border, text, e.ButtonPos.Left, e.ButtonPos.Top, ButtonWidth + this._buttonarrow, e.ButtonPos.Height / 2);
            }

            // TOP TEXT
            SizeF s = e.Graphics.MeasureString(uppertext, ButtonFont);
            // The text shifts right by half of the arrow depth, minus a quarter for each rounded
            // end. With _buttonarrow 10 this gives 5, 2.5 for a first or last button, or 0 for a
            // button that is both.
            float margin = _buttonarrow;
            if (e.Index == _fistdrawnbuttonid)
            {
                margin -= _buttonarrow * 0.5f;
            };
            if (e.Index == _lastdrawnbuttonid)
            {
                margin -= _buttonarrow * 0.5f;
            };
            margin /= 2;
            using (SolidBrush b = new SolidBrush(text))
            {
                // The text is centred horizontally in the button and vertically in the upper half.
                e.Graphics.DrawString(uppertext, ButtonFont, b, e.ButtonPos.Left + (e.ButtonPos.Width - s.Width) / 2 + margin,
                    e.ButtonPos.Top + (e.ButtonPos.Height / 2 - s.Height) / 2);
            }

            // BOTTOM BUTTON
            gp.Reset();
            // The first visible button gets a rounded bottom-left corner, and other buttons get
            // the lower part of the notch.
            if (e.Index == _fistdrawnbuttonid)
            {
                AddLeftCircleBottom(gp, e.ButtonPos.Left, e.ButtonPos.Y, ButtonWidth, ybottom, ybottom / 4);
            }
            else
            {
                AddLeftArrowBottom(gp, e.ButtonPos.Left, e.ButtonPos.Y, ButtonWidth, ybottom, this._buttonarrow);
            }
            if (e.Index == _lastdrawnbuttonid)
            {
                AddRightCircleBottom(gp, e.ButtonPos.Left, e.ButtonPos.Y, ButtonWidth, ybottom, ybottom / 4);
            }
            else
            {
                AddRightArrowBottom(gp, e.ButtonPos.Left, e.ButtonPos.Y, ButtonWidth, ybottom, this._buttonarrow);
            }
            // The out colours are reused for the lower half's state.
            SetColors(lowerselected, out text, out border, out uppercolor, out lowercolor);
            using (Pen p = new Pen(border, 2))
            {
                FillButton(e.Graphics, gp, p, uppercolor, lowercolor, border, text, e.ButtonPos.Left, e.ButtonPos.Top + e.ButtonPos.Height / 2,
                    ButtonWidth + this._buttonarrow, e.ButtonPos.Height - e.ButtonPos.Height / 2);
            }

            // BOTTOM TEXT
            s = e.Graphics.MeasureString(lowertext, ButtonFont);
            using (SolidBrush b = new SolidBrush(text))
            {
                // (3H/2 − textHeight)/2 puts the text's centre at three quarters of the button
                // height, which is the middle of the lower half.
                e.Graphics.DrawString(lowertext, ButtonFont, b, e.ButtonPos.Left + (e.ButtonPos.Width - s.Width) / 2 + margin,
                    e.ButtonPos.Top + (e.ButtonPos.Height * 3 / 2 - s.Height) / 2);
            }
        }

        private void Pages_Event_Add(object sender, EventfulList<DyTabPage>.EventfulListEventArgs e)
        {
            // Pages fill the lower panel. BringToFront puts the new page above earlier pages and
            // the base page in the z-order.
            this.sc.Panel2.Controls.Add(e.Item);
            e.Item.Dock = DockStyle.Fill;
            e.Item.BringToFront();

            // Every page after the first starts hidden, so only the selected page is seen.
            if (Pages.Count > 1)
            {
                e.Item.Hide();
            }
            else
            {
                // first page is always showed. Without this the (this._base) would stay in panel2 in case SelectedIndex was set before
                // AddPage
                SelectedTabIndex = 0;
                this._selectedtab = Pages[0];
            }
        }


        private void Pages_Event_Remove(object sender, EventfulList<DyTabPage>.EventfulListEventArgs e)
        {
            // The page is only detached from the lower panel. Selection fields are left as they
            // are.
            this.sc.Panel2.Controls.Remove(e.Item);
        }

        private void DyTabcontrol_Load(object sender, EventArgs e)
        {
            // Each page is added to the lower panel again when the control loads.
            foreach (var item in Pages)
            {
                this.sc.Panel2.Controls.Add(item);
            }
        }

        /// <summary>
        /// Adds the left round end of a tab button to the path
        /// </summary>
        public void AddLeftCircle(GraphicsPath gp, int x, int y, int width, int height, int radius)
        {
            // Path order matters: left-end helpers run from the middle of the top edge round to
            // the middle of the bottom edge, and right-end helpers run back. Any left half
            // followed by any right half forms one closed outline.
            gp.AddLine(x + width / 2, y, x + radius, y);
            // AddArc takes a bounding box, so each corner arc has radius/2 as its actual radius.
            // GraphicsPath joins any gap to the previous line.
            gp.AddArc(x, y, radius, radius, 270, -90);
            gp.AddLine(x, y + radius, x, y + height - radius);
            gp.AddArc(x, y + height - radius, radius, radius, 180, -90);
            gp.AddLine(x + radius, y + height, x + width / 2, y + height);
        }
        /// <summary>
        /// Adds the right round end of a tab button to the path
        /// </summary>
        public void AddRightCircle(GraphicsPath gp, int x, int y, int width, int height, int radius)
        {
            gp.AddLine(x + width / 2, y + height, x + width - radius, y + height);
            gp.AddArc(x + width - radius, y + height - radius, radius, radius, 90, -90);
            gp.AddLine(x + width, y + height - radius, x + width, y + radius);
            gp.AddArc(x + width - radius, y, radius, radius, 0, -90);
            gp.AddLine(x + width - radius, y, x + width / 2, y);
        }
        public void AddRightCircleTop(GraphicsPath gp, int x, int y, int width, int height, int radius)
        {
            // Top-half variants split at height/2. Left-top runs from the top middle to
            // mid-height, and right-top runs from mid-height back to the top middle.
            gp.AddLine(x + width / 2, y + height / 2, x + width, y + height / 2);
            gp.AddLine(x + width, y + height / 2, x + width, y + radius);
            gp.AddArc(x + width - radius, y, radius, radius, 0, -90);
            gp.AddLine(x + width - radius, y, x + width / 2, y);
        }
        public void AddRightCircleBottom(GraphicsPath gp, int x, int y, int width, int height, int radius)
        {
            // Bottom-half variants run from mid-height to the bottom middle on the left, and back
            // up on the right.
            gp.AddLine(x + width / 2, y + height, x + width - radius, y + height);
            gp.AddArc(x + width - radius, y + height - radius, radius, radius, 90, -90);
            gp.AddLine(x + width, y + height - radius, x + width, y + height / 2);
            gp.AddLine(x + width, y + height / 2, x + width / 2, y + height / 2);
        }
        /// <summary>
        /// Adds the left arrow end of a tab button to the path
        /// </summary>
        public void AddLeftArrow(GraphicsPath gp, int x, int y, int width, int height, int margin)
        {
            // The left end is a notch whose point sits margin pixels inside the button at
            // mid-height. It matches the previous button's arrow tip, so neighbouring buttons look
            // like chevrons.
            gp.AddLine(x + width / 2, y, x, y);
            gp.AddLine(x, y, x + margin, y + height / 2);
            gp.AddLine(x + margin, y + height / 2, x, y + height);
            gp.AddLine(x, y + height, x + width / 2, y + height);
        }
        public void AddLeftArrowTop(GraphicsPath gp, int x, int y, int width, int height, int margin)
        {
            gp.AddLine(x + width / 2, y, x, y);
            gp.AddLine(x, y, x + margin, y + height / 2);
            gp.AddLine(x + margin, y + height / 2, x + width / 2, y + height / 2);
        }
        public void AddLeftArrowBottom(GraphicsPath gp, int x, int y, int width, int height, int margin)
        {
            gp.AddLine(x + width / 2, y + height / 2, x + margin, y + height / 2);
            gp.AddLine(x + margin, y + height / 2, x, y + height);
            gp.AddLine(x, y + height, x + width / 2, y + height);
        }
        public void AddLeftCircleTop(GraphicsPath gp, int x, int y, int width, int height, int radius)
        {
            gp.AddLine(x + width / 2, y, x + radius, y);
            gp.AddArc(x, y, radius, radius, 270, -90);
            gp.AddLine(x, y + radius, x, y + height / 2);
            gp.AddLine(x, y + height / 2, x + width / 2, y + height / 2);
        }
        public void AddLeftCircleBottom(GraphicsPath gp, int x, int y, int width, int height, int radius)
        {
            gp.AddLine(x + width / 2, y + height / 2, x, y + height / 2);
            gp.AddLine(x, y + height / 2, x, y + height - radius);
            gp.AddArc(x, y + height - radius, radius, radius, 180, -90);
            gp.AddLine(x + radius, y + height, x + width / 2, y + height);
        }
        /// <summary>
        /// Adds the right arrow end of a tab button to the path
        /// </summary>
        public void AddRightArrow(GraphicsPath gp, int x, int y, int width, int height, int margin)
        {
            // The right end is an arrow whose tip sits margin pixels beyond the button width at
            // mid-height.
            gp.AddLine(x + width / 2, y + height, x + width, y + height);
            gp.AddLine(x + width, y + height, x + width + margin, y + height / 2);
            gp.AddLine(x + width + margin, y + height / 2, x + width, y);
            gp.AddLine(x + width, y, x + width / 2, y);
        }
        public void AddRightArrowTop(GraphicsPath gp, int x, int y, int width, int height, int margin)
        {
            gp.AddLine(x + width / 2, y + height / 2, x + width + margin, y + height / 2);
            gp.AddLine(x + width + margin, y + height / 2, x + width, y);
            gp.AddLine(x + width, y, x + width / 2, y);
        }
        public void AddRightArrowBottom(GraphicsPath gp, int x, int y, int width, int height, int margin)
        {
            gp.AddLine(x + width / 2, y + height, x + width, y + height);
            gp.AddLine(x + width, y + height, x + width + margin, y + height / 2);
            gp.AddLine(x + width + margin, y + height / 2, x + width / 2, y + height / 2);
        }
        /// <summary>
        /// Builds the outline of a button in the path, with round or arrow ends depending on its position
        /// </summary>
        public void AddButtonAt(GraphicsPath gp, int x, int y, int width, int height, int index, int count, int radius, int margin)
        {
            // The path is reset first, so callers can reuse one GraphicsPath for every button.
            gp.Reset();
            // Index -1 is the leading home button, which gets a round left end. Every page button
            // starts with a notch, including the first.
            if (index == -1)
            {
                AddLeftCircle(gp, x, y, width, height, radius);
            }
            else
            {
                AddLeftArrow(gp, x, y, width, height, margin);
            }
            // Only the last visible button gets a round right end. Here the index is the display
            // index, compared against a TabIndex.
            if (index == _lastdrawnbuttonid)
            {
                AddRightCircle(gp, x, y, width, height, radius);
            }
            else
            {
                AddRightArrow(gp, x, y, width, height, margin);
            }

        }
        /// <summary>
        /// Draws background of rectangle
        /// </summary>
        public void DrawButtonBackground(Graphics gr, Color col, int width, int height)
        {

            // Fills the whole strip behind the buttons with the title gradient.
            using (Pen p = new Pen(col, 2))
            {
                using (LinearGradientBrush linGrBrush = new LinearGradientBrush(
                new Point(0, 0),
                new Point(0, height),
                SumoSettings.MainTCColors.TitleBackTop,   // Opaque top 
                SumoSettings.MainTCColors.TitleBackBottom))
                {
                    // bottom 
                    gr.FillRectangle(linGrBrush, -1, 0, width + 2, height);
                    // The lines run from -1 to width+2 so the 2 px pen covers both edges
                    // completely.
                    gr.DrawLine(p, -1, 0, width + 2, 0);
                    gr.DrawLine(p, -1, height - 1, width + 2, height - 1);
                }
            };
        }
        /// <summary>
        /// paints a given path with given color
        /// </summary>
        private void FillButton(Graphics gr, GraphicsPath gp, Pen pn, Color b1, Color b2, Color buttonBorder, Color text, int x, int y, int w, int h)
        {
            // The gradient is vertical and starts at y 0 whatever y is passed.
            using (LinearGradientBrush linGrBrush = new LinearGradientBrush(
                    new Point(x, 0),
                    new Point(x, h),
                    b1,   // Opaque top 
                    b2)) // bottom 
            {
                gr.FillPath(linGrBrush, gp);
                // The shared brush's colour is set to the text colour as a side effect. The paint
                // code relies on this, because its DrawString calls and the home icon's pen use
                // Common_Brush right after FillButton.
                pn.Color = buttonBorder; SumoSettings.CommonColors.Common_Brush.Color = text;
                gr.DrawPath(pn, gp);
            }
        }
        /// <summary>
        /// Gets DySelected state for tab
        /// </summary>
        private DySelected GetDySelected(DyTabPage tab)
        {
            // first check DyTabPage things
            if (!tab.Enabled)
            {
                // Disabled overrides every other state, including selected and blinking.
                return DySelected.Disabled;
            }
            else
            {
                // A selected page never blinks. The other pages show blink colours only on even
                // ticks.
                if (tab.TabIndex != SelectedTabIndex && tab.BlinkTime > 0 && this._time % 2 == 0)
                {
                    return DySelected.Blinking;
                }
                else
                {
                    return GetDySelected(tab.TabIndex);
                }
            }
        }

        /// <summary>
        /// Gets DySelected state base on id"s
        /// </summary>
        private DySelected GetDySelected(int index)
        {
            // Selected wins over hovered. Because the page's TabIndex is compared with the map's
            // display index, highlighting lines up only while TabIndex equals the page's position.
            // The index -2 used for "nothing hovered" matches no button.
            if (index == this.SelectedTabIndex)
            {
                return DySelected.Selected;
            }
            else if (index == this.HoveredTabIndex)
            {
                return DySelected.Hovered;
            }
            else
            {
                return DySelected.Normal;
            }
        }
        /// <summary>
        /// Paints topbuttons
        /// </summary>
        private void pb_buttons_Paint(object sender, PaintEventArgs e)
        {
            Graphics gr = e.Graphics;
            // With a 40 px picture box, ybottom is 39 and the radius is 9.
            int ybottom = pb_buttons.Height - 1; // y coordinate of bottom of the button
            int radious = ybottom / 4;

            GraphicsPath gp = new GraphicsPath();
            gr.SmoothingMode = SmoothingMode.AntiAlias;
            gr.TextRenderingHint = TextRenderingHint.AntiAlias;

            DrawButtonBackground(gr, SumoSettings.MainTCColors.ButtonBorder, pb_buttons.Width, pb_buttons.Height);

            // The original clip is kept so the right scroll button can be drawn after the logo
            // clip has been applied.
            Region currentClip = gr.Clip;
            _clipWidth = Width;

            if (Logo != null)
            {
                // The logo is scaled to the strip height. For example, a 40 px strip and a 200×100
                // logo give ratio 0.4, so it is drawn 80 px wide and 5 px from the right edge.
                float ratio = (float)pb_buttons.Height / Logo.Height;
                float x = pb_buttons.Width - Logo.Width * ratio - 5;
                _logoWidth = Logo.Width * ratio;
                gr.DrawImage(Logo, x, 0, _logoWidth, Logo.Height * ratio);
                // Buttons are clipped to the left of the logo, so a long row never covers it.
                gr.Clip = new Region(new RectangleF(0, e.ClipRectangle.Top, x - 2, e.ClipRectangle.Height));
                _clipWidth = x - 2;
            }
            else
            {
                _logoWidth = 0;
            }
            // Finds the first and last visible buttons before drawing, because the ends of a
            // button depend on whether it is first or last.
            _fistdrawnbuttonid = -1;
            foreach (var item in this.Pages)
            {
                if (item.ButtonVisible)
                {
                    if (_fistdrawnbuttonid < 0)
                    {
                        _fistdrawnbuttonid = item.TabIndex;
                    }
                    _lastdrawnbuttonid = item.TabIndex;
                }
            }
            using (Pen p = new Pen(SumoSettings.CommonColors.Col_Black, 2))
            {
                int numtodisplay = 0;
                int nextx = FirstButtonX;

                // LOGO BUTTON 
                List<int> added = new List<int>();

                // The home button is a square ybottom wide at the current scroll offset, with
                // round left and arrow right ends.
                AddButtonAt(gp, nextx, 0, ybottom, ybottom, -1, Pages.Count, radious, this._buttonarrow);
                Color text, border, uppercolor, lowercolor;
                SetColors(GetDySelected(-1), out text, out border, out uppercolor, out lowercolor);

                FillButton(gr, gp, p, uppercolor, lowercolor, border, text, nextx, 0, ybottom + this._buttonarrow, ybottom);
                // FillButton has just set the shared brush to the text colour, and the house icon
                // is drawn in that colour.
                p.Color = SumoSettings.CommonColors.Common_Brush.Color;
                gp.Reset();
                gp.AddLine(nextx + ybottom * 0.25f, ybottom * 0.5f, nextx + ybottom * 0.25f, ybottom * 0.85f);
                gp.AddLine(nextx + ybottom * 0.25f, ybottom * 0.85f, nextx + ybottom * 0.75f, ybottom * 0.85f);
                gp.AddLine(nextx + ybottom * 0.75f, ybottom * 0.85f, nextx + ybottom * 0.75f, ybottom * 0.5f);
                gp.AddLine(nextx + ybottom * 0.75f, ybottom * 0.5f, nextx + ybottom * 0.85f, ybottom * 0.5f);
                gp.AddLine(nextx + ybottom * 0.85f, ybottom * 0.5f, nextx + ybottom * 0.5f, ybottom * 0.15f);
                gp.AddLine(nextx + ybottom * 0.5f, ybottom * 0.15f, nextx + ybottom * 0.15f, ybottom * 0.5f);
                gp.AddLine(nextx + ybottom * 0.15f, ybottom * 0.5f, nextx + ybottom * 0.25f, ybottom * 0.5f);
                gr.DrawRectangle(p, nextx + (ybottom * 0.4f), (ybottom * 0.55f), (ybottom * 0.2f), ybottom * 0.3f);
                gr.DrawPath(p, gp);

                // The page buttons start after the home button and one margin. GetTabAt subtracts
                // the same offset.
                nextx += ybottom + _buttonmargin;

                foreach (var item in Pages)
                {
                    // Pages that repeat a TabIndex are skipped. Hidden pages still use a display
                    // index but take no horizontal space, which matches CreateMap.
                    if (!added.Contains(item.TabIndex))
                    {
                        added.Add(item.TabIndex);
                        if (!item.ButtonVisible)
                        {
                            numtodisplay++;
                            continue;
                        }
                        if (CustomDrawing != null)
                        {
                            // The handler gets the button rectangle and the display index, not the
                            // TabIndex.
                            var cd = new CustomDyTabPageTitleEventArgs(gr, new Rectangle(nextx, 0, this.ButtonWidth, ybottom), numtodisplay);
                            CustomDrawing.Invoke(this, cd);
                            if (cd.CustomDraw)
                            {
                                numtodisplay++;
                                nextx += ButtonWidth + _buttonmargin;
                                continue;
                            }
                        }
                        // Each page button is ButtonWidth wide, and its arrow tip reaches into the
                        // following margin.
                        AddButtonAt(gp, nextx, 0, ButtonWidth, ybottom, numtodisplay, Pages.Count, radious, this._buttonarrow);
                        SizeF s = gr.MeasureString(item.Title, ButtonFont);
                        float margin = _buttonarrow;
                        // The text shifts right by the arrow depth, reduced by half of it on the
                        // first and the last visible button. With 10 this gives 10, 5, or 0 for a
                        // single button.
                        if (numtodisplay == _fistdrawnbuttonid)
                        {
                            margin -= _buttonarrow * 0.5f;
                        };
                        if (numtodisplay == _lastdrawnbuttonid)
                        {
                            margin -= _buttonarrow * 0.5f;
                        };
                        SetColors(GetDySelected(item), out text, out border, out uppercolor, out lowercolor);
                        FillButton(gr, gp, p, uppercolor, lowercolor, border, text, nextx, 0, ButtonWidth + this._buttonarrow, ybottom);

                        // Common_Brush was set to this button's text colour by FillButton just
                        // above.
                        gr.DrawString(item.Title, ButtonFont, SumoSettings.CommonColors.Common_Brush,
                            nextx + (ButtonWidth - s.Width) / 2 + margin, (ybottom - s.Height) / 2);
                        numtodisplay++;
                        nextx += ButtonWidth + _buttonmargin;
                    }
                }
                _lastx = nextx;

                // If the row was scrolled left but now ends before the right edge (for example
                // after a resize), it shifts right by the gap, but never past 0. FirstButtonX
                // −100, _lastx 700 and _clipWidth 760 give −40. The paint then restarts so the
                // arrows are drawn on the corrected layout.
                if (FirstButtonX < 0 && _lastx < _clipWidth - 1)
                {
                    float drag = _clipWidth - _lastx;
                    this.FirstButtonX = Math.Min(0, (int)(this.FirstButtonX + drag));
                    Refresh();
                    return;
                }

                // The row overflows, so a 20 px right scroll button is drawn at the right edge of
                // the button area. It is shown as selected while it is held down.
                if (_lastx > _clipWidth)
                {
                    gr.Clip = currentClip;
                    p.Color = SumoSettings.MainTCColors.ButtonBorder;
                    gp.Reset();

                    AddLeftCircle(gp, (int)_clipWidth - 20, 0, 20, ybottom, radious);
                    AddRightCircle(gp, (int)_clipWidth - 20, 0, 20, ybottom, radious);
                    SizeF s = gr.MeasureString(">", ButtonFont);
                    if (_clickstate == ClickState.RightButton)
                    {
                        FillButton(gr, gp, p, SumoSettings.MainTCColors.SelectedButtonBackTop, SumoSettings.MainTCColors.SelectedButtonBackBottom, SumoSettings.MainTCColors.SelectedButtonBorder,
                            SumoSettings.MainTCColors.SelectedButtonText, (int)_clipWidth - 20, 0, 20, ybottom);
                    }
                    else
                    {
                        FillButton(gr, gp, p, SumoSettings.MainTCColors.ButtonBackTop, SumoSettings.MainTCColors.ButtonBackBottom, SumoSettings.MainTCColors.ButtonBorder, 
                            SumoSettings.MainTCColors.ButtonText, (int)_clipWidth -20, 0, 20, ybottom);
                    }
                    gr.DrawString(">", ButtonFont, SumoSettings.CommonColors.Common_Brush, _clipWidth -10-s.Width/2, (ybottom - s.Height) / 2);

                }
                // Scrolled rows get a 20 px left scroll button at x 0, drawn over the home button.
                // MouseDown treats x < 20 as a press on it.
                if (FirstButtonX < 0)
                {
                    p.Color = SumoSettings.MainTCColors.ButtonBorder;
                    gp.Reset();

                    AddLeftCircle(gp, 0, 0, 20, ybottom, radious);
                    AddRightCircle(gp, 0, 0, 20, ybottom, radious);
                    SizeF s = gr.MeasureString("<", ButtonFont);
                    if (_clickstate == ClickState.LeftButton)
                    {
                        FillButton(gr, gp, p, SumoSettings.MainTCColors.SelectedButtonBackTop, SumoSettings.MainTCColors.SelectedButtonBackBottom, SumoSettings.MainTCColors.SelectedButtonBorder,
                            SumoSettings.MainTCColors.SelectedButtonText, 0, 0, 20, ybottom);
                    }
                    else
                    {
                        FillButton(gr, gp, p, SumoSettings.MainTCColors.ButtonBackTop, SumoSettings.MainTCColors.ButtonBackBottom, SumoSettings.MainTCColors.ButtonBorder,
                            SumoSettings.MainTCColors.ButtonText, 0, 0, 20, ybottom);
                    }
                    gr.DrawString("<", ButtonFont, SumoSettings.CommonColors.Common_Brush, 10 - s.Width /2 , (ybottom - s.Height) /2);
                }
            }
        }
        /// <summary>
        /// Creates mapping bitmap for detecting the button on top of which the mouse is
        /// </summary>
        private void CreateMap()
        {
            if (map_bmp != null)
            {
                map_bmp.Dispose();
            }
            map_pages = Pages.Count;
            // The map covers only the page buttons, starting at x 0. With 3 pages, width 180 and
            // margin 10 it is 3·190 − 10 = 570 px wide. GetTabAt returns before calling this when
            // there are no pages, where the width would be negative.
            int width = (ButtonWidth + this._buttonmargin) * map_pages - this._buttonmargin;
            int height = pb_buttons.Height;
            int radious = height / 4;
            map_bmp = new Bitmap(width, height);
            // Antialiasing is not turned on here, unlike in painting, so edge pixels keep the
            // exact colour for their index.
            Graphics gr = Graphics.FromImage(map_bmp);
            GraphicsPath gp = new GraphicsPath();
            int numtodisplay = 0;
            int nextx = 0;
            List<int> added = new List<int>();

            foreach (var item in Pages)
            {
                if (!added.Contains(item.TabIndex))
                {
                    added.Add(item.TabIndex);
                    // Hidden pages use a display index but no space, as in painting, so map
                    // indices match the drawn buttons.
                    if (!item.ButtonVisible)
                    {
                        numtodisplay++;
                        continue;
                    }
                    AddButtonAt(gp, nextx, 0, ButtonWidth, height, numtodisplay, Pages.Count, radious, this._buttonmargin);
                    // Each button is filled with a colour made from its display index. GetTabAt
                    // reads it back with the matching DConv.IDFromColor.
                    SumoSettings.CommonColors.Common_Brush.Color = DConv.ColorFromID(numtodisplay);
                    gr.FillPath(SumoSettings.CommonColors.Common_Brush, gp);

                    numtodisplay++;
                    nextx += ButtonWidth + this._buttonmargin;
                }
            }

        }

        /// <summary>
        /// Returns the tab user clicked
        /// </summary>
        /// <param name="e">Coordinates of the mouse click</param>
        private int GetTabAt(Point e)
        {
            int index = -1;

            int x = 0;
            int y = 0;


            // With no pages there is nothing to hit, and building a map would fail.
            if (Pages.Count == 0)
            {
                return -1;
            }
            // Clicks on the logo area never hit a tab.
            if (Logo != null && e.X >= _clipWidth)
            {
                return -1;
            }

            // map_pages tracks only the page count. Changes to ButtonVisible or TabIndex need
            // ResetMap to force a rebuild.
            if (map_bmp == null || map_pages != Pages.Count)
            {
                CreateMap();
            }
            // Converts to map coordinates by removing the scroll offset and the home button plus
            // its margin. FirstButtonX −50, ButtonHeight 40, margin 10 and e.X 200 give x = 200.
            x = e.X - FirstButtonX - ButtonHeight - _buttonmargin;
            y = e.Y;

            // Points outside the map, such as the home button or the area past the last button,
            // return -1.
            if (x >= 0 && x < map_bmp.Width && y >= 0 && y < map_bmp.Height)
            {
                index = DConv.IDFromColor(map_bmp.GetPixel(x, y));
            }


            return index;
        }
        /// <summary>
        /// Selects the tab by given coordinate on click
        /// </summary>
        private void ClickToSelectTab(Point e, int index)
        {
            // Clicks that hit no page, including the home button, raise the event with index -1
            // and the upper-half flag set to true.
            if (index < 0)
            {
                index = -1;
                TabPageSelected.Invoke(this, new DyTabPageSelectedEventArgs(e, index, this.SelectedTabIndex, true));
            }
            else if (Pages[index].Enabled)
            {
                // The returned index is a display index, used here as a Pages position. The two
                // match because display indices count each distinct TabIndex in list order.
                // Disabled pages raise no event.
                TabPageSelected.Invoke(this, new DyTabPageSelectedEventArgs(e, index, this.SelectedTabIndex, ((e.Y < map_bmp.Height / 2))));
            }
            // The selection index changes even when no event was raised. The setter only repaints
            // and does not show or hide a page.
            if (index != SelectedTabIndex)
            {
                SelectedTabIndex = index;
            }
        }

        private void pb_buttons_Resize(object sender, EventArgs e)
        {
            try
            {
                // A resize of the strip changes its width and height, so the whole control is
                // repainted.
                GSE.Logger.LogDebug("GUI_OPERATION", "RESIZE: dytabcontrol pb_buttons - refresh()");
                Refresh();
            }
            catch (Exception ex)
            {

                // Errors thrown while repainting are logged and shown to the user instead of
                // leaving the resize event.
                GSE.Logger.LogError("GUI_OPERATION", "Resize Error");
                GSE.Logger.LogException(ex);
                SumoMessageBox.Show("Resize error occured. Please send the log to support@vendor.example (logs are found at View->Directories->Logs)");
            }
        }

        private void pb_buttons_MouseDown(object sender, MouseEventArgs e)
        {
            // A press on the left scroll button, which exists only while the row is scrolled,
            // starts scrolling left. A setting of 0 produces no movement.
            if (FirstButtonX < 0 && e.X < 20)
            {
                _clickstate = ClickState.LeftButton;
                _dragSpeed = -GSE.Settings.INI.GetInteger("MainTabControl_ScrollingSpeed", 0);
                if (!tm_scroll.Enabled)
                {
                    tm_scroll.Start();
                }
            }
            else if (_lastx > _clipWidth && e.X > _clipWidth - 20 && e.X < _clipWidth)
            {
                _clickstate = ClickState.RightButton;
                _dragSpeed = GSE.Settings.INI.GetInteger("MainTabControl_ScrollingSpeed", 0);
                if (!tm_scroll.Enabled)
                {
                    tm_scroll.Start();
                }
            }
            else
            {
                // Any other press may become a click or a drag. _dragUsed is cleared here and
                // nowhere else.
                _dragUsed = false;
                _selectix = GetTabAt(e.Location);
                _clickstate = ClickState.Click;
            }
            // Recorded in every case. MouseMove measures drag distance from here, and the arrow
            // states call MouseDown again to update it.
            _dragpoint = e.Location;
        }
        private void pb_buttons_MouseUp(object sender, MouseEventArgs e)
        {
            switch (_clickstate)
            {
                case ClickState.Click:
                    // Selects only when the tab under the release is the one under the press.
                    // After a drag the state is Drag, which selects nothing.
                    if (GetTabAt(e.Location) == _selectix)
                    {
                        ClickToSelectTab(e.Location, _selectix);
                    }
                    break;
                case ClickState.LeftButton:
                case ClickState.RightButton:
                    tm_scroll.Stop();
                    _clickstate = ClickState.None;
                    pb_buttons.Refresh();
                    break;
                default:
                    break;
            }
            // Every release ends the gesture, so the next mouse move is treated as hovering.
            _clickstate = ClickState.None;
        }

        /// <summary>
        /// A positive drag scrolls the row left to reveal later buttons, and a negative drag
        /// scrolls it back. FirstButtonX stays within [−overflow, 0].
        /// </summary>
        private void DragButtons(int drag)
        {
            int origfirst = FirstButtonX;
            // Overflow in pixels. With _lastx 900 and _clipWidth 760 it is 140, so a drag of 200
            // is clamped to 140.
            int maxdrag = _lastx - (int)_clipWidth;
            // A row that fits cannot be scrolled further left. Scrolling right is still allowed so
            // a scrolled row can return to 0.
            if (maxdrag <= 0 && drag >= 0)
            {
                return;
            }
            if (drag > maxdrag && drag > 0)
            {
                drag = maxdrag;
            }
            FirstButtonX -= drag;
            if (FirstButtonX > 0)
            {
                FirstButtonX = 0;
            }
            // The map is discarded and rebuilt on the next hit test.
            if (map_bmp != null)
            {
                map_bmp.Dispose();
                map_bmp = null;
            }
            // Only a real change in position counts as a drag. MouseMove uses this to tell a drag
            // from a move that had no effect.
            if (origfirst != FirstButtonX)
            {
                _dragUsed = true;
            }
            pb_buttons.Refresh();
        }


        /// <summary>
        /// Forces the next hit test to rebuild the map. This is needed when button visibility or
        /// TabIndex values change without changing the page count.
        /// </summary>
        public void ResetMap()
        {
            if (map_bmp != null)
            {
                map_bmp.Dispose();
            }
            map_bmp = null;
        }

        private void pb_buttons_MouseMove(object sender, MouseEventArgs e)
        {
            switch (_clickstate)
            {
                case ClickState.None:
                    this.HoverPoint = e.Location;
                    // GetTabAt returns -1 both for the home button and for gaps. Anything right of
                    // the home button is changed to -2, so only a pointer over the home button
                    // highlights it.
                    this.HoveredTabIndex = this.GetTabAt(e.Location);
                    if (this.HoveredTabIndex < 0)
                    {
                        if (e.Location.X > this.FirstButtonX + this.ButtonHeight)
                        {
                            this.HoveredTabIndex = -2;
                        }
                    }
                    pb_buttons.Refresh();
                    break;
                case ClickState.Click:
                case ClickState.Drag:
                    // Any horizontal movement while pressed drags the row. Moving the pointer 15
                    // px left gives drag 15, which scrolls the row 15 px left.
                    if (e.X != _dragpoint.X)
                    {
                        _clickstate = ClickState.Drag;
                        int drag = _dragpoint.X - e.X;
                        _dragpoint = e.Location;
                        this.DragButtons(drag);
                        // If the row did not move, for example when it fits already, the state
                        // goes back to Click so the release can still select a tab.
                        if (!_dragUsed)
                        {
                            _clickstate = ClickState.Click;
                            return;
                        }
                    }
                    break;
                case ClickState.LeftButton:
                case ClickState.RightButton:
                    // Runs the press logic again at the current position. If the pointer has left
                    // the scroll button, MouseDown falls through to Click, and scrolling stops
                    // below.
                    this.pb_buttons_MouseDown(sender, e);
                    if (this._clickstate != ClickState.LeftButton && this._clickstate != ClickState.RightButton)
                    {
                        this.tm_scroll.Stop();
                        _clickstate = ClickState.None;
                    }
                    break;
                default:
                    break;
            }
        }

        private void tm_blink_Tick(object sender, EventArgs e)
        {
            // Counts the pages still blinking and lowers each counter by one per tick.
            int tocount = 0;
            foreach (var item in Pages)
            {
                if (item.BlinkTime > 0)
                {
                    tocount++;
                    item.BlinkTime--;
                }

            }
            if (tocount > 0)
            {
                // Advancing _time flips the colour phase that SetColors and GetDySelected check.
                _time++;
                this.pb_buttons.Refresh();
            }
            else
            {
                // When no page is blinking the timer stops, and the next BlinkPage call can start
                // it again.
                tm_blink.Stop();
                _blinking = false;
            }
        }

        private void DyTabControl_Resize(object sender, EventArgs e)
        {
            try
            {
                // The control's size changes the clip width and overflow, so the button row is
                // repainted.
                GSE.Logger.LogDebug("GUI_OPERATION", "RESIZE: dytabcontrol - refresh()");
                Refresh();
            }
            catch (Exception ex)
            {
                GSE.Logger.LogError("GUI_OPERATION", "Resize Error");
                GSE.Logger.LogException(ex);
                // Errors thrown while repainting are logged and shown instead of leaving the
                // resize event.
                SumoMessageBox.Show("Resize error occured. Please send the log to support@vendor.example (logs are found at View->Directories->Logs)");            
            }
        }

        private void tm_scroll_Tick(object sender, EventArgs e)
        {
            // Scroll speed scales with the control width. The step per tick is speed · 50/1000,
            // and the int cast truncates it. A setting of 20 at width 1000 gives 1 px per tick; at
            // width 500 it gives 0.5, which truncates to 0.
            double speed = this._dragSpeed * this.Width * 0.001;
            // The timer can fire after the gesture has ended, so the step is applied only while a
            // scroll button is held.
            if (_clickstate == ClickState.LeftButton || _clickstate == ClickState.RightButton)
            {
                DragButtons((int)(speed * tm_scroll.Interval / 1000d));
            }
        }

        private void pb_buttons_MouseLeave(object sender, EventArgs e)
        {
            // -2 matches no button, so when the pointer leaves, every hover highlight, including
            // the home button's, is cleared.
            this.HoveredTabIndex = -2;
            this.pb_buttons.Refresh();
        }



        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            if (map_bmp != null)
            {
                map_bmp.Dispose();
            }
            // The control created ButtonFont itself, so it releases the font here along with the
            // hit map.
            this.ButtonFont.Dispose();
            base.Dispose(disposing);
        }

        private System.ComponentModel.IContainer components;
        public System.Windows.Forms.SplitContainer sc;
        private System.Windows.Forms.PictureBox pb_buttons;
        private System.Windows.Forms.Timer tm_blink;
        private System.Windows.Forms.Timer tm_scroll;

        /// <summary>
        /// Builds the layout. The split container is horizontal, and its top panel is fixed with a
        /// 1 px splitter that cannot be moved. The top panel holds the button picture box docked to
        /// fill, so ButtonHeight equals the splitter distance. Mouse, paint and resize events are
        /// wired to the handlers above, tm_blink ticks every 200 ms and tm_scroll every 50 ms.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.sc = new System.Windows.Forms.SplitContainer();
            this.pb_buttons = new System.Windows.Forms.PictureBox();
            this.tm_blink = new System.Windows.Forms.Timer(this.components);
            this.tm_scroll = new System.Windows.Forms.Timer(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.sc)).BeginInit();
            this.sc.Panel1.SuspendLayout();
            this.sc.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pb_buttons)).BeginInit();
            this.SuspendLayout();
            // 
            // sc
            // 
            this.sc.BackColor = System.Drawing.Color.White;
            this.sc.Dock = System.Windows.Forms.DockStyle.Fill;
            this.sc.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.sc.IsSplitterFixed = true;
            this.sc.Location = new System.Drawing.Point(0, 0);
            this.sc.Name = "sc";
            this.sc.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // sc.Panel1
            // 
            this.sc.Panel1.Controls.Add(this.pb_buttons);
            this.sc.Panel1MinSize = 0;
            this.sc.Panel2MinSize = 0;
            this.sc.Size = new System.Drawing.Size(347, 300);
            this.sc.SplitterDistance = 40;
            this.sc.SplitterWidth = 1;
            this.sc.TabIndex = 0;
            // 
            // pb_buttons
            // 
            this.pb_buttons.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pb_buttons.Location = new System.Drawing.Point(0, 0);
            this.pb_buttons.Name = "pb_buttons";
            this.pb_buttons.Size = new System.Drawing.Size(347, 40);
            this.pb_buttons.TabIndex = 0;
            this.pb_buttons.TabStop = false;
            this.pb_buttons.Paint += new System.Windows.Forms.PaintEventHandler(this.pb_buttons_Paint);
            this.pb_buttons.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pb_buttons_MouseDown);
            this.pb_buttons.MouseLeave += new System.EventHandler(this.pb_buttons_MouseLeave);
            this.pb_buttons.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pb_buttons_MouseMove);
            this.pb_buttons.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pb_buttons_MouseUp);
            this.pb_buttons.Resize += new System.EventHandler(this.pb_buttons_Resize);
            // 
            // tm_blink
            // 
            this.tm_blink.Interval = 200;
            this.tm_blink.Tick += new System.EventHandler(this.tm_blink_Tick);
            // 
            // tm_scroll
            // 
            this.tm_scroll.Interval = 50;
            this.tm_scroll.Tick += new System.EventHandler(this.tm_scroll_Tick);
            // 
            // DyTabControl
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this.sc);
            this.Name = "DyTabControl";
            this.Size = new System.Drawing.Size(347, 300);
            this.Load += new System.EventHandler(this.DyTabcontrol_Load);
            this.Resize += new System.EventHandler(this.DyTabControl_Resize);
            this.sc.Panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.sc)).EndInit();
            this.sc.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pb_buttons)).EndInit();
            this.ResumeLayout(false);

        }
    }

}
