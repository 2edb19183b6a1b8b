/*
 * Contract for a view template with colours, a default font and a width. CalcModule takes row
 * values plus the block list, templates and fonts by reference and returns a block collection.
 */
using System.Drawing;

namespace ZenlaVo.Controls.fenlerenView
{
	/// <summary>
	/// Summary description for ImgsViewTemplate.
	/// </summary>
	public interface ImgsViewTemplate
	{
		Color ForeColor
		{
			get;
			set;
		}
		Color BackColor
		{
			get;
			set;
		}
		Font DefaultFont
		{
			get;
			set;
		}
		int GetWidth();
		void SetWidth(int value);
		void SetColors(Color ForeColor, Color BackColor);
		ImgsViewBlockCollection CalcModule(object[] values,
			ref ImgsViewBlockCollection coll,
			ref fenlerenViewTemplateCollection templ,
			ref fenlerenViewFontCollection fonts);
	}
}
