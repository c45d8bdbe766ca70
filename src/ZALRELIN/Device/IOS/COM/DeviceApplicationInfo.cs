using System.Runtime.InteropServices.ComTypes;
using System.Runtime.InteropServices;

namespace ZALRELIN.Device.IOS.COM {
  /// <summary>
  /// DeviceApplicationInfo
  /// </summary>
  [StructLayout(LayoutKind.Sequential)]
  public struct DeviceApplicationInfo {
    /// <summary>
    /// appIdentifier
    /// </summary>
    [MarshalAs(UnmanagedType.LPWStr)]
    string appIdentifier;
    /// <summary>
    /// name
    /// </summary>
    [MarshalAs(UnmanagedType.LPWStr)]
    string name;
    /// <summary>
    /// bundleVersion
    /// </summary>
    [MarshalAs(UnmanagedType.LPWStr)]
    string bundleVersion;
    /// <summary>
    /// version
    /// </summary>
    [MarshalAs(UnmanagedType.LPWStr)]
    string version;
    /// <summary>
    /// iconName
    /// </summary>
    [MarshalAs(UnmanagedType.LPWStr)]
    string iconName;
    /// <summary>
    /// uintType
    /// </summary>
    uint uintType;
    /// <summary>
    /// dirty
    /// </summary>
    byte dirty;
    /// <summary>
    /// appSize
    /// </summary>
    int appSize;
    /// <summary>
    /// iconSource
    /// </summary>
    [MarshalAs(UnmanagedType.LPWStr)]
    string iconSource;
    /// <summary>
    /// iconSize
    /// </summary>
    int iconSize;
    /// <summary>
    /// archiveName
    /// </summary>
    [MarshalAs(UnmanagedType.LPWStr)]
    string archiveName;
    /// <summary>
    /// archiveVersion
    /// </summary>
    [MarshalAs(UnmanagedType.LPWStr)]
    string archiveVersion;
    /// <summary>
    /// isStatic
    /// </summary>
    int isStatic;
    /// <summary>
    /// defaultSource
    /// </summary>
    [MarshalAs(UnmanagedType.LPWStr)]
    string defaultSource;
  }
}
