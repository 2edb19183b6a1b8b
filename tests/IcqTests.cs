/*
 * Runs icqClient against a local ICQ server program, directly and through SOCKS5 and HTTP proxies.
 * Server starts an external program on a free loopback port and waits until it accepts
 * connections; IcqServerFixture keeps one such server for all tests of a class. Events subscribes
 * to Global.NotifyQueue and stores every report. It lets a test block until a report of a given
 * type matches, consuming that report. All clients share the process-wide contact list in
 * ConfigParser.Instance, so each client sees contacts that the others add or remove.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Drarolor.JabberICQ;
using Xunit;
using ZenlaVo.Core;

namespace ZenlaVo.Tests
{
	// Starts a program on 127.0.0.1 for the tests and stops it when they end
	public sealed class Server : IDisposable
	{
		public readonly int Port;
		readonly Process p;

		public Server(string file, Func<int, string> args, int port = 0)
		{
			// Port 0 lets the system pick a free port; the listener is then stopped so the program
			// can bind that port.
			TcpListener l = new TcpListener(IPAddress.Loopback, port);
			l.Start();
			Port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			// args receives the chosen port and builds the command line from it.
			p = Process.Start(new ProcessStartInfo(file, args(Port)) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
			// Tries up to 100 times, 100 ms apart (about ten seconds), until a connection is
			// accepted.
			for (int i = 0; i < 100; i++)
			{
				try { new TcpClient("127.0.0.1", Port).Close(); return; }
				catch (SocketException) { Thread.Sleep(100); }
			}
			throw new Exception(file + " did not start");
		}

		public static string Here(string name)
		{
			// Resolves a file name beside the test assembly.
			return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name);
		}

		public void Dispose()
		{
			// Kill throws if the process has already exited, and that exception is ignored.
			try { p.Kill(); } catch (Exception) { }
		}
	}

	// Collects what the client reports through Global.NotifyQueue
	public sealed class Events : IDisposable
	{
		/// <summary>
		/// Reports in arrival order; the list is also the monitor that Add pulses.
		/// </summary>
		readonly List<object> list = new List<object>();

		public Events()
		{
			Global.NotifyQueue.OnProtocolNotify += Add;
			Global.NotifyQueue.OnContactChangeStatus += Add;
			Global.NotifyQueue.OnIncomingMessage += Add;
			Global.NotifyQueue.OnNetworkError += Add;
		}

		void Add(object o)
		{
			// a contact is kept as it was when reported, since the client changes it later
			ContactItem c = o as ContactItem;
			if (c != null) o = new ContactItem { uin = c.uin, nickname = c.nickname, status = c.status };
			lock (list) { list.Add(o); Monitor.PulseAll(list); }
		}

		// drops the match and the earlier events of its kind; events of other kinds stay for later waits
		public T Wait<T>(Func<T, bool> match)
		{
			DateTime end = DateTime.Now.AddSeconds(15);
			lock (list)
			{
				// i is kept across waits, so each wake-up examines only the new entries.
				for (int i = 0; ; i++)
				{
					while (i >= list.Count)
						if (!Monitor.Wait(list, end - DateTime.Now > TimeSpan.Zero ? end - DateTime.Now : TimeSpan.Zero))
							throw new TimeoutException("no " + typeof(T).Name + " in: " + string.Join(" | ", list.ConvertAll(o => o is ContactItem ? o.ToString() : o is mChatProtocolStatusMessage ? ((mChatProtocolStatusMessage)o).status + " " + ((mChatProtocolStatusMessage)o).data : o.GetType().Name)));
					// Example: with [status A, contact C, status B], a wait for status B removes A
					// and B and leaves C.
					if (list[i] is T && match((T)list[i])) { T r = (T)list[i]; for (int j = i; j >= 0; j--) if (list[j] is T) list.RemoveAt(j); return r; }
				}
			}
		}

		public void Connected(mChatProtocolStatus status)
		{
			// Waits for the client's own state change to the given status.
			Wait<mChatProtocolStatusMessage>(m => m.status == mChatProtocolState.ChangeProtocolState && m.data == status);
		}

		public void Dispose()
		{
			Global.NotifyQueue.OnProtocolNotify -= Add;
			Global.NotifyQueue.OnContactChangeStatus -= Add;
			Global.NotifyQueue.OnIncomingMessage -= Add;
			Global.NotifyQueue.OnNetworkError -= Add;
		}
	}

	public class IcqServerFixture : IDisposable
	{
		/// <summary>
		/// Starts IcqServer.exe under Mono once per test class, listening on the chosen port.
		/// </summary>
		public readonly Server Icq = new Server("mono", port => "\"" + Server.Here("IcqServer.exe") + "\" " + port);
		public string Addr { get { return "127.0.0.1:" + Icq.Port; } }
		public void Dispose() { Icq.Dispose(); }
	}

	// icqClient against the stand-in ICQ server, and ProxyConnection
	public class IcqTests : IClassFixture<IcqServerFixture>
	{
		readonly IcqServerFixture f;
		public IcqTests(IcqServerFixture f)
		{
			this.f = f;
			// each test starts with no saved contact list
			foreach (string cdb in Directory.GetFiles(Server.Here(""), "1000*.cdb")) File.Delete(cdb);
		}

		icqClient Login(Events ev, string uin, string pass)
		{
			icqClient c = new icqClient();
			c.Connect(f.Addr, uin, pass);
			// Login returns only after the client is online and has reported its contact list.
			ev.Connected(mChatProtocolStatus.Online);
			ev.Wait<mChatProtocolStatusMessage>(m => m.status == mChatProtocolState.ContactsChanged);
			return c;
		}

		[Fact]
		public void WrongPasswordGivesErrorThenOffline()
		{
			using (Events ev = new Events())
			{
				new icqClient().Connect(f.Addr, "100001", "wrong");
				ev.Wait<mChatProtocolStatusMessage>(m => m.status == mChatProtocolState.ConnectingState);
				mChatNetworkErrorMessage e = ev.Wait<mChatNetworkErrorMessage>(m => true);
				// A wrong password gives protocol error 5 and then Offline.
				Assert.Equal(5, e.ErrorCode);
				Assert.Equal(mChatNetworkStatus.ProtocolError, e.status);
				ev.Connected(mChatProtocolStatus.Offline);

				// Nothing is expected to accept connections on port 1, so the connect fails as a
				// network error.
				new icqClient().Connect("127.0.0.1:1", "100001", "alicepw");
				Assert.Equal(mChatNetworkStatus.NetworkError, ev.Wait<mChatNetworkErrorMessage>(m => true).status);
			}
		}

		[Fact]
		public void RosterAndBuddyStatus()
		{
			using (Events ev = new Events())
			{
				icqClient alice = Login(ev, "100001", "alicepw");
				ContactItem bob = (ContactItem)ConfigParser.Instance.cList["100002"];
				Assert.Equal("Bobby", bob.nickname);
				Assert.Equal("Friends", bob.group);
				Assert.False(bob.AutoAdded);

				icqClient b = new icqClient();
				// A status set before Connect is the one other users see at login.
				b.ChangeStatus(mChatProtocolStatus.DND);
				b.Connect(f.Addr, "100002", "bobpw");
				ev.Wait<ContactItem>(c => c.uin == "100002" && c.status == mChatProtocolStatus.DND);
				b.ChangeStatus(mChatProtocolStatus.Eating);
				ev.Connected(mChatProtocolStatus.Eating);
				Assert.Equal(mChatProtocolStatus.Eating, ev.Wait<ContactItem>(c => c.uin == "100002").status);
				b.ChangeStatus(mChatProtocolStatus.Invisible);
				// Invisible shows as Offline to other users.
				Assert.Equal(mChatProtocolStatus.Offline, ev.Wait<ContactItem>(c => c.uin == "100002").status);
				b.ChangeStatus(mChatProtocolStatus.Away);
				Assert.Equal(mChatProtocolStatus.Away, ev.Wait<ContactItem>(c => c.uin == "100002").status);
				// A new collector holds only reports made after it was created, so the wait below
				// matches the new Offline state and not an earlier one.
				using (Events own = new Events())
				{
					b.ChangeStatus(mChatProtocolStatus.Offline);
					own.Connected(mChatProtocolStatus.Offline);
				}
				// ev still holds the contact report for 100002 going offline.
				Assert.Equal(mChatProtocolStatus.Offline, ev.Wait<ContactItem>(c => c.uin == "100002").status);
				alice.SrvDisconnect(true);
			}
		}

		[Fact]
		public void MessagesAndStrangers()
		{
			using (Events ev = new Events())
			{
				icqClient alice = Login(ev, "100001", "alicepw");
				icqClient carol = Login(ev, "100003", "carolpw");
				// Removing the sender from the shared list makes it a stranger to the receiver.
				ConfigParser.Instance.cList.Remove("100003");
				carol.SendMessage("100001", "Привет, Алиса");
				mChatMessage m = ev.Wait<mChatMessage>(x => x.tomsg.uin == "100001");
				Assert.Equal("Привет, Алиса", m.msgtext);
				Assert.Equal("100003", m.frommsg.uin);
				Assert.True(m.frommsg.AutoAdded);
				// The stranger is added to the shared list as AutoAdded, and the message refers to
				// that same object.
				Assert.Same(m.frommsg, ConfigParser.Instance.cList["100003"]);
				Assert.Equal(mChatMessageType.None, m.type);

				alice.RequestUserInfo("100001");
				m = ev.Wait<mChatMessage>(x => x.type == mChatMessageType.InfoReply);
				Assert.Equal("100001", m.frommsg.uin);
				mChatContactInfo i = m.info;
				Assert.Equal(new[] { "Alice", "Алиса", "Иванова", "alice@example.com", "Москва", "MSK", "+74950000001", "", "Тверская 1", "+79000000001", "125009" },
					new[] { i.nickname, i.first, i.last, i.email, i.city, i.state, i.phone, i.fax, i.street, i.cellular, i.zip });
				// An unknown UIN still gets an InfoReply, with no nickname.
				alice.RequestUserInfo("999");
				Assert.Null(ev.Wait<mChatMessage>(x => x.type == mChatMessageType.InfoReply).info.nickname);
				alice.SrvDisconnect(false);
				carol.SrvDisconnect(false);
			}
		}

		[Fact]
		public void ThroughProxies()
		{
			using (Server socks = new Server("microsocks", port => "-i 127.0.0.1 -p " + port + " -u puser -P ppass"))
			using (Events ev = new Events())
			{
				string conf = Server.Here("tinyproxy.conf");
				// The config is written before the proxy starts; the port line is appended inside
				// args, the only place where the chosen port is known.
				File.WriteAllText(conf, "Listen 127.0.0.1\nTimeout 60\nAllow 127.0.0.1\nBasicAuth puser ppass\n");
				using (Server http = new Server("tinyproxy", port => { File.AppendAllText(conf, "Port " + port + "\n"); return "-d -c " + conf; }))
				{
					// Type 1 is paired with the SOCKS5 server and type 2 with the HTTP proxy.
					foreach (ProxyConnection p in new[] { new ProxyConnection(1, "127.0.0.1", socks.Port), new ProxyConnection(2, "127.0.0.1", http.Port) })
					{
						icqClient c = new icqClient();
						c.proxy = p;
						p.SetAuth("puser", "wrong");
						c.Connect(f.Addr, "100002", "bobpw");
						// A wrong proxy password fails as a network error; the same client then
						// connects with the right password.
						Assert.Equal(mChatNetworkStatus.NetworkError, ev.Wait<mChatNetworkErrorMessage>(m => true).status);
						p.SetAuth("puser", "ppass");
						c.Connect(f.Addr, "100002", "bobpw");
						ev.Connected(mChatProtocolStatus.Online);
						c.SrvDisconnect(false);
					}
				}
			}
		}
	}
}
