/*
 * Shared static BitmapData field; null when nothing is stored.
 */
using System.Drawing.Imaging;

namespace A {
  internal static class PIG {
    public static BitmapData I;
  }
}
