/*
 * Maps integer keys to ImgsViewTemplate objects in a Hashtable. Add uses the current Count as the
 * key, so two adds give keys 0 and 1. The indexer setter replaces any entry at a key, and reading
 * a missing key returns null.
 */
using System.Collections;

namespace ZenlaVo.Controls.fenlerenView
{
	/// <summary>
	/// Summary description for fenlerenViewTemplateCollection.
	/// </summary>
	public class fenlerenViewTemplateCollection
	{
		private Hashtable _elems;

		public fenlerenViewTemplateCollection()
		{
			_elems = new Hashtable();
		}

		public ImgsViewTemplate this[int key]
		{
			get
			{
				return (ImgsViewTemplate)_elems[key];
			}
			set
			{
				_elems.Remove(key);
				_elems.Add(key, value);
			}
		}

		public int Count
		{
			get
			{
				return _elems.Count;
			}
		}

		public int Add(ImgsViewTemplate block)
		{
			int key = _elems.Count;
			_elems.Add(key, block);
			return key;
		}
	}
}
