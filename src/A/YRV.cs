using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using ZALRELIN;
using WU;
using WUL;

namespace A
{
    internal class YRV : IMV
    {
        private const string SyncFolder = "Photos/Sync/";
        private const string PhotoLibraryPlistPath = "Photos/Sync/PhotoLibrary.plist";
        private const string CurrentLibraryUuidPath = "Photos/Sync/CurrentLibraryUUID.plist";
        private const string LastSyncedPlistPath = "Photos/Sync/PhotoLibrary.plist.lastsynced";
        private const string ThumbsFolder = "Photos/Thumbs/";
        private const string AlbumOrderPath = "PhotoData/Sync/assetsAlbumOrder";
        /// <summary>
        /// Bit mask 128 + 4; BuildAlbumEntries keeps an album only when both bits are set in GL, so
        /// GL 134 passes (134 &amp; 132 = 132) while GL 128 fails (128 &amp; 132 = 128).
        /// </summary>
        private const int SyncedAlbumFlags = 132;

        private ZIV library;
        /// <summary>
        /// Keyed by each changed photo's JU value, which is also copied into ro; BuildAlbumEntries
        /// uses these keys to swap member ids for the photo's AU value.
        /// </summary>
        private Dictionary<string, CIV> modifiedPhotos;
        private List<FRX> photoEntries;
        private List<CIV> photos;
        private List<FRX> albumEntries;
        private List<ERV> syncTasks;
        /// <summary>
        /// Count taken before BuildPhotoEntries appends tasks for changed photos, so when commit
        /// returns no response, success depends only on the caller's own tasks.
        /// </summary>
        private int initialTaskCount;
        /// <summary>
        /// Starts from a fixed DAV string; GetLibraryUuid replaces it with the version read from
        /// the device when one is found.
        /// </summary>
        private string libraryVersion;
        /// <summary>
        /// Cached after the first GetLibraryUuid call, so the lookup and any new Guid happen once
        /// per instance.
        /// </summary>
        private string libraryUuid;
        private bool replacesInPlace;
        private FRX albumOrder;
        /// <summary>
        /// The Comparison delegates are created lazily on first use and, being static, are shared
        /// by every instance.
        /// </summary>
        private static Comparison<CIV> photoComparison;
        private static Comparison<KRV> orderedItemComparison;
        private static Comparison<CIV> albumPhotoComparison;
        private static Comparison<KRV> albumItemComparison;

        public YRV(JVL connection, RMV[] tasks, ZIV database, Device.SyncCompletedHandler completedHandler, object userState)
            : base(connection, tasks, Device.MediaType.Photo, Device.MediaCategoryType.Photo, completedHandler, userState)
        {
            libraryVersion = DAV.I(147518);
            library = database;
            // TYV.I weighs the database's version value against 8.3; its result turns on the whole
            // changed-photo path: detection, backup paths, restore and record refresh.
            replacesInPlace = TYV.I(database.JU.AW.VH, new Version(8, 3));
        }

        /// <summary>
        /// Must run before any entry is built: modifiedPhotos has to exist before BuildPhotoEntries
        /// clears it, albumOrder must be loaded before BuildAlbumEntries reads it, and album
        /// entries come after photo entries because they rely on modifiedPhotos.
        /// </summary>
        private void PrepareSync()
        {
            syncTasks = new List<ERV>();
            foreach (RMV task in wj)
            {
                // VKV.I returns null for tasks it does not turn into an ERV; those, and tasks
                // whose ZL is already true, never join syncTasks.
                ERV syncTask = VKV.I(task);
                if (syncTask != null)
                {
                    if (!((KMN)syncTask).ZL)
                    {
                        syncTasks.Add(syncTask);
                        syncTask.YV();
                        UUX fileInfo = OKV.I(((MMV)syncTask).YV);
                        if (fileInfo != null)
                        {
                            // QW and BW are taken from the OKV.I result only when the rn and Z
                            // flags are false, so values already set on the item are kept.
                            if (!syncTask.YV.rn)
                            {
                                syncTask.YV.QW = fileInfo.LL;
                            }
                            if (!syncTask.YV.Z)
                            {
                                syncTask.YV.BW = fileInfo.WL;
                            }
                        }
                    }
                }
            }
            // Captured before BuildPhotoEntries runs, because that call appends further tasks to
            // syncTasks.
            initialTaskCount = syncTasks.Count;
            modifiedPhotos = new Dictionary<string, CIV>();
            albumOrder = LoadAlbumOrder();
            photoEntries = BuildPhotoEntries();
            albumEntries = BuildAlbumEntries();
        }

