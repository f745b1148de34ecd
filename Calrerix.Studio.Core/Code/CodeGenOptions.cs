/*
 * Combinable bit flags: None is zero, every other value is its own power of two.
 */
using System;

namespace Calrerix.Studio.Core.Code
{
	[Flags]
	public enum CodeGenOptions
	{
		None = 0,
		Private = 1,
		Static = 2,
		RemoveSLns = 4,
		SilverlightCompat = 8,
		ReturnResult = 16
	}
}
