/*
 * Contract for a chat message view. It can be placed in a rectangle, cleared, given messages as
 * objects or as text with a type, scrolled to a message index and exposed as a Control.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ZenlaVo.Core
{
	/// <summary>
	/// Summary description for ImgsChatDialog.
	/// </summary>
	public interface ImgsChatDialogControl
	{
		string SelectedText
		{
			get;
			set;
		}
		void InitControl(Rectangle rect);
		void Clear();
		void AddMessage(mChatMessage msg);
		void AddMessage(string msg, mChatMessageType type);
		Control getControl();
		void ScrollToMessage(int msg);
	}
}
