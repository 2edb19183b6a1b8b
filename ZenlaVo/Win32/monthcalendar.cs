/*
 * Month calendar notification codes, which are negative, and the calendar's style values.
 */
namespace ZenlaVo.Win32
{
	enum MCN
	{
		FIRST        = (-750),
		GETDAYSTATE   = (-747),
		SELCHANGE    = (-749),
		SELECT       = (-746),
		/// <summary>
		/// -745 equals DTN.USERSTRINGW, so which meaning applies depends on the control that sent
		/// the code.
		/// </summary>
		SELECTNONE    = (-745)
	}

	enum MCS
	{
		DAYSTATE        = 0x0001,
		MULTISELECT     = 0x0002,
		NOTODAY        = 0x0010,
		NOTODAYCIRCLE   = 0x0008,
		SHOWNONE       = 0x0080,
		WEEKNUMBERS     = 0x0004
	}
}
