/*
 * Bit flags in which Void is the union of Instance and Static, value 3.
 */
using System;

namespace Calrerix.Studio.Core.Code
{
	[Flags]
	public enum EMethodType
	{
		None = 0,
		Instance = 1,
		Static = 2,
		Constructor = 4,
		Void = Instance | Static
	}
}
