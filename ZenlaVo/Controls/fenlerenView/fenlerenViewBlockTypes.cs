/*
 * Enums for a view block's content kind and border style, plus the click delegate carrying
 * fenlerenViewClickData.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ZenlaVo.Controls.fenlerenView
{
	public enum fenlerenViewBlockType
	{
		None = 0,
		Text = 1,
		Image = 2
	}

	public enum fenlerenViewBlockStyle
	{
		None = 0,
		Bordered = 1
	}

	public delegate void fenlerenViewOnClick(object sender, fenlerenViewClickData eventdata);
}
