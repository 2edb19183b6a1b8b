/*
 * Holds a group tag and caption together with its fenlerenViewTreeNode and Windows Forms TreeNode.
 */
using ZenlaVo.Controls.fenlerenView;
using System.Windows.Forms;

namespace ZenlaVo.Core
{
	/// <summary>
	/// Узел дерева
	/// </summary>
	public class GroupNode
	{
		public ulong gtag;
		public string Text;
		public fenlerenViewTreeNode tn;
		public TreeNode tn1;		
	}
}
