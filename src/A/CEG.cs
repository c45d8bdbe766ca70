/*
 * Static SyncCompletedHandler delegate field; null means no handler is stored.
 */
namespace A {
  internal static class CEG {
    public static ZALRELIN.Device.SyncCompletedHandler I;
  }
}
