/*
 * Copies one checkbox's state to and from the code editor's maximize-window option through the
 * IStudioOptions save and load calls.
 */
namespace Calrerix.XAML.Designer.Options.Controls {

	using Calrerix.Studio.Core;
	using Calrerix.Studio.Core.Options;

	using System.Windows.Controls;

	/// <summary>
	/// Interaction logic for OptionsCodeEditorControl.xaml
	/// </summary>
	public partial class OptionsCodeEditorControl : UserControl, IStudioOptions {
		public OptionsCodeEditorControl() {
			InitializeComponent();
		}

		public void SaveOptions(MultiValidator validator) {
			// Writes the checkbox state, which WPF holds as a nullable bool, straight into the
			// option.
			FormsDesignerOptions.CodeEditorMaximizeWindow = chkMaximize.IsChecked;
		}

		public void LoadOptions() {
			// Refreshes the checkbox from the stored value.
			chkMaximize.IsChecked = FormsDesignerOptions.CodeEditorMaximizeWindow;
		}
	}
}
