using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Sumo.Engine;

namespace Sumo.GUI.Basic.VariableTrees
{
    /// <summary>
    /// The core window's tree of the loaded model's variables, one node per part of the core name
    /// ("Sumo__Plant__R1__V"); the callbacks get the full name of the node double-clicked or dragged.
    /// </summary>
    internal class SumoHierarchyTree : TreeView
    {
        public Action<string> DoubleClickCallback { get; set; }
        public Action<string> ItemDragCallback { get; set; }

        public void FillData(SumoCore core)
        {
            BeginUpdate();
            Nodes.Clear();
            var names = core?.CSumo_Get_Variables() ?? new List<string>();
            names.Sort(StringComparer.Ordinal);
            foreach (var name in names)
            {
                var nodes = Nodes;
                string path = "";
                foreach (var part in name.Split(new[] { "__" }, StringSplitOptions.RemoveEmptyEntries))
                {
                    path += (path.Length > 0 ? "__" : "") + part;
                    nodes = (nodes.ContainsKey(path) ? nodes[path] : nodes.Add(path, part)).Nodes;
                }
            }
            EndUpdate();
        }

        protected override void OnNodeMouseDoubleClick(TreeNodeMouseClickEventArgs e)
        {
            base.OnNodeMouseDoubleClick(e);
            DoubleClickCallback?.Invoke(e.Node.Name);
        }

        protected override void OnItemDrag(ItemDragEventArgs e)
        {
            base.OnItemDrag(e);
            ItemDragCallback?.Invoke(((TreeNode)e.Item).Name);
        }
    }
}
