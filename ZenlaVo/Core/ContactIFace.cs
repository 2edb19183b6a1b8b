/*
 * Groups the interface objects tied to one contact: its chat dialog, tree nodes for the contact
 * and its group, a text box and a tab. It also holds Visible and cnt, which start out false and
 * zero.
 */
using ZenlaVo.Core;
using ZenlaVo.Controls.fenlerenView;
using ZenlaVo.Controls;

namespace ZenlaVo.Core
{
    public class ContactIFace
    {
        public int cnt;
        public mChatDialog dialog;
        public fenlerenViewTreeNode group;
        public fenlerenViewTreeNode node;
        public GSTextBox stb;
        public fenlerenTabItem tb;
        public bool Visible;

        public ContactIFace()
        {
            node = null;
            group = null;
            stb = null;
            tb = null;
            Visible = false;
            cnt = 0;
        }
    }
}
