/*
 * Pairs a contact with its dialog control; messagelog stays null until a dialog is attached.
 */
namespace ZenlaVo.Core 
{
	/// <summary>
	/// Диалог контактный лист диалоговый бокс
	/// </summary>
	public class mChatDialog
	{
		public ContactItem contact;
		public ImgsChatDialogControl messagelog;

		public mChatDialog()
		{
			this.messagelog = null;
		}
	}
}
