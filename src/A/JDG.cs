/*
 * Casts an object to ATF; an incompatible type throws InvalidCastException.
 */
namespace A {
  internal static class JDG {
    public static ATF I(object I) {
      return (ATF)I;
    }
  }
}
