/*
 * Names the kinds of edit a designer performs on controls and pages.
 */
namespace Calrerix.XAML.Designer.Editors
{
	enum EDesignerAction
	{
		PropertyChange,
		AddControls,
		CopyControls,
		DeleteControls,
		ResizeControls,
		MoveControls,
		AddPage,
		DeletePage,
		ChangePageSize
	}
}
