/*
 * Public enum of ten values: 1 through 6, then 8, 12, 18 and 22.
 */
namespace A {
	public enum FRF {
		I = 1,
		Z = 2,
		AB = 3,
		BB = 4,
		CB = 5,
		DB = 6,
		EB = 8,
		FB = 12,
		GB = 18,
		HB = 22,
  }
}
