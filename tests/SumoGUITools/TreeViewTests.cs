/*
 * Checks SumoCheckState.Negate and how a SumoTreeView handles clicks on check boxes, the expander
 * and node text, as well as selection modes, hover tooltips and EnsureVisible. TreeProbe turns a
 * node rectangle into mouse events at its centre. The test builds a two-level tree with a Mixed
 * parent, one True child, one False child and a sibling with no check state, then drives it
 * through clicks and reads back the states and the selection.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Sumo.GUI.Basic.ToolTips;
using SumoGUITools.Controls;
using Xunit;

namespace Tests.SumoGUITools
{
    internal class TreeProbe : SumoTreeView
    {
        public void Click(RectangleF r)
        {
            var e = new MouseEventArgs(MouseButtons.Left, 1, (int)(r.Left + r.Width / 2), (int)(r.Top + r.Height / 2), 0);
            OnMouseDown(e);
            OnMouseClick(e);
            // A mouse-down comes before the click, as WinForms raises them for one press.
            Refresh();
        }

        public void Move(RectangleF r) => OnMouseMove(new MouseEventArgs(MouseButtons.None, 0, (int)(r.Left + r.Width / 2), (int)(r.Top + r.Height / 2), 0));
    }

    public class TreeViewTests
    {
        [Fact]
        public void CheckBoxClicksNegateTrueAndFalseButLeaveMixedParents()
        {
            Assert.Equal(SumoCheckState.False, SumoCheckState.True.Negate());
            Assert.Equal(SumoCheckState.True, SumoCheckState.False.Negate());
            Assert.Equal(SumoCheckState.Disabled, SumoCheckState.Disabled.Negate());

            using (var form = new Form { Width = 300, Height = 300 })
            {
                var tv = new TreeProbe { Dock = DockStyle.Fill, NodeSelectionType = NodeSelectionType.Single };
                var parent = new SumoTreeNode { Text = "parent", Checked = SumoCheckState.Mixed };
                var on = new SumoTreeNode { Text = "on", Checked = SumoCheckState.True, ToolTipText = "the on node" };
                var off = new SumoTreeNode { Text = "off", Checked = SumoCheckState.False };
                var plain = new SumoTreeNode { Text = "plain" };
                parent.AddChildren(on);
                parent.AddChildren(off);
                tv.Root.AddChildren(parent);
                tv.Root.AddChildren(plain);
                // The handler CustomCodeSelectionForm registers.
                tv.CheckClicked.RegisterPermanent((s, n) => n.Checked = n.Checked.Negate());
                form.Controls.Add(tv);
                form.Show();
                tv.Refresh();

                // plain never had Checked set, and its check rectangle is empty.
                Assert.Equal(RectangleF.Empty, plain.CheckRect);
                tv.Click(parent.OpenRect);
                Assert.True(parent.IsOpen);
                // Once the parent is open, its first child starts at or below the parent's bottom
                // edge.
                Assert.True(on.YStart >= parent.YEnd);

                tv.Click(on.CheckRect);
                tv.Click(off.CheckRect);
                tv.Click(parent.CheckRect);
                Assert.Equal(SumoCheckState.False, on.Checked);
                Assert.Equal(SumoCheckState.True, off.Checked);
                // Both children flipped through the registered handler, but the Mixed parent kept
                // its state after the same kind of click.
                Assert.Equal(SumoCheckState.Mixed, parent.Checked);
                // Clicks on check boxes did not select the nodes they hit.
                Assert.Empty(tv.SelectedNodes);

                tv.Click(plain.TextRect);
                Assert.Equal(new[] { plain }, tv.SelectedNodes);
                // With selection disabled a click selects nothing.
                tv.NodeSelectionType = NodeSelectionType.None;
                tv.Click(on.TextRect);
                Assert.Equal(new[] { plain }, tv.SelectedNodes);

                // on has ToolTipText, so hovering over its text shows the shared tooltip window,
                // which is hidden again at once.
                tv.Move(on.TextRect);
                Assert.True(ToolTipWindow.IsVisible);
                ToolTipWindow.HideToolTip();

                parent.IsOpen = false;
                tv.EnsureVisible(off, true, true);
                // EnsureVisible on a child of a closed parent opens that parent.
                Assert.True(parent.IsOpen);
            }
        }
    }
}
