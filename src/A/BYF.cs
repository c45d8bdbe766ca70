/*
 * Public enum with one member, I, equal to 0, which is also default(BYF).
 */
namespace A {
	public enum BYF {
		I = 0,
	}
}
