/*
 * Tab control notification codes, plus NMHDR, the header that a native notification starts with.
 */
using System;

namespace ZenlaVo.Win32
{
	public enum TCN
	{
		FIRST = (-550),
		SELCHANGED = (-551),
		SELCHANGING = (-552)
	}

	public struct NMHDR
	{
		public IntPtr hwndFrom;
		public UIntPtr idFrom;
		public int code;
	}
}
