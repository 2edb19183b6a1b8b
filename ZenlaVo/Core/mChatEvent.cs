/*
 * Callback type taking one untyped event payload object.
 */
namespace ZenlaVo.Core
{
	public delegate void mChatEvent(object eventdata);
}
