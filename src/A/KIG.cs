/*
 * Casts an object to RQK; unlike KAG, a mismatch throws rather than returning null.
 */
namespace A {
  internal static class KIG {
    public static RQK I(object I) {
      return (RQK)I;
    }
  }
}
