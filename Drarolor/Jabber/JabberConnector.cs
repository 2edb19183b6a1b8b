/*
 * Drives an XMPP session through agsXMPP's XmppClientConnection. Outgoing stanzas are built as raw
 * XML strings, and incoming message, presence and iq elements go to handlers that report to the
 * host as semicolon-separated text through ZenlaVo.SendTo1CFromJabber. Requests that expect an
 * answer are stored in hashtables keyed by an iq id from NextId, so the later result or error can
 * be matched: vcards for vCard lookups, outgoing for file sends, and offers plus incoming for file
 * receives. A file send is a chain of steps: the SI offer, an IBB open, one data iq per 4096-byte
 * block, then close. Each step is triggered by the peer's result for the previous id. The
 * resources table, filled from presence, supplies the full JID a transfer needs.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;
using agsXMPP;
using Drarolor.JabberICQ;

namespace Drarolor.Jabber
{
    // Jabber-клиент компоненты: контакт-лист, присутствие, подписка, сообщения, vCard,
    // передача файлов (XEP-0096, данные через XEP-0047); события уходят в 1С
    public class JabberConnector
    {
        public XmppClientConnection XmppCon;
        /// <summary>
        /// When true, every raw stanza read or written, and every socket trace, is relayed to the
        /// host as a debug message.
        /// </summary>
        public bool isDebug = false;

        const string NsSi = "http://jabber.org/protocol/si";
        const string NsFile = "http://jabber.org/protocol/si/profile/file-transfer";
        const string NsIbb = "http://jabber.org/protocol/ibb";

        // полные jid по простым (из присутствия)
        private Hashtable resources = new Hashtable();
        // предложенные нам файлы: jid/имя -> [от кого, id запроса, sid]
        private Hashtable offers = new Hashtable();
        // принимаемые файлы: sid -> [jid, путь, поток]
        private Hashtable incoming = new Hashtable();
        // отправляемые файлы: id запроса или sid -> [jid, путь, кому, sid]
        private Hashtable outgoing = new Hashtable();
        // запросы vCard: id запроса -> jid
        private Hashtable vcards = new Hashtable();
        /// <summary>
        /// Counter behind NextId; ids run j1, j2, and so on and are shared by every kind of
        /// request, so one id never stands for two pending requests.
        /// </summary>
        private int id = 0;

        public JabberConnector()
        {
            XmppCon = new XmppClientConnection();
            // After login the roster is requested and initial presence is sent through
            // StatusChanged("Online"); "Online" matches no show case, so that presence has no show
            // element and counts as plain available.
            XmppCon.OnLogin += delegate { Server("Login;" + XmppCon.MyJID); Send("<iq type='get' id='" + NextId() + "'><query xmlns='jabber:iq:roster'/></iq>"); StatusChanged("Online"); };
            XmppCon.OnRegistered += delegate { Server("Registered;" + XmppCon.Username + "@" + XmppCon.Server); };
            // Full JIDs learned from presence are cleared when the stream closes, so SendFile
            // cannot resolve a bare JID until new presence arrives.
            XmppCon.OnClose += delegate { resources.Clear(); Server("Close;"); };
            XmppCon.OnError += delegate(object s, Exception e) { Server("Error;" + e.Message); };
            XmppCon.OnReadXml += delegate(object s, string xml) { if (isDebug) To1C(ZenlaVo.JTypeMessage.Debug, xml); };
            XmppCon.OnWriteXml += delegate(object s, string xml) { if (isDebug) To1C(ZenlaVo.JTypeMessage.Debug, xml); };
            XmppCon.OnSocket += delegate(object s, string text) { if (isDebug) To1C(ZenlaVo.JTypeMessage.SocketDebug, text); };
            XmppCon.OnMessage += new ElementHandler(OnMessage);
            XmppCon.OnPresence += new ElementHandler(OnPresence);
            XmppCon.OnIq += new ElementHandler(OnIq);
        }

        public void SetProxy(ProxyConnection proxy)
        {
            // The connection's sockets are then obtained from proxy.Connect rather than opened
            // directly.
            XmppCon.SocketFactory = proxy.Connect;
        }

        // Статус: имена mChatProtocolStatus; Offline - отключение
        public void StatusChanged(string status)
        {
            // Offline sends no presence; it closes the stream outright.
            if (status == "Offline")
            {
                XmppCon.Close();
                return;
            }
            // Status names map to XMPP show values: Away to away, NA to xa, DND and Occupied to
            // dnd, FreeForChat to chat. Any other name, such as Online or Invisible, leaves show
            // empty and the element is omitted.
            string show = "";
            switch (status)
            {
                case "Away": show = "away"; break;
                case "NA": show = "xa"; break;
                case "DND":
                case "Occupied": show = "dnd"; break;
                case "FreeForChat": show = "chat"; break;
            }
            // Invisible goes out as unavailable presence, while the status name is still sent as
            // status text; for example "NA" yields a presence with show xa, status NA and the
            // connection's priority.
            string type = status == "Invisible" ? " type='unavailable'" : "";
            Send("<presence" + type + ">" + (show == "" ? "" : "<show>" + show + "</show>") + "<status>" + Esc(status) + "</status><priority>" + XmppCon.Priority + "</priority></presence>");
        }

        public void SendMessage(string jid, string text)
        {
            Send("<message to='" + Esc(jid) + "' type='chat'><body>" + Esc(text) + "</body></message>");
        }

        public void GetUserInfo(string jid)
        {
            // The iq id is stored with the requested JID so that OnIq can label the reply with it.
            string iqid = NextId();
            vcards[iqid] = jid;
            Send("<iq type='get' to='" + Esc(jid) + "' id='" + iqid + "'><vCard xmlns='vcard-temp'/></iq>");
        }

        public void AddUser(string jid, string nick)
        {
            // Adds or renames the roster item, then asks the contact for a presence subscription;
            // the resulting roster push returns through OnIq as a ContactList message.
            Send("<iq type='set' id='" + NextId() + "'><query xmlns='jabber:iq:roster'><item jid='" + Esc(jid) + "' name='" + Esc(nick) + "'/></query></iq>");
            Send("<presence to='" + Esc(jid) + "' type='subscribe'/>");
        }

        public void DeleteUser(string jid)
        {
            // subscription='remove' deletes the item from the server-side roster.
            Send("<iq type='set' id='" + NextId() + "'><query xmlns='jabber:iq:roster'><item jid='" + Esc(jid) + "' subscription='remove'/></query></iq>");
        }

        public void ApproveUser(string jid)
        {
            Send("<presence to='" + Esc(jid) + "' type='subscribed'/>");
        }

        public void RefuseUser(string jid)
        {
            Send("<presence to='" + Esc(jid) + "' type='unsubscribed'/>");
        }

        // Принять файл: path - куда сохранить файл с предложенным именем
        public void AcceptFile(string jid, string path)
        {
            // Offers are keyed by bare JID plus file name, so only the name part of path is used
            // for the lookup; for example AcceptFile("a@x", @"C:\in\doc.txt") looks up
            // "a@x/doc.txt", and TakeOffer throws if no such offer is pending.
            string[] offer = TakeOffer(jid, Path.GetFileName(path));
            // The stream id is registered before answering, because the peer's IBB open may follow
            // our result at once; the stream slot stays null until that open arrives.
            incoming[offer[2]] = new object[] { jid, path, null };
            // Answers the original SI request, choosing in-band bytestreams, the only stream
            // method this class handles.
            Send("<iq type='result' to='" + Esc(offer[0]) + "' id='" + Esc(offer[1]) + "'><si xmlns='" + NsSi + "'><feature xmlns='http://jabber.org/protocol/feature-neg'><x xmlns='jabber:x:data' type='submit'><field var='stream-method'><value>" + NsIbb + "</value></field></x></feature></si></iq>");
        }

        public void RefuseFile(string jid, string file)
        {
            string[] offer = TakeOffer(jid, Path.GetFileName(file));
            // Consumes the offer and answers the original SI iq with a forbidden error.
            SendError(offer[0], offer[1], "forbidden");
        }

        public void SendFile(string jid, string file, string description)
        {
            // A JID that contains a slash is used as is; a bare JID resolves to the last full JID
            // seen in available presence, because a transfer must target a resource.
            string to = jid.IndexOf('/') >= 0 ? jid : (string)resources[jid];
            if (to == null) throw new Exception(jid + " is not online");
            // The stream id is the letter s plus its own counter value, for example "sj7", so it
            // never equals an iq id.
            string sid = "s" + NextId(), iqid = NextId();
            // A four-element entry marks an offer that is still waiting for an answer;
            // OnFileAnswer tells it apart from five-element data-phase entries by length.
            outgoing[iqid] = new string[] { jid, file, to, sid };
            // FileInfo.Length throws if the file does not exist, so nothing is sent for a missing
            // file.
            Send("<iq type='set' to='" + Esc(to) + "' id='" + iqid + "'><si xmlns='" + NsSi + "' id='" + sid + "' profile='" + NsFile + "'><file xmlns='" + NsFile + "' name='" + Esc(Path.GetFileName(file)) + "' size='" + new FileInfo(file).Length + "'><desc>" + Esc(description) + "</desc></file><feature xmlns='http://jabber.org/protocol/feature-neg'><x xmlns='jabber:x:data' type='form'><field var='stream-method' type='list-single'><option><value>" + NsIbb + "</value></option></field></x></feature></si></iq>");
        }

        private void OnMessage(object sender, XmlElement msg)
        {
            XmlElement body = msg["body"];
            // Messages of type error, and messages without a body, are not reported.
            if (body != null && msg.GetAttribute("type") != "error")
                To1C(ZenlaVo.JTypeMessage.User, Bare(msg.GetAttribute("from")) + ";" + body.InnerText);
        }

        private void OnPresence(object sender, XmlElement p)
        {
            string from = p.GetAttribute("from"), jid = Bare(from), type = p.GetAttribute("type");
            if (type == "subscribe")
            {
                To1C(ZenlaVo.JTypeMessage.Subscribe, jid);
                return;
            }
            // Only available presence (no type) and unavailable presence go further; subscribed,
            // unsubscribe, probe, error and other types are dropped.
            if (type != "" && type != "unavailable") return;
            // Keeps the most recent available resource per bare JID; an unavailable presence
            // removes it only when it comes from that same resource, so another resource going
            // offline does not erase it.
            if (type == "") resources[jid] = from;
            else if ((string)resources[jid] == from) resources.Remove(jid);
            // The reported show is unavailable, the show element's text, or online when available
            // presence has no show; for example "a@x;away;At lunch".
            string show = type == "unavailable" ? "unavailable" : p["show"] == null ? "online" : p["show"].InnerText;
            To1C(ZenlaVo.JTypeMessage.Status, jid + ";" + show + ";" + (p["status"] == null ? "" : p["status"].InnerText));
        }

        private void OnIq(object sender, XmlElement iq)
        {
            string type = iq.GetAttribute("type"), from = iq.GetAttribute("from"), iqid = iq.GetAttribute("id");
            // The first child element decides what kind of iq this is; an iq with no child element
            // gets an empty namespace.
            XmlElement q = iq.FirstChild as XmlElement;
            string ns = q == null ? "" : q.NamespaceURI;
            // Branch order matters: roster first, then pending vCard ids, SI offers, IBB packets
            // and answers to our own file iqs. Any other get or set receives an error so the
            // sender is not left waiting, while unmatched results and errors are ignored.
            if (ns == "jabber:iq:roster" && (type == "result" || type == "set"))
            {
                foreach (XmlElement item in q.GetElementsByTagName("item"))
                    To1C(ZenlaVo.JTypeMessage.ContactList, item.GetAttribute("jid") + ";" + item.GetAttribute("name") + ";" + item.GetAttribute("subscription"));
                // Roster pushes from the server arrive as set and must be acknowledged with a
                // result.
                if (type == "set") Result(iq);
            }
            else if (vcards[iqid] != null && type != "get" && type != "set")
            {
                // vCard нет или ошибка - пустые поля
                if (ns != "vcard-temp") q = iq.OwnerDocument.CreateElement("vCard");
                // The ns test also covers a reply with no child element, because q is null there
                // and ns is empty.
                XmlElement email = q["EMAIL"];
                // EMAIL may hold the address in a USERID child or as its own text, and either is
                // used; the line reads jid;full name;nickname;email.
                To1C(ZenlaVo.JTypeMessage.VCard, vcards[iqid] + ";" + Text(q["FN"]) + ";" + Text(q["NICKNAME"]) + ";" + (email == null ? "" : Text(email["USERID"] ?? email)));
                vcards.Remove(iqid);
            }
            else if (ns == NsSi && type == "set")
            {
                XmlElement file = q["file", NsFile];
                // A second offer of the same file name from the same contact replaces the first.
                // The stored full JID, iq id and stream id are exactly what AcceptFile and
                // RefuseFile need to reply.
                offers[Bare(from) + "/" + file.GetAttribute("name")] = new string[] { from, iqid, q.GetAttribute("id") };
                To1C(ZenlaVo.JTypeMessage.FileTransferIn, Bare(from) + ";" + file.GetAttribute("name") + ";" + file.GetAttribute("size") + ";" + Text(file["desc"]));
            }
            else if (ns == NsIbb && type == "set") OnIbb(iq, q);
            else if (outgoing[iqid] != null && type != "get" && type != "set") OnFileAnswer(iqid, type);
            else if (type == "get" || type == "set")
                SendError(from, iqid, "service-unavailable");
        }

        // приём данных файла
        private void OnIbb(XmlElement iq, XmlElement q)
        {
            // Data for a stream id that was never accepted is rejected with item-not-found.
            object[] f = (object[])incoming[q.GetAttribute("sid")];
            if (f == null)
            {
                SendError(iq.GetAttribute("from"), iq.GetAttribute("id"), "item-not-found");
                return;
            }
            // Open creates the target file, or truncates it if it already exists.
            if (q.LocalName == "open") f[2] = new FileStream((string)f[1], FileMode.Create);
            FileStream fs = (FileStream)f[2];
            if (q.LocalName == "data")
            {
                // Each data element carries one base64 block, written in arrival order; its seq
                // attribute is not checked.
                byte[] b = Convert.FromBase64String(q.InnerText);
                fs.Write(b, 0, b.Length);
            }
            if (q.LocalName == "close")
            {
                fs.Close();
                incoming.Remove(q.GetAttribute("sid"));
                // Reports jid;name;done.
                To1C(ZenlaVo.JTypeMessage.FileTransferIn, f[0] + ";" + Path.GetFileName((string)f[1]) + ";done");
            }
            // Every open, data and close iq is acknowledged, and that result is what lets the
            // sender send its next block.
            Result(iq);
        }

        // ответы на предложение файла и на пакеты данных: отправка следующего блока
        private void OnFileAnswer(string iqid, string type)
        {
            // The entry is removed for every answer; Next stores the same array again under a
            // fresh id for the following step.
            string[] f = (string[])outgoing[iqid];
            outgoing.Remove(iqid);
            string name = Path.GetFileName(f[1]);
            // Any error answer, whether to the offer or to a block, ends the transfer as refused.
            if (type != "result")
            {
                To1C(ZenlaVo.JTypeMessage.FileTransferOut, f[0] + ";" + name + ";refused");
                return;
            }
            // Length 4 means this answers the SI offer. A fifth element is added to hold the last
            // block index sent, starting at -1 so that the first data block after open is 0.
            if (f.Length == 4)
            {
                To1C(ZenlaVo.JTypeMessage.FileTransferOut, f[0] + ";" + name + ";accepted");
                f = new string[] { f[0], f[1], f[2], f[3], "-1" };
                Next(f, "<open xmlns='" + NsIbb + "' sid='" + f[3] + "' block-size='4096' stanza='iq'/>");
                return;
            }
            // seq is the next block index. After close is sent, f[4] is -2, so the close's result
            // gives seq -1 and the transfer is reported done.
            int seq = Convert.ToInt32(f[4]) + 1;
            if (seq < 0)
            {
                To1C(ZenlaVo.JTypeMessage.FileTransferOut, f[0] + ";" + name + ";done");
                return;
            }
            // The block size matches the 4096 announced in the open element.
            byte[] block = new byte[4096];
            int n;
            using (FileStream fs = new FileStream(f[1], FileMode.Open, FileAccess.Read))
            {
                // The file is reopened for each block and positioned at seq times 4096, for
                // example offset 12288 for seq 3; the long cast keeps the product from overflowing
                // int for large files.
                fs.Seek((long)seq * block.Length, SeekOrigin.Begin);
                n = fs.Read(block, 0, block.Length);
            }
            // A read of zero bytes means end of file: close is sent, and f[4] becomes -2.
            f[4] = n > 0 ? seq.ToString() : "-2";
            // The seq attribute wraps at 65536 while f[4] keeps the full index used for the file
            // offset; for example block 65537 goes out as seq 1.
            Next(f, n > 0 ? "<data xmlns='" + NsIbb + "' seq='" + (seq % 65536) + "' sid='" + f[3] + "'>" + Convert.ToBase64String(block, 0, n) + "</data>" : "<close xmlns='" + NsIbb + "' sid='" + f[3] + "'/>");
        }

        private void Next(string[] f, string payload)
        {
            string iqid = NextId();
            outgoing[iqid] = f;
            Send("<iq type='set' to='" + Esc(f[2]) + "' id='" + iqid + "'>" + payload + "</iq>");
        }

        private string[] TakeOffer(string jid, string name)
        {
            // The key is built the same way as in OnIq, bare JID plus slash plus file name.
            string[] offer = (string[])offers[jid + "/" + name];
            if (offer == null) throw new Exception("No file " + name + " offered by " + jid);
            offers.Remove(jid + "/" + name);
            return offer;
        }

        private void Result(XmlElement iq)
        {
            string from = iq.GetAttribute("from");
            // Replies to the sender, and omits the to attribute when the iq carried no from.
            Send("<iq type='result'" + (from == "" ? "" : " to='" + Esc(from) + "'") + " id='" + Esc(iq.GetAttribute("id")) + "'/>");
        }

        // отказ на запрос: condition - условие ошибки XMPP
        private void SendError(string to, string iqid, string condition)
        {
            // condition is inserted unescaped as an element name, so callers pass a stanza error
            // name such as forbidden.
            Send("<iq type='error' to='" + Esc(to) + "' id='" + Esc(iqid) + "'><error type='cancel'><" + condition + " xmlns='urn:ietf:params:xml:ns:xmpp-stanzas'/></error></iq>");
        }

        private void Send(string xml)
        {
            XmppCon.Send(xml);
        }

        private string NextId()
        {
            // Interlocked keeps ids distinct even if callbacks and host calls increment the
            // counter concurrently.
            return "j" + System.Threading.Interlocked.Increment(ref id);
        }

        private static void Server(string s)
        {
            To1C(ZenlaVo.JTypeMessage.Server, s);
        }

        private static void To1C(ZenlaVo.JTypeMessage t, string s)
        {
            ZenlaVo.SendTo1CFromJabber(t, s);
        }

        private static string Bare(string jid)
        {
            // Strips the resource part; for example "a@x/home" gives "a@x".
            return new Jid(jid).Bare;
        }

        private static string Text(XmlElement e)
        {
            return e == null ? "" : e.InnerText;
        }

        private static string Esc(string s)
        {
            // Caller-supplied strings pass through this before they are spliced into the
            // hand-built stanza XML.
            return XmppClientConnection.Esc(s);
        }
    }
}
