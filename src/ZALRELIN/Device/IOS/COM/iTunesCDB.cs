/*
 * Wraps a native database object inside iMobileDevice.dylib that is reached only through the
 * handle in mp_ptr. The constructor obtains the handle from IOSFactory, and every instance method
 * forwards its arguments plus that handle to the like-named native export. Each returns the native
 * int result unchanged. Release hands the handle back and zeroes it. A caller loads data with
 * Parse, then reads or edits albums, artists, list entries, playlists and media through their pid
 * values, and serializes with WriteSize and Write. Several operations come as a size query
 * followed by a call that fills a caller-supplied byte array.
 */
using System;
using System.Runtime.InteropServices;
namespace ZALRELIN.Device.IOS.COM
{
	/// <summary>
	/// The class neither implements IDisposable nor has a finalizer, so the native object stays
	/// alive until Release is called explicitly.
	/// </summary>
	public class iTunesCDB
	{
        /// <summary>
        /// Opaque native handle, set to IntPtr.Zero by Release; every wrapper passes it as the
        /// first argument, so calls made after Release reach the native side with a zero handle.
        /// </summary>
        private IntPtr mp_ptr;

        public iTunesCDB()
        {
            // The Type given here is the same one Release passes to IOSFactory.ReleaseObj, pairing
            // creation and release for this kind of object.
            this.mp_ptr = IOSFactory.CreateObjectPtr(typeof(iTunesCDB));
        }

        public void Release()
        {
            IOSFactory.ReleaseObj(typeof(iTunesCDB), this.mp_ptr);
            // Zeroing drops the stale address, so a second Release passes IntPtr.Zero to
            // ReleaseObj instead of the freed handle.
            this.mp_ptr = IntPtr.Zero;
        }
        /// <summary>
        /// Each extern loads the dylib from MonoBundle relative to the executable's folder;
        /// ExactSpelling stops the runtime from probing name variants of the entry point.
        /// </summary>
        [DllImport("@executable_path/../MonoBundle/iMobileDevice.dylib", EntryPoint = "PrintfSize", ExactSpelling = true)]
        public static extern int PrintfSize(IntPtr handle, out int size);

        /// <summary>
        /// Size query paired with Printf: size receives a byte count, so a caller can allocate the
        /// array before asking Printf to fill it.
        /// </summary>
        public int PrintfSize(out int size)
        {
            return PrintfSize(this.mp_ptr, out size);
        }

        /// <summary>
        /// buffer is passed as a pointer to the array data with no bound from the marshaller, so
        /// size is the only limit the native side sees and should be no larger than buffer.Length.
        /// </summary>
        [DllImport("@executable_path/../MonoBundle/iMobileDevice.dylib", EntryPoint = "Printf", ExactSpelling = true)]
        public static extern int Printf(IntPtr handle, [MarshalAs(UnmanagedType.LPArray)] byte[] buffer, int size);

        public int Printf(byte[] buffer, int size)
        {
            return Printf(this.mp_ptr, buffer, size);
        }

        /// <summary>
        /// SizeParamIndex = 2 names the size parameter (counting handle as index 0) as the array
        /// length for the marshaller.
        /// </summary>
        [DllImport("@executable_path/../MonoBundle/iMobileDevice.dylib", EntryPoint = "Parse", ExactSpelling = true)]
        public static extern int Parse(IntPtr handle, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] byte[] buffer, int size, iTunesCDBVersion cdbVersion, int itunescdb);

        /// <summary>
        /// Parses size bytes of buffer using the layout selected by cdbVersion; the query and edit
        /// methods then work on what this call loaded.
        /// </summary>
        public int Parse(byte[] buffer, int size, iTunesCDBVersion cdbVersion, int itunescdb)
        {
            return Parse(this.mp_ptr, buffer, size, cdbVersion, itunescdb);
        }

        [DllImport("@executable_path/../MonoBundle/iMobileDevice.dylib", EntryPoint = "WriteSize", ExactSpelling = true)]
        public static extern int WriteSize(IntPtr handle, [MarshalAs(UnmanagedType.BStr)] string uniqueDeviceId, HashVersion hashVersion, out int size);

        public int WriteSize(string uniqueDeviceId, HashVersion hashVersion, out int size)
        {
            return WriteSize(this.mp_ptr, uniqueDeviceId, hashVersion, out size);
        }

