/*
 * Static ProgressChangedEventHandler field; null when no handler is stored.
 */
namespace A {
  internal static class GFG {
    public static System.ComponentModel.ProgressChangedEventHandler I;
  }
}
