/*
 * Carries the Graphics, button rectangle and page index to a tab-title drawing handler; CustomDraw
 * starts false and stays writable so the handler can set it for the raiser.
 */
using System;
using System.Drawing;

namespace Sumo.GUI.Basic.Panels
{
    internal class CustomDyTabPageTitleEventArgs : EventArgs
    {
        public Graphics Graphics { get; set; }
        public Rectangle ButtonPos { get; set; }
        public int Index { get; set; }
        public bool CustomDraw { get; set; }

        public CustomDyTabPageTitleEventArgs(Graphics gr, Rectangle rec, int index)
        {
            Graphics = gr;
            ButtonPos = rec;
            Index = index;
            CustomDraw = false;
        }
    }
}
