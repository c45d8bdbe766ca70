/*
 * Resets the referenced nullable DateTime so that HasValue becomes false.
 */
namespace A {
  internal static class UBG {
    public static void I(ref System.Nullable<System.DateTime> I) {
      I = default(System.Nullable<System.DateTime>);
    }
  }
}
