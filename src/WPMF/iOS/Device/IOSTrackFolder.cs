/*
 * Track list of one IOSFolder. After each change it runs the base handler and then bumps the
 * device folder list's version, so IOSDevice.SyncVersion moves whenever any folder's tracks
 * change. New tracks are created bound to the owning folder.
 */
namespace WPMF.iOS.Device
{
    using ZALRELIN.Device;
    using System;
    using System.Collections;
    using System.Collections.Generic;

    internal class IOSTrackFolder : DataItemList<IOSTrack, IMediaItem>, IMediaItemList, ICollection, IEnumerable
    {
        private IOSFolder _Folder;

        public IOSTrackFolder(IOSFolder folder)
        {
            this._Folder = folder;
        }

        protected override void OnChanged(DataItemChange change)
        {
            base.OnChanged(change);
            ((IVersionedList)this._Folder.IOSDevice.Folders).UpdateVersion();
        }

        IMediaItem IMediaItemList.GetItem(object id)
        {
            // Casts the id to string, so a non-string id throws InvalidCastException.
            return this.GetItem((string)id);
        }

        public IOSTrack GetItem(string persistId)
        {
            foreach (IOSTrack track in (IEnumerable<IMediaItem>)this)
            {
                // Ordinal, case-sensitive match on the persistent id; the first match wins.
                if (string.Equals(track.PersistId, persistId))
                {
                    return track;
                }
            }
            return null;
        }

        public IMediaItem NewItem(string name)
        {
            // One DateTime.Now value is used for both dates, so a new item's created and modified
            // times are identical, and the type defaults to Photo.
            DateTime now = DateTime.Now;
            return this.NewItem(name, MediaType.Photo, now, now);
        }

        public IMediaItem NewItem(string name, MediaType type, DateTime createDate, DateTime modifiedDate)
        {
            IOSTrack track = new IOSTrack(this._Folder, name, type, createDate, modifiedDate);
            base.Add(track);
            return track;
        }

        void IMediaItemList.Clear()
        {
            base.Clear();
        }

        bool IMediaItemList.Remove(IMediaItem item)
        {
            return base.Remove(item);
        }

        void IMediaItemList.RemoveAt(int index)
        {
            base.RemoveAt(index);
        }

        IMediaItem IMediaItemList.this[int index]
        {
            get
            {
                return base[index];
            }
        }
    }
}
