/*
 * Combo box style flags that are ORed into a native window style.
 */
using System;

namespace ZenlaVo.Win32
{
	[Flags]
	public enum CBS
	{
		AUTOHSCROLL      = 0x0040,
		DISABLENOSCROLL = 0x0800,
		DROPDOWN         = 0x0002,
		/// <summary>
		/// 0x0003 contains the DROPDOWN bit 0x0002, so a DROPDOWN flag test is also true for
		/// DROPDOWNLIST.
		/// </summary>
		DROPDOWNLIST     = 0x0003,
		HASSTRINGS       = 0x0200,
		LOWERCASE        = 0x4000,
		NOINTEGRALHEIGHT = 0x0400,
		OEMCONVERT       = 0x0080,
		SORT            = 0x0100,
		UPPERCASE        = 0x2000
	}
}