        [DllImport("@executable_path/../MonoBundle/iMobileDevice.dylib", EntryPoint = "Write", ExactSpelling = true)]
        public static extern int Write(IntPtr handle, HashVersion hashVersion, [MarshalAs(UnmanagedType.LPArray)] byte[] buffer, int size);

        /// <summary>
        /// No device id is passed here; it reaches the native object only through WriteSize, so the
        /// WriteSize call with the same hashVersion goes first and its size bounds buffer.
        /// </summary>
        public int Write(HashVersion hashVersion, byte[] buffer, int size)
        {
            return Write(this.mp_ptr, hashVersion, buffer, size);
        }

        #region 专辑操作
        [DllImport("@executable_path/../MonoBundle/iMobileDevice.dylib", EntryPoint = "AddAlbumList", ExactSpelling = true)]
        public static extern int AddAlbumList(IntPtr handle, long pid, int kind, int artwork_starus, long artworkItemId);

        /// <summary>
        /// pid identifies the album entry and artworkItemId the artwork item linked to it; kind and
        /// artwork_starus are forwarded as-is.
        /// </summary>
        public int AddAlbumList(long pid, int kind, int artwork_starus, long artworkItemId)
        {
            return AddAlbumList(this.mp_ptr, pid, kind, artwork_starus, artworkItemId);
        }


        [DllImport("@executable_path/../MonoBundle/iMobileDevice.dylib", EntryPoint = "AddAlbumListName", ExactSpelling = true)]
        public static extern int AddAlbumListName(IntPtr handle, long pid, int type, [MarshalAs(UnmanagedType.BStr)] string name);

        /// <summary>
        /// Sets a name on album pid; type is forwarded unchanged to the native side.
        /// </summary>
        public int AddAlbumListName(long pid, int type, string name)
        {
            return AddAlbumListName(this.mp_ptr, pid, type, name);
        }


        [DllImport("@executable_path/../MonoBundle/iMobileDevice.dylib", EntryPoint = "DelAlbumList", ExactSpelling = true)]
        public static extern int DelAlbumList(IntPtr handle, long pid);

        public int DelAlbumList(long pid)
        {
            return DelAlbumList(this.mp_ptr, pid);
        }


        [DllImport("@executable_path/../MonoBundle/iMobileDevice.dylib", EntryPoint = "AddArtistList", ExactSpelling = true)]
        public static extern int AddArtistList(IntPtr handle, long pid);

        public int AddArtistList(long pid)
        {
            return AddArtistList(this.mp_ptr, pid);
        }


        [DllImport("@executable_path/../MonoBundle/iMobileDevice.dylib", EntryPoint = "AddArtistListName", ExactSpelling = true)]
        public static extern int AddArtistListName(IntPtr handle, long pid, [MarshalAs(UnmanagedType.BStr)] string name);

        /// <summary>
        /// Artist entries mirror the album calls but take no kind or artwork values, only pid and,
        /// for the name, a string.
        /// </summary>
        public int AddArtistListName(long pid, string name)
        {
            return AddArtistListName(this.mp_ptr, pid, name);
        }


        [DllImport("@executable_path/../MonoBundle/iMobileDevice.dylib", EntryPoint = "DelArtistList", ExactSpelling = true)]
        public static extern int DelArtistList(IntPtr handle, long pid);

        public int DelArtistList(long pid)
        {
            return DelArtistList(this.mp_ptr, pid);
        }



        #endregion 专辑操作

        #region mhit list操作
        [DllImport("@executable_path/../MonoBundle/iMobileDevice.dylib", EntryPoint = "AddList", ExactSpelling = true)]
        public static extern int AddList(IntPtr handle, long pid, ListType nodeType, UInt32 foucc, int extensionId, int modifiedTime, int size, int length, int trackNumber, int year, int bitRate, int sampleRate, int dataAdded, int hasArtWork, int codingType, int movieFileFlag, int category, int dateReleased, int ArtworkID, int ArtworkSize);

        /// <summary>
        /// Adds one list entry of kind nodeType under pid with seventeen further values; all are
        /// positional and almost all int, so a swapped pair still compiles, and the order must
        /// match the native export exactly.
        /// </summary>
        public int AddList(long pid, ListType nodeType, UInt32 foucc, int extensionId, int modifiedTime, int size, int length, int trackNumber, int year, int bitRate, int sampleRate, int dataAdded, int hasArtWork, int codingType, int movieFileFlag, int category, int dateReleased, int ArtworkID, int ArtworkSize)
        {
            return AddList(this.mp_ptr, pid, nodeType, foucc, extensionId, modifiedTime, size, length, trackNumber, year, bitRate, sampleRate, dataAdded, hasArtWork, codingType, movieFileFlag, category, dateReleased, ArtworkID, ArtworkSize);
        }


