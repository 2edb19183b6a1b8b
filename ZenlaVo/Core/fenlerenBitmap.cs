/*
 * Treats one bitmap as a grid of square icons, each ImageSize pixels wide, numbered row by row,
 * and maps an icon index to its source rectangle. The per-row count is computed only when
 * ImageSize is set while ImageData is present, so assign ImageData first and then set ImageSize.
 */
using System.Drawing;
using System.Drawing.Imaging;

namespace ZenlaVo.Core
{
	public class fenlerenBitmap
	{
		private int _image_line_count;
		private int _ImageSize;
		public Bitmap ImageData;
		private ImageAttributes trans_attr;
		
		public fenlerenBitmap()
		{
			_ImageSize = 16;
		}

		/// <summary>
		/// Example with 10 icons per row and size 16: index 23 gives row 2 and column 3, so the
		/// rectangle starts at (48, 32) and is 16 by 16.
		/// </summary>
		public Rectangle GetRectByIndex(int index)
		{
			int y = index / _image_line_count;
			int x = index - (y * _image_line_count);
			
			return new Rectangle(_ImageSize * x, _ImageSize *y, _ImageSize, _ImageSize);
		}

		public int Count 
		{
			get 
			{
				if (ImageData == null) return 0;
				
				int h = ImageData.Height / _ImageSize;
				int ret = h * _image_line_count;
				return ret;
			}
		}

		public int ImageSize
		{
			get 
			{
				return _ImageSize;
			}
			set 
			{
				_ImageSize = value;
				if (ImageData != null)_image_line_count = ImageData.Width / _ImageSize;
			}
		}

		public ImageAttributes TransparentAttributes 
		{
			get 
			{
				if (ImageData == null)return new ImageAttributes();
				

				if (trans_attr == null) trans_attr = new ImageAttributes();

				// The color of the top-left pixel becomes the transparency key, so every pixel of
				// that color is left undrawn when these attributes are used.
				Color keyColor = ImageData.GetPixel(0, 0);
				trans_attr.SetColorKey(keyColor, keyColor);
				
				return trans_attr;
   			}

		}
	}
}
