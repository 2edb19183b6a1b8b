/*
 * Provides a panel that, while ResizeToParent is on, fills its parent's client area minus Inset
 * pixels on every side and follows the parent's resizes. Changing Inset or ResizeToParent, or
 * attaching the panel to a new parent, applies the size at once.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZenlaVo.Controls
{
	/// <summary>
	/// Panel that resizes itself to match its parent's client area
	/// </summary>
	public class AutoResizePanel : System.Windows.Forms.Panel
	{
		private int inset = 0;
		private bool resizeToParent = false;
		private Control oldParent;

		public AutoResizePanel()
		{
		}

		
		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}

		#region member access

		public int Inset 
		{
			get { return inset; }
			set 
			{ 
				inset = value; 
				if (resizeToParent && Parent != null) 
					UpdateSize();		// resize me
			}
		}

		public bool ResizeToParent 
		{
			get { return resizeToParent; }
			set 
			{ 
				resizeToParent = value; 
				if (resizeToParent && Parent != null) 
					UpdateSize();		// resize me
			}
		}

		#endregion


		#region parent events

		protected override void OnParentChanged(EventArgs e)
		{
			base.OnParentChanged (e);
			if (oldParent != null) oldParent.Resize -= new EventHandler(parent_Resize);
			oldParent = this.Parent;
			if (this.Parent != null)
				this.Parent.Resize += new EventHandler(parent_Resize);
			if (resizeToParent && Parent != null) 
				UpdateSize();			// briefly resize the participating panel
		}



		protected virtual void parent_Resize( object o, EventArgs e )
		{
			if (resizeToParent && Parent != null) 
				UpdateSize();		// resize me to fit the parent
		}

		#endregion


		#region utils

		protected virtual void UpdateSize()
		{
			if (Parent != null) 
			{
				// get my parent's client dims
				Size sz = this.Parent.ClientSize;

				// shrink me by inset on all sides
				Rectangle inflatedRect = new Rectangle(
					Inset,
					Inset,
					sz.Width - (Inset * 2),
					sz.Height - (Inset * 2) );

				this.Bounds = inflatedRect;
			}
		}

		#endregion

		

	}
}
