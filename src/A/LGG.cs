/*
 * Allocates a Picture array whose elements all start as null.
 */
namespace A {
  internal static class LGG {
    public static Syromex.Multimedia.MetaTags.Picture[] I(int I) {
      return new Syromex.Multimedia.MetaTags.Picture[I];
    }
  }
}
