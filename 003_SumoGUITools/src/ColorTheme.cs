/*
 * Holds the application's shared drawing colours, pens and brushes as static properties, with a
 * nested class for scrollbar parts. Static field initialisers run in textual order before the
 * static constructor body, so each constructor can adjust a pen that already exists. Every caller
 * gets the same GDI+ objects, so callers should not dispose them.
 */
using System.Drawing;
using System.Drawing.Drawing2D;


namespace SumoGUITools
{
    public class ColorTheme
    {
        public static class ScrollbarColors
        {
            static ScrollbarColors()
            {
                // Runs after the property initialisers, so Pen_Arrow already exists when its start
                // cap is set to square.
                Pen_Arrow.StartCap = LineCap.Square;
            }
            public static SolidBrush Br_Thumb { get; private set; } = new SolidBrush(Color.FromArgb(205, 205, 205));

            public static Pen Pen_Arrow { get; private set; } = new Pen(Color.FromArgb(96,96,96), 3);

            public static Color Col_Back { get; private set; } = Color.FromArgb(240, 240, 240);
        }

        /// <summary>
        /// Declared before Selected, Hovered and TextBrush because their initialisers read it; if
        /// moved below them, those would be built from the default empty colour.
        /// </summary>
        public static Color TextColor { get; private set; } = Color.Navy;


        /// <summary>
        /// Alpha 96 of 255 makes the outline a translucent version of the text colour.
        /// </summary>
        public static Pen Selected { get; private set; } = new Pen (Color.FromArgb(96, TextColor));
        public static Pen Hovered { get; private set; } = new Pen(Color.FromArgb(96, TextColor));

        static ColorTheme() {
            // Only Hovered gets the dash pattern of 2 on and 5 off, which is what tells it apart
            // from Selected.
            Hovered.DashPattern = new float[] {2,5};
        }



        public static SolidBrush TextBrush { get; private set; } = new SolidBrush(TextColor);
        public static SolidBrush ErrorBrush { get; private set; } = new SolidBrush(Color.Red);
        public static SolidBrush GrayBrush { get; private set; } = new SolidBrush(Color.Gray);
        public static SolidBrush SelectedBrush { get; private set; } = new SolidBrush(Color.LightBlue);

        public static Color BackColor { get; private set; } = Color.White;

    }
}
