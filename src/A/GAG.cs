/*
 * Concatenates three strings in order; a null argument counts as empty.
 */
namespace A {
  internal static class GAG {
    public static string I(string I, string Z, string AB) {
      return I + Z + AB;
    }
  }
}
