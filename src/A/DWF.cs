/*
 * Public enum with a single member, I, whose value is 4097.
 */
namespace A {
	public enum DWF {
		I = 4097,
  }
}
