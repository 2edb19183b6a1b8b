/*
 * Templates that turn item values into display blocks, together with a node collection that
 * presents its nodes' blocks as one flat list. Each template carries colors, a width, a default
 * font, and a Graphics built on a 1x1 bitmap, all of which Dispose releases. CalcModule appends
 * blocks to the collection passed by ref. The base version throws, so only overriding templates
 * can be used. The chat-message template does no drawing itself: it splits each message into two
 * calls to other templates taken from the shared template collection. fenlerenViewItem is the
 * entry point that pushes an item's colors into its template and runs it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZenlaVo.Controls.fenlerenView
{
	public class fenlerenViewTemplate:IDisposable, ImgsViewTemplate
	{
		protected int _width;
		protected Color _forecolor, _backcolor;
		protected Font _basefont;
		protected Bitmap bmp;
		protected Graphics g;
		protected int DefaultFontID=-1;
		public fenlerenViewTemplate()
		{
			_forecolor = Color.Black;
			_backcolor = Color.White;
			_basefont = new Font("Verdana",8, FontStyle.Regular);
			bmp = new Bitmap(1,1);
			g = Graphics.FromImage(bmp);
		}
		#region Methods
		public virtual ImgsViewBlockCollection CalcModule(object[] values, ref ImgsViewBlockCollection coll, ref fenlerenViewTemplateCollection templ, ref fenlerenViewFontCollection fonts)
		{
			throw new Exception("The method or operation is not implemented.");
		}
		public void Dispose()
		{
			_basefont.Dispose();
			bmp.Dispose();
			g.Dispose();
		}
		public int GetWidth()
		{
			return _width;
		}
		public virtual void SetColors(Color ForeColor, Color BackColor)
		{
			_backcolor = BackColor;
			_forecolor = ForeColor;
		}
		public void SetWidth(int value)
		{
			_width = value;
		}
		#endregion
		#region Properties
		public Color BackColor
		{
			get{return _backcolor;}
			set{_backcolor = value;}
		}
		public Font DefaultFont
		{
			get{return _basefont;}
			set{_basefont = value;}
		}
		public Color ForeColor
		{
			get{return _forecolor;}
			set{_forecolor = value;}
		}
		public int Width
		{
			get{return _width;}
			set{_width = value;}
		}
		#endregion
	}
	public class fenlerenViewTemplateSkypeStyle:fenlerenViewTemplate
	{
		#region Methods
		
		/// <summary>
		/// Expects values[0] to be a chat message. Incoming messages get a blue header on light sky
		/// blue and outgoing ones black on light gray; any other direction keeps the current
		/// colors. templ[0] receives the time followed by the bolded nickname. The colors are then
		/// reset to black on white, and templ[1] renders the message text. Both calls append to the
		/// same coll in that order.
		/// </summary>
		public override ImgsViewBlockCollection CalcModule(object[] values, ref ImgsViewBlockCollection coll, ref fenlerenViewTemplateCollection templ, ref fenlerenViewFontCollection fonts)
		{
			if(values.Length > 0)
			{
				Core.mChatMessage msg = (Core.mChatMessage)values[0];
				Core.mChatMessageDirection dir = msg.direction;
				switch(dir)
				{
					case Core.mChatMessageDirection.Incoming:
						_backcolor = Color.LightSkyBlue;
						_forecolor = Color.Blue;
						break;
					case Core.mChatMessageDirection.Outgoing:
						_backcolor = Color.LightGray;
						_forecolor = Color.Black;
						break;
				}
				templ[0].SetColors(ForeColor, BackColor);
				templ[0].CalcModule(
					new object[]{
									msg.msgtime + " <b>"+ msg.frommsg.nickname+"</b>"
								},
					ref coll,
					ref templ, 
					ref fonts
					);

				_backcolor = Color.White;
				_forecolor = Color.Black;

				templ[1].SetColors(ForeColor, BackColor);
				templ[1].CalcModule(
					new object[]{
									msg.msgtext
								},
					ref coll,
					ref templ, 
					ref fonts
					);
			}
			return coll;
		}
		#endregion
	}
	/// <summary>
	/// Flattens the blocks of its nodes into block_cache. Count and the indexer rebuild the cache
	/// first whenever cache_bad is set, which the constructor does so the first read always
	/// rebuilds.
	/// </summary>
	public class fenlerenViewNodeCollection:ImgsViewBlockCollection
	{
		fenlerenViewTreeNodesCollection _elems;
		int _height =0;
		public fenlerenViewTree owner;
		
		public bool cache_bad=false;
		
		public fenlerenViewNodeCollection()
		{
			block_cache = new fenlerenViewBlockCollection();
			cache_bad = true;
			_elems = new fenlerenViewTreeNodesCollection();
			_elems.parent = this;
		}
		#region Properties
		public fenlerenViewBlockCollection BlockCache{get{return block_cache;}}
		fenlerenViewBlockCollection block_cache;
		public int Count
		{
			get
			{
				if(cache_bad)
					RefreshCache();
				return this.block_cache.Count;
			}
		}
		public int Height
		{
			set{_height = value;}
			get{return _height;}
		}

		public fenlerenViewBlock this[int index]
		{
			get
			{
				if(cache_bad)
					RefreshCache();
				return block_cache[index];
			}
			set{}
		}
		public fenlerenViewTreeNodesCollection Values
		{
			set{_elems = value;}
			get{return _elems;}
		}
		#endregion
		#region Methods
		public int Add(fenlerenViewBlock block)
		{
			return -1;
		}
		public void Clear()
		{
			_height = 0;
		}
		/// <summary>
		/// Only nodes that are visible and not disabled contribute, and their blocks are kept in
		/// node order and then block order. Nodes with no blocks add nothing.
		/// </summary>
		public void RefreshCache()
		{
			this.block_cache.Clear();
			int Count = _elems.Count;
			for( int i=0; i<Count; i++)
			{
				if(_elems[i].Visible && !_elems[i].Disable)
				{
					for(int j=0; j< _elems[i].blocks.Count; j++)
					{
						this.block_cache.Add(_elems[i].blocks[j]);
					}
				}
			}
			cache_bad = false;
		}
		#endregion
	}

	public class fenlerenViewItem
	{
		public object Tag;
		private object _itemvalue;
		public Color ForeColor = Color.Black,
			BackColor = Color.White;
		public int TemplateID = 0;
		public int ItemNo = 0;
		public fenlerenViewItem(object val, int template)
		{
			_itemvalue = val;
			TemplateID = template;
		}
		public fenlerenViewItem(string text, int template)
		{
			_itemvalue = text;
			TemplateID = template;
		}
		public object Value
		{
			set{_itemvalue = value;}
			get{return _itemvalue;}
		}
		public string Text
		{
			set{_itemvalue = value;}
			get{return _itemvalue.ToString();}
		}
		/// <summary>
		/// The template is chosen by TemplateID, which must index an existing template. The item's
		/// colors are applied before CalcModule, and the value is passed as a one-element array.
		/// </summary>
		public void CalcItem(ImgsViewBlockCollection blocks, fenlerenViewTemplateCollection templates, fenlerenViewFontCollection fonts)
		{
			templates[TemplateID].SetColors(ForeColor, BackColor);
			templates[TemplateID].CalcModule(
				new object[]{_itemvalue},
				ref blocks,
				ref templates,
				ref fonts
				);
		}
	}
}
