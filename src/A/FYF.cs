/*
 * Public enum with six consecutive values from 0 to 5.
 */
namespace A {
	public enum FYF {
    I = 0,
    Z = 1,
    AB = 2,
    BB = 3,
    CB = 4,
    DB = 5,
  }
}
