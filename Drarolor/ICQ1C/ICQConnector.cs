/*
 * Bridges an icqClient to the host add-in. Public methods forward commands to the client, and four
 * handlers subscribed on the shared Global.NotifyQueue turn protocol notifications into typed text
 * messages sent through ZenlaVo.SendTo1C. The constructor both creates the client and subscribes,
 * so each ICQConnector instance adds its own handlers to the global queue; a notification is
 * relayed once per constructed instance. Loading and saving the contact list go through the
 * ConfigParser singleton rather than the client.
 */
using System;
using ZenlaVo;
using ZenlaVo.Core;
using Drarolor.JabberICQ;

namespace Drarolor.ICQ1C
{
    // Связь ICQ-клиента с 1С: команды компоненты и события очереди уведомлений
    public class ICQConnector
    {
        public icqClient ic;

        public ICQConnector()
        {
            ic = new icqClient();
            Global.NotifyQueue.OnProtocolNotify += new mChatEvent(onProtocolNotify);
            Global.NotifyQueue.OnContactChangeStatus += new mChatEvent(onContactChangeStatus);
            Global.NotifyQueue.OnIncomingMessage += new mChatEvent(onIncomingMessage);
            Global.NotifyQueue.OnNetworkError += new mChatEvent(onNetworkError);
        }

        public void ConnectICQ(string server, string uin, string password)
        {
            ic.Connect(server, uin, password);
        }

        public void DisconnectICQ()
        {
            ic.SrvDisconnect(true);
        }

        public void SendMessage(string message, string uin)
        {
            ic.SendMessage(uin, message);
        }

        public void SetProxy(ProxyConnection proxy)
        {
            ic.proxy = proxy;
        }

        public void ChangeClientStatus(string status)
        {
            // status must name an mChatProtocolStatus member and is matched case-insensitively, so
            // "offline" gives mChatProtocolStatus.Offline; an unknown name makes Enum.Parse throw
            // ArgumentException.
            ic.ChangeStatus((mChatProtocolStatus)Enum.Parse(typeof(mChatProtocolStatus), status, true));
        }

        public void GetUserInfo(string uin)
        {
            ic.RequestUserInfo(uin);
        }

        // Контакты в 1С; добавленные клиентом для незнакомых (спам) - только при spam = "1"
        public void LoadContactList(string spam)
        {
            // Iterates a snapshot copy of the dictionary values, so the loop is unaffected if
            // cList changes while messages are being sent.
            foreach (ContactItem ci in new System.Collections.ArrayList(ConfigParser.Instance.cList.Values))
            {
                // Contacts flagged AutoAdded are skipped unless spam is exactly "1"; any other
                // string, null included, leaves them out.
                if (!ci.AutoAdded || spam == "1")
                    Drarolor.ZenlaVo.SendTo1C(Drarolor.ZenlaVo.TypeMessage.Contact, ci.ToString());
            }
        }

        public void SaveContactList()
        {
            new ContactList().SaveContactsToFile(ConfigParser.Instance.settings_contactsdb);
        }

        private void onProtocolNotify(object eventdata)
        {
            // Assumes every OnProtocolNotify payload is an mChatProtocolStatusMessage; the three
            // checks below are independent, so one notification can produce up to three messages.
            mChatProtocolStatusMessage msg = (mChatProtocolStatusMessage)eventdata;
            if (msg.status == mChatProtocolState.ConnectingState)
                Drarolor.ZenlaVo.SendTo1C(Drarolor.ZenlaVo.TypeMessage.ConnectStatus, "Connecting");
            if (msg.status == mChatProtocolState.ChangeProtocolState)
            {
                // Any status other than Offline is reported as Connected, and the exact status
                // name follows in a separate ClientStatus message.
                Drarolor.ZenlaVo.SendTo1C(Drarolor.ZenlaVo.TypeMessage.ConnectStatus, msg.data == mChatProtocolStatus.Offline ? "Disconnected" : "Connected");
                Drarolor.ZenlaVo.SendTo1C(Drarolor.ZenlaVo.TypeMessage.ClientStatus, msg.data.ToString());
            }
            if (msg.message != null)
                Drarolor.ZenlaVo.SendTo1C(Drarolor.ZenlaVo.TypeMessage.Status, msg.message);
        }

        private void onContactChangeStatus(object eventdata)
        {
            Drarolor.ZenlaVo.SendTo1C(Drarolor.ZenlaVo.TypeMessage.ContactStatus, eventdata.ToString());
        }

        private void onIncomingMessage(object eventdata)
        {
            mChatMessage msg = (mChatMessage)eventdata;
            // Only InfoReply messages carry contact details; every other type is forwarded whole
            // through its ToString.
            if (msg.type != mChatMessageType.InfoReply)
            {
                Drarolor.ZenlaVo.SendTo1C(Drarolor.ZenlaVo.TypeMessage.User, msg.ToString());
                return;
            }
            mChatContactInfo i = msg.info;
            // Fields are joined with semicolons in a fixed order, beginning with the sender's uin;
            // string.Join writes a null field as an empty string.
            Drarolor.ZenlaVo.SendTo1C(Drarolor.ZenlaVo.TypeMessage.UserInfo, string.Join(";", new string[] {
                msg.frommsg.uin, i.nickname, i.first, i.last, i.email, i.city, i.state, i.phone, i.fax, i.street, i.cellular, i.zip }));
        }

        private void onNetworkError(object eventdata)
        {
            mChatNetworkErrorMessage e = (mChatNetworkErrorMessage)eventdata;
            // Sent as code;text.
            Drarolor.ZenlaVo.SendTo1C(Drarolor.ZenlaVo.TypeMessage.Error, e.ErrorCode + ";" + e.ErrorString);
        }
    }
}
