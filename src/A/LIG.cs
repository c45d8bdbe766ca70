/*
 * Returns a PropertyItem array's length as nuint; an empty array gives 0.
 */
namespace A {
  internal static class LIG {
    public static nuint I(System.Drawing.Imaging.PropertyItem[] I) {
      return (uint)I.Length;
    }
  }
}
