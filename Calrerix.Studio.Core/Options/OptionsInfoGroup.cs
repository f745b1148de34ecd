/*
 * A group of options pages shown under one title (e.g. "Studio" with its "General" page).
 */

namespace Calrerix.Studio.Core.Options
{
	/// <summary>
	/// A group of options pages.
	/// </summary>
	public class OptionsInfoGroup : OptionsInfoBase
	{
		/// <summary>
		/// Initializes a new instance of the OptionsInfoGroup class.
		/// </summary>
		/// <param name="title">The title of the group.</param>
		public OptionsInfoGroup(string title)
			: base(title)
		{
		}

		/// <summary>
		/// Gets or sets the pages of the group.
		/// </summary>
		public OptionsInfo[] SubOptions { get; set; }
	}
}
