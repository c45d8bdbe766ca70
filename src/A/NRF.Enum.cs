/*
 * Public enum with two values, 0 and 1; ORF.PDB returns it.
 */
namespace A {
	public enum NRF {
		I = 0,
		Z = 1,
  }
}
