/*
 * Adds a Graphics extension that skips drawing for a null image or for a width or height below
 * one, NaN or infinite, and that logs any exception from DrawImage instead of letting it
 * propagate.
 */
using System;
using System.Drawing;

namespace Sumo.Support.DataManipulation {
    internal static class GraphicsExpander {
        public static void DrawImageSafe(this Graphics gr, Image image, float x, float y, float width, float height) {
            if(image == null ||
                width < 1f || height < 1f ||
                float.IsNaN(width) || float.IsNaN(height) ||
                float.IsInfinity(width) || float.IsInfinity(height))
                return;

            try {
                gr.DrawImage(image, x, y, width, height);
            } catch(Exception ex) {
                GSE.Logger.LogException(ex);
            }
        }
    }
}
