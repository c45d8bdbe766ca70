/*
 * Three option values, numbered 0, 1 and 2 in declaration order.
 */
namespace A {
	internal enum OptionKind {
		Option0,

		Option1,

		Option2
	}
}
