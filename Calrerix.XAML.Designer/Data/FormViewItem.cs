/*
 * One view of a multi-view form as the form views panel lists it: its name, whether the user may
 * close it, and the pages and project item behind it (none for a placeholder such as
 * "<do not copy>").
 */
namespace Calrerix.XAML.Designer.Data
{
	public class FormViewItem
	{
		public string Name { get; }

		public FormViewItemData Data { get; }

		public bool AllowClose { get; }

		/// <param name="name">View name.</param>
		/// <param name="data">Pages and project item of the view; may be null.</param>
		/// <param name="allowClose">Whether the view may be closed.</param>
		public FormViewItem(string name, FormViewItemData data, bool allowClose)
		{
			Name = name;
			Data = data;
			AllowClose = allowClose;
		}

		public override string ToString()
		{
			return Name;
		}
	}
}
