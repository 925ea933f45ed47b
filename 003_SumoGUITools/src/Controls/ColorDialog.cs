/*
 * Implements a WinForms color picker with four kinds of input: swatch grids, a nine-step gradient,
 * three RGB numeric fields, and dragging from the current-color swatch to sample any screen pixel.
 * The Paint handler draws every swatch by hand and records each one's hit rectangle in
 * _regbuttons, keyed the same way as _registered_colors. Mouse clicks are resolved against those
 * records, so hit-testing reflects the last paint. SelectedColor is the shared state: each input
 * that picks a color writes it, then UpdateNUD syncs the fields and rebuilds the gradient before
 * Refresh repaints. ReorderToDPI sizes the form with the same nine-column row arithmetic that
 * PaintPalette uses to lay swatches out.
 */
using SumoGUITools.Controls.ColorDialogInternal;
using SumoGUITools.LightControls;
using SumoGUITools.Support;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
namespace SumoGUITools.Controls
{ 
    public class ColorDialog : Form
    {
        /// <summary>
        /// A reusable 1x1 ARGB buffer that GetColorAt copies a single screen pixel into.
        /// </summary>
        Bitmap _screenPixel = new Bitmap(1, 1, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
        ColorIndicatorPopup _cip = new ColorIndicatorPopup();
        RegisteredButtonCollection _regbuttons = new RegisteredButtonCollection(10);
        static Image _picker = Properties.Resources.colorpicker;
        static Image _refresh = Properties.Resources.reset;
        static Random _rnd = new Random();
        enum ColDialogState
        {
            None,
            LookingForColor
        }
        /// <summary>
        /// Only LookingForColor makes MouseMove sample the screen; it is set on a press inside
        /// _colorPickerRect and cleared on any mouse-up.
        /// </summary>
        ColDialogState _state = ColDialogState.None;
        public Color SelectedColor { get; set; } = Color.White;
        [DllImport("user32.dll")]
        static extern bool GetCursorPos(ref System.Drawing.Point lpPoint);
        Point _mpos;
        SolidBrush _br = new SolidBrush(Color.Black);
        Pen _pn = new Pen(Color.Black);
        StringFormat _sformat = new StringFormat();
        List<ColorPalette> _palettes = new List<ColorPalette>();
        ColorPalette _random_palette = new ColorPalette("Random colors");
        ColorPalette _gradient_palette = new ColorPalette("Gradient colors");
        ColorPalette _custom_palette = new ColorPalette("Custom colors");
        ColorPalette _selected_palette = new ColorPalette("Selected color");
        Dictionary<string, ColorData> _registered_colors = new Dictionary<string, ColorData>();
        float _buttonwidth = 20;
        int _alpha = 255;
        float _margin = 5;
        float _innermargin = 2;

        bool _nud_updating;
        /// <summary>
        /// Filled in during painting from the selected-color swatch's position, so it is empty
        /// until the first paint.
        /// </summary>
        RectangleF _colorPickerRect;
        // menu
        RegisteredButton _menu_origin;
        /// <summary>
        /// Number of swatch columns per row; ReorderToDPI derives the client width from it and
        /// PaintPalette wraps rows at that width.
        /// </summary>
        const int RowLength = 9;
        [DllImport("gdi32.dll", ExactSpelling = true, CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int BitBlt(IntPtr hDC, int x, int y, int nWidth, int nHeight, IntPtr hSrcDC, int xSrc, int ySrc, int dwRop);

        DPIHandler DPIHandler;

        System.ComponentModel.IContainer components;
        NumericUpDown nud_red;
        NumericUpDown nud_green;
        NumericUpDown nud_blue;
        ContextMenuStrip cm_custom;
        ToolStripMenuItem mi_removeItem;
        Button bt_ok;

        /// <summary>
        /// InitializeComponent must run before the DPI handler is set up, because ReorderToDPI,
        /// reached through DPIChanged, moves the numeric fields and the OK button.
        /// </summary>
        public ColorDialog()
        {
            DoubleBuffered = true;
            InitializeComponent();
            Disposed += Form1_Disposed;
            DPIHandler = new DPIHandler(this);
            DPIHandler.DPIChanged.RegisterPermanent(DPIChanged);
            DPIHandler.TriggerEvents();
        }

        private void Form1_Disposed(object sender, EventArgs e)
        {
            _br.Dispose();
            _pn.Dispose();
            _sformat.Dispose();
            // Calls Free on the DPIChanged event that the constructor registered with.
            DPIHandler.DPIChanged.Free();
        }

        void DPIChanged(object sender, DPIChangedEventArgs e)
        {
            ReorderToDPI();
        }

        /// <summary>
        /// Only a press on the selected-color swatch starts sampling. GetCursorPos gives screen
        /// coordinates, and the popup is placed 8 scaled pixels right of and above the cursor.
        /// </summary>
        private void Form1_MouseDown(object sender, MouseEventArgs e)
        {
            if (_colorPickerRect.Contains(e.Location))
            {
                Cursor = Cursors.Cross;
                _state = ColDialogState.LookingForColor;
                _cip.Show();
                Point position = new Point();
                GetCursorPos(ref position);
                _cip.Left = position.X + (int)(8 * DPIHandler.DPIRatio);
                _cip.Top = position.Y - (int)(8 * DPIHandler.DPIRatio) - _cip.Height;
                _cip.Show();
                _cip.Width = (int)(20 * DPIHandler.DPIRatio);
                _cip.Height = (int)(20 * DPIHandler.DPIRatio);
            }
        }

        private void Form1_MouseUp(object sender, MouseEventArgs e)
        {
            Cursor = Cursors.Default;
            _state = ColDialogState.None;
            _cip.Hide();
        }

        /// <summary>
        /// While sampling, each move reads the screen pixel under the cursor, so SelectedColor
        /// takes that pixel's color, including its alpha, rather than _alpha.
        /// </summary>
        private void Form1_MouseMove(object sender, MouseEventArgs e)
        {
            _mpos = e.Location;
            if (_state == ColDialogState.LookingForColor)
            {
                Point position = new Point();
                GetCursorPos(ref position);
                _cip.BackColor = SelectedColor = GetColorAt(position);
                _cip.Left = position.X + (int)(8 * DPIHandler.DPIRatio);
                _cip.Top = position.Y - (int)(8 * DPIHandler.DPIRatio) - _cip.Height;
                UpdateNUD();
                Refresh();
            }
        }



        /// <summary>
        /// Blits one pixel from the screen device context (from a null window handle) into
        /// _screenPixel, then reads it back. Both HDCs are released before their Graphics objects
        /// are disposed and before GetPixel touches the bitmap.
        /// </summary>
        public Color GetColorAt(Point location)
        {
            using (Graphics gdest = Graphics.FromImage(_screenPixel))
            {
                using (Graphics gsrc = Graphics.FromHwnd(IntPtr.Zero))
                {
                    IntPtr hSrcDC = gsrc.GetHdc();
                    IntPtr hDC = gdest.GetHdc();
                    BitBlt(hDC, 0, 0, 1, 1, hSrcDC, location.X, location.Y, (int)CopyPixelOperation.SourceCopy);
                    gdest.ReleaseHdc();
                    gsrc.ReleaseHdc();
                }
            }
            return _screenPixel.GetPixel(0, 0);
        }

        /// <summary>
        /// Scales the margins and swatch size, then fixes the client width to 2 margins plus 9
        /// columns. At ratio 1 that is 10 + 9*22 = 208, with columns starting at 5, 27, 49 and so
        /// on. On the constructor call _palettes is still empty, so only the fixed rows are
        /// counted; ColorSetup calls it again once palettes exist.
        /// </summary>
        void ReorderToDPI()
        {
            _margin = 5 * DPIHandler.DPIRatio;
            _innermargin = 2 * DPIHandler.DPIRatio;
            _buttonwidth = 20 * DPIHandler.DPIRatio;


            // wdiff is the non-client border width; adding it keeps the client area at the
            // computed size.
            int wdiff = Width - ClientRectangle.Width;
            Width = (int)(wdiff + _margin * 2 + RowLength * (_buttonwidth + _innermargin));
            // The three fields and OK sit on column boundaries 1, 3, 5 and 7; each field is two
            // columns wide, so at ratio 1 they land at x = 27, 71 and 115, with OK at 159.
            nud_red.Left = (int)(1 * (_buttonwidth + _innermargin) + _margin);
            nud_green.Left = (int)(3 * (_buttonwidth + _innermargin) + _margin);
            nud_blue.Left = (int)(5 * (_buttonwidth + _innermargin) + _margin);
            bt_ok.Left = (int)(7 * (_buttonwidth + _innermargin) + _margin);
            bt_ok.Text = AlriBex.Language.Entry("OK");

            _pn.Width = 2 * DPIHandler.DPIRatio;
            float y = _margin;

            using (Graphics gr = CreateGraphics())
            {
                foreach (ColorPalette palette in _palettes)
                {

                    string title = AlriBex.Language.Entry(palette.Title);
                    SizeF titlesize = gr.MeasureString(title, GUIUtility.DefaultFont);
                    y += titlesize.Height;
                    // Matches PaintPalette's rows. Ordinary palettes need ceil(count/9) rows,
                    // while the custom one needs an extra slot for its add button. For example, 15
                    // chart colors give (15+8)/9 = 2 rows, and an empty custom palette gives
                    // (0+9)/9 = 1 row.
                    int nTotalItems = RowLength + (palette == _custom_palette ? 0 : -1);
                    int rows = (palette.Colors.Count + nTotalItems) / RowLength;
                    y += (_buttonwidth + _innermargin) * rows;
                    // PaintPalette ends each palette with buttonwidth + margin after its last row,
                    // which equals rows*(buttonwidth + innermargin) plus this margin -
                    // innermargin.
                    y += _margin - _innermargin;
                }
                // Accounts for the separator gap, the gradient title and row, and the
                // selected-color title. That leaves y at the selected swatch row, so the fields
                // and OK are vertically centred beside that swatch.
                y += _margin;
                var gradientbounds = gr.MeasureString(_gradient_palette.Title, GUIUtility.DefaultFont);
                y += _margin + _buttonwidth;
                y += gradientbounds.Height;
                y += gradientbounds.Height;
            }
            int top = (int)(y + (_buttonwidth - nud_red.Height) * 0.5f + _innermargin);
            nud_green.Top = nud_blue.Top = nud_red.Top = top;
            bt_ok.Top = (int)(y + _innermargin);                                    
            nud_red.Width = nud_green.Width = nud_blue.Width = (int)(_buttonwidth * 2 + _innermargin);
            bt_ok.Width = (int)(_buttonwidth * 2);
            bt_ok.Height = (int)_buttonwidth;

            y += _margin + _buttonwidth;
            // Adds the swatch row plus a bottom margin, then the non-client height, so the client
            // area ends just below the last row.
            Height = (int)(y + _margin) + Height - ClientRectangle.Height;
        }

        /// <summary>
        /// Setting each Value raises ValueChanged. Without the _nud_updating guard,
        /// nud_ValueChanged would rebuild SelectedColor from half-updated fields, for example a new
        /// red with the old green, and recurse.
        /// </summary>
        private void UpdateNUD()
        {
            _nud_updating = true;
            nud_red.Value = SelectedColor.R;
            nud_green.Value = SelectedColor.G;
            nud_blue.Value = SelectedColor.B;
            _nud_updating = false;
            RefreshGradientPalette();
        }

        /// <summary>
        /// Next(256) yields 0 to 255 per channel; alpha follows the dialog's _alpha.
        /// </summary>
        Color RandomColor() => Color.FromArgb(_alpha, _rnd.Next(256), _rnd.Next(256), _rnd.Next(256));

        void RefreshRandomPalette()
        {
            _random_palette.Colors.Clear();
            // Nine colors fill exactly one row.
            for (int i = 0; i < 9; i++)
            {
                _random_palette.Add(RandomColor());
            }
        }

        /// <summary>
        /// Rebuilds both derived palettes from SelectedColor. The selected palette holds just that
        /// color. The gradient holds four blends from black, the color itself, and four blends
        /// toward white. With integer division the weight 510*i/9 is 56, 113, 170 and 226 for i = 1
        /// to 4.
        /// </summary>
        void RefreshGradientPalette()
        {
            _selected_palette.Colors.Clear();
            _selected_palette.Add(SelectedColor);
            _gradient_palette.Colors.Clear();
            for (int i = 1; i <= 4; i++)
            {
                _gradient_palette.Add(GUIUtility.ColorBetween(Color.FromArgb(_alpha, 0, 0, 0), SelectedColor, 510 * i / 9));
            }
            _gradient_palette.Add(SelectedColor);
            for (int i = 1; i <= 4; i++)
            {
                _gradient_palette.Add(GUIUtility.ColorBetween(SelectedColor, Color.FromArgb(_alpha, 255, 255, 255), 510 * i / 9));
            }
        }

        /// <summary>
        /// Reads alpha from SelectedColor, so a caller's SelectedColor must be set before the form
        /// loads. The two fixed palettes are rebuilt on each load, while the random and custom
        /// palette objects are fields and keep their entries.
        /// </summary>
        void ColorSetup()
        {
            _alpha = SelectedColor.A;
            _palettes.Clear();
            ColorPalette cp = new ColorPalette("Chart colors");
            cp.Add(ColorTranslator.FromHtml("#3f51b5"));
            cp.Add(ColorTranslator.FromHtml("#afb42b"));
            cp.Add(ColorTranslator.FromHtml("#c2185b"));
            cp.Add(ColorTranslator.FromHtml("#2196f3"));
            cp.Add(ColorTranslator.FromHtml("#43a047"));
            cp.Add(ColorTranslator.FromHtml("#f06292"));
            cp.Add(ColorTranslator.FromHtml("#fbc02d"));
            cp.Add(ColorTranslator.FromHtml("#607d8b"));
            cp.Add(ColorTranslator.FromHtml("#C8B8DB"));
            cp.Add(ColorTranslator.FromHtml("#ba68c8"));
            cp.Add(ColorTranslator.FromHtml("#4dd0e1"));
            cp.Add(ColorTranslator.FromHtml("#dce775"));
            cp.Add(ColorTranslator.FromHtml("#90a4ae"));
            cp.Add(ColorTranslator.FromHtml("#ff8a65"));
            cp.Add(ColorTranslator.FromHtml("#aed581"));
            _palettes.Add(cp);
            ColorPalette cp2 = new ColorPalette("Other colors");
            cp2.Add(Color.FromArgb(134, 22, 26));// 8616 1A
            cp2.Add(Color.FromArgb(0, 50, 125));
            cp2.Add(Color.FromArgb(169, 112, 72));
            cp2.Add(Color.FromArgb(0, 130, 140));
            cp2.Add(Color.FromArgb(54, 147, 183));// 3693B7
            cp2.Add(Color.FromArgb(33, 76, 184));
            cp2.Add(Color.FromArgb(255, 192, 0));
            cp2.Add(Color.FromArgb(78, 107, 57));
            cp2.Add(Color.FromArgb(77, 77, 77));// 4D4D4D

            cp2.Add(Color.Black);
            cp2.Add(Color.Red);
            cp2.Add(Color.Orange);
            cp2.Add(Color.Yellow);
            cp2.Add(Color.Green);
            cp2.Add(Color.Cyan);
            cp2.Add(Color.Blue);
            cp2.Add(Color.Purple);
            _palettes.Add(cp2);
            foreach (ColorPalette p in _palettes)
            {
                foreach (ColorData p2 in p.Colors)
                {
                    // Forces the dialog's alpha onto every fixed swatch so picking one keeps the
                    // caller's transparency.
                    p2.Color = Color.FromArgb(_alpha, p2.Color);
                }
            }
            RefreshRandomPalette();
            _palettes.Add(_random_palette);
            _palettes.Add(_custom_palette);
            RefreshGradientPalette();
            Text = "Pick a color";
            // Runs after all palettes are in _palettes so the height calculation includes their
            // rows. UpdateNUD then fills the fields and rebuilds the gradient again.
            ReorderToDPI();
            UpdateNUD();
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            _pn.StartCap = LineCap.Round;
            _pn.EndCap = LineCap.Round;
            ColorSetup();
        }

        /// <summary>
        /// Draws a palette's title and its swatches in rows, registering each swatch's rectangle
        /// for hit-testing, and returns the y at which the next palette starts.
        /// </summary>
        float PaintPalette(Graphics gr, float y, ColorPalette palette, float right)
        {
            string title = AlriBex.Language.Entry(palette.Title);
            SizeF titlesize = gr.MeasureString(title, GUIUtility.DefaultFont);
            _br.Color = Color.Black;
            // Starts one column left of the margin so the first increment inside the loop lands
            // exactly on _margin.
            float x = _margin - _buttonwidth - _innermargin;
            gr.DrawString(title, GUIUtility.DefaultFont, _br, _margin, y);
            if (palette == _random_palette)
            {
                // The refresh icon after the random palette's title is a clickable square whose
                // side equals the title height.
                _regbuttons.Add("RNDREFRESH", _margin + titlesize.Width, y, titlesize.Height, titlesize.Height, false);
                gr.DrawImage(GUIUtility.GetBitmapWithHeight("reset", _refresh, titlesize.Height), _margin + titlesize.Width, y);
            }
            y += titlesize.Height;
            foreach (ColorData cd in palette.Colors)
            {
                x += _buttonwidth + _innermargin;
                // right is the client width minus one swatch and a margin, which admits exactly
                // nine columns before wrapping to the next row.
                if (x >= right)
                {
                    x = _margin;
                    y += _buttonwidth + _innermargin;
                }
                _br.Color = cd.Color;

                // The swatch equal to the current selection is drawn as a circle instead of a
                // square.
                if (SelectedColor == cd.Color)
                {
                    gr.FillEllipse(_br, x, y, _buttonwidth, _buttonwidth);
                }
                else
                {
                    gr.FillRectangle(_br, x, y, _buttonwidth, _buttonwidth);
                }

                // The selected-color swatch is not registered as a button; its rectangle instead
                // becomes the target for starting a screen sample in MouseDown.
                if (palette == _selected_palette)
                {
                    _colorPickerRect = new RectangleF(x, y, _buttonwidth, _buttonwidth);
                }
                else
                {
                    _regbuttons.Add(cd.Key, x, y, _buttonwidth, _buttonwidth, false);
                    // Keys are the palette title plus a counter, so they stay distinct across
                    // palettes whose titles differ.
                    _registered_colors[cd.Key] = cd;
                }
            }

            // The custom palette ends with a circled plus sign, registered as ADDCUSTOM, in the
            // next free slot.
            if (palette == _custom_palette)
            {
                x += _buttonwidth + _innermargin;
                if (x >= right)
                {
                    x = _margin;
                    y += _buttonwidth + _innermargin;
                }
                _pn.Color = Color.Black;
                gr.DrawEllipse(_pn, x, y, _buttonwidth, _buttonwidth);
                gr.DrawLine(_pn, x + _buttonwidth * 0.5f, y + _buttonwidth * 0.2f, x + _buttonwidth * 0.5f, y + _buttonwidth * 0.8f);
                gr.DrawLine(_pn, x + _buttonwidth * 0.2f, y + _buttonwidth * 0.5f, x + _buttonwidth * 0.8f, y + _buttonwidth * 0.5f);
                _regbuttons.Add("ADDCUSTOM", x, y, _buttonwidth, _buttonwidth, false);
            }
            y += _buttonwidth + _margin;
            return y;
        }

        /// <summary>
        /// Registrations are cleared and rebuilt on every paint, so they always describe the
        /// current layout. The four main palettes come first, then a light-grey separator, the
        /// gradient, and the selected color.
        /// </summary>
        private void Form1_Paint(object sender, PaintEventArgs e)
        {
            _regbuttons.Clear();
            _registered_colors.Clear();

            Graphics gr = e.Graphics;
            gr.SmoothingMode = SmoothingMode.HighQuality;
            gr.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
            float y = _margin;
            float right = ClientRectangle.Width - _buttonwidth - _margin;
            foreach (ColorPalette p in _palettes)
            {
                y = PaintPalette(gr, y, p, right);
            }
            _br.Color = Color.LightGray;
            gr.FillRectangle(_br, 0, y, Width, _innermargin);
            y += _margin;
            y = PaintPalette(gr, y, _gradient_palette, right);
            y = PaintPalette(gr, y, _selected_palette, right);
        }

        /// <summary>
        /// The user edited a field, so the color is rebuilt from all three, keeping _alpha.
        /// UpdateNUD then rewrites the fields under the guard and rebuilds the gradient.
        /// </summary>
        private void nud_ValueChanged(object sender, EventArgs e)
        {
            if (_nud_updating)
            {
                return;
            }
            SelectedColor = Color.FromArgb(_alpha, (int)nud_red.Value, (int)nud_green.Value, (int)nud_blue.Value);
            UpdateNUD();
            Refresh();
        }

        private void ColorDialog_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                var button = _regbuttons.GetButtonAtPosition(e.Location);
                if (button != null)
                {
                    if (button.Code == "RNDREFRESH")
                    {
                        RefreshRandomPalette();
                        Refresh();
                    }
                    else if (button.Code == "OK")
                    {
                        DialogResult = System.Windows.Forms.DialogResult.OK;
                    }
                    else if (button.Code == "ADDCUSTOM")
                    {
                        _custom_palette.Add(SelectedColor);
                        Refresh();
                    }
                    else if (_registered_colors.ContainsKey(button.Code))
                    {
                        // A swatch click copies that swatch's color, including its alpha, into
                        // SelectedColor.
                        SelectedColor = _registered_colors[button.Code].Color;
                        UpdateNUD();
                        Refresh();
                    }
                }
            }
            else if (e.Button == MouseButtons.Right)
            {
                var button = _regbuttons.GetButtonAtPosition(e.Location);
                if (button != null)
                {
                    // Only custom swatches open the remove menu; their keys start with the custom
                    // title, while ADDCUSTOM does not.
                    if (button.Code.StartsWith(_custom_palette.Title))
                    {
                        _menu_origin = button;
                        cm_custom.Show(this, e.Location);
                    }
                }
            }
        }

        private void ColorDialog_KeyUp(object sender, KeyEventArgs e)
        {
            // KeyPreview is on, so Ctrl+C works even while a numeric field has focus. It copies
            // text such as 255,255,255 for the default white.
            if (e.KeyCode == Keys.C && ModifierKeys.HasFlag(Keys.Control))
            {
                Clipboard.SetText($"{SelectedColor.R},{SelectedColor.G},{SelectedColor.B}");
            }
        }

        private void mi_removeItem_Click(object sender, EventArgs e)
        {
            // Removes the swatch recorded when the menu was opened.
            _custom_palette.Remove(_menu_origin.Code);
            Refresh();
        }

        private void bt_ok_Click(object sender, EventArgs e)
        {
            DialogResult = System.Windows.Forms.DialogResult.OK;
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
        /// The positions and sizes set here are overwritten by ReorderToDPI, and the title set here
        /// is replaced by ColorSetup.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            nud_red = new NumericUpDown();
            nud_green = new NumericUpDown();
            nud_blue = new NumericUpDown();
            cm_custom = new ContextMenuStrip(components);
            mi_removeItem = new ToolStripMenuItem();
            bt_ok = new Button();
            ((System.ComponentModel.ISupportInitialize)nud_red).BeginInit();
            ((System.ComponentModel.ISupportInitialize)nud_green).BeginInit();
            ((System.ComponentModel.ISupportInitialize)nud_blue).BeginInit();
            cm_custom.SuspendLayout();
            SuspendLayout();
            // nud_red
            nud_red.BackColor = Color.FromArgb(255, 192, 192);
            nud_red.Location = new Point(9, 57);
            nud_red.Margin = new Padding(2, 2, 2, 2);
            nud_red.Maximum = new decimal(new int[] { 255, 0, 0, 0 });
            nud_red.Name = "nud_red";
            nud_red.Size = new Size(43, 20);
            nud_red.TabIndex = 0;
            nud_red.ValueChanged += nud_ValueChanged;
            // nud_green
            nud_green.BackColor = Color.FromArgb(192, 255, 192);
            nud_green.Location = new Point(9, 80);
            nud_green.Margin = new Padding(2, 2, 2, 2);
            nud_green.Maximum = new decimal(new int[] { 255, 0, 0, 0 });
            nud_green.Name = "nud_green";
            nud_green.Size = new Size(43, 20);
            nud_green.TabIndex = 1;
            nud_green.ValueChanged += nud_ValueChanged;
            // nud_blue
            nud_blue.BackColor = Color.FromArgb(192, 192, 255);
            nud_blue.Location = new Point(9, 102);
            nud_blue.Margin = new Padding(2, 2, 2, 2);
            nud_blue.Maximum = new decimal(new int[] { 255, 0, 0, 0 });
            nud_blue.Name = "nud_blue";
            nud_blue.Size = new Size(43, 20);
            nud_blue.TabIndex = 2;
            nud_blue.ValueChanged += nud_ValueChanged;
            // cm_custom
            cm_custom.ImageScalingSize = new Size(20, 20);
            cm_custom.Items.AddRange(new ToolStripItem[] { mi_removeItem });
            cm_custom.Name = "cm_custom";
            cm_custom.Size = new Size(115, 26);
            // mi_removeItem
            mi_removeItem.Name = "mi_removeItem";
            mi_removeItem.Size = new Size(114, 22);
            mi_removeItem.Text = "remove";
            mi_removeItem.Click += mi_removeItem_Click;
            // bt_ok
            bt_ok.Location = new Point(215, 151);
            bt_ok.Name = "bt_ok";
            bt_ok.Size = new Size(75, 23);
            bt_ok.TabIndex = 3;
            bt_ok.Text = "OK";
            bt_ok.UseVisualStyleBackColor = true;
            bt_ok.Click += bt_ok_Click;
            // ColorDialog
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.White;
            ClientSize = new Size(307, 253);
            Controls.Add(bt_ok);
            Controls.Add(nud_blue);
            Controls.Add(nud_green);
            Controls.Add(nud_red);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            KeyPreview = true;
            Margin = new Padding(2, 2, 2, 2);
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "ColorDialog";
            Text = "Form1";
            Load += Form1_Load;
            Paint += Form1_Paint;
            KeyUp += ColorDialog_KeyUp;
            MouseClick += ColorDialog_MouseClick;
            MouseDown += Form1_MouseDown;
            MouseMove += Form1_MouseMove;
            MouseUp += Form1_MouseUp;
            ((System.ComponentModel.ISupportInitialize)nud_red).EndInit();
            ((System.ComponentModel.ISupportInitialize)nud_green).EndInit();
            ((System.ComponentModel.ISupportInitialize)nud_blue).EndInit();
            cm_custom.ResumeLayout(false);
            ResumeLayout(false);
        }
    }

