/*
 * Public enum with twelve values, not marked Flags; BB (6) equals Z|AB numerically.
 */
namespace A {
	public enum GRF {
		I = 1,
		Z = 2,
		AB = 4,
		BB = 6,
		CB = 8,
		DB = 2097153,
		EB = 2097154,
		FB = 32,
		GB = 64,
		HB = 1024,
		IB = 16384,
		JB = 1048577,
  }
}
