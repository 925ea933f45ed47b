using System.Windows.Forms;

using Sumo.Support.DataManipulation;
using DPI = Sumo.Support.DataManipulation.Constants.DPI;

namespace Sumo.GUI.Basic.Panels
{
	/// <summary>
	/// A laytree ILayoutTree object which orders the objects inside as two splitted horizontally or vertically.
	/// Supports also splitter movements
	/// </summary>
	internal class LayoutSplitter : ILayoutTree
	{
		private const int SplitMargin = 8;

		public bool Vertical = true;
		public float Split = 0.5f;
		public ILayoutTree First;
		public ILayoutTree Second;

		public LayoutSplitter(bool vertical, float split, ILayoutTree first, ILayoutTree second)
		{
			Vertical = vertical;
			Split = split;
			First = first;
			Second = second;
		}

        /// <summary>
        /// Position this object and its children to the specified rectangle
        /// </summary>
		public void Order(int x, int y, int w, int h)
		{
            // The gap between the two children scales with DPI.
            int PSplitMargin = (int)(SplitMargin * DPI.DPIScale);
			if (Vertical)
			{
				// Vertical stacks First above Second. The second child gets the remainder, so both
				// heights plus the gap always equal h even after truncation. Example: h 208, gap
				// 8, Split 0.5 puts First at y with height 100 and Second at y + 108 with height
				// 100.
				int h1 = h - PSplitMargin;
				int h1Split = (int)(h1 * Split);
				First.Order(x, y, w, h1Split);
				Second.Order(x, y + h1Split + PSplitMargin, w, h1 - h1Split);
			}
			else
			{
				int w1 = w - PSplitMargin;
				int w1Split = (int)(w1 * Split);
				First.Order(x, y, w1Split, h);
				Second.Order(x + w1Split + PSplitMargin, y, w1 - w1Split, h);
			}
		}
	}
}
