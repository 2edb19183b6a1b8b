/*
 * Contract for an indexable, clearable list of fenlerenViewItem objects. RecalcItems receives the
 * block list, templates and fonts by reference, so an implementation may replace any of them.
 */
namespace ZenlaVo.Controls.fenlerenView
{
	/// <summary>
	/// Summary description for ImgsViewItemCollection.
	/// </summary>
	public interface ImgsViewItemCollection
	{
		int Count
		{
			get;
		}
		fenlerenViewItem this[int index]
		{
			get;
			set;
		}
		int Add(fenlerenViewItem item);
		void Clear();
		void RecalcItems(ref ImgsViewBlockCollection blocks,  
			ref fenlerenViewTemplateCollection templates,
			ref fenlerenViewFontCollection fonts);
	}
}
