/*
 * Shared static System.Drawing Image field; it is null until assigned.
 */
using System.Drawing;

namespace A {
  internal static class HJG {
    public static Image I;
  }
}
