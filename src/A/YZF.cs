/*
 * Casts an object to SyncCompletedHandler; null stays null, others must match.
 */
namespace A {
  internal static class YZF {
    public static ZALRELIN.Device.SyncCompletedHandler I(object I) {
      return (ZALRELIN.Device.SyncCompletedHandler)I;
    }
  }
}
