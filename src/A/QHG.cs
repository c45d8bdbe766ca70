/*
 * Casts an object to KVF; a type mismatch throws InvalidCastException.
 */
namespace A {
  internal static class QHG {
    public static KVF I(object I) {
      return (KVF)I;
    }
  }
}
