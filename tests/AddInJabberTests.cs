/*
 * Drives the add-in through Host instances against a prosody server that ProsodyFixture starts
 * once for the test class, after it has registered u1, u2 and u3, each with the password user +
 * "pw" and a vCard. Each test sends add-in commands with Do and waits for the ExternalEvent and
 * AddError lines they print. Jabber connects a user and returns only after the Login event, so its
 * callers start from a logged-in session.
 */
using System;
using System.IO;
using System.Threading;
using agsXMPP;
using Xunit;

namespace ZenlaVo.Tests
{
	// Debian's prosody with stubs/prosody's configuration and a new data folder, and three accounts
	public class ProsodyFixture : IDisposable
	{
		public readonly Server Prosody;

		public ProsodyFixture()
		{
			string root = AppDomain.CurrentDomain.BaseDirectory;
			while (!File.Exists(Path.Combine(root, "ZenlaVo.sln"))) root = Path.GetDirectoryName(root.TrimEnd('/'));
			// A new folder for each fixture, so the server starts with no accounts left from an
			// earlier run.
			string data = Path.Combine(Path.GetTempPath(), "zenlavo-prosody-" + Guid.NewGuid().ToString("N"));
			Prosody = new Server("sh", port => Path.Combine(root, "stubs/prosody/start.sh") + " " + data, 5222);
			try
			{
				Register("u1", "<FN>First User</FN>");
				Register("u2", "<FN>Второй Пользователь</FN><NICKNAME>two</NICKNAME><EMAIL><INTERNET/><USERID>u2@example.com</USERID></EMAIL>");
				Register("u3", "");
			}
			catch (Exception)
			{
				// A constructor that throws leaves xUnit with no fixture to dispose, so the server
				// already started is stopped here before the exception goes on.
				Prosody.Dispose();
				throw;
			}
		}

		// creates the account and its vCard through the agsXMPP stand-in
		static void Register(string user, string vcard)
		{
			XmppClientConnection c = new XmppClientConnection { Server = "localhost", ConnectServer = "127.0.0.1", Username = user, Password = user + "pw", Resource = "setup", RegisterAccount = true, UseStartTLS = true };
			ManualResetEvent done = new ManualResetEvent(false);
			string reply = null;
			c.OnLogin += delegate { c.Send("<iq type='set' id='v1'><vCard xmlns='vcard-temp'>" + vcard + "</vCard></iq>"); };
			c.OnIq += delegate(object s, System.Xml.XmlElement iq) { reply = iq.OuterXml; done.Set(); };
			c.OnError += delegate(object s, Exception e) { reply = e.ToString(); done.Set(); };
			c.Open();
			Assert.True(done.WaitOne(20000));
			c.Close();
			Assert.Contains("result", reply);
		}

		public void Dispose() { Prosody.Dispose(); }
	}

	// The Jabber methods of the add-in, against prosody
	public class AddInJabberTests : IClassFixture<ProsodyFixture>
	{
		/// <summary>
		/// Host prints each event as ExternalEvent, source and message separated by tabs, so this
		/// prefix plus the message name and data matches a whole event line.
		/// </summary>
		const string E = "ExternalEvent\tDrarolorJabber\t";

		static Host Jabber(string user, int port = 5222, bool ssl = false, string server = "127.0.0.1")
		{
			Host h = new Host();
			// Arguments: jid, password, priority (3 in the first test shows up as
			// <priority>3</priority>), port, direct TLS, registration (true there gives the
			// Registered event) and the host to connect to.
			h.Do("JConnect(\"" + user + "@localhost\", \"" + user + "pw\", 1, " + port + ", " + (ssl ? "true" : "false") + ", false, \"" + server + "\")");
			h.Wait(E + "Сервер\tLogin;" + user + "@localhost/Jabber1C");
			return h;
		}

		[Fact]
		public void ConnectRegisterTlsDebugAndWrongPassword()
		{
			using (Host h = new Host())
			{
				h.Do("JDebug = true");
				h.Do("JConnect(\"new@localhost\", \"newpw\", 3, 5222, false, true, \"\")");
				// With an empty host argument the connection goes to the domain, localhost:5222.
				h.Wait(E + "Сокет\tConnecting to localhost:5222");
				// The starttls stanza shows that TLS is negotiated on the plain port when the TLS
				// argument is false.
				h.Wait(E + "Дебаг\t<starttls");
				h.Wait(E + "Сокет\tTLS");
				h.Wait(E + "Сервер\tRegistered;new@localhost");
				h.Wait(E + "Сервер\tLogin;new@localhost/Jabber1C");
				h.Wait(E + "Дебаг\t<presence><status>Online</status><priority>3</priority>");
				h.Do("жОтсоединиться()");
				h.Wait(E + "Сервер\tClose;");
				h.Do("JDebug = false");
				// Port 5223 with TLS true uses direct TLS, and the account registered above now
				// logs in without registration.
				h.Do("JConnect(\"new@localhost\", \"newpw\", 1, 5223, true, false, \"127.0.0.1\")");
				h.Wait(E + "Сервер\tLogin;new@localhost/Jabber1C");
				h.Do("JDisconnect()");
				h.Wait(E + "Сервер\tClose;");
				h.Do("JConnect(\"new@localhost\", \"wrong\", 1, 5222, false, false, \"127.0.0.1\")");
				h.Wait(E + "Сервер\tError;Authentication failed: not-authorized");
				h.Wait(E + "Сервер\tClose;");
			}
		}

