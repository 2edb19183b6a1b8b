/*
 * Shows a vertical list of fenlerenListItem rows stacked in an inner PanelEx, and scrolls it with a
 * VScrollBar by moving the panel's Top. Add appends a row and grows the panel and the scroll range
 * by the row's height. CheckScrollBars then decides whether the bar is needed. Showing or hiding
 * the bar changes the panel width through UpdateSize, and UpdateItems then re-wraps the rows to
 * that width and shifts later rows by the accumulated height change.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using ZenlaVo.Core;
using ZenlaVo.Controls.fenlerenView;

namespace ZenlaVo.Controls
{
	/// <summary>
	/// Панелька с авто-скроллом (вертикал.) 
	/// </summary>
	public class AutoScrollPanel : AutoResizePanel
	{
		/// <summary>
		/// Панель для контролов
		/// </summary>
		public PanelEx contents;

		/// <summary>
		/// Контрол для скроллинга.
		/// </summary>
		public VScrollBar vs;

		/// <summary>
		/// Changing this does not itself re-run the scrollbar check or the layout.
		/// </summary>
		private bool enableVScrolling;

		public AutoScrollPanel()
		{
			enableVScrolling=true;

			
			// The bar starts hidden with an empty range, and Add raises Maximum as rows arrive.
			this.vs = new VScrollBar();
			this.vs.Parent = this;
			this.vs.Width = 10; 
			this.vs.Visible = false;
			this.vs.ValueChanged += new EventHandler(scrollbar_ValueChanged);
			this.vs.Minimum = 0;
			this.vs.Maximum = 0;
			
			this.contents = new PanelEx();
			this.contents.Parent = this;
			this.contents.Bounds = new Rectangle(0,0,0,0);
		}
		
		/// <summary>
		/// Добавляем элемент в наш контейнер
		/// </summary>
		public void Add(fenlerenListItem c)
		{
			// The new row starts at the current panel height, so rows stack in insertion order.
			c.LCoord = new Point(0, this.contents.Height);

			this.contents.Size = new Size(this.contents.Size.Width,this.contents.Size.Height+c.Size.Height);
			
			vs.Maximum = contents.Size.Height;

			this.contents.Add(c);
			
			CheckScrollBars();
		}

		/// <summary>
		/// Проверка скроллбаров, нужно ли их отображать.
		/// </summary>
		private void CheckScrollBars()
		{
			// With a visible parent the bar changes only when its state must flip. With a hidden
			// parent, visibility and layout are redone on every call. With no parent nothing
			// happens.
			if (this.Parent!=null && this.Parent.Visible==true)
			{
				if (this.EnableVScrolling)
				{
					if (contents.Size.Height>this.ClientSize.Height)
					{
						if (vs.Visible==false)
						{
							vs.Visible=true;
						
							UpdateSize();
							UpdateItems();
						}
					} else {
						// The content fits. A panel narrower than the client area was shrunk for
						// the bar, so the bar is hidden and the full width is restored.
						if (contents.Size.Width<this.ClientSize.Width)
						{
							vs.Visible=false;
						
							UpdateSize();
							UpdateItems();
						}
					}
				}
			} else if (this.Parent!=null && this.Parent.Visible==false) 
			{
				if (this.EnableVScrolling)
				{
					if (contents.Size.Height>this.ClientSize.Height)
					{
						this.vs.Visible=true;
						
						UpdateSize();
						UpdateItems();
					} else {
						this.vs.Visible=false;
					
						UpdateSize();
						UpdateItems();
					}
				}
			}
		}

		/// <summary>
		/// Высвобождение.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			vs.Dispose();
			contents.Dispose();
			
			base.Dispose (disposing);
		}

		/// <summary>
		/// Обновление элементов
		/// </summary>
		public void ForceUpdateItems()
		{
			// offset sums the height changes of the rows already re-laid and moves each later row
			// down by that amount. Each row's own change reaches the panel height on the next
			// pass, or after the loop for the last row. Example: heights 20, 30, 40 at Y 0, 20, 50
			// that become 40, 30, 60 end at Y 0, 40, 70, with a panel height of 130.
			int offset = 0;
			int height = 0;
			int offsetdiff = 0;
			
			for (int i=0;i<this.contents.collection.Count;i++)
			{
				((fenlerenListItem)this.contents.collection[i]).Width = this.contents.Size.Width;
				this.contents.Height+=offsetdiff;
				this.vs.Maximum += offsetdiff;
				((fenlerenListItem)this.contents.collection[i]).LCoord = new Point(((fenlerenListItem)contents.collection[i]).LCoord.X, ((fenlerenListItem)contents.collection[i]).LCoord.Y+offset);
				height = ((fenlerenListItem)contents.collection[i]).Height;
				((fenlerenListItem)contents.collection[i]).PrepareText();
				((fenlerenListItem)contents.collection[i]).CalculateHeight();
				offsetdiff = ((fenlerenListItem)contents.collection[i]).Height-height;
				offset+=offsetdiff;
			}
			this.contents.Height+=offsetdiff;
			this.vs.Maximum += offsetdiff;

			this.contents.Invalidate();
		}

		/// <summary>
		/// Panel Resize
		/// </summary>
		protected override void OnResize(EventArgs e)
		{
			base.OnResize (e);
			
			this.vs.Bounds = new Rectangle(this.ClientSize.Width-vs.Size.Width,0,vs.Size.Width,this.ClientSize.Height);

			if (this.ClientSize.Height>=0)
			{
				// A page equals the visible height, and an arrow step is 20 pixels.
				this.vs.LargeChange = this.ClientSize.Height;
				this.vs.SmallChange = 20;
			}
			
			CheckScrollBars();
		}

		/// <summary>
		/// Process vscroll changing
		/// </summary>
		private void scrollbar_ValueChanged(object o, EventArgs e)
		{
			if (o==this.vs)
			{
				this.contents.Top = -vs.Value;
				this.contents.topY = vs.Value;				
			}
		}

		/// <summary>
		/// Обновляем все элементы, если перепешло их изменение.
		/// </summary>
		public void UpdateItems()
		{
			if (this.contents.collection.Count>0)
			{
				// Rows are re-laid only when their width no longer matches the panel, which
				// happens after the panel width has changed.
				if (this.contents.Size.Width!=((fenlerenListItem)this.contents.collection[0]).Size.Width) 
				{
					int offset = 0;
					int height = 0;
					int offsetdiff = 0;
					
					
					for (int i=0;i<this.contents.collection.Count;i++)
					{
						((fenlerenListItem)this.contents.collection[i]).Width = this.contents.Size.Width;
						this.contents.Height+=offsetdiff;
						this.vs.Maximum += offsetdiff;
						((fenlerenListItem)this.contents.collection[i]).LCoord = new Point(((fenlerenListItem)contents.collection[i]).LCoord.X, ((fenlerenListItem)contents.collection[i]).LCoord.Y+offset);
						height = ((fenlerenListItem)contents.collection[i]).Height;
						((fenlerenListItem)contents.collection[i]).PrepareText();
						((fenlerenListItem)contents.collection[i]).CalculateHeight();
						offsetdiff = ((fenlerenListItem)contents.collection[i]).Height-height;
						offset+=offsetdiff;
					}
					this.contents.Height+=offsetdiff;
					this.vs.Maximum += offsetdiff;
					
					this.contents.Invalidate();
				}
			}
		}

		/// <summary>
		/// Обновление
		/// </summary>
		protected override void UpdateSize()
		{
			base.UpdateSize ();
			
			if (this.EnableVScrolling==false)
			{
				contents.Height = this.ClientSize.Height;
			}

			contents.Width = this.ClientSize.Width;

			if (this.EnableVScrolling==true)
			{
				if (contents.Height>this.ClientSize.Height) 
				{
					// Room is left for the bar plus a 2-pixel gap while the content is taller than
					// the view.
					contents.Width-=vs.Width+2;
				}
			}
		}

		public bool EnableVScrolling
		{
			get
			{
				return this.enableVScrolling;
			}
			set
			{
				enableVScrolling=value;
			}
		}
	}
}
