/*
 * Turns one chat entry into text blocks that word-wrap within _width and are appended to the
 * caller's block collection. The entry is either a plain string or an mChatMessage, which becomes
 * "time nickname > text". CalcModule spaces out style tags with TagProcess, splits the text on
 * spaces and walks the words, measuring the growing line with g and _basefont. A tag word
 * recognised by CheckTag flushes the pending text and switches DefaultFontID to a font in the
 * shared collection. When a taller piece raises the line height, the blocks already on that line
 * are stretched to match.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ZenlaVo.Core;
namespace ZenlaVo.Controls.fenlerenView
{
	public class fenlerenViewTemplateString:fenlerenViewTemplate
	{


/// <summary>
/// Creates a text block with the template's colours and the current DefaultFontID. The block sits
/// at (modleft, modtop) with size width × maxh and has HOffset = maxh. It is appended to coll, and
/// the method returns its index so callers can adjust it.
/// </summary>
private int AddBlock(ImgsViewBlockCollection coll,string lb,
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
			
			// Every call restarts from the regular style, so tags from a previous message do not
			// carry over. fonts.Add returns the existing index when that font is already cached.
			DefaultFontID = fonts.Add(DefaultFont.Name,DefaultFont.Size,FontStyle.Regular);
			DefaultFont = fonts[ DefaultFontID ];
			if (values.Length > 0)
			{
				// For values of any other type, s1 stays empty. Splitting "" gives one empty word,
				// which is skipped, so no block is added.
				string s1="";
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
				// cnt is the index of the first block on the current line. The height-raising
				// loops stretch blocks from there to the end.
				int cnt = res.Count;
				String[] words = s1.Split(' ');
				int i=0;
				string s2=String.Empty;
				string s3=String.Empty;
				// Line state: s2 is the line text measured so far, s3 is the last prefix known to
				// fit, modleft1 is the x of the next block, modtop is the line's y, maxh is the
				// line height, maxleft2 is the width still free, and l1 is the left margin of 1.
				int modleft=0;
				SizeF fsz = new SizeF(0,0);
				int maxh=0;
				int modtop=0;
				int l1=1;
				int modleft1=l1;
				int maxleft2=_width;
				
				while (i<words.Length)
				{
					// The CRLF is removed only from the copy used for measuring. words[i] keeps it
					// so the line-break checks below can still find it.
					String s5 = words[i].Replace("\r\n","");
					if (s5=="")
					{
						i++;
						continue;
					}
					int t1 = CheckTag(s5,ref fonts);
					// Text pending before a style tag is emitted as its own block on the same
					// line, with HOffset 0. x then moves past its width, so text in the new font
					// continues right after it.
					if (t1 != -1)
					{
                        if (s3 != String.Empty)
                        {
                            if (fsz.Height > maxh)maxh = (int)fsz.Height;
                            int j = AddBlock(res, s3, modleft1, modtop, maxh, _width-modleft1);
                            res[j].HOffset = 0;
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
					// Splits a word at its first CRLF. The part after the break goes into a new
					// slot after it, so it stays a word of its own.
					// The current word keeps only its text plus "\r\n", which the fit branch later
					// turns into a line break.
					int ck1 = words[i].IndexOf("\r\n");
					if (ck1 != -1)
					{
						String[] newWords = new String[words.Length+1];
						Array.Copy(words,newWords,i+1);
						Array.Copy(words,i+1,newWords,i+2,words.Length-i-1);
						words = newWords;
						
						words[i+1] = words[i].Substring(ck1+2);
						words[i] = words[i].Substring(0,ck1)+"\r\n";
					    s5 = words[i].Replace("\r\n","");
					}

					// Example: with maxleft2 = 100, "hello " measures 40 and fits. Adding "world"
					// gives "hello world " at 110, which overflows, so the branch below emits
					// "hello " and retries "world" on the next line.
					s2 += s5+" ";
					fsz = g.MeasureString(s2,this._basefont);
					// если больше, то рисуем строку
					if (fsz.Width > maxleft2)
					{
						// i is not advanced here, so the word that overflowed is measured again at
						// the start of the new line.
						if (s3 != String.Empty)
						{
							if (fsz.Height > maxh)maxh = (int)fsz.Height;					   
							int j = AddBlock(res,s3,modleft1,modtop,maxh,_width-modleft1);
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
	  						// Nothing of this line's text fits, but earlier blocks already occupy
	  						// the line, for example text before a tag. The line is closed on its
	  						// last block and the word is retried at the left margin.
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
							// The word alone is wider than the free space. Characters are added
							// one by one until the measured width reaches maxleft2 or the word
							// ends. That prefix becomes a block, and the rest is written back to
							// words[i] for the next line.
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
							s3 = String.Concat(s3,s5.Substring(0,j1));
							words[i] = s5.Substring(j1);
							// If the split piece is taller than the line so far, every block
							// already on this line is stretched to the new height.
							if (f10.Height > maxh)
							{
								maxh = (int)f10.Height;
								for(int j=cnt;j<res.Count;j++)
									res[j].ClientRectangle.Height = maxh;
							}
						    AddBlock(res,s3,modleft1,modtop,maxh,_width-modleft1);
							cnt = res.Count;

							modleft1 = l1;
	  						maxleft2 = _width;
	  						modtop+=maxh;
	  						s2 = String.Empty;
 							s3 = String.Empty;
							maxh = 0;
						}
						
					} // если не больше максимальной длины, то допишем строчку
					else 
					{
						// проверим на единственность конца строки
						int c = words[i].IndexOf ("\r\n");
						// After the split above, words[i] is "text\r\n", so c equals s5.Length. The
						// whole text closes the line, words[i] becomes "" and i advances.
						if (c != -1)
						{
							if (fsz.Height > maxh)
							{
								maxh = (int)fsz.Height;					   
								for(int j=cnt;j<res.Count;j++)
									res[j].ClientRectangle.Height = maxh;
							}
							words[i] = s5.Substring(c);
							s3+=s5.Substring(0,c);
							AddBlock(res,s3,modleft1,modtop,maxh,_width-modleft1);
							cnt = res.Count;
							modleft1 = l1;
	  						maxleft2 = _width;
	  						modtop+=maxh;
	  						s3 = String.Empty;
 							s2 = String.Empty;
							maxh = 0;		
							if (words[i] == String.Empty) 
							{
								i++;
							}
						}
						else 
						{
							// The word fits, so s3 takes a snapshot of s2. That snapshot is the
							// text to emit if the next word overflows.
							modleft = (int)fsz.Width;
							s3 = String.Concat(s2);
							i++;
						}
					}
				}
				// если вышли, то надо вывести все непонятки
				if (s2 != String.Empty)
				{
					// Whatever text remains after the last word becomes the final block, with the
					// line height raised if needed.
					if (fsz.Height > maxh)
					{
						maxh = (int)fsz.Height;
						for(int j=cnt;j<res.Count;j++)
							res[j].ClientRectangle.Height = maxh;
					}
					AddBlock(res,s2,modleft1,modtop,maxh,_width-modleft1);
				}
				// align to bottom
				if (maxh >0)
				{
					// The last block's HOffset is set to the final line height.
					res[res.Count-1].HOffset = maxh;
				}
				modtop += maxh;
			}	
			return res;
		}
        /// <summary>
        /// For a style tag, returns the font index of _basefont's style with that flag flipped by
        /// XOR, added to the shared cache if new. It returns -1 for any other word, and for a
        /// closing tag whose flag is not set in _basefont.
        /// </summary>
        protected int CheckTag(string word,ref fenlerenViewFontCollection fonts)
		{
			int i=-1;
		    if (word == "<b>")
			{
				if (this._basefont.Style != FontStyle.Bold)
				   i = fonts.Add(_basefont.Name,_basefont.Size,this._basefont.Style ^ FontStyle.Bold );
				return i;
			}
			if (word == "</b>")
			{
				if ( (this._basefont.Style & FontStyle.Bold) == FontStyle.Bold)
				   i = fonts.Add(_basefont.Name,_basefont.Size,this._basefont.Style ^ FontStyle.Bold );
				return i;
			}
			if (word == "<i>")
			{
				if (this._basefont.Style != FontStyle.Italic)
					i = fonts.Add(_basefont.Name,_basefont.Size,this._basefont.Style ^ FontStyle.Italic );
				return i;
			}
			if (word == "</i>")
			{
				if ( (this._basefont.Style & FontStyle.Italic) == FontStyle.Italic)
					i = fonts.Add(_basefont.Name,_basefont.Size,this._basefont.Style ^ FontStyle.Italic );
				return i;
			}
			if (word == "<u>")
			{
				if (this._basefont.Style != FontStyle.Underline)
					i = fonts.Add(_basefont.Name,_basefont.Size,this._basefont.Style ^ FontStyle.Underline );
				return i;
			}
			if (word == "</u>")
			{
				if ( (this._basefont.Style & FontStyle.Underline) == FontStyle.Underline)
					i = fonts.Add(_basefont.Name,_basefont.Size,this._basefont.Style ^ FontStyle.Underline );
				return i;
			}
			if (word == "<s>")
			{
				if (this._basefont.Style != FontStyle.Strikeout)
					i = fonts.Add(_basefont.Name,_basefont.Size,this._basefont.Style ^ FontStyle.Strikeout );
				return i;
			}
			if (word == "</s>")
			{
				if ( (this._basefont.Style & FontStyle.Strikeout) == FontStyle.Strikeout)
					i = fonts.Add(_basefont.Name,_basefont.Size,this._basefont.Style ^ FontStyle.Strikeout );
				return i;
			}
			
				return i;
		}
		
		/// <summary>
		/// Pads every style tag with spaces, so Split(' ') returns each tag as a separate word. For
		/// example, "a&lt;b&gt;b" becomes "a &lt;b&gt; b".
		/// </summary>
		protected string TagProcess(string param)
		{
			string str = param.Replace("<b>"," <b> ");
			str = str.Replace("</b>"," </b> ");
			str = str.Replace("<i>"," <i> ");
			str = str.Replace("</i>"," </i> ");
			str = str.Replace("<u>"," <u> ");
			str = str.Replace("</u>"," </u> ");
			str = str.Replace("<s>"," <s> ");
			str = str.Replace("</s>"," </s> ");
			// A single pass replaces each pair of spaces with one space, so three spaces become
			// two. Empty words left by Split are skipped during layout.
			return str.Replace("  "," ");
		}


	}
}
