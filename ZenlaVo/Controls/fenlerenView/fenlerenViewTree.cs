/*
 * Shows a tree of nodes in a scrolling block view. Nodes are added at the root or under a parent,
 * and each one is paired with a display item that uses one shared column template. A text filter
 * hides non-group nodes whose text lacks the filter. Mouse clicks arrive through the base
 * BlockClick event, and keyboard moves are handled on key-up; both update _SelectedNode and
 * _SelectedIndex, which must stay in step because navigation walks Nodes by index. A pressed key
 * is stored in _KeyDownE and replayed by a 200 ms timer and by PreFilterMessage until it is
 * released, which gives key repeat. Collapsing or expanding a group sets its image index,
 * recalculates items when the node asks for it, refreshes the scrollbar and repaints.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ZenlaVo.Controls.fenlerenView
{
    /// <summary>
    /// Implements IMessageFilter so that PreFilterMessage can act on messages addressed to Handle;
    /// it ignores messages for any other window.
    /// </summary>
    public class fenlerenViewTree:fenlerenView,IMessageFilter
    {
        /// <summary>
        /// Backing delegate for OnNodeClick, which is raised on every click on a node's block, even
        /// when the selection did not change.
        /// </summary>
        private EventHandler _OnNodeClick;

        public event EventHandler OnNodeClick
        {
            add { _OnNodeClick = (EventHandler)Delegate.Combine(_OnNodeClick, value); }
            remove { _OnNodeClick = (EventHandler)Delegate.Remove(_OnNodeClick, value); }
        }
        /// <summary>
        /// Raised only when a click picks a node other than the current SelectedNode; keyboard
        /// moves and the SelectedNode setter never raise it.
        /// </summary>
        private EventHandler _OnSelectedNodeChanged;

        public event EventHandler OnSelectedNodeChanged
        {
            add { _OnSelectedNodeChanged = (EventHandler)Delegate.Combine(_OnSelectedNodeChanged, value); }
            remove { _OnSelectedNodeChanged = (EventHandler)Delegate.Remove(_OnSelectedNodeChanged, value); }
        }

        /// <summary>
        /// Holds the first KeyDown of a press. Later KeyDowns do not replace it until it is cleared
        /// on key-up, so the timer and PreFilterMessage always replay the original key.
        /// </summary>
        private KeyEventArgs _KeyDownE;

        private string _NodeFilter;

        private int _prevmsg;

        /// <summary>
        /// Position of _SelectedNode in Nodes, and the starting point for NextVisible and
        /// PrevVisible; it is -1 until something is selected.
        /// </summary>
        int _SelectedIndex;

        fenlerenViewTreeNode _SelectedNode;

        /// <summary>
        /// Window handle that PreFilterMessage compares with each message's HWnd.
        /// </summary>
        IntPtr Handle;

        /// <summary>
        /// Set by the timer just before it calls OnKeyUp, so that call keeps the stored key and the
        /// timer running; OnKeyUp clears it immediately, so a real key-up always stops the repeat.
        /// </summary>
        bool IsTimerCall;

        Timer repeat_timer;

        /// <summary>
        /// Scrollbar value at the last text-block click; it is compared with vs.Value to tell
        /// UnSelectBlocks whether the view has scrolled since then.
        /// </summary>
        int vs_value;

        /// <summary>
        /// Builds a tree at (1,1), 100 by 98, with 16-pixel icon rows; apart from that it matches
        /// the sized constructor.
        /// </summary>
        public fenlerenViewTree()
        {
            Rectangle l_NewSize = new Rectangle(1, 1, 100, 98);
            int IconsSize = 16;

            _NodeFilter = String.Empty;
            _SelectedIndex = -1;
            vs_value = 0;
            _KeyDownE = null;
            this.IsTimerCall = false;
            this._prevmsg = 0;
            repeat_timer = new Timer();
            repeat_timer.Interval = 200;
            repeat_timer.Tick += new EventHandler(repeat_timer_Tick);

            InitComponent(false, false);

            items = new fenlerenViewItemNodesCollection();

            fenlerenViewNodeCollection Colp = new fenlerenViewNodeCollection();
            Colp.owner = this;
            blocks = Colp;

            // The templates collection must exist before AddTemplate is called. The returned
            // template ID is stored on items, and Add reads it to tag every new item.
            templates = new fenlerenViewTemplateCollection();
            fonts = new fenlerenViewFontCollection();

            ((fenlerenViewItemNodesCollection)items).TemplateID = base.AddTemplate(new fenlerenViewTemplateColumn());
            ((fenlerenViewTemplateColumn)base.templates[((fenlerenViewItemNodesCollection)items).TemplateID]).ImagesHeight = IconsSize;

            // Block clicks are routed to fenlerenViewTree_BlockClick, which handles selection and group
            // toggling.
            BlockClick += new fenlerenViewOnClick(fenlerenViewTree_BlockClick);
            this._enable_select = false;
            this._onlyfullblockdraw = true;

            this.SetSize(l_NewSize);
        }

        /// <summary>
        /// IconsSize becomes the image height of the shared column template. The size is applied
        /// last, after all collections exist.
        /// </summary>
        public fenlerenViewTree(Rectangle size, int IconsSize)
        {
            _NodeFilter = String.Empty;
            _SelectedIndex = -1;
            vs_value = 0;
            _KeyDownE = null;
            this.IsTimerCall = false;
            this._prevmsg = 0;
            repeat_timer = new Timer();
            repeat_timer.Interval = 200;
            repeat_timer.Tick += new EventHandler(repeat_timer_Tick);

            InitComponent(false, false);

            items = new fenlerenViewItemNodesCollection();

            fenlerenViewNodeCollection Colp = new fenlerenViewNodeCollection();
            Colp.owner = this;
            blocks = Colp;

            templates = new fenlerenViewTemplateCollection();
            fonts = new fenlerenViewFontCollection();

            ((fenlerenViewItemNodesCollection)items).TemplateID = base.AddTemplate(new fenlerenViewTemplateColumn());
            ((fenlerenViewTemplateColumn)base.templates[((fenlerenViewItemNodesCollection)items).TemplateID]).ImagesHeight = IconsSize;

            BlockClick += new fenlerenViewOnClick(fenlerenViewTree_BlockClick);
            this._enable_select = false;
            this._onlyfullblockdraw = true;

            this.SetSize(size);
        }

        /// <summary>
        /// Adds node under parent, or at the root when parent is null, then registers a display
        /// item for it with the shared template. The id returned by parent.Add or Nodes.Add is used
        /// to fetch the node from Nodes for that item, and is also returned to the caller.
        /// </summary>
        public int Add(fenlerenViewTreeNode parent, fenlerenViewTreeNode node)
        {
            int id;

            if (parent != null)
            {
                id = parent.Add(node);
            }
            else
            {
                id = Nodes.Add(node);
            }
            base.AddItem(new fenlerenViewItem(Nodes[id], ((fenlerenViewItemNodesCollection)base.items).TemplateID));

            return id;
        }

        /// <summary>
        /// Marks a non-group node as Filtered when _NodeFilter is non-empty and does not occur in
        /// its Text. The match is a case-sensitive substring test: filter "an" keeps "Diana" but
        /// filters "Anna". Groups are never changed here. An empty filter unfilters every node.
        /// </summary>
        private void ApplyNodeFilter()
        {
            for (int i = 0; i < Nodes.Count; i++)
            {
                fenlerenViewTreeNode node = Nodes[i];
                if (!node.IsGroup)
                {
                    if (this._NodeFilter == String.Empty)
                    {
                        node.Filtered = false;
                    }
                    else
                    {
                        if (node.Text.IndexOf(this._NodeFilter) != -1)
                        {
                            node.Filtered = false;
                        }
                        else
                        {
                            node.Filtered = true;
                        }
                    }
                }
            }
            base.ForceRefreshItems();
        }

        /// <summary>
        /// After a keyboard move, scrolls one step down (direction true) or up when the selected
        /// node's first block is not currently painted. Returns true only if vs.Value changed. It
        /// returns false when nothing is selected, the node has no blocks, the block is already
        /// painted, or the scrollbar is at its limit; in that case OnKeyUp repaints by itself.
        /// </summary>
        private bool CheckScrollAfterChangeSelected(bool direction)
        {
            if (SelectedNode == null) return false;
            if (SelectedNode.blocks.Count == 0) return false;
            fenlerenViewBlock l_block = SelectedNode.blocks[0];
            if (base.IsPaintedBlock(l_block)) return false;
            int n_val = vs.Value;
            if (direction)
            {
                n_val++;
                if (n_val > vs.Maximum) return false;
            }
            else
            {
                n_val--;
                if (n_val < vs.Minimum) return false;
            }
            vs.Value = n_val;
            return true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) BlockClick -= new fenlerenViewOnClick(fenlerenViewTree_BlockClick);
            base.Dispose(disposing);
        }

        /// <summary>
        /// Decides whether the node at index lies in column 1 or 2. A positive HOffset on its last
        /// block means column 2, but a first block that starts at 0 or at NodeFirstSpace forces
        /// column 1. For example, last HOffset 120 and first left 140 gives column 2; a node with
        /// no blocks gives column 1.
        /// </summary>
        private int GetColumn(int index)
        {
            fenlerenViewTreeNode node = Nodes[index];
            int maxLeft = 0;
            int minLeft = 0;
            if (node.blocks.Count > 0)
            {
                maxLeft = node.blocks[node.blocks.Count - 1].HOffset;
                minLeft = node.blocks[0].ClientRectangle.Left;
            }
            int column = maxLeft > 0 ? 2 : 1;
            if (minLeft == 0 || minLeft == ((fenlerenViewItemNodesCollection)base.items).NodeFirstSpace)
            {
                column = 1;
            }
            return column;
        }

        /// <summary>
        /// Handles clicks on blocks whose owner is exactly fenlerenViewTreeNode, since subtypes fail the
        /// GetType test. Selection and both events happen before the try block, so they still fire
        /// if the later index lookup or recalculation throws. Any such exception is swallowed, and
        /// Focus is then skipped.
        /// </summary>
        private void fenlerenViewTree_BlockClick(object sender, fenlerenViewClickData eventdata)
        {
            if (eventdata.BlockID != -1)
            {
                object ownerParent = eventdata.block.owner;
                if (ownerParent != null)
                {
                    if (ownerParent.GetType() == typeof(fenlerenViewTreeNode))
                    {
                        bool l_invalidate = false;
                        fenlerenViewTreeNode l_parent = (fenlerenViewTreeNode)ownerParent;
                        bool l_sel = false;
                        if (SelectedNode != l_parent) l_sel = true;
                        _SelectedNode = l_parent;
                        if ((l_sel) && (_OnSelectedNodeChanged != null))
                            _OnSelectedNodeChanged(this, new EventArgs());
                        if (_OnNodeClick != null) _OnNodeClick(this, new EventArgs());
                        try
                        {
                            // The index is refreshed on every click because keyboard navigation
                            // starts from it.
                            _SelectedIndex = Nodes.GetIndex(l_parent);
                            if (eventdata.block.Type == fenlerenViewBlockType.Text)
                            {
                                // UnSelectBlocks is told whether the scrollbar moved since the
                                // previous text click; vs_value then records the current position
                                // for the next comparison.
                                UnSelectBlocks(vs_value != vs.Value);
                                vs_value = vs.Value;
                                eventdata.block.Selected = true;
                                l_invalidate = true;
                            }
                            // Any node with children toggles on every click, on text or image;
                            // ImageIndex 0 marks collapsed and 1 marks expanded.
                            if (l_parent.HasChild)
                            {
                                l_parent.Collapsed = !l_parent.Collapsed;
                                if (l_parent.Collapsed)
                                {
                                    l_parent.ImageIndex = 0;
                                }
                                else
                                {
                                    l_parent.ImageIndex = 1;
                                }
                                // Items are rebuilt only when the node reports NeedRecalc;
                                // CheckScrollBar runs afterwards so the scrollbar follows the
                                // changed item set.
                                if (l_parent.NeedRecalc)
                                {
                                    items.RecalcItems(ref blocks, ref templates, ref fonts);
                                }
                                this.CheckScrollBar();
                                l_invalidate = true;
                            }
                            if (l_invalidate) this.Invalidate();
                            this.Focus();
                        }
                        catch { }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first visible node after index in flat Nodes order, or -1 if there is none.
        /// </summary>
        private int NextVisible(int index)
        {
            for (int i = index + 1; i < Nodes.Count; i++)
            {
                if (Nodes[i].Visible) return i;
            }
            return -1;
        }

        /// <summary>
        /// Keeps only the first KeyDown of a press and starts the 200 ms repeat timer; the move
        /// itself happens in OnKeyUp.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (_KeyDownE == null)
            {
                _KeyDownE = e;
            }
            e.Handled = true;
            this.repeat_timer.Enabled = true;
            base.OnKeyDown(e);
        }

        /// <summary>
        /// Performs the navigation for one key. It is called on a real key-up, on every timer tick,
        /// and from PreFilterMessage. A real key-up clears the stored key and stops the timer,
        /// while a timer call only resets IsTimerCall. Nothing happens when no node is selected.
        /// </summary>
        protected override void OnKeyUp(KeyEventArgs e)
        {
            if (!IsTimerCall)
            {
                _KeyDownE = null;
                repeat_timer.Enabled = false;
            }
            else
            {
                IsTimerCall = false;
            }
            bool l_invalidate = false;

            bool l_selIsGroup = false;
            bool l_selCollapseStatus = true;

            if (_SelectedNode != null)
            {
                l_selIsGroup = _SelectedNode.IsGroup;
                l_selCollapseStatus = _SelectedNode.Collapsed;

                int l_newIndex = _SelectedIndex + 1;

                bool l_found = false;
                bool l_scroll = false;

                // Left on an expanded group collapses it and Right on a collapsed group expands
                // it, instead of moving the selection.
                if ((e.KeyCode == Keys.Left) && l_selIsGroup && !l_selCollapseStatus)
                {
                    SetCollapsedStatus(true);
                    return;
                }

                if ((e.KeyCode == Keys.Right) && l_selIsGroup && l_selCollapseStatus)
                {
                    SetCollapsedStatus(false);
                    return;
                }

                // Right and Left step to the next or previous visible node in either column; only
                // the forward move asks to scroll down.
                if (e.KeyCode == Keys.Right)
                {
                    l_newIndex = NextVisible(_SelectedIndex);
                    if (l_newIndex != -1)
                    {
                        l_found = true;
                        l_scroll = true;
                    }
                }
                else
                    if (e.KeyCode == Keys.Left)
                    {
                        l_newIndex = PrevVisible(_SelectedIndex);
                        l_found = (l_newIndex != -1);
                    }
                    else
                        if (e.KeyCode == Keys.Return)
                        {
                            if (_SelectedNode.IsGroup)
                            {
                                SetCollapsedStatus(!_SelectedNode.Collapsed);
                                return;
                            }
                        }
                        else
                            if (e.KeyCode == Keys.Up)
                            {
                                l_newIndex = PrevVisible(_SelectedIndex);
                                if (l_newIndex != -1)
                                {
                                    int c = GetColumn(_SelectedIndex);
                                    while (l_newIndex != -1)
                                    {
                                        if (GetColumn(l_newIndex) == c || Nodes[l_newIndex].IsGroup)
                                        {
                                            l_found = true;
                                            break;
                                        }
                                        l_newIndex = PrevVisible(l_newIndex);
                                    }
                                }
                            }
                            else
                                if (e.KeyCode == Keys.Down)
                                {
                                    l_newIndex = NextVisible(_SelectedIndex);
                                    if (l_newIndex != -1)
                                    {
                                        int c = GetColumn(_SelectedIndex);
                                        while (l_newIndex != -1)
                                        {
                                            if (GetColumn(l_newIndex) == c || Nodes[l_newIndex].IsGroup)
                                            {
                                                l_found = true;
                                                l_scroll = true;
                                                break;
                                            }
                                            l_newIndex = NextVisible(l_newIndex);
                                        }
                                    }
                                }
                                else
                                    if ((e.KeyCode == Keys.Space)
                                        || (e.KeyCode == Keys.D0))
                                    {
                                        if (_SelectedNode == null) return;
                                        if (_SelectedNode.IsGroup) return;
                                        if (_SelectedNode.parent == null) return;
                                        fenlerenViewTreeNode l_parent = _SelectedNode.parent;
                                        _SelectedNode = _SelectedNode.parent;
                                        _SelectedIndex = Nodes.GetIndex(l_parent);
                                        SetCollapsedStatus(l_parent);
                                    }
                // The highlight moves by clearing the old node's text blocks, updating node and
                // index together, then marking the new node. A repaint is needed only when no
                // scroll happened.
                if (l_found)
                {
                    SetBlocksSelectedStatus(false);
                    _SelectedNode = Nodes[l_newIndex];
                    _SelectedIndex = l_newIndex;
                    SetBlocksSelectedStatus(true);
                    if (!CheckScrollAfterChangeSelected(l_scroll)) Invalidate();
                    return;
                }
                base.OnKeyUp(e);
            }
        }

        /// <summary>
        /// When message 0x100 reaches Handle while a key is stored, replays that key through
        /// OnKeyUp and returns true, so the message is not dispatched further. Message 0x101 clears
        /// the stored key. A WParam of 0x84 makes the method return false at once.
        /// </summary>
        public bool PreFilterMessage(ref Message m)
        {
            bool l_ret=false;
            if (Handle == m.HWnd)
            {
                if ((int)m.WParam == 0x000000084) return false;
                if (m.Msg == 0x00000100)
                {
                    if (_KeyDownE != null)
                    {
                        OnKeyUp(_KeyDownE);
                        l_ret = true;
                    }
                }
                else if (m.Msg == 0x00000101)
                {
                    _KeyDownE = null;
                }
            }
            return l_ret;
        }

        /// <summary>
        /// Mirror of NextVisible: scans backwards from index-1 down to 0 and returns -1 if no
        /// visible node lies before index.
        /// </summary>
        private int PrevVisible(int index)
        {
            for (int i = index - 1; i > -1; i--)
            {
                if (Nodes[i].Visible) return i;
            }
            return -1;
        }

        /// <summary>
        /// While enabled, each 200 ms tick repeats the stored key's move once.
        /// </summary>
        private void repeat_timer_Tick(object sender, EventArgs e)
        {
            if (_KeyDownE != null)
            {
                IsTimerCall = true;
                OnKeyUp(_KeyDownE);
            }
        }

        /// <summary>
        /// Sets Selected only on the text-type blocks of _SelectedNode, so image blocks keep their
        /// state; it does nothing when no node is selected.
        /// </summary>
        private void SetBlocksSelectedStatus(bool sel)
        {
            if (_SelectedNode != null)
            {
                for (int i = 0; i < _SelectedNode.blocks.Count; i++)
                {
                    fenlerenViewBlock bl = _SelectedNode.blocks[i];
                    if (bl.Type == fenlerenViewBlockType.Text)
                    {
                        bl.Selected = sel;
                    }
                }
            }
        }

        /// <summary>
        /// Collapses the given group and shows image 0, and leaves plain nodes alone. It marks
        /// _SelectedNode's blocks, so callers set _SelectedNode before calling it.
        /// </summary>
        private void SetCollapsedStatus(fenlerenViewTreeNode node)
        {
            if (node.IsGroup)
            {
                node.Collapsed = true;
                node.ImageIndex = node.Collapsed ? 0 : 1;
                
                if (node.NeedRecalc)
                {
                    items.RecalcItems(ref blocks, ref templates, ref fonts);
                }

                CheckScrollBar();
                SetBlocksSelectedStatus(true);
                Invalidate();
            }
        }

        /// <summary>
        /// Sets the selected group's collapsed state to the given value, using the same
        /// recalculate, scrollbar and repaint sequence as a click. _SelectedNode must not be null.
        /// </summary>
        private void SetCollapsedStatus(bool collapsed)
        {
            if (_SelectedNode.IsGroup)
            {
                _SelectedNode.Collapsed =  collapsed;
                _SelectedNode.ImageIndex = _SelectedNode.Collapsed ? 0 : 1;
                if (_SelectedNode.NeedRecalc)
                {
                    items.RecalcItems(ref blocks, ref templates, ref fonts);
                }

                CheckScrollBar();
                SetBlocksSelectedStatus(true);
                Invalidate();
            }
        }

        /// <summary>
        /// Write-only; it stores the column count on the item collection and does not refresh the
        /// view by itself.
        /// </summary>
        public int ColumnsCount
        {
            set
            {
                ((fenlerenViewItemNodesCollection)items).ColumnCount = value;
            }
        }

        /// <summary>
        /// Items are refreshed only when the value actually changes.
        /// </summary>
        public bool HideEmptyGroup
        {
            get
            {
                return ((fenlerenViewItemNodesCollection)items).HideEmptyGroup;
            }
            set
            {
                if (((fenlerenViewItemNodesCollection)items).HideEmptyGroup != value)
                {
                    ((fenlerenViewItemNodesCollection)items).HideEmptyGroup = value;
                    base.ForceRefreshItems();
                }
            }
        }

        /// <summary>
        /// Setting the filter always reapplies it to every node and refreshes, even if the value is
        /// unchanged. A null value makes IndexOf throw as soon as a non-group node is checked.
        /// </summary>
        public string NodeFilter
        {
            get { return _NodeFilter; }
            set
            {
                _NodeFilter = value;
                ApplyNodeFilter();
            }
        }

        /// <summary>
        /// Live view of the node collection held in base.blocks; it relies on blocks still being
        /// the fenlerenViewNodeCollection set up by the constructors.
        /// </summary>
        public fenlerenViewTreeNodesCollection Nodes
        {
            get { return ((fenlerenViewNodeCollection)base.blocks).Values; }
            
        }

        /// <summary>
        /// Setting clears the old highlight and looks up the node's index. If the node is hidden,
        /// it selects the next visible node after it, or clears the selection if there is none.
        /// Setting null only clears the highlight and leaves _SelectedIndex unchanged. No event is
        /// raised.
        /// </summary>
        public fenlerenViewTreeNode SelectedNode
        {
            get { return _SelectedNode; }
            set
            {
                if (_SelectedNode != null)
                {
                    SetBlocksSelectedStatus(false);
                } 
                _SelectedNode = value;
                if (_SelectedNode != null)
                {
                    _SelectedIndex = Nodes.GetIndex(_SelectedNode);
                    if (!_SelectedNode.Visible)
                    {
                        int v_ind=NextVisible(_SelectedIndex);
                        if (v_ind != -1)
                        {
                            _SelectedIndex = v_ind;
                            _SelectedNode = Nodes[_SelectedIndex];
                        }
                        else
                        {
                            _SelectedIndex = -1;
                            _SelectedNode = null;
                        }
                    }
                    SetBlocksSelectedStatus(true);
                    Invalidate();
                }
            }
        }
    }

}
