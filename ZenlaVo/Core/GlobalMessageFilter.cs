/*
 * Registers one statically created filter with the Windows Forms message loop when Init is called;
 * the filter lets every message through unchanged.
 */
using System;
using System.Windows.Forms;

namespace ZenlaVo.Core
{
    public class GlobalMessageFilter : IMessageFilter
    {
        private static GlobalMessageFilter messageFilter;

        static GlobalMessageFilter()
        {
            messageFilter = new GlobalMessageFilter();
        }

        public static void Init()
        {
            Application.AddMessageFilter(messageFilter);
        }

        public bool PreFilterMessage(ref Message m)
        {
            int index = 0;
            try
            {
                index = m.LParam.ToInt32() / 0x10000;
            }
            catch
            {
            }
            // Returning false means no message is consumed here, and each one still goes on to
            // normal dispatch.
            return false;
        }
    }
}
