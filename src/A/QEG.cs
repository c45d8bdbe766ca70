/*
 * Casts an object to YVF; any other runtime type throws.
 */
namespace A {
  internal static class QEG {
    public static YVF I(object I) {
      return (YVF)I;
    }
  }
}
