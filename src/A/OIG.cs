/*
 * Reinterprets a native-sized integer as an untyped pointer without checks.
 */
namespace A {
  internal static class OIG {
    public static unsafe void* I(nint I) {
      return (void*)I;
    }
  }
}
