/*
 * Immutable data for a tab selection: the point used, the new and previous indices, and whether
 * the top button was the target.
 */
using System;
using System.Drawing;

namespace Sumo.GUI.Basic.Panels
{
    internal class DyTabPageSelectedEventArgs : EventArgs
    {
        public Point Pos { get; private set; }
        public int Index { get; private set; }
        public int OldIndex { get; private set; }
        public bool TopButtonSelected { get; private set; }

        public DyTabPageSelectedEventArgs(Point pos, int index, int oldindex, bool topButtonSelected)
        {
            Pos = pos;
            Index = index;
            OldIndex = oldindex;
            TopButtonSelected = topButtonSelected;
        }
    }
}
