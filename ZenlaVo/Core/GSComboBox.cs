/*
 * A ComboBox whose public Name and int Tag fields hide the inherited Control members of those
 * names.
 */
using System.Windows.Forms;

namespace ZenlaVo.Core
{
	/// <summary>
	/// ComboBox Control
	/// </summary>
	public class GSComboBox : ComboBox
	{
		public string Name;
		public int Tag;

		public GSComboBox() : base()
		{
		}
	}
}
