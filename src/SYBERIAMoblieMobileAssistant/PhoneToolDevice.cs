using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace SYBERIAMoblieMobileAssistant
{
    internal class PhoneToolDevice : IMV
    {
        private const string kMediaFolder = "iTunes_Control/Sync/Media";

        internal const string kAirlockPath = "Airlock/Media/";

        /// <summary>
        /// {0:D8} zero-pads the batch number to eight digits, so batch 301 becomes
        /// Sync_00000301.plist; the .cig variant takes the same number and holds the bytes returned
        /// by YV.QL for that plist.
        /// </summary>
        private const string kSyncTempPathFmt = "iTunes_Control/Sync/Media/Sync_{0:D8}.plist";

        private const string kSyncTempPathFmtWithCigExt = "iTunes_Control/Sync/Media/Sync_{0:D8}.plist.cig";

        /// <summary>
        /// Local database used throughout one sync: bracketed by JU/AU in I, searched with VF for
        /// missing artwork IDs, and rebuilt through NOV and XVV after the connection closes.
        /// </summary>
        private LSV m_localDBPath;

        /// <summary>
        /// Passes SyncData and Others as fixed media type and category to the base, and keeps only
        /// the local database itself.
        /// </summary>
        public PhoneToolDevice(JVL transFileHandler, RMV[] fileDataArray, LSV localDBPath,
           ZALRELIN.Device.SyncCompletedHandler syncCompleteHandler, object userState)
            : base(transFileHandler, fileDataArray, ZALRELIN.Device.MediaType.SyncData, ZALRELIN.Device.MediaCategoryType.Others, syncCompleteHandler, userState)
        {
            m_localDBPath = localDBPath;
        }

        /// <summary>
        /// Returns true only when the batch was written, the device state was read, and either no
        /// SSV tasks existed or the state differed from LYV.I. In those cases the finally block
        /// also runs RebuildSyncDatabase. Every early exit returns false.
        /// </summary>
        protected override bool I(object state)
        {
            bool hasSyncDatabase = false;
            base.YV = 7;
            int copyCount;
            FRX plist = MakePlist(out copyCount);

            // An empty batch returns before any base step runs, so no files are written and no
            // connection is opened.
            if (copyCount == 0)
            {
                return false;

            }

            base.CV();

            if (aew())
            {
                base.CV();

                bool threadStopFlag = false;

                if (base.YV())
                {
                    // Both objects are released with DL in the finally block, after base.BB has
                    // been called on the connection.
                    XJN connection = aeu();
                    // Registers OnSyncCompleted so that a Stop result raised during the sync
                    // clears EV and marks unfinished items.
                    XJN handler = base.YV(new ZALRELIN.Device.SyncCompletedHandler(OnSyncCompleted), OAV.I);
                    try
                    {
                        base.CV();

                        // Creates the target folder only if wi.PL reports it missing, so repeated
                        // syncs don't fail on an existing folder.
                        if (!wi.PL(DAV.I(23979)))
                        {
                            wi.SL(DAV.I(23979));
                        }

                        string tempPathSrc = string.Empty, tempPathCig = string.Empty;
                        // The first candidate batch number is derived from wg.QL; for example, 3
                        // gives 301. The loop then raises it until wi.OL returns false for that
                        // path.
                        wk = wg.QL * 100 + 1;
                        // The loop is capped below 1000000 and also stops when base.ZL is set. If
                        // it stops at the cap, tempPathSrc keeps the last path it tried, which
                        // wi.OL had not returned false for.
                        while (wk < 1000000 && !base.ZL)
                        {
                            tempPathSrc = string.Format(System.Globalization.NumberFormatInfo.InvariantInfo, kSyncTempPathFmt, wk);
                            if (!wi.OL(tempPathSrc))
                            {
                                break;
                            }

                            wk++;
                        }

                        // MakePlist stored the old wk and timestamp, so both are overwritten here
                        // with the batch number actually chosen before serializing.
                        plist["MDate"] = DateTime.Now;

                        plist["BatchCounts"] = wk;
                        // tempPathSrc is empty only if the loop body never ran, for example when
                        // base.ZL was already set.
                        if (!base.ZL && !string.IsNullOrEmpty(tempPathSrc))
                        {
                            byte[] rawSrc = QVL.I(plist);

                            // The plist file is written only when this second encoding succeeds.
                            // Otherwise neither file is written, EV is cleared and base.YV(-1) is
                            // reported.
                            byte[] rawCig = ((IMV)this).YV.QL(rawSrc);
                            if (rawCig != null)
                            {
                                YV(wi, tempPathSrc, rawSrc);
                                if (rawCig != null)
                                {
                                    tempPathCig = string.Format(System.Globalization.NumberFormatInfo.InvariantInfo, kSyncTempPathFmtWithCigExt, wk);
                                    YV(wi, tempPathCig, rawCig);
                                }
                                if (JKN.I(MKN.Debug))
                                    JKN.I(BTV.I(DAV.I(24248), plist.ToString()), MKN.Debug);
                            }
                            else
                            {
                                base.EV = false;
                                base.YV(-1);
                            }


                            base.CV();
                            if (!base.ZL)
                            {
                                if (base.EV)
                                {
                                    FV();
                                    List<SSV> batchSyncInfo = new List<SSV>();
                                    // Only items for which FGV.I returns an SSV take part in
                                    // record sending; the rest were handled purely through the
                                    // plist.
                                    foreach (RMV item in wj)
                                    {
                                        SSV info = FGV.I(item);
                                        if (info != null)
                                        {
                                            batchSyncInfo.Add(info);
                                        }
                                    }
                                    FRX sync;
                                    if (base.YV(out sync))
                                    {
                                        // With no SSV tasks the database rebuild is still wanted.
                                        // Otherwise the returned state must differ from LYV.I.
                                        hasSyncDatabase = batchSyncInfo.Count == 0 || sync != LYV.I;

                                        if (hasSyncDatabase)
                                        {
                                            base.CV();
                                            if (sync != null)
                                            {
                                                // The flag is set before JU so the finally block
                                                // calls AU exactly when JU ran, even if
                                                // SendMediaRecord throws.
                                                threadStopFlag = true;
                                                m_localDBPath.JU();
                                                int lastMediaRecordID = SendMediaRecord(batchSyncInfo, sync);
                                                // The final result comes from base.BB on the
                                                // completion handler, replacing the earlier true.
                                                hasSyncDatabase = base.BB(handler);

                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // The exception is logged, stored on the base and its message copied into
                        // WL before reporting state 2. Because of the finally block, cleanup still
                        // runs.
                        JKN.Z("System.Exception", ex);
                        base.YV = ex;
                        WL = ex.Message;
                        base.YV(2);
                    }
                    finally
                    {
                        // When base.ZL is set at exit, state 2 is reported even after a normal
                        // run.
                        if (base.ZL)
                        {
                            base.YV(2);
                        }

                        base.CV();

                        bool disconnectResult = base.BB(connection);

                        connection.DL();
                        handler.DL();
                        if (hasSyncDatabase)
                        {
                            // The rebuild runs after both objects are released, so it reads the
                            // device database outside the sync connection.
                            RebuildSyncDatabase();
                        }
                        if (threadStopFlag)
                        {
                            m_localDBPath.AU();
                        }

                    }
                }
            }


            return hasSyncDatabase;
        }

        /// <summary>
        /// Ignores every result except Stop. On Stop, items that have CV set and are not yet
        /// completed are moved to the cancelled state with DL.
        /// </summary>
        private void OnSyncCompleted(object sender, ZALRELIN.Device.SyncCompletedEventArgs e)
        {
            PRN result = e.Result;
            if (result != PRN.Stop)
            {
                return;
            }
            base.EV = false;

            foreach (RMV item in wj)
            {
                if (((YMN)item).CV && !((VMN)item).IsCompleted)
                {
                    ((KMN)item).DL();//设置取消状态
                }
            }
        }

        /// <summary>
        /// Unlike OnSyncCompleted, this calls DL on every item, whatever its completion state.
        /// </summary>
        protected override void XW(EventArgs e)
        {
            RMV taskItem;
            for (int i = 0; i < wj.Length; i++)
            {
                taskItem = wj[i];
                ((KMN)taskItem).DL();
            }
        }

        /// <summary>
        /// Reopens the local database through NOV and, for each task that has file info, replaces
        /// the cached fields with the device's record found by ID JT. XVV then recomputes data from
        /// the refreshed media DB. Any exception is only logged, so a failed rebuild never breaks
        /// the sync result.
        /// </summary>
        private void RebuildSyncDatabase()
        {
            try
            {
                NOV localDatabaseMgr = new NOV(m_localDBPath, true, null, OAV.I);
                if (base.NB(localDatabaseMgr))
                {
                    base.CV();

                    using (OOV dbMgr = localDatabaseMgr.YV)
                    {
                        POV mediaDB = dbMgr.SL();
                        foreach (RMV item in wj)
                        {
                            XSV spi = DYV.I(item);
                            if (spi != null)
                            {
                                NVV fileInfo = ((SSV)spi).YV;

                                if (fileInfo != null)
                                {
                                    NVV.MediaRecord mediaRecord = mediaDB.I(fileInfo.JT);
                                    if (mediaRecord != null)
                                    {
                                        // The order GG, CQ, YG, DH is kept as given. CQ loads the
                                        // device record between the calls around it.
                                        fileInfo.GG();
                                        fileInfo.CQ(mediaRecord);
                                        fileInfo.YG();
                                        fileInfo.DH();
                                    }
                                }
                            }
                        }

                        XVV mediaCount = new XVV(m_localDBPath, mediaDB);
                        mediaCount.I();
                    }
                }
            }
            catch (Exception ex)
            {
                JKN.I(ex);
            }
        }

        /// <summary>
        /// Matches tasks against the device's record states keyed by NW. Tasks with a known key are
        /// updated, and unknown Sync tasks are added. Then every state never visited by an update
        /// is removed with EV(key, -1). The return value counts only successful updates; added
        /// records are not counted.
        /// </summary>
        private int SendMediaRecord(ICollection<SSV> fileDataCollection, FRX sync)
        {
            int workCount = 0;

            Dictionary<string, IMV.NMV> dbFileState = base.YV(sync);

            if (fileDataCollection != null && fileDataCollection.Count > 0)
            {
                // Ensures a second device folder exists before any file is transferred.
                if (!wi.PL(DAV.I(24324)))
                {
                    wi.SL(DAV.I(24324));
                }

                foreach (SSV fileData in fileDataCollection)
                {
                    if (base.ZL)
                    {
                        break;
                    }

                    // Items with ZL set or EV cleared are not transferred; their record is dropped
                    // with EV(NW, -1) instead.
                    if (((KMN)fileData).ZL || !((KMN)fileData).EV)
                    {
                        bool discard = EV(fileData.NW, -1);
                        continue;
                    }

                    IMV.NMV state;
                    if (dbFileState.TryGetValue(fileData.NW, out state))
                    {
                        if (UpdateMediaRecord(fileData, state))
                        {
                            workCount++;
                        }
                    }
                    else if (((KKQ)fileData).YV == SRN.Sync)
                    {
                        bool isOK = AddMediaRecord(fileData);
                    }
                }
            }

            // Runs after the task loop so that states marked by UpdateMediaRecord survive. For
            // example, if three states exist and two tasks matched, only the third is removed.
            foreach (var item in dbFileState)
            {
                if (base.ZL)
                {
                    break;
                }

                if (!item.Value.wr)
                {
                    bool discard = EV(item.Key, -1);
                }
            }

            return workCount;
        }

        /// <summary>
        /// Transfers the file first. On success it writes the full record when YV (or FV as
        /// fallback) exists and EV is set; otherwise it calls UV with just the ID and key. A failed
        /// transfer removes the record with EV(state.I, -1).
        /// </summary>
        private bool UpdateMediaRecord(SSV fileInfo, IMV.NMV state)
        {
            bool Result = false;

            Result = fileInfo.YV(wf, new ProgressChangedEventHandler(YV));

            if (Result)
            {

                FRX fileRecord = fileInfo.YV;
                if (fileRecord == null)
                {
                    fileRecord = fileInfo.FV;
                }

                if (fileRecord != null && fileInfo.EV)
                {
                    if (JKN.I(MKN.Debug))
                    {
                        JKN.Z(DAV.I(24353), MKN.Debug);
                        JKN.Z(fileRecord.ToString(), MKN.Debug);
                    }
                    Result = YV(state.I, ((MMV)fileInfo).YV, fileRecord, string.Empty);
                }
                else
                {
                    Result = UV(state.I, ((MMV)fileInfo).YV);
                }
            }
            else
            {
                EV(state.I, -1);
            }

            ((KMN)fileInfo).YB(Result);

            // The state is marked visited even on failure, which keeps the cleanup pass in
            // SendMediaRecord from removing it again.
            state.wr = true;

            return Result;
        }

        /// <summary>
        /// Uses the decimal text of the file info's JT as the record name. For example, ID 1234
        /// becomes "1234". After a successful transfer it writes the record from FV or calls UV,
        /// and always reports the result through YB.
        /// </summary>
        private bool AddMediaRecord(SSV fileInfo)
        {
            bool Result = false;
            Result = fileInfo.YV(wf, new ProgressChangedEventHandler(YV));

            if (Result)
            {
                string mediaRecordFile;
                long ID = fileInfo.YV.JT;
                mediaRecordFile = ID.ToString();
                string trackUniqueKey = fileInfo.YV.TL;

                FRX mediaRecord = fileInfo.FV;
                if (mediaRecord != null && fileInfo.EV)
                {
                    if (JKN.I(MKN.Debug))
                    {
                        JKN.Z(DAV.I(24353), MKN.Debug);
                        JKN.Z(mediaRecord.ToString(), MKN.Debug);
                    }
                    Result = YV(mediaRecordFile, trackUniqueKey, mediaRecord, string.Empty);
                }
                else
                {
                    Result = UV(mediaRecordFile, trackUniqueKey);
                }
            }

            ((KMN)fileInfo).YB(Result);
            return Result;
        }

        private FRX MakePlist(out int validCount)
        {
            FRX plist = new FRX();
            ERX syncObjects = new ERX();
            plist.Add("SyncItems", syncObjects);
            plist.Add("BatchCounts", wk);
            plist.Add("MDate", DateTime.Now);

            FillSyncItems(syncObjects);

            validCount = syncObjects.Count;
            return plist;
        }


        /// <summary>
        /// Turns each item not flagged by ZL into plist entries. Items that KGV.I resolves are
        /// emitted once per distinct NL, tracked in existedDatabase. All others are handled by
        /// their operation: delete, sync or playlist.
        /// </summary>
        private void FillSyncItems(ERX syncItems)
        {
            Dictionary<long, VMV> existedDatabase = new Dictionary<long, VMV>();

            foreach (RMV rmv in wj)
            {
                if (((KMN)rmv).ZL)
                {
                    continue;
                }

                FRX syncItem;
                SMV fileInfo = KGV.I(((KKQ)rmv).YV);
                if (fileInfo != null)
                {
                    // Two items that resolve to the same NL yield a single media record; the
                    // second item adds nothing.
                    if (!existedDatabase.ContainsKey(fileInfo.JU.NL))
                    {
                        existedDatabase.Add(fileInfo.JU.NL, fileInfo.JU);
                        syncItem = MakeMediaRecord(fileInfo.JU);
                        syncItems.Add(syncItem);
                    }
                }
                else
                {
                    SRN op = ((KKQ)rmv).YV;
                    switch (op)
                    {
                        case SRN.DeleteRecord:
                            {
                                // MakeDeleteRecord returns null for an item with an empty YV, so
                                // such deletes add nothing.
                                syncItem = MakeDeleteRecord(rmv);

                                if (syncItem != null)
                                {
                                    syncItems.Add(syncItem);
                                }

                            }
                            break;
                        case SRN.Sync:
                            SSV originalTask = FGV.I(rmv);
                            if (originalTask != null)
                            {
                                // Only major version 5, major version 8, or exactly 7.0 take the
                                // Deleted/Purge branch. Every other version goes straight to FV.
                                Version osVersion = wf.I.I;
                                if ((osVersion.Major == 7 && osVersion.Minor == 0)
                                    || osVersion.Major == 5
                                    || osVersion.Major == 8)
                                {
                                    bool deletedContains = false;
                                    FRX record = originalTask.YV.JU;

                                    // Both keys are checked only when the record has at least two
                                    // entries; smaller records never count as deleted.
                                    if (record.Count >= 2)
                                    {
                                        deletedContains = record.ContainsKey("Deleted") || record.ContainsKey("Purge");
                                    }

                                    if (deletedContains)
                                    {
                                        syncItem = new FRX();
                                        syncItem.I("emit file ", "foundIgnoredFile add");

                                        // A record marked Deleted or Purge is emitted twice: first
                                        // this entry keyed by the item's ID, then the rebuilt
                                        // record from originalTask.YV after EV(wi) and ack.
                                        syncItem.Add("MediaRecordID", (long)rmv.YV);
                                        syncItems.Add(syncItem);

                                        bool discardResult = originalTask.EV(wi);

                                        originalTask.ack();
                                        syncItem = originalTask.YV(originalTask.YV);
                                    }
                                    else
                                    {
                                        originalTask.ack();
                                        syncItem = originalTask.FV;
                                    }
                                }
                                else
                                {
                                    originalTask.ack();
                                    syncItem = originalTask.FV;
                                }

                                if (syncItem != null)
                                {
                                    syncItems.Add(syncItem);
                                }

                                // KV and EV are optional extra entries, appended after the main
                                // record when present.
                                if (originalTask.KV != null)
                                {
                                    syncItems.Add(originalTask.KV);
                                }
                                if (originalTask.EV != null)
                                {
                                    syncItems.Add(originalTask.EV);
                                }

                            }
                            else if (CGV.I(((KKQ)rmv).YV) != null)
                            {
                                syncItem = MakeTrackRecord(TGV.I(((KKQ)rmv).YV));
                                syncItems.Add(syncItem);
                            }
                            break;
                        case SRN.Playlist:
                            if (UGV.I(((KKQ)rmv).YV) != null)
                            {
                                XSV playlistTask = DYV.I(rmv);

                                if (playlistTask != null)
                                {
                                    // FHV.I runs before YV(). When YV() returns false, the task
                                    // gets a failure message and YB(false) instead of adding
                                    // entries.
                                    FHV.I(((KKQ)rmv).YV);
                                    if (playlistTask.YV())
                                    {
                                        syncItem = ((SSV)playlistTask).YV;

                                        // For playlists the KV and EV entries come before the main
                                        // record, the reverse of the Sync order.
                                        if (playlistTask.KV != null)
                                        {
                                            syncItems.Add(playlistTask.KV);
                                        }
                                        if (((SSV)playlistTask).EV != null)
                                        {
                                            syncItems.Add(((SSV)playlistTask).EV);
                                        }
                                        if (syncItem != null)
                                        {
                                            syncItems.Add(syncItem);
                                        }
                                    }
                                    else
                                    {
                                        ((KMN)playlistTask).WL = "Null PlaylistCreate";
                                        ((KMN)playlistTask).YB(false);
                                    }
                                }
                            }
                            else if (CGV.I(((KKQ)rmv).YV) != null)
                            {
                                syncItem = MakeMediaRecord(TGV.I(((KKQ)rmv).YV));
                                syncItems.Add(syncItem);
                            }
                            break;
                    }
                }
            }
        }

        // 生成指定媒体的Deleted类型项
        private FRX MakeDeleteRecord(RMV rmv)
        {
            // An empty YV yields null, which the caller skips. Otherwise the entry carries a
            // Cancel message naming YV and the converted YV as MediaRecordID.
            if (!string.IsNullOrEmpty(rmv.YV))
            {
                FRX element = new FRX();
                element.I("emit file ", string.Format("Cancel {0} playlist", rmv.YV));
                element.Add("MediaRecordID", (long)rmv.YV);

                return element;
            }

            return null;
        }

        /// <summary>
        /// Builds a record with nodes, media and avnode sections from one VMV. avnode lists one
        /// artwork ID for each artist entry not marked Invalid.
        /// </summary>
        private FRX MakeMediaRecord(VMV mediaRecord)
        {
            FRX fileRecord = new FRX();
            FRX nodes = new FRX();
            FRX media = new FRX();
            fileRecord.Add("nodes", nodes);
            fileRecord.Add("media", media);
            fileRecord.I("emit file ", "foundIgnoredFile add");
            fileRecord.Add("MediaRecordID", mediaRecord.NL);
            nodes.Add("UTTypeConformsTo", mediaRecord.QW);
            nodes.Add("UTTypeIdentifier", mediaRecord.BW);
            nodes.I("UTTypeDescription", mediaRecord.Title);
            media.Add("ExclusionKind", mediaRecord.HX);
            media.Add("IsValid", mediaRecord.JU);
            media.Add("Category", mediaRecord.ZX);
            media.Add("TrackStatus", mediaRecord.GX);
            ERX avNodesList = new ERX();
            fileRecord.Add("avnode", avNodesList);
            foreach (KJP elem in mediaRecord.IG)
            {
                SMV artist = HGV.I(elem);
                if (artist.WY == RKQ.Invalid)
                {
                    continue;
                }
                long artworkID = artist.JU;
                // A zero ID means none is stored yet. The local database is searched by EX, and a
                // hit is cached on the artist through FX so later lookups find JT directly. A miss
                // still adds 0.
                if (artworkID == 0)
                {
                    NVV info = m_localDBPath.VF(artist.EX);

                    if (info != null)
                    {
                        artist.FX = info;
                        artworkID = info.JT;
                    }
                }
                avNodesList.Add(artworkID);
            }
            return fileRecord;
        }

        /// <summary>
        /// Maps the playlist type to a kind text: default, Smart and Podcast each get their own
        /// string, and any other type leaves it empty. That kind goes into a Cancel message with NL
        /// as MediaRecordID.
        /// </summary>
        private FRX MakePlaylistRecord(TIV plt)
        {
            FRX fileRecord = new FRX();
            string playlistKind = string.Empty;
            HIV playlistType = plt.XX;
            if (playlistType == default(HIV))
            {
                playlistKind = DAV.I(24863);
            }
            else if (playlistType == HIV.Smart)
            {
                playlistKind = DAV.I(24874);
            }
            else if (playlistType == HIV.Podcast)
            {
                playlistKind = DAV.I(24887);
            }

            fileRecord.I("emit file ", string.Format("Cancel {0} playlist", playlistKind));
            fileRecord.Add("MediaRecordID", plt.NL);

            return fileRecord;
        }

        /// <summary>
        /// Same layout as MakeMediaRecord, but it adds MediaType 1 and fills avnode before the
        /// other fields. It is called per item with no NL de-duplication.
        /// </summary>
        private FRX MakeTrackRecord(VMV fileInfo)
        {
            FRX fileRecord = new FRX();
            FRX nodes = new FRX();
            FRX media = new FRX();
            fileRecord.Add("nodes", nodes);
            fileRecord.Add("media", media);
            ERX avNodesList = new ERX();
            fileRecord.Add("avnode", avNodesList);
            foreach (KJP elem in fileInfo.IG)
            {
                SMV artist = HGV.I(elem);
                if (artist.WY == RKQ.Invalid)
                {
                    continue;
                }
                long artworkID = artist.JU;
                if (artworkID == 0)
                {
                    // Same fallback as in MakeMediaRecord: a zero artwork ID is filled from the
                    // local database by EX and cached in FX.
                    NVV info = m_localDBPath.VF(artist.EX);

                    if (info != null)
                    {
                        artist.FX = info;
                        artworkID = info.JT;
                    }
                }
                avNodesList.Add(artworkID);
            }
            fileRecord.I("emit file ", "foundIgnoredFile add");
            fileRecord.Add("MediaRecordID", fileInfo.NL);
            nodes.Add("UTTypeConformsTo", fileInfo.QW);
            nodes.Add("UTTypeIdentifier", fileInfo.BW);
            nodes.I("UTTypeDescription", fileInfo.Title);
            media.Add("MediaType", 1);
            media.Add("ExclusionKind", fileInfo.HX);
            media.Add("IsValid", fileInfo.JU);
            media.Add("Category", fileInfo.ZX);
            media.Add("TrackStatus", fileInfo.GX);
            return fileRecord;
        }
    }
}
