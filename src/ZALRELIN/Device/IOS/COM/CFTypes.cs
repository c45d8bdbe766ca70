namespace ZALRELIN.Device.IOS.COM {
  #region CFPropertyListFormat
  /// <summary>
  /// The values 1, 100 and 200 are passed to native calls as they are, so they must not be
  /// renumbered.
  /// </summary>
  public enum CFPropertyListFormat {
    OpenStepFormat = 1,
    XMLFormat = 100,
    BinaryFormat = 200,
  }
  #endregion

  #region CFTypes
  /// <summary>
  /// The numbering runs 0 to 5 and is exchanged with native code.
  /// </summary>
  public enum CFTypes {
    /// <summary>
    /// CFArray
    /// </summary>
    CFArray = 0,
    /// <summary>
    /// CFBoolean
    /// </summary>
    CFBoolean = 1,
    /// <summary>
    /// CFData
    /// </summary>
    CFData = 2,
    /// <summary>
    /// CFNumber
    /// </summary>
    CFNumber = 3,
    /// <summary>
    /// CFDictionary
    /// </summary>
    CFDictionary = 4,
    /// <summary>
    /// CFString
    /// </summary>
    CFString = 5,
  }
  #endregion

  #region CFStringEncoding
  /// <summary>
  /// This is a fixed numeric encoding code handed to native calls, so it must not be changed.
  /// </summary>
  public enum CFStringEncoding {
    UTF8 = 134217984,
  }
  #endregion
}
