/*
 * Returns an IOF array's length as nuint; null throws NullReferenceException.
 */
namespace A {
  internal static class MDG {
    public static nuint I(IOF[] I) {
      return (uint)I.Length;
    }
  }
}
