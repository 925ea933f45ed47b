/*
 * Extends IVariableNode with a settable reference to a WinForms TreeNode.
 */
using System.Collections .Generic;
using Sumo.Engine;
using Sumo.Support.DataManipulation;
using System.Windows.Forms;

namespace Sumo.GUI.Basic.VariableTrees
{
   interface IVariableNodeGUI : IVariableNode
    {
		System.Windows.Forms.TreeNode TreeNode { get; set; }
    }
}
