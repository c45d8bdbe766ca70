/*
 * Reloads the photo folder list of a PhotoManager from an IPhotoDB in three progress steps. Before
 * clearing the list, it sets aside, per folder UID, the photos flagged Appended or Driver. It then
 * parses every real album and its photos from the database under the device's PhotoDB resource
 * lock and the manager's read lock, and loads favorites. Finally it puts the set-aside photos back
 * into albums that still exist, marks the manager Completed and bumps the list version.
 */
using System.Collections.Generic;
using System.Threading;
using ZALRELIN.Common;

namespace ZALRELIN.Device.IOS.Photos {
    class PhotoLoadTask : AsyncTask {
        private PhotoManager owner;
        private IPhotoDB photoDB;

        public PhotoLoadTask(PhotoManager owner, IPhotoDB photoDB) {
            this.owner = owner;
            this.photoDB = photoDB;
        }

		/// <summary>
		/// Matches the three IncStep calls in OnWork: clear, parse, favorites.
		/// </summary>
		const int stepCount = 3;

		protected override bool OnWork(object workUserState) {
            StepCount = stepCount;

            IOSDevice device = owner.Device;
            PhotoFolderList photoFolders = owner.Folders;

            Loger.WriteLine(device.DeviceInfo.DisplayName + " PhotoManage Begin Load");

            // PhotoFolderList收集新增的Photo
            Dictionary<string, Dictionary<string, Photo>> folderNewItems = new Dictionary<string, Dictionary<string, Photo>>();
            foreach (PhotoFolder f in photoFolders) {
                Dictionary<string, Photo> newItems = new Dictionary<string, Photo>();

                for (int i = f.Items.Count - 1; i >= 0; i--) {
                    Photo p = (Photo)f.Items[i];
                    if ((p.Attributes & DataItemAttributes.Appended) == DataItemAttributes.Appended ||
                        (p.Attributes & DataItemAttributes.Driver) == DataItemAttributes.Driver)
                        newItems.Add(p.UID, p);
                }

                if (newItems.Count > 0)
                    folderNewItems.Add(f.UID, newItems);
            }

            // The list is emptied before parsing, so the set-aside photos survive only through
            // folderNewItems.
            photoFolders.ListClear();
            IncStep();

            owner.BeginRead();
            try {
                // Holding the device-wide PhotoDB lock keeps the parse and the favorites load from
                // interleaving with other code that takes the same lock.
                object locker = device.BaseDevice.GetResLock(ZALRELIN.Device.IOS.Protocols.AMDeviceResKey.PhotoDB);
                Monitor.Enter(locker);
                try {
                    ParseDB(photoFolders, photoDB, folderNewItems);
                    IncStep();

                    ExecuteTask(owner.Favorites.EnsureLoad(ZALRELIN.Device.SyncLoadKind.All));
                    IncStep();
                } finally {
                    Monitor.Exit(locker);
                }

                // Reached only if parsing and the favorites load did not throw. An exception skips
                // the Completed state and the version bump.
                owner.SyncState = SyncState.Completed;

                PhotoFolder similarFolder = photoFolders.SimilarFolder;

                ((DataItemListInternal)photoFolders).IncVersion();
                return true;
            } finally {
                // Always pairs with BeginRead above, even when parsing throws.
                owner.EndRead();

                if (Loger.Contain(LogLevel.Debug)) {
                    Loger.WriteLine(string.Format("{0} PhotoManage Load Count({1})", device.DeviceInfo.DisplayName, owner.PhotoCount), LogLevel.Debug);
                }

                Loger.WriteLine(device.DeviceInfo.DisplayName + " PhotoManage End Load");
            }
        }

