/*
 * Adapts a DyPanelTC to ILayoutTree so that a layout tree can place it in a given rectangle.
 */
using System.Drawing;
using System.Windows.Forms;

using Sumo.Support.DataManipulation;

namespace Sumo.GUI.Basic.Panels
{
	/// <summary>
	/// Summary description for DyPanelLayoutTC.
	/// </summary>
	internal class LayoutTC:ILayoutTree
	{
		private DyPanelTC Control;

		public LayoutTC(DyPanelTC control)
		{
			Control = control;
		}

		#region ILayoutTree Members

		/// <summary>
		/// Undocks the control so explicit bounds apply and selects tab 0 when nothing is selected.
		/// It assigns Location or Size only when they differ, which avoids redundant move and
		/// resize work.
		/// </summary>
		public void Order(int x, int y, int w, int h)
		{
			Control.Dock = DockStyle.None;
			if (Control.SelectedIndex == -1) Control.SelectTab(0, false);
			if (Control.Left != x || Control.Top != y) Control.Location = new System.Drawing.Point(x, y);
			if (Control.Width != w || Control.Height != h) Control.Size = new Size(w, h);
		}
		#endregion
	}
}
