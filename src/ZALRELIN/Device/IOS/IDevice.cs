using System;

namespace ZALRELIN.Device.IOS {
  #region Capacitabilities
  /// <summary>
  /// Capacitabilities
  /// </summary>
  public abstract class Capacitabilities : IFormattable {
    /// <summary>
    /// IsSmartDevice
    /// </summary>
    public abstract bool IsSmartDevice { get; }
    /// <summary>
    /// HasCalendar
    /// </summary>
    public abstract bool HasCalendar { get; }
    /// <summary>
    /// HasContact
    /// </summary>
    public abstract bool HasContact { get; }
    /// <summary>
    /// HasJail
    /// </summary>
    public abstract bool HasJail { get; }
    /// <summary>
    /// HasMedia
    /// </summary>
    public abstract bool HasMedia { get; }
    /// <summary>
    /// HasMemo
    /// </summary>
    public abstract bool HasMemo { get; }
    /// <summary>
    /// HasPhoto
    /// </summary>
    public abstract bool HasPhoto { get; }
    /// <summary>
    /// HasSMS
    /// </summary>
    public abstract bool HasSMS { get; }
    /// <summary>
    /// HasIMessage
    /// </summary>
    public abstract bool HasIMessage { get; }
    /// <summary>
    /// HasString
    /// </summary>
    /// <returns></returns>
    public abstract bool HasString();
    /// <summary>
    /// HasString
    /// </summary>
    /// <param name="format"></param>
    /// <returns></returns>
    public abstract bool HasString(string format);
    /// <summary>
    /// ToString
    /// </summary>
    /// <param name="format"></param>
    /// <param name="provider"></param>
    /// <returns></returns>
    public abstract string ToString(string format, IFormatProvider provider);
    /// <summary>
    /// ToString
    /// </summary>
    /// <returns></returns>
    public override string ToString() {
      // Passing a null format and null provider sends the parameterless call through the abstract
      // formatter, so subclasses implement formatting only once.
      return this.ToString(null, null);
    }
    /// <summary>
    /// ToString
    /// </summary>
    /// <param name="provider"></param>
    /// <returns></returns>
    public virtual string ToString(IFormatProvider provider) {
      // The format is null here, so every ToString overload ends in the single ToString(string,
      // IFormatProvider) override.
      return this.ToString(null, provider);
    }
  }
  #endregion

  /// <summary>
  /// IDevice
  /// </summary>
  public interface IDevice : IDisposable {
    /// <summary>
    /// UDID
    /// </summary>
    string UDID { get; }
    /// <summary>
    /// DeviceName
    /// </summary>
    string DeviceName { get; set; }
    ///<summary>
    ///Wia driver key
    ///</summary>
    string WiaDriverKey { get; set; }
    /// <summary>
    /// DeviceClass
    /// </summary>
    string DeviceClass { get; }
    /// <summary>
    /// ProductType
    /// </summary>
    string ProductType { get; }
    /// <summary>
    /// Product
    /// </summary>
    string Product { get; }
    /// <summary>
    /// ProductMajor
    /// </summary>
    int ProductMajor { get; }
    /// <summary>
    /// ProductMinor
    /// </summary>
    int ProductMinor { get; }
    /// <summary>
    /// SerialNumber
    /// </summary>
    string SerialNumber { get; }
    /// <summary>
    /// OSVersion
    /// </summary>
    Version OSVersion { get; }
    /// <summary>
    /// IsJailbreak
    /// </summary>
    bool Jailbreaked { get; }
    /// <summary>
    /// BuiltVersion
    /// </summary>
    string BuiltVersion { get; }
    /// <summary>
    /// IMEI
    /// </summary>
    string IMEI { get; }
    /// <summary>
    /// FileSystem
    /// </summary>
    IFileSystem FileSystem { get; }

    #region Table Op
    /// <summary>
    /// ContactDB
    /// </summary>
    IContactDB ContactDB { get; }
    /// <summary>
    /// PhotoDB
    /// </summary>
    IPhotoDB PhotoDB { get; }
    /// <summary>
    /// MediaDB
    /// </summary>
    IMediaDB MediaDB { get; }
    /// <summary>
    /// SMSDB
    /// </summary>
    ISMSDB SMSDB { get; }
    /// <summary>
    /// DataStatistics
    /// </summary>
    Serialization.NSDictionary DataStatistics { get; }
    /// <summary>
    /// Capacitabilities
    /// </summary>
    Capacitabilities Capacitabilities { get; }
    #endregion

    /// <summary>
    /// Connect
    /// </summary>
    /// <returns></returns>
    bool Connect();
    /// <summary>
    /// DisConnect
    /// </summary>
    /// <returns></returns>
    bool DisConnect();
    /// <summary>
    /// Reload
    /// </summary>
    /// <param name="handle"></param>
    void Reload(IntPtr handle);
    /// <summary>
    /// Pair
    /// </summary>
    bool Pair();
    /// <summary>
    /// WaitPaired
    /// </summary>
    /// <param name="task"></param>
    /// <param name="timeout"></param>
    /// <returns></returns>
    bool WaitPaired(AsyncTask task, int timeout);
    /// <summary>
    /// Load
    /// </summary>
    void LoadInfo();
    /// <summary>
    /// BeginCopyValue
    /// </summary>
    void BeginCopyValue();
    /// <summary>
    /// CopyValue
    /// </summary>
    /// <param name="domain"></param>
    /// <returns></returns>
    Serialization.NSDictionary CopyValue(string domain);
    /// <summary>
    /// EndCopyValue
    /// </summary>
    void EndCopyValue();
    /// <summary>
    /// HasSyncService
    /// </summary>
    /// <param name="module"></param>
    /// <returns></returns>
    bool HasSyncService(string module);
  }
}
