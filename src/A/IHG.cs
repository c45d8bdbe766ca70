/*
 * Casts an object to XXF; the runtime type must be compatible.
 */
namespace A {
  internal static class IHG {
    public static XXF I(object I) {
      return (XXF)I;
    }
  }
}
