/*
 * Builds and saves the contact list, and fills the tree view that displays it. Contacts are read
 * from lines of semicolon-separated fields into ConfigParser.Instance.cList, and
 * SaveContactsToFile writes the same layout back. LoadList turns a contact table into tree nodes,
 * creating one group node per group tag in glist and mapping node hash codes to contacts in clist.
 * LoadList also stores the tree control, and MoveToGroupMenuClick needs that control when it moves
 * the selected contact under a group chosen from the menu CreateMoveToGroupMenu builds. Status and
 * interface icons are loaded from files next to the application, or else from an embedded resource
 * assembly.
 */
using System;
using System.IO;
using System.Collections;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using ZenlaVo.Controls;
using ZenlaVo.Controls.fenlerenView;

namespace ZenlaVo.Core
{
	public class ContactList
	{
		private fenlerenViewTree cControl;

		/// <summary>
		/// glist maps a group tag (ulong) to its GroupNode. clist maps a tree node's hash code to
		/// its ContactItem.
		/// </summary>
		public Hashtable clist,glist;

		public ContactList() 
		{
			this.glist = new Hashtable();
			this.clist = new Hashtable();
			this.cControl = null;
		}


		#region TreeView Functions

			/// <summary>
			/// Creates and registers a group node without attaching it to any tree, so the caller
			/// must add the returned node. A group tag already in glist makes Hashtable.Add throw.
			/// The tree text is wrapped in &lt;b&gt; markup, while GroupNode.Text keeps the plain
			/// caption that menus show.
			/// </summary>
			public fenlerenViewTreeNode AddNewGroup(string caption,ulong gtag)
			{
				GroupNode gn=new GroupNode();
				gn.tn=new fenlerenViewTreeNode();
				gn.tn.ImageIndex=0;
				gn.tn.Text=@"<b>"+caption+@"</b>";
				gn.tn.IsGroup=true;
				gn.gtag=gtag;
				gn.tn.Tag=gtag;
				gn.Text=caption;
				glist.Add(gtag,gn);
				return gn.tn;
			}

			/// <summary>
			/// Empties only the two maps. The tree's nodes stay as they are.
			/// </summary>
			public void ClearList()
			{
				this.glist.Clear();
				this.clist.Clear();
			}

			/// <summary>
			/// Rebuilds the submenu on each call, adding one item per known group. Each item's Tag
			/// holds the group tag that MoveToGroupMenuClick looks up.
			/// </summary>
			public void CreateMoveToGroupMenu(MenuItem parent)
			{
				if (ConfigParser.Instance.settings_disablegroups)
				{
					parent.Enabled=false;
					return;
				}

				parent.Enabled=true;
				parent.MenuItems.Clear();
				IDictionaryEnumerator gEnum=this.glist.GetEnumerator();
				while (gEnum.MoveNext())
				{
					GSMenuItem gsm=new GSMenuItem();
					gsm.Click+=new EventHandler(MoveToGroupMenuClick);
					GroupNode val=(GroupNode)gEnum.Value;
					gsm.Text=val.Text;
					gsm.Tag=(ulong)gEnum.Key;
					parent.MenuItems.Add(gsm);
				}
			}

