/*
 * Converts an untyped pointer into a native-sized integer holding its address.
 */
namespace A {
  internal static class REG {
    public static unsafe nint I(void* I) {
      return (nint)I;
    }
  }
}
