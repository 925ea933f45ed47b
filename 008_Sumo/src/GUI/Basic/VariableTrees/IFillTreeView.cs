/*
 * Matches the Find and Add signatures of the WinForms TreeNodeCollection.
 */
using System.Windows.Forms;

namespace Sumo.GUI.Basic.VariableTrees
{
    interface IFillTreeView
	{
        TreeNode[] Find(string key, bool searchAllChildren);
        TreeNode Add(string key, string text);
	}
}
