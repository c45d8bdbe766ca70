/*
 * Casts an object to MOF; an incompatible type throws InvalidCastException.
 */
namespace A {
  internal static class SDG {
    public static MOF I(object I) {
      return (MOF)I;
    }
  }
}
