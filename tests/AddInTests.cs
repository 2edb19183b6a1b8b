/*
 * Runs the add-in host as a child process and checks how it behaves through the text lines it
 * prints. Host starts V8Host.exe under Mono and sends one command per line on standard input. A
 * reader thread stores every output line in a shared list, and the waiting methods scan that list
 * under its lock. Wait consumes lines in order, so a test must wait for lines in the order the
 * host prints them; Saw and WaitCount look at every line, consumed or not. The test class shares
 * one ICQ server fixture and clears saved contact lists before each test.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;

namespace ZenlaVo.Tests
{
	// The add-in as 1C loads it: a V8Host process, driven through its standard input
	public sealed class Host : IDisposable
	{
		readonly Process p;
		readonly StreamWriter input;
		/// <summary>
		/// Every output line so far. It is also the monitor that the reader thread pulses and that
		/// the waiting methods sleep on.
		/// </summary>
		readonly List<string> lines = new List<string>();
		/// <summary>
		/// Index of the first line that Wait has not yet consumed; only Wait moves it.
		/// </summary>
		int seen;

		public Host()
		{
			ProcessStartInfo si = new ProcessStartInfo("mono", "\"" + Server.Here("V8Host.exe") + "\"");
			si.UseShellExecute = false;
			si.RedirectStandardInput = si.RedirectStandardOutput = true;
			si.StandardOutputEncoding = Encoding.UTF8;
			si.EnvironmentVariables["MONO_IOMAP"] = "all";
			p = Process.Start(si);
			// UTF8Encoding(false) writes no byte order mark, so the first command is not prefixed
			// with one. AutoFlush sends each command to the host at once.
			input = new StreamWriter(p.StandardInput.BaseStream, new UTF8Encoding(false)) { AutoFlush = true };
			// Background thread, so it cannot keep the test process alive. It ends when the host
			// closes its output and ReadLine returns null.
			new Thread(() =>
			{
				string l;
				while ((l = p.StandardOutput.ReadLine()) != null)
					lock (lines) { lines.Add(l); Monitor.PulseAll(lines); }
			}) { IsBackground = true }.Start();
			// Blocks until the host reports that it has loaded, or throws TimeoutException after
			// 20 seconds.
			Wait("Loaded\tZenlaVo\t1000");
		}

		public void Do(string command)
		{
			input.WriteLine(command);
		}

		// the next line that starts with prefix (lines before it are passed over)
		public string Wait(string prefix)
		{
			DateTime end = DateTime.Now.AddSeconds(20);
			lock (lines)
			{
				while (true)
				{
					// Lines passed over are consumed as well: seen moves past them, so a later
					// Wait for one of those lines times out.
					for (; seen < lines.Count; seen++)
						if (lines[seen].StartsWith(prefix)) return lines[seen++];
					// The remaining time is clamped to zero because Monitor.Wait rejects a
					// negative timeout. A false result means no new line arrived before the
					// deadline.
					if (!Monitor.Wait(lines, end - DateTime.Now > TimeSpan.Zero ? end - DateTime.Now : TimeSpan.Zero))
						throw new TimeoutException("no line " + prefix + " in:\n" + string.Join("\n", lines));
				}
			}
		}

		// waits until count lines in all start with prefix
		public void WaitCount(string prefix, int count)
		{
			DateTime end = DateTime.Now.AddSeconds(20);
			lock (lines)
				while (lines.FindAll(l => l.StartsWith(prefix)).Count < count)
					if (!Monitor.Wait(lines, end - DateTime.Now > TimeSpan.Zero ? end - DateTime.Now : TimeSpan.Zero))
						throw new TimeoutException(count + " lines " + prefix);
		}

		public bool Saw(string prefix)
		{
			lock (lines) return lines.Exists(l => l.StartsWith(prefix));
		}

		public void Dispose()
		{
			// Closing standard input ends the command stream. An exception from an already broken
			// pipe is ignored, and the host gets ten seconds to exit before it is killed.
			try { input.Close(); } catch (Exception) { }
			if (!p.WaitForExit(10000)) p.Kill();
		}
	}

	// The add-in loaded and unloaded, its properties and ICQ methods, also through a proxy
	public class AddInIcqTests : IClassFixture<IcqServerFixture>
	{
		readonly IcqServerFixture f;
		public AddInIcqTests(IcqServerFixture f)
		{
			this.f = f;
			// each test starts with no saved contact list
			foreach (string cdb in Directory.GetFiles(Server.Here(""), "1000*.cdb")) File.Delete(cdb);
		}

		/// <summary>
		/// Prefix of an event line; fields are separated by tabs, and the event data follows this
		/// prefix.
		/// </summary>
		const string E = "ExternalEvent\tZenlaVo\t";

		Host Icq(string uin, string pass)
		{
			Host h = new Host();
			// Connect takes the server address, the UIN and the password as quoted string
			// arguments.
			h.Do("Connect(\"" + f.Addr + "\", \"" + uin + "\", \"" + pass + "\")");
			h.Wait(E + "СоединениеСтатус\tConnected");
			return h;
		}

		[Fact]
		public void LoadUnloadSavesContactListAndProfile()
		{
			using (Host h = Icq("100002", "bobpw"))
			{
				h.Wait(E + "КонтактСтатус\t100001;Alice;");
				h.Do("quit");
				// Waiting for Done ensures the host has finished unloading before the saved files
				// are read.
				h.Wait("Done");
			}
			Assert.Contains("Work;100001;Alice;", File.ReadAllText(Server.Here("100002.cdb")));
			// profiles.txt is read as UTF-16.
			Assert.Contains("100002", File.ReadAllText(Server.Here("profiles.txt"), Encoding.Unicode));
		}

		[Fact]
		public void PropertiesAndRaiseException()
		{
			using (Host h = new Host())
			{
				string[] names = { "Server", "Сервер", "UIN", "НомерICQ", "Password", "Пароль", "TargetUIN", "НомерICQАдресата", "Message", "Сообщение" };
				// Each pair of names refers to one property. The second name of a pair is set
				// last, so both names must read back its value; for example, UIN and НомерICQ both
				// return "v НомерICQ".
				foreach (string n in names) h.Do(n + " = \"v " + n + "\"");
				h.Do("JDebug = true");
				foreach (string n in names) h.Do(n);
				h.Do("жДебаг");
				h.Do("Unknown = 1");
				// Steps through the pairs, waiting in the order the reads were issued, because
				// Wait consumes lines.
				for (int i = 0; i < names.Length; i += 2)
				{
					h.Wait(names[i] + "\tv " + names[i + 1]);
					h.Wait(names[i + 1] + "\tv " + names[i + 1]);
				}
				h.Wait("жДебаг\tTrue");
				h.Wait("HostError\tNo property Unknown");
				// ВызватьИсключение reports the given text as AddError 1004, just as
				// RaiseException does below.
				h.Do("ВызватьИсключение(\"Ошибка 1С\")");
				h.Wait("AddError\tZenlaVo\t1004\tОшибка 1С");
			}
		}

		[Fact]
		public void ConnectDisconnectAndWrongPassword()
		{
			using (Host h = new Host())
			{
				h.Do("Connect(\"" + f.Addr + "\", \"100001\", \"bad\")");
				h.Wait(E + "СоединениеСтатус\tConnecting");
				h.Wait(E + "Статус\tConnecting to 127.0.0.1");
				h.Wait(E + "Ошибка\t5;");
				h.Wait(E + "СоединениеСтатус\tDisconnected");
				// After a failed login, the same host can connect again.
				h.Do("Connect(\"" + f.Addr + "\", \"100001\", \"alicepw\")");
				h.Wait(E + "СоединениеСтатус\tConnected");
				h.Wait(E + "КлиентСтатус\tOnline");
				h.Do("Отсоединиться()");
				h.Wait(E + "СоединениеСтатус\tDisconnected");
				h.Wait(E + "КлиентСтатус\tOffline");
			}
		}

		[Fact]
		public void MessagesStatusInfoAndSpamContacts()
		{
			using (Host a = Icq("100001", "alicepw"))
			using (Host b = Icq("100002", "bobpw"))
			{
				a.Wait(E + "КонтактСтатус\t100002;Bobby;Online;");
				b.Do("SendMessage(\"Привет; Алиса\", \"100001\")");
				// The message text keeps its semicolon, and the sender UIN and then the receiver
				// UIN follow it.
				Assert.EndsWith(";Привет; Алиса;100002;100001;None;ICQ", a.Wait(E + "Сообщение\t"));

				b.Do("ИзменитьСтатус(\"Away\")");
				b.Wait(E + "КлиентСтатус\tAway");
				a.Wait(E + "КонтактСтатус\t100002;Bobby;Away;");
				b.Do("ChangeStatus(\"NoSuchStatus\")");
				// An unknown status name is reported as an error instead of changing the status.
				b.Wait("AddError\tZenlaVo\t1004\t");

				a.Do("GetUserInfo(\"100002\")");
				a.Wait(E + "ИнформацияОПользователе\t100002;Bob;Bob;Smith;bob@example.com;London;;+442000000002;;Baker St 221b;;NW1");

				using (Host c = Icq("100003", "carolpw"))
				{
					c.Do("SendMessage(\"spam\", \"100001\")");
					a.Wait(E + "Сообщение\t");
				}
				a.Do("LoadContactList(\"0\")");
				// The error line serves as a marker. It is printed after the contact lines of
				// LoadContactList("0"), so once it is seen that listing is complete, and Saw can
				// check that the sender who is not in the list was left out.
				a.Do("RaiseException(\"end0\")");
				a.Wait(E + "Контакт\t100002;Bobby;Away;");
				a.Wait("AddError\tZenlaVo\t1004\tend0");
				Assert.False(a.Saw(E + "Контакт\t100003;"));
				a.Do("ЗагрузитьКонтактЛист(\"1\")");
				// With "1", the account that only sent a message is listed, with its UIN also used
				// as its name.
				a.Wait(E + "Контакт\t100003;100003;");
			}
		}

		[Fact]
		public void IcqThroughSocks5Proxy()
		{
			using (Server socks = new Server("microsocks", port => "-i 127.0.0.1 -p " + port + " -u puser -P ppass"))
			using (Host h = new Host())
			{
				// Proxy type 1 is given the SOCKS5 server's port, user and password, and the login
				// must go through it.
				h.Do("UseProxy(1, \"127.0.0.1\", " + socks.Port + ", \"puser\", \"ppass\")");
				h.Do("Connect(\"" + f.Addr + "\", \"100003\", \"carolpw\")");
				h.Wait(E + "СоединениеСтатус\tConnected");
			}
		}
	}
}
