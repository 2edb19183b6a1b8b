/*
 * Holds application-wide state in static fields that the static constructor fills: the image
 * store, protocol and menu tables, the dialog registry and the table of status names.
 * GetStatusImageIndex turns a protocol and a status into an image key, and falls back to a default
 * protocol's icon when the first key is missing.
 */
using System.Collections;
using System.Windows.Forms;

namespace ZenlaVo.Core
{
    public class Global
    {

        static Global()
        {
            Images = new ZenlaVo.Core.ImageStore();
            MainForm = null;
            MainToolBar = null;
            ConnectMenu = new Hashtable();
            InstalledProtocols = new Hashtable();
            HistoryManager = null;
            // GetStatusImageIndex indexes this array by the numeric status value, so the entries
            // must stay in the order of those values.
            StatusString = new string[13] { "OFFLINE", "ONLINE", "AWAY", "DND", "NA", "OCCUPIED", "FREEFORCHAT", "INVISIBLE", "EATING", "EVIL", "DEPRESSION", "HOME", "WORKING" };
            RunningDevice = "PPC";
            CurrentResources = null;
            RegisteredDialogs = new mChatRegisteredDialogCollection();
        }
        public static int GetStatusImageIndex(string protocol, string defprotocol, mChatProtocolStatus status)
        {
            string sts = Global.StatusString[(int)status];
            // Keys have the form ST_<protocol>_<status>, for example ST_X_AWAY. A result of -1
            // means there is no such image and triggers the lookup under defprotocol.
            int ind = Global.Images["ST_" + protocol + "_" + sts];
            if (ind == -1)
            {
                ind = Global.Images["ST_" + defprotocol + "_" + sts];
            }
            // This can still be -1 if neither protocol has the image.
            return ind;
        }
        public static void InitCore()
        {
        }
        
        public static mChatNotifyQueue NotifyQueue = new mChatNotifyQueue();
        public static mChatPluginLoader Plugins = new mChatPluginLoader();
        public static Form MainForm;
        public static ImageStore Images;
        public static ToolBar MainToolBar;
        public static Hashtable ConnectMenu;
        public static Hashtable InstalledProtocols;
        public static mChatHistoryPlugin HistoryManager;
        public static string[] StatusString;
        public static string RunningDevice;
        public static mChatModuleInfo CurrentResources;
        public static mChatRegisteredDialogCollection RegisteredDialogs;
    }
}
