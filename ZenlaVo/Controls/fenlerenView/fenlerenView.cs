using System; 
using System.Drawing;
using System.Collections; 
using System.Windows.Forms; 

namespace ZenlaVo.Controls.fenlerenView
{
	/// <summary>
	/// fenlerenView - контрол для отображения данных. Содержит необходимые компоненты для запуска просмотрщика/редактора данных.
	/// </summary>
	public class fenlerenView : System.Windows.Forms.Control
	{
		public    ImgsViewBlockCollection   blocks;        //коллекция блоков, в которых находятся лучи
		public    ImgsViewItemCollection    items;         //коллекция объектов данных, которые выводяться рестайлером (render)
		public    fenlerenViewTemplateCollection templates;     //коллекция шаблонов данных, которые выводяться рестайлером (render)
		public    fenlerenViewFontCollection     fonts;         //коллекция шрифтов, используемых просмотрщиком данных для вывода текста
		public    System.Drawing.Bitmap Background;        //Фоновая картинка (если не установлено, то используется сплошной цвет)
		protected System.Drawing.Bitmap smileys;            //Картинка со смайликами (смайлики находяться по координатам, указанным в тексте)
		protected System.Drawing.Imaging.ImageAttributes    smileys_attr;
		public    System.Windows.Forms.BorderStyle      BorderStyle;         //Стиль рамки контрола
		public    System.Windows.Forms.ContextMenu      ContextMenu;
		

		private System.Drawing.Font DefaultFont;
		private System.Drawing.Brush DefaultColorSolidBrush;

		private Color _DefaultBackColor;
		protected Bitmap bmp_buffer;              //кешированная картинка, отображаемая на контрол
		private Graphics gr_buffer;               //кешхолст, используемый для рисования
		private Rectangle _clientrect;
		private Rectangle _prev_clientrect;       //Для определения необходимости перерасчета блоков
		private System.Windows.Forms.Timer timer;
		private bool _mousedown;
		private string _selectedtext;

		private Point _startmove, _currentmove;
		private long _endmove_ticks, _long_tap_ticks;
		private Point _endmove;
		protected bool  _enable_select;

		private fenlerenViewBlock[] out_blocks;
		private int paint_blocks_count;
		private int paint_blocks_offset;
		protected System.Windows.Forms.VScrollBar vs;
		private int _items_height;
		private int _lines_count;
		private bool _lock_on_resize;

		/// <summary>
		/// Событие наступает при нажатии по блоку
		/// </summary>
		public event fenlerenViewOnClick BlockClick;

		/// <summary>
		/// Событие наступает при двойном нажатии по блоку
		/// </summary>
		public event fenlerenViewOnClick OnDoubleClick;

		/// <summary>
		/// Событие наступает при длительном нажатии по блоку, срабатывает через 600мс после нажатия.
		/// </summary>
		public event fenlerenViewOnClick OnPopupMenu;

		protected bool _onlyfullblockdraw; //если TRUE, то рисует только полный блок

		/// <summary>
		/// Конструктор класса
		/// </summary>
		public fenlerenView()
		{ 
			this._DefaultBackColor = Color.White;
			this.BorderStyle     = System.Windows.Forms.BorderStyle.None;
			this._mousedown      = false;
			this._endmove_ticks  = this._long_tap_ticks = 0;
			this._selectedtext   = string.Empty;
			this._enable_select  = true;
			this.DefaultColorSolidBrush = null;
			this._lock_on_resize = false;
			this._onlyfullblockdraw = false;

			this.out_blocks = new fenlerenViewBlock[512];
			this.paint_blocks_count  = 0;
			this.paint_blocks_offset = 0;
			this._items_height = 0;
			this._lines_count  = 0;

			if(this.DefaultColorSolidBrush == null)
				this.DefaultColorSolidBrush = new SolidBrush(this._DefaultBackColor);

			// fenlerenViewTree builds its own collections.
			if(this.GetType() == typeof(fenlerenView))
			{
				this.DefaultFont = base.Font;
				this.InitComponent(true, true);
			}
		}

