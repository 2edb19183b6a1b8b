using System;
using System.Windows.Forms;

namespace ZenlaVo.Core
{
	/// <summary>
	/// Summary description for GSTabPage.
	/// </summary>
	public class GSTabPage:TabPage
	{
		/// <summary>
		/// Object-container.
		/// </summary>
		public object Tag;

		public GSTabPage()
		{
			Tag = null;
		}
	}
}
