/*
 * Returns the object as EFI, or null when it has another type.
 */
namespace A {
  internal static class EKG {
    public static EFI I(object I) {
      return I as EFI;
    }
  }
}
