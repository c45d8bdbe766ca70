namespace ZALRELIN.Device.IOS.COM
{
	using System;
	using System.Runtime.InteropServices;

	/// <summary>
	/// send SMS, ios 7 and ios 8
	/// </summary>
	public enum SmsType:int
	{
		Sms = 0,
		iMessage,
	}

	/// <summary>
	/// device connection  type.
	/// </summary>
	public enum emConnType
	{
		emConnection = 0,		//connection.										
		emDisconnect,			//Disconnect.	
	}
	
	/// <summary>
	/// Layout and ANSI string fields must match the native scan record exactly; reordering fields
	/// breaks marshalling.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
	public struct SacnMessage
	{
		public int nRowId;				//record no,
		public int nChatId;				//multi message record no.
		/// <summary>
		/// Counted from 2001-01-01, not the Unix epoch; convert before building a DateTime.
		/// </summary>
		public Int64 llDate;			//Since January 1, 2001,
		public bool bSend;				//Sms status receive or send.
		public bool bSuccessed;			//is Sms've sucess success.
		public SmsType eMessageType;	//iMessage or old Sms.
		public ChatType ChatType;		//more person chat or one person chat.
		[MarshalAs(UnmanagedType.LPStr)]
		public string bstrChatPhones;	//Multi-destination number,
		[MarshalAs(UnmanagedType.LPStr)]
		public string bstrSubject;		//mail subject.
		[MarshalAs(UnmanagedType.LPStr)]
		public string bstrSmsContect;	//message content.
		[MarshalAs(UnmanagedType.LPStr)]
		public string bstrPhoneNum;		//default number.
	}

	/// <summary>
	/// indicates a photo or video
	/// </summary>
	public struct PhotoVedio
	{
		//photo locate path.
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 304)]
		public string szLocate;

		/// <summary>
		/// video or photo.
		/// </summary>
		public int iType;

		/// <summary>
		/// photo zpk, video id.
		/// </summary>
		public int iLocateID;

		/// <summary>
		/// file size.
		/// </summary>
		public ulong iFilesize;
	};

	/// <summary>
	/// recording struct
	/// </summary>
	public struct RecordingInfo
	{
		/// <summary>
		/// Group ID.
		/// </summary>
		public uint ulID;

		/// <summary>
		/// reocrding length
		/// </summary>
		public float fLengthTime;

		/// <summary>
		/// date string 
		/// </summary>
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
		public string szDate;

		/// <summary>
		/// time string
		/// </summary>
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
		public string szTime;

		/// <summary>
		/// recording file path 
		/// </summary>
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
		public string szLocation;
	}

	/// <summary>
	/// Field order mirrors the native contact record; PhoneNumbers and Emails are single strings
	/// holding nPhones and nEmail items.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
	public struct ScanContact
	{
		//Contact index.
		public int nRowid;				

		//Number of media numbers.
		public int nPhones;

		//Number of mailbox addresses.
		public int nEmail;				

		//first name.
		[MarshalAs(UnmanagedType.LPStr)]
		public string bstrFirstName;	

		//middle name.
		[MarshalAs(UnmanagedType.LPStr)]
		public string bstrMiddleName;	

		//last name.	
		[MarshalAs(UnmanagedType.LPStr)]
		public string bstrLastName;		

		//Corporate name.
		[MarshalAs(UnmanagedType.LPStr)]
		public string bstrCompany;		

		//media number.
		[MarshalAs(UnmanagedType.LPStr)]
		public string PhoneNumbers;

		//mailbox addresses.
		[MarshalAs(UnmanagedType.LPStr)]
		public string Emails;			
	}

	/// <summary>
	/// Strings are ANSI pointers from native code; dates arrive as text, not numbers.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
	public struct ScanCalendarReminder
	{
		//type: Calendar Reminder.
		public CalendarOrReminderType eType;

		//Subject.
		[MarshalAs(UnmanagedType.LPStr)] 
		public string bstrTitle;		//Subject.

		//Begin time.
		[MarshalAs(UnmanagedType.LPStr)]  
		public string bstrStartDate;	

		//timeout.
		[MarshalAs(UnmanagedType.LPStr)] 
		public string bstrEndDate;		

		//note content.
		[MarshalAs(UnmanagedType.LPStr)] 
		public string bstrNote;			
		
		//list name(calendar name or reminder list name).
		[MarshalAs(UnmanagedType.LPStr)] 
		public string bstrList;			

		//calendar occur time.
		[MarshalAs(UnmanagedType.LPStr)] 
		public string bstrDate;			

		//calendar occur location(longitude).
		[MarshalAs(UnmanagedType.LPStr)] 
		public string bstrLocation;		
	}

	/// <summary>
	/// Explicit int values are read straight from native memory, so they must stay fixed.
	/// </summary>
	public enum CalendarOrReminderType : int
	{
		//Unknow.
		Unknow = 0,		

		//Calendar.
		Calendar = 1,	

		//Reminder.	
		Reminder = 2,	
	}

	/// <summary>
	/// Sequential layout must match the native bookmark record field for field.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
	public struct ScanSafairBookmark
	{
		public int nRowid;			//bookMark Id.
		[MarshalAs(UnmanagedType.LPStr)]
		public string bstrTitle;	//bookMark name.
		[MarshalAs(UnmanagedType.LPStr)]
		public string bstrURL;		//url
		[MarshalAs(UnmanagedType.LPStr)]
		public string bstrFolderName;//bookmark folder name.
	}

	/// <summary>
	/// zpk is the photo database row key that identifies the photo.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
	public struct ScanPhoto
	{
		/// <summary>
		/// file's size.
		/// </summary>
		public int nSize;

		/// <summary>
		/// Animation index
		/// </summary>
		public int zpk;

		/// <summary>
		/// Animation name.
		/// </summary>
		[MarshalAs(UnmanagedType.LPStr)]
		public string bstrName;

		/// <summary>
		/// Animation relative path.
		/// </summary>
		[MarshalAs(UnmanagedType.LPStr)]
		public string bstrPath;

		/// <summary>
		/// file create time.
		/// </summary>
		[MarshalAs(UnmanagedType.LPStr)] 
		public string bstrCreateDate;	
	}

	/// <summary>
	/// device about Photo database type
	/// </summary>
	public enum emPhotodbDataType
	{
		/// <summary>
		/// all type
		/// </summary>
		emPhotoAll = 0,

		/// <summary>
		/// PhotoData
		/// </summary>
		emCamPhoto,

		/// <summary>
		/// other
		/// </summary>
		emPhotoLib,
	}

	/// <summary>
	/// progress type
	/// </summary>
	public enum emProgress
	{
		/// <summary>
		/// step count
		/// </summary>
		emProgressCount = 0,

		/// <summary>
		/// current step
		/// </summary>
		emProgressCur,

		/// <summary>
		/// end step
		/// </summary>
		emProgressEnd,

		/// <summary>
		/// compress count step
		/// </summary>
		emProgressCompressCount,
		
		/// <summary>
		/// compress current step
		/// </summary>
		emProgressCompressCur,

		/// <summary>
		/// compress end step
		/// </summary>
		emProgressCompressEnd,

		/// <summary>
		/// move file step
		/// </summary>
		emProgressUpdataing,

		/// <summary>
		/// move file step
		/// </summary>
		emProgressUpdataEnd,
	}

	/// <summary>
	/// Values 0, 1, 2 follow the C SEEK_SET, SEEK_CUR, SEEK_END convention expected by the device
	/// file calls.
	/// </summary>
	public enum emDevFileSeekType : int
	{
		/// <summary>
		/// read at the file start position
		/// </summary>
		emDevSeekSet = 0x00,

		/// <summary>
		/// read at the file current pos
		/// </summary>
		emDevSeekCur = 0x01,

		/// <summary>
		/// read at the file end position
		/// </summary>
		emDevSeekEnd = 0x02,
	}

	/// <summary>
	/// device transmition operation type
	/// </summary>
	public enum emDevFileOperateType : int
	{
		/// <summary>
		/// read only
		/// </summary>
		emDevFileReadOnly = 0x1,

		/// <summary>
		/// write data using this write current data 
		/// </summary>
		emDevFileOverride = 0x2,

		/// <summary>
		/// delete and write again
		/// </summary>
		emDevFileCreate = 0x3,

		/// <summary>
		/// write new data
		/// </summary>
		emDevFileAdditional = 0x5,
	}

	/// <summary>
	/// device information structure
	/// </summary>
	public struct AMDDevice// same as _AMDeviceStruct in MobileDevice.h file
	{
		/// <summary>
		/// device's unicode ID.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst=16)]
		public byte[] Unk1;  

		/// <summary>
		/// device's product ID.
		/// </summary>
		public int product_id;

		/// <summary>
		/// device's ID. 
		/// different from UUID
		/// </summary>
		public IntPtr device_id;

		/// <summary>
		/// Padding kept so later fields stay at the native offsets; do not remove.
		/// </summary>
		public int unknown1;
		public int unknown2;

		/// <summary>
		/// Remote secure bridge socket handle
		/// </summary>
		public IntPtr lockdown_conn;

		/// <summary>
		/// Trailing 8 bytes keep the struct size equal to the native device struct.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray,SizeConst=8)]
		public byte[] unknown3;
	}

	/// <summary>
	/// AFC device's file system information structure
	/// </summary>
	public struct AFCDeviceInfo
	{
		/// <summary>
		/// device's model
		/// </summary>
		public string Model;

		/// <summary>
		/// device's file system totalsize
		/// </summary>
		public Int64 FileSystemTotalBytes;

		/// <summary>
		/// device's file system free size 
		/// </summary>
		public Int64 FileSystemFreeBytes;

		/// <summary>
		/// device's block' size
		/// </summary>
		public int FileSystemBlockSize;
	}
}
