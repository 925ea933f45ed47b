/*
 * Drives the colour dialog through a subclass that calls its protected mouse handlers, and reads
 * the drawn result back from screen pixels. One test clicks the first chart swatch, edits the
 * green field and copies with Ctrl+C. Another starts the eyedropper on the selected-colour swatch
 * and releases it over a red form. The third clicks the custom palette's add slot. Click positions
 * come from the font scale or the client width, so the tests follow the dialog's layout at any
 * display scaling.
 */
using System.Drawing;
using System.Windows.Forms;
using SumoGUITools;
using ColorDialog = SumoGUITools.Controls.ColorDialog;
using Xunit;

namespace Tests.SumoGUITools
{
    /// <summary>
    /// Exposes the protected mouse handlers so tests can send events at client coordinates without
    /// moving the real pointer.
    /// </summary>
    internal class DialogProbe : ColorDialog
    {
        /// <summary>
        /// Float positions are truncated to whole pixels.
        /// </summary>
        public void ClickAt(float x, float y) => OnMouseClick(new MouseEventArgs(MouseButtons.Left, 1, (int)x, (int)y, 0));
        /// <summary>
        /// Any word other than down, move or up sends no event.
        /// </summary>
        public void Mouse(string what, Point p)
        {
            var e = new MouseEventArgs(MouseButtons.Left, 1, p.X, p.Y, 0);
            if (what == "down") OnMouseDown(e);
            if (what == "move") OnMouseMove(e);
            if (what == "up") OnMouseUp(e);
        }
    }

    public class ColorDialogTests
    {
        [Fact]
        public void PickingAChartSwatchSetsTheColourTheFieldsAndCtrlCCopiesRgb()
        {
            using (var cd = new DialogProbe())
            {
                Gui.Run(cd,
                    () =>
                    {
                        float r, titleHeight;
                        using (Graphics gr = cd.CreateGraphics())
                        {
                            // r is the font's pixel line height divided by its size, used as the
                            // scale of the dialog's layout units.
                            r = GUIUtility.DefaultFont.GetHeight(gr) / GUIUtility.DefaultFont.Size;
                            // The chart swatches lie below their title, so the title's measured
                            // height is added to the click's y.
                            titleHeight = gr.MeasureString(global::AlriBex.Language.Entry("Chart colors"), GUIUtility.DefaultFont).Height;
                        }
                        // Centre of the first swatch: margin 5, swatch 20, both scaled.
                        cd.ClickAt(15 * r, 15 * r + titleHeight);
                        Assert.Equal(Color.FromArgb(255, 63, 81, 181), cd.SelectedColor);
                        // The numeric fields follow the colour the click selected.
                        Assert.Equal(81, ((NumericUpDown)cd.Controls["nud_green"]).Value);

                        ((NumericUpDown)cd.Controls["nud_green"]).Value = 200;
                        // Editing one field changes only that channel of SelectedColor.
                        Assert.Equal(Color.FromArgb(255, 63, 200, 181), cd.SelectedColor);
                        // The clipboard is read in a separate, later action given to Gui.Run, not
                        // right after the keystroke is sent.
                        SendKeys.Send("^c");
                    },
                    () => Assert.Equal("63,200,181", Clipboard.GetText()));
            }
        }
    
        [Fact]
        public void TheEyedropperTakesTheScreenPixelUnderTheCursor()
        {
            // The red form sits at the screen origin and the dialog starts at x 300, so they do
            // not overlap and point (100, 100) of the red form shows red.
            using (var red = new Form { BackColor = Color.Red, StartPosition = FormStartPosition.Manual, Location = new Point(0, 0), Size = new Size(200, 200) })
            using (var cd = new DialogProbe { SelectedColor = Color.FromArgb(1, 2, 3), StartPosition = FormStartPosition.Manual, Location = new Point(300, 0) })
            {
                red.Show();
                cd.Show();
                red.Refresh();
                cd.Refresh();
                // Both windows must be painted before any pixel is read from the screen.
                Application.DoEvents();
                // The selected colour swatch, where a press starts the eyedropper, is the only
                // pixel of that colour in the first swatch column.
                int x = cd.ClientSize.Width / 18, y = 0;
                while (cd.GetColorAt(cd.PointToScreen(new Point(x, y))) != Color.FromArgb(1, 2, 3))
                {
                    // Fails instead of scanning past the client area if the swatch colour is never
                    // found.
                    Assert.True(++y < cd.ClientSize.Height);
                }
                cd.Mouse("down", new Point(x, y));
                Cursor.Position = red.PointToScreen(new Point(100, 100));
                // The move event keeps the swatch's coordinates, so the red that is taken comes
                // from Cursor.Position, not from the event's point.
                cd.Mouse("move", new Point(x, y));
                cd.Mouse("up", new Point(x, y));
                Assert.Equal(Color.FromArgb(255, 255, 0, 0), cd.SelectedColor);
                Assert.Equal(255, ((NumericUpDown)cd.Controls["nud_red"]).Value);
            }
        }

        [Fact]
        public void TheAddButtonPutsTheColourInTheCustomPalette()
        {
            using (var cd = new DialogProbe { SelectedColor = Color.FromArgb(1, 2, 3) })
            {
                cd.Show();
                cd.Refresh();
                Application.DoEvents();
                // The client is 208 scaled units wide. The add button is the custom palette's first
                // slot, in the last row above the grey separator, which starts at the left edge.
                float r = cd.ClientSize.Width / 208f;
                int y = 0;
                // Finds the first non-white row in column 1, the top of the grey separator. For
                // example, with a client 312 wide (r 1.5) and the separator at row 400, the slot
                // is clicked at (22, 377).
                while (cd.GetColorAt(cd.PointToScreen(new Point(1, y))).ToArgb() == Color.White.ToArgb())
                {
                    Assert.True(++y < cd.ClientSize.Height);
                }
                var slot = new Point((int)(15 * r), (int)(y - 15 * r));
                cd.ClickAt(slot.X, slot.Y);
                cd.Refresh();
                Assert.Equal(Color.FromArgb(1, 2, 3), cd.SelectedColor);
                // ToArgb compares only the channel values, which makes the colour read from the
                // screen comparable to the constructed colour.
                Assert.Equal(Color.FromArgb(1, 2, 3).ToArgb(), cd.GetColorAt(cd.PointToScreen(slot)).ToArgb());
            }
        }
    }
}
