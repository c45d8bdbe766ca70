/*
 * Casts an object to SyncItemCompletedHandler; null stays null, others must match.
 */
namespace A {
  internal static class UFG {
    public static ZALRELIN.Device.SyncItemCompletedHandler I(object I) {
      return (ZALRELIN.Device.SyncItemCompletedHandler)I;
    }
  }
}