			/// <summary>
			/// Line layout: group;uin;nickname;grouptag, then optionally
			/// invisible-flag;ID;protocol;phone. A line with only two or three fields throws inside
			/// the try and is skipped. So is a line whose uin is already in cList, because
			/// Hashtable.Add throws on a duplicate key. The existing list is cleared only once the
			/// file has opened.
			/// </summary>
			public void LoadContactsFromFile(string filename)
			{
				string line=null;
				StreamReader sr=null;
				try
				{
					sr=new StreamReader(filename,Encoding.GetEncoding(ConfigParser.Instance.settings_codepage));
					line=sr.ReadLine();
				}
				catch
				{
					return;
				}
				ConfigParser.Instance.cList.Clear();
				string[] values=null;
				string k=null;
				while (line!=null)
				{
					if (line!="")
					{
						values=line.Split(';');
						try
						{
							if (values.Length>1)
							{
								ContactItem iLC=new ContactItem();
								iLC.group=values[0];
								iLC.nickname=values[2];
								iLC.uin=values[1];

								// An address containing "@" defaults to the JABBER protocol, and
								// "@icq" also selects ICQ icons. A seventh field overrides the
								// protocol.
								if (iLC.uin.IndexOf("@")!=-1)
								{
									iLC.pID="JABBER";
									if (iLC.uin.IndexOf("@icq")!=-1)
										iLC.icoPrefix="ICQ";
								}

								iLC.grouptag=Convert.ToUInt64(values[3]);
								if (values.Length>=5)
									iLC.invList=(values[4]=="1");
								if (values.Length>=6)
									iLC.ID=(ulong)Convert.ToInt64(values[5]);
								if (values.Length>=7)
									iLC.pID=values[6];
								if (values.Length>=8)
									iLC.PhoneNumber=values[7];

								// settings_max_contact_id ends up as the largest ID or group tag
								// seen, which keeps it at or above every tag in use.
								if (iLC.ID>ConfigParser.Instance.settings_max_contact_id) 
										ConfigParser.Instance.settings_max_contact_id=iLC.ID;
								if (iLC.grouptag>ConfigParser.Instance.settings_max_contact_id)
									ConfigParser.Instance.settings_max_contact_id=iLC.grouptag;

								iLC.status=mChatProtocolStatus.Offline;
								k=values[1];
								ConfigParser.Instance.cList.Add(k,iLC);
							}
						}
						catch {}
					}
					line=sr.ReadLine();
				}
				sr.Close();
			}

