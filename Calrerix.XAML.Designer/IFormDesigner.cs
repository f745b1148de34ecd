/*
 * Contract for preparing a form page for editing, with a flag marking the preparation as
 * preliminary.
 */
namespace Calrerix.XAML.Designer
{
	interface IFormDesigner
	{
		void PreparePageForEdit(Calrerix.Forms.Silverlight.Controls.NDFormPage page, bool isPreliminary);
	}
}
