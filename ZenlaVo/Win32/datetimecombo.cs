/*
 * Message, notification and style constants for the date-time picker control. Messages are sent to
 * the control, and notifications come back as negative codes.
 */
using System;

namespace ZenlaVo.Win32
{
	enum DTM
	{
		/// <summary>
		/// Message codes are offsets from 0x1000. For example, GETSYSTEMTIME is 0x1001 and
		/// SETFORMATW is 0x1032.
		/// </summary>
		GETMCCOLOR = (0x1000+7),
		GETMCFONT = (0x1000+10),
		GETMONTHCAL = (0x1000+8),
		GETRANGE = (0x1000+3),
		GETSYSTEMTIME = (0x1000+1),
		SETFORMATA = (0x1000+5),
		SETFORMATW = (0x1000+50),
		SETMCCOLOR = (0x1000+6),
		SETMCFONT = (0x1000+9),
		SETRANGE = (0x1000+4),
		SETSYSTEMTIME = (0x1000+2)
	}

	public enum DTN
	{
		CLOSEUP = (-753),
		DATETIMECHANGE = (-759),
		DROPDOWN = (-754),
		FORMATQUERYW = (-742),
		FORMATW = (-743),
		USERSTRINGW = (-745),
		WMKEYDOWNW = (-744)
	}

	[Flags]
	enum DTS
	{
		APPCANPARSE     = 0x10,
		LONGDATEFORMAT  = 0x04,
		NONEBUTTON       = 0x80,
		RIGHTALIGN      = 0x20,
		SHORTDATEFORMAT = 0x00,
		SHOWNONE        = 0x02, 
		/// <summary>
		/// 0x09 contains the UPDOWN bit 0x01, so choosing the time format always sets UPDOWN as
		/// well.
		/// </summary>
		TIMEFORMAT     = 0x09,
		UPDOWN         = 0x01
	}
	
	enum GDT
	{
		ERROR    = (-1),
		NONE  = (1),
		VALID   = (0)
	}

	enum GDTR
	{
		MAX = 0x0002,
		MIN  = 0x0001
	}

}
