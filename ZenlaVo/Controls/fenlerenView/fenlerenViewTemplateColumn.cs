/*
 * Lays out one row of a message view as side-by-side columns, turning each value into text and
 * image blocks. CalcModule gives each column an equal share of the template width and passes its
 * text through the inherited tag processing. It then walks the text word by word: font tags switch
 * the current font, codes resolved by CheckImage become image blocks, and plain words build a
 * single text line clipped to the column. All blocks of a row share the tallest height found.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

using ZenlaVo.Core;

namespace ZenlaVo.Controls.fenlerenView
{
	/// <summary>
	/// Summary description for fenlerenViewTemplateColumn.
	/// </summary>
	public class fenlerenViewTemplateColumn : fenlerenViewTemplateStringSmileys
	{
		private int after_image_space;
		private int column_space;

		/// <summary>
		/// Конструктор
		/// </summary>
		public fenlerenViewTemplateColumn	()
		{
			this.column_space = 5;
			this.after_image_space = 4;
		}


		/// <summary>
		/// Формируем панель для отображения текста
		/// </summary>
		public override ImgsViewBlockCollection CalcModule(object[] values, ref ImgsViewBlockCollection blocks, ref fenlerenViewTemplateCollection templ, ref fenlerenViewFontCollection fonts)
		{
			// The default font is registered in the shared font collection first, so later blocks
			// use the collection's instance and id.
			this.DefaultFontID = fonts.Add(this.DefaultFont.Name,this.DefaultFont.Size,FontStyle.Regular);
			this.DefaultFont = fonts[this.DefaultFontID];

			ImgsViewBlockCollection blks = blocks;
			int items = values.Length;
			
			if (items!=0)
			{
				if (this._width<0) return blocks;
				
				// Example: a _width of 300 with three strings gives columns 95 wide at x 0, 100
				// and 200, and the last column is stretched to 100.
				int width = this._width/items-column_space;

				int start = 0;
				int offset = 0;

				// A leading int is a pixel indent. It is taken from the width, shifts the
				// columns right, and is not laid out itself.
				if (values[0].GetType()==typeof(int))
				{
					offset = (int)values[0];
					width = (this._width-offset)/(items-1)-column_space;
					start = 1;
				}				
				
				int x = -1;
				int MaxHeight = 0;

				int index_of_first_block = blks.Count;
				int lx = width;
				SizeF bounds = new SizeF(0,0);
				string chk = string.Empty;

				for (int mi=start;mi<items;mi++)
				{	
					fenlerenViewTreeNode TreeNode = null;
					string word2 = "";
					if (values[mi].GetType()==typeof(string)) word2 = (string)values[mi];
					if (values[mi].GetType()==typeof(fenlerenViewTreeNode))
					{
						fenlerenViewTreeNode tn = (fenlerenViewTreeNode)values[mi];
						word2+=tn.FullText;
						// A tree-node value clears and fills the node's own block collection, and
						// each block points back to the node through owner.
						blks = tn.blocks;
						TreeNode = tn;
						blks.Clear();
						index_of_first_block = 0;
					}
					
					string GetFromStr = this.TagProcess(word2);

					string[] splitted = GetFromStr.Split(' ');

					int t = 0;
					
					x = (mi-start) * (width+column_space);
					x+=offset;

					if (mi==items-1) 
					{
						lx = this._width - x;
					} else {
						lx = width;
					}

					chk = string.Empty;
				
					while (t<splitted.Length)
					{
						string word = splitted[t].Replace("\r\n","");
				
						int state = CheckTag(word,ref fonts);
						// A font tag ends the pending text run, so the text before and after it
						// become separate blocks.
						if (state!=-1)
						{
							if (chk!=string.Empty)
							{
								if (bounds.Height>MaxHeight) MaxHeight = (int)bounds.Height;
						
								int block = AddBlock(blks,chk,x,0,MaxHeight,(int)bounds.Width);
								blks[block].HOffset = 0;
								blks[block].owner = TreeNode;
						
								x+=(int)bounds.Width;
								lx -= (int)bounds.Width;
				
								chk = string.Empty;
							}
							this.DefaultFontID = state;
							this.DefaultFont = fonts[state];
					
							t++;
							continue;
						} 
		
						Rectangle imagerec = CheckImage(word.Trim());
						if (imagerec.Width>0)
						{
							bounds = g.MeasureString(chk,_basefont);
						
							int block = 0;

							if (chk!=string.Empty) 
							{
								if (bounds.Height>MaxHeight) MaxHeight = (int)bounds.Height;
						
								block = AddBlock(blks,chk,x,0,MaxHeight,(int)bounds.Width);
								blks[block].HOffset = 0;
								blks[block].owner = TreeNode;
							
								x+=(int)bounds.Width;
								chk = string.Empty;
								lx -= (int)bounds.Width;
							}
					
							// An image taller than the row raises the row height and stretches the
							// blocks already added for this row to match.
							if (MaxHeight<images_height)
							{
								MaxHeight = images_height;
								for (int i=index_of_first_block;i<blks.Count;i++)
								{
									blks[i].ClientRectangle.Height = MaxHeight;
								}
							}

							block = AddBlock(blks,word,x,0,images_height,images_height);
							blks[block].ImageRectangle = imagerec;
							blks[block].Type = fenlerenViewBlockType.Image;
							blks[block].HOffset = 0;
							blks[block].owner = TreeNode;

							x+=images_height+after_image_space;
							lx -= imagerec.Width+after_image_space;
					
							t++;
							continue;
						}

						chk += word + " ";

						bounds = g.MeasureString(chk,this._basefont);
						
						// Text is kept to one line. Characters are cut from the end until the text
						// fits the remaining width, and the rest of the column's words are
						// dropped.
						if (bounds.Width>lx) 
						{
							while (bounds.Width > lx && chk!=string.Empty)
							{
								// если не влезает, отрезаем по одному символу
								if (chk!=string.Empty) chk = chk.Substring(0,chk.Length-1);
								bounds = g.MeasureString(chk,this._basefont);
							}

							t=splitted.Length;
						}
						
						t++;
					}
					if (chk!=string.Empty)
					{
						if (bounds.Height>MaxHeight) 
						{
							MaxHeight = (int)bounds.Height;
					
							for (int i=index_of_first_block;i<blks.Count;i++)
							{
								blks[i].ClientRectangle.Height = MaxHeight;
							}
						}

						int block = AddBlock(blks,chk,x,0,MaxHeight,(int)bounds.Width);
						blks[block].HOffset = 0;
						blks[block].owner = TreeNode;

						lx -= (int)bounds.Width;

						// An empty filler block covers whatever width of the column is left after
						// its text.
						block = AddBlock(blks,"",x+(int)bounds.Width,0,MaxHeight,lx);
						blks[block].HOffset = 0;
						blks[block].owner = TreeNode;
					}
				}
				
				// Only the row's last block carries the row height in HOffset; all other blocks
				// hold 0.
				blks[blks.Count-1].HOffset = MaxHeight;
			}
			
			return blks;
		}


		/// <summary>
		/// Возвращает координаты смайла по его коду.
		/// </summary>
		protected override Rectangle CheckImage(string word)
		{
			// Images come from a grid of square cells images_height wide. OPEN, CLOSE and SPACE
			// are the first three cells of the top row, and *IMGc,r picks column c, row r. With
			// 16-pixel cells, *IMG3,2 gives (48, 32, 16, 16). With non-numeric parts or a missing
			// comma the word stays text.
			if (word == "*OPEN*") return new Rectangle(0,0,this.images_height,this.images_height);
			if (word == "*CLOSE*") return new Rectangle(this.images_height,0,this.images_height,this.images_height);
			if (word == "*SPACE*") return new Rectangle(this.images_height*2,0,this.images_height,this.images_height);
			if (word.IndexOf("*IMG")==0)
			{
				string cpy = word.Substring(4);
				string[] cpys = cpy.Split(',');
				int col, row;
				if (cpys.Length > 1 && int.TryParse(cpys[0], out col) && int.TryParse(cpys[1], out row))
					return new Rectangle(this.images_height * col, this.images_height*row, this.images_height, this.images_height);					
			}
			// Any other word yields an empty rectangle, which CalcModule treats as text.
			return new Rectangle(0,0,0,0);
		}
	}
}
