/*
 * Hosts a scrollable, keyboard-navigable list of message items inside an AutoScrollPanel, whose
 * inner contents panel holds the items and draws the selection. Items are sized and appended
 * through Add or AddItem, which can also scroll to the bottom. Selection is tracked twice: in the
 * selected field and in the contents panel's own selected item. Most handlers change the items'
 * selected flags on both sides and then invalidate the contents panel. Focus changes, arrow or A/Z
 * keys, and clicks on the contents panel all move or clear the selection, and an item can open an
 * editable TextBox over itself.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace ZenlaVo.Controls
{
	public class fenlerenList:Control
	{	
		#region Fields
		/// <summary>
		/// Backing delegate for ChangeSelected; it is raised only by keyboard moves in OnKeyDown.
		/// </summary>
		event EventHandler p = null;

		Pen dgPen;//darkgray
		Font font;
		Pen gPen;//gray

		public ImageList imageList = null;

		ImageResolver imgResolver = new ImageResolver();
		public AutoScrollPanel Messages;
		/// <summary>
		/// Set again on every focus loss; Selected_Changed reads it to show the first selection
		/// that arrives afterwards as unselected.
		/// </summary>
		bool notfocused = true;

		bool scrollToEnd = true;   // list auto scroll to end

		fenlerenListItem selected;
		public bool SelectedAsMemo = false;
		TextBox tbMemo;
		#endregion

		#region Events
		public event EventHandler ChangeSelected
		{
			add{p+=value;}
			remove{p-=value;}
		}
		#endregion

		#region Constructors / Destructors
		public fenlerenList()
		{
			font = new Font(FontFamily.GenericSansSerif, 8f, FontStyle.Regular);
			gPen = new Pen(Color.Gray);
			dgPen = new Pen(Color.DarkGray);

			Messages = new AutoScrollPanel();
			Messages.Click += new EventHandler(Messages_Click);
															   
			Messages.contents.MouseDown += new MouseEventHandler(SelectLine_MouseDown);
			Messages.contents.MouseUp += new MouseEventHandler(SelectLine_MouseUp);
			Messages.contents.Click += new EventHandler(SelectLine_Click);

			Messages.contents.SelectedChanged+=new PanelEx.SelectedHandler(Selected_Changed);
			Messages.Parent = this;
			Messages.ResizeToParent =true;
			Messages.Inset = 1;
			this.scrollToEnd = true;
		}
		protected override void Dispose(bool disposing)
		{
			font.Dispose();
			gPen.Dispose();
			dgPen.Dispose();
			base.Dispose(disposing);
		}
		#endregion
		#region Properties
		public int ScrollBarWidth
		{
			get{return Messages.vs.Width;}
			set{Messages.vs.Width = value;}
		}
		/// <summary>
		/// Out-of-range indexes, negative or past the end, return null instead of throwing.
		/// </summary>
		public fenlerenListItem this[int index]
		{
			get
			{
				if (index>Messages.contents.collection.Count - 1 || index<0)
					return null;
				else
					return (fenlerenListItem)Messages.contents.collection[index];
			}
		}
		public int ItemsCount()
		{
			return Messages.contents.collection.Count;
		}

		public override Color BackColor
		{
			get{return base.BackColor;}
			set
			{
				base.BackColor=value;
				Messages.BackColor = value;
			}
		}
		public override Font Font {
			get {
				return font;
			}
			set {
				font = value;
			}
		}

		/// <summary>
		/// The local field and the contents panel's selected item are updated together, so both
		/// agree on which item is highlighted. Setting null while an item is selected clears its
		/// flags and stops before marking anything. Setting the current item again just re-marks it
		/// as selected.
		/// </summary>
		public fenlerenListItem Selected
		{
			get{return selected;}
			set
			{
				if (selected == null && value != null)
				{
					selected = value;
					selected.selected = true;
					Messages.contents.selected = value;
					Messages.contents.selected.selected = true;
				}
				else if (selected != value)
				{
					selected.selected = false;
					Messages.contents.selected.selected = false;
					Messages.contents.Invalidate();
					selected = value;
					Messages.contents.selected = value;
					if (value == null) return;
					selected.selected = true;
					Messages.contents.selected.selected = true;
				}
				else if ((selected != null)&&(selected == value))
				{
					selected.selected = true;
					Messages.contents.selected.selected = true;
				}
			}
		}
		public bool ScrollToEnd
		{
			get{return scrollToEnd;}
			set{scrollToEnd = value;}
		}
		public Color SelectionColor
		{
			get
			{
				return Messages.contents.selectioncolor;
			}
			set
			{
				Messages.contents.selectioncolor = value;
			}
		}
		/// <summary>
		/// Prefers the selected text of the memo box; if reading it throws, for example because
		/// tbMemo is still null when no memo has been opened, the selected item's own text is
		/// returned.
		/// </summary>
		public override string Text
		{
			get
			{
				if(selected == null)
					return "";
				string ret;
				try
				{
					ret = tbMemo.SelectedText;
				}
				catch
				{
					ret = selected.Text;
				}
				return ret;
			}
		}

		#endregion
		#region Methods
		/// <summary>
		/// Example: vs.Maximum 500 and Messages.Height 120 put the scroll value at 380. A Maximum
		/// no greater than the height leaves the value unchanged. With Focus set and an empty list,
		/// this[-1] yields null, so the selection is cleared.
		/// </summary>
		public void ForceScrollToEnd(bool Focus)
		{
			int maxValue = Messages.vs.Maximum - Messages.Height;
			if(maxValue > 0)
				Messages.vs.Value = maxValue;
			if(Focus)
			{
				this.Focus();
				Selected = this[ItemsCount()-1];
			}
		}
		/// <summary>
		/// Scrolls down just far enough that the item's bottom edge is visible. Example: LCoord.Y
		/// 100, Inset 1, contents.Top -50, item height 20 gives 72; with a control height of 60 the
		/// scroll value grows by 12.
		/// </summary>
		void LineDown(fenlerenListItem item)
		{
			int nShift = item.LCoord.Y + 2*Messages.Inset + Messages.contents.Top + item.Height;
			if(nShift > Height)
			{
				nShift-=Height;
				Messages.vs.Value+=nShift;
			}
		}
		public int GetIndex(fenlerenListItem item)
		{
			if(Messages.contents.collection.Contains(item))
				return Messages.contents.collection.IndexOf(item);
			else
				return -1;
		}
		/// <summary>
		/// Example: LCoord.Y 30 with contents.Top -50 gives -20, so the scroll value drops by 20 to
		/// bring the item's top into view.
		/// </summary>
		void LineUp(fenlerenListItem item)
		{
			int nShift = item.LCoord.Y + Messages.contents.Top;
			if(nShift<0)
				Messages.vs.Value+=nShift;
		}
		public AutoScrollPanel Add(fenlerenListItem fenlerenItem)
		{
			fenlerenItem.EventAsMemo+=new fenlerenListItem.MemoHandler(Memo);
			// Convert.ToByte turns the scrollbar's visibility into 1 or 0. With a panel width of
			// 200 and a visible 16-pixel bar the item gets 182; with the bar hidden it gets 200.
			fenlerenItem.Width = Messages.Width - Convert.ToByte(Messages.vs.Visible) * (Messages.vs.Width+2);
			// The text is prepared and the height computed before Messages.Add, because the height
			// depends on the width set just above.
			fenlerenItem.PrepareText();
			fenlerenItem.CalculateHeight();
			Messages.Add(fenlerenItem);
			if(scrollToEnd)
			{
				int maxValue = Messages.vs.Maximum - Messages.Height;
				if(maxValue >0)
					Messages.vs.Value = maxValue;
			}
			return Messages;
		}
		public fenlerenListItem AddItem(string text, Color color)
		{
			fenlerenListItem item = new fenlerenListItem(text);
			item.imageList = this.imageList;
			item.BackColor = color;
			item.Font = this.Font;
			item.Parent = this;
			Add(item);
			return item;
		}
		/// <summary>
		/// The index must name an existing item. Later items are moved up by the removed item's
		/// height; for example, with height 20, items at Y 40 and 60 move to 20 and 40. The content
		/// height and scroll maximum shrink by the same amount.
		/// </summary>
		public void RemoveItem(int index)
		{
			fenlerenListItem tlp = this[index];
			int nHeight = tlp.Height;
			Messages.contents.collection.Remove(tlp);
			for(int i=index;i<Messages.contents.collection.Count;i++)
			{
				int p = this[i].LCoord.Y - nHeight;
				this[i].LCoord = new Point(this[i].LCoord.X, p);
			}
			Messages.contents.Height -= nHeight;
			Messages.vs.Maximum -= nHeight;
		}
		
		/// <summary>
		/// On gaining focus, the last item is selected if nothing is selected yet. Otherwise the
		/// selection flags are restored, since OnLostFocus cleared them.
		/// </summary>
		protected override void OnGotFocus(EventArgs e)
		{
			if (ItemsCount() > 0)
			{
				if(Selected == null)
					this.Selected = this[ItemsCount()-1];
				else
				{
					selected.selected = true;
					Messages.contents.selected.selected = true;
				}

			}
			Messages.contents.Invalidate();
			base.OnGotFocus (e);
		}
		/// <summary>
		/// Down or Z moves to the next item and Up or A to the previous one. Each move then scrolls
		/// the item into view and raises ChangeSelected. No move and no event happen at either end
		/// of the list or when nothing is selected.
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			if(selected != null)
			{
				int position;
				switch(e.KeyCode)
				{
					case Keys.Down:
					case Keys.Z:
						position = GetIndex(selected);
						if(position < Messages.contents.collection.Count-1)
						{
							Selected = this[position+1];
							this.LineDown(selected);
							if(p != null)
								p(this, new EventArgs());
						}
						break;
					case Keys.Up:
					case Keys.A:
						position = GetIndex(selected);
						if(position > 0)
						{
							Selected = this[position-1];
							this.LineUp(selected);
							if(p != null)
								p(this, new EventArgs());
						}
						break;
					case Keys.Right:
						break;
					default:
						break;
				}
			}

			Messages.contents.Invalidate();
			base.OnKeyDown (e);
		}

		protected override void OnLostFocus(EventArgs e)
		{
			if(selected!=null)
			{
				selected.selected=false;
				Messages.contents.selected.selected=false;
				this.Messages.contents.Invalidate();
			}
			notfocused = true;
			base.OnLostFocus (e);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown (e);
		}


		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp (e);
		}



		/// <summary>
		/// Only the field is cleared here; the item's flags and the contents panel's selection are
		/// left as they were.
		/// </summary>
		protected override void OnParentChanged(EventArgs e)
		{
			this.selected = null;
			base.OnParentChanged (e);
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize (e);
			// Lays the items out again at the new size.
			Messages.UpdateItems();
			this.Invalidate();
		}

		/// <summary>
		/// These click handlers forward clicks on the panel and its contents to the base OnClick,
		/// so this control's own Click event fires for them.
		/// </summary>
		private void Messages_Click(object sender, EventArgs e)
		{
			base.OnClick (e);
		}
		
		protected override void OnClick(EventArgs e)
		{
			base.OnClick (e);
		}
		private void SelectLine_Click(object sender, EventArgs e)
		{
			base.OnClick (e);
		}

		/// <summary>
		/// Forwards the contents panel's mouse events as this control's own, with the scroll value
		/// subtracted from Y. The click count is fixed at 1 and the wheel delta at 0.
		/// </summary>
		private void SelectLine_MouseDown(object sender, MouseEventArgs e)
		{
			MouseEventArgs args = new MouseEventArgs(e.Button, 1, e.X, e.Y-Messages.vs.Value, 0);
			OnMouseDown(args);
		}
		private void SelectLine_MouseUp(object sender, MouseEventArgs e)
		{
			MouseEventArgs args = new MouseEventArgs(e.Button, 1, e.X, e.Y-Messages.vs.Value, 0);
			OnMouseUp(args);
		}

		#endregion
		/// <summary>
		/// Fired by the contents panel when an item's selection changes. The previous item is
		/// cleared and the sender takes the state carried by the event. Because notfocused is true
		/// after a focus loss, the first such change afterwards is shown unselected, and the flag
		/// is reset.
		/// </summary>
		private void Selected_Changed(object sender, PanelEx.SelectedEventArgs e)
		{
			fenlerenListItem Sender=(fenlerenListItem)sender;
			if(selected!=null)selected.selected=false;
			selected=Sender;
			selected.selected=e.selected;

			if ((selected==Sender)&(notfocused))
			{
				selected.selected = false;
				notfocused = false;
			}
		}

		#region fenlerenListItem NOTICE EVENTS
		/// <summary>
		/// Raised by an item through EventAsMemo: a multiline TextBox with the item's font, text
		/// and size is placed on the contents panel at the item's LCoord and focused.
		/// SelectedAsMemo stays true until the box loses focus and tb_lostfocus disposes it.
		/// </summary>
		void Memo(object sender, EventArgs e)
		{
			fenlerenListItem item = (fenlerenListItem)sender;
			tbMemo = new TextBox();
			tbMemo.Font = item.Font;
			tbMemo.Multiline = true;
			tbMemo.AcceptsReturn = true;
			tbMemo.AcceptsTab = true;
			tbMemo.Text = item.Text;
			tbMemo.Size = item.Size;
			Point loc = item.LCoord;
			tbMemo.Parent = this.Messages.contents;
			tbMemo.Location = loc;
			tbMemo.Show();
			tbMemo.Focus();
			
			tbMemo.LostFocus+=new EventHandler(tb_lostfocus);
			SelectedAsMemo = true;
		}
		void tb_lostfocus(object sender, EventArgs e)
		{
			((TextBox)sender).Dispose();
			SelectedAsMemo = false;
		}
		#endregion
	}
}
