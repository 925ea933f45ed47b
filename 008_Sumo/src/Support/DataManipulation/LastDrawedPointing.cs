/*
 * Maps between pixel positions in a drawn area (origin X0, Y0, size Width by Height) and value
 * coordinates in a primary range (MinX..MaxX, MinY..MaxY) and a second range (the "2" fields),
 * with y flipped so values grow upward. Pointing and Pointing2 convert pixels to values,
 * RealWorldCoord converts primary values to pixels, and Init sets all twelve fields together.
 */
using System.Drawing;

namespace Sumo.Support.DataManipulation {
    class LastDrawedPointing {
        public double X0;
        public double Y0;
        public double Width;
        public double Height;
        public double MinX;
        public double MinY;
        public double MaxX;
        public double MaxY;
        public double MinX2;
        public double MinY2;
        public double MaxX2;
        public double MaxY2;

        /// <summary>
        /// Example with X0 = 10, Width = 100, MinX = 0, MaxX = 50: pixel 60 gives (60 − 10) × 50 /
        /// 100 = 25. With Y0 = 0, Height = 100, MinY = 0, MaxY = 10, pixel y 100 (the bottom) gives
        /// 0. A zero Width or Height yields infinity or NaN.
        /// </summary>
        public PointF Pointing(double x, double y) {
            return new PointF {
                X = (float)((x - X0) * (MaxX - MinX) / Width + MinX),
                Y = (float)((Height - y + Y0) / Height * (MaxY - MinY) + MinY)
            };
        }
        public PointF Pointing2(double x, double y) {
            return new PointF {
                X = (float)((x - X0) * (MaxX2 - MinX2) / Width + MinX2),
                Y = (float)((Height - y + Y0) / Height * (MaxY2 - MinY2) + MinY2)
            };
        }
        /// <summary>
        /// Inverse of Pointing for the primary range: value 25 gives 25 / 50 × 100 + 10 = 60 under
        /// the example above; equal Min and Max values divide by zero.
        /// </summary>
        public PointF RealWorldCoord(double x, double y) {
            return new PointF {
                X = (float)((x - MinX) / (MaxX - MinX) * Width + X0),
                Y = (float)(Height - (y - MinY) / (MaxY - MinY) * Height + Y0)
            };
        }
        public void Init(double x0, double y0, double width, double height, double minx, double miny, double maxx, double maxy, double minx2, double miny2, double maxx2, double maxy2) {
            X0 = x0;
            Y0 = y0;
            Width = width;
            Height = height;
            MinX = minx;
            MinY = miny;
            MaxX = maxx;
            MaxY = maxy;
            MinX2 = minx2;
            MinY2 = miny2;
            MaxX2 = maxx2;
            MaxY2 = maxy2;
        }
    }
}
