/*
 * Клиент протокола ICQ (OSCAR): вход через сервер авторизации, переход на BOS-сервер по cookie,
 * контакт-лист с сервера, свой статус, статусы контактов, сообщения и информация о пользователе.
 * Обо всём сообщает через Global.NotifyQueue; контакты хранит в ConfigParser.Instance.cList.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Collections;
using ZenlaVo.Core;
using ZenlaVo.common;
using Drarolor.JabberICQ;

namespace ZenlaVo
{
	/// <summary>
	/// Клиент ICQ
	/// </summary>
	public class icqClient
	{
		// UIN, под которым выполнен вход
		public string loginUIN;

		// профайлы
		public EngineICQ.ProfileICQ profile;

		// прокси для соединения, null - напрямую
		public ProxyConnection proxy;

		// собственный статус
		public mChatProtocolStatus status;

		// коды статусов ICQ в порядке mChatProtocolStatus
		private static readonly ushort[] StatusCodes = { 0xFFFF, 0x0000, 0x0001, 0x0013, 0x0005, 0x0011, 0x0020, 0x0100, 0x2001, 0x3000, 0x4000, 0x5000, 0x6000 };

		// таблица шифрования пароля
		private static readonly byte[] Roast = { 0xF3, 0x26, 0x81, 0xC4, 0x39, 0x86, 0xDB, 0x92, 0x71, 0xA3, 0xB9, 0xE6, 0x53, 0x7A, 0x95, 0x7C };

		/// <summary>
		/// The current session. Connect replaces it, and SrvDisconnect and Error set it to null, so
		/// Open and Error compare it by reference to tell whether a thread's session is still the
		/// live one.
		/// </summary>
		private StateObject state;
		/// <summary>
		/// Becomes true only after the family 1 subtype 3 SNAC has been answered, and Disconnected
		/// sets it back to false. ChangeStatus sends nothing while it is false.
		/// </summary>
		private bool online;
		/// <summary>
		/// FLAP sequence number, advanced under lock in SendFlap; as a ushort it wraps from 65535
		/// to 0.
		/// </summary>
		private ushort seq;
		/// <summary>
		/// Request id written into each SNAC header. It is pre-incremented, so the first SNAC
		/// carries 1.
		/// </summary>
		private uint reqid;
		private ushort metaseq;
		/// <summary>
		/// Maps a metaseq value to the UIN it asked about; after metaseq wraps, a reused value
		/// overwrites the older entry.
		/// </summary>
		private Hashtable infoRequests = new Hashtable();

		/// <summary>
		/// Status starts as Online, so the first login announces Online unless ChangeStatus was
		/// called beforehand.
		/// </summary>
		public icqClient()
		{
			this.loginUIN = "";
			this.status = mChatProtocolStatus.Online;
			this.profile = new EngineICQ.ProfileICQ(this, new ContactList());
		}

		/// <summary>
		/// Соединение: server - "host" или "host:port" сервера авторизации
		/// </summary>
		public void Connect(string server, string uin, string password)
		{
			// Drops any earlier session without notifying, so that session's thread finds state
			// changed and its Error call stays silent.
			SrvDisconnect(false);
			this.loginUIN = uin;
			this.profile.Start();
			StateObject st = new StateObject();
			SetAddr(st, server);
			this.state = st;
			// The reader thread gets the session and the password directly; the password is kept
			// in no field. It is a background thread, so it does not keep the process alive.
			Thread t = new Thread(delegate() { Run(st, password); });
			t.IsBackground = true;
			t.Start();
		}

		/// <summary>
		/// Разрыв соединения
		/// </summary>
		public void SrvDisconnect(bool notify)
		{
			// Clearing state first makes a running Run thread's Error return early. This method
			// then reports the disconnect only when notify is set and a session existed.
			StateObject st = this.state;
			this.state = null;
			if (st != null && st.s != null)
			{
				// Shutdown can throw SocketException on a socket that is not connected; the socket
				// is closed either way.
				try { st.s.Shutdown(SocketShutdown.Both); }
				catch (SocketException) { }
				st.s.Close();
			}
			if (st != null && notify) Disconnected();
		}

		/// <summary>
		/// Смена собственного статуса; Offline разрывает соединение
		/// </summary>
		public void ChangeStatus(mChatProtocolStatus newstatus)
		{
			// Offline is handled as a disconnect. Other statuses are stored first, so a later
			// login sends them from OnSnac.
			if (newstatus == mChatProtocolStatus.Offline)
			{
				SrvDisconnect(true);
				return;
			}
			this.status = newstatus;
			if (!this.online) return;
			SendSnac(1, 0x1E, StatusTlv());
			NotifyState(newstatus, null);
		}

		/// <summary>
		/// Отправка сообщения
		/// </summary>
		public void SendMessage(string uin, string text)
		{
			// Builds a channel 1 message: an 8-byte random cookie, channel word 1, the target UIN,
			// then TLV 2 holding the message blocks, and an empty TLV 6.
			MemoryStream d = new MemoryStream();
			byte[] cookie = new byte[8];
			new Random().NextBytes(cookie);
			d.Write(cookie, 0, 8);
			bindata.WriteWord(d, 1);
			bindata.WriteString(d, uin);
			MemoryStream m = new MemoryStream();
			WriteTlv(m, 0x0501, new byte[] { 1 });
			MemoryStream t = new MemoryStream();
			// The text block is a charset word 2 and a zero word followed by UTF-16 big-endian
			// text, which is the layout OnMessage decodes. For "Hi" the block is 4 + 4 = 8 bytes.
			bindata.WriteWord(t, 2);
			bindata.WriteWord(t, 0);
			byte[] b = Encoding.BigEndianUnicode.GetBytes(text);
			t.Write(b, 0, b.Length);
			WriteTlv(m, 0x0101, t.ToArray());
			WriteTlv(d, 2, m.ToArray());
			WriteTlv(d, 6, new byte[0]);
			// SendSnac throws InvalidOperationException when no second-server session is up, and
			// the exception reaches the caller.
			SendSnac(4, 6, d.ToArray());
		}

		/// <summary>
		/// Запрос информации о пользователе; ответ приходит сообщением типа InfoReply
		/// </summary>
		public void RequestUserInfo(string uin)
		{
			ushort q = ++this.metaseq;
			this.infoRequests[q] = uin;
			MemoryStream m = new MemoryStream();
			// Length of what follows: 4 (own UIN) + 2 + 2 (sequence) + 2 + 4 (target UIN) = 14
			// bytes. Both UINs pass through Convert.ToUInt32, which throws FormatException on
			// non-numeric text.
			bindata.WriteRWord(m, 14);
			bindata.WriteRDWord(m, Convert.ToUInt32(this.loginUIN));
			bindata.WriteRWord(m, 0x07D0);
			bindata.WriteRWord(m, q);
			bindata.WriteRWord(m, 0x04B2);
			bindata.WriteRDWord(m, Convert.ToUInt32(uin));
			MemoryStream d = new MemoryStream();
			WriteTlv(d, 1, m.ToArray());
			SendSnac(0x15, 2, d.ToArray());
		}

		#region Соединение

		/// <summary>
		/// Runs on the reader thread over two connections. The authorization server answers the
		/// login with TLVs; the server named in its TLV 5 then gets the cookie from TLV 6 and
		/// streams SNACs until it closes.
		/// </summary>
		private void Run(StateObject st, string password)
		{
			try
			{
				NotifyState(mChatProtocolStatus.Offline, "Connecting to " + st.ConnectAddr + ":" + st.ConnectPort);
				Open(st);
				// The server's first FLAP is read and ignored before the login is sent.
				ReadFlap(st);
				MemoryStream d = new MemoryStream();
				bindata.WriteDWord(d, 1u);
				WriteTlv(d, 1, Encoding.ASCII.GetBytes(this.loginUIN));
				byte[] pass = Encoding.ASCII.GetBytes(password);
				// Each password byte is XORed with the Roast byte at its index modulo 16, so a
				// 20-byte password reuses the table from byte 16 on.
				for (int i = 0; i < pass.Length; i++) pass[i] ^= Roast[i % Roast.Length];
				WriteTlv(d, 2, pass);
				SendFlap(st, 1, d.ToArray());
				while (ReadFlap(st) != 4) ;
				Hashtable tlv = ReadTlvs(st.pck, -1);
				st.s.Close();
				// TLV 8 carries an error code, and a missing cookie in TLV 6 also counts as a
				// failed login. The code is read big-endian from the first two bytes, so 0x00 0x05
				// gives 5.
				if (tlv[8] != null || tlv[6] == null)
				{
					byte[] err = (byte[])tlv[8];
					Error(st, err == null ? 0 : err[0] * 0x100 + err[1], "Incorrect UIN or password", mChatNetworkStatus.ProtocolError);
					return;
				}
				SetAddr(st, Encoding.ASCII.GetString((byte[])tlv[5]));
				NotifyState(mChatProtocolStatus.Offline, "Connecting to " + st.ConnectAddr + ":" + st.ConnectPort);
				Open(st);
				// SendSnac requires AuthServ, so it accepts sends only from here on.
				st.AuthServ = true;
				ReadFlap(st);
				d = new MemoryStream();
				bindata.WriteDWord(d, 1u);
				WriteTlv(d, 6, (byte[])tlv[6]);
				SendFlap(st, 1, d.ToArray());
				int ch;
				// Channel 2 FLAPs are SNACs. Other channels are skipped until channel 4 ends the
				// session.
				while ((ch = ReadFlap(st)) != 4)
				{
					if (ch == 2) OnSnac(st);
				}
				Error(st, 0, "Connection closed by server", mChatNetworkStatus.ClientServerError);
			}
			catch (Exception e)
			{
				// Any exception ends up here, including a closed connection from Fill or a socket
				// closed for a newer session. Error ignores it when the session is no longer
				// current.
				Error(st, 0, e.Message, mChatNetworkStatus.NetworkError);
			}
		}

		private void Open(StateObject st)
		{
			if (this.proxy != null)
				st.s = this.proxy.Connect(st.ConnectAddr, st.ConnectPort);
			else
			{
				st.s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
				st.s.Connect(st.ConnectAddr, st.ConnectPort);
			}
			// If the session was replaced or cleared during the connect, the new socket is closed
			// at once. The next read then throws, and the old thread ends quietly.
			if (this.state != st) st.s.Close();
		}

		private static void SetAddr(StateObject st, string server)
		{
			// After trimming, "host" gives port 5190 and "host:443" gives port 443.
			string[] a = server.Trim().Split(':');
			st.ConnectAddr = a[0];
			st.ConnectPort = a.Length > 1 ? Convert.ToInt32(a[1]) : 5190;
		}

		private void Error(StateObject st, int code, string text, mChatNetworkStatus nstatus)
		{
			// Only the current session reports errors. A superseded or disconnected one returns
			// here without notifying.
			if (this.state != st) return;
			this.state = null;
			if (st.s != null) st.s.Close();
			mChatNetworkErrorMessage msg = new mChatNetworkErrorMessage();
			msg.ErrorCode = code;
			msg.ErrorString = text;
			msg.message = text;
			msg.protocol = "ICQ";
			msg.status = nstatus;
			// Every error reported here is marked fatal and is followed by the Offline state
			// change from Disconnected.
			msg.FatalError = true;
			Global.NotifyQueue.onNetworkError(msg);
			Disconnected();
		}

		private void Disconnected()
		{
			this.online = false;
			// Iterates a copy of the contact values, and sets only contacts whose pID is "ICQ" to
			// Offline.
			foreach (ContactItem ci in new ArrayList(ConfigParser.Instance.cList.Values))
				if (ci.pID == "ICQ") ci.status = mChatProtocolStatus.Offline;
			NotifyState(mChatProtocolStatus.Offline, null);
		}

		// data = Offline и текст - ход соединения, без текста - смена состояния
		private void NotifyState(mChatProtocolStatus data, string text)
		{
			mChatProtocolStatusMessage msg = new mChatProtocolStatusMessage();
			msg.protocol = "ICQ";
			// A null text means a state change; any text makes it a connecting progress message.
			msg.status = text == null ? mChatProtocolState.ChangeProtocolState : mChatProtocolState.ConnectingState;
			msg.data = data;
			msg.message = text;
			Global.NotifyQueue.onProtocolNotify(msg);
		}

		#endregion

		#region Пакеты

		// читает FLAP целиком в st.pck, возвращает канал
		private int ReadFlap(StateObject st)
		{
			// The 6-byte FLAP header is marker, channel, two sequence bytes and a big-endian
			// payload length; length bytes 0x01 0x0A give 266.
			st.isHeader = true;
			Fill(st, 6);
			int channel = st.buffer[1];
			int len = st.buffer[4] * 0x100 + st.buffer[5];
			st.isHeader = false;
			// The payload overwrites the header at the start of st.buffer, and st.pck wraps just
			// those len bytes.
			Fill(st, len);
			st.pck = new MemoryStream(st.buffer, 0, len);
			return channel;
		}

		private static void Fill(StateObject st, int len)
		{
			// Receive may return fewer bytes than asked, so it loops. A return of 0 means the peer
			// closed and becomes an IOException.
			int got = 0;
			while (got < len)
			{
				int n = st.s.Receive(st.buffer, got, len - got, SocketFlags.None);
				if (n <= 0) throw new IOException("Connection closed");
				got += n;
			}
		}

		private void SendFlap(StateObject st, byte channel, byte[] data)
		{
			MemoryStream m = new MemoryStream();
			m.WriteByte(0x2A);
			m.WriteByte(channel);
			// SendSnac runs both on the reader thread from OnSnac and on callers' threads from the
			// public methods. The sequence is therefore taken under lock, and the send locks the
			// session so whole packets don't interleave.
			lock (this) bindata.WriteWord(m, this.seq++);
			bindata.WriteWord(m, (ushort)data.Length);
			m.Write(data, 0, data.Length);
			lock (st) st.s.Send(m.ToArray());
		}

		private void SendSnac(ushort family, ushort subtype, byte[] data)
		{
			StateObject st = this.state;
			if (st == null || !st.AuthServ) throw new InvalidOperationException("Not connected");
			MemoryStream m = new MemoryStream();
			// The 10-byte SNAC header holds family, subtype, zero flags and a 32-bit request id.
			bindata.WriteWord(m, family);
			bindata.WriteWord(m, subtype);
			bindata.WriteWord(m, 0);
			bindata.WriteDWord(m, ++this.reqid);
			m.Write(data, 0, data.Length);
			SendFlap(st, 2, m.ToArray());
		}

		private static void WriteTlv(MemoryStream m, ushort type, byte[] value)
		{
			bindata.WriteWord(m, type);
			bindata.WriteWord(m, (ushort)value.Length);
			m.Write(value, 0, value.Length);
		}

		// читает count TLV (или до конца пакета при count = -1) в таблицу тип - значение
		private static Hashtable ReadTlvs(MemoryStream pck, int count)
		{
			Hashtable res = new Hashtable();
			// With count -1 it reads until fewer than 4 bytes remain; otherwise it reads exactly
			// count TLVs. Keys are boxed ints, so lookups must use int keys. A repeated type keeps
			// its last value.
			while ((count < 0 && pck.Position + 4 <= pck.Length) || count-- > 0)
			{
				int type = bindata.ReadWord(pck);
				byte[] v = new byte[bindata.ReadWord(pck)];
				pck.Read(v, 0, v.Length);
				res[type] = v;
			}
			return res;
		}

		private byte[] StatusTlv()
		{
			MemoryStream d = new MemoryStream();
			// TLV type 6, length 4: a zero word, then the StatusCodes entry at the index of the
			// status value; index 1 gives 0x0000.
			bindata.WriteWord(d, 6);
			bindata.WriteWord(d, 4);
			bindata.WriteWord(d, 0);
			bindata.WriteWord(d, StatusCodes[(int)this.status]);
			return d.ToArray();
		}

		#endregion

		#region Обработка SNAC

		private void OnSnac(StateObject st)
		{
			MemoryStream p = st.pck;
			ushort family = bindata.ReadWord(p);
			ushort subtype = bindata.ReadWord(p);
			// Skips the 2-byte flags and 4-byte request id of the SNAC header.
			p.Seek(6, SeekOrigin.Current);
			// Family 1 subtype 3 starts the session. It sends the status, two family 0x13 requests
			// and family 1 subtype 2, then marks the client online. SNACs that match no branch are
			// ignored.
			if (family == 1 && subtype == 3)
			{
				SendSnac(1, 0x1E, StatusTlv());
				SendSnac(0x13, 4, new byte[0]);
				SendSnac(0x13, 7, new byte[0]);
				SendSnac(1, 2, new byte[0]);
				this.online = true;
				NotifyState(this.status, null);
			}
			else if (family == 0x13 && subtype == 6) OnRoster(p);
			else if (family == 3 && (subtype == 0x0B || subtype == 0x0C)) OnBuddyStatus(p, subtype == 0x0B);
			else if (family == 4 && subtype == 7) OnMessage(p);
			else if (family == 0x15 && subtype == 3) OnMetaReply(p);
		}

		private void OnRoster(MemoryStream p)
		{
			// Skips one byte, then reads the item count. Each item is a length-prefixed UTF-8
			// name, group id, item id, type and a length-prefixed TLV block.
			p.ReadByte();
			int count = bindata.ReadWord(p);
			Hashtable groups = new Hashtable();
			ArrayList buddies = new ArrayList();
			for (int i = 0; i < count; i++)
			{
				string name = Encoding.UTF8.GetString(ReadBytes(p, bindata.ReadWord(p)));
				ushort gid = bindata.ReadWord(p);
				ushort iid = bindata.ReadWord(p);
				ushort type = bindata.ReadWord(p);
				Hashtable tlv = ReadTlvs(new MemoryStream(ReadBytes(p, bindata.ReadWord(p))), -1);
				if (type == 1) groups[gid] = name;
				if (type == 0) buddies.Add(new object[] { name, gid, iid, tlv[0x0131] });
			}
			// Buddies are applied after all items are read, so a group name resolves even when its
			// group item comes later. Contact adds unknown UINs, and AutoAdded is cleared because
			// the server lists them.
			foreach (object[] b in buddies)
			{
				ContactItem ci = Contact((string)b[0]);
				ci.AutoAdded = false;
				ci.grouptag = (ushort)b[1];
				ci.group = (string)groups[b[1]] ?? "";
				ci.ID = (ushort)b[2];
				// Without TLV 0x0131 the contact keeps its previous nickname, which for a new
				// contact is its UIN.
				if (b[3] != null) ci.nickname = Encoding.UTF8.GetString((byte[])b[3]);
			}
			mChatProtocolStatusMessage msg = new mChatProtocolStatusMessage();
			msg.protocol = "ICQ";
			msg.status = mChatProtocolState.ContactsChanged;
			Global.NotifyQueue.onProtocolNotify(msg);
		}

		private void OnBuddyStatus(MemoryStream p, bool isOnline)
		{
			string uin = bindata.ReadString(p);
			p.Seek(2, SeekOrigin.Current);
			// Reads as many TLVs as the next word says and takes TLV 6.
			byte[] st = (byte[])ReadTlvs(p, bindata.ReadWord(p))[6];
			ContactItem ci = (ContactItem)ConfigParser.Instance.cList[uin];
			// Status changes for UINs not in the contact list are dropped.
			if (ci == null) return;
			ci.status = mChatProtocolStatus.Offline;
			if (isOnline)
			{
				ci.status = mChatProtocolStatus.Online;
				// The code sits big-endian in bytes 2 and 3 of TLV 6; 0x0001 maps to index 2. A
				// code not in the table, or one matching index 0, leaves the contact Online.
				int code = st == null ? 0 : st[2] * 0x100 + st[3];
				int i = Array.IndexOf(StatusCodes, (ushort)code);
				if (i > 0) ci.status = (mChatProtocolStatus)i;
			}
			Global.NotifyQueue.onContactChangeStatus(ci);
		}

		private void OnMessage(MemoryStream p)
		{
			// Skips the 8-byte cookie, then reads channel and sender. It then skips 2 bytes and a
			// counted TLV block, and reads the remaining TLVs to find TLV 2.
			p.Seek(8, SeekOrigin.Current);
			ushort channel = bindata.ReadWord(p);
			string uin = bindata.ReadString(p);
			p.Seek(2, SeekOrigin.Current);
			ReadTlvs(p, bindata.ReadWord(p));
			byte[] data = (byte[])ReadTlvs(p, -1)[2];
			if (channel != 1 || data == null) return;
			byte[] text = (byte[])ReadTlvs(new MemoryStream(data), -1)[0x0101];
			if (text == null || text.Length < 4) return;
			// A charset word of 2 selects UTF-16 big-endian; anything else uses the configured
			// code page. The 4 header bytes are skipped, so 00 02 00 00 00 48 00 69 yields "Hi".
			Encoding enc = text[1] == 2 ? Encoding.BigEndianUnicode : Encoding.GetEncoding(ConfigParser.Instance.settings_codepage);
			mChatMessage msg = NewMessage(uin);
			msg.msgtext = enc.GetString(text, 4, text.Length - 4);
			Global.NotifyQueue.onIncomingMessage(msg);
		}

		private void OnMetaReply(MemoryStream p)
		{
			MemoryStream m = new MemoryStream((byte[])ReadTlvs(p, -1)[1]);
			// Skipping 8 bytes passes the length word, own UIN and reply type, and reaches the
			// sequence word written by RequestUserInfo.
			m.Seek(8, SeekOrigin.Begin);
			string uin = (string)this.infoRequests[bindata.ReadRWord(m)];
			ushort subtype = bindata.ReadRWord(m);
			int result = m.ReadByte();
			if (subtype != 0x00C8 || uin == null) return;
			mChatContactInfo info = new mChatContactInfo();
			// Result 0x0A fills the fields in this fixed order. Any other result still sends an
			// InfoReply, with info left as constructed.
			if (result == 0x0A)
			{
				info.nickname = bindata.ReadWNTS(m);
				info.first = bindata.ReadWNTS(m);
				info.last = bindata.ReadWNTS(m);
				info.email = bindata.ReadWNTS(m);
				info.city = bindata.ReadWNTS(m);
				info.state = bindata.ReadWNTS(m);
				info.phone = bindata.ReadWNTS(m);
				info.fax = bindata.ReadWNTS(m);
				info.street = bindata.ReadWNTS(m);
				info.cellular = bindata.ReadWNTS(m);
				info.zip = bindata.ReadWNTS(m);
			}
			mChatMessage msg = NewMessage(uin);
			info.ci = msg.frommsg;
			msg.type = mChatMessageType.InfoReply;
			msg.info = info;
			msg.msgtext = "Info";
			Global.NotifyQueue.onIncomingMessage(msg);
		}

		#endregion

		// контакт из списка; незнакомый добавляется с AutoAdded
		private ContactItem Contact(string uin)
		{
			// Locking SyncRoot makes lookup and insert one step for all code that locks the same
			// object.
			lock (ConfigParser.Instance.cList.SyncRoot)
			{
				ContactItem ci = (ContactItem)ConfigParser.Instance.cList[uin];
				if (ci == null)
				{
					ci = new ContactItem();
					ci.uin = uin;
					ci.nickname = uin;
					// New contacts take the UIN as nickname and are flagged AutoAdded; OnRoster
					// clears the flag for those the server lists.
					ci.AutoAdded = true;
					ConfigParser.Instance.cList[uin] = ci;
				}
				return ci;
			}
		}

		private mChatMessage NewMessage(string uin)
		{
			mChatMessage msg = new mChatMessage();
			msg.frommsg = Contact(uin);
			msg.tomsg = new ContactItem();
			msg.tomsg.uin = this.loginUIN;
			// Local time as day.month.year hours:minutes:seconds.
			msg.msgtime = DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss");
			msg.protocol = "ICQ";
			return msg;
		}

		private static byte[] ReadBytes(MemoryStream p, int len)
		{
			byte[] b = new byte[len];
			// Near the end of the stream Read returns fewer bytes, leaving the rest of the array
			// zero.
			p.Read(b, 0, len);
			return b;
		}
	}
}
