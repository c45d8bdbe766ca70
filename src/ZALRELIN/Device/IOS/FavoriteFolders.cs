using System;
using System.Collections.Generic;
using ZALRELIN.Common;
using ZALRELIN.Device.IOS.Photos;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// The favourite albums (user and smart albums) of a photo manager, read from the photo
    /// database after the photos.
    /// </summary>
    internal class FavoriteFolders : DataItemList<FavoriteFolder, IFavoriteFolder>, IFavoriteFolders
    {
        private readonly PhotoManager owner;

        public FavoriteFolders(PhotoManager owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// A task that reads the favourite albums and their items anew from the local copy of the
        /// photo database (fetched when missing). It is not started.
        /// </summary>
        public AsyncTask EnsureLoad(SyncLoadKind loadKind)
        {
            return new AsyncTask(OnLoadWorker, loadKind);
        }

        private bool OnLoadWorker(AsyncTask task, object workUserState)
        {
            SyncLoadKind loadKind = (SyncLoadKind)workUserState;
            // DateTime.MinValue: the copy the photo load has just fetched is used as it is.
            PhotoDBLoadTask dbTask = new PhotoDBLoadTask(owner, loadKind, owner.loadWay, DateTime.MinValue, null, null);
            if (!task.ExecuteTask(dbTask))
            {
                return false;
            }
            using (IPhotoDB photoDB = dbTask.PhotoDB)
            {
                ListClear();
                if (!photoDB.Exists)
                {
                    return true;
                }
                foreach (FavoriteFolder.FolderRecord record in photoDB.GetFavoriteAlbums())
                {
                    FavoriteFolder folder = new FavoriteFolder(owner, record);
                    ListAdd(folder);
                    try
                    {
                        foreach (FavoriteItem.ItemRecord itemRecord in photoDB.GetPhotos(folder))
                        {
                            FavoriteItem item = new FavoriteItem(folder, itemRecord);
                            folder.Items.ListAdd(item);
                            item.AcceptChanges();
                        }
                    }
                    catch (Exception e)
                    {
                        Loger.WriteLine(string.Format("Load favorite album {0} error: ", folder.Title), e);
                    }
                    folder.AcceptChanges();
                }
            }
            IncVersion();
            return true;
        }

        /// <summary>
        /// A task for the changes of the user albums (an album added, deleted or changed, an item
        /// added to or deleted from one), to be committed with the photo changes: its commit runs
        /// the photo sync, which sends the albums as they are now, and on success the changes are
        /// accepted. Null when nothing changed.
        /// </summary>
        internal AsyncTask GetSaveTask(SyncItemCompletedHandler completed, object userState)
        {
            bool changed = GetChanges().Length > 0;
            foreach (FavoriteFolder folder in this)
            {
                changed |= folder.Items.GetChanges().Length > 0;
            }
            if (!changed)
            {
                return null;
            }
            return new TransactionTask(owner.CreateNewPhotoUID(), null, delegate { return true; }, OnSaved, userState, completed, SyncItemAction.Update);
        }

        private void OnSaved(object sender, SyncCompletedEventArgs e)
        {
            if (e.Result == SyncResult.Completed)
            {
                foreach (FavoriteFolder folder in this)
                {
                    folder.Items.AcceptChanges();
                }
                AcceptChanges();
            }
        }

        /// <summary>
        /// Deletes the items that refer to a photo that is being deleted from the library.
        /// </summary>
        public void DelPhotoFromAllFavorites(Photo photo, PhotoFolder folder)
        {
            foreach (IFavoriteFolder f in this)
            {
                foreach (FavoriteItem item in ((FavoriteFolder)f).Items)
                {
                    if (item.MediaId == photo.UID && item.ItemExists)
                    {
                        item.Delete();
                    }
                }
            }
        }
    }
}
