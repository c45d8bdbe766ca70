/*
 * Shared static AbstractMetaFile field; null until some code assigns one.
 */
namespace A {
  internal static class OGG {
    public static Syromex.Multimedia.MetaTags.AbstractMetaFile
      I;
  }
}
