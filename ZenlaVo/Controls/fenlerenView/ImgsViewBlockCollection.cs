/*
 * Contract for an indexable, clearable list of fenlerenViewBlock objects that also carries a
 * settable Height.
 */
namespace ZenlaVo.Controls.fenlerenView
{
	/// <summary>
	/// Summary description for ImgsViewBlockCollection.
	/// </summary>
	public interface ImgsViewBlockCollection
	{
		int Count
		{
			get;
		}
		int Height
		{
			get;
			set;
		}
		fenlerenViewBlock this[int index]
		{
			get;
			set;
		}
		int Add(fenlerenViewBlock block);
		void Clear();
	}
}
