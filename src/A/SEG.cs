/*
 * Casts an object to IPF; any other runtime type throws.
 */
namespace A {
  internal static class SEG {
    public static IPF I(object I) {
      return (IPF)I;
    }
  }
}
