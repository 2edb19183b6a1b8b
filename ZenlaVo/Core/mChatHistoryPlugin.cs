namespace ZenlaVo.Core
{
	/// <summary>
	/// Summary description for mChatHistoryPlugin.
	/// </summary>
	public interface mChatHistoryPlugin:mChatPlugin
	{
		void OpenHistory(ContactItem ci);
		void CloseHistory(ContactItem ci);
		int  Count(ContactItem ci);
		mChatMessage this[int index]
		{
			get;
		}
	}
}
