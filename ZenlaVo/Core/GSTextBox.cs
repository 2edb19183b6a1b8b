using System.Windows.Forms;

namespace ZenlaVo.Core
{
	/// <summary>
	/// TextBox Control
	/// </summary>
	public class GSTextBox : TextBox
	{
		public string Name = "";

		public GSTextBox() : base()
		{
		}
	}
}
