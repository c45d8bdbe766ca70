using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ZALRELIN.Device.IOS.COM {
  #region HandleAppList
  /// <param name="plistBuffer"></param>
  /// <param name="size"></param>
  /// <returns>process flag</returns>
  public delegate int AppListGetHandler(IntPtr plistBuffer, int size);
  #endregion

  #region HandleProcess
  /// <summary>
  /// The return value is passed back to native code after each progress report.
  /// </summary>
  public delegate int AppProcessHandler(int process, int cmd);
  #endregion

  #region IApp
  /// <summary>
  /// ttagent.dll IApp
  /// </summary>
  [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("2EF286A4-74D5-4D90-A035-4BC65BCA8D4A")]
  public interface IApp {
    /// <summary>
    /// SetDevAccess
    /// </summary>
    /// <param name="dev"></param>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.PreserveSig)]
    int SetDevAccess(IntPtr dev);

    #region AppListType.
    /// <summary>
    /// AppListType
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig)]
    int GetAppList([MarshalAs(UnmanagedType.FunctionPtr)]AppListGetHandler callBack, int type);
    #endregion

    /// <summary>
    /// GetIconData
    /// </summary>
    /// <param name="appIdentifier"></param>
    /// <param name="plistData">plist</param>
    /// <param name="size">length of png data buffer</param>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.PreserveSig)]
    int GetIconData(string appIdentifier, out IntPtr plistData, out int size);
    /// <summary>
    /// BackupApp
    /// </summary>
    /// <param name="appIdentifier"></param>
    /// <param name="deviceAppPath"></param>
    /// <param name="process">callback fun process</param>
    /// <param name="type"></param>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.PreserveSig)]
    int BackupApp(string appIdentifier, out string deviceAppPath, [MarshalAs(UnmanagedType.FunctionPtr)]AppProcessHandler process, int type);
    /// <summary>
    /// GetInstallDir 
    /// </summary>
    /// <param name="installDir"></param>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.PreserveSig)]
    int GetInstallDir(out string installDir);
    /// <summary>
    /// InstallApp
    /// </summary>
    /// <param name="deviceAppPath"></param>
    /// <param name="process">callback fun process</param>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.PreserveSig)]
    int InstallApp(string deviceAppPath, [MarshalAs(UnmanagedType.FunctionPtr)]AppProcessHandler process);
    /// <summary>
    /// UninstallApp
    /// </summary>
    /// <param name="appIdentifier"></param>
    /// <param name="process">callback fun process</param>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.PreserveSig)]
    int UninstallApp(string appIdentifier, [MarshalAs(UnmanagedType.FunctionPtr)] AppProcessHandler process);
    /// <summary>
    /// RemoveAppArchive
    /// </summary>
    /// <param name="appIdentifier"></param>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.PreserveSig)]
    int RemoveAppArchive(string appIdentifier);
  }
  #endregion
}
