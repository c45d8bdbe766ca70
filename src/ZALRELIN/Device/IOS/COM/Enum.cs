namespace ZALRELIN.Device.IOS.COM
{
	using System;
	using System.Runtime.InteropServices;

	/// <summary>
	/// hash algorithm.
	/// </summary>
	public enum HashVersion
	{
		/// <summary>
		/// version58.
		/// </summary>
		Hash58 = 0,

		/// <summary>
		/// version7.0
		/// </summary>
		Hash72,

		/// <summary>
		/// iOS 8 and later version
		/// </summary>
		HashAB,
		
		/// <summary>
		/// all version.
		/// </summary>
		NoHash,
	}

	/// <summary>
	/// chat type
	/// </summary>
	public enum ChatType:int
	{
		/// <summary>
		/// one person chat.
		/// </summary>
		Onepersonschat = 0,

		/// <summary>
		/// more person chat
		/// </summary>
		Morepersonschat,
	}

	/// <summary>
	/// Backup process callback function
	/// </summary>
	/// <param name="nProgress">update progress value</param>
	/// <returns>value less than zero means failed else success</returns>
	public delegate int BackupAndResotreProgressCall(int nProgress);

	/// <summary>
	/// Connection notification function.
	/// </summary>
	/// <param name="devAcess">Device acess point.</param>
	/// <param name="psn">The message need post to recall function</param>
	/// <param name="pInOutReceiver">InOut receiver</param>
	/// <param name="connType">connection type</param>
	public delegate void ConnNotificationCallback(IntPtr devAcess, [MarshalAs(UnmanagedType.BStr)]String psn, 
		[MarshalAs(UnmanagedType.Interface)]object pInOutReceiver, emConnType connType);


	/// <summary>
	/// Scan all data callback function
	/// </summary>
	/// <param name="datatype">data type</param>
	/// <param name="nProgress">progress value</param>
	/// <param name="scaninfo">scandata  block</param>
	/// <returns></returns>
	public delegate int ScanDataCallBack(RecoverDataType datatype, int nProgress, IntPtr scaninfo);

	/// <summary>
	/// Called per backed-up file; bComplete marks the final call.
	/// </summary>
	public delegate int WhenBackupFiles(string BackupFilepath, bool bComplete);
}

namespace ZALRELIN.Device.IOS
{
	/// <summary>
	/// Raised once for each photo found while scanning the camera roll.
	/// </summary>
	public delegate void ScanAllCameraImagerChangedHandler(IPhotoInfo photo);

	/// <summary>
	/// Shared no-argument callback type.
	/// </summary>
	public delegate void VoidReturnHandler();

	/// <summary>
	/// Indicates a direction when executing a file transmittion
	/// </summary>
	public enum MobileSyncDirection
	{
		/// <summary>
		/// indicates Sourece device is a Apple IOS mobile device.
		/// </summary>
		DeviceToComputer = 0,

		/// <summary>
		/// indicates Destination device is a Apple IOS mobile device.
		/// </summary>
		ComputerToDevice,
	}

	/// <summary>
	/// Values are negative codes returned by the native sync layer; zero alone means success.
	/// </summary>
	public enum MobileSyncError : int
	{
		SUCCESS = 0,
		INVALID_ARG = -1,
		PLIST_ERROR = -2,
		MUX_ERROR = -3,
		BAD_VERSION = -4,
		SYNC_REFUSED = -5,
		CANCELLED = -6,
		WRONG_DIRECTION = -7,
		NOT_READY = -8,
	}
}
