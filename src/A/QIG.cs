/*
 * Concatenates four strings in order; any null argument contributes nothing.
 */
namespace A {
  internal static class QIG {
    public static string I(string I, string Z, string AB, string BB) {
      return I + Z + AB + BB;
    }
  }
}
