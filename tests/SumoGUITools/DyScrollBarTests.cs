/*
 * Checks DyScrollBar's value rules and its mouse behaviour. The first test works on an unshown
 * bar: Maximum grows past PreferredMaximum to follow the value and shrinks back, a repeated value
 * raises no change, NaN throws, and SetBoundedValue and Bounded clamp the value. The second test
 * shows the bar and presses its right end and its track, through a subclass that exposes the
 * protected mouse handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using SumoGUITools.Controls;
using Xunit;

namespace Tests.SumoGUITools
{
    internal class ScrollProbe : DyScrollBar
    {
        /// <summary>
        /// y 10 is the middle of the 20-pixel-high bar used below.
        /// </summary>
        public void Press(int x) => OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, x, 10, 0));
        public void Release(int x) => OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, x, 10, 0));
    }

    public class DyScrollBarTests
    {
        [Fact]
        public void UnboundedRangeFollowsTheValueAndBoundedClamps()
        {
            using (var sb = new DyScrollBar { PreferredMaximum = 100 })
            {
                int changes = 0;
                sb.ValueChanged.RegisterPermanent((s, e) => changes++);
                sb.Value = 150;
                Assert.Equal(150, sb.Maximum);
                sb.Value = 50;
                // Maximum followed 150 up, then fell back to PreferredMaximum once the value was
                // 50.
                Assert.Equal(100, sb.Maximum);
                sb.Value = 50;
                // The second assignment of 50 repeats the value, so only two changes count.
                Assert.Equal(2, changes);
                Assert.Throws<InvalidOperationException>(() => sb.Value = float.NaN);
                // SetBoundedValue clamps to Maximum even while Bounded is still false.
                sb.SetBoundedValue(500);
                Assert.Equal(100, sb.Value);

                sb.Bounded = true;
                sb.Value = -10;
                // Once Bounded is set, negative values clamp to 0.
                Assert.Equal(0, sb.Value);
            }
        }

        [Fact]
        public void ArrowStepsOnceAndPagingStopsWhenTheThumbReachesTheCursor()
        {
            using (var form = new Form { Width = 400, Height = 100 })
            {
                // Range 100 over a view of 20: a page is 10.
                var sb = new ScrollProbe { Width = 300, Height = 20, PreferredMaximum = 100, ViewArea = 20 };
                form.Controls.Add(sb);
                form.Show();
                sb.Refresh();

                // x 295 lies in the right end of the 300-wide bar, where a press steps the value
                // by 1.
                sb.Press(295);
                sb.Release(295);
                Assert.Equal(1, sb.Value);
                // A second click before the repeat delay has run out steps too.
                sb.Press(295);
                sb.Release(295);
                Assert.Equal(2, sb.Value);

                sb.Value = 0;
                // x 150 lies under the thumb from value 50 on. The repeat timer needs the real
                // message loop: 40 idle ticks of 50 ms.
                var steps = new List<Action> { () => sb.Press(150) };
                steps.AddRange(Enumerable.Repeat<Action>(() => { }, 40));
                steps.Add(() => sb.Release(150));
                Gui.Run(form, steps.ToArray());
                // Paging from 0 in steps of 10 stops at 50, where the thumb first covers x 150,
                // not at the end of the range.
                Assert.Equal(50, sb.Value);
            }
        }
    }
}
