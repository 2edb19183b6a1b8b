/*
 * Plain holder for a chat protocol status report: state, status, message, protocol and integer
 * slots.
 */
namespace ZenlaVo.Core
{
	public class mChatProtocolStatusMessage
	{
		//StatusMessage
		
		public mChatProtocolStatus	data;
		public		int[]			idata;
		public		string			message;
		public		string			protocol;
		public mChatProtocolState	status;

		public mChatProtocolStatusMessage()
		{
			// Starts as four zeros.
			idata = new int[4];
		}
	}
}
