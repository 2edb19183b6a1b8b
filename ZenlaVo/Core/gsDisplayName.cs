/*
 * Attribute that attaches display text to any target; the text is private and is read back only
 * through ToString.
 */
using System;

namespace ZenlaVo.Core
{
	/// <summary>
	/// Описание аттрибутов, для перечислений.
	/// </summary>
	[AttributeUsage(AttributeTargets.All)]
	public class gsDisplayName : System.Attribute
	{
	    // The constructor is called when the attribute is set.
	    public gsDisplayName(string Text)
	    {
	        this.Text = Text;
	    }

		private string Text;
		
		public override string ToString()
		{
			return this.Text;
		}
	}
}
