/*
 * Enumerations for the chat client's interface screen, network error kind, message display status,
 * message type and message direction, each starting at 0.
 */
namespace ZenlaVo.Core
{
	public enum mChatInterfaceStatus
	{
		Splash		= 0, 
		Normal		= 1, 
		Dialog		= 2, 
		Settings	= 3, 
		Plugin		= 4
	}

	public enum mChatNetworkStatus
	{
		None			= 0, 
		NetworkError	= 1, 
		ProtocolError	= 2, 
		ClientServerError  = 3
	}

	public enum mChatMessageStatus
	{
		None	= 0, 
		Cancel	= 1, 
		Show	= 2
	}

	public enum mChatMessageType
	{
		None		= 0,
		AuthRequest = 1,
		InfoReply	= 2
	}

	public enum mChatMessageDirection
	{
		Internal	= 0, 
		Incoming	= 1, 
		Outgoing	= 2
	}
}