		/// <summary>
		/// Конструктор класса
		/// </summary>
		/// <param name="size">размеры контрола</param>
		/// <param name="addtemplate">истина - добавлять по-умолчанию шаблоны</param>
		public fenlerenView(Rectangle size, bool addtemplate)
		{ 
			this._DefaultBackColor = Color.White;
			this.BorderStyle     = System.Windows.Forms.BorderStyle.None;
			this._mousedown      = false;
			this._endmove_ticks  = this._long_tap_ticks = 0;
			this._selectedtext   = string.Empty;
			this._enable_select  = true;
			this.DefaultColorSolidBrush = null;
			this._lock_on_resize = false;
			this._onlyfullblockdraw = false;

			this.out_blocks = new fenlerenViewBlock[512];
			this.paint_blocks_count  = 0;
			this.paint_blocks_offset = 0;
			this._items_height = 0;
			this._lines_count  = 0;

			if(this.DefaultColorSolidBrush == null)
				this.DefaultColorSolidBrush = new SolidBrush(this._DefaultBackColor);

			this.DefaultFont = base.Font;
			this.InitComponent(addtemplate, true);
			this.SetSize(size);
		}
		/// <summary>
		/// Конструктор класса
		/// </summary>
		/// <param name="size">размеры контрола</param>
		/// <param name="addtemplate">истина - добавлять по-умолчанию шаблоны</param>
		/// <param name="def_font">Шрифт, используемый по-умолчанию</param>
		public fenlerenView(Rectangle size, bool addtemplate, Font def_font)
		{ 
			this._DefaultBackColor = Color.White;
			this.BorderStyle     = System.Windows.Forms.BorderStyle.None;
			this._mousedown      = false;
			this._endmove_ticks  = this._long_tap_ticks = 0;
			this._selectedtext   = string.Empty;
			this._enable_select  = true;
			this.DefaultColorSolidBrush = null;
			this._lock_on_resize = false;
			this._onlyfullblockdraw = false;

			this.out_blocks = new fenlerenViewBlock[512];
			this.paint_blocks_count  = 0;
			this.paint_blocks_offset = 0;
			this._items_height = 0;
			this._lines_count  = 0;

			if(this.DefaultColorSolidBrush == null)
				this.DefaultColorSolidBrush = new SolidBrush(this._DefaultBackColor);

			this.DefaultFont = def_font;
			this.InitComponent(addtemplate, true);
			this.SetSize(size);
		}

		/// <summary>
		/// добавляет новый объект данных для вывода
		/// </summary>
		/// <param name="item">добавляемый объект данных</param>
		public void AddItem (fenlerenViewItem item)
		{
			int PrevBlocksCount = this.blocks.Count;

			//добавляем
			this.items.Add(item);
			item.ItemNo = this.items.Count-1;
			//расчитываем
			item.CalcItem(this.blocks, this.templates, this.fonts);
			//привязываем к елементам
			for(int i = PrevBlocksCount; i < this.blocks.Count; i++)
				blocks[i].ItemNo = item.ItemNo;

			this.CheckScrollBar();
			//рисуем
			this.Invalidate();
		}
		/// <summary>
		/// добавляет текст в стиле "Привет ';)" (server smileys)
		/// </summary>
		/// <param name="text">текст с иконками</param>
		/// <param name="template">шаблон</param>
		/// <param name="ForeColor">цвет текста</param>
		/// <param name="BackColor">цвет подложки</param>
		/// <returns>Созданный Item</returns>
		public fenlerenViewItem AddItem (string text, int template, Color ForeColor, Color BackColor)
		{
			fenlerenViewItem item = new fenlerenViewItem(text, template);
			item.BackColor = BackColor;
			item.ForeColor = ForeColor;
			this.AddItem(item);
			return item;
		}
		/// <summary>
		/// Добавляет шаблон (для будущих компонентов) при рестайлинге получаемого объекта данных.
		/// </summary>
		/// <param name="tpl">новый шаблон</param>
		/// <returns>номер шаблона в системе</returns>
		public int AddTemplate (ImgsViewTemplate tpl)
		{
			int tplno = this.templates.Add(tpl);
			tpl.SetWidth(this._clientrect.Width);
			return tplno;
		}
		
