/*
 * Matches words against the smiley list, which is read once from settings when the resolver is
 * built. The space-separated setting alternates a token and its numeric code, so later changes to
 * the setting are not seen.
 */
using System;
using ZenlaVo.Core;

namespace ZenlaVo.Controls
{
	/// <summary>
	/// Определяет, является ли слово - смайлом.
	/// </summary>

	public class ImageResolver
	{
		private string[] wlist;

		public ImageResolver()
		{
			this.wlist = ConfigParser.Instance.settings_smileys.Split(' ');
		}

		/// <summary>
		/// Проверяет, является ли word смайлом.
		/// Возвращает его код смайла.
		/// </summary>
		public int CheckEmbWord(string word, ref int pos, ref int slen)
		{
			if (ConfigParser.Instance.settings_smileys_enabled)
			{
				if (word==string.Empty) return -1;
				// pos and slen receive the match position and the token length, and they are left
				// untouched when nothing matches.
				for (int i=0;i<this.wlist.Length;i+=2)
				{
					int t = word.IndexOf(wlist[i],0);
					if (t>=0)
					{
						pos = t;
						slen = wlist[i].Length;
						return  System.Convert.ToInt32(wlist[i+1]);
					}
				}
			}
			
			return -1;
		}

		/// <summary>
		/// Проверяет, является ли word смайлом.
		/// Возвращает его код смайла.
		/// </summary>
		public int CheckWord(string word)
		{
			if (ConfigParser.Instance.settings_smileys_enabled)
			{
				if (word==string.Empty) return -1;
				// Tokens sit at even indexes with their codes right after, so a setting of ":) 1
				// :( 2" makes ":(" return 2.
				for (int i=0;i<this.wlist.Length;i+=2)
				{
					if (word==wlist[i])
						return System.Convert.ToInt32(wlist[i+1]);
				}
			}
			
			return -1;
		}
	}
}
