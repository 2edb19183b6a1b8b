/*
 * A MenuItem that carries an integer code, a ulong tag, a protocol status and a parent tag object.
 */
using System.Windows.Forms;

namespace ZenlaVo.Core
{
	/// <summary>
	/// Элемент меню
	/// </summary>
	public class GSMenuItem : MenuItem
	{
		public int Code;
		public ulong Tag;
		public mChatProtocolStatus SCode;
		public object ParentTag;

		public GSMenuItem() : base()
		{
		}
	}
}
