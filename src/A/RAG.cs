/*
 * Casts an object to TQK; unlike JAG, a mismatch throws.
 */
namespace A {
  internal static class RAG {
    public static TQK I(object I) {
      return (TQK)I;
    }
  }
}
