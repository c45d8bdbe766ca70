using System;
using System.Runtime.InteropServices;

namespace ZALRELIN.Device.IOS.COM {
  /// <summary>
  /// ContactPropertyData
  /// </summary>
  [StructLayout(LayoutKind.Sequential)]
  public struct ContactPropertyData {
    /// <summary>
    /// recordId
    /// </summary>
    int recordId;
    /// <summary>
    /// recordType
    /// </summary>
    int recordType;
    /// <summary>
    /// identifier
    /// </summary>
    int identifier;
    /// <summary>
    /// time
    /// </summary>
    [MarshalAs(UnmanagedType.Struct)]
    MbCFAbsoluteTime time;
    /// <summary>
    /// propertyIdentifier
    /// </summary>
    int propertyIdentifier;
    /// <summary>
    /// labelIdentifier
    /// </summary>
    int labelIdentifier;
    /// <summary>
    /// labelName
    /// </summary>
    [MarshalAs(UnmanagedType.LPWStr)]
    string labelName;
    /// <summary>
    /// isCustom
    /// </summary>
    public Int32 isCustom;
    /// <summary>
    /// primary
    /// </summary>
    public Int32 primary;//property is labeled or not
    /// <summary>
    /// value
    /// </summary>
    [MarshalAs(UnmanagedType.LPWStr)]
    string value;
  }
}
