/*
 * Keeps an ImageList together with a name-to-index map, so images can be looked up by name.
 */
using System.IO;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Resources;
namespace ZenlaVo.Core
{
	public class ImageStore
	{
		private ImageList _imagelist;
		private Hashtable _imagenames;
		public ImageStore()
		{
			
			this._imagelist = new ImageList();
			this._imagenames = new Hashtable();
		}

		/// <returns>
		/// Number of image in ImageList
		/// </returns>
		public int AddIcon(System.Drawing.Icon ico,string name)
		{
			this._imagelist.Images.Add(ico);
			return AddName(name);
		}
		public int AddIcon(string filename,string name)
		{
			System.IO.FileStream fs = System.IO.File.Open(filename,System.IO.FileMode.Open);
			System.Drawing.Icon ico = new System.Drawing.Icon( fs );
			fs.Close();
			return this.AddIcon(ico,name);
		}
		public int AddImage(System.Drawing.Bitmap bmp, string name)
		{
			this._imagelist.Images.Add(bmp);
			return AddName(name);
		}
		public int AddImage(string filename, string name)
		{
			System.Drawing.Bitmap bmp = new Bitmap(filename);
			return this.AddImage(bmp,name);
		}
		/// <summary>
		/// The index is the last position in the list, so this must run right after the image is
		/// added. A duplicate name makes Hashtable.Add throw an ArgumentException.
		/// </summary>
		private int AddName( string name)
		{
			int j = this._imagelist.Images.Count-1;
			this._imagenames.Add(name,j);
			return j;

		}
		public ImageList ImageList
		{
			get 
			{
				return this._imagelist;
			}
		}
		/// <summary>
		/// Returns the image index registered for the name, or -1 when the name is unknown.
		/// </summary>
		public int this[string name]
		{
			get 
			{
				object i = this._imagenames[name];
          
				if (i!= null) return (int)i;
				return -1;
			}
		}
	}
}
