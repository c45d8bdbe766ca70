/*
 * Casts an object to ProgressChangedEventHandler; null passes through as null.
 */
namespace A {
  internal static class FDG {
    public static System.ComponentModel.ProgressChangedEventHandler I(object I) {
      return
      (System.ComponentModel.ProgressChangedEventHandler)I;
    }
  }
}
