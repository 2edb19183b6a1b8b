/*
 * A ToolBarButton that carries a button type plus section and function names, which start as None
 * and empty strings.
 */
using System.Windows.Forms;

namespace ZenlaVo.Core
{
	/// <summary>
	/// ToolBarButton Control
	/// </summary>
	public class gsToolBarButton : ToolBarButton
	{
		public mChatToolBarButtonType ButtonType;
		public string FunctionName;
		public string SectionName;

		public gsToolBarButton() : base()
		{
			this.ButtonType = mChatToolBarButtonType.None;
			this.SectionName="";
			this.FunctionName="";
		}
	}
}