		/// <summary>
		/// Проверяет необходимость вывода колонки прокрутки
		/// </summary>
		protected void CheckScrollBar()
		{
			//проверяем - нужна ли колонка прокрутки
			this._items_height = 0;
			this._lines_count  = 0;
			for(int BlocksCounter = 0; BlocksCounter < this.blocks.Count; BlocksCounter++)
			{
				int height = this.blocks[BlocksCounter].HOffset;
				this._items_height += height;
				if(height != 0) this._lines_count++;
			}
			if(this._items_height > this._clientrect.Height)
			{
				//колонка прокрутки нужна
				int height = 0;
				int pageheight = 0;
				for(int i = this.blocks.Count-1; height < this._clientrect.Height && i >= 0; i--) 
				{
					int j = this.blocks[i].HOffset;
					height += j;
					if(j != 0) pageheight++;
				}
				this.vs.Maximum = this._lines_count - pageheight + 1;
				if(!this.vs.Visible)
				{
					this.vs.Visible = true;
					this.OnResize(new System.EventArgs());
				}
			}
			else
			{
				//колонка прокрутки нам не нужна
				this.vs.Maximum = 0;
				this.vs.Value   = 0;
				if(this.vs.Visible) 
				{
					this.vs.Visible = false;
					this.OnResize(new System.EventArgs());
				}
			}
		}
		/// <summary>
		/// Освобождает буфера, кисть, колонку прокрутки и таймер
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(!disposing) { base.Dispose(disposing); return; }
			if(this.bmp_buffer != null)
			{
				this.gr_buffer.Dispose();
				this.bmp_buffer.Dispose();
			}
			this.DefaultColorSolidBrush.Dispose();
			if(this.vs != null) 
			{
				this.vs.ValueChanged -= new EventHandler(this.vs_ValueChanged);
				this.vs.Dispose();
			}
			this.blocks.Clear();
			this.items.Clear();
			this.fonts.Clear();
			this.timer.Enabled = false;
			this.timer.Tick -= new System.EventHandler(this.timer_Tick);
			this.timer.Enabled = false;
			this.timer.Dispose();
			base.Dispose(disposing);
		}

		/// <summary>
		/// Принудительный рестайлинг объектов данных.
		/// </summary>
		/// <remarks>
		/// Рестайлинг объектов данных - процесс, при котором каждый объект данных получает список блоков 
		/// для вывода их на контрол (рендеринг).
		/// </remarks>
		public void ForceRefreshItems()
		{
			this._prev_clientrect.Width = 0;
			this.OnResize(new System.EventArgs());
		}
		
		/// <summary>
		/// Принудительно листает страницу до последней
		/// </summary>
		/// <param name="focus">устанавливать фокус на контрол</param>
		public void ForceScrollToEnd(bool focus)
		{
			vs.Value = vs.Maximum;
		}

		/// <summary>
		/// Возвращает блок по координатам
		/// </summary>
		/// <param name="x">X</param>
		/// <param name="y">Y</param>
		/// <param name="id">возвращает его номер</param>
		/// <returns>блок в которых находяться указанные координаты</returns>
		protected fenlerenViewBlock GetBlockAtPos(int x, int y, ref int id)
		{
			id = -1;
			int _out_blocks = -1;
			int block_hclient_height = 0;
			int block_max_top  = 0;
			int block_min_top  = 0;
			int block_left     = 0;
			int block_height   = 0;
			int block_width    = 0;
			for(int i=0;i < this.paint_blocks_count; i++) 
			{
				block_height = this.out_blocks[i].ClientRectangle.Height;
				block_left   = this.out_blocks[i].ClientRectangle.Left;
				block_width  = this.out_blocks[i].ClientRectangle.Width;

				block_min_top = block_hclient_height;
				block_max_top = block_min_top + block_height;

				if(y >= block_min_top && y <= block_max_top &&
					x >= block_left && x <= block_left + block_width)
				{
					_out_blocks = i;
					id = i + this.paint_blocks_offset;
				}
				block_hclient_height += this.out_blocks[i].HOffset;
			}
			if(_out_blocks != -1)
			{
				fenlerenViewBlock block = this.out_blocks[_out_blocks];
				if(block.Type == fenlerenViewBlockType.Text && block.Text == string.Empty) return null;
				return block;
			}
			return null;
		}

