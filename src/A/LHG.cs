/*
 * Shared static IList of CTF; null until some code assigns a list.
 */
using System.Collections.Generic;

namespace A {
  internal static class LHG {
    public static IList<CTF> I;
  }
}
