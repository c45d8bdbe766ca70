/*
 * Static UJL field that every caller shares; it starts at the default value.
 */
namespace A {
  internal static class BEG {
    public static UJL I;
	}
}
