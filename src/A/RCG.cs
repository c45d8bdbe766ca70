/*
 * Casts an object to PJL; an incompatible type throws.
 */
namespace A {
  internal static class RCG {
    public static PJL I(object I) {
      return (PJL)I;
    }
  }
}
