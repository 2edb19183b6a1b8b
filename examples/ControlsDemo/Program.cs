// Example of the ZenlaVo controls: a contact tree loaded from a .cdb file (first argument, default
// contacts.cdb), a chat log with formatting and smileys, a message list, tabs and a text box, all
// inside an AutoResizePanel. Usage: ControlsDemo.exe [contacts.cdb]
using System;
using System.Drawing;
using System.Windows.Forms;
using ZenlaVo.Controls;
using ZenlaVo.Controls.fenlerenView;
using ZenlaVo.Core;

static class Program
{
	[STAThread]
	static void Main(string[] args)
	{
		Form form = new Form { Text = "ZenlaVo controls", ClientSize = new Size(480, 360) };
		AutoResizePanel panel = new AutoResizePanel { BackColor = Color.Gainsboro };
		form.Controls.Add(panel);
		panel.ResizeToParent = true;
		panel.Inset = 4;

		ConfigParser config = ConfigParser.Instance;
		new ContactList().LoadContactsFromFile(args.Length > 0 ? args[0] : config.settings_apppath + "contacts.cdb");
		fenlerenViewTree tree = new fenlerenViewTree(new Rectangle(0, 0, 150, 352), 16);
		panel.Controls.Add(tree);
		ContactList contacts = new ContactList();
		contacts.LoadList(config.cList, tree, false);
		foreach (GroupNode g in contacts.glist.Values) g.tn.Collapsed = false;
		tree.ForceRefreshItems();

		fenlerenTab tabs = new fenlerenTab { Bounds = new Rectangle(154, 0, 318, 180) };
		panel.Controls.Add(tabs);
		fenlerenTabItem chatTab = tabs.AddItem("Chat", Color.White);
		tabs.AddItem("Info", Color.White);

		fenlerenView log = new fenlerenView(new Rectangle(0, 0, 318, 150), true);
		// a blank strip stands in where no smiley images are installed
		log.Images = config.smileys ?? new Bitmap(16 * 27, 16);
		log.AddItem("<b>Bob</b> > Hello, <i>Alice</i> :)", 1, Color.Black, config.incomingColor);
		log.AddItem(":D <b>Alice</b> > Hi! ;)", 1, Color.Black, config.outgoingColor);
		chatTab.tabsheet.Controls.Add(log);

		fenlerenList list = new fenlerenList { Bounds = new Rectangle(154, 184, 318, 100) };
		panel.Controls.Add(list);
		list.AddItem("First message", Color.White);
		list.AddItem("Second message :)", Color.LightYellow);
		list.AddItem("Third message", Color.White);

		fenlerenTextBox box = new fenlerenTextBox { Bounds = new Rectangle(154, 290, 318, 60) };
		panel.Controls.Add(box);
		box.Text = "Type a message here";

		Application.Run(form);
	}
}
