namespace ZenlaVo.Core
{
	/// <summary>
	/// Summary description for mChatConfigControlPlugin.
	/// </summary>
	public interface mChatConfigControlPlugin
	{
		void	CloseConfig();
		void	ReadConfig();
		void	StartConfig(Controls.fenlerenTab tabControl);
	}
}
