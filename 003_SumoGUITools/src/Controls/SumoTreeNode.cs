/*
 * Holds one tree node: its display data, a check state and a child list. Parent stays in step with
 * that list only when children are added through AddChildren and removed through ClearChildren.
 * SumoTreeView uses the geometry members to hit-test clicks after each paint.
 */
using System.Collections.Generic;
using System.Drawing;

namespace SumoGUITools.Controls
{
    public enum SumoCheckState
    {
        Hidden,
        Disabled,
        True,
        False,
        Mixed
    }

    /// <summary>
    /// Node of SumoTreeView. The Y and rectangle members are written by the view while painting.
    /// </summary>
    public class SumoTreeNode
    {
        public string Text { get; set; } = "";
        public Color Color { get; set; } = Color.Black;
        public SumoCheckState Checked { get; set; } = SumoCheckState.Hidden;
        public object Tag { get; set; }
        public string ToolTipText { get; set; }
        public bool Visible { get; set; } = true;
        public bool IsOpen { get; set; }
        /// <summary>
        /// Adding straight to this list leaves the child's Parent unset; AddChildren sets it.
        /// </summary>
        public List<SumoTreeNode> Children { get; } = new List<SumoTreeNode>();
        public SumoTreeNode Parent { get; private set; }

        public float YStart { get; set; }
        public float YEnd { get; set; }
        public float YBranchEnd { get; set; }
        public RectangleF OpenRect { get; set; }
        public RectangleF CheckRect { get; set; }
        public RectangleF TextRect { get; set; }

        public void AddChildren(SumoTreeNode node)
        {
            node.Parent = this;
            Children.Add(node);
        }

        public void ClearChildren()
        {
            foreach (var node in Children)
            {
                // Detached children lose their Parent link, so they no longer point back into this
                // node.
                node.Parent = null;
            }
            Children.Clear();
        }
    }
}
