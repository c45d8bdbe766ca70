using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ZALRELIN.Device.IOS.Medias;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// A playlist (container) of the device library and the media in it.
    /// </summary>
    internal class Playlist : DataItem<Playlist.PlaylistRecord>, IObjectIdKeyDataItem
    {
        /// <summary>
        /// Class name of playlists in the ATC operations (delete_container).
        /// </summary>
        internal const string ContainerClassName = "container";

        private PlaylistManager owner;
        private PlaylistItemCollection items;

        public Playlist(PlaylistManager owner, PlaylistRecord record)
            : base(record)
        {
            this.owner = owner;
            this.items = new PlaylistItemCollection(this);
        }

        public PlaylistManager Owner
        {
            get { return this.owner; }
        }

        public long Id
        {
            get { return this.Record.Id; }
        }

        object IObjectIdKeyDataItem.Id
        {
            get { return this.Record.Id; }
        }

        public string Title
        {
            get { return this.Record.Title; }
            set { this.Record.Title = value; }
        }

        /// <summary>
        /// The media of the playlist, in play order. Adding, removing or replacing one marks a
        /// playlist that is on the device modified, so that its next save sends its items.
        /// </summary>
        public IList<PlaylistItem> Items
        {
            get { return this.items; }
        }

        /// <summary>
        /// The transaction task that carries this playlist's change to the device; null when it
        /// has none.
        /// </summary>
        public AsyncTask GetSaveTask(SyncItemCompletedHandler itemCompleted, object userState)
        {
            SyncItemAction action;
            switch (this.ItemState)
            {
                case DataItemState.Deleted:
                    action = SyncItemAction.Delete;
                    break;
                case DataItemState.Added:
                case DataItemState.Modified:
                    action = SyncItemAction.AddOrModify;
                    break;
                default:
                    return null;
            }
            TransactionTask task = new TransactionTask(this.Id, this, null, null, userState, itemCompleted, action);
            task.ItemClassName = ContainerClassName;
            return task;
        }

        /// <summary>
        /// The items of a playlist; a change marks the playlist modified.
        /// </summary>
        private sealed class PlaylistItemCollection : Collection<PlaylistItem>
        {
            private readonly Playlist playlist;

            public PlaylistItemCollection(Playlist playlist)
            {
                this.playlist = playlist;
            }

            protected override void InsertItem(int index, PlaylistItem item)
            {
                base.InsertItem(index, item);
                this.playlist.SetModified();
            }

            protected override void RemoveItem(int index)
            {
                base.RemoveItem(index);
                this.playlist.SetModified();
            }

            protected override void SetItem(int index, PlaylistItem item)
            {
                base.SetItem(index, item);
                this.playlist.SetModified();
            }

            protected override void ClearItems()
            {
                base.ClearItems();
                this.playlist.SetModified();
            }
        }

        /// <summary>
        /// The data of one row of the container table.
        /// </summary>
        public class PlaylistRecord : DataRecord
        {
            public long Id;
            public long parentid;
            public string Title;
            public string description;
            public DateTime CreateTime;
            public DateTime modifiedTime;
            public MediaFolderKind kind;
            public PlaylistType type;
            public int playOrder;
            public byte[] smartCriteria;
            public int AlbumFieldOrder;
            public DistinguishedKind DistinguishedKind;
            public long StoreCloudId;
        }
    }
}
