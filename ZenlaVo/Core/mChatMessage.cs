/*
 * Chat message record: text, time, sender and recipient contacts, type, direction and status
 * flags.
 */
using ZenlaVo.Controls.fenlerenView;

namespace ZenlaVo.Core
{
	public class mChatMessage
	{
		public string msgtime;
		public string msgtext;
		public ContactItem frommsg;
		public ContactItem tomsg;
		public mChatMessageType type = mChatMessageType.None;
		public string protocol;
		public bool ShowStatus = false;
		public bool SendStatus = false;
		public uint RequestID;
		public mChatContactInfo info;
		public mChatMessageDirection direction = mChatMessageDirection.Incoming;


		public mChatMessage()
		{
		 	protocol = "";
		}

		public override string ToString()
		{
			// Joins the fields with ';' as time;text;from uin;to uin;type;protocol; frommsg and
			// tomsg must be non-null.
			return this.msgtime + ";" + this.msgtext + ";" +
				this.frommsg.uin + ";" + this.tomsg.uin + ";" +
				this.type.ToString() + ";" +
				this.protocol;
		}


	}
}
