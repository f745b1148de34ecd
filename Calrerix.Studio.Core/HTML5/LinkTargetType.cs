/*
 * Link target choices; the underscore names match HTML's reserved target keywords, plus a named
 * frame.
 */
namespace Calrerix.Studio.Core.HTML5
{
	public enum LinkTargetType
	{
		_blank,
		_parent,
		_self,
		_top,

		Framename,
	}
}
