/*
 * Declares the managed view of a native COM object that parses, edits and serializes a CDB
 * database of lists, albums, artists, playlists and playlist items, all addressed by 64-bit pid.
 * Because it is IUnknown-based, methods map to vtable slots in declaration order, so reordering,
 * adding or removing a member misroutes every later call. PreserveSig makes each method return its
 * native int instead of throwing, leaving status checks to the caller. Output appears paired as
 * size then fill: PrintfSize, WriteSize and GetCBKSize report a size ahead of Printf, Write and
 * GetCBK.
 */
using System;
using System.Runtime.InteropServices;

namespace ZALRELIN.Device.IOS.Interop
{
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("279297D7-16A7-4C1E-AE13-139073D93F5D")]
    internal interface iTunesCDB
    {
        [PreserveSig]
        int PrintfSize(out int size);

        /// <summary>
        /// The byte array is blittable, so the marshaler pins it and native writes land in the
        /// caller's array; SizeParamIndex 1 ties its length to size.
        /// </summary>
        [PreserveSig]
        int Printf([MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] byte[] buffer, int size);

        [PreserveSig]
        int Parse([MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] byte[] buffer, int size, iTunesCDBVersion cdbVersion, int itunescdb);

        /// <summary>
        /// uniqueDeviceId has no MarshalAs yet still goes as a BSTR, the default for strings in COM
        /// interface methods. hashVersion is the enum here, whereas Write's hashVersion is a plain
        /// int and needs a cast.
        /// </summary>
        [PreserveSig]
        int WriteSize(string uniqueDeviceId, HashVersion hashVersion, out int size);

        [PreserveSig]
        int Write(int hashVersion, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] byte[] buffer, int size);

        [PreserveSig]
        int AddAlbumList(long pid, int kind, int artwork_starus, long artworkItemId);

        [PreserveSig]
        int AddAlbumListName(long pid, int type, [MarshalAs(UnmanagedType.BStr)] string name);

        [PreserveSig]
        int DelAlbumList(long pid);

        [PreserveSig]
        int AddArtistList(long pid);

        [PreserveSig]
        int AddArtistListName(long pid, [MarshalAs(UnmanagedType.BStr)] string name);

        [PreserveSig]
        int DelArtistList(long pid);

        [PreserveSig]
        int AddList(long pid, ListType nodeType, int extension, int extensionId, int modifiedTime, int size, int length, int trackNumber, int year, int bitRate, int sampleRate, int dataAdded, int hasArtWork, int codingType, int movieFileFlag, int category, int dateReleased, int ArtworkID, int ArtworkSize);

        [PreserveSig]
        int EditListName(long pid, ListType nodeType, int type, [MarshalAs(UnmanagedType.BStr)] string name);

        [PreserveSig]
        int AddListName(long pid, ListType nodeType, int type, [MarshalAs(UnmanagedType.BStr)] string name);

        [PreserveSig]
        int DelList(long pid, ListType nodeType);

        [PreserveSig]
        int GetDefaultPlayListPid(out long pid);

        [PreserveSig]
        int GetPlayListCount(out int size);

        [PreserveSig]
        int GetPlayListPid(int index, out long pid);

        /// <summary>
        /// name travels as an in/out BSTR, so the native side may replace it; every other value
        /// arrives through out parameters.
        /// </summary>
        [PreserveSig]
        int GetPlayList(long pid, out int isMasterPlaylistflag, out int listSortOrder, out int podcastFlag, out int groupFlag, out long parent_pid, out int timeStamp1, out int distinguished, out int isUserFlag, out int timeStamp2, ref string name, out int itemCount, out int issmart);

        [PreserveSig]
        int EditPlayListName(long pid, [MarshalAs(UnmanagedType.BStr)] string name);

        [PreserveSig]
        int GetPlayListItemCount(long pid, out int count);

        [PreserveSig]
        int GetPlayListItem(long pid, int index, out long item_pid);

        [PreserveSig]
        int AddPlayList(long pid, int isMasterPlaylistflag, int IsSmart, int listSortOrder, int podcastFlag, int groupFlag, long parent_pid, int timeStamp1, int distinguished, int isUserFlag, int timeStamp2, [MarshalAs(UnmanagedType.BStr)] string name);

        [PreserveSig]
        int DelPlayList(long pid);

        [PreserveSig]
        int AddPlayListItem(long pid, long itemId);

        [PreserveSig]
        int DelPlayListItem(long pid, long itemId);

        [PreserveSig]
        int GetCBKSize([MarshalAs(UnmanagedType.LPArray)] byte[] buffer, int length, string uniqueDevId, out int size, int HashVersion);

        [PreserveSig]
        int GetCBK([MarshalAs(UnmanagedType.LPArray)] byte[] buffer, int length);

        /// <summary>
        /// These two take no out parameter, so whatever they report comes back as the raw int
        /// return.
        /// </summary>
        [PreserveSig]
        int GetMediaTypeCount(int MediaType);

        [PreserveSig]
        int GetMediaCounts();

        [PreserveSig]
        int GetMediaTrack(int nIndex, out MEDIA mhod_track, out string strother);

        [PreserveSig]
        int GetAblumArtworkpid(long id2, out long artworkpid);

        [PreserveSig]
        int ModifyMediaPlayOrder(long pid, int nType, [MarshalAs(UnmanagedType.LPArray)] byte[] buffer);

        [PreserveSig]
        int GetSmartCriteria(long pid, int IsSmart, out string SmartCriteria);

        [PreserveSig]
        int CreateNewiTunesCDB(iTunesCDBVersion iOSiPod, DevType ntype);

        [PreserveSig]
        int GetMediaTrackByPid(long pid, out MEDIA track);

        [PreserveSig]
        int EditMediaHeadTag(long pid, ListType NodeType, int nType, long newInfo);
    }
}
