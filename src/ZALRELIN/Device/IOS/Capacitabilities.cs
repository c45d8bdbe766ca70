/*
 * Flags combine by bits, so SDCard plus Jailbreaked gives 5.
 */
using System;

namespace ZALRELIN.Device.IOS
{
	[Flags]
	public enum Capacitabilities
	{
		SDCard = 1,
		Memory = 2,
		Jailbreaked = 4
	}
}
