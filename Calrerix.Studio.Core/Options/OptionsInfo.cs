/*
 * An options page: its title and the control that shows and saves the options (a UserControl
 * that implements IStudioOptions). The control may be set later, when the page is first shown.
 */
using System.Windows.Controls;

namespace Calrerix.Studio.Core.Options
{
	/// <summary>
	/// An options page.
	/// </summary>
	public class OptionsInfo : OptionsInfoBase
	{
		/// <summary>
		/// Initializes a new instance of the OptionsInfo class.
		/// </summary>
		/// <param name="title">The title of the page.</param>
		/// <param name="optionsControl">The control of the page; it implements IStudioOptions.</param>
		public OptionsInfo(string title, UserControl optionsControl)
			: base(title)
		{
			OptionsControl = optionsControl;
		}

		/// <summary>
		/// Gets or sets the control of the page; it implements IStudioOptions.
		/// </summary>
		public UserControl OptionsControl { get; set; }
	}
}
