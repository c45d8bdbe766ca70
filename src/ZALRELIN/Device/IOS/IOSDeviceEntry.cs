/*
 * Gives the iOS device, its playlist items and its photo album a data-object model in which each
 * type keeps its values in a PropData record and loads through sessions. LoadData methods build a
 * session tree with GetLoadDataSession and run it on the album's photo library. The device session
 * groups a property refresh with the playlist's per-item sessions. DataItem9 allocates its
 * on-device path lazily when it is exported or imported. UserSettings turns a deserialized
 * asset-metrics property list into Meta counters of item count and physical size.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using ZALRELIN.Device.IOS.DeviceDB;
using ZALRELIN.Device.IOS.Media;
using ZALRELIN.Device.IOS.Connection;

namespace ZALRELIN.Device.IOS
{
    partial class IOSDevice : DataObject<DeviceEntryData>, IDeviceEntry, IDataObject, IProductInfo, IChangeNotifier, IDataLoader, IPropertyHolder
    {
        /// <summary>
        /// Read by LoadData for its library and by AlbumID as a fallback id.
        /// </summary>
        private PhotoAlbum _album;
        private IOSPlaylist _playlists;
        internal int _PropVersion;

        protected override void OnChanged(ChangeType type)
        {
            base.OnChanged(type);
            // Once the entry reports Disconnected, its playlist items are cleared, so stale items
            // are not served after the device leaves.
            if (base.Status == DeviceStatus.Disconnected)
                this._playlists.Clear();
        }

        public ISession LoadData(LoadFilter filter, object owner)
        {
            // The session is built first and then run on the album's library, and it is returned
            // to the caller to track.
            Session session = GetLoadDataSession(filter, owner);
            this._album.Library.Execute(session);
            return session;
        }

        internal Session GetLoadDataSession(LoadFilter filter, object owner)
        {
            GroupDataSession session = new GroupDataSession(null, SessionOwner.Default);
            // The property-refresh session is added only while the entry's data is changing; the
            // playlist session is always added.
            if (base.DataChanging)
                session.Add(new UpdatingPropDataSession(this, filter, owner));
            session.Add(this._playlists.GetLoadDataSession(null, filter, owner));
            return session;
        }

        public PhotoAlbum Album { get { return this._album; } }

        public string ProductType
        {
            get { return base.PropData.Udid; }
            set
            {
                // Trailing semicolons are trimmed before the value is stored, so "abc;;" is saved
                // as "abc". Null and empty values are stored as they are.
                if (!String.IsNullOrEmpty(value))
                    value = value.TrimEnd(';');
                base.PropData.Udid = value;
            }
        }

        public string ModelNumber { get { return base.PropData.SerialNumber; } set { base.PropData.SerialNumber = value; } }
        public DateTime LastSyncDate { get { return base.PropData.DateLastConnected; } set { base.PropData.DateLastConnected = value; } }
        string IProductInfo.ProductId { get { return this.ProductId.ToString(CultureInfo.InvariantCulture); } }

        public int AlbumID
        {
            get
            {
                int albumId = base.PropData.AlbumID;
                // A negative stored id means none was set, so the attached album's id is used
                // instead. For example, a stored -1 with album id 7 yields 7; with no album, -1 is
                // returned.
                if (albumId < 0 && this._album != null)
                    return this._album.AlbumID;
                return albumId;
            }
            set { base.PropData.AlbumID = value; }
        }

        IDataItemList IDeviceEntry.Playlists { get { return this._playlists; } }
        internal IOSPlaylist Playlists { get { return this._playlists; } }
    }

    class DataItem9 : DataObject<DataItemData>, IDataItem, IDataObject, IStreamProvider, IFileInfo, IMediaInfo, IChangeNotifier, IPropertyHolder, IKeyed, IDataLoader
    {
        /// <summary>
        /// The owning device entry, through which the item reaches its library, its connection and
        /// the playlist it belongs to.
        /// </summary>
        private IOSDevice _owner;

        public DataItem9(IOSDevice owner)
        {
            this._owner = owner;
        }

        public DataItem9(IOSDevice owner, string fileName, string path, string text, ZALRELIN.Device.MediaType mediaType) : this(owner)
        {
            this.PropData.Init(fileName, path, text, mediaType);
        }

        public DataItem9(IOSDevice owner, string filePath) : this(owner)
        {
            this.PropData.Init(filePath);
        }

        public void CopyFrom(object source)
        {
            // Only the descriptive fields are copied. The id, path and full path are kept, and a
            // source that is not an IDataItem is ignored without error.
            IDataItem other = source as IDataItem;
            if (other != null)
            {
                base.PropData.fileName = other.FileName;
                base.PropData.mediaType = other.MediaType;
                base.PropData.text = other.Text;
                base.PropData.extension = other.Extension;
                base.PropData.fileSize = other.Size;
                base.PropData.createTime = other.CreateTime;
                base.PropData.modifiedTime = other.ModifiedTime;
            }
        }

        public ISession LoadData(LoadFilter filter, object owner)
        {
            // Runs the per-item load session on the owner's album library and returns it for
            // tracking.
            Session session = GetLoadDataSession(filter, owner);
            this._owner.Album.Library.Execute(session);
            return session;
        }

        internal Session GetLoadDataSession(LoadFilter filter, object owner)
        {
            return new DataItemLoadSession(this, filter, owner);
        }

        public Stream OpenStream(StreamAccess access, FileOptions options)
        {
            // Opens through Path, which never allocates, unlike Export and Import, which allocate
            // a location first if none exists yet.
            return new StreamAccessSession(this.Path).Open(access, options);
        }

        public ISession Export(IDataTarget target, ISessionListener listener, object owner)
        {
            // GetPath(true) gives a never-placed item a device location before the export session
            // opens.
            return new StreamAccessSession(this.GetPath(true)).Open(target, listener, owner);
        }

        public ISession Import(IDataSource source, ISessionListener listener, object owner)
        {
            return new StreamAccessSession(this.GetPath(true)).Open(source, listener, owner);
        }

        public ISession ExportThumbnail(IDataTarget target, System.Drawing.Size size, ISessionListener listener, object owner)
        {
            return new StreamAccessSession(base.PropData.ThumbnailPath).Open(target, size, listener, owner);
        }

        public ISession ImportThumbnail(IDataSource source, ISessionListener listener, object owner)
        {
            // Every call throws NotSupportedException.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns the stored full path. Only when that is empty and create is true does it
        /// allocate a new path and record both the id and the full path, so later calls return the
        /// same location.
        /// </summary>
        private string GetPath(bool create)
        {
            string path = base.PropData.FullPath;
            if (string.IsNullOrEmpty(path))
            {
                if (create)
                {
                    string fileName = base.PropData.fileName;
                    if (string.IsNullOrEmpty(fileName))
                    {
                        // An item without a name gets an upper-case GUID string, which is also
                        // written back to PropData as its file name.
                        fileName = Guid.NewGuid().ToString().ToUpper();
                        base.PropData.fileName = fileName;
                    }
                    string id;
                    // Custom entries and connections at major version 6 or above use the
                    // allocation overload without the item; older versions pass the item as well.
                    // Both overloads also fill the preview and thumbnail paths.
                    if (this._owner.Kind == DeviceEntryKind.Custom || this._owner.Album.Library.Device.Connection.Info.Version.Major >= 6)
                        path = DevicePathHelper.AllocatePath(this._owner.Album.Library.Device.Connection, this._owner, fileName, out id, out base.PropData.PreviewPath, out base.PropData.ThumbnailPath);
                    else
                        path = DevicePathHelper.AllocatePath(this._owner.Album.Library.Device.Connection, this._owner, this, fileName, out id, out base.PropData.PreviewPath, out base.PropData.ThumbnailPath);
                    // The allocated id is stored as the item's path and becomes what PermanentId
                    // returns.
                    base.PropData.path = id;
                    base.PropData.FullPath = path;
                }
            }
            return path;
        }

        public IOSDevice Owner { get { return this._owner; } }

        /// <summary>
        /// A linear search of the owner's playlist; the result is -1 semantics of IndexOf when the
        /// item is not in it.
        /// </summary>
        public int Index { get { return this._owner.Playlists.IndexOf((IDataItem)this); } }

        public long Length
        {
            get
            {
                // Any failure reading the file is reported as length 0, just like a missing path
                // or a file that does not exist.
                try
                {
                    string path = this.Path;
                    if (!string.IsNullOrEmpty(path))
                    {
                        FileInfo info = new FileInfo(path);
                        if (info.Exists)
                            return info.Length;
                    }
                    return 0;
                }
                catch (Exception)
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Reading Path never allocates a location, so it stays null or empty for an item that was
        /// never exported or imported.
        /// </summary>
        public string Path { get { return this.GetPath(false); } }
        public string PreviewPath { get { return base.PropData.PreviewPath; } }
        public string ThumbnailPath { get { return base.PropData.ThumbnailPath; } }
        public string SourcePath { get { return base.PropData.SourcePath; } }
        public string MimeType { get { return base.PropData.mimeType; } }
        public int Id { get { return base.PropData.id; } set { base.PropData.id = value; } }
        object IKeyed.Id { get { return base.PropData.id; } }
        public string Extension { get { return base.PropData.extension; } set { base.PropData.extension = value; } }
        public string FileName { get { return base.PropData.fileName; } set { base.PropData.fileName = value; } }

        public string PermanentId
        {
            get
            {
                // This calls GetPath without allocation, so the value returned is whatever id
                // GetPath(true) stored earlier, or empty if none was stored.
                if (string.IsNullOrEmpty(PropData.path))
                    this.GetPath(false);
                return base.PropData.path;
            }
            set { base.PropData.path = value; }
        }

        public AccessMode AccessMode { get { return AccessMode.ReadWrite; } }
        public SizeCategory SizeCategory { get { return SizeCategory.Small; } }
        public string Text { get { return PropData.text; } set { base.PropData.text = value; } }
        public MediaType MediaType { get { return base.PropData.mediaType; } }
        /// <summary>
        /// Every media type except Folder counts as a file.
        /// </summary>
        public bool IsFile { get { return this.MediaType != MediaType.Folder; } }

        public long Size { get { return base.PropData.fileSize; } }
        public DateTime CreateTime { get { return base.PropData.createTime; } }
        public DateTime ModifiedTime { get { return base.PropData.modifiedTime; } }
    }

    class IOSPlaylist : DataItemList<DataItem9, IDataItem>, IDataItemList, System.Collections.ICollection, System.Collections.IEnumerable, IListModeProvider, IRefreshable, ISyncable, IChangeHintProvider
    {
        private IOSDevice _owner;
        /// <summary>
        /// Set only from inside the assembly and exposed through SyncState.
        /// </summary>
        private SyncStatus _SyncState;
        public IOSPlaylist(IOSDevice owner) { this._owner = owner; }

        IDataItem IDataItemList.Add(string fileName, string path, string text, ZALRELIN.Device.MediaType mediaType)
        {
            return Add(fileName, path, text, mediaType);
        }

        public DataItem9 Add(string fileName, string path, string text, ZALRELIN.Device.MediaType mediaType)
        {
            // The new item is created against this list's owner and appended before it is
            // returned.
            DataItem9 item = new DataItem9(this._owner, fileName, path, text, mediaType);
            this.Add(item);
            return item;
        }

        public ISession Refresh(ISessionListener listener, object owner)
        {
            // Starts the refresh right away and returns the running session.
            AssistantTaskSession session = new AssistantTaskSession(this, false, listener, owner);
            session.Start();
            return session;
        }

        public ISession LoadData(ISessionListener listener, object owner) { return LoadData(listener, null, owner); }

        public ISession LoadData(ISessionListener listener, LoadFilter filter, object owner)
        {
            Session session = GetLoadDataSession(listener, filter, owner);
            this._owner.Album.Library.Execute(session);
            return session;
        }

        internal Session GetLoadDataSession(ISessionListener listener, LoadFilter filter, object owner)
        {
            GroupDataSession session = new GroupDataSession(listener, owner);
            DataItem9 item;
            // Only the items reported by GetChanges get a load session, so an unchanged list
            // produces an empty group.
            DataItem9[] changes = base.GetChanges();
            for (int i = 0; i < changes.Length; i++)
            {
                item = changes[i];
                session.Add(item.GetLoadDataSession(filter, owner));
            }
            return session;
        }

        public IDataItem GetDataItem(object key)
        {
            // A linear scan comparing ids with object.Equals. Because Id boxes an int, a key of 5L
            // does not match an item whose id is 5.
            foreach (IDataItem item in (IEnumerable<IDataItem>)this)
                if (object.Equals(((IKeyed)item).Id, key))
                    return item;
            return null;
        }

        public IOSDevice Owner { get { return this._owner; } }
        public ListMode ListMode { get { return ListMode.Normal; } }
        public SyncStatus SyncState { get { return this._SyncState; } internal set { this._SyncState = value; } }

        public ChangeHint PropChange
        {
            get
            {
                if (this._owner != null)
                {
                    // Reports ScanningDevice while the connection auto-scans the device, and None
                    // otherwise or when there is no owner.
                    if (this._owner.Album.Library.Device.Connection.Info.AutoScanDevice)
                        return ChangeHint.ScanningDevice;
                }
                return ChangeHint.None;
            }
        }

        void IDataItemList.Clear() { base.Clear(); }
        bool IDataItemList.Remove(IDataItem item) { return base.Remove(item); }
        void IDataItemList.RemoveAt(int index) { base.RemoveAt(index); }
        IDataItem IDataItemList.this[int index] { get { return base[index]; } }
        int ISyncable.SyncVersion { get { return base.SyncVersion; } }
    }

    class PhotoAlbum : DataObject<PhotoAlbumData>, IPhotoAlbum, IDataObject, IChangeNotifier, IDataLoader, IPropertyHolder
    {
        private PhotoLibrary _library;
        private DeviceEntryList _DataItems;
        internal int _PropVersion;

        void OnPlaylistChanging(object sender, ChangeEventArgs e)
        {
            switch (e.Type)
            {
                case ChangeType.DataItemListInserting:
                case ChangeType.DataItemListRemoving:
                case ChangeType.DataItemListClearing:
                    if (base.Status == DeviceStatus.Connected)
                        base.ToDown();
                    break;
            }
        }

        protected override void OnChanged(ChangeType type)
        {
            base.OnChanged(type);
            // Items are cleared once the album reports Disconnected, as on the device entry.
            if (base.Status == DeviceStatus.Disconnected)
                this._DataItems.Clear();
        }

        public ISession Refresh(ISessionListener listener, object owner)
        {
            // Starts a plain session; no data is reloaded here.
            Session session = new Session(listener, owner);
            session.Start();
            return session;
        }

        public ISession LoadData(LoadFilter filter, object owner)
        {
            Session session = this.GetLoadDataSession(filter, owner);
            this.Library.Execute(session);
            return session;
        }

        internal Session GetLoadDataSession(LoadFilter filter, object owner)
        {
            GroupDataSession session = new GroupDataSession(null, SessionOwner.Default);
            // Pulling the item list is added only while the album's data is changing; the per-item
            // load session for DataItems is always added.
            if (base.DataChanging)
                session.Add(new PullDataItemsSession(this, filter, owner));
            session.Add(this.DataItems.GetLoadDataSession(null, filter, owner));
            return session;
        }

        public IDeviceEntry CreateDeviceEntry(string name, string path, DeviceEntryKind kind, ISessionListener listener, out ISession session)
        {
            // Every call throws NotSupportedException; no entry is created and the out session is
            // never assigned.
            throw new System.NotSupportedException();
        }

        private static bool ContainsName(string name, IEnumerable<string> names)
        {
            foreach (string candidate in names)
            {
                // Returns on the first candidate that StringHelper.IsEqual accepts with its flag
                // set to true, and false for an empty sequence.
                if (StringHelper.IsEqual(name, candidate, true))
                    return true;
            }
            return false;
        }

        public PhotoLibrary Library { get { return this._library; } }
        public int AlbumID { get { return base.PropData.id; } set { base.PropData.id = value; } }
        public string AlbumName { get { return base.PropData.name; } internal set { base.PropData.name = value; } }
        public string AlbumToken { get { return base.PropData.token; } set { base.PropData.token = value; } }
        /// <summary>
        /// The live item count is used once the list is synced; before that, the count stored in
        /// the album's properties is returned.
        /// </summary>
        public int Count { get { if (_DataItems.SyncState == SyncStatus.Synced) return this.DataItems.Count; return base.PropData.Count; } }
        public int ItemsInCamera { get { return base.PropData.ItemsInCamera; } }
        public DeviceEntryList DataItems { get { return this._DataItems; } }
        IDeviceEntryList IPhotoAlbum.DataItems { get { return this._DataItems; } }
    }

    class UserSettings : IStorageInfo, ISyncable
    {
        private DeviceContext _context;
        /// <summary>
        /// Every Meta is created in the constructor, so none of the metric properties ever returns
        /// null.
        /// </summary>
        private Meta _capacity;
        private Meta _used;
        private Meta _free;
        private Meta _application;
        private Meta _photo;
        private Meta _music;
        private Meta _movie;
        private Meta _audio;
        private Meta _video;
        private Meta _media;
        private Meta _other;
        private Meta _book;
        private SyncStatus _syncState;
        private int _syncVersion;

        public UserSettings(DeviceContext context)
        {
            this._context = context;
            this._capacity = new Meta();
            this._used = new Meta();
            this._free = new Meta();
            this._photo = new Meta();
            this._movie = new Meta();
            this._music = new Meta();
            this._application = new Meta();
            this._video = new Meta();
            this._audio = new Meta();
            this._media = new Meta();
            this._other = new Meta();
            this._book = new Meta();
        }

        public ISession Refresh(ISessionListener listener, object owner)
        {
            Session session = GetLoadDataSession(listener, owner);
            // Unlike the other loaders, this session is started directly instead of being run on a
            // library.
            session.Start();
            return session;
        }

        public Session GetLoadDataSession(ISessionListener listener, object owner)
        {
            // OnDataReceived is wired into the session, so the metrics are parsed when the reply
            // arrives.
            return new Session(new DataReceivedHandler(OnDataReceived), null, listener, owner);
        }

        private void OnDataReceived(string key, PropertyListNode data)
        {
            // ParseMetrics returns false only for null data, so any non-null reply marks the state
            // Synced.
            if (ParseMetrics(data))
                this._syncState = SyncStatus.Synced;
            else this._syncState = SyncStatus.NotSynced;
            // Bumped on every reply, even a null one, so listeners can detect each new result.
            this._syncVersion++;
        }

        private bool ParseMetrics(PropertyListNode data)
        {
            if (null == data)
                return false;
            PropertyListSerializer serializer = new PropertyListSerializer();
            // The as-cast yields null when the property list does not deserialize into this
            // command type, and that case skips every Init.
            ZALRELIN.Device.IOS.Protocols.ATCCommands.AirCommand<ZALRELIN.Device.IOS.Protocols.ATCCommands.AssetMetrics> ac = serializer.Deserialize(data, typeof(ZALRELIN.Device.IOS.Protocols.ATCCommands.AirCommand<ZALRELIN.Device.IOS.Protocols.ATCCommands.AssetMetrics>)) as ZALRELIN.Device.IOS.Protocols.ATCCommands.AirCommand<ZALRELIN.Device.IOS.Protocols.ATCCommands.AssetMetrics>;
            if (null != ac)
            {
                ZALRELIN.Device.IOS.Protocols.ATCCommands.AssetMetrics metrics = ac.Params;
                if (null != metrics)
                {
                    this._music.Init(metrics.Media.Music);
                    this._movie.Init(metrics.Media.Movie);
                    this._application.Init(metrics.Application);
                    this._book.Init(metrics.Book);
                    // Camera-roll and photo metrics are summed into one value; for example, 10
                    // items of 100 bytes plus 5 of 50 give 15 and 150.
                    this._photo.Init(metrics.Photo.CameraRoll, metrics.Photo.Photo);
                    ZALRELIN.Device.IOS.Protocols.ATCCommands.MediaMetrics metricsM = metrics.Media;
                    // The media total is reset and summed from these eight categories, skipping
                    // any null category.
                    this._media.Init(new ZALRELIN.Device.IOS.Protocols.ATCCommands.Metrics[] {
                        metricsM.Audiobook, metricsM.iTunesU,
                        metricsM.Movie, metricsM.Music, metricsM.MusicVideo,
                        metricsM.Podcast, metricsM.TVEpisode, metricsM.HomeVideo });
                }
                this._syncState = SyncStatus.Synced;
            }
            return true;
        }

        public IStorageMetrics Capacity { get { return this._capacity; } }
        public IStorageMetrics Used { get { return this._used; } }
        public IStorageMetrics Free { get { return this._free; } }
        public IStorageMetrics Application { get { return this._application; } }
        public IStorageMetrics Photo { get { return this._photo; } }
        public IStorageMetrics Music { get { return this._music; } }
        public IStorageMetrics Movie { get { return this._movie; } }
        public IStorageMetrics Audio { get { return this._audio; } }
        public IStorageMetrics Video { get { return this._video; } }
        public IStorageMetrics Media { get { return this._media; } }
        public IStorageMetrics Other { get { return this._other; } }
        public IStorageMetrics Book { get { return this._book; } }
        public SyncStatus SyncState { get { return this._syncState; } }
        public int SyncVersion { get { return this._syncVersion; } }
        public ChangeHint PropChange { get { return ChangeHint.None; } }
    }

    class Meta : IStorageMetrics
    {
        private int _count;
        private long _length;
        private bool _NewMetrics;
        public Meta() { }
        public Meta(int count, long length) { this._count = count; this._length = length; }
        public void Init(ZALRELIN.Device.IOS.Protocols.ATCCommands.Metrics mtr)
        {
            // A null metric leaves the previous count and length untouched, unlike the summing
            // overloads, which reset first.
            if (null != mtr)
            {
                this._count = mtr._Count;
                this._length = mtr._PhysicalSize;
            }
        }

        public void Init(ZALRELIN.Device.IOS.Protocols.ATCCommands.Metrics mtr, ZALRELIN.Device.IOS.Protocols.ATCCommands.Metrics mtrOther)
        {
            // Reset before summing, so when both metrics are null the result is 0 and 0.
            this._count = 0;
            this._length = 0;
            if (null != mtr)
            {
                this._count += mtr._Count;
                this._length += mtr._PhysicalSize;
            }
            if (null != mtrOther)
            {
                this._count += mtrOther._Count;
                this._length += mtrOther._PhysicalSize;
            }
        }

        public void Init(ZALRELIN.Device.IOS.Protocols.ATCCommands.Metrics[] mtrs)
        {
            // Reset before summing, so an empty array yields 0 and 0; a null array throws when the
            // loop enumerates it.
            this._count = 0;
            this._length = 0;
            foreach (ZALRELIN.Device.IOS.Protocols.ATCCommands.Metrics mtr in mtrs)
            {
                if (null != mtr)
                {
                    this._count += mtr._Count;
                    this._length += mtr._PhysicalSize;
                }
            }
        }

        public int Count { get { return this._count; } set { this._count = value; } }
        public long Length { get { return this._length; } set { this._length = value; } }
        /// <summary>
        /// None of the Init methods set this; it changes only through the setter.
        /// </summary>
        public bool IsNew { get { return this._NewMetrics; } set { this._NewMetrics = value; } }
    }
}