        /// <summary>
        /// Returns true only when the commit step succeeds and either BB accepts the lock after
        /// transfer or there was no response and no caller task; every other path, including an
        /// exception, returns false.
        /// </summary>
        protected override bool I(object state)
        {
            bool result = false;
            if (aew())
            {
                base.YV = 6;
                int transferred = 0;
                bool locked = false;
                FV();
                base.IW(10);
                if (base.YV())
                {
                    base.IW(20);
                    base.CV();
                    XJN sessionLock = aeu();
                    // OnSyncCompleted is attached here, so a DL result reported during the sync
                    // cancels the pending tasks.
                    XJN syncLock = base.YV(new Device.SyncCompletedHandler(OnSyncCompleted), OAV.I);
                    try
                    {
                        PrepareSync();
                        EV(DAV.I(146358));
                        base.IW(30);
                        base.CV();
                        FRX plist = BuildLibraryPlist();
                        // The FRX text is built and passed to JKN.I only when JKN.I(MKN.JU)
                        // returns true, which keeps ToString off the usual path.
                        if (JKN.I(MKN.JU))
                        {
                            JKN.I(BTV.I(DAV.I(24248), plist.ToString()), MKN.JU);
                        }
                        EV(DAV.I(146405));
                        base.IW(40);
                        base.CV();
                        // SL is called for this path only when PL returns false for it.
                        if (!wi.PL(DAV.I(146452)))
                        {
                            wi.SL(DAV.I(146452));
                        }
                        if (!base.ZL)
                        {
                            EV(DAV.I(146477));
                            this.YV(wi, DAV.I(146524), plist);
                            base.IW(50);
                            base.CV();
                            FRX response;
                            // Backup paths are recorded inside PrepareCommit, before the commit
                            // call, so the finally block can undo them whether or not the commit
                            // succeeds.
                            if (PrepareCommit(out response))
                            {
                                EV(DAV.I(146585));
                                CV();
                                base.IW(60);
                                base.CV();
                                // adn is paired with the ado call in the finally block through the
                                // locked flag, so ado runs only after adn has run.
                                library.adn();
                                locked = true;
                                if (response != null)
                                {
                                    transferred = TransferFiles(response);
                                    result = base.BB(syncLock);
                                }
                                else
                                {
                                    // With no response there is nothing to transfer: the sync
                                    // counts as successful only when the caller supplied no tasks.
                                    // For example, with 2 caller tasks and no response the result
                                    // is false.
                                    result = initialTaskCount == 0;
                                }
                            }
                            else
                            {
                                base.IW(70);
                                base.CV();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        JKN.Z(DAV.I(24287), ex);
                        base.YV = ex;
                        ((KMN)this).WL = ex.Message;
                        base.YV(2);
                    }
                    finally
                    {
                        // Runs even after an exception, before the lock objects are finished with,
                        // so any rp path not cleared by a transfer is handled while the connection
                        // is still held.
                        RestoreBackups();
                        base.IW(80);
                        if (base.ZL)
                        {
                            base.YV(2);
                        }
                        base.IW(90);
                        base.CV();
                        base.BB(sessionLock);
                        sessionLock.DL();
                        syncLock.DL();
                        // RefreshSyncedItems runs only when at least one file transferred, and it
                        // gets the overall result to decide whether tasks are marked complete.
                        if (transferred > 0)
                        {
                            RefreshSyncedItems(result);
                        }
                        if (locked)
                        {
                            library.ado();
                        }
                        base.IW(100);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// For each changed photo, pairs its TL path with a derived path; the derived path is kept
        /// in rp only when wi.QL reports true, so RestoreBackups and TransferFiles see only pairs
        /// that were actually recorded.
        /// </summary>
        private bool PrepareCommit(out FRX response)
        {
            if (replacesInPlace && modifiedPhotos.Count > 0)
            {
                foreach (CIV photo in modifiedPhotos.Values)
                {
                    string path = photo.TL;
                    string backupPath = BTV.I(path, DAV.I(146632));
                    if (wi.QL(path, backupPath))
                    {
                        photo.rp = backupPath;
                    }
                }
            }
            FV();
            return base.YV(out response);
        }

        /// <summary>
        /// modifiedPhotos is null when PrepareSync failed before creating it, so the null check
        /// lets this run safely from I's finally block. The loop stops as soon as BL on wi reads
        /// false.
        /// </summary>
        private void RestoreBackups()
        {
            if (replacesInPlace && modifiedPhotos != null)
            {
                foreach (CIV photo in modifiedPhotos.Values)
                {
                    if (!((VOL)wi).BL)
                    {
                        break;
                    }
                    string backupPath = photo.rp;
                    if (!string.IsNullOrEmpty(backupPath) && wi.OL(backupPath))
                    {
                        string path = photo.TL;
                        // Arguments are reversed from the call in PrepareCommit, moving the stored
                        // path back to TL; rp is then reset so a second call does nothing for this
                        // photo.
                        wi.QL(backupPath, path);
                        photo.rp = BHV.I;
                    }
                }
            }
        }

        /// <summary>
        /// Acts only on the DL result; it sets EV to false and calls DL on each task that has not
        /// completed, leaving finished tasks as they are.
        /// </summary>
        private void OnSyncCompleted(object sender, Device.SyncCompletedEventArgs e)
        {
            PRN syncResult = e.Result;
            if (syncResult != PRN.DL)
            {
                return;
            }
            base.EV = false;
            foreach (RMV task in wj)
            {
                if (!((VMN)task).IsCompleted)
                {
                    ((KMN)task).DL();
                }
            }
        }

        /// <summary>
        /// Unlike OnSyncCompleted, calls DL on every task without checking completion.
        /// </summary>
        protected override void XW(EventArgs e)
        {
            foreach (RMV task in wj)
            {
                ((KMN)task).DL();
            }
        }

        /// <summary>
        /// Matches each transferred task's item to a fresh record from the library query, keyed by
        /// rq, and updates the item from it. A missing record triggers a retry, so there are at
        /// most four passes, and only the fourth gives up without retrying.
        /// </summary>
        private void RefreshSyncedItems(bool markCompleted)
        {
            bool retry = false;
            int attempts = 0;
            do
            {
                retry = false;
                attempts++;
                JOV query = new JOV(library, true, null, OAV.I);
                // If NB rejects the query, retry stays false and the loop ends after this one
                // pass.
                if (base.NB(query))
                {
                    library.adn();
                    try
                    {
                        using (LRV reader = query.YV)
                        {
                            Dictionary<string, CIV.FIV> records = new Dictionary<string, CIV.FIV>();
                            foreach (CIV.FIV record in reader.WL(library.HZ.JU))
                            {
                                // Records with an empty rq are skipped; a repeated rq keeps the
                                // last record read.
                                if (!string.IsNullOrEmpty(record.rq))
                                {
                                    records[record.rq] = record;
                                }
                            }
                            if (replacesInPlace)
                            {
                                foreach (CIV photo in photos)
                                {
                                    RKQ kind = photo.WY;
                                    // Only photos that are not in modifiedPhotos (ro still null)
                                    // and whose kind is ff or QL are refreshed here; the changed
                                    // photos are handled through their tasks below.
                                    if (photo.ro == null && (kind == RKQ.ff || kind == RKQ.QL))
                                    {
                                        CIV.FIV record;
                                        if (records.TryGetValue(photo.AU, out record))
                                        {
                                            photo.GG();
                                            photo.CQ(record);
                                            photo.YG();
                                            photo.DH();
                                        }
                                    }
                                }
                            }
                            foreach (ERV task in syncTasks)
                            {
                                // Tasks whose EV is false keep updated false and are marked with
                                // YB(false) at the end of the loop.
                                bool updated = ((KMN)task).EV;
                                if (updated)
                                {
                                    updated = false;
                                    CIV item = task.YV;
                                    if (item != null)
                                    {
                                        CIV.FIV record;
                                        if (records.TryGetValue(item.JU, out record))
                                        {
                                            item.GG();
                                            item.CQ(record);
                                            item.YG();
                                            item.DH();
                                            updated = true;
                                        }
                                        else if (attempts <= 3)
                                        {
                                            // Except on the last pass, breaking here leaves the
                                            // rest of the tasks untouched for this pass. They are
                                            // handled again on the retry.
                                            retry = true;
                                            base.TB(3000);
                                            break;
                                        }
                                        // Reached when the record was found or when this is the
                                        // last pass; on the last pass a missing record leaves
                                        // updated false, so YB gets false.
                                        item.AU();
                                    }
                                }
                                ((KMN)task).YB(markCompleted && updated);
                            }
                        }
                    }
                    finally
                    {
                        library.ado();
                    }
                }
            }
            while (retry && attempts <= 3);
        }

        /// <summary>
        /// Returns how many tasks transferred. Every requested entry that no task claimed counts as
        /// missing: if the response lists 3 paths and only 2 match eligible tasks, EV gets -1 for
        /// the third path and the count logged is 1.
        /// </summary>
        private int TransferFiles(FRX response)
        {
            int transferred = 0;
            int missing = 0;
            Dictionary<string, IMV.XMV> requestedFiles = ParseFileEntries(response);
            if (!wi.PL(DAV.I(146641)))
            {
                wi.SL(DAV.I(146641));
            }
            if (syncTasks.Count > 0)
            {
                foreach (ERV task in syncTasks)
                {
                    if (base.ZL)
                    {
                        break;
                    }
                    // A task is tried only when ZL is false, EV is true and its YV key is among
                    // the requested paths; every other task gets EV with -1 and YB(false).
                    if (!((KMN)task).ZL && ((KMN)task).EV)
                    {
                        IMV.XMV entry;
                        if (requestedFiles.TryGetValue(task.YV, out entry))
                        {
                            if (TransferItem(task, entry))
                            {
                                CIV item = task.YV;
                                string backupPath = item.rp;
                                // A non-null rp marks a changed photo: JU is set back from ro, and
                                // a recorded path is passed to wf.I.QL and cleared so
                                // RestoreBackups skips it.
                                if (backupPath != null)
                                {
                                    item.JU = item.ro;
                                    if (!string.IsNullOrEmpty(backupPath))
                                    {
                                        wf.I.QL(backupPath);
                                        item.rp = BHV.I;
                                    }
                                }
                                transferred++;
                            }
                            // Skips the failure marking below even when TransferItem failed,
                            // because TransferItem has already called YB and EV for that case.
                            continue;
                        }
                    }
                    EV(task.YV, -1);
                    ((KMN)task).YB(false);
                }
            }
            if (requestedFiles.Count > 0)
            {
                foreach (KeyValuePair<string, IMV.XMV> pair in requestedFiles)
                {
                    if (base.ZL)
                    {
                        break;
                    }
                    // wo is set by TransferItem on success and on failure, so a false wo here
                    // means no task asked for this path.
                    if (!pair.Value.wo)
                    {
                        missing++;
                        EV(pair.Key, -1);
                        object[] args = VTV.I(1);
                        args[0] = pair.Key;
                        JKN.I(MKN.WL, DAV.I(146670), args);
                    }
                }
            }
            if (missing > 0)
            {
                object[] args = VTV.I(1);
                args[0] = missing;
                JKN.I(MKN.WL, DAV.I(146737), args);
            }
            return transferred;
        }

        /// <summary>
        /// Calls YV on the task with wf and this instance's progress handler; on success, UV then
        /// decides the final result. entry.wo is set in every case, so the entry is never counted
        /// as missing.
        /// </summary>
        private bool TransferItem(ERV task, IMV.XMV entry)
        {
            bool success = false;
            success = task.YV(wf, new ProgressChangedEventHandler(((IMV)this).YV));
            if (success)
            {
                success = UV(entry.I, ((MMV)task).YV);
            }
            else
            {
                EV(entry.I, -1);
            }
            ((KMN)task).YB(success);
            entry.wo = true;
            return success;
        }

        /// <summary>
        /// Keyed by path, with missing fields defaulting to an empty string, false and -1.
        /// Dictionary.Add throws on a repeated path, and that exception reaches the catch in I.
        /// With no list key present the result is empty, so every task fails in TransferFiles.
        /// </summary>
        private Dictionary<string, IMV.XMV> ParseFileEntries(FRX response)
        {
            Dictionary<string, IMV.XMV> entries = new Dictionary<string, IMV.XMV>();
            object value = null;
            if (response.I(DAV.I(146784), ref value))
            {
                ERX list = BKV.I(value);
                foreach (object element in (ArrayList)list)
                {
                    FRX item = PTV.I(element);
                    string path = item.OL(DAV.I(146837), string.Empty);
                    string name = item.OL(DAV.I(146852), string.Empty);
                    bool flag = item.QL(DAV.I(146871), false);
                    int index = item.BL(DAV.I(146892), -1);
                    IMV.XMV entry = new IMV.XMV(path, name, flag, index);
                    entries.Add(path, entry);
                }
            }
            return entries;
        }

        private FRX BuildLibraryPlist()
        {
            FRX plist = new FRX();
            // Called before the version is written because GetLibraryUuid may replace
            // libraryVersion with the value read from the device.
            string uuid = GetLibraryUuid();
            plist.I(DAV.I(146929), libraryVersion);
            plist.I(DAV.I(146960), DAV.I(146983));
            plist.I(DAV.I(146996), uuid);
            ERX entries = new ERX();
            ((Dictionary<string, object>)plist).Add(DAV.I(147019), entries);
            ((ArrayList)entries).AddRange(photoEntries);
            ((ArrayList)entries).AddRange(albumEntries);
            // When there are neither photo entries nor album entries, a single root album entry
            // with no items is written instead; its empty uuid is left out by CreateAlbumEntry.
            if (((ArrayList)entries).Count == 0)
            {
                EIV root = library.HZ.JU;
                ((ArrayList)entries).Add(CreateAlbumEntry(root.JU, root.Title, null, QRV.QL, string.Empty));
            }
            return plist;
        }

        private List<FRX> BuildPhotoEntries()
        {
            modifiedPhotos.Clear();
            photos = new List<CIV>();
            // Only albums whose Category is HNP.WL are scanned, and within them only photos whose
            // JU flag is true. A photo met in two such albums would hit modifiedPhotos.Add twice,
            // which throws.
            foreach (RAP node in (IEnumerable<RAP>)library.HZ)
            {
                EIV album = IZV.I(node);
                if (album.Category == HNP.WL)
                {
                    foreach (NAP child in (IEnumerable<NAP>)album.IG)
                    {
                        CIV photo = QZV.I(child);
                        if (((XKQ<CIV.FIV>)photo).JU)
                        {
                            if (replacesInPlace)
                            {
                                if (photo.WY != RKQ.Z)
                                {
                                    bool changed = false;
                                    // The time from wi.QL is compared with BW only when XHV.I
                                    // accepts it against a default DateTime passed through QKV.I.
                                    if (!string.IsNullOrEmpty(photo.TL))
                                    {
                                        DateTime modified = wi.QL(photo.TL);
                                        DateTime unset = default(DateTime);
                                        QKV.I(ref unset);
                                        if (XHV.I(modified, unset))
                                        {
                                            TimeSpan difference = WTV.I(modified, photo.BW);
                                            // Anything at or over one second counts as a change: a
                                            // 0.4 s gap is ignored and a 1.0 s gap is not, in
                                            // either direction.
                                            if (Math.Abs(difference.TotalSeconds) >= 1d)
                                            {
                                                changed = true;
                                            }
                                        }
                                    }
                                    if (changed)
                                    {
                                        string id = photo.ro = photo.JU;
                                        modifiedPhotos.Add(id, photo);
                                        // The new task is appended after initialTaskCount was
                                        // taken, so it is transferred but does not count toward
                                        // the no-response result in I.
                                        ERV task = new ERV(id, photo, new KSP(photo, false), null, OAV.I);
                                        syncTasks.Add(task);
                                    }
                                }
                            }
                            photos.Add(photo);
                        }
                    }
                }
            }
            List<CIV> sorted = photos;
            if (photoComparison == null)
            {
                photoComparison = new Comparison<CIV>(ComparePhotos);
            }
            // Entries are built after sorting, so their order follows ComparePhotos.
            sorted.Sort(photoComparison);
            List<FRX> entries = new List<FRX>();
            foreach (CIV photo in photos)
            {
                entries.Add(BuildPhotoEntry(photo));
            }
            return entries;
        }

        /// <summary>
        /// A photo whose kind is RKQ.Z sorts after every photo of another kind; any other pair,
        /// same kind or not, is ordered by JU, with a second JU comparison used only on a tie.
        /// </summary>
        private static int ComparePhotos(CIV first, CIV second)
        {
            RKQ firstKind = first.WY;
            RKQ secondKind = second.WY;
            if (firstKind != secondKind)
            {
                if (firstKind == RKQ.Z)
                {
                    return 1;
                }
                if (secondKind == RKQ.Z)
                {
                    return -1;
                }
            }
            int comparison;
            double firstDate = first.JU;
            comparison = firstDate.CompareTo(second.JU);
            if (comparison == 0)
            {
                int firstIndex = first.JU;
                comparison = firstIndex.CompareTo(second.JU);
            }
            return comparison;
        }

        /// <summary>
        /// Returns null when the kind is neither WRV.Z nor the default or when no photo qualifies,
        /// which lets BuildAlbumEntries leave the root out.
        /// </summary>
        private FRX BuildAlbumEntry(EIV album)
        {
            List<KRV> orderedItems = new List<KRV>();
            ERX items;
            QRV albumKind;
            WRV kind = album.JU;
            if (kind == WRV.Z)
            {
                albumKind = QRV.Z;
                foreach (NAP node in (IEnumerable<NAP>)album.IG)
                {
                    CIV photo = QZV.I(node);
                    if (((XKQ<CIV.FIV>)photo).JU)
                    {
                        // Every item gets order index 0 here, unlike BuildAlbumEntries, which
                        // reads a stored order.
                        orderedItems.Add(new KRV(photo.AU, photo.WY, 0, photo.JU));
                    }
                }
                List<KRV> sortedItems = orderedItems;
                if (orderedItemComparison == null)
                {
                    orderedItemComparison = new Comparison<KRV>(KRV.I);
                }
                sortedItems.Sort(orderedItemComparison);
                items = new ERX();
                foreach (KRV orderedItem in orderedItems)
                {
                    ((ArrayList)items).Add(orderedItem.I);
                }
                if (((ArrayList)items).Count > 0)
                {
                    return CreateAlbumEntry(album.JU, album.Title, items, albumKind, album.AU);
                }
            }
            else if (kind == default(WRV))
            {
                albumKind = QRV.QL;
                List<CIV> albumPhotos = new List<CIV>();
                foreach (NAP node in (IEnumerable<NAP>)album.IG)
                {
                    CIV photo = QZV.I(node);
                    if (((XKQ<CIV.FIV>)photo).JU)
                    {
                        albumPhotos.Add(photo);
                    }
                }
                List<CIV> sortedPhotos = albumPhotos;
                if (albumPhotoComparison == null)
                {
                    albumPhotoComparison = new Comparison<CIV>(ComparePhotos);
                }
                sortedPhotos.Sort(albumPhotoComparison);
                items = new ERX();
                foreach (CIV photo in albumPhotos)
                {
                    ((ArrayList)items).Add(photo.AU);
                }
                if (((ArrayList)items).Count > 0)
                {
                    return CreateAlbumEntry(album.JU, album.Title, items, albumKind, album.AU);
                }
            }
            return null;
        }

        /// <summary>
        /// Falls back to LYV.I when the path check fails, the document is null or reading throws;
        /// the exception is only passed to JKN.I.
        /// </summary>
        private FRX LoadAlbumOrder()
        {
            FRX order = LYV.I;
            try
            {
                string path = DAV.I(147034);
                if (wi.OL(path))
                {
                    CRX document = wi.QL(path);
                    if (document != null)
                    {
                        order = document.I;
                    }
                }
            }
            catch (Exception ex)
            {
                JKN.I(ex);
            }
            return order;
        }

        private FRX GetAlbumOrder(string albumId)
        {
            if (albumOrder != null)
            {
                object value;
                if (((Dictionary<string, object>)albumOrder).TryGetValue(albumId, out value))
                {
                    return IAV.I(value);
                }
            }
            return null;
        }

        /// <summary>
        /// With no stored order for the album, each item gets int.MaxValue; with a stored order, an
        /// item absent from it gets 0, so it ends up ahead of the listed items that have higher
        /// values.
        /// </summary>
        private int GetOrderIndex(FRX order, string itemId)
        {
            if (order != null)
            {
                return order.BL(itemId, 0);
            }
            return int.MaxValue;
        }

        private List<FRX> BuildAlbumEntries()
        {
            List<FRX> entries = new List<FRX>();
            // The root album goes first and only when BuildAlbumEntry returned an entry.
            EIV root = library.HZ.JU;
            FRX rootEntry = BuildAlbumEntry(root);
            if (rootEntry != null)
            {
                entries.Add(rootEntry);
            }
            foreach (AJP node in (IEnumerable<AJP>)library.JU)
            {
                ZPV album = XGV.I(node);
                if (((XKQ<ZPV.HPV>)album).JU)
                {
                    if (((int)album.GL & SyncedAlbumFlags) == SyncedAlbumFlags)
                    {
                        FRX order = GetAlbumOrder(album.JU);
                        List<KRV> orderedItems = new List<KRV>();
                        QRV albumKind = album.RH;
                        if (albumKind == default(QRV))
                        {
                            albumKind = QRV.Z;
                        }
                        int position = 0;
                        foreach (GJP child in (IEnumerable<GJP>)album.IG)
                        {
                            EPV member = IGV.I(child);
                            if (((XKQ<EPV.YPV>)member).JU)
                            {
                                // position counts only included members and starts at 1, so it
                                // records each member's order within the album.
                                position++;
                                string itemId;
                                CIV photo;
                                // Changed photos are listed under their AU value rather than the
                                // member's EX value, and the order lookup below uses that swapped
                                // id.
                                if (modifiedPhotos.TryGetValue(member.EX, out photo))
                                {
                                    itemId = photo.AU;
                                }
                                else
                                {
                                    itemId = member.EX;
                                }
                                orderedItems.Add(new KRV(itemId, member.WY, GetOrderIndex(order, itemId), position));
                            }
                        }
                        List<KRV> sortedItems = orderedItems;
                        if (albumItemComparison == null)
                        {
                            albumItemComparison = new Comparison<KRV>(KRV.I);
                        }
                        sortedItems.Sort(albumItemComparison);
                        ERX items = new ERX();
                        foreach (KRV orderedItem in orderedItems)
                        {
                            ((ArrayList)items).Add(orderedItem.I);
                        }
                        // Added even when items is empty, since CreateAlbumEntry then leaves out
                        // the items key; this differs from BuildAlbumEntry, which drops empty
                        // albums.
                        FRX entry = CreateAlbumEntry(album.JU, album.Title, items, albumKind, album.AU);
                        entries.Add(entry);
                    }
                }
            }
            return entries;
        }

        private FRX BuildPhotoEntry(CIV photo)
        {
            // Only photos of kind RKQ.Z get QW and BW filled with the current time, and only when
            // the stored values read 0.
            bool isNew = photo.WY == RKQ.Z;
            DateTime now;
            if (isNew)
            {
                now = DateTime.Now;
                if (photo.AU == 0d)
                {
                    photo.QW = now;
                }
                if (photo.TU == 0d)
                {
                    photo.BW = now;
                }
            }
            FRX entry = new FRX();
            entry.I(DAV.I(147097), photo.TU);
            ((Dictionary<string, object>)entry).Add(DAV.I(147112), photo.AU + 3.061152e+09);
            ((Dictionary<string, object>)entry).Add(DAV.I(147137), photo.LW == Device.MediaType.Video);
            // The same key is written with a different value by CreateAlbumEntry, so photo and
            // album entries share the key but not its value.
            entry.I(DAV.I(147152), DAV.I(126536));
            ((Dictionary<string, object>)entry).Add(DAV.I(147169), photo.OR);
            ((Dictionary<string, object>)entry).Add(DAV.I(147186), photo.PR);
            ((Dictionary<string, object>)entry).Add(DAV.I(147205), photo.TU + 3.061152e+09);
            entry.I(DAV.I(147238), photo.HU);
            entry.I(DAV.I(147271), photo.AU);
            return entry;
        }

        private FRX CreateAlbumEntry(string id, string title, ERX items, QRV albumKind, string uuid)
        {
            FRX entry = new FRX();
            entry.I(DAV.I(147280), title);
            // The items key is omitted when items is null or empty, and the uuid key when uuid is
            // null or empty.
            if (items != null)
            {
                if (((ArrayList)items).Count > 0)
                {
                    ((Dictionary<string, object>)entry).Add(DAV.I(147299), items);
                }
            }
            entry.I(DAV.I(147152), DAV.I(24441));
            if (!string.IsNullOrEmpty(uuid))
            {
                entry.I(DAV.I(147320), uuid);
            }
            ((Dictionary<string, object>)entry).Add(DAV.I(147345), (int)albumKind);
            entry.I(DAV.I(147271), id);
            return entry;
        }

        private string GetLibraryUuid()
        {
            if (string.IsNullOrEmpty(libraryUuid))
            {
                string path = string.Empty;
                if (wi.OL(DAV.I(147362)))
                {
                    path = DAV.I(147362);
                }
                else if (wi.OL(DAV.I(146524)))
                {
                    path = DAV.I(146524);
                }
                else if (wi.OL(DAV.I(147445)))
                {
                    path = DAV.I(147445);
                }
                if (!string.IsNullOrEmpty(path))
                {
                    try
                    {
                        using (Stream stream = wi.QL(path))
                        {
                            FRX plist = FRX.I(stream);
                            if (plist != null)
                            {
                                libraryUuid = plist.OL(DAV.I(146996), string.Empty);
                                // Reads the same keys BuildLibraryPlist writes, and keeps the
                                // current version when the key is missing.
                                libraryVersion = plist.OL(DAV.I(146929), libraryVersion);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        JKN.I(ex);
                    }
                }
                if (string.IsNullOrEmpty(libraryUuid))
                {
                    libraryUuid = wg.QL;
                }
                if (string.IsNullOrEmpty(libraryUuid))
                {
                    libraryUuid = CYN.I(Guid.NewGuid());
                }
            }
            return libraryUuid;
        }
    }
}
