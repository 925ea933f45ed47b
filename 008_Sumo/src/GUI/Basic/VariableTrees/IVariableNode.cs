/*
 * Variable tree node that can be compared for sorting. It holds a Variable, names and a leaf
 * count. Children is typed as the concrete VariableNode list, while Parent uses the interface.
 */
using System;
using System.Collections .Generic;
using Sumo.Engine;
using Sumo.Support.DataManipulation;
using System.Windows.Forms;

namespace Sumo.GUI.Basic.VariableTrees
{
   interface IVariableNode : IComparable
    {
		List<VariableNode> Children { get; }
		IVariableNode Parent { get; set; }
		Variable Variable { get; set; }
		string Name { get; set; }
		string FullName { get; set; }
        int Leafs { get; set; }
    }
}
