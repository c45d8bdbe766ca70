/*
 * Returns a long array's length as nuint; e.g. 5 elements gives 5.
 */
namespace A {
  internal static class JFG {
    public static nuint I(long[] I) {
      return (uint)I.Length;
    }
  }
}
