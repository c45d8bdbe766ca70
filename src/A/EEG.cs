/*
 * Returns the object as a string, or null for any non-string.
 */
namespace A {
  internal static class EEG {
    public static string I(object I) {
      return I as string;
    }
  }
}
