/*
 * Chat dialogs stored in a Hashtable keyed by the contact's uin, one dialog per contact.
 */
using System.Collections;
using ZenlaVo.Controls.fenlerenView;

namespace ZenlaVo.Core
{
	public class mChatDialogCollection
	{
		private Hashtable _elems;

		public mChatDialogCollection()
		{
			this._elems = new Hashtable();
		}

		public int Add(mChatDialog elem)
		{
			// Hashtable.Add throws ArgumentException if a dialog for this uin already exists.
			this._elems.Add(elem.contact.uin,elem);
			return _elems.Count - 1;
		}

		public void Remove(mChatDialog elem)
		{
			_elems.Remove(elem.contact.uin);
			// Removing a dialog also disposes its message log control.
			elem.messagelog.getControl().Dispose();
		}

		public int Count
		{
			get{return _elems.Count;}
		}

		public mChatDialog this[ContactItem index]
		{
			get
			{
				// Returns null when no dialog exists for the contact's uin.
				object x = _elems[index.uin];
				if (x != null)
					return (mChatDialog)x;
				else
					return null;
			}
		}

		/// <summary>
		/// Exposes the underlying table itself, so changes made through it change this collection.
		/// </summary>
		public Hashtable Values
		{
			get { return _elems; }
		}
	}
}
