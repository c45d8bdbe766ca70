/*
 * Shared static IList of EUF.TTF; it starts as null.
 */
using System.Collections.Generic;

namespace A {
  internal static class MHG {
    public static IList<EUF.TTF> I;
  }
}
