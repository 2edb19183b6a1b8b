/*
 * Carries a clicked block, its index and the click coordinates.
 */
using System.Windows.Forms;


namespace ZenlaVo.Controls.fenlerenView
{
	public class fenlerenViewClickData
	{
		public fenlerenViewBlock block;
		public int X;
		public int Y;
		public int BlockID;

		public fenlerenViewClickData()
		{
		}
	}
}
