/*
 * Windows Forms check box carrying an extra string Name field, initially empty.
 */
using System.Windows.Forms;

namespace ZenlaVo.Core
{
	public class GSCheckBox:CheckBox
	{
		public string	Name = "";
		public GSCheckBox()
		{
			}
	}
}
