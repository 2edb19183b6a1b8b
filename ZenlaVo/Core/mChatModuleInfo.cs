namespace ZenlaVo.Core
{
	/// <summary>
	/// Summary description for mChatModuleInfo.
	/// </summary>
	public interface mChatModuleInfo
	{
		bool OverrideBackground {get;}
		string GetModuleInfo();
	}
}
