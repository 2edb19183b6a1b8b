/*
 * Edit control style flags that are ORed into a native window style.
 */
using System;

namespace ZenlaVo.Win32
{
	[Flags]
	public enum ES
	{
		AUTOHSCROLL      = 0x00000080,
		AUTOVSCROLL      = 0x00000040,
		CENTER          = 0x00000001,
		COMBOBOX        = 0x00000200,
		/// <summary>
		/// LEFT is zero, so it is the default and a HasFlag(LEFT) test always returns true.
		/// Alignment sits in the low two bits: CENTER is 0x1 and RIGHT is 0x2.
		/// </summary>
		LEFT            = 0x00000000,
		LOWERCASE        = 0x00000010,
		MULTILINE        = 0x00000004,
		NOHIDESEL        = 0x00000100,
		NUMBER          = 0x00002000,
		OEMCONVERT       = 0x00000400,
		PASSWORD         = 0x00000020,
		READONLY        = 0x00000800,
		RIGHT           = 0x00000002,
		UPPERCASE        = 0x00000008,
		WANTRETURN       = 0x00001000
	}
}
