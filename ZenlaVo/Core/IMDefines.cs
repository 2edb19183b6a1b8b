/*
 * Enumerations for presence status, protocol events and toolbar button kinds used across the
 * client.
 */
namespace ZenlaVo.Core
{
	/// <summary>
	/// Offline is the first member, so a status that was never set reads as Offline.
	/// </summary>
	public enum mChatProtocolStatus
	{
		Offline, Online, Away, DND, NA, Occupied, FreeForChat, Invisible, Eating, Evil, Depression, House, Working
	}

	public enum mChatProtocolState
	{
		None, ConnectingState, ContactsChanged, ChangeProtocolState, Tick, Reset
	}

	public enum mChatToolBarButtonType
	{
		None,
		ProtocolState,
		ContactList,
		AlwaysVisible,
		OnlyDialog,
		UserAction,
		SectionSeparator
	}
}
