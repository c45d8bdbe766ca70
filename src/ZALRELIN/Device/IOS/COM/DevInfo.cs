using System;
using System.Runtime.InteropServices;

namespace ZALRELIN.Device.IOS.COM {
  /// <summary>
  /// DevInfo
  /// </summary>
  [StructLayout(LayoutKind.Sequential)]
  public struct DevInfo {
    /// <summary>
    /// handle
    /// </summary>
    public int handle;
    /// <summary>
    /// devClass
    /// </summary>
    public int devClass;
    /// <summary>
    /// deviceID
    /// </summary>
    public int deviceID;
    /// <summary>
    /// productID
    /// </summary>
    public int productID;
    /// <summary>
    /// maxPacketSize
    /// </summary>
    public int maxPacketSize;
    /// <summary>
    /// firmwareVersion
    /// </summary>                                              
    public int firmwareVersion;
    /// <summary>
    /// dwUSinGetPropFlag
    /// </summary>
    public int dwUSinGetPropFlag;
    /// <summary>
    /// udid
    /// </summary>
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 41)]
    public string udid;
    /// <summary>
    /// DataFlags is nested inside DevInfo, so it is referred to as DevInfo.DataFlags. Each bit
    /// combines independently.
    /// </summary>
    [Flags]
    public enum DataFlags {
      /// <summary>
      /// UsingWiFi is bit 0x1 and DisableWireless is bit 0x2. Setting both gives 0x3.
      /// </summary>
      UsingWiFi = 0x00000001,       /* Make sure data sheduled on WiFi       */
      DisableWireless = 0x00000002, /* Do not data schedule using iPhone-OS  */
      EnableUsing = 0x00000004,     /* Always using data shedule             */
    }
  }
}
