/*
 * Parses colours stored in settings as R,G,B.
 */
using System;
using System.Drawing;

namespace ZenlaVo.Core 
{
	/// <summary>
	/// Полезные функции
	/// </summary>
	public class Utils 
	{
		/// <summary>
		/// Формирует класс Color из строки RRR,GGG,BBB
		/// Дано представление 200,200,200
		/// </summary>
		public static Color ColorFromString(string colorstr)
		{
			string[] strc = colorstr.Split(',');

			// Fewer than three parts, non-numeric parts, or values outside 0..255 all give White,
			// and any parts after the third are ignored.
			if (strc.Length<3) return Color.White;
			
			Color newcolor;
			
			try
			{
				newcolor	= Color.FromArgb(
					Convert.ToInt32(strc[0])
					,	Convert.ToInt32(strc[1])
					,	Convert.ToInt32(strc[2]));

			} catch {
				newcolor = Color.White;
			}

			return newcolor;
		}
	}
}