        [DllImport("@executable_path/../MonoBundle/iMobileDevice.dylib", EntryPoint = "EditListName", ExactSpelling = true)]
        public static extern int EditListName(IntPtr handle, long pid, ListType nodeType, int type, [MarshalAs(UnmanagedType.BStr)] string name);

        /// <summary>
        /// Same signature as AddListName; the two differ only in which native export they reach.
        /// </summary>
        public int EditListName(long pid, ListType nodeType, int type, string name)
        {
            return EditListName(this.mp_ptr, pid, nodeType, type, name);
        }


        [DllImport("@executable_path/../MonoBundle/iMobileDevice.dylib", EntryPoint = "AddListName", ExactSpelling = true)]
        public static extern int AddListName(IntPtr handle, long pid, ListType nodeType, int type, [MarshalAs(UnmanagedType.BStr)] string name);

        public int AddListName(long pid, ListType nodeType, int type, string name)
        {
            return AddListName(this.mp_ptr, pid, nodeType, type, name);
        }


        [DllImport("@executable_path/../MonoBundle/iMobileDevice.dylib", EntryPoint = "DelList", ExactSpelling = true)]
        public static extern int DelList(IntPtr handle, long pid, ListType nodeType);

        /// <summary>
        /// Unlike the album and artist deletes, this one also takes nodeType alongside pid.
        /// </summary>
        public int DelList(long pid, ListType nodeType)
        {
            return DelList(this.mp_ptr, pid, nodeType);
        }
        #endregion mhit list操作


        #region 播放列表操作
        [DllImport("@executable_path/../MonoBundle/iMobileDevice.dylib", EntryPoint = "GetDefaultPlayListPid", ExactSpelling = true)]
        public static extern int GetDefaultPlayListPid(IntPtr handle, out long pid);

        /// <summary>
        /// pid receives the default playlist's identifier; the int return is the native status, not
        /// the pid.
        /// </summary>
        public int GetDefaultPlayListPid(out long pid)
        {
            return GetDefaultPlayListPid(this.mp_ptr, out pid);
        }


        [DllImport("@executable_path/../MonoBundle/iMobileDevice.dylib", EntryPoint = "GetPlayListCount", ExactSpelling = true)]
        public static extern int GetPlayListCount(IntPtr handle, out int size);

        public int GetPlayListCount(out int size)
        {
            return GetPlayListCount(this.mp_ptr, out size);
        }


        [DllImport("@executable_path/../MonoBundle/iMobileDevice.dylib", EntryPoint = "GetPlayListPid", ExactSpelling = true)]
        public static extern int GetPlayListPid(IntPtr handle, int index, out long pid);

        /// <summary>
        /// Together with GetPlayListCount this enumerates playlists by position, turning an index
        /// into the pid that the other playlist methods take.
        /// </summary>
        public int GetPlayListPid(int index, out long pid)
        {
            return GetPlayListPid(this.mp_ptr, index, out pid);
        }


        /// <summary>
        /// name is a ref BSTR, so the native side can replace the string and the new value is
        /// marshalled back; the eleven other outputs are plain out values.
        /// </summary>
        [DllImport("@executable_path/../MonoBundle/iMobileDevice.dylib", EntryPoint = "GetPlayList", ExactSpelling = true)]
        public static extern int GetPlayList(IntPtr handle, long pid, out int isMasterPlaylistflag, out int listSortOrder, out int podcastFlag, out int groupFlag, out long parent_pid, out int timeStamp1, out int distinguished, out int isUserFlag, out int timeStamp2, [MarshalAs(UnmanagedType.BStr)] ref string name, out int itemCount, out int issmart);

        /// <summary>
        /// Because name is ref, C# requires it to be assigned before the call, unlike the out
        /// parameters.
        /// </summary>
        public int GetPlayList(long pid, out int isMasterPlaylistflag, out int listSortOrder, out int podcastFlag, out int groupFlag, out long parent_pid, out int timeStamp1, out int distinguished, out int isUserFlag, out int timeStamp2, ref string name, out int itemCount, out int issmart)
        {
            return GetPlayList(this.mp_ptr, pid, out isMasterPlaylistflag, out listSortOrder, out podcastFlag, out groupFlag, out parent_pid, out timeStamp1, out distinguished, out isUserFlag, out timeStamp2, ref name, out itemCount, out issmart);
        }


