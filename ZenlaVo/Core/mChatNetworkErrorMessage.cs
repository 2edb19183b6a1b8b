/*
 * Records a network error's code, text, message, protocol and network status; FatalError starts
 * false.
 */
namespace ZenlaVo.Core
{
	/// <summary>
	/// Ошибка соединения
	/// </summary>
	public class mChatNetworkErrorMessage
	{
		public int ErrorCode;
		public string ErrorString;
		
		public bool FatalError;

		public string message;
		public string protocol;
		public mChatNetworkStatus status;

		public mChatNetworkErrorMessage()
		{
			this.FatalError = false;
		}
	}
}
