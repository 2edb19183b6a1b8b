/*
 * List box style flags, including a STANDARD preset that mixes in window style bits.
 */
using System;

namespace ZenlaVo.Win32
{
	[Flags]
	public enum LBS
	{
		DISABLENOSCROLL  = 0x00001000,
		EXTENDEDSEL      = 0x00000800,
		HASSTRINGS       = 0x00000040,
		MULTICOLUMN      = 0x00000200,
		MULTIPLESEL      = 0x00000008,
		NODATA           = 0x00002000,
		NOINTEGRALHEIGHT = 0x00000100,
		NOREDRAW         = 0x00000004,
		NOTIFY           = 0x00000001,
		SORT             = 0x00000002,
		/// <summary>
		/// Casting the WS values to int lets them join an LBS value: 0x1 | 0x2 | 0x00800000 |
		/// 0x00200000 gives 0x00A00003.
		/// </summary>
		STANDARD		= (LBS.NOTIFY | LBS.SORT | (int)WS.BORDER | (int)WS.VSCROLL),
		USETABSTOPS      = 0x00000080,
		WANTKEYBOARDINPUT = 0x00000400
	}
}
