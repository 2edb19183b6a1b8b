/*
 * Describes one laid-out piece of a view, with its position, colors, text and style, and swaps its
 * colors while it is selected.
 */
using System;
using System.Drawing;

namespace ZenlaVo.Controls.fenlerenView
{
	public class fenlerenViewBlock
	{
		public Color SelectedBackColor;
		public Color SelectedForeColor;
		private bool _selected;
		private Color bk;
		private Color fk;
		public int AbsTop;
		public Color BackColor;
		public Rectangle ClientRectangle;
		public int Font;
		public Color ForeColor;
		public int HOffset;
		public Rectangle ImageRectangle; 
		public int ItemNo;
		public int OffsetLeft;
		public int OffsetTop;
		public object owner;
		public fenlerenViewBlockStyle style;
		public object Tag;
		public string Text;
		public fenlerenViewBlockType Type;

		
		public fenlerenViewBlock()
		{
            SelectedBackColor = Color.LightGray;
            SelectedForeColor = Color.Red;
			_selected = false;
            OffsetLeft = 0;
			OffsetTop = 0;
		}
		
		public bool Selected 
		{
			get 
			{ 
				return _selected; 
			}
			set 
			{ 
				// Text blocks with empty text ignore selection, so their colors and flag stay
				// unchanged.
				if (Type == fenlerenViewBlockType.Text && Text == string.Empty) return;
				// On selecting, the current colors are saved in bk and fk before the selected
				// colors replace them. They are restored only when a selected block is deselected,
				// so setting the same value again leaves the saved colors untouched.
				if (value == true && _selected == false) 
				{
					bk = BackColor;
					fk = ForeColor;
					
					ForeColor = SelectedForeColor;
					BackColor = SelectedBackColor;
				}
				else if (value == false && _selected == true) 
				{
					ForeColor = fk;
					BackColor = bk;
				}
                _selected = value;
			}
		}
	}
}
