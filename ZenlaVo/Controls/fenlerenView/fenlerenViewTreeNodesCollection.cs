/*
 * Holds the nodes of one fenlerenViewTree level in display order. Add links each node back to this
 * collection and sets its image line count from the tree's image strip. Unless DisableSorting is
 * set, it inserts the node at a position found by scanning the existing nodes. Removing by node
 * also decrements ChildCount on the nearest earlier node one level up.
 */
using System;
using System.Collections;


namespace ZenlaVo.Controls.fenlerenView
{
	/// <summary>
	/// Summary description for fenlerenViewTreeNodesCollection.
	/// </summary>
	public class fenlerenViewTreeNodesCollection
	{
		private ArrayList _elems;
		public bool			DisableSorting;
		/// <summary>
		/// Must be set, with an owner tree, before Add runs, because Add reads the tree's first
		/// template and its images.
		/// </summary>
		public fenlerenViewNodeCollection parent; 

		public fenlerenViewTreeNodesCollection()
		{
			DisableSorting = false;
			_elems = new ArrayList();
			parent = null;
		}

		/// <summary>
		/// Indexes at or past Count read as null, and writes to them are dropped.
		/// </summary>
		public fenlerenViewTreeNode this[int index]
		{
			get
			{
				if (index < _elems.Count)
					return ((fenlerenViewTreeNode)_elems[index]);
				else
					return null;
			}
			set
			{
				if (index < _elems.Count)
					_elems[index] = value;
			}
		}

		public int Count
		{
			get
			{
				return _elems.Count;
			}
		}

		public int Add(fenlerenViewTreeNode node)
		{		
			fenlerenViewTree tree = parent.owner;
			// Example: a strip 160 px wide with 16 px high images gives an ImageLineCount of 10.
			int img_height = ( (tree.templates[0] as fenlerenViewTemplateColumn).ImagesHeight );

			if (tree.Images != null)
				node.ImageLineCount = tree.Images.Width/img_height;
            
			node.Nodes = this;
			if (DisableSorting)
			{
				return _elems.Add(node);
			}
			int index;
				// A non-group node skips groups, deeper nodes, hidden nodes and any node where
				// CompareStringsMax(new text, existing text) is true. It goes before the first
				// node that remains, or at the end if none does.
				if (!node.IsGroup)
				{			
						index = 0;
						while (index < _elems.Count)
						{
                            if (((fenlerenViewTreeNode)_elems[index]).IsGroup)
                                index++;
                            else
                                if (((fenlerenViewTreeNode)_elems[index]).Level > node.Level)
							    index++;
						    else
							    if (((fenlerenViewTreeNode)_elems[index]).Visible == false)
							    index++;
						    else
						        if (node.CompareStringsMax(node.Text, ((fenlerenViewTreeNode)_elems[index]).Text))
							    index++;
						    else
						    {
						        return InsertAt(index, node); 
						    }
						}
					    return InsertAt(index, node); 
				}

				// A group node skips non-groups, hidden nodes and any group where
				// CompareStringsMax is true, then goes before the first remaining group or at the
				// end.
				index = 0;
				while (index < _elems.Count)
				{
					if (!((fenlerenViewTreeNode)_elems[index]).IsGroup)			
						index++;
					else
						if (((fenlerenViewTreeNode)_elems[index]).Visible == false)
							index++;
						else
						    if (node.CompareStringsMax(node.Text, ((fenlerenViewTreeNode)_elems[index]).Text))
							index++;
						else
						{
							return InsertAt(index, node);
						}
				}
				return InsertAt(index, node);
		}

		public void Remove(fenlerenViewTreeNode node)
		{		
			// Scans back from the node to the closest node one level up and lowers its ChildCount
			// by one; top-level nodes skip this step.
			if (node.Level > 0)
			{
				int index = this.GetIndex(node);
				for (int i = index-1; i >= 0; i--)
				{
					fenlerenViewTreeNode tmp = (fenlerenViewTreeNode)_elems[i];
					if (tmp.Level == (node.Level-1))
					{
						tmp.ChildCount--;
						break;
					}
				}
			}
			_elems.Remove(node);
		}

		/// <summary>
		/// Removes by position without adjusting any ChildCount.
		/// </summary>
		public void Remove(int index)
		{
			_elems.RemoveAt(index);
		}

		/// <summary>
		/// Besides inserting, points the node back to this collection.
		/// </summary>
		public int InsertAt(int index, fenlerenViewTreeNode node)
		{
			_elems.Insert(index, node);
			node.Nodes = this;
			return index;
		}

		public void Clear()
		{
			_elems.Clear();
		}

		public int GetIndex(fenlerenViewTreeNode node)
		{
			return _elems.IndexOf(node);
		}

	}
}
