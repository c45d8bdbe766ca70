using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;

namespace A
{
    /// <summary>
    /// Photo synchronisation with the device.
    /// </summary>
    internal partial class ZWF : QXF
    {
        private const string PhotoSyncPath = "Photos/Sync/";
        private const string AnchorPath = "Photos/Sync/PhotoLibrary.plist";
        private const string AlbumUUIDPath = "Photos/Sync/CurrentLibraryUUID.plist";
        private const string PhotoLastSyncedPath = "Photos/Sync/PhotoLibrary.plist.lastsynced";
        private const string AssetAlbumOrderPath = "PhotoData/Sync/assetsAlbumOrder";
        private const string AirlockPhotoPath = "/Airlock/Photo/";
        private const string ThumbsPath = "/Photos/Thumbs/";
        /// <summary>
        /// Bit mask tested in PrepareAlbumList: an album is included only when both bits of 132 (4
        /// and 128) are set in its OB flags.
        /// </summary>
        private const int SyncableAlbumFlags = 132;
        private VVF PlistDevice;
        /// <summary>
        /// Keyed by the NHB value of each photo that PrepareAssetList found changed on the device;
        /// PrepareAlbumList and the aao path steps read it.
        /// </summary>
        private Dictionary<string, BWF> PhotoMap;
        /// <summary>
        /// Entries built by PrepareAssetList and PrepareAlbumList; PreparePhotoSyncFiles puts
        /// assets first, then albums, in the operation list.
        /// </summary>
        private List<TQK> assetList;
        /// <summary>
        /// Every camera-roll photo kept by PrepareAssetList, changed or not, sorted by
        /// CompareAssets; CheckForLocalSyncChanges walks it again after upload.
        /// </summary>
        private List<BWF> photoList;
        private List<TQK> albumList;
        /// <summary>
        /// Rows taken from the data source plus one row per changed photo that PrepareAssetList
        /// appends.
        /// </summary>
        private List<AXF> photoMetadataList;
        /// <summary>
        /// Taken before PrepareAssetList runs, so it counts only the rows from the data source, not
        /// the rows added for changed photos.
        /// </summary>
        private int photoCount;
        /// <summary>
        /// Reset to zero at the start of each run; a non-zero value at the end is what triggers
        /// CheckForLocalSyncChanges.
        /// </summary>
        private int photosUploaded;
        /// <summary>
        /// Cache filled once by GetPhotoLibraryUUID; every later call returns it unchanged.
        /// </summary>
        private string syncUUID;
        private bool photosSupported;
        /// <summary>
        /// Read once per run by ReadAlbumOrder and consulted per album by GetAlbumOrder.
        /// </summary>
        private TQK albumOrder;
        /// <summary>
        /// Starting value, replaced by the value found in the library UUID file when
        /// GetPhotoLibraryUUID reads one.
        /// </summary>
        private string syncState = VZF.I(168253);

        /// <summary>
        /// Initializes a new instance of the <see cref="ZWF"/> class.
        /// </summary>
        public ZWF(XYE device, ICollection<RXF> crPhotoRowsDataSource, VVF plistDevice,
            ZALRELIN.Device.SyncCompletedHandler syncCompleted, object userState)
            : base(device, crPhotoRowsDataSource, FCF.Photo, syncCompleted, userState)
        {
            // photosSupported is computed once here from the device's reported value and version
            // 8.3, and gates all the changed-file handling below.
            this.PlistDevice = plistDevice;
            this.photosSupported = TDG.I(plistDevice.PS.SC.IU, new Version(8, 3));
        }

        /// <summary>
        /// Fills photoMetadataList and the asset and album lists, so it must run before
        /// PreparePhotoSyncFiles. Rows where ZDG.I returns null, or where RB is true, are dropped.
        /// For kept rows, media info fills RB and SB only when the matching aam or Z flag is false,
        /// so values already set stay as they are.
        /// </summary>
        private void PreparePhotoSyncFilesMetadata()
        {
            this.photoMetadataList = new List<AXF>();
            foreach (RXF source in this.afp)
            {
                AXF row = ZDG.I(source);
                if (row != null && !((KTK)row).RB)
                {
                    this.photoMetadataList.Add(row);
                    row.WF();

                    PJL mediaInfo = AEG.I(((TXF)row).VF);
                    if (mediaInfo != null)
                    {
                        if (!row.VF.aam)
                        {
                            row.VF.RB = ((OJL)mediaInfo).HZ;
                        }

                        if (!row.VF.Z)
                        {
                            row.VF.SB = ((OJL)mediaInfo).IZ;
                        }
                    }
                }
            }

            this.photoCount = this.photoMetadataList.Count;
            // Created before PrepareAssetList fills it and PrepareAlbumList reads it; the calls
            // below must stay in this order.
            this.PhotoMap = new Dictionary<string, BWF>();

            // Prepare dictionary data.
            this.albumOrder = this.ReadAlbumOrder();
            // Must come before PrepareAlbumList, which replaces asset keys with photo.OHB for
            // photos that this step put into PhotoMap.
            this.assetList = this.PrepareAssetList();
            this.albumList = this.PrepareAlbumList();
        }

