/*
 * Keeps the application's settings in one lazily created shared object whose public fields get
 * defaults in the constructor. Load overwrites those fields by reflection from a Unicode
 * name=value file, and Save writes every field marked gsIncludeInConfig plus all plugin entries
 * back. Plugin values sit in a separate table under a "plugins_" prefix and are reached through
 * the string indexer. The indexer stores values whose key mentions "password" or "encrypted" with
 * Rijndael, keyed from an MD5 hash of the device ID. Load also picks the screen mode, language
 * file and code page, and fills the translation table read by GetLangValue.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Reflection;
using System.Drawing;
using System.Globalization;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using ZenlaVo.Win32;
namespace ZenlaVo.Core
{
    public class ConfigParser
    {
        public string cfgName;
        /// <summary>
        /// Contact table; FindContact scans its values one by one rather than looking items up by
        /// key.
        /// </summary>
        public Hashtable cList;
        private string DeviceID;
        /// <summary>
        /// Control codes for the kernel I/O calls, filled in by the static constructor.
        /// </summary>
        private static int FILE_ANY_ACCESS;
        private static int FILE_DEVICE_HAL;
        public Color incomingColor;
        /// <summary>
        /// The one shared object, created and loaded by the Instance getter.
        /// </summary>
        private static ConfigParser instance;
        private static int IOCTL_GET_OEM_HW_INFO;
        private static int IOCTL_HAL_GET_DEVICEID;
        /// <summary>
        /// Stays true unless Load finds an existing config file.
        /// </summary>
        public bool isFirstRun;
        /// <summary>
        /// Translation strings from the language file, keyed by the text left of '='.
        /// </summary>
        private Hashtable lang_data;
        /// <summary>
        /// Set once a language file has been read to its end.
        /// </summary>
        public bool LangLoad;
        public bool last_hide_offline;
        /// <summary>
        /// Static lock taken both by Instance and by ALog, so creating the shared object and
        /// writing log lines are serialized across threads.
        /// </summary>
        private static object lockFlag = new object();
        private object LogLockObject;
        /// <summary>
        /// The 16-byte MD5 hash of the device ID. The cipher key is derived from it, so encrypted
        /// values depend on the ID that was hashed.
        /// </summary>
        private byte[] md5ForCrypt;
        private static int METHOD_BUFFERED;
        public Color outgoingColor;
        /// <summary>
        /// Plugin entries keyed with the "plugins_" prefix included; Save writes them under those
        /// names and SetField routes them back here when loading.
        /// </summary>
        private Hashtable plugin_settings;

        [gsConfigDisplayName("[s]alwaysshowinputbox")]
        [gsIncludeInConfig]
        public bool settings_always_show_inputbox;

        /// <summary>
        /// Application folder ending in a backslash; it is prefixed to the config, log, language
        /// and smiley file names.
        /// </summary>
        public string settings_apppath;
        public ushort settings_autostatus_set;
        [gsIncludeInConfig]
        public int settings_codepage;

        [gsIncludeInConfig]
        public int settings_columnscount;

        [gsIncludeInConfig]
        public string settings_contactsdb;

        [gsIncludeInConfig]
        public bool settings_disable_all_sound;

        [gsIncludeInConfig]
        public bool settings_disableallnotify;

        [gsIncludeInConfig, gsConfigDisplayName("[s]disablegroups")]
        public bool settings_disablegroups;

        [gsIncludeInConfig]
        public bool settings_disablewelcomescreen;

        [gsIncludeInConfig]
        public bool settings_enableclienticons;

        [gsIncludeInConfig, gsConfigDisplayName("[s]enablestatusnotify")]
        public bool settings_enablestatusnotify;

        [gsIncludeInConfig]
        public bool settings_force_qvgamode;

        /// <summary>
        /// This field is not saved. Instance overwrites it from the device time zone after Load,
        /// and the default of 2 stays only if that query fails.
        /// </summary>
        public int settings_GMTOffset;

        [gsIncludeInConfig, gsConfigDisplayName("[s]hideoffline")]
        public bool settings_HideOffline;

        [gsIncludeInConfig, gsConfigDisplayName("[s]historypath")]
        public string settings_HistoryPath;

        [gsIncludeInConfig, gsConfigDisplayName("[s]imagespath")]
        public string settings_ImagesPath;

        [gsIncludeInConfig]
        public string settings_languagefile;

        public int settings_last_pck_counter;
        public int settings_last_pck_downtime;

        [gsIncludeInConfig, gsConfigDisplayName("[s]loadlastmsg")]
        public bool settings_LoadLastMsg;

        [gsIncludeInConfig]
        public int settings_LoadLastMsgCount;

        [gsIncludeInConfig, gsConfigDisplayName("[s]logmessages")]
        public bool settings_LogMessagesToFile;

        [gsIncludeInConfig, gsConfigDisplayName("[s]logname")]
        public string settings_LogName;

        [gsIncludeInConfig, gsConfigDisplayName("[s]logpath")]
        public string settings_LogPath;

        public ulong settings_max_contact_id;

        [gsIncludeInConfig, gsConfigDisplayName("[s]msgfontsize")]
        public int settings_msgfontsize;

        [gsIncludeInConfig, gsConfigDisplayName("[s]onlyactivesnotify")]
        public bool settings_onlyactivesnotify;

        [gsIncludeInConfig, gsConfigDisplayName("[s]playsound")]
        public bool settings_playsound;

        [gsIncludeInConfig, gsConfigDisplayName("[s]scrollbarwidth")]
        public int settings_scrollbarwidth;

        [gsIncludeInConfig]
        public bool settings_show_sendbutton;

        [gsIncludeInConfig, gsConfigDisplayName("[s]showtimeinlog")]
        public bool settings_ShowTime;

        [gsIncludeInConfig]
        public string settings_smileys;

        [gsIncludeInConfig]
        public bool settings_smileys_enabled;

        [gsIncludeInConfig, gsConfigDisplayName("[s]switchtoinc")]
        public bool settings_SwitchToIncMsg;

        [gsIncludeInConfig, gsConfigDisplayName("[s]textboxheight")]
        public int settings_textboxheight;

        [gsIncludeInConfig]
        public bool settings_UseEnter;

        [gsIncludeInConfig, gsConfigDisplayName("[s]useimagesintabcaption")]
        public bool settings_useimagesintabcaption;

        /// <summary>
        /// This field is not saved. Load sets it from the screen width on each start, and
        /// settings_force_qvgamode can clear it again.
        /// </summary>
        public bool settings_vgamode;

        [gsIncludeInConfig, gsConfigDisplayName("[s]viewstat")]
        public bool settings_view_pck_stat;

        [gsIncludeInConfig, gsConfigDisplayName("[s]logpackets")]
        public bool settings_WriteDebugLog;

        /// <summary>
        /// Stays null unless Load finds the smiley image file.
        /// </summary>
        public Bitmap smileys;
        [gsIncludeInConfig]
        public int splash_images_count;
        [gsIncludeInConfig]
        public string splash_images_format;
        [gsIncludeInConfig]
        public bool splash_manual_layout;
        [gsIncludeInConfig]
        public string splash_mode_qvga_landscape;
        [gsIncludeInConfig]
        public string splash_mode_qvga_portrait;
        [gsIncludeInConfig]
        public string splash_mode_vga_landscape;
        [gsIncludeInConfig]
        public string splash_mode_vga_portrait;

        public Color[] status_colors;

        /// <summary>
        /// When false, Load ignores any config file, and neither Load nor the finalizer calls Save.
        /// </summary>
        public bool UseConfigFile;

        /// <summary>
        /// Native kernel I/O call, reached only through the KernelIoControl wrapper so that desktop
        /// runs skip it.
        /// </summary>
        [DllImport("coredll.dll", EntryPoint = "KernelIoControl", SetLastError = true)]
        private static extern bool PPC_KernelIoControl(int dwIoControlCode, IntPtr lpInBuf, int nInBufSize, byte[] lpOutBuf, int nOutBufSize, ref int lpBytesReturned);

        /// <summary>
        /// Builds the device-ID control code from its parts with shifts and ORs; the second control
        /// code is used as a literal.
        /// </summary>
        static ConfigParser()
        {
            METHOD_BUFFERED = 0;
            FILE_ANY_ACCESS = 0;
            FILE_DEVICE_HAL = 0x101;
            IOCTL_HAL_GET_DEVICEID = (FILE_DEVICE_HAL << 16) | (FILE_ANY_ACCESS << 14) | 0x54 | METHOD_BUFFERED;
            IOCTL_GET_OEM_HW_INFO = 0x1012A14;
        }

        /// <summary>
        /// Every default is set here before anything is read, so Load only has to overwrite the
        /// fields that the file names.
        /// </summary>
        public ConfigParser()
        {
            settings_LogName = "You";
            settings_WriteDebugLog = false;
            settings_LogMessagesToFile = true;
            settings_LogPath = "";
            settings_HistoryPath = "History";
            settings_contactsdb = "";
            settings_GMTOffset = 2;
            settings_msgfontsize = 8;
            settings_scrollbarwidth = -1;
            settings_textboxheight = 32;
            settings_vgamode = false;
            settings_force_qvgamode = false;
            settings_disablewelcomescreen = false;
            settings_enableclienticons = true;
            settings_columnscount = 2;
            settings_always_show_inputbox = true;
            settings_show_sendbutton = true;
            settings_disableallnotify = false;
            settings_enablestatusnotify = false;
            settings_onlyactivesnotify = false;
            settings_disablegroups = false;
            settings_SwitchToIncMsg = false;
            settings_view_pck_stat = true;
            settings_LoadLastMsg = true;
            settings_LoadLastMsgCount = 10;
            settings_UseEnter = true;
            settings_ShowTime = true;
            settings_HideOffline = false;
            settings_playsound = true;
            settings_disable_all_sound = false;
            settings_languagefile = "english.lang";
            settings_codepage = 1251;
            settings_ImagesPath = "Icons";
            settings_useimagesintabcaption = true;
            splash_manual_layout = false;
            splash_images_count = 0;
            splash_images_format = "gif";
            splash_mode_qvga_portrait = "";
            splash_mode_vga_portrait = "";
            splash_mode_qvga_landscape = "";
            splash_mode_vga_landscape = "";
            settings_smileys = ":) 0 :-) 0 =) 0 :+)) 0 :( 1 :-( 1 ;-) 2 ;) 2 ;+) 2 ;+)) 2 :-P 3 :-p 3 *JOKINGLY* 4 :'( 5 :'-( 5 *KISSED* 6 :-* 7 :-[ 8 O:-) 9 O:) 9 :-X 10 :-x 10 :-\\ 11 :-/ 11 :/ 11 :\\ 11 >:o 12 :-D 13 :D 13 :-)) 13 :)) 13 :-$ 14 =-O 15 =O 15 :-O 15 :-o 15 :-0 15 8-) 16 8) 16 [:-} 17 *TIRED* 18 :-! 19 *STOP* 20 *KISSING* 21 ]:-> 22 @}->-- 23 @= 24 *DRINK* 26";
            settings_smileys_enabled = true;
            LangLoad = false;
            last_hide_offline = false;
            settings_autostatus_set = 1;
            incomingColor = Color.PaleGreen;
            outgoingColor = Color.MistyRose;
            Color[] statusColors = new Color[7];
            statusColors[0] = Color.LightPink;
            statusColors[1] = Color.LightGreen;
            statusColors[2] = Color.MistyRose;
            statusColors[3] = Color.LightGray;
            statusColors[4] = Color.LightGray;
            statusColors[5] = Color.Pink;
            statusColors[6] = Color.Gainsboro;
            this.status_colors = statusColors;
            this.DeviceID = "";
            this.lang_data = new Hashtable();
            this.plugin_settings = new Hashtable();
            this.cList = new Hashtable();
            this.settings_max_contact_id = 0L;
            this.smileys = null;
            this.cfgName = "icq.config";
            this.settings_apppath = "";
            this.settings_last_pck_counter = 0;
            this.settings_last_pck_downtime = 0;
            this.isFirstRun = true;
            this.LogLockObject = new object();
            this.md5ForCrypt = new byte[0x10];
            // The directory comes from the assembly's CodeBase, so on a desktop run it can still
            // carry a "file:" URI prefix.
            this.settings_apppath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase);
            // A prefix of "file:" plus the separator marks a desktop run, and the prefix is
            // stripped. RunningDevice must become "PC" before GetDeviceID runs below, so that
            // KernelIoControl skips the native call.
            if (this.settings_apppath.IndexOf("file:" + Path.DirectorySeparatorChar) == 0)
            {
                this.settings_apppath = this.settings_apppath.Replace("file:\\", "").Replace("file:/", "/");
                Global.RunningDevice = "PC";
            }
            this.settings_apppath = this.settings_apppath + @"\";
            string deviceID = GetDeviceID();
            if (deviceID == string.Empty)
            {
                deviceID = "ZenlaVo Config";
            }
            // Hashes the ASCII bytes of the device ID into the 16-byte seed for the config cipher
            // key.
            MD5CryptoServiceProvider provider = new MD5CryptoServiceProvider();
            byte[] buffer = Encoding.ASCII.GetBytes(deviceID);
            this.md5ForCrypt = provider.ComputeHash(buffer, 0, buffer.Length);
            UseConfigFile = true;
        }

        /// <summary>
        /// Appends one CRLF-terminated line to ZenlaVo.txt in the application folder, converting it
        /// from UTF-16 to the configured code page. Any I/O or encoding error is swallowed, so a
        /// failed write is lost without notice.
        /// </summary>
        public void ALog(string note)
        {
            lock (lockFlag)
            {
                string s = note + "\r\n";
                try
                {
                    FileStream stream = new FileStream(settings_apppath + "ZenlaVo.txt", FileMode.Append, FileAccess.Write);
                    byte[] bytes = Encoding.Convert(Encoding.Unicode, Encoding.GetEncoding(settings_codepage), Encoding.Unicode.GetBytes(s));
                    stream.Write(bytes, 0, bytes.Length);
                    stream.Close();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Reverses EncryptForConfig with the same derived key and IV: it Base64-decodes the input,
        /// decrypts it and reads the result as UTF-16. Empty input comes back as it is. Any
        /// failure, such as invalid Base64 or bad padding, returns the input unchanged, so a value
        /// stored as plain text usually reads back as that text.
        /// </summary>
        public string DecryptFromConfig(string strEncryptedPass)
        {
            if (strEncryptedPass == string.Empty)
            {
                return strEncryptedPass;
            }
            string str = string.Empty;
            // Works on a copy with each byte XORed by a constant, leaving md5ForCrypt itself
            // untouched for later calls.
            byte[] key = (byte[])this.md5ForCrypt.Clone();
            int i;
            for (i = 0; i < 0x10; i++)
            {
                key[i] = (byte)(key[i] ^ 0x54);
            }
            try
            {
                Rijndael rijndael = Rijndael.Create();
                // A 128-bit key and 128-bit block match the 16-byte hash and the 16-byte IV.
                rijndael.KeySize = 0x80;
                rijndael.BlockSize = 0x80;
                rijndael.Key = key;
                rijndael.IV = new byte[] { 0x6a, 0x80, 0xfe, 0xf8, 0x68, 0x48, 0x44, 0x63, 0x9a, 0x15, 0x29, 0x2b, 2, 0xbb, 0x5c, 0x91 };
                for (i = 0; i < 0x10; i++)
                {
                    rijndael.IV[i] = (byte)(rijndael.IV[i] ^ 0x57);
                }
                if (strEncryptedPass == "")
                {
                    return string.Empty;
                }
                MemoryStream stream = new MemoryStream(Convert.FromBase64String(strEncryptedPass));
                CryptoStream cryptoStream = new CryptoStream(stream, rijndael.CreateDecryptor(), CryptoStreamMode.Read);
                try
                {
                    str = new StreamReader(cryptoStream, Encoding.Unicode).ReadToEnd();
                }
                catch(Exception)
                {
                    str = strEncryptedPass;
                }
                finally
                {
                    cryptoStream.Close();
                    stream.Close();
                }
            }
            catch (Exception)
            {
                str = strEncryptedPass;
            }
            return str;
        }

        /// <summary>
        /// Writes the UTF-16 bytes of the text through a Rijndael encryptor and returns the cipher
        /// bytes as Base64. Empty input stays empty, and a failure while encrypting yields an empty
        /// string rather than the plain text.
        /// </summary>
        public string EncryptForConfig(string strOpenPass)
        {
            if (strOpenPass == string.Empty)
            {
                return strOpenPass;
            }
            string str = string.Empty;
            byte[] key = (byte[])this.md5ForCrypt.Clone();
            int i;
            for (i = 0; i < 0x10; i++)
            {
                key[i] = (byte)(key[i] ^ 0x54);
            }
            try
            {
                Rijndael rijndael = Rijndael.Create();
                rijndael.KeySize = 0x80;
                rijndael.BlockSize = 0x80;
                rijndael.Key = key;
                rijndael.IV = new byte[] { 0x6a, 0x80, 0xfe, 0xf8, 0x68, 0x48, 0x44, 0x63, 0x9a, 0x15, 0x29, 0x2b, 2, 0xbb, 0x5c, 0x91 };
                for (i = 0; i < 0x10; i++)
                {
                    rijndael.IV[i] = (byte)(rijndael.IV[i] ^ 0x57);
                }
                MemoryStream stream = new MemoryStream();
                if (strOpenPass == "")
                {
                    return string.Empty;
                }
                string s = strOpenPass;
                CryptoStream cryptoStream = new CryptoStream(stream, rijndael.CreateEncryptor(rijndael.Key, rijndael.IV), CryptoStreamMode.Write);
                try
                {
                    byte[] bytes = Encoding.Unicode.GetBytes(s);
                    cryptoStream.Write(bytes, 0, bytes.Length);
                    // FlushFinalBlock has to run before ToArray; without it the last padded block
                    // is missing and DecryptFromConfig fails on the result.
                    cryptoStream.FlushFinalBlock();
                    stream.Position = 0L;
                    byte[] inArray = stream.ToArray();
                    str = Convert.ToBase64String(inArray, 0, inArray.Length);
                }
                catch (Exception)
                {
                    str = string.Empty;
                }
                finally
                {
                    cryptoStream.Close();
                    stream.Close();
                }
            }
            catch (CryptographicException)
            {
                str = string.Empty;
            }
            return str;
        }

        /// <summary>
        /// Writes the settings when the object is finalized, as long as UseConfigFile is set.
        /// </summary>
        ~ConfigParser()
        {
            if (this.UseConfigFile)
            {
                this.Save();
            }
        }

        /// <summary>
        /// Returns the first contact in Hashtable enumeration order whose uin and pID both match
        /// exactly, or null when none match.
        /// </summary>
        public ContactItem FindContact(string id, string pID)
        {
            foreach (ContactItem item in this.cList.Values)
            {
                if ((item.uin == id) && (item.pID == pID))
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// A path that does not start with a backslash is placed under the application folder, and
        /// every result ends in a backslash. For example, "History" becomes apppath + "History\",
        /// and "\Storage\Logs" becomes "\Storage\Logs\". Empty input returns an empty string.
        /// </summary>
        public string GetAbsolutePath(string inpath)
        {
            if (inpath == string.Empty)
            {
                return "";
            }
            string path = inpath;
            if (path[0].ToString() != @"\")
            {
                path = this.settings_apppath + path;
            }
            if (path[path.Length - 1].ToString() != @"\")
            {
                path = path + @"\";
            }
            return path;
        }

        /// <summary>
        /// Asks the kernel for the device ID buffer and reads three ints from its header:
        /// presetIDOffset, startIndex and platformIDBytes. It formats the preset part as 8+4+4+4
        /// hex digits and then adds two hex digits for each platform byte, so the result always has
        /// at least 20 characters.
        /// </summary>
        public static string GetDeviceID()
        {
            int nOutBufSize = 0x100;
            int lpBytesReturned = 0;
            byte[] lpOutBuf = new byte[nOutBufSize];
            StringBuilder builder = new StringBuilder();
            // These header bytes are set before the call. On a desktop run the call is skipped and
            // the buffer keeps them, so all three offsets read below are zero and the platform
            // loop adds nothing.
            lpOutBuf[0] = 0;
            lpOutBuf[1] = 1;
            KernelIoControl(IOCTL_HAL_GET_DEVICEID, IntPtr.Zero, 0, lpOutBuf, nOutBufSize, ref lpBytesReturned);
            int presetIDOffset = BitConverter.ToInt32(lpOutBuf, 4);
            int startIndex = BitConverter.ToInt32(lpOutBuf, 12);
            int platformIDBytes = BitConverter.ToInt32(lpOutBuf, 0x10);
            builder.Append(string.Format("{0:X8}{1:X4}{2:X4}{3:X4}", new object[] { BitConverter.ToInt32(lpOutBuf, presetIDOffset), BitConverter.ToInt16(lpOutBuf, presetIDOffset + 4), BitConverter.ToInt16(lpOutBuf, presetIDOffset + 6), BitConverter.ToInt16(lpOutBuf, presetIDOffset + 8) }));
            for (int i = startIndex; i < (startIndex + platformIDBytes); i++)
            {
                builder.Append(string.Format("{0:X2}", lpOutBuf[i]));
            }
            return builder.ToString();
        }

        /// <summary>
        /// Bias is given in minutes west of UTC, so the offset is -(Bias / 60). Bias -120 gives 2,
        /// and integer division drops half hours, so -330 gives 5. If the query throws, the current
        /// offset is kept.
        /// </summary>
        private void GetDeviceTimeZone()
        {
            ZenlaVo.Win32.TimeZoneInformation lpTimeZoneInformation = new ZenlaVo.Win32.TimeZoneInformation();
            try
            {
                ZenlaVo.Win32.DateTimeEx.GetTimeZoneInformation(ref lpTimeZoneInformation);
            }
            catch
            {
                return;
            }
            this.settings_GMTOffset = -(lpTimeZoneInformation.Bias / 60);
        }

        /// <summary>
        /// A missing key returns the key itself; Load relies on this to tell whether the language
        /// file sets "codepage".
        /// </summary>
        public string GetLangValue(string Key)
        {
            string str = (string)this.lang_data[Key];
            if (str == null)
            {
                str = Key;
            }
            return str;
        }

        /// <summary>
        /// Writes the whole 256-byte OEM info buffer to kernel.dat in the current working
        /// directory, not the application folder. OpenOrCreate overwrites the file from its start
        /// without truncating it. The method always returns an empty string.
        /// </summary>
        public static string GetSerialNumber()
        {
            int nOutBufSize = 0x100;
            byte[] lpOutBuf = new byte[nOutBufSize];
            int lpBytesReturned = 0;
            KernelIoControl(IOCTL_GET_OEM_HW_INFO, IntPtr.Zero, 0, lpOutBuf, nOutBufSize, ref lpBytesReturned);
            FileStream stream = new FileStream("kernel.dat", FileMode.OpenOrCreate, FileAccess.Write);
            stream.Write(lpOutBuf, 0, lpOutBuf.Length);
            stream.Close();
            return "";
        }

        /// <summary>
        /// When RunningDevice is "PC", returns false without calling native code, so the output
        /// buffer stays as the caller filled it.
        /// </summary>
        private static bool KernelIoControl(int dwIoControlCode, IntPtr lpInBuf, int nInBufSize, byte[] lpOutBuf, int nOutBufSize, ref int lpBytesReturned)
        {
            if (Global.RunningDevice == "PC")
            {
                return false;
            }
            return PPC_KernelIoControl(dwIoControlCode, lpInBuf, nInBufSize, lpOutBuf, nOutBufSize, ref lpBytesReturned);
        }

        /// <summary>
        /// Applies the screen mode, then either the config file or the system-derived defaults,
        /// then the language file. The language file's code page and the smiley image are applied
        /// last, so they override values from the config file.
        /// </summary>
        public void Load()
        {
            // Screens wider than 320 pixels switch to VGA mode; settings_force_qvgamode from the
            // file can undo this below.
            if (Screen.PrimaryScreen.WorkingArea.Width > 320)
            {
                this.settings_vgamode = true;
            }
            if (File.Exists(this.settings_apppath + this.cfgName) && this.UseConfigFile)
            {
                string[] strArray;
                StreamReader reader;
                // Marked as not first run as soon as the file exists, even when opening it then
                // fails. In that case Load returns at once and skips the language file, the code
                // page and the smiley image.
                this.isFirstRun = false;
                string str = null;
                try
                {
                    reader = new StreamReader(this.settings_apppath + this.cfgName, Encoding.Unicode);
                    str = reader.ReadLine();
                }
                catch
                {
                    return;
                }
                try
                {
                    while (str != null)
                    {
                        str = str.Trim();
                        if (str != string.Empty)
                        {
                            // Splitting on '=' and rejoining the tail keeps '=' inside values. For
                            // example, "plugins_url=a=b" splits into ["plugins_url", "a", "b"] and
                            // yields the value "a=b". Lines without '=' are skipped.
                            strArray = str.Split(new char[] { '=' });
                            if (strArray.Length > 2)
                            {
                                int index = 2;
                                while (index < strArray.Length)
                                {
                                    strArray[1] = strArray[1] + "=" + strArray[index];
                                    index++;
                                }
                            }
                            // An exception from SetField, such as a bad number, leaves this loop;
                            // the finally block still closes the reader, and the rest of Load does
                            // not run.
                            if (strArray.Length > 1) this.SetField(strArray[0], strArray[1]);
                        }
                        str = reader.ReadLine();
                    }
                }
                finally
                {
                    reader.Close();
                }
                // Runs after the file is read, so a settings_languagefile value from the file
                // decides which language is loaded.
                this.LoadLangDataFile(new string[0]);
            }
            else
            {
                // Without a usable config file, Load takes the system ANSI code page and swaps one
                // specific value for another. It then picks a language file from the culture LCID:
                // several LCIDs map to german.lang, one to bulgarian.lang and one to russian.lang,
                // and any other to english.lang.
                this.settings_codepage = Encoding.GetEncoding(0).CodePage;
                if (this.settings_codepage == 0x362)
                {
                    this.settings_codepage = 0x4e3;
                }

                switch (CultureInfo.CurrentCulture.LCID)
                {
                    case 0x1007:
                        this.settings_languagefile = "german.lang";
                        break;

                    case 0x1407:
                        this.settings_languagefile = "german.lang";
                        break;

                    case 0x807:
                        this.settings_languagefile = "german.lang";
                        break;

                    case 0xc07:
                        this.settings_languagefile = "german.lang";
                        break;

                    case 0x402:
                        this.settings_languagefile = "bulgarian.lang";
                        break;

                    case 0x407:
                        this.settings_languagefile = "german.lang";
                        break;

                    case 0x419:
                        this.settings_languagefile = "russian.lang";
                        break;

                    default:
                        this.settings_languagefile = "english.lang";
                        break;
                }
                // Saving these defaults means the next start finds a file and takes the first
                // branch.
                if (this.UseConfigFile)
                {
                    this.Save();
                }
                this.LoadLangDataFile(new string[0]);
            }
            if (this.settings_force_qvgamode)
            {
                this.settings_vgamode = false;
            }
            // A "codepage" entry in the language file overrides the configured code page; a
            // non-numeric entry throws from Convert.ToInt32.
            string langValue = this.GetLangValue("codepage");
            if (langValue != "codepage")
            {
                this.settings_codepage = Convert.ToInt32(langValue);
            }
            string smileysFile = "smileys.gif";
            if (this.settings_vgamode)
            {
                smileysFile = "smileys_vga.gif";
            }
            if (File.Exists(this.settings_apppath + smileysFile))
            {
                this.smileys = new Bitmap(this.settings_apppath + smileysFile);
            }
        }

        /// <summary>
        /// Given a file name, merges that file into the existing table without clearing it. Given
        /// none, clears the table and reloads settings_languagefile from the application folder.
        /// Each non-empty line is split on '=' and only the first two parts are used, so a value is
        /// cut at its first '=' and a line without '=' is skipped. A duplicate key keeps the
        /// earlier value, because Hashtable.Add throws and the error is ignored. If the file cannot
        /// be opened, nothing changes.
        /// </summary>
        public void LoadLangDataFile(params string[] filename)
        {
            StreamReader reader=null;
            string s = null;
            bool clearData = true;
            if (filename.Length >= 1)
            {
                try
                {
                    reader = new StreamReader(filename[0], Encoding.Unicode);
                    s = reader.ReadLine();
                    clearData = false;
                }
                catch
                {
                    return;
                }
            }
            else
            {
                // On a QTEK device a missing language file falls back to russian.lang.
                if (!File.Exists(this.settings_apppath + this.settings_languagefile) && (Global.RunningDevice == "QTEK"))
                {
                    this.settings_languagefile = "russian.lang";
                }
                try
                {
                    reader = new StreamReader(this.settings_apppath + this.settings_languagefile, Encoding.Unicode);
                    s = reader.ReadLine();
                }
                catch
                {
                    return;
                }
            }
            if (clearData)
            {
                this.lang_data.Clear();
            }
            string[] strArray;
            while (s != null)
            {
                if (s != "")
                {
                    strArray = s.Split(new char[] { '=' });
                    try
                    {
                        this.lang_data.Add(strArray[0], strArray[1]);
                    }
                    catch
                    {
                    }
                }
                s = reader.ReadLine();
            }
            reader.Close();
            this.LangLoad = true;
        }

        /// <summary>
        /// Writes only while settings_WriteDebugLog is on, so debug output, including the hex dumps
        /// from bindata, is dropped otherwise.
        /// </summary>
        public void Log(string note)
        {
            if (this.settings_WriteDebugLog)
            {
                this.ALog(note);
            }
        }

        /// <summary>
        /// Returns the stored plugin value. On a first read it stores defvalue and returns it, so
        /// the default is written by the next Save. For a sensitive key the default is stored
        /// encrypted, the same as any indexer write.
        /// </summary>
        public string ReadConfigValue(string vname, string defvalue)
        {
            string val = this[vname];
            if (val == null)
            {
                val = defvalue;
                this[vname] = defvalue;
            }
            return val;
        }

        /// <summary>
        /// Rebuilds the whole file each time. It writes one name=value line for each public field
        /// marked gsIncludeInConfig, using ToString, so bools become "True" or "False", which
        /// SetField accepts; then it writes every plugin entry.
        /// </summary>
        public void Save()
        {
            string str = "";
            FieldInfo[] fields = base.GetType().GetFields();
            foreach (FieldInfo info in fields)
            {
                if (info.IsDefined(typeof(gsIncludeInConfig), true))
                {
                    // Each marked field must be non-null here; a null string throws before the
                    // file is opened, so the old file is left intact.
                    string value = info.GetValue(this).ToString();
                    str = str + info.Name + "=" + value + "\r\n";
                }
            }
            IDictionaryEnumerator enumerator = this.plugin_settings.GetEnumerator();
            while (enumerator.MoveNext())
            {
                str = str + enumerator.Key + "=" + (string)enumerator.Value + "\r\n";
            }
            if (str != string.Empty)
            {
                // FileMode.Create truncates the old file. The leading space encodes to the two
                // UTF-16LE bytes 0x20 and 0x00, which are overwritten with FF FE, the UTF-16LE
                // byte order mark. The file therefore starts with a BOM, and the first line reads
                // back unchanged with Encoding.Unicode.
                FileStream stream = new FileStream(this.settings_apppath + this.cfgName, FileMode.Create, FileAccess.Write);
                str = " " + str;
                byte[] bytes = Encoding.Unicode.GetBytes(str);
                bytes[0] = 0xff;
                bytes[1] = 0xfe;
                try
                {
                    stream.Write(bytes, 0, bytes.Length);
                }
                finally
                {
                    stream.Close();
                }
            }
        }

        /// <summary>
        /// Names starting with "plugins_" go to the plugin table; other names are matched exactly
        /// against public fields. Only bool, string, int and ushort fields are set. Bools accept
        /// just "True" or "False", and any other text leaves the field as it is. Unknown names and
        /// other field types such as Color or ulong are skipped, and a malformed number throws from
        /// Convert.
        /// </summary>
        private void SetField(string fName, string Value)
        {
            if (fName.IndexOf("plugins_") == 0)
            {
                // Removing the old entry first lets a later line for the same name replace it,
                // since Hashtable.Add rejects existing keys.
                if (this.plugin_settings[fName] != null)
                {
                    this.plugin_settings.Remove(fName);
                }
                this.plugin_settings.Add(fName, Value);
            }
            else
            {
                FieldInfo[] fields = base.GetType().GetFields();
                foreach (FieldInfo info in fields)
                {
                    if (info.Name == fName)
                    {
                        if (info.FieldType == typeof(bool))
                        {
                            if (Value == "True")
                            {
                                info.SetValue(this, true);
                            }
                            if (Value == "False")
                            {
                                info.SetValue(this, false);
                            }
                        }
                        if (info.FieldType == typeof(string))
                        {
                            info.SetValue(this, Value);
                        }
                        if (info.FieldType == typeof(int))
                        {
                            info.SetValue(this, Convert.ToInt32(Value));
                        }
                        if (info.FieldType == typeof(ushort))
                        {
                            info.SetValue(this, Convert.ToUInt16(Value));
                        }
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// On first access, creates the shared object under the lock, runs Load and then reads the
        /// device time zone. A successful time-zone query therefore overrides the GMT offset. The
        /// lock is taken on every access, and later calls return the same object.
        /// </summary>
        public static ConfigParser Instance
        {
            get
            {
                lock (lockFlag)
                {
                    if (instance == null)
                    {
                        instance = new ConfigParser();
                        instance.Load();
                        instance.GetDeviceTimeZone();
                    }
                }
                return instance;
            }
        }

        /// <summary>
        /// Plugin values are looked up by the key without the "plugins_" prefix, and an absent key
        /// reads as null. A key whose lowercase form contains "encrypted" or "password" is stored
        /// encrypted and decrypted on read. For example, this["MyPassword"] is kept as
        /// plugins_MyPassword holding Base64 cipher text.
        /// </summary>
        public string this[string key]
        {
            get
            {
                bool flag = (key.ToLower().IndexOf("encrypted") != -1) | (key.ToLower().IndexOf("password") != -1);
                string str = (string)this.plugin_settings["plugins_" + key];
                if (str != null)
                {
                    if (flag)
                    {
                        return this.DecryptFromConfig(str);
                    }
                }
                return str;
            }
            set
            {
                bool flag = (key.ToLower().IndexOf("encrypted") != -1) | (key.ToLower().IndexOf("password") != -1);
                // Removing the old entry first lets the setter overwrite it, since Hashtable.Add
                // rejects existing keys.
                if (this.plugin_settings["plugins_" + key] != null)
                {
                    this.plugin_settings.Remove("plugins_" + key);
                }
                if (flag)
                {
                    this.plugin_settings.Add("plugins_" + key, this.EncryptForConfig(value));
                }
                else
                {
                    this.plugin_settings.Add("plugins_" + key, value);
                }
            }
        }
    }
}
