/*
 * A TabControl that paints through an off-screen buffer to reduce flicker.
 */
using System.Windows.Forms;

namespace SumoGUITools.Controls
{
    public class DoubleBufferedTabControl : TabControl
    {
        public DoubleBufferedTabControl()
        {
            DoubleBuffered = true;
        }
    }
}
