namespace ZenlaVo.Core
{
	/// <summary>
	/// Summary description for ImgsChatView.
	/// </summary>
	public interface ImgsChatView{
		void ForceScrollToEnd(bool focus);
	}
}
