/*
 * Holds the application's images, icon and cursor as static read-only fields, each loaded once
 * from embedded resources during type initialization, together with a cache of resized bitmaps.
 * Most images pass through ImageFromResource, which copies a bitmap resource into a 32-bit ARGB
 * bitmap or decodes a byte array from a memory stream. DrawImage either draws an image scaled on
 * the fly or, depending on a working-table setting, draws a pre-rendered bitmap from GetBitmap,
 * which keeps one bitmap per source image and size until ClearImageCache disposes them all.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using Sumo.Properties;

namespace Sumo.Support.DataManipulation {
    static class ImageCache {
        /// <summary>
        /// The splash resource is used as it is, not copied through ImageFromResource like the
        /// images below.
        /// </summary>
        public static readonly Image LongLogo = Resources.splash;
        public static readonly Image TabLogo = ImageFromResource(Resources.logo);
        public static readonly Icon Icon = Icon.FromHandle(Resources.icon.GetHicon());

        public static readonly Image SumoNewProject = ImageFromResource(Resources.newproject);
        public static readonly Image SumoOpen = ImageFromResource(Resources.openproject);
        public static readonly Image ProjectImageMissing = ImageFromResource(Resources.projectimagemissing);
        public static readonly Image AddonPic = ImageFromResource(Resources.sumo_fly);
        public static readonly Image ZenlaniaWeb = ImageFromResource(Resources.zenlaniaweb);
        public static readonly Image ZenlaniaWiki = ImageFromResource(Resources.zenlaniawiki);
        public static readonly Image Excel = ImageFromResource(Resources.excel);

        public static readonly Image Start_Hot = ImageFromResource(Resources.start_hot);
        public static readonly Image Reset = ImageFromResource(Resources.reset);
        public static readonly Image Pause = ImageFromResource(Resources.pause);
        public static readonly Image SteadyState = ImageFromResource(Resources.steady);
        public static readonly Image SteadyDynamic = ImageFromResource(Resources.DS);
        public static readonly Image FloppySave = ImageFromResource(Resources.floppysave);
        public static readonly Image FloppyLoad = ImageFromResource(Resources.floppyload);
        public static readonly Image FastJacobian = ImageFromResource(Resources.fast);
        public static readonly Image AccurateJacobian = ImageFromResource(Resources.accurate);



        public static readonly Image Sum = ImageFromResource(Resources.sum);
        public static readonly Image Ratio = ImageFromResource(Resources.aperb);
        public static readonly Image AdvRatio = ImageFromResource(Resources.abpercd);

        public static readonly Image Script_Empty = ImageFromResource(Resources.scrollicon);
        public static readonly Image Script_Filled = ImageFromResource(Resources.scrollicon_filled);

        public static readonly Image OpenControllers = ImageFromResource(Resources.Continuous_P_controller);
        public static readonly Image OpenStatistics = ImageFromResource(Resources.statistics);
        public static readonly Image OpenMath = ImageFromResource(Resources.calculator);

        public static readonly Image Map = ImageFromResource(Resources.mapicon);
        public static readonly Image Table = ImageFromResource(Resources.tablechart);
        public static readonly Image TimeChart = ImageFromResource(Resources.timechart);
        public static readonly Image XYChart = ImageFromResource(Resources.xychart);
        public static readonly Image BarChart = ImageFromResource(Resources.barchart);
        public static readonly Image PieChart = ImageFromResource(Resources.piechart);
        public static readonly Image Sankey = ImageFromResource(Resources.sankey);
        public static readonly Image BlockSankey = ImageFromResource(Resources.Blocksankey);

        public static readonly Image SPA = ImageFromResource(Resources.spa);

        public static readonly Image Scenario_Optimization = ImageFromResource(Resources.target);
        public static readonly Image Scenario_Analysis = ImageFromResource(Resources.analysis);
        public static readonly Image Scenario_Checked = ImageFromResource(Resources.check_yes);
        public static readonly Image Scenario_Unchecked = ImageFromResource(Resources.check_no);

        public static readonly Image Mark_DynamicInput = ImageFromResource(Resources.backcircleW);
        public static readonly Image Mark_DynamicInput_disabled = ImageFromResource(Resources.backcircleW2);
        public static readonly Image Mark_LocalModel = ImageFromResource(Resources.backcircleL);
        public static readonly Image Mark_Manual = ImageFromResource(Resources.backcircleM);
        public static readonly Image Mark_Manipulated = ImageFromResource(Resources.backcircleC);
        public static readonly Image Mark_Manipulated_disabled = ImageFromResource(Resources.backcircleC2);

        public static readonly Image DCImage = ImageFromResource(Resources.decimalcontrolppt);

        public static readonly Image OSetupTable = ImageFromResource(Resources.table2);
        public static readonly Image OSetupDirectory = ImageFromResource(Resources.directory);

        public static readonly Cursor ArrowDownCursor = new Cursor(Resources.arrowdown.GetHicon());

        public static readonly Image MsgPane = ImageFromResource(Resources.msgpane);
        public static readonly Image MsgPane_NewRed = ImageFromResource(Resources.msgpane_new);
        public static readonly Image MsgPane_NewBlue = ImageFromResource(Resources.msgpane_new_blue);
        public static readonly Image MsgPane_NewYellow = ImageFromResource(Resources.msgpane_new_yellow);
        public static readonly Image MsgPane_NewGreen = ImageFromResource(Resources.msgpane_new_green);
        public static readonly Image ClosePopup = ImageFromResource(Resources.cross1);
        public static readonly Image DoubleArrowUp = ImageFromResource(Resources.sizing_up);
        public static readonly Image DoubleArrowDown = ImageFromResource(Resources.sizing_down);

        public static readonly Image TimeChart_Full = ImageFromResource(Resources.timechart_full);
        public static readonly Image TimeChart_Window = ImageFromResource(Resources.timechart_window);

        public static readonly Image LegendUp = ImageFromResource(Resources.uparrow);
        public static readonly Image LegendDown = ImageFromResource(Resources.downarrow);

        public static readonly Image AlignLeft = ImageFromResource(Resources.alignleft);
        public static readonly Image AlignCenter = ImageFromResource(Resources.alignleft);
        public static readonly Image AlignRight = ImageFromResource(Resources.alignleft);

        public static readonly Image SelectFont = ImageFromResource(Resources.font);
        public static readonly Image BoldFont = ImageFromResource(Resources.boldfont);
        public static readonly Image ItalicFont = ImageFromResource(Resources.italicfont);
        public static readonly Image UnderlinedFont = ImageFromResource(Resources.underlinedfont);

        public static readonly Image DBoardWarning = ImageFromResource(Resources.w_line_line_small);

        public static readonly Image Game_SumoFigure = ImageFromResource(Resources.sumo_icon19_only);
        public static readonly Image Game_Digester = ImageFromResource(Resources.sumoDigester);

        /// <summary>
        /// Returned by GetBitmap whenever rendering fails, so one shared instance may reach many
        /// callers; disposing it would break every later fallback.
        /// </summary>
        private static readonly Bitmap Empty = new Bitmap(1, 1);

        /// <summary>
        /// The outer key is the source Image object itself, and the inner key is the target size
        /// formatted as "WxH" after clamping; each cached bitmap belongs to the cache.
        /// </summary>
        private static Dictionary<Image, Dictionary<String, Bitmap>> _imageCache = new Dictionary<Image, Dictionary<String, Bitmap>>();

        /// <summary>
        /// Public and mutable; nothing in this class adds to or reads from it.
        /// </summary>
        public static CaselessDictionary<ImageWithSource> PortImages = new CaselessDictionary<ImageWithSource>();

        /// <summary>
        /// Decodes without embedded colour management or image-data validation; any failure is
        /// logged and rethrown, so it escapes whichever static field initializer called it.
        /// </summary>
        private static Image ImageFromResource(byte[] resource) {
            try {
                // The stream stays open for the lifetime of the image, which reads from it.
                MemoryStream ms = new MemoryStream(resource);
                return Image.FromStream(ms, false, false);
            } catch(Exception ex) {
                GSE.Logger.LogException(ex);
                throw;
            }
        }

        /// <summary>
        /// Disposes the resource after copying it, so the returned bitmap does not depend on it and
        /// the resource object passed in cannot be used afterward.
        /// </summary>
        private static Image ImageFromResource(Bitmap resource) {
            // due to a bug in GDI+ issues with 4-bit indexed images, the PNG format is no longer used
            // so copy resource to a 32-bpp bitmap, which can also be drawn disabled
            Bitmap bm = new Bitmap(resource.Width, resource.Height, PixelFormat.Format32bppArgb);
            using(Graphics g = Graphics.FromImage(bm)) {
                g.DrawImage(resource, new Rectangle(0, 0, resource.Width, resource.Height));
            }
            resource.Dispose();
            return bm;
        }

        /// <summary>
        /// The reference device sets the resolution the new metafile records with, and the frame is
        /// given in pixels.
        /// </summary>
        private static Metafile NewMetafile(Rectangle frame) {
            // In:  the frame, in pixels
            // Out: new EMF+ metafile
            using(Graphics graphics = Graphics.FromHwnd(IntPtr.Zero)) {
                // The screen device context is used only as a reference device for the new
                // metafile, and is released before the graphics is disposed.
                IntPtr hdc = graphics.GetHdc();
                try {
                    return new Metafile(hdc, frame, MetafileFrameUnit.Pixel, EmfType.EmfPlusOnly);
                } finally {
                    // Runs even when the Metafile constructor throws, so the screen device context
                    // is always released before the graphics is disposed.
                    graphics.ReleaseHdc(hdc);
                }
            }
        }

        /// <summary>
        /// identifier is used only to label log entries from GetBitmap. In bitmap mode the cached
        /// bitmap is drawn at its own pixel size at (x, y), so scaling and antialiasing happen once
        /// for each size rather than on every draw.
        /// </summary>
        public static void DrawImage(Graphics gr, string identifier, Image im, float x, float y, float width, float height) {
            if(SumoSettings.WorkingTableSettings.UseEMFImages)
                gr.DrawImage(im, x, y, width, height);
            else
                gr.DrawImage(GetBitmap(identifier, im, width, height), x, y);
        }

        /// <summary>
        /// Returns the same cached bitmap object for repeated calls with the same image and size,
        /// so callers must not dispose it. For example, width 15.5 and height 20 give the key
        /// "15.5x20" (formatted with the current culture) and a 16×21 bitmap with the image drawn
        /// at 15.5×20. Each distinct fractional size adds its own entry, and entries are removed
        /// only by ClearImageCache. On any error, it logs the identifier and size and returns the
        /// shared 1×1 Empty bitmap.
        /// </summary>
        public static Bitmap GetBitmap(string identifier, Image im, float width, float height) {
            try {
                if(!_imageCache.ContainsKey(im))
                    _imageCache[im] = new Dictionary<string, Bitmap>();
                // Sizes below 2 are raised to 2 before the key is built, so all tiny requests
                // share one entry.
                if(width < 2)
                    width = 2;
                if(height < 2)
                    height = 2;
                var key = string.Format("{0}x{1}", width, height);
                Bitmap res;
                if(_imageCache[im].ContainsKey(key))
                    res = _imageCache[im][key];
                else {
                    // The extra pixel leaves room for the fractional part of the size, which the
                    // (int) cast drops.
                    res = new Bitmap((int)width + 1, (int)height + 1);
                    Graphics gres = Graphics.FromImage(res);
                    gres.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                    gres.DrawImage(im, 0, 0, width, height);
                    gres.Dispose();
                    _imageCache[im][key] = res;
                }
                return res;
            } catch(Exception ex) {
                GSE.Logger.LogError("GUI_OPERATION", string.Format("GetBitmap '{0}': {1}x{2}", identifier, width, height));
                GSE.Logger.LogException(ex);
                return Empty;
            }
        }

        /// <summary>
        /// Disposes every cached bitmap and forgets all entries, so any bitmap handed out earlier
        /// by GetBitmap becomes invalid; the source images in the static fields are untouched.
        /// </summary>
        public static void ClearImageCache() {
            foreach(var kvRoot in _imageCache)
                foreach(var kv in kvRoot.Value)
                    kv.Value.Dispose();
            _imageCache.Clear();
        }
    }
}
