/*
 * An entry of the studio's options dialog: a page, or a group of pages, shown under a title.
 */

namespace Calrerix.Studio.Core.Options
{
	/// <summary>
	/// An entry of the options dialog.
	/// </summary>
	public abstract class OptionsInfoBase
	{
		protected OptionsInfoBase(string title)
		{
			Title = title;
		}

		/// <summary>
		/// Gets the title of the entry.
		/// </summary>
		public string Title { get; }
	}
}
