/*
 * Factory delegate that takes no arguments and returns an ImgsChatDialogControl.
 */
namespace ZenlaVo.Core
{
	public delegate ImgsChatDialogControl fenlerenDialogCreate();
}
