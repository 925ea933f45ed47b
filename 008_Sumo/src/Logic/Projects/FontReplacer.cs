using System;
using System.Drawing;
using static Sumo.Support.DataManipulation.Constants;

namespace Sumo.Logic.Projects
{
    /// <summary>
    ///     A class to replace the font for a while.
    /// </summary>
    internal class FontReplacer : IDisposable
    {
        private Font _default;

        /// <summary>
        ///     The Constructor. Replaces the font.
        /// </summary>
        /// <param name="font"> The new font. </param>
        public FontReplacer(Font font)
        {
            // The previous font is saved so Dispose can restore it. Nested replacers must be
            // disposed in reverse order.
            _default = SumoGUITools.GUIUtility.DefaultFont;
            SumoGUITools.GUIUtility.DefaultFont = font;
            // DPICheck is run again after every font switch.
            using (Graphics g = GSE.MainForm.CreateGraphics()) { DPI.DPICheck(GSE.MainForm._dpihandler, g); }
        }

        public void Dispose()
        {
            SumoGUITools.GUIUtility.DefaultFont = _default;
            using (Graphics g = GSE.MainForm.CreateGraphics()) { DPI.DPICheck(GSE.MainForm._dpihandler, g); }
        }
    }
}
