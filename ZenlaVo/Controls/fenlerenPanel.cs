/*
 * Draws a vertically scrolled list of fenlerenListItem rows and tracks which row is selected. Rows
 * are added with Add and must sit in collection in ascending LCoord.Y order, because the click and
 * visibility lookups binary-search on that coordinate. OnPaint finds the first and last rows in
 * view from topY and the parent's height. It then draws each row's background, icon and
 * word-wrapped text with inline smileys into an off-screen bitmap and copies that bitmap to the
 * screen in one step. Mouse press and release move the selection and raise SelectedChanged with
 * the selected item as sender.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;	
using ZenlaVo.Core;

namespace ZenlaVo.Controls
{
	/// <summary>
	/// Summary description for fenlerenPanel.
	/// </summary>
	public class PanelEx:Panel
	{
		/// <summary>
		/// Rows in display order; getClickedItem, getFirstVisibleItem and getLastVisibleItem index
		/// into it by position and assume LCoord.Y grows with the index.
		/// </summary>
		public ArrayList collection;
		/// <summary>
		/// Item chosen by the last mouse press; null until the first press, and no code here sets
		/// it back to null.
		/// </summary>
		public fenlerenListItem selected;
		public Color selectioncolor;
		/// <summary>
		/// Vertical scroll offset: OnPaint looks for the first row to draw at this Y, and
		/// getLastVisibleItem adds the gap between it and that row's top to the visible height.
		/// </summary>
		public int  topY;

		#region Events
		/// <summary>
		/// Raised with the selected item as sender, not the panel. The args' flag is false when a
		/// press moves the selection, and true for a repeated press on the same row or for a
		/// release.
		/// </summary>
		public event SelectedHandler SelectedChanged;
		#endregion

		#region Delegates
		/// <summary>
		/// Nested type used by SelectedChanged; inside this class it hides the namespace-level
		/// SelectedHandler of the same name.
		/// </summary>
		public delegate void SelectedHandler(object sender, SelectedEventArgs e);
		#endregion

		public PanelEx()
		{
			collection = new ArrayList();
			topY = 0;
			selectioncolor = Color.LightSkyBlue;
		}

		/// <summary>
		/// Appends at the end without sorting or repainting. The binary searches need rows added in
		/// ascending Y order, and the caller has to invalidate the panel itself.
		/// </summary>
		public void Add(fenlerenListItem item)
		{
			collection.Add(item);
		}

		#region Drawmeths
		#region ItemLoop'e
		/// <summary>
		/// Fills the full panel width from the row's LCoord.Y down by its Height with the row's
		/// BackColor. Bordered rows get a WhiteSmoke frame with gray bottom and right edges, and a
		/// selected row adds a black line one pixel inside those two edges.
		/// </summary>
		private void DrawBounds(Graphics g, int i)
		{
			fenlerenListItem item = (fenlerenListItem)collection[i];
			Brush backBrush  = new SolidBrush(item.BackColor);

			Point pt         = item.LCoord;
			g.FillRectangle(backBrush, 0, pt.Y, Width, item.Height);
			backBrush.Dispose();

			if (item.isBordered == true)
			{
				Pen lightpen     = new Pen(Color.WhiteSmoke);
				Pen graypen      = new Pen(Color.Gray);
				Pen blackpen     = new Pen(Color.Black);

				g.DrawRectangle(lightpen, 0, pt.Y, Width, item.Height - 1);
				g.DrawLine(graypen, 0, (pt.Y + item.Height) - 1, Width - 1, (pt.Y + item.Height) - 1);
				g.DrawLine(graypen, Width - 1, pt.Y + 2, Width - 1, pt.Y + item.Height -1 );
				if (item.selected)
				{
					g.DrawLine(blackpen, 0, pt.Y + item.Height - 2,  Width - 2, pt.Y + item.Height - 2);
					g.DrawLine(blackpen, Width - 2, pt.Y + 1 ,  Width - 2,  pt.Y + item.Height - 2);
				}
				lightpen.Dispose(); graypen.Dispose(); blackpen.Dispose();
			}
		}


		/// <summary>
		/// Draws the row's image at x 0 and the row's top, but only when ImageIndex is non-negative
		/// and below the image list's count. Pure black pixels are keyed out as transparent.
		/// </summary>
		private void DrawIcon(Graphics g, int i, int x, int y)
		{
			ImageAttributes attributes = new ImageAttributes();
			fenlerenListItem item = (fenlerenListItem)collection[i];

			if ((item.ImageIndex >= 0) && (item.imageList != null) && (item.imageList.Images.Count > item.ImageIndex))
			{	
				Point pt = item.LCoord;
				Image icon = item.imageList.Images[item.ImageIndex];
				Rectangle rect = new Rectangle(0, pt.Y, icon.Width, icon.Height);

				attributes.SetColorKey(Color.FromArgb(0, 0, 0), Color.FromArgb(0, 0, 0));
				g.DrawImage(icon, rect, 0, 0, icon.Width, icon.Height, GraphicsUnit.Pixel, attributes);
				icon.Dispose();
			}
			attributes.Dispose();
		}
		/// <summary>
		/// Draws smiley number sindex as a scale-by-scale square cut from the horizontal strip
		/// ConfigParser.Instance.smileys, with the strip's top-left pixel colour made transparent.
		/// If the square would pass MaxWidth, it wraps to x 3 and moves one scale lower. Example:
		/// scale 16 and sindex 3 copy source x 48 to 64. cposX advances by scale even when no strip
		/// is loaded, so the following text is placed as if the smiley had been drawn.
		/// </summary>
		private void DrawSmile(Graphics g, int scale, int sindex, ref float cposX, ref float cposY, int MaxWidth)
		{
			ImageAttributes attributes = new ImageAttributes();
			const int pBorder = 3;
			float width= cposX + scale;
			if (width > MaxWidth)
			{
				cposX = pBorder;
				width= cposX + scale;
				cposY+= scale;
			}
			if	(ConfigParser.Instance.smileys != null)
			{
				Rectangle rect = new Rectangle((int)cposX, (int)cposY, scale, scale);
				Color keyColor = ConfigParser.Instance.smileys.GetPixel(0,0);
				attributes.SetColorKey(keyColor, keyColor);
				g.DrawImage(ConfigParser.Instance.smileys, rect, sindex*scale, 0, 
					scale, scale, GraphicsUnit.Pixel, attributes); 
			}
			attributes.Dispose();
			cposX += scale;
		}


		/// <summary>
		/// Lays out row i's words (textArr) left to right, wrapping at the item's Width.
		/// HeightSoFar carries the horizontal pen position and WidthSoFar the vertical one. Text
		/// starts 3 px in (21 px with an icon) and 3 px below the row top. Smileys are 32 px in VGA
		/// mode and 16 px otherwise.
		/// </summary>
		private void DrawText(Graphics g, int i)
		{
			const int pBorder = 3;
			int xBegin    = pBorder;
			const int yBegin = 3;    

			Brush bBrush = new SolidBrush(ForeColor);
			
			fenlerenListItem sitem = (fenlerenListItem)collection[i];
			if (sitem.ImageIndex >= 0)
				xBegin+= 18;

			Point  pt = sitem.LCoord;
			ImageAttributes attributes = new ImageAttributes();
			SizeF strsize = new SizeF(0,0);
			SizeF spcsize = g.MeasureString(" ", sitem.Font);
			int scale = (ConfigParser.Instance.settings_vgamode)? 32 : 16;
			float WidthSoFar = pt.Y + yBegin;
			float HeightSoFar = xBegin;
			string workString;
			foreach (string st in sitem.textArr)
			{
				// A newline inside a word ends the line after that word; the newline itself is
				// stripped before matching and drawing.
				bool hasLn = (st.IndexOf("\n", 0) >= 0);
				workString = st.Replace("\n", "");
				// A whole-word smiley match yields its strip index; -1 means the word is then
				// searched for smileys embedded inside it.
				int ind = sitem.imgR.CheckWord(workString);
				if (ind == -1)
				{
					int i1 = 0, i2 = 0;
					// Judging by how the results are used, i1 is the length of the text before the
					// embedded match and i2 the number of characters the match covers. The loop
					// draws the prefix and the smiley, then repeats on whatever follows.
					ind = sitem.imgR.CheckEmbWord(workString, ref i1, ref i2);
					if (ind != -1)
						while (workString != string.Empty)
						{
							string substring = workString.Substring(0, i1);
							workString = workString.Substring(i1+i2);
							DrawText(g, substring, ref HeightSoFar, ref WidthSoFar, sitem.Width, sitem.Font, bBrush);
							DrawSmile(g, scale, ind, ref HeightSoFar, ref WidthSoFar, sitem.Width);
							// Reset so an empty remainder is handled below as plain text. ind is
							// always -1 once this loop ends, so only whole-word smileys reach the
							// DrawSmile call further down.
							ind = -1;
							if (workString != string.Empty)
							{
								ind = sitem.imgR.CheckEmbWord(workString, ref i1, ref i2);
								if (ind == -1)
								{
									strsize = g.MeasureString(workString, sitem.font);
									break;
								}
							}
						}
					if (ind == -1)
					{
						// An empty remainder is measured as one space, so the wrap test and the
						// advance still use a non-zero width.
						if (workString == String.Empty)
						{
							workString = " ";
							strsize = g.MeasureString(workString, sitem.font);
						}
						else
							strsize = g.MeasureString(workString, sitem.font);
					}
				}
				else
				{
					// Whole-word smileys are sized scale wide and scale + 2 high; that height
					// becomes the line step if they wrap.
					strsize = new SizeF(scale, scale+2);
				}
				float xEnd = (HeightSoFar + strsize.Width);
				// Wraps before drawing. Example: with Width 100, a pen at 80 and a 30 px word, the
				// pen moves back to xBegin and one word-height down.
				if (xEnd > sitem.Width)
				{
					HeightSoFar = xBegin;
					xEnd = HeightSoFar + strsize.Width;
					WidthSoFar+= strsize.Height;
				}
				

				if (ind == -1)
				{
					g.DrawString(workString, sitem.Font, bBrush, HeightSoFar, WidthSoFar);
				}
				else
				{
					DrawSmile(g, scale, ind, ref HeightSoFar, ref WidthSoFar, sitem.Width);
				}
				// After a newline the pen returns to xBegin on the next line. Otherwise it moves
				// to the word's end, and xEnd becomes where a following space would end.
				if (hasLn == true)
				{ 
					HeightSoFar = xBegin;
					xEnd = HeightSoFar + strsize.Width;
					WidthSoFar += strsize.Height;
				}
				else
				{	
					HeightSoFar = xEnd;
					xEnd = HeightSoFar + spcsize.Width;	
				}
					
				// The separating space is drawn only if it fits; without a newline the pen then
				// ends up after that space.
				if (xEnd < sitem.Width)
					g.DrawString(" ", sitem.Font, bBrush, HeightSoFar, WidthSoFar);		

				if (hasLn == false)
                    HeightSoFar = xEnd;
			}
			bBrush.Dispose();
			attributes.Dispose();
		}

		/// <summary>
		/// Draws one text fragment at the pen and moves cposX to its end. Unlike the row layout, it
		/// wraps to x 3 rather than to the icon-adjusted start.
		/// </summary>
		private void DrawText(Graphics g, string word, ref float cposX, ref float cposY, int MaxWidth, Font font, Brush bBrush)
		{
			const int pBorder = 3;
			SizeF strsize = g.MeasureString(word, font);

			float width = cposX + strsize.Width;
			if (width > MaxWidth)
			{
				cposX = pBorder;
				width = cposX + strsize.Width;
				cposY+= strsize.Height;
			}

			g.DrawString(word, font, bBrush, cposX, cposY); 

			cposX = width;
		}
		#endregion
		#endregion
		#region Protected
		/// <summary>
		/// Binary search for the row under yCoord, assuming rows are in ascending LCoord.Y order;
		/// callers must make sure the collection is not empty. When only two rows remain, bottom
		/// wins only if yCoord lies strictly inside its span, otherwise top. Example: rows at Y 0,
		/// 30 and 60, each 30 high, with y 45. Mid 1 has Y 30 &lt; 45, so top becomes 1. Row 2's
		/// span 60..90 misses 45, so 1 is returned.
		/// </summary>
		protected int getClickedItem(int yCoord)
		{
			int top    = 0;
			int bottom = collection.Count - 1;
			while (top != bottom)
			{
				int medium = 0;				
				// For non-negative ints the remainder is 0 or 1, so this tests for an odd sum and
				// rounds the midpoint up.
				if (((bottom + top) % 2) >= 0.5)
					medium = (bottom + top) / 2 + 1;
				else
					medium = (bottom + top) / 2;			
			
				Point pt = ((fenlerenListItem)collection[medium]).LCoord;
				if (pt.Y < yCoord)
				{
					top = medium;
					if ((bottom - top) == 1)
					{
						pt = ((fenlerenListItem)collection[bottom]).LCoord;
						int mheight = ((fenlerenListItem)collection[bottom]).Height;
						if (((pt.Y + mheight) > yCoord) && (yCoord > pt.Y))
						{
							top = bottom;
						}
						else
							bottom = top;
					}
				}
				else
					if (pt.Y > yCoord)
				{
					bottom = medium;
					if ((bottom - top) == 1)
					{
						pt = ((fenlerenListItem)collection[bottom]).LCoord;
						int mheight = ((fenlerenListItem)collection[bottom]).Height;
						if (((pt.Y + mheight) > yCoord) && (yCoord > pt.Y))
						{
							top = bottom;
						}
						else
							bottom = top;
					}
				}
				else
				{
					// A row starting exactly at yCoord is returned directly.
					top = medium;
					bottom = medium;
				}			
			}
			return top;

		}

		/// <summary>
		/// Same search as getClickedItem but without the span test: once two rows remain, the upper
		/// one is kept. Example: rows at Y 0, 20 and 40 with yCoord 25 give mid 1, whose Y 20 &lt;
		/// 25, so top becomes 1 and the range collapses to 1.
		/// </summary>
		protected int getFirstVisibleItem(int yCoord)
		{
			int top    = 0;
			int bottom = collection.Count - 1;
			while (top != bottom)
			{
				int medium = 0;				
				if (((bottom + top) % 2) >= 0.5)
					medium = (bottom + top) / 2 + 1;
				else
					medium = (bottom + top) / 2;			
			
				Point pt = ((fenlerenListItem)collection[medium]).LCoord;
				if (pt.Y < yCoord)
				{
					top = medium;
				}
				else
					if (pt.Y > yCoord)
				{
					bottom = medium;
				}
				else if (pt.Y == yCoord)
				{
					top = medium;
					bottom = medium;
				}			
				if ((bottom - top) == 1)
				{
					bottom = top;
				}
			}
			return top;
		}

		/// <summary>
		/// Sums row heights from FVIindex until they cover endY, which is the parent's height plus
		/// how far topY sits below the first row's top. Example: topY 50, first row at Y 40 and a
		/// parent 100 high give endY 110. With 30 px rows the sums run 30, 60, 90, 120, taking four
		/// rows, so FVIindex + 3 is returned. Stops at the last row if the list runs out. Parent
		/// must be set.
		/// </summary>
		protected int getLastVisibleItem(int FVIindex)
		{
			Point pt = ((fenlerenListItem)collection[FVIindex]).LCoord;
			int diffY = topY - pt.Y;
			int endY = Parent.Height + diffY;
			int summ = 0;
			int index = FVIindex;
			while ((summ < endY) && (index < collection.Count))
			{
				summ += ((fenlerenListItem)collection[index]).Height;
				index++;
			}
			return index-1;
		}
		#endregion
		#region Events
		protected override void OnClick(EventArgs e)
		{
			base.OnClick (e);
		}

		/// <summary>
		/// The first press selects a row without setting its selected flag. Pressing another row
		/// clears the old row's flag, switches selected and repaints. Both raise the event with
		/// false. Pressing the already selected row raises it with true. With no rows, only the
		/// base handler runs.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			if (collection.Count == 0) { base.OnMouseDown(e); return; }
			int itemindex = getClickedItem(e.Y);
			fenlerenListItem item = (fenlerenListItem)collection[itemindex];
			SelectedEventArgs ea = new SelectedEventArgs(false);
			if (selected == null)
			{
				selected = item;
				OnSelectedChanged(ea);
			}
			else
				if (item != selected)
			{
				selected.selected = false;
				selected = item;
				OnSelectedChanged(ea);
				Invalidate();
			}
			else
			{
				ea = new SelectedEventArgs(true);
				OnSelectedChanged(ea);
			}	

			base.OnMouseDown (e);
		}

		/// <summary>
		/// On release the row under the pointer becomes selected with its flag set, the event fires
		/// with true and the panel repaints. Nothing happens here until a press has set selected.
		/// </summary>
		protected override void OnMouseUp(MouseEventArgs e)
		{
			if (collection.Count == 0) { base.OnMouseUp(e); return; }
			int itemindex = getClickedItem(e.Y);
			fenlerenListItem item = (fenlerenListItem)collection[itemindex];
			SelectedEventArgs ea = new SelectedEventArgs(true);
			if (selected != null)
			{
				if (item != selected)
				{
					selected.selected = false;
					selected = item;
					selected.selected = true;
					OnSelectedChanged(ea);
					Invalidate();
				}
				else
				{
					selected.selected = true;
					OnSelectedChanged(ea);
					Invalidate();
				}
			}
			base.OnMouseUp (e);
		}
		
		/// <summary>
		/// Paints into a panel-sized bitmap cleared to BackColor, then copies it to the screen in
		/// one DrawImage call. With no rows lastvi is -1, so the loop draws nothing.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			Bitmap Buffer = new Bitmap(Width, Height);
			Graphics gBuffer  = Graphics.FromImage(Buffer);
			gBuffer.Clear(BackColor);
			
			int index = collection.Count > 0 ? getFirstVisibleItem(topY) : 0;
			int lastvi = collection.Count > 0 ? getLastVisibleItem(index) : -1;
			
			// Per row the background goes first, so the icon and text are drawn over it.
			for (int i = index; i < lastvi+1; i++)
			{
				DrawBounds(gBuffer, i);
				DrawIcon(gBuffer, i, 1, 1);			
				DrawText(gBuffer, i);
			}
			
			e.Graphics.DrawImage(Buffer, 0, 0);
			Buffer.Dispose();
			gBuffer.Dispose();
			base.OnPaint (e);
		}

		/// <summary>
		/// Empty, so no separate background pass runs; OnPaint's buffer already clears and covers
		/// the whole area.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
		}

		/// <summary>
		/// Raises SelectedChanged with the selected item as sender; does nothing when there are no
		/// subscribers.
		/// </summary>
		protected virtual void OnSelectedChanged(SelectedEventArgs e)
		{
			if (SelectedChanged != null)
				SelectedChanged(selected, e);
		}
		#endregion


		#region EventClasses

		/// <summary>
		/// selected is false when a press moved the selection to a new row, and true for a repeated
		/// press or a release.
		/// </summary>
		public class SelectedEventArgs:EventArgs
		{
			public bool selected;

			public SelectedEventArgs(bool selected)
			{
				this.selected = selected;
			}
		}
		#endregion
	}

	/// <summary>
	/// Namespace-level delegate taking plain EventArgs; SelectedChanged uses the nested
	/// PanelEx.SelectedHandler instead.
	/// </summary>
	public delegate void SelectedHandler(object sender, EventArgs e);
}
