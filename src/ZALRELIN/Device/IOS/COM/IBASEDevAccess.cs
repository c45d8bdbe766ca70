using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ZALRELIN.Device.IOS.COM {
  #region IBASEDevAccess
  /// <summary>
  /// ttagent.dll IBASEDevAccess
  /// </summary>
  [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("57574E7A-16C5-43C7-A3D1-6FFAD6003E79")]
  public interface IBASEDevAccess {
    /// <summary>
    /// IsSmartDev
    /// </summary>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.PreserveSig)]
    int IsSmartDev();
    /// <summary>
    /// DevSyncStart
    /// </summary>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.PreserveSig)]
    int DevSyncStart();
    /// <summary>
    /// DevSync
    /// </summary>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.PreserveSig)]
    int DevSync();
    /// <summary>
    /// DevSyncFinished
    /// </summary>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.PreserveSig)]
    int DevSyncFinished();
    /// <param name="pInOutDevInfo">A pointer to the device structure to fill. </param>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.PreserveSig)]
    int GetProperty(out DevInfo pInOutDevInfo);
    /// <summary>
    /// Get current device handle.
    /// </summary>
    /// <param name="deviceHandle"></param>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.PreserveSig)]
    int GetDevHandle(out IntPtr deviceHandle);
    /// <summary>
    /// Get device user name
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.PreserveSig)]
    int GetDeviceName([MarshalAs(UnmanagedType.BStr)] out string name);
    /// <summary>
    /// Get M..Number
    /// </summary>
    /// <param name="productType"></param>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.PreserveSig)]
    int GetProductType([MarshalAs(UnmanagedType.BStr)] out string productType);
    /// <summary>
    /// Device Type
    /// </summary>
    /// <param name="deviceClass"></param>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.PreserveSig)]
    int GetDeviceClass([MarshalAs(UnmanagedType.BStr)] out string deviceClass);
    /// <summary>
    /// Get Wi-Fi Address
    /// </summary>
    /// <param name="address"></param>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.PreserveSig)]
    int GetWiFiAddress([MarshalAs(UnmanagedType.BStr)] out string address);
    /// <summary>
    /// Unique device ID
    /// </summary>
    /// <param name="uniId"></param>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.PreserveSig)]
    int GetUniqueDeviceID([MarshalAs(UnmanagedType.BStr)] out string uniId);
    /// <summary>
    /// Get Serial Number
    /// </summary>
    /// <param name="number"></param>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.PreserveSig)]
    int GetSerialNumber([MarshalAs(UnmanagedType.BStr)] out string number);
    /// <summary>
    /// Get sim status
    /// </summary>
    /// <param name="simStatus"></param>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.PreserveSig)]
    int GetSIMStatus([MarshalAs(UnmanagedType.BStr)] out string simStatus);
    /// <summary>
    /// Regin info
    /// </summary>
    /// <param name="reginInfo"></param>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.PreserveSig)]
    int GetRegionInfo([MarshalAs(UnmanagedType.BStr)] out string reginInfo);
    /// <summary>
    /// Product Version
    /// </summary>
    /// <param name="productVersion"></param>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.PreserveSig)]
    int GetProductVersion([MarshalAs(UnmanagedType.BStr)] out string productVersion);
    /// <summary>
    /// protocalVersion
    /// </summary>
    /// <param name="protocalVersion"></param>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.PreserveSig)]
    int GetProtocolVersion([MarshalAs(UnmanagedType.BStr)] out string protocalVersion);
    /// <summary>
    /// Get firmware Version
    /// </summary>
    /// <param name="firmwareVersion"></param>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.PreserveSig)]
    int GetFirmwareVersion([MarshalAs(UnmanagedType.BStr)] out string firmwareVersion);
    /// <summary>
    /// Get build Version
    /// </summary>
    /// <param name="buildVersion"></param>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.PreserveSig)]
    int GetBuildVersion([MarshalAs(UnmanagedType.BStr)] out string buildVersion);
    /// <summary>
    /// Mobile number
    /// </summary>
    /// <param name="phoneNumber"></param>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.PreserveSig)]
    int GetPhoneNumber([MarshalAs(UnmanagedType.BStr)] out string phoneNumber);
    /// <summary>
    /// Model Number
    /// </summary>
    /// <param name="modelNumber"></param>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.PreserveSig)]
    int GetModelNumber([MarshalAs(UnmanagedType.BStr)] out string modelNumber);
    /// <summary>
    /// Bluetooth Address
    /// </summary>
    /// <param name="address"></param>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.PreserveSig)]
    int GetBluetoothAddress([MarshalAs(UnmanagedType.BStr)] out string address);
    /// <summary>
    /// Baseband Version
    /// </summary>
    /// <param name="version"></param>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.PreserveSig)]
    int GetBasebandVersion([MarshalAs(UnmanagedType.BStr)] out string version);
    /// <summary>
    /// Model
    /// </summary>
    /// <param name="model"></param>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.PreserveSig)]
    int GetModel([MarshalAs(UnmanagedType.BStr)] out string model);
    /// <summary>
    /// Device Type
    /// </summary>
    /// <param name="type"></param>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.PreserveSig)]
    int GetDeviceType([MarshalAs(UnmanagedType.BStr)] out string type);
    /// <summary>
    /// Get FileSystem free size
    /// </summary>
    /// <param name="freeBytes"></param>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.PreserveSig)]
    int GetFSFreeBytes(out int freeBytes);
    /// <summary>
    /// Get FileSystem total size
    /// </summary>
    /// <param name="totalBytes"></param>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.PreserveSig)]
    int GetFSTotalBytes(out int totalBytes);
    /// <summary>
    /// Get FileSystem block size
    /// </summary>
    /// <param name="size"></param>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.PreserveSig)]
    int GetFSBlockSize(out int size);
  }
  #endregion
}
