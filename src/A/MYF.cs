/*
 * Flags enum whose only member, 257, has bits 0 and 8 set.
 */
using System;

namespace A {
	[Flags]
	public enum MYF {
		I = 257,
	}
}
