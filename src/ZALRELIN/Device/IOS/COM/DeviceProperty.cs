/*
 * Sequential native layout holding a wide-string pointer followed by a 32-bit integer.
 */
using System.Runtime.InteropServices.ComTypes;
using System.Runtime.InteropServices;

namespace ZALRELIN.Device.IOS.COM {
  [StructLayout(LayoutKind.Sequential)]
  public struct DeviceProperty {
    [MarshalAs(UnmanagedType.LPWStr)]
    string strPth;
    int unknow;
  }
}
