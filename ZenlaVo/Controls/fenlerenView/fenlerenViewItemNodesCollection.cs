/*
 * Lays out tree nodes in one or two columns. It walks the flat node list held by the block
 * collection and hands each visible node to the template at TemplateID through CalcModule. The
 * argument array says what to lay out: {indent, node} for a plain node, {indent, node, nextNode}
 * for a two-node row, {node} for a group. Empty groups can have their blocks cleared instead. The
 * block cache is then marked stale.
 */
using System;

namespace ZenlaVo.Controls.fenlerenView
{
	public class fenlerenViewItemNodesCollection : fenlerenViewItemCollection
	{
		public int NodeFirstSpace;
		public int TemplateID;
		public int ColumnCount;
		public bool HideEmptyGroup;

		public fenlerenViewItemNodesCollection() : base()
		{
			NodeFirstSpace = 16;
			TemplateID = 0;
			ColumnCount = 2;
			HideEmptyGroup = true;
		}

		/// <summary>
		/// Dispatches on ColumnCount; values other than 1 and 2 lay out nothing.
		/// </summary>
		public override void RecalcItems(ref ImgsViewBlockCollection blocks, 
			ref fenlerenViewTemplateCollection templates,
			ref fenlerenViewFontCollection fonts)
		{
			if (ColumnCount==2)
			{
				RecalcItems_2(ref blocks,ref templates,ref fonts);
			}
			if (ColumnCount==1)
			{
				RecalcItems_1(ref blocks,ref templates,ref fonts);
			}
		}

		public void RecalcItems_1(ref ImgsViewBlockCollection blocks, 
			ref fenlerenViewTemplateCollection templates,
			ref fenlerenViewFontCollection fonts)
		{
			// blocks must really be a fenlerenViewNodeCollection, or this cast throws
			// InvalidCastException.
			fenlerenViewTreeNodesCollection x =  ((fenlerenViewNodeCollection)blocks).Values;
			int i=0;
			while(i<x.Count)
			{//проходим по всем нодам верхнего уровня
				fenlerenViewTreeNode xi = x[i];
				if (!xi.Visible)
				{
					i++;	
					continue;
				}
				if (!xi.IsGroup)
				{//обычный нод
					// Plain nodes at level 0 get a fixed indent of 2; deeper nodes get
					// NodeFirstSpace (16 by default).
					if (xi.Level==0)//не имеет отступа от левого края
					{
						templates[TemplateID].CalcModule(new object[]{2,xi},ref blocks,ref templates,ref fonts);
					}
					else //имеет отступ
					{
						templates[TemplateID].CalcModule(new object[]{NodeFirstSpace,xi},ref blocks,ref templates,ref fonts);
					}
				}
				else
				{
					if (HideEmptyGroup)
					{//группа со скрытием пустых групп
						// A group whose subtree has no visible node loses its blocks, so it takes
						// no room in the view.
						if (xi.VisibleChildCount>0)
						{
							templates[TemplateID].CalcModule(new object[]{xi},ref blocks,ref templates,ref fonts);
						}
						else
						{//удаляем все блоки
							xi.blocks.Clear();
						}
					}
					else
					{
						templates[TemplateID].CalcModule(new object[]{xi},ref blocks,ref templates,ref fonts);	
					}
				}
				i++;
			}
			((fenlerenViewNodeCollection)blocks).cache_bad=true;
		}
		
		/// <summary>
		/// Two-column variant: a plain node shares a row with the next visible node when that node
		/// is plain and at the same or a deeper level; otherwise it is laid out on its own.
		/// </summary>
		public void RecalcItems_2(ref ImgsViewBlockCollection blocks, 
			ref fenlerenViewTemplateCollection templates,
			ref fenlerenViewFontCollection fonts)
		{
			fenlerenViewTreeNodesCollection x =  ((fenlerenViewNodeCollection)blocks).Values;
			int i=0;
			while(i<x.Count)
			{//проходим по всем нодам верхнего уровня
				fenlerenViewTreeNode xi = x[i];
				if (!xi.Visible)
				{
					i++;	
					continue;
				}
				if (!xi.IsGroup)
				{//обычный нод
					// Finds the next visible node after i; on exit j points just past it, or xi1
					// is null if none is left.
					fenlerenViewTreeNode xi1 = null;
					int j = i+1;
					while(j<x.Count)
					{
						xi1 = x[j];
						j++;
						if (xi1.Visible) break;
						xi1 = null;
					}
					// Example: A (level 1), B hidden, C (level 1): B is skipped, C pairs with A as
					// {16, A, C}, and i jumps past C.
					if ((xi1!=null)&&(!xi1.IsGroup)&&(xi1.Level>=xi.Level))
					{
						if (xi.Level==0)//не имеет отступа от левого края
						{
							templates[TemplateID].CalcModule(new object[]{2,xi,xi1},ref blocks,ref templates,ref fonts);
						}
						else //имеет отступ
						{
							templates[TemplateID].CalcModule(new object[]{NodeFirstSpace,xi,xi1},ref blocks,ref templates,ref fonts);
						}
						i = j;
						continue;
					}
				}
				// Reached by groups and by plain nodes that found no partner; the latter are laid
				// out alone below.
				if (xi.IsGroup)
				{
					if (HideEmptyGroup)
					{//группа со скрытием пустых групп
						if (xi.VisibleChildCount>0)
						{
							templates[TemplateID].CalcModule(new object[]{xi},ref blocks,ref templates,ref fonts);
						}
						else
						{//удаляем все блоки
							xi.blocks.Clear();
						}
					}
					else
					{
						templates[TemplateID].CalcModule(new object[]{xi},ref blocks,ref templates,ref fonts);	
					}
				}
				else
				{
					if (xi.Level==0)//не имеет отступа от левого края
					{
						templates[TemplateID].CalcModule(new object[]{2,xi},ref blocks,ref templates,ref fonts);
					}
					else //имеет отступ
					{
						templates[TemplateID].CalcModule(new object[]{NodeFirstSpace,xi},ref blocks,ref templates,ref fonts);
					}
				}
				i++;
			}
			((fenlerenViewNodeCollection)blocks).cache_bad=true;
		}
	}
}
