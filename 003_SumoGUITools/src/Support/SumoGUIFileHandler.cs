/*
 * Loads images from disk once per path string and keeps them in a static dictionary, so every
 * caller with the same path shares the same Image instance. LoadedSum adds up the widths of images
 * served from the cache.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace SumoGUITools.Support
{
    public static class SumoGUIFileHandler
    {
        /// <summary>
        /// Keys are raw path strings, so two spellings of the same file load it twice.
        /// </summary>
        static Dictionary<string, Image> LoadedImages = new Dictionary<string, Image>();

        public static int LoadedSum = 0;

        public static Image ImageFromFile(string path)
        {
            if (LoadedImages.ContainsKey(path))
            {
                // If a cached image has been disposed, reading Width throws; the empty catch then
                // falls through, reloads the file and replaces the entry.
                try
                {
                    Image i = LoadedImages[path];
                    LoadedSum += i.Width;
                    return i;
                }
                catch (Exception) { }
            }
            // This prevents memory leaks due to higher performance garbage collecting
            using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                // Left undisposed because the Image reads from this stream for as long as it
                // exists; the file itself closes at the end of the using block.
                MemoryStream ms = new MemoryStream();
                fs.CopyTo(ms);
                ms.Position = 0;
                Image im = Image.FromStream(ms);
                LoadedImages[path] = im;
                return im;
            }
        }
    }
}
