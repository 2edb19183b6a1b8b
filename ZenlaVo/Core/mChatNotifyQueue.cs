/*
 * Dispatches client events to subscribers. Each lower-case on method hands its data to the
 * matching event through PostMessage. PostMessage calls the handlers one by one, synchronously, on
 * the caller's thread and in subscription order, so every handler has returned before the on
 * method does.
 */
using System;
using ZenlaVo.Core;
using ZenlaVo.Controls;

namespace ZenlaVo.Core
{
	/// <summary>
	/// Очередь событий
	/// </summary>
	public class mChatNotifyQueue
	{
		public event mChatEvent OnAddContact;
		public event mChatEvent OnAfterCreateContactDialog;
		public event mChatEvent OnAfterInitPlugins;
		public event mChatEvent OnCloseContactDialog;
		public event mChatEvent OnContactChangeStatus;
		public event mChatEvent OnCreateContactDialog;
		public event mChatEvent OnIncomingMessage;
		public event mChatEvent OnNetworkError;
		public event mChatEvent OnOutgoingMessage;
		public event mChatEvent OnProtocolNotify;
		public event mChatEvent OnReceiveMessage;
		public event mChatEvent OnReloadConfig;

		public void onAddContact(object eventdata) { this.PostMessage(eventdata, this.OnAddContact); }
		public void onAfterCreateContactDialog(object eventdata) { this.PostMessage(eventdata, this.OnAfterCreateContactDialog); }
		public void onAfterInitPlugins (object eventdata) { this.PostMessage(eventdata, this.OnAfterInitPlugins); }
		public void onCloseContactDialog (object eventdata) { this.PostMessage(eventdata, this.OnCloseContactDialog); }
		public void onContactChangeStatus (object eventdata) { this.PostMessage(eventdata, this.OnContactChangeStatus); }
		public void onCreateContactDialog (object eventdata) { this.PostMessage(eventdata, this.OnCreateContactDialog); }
		/// <summary>
		/// Incoming data must be an mChatMessage. Messages with empty text raise nothing at all.
		/// </summary>
		public void onIncomingMessage (object eventdata)
		{
			mChatMessage mn = (mChatMessage)eventdata;
			if (mn.msgtext!=string.Empty)
			{
				PostMessage(eventdata,this.OnIncomingMessage);
				// Messages with ShowStatus false are also reported as received, after all incoming
				// handlers have run.
				if (mn.ShowStatus==false)
				{
					onReceiveMessage(mn);
				}
			}
		}
		public void onNetworkError (object eventdata) { this.PostMessage(eventdata, this.OnNetworkError); }
		public void onOutgoingMessage (object eventdata) { this.PostMessage(eventdata, this.OnOutgoingMessage); }
		public void onProtocolNotify (object eventdata) { this.PostMessage(eventdata, this.OnProtocolNotify); }
		public void onReceiveMessage (object eventdata) {this.PostMessage(eventdata, this.OnReceiveMessage); }
		public void onReloadConfig (object eventdata) {this.PostMessage(eventdata, this.OnReloadConfig); }
		
		private void PostMessage(object eventdata, mChatEvent target)
		{
			if (target!=null)
			{
				// Each handler is invoked on its own, so an exception in one is logged through
				// ALog and the rest still run. With no subscribers nothing happens.
				Delegate[] delegates = target.GetInvocationList();
				mChatEvent te;
				foreach(Delegate d in delegates)
				{
					te = (mChatEvent)d;
					try	{
						te(eventdata);
					} catch(Exception e) {
						ConfigParser.Instance.ALog(e.Message);
					}
				}
			}
		}
	}
}
