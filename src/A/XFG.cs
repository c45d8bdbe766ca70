/*
 * Casts an object to TVF; other runtime types throw.
 */
namespace A {
  internal static class XFG {
    public static TVF I(object I) {
      return (TVF)I;
    }
  }
}
