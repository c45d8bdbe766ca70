/*
 * Folder on an iOS device whose fields live in a FolderRecord and whose tracks live in an
 * IOSTrackFolder. CreateSaveTask builds a group holding one folder-level ModifiedInfo, chosen by
 * the folder's change state, plus the save task of every changed track. Update puts that group on
 * the device queue; IOSDevice.UpdateFolders builds it directly. While the Unsaved flag is set, a
 * delete or update of the folder produces no folder write, and AddCompleted clears the flag.
 */
namespace WPMF.iOS.Device
{
    using System;
    using System.Drawing;

    internal partial class IOSFolder : DataChangable<IOSFolder.FolderRecord>, IBaseMedia, IIOSFolder, ICategorized, IIdentifiable, IModifiedItems, IPersistentItems, ITitled
    {
        private IOSDevice _IOSDevice;
        private IOSTrackFolder _TrackList;
        private FolderFlags _Flags;

        /// <summary>
        /// Only item additions, deletions and changes count. An Added or Deleted folder keeps its
        /// state, because only an Unchanged folder is switched to Modified.
        /// </summary>
        private void ItemsChanged(object sender, ItemListChangedEventArgs e)
        {
            ItemListChangeType changeType = e.ChangeType;
            if (changeType == ItemListChangeType.ItemChanged || changeType == ItemListChangeType.ItemAdded || changeType == ItemListChangeType.ItemDeleted)
            {
                if (base.State == ItemState.Unchanged)
                {
                    base.SetModified();
                }
            }
        }

        internal void SetDatabaseId(int id)
        {
            base.Record.DatabaseId = id;
        }

        /// <summary>
        /// The task only runs when the device's queue is executed, for example through
        /// IOSDevice.Save.
        /// </summary>
        public BoolItem Update(ModifiedNotice modifiedNotice, object parameter)
        {
            BoolItemTask task = this.CreateSaveTask(modifiedNotice, parameter);
            this._IOSDevice.AddTask(task);
            return task;
        }

        internal BoolItemTask CreateSaveTask(ModifiedNotice modifiedNotice, object parameter)
        {
            // The group is built even when the folder itself is unchanged, so track changes are
            // still saved. With nothing changed the group is empty.
            BoolItemTaskGroup group = new BoolItemTaskGroup(null, null, null, parameter);
            switch (base.State)
            {
                case ItemState.Added:
                    group.Add(this.CreateModifiedInfo(modifiedNotice, parameter, ModifiedType.Add, new CompletedNotice(this.AddCompleted)));
                    break;

                case ItemState.Deleted:
                    if ((this.Flags & FolderFlags.Deletable) == FolderFlags.Deletable)
                    {
                        if ((this._Flags & FolderFlags.Unsaved) != FolderFlags.Unsaved)
                        {
                            group.Add(this.CreateModifiedInfo(modifiedNotice, parameter, ModifiedType.Delete, null));
                        }
                        else
                        {
                            // A deletable folder that is still Unsaved needs no device write: its
                            // changes are accepted locally and a successful Delete is reported at
                            // once.
                            base.AcceptChanges();
                            if (modifiedNotice != null)
                            {
                                modifiedNotice(this, new ModifiedEventArgs(parameter, this, TaskResult.Succeeded, 0, string.Empty, ModifiedType.Delete));
                            }
                        }
                    }
                    break;

                case ItemState.Modified:
                    // An update is written only for Editable folders that are no longer Unsaved.
                    // Otherwise only the track changes below are saved.
                    if ((this.Flags & FolderFlags.Editable) == FolderFlags.Editable && (this._Flags & FolderFlags.Unsaved) != FolderFlags.Unsaved)
                    {
                        group.Add(this.CreateModifiedInfo(modifiedNotice, parameter, ModifiedType.Update, null));
                    }
                    break;
            }
            // Track save tasks follow the folder's own info, in the order GetChanges returns them.
            foreach (IOSTrack track in this.Items.GetChanges())
            {
                group.Add(track.CreateSaveTask(modifiedNotice, parameter));
            }
            return group;
        }

        private DataModifiedInfo CreateModifiedInfo(ModifiedNotice modifiedNotice, object parameter, ModifiedType type, CompletedNotice completed)
        {
            // The info is keyed by the folder's DatabaseId, not its persistent id.
            DataModifiedInfo info = new ModifiedInfo(this.DatabaseId, this, new TaskMethod(this.WriteFolder), completed, parameter, modifiedNotice, type);
            return info;
        }

        private bool WriteFolder(BoolItemTask task, object parameter)
        {
            return true;
        }

        private void AddCompleted(object sender, CompletedEventArgs e)
        {
            this.ClearUnsavedFlag();
        }

        /// <summary>
        /// Uses the track named by CoverItemId and falls back to the first track. An empty folder
        /// yields an immediate false result.
        /// </summary>
        public BoolItem GetThumbnail(ThumbnailType type, Size size, CompletedNotice completed, object state)
        {
            IMediaItem item = this.Items.GetItem(this.CoverItemId);
            if (item == null && this.Items.Count > 0)
            {
                item = this._TrackList[0];
            }
            if (item != null)
            {
                return ((IThumbnailSource)item).GetThumbnail(type, size, completed, state);
            }
            return new ImmediateBoolItem(false, completed, state);
        }

        internal void ClearUnsavedFlag()
        {
            this._Flags &= ~FolderFlags.Unsaved;
        }

        public IOSDevice IOSDevice
        {
            get
            {
                return this._IOSDevice;
            }
        }

        public FolderCategory Category
        {
            get
            {
                return base.Record.Category;
            }
        }

        public FolderFlags Flags
        {
            get
            {
                return this._Flags;
            }
        }

        public FolderType Type
        {
            get
            {
                return base.Record.Type;
            }
        }

        public IOSTrackFolder Items
        {
            get
            {
                return this._TrackList;
            }
        }

        IMediaItemList IBaseMedia.Items
        {
            get
            {
                return this._TrackList;
            }
        }

        /// <summary>
        /// Through IIdentifiable the id is the persistent string id, not the numeric DatabaseId.
        /// </summary>
        object IIdentifiable.Id
        {
            get
            {
                return base.Record.PersistId;
            }
        }

        public int DatabaseId
        {
            get
            {
                return base.Record.DatabaseId;
            }
        }

        public string Id
        {
            get
            {
                return this.PersistId;
            }
        }

        public string PersistId
        {
            get
            {
                return base.Record.PersistId;
            }
        }

        public string Title
        {
            get
            {
                return base.Record.Title;
            }
            set
            {
                // Writes the record only when the title actually differs.
                if (this.Title != value)
                {
                    base.Record.Title = value;
                }
            }
        }

        public string Name
        {
            get
            {
                return this.Title;
            }
        }

        public string CoverItemId
        {
            get
            {
                return base.Record.CoverItemId;
            }
        }

        public class FolderRecord : DataRecord
        {
            public int DatabaseId;
            public string PersistId;
            public string CoverItemId;
            public string Title;
            public FolderCategory Category;
            public FolderType Type;

            public FolderRecord()
            {
            }

            public FolderRecord(int databaseId, string persistId, string title, FolderCategory category, FolderType type)
            {
                this.DatabaseId = databaseId;
                this.PersistId = persistId;
                this.Title = title;
                this.Category = category;
                this.Type = type;
            }
        }
    }
}
