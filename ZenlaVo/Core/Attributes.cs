/*
 * Declares two memberless marker attributes that can be placed only on properties or fields.
 */
using System;
using System.Drawing.Design;
namespace ZenlaVo.Core
{
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)] 
	public class gsSecurityField : System.Attribute
	{
		public gsSecurityField()
		{
			
		}

	}
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)] 
	public class gsIncludeInConfig : System.Attribute
	{
		public gsIncludeInConfig()
		{
			
		}

	}


}
