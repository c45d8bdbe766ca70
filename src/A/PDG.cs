/*
 * Casts an object to KOF; other types throw InvalidCastException.
 */
namespace A {
  internal static class PDG {
    public static KOF I(object I) {
      return (KOF)I;
    }
  }
}
