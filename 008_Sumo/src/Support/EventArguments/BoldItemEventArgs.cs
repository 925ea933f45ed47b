/*
 * Holds a row index with the bold state and color to apply to it; it does not derive from
 * EventArgs.
 */
using System;

namespace Sumo.Support.EventArguments
{
    class BoldItemEventArgs
    {
        public int Index { get; private set; }
        public BoldItemEventArgs(int index, bool bold, System.Drawing.Color color)
        {
            Index = index;
            Bold = bold;
            Color = color;
        }
        public bool Bold { get; set; }
        public System.Drawing.Color Color { get; set; }
    }
}