		/// <summary>
		/// Последовательность инициализации компонентов
		/// </summary>
		/// <param name="addtemplate">Добавлять шаблоны по-умолчанию</param>
		/// <param name="createcoll">Создавать коллекции</param>
		protected void InitComponent(bool addtemplate, bool createcoll)
		{
			if(createcoll)
			{
				this.blocks    = new fenlerenViewBlockCollection();
				this.items     = new fenlerenViewItemCollection();
				this.templates = new fenlerenViewTemplateCollection();
				this.fonts     = new fenlerenViewFontCollection();
			}
			
			this.timer = new System.Windows.Forms.Timer();
			this.timer.Interval = 600;
			this.timer.Tick += new System.EventHandler(this.timer_Tick);

			//создаем колонку прокрутки
			this.vs = new System.Windows.Forms.VScrollBar();
			this.Controls.Add(this.vs);
			this.vs.Width   = System.Windows.Forms.SystemInformation.VerticalScrollBarWidth;
			this.vs.SmallChange = 1;
			this.vs.LargeChange = 1;
			this.vs.Minimum = 0;
			this.vs.Maximum = 0;
			this.vs.Value   = 0;
			this.vs.ValueChanged += new System.EventHandler(this.vs_ValueChanged);
			this.vs.Visible = false;

			if(addtemplate)
			{
				//common-шаблоны
				fenlerenViewTemplateString text_template = new fenlerenViewTemplateString();
				text_template.Width        = this._clientrect.Width;
				text_template.DefaultFont  = this.DefaultFont;
				this.templates.Add(text_template);

				fenlerenViewTemplateStringSmileys textsmileys_template = new fenlerenViewTemplateStringSmileys();
				textsmileys_template.Width        = this._clientrect.Width;
				textsmileys_template.DefaultFont  = this.DefaultFont;
				this.templates.Add(textsmileys_template);

				fenlerenViewTemplateSkypeStyle skype_template = new fenlerenViewTemplateSkypeStyle();
				skype_template.Width        = this._clientrect.Width;
				skype_template.DefaultFont  = this.DefaultFont;
				this.templates.Add(skype_template);
			}
		}

		/// <summary>
		/// Возвращает истину, если данный блок выведен на контрол
		/// </summary>
		/// <param name="block">Искомый блок</param>
		/// <returns></returns>
		public bool IsPaintedBlock(fenlerenViewBlock block)
		{
			for(int i = 0; i < this.paint_blocks_count; i++)
				if(this.out_blocks[i] == block) return true;
			return false;
		}

		/// <summary>
		/// Нажатие мышью
		/// </summary>
		/// <param name="e"></param>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			this._mousedown = true;
			this._selectedtext = "";
			this._startmove = new Point(e.X, e.Y);
			this._currentmove = this._startmove;
			this._long_tap_ticks = DateTime.Now.Ticks;
			this.timer.Enabled = true;
			
