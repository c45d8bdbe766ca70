/*
 * Three states with explicit values 0, 1 and 2.
 */
namespace A {
	internal enum StateKind {
		State0 = 0x00000000,

		State1 = 0x00000001,

		State2 = 0x00000002
	}
}
