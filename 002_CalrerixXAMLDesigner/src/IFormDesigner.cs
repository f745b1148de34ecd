using System.ComponentModel;
using System.Windows;
using Calrerix.Studio.Core.Designers;
using Calrerix.Studio.Core.Project;

namespace Calrerix.XAML.Designer
{
	interface IFormDesigner
	{
		void PreparePageForEdit(Calrerix.Forms.Silverlight.Controls.NDFormPage page, bool isPreliminary);
	}
}
