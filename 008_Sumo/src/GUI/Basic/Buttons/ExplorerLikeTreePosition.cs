/*
 * Shows a breadcrumb bar for a tree node: the node and its ancestors as buttons, with a ">" button
 * between levels. Clicking a level button raises NodeSelected with that node. Clicking a ">"
 * button covers it with a combo box listing the children of the node on its left, and picking one
 * raises NodeSelected with that child. _lastopened records which ">" button is open; the combo's
 * drawing, measuring and selection handlers all read the children from its Tag. Every call to
 * ApplyTreePosition rebuilds the bar from scratch.
 */
using Sumo.Support.DataManipulation;
using AlriBex.Support;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Sumo.GUI.Basic.Buttons
{
    internal partial class ExplorerLikeTreePosition : UserControl
    {
        /// <summary>
        /// Buttons in creation order: the given node first, then for each ancestor its "&gt;"
        /// button followed by its level button.
        /// </summary>
        List<Button> _topbuttons = new List<Button>();
        ExplorerLikeDropDown _eldd = new ExplorerLikeDropDown();
        /// <summary>
        /// The "&gt;" button currently covered by the combo box; null when none is open.
        /// </summary>
        Button _lastopened = null;

        const int delimit_width = 15;

        public Event<TreePosEventArgs> NodeSelected = new Event<TreePosEventArgs>(true);

        public ExplorerLikeTreePosition()
        {
            InitializeComponent();
            _eldd.Selected.RegisterPermanent(_eldd_Selected);
        }

        void _eldd_Selected(object sender, EventArgs e)
        {
            _eldd.Hide();
            // Resolves the pick against the children of _lastopened's node, so the drop-down's
            // entries must be in GetChildren order.
            NodeSelected.Invoke(sender, new TreePosEventArgs((_lastopened.Tag as ITreePosition).GetChildren()[_eldd.SelectedIndex]));
        }

        private void ExplorerLikeTreePosition_Load(object sender, EventArgs e)
        {

        }

        private int ExpectedButtonWidth(string text)
        {
            return TextRenderer.MeasureText(text, Font).Width + 10;
        }

        public void ApplyTreePosition(ITreePosition pos)
        {
            // The old buttons are disposed below, so the open reference and the drop-down are
            // reset first.
            _lastopened = null;
            _eldd.Hide();
            foreach (Button bt in _topbuttons)
            {
                bt.Dispose();
            }
            _topbuttons.Clear();
            ITreePosition currLvl = pos;
            int x = 0;
            // Walks from the given node up through GetParent until the root, or until the row is
            // full.
            while (currLvl != null)
            {
                string text = currLvl.GetText();
                int w = ExpectedButtonWidth(text);
                if (currLvl != pos)
                {
                    // Ancestors also reserve room for their ">" button; that amount is taken back
                    // out of w when the ">" button is created.
                    w += delimit_width;
                }
                // A level may use at most half the control's width; for example, in a 400 px bar w
                // is capped at 200, and an ancestor's text gets 200 - 20 - 15 = 165 px.
                if (w > Width / 2)
                {
                    w = Width / 2;
                    if (x + w <= Width && text.Length > 0)
                    {
                        int textwidth = w - 20;
                        if (currLvl != pos)
                        {
                            textwidth -= delimit_width;
                        }
                        string lastprint = "...";
                        string currprint = lastprint;
                        int printwidth = TextRenderer.MeasureText(lastprint, Font).Width;
                        int length = 1;
                        // Grows a prefix of the text plus "..." one character at a time and keeps
                        // the last candidate that measured under the limit.
                        while (printwidth < textwidth)
                        {
                            lastprint = currprint;
                            currprint = (text.Substring(0, length)) + "...";
                            printwidth = TextRenderer.MeasureText(currprint, Font).Width;
                            length++;
                        }
                        text = lastprint;
                    }
                }
                // Once a level would overflow, it and every level above it are dropped, so the
                // levels nearest the given node stay visible.
                if (x + w > Width)
                {
                    currLvl = null;
                    break;
                }
                Button currbutton = new ExplorerLikeButton();
                currbutton.Text = text;
                if (currLvl != pos)
                {
                    Button b2 = new ExplorerLikeButton();
                    b2.Text = ">";
                    b2.Width = delimit_width;
                    b2.Height = Height;
                    b2.Top = 0;
                    // The ">" button carries the same node as the level button it follows, so
                    // clicking it lists that node's children.
                    b2.Tag = currLvl;
                    b2.Font = Font;
                    b2.Click += delimitbutton_Click;
                    _topbuttons.Add(b2);
                    x += delimit_width;
                    w -= delimit_width;
                }
                currbutton.Width = w;
                currbutton.Height = Height;
                currbutton.Top = 0;
                currbutton.Tag = currLvl;
                currbutton.Click += bt_Click;
                currbutton.Font = Font;
                _topbuttons.Add(currbutton);
                currLvl = currLvl.GetParent();
                x += w;
            }
            // After the loop x equals the total width, so subtracting each width in list order
            // puts the given node at the right end and the last ancestor at 0, which reads
            // root-to-leaf from left to right.
            foreach (Button bt in _topbuttons)
            {
                x -= bt.Width;
                bt.Left = x;
                Controls.Add(bt);
                bt.Show();
            }
        }

        private void bt_Click(object sender, EventArgs e)
        {
            // Tag holds the node of that level, set in ApplyTreePosition.
            NodeSelected.Invoke(this, new TreePosEventArgs((sender as Button).Tag as ITreePosition));
        }

        private void delimitbutton_Click(object sender, EventArgs e)
        {
            Button bt = sender as Button;
            if (_lastopened != null)
            {
                // Re-shows a ">" button that an earlier click may still have hidden before another
                // one is opened.
                _lastopened.Show();
            }
            if (bt == null)
            {
                return;
            }
            _lastopened = bt;
            // Clearing the items can fire SelectedIndexChanged with -1, which that handler
            // ignores.
            cb_children.Items.Clear();
            // The combo box is placed exactly over the clicked ">" button, which is hidden while
            // the list is open and shown again in DropDownClosed.
            cb_children.Left = bt.Left;
            cb_children.Top = bt.Top;
            cb_children.Width = bt.Width;
            cb_children.Height = bt.Height;
            ITreePosition pos = bt.Tag as ITreePosition;
            if (pos == null)
            {
                return;
            }
            // Items are added in GetChildren order; the draw, measure and selection handlers rely
            // on this to map an item index back to a child.
            foreach (ITreePosition pp in pos.GetChildren())
            {
                cb_children.Items.Add(pp);
            }
            cb_children.DropDownHeight = 300;
            cb_children.DropDownWidth = CalculateCBWidth(pos.GetChildren());
            bt.Hide();
            cb_children.Show();
            cb_children.DroppedDown = true;
            cb_children.Focus();
        }

        private int CalculateCBWidth(List<ITreePosition> lst)
        {
            int result = 0, value = 0;
            foreach (ITreePosition pp in lst)
            {
                value = TextRenderer.MeasureText(pp.GetText(), Font).Width;
                if (result < value)
                {
                    result = value;
                }
            }
            // Widest child text plus 30 px for the icon and margin; for example, a widest text of
            // 120 px gives 150.
            return result + 30;
        }

        private void cb_children_MeasureItem(object sender, MeasureItemEventArgs e)
        {
            ITreePosition parent = _lastopened.Tag as ITreePosition;
            if (parent == null)
            {
                return;
            }
            var children = parent.GetChildren();
            if (e.Index < 0 || e.Index >= children.Count)
            {
                return;
            }
            // Each item is 18 px high and its text width plus 20 px wide, matching the 20 px text
            // offset used in DrawItem.
            e.ItemHeight = 18;
            e.ItemWidth = TextRenderer.MeasureText(children[e.Index].GetText(), Font).Width + 20;
        }

        private void cb_children_DrawItem(object sender, DrawItemEventArgs e)
        {
            ITreePosition parent = _lastopened.Tag as ITreePosition;
            if (parent == null)
            {
                return; 
            }
            var children = parent.GetChildren();
            if (e.Index < 0 || e.Index >= children.Count)
            {
                return;
            }
            string text = children[e.Index].GetText();
            var size = e.Graphics.MeasureString(text, Font);
            e.DrawBackground();
            var img = children[e.Index].GetImage();
            e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
            // Both the image and the text are centred on Top + 9, half of the 18 px item height
            // set in MeasureItem.
            img.DrawImage(e.Graphics, 0, e.Bounds.Top + 9 - img.Height / 2F, e.Bounds.Height - 18, e.Bounds.Height - 18);
            e.Graphics.DrawString(text, Font, SumoSettings.CommonColors.Br_Black, 20, e.Bounds.Top + 9 - size.Height / 2);
        }

        private void cb_children_DropDownClosed(object sender, EventArgs e)
        {
            if (_lastopened != null)
            {
                _lastopened.Show();
            }
            cb_children.Hide();
        }

        private void cb_children_SelectedIndexChanged(object sender, EventArgs e)
        {
            // A negative index occurs when the items are cleared or nothing is chosen; in that
            // case no event is raised.
            if (cb_children.SelectedIndex < 0)
            {
                return;
            }
            if (_lastopened == null)
            {
                return;
            }
            ITreePosition parent = _lastopened.Tag as ITreePosition;
            if (parent == null)
            {
                return;
            }
            var children = parent.GetChildren();
            if (cb_children.SelectedIndex < 0 || cb_children.SelectedIndex >= children.Count)
            {
                return;
            }
            NodeSelected.Invoke(this, new TreePosEventArgs(children[cb_children.SelectedIndex]));
            
        }
    }

    internal class TreePosEventArgs : EventArgs
    {
        public ITreePosition TreePosition { get; private set; }

        public TreePosEventArgs(ITreePosition pos)
        {
            TreePosition = pos;
        }
    }
}
