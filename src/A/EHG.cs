/*
 * Casts an object to ZSF; other types raise InvalidCastException.
 */
namespace A {
  internal static class EHG {
    public static ZSF I(object I) {
      return (ZSF)I;
    }
  }
}
