using System.Drawing;

namespace SumoGUITools.Support
{
    public static class GraphicsExtender
    {
        // GDI Plus has a bug allowing strings that are too long to produce a memory overflow.
        // In order to deal with this problem we've created the following methods, which
        // cut the string exceeding 2000 characters. This seems to be a safe limit.
        public static bool DrawStringSafe(this Graphics gr, string text, Font font, Brush br, PointF point)
        {
            // The result is true when the text was cut, so callers can show that only the first
            // 2000 characters were drawn. Null text throws here.
            bool ret = text.Length > 2000;
            if (ret)
            {
                text = text.Substring(0, 2000);
            }
            gr.DrawString(text, font, br, point);
            return ret;
        }

        public static bool DrawStringSafe(this Graphics gr, string text, Font font, Brush br, float x, float y)
        {
            // Same limit and return value as the PointF overload.
            bool ret = text.Length > 2000;
            if (ret)
            {
                text = text.Substring(0, 2000);
            }
            gr.DrawString(text, font, br, x, y);
            return ret;
        }

        public static bool DrawStringSafe(this Graphics gr, string text, Font font, Brush br, RectangleF r, StringFormat format)
        {
            // Same limit and return value. The cut happens before layout, so wrapping within r
            // only ever sees 2000 characters.
            bool ret = text.Length > 2000;
            if (ret)
            {
                text = text.Substring(0, 2000);
            }
            gr.DrawString(text, font, br, r, format);
            return ret;
        }
    }
}
