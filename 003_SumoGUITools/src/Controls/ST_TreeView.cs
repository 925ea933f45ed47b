/*
 * A tree view drawn by hand, with a DyScrollBar docked on the right. Each paint walks the nodes
 * below Root recursively, draws the visible rows shifted up by the scroll value, and stores on
 * each node its vertical extent and its expander, check box and text rectangles. The mouse
 * handlers use those stored values to find the node under the cursor. A click toggles expansion,
 * raises CheckClicked, or changes SelectedNodes according to NodeSelectionType and the Shift and
 * Ctrl keys. After painting, the total content height sets the scroll bar's PreferredMaximum, and
 * each scroll change repaints.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using AlriBex.Support;
using Sumo.GUI.Basic.ToolTips;

namespace SumoGUITools.Controls
{
    public enum NodeSelectionType
    {
        /// <summary>
        /// Disables selecting nodes (and hides the highlighting)
        /// </summary>
        None,

        /// <summary>
        /// Only allows selecting one node (i.e. no shift clicking, no ctrl clicking)
        /// </summary>
        Single,

        /// <summary>
        /// Allows selecting multiple nodes
        /// </summary>
        Multiple
    }

    public class SumoTreeView : UserControl
    {
        /// <summary>
        /// Selected nodes, each held at most once; filled and cleared by the mouse handlers and by
        /// shift-range selection.
        /// </summary>
        public HashSet<SumoTreeNode> SelectedNodes { get; private set; } = new HashSet<SumoTreeNode>();

        /// <summary>
        /// Centres text both ways inside its rectangle when DrawString is called; disposed together
        /// with the control.
        /// </summary>
        readonly StringFormat _sformat = new StringFormat();

        /// <summary>
        /// Sum of row pitches of every visible row laid out in the last paint, used to size the
        /// scroll range.
        /// </summary>
        float totalHeight = 0;

        /// <summary>
        /// Anchor for Shift ranges. Ctrl and Shift clicks behave as plain clicks until it is set,
        /// and every selection click sets it.
        /// </summary>
        private SumoTreeNode? _lastNodeSelected;

        private IContainer components = null;
        private DyScrollBar vscroll;

        public DyScrollBar VerticalScrollbar => this.vscroll;

        /// <summary>
        /// Hidden root whose check box is hidden and which is kept open; only its descendants are
        /// drawn.
        /// </summary>
        public SumoTreeNode Root { get; private set; } = new SumoTreeNode();

        public NodeSelectionType NodeSelectionType { get; set; }

        public Event<SumoTreeNode> CheckClicked { get; private set; } = new AlriBex.Support.Event<SumoTreeNode>(true);

        public SumoTreeView()
        {
            InitializeComponent();
            this.BackColor = ColorTheme.BackColor;
            this.DoubleBuffered = true;
            this.Root.Checked = SumoCheckState.Hidden;
            this.Root.IsOpen = true;

            this.vscroll.Bounded = true;
            this.vscroll.AttachedToControl = this;

            // The permanent registration repaints on every scroll change; the scroll bar is
            // bounded and listens to this control's wheel.
            this.vscroll.ValueChanged.RegisterPermanent(this.Vscroll_ValueChanged);
             
            this.Resize += this.SumoTreeView_Resize;
            // The click event is routed to the handler named MouseUp.
            this.MouseClick += this.SumoTreeView_MouseUp;
            this.MouseDown += this.SumoTreeView_MouseDown;
            this.MouseMove += this.SumoTreeView_MouseMove;

            _sformat.LineAlignment = StringAlignment.Center;
            _sformat.Alignment = StringAlignment.Center;

            this.Disposed += this.SumoTreeView_Disposed;
        }

        private void SumoTreeView_Disposed(object? sender, EventArgs e)
        {
            _sformat.Dispose();
        }

        /// <summary>
        /// Horizontal pixels added for each nesting level.
        /// </summary>
        public float Indent { get; set; } = 20;

        /// <summary>
        /// Multiplier on text height that gives the row pitch; at 1, rows touch.
        /// </summary>
        public float ItemSpacing { get; set; } = 1;

        /// <summary>
        /// Scans children in order. It returns the child whose row covers ypos, or descends into a
        /// child whose branch (its row plus its open descendants) covers it. Relies on YStart, YEnd
        /// and YBranchEnd from the last paint and returns null when ypos lies in no row.
        /// </summary>
        private SumoTreeNode? FindNodeAt_Rec(SumoTreeNode parent, float ypos)
        {
            foreach (var node in parent.Children)
            {
                if (node.Visible)
                {
                    if (node.YStart <= ypos)
                    {
                        if (node.YEnd >= ypos)
                        {
                            return node;
                        }
                        else if (node.YBranchEnd >= ypos)
                        {
                            return FindNodeAt_Rec(node, ypos);
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Depth-first walk in display order with a flag that flips on passing a or b, so
        /// everything from the first endpoint reached up to the second is covered, both endpoints
        /// included. Example: rows A B C D with anchor B and click on D selects B, C and D. When a
        /// equals b, only that node is touched. Hidden nodes are removed instead. Children of
        /// visible nodes are visited even when their parent is closed.
        /// </summary>
        private void ShiftSelectNodes(SumoTreeNode current, SumoTreeNode a, SumoTreeNode b, bool select, ref bool active)
        {
            bool includeSelf = active;

            if (current == a || current == b)
            {
                includeSelf = true;
            }

            if (includeSelf)
            {
                if (!current.Visible)
                {
                    this.SelectedNodes.Remove(current);
                }
                else if (select)
                {
                    this.SelectedNodes.Add(current);
                }
                else
                {
                    this.SelectedNodes.Remove(current);
                }
            }

            if ((current == a || current == b) && a != b)
            {
                active = !active;
            }

            if (current.Visible)
            {
                foreach (var node in current.Children)
                {
                    this.ShiftSelectNodes(node, a, b, select, ref active);
                }
            }
        }

        /// <summary>
        /// Handles plain presses, and any press in Single mode or without an anchor, by selecting
        /// the node at once. It skips the expander, a shown check box, and nodes that are already
        /// selected, so the click handler can deal with them. Ctrl and Shift presses are left to
        /// the click handler.
        /// </summary>
        private void SumoTreeView_MouseDown(object sender, MouseEventArgs e)
        {
            bool shift = Control.ModifierKeys.HasFlag(Keys.Shift);
            bool ctrl = Control.ModifierKeys.HasFlag(Keys.Control);
            if (!shift && !ctrl || this._lastNodeSelected == null || NodeSelectionType == NodeSelectionType.Single)
            {
                if (NodeSelectionType == NodeSelectionType.None)
                {
                    return;
                }

                var found = FindNodeAt_Rec(Root, e.Y);

                if (found == null)
                {
                    return;
                }

                if (found.OpenRect.Contains(e.Location))
                {
                    return;
                }

                if (found.Checked != SumoCheckState.Hidden && found.CheckRect.Contains(e.Location))
                {
                    return;
                }

                if (this.SelectedNodes.Contains(found))
                {
                    return;
                }

                this.SelectedNodes.Clear();
                this.SelectedNodes.Add(found);

                Refresh();
            }
        }

        /// <summary>
        /// Shows the tooltip of the node under the cursor on every move, when that node has tooltip
        /// text.
        /// </summary>
        private void SumoTreeView_MouseMove(object sender, MouseEventArgs e)
        {

            var found = FindNodeAt_Rec(Root, e.Y);

            if (found != null)
            {
                if (!String.IsNullOrEmpty(found.ToolTipText))
                {
                    ToolTipWindow.ShowToolTip("", found.ToolTipText, 0, 0, 10, 10, 5, 5);
                }
            }

        }

        /// <summary>
        /// A hit on the expander toggles IsOpen. A hit on a shown check box only raises
        /// CheckClicked and leaves the check state to the listener. Otherwise selection changes:
        /// plain clicks replace it; Shift selects the range when the clicked node was unselected
        /// and deselects it when it was selected; Ctrl toggles the single node.
        /// </summary>
        private void SumoTreeView_MouseUp(object? sender, MouseEventArgs e)
        {


            var found = FindNodeAt_Rec(Root, e.Y);

            if (found == null)
            {
                return;
            }

            if (found.OpenRect.Contains(e.Location))
            {
                found.IsOpen = !found.IsOpen;
                Refresh();
            }
            else if (found.Checked != SumoCheckState.Hidden && found.CheckRect.Contains(e.Location))
            {
                CheckClicked.Invoke(this, found);
            }
            else if (this.NodeSelectionType != NodeSelectionType.None)
            {

                bool shift = Control.ModifierKeys.HasFlag(Keys.Shift);
                bool ctrl = Control.ModifierKeys.HasFlag(Keys.Control);

                bool noKey = !shift && !ctrl || this._lastNodeSelected == null;

                if (this.NodeSelectionType == NodeSelectionType.Single || noKey)
                {
                    this.SelectedNodes.Clear();
                    this.SelectedNodes.Add(found);
                    Refresh();
                }
                else if (shift)
                {
                    bool select = !this.SelectedNodes.Contains(found);
                    bool active = false;
                    this.ShiftSelectNodes(Root, this._lastNodeSelected, found, select, ref active);
                    Refresh();
                }
                else if (ctrl)
                {
                    if (this.SelectedNodes.Contains(found))
                    {
                        this.SelectedNodes.Remove(found);
                    }
                    else
                    {
                        this.SelectedNodes.Add(found);
                    }
                    Refresh();
                }

                this._lastNodeSelected = found;
            }




        }

        /// <summary>
        /// ViewArea tracks the control height, so the thumb shows the visible share of the content.
        /// </summary>
        private void SumoTreeView_Resize(object? sender, EventArgs e)
        {
            this.vscroll.ViewArea = this.Height;
        }

        private void Vscroll_ValueChanged(object? sender, EventArgs e)
        {
            this.Refresh();
        }

        /// <summary>
        /// Returns the y just below the last row of the subtree. Every visible child gets YStart
        /// and YEnd = YStart + text height × ItemSpacing, and YBranchEnd stretches to the end of
        /// its open subtree. The expander slot and the check-box slot are each one text height
        /// wide, and leaves still reserve the expander slot. Example: text height 16 at x 0 puts
        /// the expander at 0–16, the check box at 16–32 and the text at 32.
        /// </summary>
        private float Paint_Rec(Graphics gr, SumoTreeNode node, SolidBrush br, Pen pn, float x, float y)
        {
            foreach (var child in node.Children)
            {
                if (child.Visible)
                {
                    SizeF size = gr.MeasureString(child.Text, Font);

                    child.YStart = y;
                    child.YBranchEnd = child.YEnd = y + size.Height * this.ItemSpacing;
                    float newx = x;
                    // Only rows overlapping the visible area are drawn, and only those rows get
                    // their OpenRect, CheckRect and TextRect updated.
                    if (y < this.Height && y >= -size.Height)
                    {
                        if (this.SelectedNodes.Contains(child))
                        {
                            // The selection band spans the full width and grows by the ItemSpacing
                            // surplus: 30% of it above the text.
                            gr.FillRectangle(ColorTheme.SelectedBrush, 0f, y - size.Height * (this.ItemSpacing - 1) * 0.3f, ClientRectangle.Width, size.Height + size.Height * (this.ItemSpacing - 1) * 0.6f);
                        }

                        pn.Color = Color.Black;
                        if (child.Children.Count > 0)
                        {
                            var boxsize = size.Height * 0.6f;
                            var yy = y + size.Height * 0.2f;
                            var xx = newx + size.Height * 0.2f;


                            gr.DrawLine(pn, xx, yy, xx + boxsize, yy);
                            gr.DrawLine(pn, xx, yy + boxsize, xx + boxsize, yy + boxsize);
                            gr.DrawLine(pn, xx, yy, xx, yy + boxsize);
                            gr.DrawLine(pn, xx + boxsize, yy, xx + boxsize, yy + boxsize);

                            if (!child.IsOpen)
                            {
                                gr.DrawLine(pn, xx + boxsize * 0.5f, yy + boxsize * 0.2f, xx + boxsize * 0.5f, yy + boxsize * 0.8f);
                            }

                            gr.DrawLine(pn, xx + boxsize * 0.2f, yy + boxsize * 0.5f, xx + boxsize * 0.8f, yy + boxsize * 0.5f);

                            child.OpenRect = new RectangleF(xx, yy, boxsize, boxsize);

                            newx += size.Height;
                        }
                        else
                        {
                            child.OpenRect = RectangleF.Empty;
                            newx += size.Height;
                        }

                        if (child.Checked != SumoCheckState.Hidden)
                        {
                            var boxsize = size.Height * 0.8f;
                            var yy = y + size.Height * 0.1f;
                            var xx = newx + size.Height * 0.1f;

                            child.CheckRect = new RectangleF(xx, yy, boxsize, boxsize);

                            // Disabled check boxes use a grey pen; the pen is set back to black at
                            // the start of each drawn row.
                            if (child.Checked == SumoCheckState.Disabled)
                            {
                                pn.Color = ColorTheme.GrayBrush.Color;
                            }

                            gr.DrawLine(pn, xx, yy, xx + boxsize, yy);
                            gr.DrawLine(pn, xx, yy + boxsize, xx + boxsize, yy + boxsize);
                            gr.DrawLine(pn, xx, yy, xx, yy + boxsize);
                            gr.DrawLine(pn, xx + boxsize, yy, xx + boxsize, yy + boxsize);

                            if (child.Checked == SumoCheckState.True)
                            {
                                gr.DrawLine(pn, xx + boxsize * 0.2f, yy + boxsize * 0.5f, xx + boxsize * 0.4f, yy + boxsize * 0.8f);
                                gr.DrawLine(pn, xx + boxsize * 0.8f, yy + boxsize * 0.2f, xx + boxsize * 0.4f, yy + boxsize * 0.8f);
                            }
                            else if (child.Checked == SumoCheckState.Mixed)
                            {
                                br.Color = ColorTheme.GrayBrush.Color;
                                gr.FillRectangle(br, xx + boxsize * 0.2f, yy + boxsize * 0.2f, boxsize * 0.6f, boxsize * 0.6f);

                            }

                            newx += size.Height;
                        }
                        else
                        {
                            child.CheckRect = RectangleF.Empty;
                        }

                        // The brush is shared across rows, so its colour is set to each node's
                        // colour just before that node's text is drawn.
                        br.Color = child.Color;


                        child.TextRect = new RectangleF(newx, y, size.Width, size.Height);

                        gr.DrawString(child.Text, Font, br, child.TextRect, _sformat);


                    }

                    // Advances for off-screen rows too, so positions and totalHeight cover the
                    // whole open tree.
                    y += size.Height * this.ItemSpacing;
                    totalHeight += size.Height * this.ItemSpacing;

                    if (child.IsOpen)
                    {
                        child.YBranchEnd = y = Paint_Rec(gr, child, br, pn, x + this.Indent, y);
                    }

                }



            }
            return y;
        }

        /// <summary>
        /// Resets totalHeight, sets the pen width to 5% of a line height and uses one line height
        /// as the scroll SmallChange. Drawing starts at y = -Value, so scrolling moves every row
        /// up.
        /// </summary>
        private void SumoTreeView_Paint(object sender, PaintEventArgs e)
        {
            this.totalHeight = 0;

            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;

            float height = e.Graphics.MeasureString("A", Font).Height;

            using (SolidBrush br = new SolidBrush(Color.Black))
            {
                using (Pen p = new Pen(Color.Black, height * 0.05f))
                {
                    this.vscroll.SmallChange = height;

                    p.StartCap = LineCap.Round;
                    p.EndCap = LineCap.Round;
                    p.LineJoin = LineJoin.Round;

                    this.Paint_Rec(e.Graphics, this.Root, br, p, 0, -vscroll.Value);
                }
            }

            // The scroll range is the content height beyond the client height, or 0 if everything
            // fits; for example, a total of 400 in a 148-pixel client gives 252.
            vscroll.PreferredMaximum = Math.Max(0, totalHeight - this.ClientRectangle.Height);
        }

        /// <summary>
        /// Walks up through every ancestor. forceVisible marks the node and each ancestor visible,
        /// and forceOpen opens each ancestor. Flags are only ever set here, never cleared.
        /// </summary>
        public void EnsureVisible(SumoTreeNode node, bool forceOpen, bool forceVisible)
        {
            node.Visible |= forceVisible;

            if (node.Parent != null)
            {
                node.Parent.IsOpen |= forceOpen;

                this.EnsureVisible(node.Parent, forceOpen, forceVisible);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            this.vscroll.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.vscroll = new DyScrollBar();
            this.SuspendLayout();
            this.vscroll.AttachedToControl = null;
            this.vscroll.BackColor = Color.FromArgb(240, 240, 240);
            this.vscroll.Bounded = false;
            this.vscroll.ButtonArea = 20F;
            this.vscroll.Dock = DockStyle.Right;
            this.vscroll.Location = new Point(128, 0);
            this.vscroll.Name = "dyScrollBar1";
            this.vscroll.PreferredMaximum = 100F;
            this.vscroll.PreferredMinimum = 0F;
            this.vscroll.Size = new Size(20, 148);
            this.vscroll.SmallChange = 1F;
            this.vscroll.TabIndex = 0;
            this.vscroll.Value = 0F;
            this.vscroll.Vertical = true;
            this.vscroll.ViewArea = 20F;
            this.vscroll.WheelShift = false;
            this.vscroll.WheelViewProportion = 0.000833F;
            this.AutoScaleDimensions = new SizeF(8F, 16F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BorderStyle = BorderStyle.FixedSingle;
            this.Controls.Add(this.vscroll);
            this.Name = "SumoTreeView";
            this.Size = new Size(148, 148);
            this.Paint += new PaintEventHandler(this.SumoTreeView_Paint);
            this.ResumeLayout(false);
        }
    }
}
