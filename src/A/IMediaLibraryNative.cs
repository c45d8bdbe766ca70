/*
 * Declares, by IID, a COM interface for a native media library. It covers querying by GUID, path
 * or change range, reading playlist and media details, and writing columns, strings, flags and
 * item info, followed by Commit. Items are addressed by 64-bit pids, and results come back through
 * out parameters or caller-supplied byte arrays.
 */
using System;
using System.Runtime.InteropServices;

namespace A {
	/// <summary>
	/// The runtime calls these members through vtable slots that follow IUnknown's three slots in
	/// declaration order. Reordering, inserting or removing a member therefore shifts every later
	/// call onto the wrong native method.
	/// </summary>
	[ComImport]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[Guid("279297D7-16A7-4C1E-AE13-139073D93F5D")]
	internal interface IMediaLibraryNative {
		/// <summary>
		/// PreserveSig hands back the native HRESULT as the int return value instead of throwing.
		/// Every member here carries it, so callers must check each return code themselves.
		/// </summary>
		[PreserveSig]
		int GetCount(out int Count);

		/// <summary>
		/// SizeParamIndex is zero-based over the parameters, so index 1 refers to the second
		/// parameter, Length.
		/// </summary>
		[PreserveSig]
		int SetGuid([MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] byte[] Guid, int Length);

		[PreserveSig]
		int QueryByGuid([MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] byte[] Guid, int Length, A.QueryFlag ReturnType, int StringPidCount);

		[PreserveSig]
		int QueryByPath(string UTF8FilePath, A.PathQueryMode Mode, out int ReturnPidCount);

		/// <summary>
		/// SizeParamIndex = 2 points at ReturnPidBytes, so the array length given to the marshaler
		/// is a byte count, while ReturnPidCount is passed separately as the number of pids.
		/// </summary>
		[PreserveSig]
		int GetReturnedPids(int ReturnPidCount, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] byte[] ReturnPIDs, int ReturnPidBytes);

		[PreserveSig]
		int QueryChanges(long Youngest, int FilterFlags, int Limit, long Offset);

		[PreserveSig]
		int SetCriteria(long Pid, int Type, [MarshalAs(UnmanagedType.BStr)] string Criteria);

		[PreserveSig]
		int Insert(long InsertPid);

		[PreserveSig]
		int SetNext(long NextPid);

		[PreserveSig]
		int RemoveWithReason(long Pid, [MarshalAs(UnmanagedType.BStr)] string Reason);

		[PreserveSig]
		int Remove(long Pid);

		/// <summary>
		/// The seventeen int arguments after Column are passed strictly by position, and their
		/// count and order must match the native signature.
		/// </summary>
		[PreserveSig]
		int SetColumns(long FilePID, A.ARF Column, int Column2, int Column3, int Column4, int Column5, int Column6, int Column7, int Column8, int Column9, int Column10, int Column11, int Column12, int Column13, int Column14, int Column15, int Column16, int Column17, int Column18);

		[PreserveSig]
		int SetString(long Pid, A.ARF Column, int Kind, [MarshalAs(UnmanagedType.BStr)] string Value);

		[PreserveSig]
		int AppendString(long Pid, A.ARF Column, int Kind, [MarshalAs(UnmanagedType.BStr)] string Value);

		[PreserveSig]
		int ClearColumn(long Pid, A.ARF Kind);

		[PreserveSig]
		int GetLibraryPid(out long LibraryPid);

		[PreserveSig]
		int GetVersion(out int Version);

		[PreserveSig]
		int GetPlaylistPid(int PlaylistType, out long Pid);

		[PreserveSig]
		int GetMediaInfo(long MediaPid, out int Title, out int Year, out int LocationType, out int MediaKind, out long Duration, out int RentalStartDate, out int RentalStartTime, out int RentalEndDate, out int RentalEndTime, ref string Hash, out int HashLength, out int HashType);

		[PreserveSig]
		int SetPlaylistUuid(long Rid, [MarshalAs(UnmanagedType.BStr)] string PlaylistUuid);

		[PreserveSig]
		int GetPlaylistItemCount(long ContainingPlaylistId, out int Count);

		[PreserveSig]
		int GetPlaylistItem(long ContainingPlaylistId, int ItemsIndex, out long Pid);

		[PreserveSig]
		int SetItemInfo(long Pid, int Type, int Kind, int VisType, int Date, int Time, long Size, int ArtworkStatus, int IsPlayable, int IsVisible, int PodcastFlags, [MarshalAs(UnmanagedType.BStr)] string Name);

		[PreserveSig]
		int SelectItem(long Pid);

		[PreserveSig]
		int SetIndex(long Pid, long Index);

		[PreserveSig]
		int SetVersion(long Pid, long Version);

		/// <summary>
		/// UDID has no SizeParamIndex, so its length reaches native code only through UDIDSize. The
		/// unattributed string CryptoName uses the default BSTR marshaling for COM interfaces.
		/// </summary>
		[PreserveSig]
		int GetCryptoName([MarshalAs(UnmanagedType.LPArray)] byte[] UDID, int UDIDSize, string CryptoName, out int CryptoNameSize, int ClassWhichForWrap);

		[PreserveSig]
		int SetCryptoName([MarshalAs(UnmanagedType.LPArray)] byte[] CryptoName, int CryptoNameSize);

		[PreserveSig]
		int SetWrapClass(int ClassWhichForWrap);

		[PreserveSig]
		int Commit();

		/// <summary>
		/// The out BSTR is turned into a managed string, and the interop marshaler frees the native
		/// copy.
		/// </summary>
		[PreserveSig]
		int GetPlaylistByIndex(int Unknown, out A.VQF PlaylistType, [MarshalAs(UnmanagedType.BStr)] out string Uuid);

		[PreserveSig]
		int GetParentFolder(long Pid, out long ParentFolderPid);

		[PreserveSig]
		int GetChildPids(long Pid, int MaxCount, [MarshalAs(UnmanagedType.LPArray)] byte[] ps);

		[PreserveSig]
		int GetString(long Pid, int StringType, out string String);

		[PreserveSig]
		int SetFlag(A.QueryFlag Flag, A.BRF Value);

		[PreserveSig]
		int GetPlaylistType(long Pid, out A.VQF PlaylistType);

		[PreserveSig]
		int SetOffset(long Pid, A.ARF Column, int Kind, long OffsetFromPreviousItem);
	}
}
