using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ZALRELIN.Device.IOS.COM {
  /// <summary>
  /// ttagent.dll IContact
  /// </summary>
  [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("F05B15FB-987C-414A-BC4B-69EF46822F69")]
  public interface IContacts {
    /// <summary>
    /// SetDevAccess
    /// </summary>
    /// <param name="pDevAccess"></param>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.PreserveSig)]
    int SetDevAccess(IntPtr pDevAccess);
    /// <summary>
    /// DevStartSession
    /// </summary>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.PreserveSig)]
    int DevStartSession();
    /// <summary>
    /// DevStopSession
    /// </summary>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.PreserveSig)]
    int DevStopSession();
    /// <summary>
    /// DataRecv
    /// </summary>
    /// <param name="buffer"></param>
    /// <param name="size">size of buffer</param>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.PreserveSig)]
    int DataRecv([MarshalAs(UnmanagedType.LPArray)]byte[] buffer, int size);
    /// <summary>
    /// DataSend
    /// </summary>
    /// <param name="buffer"></param>
    /// <param name="size"></param>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.PreserveSig)]
    int DataSend([MarshalAs(UnmanagedType.LPArray)]byte[] buffer, int size);
  }
}
