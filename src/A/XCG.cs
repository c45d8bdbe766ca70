/*
 * Casts an object to PYE; an incompatible type throws InvalidCastException.
 */
namespace A {
  internal static class XCG {
    public static PYE I(object I) {
      return (PYE)I;
    }
  }
}
