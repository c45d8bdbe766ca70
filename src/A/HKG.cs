/*
 * Shared static MemoryStream field; null until some code stores one.
 */
using System.IO;

namespace A {
  internal static class HKG {
    public static MemoryStream I;
  }
}
