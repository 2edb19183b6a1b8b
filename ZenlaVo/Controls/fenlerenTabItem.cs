/*
 * Describes one tab: its caption, an optional icon from a fenlerenBitmap, colours, font and a
 * flashing state. Its size comes from measuring the caption, not from Control layout. Setting
 * Text, Font (once Parent is set) or ImageIndex recomputes width and height and raises ItemResized
 * with the width change, so a container can move later tabs. BackColor and TabIcons changes, and
 * each flash tick, raise RefreshItem to ask for a repaint. While FlashEnable is on, a 500 ms timer
 * toggles Flashed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ZenlaVo.Core;


namespace ZenlaVo.Controls
{
	/// <summary>
	/// Summary description for fenlerenTabItem.
	/// </summary>
	public class fenlerenTabItem : System.Windows.Forms.Control
	{
		/// <summary>
		/// Caption rebuilt by PrepareDrawStrText: words joined with single spaces, except words
		/// ending in a newline, which get no added space.
		/// </summary>
		public string      gText;
		public bool        isBordered;
		public int         imageindex;
		/// <summary>
		/// Position within the tab strip; fenlerenTabAutoScrollPanel.Add sets x to the strip width
		/// that came before this item.
		/// </summary>
		public Point       LCoord;
		public Panel       tabsheet;
		public object      Tag;
		public fenlerenBitmap  _TabIcons;
		private Color      backColor;
		private int        height;
		private Font       font;
		private Color      foreColor;
		private string     text;
		private string[]   textArr;
		private object     parent;
		private  int       width;
		private  bool      flash;
		private  Timer     myTimer;

		public bool selected;

		#region Events

		public event MemoHandler             EventAsMemo;
		public event ItemResizedHandler      ItemResized;
		public event RefreshItemHandler      RefreshItem;

		#endregion

		#region Delegates
		public delegate void MemoHandler(object sender, EventArgs e);
		public delegate void ItemResizedHandler(object sender, ChangedEventArgs e);
		public delegate void RefreshItemHandler(object sender, EventArgs e);
		#endregion

		public fenlerenTabItem()
		{
			text      = "";
			isBordered= true;
			imageindex= -1;
			flash     = false;
			myTimer   = null;
			// 8 pt sans serif; CalculateWidth measures the caption with it.
			font      = new Font(FontFamily.GenericSansSerif, (float)8, FontStyle.Regular);
			foreColor = Color.Black;
			parent    = null;
			height    = 25;
			tabsheet  = new Panel();
			tabsheet.BackColor = Color.White;
			// Goes through the BackColor setter, which raises RefreshItem to whatever is
			// subscribed at that point.
			BackColor = Color.White;
			gText     = "";
			LCoord    = new Point(0,0);
		}

		public fenlerenTabItem(String text):this()
		{
			this.text = text;
		}

		#region Trash
		private void 
			starttimer()
		{
			myTimer = new Timer();
			myTimer.Tick += new EventHandler(myTimer_Tick);
			myTimer.Interval = 500; 
			myTimer.Enabled = true;
		}

		private void 
			endtimer()
		{
			myTimer.Enabled = false;         
			myTimer.Dispose();
		}

		/// <summary>
		/// Finalizer disposes a timer that is still referenced.
		/// </summary>
		~fenlerenTabItem()
		{
			if (myTimer != null)
				this.myTimer.Dispose();
		}
		#endregion

		private void    
			PrepareDrawStrText()
		{
			gText = "";
			for (int i = 0; i < textArr.Length; i++)
			{
				int j = textArr.GetValue(i).ToString().Length - 1;
				if ((j>=0) && (textArr.GetValue(i).ToString()[j] == '\n'))
					gText += textArr.GetValue(i).ToString();
				else
					gText = gText + textArr.GetValue(i).ToString() + " ";
			}
		}

		/// <summary>
		/// Turns newlines into spaces and splits on spaces. The padding added by Text gives empty
		/// first and last entries: " ab " splits into "", "ab", "".
		/// </summary>
		public void 
			PrepareText()
		{
			string tmp = text.Replace("\n"," ");
			textArr = tmp.Split(' ');
			if (textArr.Length == 0)
				textArr.SetValue(tmp, 0);
		}

		/// <summary>
		/// Measures the text, updates the item size and returns the text width
		/// </summary>
		/// <returns></returns>
		public int 
			CalculateWidth()
		{
            // Measures on a throwaway 1×1 bitmap's Graphics. Height becomes text height + 11 and
            // width text width + 6 (22 and 12 in VGA mode), plus TabIcons.ImageSize when an icon
            // is set, so TabIcons must be set then. Example: 40 × 13 text in normal mode gives 46
            // × 24.
            int modifier = 1;
            if (Core.ConfigParser.Instance.settings_vgamode){
                modifier = 2;
            }
			Bitmap bmp = new Bitmap(1, 1);
			Graphics g = Graphics.FromImage(bmp);
			SizeF strsize = g.MeasureString(text,this.Font);			
			g.Dispose();
			bmp.Dispose();
			height = (int)strsize.Height + 11*modifier;
			width  = (int)strsize.Width + 6*modifier;
			if (imageindex >= 0)
				width+= _TabIcons.ImageSize;
			// gText is built from the current textArr, so PrepareText must run first whenever the
			// caption changes.
			PrepareDrawStrText();
			return (int)strsize.Width;
		}


		/// <summary>
		/// Raises the EventAsMemo event
		/// </summary>
		public void 
			AsMemo()
		{
			this.OnEventAsMemo(EventArgs.Empty);
		}

		#region Events
		public void 
			OnEventAsMemo(EventArgs e)
		{
			if (this.EventAsMemo != null)
			{
				EventAsMemo(this, e);
			}
		}

		public void 
			OnRefreshItem(EventArgs e)
		{
			if (this.RefreshItem != null)
			{
				RefreshItem(this, e);
			}
		}

		public void 
			OnItemResized(ChangedEventArgs e)
		{
			if (this.ItemResized != null)
			{
				ItemResized(this, e);
			}
		}
		#endregion

		#region Event-handler's

		/// <summary>
		/// Each tick flips Flashed and asks for a repaint through RefreshItem.
		/// </summary>
		private void 
			myTimer_Tick(object sender, EventArgs e)
		{
			if (flash == true)
				flash = false;
			else
				flash = true;
			OnRefreshItem(EventArgs.Empty);
		}

		#endregion

		#region Properties

		/// <summary>
		/// The getter trims the padding. The setter stores the value with one space on each side,
		/// re-splits and re-measures it, then reports the width change. Example: width going from
		/// 46 to 70 sends a delta of 24.
		/// </summary>
		public override string
			Text
		{
			get
			{
				return text.Trim();
			}
			set
			{
				int oldWidth = width;	
				text = " " + value + " ";
				PrepareText();
				this.CalculateWidth();
				int delta = width - oldWidth;
				ChangedEventArgs args = new ChangedEventArgs(delta);
				OnItemResized(args);
			}
		}

		public Color 
			BackColor
		{
			get
			{
				return backColor;
			}
			set
			{
				backColor = value;
				OnRefreshItem(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Re-measures and raises ItemResized only when the new font is non-null and this class's
		/// object-typed Parent is set; otherwise the font is just stored.
		/// </summary>
		public Font 
			Font
		{
			get
			{
				return font;
			}
			set
			{
				int oldWidth = this.width;
				font = value;
				if ((font != null) && (Parent != null))
				{
					PrepareText();
					this.CalculateWidth();
					int delta = width - oldWidth;
					ChangedEventArgs args = new ChangedEventArgs(delta);
					OnItemResized(args);
				}
			}
		}

		public Color 
			ForeColor
		{
			get
			{
				return foreColor;
			}
			set
			{
				foreColor = value;
			}
		}

		public int 
			Height
		{
			get
			{
				return height;
			}
			set
			{
				height = value;
			}
		}

		public object 
			Parent
		{
			get
			{
				return parent;
			}
			set
			{
				parent = value;
			}
		}

		public Size 
			Size
		{
			get
			{
				return new Size(width, height);
			}
			set
			{
				width  = value.Width;
				height = value.Height;
			}
		}

		public int 
			Width
		{
			get
			{
				return width;
			}
			set
			{
				width = value;
			}
		}

		/// <summary>
		/// true starts a new timer when none exists or the last one is stopped. false stops and
		/// disposes a running timer and clears Flashed. The disposed timer stays referenced, and
		/// because it is stopped, a later true creates a fresh one.
		/// </summary>
		public bool 
			FlashEnable
		{
			set
			{
				bool isflashed;
				if (value == true)
				{
					isflashed = myTimer != null;
					if (((isflashed) && !(myTimer.Enabled)) || (!isflashed))
					{
						starttimer();
					}
				}
				else
				{
					isflashed = myTimer != null;
					if ((isflashed) && (myTimer.Enabled))
					{
						endtimer();
						flash = false;
					}
				}
			}
		}

		public bool 
			Flashed
		{
			get
			{
				return flash;
			}
		}


		public fenlerenBitmap 
			TabIcons
		{
			get
			{
				return _TabIcons;
			}
			set
			{
				_TabIcons = value;
				OnRefreshItem(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Negative values always clear the icon and re-measure. Non-negative values are accepted
		/// only when TabIcons is set and the index is below its Count; anything else is ignored
		/// without an event.
		/// </summary>
		public int 
			ImageIndex
		{
			get
			{
				return imageindex;
			}
			set
			{
				int oldWidth = this.width;
				if (value < 0)
				{
					imageindex = value;
					this.CalculateWidth();		
					int delta = width - oldWidth;
					ChangedEventArgs args = new ChangedEventArgs(delta);
					OnItemResized(args);
					return;
				}
				if ((_TabIcons != null) && (value < _TabIcons.Count))
				{
					imageindex = value;
					this.CalculateWidth();				
					int delta = width - oldWidth;
					ChangedEventArgs args = new ChangedEventArgs(delta);
					OnItemResized(args);
				}
			}
		}

		#endregion

		public override string ToString()
		{
			return text.Trim();
		}
	}
}
