/*
 * Saves the Graphics state on construction and restores it on Dispose, so translations and scales
 * chained through the fluent methods last only until the object is disposed, typically at the end
 * of a using block.
 */
using System;
using System.Drawing.Drawing2D;

namespace Sumo.Support.DataManipulation {
    internal class GraphicsTempTransform : IDisposable {
        System.Drawing.Graphics _gr;
        GraphicsState _gs;
        public GraphicsTempTransform(System.Drawing.Graphics gr) {
            this._gr = gr;
            _gs = gr.Save();
        }

        public GraphicsTempTransform Translate(float dx, float dy) {
            _gr.TranslateTransform(dx, dy);
            return this;
        }

        public GraphicsTempTransform Scale(float sx, float sy) {
            _gr.ScaleTransform(sx, sy);
            return this;
        }

        public void Dispose() {
            _gr.Restore(_gs);
        }
    }
}
