using System.Runtime.InteropServices.ComTypes;
using System.Runtime.InteropServices;

namespace ZALRELIN.Device.IOS.COM {
  /// <summary>
  /// AppArchiveInfo
  /// </summary>
  [StructLayout(LayoutKind.Sequential)]
  public struct AppArchiveInfo {
    /// <summary>
    /// appIdentifier
    /// </summary>
    [MarshalAs(UnmanagedType.LPWStr)]
    string appIdentifier;
    /// <summary>
    /// appArchivePath
    /// </summary>
    [MarshalAs(UnmanagedType.LPWStr)]
    string appArchivePath;
    /// <summary>
    /// name
    /// </summary>
    [MarshalAs(UnmanagedType.LPWStr)]
    string name;
    /// <summary>
    /// version
    /// </summary>
    [MarshalAs(UnmanagedType.LPWStr)]
    string version;
    /// <summary>
    /// bundleVersion
    /// </summary>
    [MarshalAs(UnmanagedType.LPWStr)]
    string bundleVersion;
    /// <summary>
    /// platformVersion
    /// </summary>
    [MarshalAs(UnmanagedType.LPWStr)]
    string platformVersion;
    /// <summary>
    /// type
    /// </summary>
    uint type;
  }
}
