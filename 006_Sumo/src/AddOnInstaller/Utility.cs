/*
 * Shared drawing resources, font sizing and image scaling for the installer's form, plus a check
 * of whether the user can write to a folder. Fonts are sized as a percentage of the form's client
 * height, corrected by a scale factor measured once on the first GetFont call and kept in static
 * fields. Scaled images are drawn once per source image and size, then served from a static cache.
 * IsAccessible tests write access by briefly creating and deleting a directory.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Security.Principal;

namespace AddOnInstaller {
    static class Utility {
        public static Image Background = Properties.Resources._610_background_install;
        public static Image SumoFigure = Properties.Resources.sumo_icon19_only;
        public static Image SumoParachute = Properties.Resources.sumo_fly1;

        public static readonly Color TextColor = Color.Navy;

        /// <summary>
        /// Both pens use navy at alpha 96; the hovered one is dashed, 2 units drawn and 5 skipped.
        /// </summary>
        public static readonly Pen Selected = new Pen(Color.FromArgb(96, TextColor));
        public static readonly Pen Hovered = new Pen(Color.FromArgb(96, TextColor)) {
            DashPattern = new float[] { 2.0f, 5.0f }
        };

        public static readonly SolidBrush TextBrush = new SolidBrush(TextColor);
        public static readonly SolidBrush ErrorBrush = new SolidBrush(Color.Red);

        private static readonly Bitmap Empty = new Bitmap(1, 1);

        /// <summary>
        /// Keyed first by source Image instance, then by a "WxH" string, so each image is scaled
        /// once per size.
        /// </summary>
        private static Dictionary<Image, Dictionary<string, Bitmap>> _imageCache = new Dictionary<Image, Dictionary<string, Bitmap>>();

        public const float UsableHeight = 0.63f;//Used to calculate font sizes
        /// <summary>
        /// Negative means not yet measured; the first GetFont call sets it, and it is then reused
        /// for every later font.
        /// </summary>
        public static float FontScale = -1.0f;
        public static bool UseCustomFont = true;

        public static SizeF GetSize(Form1 form, float size, string text) {//Used because calculating this otherwise would take considerable amounts of typing
            using (var f = GetFont(form, size))
                using (Graphics g = form.CreateGraphics()) {
                    return g.MeasureString(text, f);
                }
        }

        public static Font GetFont(Form1 form, float size) {
            // On the first call, "T" is measured in Segoe UI at the target size; if that throws,
            // the system default font is measured instead and used from then on.
            if (FontScale < 0) {
                using (Graphics g = form.CreateGraphics()) {
                    try {
                        using (Font f = new Font("Segoe UI", form.ClientRectangle.Height * UsableHeight * size * 0.01f)) {
                            FontScale = g.MeasureString("T", f).Height / f.Size / 2.425f;//Magic number #1
                            UseCustomFont = true;
                        }
                    }
                    catch (Exception) {
                        FontScale = g.MeasureString("T", SystemFonts.DefaultFont).Height / SystemFonts.DefaultFont.Size / 2.09f;//Magic number #2
                        UseCustomFont = false;
                    }
                }
            }
            // Size is a percentage of the usable height: a 400-pixel-high client and size 10 give
            // 400 × 0.63 × 10 × 0.01 = 25.2, divided by FontScale.
            if (UseCustomFont) {
                return new Font("Segoe UI", form.ClientRectangle.Height * UsableHeight * size * 0.01f / FontScale);
            }
            else {
                return new Font(SystemFonts.DefaultFont.FontFamily, form.ClientRectangle.Height * UsableHeight * size * 0.01f / FontScale);
            }
        }

        public static bool IsAdministrator() {
            return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// Walks up from a missing directory until it reaches one that exists, then tries to create
        /// and delete the missing child just below it.
        /// </summary>
        private static bool IsAccessible_Rec(DirectoryInfo di, DirectoryInfo child) {
            if (!di.Exists) {
                // The missing directory becomes the child to probe. If no ancestor exists, Parent
                // ends as null and the caller's catch returns false.
                return IsAccessible_Rec(di.Parent, di);
            }
            else {
                try {//Attempt to create this directory & delete it. If we succeed we can write to it
                    Directory.CreateDirectory(child.FullName);
                    new DirectoryInfo(child.FullName);
                    if (!Directory.Exists(child.FullName)) {
                        return false;
                    }
                    // The non-recursive delete removes only the empty directory that was just
                    // created.
                    Directory.Delete(child.FullName, false);
                    return true;
                }
                catch (Exception) {
                    return false;
                }
            }
        }

        public static bool IsAccessible(string path) {
            try {
                DirectoryInfo di = new DirectoryInfo(Path.Combine(path, "0"));
                int counter = 0;
                // Finds the first of "0", "1", "2"… under the path that does not exist yet, so no
                // existing directory is created or deleted.
                while (di.Exists) {//Keep going until we get to a directory that doesn't exist
                    counter += 1;
                    di = new DirectoryInfo(Path.Combine(path, counter.ToString()));
                }
                return IsAccessible_Rec(new DirectoryInfo(path), di);
            }
            catch (Exception) {
                return false;
            }
        }

        public static Bitmap GetBitmap(string identifier, Image im, int width, int height) {
            try {
                if (!_imageCache.ContainsKey(im)) {
                    _imageCache[im] = new Dictionary<string, Bitmap>();
                }
                // Sizes below 2 are raised to 2 before the cache key is built, so both requests
                // share one entry.
                if (width < 2) {
                    width = 2;
                }
                if (height < 2) {
                    height = 2;
                }

                string key = $"{width}x{height}";
                if (_imageCache[im].ContainsKey(key)) {
                    return _imageCache[im][key];
                }

                // One pixel larger than the drawn area each way: a 100x50 request gives a 101x51
                // bitmap under key "100x50".
                Bitmap bitmap = new Bitmap(width + 1, height + 1);
                using (Graphics g = Graphics.FromImage(bitmap)) {
                    g.SmoothingMode = SmoothingMode.AntiAlias;
                    g.DrawImage(im, 0, 0, width, height);
                }

                // The cached bitmap is returned to every later caller with the same image and
                // size, so disposing it would affect them.
                _imageCache[im][key] = bitmap;
                return bitmap;
            }
            catch (Exception e) {
                Unused(e);
                // Any failure yields the shared 1x1 bitmap instead of throwing.
                return Empty;
            }
        }

        public static Bitmap GetBitmapWithHeight(string identifier, Image im, int height) {
            try {
                // Integer math keeps the aspect ratio: a 300x200 image at height 50 gives 300 × 50
                // / 200 = 75; a zero-height image throws and returns Empty.
                int width = im.Width * height / im.Height;

                return GetBitmap(identifier, im, width, height);
            }
            catch (Exception e) {
                Unused(e);
                return Empty;
            }
        }

        public static object Unused(object o) {
            return o;
        }
    }
}
