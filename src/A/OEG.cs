/*
 * Casts an object to DQF; a type mismatch throws InvalidCastException.
 */
namespace A {
  internal static class OEG {
    public static DQF I(object I) {
      return (DQF)I;
    }
  }
}
