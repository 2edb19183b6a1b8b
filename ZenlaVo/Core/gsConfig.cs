/*
 * Supplies a tree view that raises its own OnDoubleClick event by watching the application's
 * message queue, plus two attributes that carry a text for configuration sets and display names.
 * Each gsTreeView registers itself as an application-wide message filter when it is constructed,
 * so every message posted to the application passes through PreFilterMessage; Dispose removes it.
 */
using System;
using System.Windows.Forms;

namespace ZenlaVo.Core
{
    public class gsTreeView : TreeView, IMessageFilter
    {

        public gsTreeView()
        {
            OnDoubleClick = null;
            System.Windows.Forms.Application.AddMessageFilter(this);
        }

        public event EventHandler OnDoubleClick;

        protected override void Dispose(bool disposing)
        {
            if (disposing) System.Windows.Forms.Application.RemoveMessageFilter(this);
            base.Dispose(disposing);
        }

        #region IMessageFilter Members

        public bool PreFilterMessage(ref Message m)
        {
            int msgh = 0;
            int msgl = 0;
            try
            {
                System.IntPtr parr = m.LParam;
                // Splits LParam into its high and low 16-bit halves for logging; for mouse
                // messages these are the y and x coordinates. Example: 0x00200010 gives Hi 32 and
                // Lo 16. If the conversion throws, both halves stay zero.
                msgh = (parr.ToInt32() / 65536);
                msgl = (m.LParam.ToInt32() - (msgh * 65536));

            }
            catch
            {
            }
            // Only messages sent to this control's own window are handled.
            if (this.Handle == m.HWnd)
            {
                ConfigParser.Instance.Log(String.Format("Msg: {0}; Hwnd: {1}; Hi: {2}; Lo: {3}; ", m.Msg, m.HWnd, msgh, msgl));
                if (m.Msg == 0x0203) // WM_LBUTTONDBLCLK
                {
                    if (OnDoubleClick != null)
                    {

                        OnDoubleClick(this, EventArgs.Empty);

                        // Returning true consumes the double-click so the base tree view never
                        // receives it; without a subscriber the message passes through unchanged.
                        return true;
                    }
                }
            }
            return false;
        }

        #endregion
    }

    [AttributeUsage(AttributeTargets.All)]
    public class gsConfigSet : System.Attribute
    {
        private string Text;
        public gsConfigSet(string Text)
        {
            this.Text = Text;
        }

        /// <summary>
        /// Returns the text given to the constructor, which is how the attribute's text is read
        /// back.
        /// </summary>
        public override string ToString()
        {
            return Text;
        }
    }

    [AttributeUsage(AttributeTargets.All)]
    public class gsConfigDisplayName : System.Attribute
    {
        private string Text;
        public gsConfigDisplayName(string Text)
        {
            this.Text = Text;
        }

        /// <summary>
        /// Returns the text given to the constructor, which is how the display name is read back.
        /// </summary>
        public override string ToString()
        {
            return Text;
        }
    }
}
