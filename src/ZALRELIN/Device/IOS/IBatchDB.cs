using System;

namespace ZALRELIN.Device.IOS {
  #region IBatchDB
  /// <summary>
  /// IBatchDB
  /// </summary>
  public interface IBatchDB {
    /// <summary>
    /// HasOperation
    /// </summary>
    bool HasOperation { get; }
    /// <summary>
    /// Refresh
    /// </summary>
    /// <param name="progress"></param>
    /// <returns></returns>
    bool Refresh(IProgress progress);
    /// <summary>
    /// Refresh
    /// </summary>
    /// <param name="force"></param>
    /// <param name="progress"></param>
    /// <returns></returns>
    bool Refresh(bool force, IProgress progress);
    /// <summary>
    /// SuspendSync
    /// </summary>
    void SuspendSync();
    /// <summary>
    /// PerformSync
    /// </summary>
    void PerformSync();
    /// <summary>
    /// BeginRead
    /// </summary>
    void BeginRead();
    /// <summary>
    /// EndRead
    /// </summary>
    void EndRead();
  }
  #endregion
}
