using System.Drawing;

namespace Sumo.Support.DataManipulation
{
    /// <summary>
    /// A chart point; a value, so a copy can be converted without touching the stored one.
    /// </summary>
    struct PointD
    {
        public double X { get; set; }
        public double Y { get; set; }

        public PointD(double x, double y)
        {
            X = x;
            Y = y;
        }

        public static explicit operator PointF(PointD p)
        {
            return new PointF((float)p.X, (float)p.Y);
        }
    }
}
