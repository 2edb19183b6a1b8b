/*
 * Lays out a chat entry like fenlerenViewTemplateString, but also places inline image blocks for smiley
 * words. CalcModule walks space-separated words. Style tags change the font, and words that
 * CheckImage maps to a rectangle become Image blocks of images_height width. Other words wrap as
 * text, with pending text flushed before each image. An image raises the line to at least
 * images_height and stretches the blocks already on that line. CalcModule1 is a second layout that
 * puts every word in its own block and pads images by images_space.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ZenlaVo.Core;

namespace ZenlaVo.Controls.fenlerenView
{
	public class fenlerenViewTemplateStringSmileys:fenlerenViewTemplateString
	{
		/// <summary>
		/// images_height is both the cell size in the image strip (see CheckImage) and the width
		/// and minimum line height of an image block in CalcModule.
		/// </summary>
		protected int images_height;
		/// <summary>
		/// images_space is horizontal padding on each side of an image, applied only in
		/// CalcModule1.
		/// </summary>
		protected int images_space;
        /// <summary>
        /// resolv.CheckWord maps a word to an image index. A result of -1 means no image.
        /// </summary>
        private ImageResolver resolv;

		public fenlerenViewTemplateStringSmileys() 
		{
			this.images_height = 16;
			this.images_space = 4;
			resolv = new ImageResolver();
		}

/// <summary>
/// Builds one text block at (modleft, modtop), sized width × maxh, with the current colours, font
/// and HOffset = maxh. It appends the block and returns its index.
/// </summary>
protected int AddBlock(ImgsViewBlockCollection coll,string lb,
					 int modleft,int modtop,int maxh,int width)
{
	fenlerenViewBlock b1 = new fenlerenViewBlock();
	b1.BackColor = this.BackColor;
	b1.ForeColor = this.ForeColor;
	b1.ClientRectangle = new Rectangle(modleft,modtop,width,maxh);
	b1.Text = lb;
	b1.Type = fenlerenViewBlockType.Text;
	b1.HOffset = maxh;
	b1.Font = this.DefaultFontID;
	coll.Add(b1);
	return coll.Count-1;
}
		public override  ImgsViewBlockCollection CalcModule(object[] values,ref ImgsViewBlockCollection res,
						             ref fenlerenViewTemplateCollection templ,ref fenlerenViewFontCollection fonts)
		{
			
			// Each call starts from the regular default style, so tag state does not leak between
			// messages.
			DefaultFontID = fonts.Add(DefaultFont.Name,DefaultFont.Size,FontStyle.Regular);
			DefaultFont = fonts[ DefaultFontID ];
				string s1=string.Empty;
				if ( values[0].GetType() == typeof(String) )
					{
						s1 =String.Concat( TagProcess((String)values[0]) );
					}
				if ( values[0].GetType() == typeof(mChatMessage) )
				{
					mChatMessage item = (mChatMessage)values[0];
					s1 = item.msgtime+String.Concat(" "); 
					if (item.direction == mChatMessageDirection.Incoming)
					   s1+=String.Concat( item.frommsg.nickname," > ",item.msgtext);
					else s1+=String.Concat( item.tomsg.nickname," > ",item.msgtext);	   
					s1 = TagProcess(s1);
				}
				int cnt = res.Count;
				string[] words = s1.Split(' ');
				// wordCount is fixed before the loop because, unlike the base class, this loop never
				// grows the array.
				int wordCount = words.Length;
				int i=0;
				int j;
				string s2=string.Empty;
				string s3=string.Empty;
				int modleft=0;
				SizeF fsz = new SizeF(0,0);
				int maxh=0;
				int modtop=0;
				int l1=1;
				int modleft1=l1;
				int maxleft2=_width;
				
				while (i<words.Length)
				{
					String s5 = words[i].Replace("\r\n","");
					// Trimming also removes the leading space that the image branch adds to the
					// word after an image.
					s5 = s5.Trim();
					if (s5==string.Empty)
					{
						i++;
						continue;
					}
					// A style tag flushes the pending text as a block on the same line, with
					// HOffset 0. x then advances so text in the new font starts right after it.
					int t1 = CheckTag(s5,ref fonts);
					if (t1 != -1)
					{
                        if (s3 != String.Empty)
                        {
                            if (fsz.Height > maxh)maxh = (int)fsz.Height;
                            int j1 = AddBlock(res, s3, modleft1, modtop, maxh, _width-modleft1);
                            res[j1].HOffset = 0;
                            modleft1 += (int)fsz.Width;
                            maxleft2 = _width - modleft1;
                            modleft = modleft1;
                            s3 = String.Empty;
                            s2 = String.Empty;
                            
                        }
						this.DefaultFontID = t1;
						this.DefaultFont = fonts[t1];
						i++;
						continue;
					}

					// A non-zero width means the word is an image token, and the rectangle gives
					// its position in the image strip.
					Rectangle imgRect = CheckImage(s5);
					if (imgRect.Width > 0)
					{
						// обновим строку
						fsz = g.MeasureString(s2,this._basefont);
						// Text pending before the image is emitted first, with exactly its
						// measured width, so the image starts right after it.
						int j2=res.Count-1;
						if (s3 != String.Empty)
						{
							if (fsz.Height > maxh)maxh = (int)fsz.Height;					
							j2 = AddBlock(res,s3,modleft1,modtop,maxh,(int)fsz.Width);
							modleft1 += (int)fsz.Width;
							s3 = String.Empty;
							s2 = String.Empty;
						}
						i++;
						maxleft2 = _width-modleft1;
						// When less than images_height is free, the image moves to a new line. The
						// previous line is closed on the flushed block, and the new line starts
						// images_height tall.
						if (maxleft2 < images_height)
						{
							if (j2 >= cnt) res[j2].HOffset = maxh;

							modleft1 = l1;
							modtop+=maxh;maxh = images_height;
							cnt =res.Count;
						}
						else if (j2 >= cnt) res[j2].HOffset = 0;

						// An image raises the line height. For example, with 13 px text and
						// images_height 16, blocks from cnt onward are stretched to 16.
						if (maxh < images_height)
						{
							maxh = images_height;
							for(j=cnt;j<res.Count;j++)
								res[j].ClientRectangle.Height = maxh;
						}
						// The image block has empty text at first. Its type is then switched to
						// Image, and the token itself is stored as Text.
						j2 = AddBlock(res,"",modleft1,modtop,maxh,this.images_height);
						res[j2].ImageRectangle = imgRect;
						res[j2].Type = fenlerenViewBlockType.Image;
						res[j2].HOffset = 0;
						res[j2].Text = s5;
						modleft1+=this.images_height;
						maxleft2 = _width-modleft1;
						// The next word gets a leading space so its text is separated from the
						// image. Trim at the top of the loop removes it when the word is itself an
						// image or a tag.
						if (i<wordCount) words[i] = " "+words[i];
					}
					else
					{
						// Text words follow the same measuring and wrapping as in the base class.
						s2 = String.Concat(s2,s5," ");
						fsz = g.MeasureString(s2,this._basefont);
						// если больше, то рисуем строку
						if (fsz.Width > maxleft2)
						{
							// The overflowing word is not advanced past, so it is measured again
							// on the new line.
							if (s3 != String.Empty)
							{
								if (fsz.Height > maxh)maxh = (int)fsz.Height;					   
								int j1 = AddBlock(res,s3,modleft1,modtop,maxh,_width-modleft1);
								cnt = res.Count;
								modleft1 = l1;
								maxleft2 = _width;
								modleft = l1;
								modtop+=maxh;
								s3 = String.Empty;
								s2 = String.Empty;
								maxh = 0;
							}
							else if (modleft1>l1)
							{
								modtop+=maxh;
								modleft1 = l1;
								maxleft2 = _width;
								s2 = String.Empty;
								s3 = String.Empty;
								res[res.Count-1].HOffset = maxh;
								cnt = res.Count;
								maxh = 0;
							}
							else 
							{
								// The word alone is too wide, so it is cut at the last character
								// that fits. The remainder goes back into words[i] for the next
								// line.
								maxleft2 = _width - modleft1;
								s2 = s3;
								String sx1 = s5[0].ToString();
								int j1 = 1;
								SizeF f10 = g.MeasureString(sx1,this._basefont);
								while ( (f10.Width<maxleft2) & (j1<s5.Length))
								{
									sx1 = String.Concat(sx1,s5[j1]);
									j1++;
									f10 = g.MeasureString(sx1,this._basefont);
								}
								// отняли один символ, т.к. последний
								// вошел в строку потом
								j1--;
								s3 = String.Concat(s3,s5.Substring(0,j1));
								words[i] = s5.Substring(j1);
								if (f10.Height > maxh)
								{
									maxh = (int)f10.Height;
									for(j=cnt;j<res.Count;j++)
										res[j].ClientRectangle.Height = maxh;
								}
								AddBlock(res,s3,modleft1,modtop,maxh,_width-modleft1);
								cnt = res.Count;
								modleft1 = l1;
								maxleft2 = _width;
								modtop+=maxh; 
								s3 = String.Empty;
								s2 = String.Empty;
								maxh = 0;
							}
						
						} // если не больше максимальной длины, то допишем строчку
						else 
						{
							// проверим на единственность конца строки
							int c = words[i].TrimStart(' ').IndexOf ("\r\n");
							// c is found past the space put after an image. The text before the break closes
							// the line, and the word after the break, further breaks kept, is written
							// back to words[i]. i is not advanced, so that part is laid out on the next line.
							if (c != -1)
							{
								if (fsz.Height > maxh)
								{
									maxh = (int)fsz.Height;					   
									for(j=cnt;j<res.Count;j++)
										res[j].ClientRectangle.Height = maxh;
								}
								words[i] = words[i].TrimStart(' ').Substring(c + 2);
								s3+=s5.Substring(0,c);
								AddBlock(res,s3,modleft1,modtop,maxh,_width-modleft1);
								cnt = res.Count;
								modleft1 = l1;
								maxleft2 = _width;
								modtop+=maxh;
								s3 = String.Empty;
								s2 = String.Empty;
								maxh = 0;
							}
							else 
							{
								// The word fits, so s3 records the text to emit if the next word
								// overflows.
								modleft = (int)fsz.Width;
								s3 = String.Concat(s2);
								i++;
							}
						}
					}


				}
				// если вышли, то надо вывести все непонятки
				if (s2 != String.Empty)
				{
					// Remaining text becomes the final block, after the line height is raised if
					// needed.
					if (fsz.Height > maxh)
					{
						maxh = (int)fsz.Height;
						for(j=cnt;j<res.Count;j++)
							res[j].ClientRectangle.Height = maxh;
					}
					int j1 = AddBlock(res,s2,modleft1,modtop, maxh,_width-modleft1);
				}
				// align to bottom
				if (maxh >0)
				{
					// The last block's HOffset is set to the final line height.
					res[res.Count-1].HOffset = maxh;
				}
				modtop+=maxh;

			return res;
		}



		/// <summary>
		/// Alternative layout in which every word is its own block of its measured width plus one
		/// space. In this method, modleft carries the y of the current line and modtop carries the
		/// line height. Image blocks are images_height + 2 × images_space wide, and each line is at
		/// least 2 px taller than its text.
		/// </summary>
		private ImgsViewBlockCollection CalcModule1(object[] values,ref ImgsViewBlockCollection res,
			ref fenlerenViewTemplateCollection templ,ref fenlerenViewFontCollection fonts)
		{			
			DefaultFontID = fonts.Add(DefaultFont.Name,DefaultFont.Size,FontStyle.Regular);
			DefaultFont = fonts[ DefaultFontID ];

			string s1=string.Empty;
			if ( values[0].GetType() == typeof(String) )
				{
					s1 =String.Concat( TagProcess((String)values[0]) );
				}
			if ( values[0].GetType() == typeof(mChatMessage) )
			{
				mChatMessage item = (mChatMessage)values[0];
				s1 = item.msgtime+String.Concat(" "); 
				if (item.direction == mChatMessageDirection.Incoming)
				   s1+=String.Concat( item.frommsg.nickname," > ",item.msgtext);
				else s1+=String.Concat( item.tomsg.nickname," > ",item.msgtext);	   
				s1 = TagProcess(s1);
			}
			// A space is put after every CRLF, so the line break always ends a word and is not
			// glued to the next one.
			string s6=s1.Replace("\r\n","\r\n ");
			String[] words = s6.Split(' ');
			int wordCount = words.Length;
			int i=0;
			int modleft=0;
			int modtop=0;
			int l1=1;
			int modleft1=l1;
			int maxleft2=_width;
			int blockid;
			int cnt = res.Count;
			Rectangle imgcoord;
			int j;
			// dx1 is the width of one space. It is added after each word block.
			SizeF size1 = g.MeasureString(" ",this._basefont);
			int dx1=(int)size1.Width;
			while (i<wordCount)
			{
				String s5 = words[i].Replace("\r\n","");
				if (s5 == "") 
				{
					i++;
					continue;
				}
				int t1 = CheckTag(s5,ref fonts);
				if (t1 != -1)
				{
					this.DefaultFontID = t1;
					this.DefaultFont = fonts[t1];
					i++;
					continue;
				}
				imgcoord = CheckImage(s5);
				if (imgcoord.Width > 0)
				{
					// An image that does not fit starts a new line at y + line height. The
					// previous line is closed on its last block.
					if (maxleft2 < images_height)
					{
						if (res.Count>0) res[res.Count-1].HOffset = modtop;
						modleft1 = l1;
						modleft+=modtop;
						modtop = images_height;
						cnt = res.Count;
					}
					if (modtop < images_height+2)
					{
						modtop = images_height+2;
						for(j=cnt;j<res.Count;j++)
							res[j].ClientRectangle.Height = modtop;
					}
					// Worked example: with images_height 16 and images_space 4, the block is 24
					// wide and the image is drawn 4 px in from its left edge.
					blockid = AddBlock(res,"",modleft1,modleft,modtop,images_height+images_space*2);
					res[blockid].ImageRectangle = imgcoord;
					res[blockid].Type = fenlerenViewBlockType.Image;
					res[blockid].HOffset = 0;
					res[blockid].Text = s5;
					res[blockid].OffsetLeft = images_space;
					res[blockid].OffsetTop = 1;
					modleft1+=this.images_height+images_space*2;
					maxleft2 = _width - modleft1;
					i++;
				}
				else 
				{
					SizeF fsz = g.MeasureString(s5,this._basefont);
					// A taller word raises the line height, which is its text height plus 2, and
					// stretches the blocks already on this line.
					if (fsz.Height+2 > modtop) 
					{
						modtop = (int)fsz.Height+2;
						for(j=cnt;j<res.Count;j++)
							res[j].ClientRectangle.Height = modtop;
					}
					if (fsz.Width > maxleft2)
					{
						if (maxleft2<dx1*2) 
						{
							res[res.Count-1].HOffset = modtop;
							modtop = 0;i++;continue;
						}
						// Characters are dropped from the end until the word fits the free width.
						// The fitted part becomes a block and y moves down one line.
						while(fsz.Width > maxleft2)
						{
							s5 = s5.Substring(0,s5.Length-1);
							fsz = g.MeasureString(s5,this._basefont);
						}
						blockid = AddBlock(res,s5,modleft1,modleft,modtop,(int)fsz.Width);
						modleft1 = l1;
						maxleft2 = _width;
						modleft+=modtop;
						// The cut-off remainder stays in words[i] and is laid out at the start of
						// the next line.
						words[i] = words[i].Substring(s5.Length);
						continue;
					}

					// A CRLF in the original token ends the line after this word's block.
					int t2 = (words[i].IndexOf("\r\n"));
					blockid = AddBlock(res,s5,modleft1,modleft,modtop,(int)fsz.Width+dx1);
					res[blockid].HOffset = 0;
					modleft1+=(int)fsz.Width+dx1;
					maxleft2 = _width - modleft1;

					if (t2 != -1)
					{
						res[blockid].HOffset = modtop;
						res[blockid].OffsetTop = 1;
						cnt = res.Count;
						modleft1 = l1;
						maxleft2 = _width;
						modleft+=modtop;
						modtop = 0;	
					}
					i++;
				}
			}
			// The last block's HOffset is set to the last line's height.
			if (res.Count > 0) res[res.Count-1].HOffset = modtop;
			return res;
		}
		/// <summary>
		/// A word of the form "*IMGcol,row" maps directly to a strip cell. For example, "*IMG2,3"
		/// with a height of 16 gives (32,48,16,16). Any other word is passed to the resolver: index
		/// n gives (n×16,0,16,16), and -1 gives an empty rectangle.
		/// </summary>
		protected virtual Rectangle CheckImage(string word)
		{
			int j,i;
			if (word.IndexOf("*IMG") == 0)
			{	
				string[] coords = word.Substring(4).Split(',');
				if (coords.Length >= 2 && int.TryParse(coords[0], out j) && int.TryParse(coords[1], out i))
					return new Rectangle( this.images_height*j,this.images_height*i,this.images_height,this.images_height); 
			}
			int En = resolv.CheckWord(word.Trim());
			if (En == -1)
			return new Rectangle(0,0,0,0); 
			return new Rectangle( En*images_height,0,images_height,images_height);
		}
		private void SetHeight(fenlerenViewBlockCollection coll,int mincount,int modtop,int maxh)
		{
		}
		/// <summary>
		/// Changes the strip cell size used by CheckImage and the width of image blocks.
		/// </summary>
		public int ImagesHeight
		{
			set
			{
				this.images_height = value;
			}
			get 
			{
				return this.images_height;
			}
		}

	}
}
