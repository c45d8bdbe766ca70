/*
 * Photo kinds and album kinds, plus an IPhotoDB contract that adds nothing to IBatchDB.
 */
namespace ZALRELIN.Device.IOS {
  #region PhotoType Kind
  public enum PhotoType {
    Photo,
    Video,
  }
  public enum PhotoKind {
    /// <summary>
    /// None is -1, so it stays distinct from the zero value all.
    /// </summary>
    None = -1,
    all = 0,
    /// <summary>
    /// 能自动同步的相簿。PCSync
    /// </summary>
    pcsync = 1,
    Kind2 = 2,
    /// <summary>
    /// 相机相簿
    /// </summary>
    camera = 3,
    Kind4 = 4,
    facebook = 5,
    Kind6 = 6,
    Kind7 = 7,
    Kind8 = 8,
  }
  #endregion

  #region IPhotoDB
  /// <summary>
  /// IPhotoDB
  /// </summary>
  public interface IPhotoDB : IBatchDB {
  }
  #endregion
}
