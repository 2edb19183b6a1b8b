/*
 * Maps dialog names to factory delegates and builds dialog controls through them, falling back to
 * the entry named default.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace ZenlaVo.Core 
{
	/// <summary>
	/// Контейнер зарегистрированных диалоговых окон.
	/// </summary>
	public class mChatRegisteredDialogCollection
	{
		private Hashtable _elems;

		public mChatRegisteredDialogCollection()
		{
			this._elems = new Hashtable();
		}

		public void Add(string name, fenlerenDialogCreate OnNewDialogCreate)
		{
			// Removing first lets a second registration replace the first, since Hashtable.Add
			// throws on a duplicate key.
			this._elems.Remove(name);
			this._elems.Add(name,OnNewDialogCreate);
		}

		/// <summary>
		/// Создаем новый диалоговый бокс
		/// </summary>
		public ImgsChatDialogControl CreateDialog(string name)
		{
			fenlerenDialogCreate msg = (fenlerenDialogCreate)_elems[name];
			if (msg==null) msg = (fenlerenDialogCreate)_elems["default"];
			// When neither the name nor default is registered, a plain Exception is thrown.
			if (msg==null) throw new Exception();
			return msg();
		}

		/// <summary>
		/// Кол-во элементов
		/// </summary>
		public int Count
		{
			get
			{
				return this._elems.Count;
			}
		}

		public Hashtable Values
		{
			get 
			{
				return this._elems;
			}
		}
	}
}
