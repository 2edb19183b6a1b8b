/*
 * Window style flags, and the special HWND values that are passed where a window handle is
 * expected, such as a z-order insert-after position.
 */
using System;

namespace ZenlaVo.Win32
{
	[Flags]
	public enum WS
	{
		BORDER           =	0x00800000,
		CAPTION           =	0x00C00000,
		CHILD            =	0x40000000,
		/// <summary>
		/// CHILDWINDOW has the same value as CHILD, so formatting the enum may print either name.
		/// </summary>
		CHILDWINDOW       =	0x40000000,
		CLIPSIBLINGS      =	0x04000000,
		DISABLED         =	0x08000000,
		DLGFRAME          =	0x00400000,
		GROUP            =	0x00020000,
		HSCROLL          =	0x00100000,
		ICONIC           =	0x20000000,
		MAXIMIZE          =	0x01000000,
		MAXIMIZEBOX       =	0x00010000,
		MINIMIZE          =	0x20000000,
		MINIMIZEBOX       =	0x00020000,
		OVERLAPPED        =	0x00000000,
		OVERLAPPEDWINDOW = (CAPTION|SYSMENU|THICKFRAME|MINIMIZEBOX|MAXIMIZEBOX),
		POPUP            =	unchecked((int)0x80000000),
		/// <summary>
		/// unchecked is needed because 0x80000000 is larger than int.MaxValue. POPUPWINDOW is POPUP
		/// | BORDER | SYSMENU, which is the bit pattern 0x80880000.
		/// </summary>
		POPUPWINDOW      =	unchecked((int)(0x80000000|0x00800000|0x00080000)),
		SIZEBOX           =	0x00040000,
		SYSMENU          =	0x00080000,
		TABSTOP          =	0x00010000,
		THICKFRAME        =	0x00040000,
		TILED            =	0x00000000,
		TILEDWINDOW      =	OVERLAPPEDWINDOW,
		VISIBLE          =	0x10000000,
		VSCROLL          =	0x00200000
	}

	/// <summary>
	/// The negative members mark special positions rather than real handles. MESSAGE (-3) requests
	/// a message-only window.
	/// </summary>
	public enum HWND
	{
		BOTTOM    = (1),
		MESSAGE   = (-3),
		NOTOPMOST = (-2),
		TOP       = (0),
		TOPMOST   = (-1)		
	}
}
