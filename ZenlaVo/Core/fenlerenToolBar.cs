/*
 * ToolBar subclass whose OnPaint only calls the base painting.
 */
using System.Windows.Forms;

namespace ZenlaVo.Core
{
	public class fenlerenToolBar : ToolBar
	{
		public fenlerenToolBar() {}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
		}
	}
}
