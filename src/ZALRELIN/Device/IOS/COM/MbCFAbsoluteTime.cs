/*
 * Sequential layout of a 64-bit integer then a double; ContactPropertyData embeds it inline.
 */
using System;
using System.Runtime.InteropServices.ComTypes;
using System.Runtime.InteropServices;

namespace ZALRELIN.Device.IOS.COM {
  [StructLayout(LayoutKind.Sequential)]
  public struct MbCFAbsoluteTime {
    Int64 unknow1;
    double time;
  }
}
