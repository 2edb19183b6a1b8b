/*
 * Word-wrapping text panel that recomputes its own height from its text. Setting Text splits the
 * string into space-separated tokens (PrepareText). CalculateHeight then measures each token
 * against the current Width, appends "\n" to a token wherever the next one no longer fits, and
 * grows Height line by line. PrepareDrawStrText joins the tokens back into gText, which OnPaint
 * draws with a thin border onto an off-screen bitmap. While Locked, which is the initial state,
 * key events are not forwarded to the base Panel.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZenlaVo.Controls
{
	public class fenlerenTextBox : Panel
	{
		private bool mLocked = true;
		private Color backColor;
		private Brush bBrush;
		private Font font;
		private Pen gPen;
		private string gText;
		private int height;
		private string text;
		private string[] textArr;
		private Pen wPen;
		private Control oldParent;

		public fenlerenTextBox()
		{
			font = new Font(FontFamily.GenericSansSerif,8.0f,FontStyle.Regular);
			wPen = new Pen(Color.WhiteSmoke);
			gPen = new Pen(Color.Gray);
			bBrush = new SolidBrush(Color.Black);
			
			height = 20;
			backColor = Color.White;
			text = "";
			gText = "";
		}

		/// <summary>
		/// Greedy line layout: a 3 px left margin and a 5 px gap after each non-blank token. Height
		/// starts at 3 and grows by one measured token height per line; textArr may be rewritten
		/// with extra "\n" endings.
		/// </summary>
		private void CalculateHeight()
		{
			int x = 3;
			int space = 5;
			int defaultHeight = 3;

			// The bitmap exists only to get a Graphics for MeasureString; both are disposed before
			// the method returns.
			Bitmap bmp = new Bitmap(Width,height);
			Graphics gr = Graphics.FromImage(bmp);
			gr.Clear(backColor);

			int currentX = x;
			this.Height = defaultHeight;
			bool isFirstLine = true;
			for(int i=0;i<textArr.Length;i++)
			{
				string str = textArr.GetValue(i).ToString();
				SizeF size = gr.MeasureString(str,font);
				// A blank token with no newline comes from consecutive spaces; it is given a fixed
				// 5 px width and twice the font size as height instead of its measured size.
				if (str.LastIndexOf("\n")<0 && str.Trim().Length==0)
				{
					size.Width = space;
					size.Height = font.Size*2;
				}
				
				// A token wider than the whole control at the start of a line adds a line of
				// height, but currentX is not advanced, so the next token also starts at the
				// margin.
				if (currentX==x && size.Width+currentX > Width)
					Height += (int)size.Height;
				else if (size.Width+currentX <= Width)
				{
					// Only the first fitting token with a non-zero height adds the height of the
					// first line; later tokens on that line add nothing.
					if (isFirstLine)
					{
						if ((int)size.Height == 0)
							isFirstLine = true;
						else
                        {
							Height += (int)size.Height;
							isFirstLine = false;
                        }
					}
					if (str.Trim().Length != 0)
						currentX += (int)size.Width + space;
					else
						currentX += (int)size.Width;
					// A token ending in "\n" closes the line: the cursor returns to the margin and
					// another line of height is added.
					if (str.Length>0 && str[str.Length-1]=='\n')
					{
						currentX = x;
						Height += (int)size.Height;
					}
				}
				else if (currentX > x && size.Width+currentX > Width)
				{
					// Example with Width 100: "hello" is 60 wide, so currentX goes 3 → 68; the
					// next word is 40 wide, 68+40 > 100, so "hello" becomes "hello\n" and the word
					// starts a new line at 3+40+5 = 48.
					string strnew = textArr.GetValue(i-1).ToString();
					textArr.SetValue(strnew+"\n",i-1);
					Height += (int)size.Height;
					currentX = x;
					if (str.Trim().Length != 0)
						currentX += (int)size.Width + space;
					else
						currentX += (int)size.Width;
					if (str.Length>0 && str[str.Length-1]=='\n')
					{
						currentX = x;
						Height += (int)size.Height;
					}
				}
			}

			// Adds a bottom margin equal to the top one.
			Height += defaultHeight;

			bmp.Dispose();
			gr.Dispose();
			// Must run after the layout loop, because the "\n" endings it inserted decide where
			// gText breaks.
			PrepareDrawStrText();
			Invalidate(ClientRectangle);
		}

		protected override void Dispose(bool disposing)
		{
			font.Dispose();
			wPen.Dispose();
			gPen.Dispose();
			bBrush.Dispose();
			base.Dispose(disposing);
		}

		private void DrawBounds(Graphics g)
		{
			g.DrawRectangle(wPen,0,0,Width,height-1);
			g.DrawLine(gPen,0,height-1,Width-1,height-1);
			g.DrawLine(gPen,Width-1,3,Width-1,height-1);
		}

		private void DrawText(Graphics g)
		{
			int x = 3;
			int y = 3;
			g.DrawString(gText,font,bBrush,x,y);
		}

		/// <summary>
		/// Key down, up and press events reach the base Panel only when Locked is false.
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			if (!mLocked)
				base.OnKeyDown (e);
		}

		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			// When locked, the keypress is also marked handled.
			if (!mLocked)
				base.OnKeyPress (e);
			else
				e.Handled = true;
		}

		protected override void OnKeyUp(KeyEventArgs e)
		{
			if (!mLocked)
				base.OnKeyUp (e);
		}

		/// <summary>
		/// Draws into a bitmap sized Width by the height field, then copies that bitmap onto the
		/// control in one call.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			Bitmap bmp = new Bitmap(Width,height);

			Graphics g = Graphics.FromImage(bmp);
			g.Clear(backColor);
			DrawText(g);
			DrawBounds(g);

			e.Graphics.DrawImage(bmp,0,0);
			base.OnPaint (e);
			bmp.Dispose();
			g.Dispose();
		}

		/// <summary>
		/// Intentionally empty; OnPaint clears its bitmap with backColor and covers the area
		/// itself.
		/// </summary>
		protected override void OnPaintBackground (PaintEventArgs e)
		{
			
		}

		/// <summary>
		/// Moves the Resize subscription from the previous parent to the new one, so only the
		/// current parent's resizes call parent_Resize.
		/// </summary>
		protected override void OnParentChanged (EventArgs e)
		{
			base.OnParentChanged (e);
			if (oldParent != null) oldParent.Resize -= new EventHandler(parent_Resize);
			oldParent = Parent;
			if (Parent != null)
			{
				Parent.Resize += new EventHandler(parent_Resize);
				UpdateWidth();
			}
		}

		protected void parent_Resize(object o,EventArgs e)
		{
			if (Parent != null)
				UpdateWidth();
		}

		/// <summary>
		/// Tokens that end in "\n" are appended as they are, others get a trailing space;
		/// ["a\n","b","c"] gives "a\nb c ".
		/// </summary>
		private void PrepareDrawStrText()
		{
			gText = "";
			for(int i=0;i<textArr.Length;i++)
			{
				int len = textArr.GetValue(i).ToString().Length-1;
				if (len>=0 && textArr.GetValue(i).ToString()[len]=='\n')
					gText += textArr.GetValue(i).ToString();
				else
					gText = gText+textArr.GetValue(i).ToString()+" ";
			}
		}

		private void PrepareText()
		{
			// Putting a space after each newline keeps the "\n" at the end of the preceding token:
			// "a\nb c" becomes "a\n b c" and splits into ["a\n","b","c"].
			textArr = text.Replace("\n","\n ").Split(' ');
			if (textArr.Length == 0)
				textArr.SetValue(text,0);
		}

		private void UpdateWidth()
		{
			int curW = Width;
			int parW = Parent.Width;
		}

		public override Color BackColor
		{
			get { return backColor; }
			set { backColor = value; }
		}

		/// <summary>
		/// Font and BackColor only store the value; a new font affects measuring only on the next
		/// Text assignment.
		/// </summary>
		public override Font Font
		{
			get { return font; }
			set { font = value; }
		}

		/// <summary>
		/// Keeps the private height field, which OnPaint and DrawBounds use, in step with the base
		/// control height.
		/// </summary>
		public int Height
		{
			get{ return height;}
			set{ 
				    height=value;
				    base.Height = value;}
		}

		public bool Locked
		{
			get { return mLocked; }
			set { mLocked = value; }
		}

		/// <summary>
		/// PrepareText must run before CalculateHeight, which reads textArr. A null value throws in
		/// PrepareText at text.Replace.
		/// </summary>
		public override string Text
		{
			get { return text; }
			set {	text = value;
				PrepareText();
				CalculateHeight();}
		}	
	}
}
