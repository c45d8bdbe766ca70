/*
 * Internal contract exposing a StatItem and an asynchronous count load with a completion callback.
 */
namespace ZALRELIN.Device.IOS {
  #region IStatisticsManager
  internal interface IStatisticsManager {
    StatItem StatItem { get; }
    IAsyncTask LoadCount(SyncCompletedHandler callback);
  }
  #endregion
}
