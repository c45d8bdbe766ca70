/*
 * Returns the uint array's length as nuint; a null array throws NullReferenceException.
 */
namespace A {
  internal static class DFG {
    public static nuint I(uint[] I) {
      return (uint)I.Length;
    }
  }
}