    /// <summary>
    /// An ordered list of swatches whose keys are built from the title and a per-palette counter.
    /// </summary>
    public class ColorPalette
    {
        public List<ColorData> Colors { get; } = new List<ColorData>();
        public string Title;
        /// <summary>
        /// Never reset, even when Colors is cleared, so keys keep increasing. After one refresh the
        /// random palette's keys run from Random colors10 upward, and a removed key is not reused.
        /// </summary>
        int _index = 0;

        public ColorPalette(string title)
        {
            Title = title;
        }

        public void Add(Color c)
        {
            _index++;
            Colors.Add(new ColorData(Title + _index, c));
        }

        /// <summary>
        /// Rebuilds the list without every entry carrying the given key; an unknown key leaves the
        /// list unchanged.
        /// </summary>
        public void Remove(string key)
        {
            var old_color_datas = Colors.ToList();
            Colors.Clear();
            foreach(var c in old_color_datas)
            {
                if(c.Key != key)
                {
                    Colors.Add(c);
                }
            }
        }
    }

    /// <summary>
    /// A mutable key and color pair; ColorSetup rewrites Color in place to apply the dialog's
    /// alpha.
    /// </summary>
    public class ColorData
    {
        public string Key;
        public Color Color;

        public ColorData(string key, Color color)
        {
            Key = key;
            Color = color;
        }
    }
}