        /// <summary>
        /// 解析数据库文件收集文件夹/照片
        /// </summary>
        private void ParseDB(PhotoFolderList folderList, IPhotoDB photoDB, Dictionary<string, Dictionary<string, Photo>> folderNewItems) {
            if (photoDB.Exists) {
                // 从数据库中获取文件夹列表
                IEnumerable<ZALRELIN.Device.Base.Photos.IOSPhotoFolderRecord> fRecords = photoDB.GetAlbums();
                Dictionary<string, PhotoFolder> photoFolders = new Dictionary<string, PhotoFolder>();
                foreach (ZALRELIN.Device.Base.Photos.IOSPhotoFolderRecord fRecord in fRecords) {
                    // 非虚拟相册
                    if (fRecord.albumType == ZALRELIN.Device.AlbumType.Album) {
                        // Every real album id goes to the owner before its photos are read,
                        // whether or not the album gets any photos.
                        owner.UpdateMaxFolderId(fRecord.id);

                        Dictionary<string, Photo> newItems;
                        // newItems stays null when nothing was set aside for this album.
                        folderNewItems.TryGetValue(fRecord.uid, out newItems);

                        // Folders are indexed by UID here, matching the key of the pending set, so
                        // pending photos can be re-added to their folder.
                        PhotoFolder folder = new PhotoFolder(owner, fRecord);
                        folderList.ListAdd(folder);
                        photoFolders.Add(folder.UID, folder);

                        // 遍历数据库来获取文件夹下照片文件列表
                        // 添加照片子项
                        foreach (ZALRELIN.Device.Base.Photos.IOSPhotoRecord pRecord in photoDB.GetPhotos(folder)) {

                            Photo newPhoto = null;
                            // A photo is built from the record unless a set-aside photo with the
                            // same UID carries the Driver flag. For example, an Appended-only
                            // photo with UID u is dropped from the pending set and replaced by the
                            // database copy, while a Driver photo with UID u keeps its pending
                            // object.
                            if (newItems == null || !newItems.TryGetValue(pRecord.uid, out newPhoto) || (newPhoto.Attributes & DataItemAttributes.Driver) != DataItemAttributes.Driver) {
                                // 如果新增列表中已获取的照片不是Driver来源则需要移除
                                if (newPhoto != null)
                                    newItems.Remove(pRecord.uid);

                                owner.UpdateMaxPhotoId(pRecord.id);

                                Photo p;

                                // Camera images and videos become CamPhoto and plain images become
                                // Photo. Any other media type yields no item and is skipped.
                                switch (pRecord.mediaType) {
                                    case ZALRELIN.Device.MediaType.ImageCam:
                                    case ZALRELIN.Device.MediaType.VideoCam:
                                        p = new CamPhoto(folder, pRecord);
                                        break;
                                    case ZALRELIN.Device.MediaType.Image:
                                        p = new Photo(folder, pRecord);
                                        break;
                                    default:
                                        p = null;
                                        break;
                                }

                                if (p != null) {
                                    if (folder.Category == ZALRELIN.Device.MediaFolderCategory.iCloudSharedAlbum) {
                                        // Only for iCloud shared albums, whether the photo's path
                                        // exists on the device is checked and stored.
                                        p.IsCloudExist = owner.Device.FileManager.Exists(p.Path);
                                    }

                                    folder.Items.ListAdd(p);
                                    p.AcceptChanges();
                                }
                            }
                        }

                        // Accepting changes here marks the database-loaded state as current before
                        // any pending photos are added back below.
                        folder.Items.AcceptChanges();
                        folder.AcceptChanges();
                    }
                }

                // 添加新增项到文件夹中
                foreach (KeyValuePair<string, Dictionary<string, Photo>> fPhoto in folderNewItems) {
                    PhotoFolder folder;

                    // Pending photos whose album is no longer in the database are dropped, because
                    // only UIDs found while parsing are in photoFolders.
                    if (photoFolders.TryGetValue(fPhoto.Key, out folder)) {
                        foreach (KeyValuePair<string, Photo> p in fPhoto.Value) {
                            folder.Items.ListAdd(p.Value);
                        }
                    }
                }
            }
        }
    }
}
