/*
 * Exercises the custom Windows Forms controls: the message list, the chat log view, the contact
 * tree, the tabs and the growing text box. The Tree and View subclasses expose protected key,
 * mouse, paint and scroll bar members. Mouse reaches protected Control handlers through
 * reflection, so most checks run without a visible form. Show and Repaint put a control on a form
 * and pump messages, so that a painting error shows up as a disposed form.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using ZenlaVo.Controls;
using ZenlaVo.Controls.fenlerenView;
using ZenlaVo.Core;

namespace ZenlaVo.Tests
{
	// The controls
	public class ControlsTests
	{
		// shows the control in a form and lets Windows Forms paint it; Mono disposes a form
		// whose painting throws
		static Form Show(Control c)
		{
			Form f = new Form { ClientSize = new Size(320, 320) };
			f.Controls.Add(c);
			f.Show();
			// DoEvents lets the queued paint run before the check.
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
			/// <summary>
			/// Sends a key press and release through the protected handlers.
			/// </summary>
			public void Key(Keys k) { OnKeyDown(new KeyEventArgs(k)); OnKeyUp(new KeyEventArgs(k)); }
		}

		class View : fenlerenView
		{
			/// <summary>
			/// A blank image strip wide enough for 27 images of 16 pixels, so image blocks have a
			/// source to draw from.
			/// </summary>
			public View(Rectangle r) : base(r, true) { Images = new Bitmap(16 * 27, 16); }
			/// <summary>
			/// Exposes the view's scroll bar field.
			/// </summary>
			public VScrollBar Bar { get { return vs; } }
			/// <summary>
			/// Paints into an off-screen bitmap the size of the view, with no form.
			/// </summary>
			public void PaintNow() { OnPaint(new PaintEventArgs(Graphics.FromImage(new Bitmap(Width, Height)), ClientRectangle)); }
			public void ClickAt(int x, int y)
			{
				OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
				OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
			}
		}

		// a click that Windows Forms delivers to the control
		static void Mouse(Control c, string handler)
		{
			// OnMouseDown and OnMouseUp are protected on Control, so they are called through
			// reflection; the click lands at (5, 5).
			MethodInfo m = typeof(Control).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance);
			m.Invoke(c, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0) });
		}

		static string Texts(fenlerenView log, int from)
		{
			string texts = "";
			// Each block's trimmed text is prefixed with "|", so an empty block shows as "||". For
			// example, the blocks "abc", "" and "def" give "|abc||def".
			for (int i = from; i < log.blocks.Count; i++) texts += "|" + log.blocks[i].Text.Trim();
			return texts;
		}

		[Fact]
		public void MessageList()
		{
			fenlerenList list = new fenlerenList { Bounds = new Rectangle(0, 0, 200, 300) };
			Form f = Show(list);
			// Clicking a list that has no items must not throw.
			Mouse(list.Messages.contents, "OnMouseDown");
			Mouse(list.Messages.contents, "OnMouseUp");
			fenlerenListItem a = list.AddItem("first", Color.White);
			fenlerenListItem b = list.AddItem("second :)", Color.White);
			fenlerenListItem c = list.AddItem("third", Color.White);
			Assert.Equal(3, list.ItemsCount());
			int height = list.Messages.contents.Height, bTop = b.LCoord.Y, cTop = c.LCoord.Y;
			// Removing the first item moves each later item up by that item's height and shrinks
			// the contents by the same amount.
			list.RemoveItem(0);
			Assert.Equal(bTop - a.Height, b.LCoord.Y);
			Assert.Equal(cTop - a.Height, c.LCoord.Y);
			Assert.Equal(height - a.Height, list.Messages.contents.Height);
			Repaint(f);
			list.AddItem("fourth", Color.White);

			// Setting Selected marks the item; setting it to null clears the mark on the item that
			// had it.
			list.Selected = c;
			Assert.True(c.selected);
			list.Selected = null;
			Assert.Null(list.Selected);
			Assert.False(c.selected);

			// an empty line adds a line of height
			Assert.True(list.AddItem("one\n\ntwo", Color.White).Height > list.AddItem("one\ntwo", Color.White).Height);
			f.Close();
		}

		[Fact]
		public void ChatLogLinesAndSmileys()
		{
			fenlerenView log = new fenlerenView(new Rectangle(0, 0, 300, 200), true);
			log.Images = new Bitmap(16 * 27, 16);
			log.AddItem("line <b>one</b>", 1, Color.Black, Color.White);
			// Offsets of the first two blocks, kept to check that adding a later item does not lay
			// out earlier blocks again.
			int first = log.blocks[0].HOffset + log.blocks[1].HOffset;
			Assert.True(first > 0);
			log.AddItem(":) line two", 1, Color.Black, Color.White);
			Assert.Equal(first, log.blocks[0].HOffset + log.blocks[1].HOffset);
			// The leading ":)" of the second item becomes an image block at index 2.
			Assert.Equal(fenlerenViewBlockType.Image, log.blocks[2].Type);

			int n = log.blocks.Count;
			log.AddItem(":) abc\r\ndef", 1, Color.Black, Color.White);
			log.AddItem(":) ab\r\n", 1, Color.Black, Color.White);
			// The line break splits "abc" and "def" into separate blocks, and a trailing "\r\n"
			// adds no empty block after "ab".
			Assert.Equal("|:)|abc|def|:)|ab", Texts(log, n));
			Show(log).Close();

			// a blank line stays; the word after a break inside a word stays apart from the next one
			n = log.blocks.Count;
			log.AddItem("abc\r\n\r\ndef", 1, Color.Black, Color.White);
			Assert.Equal("|abc||def", Texts(log, n));
			n = log.blocks.Count;
			log.AddItem("abc\r\ndef ghi", 0, Color.Black, Color.White);
			Assert.Equal("|abc|def ghi", Texts(log, n));
		}

		[Fact]
		public void ChatLogWrapsLongWordsAndLines()
		{
			View log = new View(new Rectangle(0, 0, 300, 200));
			string line = "";
			// Eight copies of "abcd " give 40 characters; together with the final "abcd", they
			// fill the line before the break.
			for (int i = 0; i < 8; i++) line += "abcd ";
			string word = new string('w', 200);
			// after a line break a long word gets the whole line, in both templates
			for (int t = 0; t < 2; t++)
			{
				int n = log.blocks.Count;
				log.AddItem(line + "abcd\r\n " + word, t, Color.Black, Color.White);
				// Block n+1 holds the first piece of the 200-character word. A length over 20
				// characters shows the word was not squeezed into a short remainder; Texts lists
				// the blocks if the check fails.
				Assert.True(log.blocks[n + 1].Text.Trim().Length > 20, Texts(log, n));
			}
		}

		[Fact]
		public void ChatLogPaintsClicksAndReleases()
		{
			View log = new View(new Rectangle(10, 20, 300, 100));
			for (int i = 0; i < 30; i++) log.AddItem("line " + i, 0, Color.Black, Color.White);
			// Thirty lines do not fit in 100 pixels, so the scroll bar appears.
			Assert.True(log.Bar.Visible);
			log.Bar.Value = 5;
			log.PaintNow();
			fenlerenViewClickData clicked = null;
			log.BlockClick += delegate(object s, fenlerenViewClickData d) { clicked = d; };
			int doubles = 0;
			log.OnDoubleClick += delegate { doubles++; };
			log.ClickAt(20, 5);
			Assert.Same(log.blocks[clicked.BlockID], clicked.block);
			Assert.Equal("line 5", clicked.block.Text.Trim());
			// Two single clicks at the same point count as one double click: none after the first
			// click, one after the second.
			log.ClickAt(200, 80);
			Assert.Equal(0, doubles);
			log.ClickAt(200, 80);
			Assert.Equal(1, doubles);

			// Changing the scroll bar width must not move the control.
			log.ScrollBarWidth = 20;
			Assert.Equal(new Point(10, 20), log.Location);

			string many = "";
			// 600 bold words give more than 512 blocks, and painting must cope with that many.
			for (int i = 0; i < 600; i++) many += "<b>a</b> ";
			View tall = new View(new Rectangle(0, 0, 300, 2000));
			tall.AddItem(many, 0, Color.Black, Color.White);
			Assert.True(tall.blocks.Count > 512);
			tall.PaintNow();

			fenlerenView plain = new fenlerenView { Bounds = new Rectangle(0, 0, 200, 100) };
			plain.AddItem("plain", 0, Color.Black, Color.White);
			Show(plain).Close();
			// finalizing a view that never got its buffers
			fenlerenView unpainted = new fenlerenView();
			// Finalize is protected, so it is called through reflection. SuppressFinalize stops
			// the garbage collector from running it a second time.
			typeof(fenlerenView).GetMethod("Finalize", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(unpainted, null);
			GC.SuppressFinalize(unpainted);
		}

		[Fact]
		public void ContactTree()
		{
			Tree tree = new Tree();
			// Groups are added out of name order, each with one contact.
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
			// Groups are sorted by name, each followed by its contact, and the contact outside any
			// group comes after all groups.
			Assert.Equal("Alpha;Alpha contact;Friends;Friends contact;Work;Work contact;Zeta;Zeta contact;Root contact;", order);

			tree.SelectedNode = root;
			// Space on a contact outside any group leaves the selection unchanged. Nodes[1] is the
			// contact of group Alpha and has no children.
			tree.Key(Keys.Space);
			Assert.Same(root, tree.SelectedNode);
			Assert.Equal(0, tree.Nodes[1].VisibleChildCount);
			tree.SelectedNode = tree.Nodes[1];
			// Space on a contact inside a group collapses that group and selects it.
			tree.Key(Keys.Space);
			Assert.True(tree.Nodes[0].Collapsed);
			Assert.Same(tree.Nodes[0], tree.SelectedNode);

			// after Space the arrows move from the group
			tree.SelectedNode = tree.Nodes[3];
			// Nodes[3] is the contact of Friends. Space collapses Friends and selects it, and Up
			// then reaches Alpha, because Alpha's contact is hidden while Alpha is collapsed.
			tree.Key(Keys.Space);
			tree.Key(Keys.Up);
			Assert.Same(tree.Nodes[0], tree.SelectedNode);

			// a disposed tree view leaves the message filters
			new gsTreeView().Dispose();
			Show(new Panel()).Close();
		}

		[Fact]
		public void ContactTreeColumns()
		{
			fenlerenViewTree tree = new fenlerenViewTree();
			fenlerenViewTreeNode g = new fenlerenViewTreeNode { Text = "G", IsGroup = true };
			tree.Nodes.Add(g);
			fenlerenViewTreeNode[] n = new fenlerenViewTreeNode[6];
			string[] names = { "Ann", "Bob", "Cid", "Dan", "*IMG", "*IMG0,0 *IMG0,0 *IMG0,0 *IMG0,0 *IMG0,0 abc" };
			for (int i = 0; i < 6; i++) g.Add(n[i] = new fenlerenViewTreeNode { Text = names[i] });
			n[3].Visible = false;
			// Lays out the nodes so that their blocks exist.
			tree.ForceRefreshItems();
			// the indented pair lies side by side, the hidden last node is not laid out
			Rectangle annEnd = n[0].blocks[n[0].blocks.Count - 1].ClientRectangle;
			// The first block of n[1] starts at or after the right edge of the last block of n[0],
			// so the two share a row.
			Assert.True(n[1].blocks[0].ClientRectangle.Left >= annEnd.Right);
			Assert.True(n[2].blocks.Count > 0);
			// n[3] is hidden, so it gets no blocks.
			Assert.Equal(0, n[3].blocks.Count);
		}

		[Fact]
		public void Tabs()
		{
			fenlerenTab tabs = new fenlerenTab { Bounds = new Rectangle(0, 0, 300, 200) };
			Form f = Show(tabs);
			// Messages is a private field, read through reflection to reach the strip that
			// receives clicks.
			Control strip = ((fenlerenTabAutoScrollPanel)typeof(fenlerenTab).GetField("Messages", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(tabs)).contents;
			Mouse(strip, "OnMouseDown");
			Mouse(strip, "OnMouseUp");
			fenlerenTabItem one = tabs.AddItem("One", Color.White);
			fenlerenTabItem two = tabs.AddItem("Two", Color.White);
			Repaint(f);
			// The first tab added becomes selected, and its sheet is added to the control.
			Assert.Same(one, tabs.Selected);
			Assert.True(tabs.Controls.Contains(one.tabsheet));
			// Removing the selected tab selects the next one and removes the old tab's sheet;
			// removing the last tab leaves nothing selected.
			tabs.RemoveItem(0);
			Assert.Same(two, tabs.Selected);
			Assert.False(tabs.Controls.Contains(one.tabsheet));
			Assert.True(tabs.Controls.Contains(two.tabsheet));
			Repaint(f);
			tabs.RemoveItem(0);
			Assert.Null(tabs.Selected);
			Assert.False(tabs.Controls.Contains(two.tabsheet));
			Repaint(f);
			f.Close();

			fenlerenTabItem item = new fenlerenTabItem("x") { Text = "Three" };
			fenlerenBitmap icons = new fenlerenBitmap { ImageData = new Bitmap(160, 16) };
			// A 160-by-16 strip at size 16 holds 10 icons.
			icons.ImageSize = 16;
			item.TabIcons = icons;
			item.ImageIndex = 0;
			int width = item.Width;
			item.ImageIndex = -1;
			Assert.Equal(-1, item.ImageIndex);
			// Dropping the icon narrows the tab by exactly the icon size, 16 pixels.
			Assert.Equal(width - 16, item.Width);

			fenlerenTabPanelEx panel = new fenlerenTabPanelEx();
			panel.Add(item);
			Mouse(panel, "OnMouseDown");
			// A mouse down at (5, 5) on the panel selects the item there.
			Assert.Same(item, panel.selected);
		}

		[Fact]
		public void TextBoxGrowsWithText()
		{
			fenlerenTextBox box = new fenlerenTextBox { Width = 120 };
			box.Text = "short";
			int one = box.Height;
			box.Text = "a much longer text that cannot fit on one line of this box";
			// The height grows when the text wraps within the 120-pixel width, and again when a
			// blank line is added.
			Assert.True(box.Height > one);
			box.Text = "a\nb";
			int two = box.Height;
			box.Text = "a\n\nb";
			Assert.True(box.Height > two);
			AutoResizePanel panel = new AutoResizePanel { Inset = 5, ResizeToParent = true };
			Form f = new Form { ClientSize = new Size(200, 100) };
			f.Controls.Add(panel);
			// An inset of 5 on each side of a 200-by-100 client area gives 190 by 90 at (5, 5).
			Assert.Equal(new Rectangle(5, 5, 190, 90), panel.Bounds);
		}
	}
}
