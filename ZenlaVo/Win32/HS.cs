/*
 * HTML help control style flags, combined with bitwise OR.
 */
using System;

namespace ZenlaVo.Win32
{
	[Flags]
	enum HS
	{
		CLEARTYPE      = 0x0004,
		CONTEXTMENU     = 0x0002,
		INTEGRALPAGING  = 0x0010,
		NOACTIVEX       = 0x0100,
		NOFITTOWINDOW   = 0x0001,
		NOFOCUSRECT     = 0x0400,
		NOIMAGES       = 0x0040,
		NOSCRIPTING     = 0x0008,
		NOSCROLL       = 0x0020,
		NOSELECTION     = 0x0200,
		NOSOUNDS       = 0x0080
	}
}
