/*
 * Privacy levels that control who can see the user, with None as 0.
 */
namespace ZenlaVo
{
	public enum icqPrivacyStatus
	{
		None = 0,
		AllowAllSeeYou = 1,
		DenyAllSeeYou = 2,
		AllowPermitListSeeYou = 3,
		DenyUsersInBlockList = 4,
		AllowOnlyBuddyList = 5
	}
}
