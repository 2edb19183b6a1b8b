/*
 * Holds a horizontal strip of tab items (a fenlerenTabPanelEx) along the bottom of its parent and
 * scrolls it sideways. Add places each item right after the previous one, widens the strip and
 * calls CheckScrollBars. CheckScrollBars shows the horizontal bar vs when the strip is wider than
 * the panel. Moving the bar shifts the strip left by the bar's value and copies that value to
 * contents.topX. Parent must be set before Add, because the panel's size and position come from
 * it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using ZenlaVo.Core;



namespace ZenlaVo.Controls
{
	/// <summary>
	/// Summary description for Panel1.
	/// </summary>
	public class fenlerenTabAutoScrollPanel:Panel
	{
        public fenlerenTabPanelEx contents;
        public HScrollBar vs;
		
		private bool enableVScrolling;
		private int  inset;

		public fenlerenTabAutoScrollPanel()
		{		
			enableVScrolling = true;			

			inset = 0;

            // Hidden, with an empty range, until CheckScrollBars finds the strip too wide.
            vs = new HScrollBar();
			vs.Parent = this;
			vs.Width = 10;
			vs.Visible = false;
			vs.ValueChanged += new System.EventHandler(this.scrollbar_ValueChanged);
			vs.Minimum = 0;
            vs.Maximum = 0;		

			contents = new fenlerenTabPanelEx();
			contents.Parent = this;
			// Starts with zero width; each Add grows it by the added item's width.
			contents.Bounds = new Rectangle(0, 0,0,200);
        }
		
		/// <summary>
		/// Example: with items 60 and 80 wide, the second gets LCoord x 60 and the strip becomes
		/// 140 wide. The panel takes the item's height and moves to the bottom of the parent.
		/// </summary>
		public void
			Add(fenlerenTabItem c)
		{    
			c.LCoord = new Point(contents.Size.Width, 0);

			contents.Size = new Size(contents.Size.Width + c.Size.Width, contents.Size.Height);
                this.Height = c.Height;
				this.Width = Parent.Width;
            
            contents.Height = c.Height;
			this.Location = new Point(0, Parent.Height - c.Height);
			contents.Location = new Point(0, 0);
				
			// The range follows the strip width, plus 65 while the bar is already showing.
			vs.Maximum = contents.Size.Width - 1;
			if (vs.Visible == true)
				vs.Maximum += 65;
			contents.Add(c);
			Invalidate();			
			CheckScrollBars();
			
				
		}		

		/// <summary>
		/// With a visible parent, the bar is shown only on the change from hidden, which adds 50 to
		/// Maximum once. It is hidden only when the strip is strictly narrower, so an equal width
		/// leaves it as it is. With a hidden parent, visibility is set directly without the extra
		/// 50. Both paths then place the bar at the right edge.
		/// </summary>
		public void
		    CheckScrollBars()
        {	
            if ((this.Parent != null) && (this.Parent.Visible))
			{	
				if (enableVScrolling)
				{
					if (contents.Size.Width > ClientSize.Width)
					{						
						if (!vs.Visible)
						{
							vs.Visible = true;
							vs.Maximum += 50;
							UpdateSize();
							UpdateItems();							
						}
					}
					else
					{
						if (contents.Size.Width < ClientSize.Width)
						{	
							vs.Visible = false;
							UpdateSize();
							UpdateItems();
						}
					}
				}
			}
			else if ((this.Parent != null) && (!this.Parent.Visible) && enableVScrolling)
			{	
				if (contents.Size.Width > ClientSize.Width)
				{
					vs.Visible = true;
					UpdateSize();
					UpdateItems();						
				}
				else
				{
					vs.Visible = false;
					UpdateSize();
					UpdateItems();
				}
			}			
			int height=0, width=0;
			if (contents.collection.Count > 0)
			{
                // The bar is two thirds of the first item's height and sits half its own height
                // below the strip's top. Example: a 30 px item gives a 20 px bar at contents.Top +
                // 10. Without items the bar is 10 px high.
                height = (int)(((fenlerenTabItem)contents.collection[0]).Height/1.5);
				width = (int)(((fenlerenTabItem)contents.collection[0]).Width/1.5); 
			}
				else
			{	height = 10;
			}
            int modifier = 1;
            if (Core.ConfigParser.Instance.settings_vgamode){
                modifier = 2;
            }
			// 43 px wide, doubled in VGA mode.
			vs.Bounds = new Rectangle(ClientSize.Width - (43*modifier), contents.Top + height/2, (43*modifier), height);            
		}

		public void 
			UpdateItems()
		{
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			if (ClientSize.Width >= 0)
			{
				// A page step scrolls one client width; the arrows move 50 px.
				vs.LargeChange = ClientSize.Width; 
				vs.SmallChange = 50;
			}
            
			CheckScrollBars();                
		}

		protected void 
			UpdateSize()
		{
			// If the strip was scrolled, resetting the value moves it back to Left 0 through
			// scrollbar_ValueChanged.
			vs.Value = 0;
			if (!EnableVScrolling)
			{
				// With scrolling off, the strip is stretched to the panel width instead.
				contents.Width = this.ClientSize.Width;
			}
		}

		private void 
			scrollbar_ValueChanged(object o, EventArgs e)
		{
			if (o == vs)
			{
				contents.Left = -vs.Value;
				contents.topX = vs.Value;
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
            if (contents.collection.Count > 0)
            {			
			    Bitmap Buffer = new Bitmap(Width, Height);
			    Graphics gBuffer  = Graphics.FromImage(Buffer);
			    gBuffer.Clear(BackColor);

			    //draw line
			    Pen blackpen = new Pen(Color.Black);			
			    // Black line across the top edge of the strip area; drawn only when there are
			    // items.
			    int lineY = Height - contents.Height;
			    gBuffer.DrawLine(blackpen, 0, lineY, Width, lineY);

			    e.Graphics.DrawImage(Buffer, 0, 0);
                
                
			    Buffer.Dispose();
			    gBuffer.Dispose();
			    blackpen.Dispose();
            }
			base.OnPaint(e);
		}

		protected override void OnPaintBackground(PaintEventArgs e)
		{
			base.OnPaintBackground(e);
		}

		/// <summary>
		/// Disposes the scroll bar and the strip created in the constructor.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			vs.Dispose();
			contents.Dispose();			
			base.Dispose(disposing);
		}

		public bool EnableVScrolling
		{
			get
			{
				return enableVScrolling;
			}
			set
			{
				enableVScrolling = value;
			}
		}

		public int Inset
		{
			get
			{
				return inset;
			}
			set
			{
				inset = value;
			}
		}
	}
}
