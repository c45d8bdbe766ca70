/*
 * Casts an object to AYF; other runtime types throw.
 */
namespace A {
  internal static class NHG {
    public static AYF I(object I) {
      return (AYF)I;
    }
  }
}
