/*
 * Defines the contract a protocol plugin adds to mChatPlugin: connecting, reporting its
 * identifier, and managing and querying ContactItem entries.
 */
namespace ZenlaVo.Core
{
	public interface mChatProtocolPlugin : mChatPlugin
	{
		void Connect();
		bool Connected();

		string GetProtocolID();

		void RemoveContact(ContactItem ci);

		void RequestAuth(ContactItem ci, string reason);
		void RequestInfo(ContactItem ci);

		void SaveContact(ContactItem ci);
		void SendAuthReply(ContactItem ci, string reason, bool val);

		void SrvDisconnect(bool normal);
	}
}
