/*
 * Two 32-bit header tag values that share the upper 16 bits 0x4D48.
 */
namespace A {
	internal enum HeaderTag {
		Tag120 = 0x4D480120,

		Tag140 = 0x4D480140
	}
}
