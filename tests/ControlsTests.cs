using System;
using System.Drawing;
using System.Windows.Forms;
using Xunit;
using ZenlaVo.Controls;
using ZenlaVo.Controls.fenlerenView;
using ZenlaVo.Core;

namespace ZenlaVo.Tests
{
	// Job 23: the controls
	public class ControlsTests
	{
		// shows the control in a form and lets Windows Forms paint it; Mono disposes a form
		// whose painting throws
		static Form Show(Control c)
		{
			Form f = new Form { ClientSize = new Size(320, 320) };
			f.Controls.Add(c);
			f.Show();
			Application.DoEvents();
			Assert.False(f.IsDisposed);
			return f;
		}

		static void Repaint(Form f)
		{
			f.Refresh();
			Application.DoEvents();
			Assert.False(f.IsDisposed);
		}

		class Tree : fenlerenViewTree
		{
			public void Key(Keys k) { OnKeyDown(new KeyEventArgs(k)); OnKeyUp(new KeyEventArgs(k)); }
		}

		[Fact]
		public void MessageList()
		{
			fenlerenList list = new fenlerenList { Bounds = new Rectangle(0, 0, 200, 300) };
			Form f = Show(list);
			fenlerenListItem a = list.AddItem("first", Color.White);
			fenlerenListItem b = list.AddItem("second :)", Color.White);
			fenlerenListItem c = list.AddItem("third", Color.White);
			Assert.Equal(3, list.ItemsCount());
			int height = list.Messages.contents.Height, bTop = b.LCoord.Y, cTop = c.LCoord.Y;
			list.RemoveItem(0);
			Assert.Equal(bTop - a.Height, b.LCoord.Y);
			Assert.Equal(cTop - a.Height, c.LCoord.Y);
			Assert.Equal(height - a.Height, list.Messages.contents.Height);
			Repaint(f);
			list.AddItem("fourth", Color.White);

			list.Selected = c;
			Assert.True(c.selected);
			list.Selected = null;
			Assert.Null(list.Selected);
			Assert.False(c.selected);
			f.Close();
		}

		[Fact]
		public void ChatLogLinesAndSmileys()
		{
			fenlerenView log = new fenlerenView(new Rectangle(0, 0, 300, 200), true);
			log.Images = new Bitmap(16 * 27, 16);
			log.AddItem("line <b>one</b>", 1, Color.Black, Color.White);
			int first = log.blocks[0].HOffset + log.blocks[1].HOffset;
			Assert.True(first > 0);
			log.AddItem(":) line two", 1, Color.Black, Color.White);
			Assert.Equal(first, log.blocks[0].HOffset + log.blocks[1].HOffset);
			Assert.Equal(fenlerenViewBlockType.Image, log.blocks[2].Type);

			int n = log.blocks.Count;
			log.AddItem(":) abc\r\ndef", 1, Color.Black, Color.White);
			log.AddItem(":) ab\r\n", 1, Color.Black, Color.White);
			string texts = "";
			for (int i = n; i < log.blocks.Count; i++) texts += "|" + log.blocks[i].Text.Trim();
			Assert.Equal("|:)|abc|def|:)|ab", texts);
			Show(log).Close();
		}

		[Fact]
		public void ContactTree()
		{
			Tree tree = new Tree();
			foreach (string g in new[] { "Work", "Friends", "Zeta", "Alpha" })
			{
				fenlerenViewTreeNode gn = new fenlerenViewTreeNode { Text = g, IsGroup = true };
				tree.Nodes.Add(gn);
				gn.Add(new fenlerenViewTreeNode { Text = g + " contact" });
			}
			fenlerenViewTreeNode root = new fenlerenViewTreeNode { Text = "Root contact" };
			tree.Nodes.Add(root);
			string order = "";
			for (int i = 0; i < tree.Nodes.Count; i++) order += tree.Nodes[i].Text + ";";
			Assert.Equal("Alpha;Alpha contact;Friends;Friends contact;Work;Work contact;Zeta;Zeta contact;Root contact;", order);

			tree.SelectedNode = root;
			tree.Key(Keys.Space);
			Assert.Same(root, tree.SelectedNode);
			tree.SelectedNode = tree.Nodes[1];
			tree.Key(Keys.Space);
			Assert.True(tree.Nodes[0].Collapsed);
			Assert.Same(tree.Nodes[0], tree.SelectedNode);
		}

		[Fact]
		public void Tabs()
		{
			fenlerenTab tabs = new fenlerenTab { Bounds = new Rectangle(0, 0, 300, 200) };
			Form f = Show(tabs);
			fenlerenTabItem one = tabs.AddItem("One", Color.White);
			fenlerenTabItem two = tabs.AddItem("Two", Color.White);
			Repaint(f);
			Assert.Same(one, tabs.Selected);
			Assert.True(tabs.Controls.Contains(one.tabsheet));
			tabs.RemoveItem(0);
			Assert.Same(two, tabs.Selected);
			Assert.False(tabs.Controls.Contains(one.tabsheet));
			Assert.True(tabs.Controls.Contains(two.tabsheet));
			Repaint(f);
			f.Close();
		}

		[Fact]
		public void TextBoxGrowsWithText()
		{
			fenlerenTextBox box = new fenlerenTextBox { Width = 120 };
			box.Text = "short";
			int one = box.Height;
			box.Text = "a much longer text that cannot fit on one line of this box";
			Assert.True(box.Height > one);
			AutoResizePanel panel = new AutoResizePanel { Inset = 5, ResizeToParent = true };
			Form f = new Form { ClientSize = new Size(200, 100) };
			f.Controls.Add(panel);
			Assert.Equal(new Rectangle(5, 5, 190, 90), panel.Bounds);
		}
	}
}
