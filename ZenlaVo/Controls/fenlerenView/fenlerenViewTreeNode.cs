/*
 * Tree node stored in a flat list (Nodes) where structure comes from order and Level: a node's
 * descendants are the following entries with a greater Level. It holds text, two image indices
 * encoded as "*IMGx,y" tokens, and three visibility flags: own visibility, Disable set by a
 * collapsed ancestor, and Filtered. It keeps its display blocks in step and asks the owning view,
 * reached through Nodes.parent.owner, to invalidate or refresh. Nodes must be assigned before Add,
 * Collapsed, VisibleChildCount or the image and text setters that touch blocks are used.
 */
using System.Drawing;
using System.Windows.Forms;
using System;

namespace ZenlaVo.Controls.fenlerenView
{
	public class fenlerenViewTreeNode
	{
		public int ChildCount;
		private bool _collapsed;
		private bool _disable;
		private bool _filtered;
		private string _image;
		private int _image_line_count;
		private string _image_second;
		private int _imageindex;
		private string _ret_text;
		private int _secondimageindex;
		private string _text;
		private bool _visible;
		public fenlerenViewBlockCollection blocks;
		public bool HasChild;
		public bool IsGroup;
		public int Level;
		public bool NeedRecalc;
		public fenlerenViewTreeNodesCollection Nodes;
		public fenlerenViewTreeNode parent;
		public object Tag;

		public fenlerenViewTreeNode()
		{
			HasChild = false;
			IsGroup = false;
			blocks = new fenlerenViewBlockCollection();

			_ret_text = string.Empty;
			_image = string.Empty;
			_image_second = string.Empty;

			_text = string.Empty;
			_collapsed = false;
			_visible = true;
			_disable = false;
			_filtered = false;
			_imageindex = -1;
			_secondimageindex = -1;
			_image_line_count = 16;
			NeedRecalc = false;
			ChildCount = 0;
			Level = 0;
		}

		/// <summary>
		/// Inserts the child into this node's list after this node, sorted among the existing
		/// followers. Example: after P are "Bob" and "Dan"; "Carl" sorts after "Bob", stops at
		/// "Dan" and is inserted before it.
		/// </summary>
		public int Add(fenlerenViewTreeNode node)
		{
			ChildCount++;
			HasChild = true;
			node.Level = Level + 1;
			node.parent = this;
			// A child added under a collapsed node starts disabled, so it stays hidden.
			if (_collapsed) node.Disable = _collapsed;
			Nodes.parent.cache_bad = true;

			int index = Nodes.GetIndex(this);
			if (index == Nodes.Count-1)
				return Nodes.InsertAt(index + 1, node);
			else
			{
				index++;
				while (index<Nodes.Count)
				{
					// The scan stops at a group or a node with no parent, which marks the end of
					// this node's run of children.
					if (Nodes[index].IsGroup || Nodes[index].parent == null)
						break;
					else if (CompareStringsMax(node.Text,Nodes[index].Text))
						index++;
					else
						return Nodes.InsertAt(index,node);
				}
				return Nodes.InsertAt(index,node);
			}
		}

		/// <summary>
		/// Case-insensitive comparison that returns true when s1 sorts after s2 or equals it. If
		/// one is a prefix of the other, the longer or equal-length s1 gives true: "ab" vs "AB" is
		/// true, "a" vs "ab" is false.
		/// </summary>
		public bool CompareStringsMax(string s1,string s2)
		{
			int minSize = Math.Min(s1.Length,s2.Length);
			string s1s = s1.ToUpper();
			string s2s = s2.ToUpper();
			for (int i=0;i<minSize;i++)
			{
				if (s1s[i]!=s2s[i])
				{
					if (s1s[i]>s2s[i])
						return true;
					else
						return false;
				}
			}
			if (s1.Length>=s2.Length)
				return true;
			else 
				return false;
		}

		/// <summary>
		/// Moves only the first Image block to cell (x, y) of the image strip, using the block's
		/// own size as the cell size: 16×16 with x=2, y=1 gives origin (32,16).
		/// </summary>
		public void SetImage(int x,int y)
		{
			for(int i=0;i<blocks.Count;i++)
			{
				if (blocks[i].Type==fenlerenViewBlockType.Image)
				{
					blocks[i].ImageRectangle = new Rectangle(x*blocks[i].ImageRectangle.Width,
						y*blocks[i].ImageRectangle.Height,
						blocks[i].ImageRectangle.Width,
						blocks[i].ImageRectangle.Height);
					if (Nodes.parent.owner.IsPaintedBlock(blocks[i]))
					{
						Nodes.parent.owner.Invalidate();
					}
					break;
				}
			}
		}

