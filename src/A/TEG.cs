/*
 * Returns a QMF.ZLF array's length as nuint; an empty array gives 0.
 */
namespace A {
  internal static class TEG {
    public static nuint I(QMF.ZLF[] I) {
      return (uint)I.Length;
    }
  }
}