			fenlerenViewClickData mcd = new fenlerenViewClickData();
			mcd.X = e.X;
			mcd.Y = e.Y;
			mcd.block = this.GetBlockAtPos(e.X, e.Y, ref mcd.BlockID);
			//обработка мыши
			if(mcd.block != null && this.BlockClick != null) this.BlockClick(this, mcd);
		}

		/// <summary>
		/// Движение мыши
		/// </summary>
		/// <param name="e"></param>
		protected override void OnMouseMove(MouseEventArgs e)
		{
			if(this._mousedown)
			{
				this._currentmove = new Point(e.X, e.Y);
				int x, y, x1, y1;
				x = this._startmove.X; x1 = e.X; 
				y = this._startmove.Y; y1 = e.Y;
				if(this._startmove.X > e.X) 
				{
					x = e.X; x1 = this._startmove.X;
				}
				if(this._startmove.Y > e.Y) 
				{
					y = e.Y; y1 = this._startmove.Y;
				}
				//выделяем блоки
				this.SelectBlock(x, y, x1, y1);
				this.Invalidate();
			}
		}

		/// <summary>
		/// Отпускание мыши
		/// </summary>
		/// <param name="e"></param>
		protected override void OnMouseUp(MouseEventArgs e)
		{
			this.timer.Enabled = false;
			long elapsed_ticks = DateTime.Now.Ticks - this._endmove_ticks;
			this._endmove_ticks = DateTime.Now.Ticks;
			bool is_dc = (elapsed_ticks <= SystemInformation.DoubleClickTime * TimeSpan.TicksPerMillisecond && PointInDCSize(e.X, e.Y, this._endmove));

			this._endmove = new Point(e.X, e.Y);
			this._mousedown = false;
			
			fenlerenViewClickData mcd = new fenlerenViewClickData();
			mcd.X = e.X;
			mcd.Y = e.Y;
			mcd.block = this.GetBlockAtPos(e.X, e.Y, ref mcd.BlockID);
			//обработка мыши
			if(is_dc && this.OnDoubleClick != null) this.OnDoubleClick(this, mcd);
		}
		/// <summary>
		/// Рисование содержимого контрола
		/// </summary>
		/// <param name="e"></param>
		protected override void OnPaint(PaintEventArgs e)
		{
			this.paint_blocks_count = 0;
			this.paint_blocks_offset = 0;
			
			//очищаем фон
			if(this.Background == null)
				this.gr_buffer.FillRectangle(this.DefaultColorSolidBrush, this._clientrect);
			else			
				this.gr_buffer.DrawImage(this.Background, 0 ,0);

			int bmp_bottom = 1;
			int SkipBlocks = 0;
			bool skip = this.vs.Value > 0; // 0 - if visible, if > 0 then not visible
			//выводим блоки на холст
			for(int BlocksCounter = 0; BlocksCounter < blocks.Count;BlocksCounter++)
			{
				fenlerenViewBlock prnblock = blocks[BlocksCounter];
				if(this.paint_blocks_count == out_blocks.Length) Array.Resize(ref out_blocks, out_blocks.Length * 2);
				out_blocks[this.paint_blocks_count] = prnblock;
				if(skip)
				{
					if(prnblock.HOffset == 0)
					{
						if(SkipBlocks >= this.vs.Value)
						{
							skip = false;
							this.paint_blocks_offset = BlocksCounter;
						}
						else continue;
					}
					else
					{
						SkipBlocks++;
						skip = SkipBlocks < this.vs.Value;
						if(!skip) this.paint_blocks_offset = BlocksCounter + 1;
						continue;
					}
				}
				this.paint_blocks_count++;
				Rectangle region = new Rectangle(prnblock.ClientRectangle.Left + this._clientrect.Left + prnblock.OffsetLeft, bmp_bottom + prnblock.OffsetTop, prnblock.ClientRectangle.Width, prnblock.ClientRectangle.Height);
				if(this._onlyfullblockdraw && bmp_bottom + region.Height > this._clientrect.Height)
				{
					this.vs.Visible = true;
					break;
				}
				prnblock.AbsTop = bmp_bottom;
				bmp_bottom += prnblock.HOffset;
				//область блока закрашиваем цветом
				if(Background == null)
				{
					Brush bgBrush = new SolidBrush(prnblock.BackColor);
					gr_buffer.FillRectangle(bgBrush, region);
					bgBrush.Dispose();
				}

				switch(prnblock.Type)
				{
					case fenlerenViewBlockType.Text:
						Brush textBrush = new SolidBrush(prnblock.ForeColor);
						this.gr_buffer.DrawString(prnblock.Text, this.fonts[prnblock.Font], textBrush, region);
						textBrush.Dispose();
						break;
					case fenlerenViewBlockType.Image:
						if(this.smileys != null)
							gr_buffer.DrawImage(this.smileys, new Rectangle(region.Left, region.Top, prnblock.ImageRectangle.Width, prnblock.ImageRectangle.Height), prnblock.ImageRectangle.Left, prnblock.ImageRectangle.Top, prnblock.ImageRectangle.Width, prnblock.ImageRectangle.Height, GraphicsUnit.Pixel,smileys_attr);
						break;
				}
				if(bmp_bottom > this._clientrect.Height)
				{
					this.vs.Visible = true;
					break;
				}
			}
			
			if(this.BorderStyle == BorderStyle.FixedSingle)
			{
				Pen p = new Pen(Color.Black);
				this.gr_buffer.DrawRectangle(p, new Rectangle(0, 0, this.ClientRectangle.Width-1, this.ClientRectangle.Height-1));
				p.Dispose();
			}
			e.Graphics.DrawImage(this.bmp_buffer,0,0);
		}

		/// <summary>
		/// переопределенный процесс,взято в лицо :)
		/// </summary>
		protected override void OnPaintBackground (PaintEventArgs	e)
		{
		}

		/// <summary>
		/// применение размеров
		/// </summary>
		/// <param name="e"></param>
		protected override void OnResize(EventArgs e)
		{
			if(!this._lock_on_resize)
			{
				base.OnResize (e);
				if(vs.Visible)
					this._clientrect = new Rectangle(1, 1, this.ClientRectangle.Width - vs.Width-4, this.ClientRectangle.Height);
				else
					this._clientrect = new Rectangle(1, 1, this.ClientRectangle.Width-2, this.ClientRectangle.Height);
				if(this._clientrect != this._prev_clientrect)
				{
					this.vs.Top    = 1;
					this.vs.Left   = this.ClientRectangle.Width - this.vs.Width-1;
					this.vs.Height = this.ClientRectangle.Height-2;
					//меняем размеры шаблонов
					for(int i = 0; i < this.templates.Count; i++)
						this.templates[i].SetWidth(this._clientrect.Width);
					this.RecreateBuffers();
					if(this._prev_clientrect.Width != this._clientrect.Width)
					{
						//ререстайл всех объектов
						this.blocks.Clear();
						this.items.RecalcItems(ref this.blocks, ref this.templates, ref this.fonts);
					}
					this._prev_clientrect = this._clientrect;
					this.CheckScrollBar();
					this.Invalidate();
				}
			}
		}	
		/// <summary>
		/// Сравнивает допустимую область по точке старта и координатам
		/// </summary>
		/// <param name="x">координата x</param>
		/// <param name="y">координата y</param>
		/// <param name="bp">точка старта</param>
		/// <returns>true в случае если координаты в пределах DC_Rect</returns>
		private bool PointInDCSize(int x, int y, Point bp)
		{
			Size DC_Rect = new Size(8, 8);
			int width  = Math.Abs(x - bp.X);
			int height = Math.Abs(y - bp.Y);
			if(width <= DC_Rect.Width && height <= DC_Rect.Height) return true;
			return false;
		}

		/// <summary>
		/// пересоздает буфера
		/// </summary>
		private void RecreateBuffers()
		{
			//выделяем холст и картинку
			if(this.bmp_buffer != null) 
			{
				this.gr_buffer.Dispose();
				this.bmp_buffer.Dispose();
			}
			int wdh, hgt;
			wdh = this.ClientRectangle.Width>0   ?this.ClientRectangle.Width : 1;
			hgt = this.ClientRectangle.Height>0  ?this.ClientRectangle.Height: 1;
			this.bmp_buffer = new Bitmap(wdh, hgt);
			this.gr_buffer  = Graphics.FromImage(this.bmp_buffer);
			this.gr_buffer.FillRectangle(this.DefaultColorSolidBrush, this.ClientRectangle);
		}

		/// <summary>
		/// применяет данные по объектам принудительно
		/// </summary>
		public void RefreshItems()
		{
			if(this.Visible)
				this.ForceRefreshItems();
		}

		/// <summary>
		/// выделяет блоки для вывода их в текстбокс
		/// </summary>
		/// <param name="x">X</param>
		/// <param name="y">Y</param>
		/// <param name="x1">X+W</param>
		/// <param name="y1">Y+H</param>
		private void SelectBlock(int x, int y, int x1, int y1)
		{
			if(this._enable_select)
			{
				for(int i = 0; i < this.paint_blocks_count; i++)
				{
					fenlerenViewBlock block = out_blocks[i];
					int t, l, b, r;
					t = Math.Max(y, block.AbsTop);
					b = Math.Min(y1, block.AbsTop+block.ClientRectangle.Height);
					l = Math.Max(x, block.ClientRectangle.Left);
					r = Math.Min(x1, block.ClientRectangle.Left + block.ClientRectangle.Width);
					t = b - t;
					l = r - l;
					if(l > 0 && t > 0)
					{
						if(!block.Selected) block.Selected = true;
					}
					else
					{
						if(block.Selected) block.Selected = false;
					}
				}
			}
		}

		protected void SetSelectedText()
		{
			this._selectedtext = string.Empty;
			for(int i = 0; i < this.paint_blocks_count; i++)
				if(this.out_blocks[i].Selected) this._selectedtext = this._selectedtext + this.out_blocks[i].Text + ' ';
		}

		public void SetSize(Rectangle size)
		{
			this._lock_on_resize = true;
			this.Left   = size.Left;
			this.Top    = size.Top;
			this.Width  = size.Width;
			this.Height = size.Height;
			this._lock_on_resize = false;
			this.OnResize(new System.EventArgs());
		}

		/// <summary>
		/// Тик таймера
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void timer_Tick(object sender, System.EventArgs e)
		{
			this.timer.Enabled = false;
			if(this._mousedown && this.PointInDCSize(this._currentmove.X, this._currentmove.Y, this._startmove))
			{
				fenlerenViewClickData mcd = new fenlerenViewClickData();
				mcd.X = this._currentmove.X;
				mcd.Y = this._currentmove.Y;
				mcd.block = this.GetBlockAtPos(this._currentmove.X, this._currentmove.Y, ref mcd.BlockID);
				//обработка мыши
				try
				{
					if(this.ContextMenu != null)
						this.ContextMenu.Show(this, this._currentmove);
				}
				catch{}
				if(this.OnPopupMenu != null) this.OnPopupMenu(this, mcd);
			}
		}
		/// <summary>
		/// убирает флажок Selected
		/// </summary>
		/// <param name="full">при TRUE - очищает все блоки, FALSE - очищает все видимые блоки</param>
		protected void UnSelectBlocks(bool full)
		{
			int i;
			if(full)
			{
				int coll_cnt = this.blocks.Count;
				for(i = 0; i < coll_cnt; i++) 
					this.blocks[i].Selected = false;
			}
			else
				for(i = 0; i < this.paint_blocks_count; i++)
					 this.out_blocks[i].Selected = false;
		}

		private void vs_ValueChanged(object sender, System.EventArgs e)
		{
			this.Focus();
			this.Invalidate();
		}

		//установка цвета фона
		private Color DefaultBackColor
		{
			get {return this._DefaultBackColor;}
			set
			{
				this._DefaultBackColor = value;
				this.DefaultColorSolidBrush.Dispose();
				this.DefaultColorSolidBrush =  new SolidBrush(this._DefaultBackColor);
			}
		}
		public new System.Drawing.Font Font
		{
			set{for(int i = 0; i < this.templates.Count;i++) this.templates[i].DefaultFont = value;}
		}
		public System.Drawing.Bitmap Images
		{
			get { return this.smileys;}
			set
			{
				if(value != null) 
				{
					this.smileys = value;
					System.Drawing.Color backpixel = this.smileys.GetPixel(0,0);
					this.smileys_attr = new System.Drawing.Imaging.ImageAttributes();
					this.smileys_attr.SetColorKey(backpixel, backpixel);
				}
			}
		}
		public int ScrollBarWidth
		{
			get {return this.vs.Width; }
			set { this.vs.Width = value; this.SetSize(this.Bounds); }
		}
		public string SelectedText
		{
			get{this.SetSelectedText(); return this._selectedtext; }
			set
			{ 
				this._selectedtext = value;
				if(this._selectedtext == string.Empty)
				{
					this.UnSelectBlocks(true);
					this.Invalidate();
				}
			}
		}
	}
}
