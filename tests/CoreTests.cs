/*
 * Tests the core library through the shared objects it exposes. ConfigParser.Instance holds
 * settings, language strings, logging, the contact list and profiles; Global.Images holds the
 * status icons; Global.NotifyQueue carries events. The assembly-level attribute turns off parallel
 * test runs in this assembly, because these tests, like the other test classes, change the same
 * shared objects and the files in the application folder. Tests that switch the config file name
 * set it back to icq.config at the end. Smaller checks cover colour parsing, the binary stream
 * helpers, the icon strip, and the Win32 structures and constants.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Xunit;
using ZenlaVo.Core;
using ZenlaVo.Controls.fenlerenView;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZenlaVo.Tests
{
	// The core library through its public calls
	public class CoreTests
	{
		/// <summary>
		/// Builds a contact with only the fields these tests need.
		/// </summary>
		static ContactItem Contact(string uin, string nick, string group, ulong gtag, mChatProtocolStatus st)
		{
			ContactItem c = new ContactItem();
			c.uin = uin; c.nickname = nick; c.group = group; c.grouptag = gtag; c.status = st;
			return c;
		}

		[Fact]
		public void SettingsSaveAndLoadWithEncryptedPassword()
		{
			ConfigParser c = ConfigParser.Instance;
			// settings_apppath must be an existing folder given as a plain path, not a file: URI,
			// because file names are appended to it directly.
			Assert.True(Directory.Exists(c.settings_apppath), c.settings_apppath);
			Assert.False(c.settings_apppath.StartsWith("file:"));
			// Saves to a test file so the default configuration file is not overwritten.
			c.cfgName = "settings_test.config";
			c.settings_msgfontsize = 11;
			c["icq_password"] = "s3cret";
			c["icq_server"] = "a=b";
			c.Save();
			// The saved file is UTF-16 and must not hold the password in clear text.
			string text = File.ReadAllText(c.settings_apppath + "settings_test.config", System.Text.Encoding.Unicode);
			Assert.DoesNotContain("s3cret", text);

			ConfigParser d = new ConfigParser();
			d.cfgName = "settings_test.config";
			// With UseConfigFile off, Load keeps the default font size of 8; turning it on reads
			// the 11 saved above. UseConfigFile is then switched off again.
			d.UseConfigFile = false;
			d.Load();
			Assert.Equal(8, d.settings_msgfontsize);
			d.UseConfigFile = true;
			d.Load();
			d.UseConfigFile = false;
			Assert.Equal(11, d.settings_msgfontsize);
			Assert.Equal("s3cret", d["icq_password"]);
			// A value containing "=" reads back whole, and the password comes back decrypted.
			Assert.Equal("a=b", d["icq_server"]);
			Assert.Null(d["missing"]);
			Assert.Equal("dflt", d.ReadConfigValue("missing", "dflt"));
			// An empty value encrypts to an empty string, and DecryptFromConfig returns text that
			// is not Base64 unchanged.
			Assert.Equal("", d.EncryptForConfig(""));
			Assert.Equal("not base64", d.DecryptFromConfig("not base64"));
			// Restores the shared instance's file name for later tests.
			c.cfgName = "icq.config";
		}

		[Fact]
		public void LanguageFileAndLog()
		{
			ConfigParser c = ConfigParser.Instance;
			string lang = c.settings_apppath + "test.lang";
			// The file contains a blank line and a line without "=", and neither may break
			// loading.
			File.WriteAllText(lang, "hello=Привет\r\n\r\nbroken\r\n", System.Text.Encoding.Unicode);
			c.LoadLangDataFile(lang);
			Assert.Equal("Привет", c.GetLangValue("hello"));
			// An unknown key returns the key itself.
			Assert.Equal("unknown", c.GetLangValue("unknown"));
			c.ALog("log line");
			// ALog appends to ZenlaVo.txt, which is written in the configured code page.
			Assert.Contains("log line", File.ReadAllText(c.settings_apppath + "ZenlaVo.txt", System.Text.Encoding.GetEncoding(c.settings_codepage)));
			Assert.NotEqual(0, c.settings_GMTOffset + 100);
		}

		[Fact]
		public void ContactListFileRoundTrip()
		{
			ConfigParser c = ConfigParser.Instance;
			c.cList.Clear();
			// The semicolon in the nickname would clash with the file's field separator. After
			// loading, the nickname reads "Anna", so the semicolon is dropped on save or on load.
			ContactItem a = Contact("111", "Ann;a", "Friends", 5, mChatProtocolStatus.Online);
			a.ID = 77; a.invList = true; a.PhoneNumber = "+7";
			c.cList.Add(a.uin, a);
			ContactItem b = Contact("bob@jabber.org", "Bob", "Work", 6, mChatProtocolStatus.Online);
			b.pID = "JABBER";
			c.cList.Add(b.uin, b);
			string file = c.settings_apppath + "roundtrip.cdb";
			new ContactList().SaveContactsToFile(file);
			// A malformed line with a non-numeric field adds no contact, so the count stays at 2.
			File.AppendAllText(file, "\r\nbad;line;x;notanumber\r\n");
			File.WriteAllLines(c.settings_apppath + "gw.cdb", new string[] { "G;555@icq.gw;Gate;9" });

			new ContactList().LoadContactsFromFile(file);
			Assert.Equal(2, c.cList.Count);
			ContactItem a2 = (ContactItem)c.cList["111"];
			Assert.Equal("Anna", a2.nickname);
			Assert.Equal((ulong)77, a2.ID);
			Assert.True(a2.invList);
			Assert.Equal("+7", a2.PhoneNumber);
			// Saved contacts come back Offline, whatever their status was.
			Assert.Equal(mChatProtocolStatus.Offline, a2.status);
			Assert.Equal("JABBER", ((ContactItem)c.cList["bob@jabber.org"]).pID);
			// Loading raises settings_max_contact_id to at least the highest ID read, 77.
			Assert.True(c.settings_max_contact_id >= 77);

			// gw.cdb holds one line whose UIN ends in a host name. The loaded contact gets
			// protocol JABBER with ICQ icons, and FindContact matches on UIN and protocol
			// together.
			new ContactList().LoadContactsFromFile(c.settings_apppath + "gw.cdb");
			ContactItem g = (ContactItem)c.cList["555@icq.gw"];
			Assert.Equal("JABBER", g.pID);
			Assert.Equal("ICQ", g.icoPrefix);
			Assert.Same(g, c.FindContact("555@icq.gw", "JABBER"));
			Assert.Null(c.FindContact("555@icq.gw", "ICQ"));
		}

		[Fact]
		public void ContactTreeGroupsHideOfflineAndMove()
		{
			ConfigParser c = ConfigParser.Instance;
			c.cList.Clear();
			c.cList.Add("1", Contact("1", "Ann", "Friends", 5, mChatProtocolStatus.Online));
			c.cList.Add("2", Contact("2", "Bob", "Friends", 5, mChatProtocolStatus.Offline));
			c.cList.Add("3", Contact("3", "Cid", "Work", 6, mChatProtocolStatus.Away));
			ContactList cl = new ContactList();
			fenlerenViewTree tree = new fenlerenViewTree();
			// With true as the third argument, the offline contact keeps a node, but that node is
			// not visible.
			cl.LoadList(c.cList, tree, true);
			Assert.Equal(2, cl.glist.Count);
			// Two group nodes plus three contact nodes make 5. Contacts sit at level 1, and groups
			// are keyed by grouptag in glist.
			Assert.Equal(5, tree.Nodes.Count);
			ContactItem bob = (ContactItem)c.cList["2"];
			Assert.False(bob.iface.node.RVisible);
			Assert.True(((ContactItem)c.cList["1"]).iface.node.RVisible);
			Assert.Equal(1, bob.iface.node.Level);
			Assert.Equal("Friends", ((GroupNode)cl.glist[(ulong)5]).Text);

			ContactItem ann = (ContactItem)c.cList["1"];
			((GroupNode)cl.glist[(ulong)5]).tn.Collapsed = false;
			tree.SelectedNode = ann.iface.node;
			MenuItem parent = new MenuItem();
			// The menu gets one item per group.
			cl.CreateMoveToGroupMenu(parent);
			Assert.Equal(2, parent.MenuItems.Count);
			GSMenuItem toWork = null;
			foreach (GSMenuItem m in parent.MenuItems) if (m.Text == "Work") toWork = m;
			// Clicking an item moves the selected contact: its group name, its tag and its node's
			// parent all change to the target group.
			cl.MoveToGroupMenuClick(toWork, EventArgs.Empty);
			Assert.Equal("Work", ann.group);
			Assert.Equal((ulong)6, ann.grouptag);
			Assert.Same(((GroupNode)cl.glist[(ulong)6]).tn, ann.iface.node.parent);
		}

		[Fact]
		public void ProfileStartAndStop()
		{
			ConfigParser c = ConfigParser.Instance;
			icqClient client = new icqClient();
			client.loginUIN = "424242";
			c.cList.Clear();
			c.cList.Add("9", Contact("9", "Nine", "G", 1, mChatProtocolStatus.Online));
			new ContactList().SaveContactsToFile(c.settings_apppath + "424242.cdb");
			EngineICQ.ProfileICQ p = new EngineICQ.ProfileICQ(client, new ContactList());
			// Start uses the login UIN to switch to <uin>.config, record the UIN as
			// profiles_current, write that file and load <uin>.cdb into the shared list.
			p.Start();
			Assert.Equal("424242.config", c.cfgName);
			Assert.Equal("424242", c["profiles_current"]);
			Assert.True(File.Exists(c.settings_apppath + "424242.config"));
			Assert.True(c.cList.ContainsKey("9"));
			c.cList.Add("10", Contact("10", "Ten", "G", 1, mChatProtocolStatus.Online));
			// Stop saves the list as it is now, including the contact added after Start, and adds
			// the UIN to profiles.txt.
			p.Stop();
			Assert.Contains("424242", File.ReadAllText(c.settings_apppath + "profiles.txt", System.Text.Encoding.Unicode));
			Assert.Contains("Ten", File.ReadAllText(c.settings_apppath + "424242.cdb"));
			c.cfgName = "icq.config";
		}

		[Fact]
		public void EventQueueSkipsEmptyMessagesAndSurvivesThrowingHandler()
		{
			mChatNotifyQueue q = new mChatNotifyQueue();
			int incoming = 0, received = 0;
			// The first handler throws, so the test checks that the second one still runs.
			q.OnIncomingMessage += delegate (object o) { throw new InvalidOperationException("boom"); };
			q.OnIncomingMessage += delegate (object o) { incoming++; };
			q.OnReceiveMessage += delegate (object o) { received++; };
			mChatMessage m = new mChatMessage();
			m.msgtext = "";
			// A message with empty text reaches no handler.
			q.onIncomingMessage(m);
			Assert.Equal(0, incoming);
			m.msgtext = "hi";
			q.onIncomingMessage(m);
			Assert.Equal(1, incoming);
			Assert.Equal(1, received);
			m.ShowStatus = true;
			// With ShowStatus set, OnReceiveMessage is not raised again.
			q.onIncomingMessage(m);
			Assert.Equal(1, received);
			// Raising a network error with no handler attached must not throw.
			q.onNetworkError(new mChatNetworkErrorMessage());
		}

		[Fact]
		public void DialogRegistryFallsBackToDefault()
		{
			mChatRegisteredDialogCollection r = new mChatRegisteredDialogCollection();
			// With nothing registered, CreateDialog throws exactly Exception.
			Assert.Throws<Exception>(() => r.CreateDialog("x"));
			string made = null;
			r.Add("default", delegate { made = "default"; return null; });
			r.Add("chat", delegate { made = "old"; return null; });
			// Adding a name again replaces its factory, so the count is 2 and "chat" builds the
			// newest dialog.
			r.Add("chat", delegate { made = "chat"; return null; });
			Assert.Equal(2, r.Count);
			// An unregistered name falls back to the "default" factory.
			r.CreateDialog("unknown");
			Assert.Equal("default", made);
			r.CreateDialog("chat");
			Assert.Equal("chat", made);

			mChatDialogCollection dc = new mChatDialogCollection();
			ContactItem ci = Contact("5", "Five", "", 0, mChatProtocolStatus.Online);
			// A contact with no open dialog gives null.
			Assert.Null(dc[ci]);
		}

		[Fact]
		public void StatusImageIndexFallsBackToDefaultProtocol()
		{
			ImageStore s = Global.Images = new ImageStore();
			// Images are keyed as ST_<protocol>_<status>.
			int away = s.AddImage(new Bitmap(16, 16), "ST_ICQ_AWAY");
			int house = s.AddImage(new Bitmap(16, 16), "ST_ICQ_HOME");
			// JABBER has no away image of its own, so the lookup falls back to the ICQ key. When
			// neither key has an image, the result is -1.
			Assert.Equal(away, Global.GetStatusImageIndex("JABBER", "ICQ", mChatProtocolStatus.Away));
			Assert.Equal(house, Global.GetStatusImageIndex("ICQ", "ICQ", mChatProtocolStatus.House));
			Assert.Equal(-1, Global.GetStatusImageIndex("JABBER", "ICQ", mChatProtocolStatus.Evil));
			// Adding an image under an existing key throws ArgumentException.
			Assert.Throws<ArgumentException>(() => s.AddImage(new Bitmap(16, 16), "ST_ICQ_AWAY"));
		}

		[Fact]
		public void StatusIconsFromFolderOrResourceAssembly()
		{
			Global.Images = new ImageStore();
			string dir = AppDomain.CurrentDomain.BaseDirectory + "Icons/";
			Directory.CreateDirectory(dir);
			// Only one bitmap is placed in the folder, yet 24 images load, with the away image at
			// index 2 and the tray icon at 23.
			new Bitmap(16, 16).Save(dir + "away.bmp");
			// LoadImages returns the shared ImageList itself.
			Assert.Same(Global.Images.ImageList, new ContactList().LoadImages(dir));
			Assert.Equal(24, Global.Images.ImageList.Images.Count);
			Assert.Equal(2, Global.Images["ST_ICQ_AWAY"]);
			Assert.Equal(12, Global.GetStatusImageIndex("JABBER", "ICQ", mChatProtocolStatus.Working));
			Assert.Equal(23, Global.Images["INTF_MCHAT_TRAY"]);
		}

		[Fact]
		public void Helpers()
		{
			// Only the first three parts count; the fourth part, 9, is ignored.
			Assert.Equal(Color.FromArgb(200, 10, 0).ToArgb(), Utils.ColorFromString("200,10,0,9").ToArgb());
			// Fewer than three parts, a part that is not a number, or a part above 255 all give
			// White.
			Assert.Equal(Color.White, Utils.ColorFromString("1,2"));
			Assert.Equal(Color.White, Utils.ColorFromString("1,x,3"));
			Assert.Equal(Color.White, Utils.ColorFromString("1,2,300"));

			MemoryStream ms = new MemoryStream();
			common.bindata.WriteWord(ms, 0x1234);
			common.bindata.WriteRWord(ms, 0x1234);
			common.bindata.WriteDWord(ms, 0xA1B2C3D4u);
			common.bindata.WriteString(ms, "abc");
			common.bindata.WriteRWord(ms, 3);
			ms.Write(new byte[] { (byte)'x', (byte)'y', 0 }, 0, 3);
			// WriteWord and WriteDWord write big-endian, WriteRWord writes little-endian, and
			// WriteString writes a length byte and then the characters. The last five bytes are a
			// little-endian length of 3 followed by "xy" and a zero byte.
			Assert.Equal(new byte[] { 0x12, 0x34, 0x34, 0x12, 0xA1, 0xB2, 0xC3, 0xD4, 3, 97, 98, 99, 3, 0, 120, 121, 0 }, ms.ToArray());
			ms.Position = 0;
			Assert.Equal(0x1234, common.bindata.ReadWord(ms));
			Assert.Equal(0x1234, common.bindata.ReadRWord(ms));
			// Offset 8 skips the word, the reversed word and the double word: 2 + 2 + 4 bytes.
			ms.Position = 8;
			Assert.Equal("abc", common.bindata.ReadString(ms));
			// ReadWNTS reads the length word and drops the trailing zero, leaving the stream at
			// its end.
			Assert.Equal("xy", common.bindata.ReadWNTS(ms));
			Assert.Equal(ms.Length, ms.Position);
			// IntToHex gives four upper-case digits.
			Assert.Equal("0AFF", common.bindata.IntToHex(0x0AFF));

			fenlerenBitmap fb = new fenlerenBitmap();
			fb.ImageData = new Bitmap(160, 48);
			fb.ImageSize = 16;
			// A 160-by-48 strip at size 16 is 10 columns by 3 rows, or 30 images. Index 23 is row
			// 2, column 3, so its rectangle starts at (48, 32).
			Assert.Equal(30, fb.Count);
			Assert.Equal(new Rectangle(48, 32, 16, 16), fb.GetRectByIndex(23));

			Win32.TimeZoneInformation tzi = new Win32.TimeZoneInformation();
			Win32.DateTimeEx.GetTimeZoneInformation(ref tzi);
			// Bias is the local base offset in minutes with the sign reversed, so UTC+3 gives
			// -180.
			Assert.Equal(-(int)TimeZoneInfo.Local.BaseUtcOffset.TotalMinutes, tzi.Bias);
			byte[] date = new byte[16]; date[0] = 0xE8; date[1] = 0x07; date[2] = 3;
			// A SystemTime built from 16 bytes turns back into the same bytes.
			tzi.StandardDate = new Win32.SystemTime(date, 0);
			Assert.Equal(date, tzi.StandardDate.ToByteArray());
			// Byte 68 of the structure's byte form is the first byte of StandardDate.
			Assert.Equal(0xE8, ((byte[])tzi)[68]);
			tzi.DaylightName = "Summer\0";
			// A name is cut at its first zero character.
			Assert.Equal("Summer", tzi.DaylightName);
			tzi.DaylightName = "Sum";
			tzi.StandardName = "Standard";
			// Writing a shorter name after a longer one leaves no trace of the longer name.
			tzi.StandardName = "Std";
			Assert.Equal("Sum", tzi.DaylightName);
			Assert.Equal("Std", tzi.StandardName);

			Assert.Equal(0, (int)Win32.WS.OVERLAPPED);
			Assert.Equal(0x00CF0000, (int)Win32.WS.OVERLAPPEDWINDOW);
			Assert.Equal(0x00020000, (int)Win32.WS.MINIMIZEBOX);
			Assert.Equal(0x01000000, (int)Win32.WS.MAXIMIZE);
			// In NMHDR, the code field follows two pointer-sized fields.
			Assert.Equal(2 * IntPtr.Size, (int)System.Runtime.InteropServices.Marshal.OffsetOf(typeof(Win32.NMHDR), "code"));

			Win32.BitmapInfoHeader h = new Win32.BitmapInfoHeader();
			h.BitCount = 24; h.Compression = 3;
			Assert.Equal(24, h.BitCount);
			Assert.Equal(3, h.Compression);
		}
	}
}
