/*
 * Declares managed views of native COM interfaces for device directory and file access, device
 * listening and pairing, a photo database, and message data. Each interface is imported by GUID
 * and derives only from IUnknown, so calls go through vtable slots in declaration order.
 * PreserveSig makes every method hand back its native int result instead of raising an exception.
 * Device handles travel as raw IntPtr values: IDevListen.GetDev hands one out, and IDevDirectory,
 * IDevFile and ISMSs each accept one in SetDevAccess. Strings cross as BSTRs and byte buffers as
 * bare pointers, so any length has to travel in a separate parameter.
 */
using System;
using System.Runtime.InteropServices;

namespace ZALRELIN.Device.IOS.COM
{
    /// <summary>
    /// Methods are bound by position, not by name, so inserting, removing or reordering members
    /// shifts every later call onto the wrong native slot; the same holds for each interface in
    /// this file.
    /// </summary>
    [Guid("A07AC6FE-4529-4770-8CB0-545268CB4652"), ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IDevDirectory
    {
        [PreserveSig]
        int SetDevAccess(IntPtr dev);
        [PreserveSig]
        int GetDevFileOrDirInfo([Out, MarshalAs(UnmanagedType.Struct)] out DevFileOrDirInfo pDevInfo, [MarshalAs(UnmanagedType.BStr)] string fileOrPath);
        [PreserveSig]
        int DevOpen([MarshalAs(UnmanagedType.BStr)] string filePath);
        /// <summary>
        /// DevRead takes no path or handle, so whatever DevOpen opened has to be held inside the
        /// COM object itself, and open, read and close calls on one instance depend on their order.
        /// </summary>
        [PreserveSig]
        int DevRead([Out, MarshalAs(UnmanagedType.BStr)] out string dir);
        [PreserveSig]
        int DevClose();
        [PreserveSig]
        int DevCreate([MarshalAs(UnmanagedType.BStr)] string path);
        [PreserveSig]
        int DevDelete([MarshalAs(UnmanagedType.BStr)] string path);
        [PreserveSig]
        int DevRename([MarshalAs(UnmanagedType.BStr)] string oldPath, [MarshalAs(UnmanagedType.BStr)] string newPath);
    }

    [Guid("664291DE-A60E-42F2-89B0-6E0D910E31DE"), ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IDevFile
    {
        [PreserveSig]
        int SetDevAccess(IntPtr dev);
        [PreserveSig]
        int GetDevFileOrDirInfo(out DevFileOrDirInfo info, [MarshalAs(UnmanagedType.BStr)] string filePath);
        [PreserveSig]
        int DevOpen([MarshalAs(UnmanagedType.BStr)] string filePath, emDevFileOperateType fileOPType);
        [PreserveSig]
        int DevTell(out long size);
        [PreserveSig]
        int DevSeek(long offset, emDevFileSeekType devInSeekType);
        /// <summary>
        /// The array is passed as a pointer with no length, and size is passed by reference, so the
        /// callee can change it; callers should use the value after the call rather than the array
        /// length.
        /// </summary>
        [PreserveSig]
        int DevRead([MarshalAs(UnmanagedType.LPArray)] Byte[] buffer, ref int size);
        /// <summary>
        /// Only a pointer reaches native code, so size must not exceed buffer.Length or the callee
        /// reads past the array.
        /// </summary>
        [PreserveSig]
        int DevWrite([MarshalAs(UnmanagedType.LPArray)] Byte[] buffer, int size);
        [PreserveSig]
        int DevClose();
        [PreserveSig]
        int DevDelete([MarshalAs(UnmanagedType.BStr)] string filePath);
        [PreserveSig]
        int DevRename([MarshalAs(UnmanagedType.BStr)] string oldFileName, [MarshalAs(UnmanagedType.BStr)] string newFileName);
    }

    [Guid("85F3F1E3-58DF-4499-A3B6-8DAF5A26EEF5"), ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IDevListen
    {
        /// <summary>
        /// The delegate is turned into a native function pointer, so the caller has to keep a
        /// reference to it for as long as listening runs; otherwise the garbage collector can
        /// reclaim it while native code still calls it.
        /// </summary>
        [PreserveSig]
        int DevStartListen([MarshalAs(UnmanagedType.FunctionPtr)] ConnNotificationCallback connCallback, IntPtr pInReceiver);
        [PreserveSig]
        int DevPair([MarshalAs(UnmanagedType.BStr)] string serialNum);
        [PreserveSig]
        int DevInit([MarshalAs(UnmanagedType.BStr)] string serialNum);
        [PreserveSig]
        int GetDev([MarshalAs(UnmanagedType.BStr)] string serialNum, out IntPtr devAcess);
        [PreserveSig]
        int DevStopListen();
        [PreserveSig]
        int DevEject(IntPtr dev);
        /// <summary>
        /// Unlike the IntPtr device values elsewhere, dev is marshaled as a COM interface pointer
        /// to the managed object.
        /// </summary>
        [PreserveSig]
        int DevCreateAccess(IntPtr pInCon, [MarshalAs(UnmanagedType.Interface)] IBASEDevAccess dev);
    }

    [Guid("43710BF4-1932-4D5B-A3EB-786E7B9CC3C8"), ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPhotoiOS4
    {
        [PreserveSig]
        int Parse([MarshalAs(UnmanagedType.LPArray)] Byte[] photoDatabase, int size);
        [PreserveSig]
        int Write([MarshalAs(UnmanagedType.LPArray)] Byte[] photoDatabase, int size);
        [PreserveSig]
        int GetSize(out int size);
        [PreserveSig]
        int GetMhifCount(out int count);
        [PreserveSig]
        int GetMhifID(int index, out int id);
        [PreserveSig]
        int GetMhifIDVaule(int id, out int type, out int height, out int width, out int heightEx, out int widthEx, out int dataLength, out int blockLength);
        [PreserveSig]
        int GetAlbumCount(out int count);
        [PreserveSig]
        int GetAlbumIDbyIndex(int index, out int id);
        [PreserveSig]
        int GetAlbumInfo(int albumId, out int type, [Out, MarshalAs(UnmanagedType.BStr)] out string name, out int photoCount);
        [PreserveSig]
        int GetAlbumItemID(int albumId, int photoIndex, out int id);
        [PreserveSig]
        int GetPhotosIthmbByID(int id, int correlationId, out int offset, out int dataLength, out int blockLength, out int width, out int height, out int vertical, out int horizontal, [Out, MarshalAs(UnmanagedType.BStr)] out string path);
        [PreserveSig]
        int CreateAlbum([MarshalAs(UnmanagedType.BStr)] string name, int Type, out int ID);
        [PreserveSig]
        int RenameAlbum(int albumId, [MarshalAs(UnmanagedType.BStr)] string Name);
        [PreserveSig]
        int DelAlbum(int albumId);
        [PreserveSig]
        int AddPhotosToAlbum(int albumId, int photoId);
        [PreserveSig]
        int DelPhotosToAlbum(int albumId, int photoId);
        [PreserveSig]
        int BeginAddPhoto(out int id);
        [PreserveSig]
        int AddPhotosIthmbByID(int Id, int CorrelationID, int Offset, int Size, int Size2, int Vertical, int Horizontal, int Height, int Width, int Unknown, [MarshalAs(UnmanagedType.BStr)] string path);
        [PreserveSig]
        int EndAddPhoto(int ID);
        [PreserveSig]
        int DelPhotosByID(int ID);
        [PreserveSig]
        int GetXmlSize(out int Size);
        /// <summary>
        /// GetXml receives a pointer with no length, so the array has to be allocated large enough
        /// before the call; the callee cannot see its bounds.
        /// </summary>
        [PreserveSig]
        int GetXml([MarshalAs(UnmanagedType.LPArray)] Byte[] buffer);
    }

    [Guid("662ABF5B-38B5-4F1F-8977-7FEC7DA2DCB9"), ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISMSs
    {
        [PreserveSig]
        int SetDevAccess(IntPtr dev);
        /// <summary>
        /// filePath has no MarshalAs attribute, and COM interop marshals strings as BSTRs by
        /// default, so it crosses the same way as the marked strings.
        /// </summary>
        [PreserveSig]
        int GetSMSFile(string filePath);
        [PreserveSig]
        int StartSMS();
        /// <summary>
        /// bufferSize carries the capacity because the array crosses as a bare pointer; receiveSize
        /// is passed by reference, so its value after the call can differ from the one sent.
        /// </summary>
        [PreserveSig]
        int RecvData([MarshalAs(UnmanagedType.LPArray)] Byte[] buffer, ref int receiveSize, int bufferSize);
        [PreserveSig]
        int StopSMS();
    }

    /// <summary>
    /// Values are explicit and not contiguous, so a cast from a native int yields a named member
    /// only for 1 or 6.
    /// </summary>
    public enum ListType
    {
        Media = 1,
        AudioBook = 6,
    }
}
