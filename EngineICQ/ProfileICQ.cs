/*
 * Keeps per-account profiles under ConfigParser's settings_apppath: a Unicode profiles.txt listing
 * the names, plus a name.cdb contact file and a History_name directory for each profile. Start
 * binds the configuration to the client's login UIN, loads that contact file into the ContactList
 * passed to the constructor and posts ContactsChanged on the global notify queue. Stop and
 * SaveProfile write the current profile back, first registering it in the list when it is new. The
 * in-memory _profiles table mirrors profiles.txt and is filled only by ReadProfilesList, which
 * Start calls.
 */
namespace EngineICQ

{
	using System.Drawing;
	
	/// <summary>
	/// ProfileICQ - управляет профайлами.
	/// </summary>
	public class ProfileICQ
	{
		private ZenlaVo.icqClient client;
		private ZenlaVo.Core.ContactList cl;

		private System.Collections.Hashtable _profiles;
		private bool _firstrun;

		public ProfileICQ(ZenlaVo.icqClient client, ZenlaVo.Core.ContactList cl)
		{
			this._firstrun = true;
			this._profiles = new System.Collections.Hashtable();
			this.client = client;
			this.cl = cl;
		}

		public void SaveProfile()
		{
			SaveCurrentProfile();
		}

		public void ChangeProfile(string pname)
		{
			// Disconnects before saving, so the outgoing profile is stored after its session ends;
			// the new profile's contacts then load into a fresh local ContactList rather than the
			// one held in the cl field.
			client.SrvDisconnect(true);
			SaveCurrentProfile();
			ZenlaVo.Core.ConfigParser.Instance.Load();
			// The name is set after Load, so the reloaded configuration cannot overwrite it.
			ZenlaVo.Core.ConfigParser.Instance["profiles_current"] = pname;
			ZenlaVo.Core.ContactList cl = new ZenlaVo.Core.ContactList();
			cl.LoadContactsFromFile(ZenlaVo.Core.ConfigParser.Instance.settings_apppath + pname + ".cdb");
			ZenlaVo.Core.mChatProtocolStatusMessage message = new ZenlaVo.Core.mChatProtocolStatusMessage();
			message.status = ZenlaVo.Core.mChatProtocolState.ContactsChanged;
			// Announces the switch on the global notify queue as a status message carrying only
			// the ContactsChanged state.
			ZenlaVo.Core.Global.NotifyQueue.onProtocolNotify(message);
		}
		
		/// <summary>
		/// Читает список профилей из файла
		/// </summary>
		private void ReadProfilesList()
		{
			string path = ZenlaVo.Core.ConfigParser.Instance.settings_apppath + "profiles.txt";
			// A missing file is first written from the current table, which is empty on a new
			// instance, so the reader below always finds a file.
			if(!System.IO.File.Exists(path)) this.SaveProfilesList();
			System.IO.StreamReader sr = new System.IO.StreamReader(path, System.Text.Encoding.Unicode);
			this._profiles.Clear();
			string line = sr.ReadLine();
			while (line != null)
			{
				// Each line is one profile name, used as both key and value; Hashtable.Add throws
				// on a duplicate line.
				this._profiles.Add(line, line);
				line = sr.ReadLine();
			}
			sr.Close();
		}
		
		/// <summary>
		/// Сохранение текущего профайла
		/// </summary>
		private void SaveCurrentProfile()
		{
			string cp = ZenlaVo.Core.ConfigParser.Instance["profiles_current"];
			// Nothing is saved when no current profile is set or its name is blank.
			if(cp != null && cp.Trim() != "")
			{
				// A name not yet in the table is treated as a new profile: for current 123456 the
				// history folder History_123456 is set and created, and profiles.txt is rewritten.
				if(this._profiles[cp] == null)
				{
					ZenlaVo.Core.ConfigParser.Instance.settings_HistoryPath = "History_" + cp;
					System.IO.Directory.CreateDirectory(ZenlaVo.Core.ConfigParser.Instance.settings_apppath + ZenlaVo.Core.ConfigParser.Instance.settings_HistoryPath);
					this._profiles.Add(cp, cp);
					this.SaveProfilesList();
				}
				ZenlaVo.Core.ConfigParser.Instance.Save();
				ZenlaVo.Core.ContactList cl = new ZenlaVo.Core.ContactList();
				// The contact file is named after the profile, for example 123456.cdb under
				// settings_apppath.
				cl.SaveContactsToFile(ZenlaVo.Core.ConfigParser.Instance.settings_apppath + cp + ".cdb");
			}
		}
		
		/// <summary>
		/// Сохраняет список профайлов в файл
		/// </summary>
		private void SaveProfilesList()
		{
			string path = ZenlaVo.Core.ConfigParser.Instance.settings_apppath + "profiles.txt";
			// false overwrites the file, using the same Unicode encoding that ReadProfilesList
			// reads.
			System.IO.StreamWriter sw = new System.IO.StreamWriter(path, false, System.Text.Encoding.Unicode);
			try
			{
				foreach(string str in this._profiles.Values) sw.WriteLine(str);
			}
			catch{}
			// Close runs even after a failed write, because exceptions from the loop are
			// swallowed.
			sw.Close();
		}
		
		/// <summary>
		/// Стартовый запуск
		/// </summary>
		public void Start()
		{
			if(this._firstrun)
			{
				this._firstrun = false;
			}

			this.ReadProfilesList();
			string uin = client.loginUIN;
			// Configuration switches to a file named after the UIN, for example 123456.config, and
			// the generic icq.config is deleted; File.Delete does nothing when that file is
			// absent.
			ZenlaVo.Core.ConfigParser.Instance.cfgName = uin + ".config";
			System.IO.File.Delete(ZenlaVo.Core.ConfigParser.Instance.settings_apppath + "icq.config");
			ZenlaVo.Core.ConfigParser.Instance["profiles_current"] = uin;
			// The contact path is set both in the keyed entry and in the typed property before the
			// Save and Load round trip below.
			ZenlaVo.Core.ConfigParser.Instance["settings_contactsdb"] = ZenlaVo.Core.ConfigParser.Instance.settings_apppath + uin + ".cdb";
			ZenlaVo.Core.ConfigParser.Instance.settings_contactsdb = ZenlaVo.Core.ConfigParser.Instance.settings_apppath + uin + ".cdb";
			ZenlaVo.Core.ConfigParser.Instance.Save();
			ZenlaVo.Core.ConfigParser.Instance.Load();
			// Unlike ChangeProfile, this loads into the ContactList passed to the constructor.
			cl.LoadContactsFromFile(ZenlaVo.Core.ConfigParser.Instance.settings_apppath + uin + ".cdb");
			ZenlaVo.Core.mChatProtocolStatusMessage message = new ZenlaVo.Core.mChatProtocolStatusMessage();
			message.status = ZenlaVo.Core.mChatProtocolState.ContactsChanged;
			ZenlaVo.Core.Global.NotifyQueue.onProtocolNotify(message);
		}

		/// <summary>
		/// Стоповый запуск
		/// </summary>
		public void Stop()
		{
			this.SaveCurrentProfile();
		}
	}
}
