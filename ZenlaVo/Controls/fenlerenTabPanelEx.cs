/*
 * Draws a horizontal strip of tabs and tracks which tab is selected, raising SelectedChanged when
 * a mouse press or release lands on a different tab. Tabs are kept in an ArrayList in
 * left-to-right order, and each tab's LCoord.X gives its position. Painting first finds the first
 * tab at the scroll offset topX, then adds tab widths until the parent's width is filled. Each
 * visible tab's frame and then its icon and text are drawn into an off-screen bitmap, which is
 * copied to the screen in one step.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using ZenlaVo.Core;
using ZenlaVo.Controls.fenlerenView;

namespace ZenlaVo.Controls 
{
	public class fenlerenTabPanelEx : Panel
	{
		/// <summary>
		/// Backing delegate for SelectedChanged. Its add and remove accessors lock on this
		/// instance.
		/// </summary>
		private SelectedHandler selectedChangedHandler;
		
		/// <summary>
		/// Tabs in display order. The binary searches below expect LCoord.X to increase along the
		/// list.
		/// </summary>
		public ArrayList collection;
		public fenlerenTabItem selected;
		public Color selectioncolor;
		/// <summary>
		/// Horizontal scroll offset in pixels. Painting starts from the tab found at this X.
		/// </summary>
		public int topX;

		public fenlerenTabPanelEx()
		{
			collection=new ArrayList();
			topX=0;
			selectioncolor=Color.White;
		}


		public void Add(fenlerenTabItem item)
		{
			collection.Add( item);
		}

		/// <summary>
		/// Returns the colour of the image's top-left pixel, read from a Bitmap copy of the image.
		/// </summary>
		private Color BackgroundImageColor(Image image)
		{
			Bitmap bmp=new Bitmap(image);
			return bmp.GetPixel(0,0);
		}

		/// <summary>
		/// Unselected tabs are filled 4 pixels shorter than their height, outlined in gray, and get
		/// a black top edge. The last tab's outline is drawn a second time one pixel narrower so
		/// that its right edge falls inside the tab. The selected tab is filled 2 pixels shorter in
		/// selectioncolor with a black outline. Its top edge is then drawn again in selectioncolor,
		/// inset by one pixel at each end.
		/// </summary>
		private void DrawBounds(Graphics g,int i)
		{
			Brush b;
			Pen p;
			fenlerenTabItem gt=(fenlerenTabItem)collection[i];
			Point temp=gt.LCoord;
			if (!gt.selected) 
			{
				if (gt.Flashed) 
					b=new SolidBrush(Color.Yellow);
				else b=new SolidBrush(gt.BackColor);
				g.FillRectangle(b,temp.X,temp.Y,gt.Width,gt.Height-4);
				Pen temppen=    new Pen(Color.Gray);
				p=new Pen(Color.Black);
				g.DrawRectangle(temppen,temp.X,temp.Y,gt.Width,gt.Height-4);
				g.DrawLine(p,temp.X,temp.Y,temp.X+gt.Width,temp.Y);
				if (i==collection.Count-1) 
				{
					g.DrawRectangle(temppen,temp.X,temp.Y,gt.Width-1,gt.Height-4);
					g.DrawLine(p,temp.X,temp.Y,temp.X+gt.Width,temp.Y);			
				}
				p.Dispose();
				temppen.Dispose();
			}
			else 
			{
				b=new SolidBrush(selectioncolor);
				g.FillRectangle(b,temp.X,temp.Y,gt.Width-1,gt.Height-2);
				Pen temppen=    new Pen(selectioncolor);
				p=new  Pen(Color.Black);
				g.DrawRectangle(p,temp.X,temp.Y,gt.Width-1,gt.Height-2);
				g.DrawLine(temppen,temp.X+1,temp.Y,temp.X+gt.Width-2,temp.Y);
				temppen.Dispose();
				p.Dispose();
			}

			b.Dispose();
		}

		private void DrawText(Graphics g,int i)
		{
			int multiplier=1;
			
			// In VGA mode the offsets double: text goes at x+6 and y+10 instead of x+3 and y+5.
			if (ConfigParser.Instance.settings_vgamode)		
				multiplier=2;
			
			int xText=3*multiplier;
			int yText=5*multiplier;
			Brush b=new SolidBrush(ForeColor);
			fenlerenTabItem gt=(fenlerenTabItem)collection[i];
			Point temp=gt.LCoord;

			if (!gt.selected)
			{
				// When the tab has an icon, the icon's cell is copied from the shared strip to
				// x+2, and the text is shifted right by the icon's size.
				if (gt.ImageIndex >=0) {
					Rectangle rsrc=gt.TabIcons.GetRectByIndex(gt.ImageIndex);
					Rectangle rdst=new Rectangle(temp.X+2,temp.Y+(yText-2),gt.TabIcons.ImageSize,gt.TabIcons.ImageSize);
					g.DrawImage(gt.TabIcons.ImageData,rdst,
						rsrc.Left,rsrc.Top,rsrc.Width,rsrc.Height,GraphicsUnit.Pixel,gt.TabIcons.TransparentAttributes);
					g.DrawString(gt.gText,gt.Font,b,gt.TabIcons.ImageSize+temp.X+xText,temp.Y+(yText-2));
				}
				else
					g.DrawString(gt.gText,gt.Font,b,temp.X+xText,temp.Y+(yText-2));
			}
			else
			{
				// The selected tab's text is drawn 2 pixels lower than an unselected tab's,
				// matching its taller fill in DrawBounds.
				if (gt.ImageIndex >=0) 
				{
					Rectangle rsrc=gt.TabIcons.GetRectByIndex(gt.ImageIndex);
					Rectangle rdst=new Rectangle(temp.X+2,temp.Y+(yText-2),gt.TabIcons.ImageSize,gt.TabIcons.ImageSize);
					g.DrawImage(gt.TabIcons.ImageData,rdst,
						rsrc.Left,rsrc.Top,rsrc.Width,rsrc.Height,GraphicsUnit.Pixel,gt.TabIcons.TransparentAttributes);		
					g.DrawString(gt.gText,gt.Font,b,gt.TabIcons.ImageSize+temp.X+xText,temp.Y+yText);
				}
				else
					g.DrawString(gt.gText,gt.Font,b,temp.X+xText,temp.Y+yText);
			}
			b.Dispose();
		}

		/// <summary>
		/// Binary search for the tab under xCoord. When the sum of the bounds is odd, the midpoint
		/// is rounded up. Example with three 50-wide tabs at X 0, 50 and 100, and xCoord 120: the
		/// midpoint is 1, which spans 50–100 and lies left of 120, so topi becomes 1. Because
		/// boti−topi is then 1, topi jumps to 2 and the search returns 2. A click past the last tab
		/// therefore returns the last index. The search indexes the list, so callers first check
		/// that Count is above zero.
		/// </summary>
		protected int getClickedItem(int xCoord)
		{
			int topi=0;
			int boti=collection.Count-1;
			while (topi!=boti) 
			{
				int temp=0;
				if ( ((boti+topi)%2) >= 0.5) temp=((boti+topi)/2)+1;
				else temp=((boti+topi)/2);
				int tx=((fenlerenTabItem)collection[temp]).LCoord.X;
				int tx1=((fenlerenTabItem)collection[temp]).LCoord.X+((fenlerenTabItem)collection[temp]).Width;
				if (tx<xCoord && tx1<xCoord) 
				{
					topi=temp;
					if ((boti-topi)==1) topi=boti;
				}
				else if (tx<=xCoord && tx1>=xCoord) 
				{
					topi=temp;
					boti=temp;
				}
				else if (tx>xCoord) 
				{
					boti=temp;
					if (boti-topi==1) boti=topi;
				}
				else 
				{
					topi=temp;
					boti=temp;
				}
			}
			return topi;
		}

		/// <summary>
		/// Finds the tab whose X equals yCoord, or else the nearest tab to its left. Example with
		/// tabs at X 0, 50 and 100, and yCoord 60: the midpoint is 1, and 50 &lt; 60 gives topi 1.
		/// Then boti−topi is 1, so boti collapses to 1 and the result is 1.
		/// </summary>
		protected int getFirstVisibleItem(int yCoord)
		{
			int topi=0;
			int boti=collection.Count-1;
			while (topi!=boti) 
			{
				int temp=0;
				if ( ((boti+topi)%2) >= 0.5) temp=((boti+topi)/2)+1;
				else temp=((boti+topi)/2);
				int tx=((fenlerenTabItem)collection[temp]).LCoord.X;
				if (tx<yCoord) topi=temp;
				else if (tx>yCoord) boti=temp;
				else if (tx==yCoord)
				{
					topi=temp;
					boti=temp;
				}
				if  (boti-topi==1) boti=topi;
			}
			return topi;
		}

		/// <summary>
		/// Adds widths from the first visible tab until they reach the parent's width, plus however
		/// far topX lies past that tab's X. Example: topX 60, first tab at X 50, parent 200 wide,
		/// so the space is 210. Four 50-wide tabs give 200, and the fifth brings the sum to 250.
		/// The loop stops there and returns the first visible index plus 4. This needs Parent to be
		/// set.
		/// </summary>
		protected int getLastVisibleItem(int FVIindex)
		{
			Point fp=	((fenlerenTabItem)collection[FVIindex]).LCoord;
			int shift=this.topX-fp.X;
			int avalSpc=this.Parent.Width+shift;
			int i=0;
			int temp=FVIindex;
			while (i<avalSpc && temp<collection.Count) 
			{
				i=i+((fenlerenTabItem)collection[temp]).Width;
				temp++;
			}
			return temp-1;
		}

		protected virtual void OnSelectedChanged(SelectedEventArgs e)
		{
			// The sender passed to handlers is the selected tab item, not this panel.
			if (selectedChangedHandler != null) this.selectedChangedHandler(this.selected,e);
		}

		public delegate void SelectedHandler(object sender,SelectedEventArgs e);

		public event SelectedHandler SelectedChanged{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add{selectedChangedHandler+=value;}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove{selectedChangedHandler-=value;}
		}

		public class SelectedEventArgs: EventArgs
		{
			public bool selected;

			public SelectedEventArgs(bool selected)
			{
				this.selected=selected;
			}
		}

		protected override void OnClick(EventArgs e)
		{
			base.OnClick (e);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			if (collection.Count==0) { base.OnMouseDown (e); return; }
			int index=this.getClickedItem(e.X);
			fenlerenTabItem tmpItem=(fenlerenTabItem)collection[index];
			// When the selection moves to another tab, handlers run after the old tab's flag is
			// cleared but before the new tab's flag is set.
			SelectedEventArgs e1=new SelectedEventArgs(true);
			if (this.selected==null)
			{
				this.selected=tmpItem;
				this.selected.selected=true;
				this.OnSelectedChanged(e1);
			}
			else if (tmpItem!=this.selected)
			{
				this.selected.selected=false;
				this.selected=tmpItem;
				this.OnSelectedChanged(e1);
				this.selected.selected=true;
			}
			this.Invalidate();
			base.OnMouseDown (e);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			if (collection.Count==0) { base.OnMouseUp (e); return; }
			int index=this.getClickedItem(e.X);
			fenlerenTabItem tmpItem=(fenlerenTabItem)collection[index];
			SelectedEventArgs e1=new SelectedEventArgs(true);
			// On release, a tab other than the one selected on press becomes selected. Unlike
			// press, this sets the flag before handlers run, and it does nothing while no tab is
			// selected.
			if ((this.selected!=null)&&(tmpItem!=this.selected))
			{
				this.selected.selected=false;
				this.selected=tmpItem;
				this.selected.selected=true;
				OnSelectedChanged(e1);
			}
			this.Invalidate();
			base.OnMouseUp (e);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			// Everything is drawn into an off-screen bitmap and copied to the screen at once.
			// Clear(BackColor) covers the whole area, so OnPaintBackground is left empty.
			Bitmap canvasSurface=new Bitmap(this.Width,this.Height);
			Graphics canvasGraphics=Graphics.FromImage(canvasSurface);
			canvasGraphics.Clear(BackColor);
			Pen pen=	new Pen(Color.Black);

			// With an empty list, maxIndex is −1 and the loop draws nothing.
			int FVIindex=collection.Count > 0 ? this.getFirstVisibleItem(topX) : 0;

			int maxIndex=	collection.Count > 0 ? getLastVisibleItem(FVIindex) : -1;

			for (int i=FVIindex; i<(maxIndex+1); i++) 
			{
				DrawBounds(canvasGraphics,i);
				DrawText(canvasGraphics,i);
			}

			e.Graphics.DrawImage(canvasSurface,0,0);

			canvasSurface.Dispose();
			pen.Dispose();
			canvasGraphics.Dispose();
			base.OnPaint (e);
		}

		protected override void OnPaintBackground(PaintEventArgs e)
		{
		}
	}
}
