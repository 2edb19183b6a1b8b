/*
 * Stores items in a Hashtable keyed by consecutive int positions, so indexing works like a list,
 * and recalculates every item in turn.
 */
using System.Collections;

namespace ZenlaVo.Controls.fenlerenView
{
	public class fenlerenViewItemCollection : ImgsViewItemCollection
	{
		private Hashtable _elems;
		public fenlerenViewItemCollection()
		{
			this._elems = new Hashtable();
		}

		/// <summary>
		/// The new key is the current count, so keys stay 0..Count-1 as long as items are only
		/// added or cleared.
		/// </summary>
		public int Add(fenlerenViewItem block)
		{
			int _size = _elems.Count;
			_elems.Add(_size,block);
			return _size;
		}

		public void Clear()
		{
			_elems.Clear();
		}

		public virtual void RecalcItems(ref ImgsViewBlockCollection blocks, 
			ref fenlerenViewTemplateCollection templates,
			ref fenlerenViewFontCollection fonts)
		{
			for(int i=0;i<Count;i++)
			{
				this[i].CalcItem(blocks,templates,fonts);
			}
		}

		public int Count
		{
			get{return this._elems.Count;}
		}

		public fenlerenViewItem this[int key]
		{
			get{return (fenlerenViewItem)this._elems[key];}
			// Replaces the item at an existing key; a new key adds an entry, and that changes
			// Count.
			set{this._elems.Remove(key);this._elems.Add(key,value);}
		}
	}
}
