/*
 * Returns an IPicture array's length as nuint; an empty array gives 0.
 */
namespace A {
  internal static class NGG {
    public static nuint I(Syromex.Multimedia.MetaTags.IPicture[]
      I) {
      return (uint)I.Length;
    }
  }
}
