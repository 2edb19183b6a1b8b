/*
 * Caches Font objects under integer keys, so a font with the same name, size and style is created
 * once and shared by its index.
 */
using System.Drawing;
using System.Collections;

namespace ZenlaVo.Controls.fenlerenView
{
	public class fenlerenViewFontCollection 
	{
		private Hashtable _elems;

		public fenlerenViewFontCollection(): base()
		{
			this._elems = new Hashtable();
		}

		/// <summary>
		/// Scans linearly for an equal font. If none exists, the new font is keyed with the current
		/// count, so keys are 0, 1, 2 and so on.
		/// </summary>
		public int Add(string fontname,float size,FontStyle style)
		{

		  IDictionaryEnumerator i1 = this._elems.GetEnumerator();
		  int modi1 = -1;
		  while (i1.MoveNext())
		  {
			Font F2 = (Font)i1.Value;
			if (F2.Name == fontname &&
				F2.Size == size &&
				F2.Style == style)
				{
					modi1 = (int)i1.Key;
					break;
				}

		  }
		  if ( modi1 == -1)
		  {
			int modi = this._elems.Count;
			this._elems.Add(modi, new Font(fontname,size,style) );
			return modi;

		  }
		  return modi1;
		}

		/// <summary>
		/// Disposes every cached font before emptying the table.
		/// </summary>
		public void Clear()
		{
			foreach(Font f1 in this._elems.Values)
			{
				f1.Dispose();
			}
			this._elems.Clear();
		}
		
		public int Count
		{
			get 
			{
				return this._elems.Count;
			}
		}

		public Font this[ int key]
		{
			get{ return (Font)(this._elems[key]); }
			set 
			{
				this._elems.Remove(key);
				this._elems.Add(key,value);
			}
		}
	}
}