		/// <summary>
		/// Walks the subtree (following nodes until one with Level &lt;= this Level) and sets each
		/// descendant's Disable to the new value.
		/// </summary>
		public bool Collapsed
		{
			get{return _collapsed;}
			set
			{
				NeedRecalc = false;
				this._collapsed = value;
				int index = Nodes.GetIndex(this)+1;
				while(index<Nodes.Count)
				{
			  	if (Nodes[index].Level<=this.Level) break;
			        // Marks a descendant that is visible in its own right but was hidden only by
			        // the collapse.
			        bool f =  Nodes[index].RVisible && Nodes[index].Disable && !_collapsed;
					Nodes[index].Disable = this._collapsed; 
					// On expanding, NeedRecalc becomes true if any descendant has no blocks yet or
					// was hidden only by the collapse, so layout must run again.
					if (!_collapsed && (Nodes[index].blocks.Count==0 ||f)) NeedRecalc = true;
					index++;
					Nodes.parent.cache_bad = true;
				}
			}
		}

		public bool Disable
		{
			get{return _disable;}
			set{this._disable = value;}
		}

		public bool Filtered
		{
			get{return _filtered;}
			set{this._filtered = value;}
		}

		/// <summary>
		/// Prefixes any image tokens to the text, e.g. "*IMG2,1 Name".
		/// </summary>
		public string FullText
		{
			get
			{
				_ret_text = string.Empty;
				if (_image!=string.Empty) _ret_text = _ret_text+_image+" ";
				if (_image_second!=string.Empty) _ret_text = _ret_text+_image_second+" ";
				_ret_text +=_text;
				return _ret_text;
			}
		}

		public int ImageIndex
		{
			get{return _imageindex;}
			set
			{
				this._image = string.Empty;
				_imageindex = value;
				if (value>=0)
				{
					// Splits the index into row and column of a strip ImageLineCount wide: 18 with
					// 16 per line gives y=1, x=2.
					int y = value/_image_line_count;
					int x = value - y*_image_line_count;
					_image = "*IMG" + x.ToString()+","+y.ToString();
					SetImage(x,y);
				}
			}
		}

		public int ImageLineCount
		{
			get{return _image_line_count;}
			set{_image_line_count = value;}
		}

		/// <summary>
		/// Ignores Disable, so it tells whether the node would show once its ancestors are
		/// expanded; the setter changes _visible without a refresh.
		/// </summary>
		public bool RVisible
		{
			get{return this._visible && !this._filtered;}
			set{this._visible = value;}
		}

		public int SecondImageIndex
		{
			get{return _secondimageindex;}
			set
			{
				this._image_second = string.Empty;
				_secondimageindex = value;
				if (value>=0)
				{
					int y = value/_image_line_count;
					_image_second = "*IMG" + (value - y*_image_line_count).ToString()+","+y.ToString();
					// The owner refreshes only if the first block is being painted; clearing with
					// a negative value always refreshes.
					if ((blocks.Count>0)&&(Nodes.parent.owner.IsPaintedBlock(blocks[0])))
					{
						Nodes.parent.owner.RefreshItems();
					}
				}
				else
				{
					_image_second = string.Empty;
					Nodes.parent.owner.RefreshItems();
				}

			}
		}

		/// <summary>
		/// Only the first Text block receives the new text.
		/// </summary>
		public string Text
		{
			get{return this._text;}
			set{
				this._text = value;
				for(int i=0;i<blocks.Count;i++)
				{
					if (blocks[i].Type==fenlerenViewBlockType.Text)
					{
						blocks[i].Text = _text;
						if (Nodes.parent.owner.IsPaintedBlock(blocks[i]))
						{
							Nodes.parent.owner.Invalidate();
						}
						break;
					}
				}
			   }
		}

		/// <summary>
		/// True only when the node is visible, not disabled by a collapsed ancestor, and not
		/// filtered; the setter refreshes the owner's items only if the node has blocks.
		/// </summary>
		public bool Visible
		{
			get{return this._visible && !_disable && !_filtered;}
			set
			{
				this._visible = value;
				if (blocks.Count>0)
				{
					Nodes.parent.owner.RefreshItems();
				}
			}
		}

		/// <summary>
		/// Counts RVisible nodes at any depth below this one, stopping at the next node whose Level
		/// is not greater than this node's.
		/// </summary>
		public int VisibleChildCount
		{
			get
			{
				int index = Nodes.GetIndex(this);
				if (index==Nodes.Count-1) return 0;
				else
				{
					index++;
					int Cnt = 0;
					while(index<Nodes.Count)
					{
						if (Nodes[index].Level<=Level) return Cnt;
						if (Nodes[index].RVisible) Cnt++;
						index++;
					}
					return Cnt;
				}
			}
		}
	}
}
