/*
 * Wraps a multi-frame image so that a progress fraction picks the frame shown. The constructor
 * records the frame dimension and frame count and starts on frame 0, and SetProgress maps a
 * fraction onto a frame index.
 */
using System.Drawing;
using System.Drawing.Imaging;

namespace AddOnInstaller
{
    internal class GIF
    {
        private FrameDimension _frameDimension;
        private int _framecount;

        public Image Image { get; private set; }
        public int ActiveFrame { get; private set; }

        public GIF(Image im)
        {
            Image = im;
            if (im.FrameDimensionsList != null)
            {
                // If the image lists several dimensions, the last one listed is the one kept.
                foreach (var guid in im.FrameDimensionsList)
                {
                    _frameDimension = new FrameDimension(guid);
                    _framecount = im.GetFrameCount(_frameDimension);
                    im.SelectActiveFrame(_frameDimension, 0);
                }
            }
        }

        public void SetProgress(float progress)
        {
            // For example, 0.5 with 11 frames gives (int)(0.5 * 10) = 5, and 1.0 gives the last
            // frame, 10.
            var framenr = (int)(progress * (_framecount - 1));
            // Progress outside 0 to 1 is clamped to the first or last frame.
            if (framenr < 0)
            {
                framenr = 0;
            }
            if (framenr >= _framecount)
            {
                framenr = _framecount - 1;
            }
            Image.SelectActiveFrame(_frameDimension, framenr);
            ActiveFrame = framenr;
        }
    }
}
