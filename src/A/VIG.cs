/*
 * Casts an object to FXF; an incompatible type throws InvalidCastException.
 */
namespace A {
  internal static class VIG {
    public static FXF I(object I) {
      return (FXF)I;
    }
  }
}