			/// <summary>
			/// The key is the prefix plus the upper-cased filename, or plus o_cname when one is
			/// given. For example, ("work", "ST_ICQ_", "working") gives ST_ICQ_WORKING. The lookup
			/// tries path+name+".ico", then ".bmp", then an icon embedded in ZenlaVo.Resources.dll.
			/// path is joined directly, so it must end with a separator. Any failure is swallowed
			/// and nothing is added.
			/// </summary>
			public void LoadImage(string path, string filename, string prefix,string o_cname)
			{
				string s=path+@filename;
				string n=prefix+filename.ToUpper();

				if (o_cname!=string.Empty)
					n=prefix+o_cname.ToUpper();

				try 
				{
					if (File.Exists(s+@".ico")) 
					{
						FileStream fs=File.Open(path+filename+@".ico",FileMode.Open);
						Icon ik=new Icon(fs);
						fs.Close();
						Global.Images.AddIcon(ik,n);
					}
					else if (File.Exists(s+@".bmp")) 
					{
						Bitmap bk=new Bitmap(path+filename+@".bmp");
						Global.Images.AddImage(bk,n);
					}						
					else 
					{
						System.Reflection.Assembly res=System.Reflection.Assembly.LoadFrom("ZenlaVo.Resources.dll");

						if (ConfigParser.Instance.settings_vgamode) 
						{
							// VGA mode reads from the icons1 resource folder, and other modes read
							// from icons.
							s=@"ZenlaVo.Resources.icons1."+filename+@".Ico";
							Icon ik=new Icon(res.GetManifestResourceStream(s));
							Global.Images.AddIcon(ik,n);
							ConfigParser.Instance.Log("# loading VGA icon "+filename);
						}
						else 
						{
							s=@"ZenlaVo.Resources.icons."+filename+@".Ico";
							Icon ik=new Icon(res.GetManifestResourceStream(s));
							Global.Images.AddIcon(ik,n);
							ConfigParser.Instance.Log("# loading icon "+filename);
						}
					}
					return;
				}
				catch{}
			}
			public ImageList LoadImages(string path)
			{
				if (ConfigParser.Instance.settings_vgamode)
				{
					ConfigParser.Instance.Log("# Loading VGA icons");
					// The image size is switched to 32×32 before any icon is added, so every icon
					// is stored at the VGA size.
					Global.Images.ImageList.ImageSize=new Size(32, 32);
				}
				LoadImage(path,"offline","ST_ICQ_","");
				LoadImage(path,"online","ST_ICQ_","");
				LoadImage(path,"away","ST_ICQ_","");
				LoadImage(path,"dnd","ST_ICQ_","");
				LoadImage(path,"na","ST_ICQ_","");
				LoadImage(path,"occupied","ST_ICQ_","");
				LoadImage(path,"freeforchat","ST_ICQ_","");
				LoadImage(path,"invisible","ST_ICQ_","");

				LoadImage(path,"eating","ST_ICQ_","eating");
				LoadImage(path,"evil","ST_ICQ_","evil");
				LoadImage(path,"depression","ST_ICQ_","depression");
				LoadImage(path,"home","ST_ICQ_","home");
				LoadImage(path,"work","ST_ICQ_","working");

				LoadImage(path,"empty","INTF_","");
				LoadImage(path,"message","INTF_","");
				LoadImage(path,"settings","INTF_","");
				LoadImage(path,"contactlist","INTF_","");
				LoadImage(path,"info","INTF_","");
				LoadImage(path,"closewin","INTF_","");
				LoadImage(path,"paste","INTF_","");
				LoadImage(path,"adduin","INTF_","");
				LoadImage(path,"ok","INTF_","");
				LoadImage(path,"copy","INTF_","");
				LoadImage(path,"mchat_tray","INTF_","");

				return Global.Images.ImageList;
			}
			/// <summary>
			/// The tree is hidden while it is rebuilt and shown again after ForceRefreshItems. A
			/// contact with an empty group name goes at the root. Otherwise its group node is found
			/// or created by grouptag, so the first contact seen decides the group's caption.
			/// Setting settings_disablegroups puts every contact at the root.
			/// </summary>
			public void LoadList(Hashtable elems, fenlerenViewTree tn,bool HideOffline)
			{
				tn.Visible=false;
				int cnt=1;
				cControl=tn;
				cControl.Nodes.Clear();
				glist.Clear();
				clist.Clear();
				IDictionaryEnumerator CEnum=elems.GetEnumerator();

				while (CEnum.MoveNext()) 
				{
					ContactIFace ciface;
					ContactItem iLC=(ContactItem)CEnum.Value;
					GroupNode gN=null;

					if (iLC.group!="") 
					{
						gN=null;
						gN=(GroupNode)glist[iLC.grouptag];
						if (!ConfigParser.Instance.settings_disablegroups)
						{
							if (gN==null) 
							{
								gN=new GroupNode();
								gN.Text=iLC.group;
								gN.tn=new fenlerenViewTreeNode();
								gN.tn.Text=@"<b>"+iLC.group+@"</b>";
								gN.tn.IsGroup=true;
								gN.tn.Visible=true;
								gN.tn.ImageIndex=0;
								gN.gtag=(ulong)iLC.grouptag;
								gN.tn.Tag=(ulong)iLC.grouptag;
								tn.Nodes.Add(gN.tn);
								glist.Add(gN.gtag,gN);
							}
						}
						else gN=null;
					}
					if (iLC.iface==null) 
					{
						ciface=new ContactIFace();
					}
					else
						ciface=iLC.iface;

					ciface.cnt=cnt;
					cnt++;
					fenlerenViewTreeNode ntn=new fenlerenViewTreeNode();
					
					// The icon index is a per-protocol offset read from config (default 16) plus
					// the status's integer value. A contact's icoPrefix, when set, picks the
					// offset key instead of its protocol.
					int basecount=Convert.ToInt32(ConfigParser.Instance.ReadConfigValue("interface_status_"+iLC.pID+"_offset","16"));
					
					if (iLC.icoPrefix!=string.Empty)
						basecount=Convert.ToInt32(ConfigParser.Instance.ReadConfigValue("interface_status_"+iLC.icoPrefix+"_offset","16"));


					ntn.ImageIndex=basecount+(int)iLC.status;
					ntn.Tag=iLC;
					
					ciface.node=ntn;
					if (gN!=null) 
						ciface.group=gN.tn;
					else
						ciface.group=null;

					iLC.iface=ciface;

					ntn.Text=iLC.nickname;
					if (HideOffline) 
					{
						// With HideOffline set, only statuses whose integer value is above zero
						// stay visible.
						if ((int)iLC.status>0) ciface.Visible=true; else ciface.Visible=false;
					}
					else ciface.Visible=true;
					ntn.Visible=ciface.Visible;

					if (gN==null)  tn.Nodes.Add(ntn);
					else
						gN.tn.Add(ntn);
					clist.Add(ntn.GetHashCode(),iLC);
				}
				// All groups start collapsed once every contact has been placed.
				foreach (GroupNode val in glist.Values)
					val.tn.Collapsed=true;

				tn.ForceRefreshItems();
				tn.Visible=true;		
			}

