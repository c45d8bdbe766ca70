/*
 * Models an iOS photo album as a data item. Its record holds the id, uid, title, category and key
 * photo id, and its PhotoList reports photo adds, deletes and updates back so the album is marked
 * modified. Rights are kept in an attribute flag set: the first constructor gives a new album full
 * rights plus the Add flag, while the second derives rights from the record's category. Save
 * builds one combined task holding the album's own add, update or remove transaction, if any,
 * followed by a save task for each changed photo. It hands that task to the owning PhotoManager to
 * queue and commit, and the Add flag is cleared once the add transaction completes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using ZALRELIN.Device.IOS.Protocols;
using System.IO;
using ZALRELIN.Device.Base.Photos;

namespace ZALRELIN.Device.IOS
{
    internal class PhotoFolder: 
        DataItem<IOSPhotoFolderRecord>,
        IPhotoFolder,
        IPhotoMemoryAlbum
    {
        private PhotoManager owner = null;
        private PhotoList photos;
        /// <summary>
        /// Default rights for an album built by the first constructor; the Add flag marks an album
        /// not yet added, and GetSaveTask uses it to skip update and remove transactions.
        /// </summary>
        private MediaAttributes attrs = MediaAttributes.OnIOS | MediaAttributes.Read | MediaAttributes.Write | MediaAttributes.Delete | MediaAttributes.Add | MediaAttributes.CompoundMediaFolder;
        internal PhotoFolder(PhotoManager owner, int id, string uid, string title, MediaFolderCategory category)
        {
            this.owner = owner;
            // Any add, delete or update reported by this list reaches photos_ItemChanged, which
            // marks the album modified.
            this.photos = new PhotoList(this);
            ((DataItemListInternal)this.photos).ItemChanged += new DataItemChangeEventHandler(photos_ItemChanged);

            // A newly built album always gets the Common album type, whatever its category.
            this.Record =new IOSPhotoFolderRecord(id, uid, title, category,  AlbumType.Common);
        }

        internal PhotoFolder(PhotoManager owner, IOSPhotoFolderRecord albumInfo)
            : base(albumInfo)
        {
            this.owner = owner;
            this.photos = new PhotoList(this);

            ((DataItemListInternal)this.photos).ItemChanged += new DataItemChangeEventHandler(photos_ItemChanged);
            
            // An album loaded from a record starts with no rights, and only the cases below grant
            // any; no category grants Write or Delete, so a loaded album never builds its own
            // update or remove transaction.
            this.attrs = 0;
            switch (albumInfo.category)
            {
                case MediaFolderCategory.Regular:
                    this.attrs |= MediaAttributes.CompoundMediaFolder | MediaAttributes.Read;
                    break;
                case MediaFolderCategory.Card:
                    this.attrs |= MediaAttributes.CompoundMediaFolder;
                    // Card albums become readable thumbnail candidates only when the device's
                    // product major version is 8 or more; on 7.x only CompoundMediaFolder is set.
                    if (owner.Device.BaseDevice.Info.ProductVersion.Major >= 8)
                        this.attrs |= MediaAttributes.ThumbnailCandidate | MediaAttributes.Read;
                    break;
            }
        }

        private void photos_ItemChanged(object sender, DataItemChangeEventArgs e)
        {
            switch (e.Action)
            {
                case DataItemAction.Add:
                case DataItemAction.Delete:
                case DataItemAction.Update:
                    // Only an Unmodified album moves to Modified, so a photo change never
                    // overwrites a New or Deleted state.
                    if (this.ItemState == DataItemState.Unmodified)
                        this.SetModified();
                    break;
            }
        }

        /// <summary>
        /// Replaces only the record's integer id; the uid, and so Id and UID, stay the same.
        /// </summary>
        internal void Assign(int id)
        {
            this.Record.id=id;
        }

        #region IBaseMediaFolder members

        /// <summary>
        /// Save photo disc informations
        /// </summary>
        /// <param name="callback">
        ///   Notifies to user that saving photo disc notifications</param> 
        /// <param name="userState">
        ///   User state object to differentiate each photo save operation</param>
        /// <returns>
        ///   An asychronous task that represents a saving trask</returns>
        public IAsyncTask Save(SyncItemCompletedHandler callback, Object userState)
        {
            AsyncTask task = this.GetSaveTask(callback, userState); 
            owner.AddTaskAndCommit(task);
            return task;
        }

        /// <summary>
        /// Always returns a MultiAsyncTask, which has no subtasks when neither the album nor any
        /// photo has changes.
        /// </summary>
        internal AsyncTask GetSaveTask(SyncItemCompletedHandler completed, object userState)
        {
            MultiAsyncTask task = new MultiAsyncTask(null, null, null, userState);
            switch (this.ItemState)
            {
                case DataItemState.New:
                    // OnAdded clears the Add flag once the add transaction reports completion.
                    task.Add(this.GetSaveTask(completed, userState, SyncItemAction.Add, new SyncCompletedHandler(this.OnAdded)));
                    break;
                case DataItemState.Modified:
                    if ((this.Attributes & MediaAttributes.Write) == MediaAttributes.Write)
                    {
                        // An album still flagged Add gets no update transaction; its changes are
                        // accepted locally and the callback is told OK at once, before the
                        // returned task runs.
                        if ((this.attrs & MediaAttributes.Add) != MediaAttributes.Add)
                            task.Add(this.GetSaveTask(completed, userState, SyncItemAction.Update, null));
                        else
                        {
                            this.AcceptChanges();
                            if (completed != null)
                                completed(this, new SyncItemCompletedEventArgs(userState, this, SyncResult.OK, 0, string.Empty, SyncItemAction.Update));
                        }
                    }
                    break;
                case DataItemState.Deleted:
                    // Removal needs the Delete right and a cleared Add flag, so a deleted album
                    // that was never added builds no removal transaction.
                    if (((this.Attributes & MediaAttributes.Delete) == MediaAttributes.Delete) && (this.attrs & MediaAttributes.Add) != MediaAttributes.Add)
                        task.Add(this.GetSaveTask(completed, userState, SyncItemAction.Remove, null));
                    break;
            }

            // Photo tasks are appended whatever the album's state, so changed photos are saved
            // even when the album itself builds no transaction.
            foreach (Photo photo in this.Items.GetChanges())
                task.Add(photo.GetSaveTask(completed, userState));
            return task;
        }

        private SyncItemAsyncTask GetSaveTask(SyncItemCompletedHandler completed, Object userState, SyncItemAction action, SyncCompletedHandler onSave)
        {
            // The transaction is keyed by the album's UID and runs OnSaveWorker; onSave is null
            // except for adds.
            return new TransactionTask(this.UID, this, new AsyncTaskWorkCallback(this.OnSaveWorker), onSave, userState, completed, action);
        }

        /// <summary>
        /// Does no work and always reports success.
        /// </summary>
        private bool OnSaveWorker(AsyncTask sender, Object userState)
        {
            return true;
        }
        
        private void OnAdded(object sender, SyncCompletedEventArgs e)
        {
            ResetNewAdded();
        }

        #endregion

        #region IPhotoFolder Members

        public PhotoManager Owner
        {
            get { return this.owner; }
        }

        public String SubTitle
        {
            get { return this.Record.subtitle; }
        }

        public MediaFolderCategory Category
        {
            get { return this.Record.category; }
        }

        public MediaFolderKind Kind
        {
            get { return this.Record.kind; }
        }

        public MediaAttributes Attributes
        {
            get { return this.attrs; }
        }

        public AlbumType AlbumType
        {
            get { return this.Record.albumType; }
        }

        public PhotoList Items
        {
            get { return this.photos; }
        }
        IPhotoList IPhotoFolder.Items
        {
            get { return this.photos; }
        }

        Object IObjectIdKeyDataItem.Id
        {
            get { return this.Record.uid; }
        }

        /// <summary>
        /// The integer id, which Assign can replace; Id and UID both return the record's uid
        /// instead.
        /// </summary>
        public int IntId
        {
            get { return this.Record.id; }
        }

        public string Id
        {
            get { return this.UID; }
        }

        public string UID
        {
            get { return this.Record.uid; }
        }

        public String Title
        {
            get { return this.Record.title; }
            set
            {
                // Writes only when the value differs, and does not itself call SetModified.
                if (this.Title != value)
                    this.Record.title = value;
            }
        }

        /// <summary>
        /// An album's path is simply its title.
        /// </summary>
        public string Path
        {
            get { return Title; }
        }

        public IAsyncTask GetThumbnail(IFileConsumer storage, Size resolution, SyncCompletedHandler completed, object userState)
        {
            // Uses the key photo if it is found, otherwise the first photo; an empty album yields
            // a DummyAsyncTask built with false.
            IPhoto photo = this.Items.Find(this.KeyPhotoId);
            if (photo == null && this.Items.Count > 0)
                photo = photos[0];
            if (photo != null)
                return (photo as IThumbnailMedia).GetThumbnail(storage, resolution, completed, userState);

            return new DummyAsyncTask(false, completed, userState);
        }

        public IAsyncTask SetThumbnail(IFileProvider provider, SyncCompletedHandler completed, object userState)
        {
            // Setting an album thumbnail is not supported and always throws.
            throw new NotSupportedException();
        }

        public string KeyPhotoId
        {
            get { return this.Record.keyPhotoId; }
        }

        internal void ResetNewAdded()
        {
            // Clears only the Add flag, which lets later updates and removals build transactions.
            this.attrs &= ~MediaAttributes.Add;
        }

        #endregion
    }
}
