namespace A
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using ZALRELIN.Device;

    internal partial class QLF : HMF
    {
        private const string SyncFolder = "Photos/Sync/";

        private const string LibraryPlistPath = "Photos/Sync/PhotoLibrary.plist";

        private const string CurrentLibraryUuidPath = "Photos/Sync/CurrentLibraryUUID.plist";

        private const string LastSyncedLibraryPath = "Photos/Sync/PhotoLibrary.plist.lastsynced";

        private const string ThumbsFolder = "Photos/Thumbs/";

        private const string AlbumOrderPath = "PhotoData/Sync/assetsAlbumOrder";

        private PKF library;

        /// <summary>
        /// Keyed by asset GZ; CollectAssetEntries fills it, TryReadDeviceLibrary renames the listed
        /// files and RestoreRenamedAssets renames them back.
        /// </summary>
        private Dictionary<string, VKF> renamedAssets;

        /// <summary>
        /// Holds one entry per kept asset, built by CollectAssetEntries, despite the album name.
        /// </summary>
        private List<ILJ> albumEntries;

        /// <summary>
        /// Sorted with CompareAssets; UpdateSyncedAssets walks it again to refresh album and smart
        /// assets.
        /// </summary>
        private List<VKF> syncedAssets;

        private List<ILJ> specialAlbumEntries;

        private List<RLF> syncItems;

        /// <summary>
        /// Taken before CollectAssetEntries appends changed assets, so those added items are not
        /// counted.
        /// </summary>
        private int initialItemCount;

        /// <summary>
        /// Default name, which GetLibraryId may replace with a name read from a device plist.
        /// </summary>
        private string libraryName = "Apple iPhone Sync";

        /// <summary>
        /// Cached by GetLibraryId after the first lookup.
        /// </summary>
        private string libraryId;

        /// <summary>
        /// Turns on the changed-asset detection and the rename steps throughout the sync.
        /// </summary>
        private bool renameChangedAssets;

        private ILJ previousLibrary;

        /// <summary>
        /// Example: a device version of 8.3 or 9.0 turns renaming on, while 8.2.x leaves it off.
        /// </summary>
        public QLF(YEB device, IMF[] items, PKF library, BKK handler, object userState) : base(device, items, MediaType.Photo, MediaCategoryType.MEDIACATEGORY_PHOTO, handler, userState)
        {
            this.library = library;
            this.renameChangedAssets = (library.GZ.NC.CR >= new Version(8, 3));
        }

        /// <summary>
        /// Keeps RLF items from vd whose QB is false, calls UF on each and copies PC and BD from
        /// DVF.I info when the item's ql or Z flag is false. Must run before CreateLocalLibrary,
        /// which reads both entry lists built at the end.
        /// </summary>
        private void PrepareSyncItems()
        {
            this.syncItems = new List<RLF>();
            foreach (IMF item in vd)
            {
                RLF syncItem = item as RLF;
                if (syncItem != null)
                {
                    if (!syncItem.QB)
                    {
                        this.syncItems.Add(syncItem);
                        syncItem.UF();
                        CYJ info = DVF.I(((JMF)syncItem).UF);
                        if (info != null)
                        {
                            if (!syncItem.UF.ql)
                            {
                                syncItem.UF.PC = info.BB;
                            }
                            if (!syncItem.UF.Z)
                            {
                                syncItem.UF.BD = info.CB;
                            }
                        }
                    }
                }
            }
            this.initialItemCount = this.syncItems.Count;
            // Must exist before CollectAssetEntries, which clears and fills it.
            this.renamedAssets = new Dictionary<string, VKF>();
            this.previousLibrary = this.LoadPreviousLibrary();
            this.albumEntries = this.CollectAssetEntries();
            this.specialAlbumEntries = this.acr();
        }

        /// <summary>
        /// Runs only when acw() is true. An exception is logged, stored through base.UF and CB, and
        /// turned into an Error state; the finally block always moves renamed files back, calls AB
        /// on the operation and subscription, updates records if any photo synced, and releases the
        /// library lock if it was taken.
        /// </summary>
        protected override bool I(object state)
        {
            bool result = false;
            if (this.acw())
            {
                base.UF = SyncState.Start;
                int syncedCount = 0;
                bool libraryLocked = false;
                bool prepared = this.XF();
                base.LC(10);
                if (base.UF())
                {
                    base.LC(20);
                    base.YF();
                    MMK operation = this.acu();
                    MMK stateSubscription = base.UF(new BKK(this.OnDeviceStateChanged), false);
                    try
                    {
                        this.PrepareSyncItems();
                        bool started = this.VF("Start sync photo assets.");
                        base.LC(30);
                        base.YF();
                        ILJ localLibrary = this.CreateLocalLibrary();
                        if (OUK.I(NUK.Normal))
                        {
                            OUK.I("Local data = " + localLibrary.ToString(), NUK.Normal);
                        }
                        bool creating = this.VF("Creating local library property file.");
                        base.LC(40);
                        base.YF();
                        // IB is called for the album order path only when HB returns false for it.
                        if (!this.vc.HB("PhotoData/Sync/assetsAlbumOrder"))
                        {
                            bool created = this.vc.IB("PhotoData/Sync/assetsAlbumOrder");
                        }
                        // If QB is already set, the device library is not read and result stays
                        // false.
                        if (!base.QB)
                        {
                            this.VF("Creating album order file.");
                            this.UF(this.vc, "PhotoData/Sync/assetsAlbumOrder", localLibrary);
                            base.LC(50);
                            base.YF();
                            ILJ deviceLibrary;
                            // TryReadDeviceLibrary renames changed files first, so the library
                            // read here reflects those renames.
                            if (this.TryReadDeviceLibrary(out deviceLibrary))
                            {
                                bool updated = this.VF("Step 4: Updating local library property file.");
                                updated = this.YF();
                                base.LC(60);
                                base.YF();
                                // libraryLocked tells the finally block whether abr is needed.
                                this.library.abq();
                                libraryLocked = true;
                                if (deviceLibrary != null)
                                {
                                    syncedCount = this.SyncPhotos(deviceLibrary);
                                    result = base.EE(stateSubscription);
                                }
                                else
                                {
                                    // Example: a null device library with 0 initial items
                                    // succeeds, with 3 items it fails; changed assets added later
                                    // do not count.
                                    result = (this.initialItemCount == 0);
                                }
                            }
                            else
                            {
                                base.LC(70);
                                base.YF();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        OUK.Z("iTunes_PhotoSync_FatalError", ex);
                        base.UF = ex;
                        this.CB = ex.Message;
                        bool failed = base.UF(SyncState.Error);
                    }
                    finally
                    {
                        // Placed in finally so renamed device files are moved back even after an
                        // exception or a cancel.
                        this.RestoreRenamedAssets();
                        base.LC(80);
                        if (base.QB)
                        {
                            bool cancelled = base.UF(SyncState.Error);
                        }
                        base.LC(90);
                        base.YF();
                        bool finished = base.EE(operation);
                        operation.AB();
                        stateSubscription.AB();
                        // Record refresh is skipped when no photo was synced.
                        if (syncedCount > 0)
                        {
                            this.UpdateSyncedAssets(result);
                        }
                        if (libraryLocked)
                        {
                            this.library.abr();
                        }
                        base.LC(100);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Each changed file NC is renamed to NC plus "_s" (a/b.jpg becomes a/b.jpg_s), and qn
        /// records the new path only when vc.DB returns true. XF runs after the renames, then
        /// base.UF reads the device library.
        /// </summary>
        private bool TryReadDeviceLibrary(out ILJ deviceLibrary)
        {
            if (this.renameChangedAssets)
            {
                if (this.renamedAssets.Count > 0)
                {
                    foreach (VKF asset in this.renamedAssets.Values)
                    {
                        string path = asset.NC;
                        string renamedPath = path + "_s";
                        if (this.vc.DB(path, renamedPath))
                        {
                            asset.qn = renamedPath;
                        }
                    }
                }
            }
            bool prepared = this.XF();
            return base.UF(out deviceLibrary);
        }

        /// <summary>
        /// Only assets whose qn is set and passes GB are moved back to NC; qn is cleared whatever
        /// DB returns. The loop stops as soon as vc.EB is false, leaving any remaining files
        /// renamed.
        /// </summary>
        private void RestoreRenamedAssets()
        {
            if (this.renameChangedAssets)
            {
                foreach (VKF asset in this.renamedAssets.Values)
                {
                    if (!this.vc.EB)
                    {
                        break;
                    }
                    string renamedPath = asset.qn;
                    if (!string.IsNullOrEmpty(renamedPath) && this.vc.GB(renamedPath))
                    {
                        string originalPath = asset.NC;
                        bool restored = this.vc.DB(renamedPath, originalPath);
                        asset.qn = string.Empty;
                    }
                }
            }
        }

        /// <summary>
        /// Only Terminating is handled; it sets base.UF false and calls AB on every item not yet
        /// completed.
        /// </summary>
        private void OnDeviceStateChanged(object sender, CKK e)
        {
            AKK deviceState = e.IB;
            if (deviceState != AKK.Terminating)
            {
                return;
            }
            base.UF = false;
            foreach (IMF item in this.vd)
            {
                if (!item.IsCompleted)
                {
                    item.AB();
                }
            }
        }

        /// <summary>
        /// Unlike OnDeviceStateChanged, calls AB on every item, completed or not.
        /// </summary>
        protected override void IC(EventArgs e)
        {
            foreach (IMF item in this.vd)
            {
                item.AB();
            }
        }

        /// <summary>
        /// Each pass reads records through an MFF reader under the library lock; if KE rejects the
        /// reader it returns without calling UE. With renaming on, album and smart assets with no
        /// qm are refreshed first. Each item whose UF flag is set is then matched by its asset's
        /// GZ; a miss waits 3000 ms and starts a new pass, allowing four passes in all, and on the
        /// fourth an unmatched item gets HZ() and UE(false).
        /// </summary>
        private void UpdateSyncedAssets(bool succeeded)
        {
            bool retry;
            int attempts = 0;
            do
            {
                retry = false;
                attempts++;
                MFF reader = new MFF(this.library, true, null, false);
                if (!base.KE(reader))
                {
                    return;
                }
                this.library.abq();
                try
                {
                    using (YKF database = reader.UF)
                    {
                        Dictionary<string, VKF.UKF> records = new Dictionary<string, VKF.UKF>();
                        foreach (VKF.UKF record in database.CB(this.library.PS.GZ))
                        {
                            if (!string.IsNullOrEmpty(record.qo))
                            {
                                // Records with an empty qo are dropped, and for a repeated qo the
                                // last record wins.
                                records[record.qo] = record;
                            }
                        }
                        if (this.renameChangedAssets)
                        {
                            foreach (VKF asset in this.syncedAssets)
                            {
                                YVD assetType = asset.BU;
                                if (asset.qm == null && (assetType == YVD.Album || assetType == YVD.Smart))
                                {
                                    VKF.UKF record;
                                    if (records.TryGetValue(asset.HZ, out record))
                                    {
                                        asset.RT();
                                        asset.TD(record);
                                        asset.TT();
                                        asset.YQ();
                                    }
                                }
                            }
                        }
                        foreach (RLF item in this.syncItems)
                        {
                            bool updated = item.UF;
                            if (updated)
                            {
                                updated = false;
                                VKF asset = item.UF;
                                if (asset != null)
                                {
                                    VKF.UKF record;
                                    if (records.TryGetValue(asset.GZ, out record))
                                    {
                                        asset.RT();
                                        asset.TD(record);
                                        asset.TT();
                                        asset.YQ();
                                        updated = true;
                                    }
                                    else if (attempts <= 3)
                                    {
                                        // Except on the last pass, items after this one get no UE
                                        // call in this pass.
                                        retry = true;
                                        this.QE(3000);
                                        break;
                                    }
                                    // Runs after a match too, not only after a miss on the last
                                    // pass.
                                    asset.HZ();
                                }
                            }
                            item.UE(succeeded && updated);
                        }
                    }
                }
                finally
                {
                    // The lock is still held during the 3000 ms wait, since QE runs before the
                    // break leaves the try block.
                    this.library.abr();
                }
            }
            while (retry && attempts <= 3);
        }

        /// <summary>
        /// Items stop on cancel. An item whose QB is false and UF flag true, and whose key is a
        /// device guid, goes to SyncPhoto; any other item is passed to VF with -1 and gets
        /// UE(false). Returns the number of items SyncPhoto reported as synced.
        /// </summary>
        private int SyncPhotos(ILJ deviceLibrary)
        {
            int syncedCount = 0;
            int failedCount = 0;
            Dictionary<string, HMF.FMF> photos = this.ReadPhotoEntries(deviceLibrary);
            if (!this.vc.HB("Photos/Thumbs/"))
            {
                bool created = this.vc.IB("Photos/Thumbs/");
            }
            if (this.syncItems.Count > 0)
            {
                foreach (RLF item in this.syncItems)
                {
                    if (base.QB)
                    {
                        break;
                    }
                    if (!item.QB && item.UF)
                    {
                        HMF.FMF photo;
                        if (photos.TryGetValue(item.UF, out photo))
                        {
                            if (this.SyncPhoto(item, photo))
                            {
                                VKF asset = item.UF;
                                string renamedPath = asset.qn;
                                // qn is null for assets never marked changed; for changed ones GZ
                                // takes back qm, the "_s" path goes to uz.I.DB, and qn is emptied
                                // so RestoreRenamedAssets skips it.
                                if (renamedPath != null)
                                {
                                    asset.GZ = asset.qm;
                                    if (!string.IsNullOrEmpty(renamedPath))
                                    {
                                        bool deleted = this.uz.I.DB(renamedPath);
                                        asset.qn = string.Empty;
                                    }
                                }
                                syncedCount++;
                            }
                            // A failed SyncPhoto also continues here, since SyncPhoto already
                            // called VF and UE for it.
                            continue;
                        }
                    }
                    bool removed = this.VF(item.UF, -1);
                    item.UE(false);
                }
            }
            if (photos.Count > 0)
            {
                foreach (KeyValuePair<string, HMF.FMF> entry in photos)
                {
                    if (base.QB)
                    {
                        break;
                    }
                    // SyncPhoto marks vi on each photo it handles, so an unmarked photo had no
                    // item reach SyncPhoto, for instance after a cancel.
                    if (!entry.Value.vi)
                    {
                        failedCount++;
                        this.VF(entry.Key, -1);
                        OUK.I(NUK.High, "Failed to sync photo with key = {0}. Removing it from sync product.", new object[]
                        {
                            entry.Key
                        });
                    }
                }
            }
            if (failedCount > 0)
            {
                OUK.I(NUK.High, "There {0} {1} photos in the library but not sucessfully synced.", new object[]
                {
                    (failedCount == 1) ? "is" : "are",
                    failedCount
                });
            }
            return syncedCount;
        }

        /// <summary>
        /// item.UF receives uz and the progress handler; on success ZF's result becomes final, on
        /// failure VF removes photo.I. Either way UE gets the result and vi is set so SyncPhotos
        /// does not count the photo as failed.
        /// </summary>
        private bool SyncPhoto(RLF item, HMF.FMF photo)
        {
            bool synced = false;
            synced = item.UF(this.uz, new System.ComponentModel.ProgressChangedEventHandler(this.UF));
            if (synced)
            {
                synced = this.ZF(photo.I, ((JMF)item).UF);
            }
            else
            {
                this.VF(photo.I, -1);
            }
            item.UE(synced);
            photo.vi = true;
            return synced;
        }

        /// <summary>
        /// Missing fields default to empty strings, false and -1. Dictionary.Add throws on a
        /// repeated guid, including two entries without one, and that exception ends the sync
        /// through I's catch.
        /// </summary>
        private Dictionary<string, HMF.FMF> ReadPhotoEntries(ILJ deviceLibrary)
        {
            Dictionary<string, HMF.FMF> dictionary = new Dictionary<string, HMF.FMF>();
            object photosValue = null;
            if (deviceLibrary.I("photos", ref photosValue))
            {
                GLJ photos = BVF.I(photosValue);
                foreach (ILJ entry in photos)
                {
                    string guid = entry.GB("guid", string.Empty);
                    string fileName = entry.GB("file-name", string.Empty);
                    bool isPersonalIdentifier = entry.DB("photo-id-is-personal-identifier", false);
                    int photoId = entry.EB("photo-id", -1);
                    HMF.FMF photo = new HMF.FMF(guid, fileName, isPersonalIdentifier, photoId);
                    dictionary.Add(guid, photo);
                }
            }
            return dictionary;
        }

        /// <summary>
        /// Asset entries come before special album entries in the albums array. When both lists are
        /// empty, one entry for the library's PS.GZ album is added, with no item keys.
        /// </summary>
        private ILJ CreateLocalLibrary()
        {
            ILJ localLibrary = new ILJ();
            localLibrary.I("library-name", this.libraryName);
            localLibrary.I("library-type", "local");
            localLibrary.I("library-id", this.GetLibraryId());
            GLJ albums = new GLJ();
            localLibrary.Add("albums", albums);
            albums.AddRange(this.albumEntries);
            albums.AddRange(this.specialAlbumEntries);
            if (albums.Count == 0)
            {
                SKF defaultAlbum = this.library.PS.GZ;
                albums.Add(this.CreateAlbumEntry(defaultAlbum.GZ, defaultAlbum.Title, null, ALF.DB, string.Empty));
            }

            return localLibrary;
        }

        /// <summary>
        /// Only Ordinary albums and assets whose VVD GZ flag is true are kept. With renaming on, a
        /// non-Row asset counts as changed when vc.DB(NC) is later than DateTime.MinValue and
        /// differs from BD by at least one second (1.2 s counts, 0.9 s does not); it then gets qm,
        /// a renamedAssets entry and a new RLF item. Dictionary.Add throws if the same GZ is marked
        /// changed twice.
        /// </summary>
        private List<ILJ> CollectAssetEntries()
        {
            this.renamedAssets.Clear();
            this.syncedAssets = new List<VKF>();
            foreach (SKF album in this.library.PS)
            {
                if (album.Category == QJH.Ordinary)
                {
                    foreach (VKF asset in album.IT)
                    {
                        if (((VVD<VKF.UKF>)asset).GZ)
                        {
                            if (this.renameChangedAssets)
                            {
                                if (asset.BU != YVD.Row)
                                {
                                    bool changed = false;
                                    if (!string.IsNullOrEmpty(asset.NC))
                                    {
                                        DateTime modified = this.vc.DB(asset.NC);
                                        if (modified > DateTime.MinValue)
                                        {
                                            TimeSpan difference = modified - asset.BD;
                                            if (Math.Abs(difference.TotalSeconds) >= 1.0)
                                            {
                                                changed = true;
                                            }
                                        }
                                    }
                                    if (changed)
                                    {
                                        string key = (asset.qm = asset.GZ);
                                        this.renamedAssets.Add(key, asset);
                                        RLF item = new RLF(key, asset, new XHH(asset, false), null, false);
                                        this.syncItems.Add(item);
                                    }
                                }
                            }
                            this.syncedAssets.Add(asset);
                        }
                    }
                }
            }
            this.syncedAssets.Sort(new Comparison<VKF>(QLF.CompareAssets));
            List<ILJ> list = new List<ILJ>();
            foreach (VKF asset in this.syncedAssets)
            {
                list.Add(this.CreateAssetEntry(asset));
            }
            return list;
        }

        /// <summary>
        /// Row assets sort after every other type; otherwise GZ decides. Example: a Row asset and
        /// an Album asset put the Album one first whatever their GZ values.
        /// </summary>
        private static int CompareAssets(VKF first, VKF second)
        {
            YVD firstType = first.BU;
            YVD secondType = second.BU;
            if (firstType != secondType)
            {
                if (firstType == YVD.Row)
                {
                    return 1;
                }
                if (secondType == YVD.Row)
                {
                    return -1;
                }
            }
            int order = first.GZ.CompareTo(second.GZ);
            if (order == 0)
            {
                order = first.GZ.CompareTo(second.GZ);
            }
            return order;
        }

        private ILJ CreateSpecialAlbumEntry(SKF album)
        {
            List<SLF> sortedItems = new List<SLF>();
            ZKF kind = album.GZ;
            GLJ itemKeys;
            if (kind == ZKF.Z)
            {
                ALF albumKind = ALF.Z;
                foreach (VKF asset in album.IT)
                {
                    if (((VVD<VKF.UKF>)asset).GZ)
                    {
                        sortedItems.Add(new SLF(asset, asset.BU, 0, asset.GZ));
                    }
                }
                sortedItems.Sort(new Comparison<SLF>(SLF.I));
                itemKeys = new GLJ();
                foreach (SLF sortedItem in sortedItems)
                {
                    itemKeys.Add(sortedItem.I);
                }
                if (itemKeys.Count > 0)
                {
                    return this.CreateAlbumEntry(album.GZ, album.Title, itemKeys, albumKind, album.HZ);
                }
            }
            else if (kind == default(ZKF))
            {
                ALF albumKind = ALF.DB;
                List<VKF> assets = new List<VKF>();
                foreach (VKF asset in album.IT)
                {
                    if (((VVD<VKF.UKF>)asset).GZ)
                    {
                        assets.Add(asset);
                    }
                }
                assets.Sort(new Comparison<VKF>(QLF.CompareAssets));
                itemKeys = new GLJ();
                foreach (VKF asset in assets)
                {
                    itemKeys.Add(asset.HZ);
                }
                if (itemKeys.Count > 0)
                {
                    return this.CreateAlbumEntry(album.GZ, album.Title, itemKeys, albumKind, album.HZ);
                }
            }
            return null;
        }

        /// <summary>
        /// Starts from BTF.I and replaces it only with a non-null parsed document's I; any
        /// exception is logged and the starting value kept.
        /// </summary>
        private ILJ LoadPreviousLibrary()
        {
            ILJ result = BTF.I;
            try
            {
                string path = "PhotoData/Sync/PhotoLibrary.plist";
                if (this.vc.GB(path))
                {
                    JLJ document = this.vc.DB(path);
                    if (document != null)
                    {
                        result = document.I;
                    }
                }
            }
            catch (Exception ex)
            {
                OUK.I(ex);
            }
            return result;
        }

        /// <summary>
        /// Returns null when there is no previous library, the key is absent or its value is not an
        /// ILJ.
        /// </summary>
        private ILJ FindPreviousEntry(string key)
        {
            if (this.previousLibrary != null)
            {
                object value;
                if (this.previousLibrary.TryGetValue(key, out value))
                {
                    return value as ILJ;
                }
            }
            return null;
        }

        /// <summary>
        /// A null entry gives int.MaxValue so it orders after any stored value; otherwise EB(key,
        /// 0) supplies it.
        /// </summary>
        private int GetOrder(ILJ entry, string key)
        {
            if (entry != null)
            {
                return entry.EB(key, 0);
            }
            return int.MaxValue;
        }

        /// <summary>
        /// For Row assets a zero HZ or IZ is filled by setting PC or BD to the current time before
        /// the entry is built. Both modTime and startTime add the same fixed offset, so change them
        /// together; only Video assets are marked locally available.
        /// </summary>
        private ILJ CreateAssetEntry(VKF asset)
        {
            bool isNew = asset.BU == YVD.Row;
            if (isNew)
            {
                DateTime now = DateTime.Now;
                if (asset.HZ == 0.0)
                {
                    asset.PC = now;
                }
                if (asset.IZ == 0.0)
                {
                    asset.BD = now;
                }
            }
            ILJ entry = new ILJ();
            entry.I("key", asset.IZ);
            entry.Add("modTime", asset.HZ + 3.061152E+09);
            entry.Add("isLocallyAvailable", asset.AD == MediaType.Video);
            entry.I("type", "generic");
            entry.Add("consolidatedPersonID", asset.BM);
            entry.Add("personID", asset.CM);
            entry.Add("startTime", asset.IZ + 3.061152E+09);
            entry.I("thumbnailVersion", asset.JZ);
            entry.I("uuid", asset.HZ);
            return entry;
        }

        /// <summary>
        /// itemKeys is written only when non-null and non-empty, and coverUUID only when non-empty;
        /// specialAlbumKind stores the ALF value as an int.
        /// </summary>
        private ILJ CreateAlbumEntry(string uuid, string albumName, GLJ itemKeys, ALF albumKind, string coverUuid)
        {
            ILJ entry = new ILJ();
            entry.I("albumName", albumName);
            if (itemKeys != null)
            {
                if (itemKeys.Count > 0)
                {
                    entry.Add("itemKeys", itemKeys);
                }
            }
            entry.I("type", "clone");
            if (!string.IsNullOrEmpty(coverUuid))
            {
                entry.I("coverUUID", coverUuid);
            }
            entry.Add("specialAlbumKind", (int)albumKind);
            entry.I("uuid", uuid);
            return entry;
        }

        /// <summary>
        /// Reads the first plist that GB finds among the current library UUID, album order and
        /// lastsynced files, taking photoLibraryUUID and, when present, library-name. Read errors
        /// are logged and ignored; an empty id then falls back to va.DB and finally to a new GUID
        /// formatted by ZSK.I.
        /// </summary>
        private string GetLibraryId()
        {
            if (string.IsNullOrEmpty(this.libraryId))
            {
                string path = string.Empty;
                if (this.vc.GB("Photos/Sync/CurrentLibraryUUID.plist"))
                {
                    path = "Photos/Sync/CurrentLibraryUUID.plist";
                }
                else if (this.vc.GB("PhotoData/Sync/assetsAlbumOrder"))
                {
                    path = "PhotoData/Sync/assetsAlbumOrder";
                }
                else if (this.vc.GB("Photos/Sync/PhotoLibrary.plist.lastsynced"))
                {
                    path = "Photos/Sync/PhotoLibrary.plist.lastsynced";
                }
                if (!string.IsNullOrEmpty(path))
                {
                    try
                    {
                        using (Stream stream = this.vc.DB(path))
                        {
                            ILJ document = ILJ.I(stream);
                            if (document != null)
                            {
                                this.libraryId = document.GB("photoLibraryUUID", string.Empty);
                                this.libraryName = document.GB("library-name", this.libraryName);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        OUK.I(ex);
                    }
                }
                if (string.IsNullOrEmpty(this.libraryId))
                {
                    this.libraryId = this.va.DB;
                }
                if (string.IsNullOrEmpty(this.libraryId))
                {
                    this.libraryId = ZSK.I(Guid.NewGuid());
                }
            }
            return this.libraryId;
        }
    }
}
