/*
 * A managed binding to a native COM media-library object. It opens a database from a byte buffer
 * or a file, reads and edits tracks, artwork, playlists and fields by numeric id, then saves or
 * closes. Every method is marked PreserveSig, so each returns the native status code as an int
 * instead of throwing, and callers must check that code. GetError turns a code into a CGF value
 * and a message.
 */
using System;
using System.Runtime.InteropServices;
namespace A {
    /// <summary>
    /// The GUID must match the native interface id. For an IUnknown interface, the order in which
    /// methods are declared fixes their vtable slots, so reordering or inserting a method sends
    /// every later call to the wrong native entry.
    /// </summary>
    [ComImport, Guid("279297D7-16A7-4C1E-AE13-139073D93F5D"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface INativeMediaLibrary {
        [PreserveSig]
        int GetVersion(out int version);
        /// <summary>
        /// SizeParamIndex = 1 points at length (parameter 1, counting from 0), so the marshaler
        /// passes exactly length elements of data.
        /// </summary>
        [PreserveSig]
        int Open([MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)]
			byte[] data, int length);
        [PreserveSig]
        int OpenWithFormat([MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)]
			byte[] data, int length, DatabaseFormat format, int flags);
        [PreserveSig]
        int OpenFile(string path, OpenMode mode, out int handle);
        /// <summary>
        /// Here the count is parameter 2, length, because handle takes index 0 and buffer takes
        /// index 1.
        /// </summary>
        [PreserveSig]
        int Read(int handle, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)]
			byte[] buffer, int length);
        [PreserveSig]
        int UpdateTrack(long trackId, int field, int value, long size);
        [PreserveSig]
        int SetTrackString(long trackId, int field, [MarshalAs(UnmanagedType.BStr)]
			string value);
        [PreserveSig]
        int DeleteTrack(long trackId);
        [PreserveSig]
        int AddTrack(long trackId);
        [PreserveSig]
        int SetTrackLocation(long trackId, [MarshalAs(UnmanagedType.BStr)]
			string location);
        [PreserveSig]
        int CommitTrack(long trackId);
        /// <summary>
        /// The seventeen integer values are passed by position, so their order must match the
        /// native signature exactly.
        /// </summary>
        [PreserveSig]
        int SetIntegerFields(long id, StringFieldOwner owner, int value1, int value2, int value3, int value4, int value5, int value6, int value7, int value8, int value9, int value10, int value11, int value12, int value13, int value14, int value15, int value16, int value17);
        [PreserveSig]
        int SetString(long id, StringFieldOwner owner, int field, [MarshalAs(UnmanagedType.BStr)]
			string value);
        [PreserveSig]
        int AppendString(long id, StringFieldOwner owner, int field, [MarshalAs(UnmanagedType.BStr)]
			string value);
        [PreserveSig]
        int ClearStrings(long id, StringFieldOwner owner);
        [PreserveSig]
        int CreateId(out long id);
        [PreserveSig]
        int GetTrackCount(out int count);
        [PreserveSig]
        int GetTrackId(int index, out long id);
        /// <summary>
        /// Results come back through out parameters in fixed positions; value5 is a long. Because
        /// text is passed by ref, it must be a definitely assigned variable before the call.
        /// </summary>
        [PreserveSig]
        int GetTrackInfo(long id, out int value1, out int value2, out int value3, out int value4, out long value5, out int value6, out int value7, out int value8, out int value9, ref string text, out int value10, out int value11);
        [PreserveSig]
        int SetArtworkPath(long id, [MarshalAs(UnmanagedType.BStr)]
			string path);
        [PreserveSig]
        int GetArtworkCount(long id, out int count);
        [PreserveSig]
        int GetArtworkId(long id, int index, out long artworkId);
        [PreserveSig]
        int AddArtwork(long id, int value1, int value2, int value3, int value4, int value5, long value6, int value7, int value8, int value9, int value10, [MarshalAs(UnmanagedType.BStr)]
			string path);
        [PreserveSig]
        int CreatePlaylist(long playlistId);
        [PreserveSig]
        int AddToPlaylist(long playlistId, long trackId);
        [PreserveSig]
        int RemoveFromPlaylist(long playlistId, long trackId);
        /// <summary>
        /// written receives a count from the native side. The buffer has no SizeParamIndex, so the
        /// whole managed array is marshaled.
        /// </summary>
        [PreserveSig]
        int Save([MarshalAs(UnmanagedType.LPArray)]
			byte[] buffer, int length, string path, out int written, int flags);
        [PreserveSig]
        int Load([MarshalAs(UnmanagedType.LPArray)]
			byte[] buffer, int length);
        [PreserveSig]
        int SetLanguage(int languageId);
        [PreserveSig]
        int Close();
        [PreserveSig]
        int GetError(int code, out CGF info, [MarshalAs(UnmanagedType.BStr)]
			out string message);
        [PreserveSig]
        int GetParentId(long id, out long parentId);
        [PreserveSig]
        int SetBlob(long id, int field, [MarshalAs(UnmanagedType.LPArray)]
			byte[] data);
        [PreserveSig]
        int GetString(long id, int field, out string value);
        [PreserveSig]
        int Initialize(DatabaseFormat format, DeviceGeneration generation);
        [PreserveSig]
        int GetInfo(long id, out CGF info);
        [PreserveSig]
        int SetLong(long id, StringFieldOwner owner, int field, long value);
    }
}
