/*
 * Label position options, plus a separate before-or-after choice in LabelPlacementDiv.
 */
namespace Calrerix.Studio.Core.Designers
{
	public enum LabelPlacement
	{
		Infront,
		Above
	}

	public enum LabelPlacementDiv
	{
		Before,
		After
	}
}
