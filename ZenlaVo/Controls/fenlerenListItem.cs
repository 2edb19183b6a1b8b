/*
 * Represents one chat message in a list and lays out its text, drawing smiley words as icons, to
 * find how tall the item must be at its current width. PrepareText splits the text into words.
 * CalculateHeight measures them on a scratch bitmap and wraps lines by appending a newline to the
 * word before an overflow. PrepareDrawStrText then joins the words back into gText for drawing.
 * Setting Text, Font or ImageIndex reruns this pair only once Parent is set, while setting
 * BackColor always reruns it, including from the constructor.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using ZenlaVo.Core;

namespace ZenlaVo.Controls
{
    public class fenlerenListItem
    {
        private int FImageIndex;
        public bool selected;
        public ImageList imageList;
        /// <summary>
        /// Words produced by PrepareText; CalculateHeight rewrites entries in place to mark line
        /// breaks.
        /// </summary>
        public string[] textArr;
        /// <summary>
        /// Text to draw, rebuilt by PrepareDrawStrText after every layout.
        /// </summary>
        public string gText;
        public System.Drawing.Font font;
        public bool isBordered;
        private Color backColor;
        private Color foreColor;
        private int height;
        private int width;
        public Point LCoord;
        public object Tag;
        /// <summary>
        /// Decides which words are smileys; CheckWord returns -1 for ordinary words.
        /// </summary>
        public ImageResolver imgR;
        private object parent;
        private string text;
        public event MemoHandler EventAsMemo;

        public fenlerenListItem()
        {
            FImageIndex = -1;
            text = "";
            isBordered = true;
            imageList = null;
            imgR = new ImageResolver();
            font = new Font(FontFamily.GenericSansSerif, 8, FontStyle.Regular);
            foreColor = Color.Black;
            parent = null;
            height = 20;
            // Assigning through the property runs PrepareText and CalculateHeight, so the height
            // is first computed from the empty text while the width is still zero.
            BackColor = Color.White;
            gText = "";
            LCoord = new Point(0, 0);
        }

        public fenlerenListItem(string text)
            : this()
        {
            this.text = text;
        }

        /// <summary>
        /// Raises EventAsMemo with empty arguments; nothing is raised when no handler is attached.
        /// </summary>
        public void AsMemo()
        {
            OnEventAsMemo(EventArgs.Empty);
        }

        /// <summary>
        /// Must follow PrepareText, because wrapping edits textArr; the property setters always
        /// call the two in that order.
        /// </summary>
        public int CalculateHeight()
        {
            ConfigParser.Instance.Log("#CalculateHeight");
            int coef = 1;
            // VGA mode doubles the margins and the smiley size.
            if (ConfigParser.Instance.settings_vgamode) coef = 2;
            int startX = 3 * coef;
            int startY = 3 * coef;
            // The usable width excludes the left margin; a negative result is replaced by the
            // margin so the scratch bitmap still gets a positive width.
            int newWidth = width - startX;
            if (newWidth < 0) newWidth = startX;
            Bitmap bmp = new Bitmap(newWidth, height);
            Graphics gr = Graphics.FromImage(bmp);
            gr.Clear(this.BackColor);

            // The space width is the width of "w w" minus two single "w" widths, so the space is
            // measured as it appears between two words.
            SizeF sp = gr.MeasureString("w w", Font);

            float spaceWidth = (float)sp.Width;
            sp = gr.MeasureString("w", Font);
            spaceWidth -= sp.Width * 2;
            // Height is rebuilt from zero on each call and starts with the top margin.
            Height = 0;
            // Stays true until a visible line has been counted. The first fitting word with
            // nonzero height adds its height, and later lines are added only by wraps and
            // newlines.
            bool nOtFirstLine = true;
            int posX = startX;
            Height += startY;
            bool exitf = false;

            for (int i = 0; i < textArr.Length; i++)
            {
                SizeF listItemSize;
                string txt = textArr.GetValue(i).ToString();
                int isSmile = imgR.CheckWord(txt);
                if (isSmile == -1)
                {

                    listItemSize = (SizeF)gr.MeasureString(txt, font);
                }
                else
                {
                    // A smiley takes a fixed 16 by 18 cell (32 by 34 in VGA mode) and marks the
                    // item for extra bottom padding.
                    listItemSize = (SizeF)new SizeF(16 * coef, 16 * coef + 2);
                    exitf = true;
                }
                // Blank words without a newline, which repeated spaces produce, take one space
                // width and twice the font size in height.
                if (txt.LastIndexOf("\n") < 0 && txt.Trim().Length == 0)
                {
                    listItemSize.Width = spaceWidth;
                    listItemSize.Height = font.Size * 2;
                }



                // A word wider than the whole line at the start of a line adds its own height but
                // leaves posX at the margin, so the next word again starts a line.
                if (posX == startX && listItemSize.Width + posX > newWidth)
                { //если первое слово (слово больше всей ширины)
                    Height += (int)listItemSize.Height;
                }
                else if (listItemSize.Width + posX <= newWidth)
                {// слово помещается
                    if (nOtFirstLine)
                    {
                        if (((int)listItemSize.Height) == 0)
                        {
                            nOtFirstLine = true;
                        }
                        else
                        {
                            Height += (int)listItemSize.Height;
                            nOtFirstLine = false;
                        }
                    }
                    if (txt.Trim().Length != 0)
                    {
                        posX += (int)(listItemSize.Width + spaceWidth);
                    }
                    else
                    {
                        posX += (int)listItemSize.Width;
                    }
                    // A word ending in a newline closes the line: posX returns to the margin and
                    // one more line height is added, also for a word that is only a newline.
                    if (txt.Length > 0 && txt[txt.Length - 1] == '\n')
                    {
                        posX = startX;
                        Height += (int)listItemSize.Height;
                    }

                }
                else if (posX > startX && listItemSize.Width + posX > newWidth)// слова не помещается
                {


                    textArr.SetValue(textArr.GetValue(i - 1).ToString() + "\n", i - 1);
                    Height += (int)listItemSize.Height;
                    posX = startX;
                    if (txt.Trim().Length != 0)
                    {
                        posX += (int)(listItemSize.Width + spaceWidth);
                    }
                    else
                    {
                        posX += (int)listItemSize.Width;
                    }
                    if (txt.Length > 0 && txt[txt.Length - 1] == '\n')
                    {
                        posX = startX;
                        Height += (int)listItemSize.Height;
                    }
                }

            }
            // Adds the bottom margin, plus 2 more (4 in VGA mode) when any smiley was found.
            Height += startY;
            if (exitf == true) { Height += 2 * coef; }
            bmp.Dispose();
            gr.Dispose();
            // gText must be rebuilt here because wrapping has changed textArr.
            PrepareDrawStrText();
            return Height;
        }

        public void Dispose()
        {
            font.Dispose();
        }

        public void OnEventAsMemo(EventArgs e)
        {
            if (EventAsMemo != null)
                EventAsMemo(this, e);
        }

        /// <summary>
        /// Joins the words with single spaces, except that a word ending in a newline gets no space
        /// after it, so the words after a wrap start at the beginning of the line.
        /// </summary>
        private void PrepareDrawStrText()
        {
            gText = "";
            for (int i = 0; i < textArr.Length; i++)
            {
                int len = textArr.GetValue(i).ToString().Length - 1;
                if (len >= 0 && textArr.GetValue(i).ToString()[len] == '\n')
                {
                    gText += textArr.GetValue(i).ToString();
                }
                else
                {
                    gText += textArr.GetValue(i).ToString() + " ";
                }
            }
        }

        public void PrepareText()
        {
            // A space after each newline makes Split keep the newline at the end of its word. For
            // example, "hi\nyou" becomes "hi\n you" and splits into "hi\n" and "you".
            string newText = text.Replace("\n", "\n ");
            textArr = newText.Split(' ');
            if (textArr.Length == 0) textArr.SetValue(newText, 0);
        }

        public override string ToString()
        {
            return text;
        }

        public Color BackColor
        {
            get
            {
                return backColor;
            }
            set
            {
                backColor = value;
                PrepareText();
                CalculateHeight();
            }
        }

        public Font Font
        {
            get
            {
                return font;
            }
            set
            {
                if (font != null && font != value) font.Dispose();
                font = value;
                if (font != null && Parent != null)
                {
                    PrepareText();
                    CalculateHeight();
                }
            }
        }

        public Color ForeColor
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



        public int Height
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

        public int ImageIndex
        {
            get
            {
                return FImageIndex;
            }
            set
            {
                FImageIndex = value;
                if (Parent != null)
                {
                    PrepareText();
                    CalculateHeight();
                }
            }
        }

        public object Parent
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

        /// <summary>
        /// Size and Width do not rerun layout; the next Text, Font, ImageIndex or BackColor
        /// assignment uses the new width.
        /// </summary>
        public Size Size
        {
            get
            {
                return new Size(width, height);
            }
            set
            {
                width = value.Width;
                height = value.Height;
            }
        }

        public string Text
        {
            get
            {
                return text;
            }
            set
            {
                text = value;
                if (Parent != null)
                {
                    PrepareText();
                    CalculateHeight();
                }
            }
        }

        public int Width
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

        public delegate void MemoHandler(object sender, EventArgs e);
    }
}
