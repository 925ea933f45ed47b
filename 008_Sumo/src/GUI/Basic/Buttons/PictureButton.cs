/*
 * A tile-and-caption button: the top 70% shows an image, or ImageAltText when there is no image,
 * on a coloured tile, and ButtonText is written below it. Painting recolours the shared brush
 * SumoSettings.CommonColors.Common_Brush before each fill, so its colour is set by whichever paint
 * ran last. Mouse enter and leave toggle _hover for the tile colour. When ToolTip is not blank,
 * the designer timer shows it once the pointer has rested for one interval.
 */
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Sumo.GUI.Basic.Buttons
{
    internal partial class PictureButton : UserControl
    {
        /// <summary>
        /// A setter delegate for any object that is a PictureButton: it casts, then stores the
        /// translated text; any other type throws InvalidCastException.
        /// </summary>
        public static readonly Action<object, string> PictureButtonText = (x, val) => ((PictureButton)x).ButtonText = LanguageSupport.Instance().Translate(val);

        Image _image;

        public Image Image
        {
            get
            {
                return _image;
            }
            set
            {
                _image = value;
                // Both property setters repaint at once, so changing the image or the caption is
                // visible without a further call.
                Refresh();
            }
        }

        string _text = "";

        public string ButtonText
        {
            get 
            {
                return _text;
            }
            set 
            {
                _text = value;
                Refresh();
            } 
        }

        public string ToolTip { get; set; }

        public string ImageAltText { get; set; } = "";

        bool _hover = false;

        public PictureButton()
        {
            DoubleBuffered = true;
            ToolTip = "";
            InitializeComponent();
        }

        public void SetPicture(Image image)
        {
            Image = image;
            BackColor = SumoSettings.CommonColors.Col_Back;
        }

        private void PictureButton_Paint(object sender, PaintEventArgs e)
        {
            try
            {
                using (StringFormat format = new StringFormat())
                {
                    using (SolidBrush sbr = new SolidBrush(ForeColor))
                    {
                        float sizex, sizey;
                        float dpiscale = Constants.DPI.DPIScale;

                        if (Image == null && ImageAltText == "")
                        {
                            // With no image and no alt text, a placeholder is stored in the field
                            // rather than through the property, so no Refresh is triggered from
                            // inside Paint.
                            _image = ImageCache.ProjectImageMissing;
                        }
                        if (Width <= 0 || Height <= 0)
                        {
                            return;
                        }
                        if (_hover)
                        {
                            // Every fill below uses the colour set on the shared brush just before
                            // it, so this order of recolouring and filling matters.
                            SumoSettings.CommonColors.Common_Brush.Color = SumoSettings.ButtonColors.Col_Hover;
                        }
                        else
                        {
                            SumoSettings.CommonColors.Common_Brush.Color = SumoSettings.ButtonColors.Col_Normal;
                        }

                        sizex = Width;
                        // The tile takes the top 70% of the height; for the default 81 px this
                        // gives 56.7 px, leaving the rest for the caption.
                        sizey = Height * 0.7F;
                        e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
                        e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                        e.Graphics.FillRectangle(SumoSettings.CommonColors.Common_Brush, 0, 0, Width, sizey);
                        // A darker shade of the tile colour draws one-DPI-unit edges along the
                        // bottom and right of the tile; the two corner pixels are then repainted
                        // in the background colour.
                        SumoSettings.CommonColors.Common_Brush.Color = DConv.ColorBetween(SumoSettings.CommonColors.Common_Brush.Color, Color.Black, 31);
                        e.Graphics.FillRectangle(SumoSettings.CommonColors.Common_Brush, 0, sizey - dpiscale, Width, dpiscale);
                        e.Graphics.FillRectangle(SumoSettings.CommonColors.Common_Brush, Width - dpiscale, 0, Width, sizey);
                        SumoSettings.CommonColors.Common_Brush.Color = SumoSettings.CommonColors.Col_Back;
                        e.Graphics.FillRectangle(SumoSettings.CommonColors.Common_Brush, 0, sizey - dpiscale, dpiscale, dpiscale);
                        e.Graphics.FillRectangle(SumoSettings.CommonColors.Common_Brush, Width - dpiscale, 0, dpiscale, dpiscale);

                        format.Alignment = StringAlignment.Center;
                        if (_image != null)
                        {
                            SizeF sz = Image.Size;
                            float xx = sz.Width;
                            float yy = sz.Height;
                            float ratex = sizex / xx;
                            float ratey = sizey / yy;
                            // Uses the smaller ratio so the image fits both ways, then shrinks it
                            // to 95% and centres it. For example, a 100 x 100 image in a 75 x 56.7
                            // tile scales by 0.567 x 0.95 to about 53.9 px square, drawn at x
                            // 10.6.
                            if (ratey < ratex)
                            {
                                ratex = ratey;
                            }
                            xx *= ratex * 0.95F;
                            yy *= ratex * 0.95F;
                            e.Graphics.DrawImage(Image, Width * 0.5F - xx * 0.5F, sizey / 2 - yy / 2, xx, yy);
                        }
                        else
                        {
                            format.LineAlignment = StringAlignment.Center;
                            e.Graphics.DrawString(ImageAltText, Font, sbr, new RectangleF(0, 0, Width, sizey), format);
                        }
                        // The caption area starts 5 px below the tile and runs to the bottom.
                        RectangleF textrect = new RectangleF(0, sizey + 5, Width, Height - sizey - 5);
                        format.LineAlignment = StringAlignment.Near;
                        // The caption is shortened with "…", using twice the rectangle width as
                        // the limit.
                        string printtext = DConv.LimitLength(e.Graphics, Font, ButtonText, textrect.Width * 2F, "…");
                        e.Graphics.DrawString(printtext, Font, sbr, textrect, format);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any painting error is logged and not rethrown, so a bad image or font leaves the
                // button partly drawn rather than ending the paint cycle with an exception.
                GSE.Logger.LogException(ex);
            }
        }

        private void PictureButton_MouseEnter(object sender, EventArgs e)
        {
            _hover = true;
            if (!string.IsNullOrWhiteSpace(ToolTip))
            {
                // The timer only runs when there is a tooltip, so buttons without one never start
                // it.
                tm_hover.Enabled = true;
            }
            Refresh();
        }

        private void PictureButton_MouseLeave(object sender, EventArgs e)
        {
            _hover = false;
            tm_hover.Enabled = false;
            Refresh();
        }

        private void tm_hover_Tick(object sender, EventArgs e)
        {
            // The timer is not stopped here, so while the pointer stays inside and still, this is
            // called again each interval.
            ToolTips.ToolTipWindow.ShowToolTip("", ToolTip, -5, -5, 5, 5, 0, 0);
        }

        private void PictureButton_MouseMove(object sender, MouseEventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(ToolTip))
            {
                // Turning the timer off and on restarts its interval, so the tooltip waits until
                // the pointer has stopped moving for a full interval.
                tm_hover.Enabled = false;
                tm_hover.Enabled = true;
            }
        }
    }
}
