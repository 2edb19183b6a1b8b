using System;

namespace ZenlaVo.Controls
{
	public class ChangedEventArgs : EventArgs
	{
		public int delta;
		
		public ChangedEventArgs(int delta) 
		{
			this.delta = delta;
		}
	}
}
