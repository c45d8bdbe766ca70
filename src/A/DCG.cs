/*
 * Casts an object to JLF; other runtime types throw InvalidCastException.
 */
namespace A {
  internal static class DCG {
    public static JLF I(object I) {
      return (JLF)I;
    }
  }
}
