/*
 * Public enum with four consecutive values, 0 through 3.
 */
namespace A {
	public enum ERF {
		I = 0,
		Z = 1,
		AB = 2,
		BB = 3,
  }
}
