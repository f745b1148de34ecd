/*
 * Sizing direction flags; Both combines Horizontal and Vertical into value 3.
 */
using System;

namespace Calrerix.Studio.Core.Designers
{
	[Flags]
	public enum SizeMode
	{
		Horizontal = 0x01,
		Vertical = 0x02,
		Both = Horizontal | Vertical
	}
}