        [DllImport("@executable_path/../MonoBundle/iMobileDevice.dylib", EntryPoint = "EditPlayListName", ExactSpelling = true)]
        public static extern int EditPlayListName(IntPtr handle, long pid, [MarshalAs(UnmanagedType.BStr)] string name);

        public int EditPlayListName(long pid, string name)
        {
            return EditPlayListName(this.mp_ptr, pid, name);
        }


        [DllImport("@executable_path/../MonoBundle/iMobileDevice.dylib", EntryPoint = "GetPlayListItemCount", ExactSpelling = true)]
        public static extern int GetPlayListItemCount(IntPtr handle, long pid, out int count);

        public int GetPlayListItemCount(long pid, out int count)
        {
            return GetPlayListItemCount(this.mp_ptr, pid, out count);
        }


        [DllImport("@executable_path/../MonoBundle/iMobileDevice.dylib", EntryPoint = "GetPlayListItem", ExactSpelling = true)]
        public static extern int GetPlayListItem(IntPtr handle, long pid, int index, out long item_pid);

        /// <summary>
        /// Items of playlist pid are reached by position: GetPlayListItemCount yields count, and
        /// this call maps an index to item_pid.
        /// </summary>
        public int GetPlayListItem(long pid, int index, out long item_pid)
        {
            return GetPlayListItem(this.mp_ptr, pid, index, out item_pid);
        }


        [DllImport("@executable_path/../MonoBundle/iMobileDevice.dylib", EntryPoint = "AddPlayList", ExactSpelling = true)]
        public static extern int AddPlayList(IntPtr handle, long pid, int isMasterPlaylistflag, int listSortOrder, int podcastFlag, int groupFlag, long parent_pid, int timeStamp1, int distinguished, int isUserFlag, int timeStamp2, [MarshalAs(UnmanagedType.BStr)] string name);

        /// <summary>
        /// Takes the same fields GetPlayList returns, minus itemCount and issmart, in the same
        /// order.
        /// </summary>
        public int AddPlayList(long pid, int isMasterPlaylistflag, int listSortOrder, int podcastFlag, int groupFlag, long parent_pid, int timeStamp1, int distinguished, int isUserFlag, int timeStamp2, string name)
        {
            return AddPlayList(this.mp_ptr, pid, isMasterPlaylistflag, listSortOrder, podcastFlag, groupFlag, parent_pid, timeStamp1, distinguished, isUserFlag, timeStamp2, name);
        }


        [DllImport("@executable_path/../MonoBundle/iMobileDevice.dylib", EntryPoint = "DelPlayList", ExactSpelling = true)]
        public static extern int DelPlayList(IntPtr handle, long pid);

        public int DelPlayList(long pid)
        {
            return DelPlayList(this.mp_ptr, pid);
        }


        [DllImport("@executable_path/../MonoBundle/iMobileDevice.dylib", EntryPoint = "AddPlayListItem", ExactSpelling = true)]
        public static extern int AddPlayListItem(IntPtr handle, long pid, long itemId);

        /// <summary>
        /// Links item itemId into playlist pid; DelPlayListItem takes the same pair to remove the
        /// link.
        /// </summary>
        public int AddPlayListItem(long pid, long itemId)
        {
            return AddPlayListItem(this.mp_ptr, pid, itemId);
        }


        [DllImport("@executable_path/../MonoBundle/iMobileDevice.dylib", EntryPoint = "DelPlayListItem", ExactSpelling = true)]
        public static extern int DelPlayListItem(IntPtr handle, long pid, long itemId);

        public int DelPlayListItem(long pid, long itemId)
        {
            return DelPlayListItem(this.mp_ptr, pid, itemId);
        }

        #endregion 播放列表操作


        #region CBK操作
        [DllImport("@executable_path/../MonoBundle/iMobileDevice.dylib", EntryPoint = "GetCBKSize", ExactSpelling = true)]
        public static extern int GetCBKSize(IntPtr handle, [MarshalAs(UnmanagedType.LPArray)] byte[] buffer, int length, [MarshalAs(UnmanagedType.BStr)] string uniqueDevId, out int size, int HashVersion);

