/*
 * A protocol name with an integer status that starts at 0.
 */
namespace ZenlaVo.Core
{
	/// <summary>
	/// Summary description for mChatStatus.
	/// </summary>
	public class mChatStatus
	{
		public string protocol;
		public int status;

		public mChatStatus()
		{
			this.status = 0;
		}
	}
}
