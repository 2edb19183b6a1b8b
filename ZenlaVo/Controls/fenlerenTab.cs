/*
 * Implements a tab control. Tab headers are fenlerenTabItem objects in a horizontal strip,
 * Messages, whose contents panel holds the item collection; the selected item's tabsheet panel is
 * added to this control as the page above the strip. Selection is tracked in three places:
 * selected, Messages.contents.selected and each item's selected flag. The Selected setter,
 * Selected_Changed and RemoveItem update these together and raise BeforeSelectedIndexChanged and
 * SelectedIndexChanged. Items hold x-positions in LCoord; adding, resizing and removing items
 * shift the later items and change the contents width and Messages.vs.Maximum by the same amount.
 * Messages.vs.Value serves as the strip's horizontal offset.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ZenlaVo.Core;

namespace ZenlaVo.Controls
{
	/// <summary>
	/// Tab-Panel Class in ICQ:mChat Style
	/// </summary>
	public class fenlerenTab : System.Windows.Forms.Control
	{
		public event SelectedHandler BeforeSelectedIndexChanged;
		public event SelectedHandler SelectedIndexChanged;
		
		/// <summary>
		/// Strip holding the tab headers; every index used in this class refers to the collection
		/// in its contents panel.
		/// </summary>
		private fenlerenTabAutoScrollPanel	Messages;
		/// <summary>
		/// The current item, kept in step with Messages.contents.selected and the items' selected
		/// flags.
		/// </summary>
		private fenlerenTabItem				selected;
		/// <summary>
		/// When set, Add moves the offset to the end after each new item.
		/// </summary>
		private bool					scrollToEnd;
		
		/// <summary>
		/// Null until Memo first runs; the Text getter falls back to the selected item's text when
		/// reading this throws.
		/// </summary>
		private TextBox					tbMemo = null;
		
		public	 object					Tag		= null;
		private	 fenlerenBitmap				_TabIcons;

		private Font					font = new Font(FontFamily.GenericSansSerif, (float)8, FontStyle.Regular); 
		private Pen						bPen = new Pen(Color.Black);

		public fenlerenTab()
		{

			Messages = new fenlerenTabAutoScrollPanel();
			Messages.Click += new EventHandler(Messages_Click);
			Messages.contents.MouseDown += new MouseEventHandler(SelectLine_MouseDown);
			Messages.contents.MouseUp += new MouseEventHandler(SelectLine_MouseUp);
			Messages.contents.Click += new EventHandler(SelectLine_Click);
			Messages.contents.SelectedChanged += new fenlerenTabPanelEx.SelectedHandler(Selected_Changed);
			BackColor = System.Drawing.SystemColors.ScrollBar;
			Messages.BackColor = BackColor;

			Messages.Parent = this;

			Messages.Inset = 0;
			scrollToEnd = false;

		}

		protected override void Dispose(bool disposing)
		{
			// Releases the font and pen created in the field initialisers; a Font assigned through
			// the Font property replaces the field and is disposed here as well.
			if (disposing) { font.Dispose(); bPen.Dispose(); }
			base.Dispose(disposing);
		}

		~fenlerenTab()
		{
		}

		public fenlerenTabAutoScrollPanel Add(fenlerenTabItem fenlerenItem)
		{
			// Subscribes to the item's memo, refresh and resize events; the item then gets the
			// shared icons and measures its text before it is placed in the strip.
			fenlerenItem.EventAsMemo += new fenlerenTabItem.MemoHandler(Memo);
			fenlerenItem.RefreshItem += new fenlerenTabItem.RefreshItemHandler(fenlerenItem_RefreshItem);
			fenlerenItem.ItemResized += new fenlerenTabItem.ItemResizedHandler(fenlerenItem_ItemResized);
			fenlerenItem.Width = 50;
			fenlerenItem.TabIcons = this._TabIcons;
			fenlerenItem.PrepareText();
			fenlerenItem.CalculateWidth();
			fenlerenItem.imageindex = -1;
			Messages.Add(fenlerenItem);
			Messages.CheckScrollBars();
			// The page is sized to the area above the strip; for example a 300x200 control with a
			// 20-pixel strip gives a 300x180 page.
			fenlerenItem.tabsheet.Size = new System.Drawing.Size(Width, Height - Messages.contents.Height);
			fenlerenItem.tabsheet.Location = new System.Drawing.Point(0, 0);
			fenlerenItem.tabsheet.BackColor = Messages.contents.selectioncolor;
			if (scrollToEnd)
			{
				// Maximum minus the strip width is the largest useful offset; with Maximum 500 and
				// width 300 the offset becomes 200, and nothing changes when everything fits.
				int max = Messages.vs.Maximum - Messages.Width;
				if (max > 0)
				{
					Messages.vs.Value = max;
				}
			}
			return Messages;
		}

		public fenlerenTabItem AddItem(string text, Color color)
		{
			fenlerenTabItem Item = new fenlerenTabItem(text);
			this.Add(Item);
			Item.Font = Font;
			Item.BackColor = color;
			// The first item added becomes selected automatically.
			if (Messages.contents.collection.Count == 1)
			{
				SelectedIndex = 0;
			}
			return Item;
		}

		public void ForceScrollToEnd(bool	Focus)
		{
			int max = Messages.vs.Maximum - Messages.Width;
			if (max > 0)
			{
				Messages.vs.Value = max;
			}
			// With Focus set, the last item is also selected.
			if (Focus)
			{
				this.Focus();
				fenlerenTabItem mItem = this.GetItem(this.ItemsCount() - 1);
				Selected = mItem;
			}
		}

		public int GetIndex(fenlerenTabItem	item)
		{
			if(Messages.contents.collection.Contains(item))
			{
				return Messages.contents.collection.IndexOf(item);
			}
			return -1;
		}

		public fenlerenTabItem GetItem(int	index)
		{
			// Out-of-range indexes return null instead of throwing.
			if (index >= Messages.contents.collection.Count || index < 0)
			{
				return null;
			}

			return (fenlerenTabItem)Messages.contents.collection[index];
		}

		public int ItemsCount()
		{
			return	Messages.contents.collection.Count;
		}

		private void LineDown (fenlerenTabItem item)
		{
			int ifor;

			// The item's right edge measured in this control; if it passes the control's width,
			// the offset grows by the overshoot, so a right edge of 330 in a 300-wide control adds
			// 30.
			ifor = item.LCoord.X + Messages.Inset*2 + Messages.contents.Left + item.Width;
			if (ifor > this.Width)
			{
				ifor -= this.Width;
				Messages.vs.Value += ifor;
			}
		}

		private void LineUp(fenlerenTabItem item)
		{
			int ifor;

			// A negative left edge means the item is cut off on the left, and adding that edge to
			// the offset moves back by exactly that amount.
			ifor = item.LCoord.X + Messages.contents.Left;
			if (ifor < 0)
			{
				Messages.vs.Value += ifor;
			}

		}
    
		private void Memo(object sender, EventArgs e)
		{
			fenlerenTabItem Item = (fenlerenTabItem)sender;

			tbMemo = new TextBox();
			// An in-place multiline editor is placed over the item in the strip, filled with the
			// item's text and disposed by tb_lostfocus when it loses focus.
			tbMemo.Multiline = true;
			tbMemo.AcceptsReturn = true;
			tbMemo.AcceptsTab = true;
			tbMemo.Text = Item.Text;
			tbMemo.Size = Item.Size;
			Point p = Item.LCoord;
			tbMemo.Parent = Messages.contents;
			tbMemo.Location =  p;
			tbMemo.Show();
			tbMemo.Focus();
			tbMemo.LostFocus += new EventHandler(tb_lostfocus);
		}

		private void Messages_Click(object sender, EventArgs e)
		{
			base.OnClick (e);
		}
    
		private void fenlerenItem_ItemResized(object sender, ChangedEventArgs	e)
		{
			// e.delta is the item's width change. The strip and the offset range grow by it and
			// every later item moves by it, so a tab growing by 12 shifts all tabs after it 12 to
			// the right.
			Messages.contents.Width += e.delta;
			Messages.vs.Maximum += e.delta;
			fenlerenTabItem Item = (fenlerenTabItem)sender;
			int stindex = this.GetIndex(Item);
			for (int i = stindex + 1; i < Messages.contents.collection.Count; i++)
			{
				Item = (fenlerenTabItem) this.GetItem(i);
				Point p = Item.LCoord;

				int new_x = p.X + e.delta;
				Item.LCoord = new Point(new_x, p.Y);
			}
		
			Messages.contents.Invalidate();
		}

		private void fenlerenItem_RefreshItem(object sender, EventArgs e)
		{
			Messages.contents.Invalidate();
		}

		protected virtual void OnBeforeSelectedIndexChanged(object	sender, EventArgs	e)
		{
			if(BeforeSelectedIndexChanged != null)
			{
				BeforeSelectedIndexChanged(sender, EventArgs.Empty);
			}
			
		}

		protected override void OnClick(EventArgs e)
		{
			base.OnClick (e);
		}

		protected override void OnGotFocus(EventArgs e)
		{
			if (ItemsCount() > 0)
			{
				if (Selected == null)
				{
					// With no selection, focusing the control selects the last tab.
					fenlerenTabItem Item = this.GetItem(ItemsCount() - 1);
					Selected = Item;
				}
				else
				{
					// Re-marks the existing selection on focus without raising selection events.
					selected.selected = true;
					Messages.contents.selected.selected = true;
				}
			}
		
			Messages.contents.Invalidate();
			base.OnGotFocus (e);
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			if (selected != null)
				switch (e.KeyCode)
				{
					// Z and Down move to the next tab, A and Up to the previous one; LineDown and
					// LineUp then bring the new tab into view. Nothing happens at either end.
					case System.Windows.Forms.Keys.Z:
					case System.Windows.Forms.Keys.Down:
						int DownIndex = this.GetIndex(selected);
						if (DownIndex < Messages.contents.collection.Count - 1)
						{
							fenlerenTabItem ItemDown = this.GetItem(DownIndex + 1);
							Selected = ItemDown;
							LineDown(selected);
						}
						break;
					case System.Windows.Forms.Keys.A:
					case System.Windows.Forms.Keys.Up:
						int upIndex = this.GetIndex(this.selected);
						if (upIndex > 0)
						{
							fenlerenTabItem ItemUp = this.GetItem(upIndex - 1);
							Selected = ItemUp;
							LineUp(selected);
						}
						break;
				}
			Messages.contents.Invalidate();
			base.OnKeyDown (e);
		}

		protected override void OnLostFocus(EventArgs e)
		{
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

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint (e);
			
			
		}


		protected override void OnParentChanged(EventArgs	e)
		{
			base.OnParentChanged (e);
		}

		protected override void OnResize(EventArgs e)
		{
			
			base.OnResize (e);
			// Keeps the strip at the bottom edge and resizes every page to fill the area above it.
			Messages.Top = this.Height - Messages.contents.Height;
			for (int i = 0; i < Messages.contents.collection.Count; i++)
			{
				this[i].Height = Height - Messages.Height;
				this[i].Width = Width;
			}
			
			Messages.Invalidate();
			Invalidate();
		}

		/// <summary>
		/// This method raises and event that is fired when the selected tab is changed
		/// </summary>
		protected virtual void OnSelectedIndexChanged(object	sender, EventArgs	e)
		{
			if(SelectedIndexChanged != null)
			{
				SelectedIndexChanged(sender, EventArgs.Empty);
			}
			
		}

		public void RemoveItem(fenlerenTabItem	item)
		{
			int index = GetIndex(item);
			RemoveItem(index);
		}

		public void RemoveItem(int	index)
		{
			if (index >= 0 && index < Messages.contents.collection.Count)
			{
				fenlerenTabItem rmItem = this.GetItem(index);				
				// Position and width are read before removal; the width is then subtracted from
				// each later item and from the strip, mirroring fenlerenItem_ItemResized.
				Point p = rmItem.LCoord;
				int dist = rmItem.Width;
				Messages.contents.collection.Remove(rmItem);
				if (rmItem == this.Selected)
				{
					OnBeforeSelectedIndexChanged(this, EventArgs.Empty);
					// Removing the selected tab selects its left neighbour, or the new first tab
					// when index 0 was removed, so removing index 2 selects index 1. When no tabs
					// remain, all selection references are cleared.
					SelectedIndex = index > 0 ? index - 1 : 0;
					if (Messages.contents.collection.Count == 0) { Selected = null; selected = null; Messages.contents.selected = null; }
				}

				// Starts at index because every following item has moved down one place after
				// Remove.
				for (int i = index; i < Messages.contents.collection.Count; i++)
				{
					rmItem = this.GetItem(i);
					p = rmItem.LCoord;
					int	new_x = p.X - dist;
					rmItem.LCoord = new Point(new_x, p.Y);
					p = rmItem.LCoord;
				}
				Messages.contents.Width -= dist;
				Messages.vs.Maximum -= dist;
				Messages.CheckScrollBars();
				Messages.contents.Invalidate();
			}
		}

		/// <summary>
		/// Handles the strip's own selection change: sender is the newly chosen item and e.selected
		/// its state. The old page is removed and its flag cleared before
		/// BeforeSelectedIndexChanged fires.
		/// </summary>
		private void Selected_Changed(object	sender, fenlerenTabPanelEx.SelectedEventArgs e)
		{
			if (selected != null)
			{
				this.Controls.Remove(selected.tabsheet);
			}
			if (this.selected != null)
			{
				this.selected.selected = false;
			}

			OnBeforeSelectedIndexChanged(sender, EventArgs.Empty);

			this.selected = (fenlerenTabItem)sender;
			this.selected.selected = e.selected;
			if (selected != null)
			{
				this.selected.tabsheet.Size = new Size(this.Width, this.Height - Messages.contents.Height);
				this.selected.tabsheet.Location = new Point(0, 0);
				this.Controls.Add(selected.tabsheet);
				selected.tabsheet.BackColor = Messages.contents.selectioncolor;
				selected.FlashEnable = false;
			}
			
			OnSelectedIndexChanged(sender, EventArgs.Empty);
			this.Invalidate();
		}

		private void SelectLine_Click(object sender, EventArgs e)
		{
			base.OnClick(e);
		}

		private void SelectLine_MouseDown(object sender, MouseEventArgs e)
		{
			// Re-raises the strip's mouse events as this control's own, with Y reduced by the
			// offset and the click count fixed at 1.
			MouseEventArgs mea = new MouseEventArgs(e.Button, 1, e.X, e.Y - Messages.vs.Value, 0);
			OnMouseDown(mea);
		}
		
		private void SelectLine_MouseUp(object sender, MouseEventArgs e)
		{
			MouseEventArgs mea = new MouseEventArgs(e.Button, 1, e.X, e.Y - Messages.vs.Value, 0);
			if (selected == null) { OnMouseUp(mea); return; }
			Point p = selected.LCoord;
			int vi = Messages.vs.Value;
			// If the selected tab lies partly outside the visible range, the offset is set so its
			// right edge ends 50 pixels inside the strip, clamped at 0; for example X 400, width
			// 60 and strip 300 give 210.
			if(p.X < vi || p.X + selected.Width > vi + Messages.Width)
				{
				int newValue = p.X - Messages.Width + selected.Width + 50;
				if(newValue < 0)
					newValue = 0;
				Messages.vs.Value = newValue;
				}
			OnMouseUp(mea);
		}
    
		private void tb_lostfocus(object	sender, EventArgs	e)
		{
			TextBox tb = (TextBox)sender;
			tb.Dispose();
		}

		/// <summary>
		/// Check if is item visible
		/// </summary>
		/// <param name="item"></param>
		/// <returns></returns>
		public bool VisibleTab(fenlerenTabItem	item)
		{
			Point LC = item.LCoord;
			int sl = Messages.vs.Value;
			// An item counts as visible when any part of it overlaps the range from the offset to
			// offset plus strip width, edges included.
			if (LC.X + item.Width < sl || LC.X > sl + Messages.Width)
			{
				return false;
			}
			
			return true;
		}

		public override System.Drawing.Color BackColor
		{
			get
			{
				return base.BackColor;
			}
			set
			{
				base.BackColor = value;
				// Propagates the colour to the strip and its contents so all three share one
				// background.
				Messages.BackColor = value;
				Messages.contents.BackColor = value;
			}
		}

		public int Count
		{
			get
			{
				return Messages.contents.collection.Count;
			}
		}

		public override Font Font
		{
			get
			{
				return font;
			}
			set
			{
				font = value;
			}
		}
		/// <summary>
		/// Returns the item's page panel, not the item itself; null when out of range.
		/// </summary>
		public Panel this[int index]
		{
			get
			{
				if (index >= Messages.contents.collection.Count || index < 0)
				{
					return null;
				}
				fenlerenTabItem Item = (fenlerenTabItem)Messages.contents.collection[index];
				return Item.tabsheet;	
			}
		}

		public int ScrollBarWidth
		{
			get
			{
				return Messages.vs.Width;
			}
			set
			{
				Messages.vs.Width = value;
			}
		}

		public bool ScrollToEnd
		{
			get
			{
				return scrollToEnd;
			}
			set
			{
				scrollToEnd = value;
			}
		}

		public fenlerenTabItem Selected
		{
			get
			{
				return selected;	
			}
			set
			{
				if (value != selected)
				{
					// Covers three cases: a first selection from none, a switch to another item,
					// and null. Each non-null case removes the old page, adds the new one sized
					// above the strip, stops its flashing and raises the before and after events
					// around the change.
					if (selected == null && value != null)
					{
						this.OnBeforeSelectedIndexChanged(value, EventArgs.Empty);
						selected = value;
						selected.selected = true;
						Messages.contents.selected = value;
						Messages.contents.selected.selected = true;
						selected.tabsheet.Size = new System.Drawing.Size(this.Width, this.Height - Messages.contents.Height);
						selected.tabsheet.Location = new System.Drawing.Point(0, 0);
						this.Controls.Add(selected.tabsheet);
						selected.tabsheet.BackColor = Messages.contents.selectioncolor;
						selected.FlashEnable = false;
						OnSelectedIndexChanged(value, EventArgs.Empty);
						return;
					}
					
					// For null only the old page is removed; selected and the strip's selection
					// keep their values, and RemoveItem clears those fields itself.
					if (this.selected != null)
					{
						this.Controls.Remove(this.selected.tabsheet);
					}
					if (value != null && selected != value)
					{
						this.selected.selected = false;
						Messages.contents.selected.selected = false;
						this.OnBeforeSelectedIndexChanged(value, EventArgs.Empty);
						selected = value;
						this.selected.selected = true;
						Messages.contents.selected = value;
						Messages.contents.selected.selected = true;
						if (selected != null)
						{
							selected.tabsheet.Size = new System.Drawing.Size(this.Width, this.Height - Messages.contents.Height);
							selected.tabsheet.Location = new System.Drawing.Point(0, 0);
							this.Controls.Add(selected.tabsheet);
							selected.tabsheet.BackColor = Messages.contents.selectioncolor;
							selected.FlashEnable = false;
						}
						Messages.contents.Invalidate();
						OnSelectedIndexChanged(value, EventArgs.Empty);
						return;
					}
					
					if (selected != null && selected == value)
					{
						selected.selected = true;
						Messages.contents.selected.selected = true;
					}
				}

			}
		}

		public int	SelectedIndex
		{
			get
			{
				if (selected != null && Messages.contents.collection.Contains(selected))
				{
					return Messages.contents.collection.IndexOf(selected);
				}
				return -1;
			}
			set
			{
				// Out-of-range values are ignored; after selecting, the offset is adjusted as in
				// SelectLine_MouseUp so the tab's right edge ends 50 pixels inside the strip.
				if (value >= 0 && value < Messages.contents.collection.Count)
				{
					this.Selected = (fenlerenTabItem)Messages.contents.collection[value];
					Point p = selected.LCoord;
					int vi = Messages.vs.Value;
					if(p.X < vi || p.X + selected.Width > vi + Messages.Width)
					{
						int newValue = p.X - Messages.Width + selected.Width + 50;
						if(newValue < 0)
							newValue = 0;
						Messages.vs.Value = newValue;
					}
				}
			}
		}

		public Color SelectedTabColor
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
		/// Same colour as SelectedTabColor; both names read and write the strip's selectioncolor.
		/// </summary>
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

		public fenlerenBitmap TabIcons
		{
			get
			{
				return _TabIcons;
			}
			set
			{
				_TabIcons = value;
			}
		}

		public override string Text
		{
			get
			{
				string T;
				// Returns the editor's selected text, or the selected item's text when reading the
				// editor throws, for example before Memo has ever run; returns an empty string
				// when no item is selected.
				if (selected != null)
				{
					try
						{
						T = tbMemo.SelectedText;
						}
					catch
						{
						T = selected.Text;
						}
				}
				else return "";
				return T;
			}
		}
	}
}
