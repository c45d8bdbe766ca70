/*
 * Casts an object to VQK; unlike UAG, a mismatch throws.
 */
namespace A {
  internal static class QAG {
    public static VQK I(object I) {
      return (VQK)I;
    }
  }
}