			public void MoveToGroupMenuClick(object sender, EventArgs args)
			{
				// This relies on cControl having been set by LoadList. Only nodes whose Tag is a
				// ContactItem are moved, so group nodes are ignored.
				fenlerenViewTreeNode mn=cControl.SelectedNode;
				if (mn!=null)
				{
					if (mn.Tag.GetType()==typeof(ContactItem))
					{
						ContactItem ki=(ContactItem)mn.Tag;
						ulong grouptag=(sender as GSMenuItem).Tag;
						GroupNode gn=(GroupNode)glist[grouptag];
						fenlerenViewTreeNode gt=null;
						if (gn!=null)
						{
							gt=gn.tn;
							ki.grouptag=gn.gtag;
							fenlerenViewTreeNode prt=ki.iface.group;
							// The node is taken out of the tree's top-level Nodes and added under
							// the target group. The contact's group name, group tag and interface
							// group are then updated to match.
							cControl.Nodes.Remove(mn);
							gt.Add(mn);
							ki.group=gn.Text;
							ki.iface.group=gt;
							cControl.ForceRefreshItems();

							// A ContactsChanged message on the INTERNAL protocol is posted to
							// Global.NotifyQueue after the move.
							mChatProtocolStatusMessage msg=new mChatProtocolStatusMessage();
							msg.status=mChatProtocolState.ContactsChanged;
							msg.protocol=@"INTERNAL";
							Global.NotifyQueue.onProtocolNotify(msg);
						}
					}
				}
			}
		#endregion


		/// <summary>
		/// Writes every contact in cList as eight fields, in the order LoadContactsFromFile reads
		/// them. Semicolons are removed from nicknames so that the fields still split correctly. A
		/// contact that throws while being formatted is skipped, and if the file cannot be opened
		/// nothing is written.
		/// </summary>
		public void SaveContactsToFile(string filename)
		{
			string s=null;
			StreamWriter sw=null;
			try 
			{
				sw=new StreamWriter(filename,false,Encoding.GetEncoding(ConfigParser.Instance.settings_codepage));
			}
			catch 
			{
				return;
			}
			IDictionaryEnumerator CEnum=ConfigParser.Instance.cList.GetEnumerator();

			while (CEnum.MoveNext()) 
			{
				try 
				{
					ContactItem ki=(ContactItem)CEnum.Value;
					s=ki.group+@";"+ki.uin+@";"+((string)ki.nickname).Replace(";","")+@";"+ki.grouptag.ToString();
					if (ki.invList) 
						s+=@";"+@"1";
					else
						s+=@";"+@"0";
					s+=@";"+ki.ID.ToString();
					s+=@";"+ki.pID;
					s+=@";"+ki.PhoneNumber;
					sw.WriteLine(s);
				}
				catch {}
			}
			sw.Close();	
		}
	}
}
