/*
 * Shared WinForms drawing helpers: fonts sized in proportion to a form's client height, a cache of
 * rescaled bitmaps, colour blending, showing a form topmost without taking focus, and loading
 * images from disk. GetFont calibrates the static FontScale and UseCustomFont once, on its first
 * call for a form with a non-empty client area, and every later call for any form reuses them.
 * GetSize builds on GetFont and disposes the font it gets. GetBitmap and GetBitmapWithHeight share
 * one static cache that keeps every size ever requested.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using AlriBex;

namespace SumoGUITools
{
    public static class GUIUtility
    {
        public const float UsableHeight = 0.63f;

        #region Native wrappers
        private const int SW_SHOWNOACTIVATE = 4;
        private const int HWND_TOPMOST = -1;
        private const uint SWP_NOACTIVATE = 0x0010;

        [DllImport("user32.dll", EntryPoint = "SetWindowPos")]
        private static extern bool SetWindowPos(
             IntPtr hWnd,          // window handle
             IntPtr hWndInsertAfter, // placement-order handle
             int X,                // horizontal position
             int Y,                // vertical position
             int cx,               // width
             int cy,               // height
             uint uFlags);         // window positioning flags
        [DllImport("user32.dll", EntryPoint = "ShowWindow")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);
        #endregion
        #region General stuff
        public static SizeF GetSize(Form form, float size, string text)
        {
            // GetFont returns a new Font on each call, so it is disposed here along with the
            // Graphics.
            using (Font f = GetFont(form, size))
            {
                using (Graphics gr = form.CreateGraphics())
                {
                    return gr.MeasureString(text, f);
                }
            }
        }
        #endregion
        #region Fonts
        public static float FontScale = -1;
        public static bool UseCustomFont = true;
        public static Font DefaultFont = SystemFonts.DefaultFont;
        public static Font MenuFont = SystemFonts.MenuFont;
        public static Font CaptionFont = SystemFonts.CaptionFont;
        /// <summary>
        /// size is a percentage of UsableHeight times the client height. Height 400 and size 5 give
        /// 400*0.63*5*0.01 = 12.6, which is then divided by FontScale. Every call creates a new
        /// Font, which the caller disposes: an empty client area gives a copy of DefaultFont.
        /// </summary>
        public static Font GetFont(Form form, float size)
        {
            if (form.ClientRectangle.Height <= 0 || form.ClientRectangle.Width <= 0)
            {
                return (Font)DefaultFont.Clone();
            }
            // -1 marks FontScale as not yet calibrated; once set, it is never recomputed, even if
            // the form or screen changes.
            if (FontScale < 0)
            {
                using (Graphics gr = form.CreateGraphics())
                {
                    try
                    {
                        // If building the Segoe UI font throws, the catch calibrates against
                        // DefaultFont instead and records that the custom font is not usable.
                        using (Font f2 = new Font("Segoe UI", (form.ClientRectangle.Height * UsableHeight) * size * 0.01f))
                        {
                            // The scale is the measured height of "T" per point of font size,
                            // divided by fixed constants; the fallback branch uses a different
                            // constant.
                            FontScale = gr.MeasureString("T", f2).Height / f2.Size / 2.425f / 1.25f;
                            UseCustomFont = true;
                        }
                    }
                    catch (Exception)
                    {
                        FontScale = gr.MeasureString("T", DefaultFont).Height / DefaultFont.Size / 2.09f / 1.25f;
                        UseCustomFont = false;
                    }
                }
            }
            if (UseCustomFont)
            {
                return new Font("Segoe UI", (form.ClientRectangle.Height * UsableHeight) * size * 0.01f / FontScale);
            }
            else
            {
                return new Font(DefaultFont.FontFamily, (form.ClientRectangle.Height * UsableHeight) * size * 0.01f / FontScale);
            }
        }
        #endregion
        #region Images
        /// <summary>
        /// The image comes from the project's embedded resources.
        /// </summary>
        public static Image Background = Properties.Resources._610_background_install;

        /// <summary>
        /// Returned after any failure, so callers always get a bitmap; it is shared and must not be
        /// disposed.
        /// </summary>
        private readonly static Bitmap Empty = new Bitmap(1, 1);
        private static Dictionary<Image, Dictionary<string, Bitmap>> _imageCache = new Dictionary<Image, Dictionary<string, Bitmap>>();

        public static Bitmap GetBitmap(string identifier, Image im , float width, float height)
        {
            try
            {
                if (!_imageCache.ContainsKey(im))
                {
                    _imageCache[im] = new Dictionary<string, Bitmap>();
                }
                // Sizes below 2 are clamped before the key is built, so requests of 0.5 and 1
                // share the "2x…" entry.
                if (width < 2) { width = 2; }
                if (height < 2) { height = 2; }
                // The key uses the current culture's float format; for example, width 40.5 and
                // height 20 give "40.5x20" and a 41 by 21 bitmap.
                string key = string.Format("{0}x{1}", width, height);
                if (_imageCache[im].ContainsKey(key))
                {
                    return _imageCache[im][key];
                }
                Bitmap b = new Bitmap((int)width + 1, (int)height + 1);
                Graphics gr = Graphics.FromImage(b);
                gr.SmoothingMode = SmoothingMode.AntiAlias;
                gr.DrawImage(im, 0, 0, width, height);
                gr.Dispose();
                // The cached bitmap is handed to every later caller with the same image and size,
                // so callers must not dispose it.
                _imageCache[im][key] = b;
                return b;
            }
            catch (Exception ex)
            {
                Utility.Unused(ex);
                return Empty;
            }
        }
        public static Bitmap GetBitmapWithHeight(string identifier, Image im, float height)
        {
            try
            {
                // Keeps the aspect ratio; for example, a 200 by 100 image at height 50 gets width
                // 200*50/100 = 100.
                float width = im.Width * height / im.Height;
                return GetBitmap(identifier, im ,width, height);
            }
            catch (Exception e)
            {
                Utility.Unused(e);
                return Empty;
            }
        }
        #endregion
        #region Additional stuff
        /// <summary>
        /// alpha 0 returns baseCol and 255 returns newCol; black to white at alpha 128 gives
        /// 128*255/255 = 128 per channel, with integer division truncating. alpha must stay within
        /// 0..255, since otherwise a channel can leave that range and Color.FromArgb throws.
        /// </summary>
        public static Color ColorBetween(Color baseCol, Color newCol, int alpha)
        {
            return Color.FromArgb((baseCol.A * (255 - alpha) + newCol.A * alpha) / 255,
                (baseCol.R * (255 - alpha) + newCol.R * alpha) / 255,
                (baseCol.G * (255 - alpha) + newCol.G * alpha) / 255,
                (baseCol.B * (255 - alpha) + newCol.B * alpha) / 255);
        }
        public static void ShowInactiveTopmost(Form frm)
        {
            ShowWindow(frm.Handle, SW_SHOWNOACTIVATE);
            // Puts the form in the topmost layer at its current bounds; SWP_NOACTIVATE keeps focus
            // where it was after the show.
            SetWindowPos(frm.Handle, new IntPtr(HWND_TOPMOST), frm.Left, frm.Top, frm.Width, frm.Height, SWP_NOACTIVATE);
        }

        public static Image ImageFromFile(string path)
        {
            // This prevents memory leaks due to higher performance garbage collecting
            using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                // The memory stream is not disposed, because GDI+ needs the source stream alive
                // for the Image's lifetime; copying it lets the file handle close at the end of
                // the using block.
                MemoryStream ms = new MemoryStream();
                fs.CopyTo(ms);
                ms.Position = 0;
                return Image.FromStream(ms);
            }
        }
        #endregion
    }
}