        /// <summary>
        /// Entry method for synchronization.
        /// </summary>
        protected override bool I(object parameter)
        {
            // ok stays false unless the HasUpdate branch runs, where it takes afr.AB once the loop
            // ends. Any exception is logged, stored and followed by WF(2). The finally block
            // always releases the subscription and completed handler, and it balances the one apl
            // call with apm.
            bool ok = false;
            if (this.aqu())
            {
                base.VF = 6;
                this.photosUploaded = 0;
                bool anchorUpdated = false;
                bool hasUpdate = this.YF();
                base.JC(10);                                                                    // 10%

                if (base.VF())
                {
                    base.JC(20);                                                                // 20%
                    base.ZF();

                    // Both handles are released in the finally block, after base.VE has been
                    // called with the subscription.
                    AGK subscription = this.aqt();
                    AGK completedHandler = base.VF(
                        new ZALRELIN.Device.SyncCompletedHandler(this.SynchronizeCompleted), WZF.I);
                    try
                    {
                        // Runs inside the try so that a failure while reading the library still
                        // reaches the catch and the finally cleanup.
                        this.PreparePhotoSyncFilesMetadata();
                        base.VF(VZF.I(167039));
                        base.JC(30);                                                            // 30%
                        base.ZF();

                        TQK syncData = this.PreparePhotoSyncFiles();
                        if (VPK.I(UPK.Debug))
                        {
                            string commandMsg = ZAG.I(VZF.I(36243), syncData.ToString());
                            VPK.I(commandMsg, UPK.Debug);
                        }

                        bool remoteAnchorUpdated = base.VF(VZF.I(167086));
                        base.JC(40);                                                            // 40%
                        base.ZF();

                        // HB is called only when GB returns false for the same key.
                        if (!this.afo.GB(VZF.I(167133)))
                        {
                            this.afo.HB(VZF.I(167133));
                        }

                        if (!base.RB)
                        {
                            bool remoteAlbumOrderUpdated = base.VF(VZF.I(167158));

                            this.VF(this.afo, VZF.I(167205), syncData);
                            base.JC(50);                                                        // 50%
                            base.ZF();

                            // HasUpdate also records in aao the alternate paths that
                            // FreezeDBWriteIfNeeded reverses in the finally block.
                            if (this.HasUpdate())
                            {
                                // Each non-null result of afr.aqw is treated as one operation
                                // list. The loop ends as soon as base.AE or afm's EB turns false
                                // or afr.I turns true.
                                while (base.AE && ((QBF)this.afm).EB && !this.afr.I)
                                {
                                    TQK newSyncData = this.afr.aqw();
                                    if (null != newSyncData)
                                    {
                                        this.YF();
                                        bool updateAnchor = base.VF(VZF.I(167266));
                                        updateAnchor = base.ZF();
                                        base.JC(60);                                            // 60%
                                        base.ZF();

                                        // The flag keeps apl to a single call per run however many
                                        // operation lists arrive, matching the single apm in
                                        // finally.
                                        if (!anchorUpdated)
                                        {
                                            this.PlistDevice.apl();
                                            anchorUpdated = true;
                                        }

                                        // The returned count is not used here; uploads are tallied
                                        // through photosUploaded instead.
                                        int count = this.PullChangesFromDevice(newSyncData);
                                    }
                                }

                                ok = this.afr.AB;
                            }
                            else
                            {
                                base.JC(70);                                                    // 70%
                                base.ZF();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // The exception and its message are stored on the instance before WF(2) is
                        // called.
                        VPK.Z(VZF.I(36170), ex);
                        base.VF = ex;
                        ((KTK)this).CB = ex.Message;
                        bool b = this.WF(2);
                    }
                    finally
                    {
                        // Runs even after an exception; its null check on PhotoMap covers a
                        // failure that happens before PhotoMap is created.
                        this.FreezeDBWriteIfNeeded();
                        base.JC(80);                                                            // 80%
                        if (base.RB)
                        {
                            bool b = this.WF(2);
                        }

                        base.JC(90);                                                            // 90%
                        base.ZF();
                        bool unregistered = base.VE(subscription);
                        subscription.AB();
                        completedHandler.AB();
                        // Runs after the subscriptions are released and before apm, and receives
                        // the loop's final ok.
                        if (this.photosUploaded > 0)
                        {
                            this.CheckForLocalSyncChanges(ok);
                        }

                        if (anchorUpdated)
                        {
                            this.PlistDevice.apm();
                        }

                        base.JC(100); // 100%
                    }
                }
            }

            return ok;
        }

        /// <summary>
        /// When photos are supported, each changed photo whose afo.DB(localPath, testPath) returns
        /// true gets that testPath stored in aao. The result is AG() after YF(), whatever the loop
        /// did.
        /// </summary>
        private bool HasUpdate()
        {
            if (this.photosSupported)
            {
                if (this.PhotoMap.Count > 0)
                {
                    foreach (BWF photo in this.PhotoMap.Values)
                    {
                        string localPath = photo.LB;
                        // testPath is the local path with a fixed suffix appended by ZAG.I.
                        string testPath = ZAG.I(localPath, VZF.I(167313));
                        if (this.afo.DB(localPath, testPath))
                        {
                            photo.aao = testPath;
                        }
                    }
                }
            }

            this.YF();

            return this.AG();
        }

        /// <summary>
        /// For each photo with a non-empty aao path that afo.FB accepts, afo.DB is called with the
        /// two paths of HasUpdate in reverse order, and aao is then reset to ECG.I. Stops at the
        /// first photo where afo's EB is false, leaving the rest untouched.
        /// </summary>
        private void FreezeDBWriteIfNeeded()
        {
            if (this.photosSupported && this.PhotoMap != null)
            {
                foreach (BWF photo in this.PhotoMap.Values)
                {
                    if (!((QBF)this.afo).EB)
                    {
                        break;
                    }

                    string path = photo.aao;
                    if (!string.IsNullOrEmpty(path) && this.afo.FB(path))
                    {
                        string target = photo.LB;
                        bool b = this.afo.DB(path, target);
                        photo.aao = ECG.I;
                    }
                }
            }
        }

        /// <summary>
        /// Registered as the completed handler in I. A Failed result clears base.WF and calls AB on
        /// every row not yet completed; any other result returns at once.
        /// </summary>
        private void SynchronizeCompleted(object sender, ZALRELIN.Device.SyncCompletedEventArgs e)
        {
            IHK result = e.Result;
            if (result != IHK.Failed)
            {
                return;
            }

            base.WF = false;

            foreach (RXF photoMetadata in this.afp)
            {
                if (!((TSK)photoMetadata).IsCompleted)
                {
                    ((KTK)photoMetadata).AB();
                }
            }
        }

        /// <summary>
        /// Unlike SynchronizeCompleted, calls AB on every row whether or not it has completed.
        /// </summary>
        protected override void LC(EventArgs e)
        {
            foreach (RXF photoMetadata in this.afp)
            {
                ((KTK)photoMetadata).AB();
            }
        }

        /// <summary>
        /// Check local files changes since last sync.
        /// </summary>
        private void CheckForLocalSyncChanges(bool syncOK)
        {
            // Makes up to four passes (retryCount 1 to 4). A pass repeats only when a modified
            // row's record is missing and retryCount is still 3 or less, so on pass four missing
            // records fall through and the row gets ZE(false). If base.UE rejects the worker,
            // foundChanges stays false and the loop ends.
            bool foundChanges = false;
            int retryCount = 0;
            do
            {
                foundChanges = false;
                retryCount++;
                FQF userWorker = new FQF(this.PlistDevice, true, null, WZF.I);
                // apl is called only after the worker is accepted, and the finally block pairs it
                // with apm even if parsing throws.
                if (base.UE((ITK)userWorker))
                {
                    this.PlistDevice.apl();
                    try
                    {
                        using (EWF parser = userWorker.VF)
                        {
                            // Keyed by aaq; records with an empty aaq are skipped, and a later
                            // record with the same aaq replaces an earlier one.
                            Dictionary<string, BWF.AWF> photos = new Dictionary<string, BWF.AWF>();
                            IList<BWF.AWF> dbChanges = parser.CB(this.PlistDevice.MW.NHB);
                            foreach (BWF.AWF dbPhoto in dbChanges)
                            {
                                if (!string.IsNullOrEmpty(dbPhoto.aaq))
                                {
                                    photos[dbPhoto.aaq] = dbPhoto;
                                }
                            }

                            // Only photos with no aan value (not marked changed by
                            // PrepareAssetList) of type Screenshot or Photo are refreshed here, by
                            // their OHB key.
                            if (this.photosSupported)
                            {
                                foreach (BWF photo in this.photoList)
                                {
                                    IWH photoType = photo.FAB;
                                    if (photo.aan == null)
                                    {
                                        if (photoType == IWH.Screenshot || photoType == IWH.Photo)
                                        {
                                            BWF.AWF dbPhoto;
                                            if (photos.TryGetValue(photo.OHB, out dbPhoto))
                                            {
                                                photo.XZ();
                                                photo.ND(dbPhoto);
                                                photo.YZ();
                                                photo.AU();
                                            }
                                        }
                                    }
                                }
                            }

                            foreach (AXF row in this.photoMetadataList)
                            {
                                // Rows whose WF is false skip the lookup and reach ZE with false.
                                bool updated = ((KTK)row).WF;
                                if (updated)
                                {
                                    updated = false;
                                    BWF photo = row.VF;
                                    if (photo != null)
                                    {
                                        BWF.AWF dbPhoto;
                                        // Example: on pass 2 with a record missing, foundChanges
                                        // is set and the loop breaks before ZE for that row; on
                                        // pass 4 the same row falls through and gets ZE(syncOK &&
                                        // false).
                                        if (photos.TryGetValue(photo.NHB, out dbPhoto))
                                        {
                                            photo.XZ();
                                            photo.ND(dbPhoto);
                                            photo.YZ();
                                            photo.AU();
                                            updated = true;
                                        }
                                        else if (retryCount <= 3)
                                        {
                                            foundChanges = true;
                                            base.YE(3000);
                                            // Except on the last pass, stops scanning as soon as
                                            // one record is missing, because the whole database is
                                            // read again on the next pass.
                                            break;
                                        }

                                        photo.OHB();
                                    }
                                }

                                ((KTK)row).ZE(syncOK && updated);
                            }
                        }
                    }
                    finally
                    {
                        this.PlistDevice.apm();
                    }
                }
            } while (foundChanges && retryCount <= 3);
        }

        /// <summary>
        /// Operations come from GetSyncVersion keyed by album UUID. Rows with RB false and WF true
        /// are matched against that key by their VF value, and uploaded through
        /// PushChangesToDevice. Packages still not handled are then passed to WF(..., -1) and
        /// logged. Example: three packages, two matched and uploaded, returns 2, and one leftover
        /// is cleaned up.
        /// </summary>
        private int PullChangesFromDevice(TQK syncData)
        {
            int valueCounted = 0;
            int synced = 0;
            Dictionary<string, QXF.NXF> newPhotos = this.GetSyncVersion(syncData);
            if (this.photoMetadataList.Count > 0)
            {
                foreach (AXF photoMetadata in this.photoMetadataList)
                {
                    // Both checks run before each row, so a stop request or a lost connection
                    // state ends the loop partway through and leaves the later rows unsent.
                    if (base.RB)
                    {
                        break;
                    }

                    if (!((QBF)this.afm).EB)
                    {
                        break;
                    }

                    if (!((KTK)photoMetadata).RB && ((KTK)photoMetadata).WF)
                    {
                        QXF.NXF newVersion;
                        if (newPhotos.TryGetValue(photoMetadata.VF, out newVersion))
                        {
                            // Ensure folder exists
                            if (!this.afo.GB(VZF.I(167322)))
                            {
                                bool b0 = this.afo.HB(VZF.I(167322));
                            }

                            if (!this.afo.GB(VZF.I(167353)))
                            {
                                bool b1 = this.afo.HB(VZF.I(167353));
                            }

                            // After a successful push, a photo with a non-null aao gets NHB set
                            // from aan; a non-empty aao path is passed to afl.I.DB and reset.
                            if (this.PushChangesToDevice(photoMetadata, newVersion))
                            {
                                BWF photo = photoMetadata.VF;
                                string path = photo.aao;
                                if (path != null)
                                {
                                    photo.NHB = photo.aan;
                                    if (!string.IsNullOrEmpty(path))
                                    {
                                        bool deleted = this.afl.I.DB(path);
                                        photo.aao = ECG.I;
                                    }
                                }

                                synced++;
                                this.photosUploaded++;
                            }
                        }
                    }
                }
            }

            // Cleanup runs only while afm's EB is still true.
            if (((QBF)this.afm).EB)
            {
                if (newPhotos.Count > 0)
                {
                    foreach (KeyValuePair<string, QXF.NXF> package in newPhotos)
                    {
                        if (base.RB)
                        {
                            break;
                        }

                        // PushChangesToDevice sets afw on every package it handles, success or
                        // not, so only packages no row matched reach this step.
                        if (!package.Value.afw)
                        {
                            valueCounted++;
                            bool deleted = this.WF(package.Key, package.Value.aft, -1);
                            string message = VZF.I(167384);
                            object[] messageArgs = LBG.I(1);
                            messageArgs[0] = package.Key;
                            VPK.I(UPK.Info, message, messageArgs);
                        }
                    }
                }

                // One summary log line for the whole pass, written only when at least one package
                // was cleaned up.
                if (valueCounted > 0)
                {
                    string value = VZF.I(167451);
                    object[] valueCount = LBG.I(1);
                    valueCount[0] = valueCounted;
                    VPK.I(UPK.Info, value, valueCount);
                }
            }

            return synced;
        }

        /// <summary>
        /// Returns true only when both the first call and XF succeed. On a failed first call,
        /// WF(..., -1) is called for the package instead. The row's ZE always receives the final
        /// result, and afw is set either way.
        /// </summary>
        private bool PushChangesToDevice(AXF photoMetadata, QXF.NXF packageInfo)
        {
            bool pullChanges = false;
            pullChanges = ((TXF)photoMetadata).VF(this.afl, new ProgressChangedEventHandler(this.VF));
            if (pullChanges)
            {
                // Rename filename to proper name
                pullChanges = this.XF(packageInfo.I, packageInfo.aft, ((TXF)photoMetadata).VF);
            }
            else
            {
                bool deleted = this.WF(packageInfo.I, packageInfo.aft, -1);
            }

            ((KTK)photoMetadata).ZE(pullChanges);
            // Marks the package as handled so the leftover loop in PullChangesFromDevice skips it.
            packageInfo.afw = true;

            return pullChanges;
        }

        /// <summary>
        /// Get photo version mapping informations.
        /// </summary>
        /// <returns></returns>
        private Dictionary<string, QXF.NXF> GetSyncVersion(TQK syncData)
        {
            // Returns an empty dictionary when syncData has no operation list. Missing fields
            // default to an empty string, false or -1.
            Dictionary<string, QXF.NXF> packages = new Dictionary<string, QXF.NXF>();
            object syncOperations = null;
            if (syncData.I(VZF.I(167498), ref syncOperations))
            {
                RQK syncOperationList = KIG.I(syncOperations);
                foreach (object item in (ArrayList)syncOperationList)
                {
                    TQK syncInfo = RAG.I(item);
                    string albumUUID = syncInfo.GB(VZF.I(167551), string.Empty);
                    string packageUUID = syncInfo.GB(VZF.I(167566), string.Empty);
                    bool done = syncInfo.DB(VZF.I(167585), false);
                    int sequence = syncInfo.EB(VZF.I(167606), -1);
                    QXF.NXF packageInfo = new QXF.NXF(albumUUID, packageUUID, done, sequence);
                    // Add throws on a repeated album UUID (two items without one both use the
                    // empty string); that exception reaches the catch in I.
                    packages.Add(albumUUID, packageInfo);
                }
            }

            return packages;
        }

        /// <summary>
        /// Prepare information about current sync in PList format.
        /// </summary>
        /// <returns></returns>
        private TQK PreparePhotoSyncFiles()
        {
            // The state value is written before GetPhotoLibraryUUID runs, so on the first call the
            // entry holds the initial syncState, even if reading the UUID file then replaces it.
            TQK syncData = new TQK();
            syncData.I(VZF.I(167643), this.syncState);
            syncData.I(VZF.I(167674), VZF.I(167697));
            syncData.I(VZF.I(167710), this.GetPhotoLibraryUUID());
            RQK syncOperationList = new RQK();
            ((Dictionary<string, object>)syncData).Add(VZF.I(167733), syncOperationList);
            ((ArrayList)syncOperationList).AddRange(this.assetList);
            ((ArrayList)syncOperationList).AddRange(this.albumList);
            // When there are no assets and no albums, a single library entry is sent with no asset
            // list, type GWF.DB and no package info, so the operation list is never empty.
            if (((ArrayList)syncOperationList).Count == 0)
            {
                YVF library = this.PlistDevice.MW.NHB;
                ((ArrayList)syncOperationList).Add(this.CreateAlbumEntry(library.NHB, library.Title, null, GWF.DB, string.Empty));
            }

            return syncData;
        }

        /// <summary>
        /// Walks only CameraRoll libraries and skips children whose NHB flag is false. Writes
        /// PhotoMap, photoList and photoMetadataList, so PreparePhotoSyncFilesMetadata must have
        /// created that list first. Returns one entry per kept photo in CompareAssets order.
        /// </summary>
        private List<TQK> PrepareAssetList()
        {
            this.PhotoMap.Clear();
            this.photoList = new List<BWF>();
            foreach (QDI item in (IEnumerable<QDI>)this.PlistDevice.MW)
            {
                YVF library = QEG.I(item);
                if (library.Category != EYH.CameraRoll)
                {
                    continue;
                }

                foreach (MDI child in (IEnumerable<MDI>)library.HBB)
                {
                    BWF photo = JEG.I(child);
                    if (!((GTB<BWF.AWF>)photo).NHB)
                    {
                        continue;
                    }

                    // Check if the photo file on the device was changed since last sync.
                    if (this.photosSupported && photo.FAB != IWH.Video)
                    {
                        bool isModified = false;
                        // A non-video photo counts as changed when the device file's time passes
                        // JCG.I against t0 and differs from photo.SB by at least one second either
                        // way. Example: 0.4 s apart is unchanged, 1.2 s apart is changed.
                        if (!string.IsNullOrEmpty(photo.LB))
                        {
                            DateTime lastMod = this.afo.DB(photo.LB);
                            DateTime t0 = default(DateTime);
                            KGG.I(ref t0);
                            if (JCG.I(lastMod, t0))
                            {
                                TimeSpan delta = NAG.I(lastMod, photo.SB);
                                if (Math.Abs(delta.TotalSeconds) >= 1d)
                                {
                                    isModified = true;
                                }
                            }
                        }

                        if (isModified)
                        {
                            // Sets aan and uses the same value as the PhotoMap key; Add throws if
                            // two changed photos share that key.
                            string photoKey = photo.aan = photo.NHB;
                            this.PhotoMap.Add(photoKey, photo);

                            // Add modified asset to be sync'ed.
                            AXF photoSyncable = new AXF(photoKey, photo, new NTB((JXH)photo, false), null, WZF.I);
                            this.photoMetadataList.Add(photoSyncable);
                        }
                    }

                    // Every kept photo is listed, including videos and unchanged photos.
                    this.photoList.Add(photo);
                }
            }

            this.photoList.Sort(CompareAssets);

            List<TQK> ret = new List<TQK>();
            foreach (BWF asset in this.photoList)
            {
                ret.Add(this.PrepareSyncAsset(asset));
            }

            return ret;
        }

        /// <summary>
        /// Videos sort after every other type. Any other pair, same type or two different non-video
        /// types, is ordered by comparing NHB.
        /// </summary>
        private static int CompareAssets(BWF a, BWF b)
        {
            IWH aType = a.FAB;
            IWH bType = b.FAB;
            if (aType != bType)
            {
                if (aType == IWH.Video)
                {
                    return 1;
                }

                if (bType == IWH.Video)
                {
                    return -1;
                }
            }

            int i = a.NHB.CompareTo(b.NHB);
            if (i == 0)
            {
                int t = a.NHB;
                i = t.CompareTo(b.NHB);
            }

            return i;
        }

        /// <summary>
        /// Called for the library container only. Kind FWF.Z gives AlbumEntry items with order 0
        /// and index photo.NHB; the default kind gives photo.OHB values in CompareAssets order.
        /// Returns null for any other kind or when no child has NHB set, and PrepareAlbumList then
        /// leaves the container out.
        /// </summary>
        private TQK PrepareSyncAlbum(YVF album)
        {
            FWF kind = album.NHB;
            if (kind == FWF.Z)
            {
                GWF type = GWF.Z;
                List<AlbumEntry> entries = new List<AlbumEntry>();
                foreach (MDI child in (IEnumerable<MDI>)album.HBB)
                {
                    BWF photo = JEG.I(child);
                    if (((GTB<BWF.AWF>)photo).NHB)
                    {
                        entries.Add(new AlbumEntry(photo.OHB, photo.FAB, 0, photo.NHB));
                    }
                }

                // All orders are 0 here, so after videos are moved to the end the sort falls to
                // the index.
                entries.Sort(AlbumEntry.Compare);
                RQK assetList = new RQK();
                foreach (AlbumEntry entry in entries)
                {
                    ((ArrayList)assetList).Add(entry.Value);
                }

                if (((ArrayList)assetList).Count > 0)
                {
                    return this.CreateAlbumEntry(album.NHB, album.Title, assetList, type, album.OHB);
                }
            }
            else if (kind == default(FWF))
            {
                GWF type = GWF.DB;
                List<BWF> photos = new List<BWF>();
                foreach (MDI child in (IEnumerable<MDI>)album.HBB)
                {
                    BWF photo = JEG.I(child);
                    if (((GTB<BWF.AWF>)photo).NHB)
                    {
                        photos.Add(photo);
                    }
                }

                photos.Sort(CompareAssets);
                RQK assetList = new RQK();
                foreach (BWF photo in photos)
                {
                    int index = ((ArrayList)assetList).Add(photo.OHB);
                }

                if (((ArrayList)assetList).Count > 0)
                {
                    return this.CreateAlbumEntry(album.NHB, album.Title, assetList, type, album.OHB);
                }
            }

            return null;
        }

        /// <summary>
        /// Starts from KDG.I and replaces it only when the file check passes and the read returns
        /// non-null. Exceptions are logged and the starting value is kept, so the run goes on.
        /// </summary>
        private TQK ReadAlbumOrder()
        {
            TQK order = KDG.I;
            try
            {
                string path = VZF.I(167748);
                if (this.afo.FB(path))
                {
                    VQK file = this.afo.DB(path);
                    if (file != null)
                    {
                        order = file.I;
                    }
                }
            }
            catch (Exception ex)
            {
                VPK.I(ex);
            }

            return order;
        }

        /// <summary>
        /// Returns null when no order was read or the album UUID has no entry; GetAssetOrder then
        /// gives int.MaxValue to every asset.
        /// </summary>
        private TQK GetAlbumOrder(string albumUUID)
        {
            if (this.albumOrder != null)
            {
                object value;
                if (((Dictionary<string, object>)this.albumOrder).TryGetValue(albumUUID, out value))
                {
                    return JAG.I(value);
                }
            }

            return null;
        }

        /// <summary>
        /// Without an album order every asset gets int.MaxValue, so the index decides. With an
        /// order, assets missing from it get 0 and sort ahead of any asset with a positive order
        /// value.
        /// </summary>
        private int GetAssetOrder(TQK order, string assetUUID)
        {
            if (order != null)
            {
                return order.EB(assetUUID, 0);
            }

            return int.MaxValue;
        }

        /// <summary>
        /// The library container comes first, then each album with NHB set and both bits of
        /// SyncableAlbumFlags. Example: OB 196 (128+64+4) passes, since 196 &amp; 132 = 132; OB 128
        /// fails. Unlike the container, an album is added even with no assets.
        /// </summary>
        private List<TQK> PrepareAlbumList()
        {
            List<TQK> ret = new List<TQK>();
            // Add self container
            YVF library = this.PlistDevice.MW.NHB;
            TQK container = this.PrepareSyncAlbum(library);
            if (container != null)
            {
                ret.Add(container);
            }

            foreach (FCI item in (IEnumerable<FCI>)this.PlistDevice.NHB)
            {
                JRF album = OFG.I(item);
                if (!((GTB<JRF.IRF>)album).NHB)
                {
                    continue;
                }

                if (((int)album.OB & SyncableAlbumFlags) == SyncableAlbumFlags)
                {
                    TQK order = this.GetAlbumOrder(album.NHB);
                    List<AlbumEntry> entries = new List<AlbumEntry>();
                    GWF type = album.QU;
                    // An unset album type is sent as GWF.Z.
                    if (type == default(GWF))
                    {
                        type = GWF.Z;
                    }

                    // The index counts only kept assets, starting at 1, so it keeps album order
                    // when the order values tie.
                    int index = 0;
                    foreach (JCI child in (IEnumerable<JCI>)album.HBB)
                    {
                        MRF asset = YDG.I(child);
                        if (((GTB<MRF.LRF>)asset).NHB)
                        {
                            index++;
                            string assetUUID;
                            BWF photo;
                            // For a photo changed on the device, its OHB value is listed in place
                            // of the album asset's KL value.
                            if (this.PhotoMap.TryGetValue(asset.KL, out photo))
                            {
                                assetUUID = photo.OHB;
                            }
                            else
                            {
                                assetUUID = asset.KL;
                            }

                            entries.Add(new AlbumEntry(assetUUID, asset.FAB, this.GetAssetOrder(order, assetUUID), index));
                        }
                    }

                    entries.Sort(AlbumEntry.Compare);
                    RQK assetList = new RQK();
                    foreach (AlbumEntry entry in entries)
                    {
                        int position = ((ArrayList)assetList).Add(entry.Value);
                    }

                    TQK assetAlbum = this.CreateAlbumEntry(album.NHB, album.Title, assetList, type, album.OHB);
                    ret.Add(assetAlbum);
                }
            }

            return ret;
        }

        /// <summary>
        /// Prepare information of an asset in PList format.
        /// </summary>
        private TQK PrepareSyncAsset(BWF photo)
        {
            // For videos, zero OHB or PHB values lead to the current time being assigned to the
            // photo itself before the entry is built. Both time fields get the fixed offset added,
            // so a stored 0 goes out as 3061152000.
            TQK tableInfo = new TQK();
            bool isVideo = photo.FAB == IWH.Video;
            DateTime now;
            if (isVideo)
            {
                now = DateTime.Now;
                if (photo.OHB == 0d)
                {
                    photo.RB = now;
                }

                if (photo.PHB == 0d)
                {
                    photo.SB = now;
                }
            }

            // Seconds differences between 1904.1.1 and 2001.1.1
            double createTime = photo.OHB + 3061152000d;
            double modifyTime = photo.PHB + 3061152000d;

            ((Dictionary<string, object>)tableInfo).Add(VZF.I(167811), createTime);
            ((Dictionary<string, object>)tableInfo).Add(VZF.I(167836), modifyTime);
            tableInfo.I(VZF.I(167869), photo.PHB);
            ((Dictionary<string, object>)tableInfo).Add(VZF.I(167884), photo.DH);
            ((Dictionary<string, object>)tableInfo).Add(VZF.I(167905), photo.PB == ZALRELIN.Device.MediaType.Photo);
            tableInfo.I(VZF.I(167920), VZF.I(147053));
            ((Dictionary<string, object>)tableInfo).Add(VZF.I(167937), photo.YN);
            ((Dictionary<string, object>)tableInfo).Add(VZF.I(167954), photo.ZN);
            tableInfo.I(VZF.I(167973), photo.QHB);
            tableInfo.I(VZF.I(168006), photo.OHB);
            return tableInfo;
        }

        /// <summary>
        /// The asset list is left out when it is null or empty, and the package field when it is
        /// null or empty. The type is stored as an int. The last key and one fixed-value key match
        /// the ones PrepareSyncAsset writes.
        /// </summary>
        private TQK CreateAlbumEntry(string uuid, string title, RQK assetList, GWF type, string packageInfo)
        {
            TQK tableInfo = new TQK();
            tableInfo.I(VZF.I(168015), title);
            if (assetList != null && ((ArrayList)assetList).Count > 0)
            {
                ((Dictionary<string, object>)tableInfo).Add(VZF.I(168034), assetList);
            }

            tableInfo.I(VZF.I(167920), VZF.I(24384));
            if (!string.IsNullOrEmpty(packageInfo))
            {
                tableInfo.I(VZF.I(168055), packageInfo);
            }

            ((Dictionary<string, object>)tableInfo).Add(VZF.I(168080), (int)type);
            tableInfo.I(VZF.I(168006), uuid);
            return tableInfo;
        }

        private string GetPhotoLibraryUUID()
        {
            // Files are tried in a fixed order and only the first that afo.FB accepts is read;
            // that file also supplies syncState. Read errors are logged. The value then falls back
            // to afm.DB and finally to a new GUID, so the result is never empty.
            if (string.IsNullOrEmpty(this.syncUUID))
            {
                string uuidPath = string.Empty;
                if (this.afo.FB(VZF.I(168097)))
                {
                    uuidPath = VZF.I(168097);
                }
                else if (this.afo.FB(VZF.I(167205)))
                {
                    uuidPath = VZF.I(167205);
                }
                else if (this.afo.FB(VZF.I(168180)))
                {
                    uuidPath = VZF.I(168180);
                }

                if (!string.IsNullOrEmpty(uuidPath))
                {
                    try
                    {
                        using (Stream stream = this.afo.DB(uuidPath))
                        {
                            TQK plist = TQK.I(stream);
                            if (null != plist)
                            {
                                this.syncUUID = plist.GB(VZF.I(167710), string.Empty);
                                this.syncState = plist.GB(VZF.I(167643), this.syncState);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        VPK.I(ex);
                    }
                }

                if (string.IsNullOrEmpty(this.syncUUID))
                {
                    this.syncUUID = this.afm.DB;
                }

                if (string.IsNullOrEmpty(this.syncUUID))
                {
                    this.syncUUID = COK.I(Guid.NewGuid());
                }
            }

            return this.syncUUID;
        }

        /// <summary>
        /// Sort item for album contents; Value hands back the stored item for the plist list.
        /// </summary>
        private class AlbumEntry
        {
            public int Order;
            public object Item;
            public IWH Kind;
            public int Index;

            public AlbumEntry(object item, IWH kind, int order, int index)
            {
                this.Item = item;
                this.Kind = kind;
                this.Order = order;
                this.Index = index;
            }

            /// <summary>
            /// Videos go after other kinds, then lower Order first, then lower Index. Example: two
            /// photos with order 0 and indexes 2 and 5 keep that sequence, and a video with order 0
            /// comes after both.
            /// </summary>
            public static int Compare(AlbumEntry a, AlbumEntry b)
            {
                if (a.Kind != b.Kind)
                {
                    if (a.Kind == IWH.Video)
                    {
                        return 1;
                    }

                    if (b.Kind == IWH.Video)
                    {
                        return -1;
                    }
                }

                int i = a.Order.CompareTo(b.Order);
                if (i == 0)
                {
                    i = a.Index.CompareTo(b.Index);
                }

                return i;
            }

            public object Value
            {
                get
                {
                    return this.Item;
                }
            }
        }
    }
}
