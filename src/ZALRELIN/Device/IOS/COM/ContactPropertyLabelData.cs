using System.Runtime.InteropServices.ComTypes;
using System.Runtime.InteropServices;

namespace ZALRELIN.Device.IOS.COM {
  /// <summary>
  /// ContactPropertyLabelData
  /// </summary>
  [StructLayout(LayoutKind.Sequential)]
  public struct ContactPropertyLabelData {
    /// <summary>
    /// labelId
    /// </summary>
    int labelId;
    /// <summary>
    /// name
    /// </summary>
    [MarshalAs(UnmanagedType.LPWStr)]
    string name;
    /// <summary>
    /// labelType
    /// </summary>
    int labelType;
    /// <summary>
    /// propertyKind
    /// </summary>
    int propertyKind;
  }
}
