/*
 * Flag set of app owner kinds, where User is the zero, no-flag value.
 */
using System;

namespace ZALRELIN.Device.IOS
{
	[Flags]
	public enum AppUser
	{
		User = 0,
		System = 1,
		Any = 2
	}
}