        /// <summary>
        /// Takes the database bytes bounded by length, the device id and a hash version, and
        /// reports in size how many bytes GetCBK will produce; HashVersion is a plain int here,
        /// unlike the HashVersion enum used by WriteSize and Write, so an enum value must be cast.
        /// </summary>
        public int GetCBKSize(byte[] buffer, int length, string uniqueDevId, out int size, int HashVersion)
        {
            return GetCBKSize(this.mp_ptr, buffer, length, uniqueDevId, out size, HashVersion);
        }


        [DllImport("@executable_path/../MonoBundle/iMobileDevice.dylib", EntryPoint = "GetCBK", ExactSpelling = true)]
        public static extern int GetCBK(IntPtr handle, [MarshalAs(UnmanagedType.LPArray)] byte[] buffer, int length);

        /// <summary>
        /// Fills buffer with the CBK data sized by GetCBKSize; length is the only bound the native
        /// side receives.
        /// </summary>
        public int GetCBK(byte[] buffer, int length)
        {
            return GetCBK(this.mp_ptr, buffer, length);
        }
        #endregion CBK操作


        #region Media操作
        [DllImport("@executable_path/../MonoBundle/iMobileDevice.dylib", EntryPoint = "GetMediaTypeCount", ExactSpelling = true)]
        public static extern int GetMediaTypeCount(IntPtr handle, int MediaType);

        /// <summary>
        /// The count comes back directly as the int result rather than through an out parameter, as
        /// does GetMediaCounts.
        /// </summary>
        public int GetMediaTypeCount(int MediaType)
        {
            return GetMediaTypeCount(this.mp_ptr, MediaType);
        }


        [DllImport("@executable_path/../MonoBundle/iMobileDevice.dylib", EntryPoint = "GetMediaCounts", ExactSpelling = true)]
        public static extern int GetMediaCounts(IntPtr handle);

        public int GetMediaCounts()
        {
            return GetMediaCounts(this.mp_ptr);
        }


        [DllImport("@executable_path/../MonoBundle/iMobileDevice.dylib", EntryPoint = "GetMediaTrack", ExactSpelling = true)]
        public static extern int GetMediaTrack(IntPtr handle, int nIndex, out MEIDA mhod_track, [MarshalAs(UnmanagedType.BStr)] out string strother);

        /// <summary>
        /// mhod_track is a struct filled by the native side, and strother is an out BSTR that the
        /// marshaller converts to a managed string and then frees.
        /// </summary>
        public int GetMediaTrack(int nIndex, out MEIDA mhod_track, out string strother)
        {
            return GetMediaTrack(this.mp_ptr, nIndex, out mhod_track, out strother);
        }
        [DllImport("@executable_path/../MonoBundle/iMobileDevice.dylib", EntryPoint = "GetAblumArtworkpid", ExactSpelling = true)]
        public static extern int GetAblumArtworkpid(IntPtr handle, long id2, out long artworkpid);

        /// <summary>
        /// Looks up the artwork pid linked to id2 and returns it through artworkpid.
        /// </summary>
        public int GetAblumArtworkpid(long id2, out long artworkpid)
        {
            return GetAblumArtworkpid(this.mp_ptr, id2, out artworkpid);
        }



        [DllImport("@executable_path/../MonoBundle/iMobileDevice.dylib", EntryPoint = "ModifyMediaPlayOrder", ExactSpelling = true)]
        public static extern int ModifyMediaPlayOrder(IntPtr handle, long pid, int nType, [MarshalAs(UnmanagedType.LPArray)] byte[] buffer);

        /// <summary>
        /// buffer goes as a raw pointer with no length argument, so how many bytes are read is
        /// decided on the native side for the given nType.
        /// </summary>
        public int ModifyMediaPlayOrder(long pid, int nType, byte[] buffer)
        {
            return ModifyMediaPlayOrder(this.mp_ptr, pid, nType, buffer);
        }


        [DllImport("@executable_path/../MonoBundle/iMobileDevice.dylib", EntryPoint = "GetSmartCriteria", ExactSpelling = true)]
        public static extern int GetSmartCriteria(IntPtr handle, long pid, int IsSmart, [MarshalAs(UnmanagedType.BStr)] out string SmartCriteria);

        /// <summary>
        /// SmartCriteria comes back as an out BSTR, converted to a managed string by the
        /// marshaller.
        /// </summary>
        public int GetSmartCriteria(long pid, int IsSmart, out string SmartCriteria)
        {
            return GetSmartCriteria(this.mp_ptr, pid, IsSmart, out SmartCriteria);
        }
        #endregion Media操作
    }
}
