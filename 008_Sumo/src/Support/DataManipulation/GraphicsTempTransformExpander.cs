/*
 * Lets callers write gr.TempTransform() as shorthand for a new GraphicsTempTransform over gr.
 */
using System.Drawing;

namespace Sumo.Support.DataManipulation {
    internal static class GraphicsTempTransformExpander {
        public static GraphicsTempTransform TempTransform(this Graphics gr) {
            return new GraphicsTempTransform(gr);
        }
    }
}
