/*
 * What stands behind one view of a multi-view form: the pages container being designed and the
 * project item the view is stored in.
 */
using Calrerix.Forms.Silverlight.Controls;
using Calrerix.Studio.Core.Project;

namespace Calrerix.XAML.Designer.Data
{
	public class FormViewItemData
	{
		public NDFormPagesContainer Container { get; set; }

		public ProjectItemBase ProjectItem { get; set; }
	}
}
