/*
 * Represents one media file attached to a playlist track, with its stored record in CurrentValue.
 * Store queues a TrackVideoStoreContext on the device, reached through the track and then the
 * playlist. Data access goes through MediaFileAccessor: the stream and two of the transfer
 * overloads use a path from GetCopyTarget, while the frame-size transfer uses the source path. The
 * remaining members report file and format details, mostly straight from the record, with Size
 * read from the file system.
 */
using System;
using System.IO;
using ZALRELIN.Device;
using System.Drawing;

namespace A
{
    /// <summary>
    /// iPod track item.
    /// </summary>
    internal partial class IOSTrackVideo : TrackItemBase<TrackVideoRecord>, IVideoItem, ISyncItem, IMediaDataProvider, IMediaStreamProvider, IMediaTransferProvider, IMediaFileInfo, IVisualMediaInfo, IMediaValidity, ITrackMediaInfo
    {
        private IOSPlaylistTrack m_Container;

        #region Constructors

        public IOSTrackVideo(IOSPlaylistTrack container)
        {
            m_Container = container;
        }

        public IOSTrackVideo(IOSPlaylistTrack container, string filePath, string name, string artist, MediaType type)
            : this(container)
        {
            // Chains to the container constructor first, then fills the record from the given
            // values.
            this.CurrentValue.SetValue(filePath, name, artist, type);
        }

        public IOSTrackVideo(IOSPlaylistTrack container, string filePath)
            : this(container)
        {
            this.CurrentValue.SetValue(filePath);
        }
        #endregion

        #region ISyncItem Members

        public ISyncResult Store(SyncItemCompletedHandler syncItemCompletedHandler, object syncArg)
        {
            SyncContext sc = this.CreateStoreContext(syncItemCompletedHandler, syncArg);

            // The device is reached through the track and then its parent playlist, so both must
            // be set.
            m_Container.Parent.IOSDevice.AddActionContext(sc);
            return sc;
        }


        /// <summary>
        /// Returns the store context without starting or queuing it, so the video list can gather
        /// several into one composite context.
        /// </summary>
        internal SyncContext CreateStoreContext(SyncItemCompletedHandler syncItemCompletedHandler, object syncArg)
        {
            return new TrackVideoStoreContext(this, syncItemCompletedHandler, syncArg);
        }

        #endregion

        #region IMediaDataProvider Members

        public Stream OpenStream(StreamAccessMode accessMode, FileOptions options)
        {
            // Opens the file at Path, which calls GetCopyTarget(false), while the two transfers
            // below pass true.
            return new MediaFileAccessor(Path).OpenStream(accessMode, options);
        }

        public ISyncResult TransferToAsync(TransferPath destinationPath, SyncCompletedHandler syncCompletedHandler, object syncArg)
        {
            return new MediaFileAccessor(GetCopyTarget(true)).TransferToAsync(destinationPath, syncCompletedHandler, syncArg);
        }

        public ISyncResult TransferToAsync(TransferStream stream, SyncCompletedHandler syncCompletedHandler, object syncArg)
        {
            return new MediaFileAccessor(GetCopyTarget(true)).TransferToAsync(stream, syncCompletedHandler, syncArg);
        }

        public ISyncResult TransferToAsync(TransferPath destinationPath, Size frameSize, SyncCompletedHandler syncCompletedHandler, object syncArg)
        {
            // This overload reads from SourcePath, not from the copy target.
            return new MediaFileAccessor(CurrentValue.SourcePath).TransferToAsync(destinationPath, frameSize, syncCompletedHandler, syncArg);
        }

        public ISyncResult TransferFrameToAsync(TransferStream stream, SyncCompletedHandler syncCompletedHandler, object syncArg)
        {
            // Always throws NotSupportedException.
            throw new NotSupportedException();
        }

        #endregion

        #region ITrackItem Members

        public IOSPlaylistTrack Parent
        {
            get
            {
                return m_Container;
            }
        }

        public int Order
        {
            get
            {
                // Position of this item in the parent track's video list, found by IndexOf on each
                // read.
                return m_Container.VideoDetails.IndexOf(this);
            }
        }

        public long Size
        {
            // Reads the file length at Path on every call. An empty path, a missing file or any
            // exception while checking all give 0, so a result of 0 does not tell these cases
            // apart.
            get
            {
                try
                {
                    if (!string.IsNullOrEmpty(Path))
                    {
                        System.IO.FileInfo fileInfo = new System.IO.FileInfo(Path);
                        if (fileInfo.Exists)
                        {
                            return fileInfo.Length;
                        }
                    }
                    return 0;
                }
                catch (Exception e)
                {
                    return 0;
                }
            }
        }

        #endregion

        #region Implementation of ITrackMediaInfo ...

        public string Path
        {
            get { return this.GetCopyTarget(false); }
        }
        public string FileName
        {
            get { return CurrentValue.FullFilePath; }
        }
        public string SourcePath
        {
            get { return CurrentValue.SourcePath; }
        }
        public string MimeType
        {
            get { return CurrentValue.MimeType; }
        }

        public string FormatName
        {
            get { return CurrentValue.FormatName; }
        }

        public int TrackType
        {
            get { return CurrentValue.TrackType; }
            set { CurrentValue.TrackType = value; }
        }

        object ITrackMediaInfo.TrackType
        {
            // Boxes the same int for ITrackMediaInfo. IOSTrackVideoList.GetByID compares this
            // boxed value with object.Equals.
            get { return CurrentValue.TrackType; }
        }

        public string Codecs
        {
            get { return CurrentValue.Codecs; }
            set { CurrentValue.Codecs = value; }
        }
        public string VisualFormat
        {
            get { return CurrentValue.VisualFormat; }
            set { CurrentValue.VisualFormat = value; }
        }

        public VisualType VisualType
        {
            // Constant values, independent of the record.
            get { return VisualType.None; }
        }

        public VisualPresentation VisualPresentation
        {
            get { return VisualPresentation.AspectKeep; }
        }


        public string Title
        {
            // Reading and writing Title goes to the record's Comment field.
            get { return CurrentValue.Comment; }
            set { CurrentValue.Comment = value; }
        }

        /// <summary>
        /// Valid whenever the media type is anything but None; the file itself is not checked.
        /// </summary>
        public bool IsMediaValid { get { return (Type != MediaType.None); } }
        #endregion
    }
}