		[Fact]
		public void RosterSubscriptionsStatusMessagesVCardAndFiles()
		{
			using (Host a = Jabber("u1"))
			using (Host b = Jabber("u2"))
			{
				// subscription asked and approved both ways, so that each sees the other's presence
				a.Do("JAddUser(\"u2@localhost\", \"Second\")");
				a.Wait(E + "Контактлист\tu2@localhost;Second;none");
				b.Wait(E + "Авторизация\tu1@localhost");
				b.Do("жПодтвердитьАвторизацию(\"u1@localhost\")");
				a.Wait(E + "Контактлист\tu2@localhost;Second;to");
				a.Wait(E + "Статус\tu2@localhost;online;Online");

				b.Do("JStatus(\"DND\")");
				a.Wait(E + "Статус\tu2@localhost;dnd;DND");
				b.Do("JSendMessage(\"u1@localhost\", \"Привет & <до свидания>\")");
				// The ampersand and angle brackets arrive unchanged, so escaping on send and
				// parsing on receipt cancel out.
				a.Wait(E + "Сообщение\tu2@localhost;Привет & <до свидания>");

				a.Do("JGetVCard(\"u2@localhost\")");
				a.Wait(E + "ДанныеПользователя\tu2@localhost;Второй Пользователь;two;u2@example.com");
				a.Do("JGetVCard(\"u3@localhost\")");
				// u3 was registered with an empty vCard, so all three fields are empty.
				a.Wait(E + "ДанныеПользователя\tu3@localhost;;;");

				string dir = Server.Here("jfiles");
				Directory.CreateDirectory(dir + "/in");
				byte[] data = new byte[10000];
				// A fixed seed gives the same 10000 bytes in each run, and the byte-for-byte
				// comparison below checks the received copy.
				new Random(1).NextBytes(data);
				File.WriteAllBytes(dir + "/report.bin", data);
				File.WriteAllText(dir + "/other.txt", "x");
				a.Do("JSendFile(\"u2@localhost\", \"" + dir + "/report.bin\", \"Отчёт\")");
				b.Wait(E + "ПриемФайла\tu1@localhost;report.bin;10000;Отчёт");
				b.Do("JAcceptFile(\"u1@localhost\", \"" + dir + "/in/report.bin\")");
				a.Wait(E + "ОтправкаФайла\tu2@localhost;report.bin;accepted");
				a.Wait(E + "ОтправкаФайла\tu2@localhost;report.bin;done");
				b.Wait(E + "ПриемФайла\tu1@localhost;report.bin;done");
				Assert.Equal(data, File.ReadAllBytes(dir + "/in/report.bin"));
				a.Do("JSendFile(\"u2@localhost\", \"" + dir + "/other.txt\", \"\")");
				// The size field is 1 because other.txt holds the single character x.
				b.Wait(E + "ПриемФайла\tu1@localhost;other.txt;1;");
				b.Do("JRefuseFile(\"u1@localhost\", \"other.txt\")");
				a.Wait(E + "ОтправкаФайла\tu2@localhost;other.txt;refused");
				b.Do("JAcceptFile(\"u1@localhost\", \"" + dir + "/in/other.txt\")");
				// Once the offer is refused it is gone, so accepting it afterwards gives AddError
				// with code 1004 instead of a transfer.
				b.Wait("AddError\tZenlaVo\t1004\tNo file other.txt offered by u1@localhost");

				b.Do("JStatus(\"Offline\")");
				// Going Offline ends b's connection: a sees u2 become unavailable and b receives
				// Close.
				a.Wait(E + "Статус\tu2@localhost;unavailable;");
				b.Wait(E + "Сервер\tClose;");
			}
		}

		[Fact]
		public void ApproveRefuseAndDelete()
		{
			using (Host a = Jabber("u1"))
			using (Host c = Jabber("u3", 5223, true))
			{
				c.Do("JAddUser(\"u1@localhost\", \"First\")");
				a.Wait(E + "Авторизация\tu3@localhost");
				a.Do("JApproveUser(\"u3@localhost\")");
				c.Wait(E + "Контактлист\tu1@localhost;First;to");

				a.Do("JAddUser(\"u3@localhost\", \"Third\")");
				c.Wait(E + "Авторизация\tu1@localhost");
				c.Do("жОтказатьВАвторизации(\"u1@localhost\")");
				a.WaitCount(E + "Контактлист\tu3@localhost;Third;from", 3);

				a.Do("жУдалитьПользователя(\"u3@localhost\")");
				a.Wait(E + "Контактлист\tu3@localhost;;remove");
			}
		}

		[Fact]
		public void JabberThroughHttpProxy()
		{
			string conf = Server.Here("tinyproxy-jabber.conf");
			// The port line is appended by the lambda once Server has chosen a port, and the proxy
			// command below gives the same user and password as BasicAuth.
			File.WriteAllText(conf, "Listen 127.0.0.1\nTimeout 60\nAllow 127.0.0.1\nBasicAuth puser ppass\n");
			using (Server http = new Server("tinyproxy", port => { File.AppendAllText(conf, "Port " + port + "\n"); return "-d -c " + conf; }))
			using (Host h = new Host())
			{
				h.Do("ИспользоватьProxy(2, \"127.0.0.1\", " + http.Port + ", \"puser\", \"ppass\")");
				h.Do("JConnect(\"u3@localhost\", \"u3pw\", 1, 5222, false, false, \"127.0.0.1\")");
				h.Wait(E + "Сервер\tLogin;u3@localhost/Jabber1C");
			}
		}
	}
}
