/*
 * Runs the core media sync for a device. It holds the device (JVL), its media stream (FVL) and
 * file foundation (RVL), and drives the device through stream calls that return XJN tasks, which
 * it waits on with base.BB. StartAsyncWorker connects the stream, arms a 20-second watchdog timer
 * and makes at most two attempts to begin the sync. rebootProfileIfNeed and reInitialProject
 * rebuild the device-side sync database: they serialize a new store tree, write the byte files,
 * reread the device plist and delete unmatched entries. mediaCategoryType is shared by all the
 * stream wrappers; reInitialProject swaps it for the rebuild and restores it in finally.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;


namespace A
{
    /// <summary>
    /// 實作同步媒體資料中 iDevice 6 與 iDevice 7 上共同作法的核心類別。
    /// </summary>
    internal class IMV : YMN
    {
        #region IMV.NMV

        /// <summary>
        /// 紀錄 AppInfo 以及 DocumentSharing 節點資料的資料結構。
        /// </summary>
        protected class NMV
        {
            #region Property

            /// <summary>
            /// 取得或設定 另存到新檔案名稱。
            /// </summary>
            public string SaveAsFileName;

            /// <summary>
            /// 取得或設定 是否查詢目錄的訊息。
            /// </summary>        
            public bool IsQueryDirInfo;
            /// <summary>
            /// Set to -1 when the source entry has no _FileCount value.
            /// </summary>
            public int FileCount;

            /// <summary>
            /// Set to an empty string when the source entry has no OpenInPlaceID.
            /// </summary>
            public string OpenInPlaceID;
            #endregion


            /// <summary>
            /// Starts false; reInitialProject deletes the device file of every entry whose Exit is
            /// still false.
            /// </summary>
            public bool Exit;

            #region NMV(string saveasFileName, string openInPlaceID, bool isQueryDirInfo, int fileCount)

            /// <summary>
            /// NMV 類別預設的建構函式。
            /// </summary>
            public NMV(string saveasFileName, string openInPlaceID, bool isQueryDirInfo, int fileCount)
            {
                this.SaveAsFileName = saveasFileName;
                this.OpenInPlaceID = openInPlaceID;
                IsQueryDirInfo = isQueryDirInfo;
                this.FileCount = fileCount;

                this.Exit = false;
            }

            #endregion
        }

        /// <summary>
        /// Holds a pair of paths with traversal and count data; IsRead starts false on
        /// construction.
        /// </summary>
        protected class XMV
        {
            public string LocatePath;
            public string LocalPath;
            public bool IsTraverse;
            public int Count;
            public bool IsRead;

            public XMV(string locatePath, string localPath, bool isTraverse, int count)
            {
                this.LocatePath = locatePath;
                this.LocalPath = localPath;
                this.IsTraverse = isTraverse;
                this.Count = count;
                this.IsRead = false;
            }
        }

        #endregion

        private const string FileFolderPah = "/iTunes_Control/Sync/Media";

        #region Field

        private ZALRELIN.Device.MediaType mediaType;
        /// <summary>
        /// Watchdog timer, null while not running; startTimer creates it only when it is null, and
        /// stopTimer clears it.
        /// </summary>
        protected System.Threading.Timer testTimer;
        protected JVL mXJV;
        protected FVL mStream;
        protected ZALRELIN.Device.MediaCategoryType mediaCategoryType;

        protected RVL mAFCMediaFoundation;

        protected RMV[] itemRecorders;
        #endregion
        /// <summary>
        /// Written as DataStoreFormat_Version by createDB; reInitialProject resets it to 1 before
        /// building a new store.
        /// </summary>
        protected int refSyncDBVerson = 1;

        public IMV(JVL device, RMV[] itemRecorder, ZALRELIN.Device.MediaType mediaType, ZALRELIN.Device.MediaCategoryType mediaCategoryType, ZALRELIN.Device.SyncCompletedHandler syncHandle, object userstate)
            : base(syncHandle, userstate)
        {
            this.mXJV = device;

            this.mAFCMediaFoundation = device.I;

            this.itemRecorders = itemRecorder;

            this.mediaType = mediaType;

            this.mediaCategoryType = mediaCategoryType;

            // Registers this job with the device; the result is not used.
            bool result = device.I((TVL)3, this);
        }
        protected bool StartAsyncWorker()
        {
            return this.StartAsyncWorker(this.mediaCategoryType);
        }
        /// <summary>
        /// Parses with NumberStyles.Any under the invariant culture, so "1,234" yields 1234, while
        /// text such as "abc" falls back to defaultValue.
        /// </summary>
        private int StringToInt32(string value, int defaultValue)
        {
            int result;
            if (int.TryParse(value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out result))
                return result;
            return defaultValue;
        }

        /// <summary>
        /// Set true on the first progress report forwarded by WorkProgressHandle and not cleared in
        /// this class.
        /// </summary>
        private bool isStarSyncMediaDB;
        /// <summary>
        /// Stops the watchdog only when the job completed, then lets the base class finish.
        /// </summary>
        protected override void Z(bool completed)
        {
            if (completed)
            {
                stopTimer();
            }

            base.Z(completed);
        }


        /// <summary>
        /// Progress handler that MMV.Process attaches to a recorder's UB event. A report is
        /// forwarded to base.YV only when the sender is an MMV and neither this job nor the
        /// recorder has ZL set; reports from any other sender are ignored.
        /// </summary>
        internal void WorkProgressHandle(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            if (!base.ZL)
            {
                MMV itemRecorder = sender as MMV;
                if (itemRecorder != null)
                {
                    if (!itemRecorder.ZL)
                    {
                        if (!isStarSyncMediaDB)
                        {
                            isStarSyncMediaDB = true;
                        }
                        base.YV(this, e);
                    }
                }
            }
        }

        protected override void IL(ZALRELIN.Device.SyncCompletedEventArgs e)
        {
            // Stops the watchdog before the base class raises completion, so no further connection
            // checks run after the result is reported.
            stopTimer();
            base.IL(e);
        }

        private void startTimer()
        {
            if (testTimer == null)
            {
                // The first check runs 20,000 ms after creation and then every 20,000 ms.
                testTimer = new System.Threading.Timer(new System.Threading.TimerCallback(detectiDeviceSession), null, 20000, 20000);
            }
        }

        private void stopTimer()
        {
            // Takes the field into a local and clears it before Dispose, so a later startTimer
            // creates a fresh timer.
            Timer mTimer = testTimer;
            if (mTimer != null)
            {
                testTimer = null;
                mTimer.Dispose();
            }
        }

        /// <summary>
        /// Timer callback that runs on a thread-pool thread. When isconnected reports false, it
        /// stops the stream with VOL.WL and calls base.YB(false). Exceptions are logged and caught
        /// here so that none escape the timer callback.
        /// </summary>
        private void detectiDeviceSession(object state)
        {
            try
            {
                bool isConnected = isconnected();
                if (!isConnected)
                {
                    ((VOL)this.mStream).WL();
                    base.YB(false);
                }
            }
            catch (System.Exception ex)
            {
                JKN.I("itunes_iProductMediaSyncCore6Under7_Desc5", ex);
            }
        }


        protected override void OW()
        {
            base.OW();
        }

        /// <summary>
        /// 初始化 iDevice，使其可以讀寫檔案。
        /// </summary>
        /// <returns></returns>
        protected bool StartAsyncWorker(ZALRELIN.Device.MediaCategoryType category)
        {
            // Makes at most two attempts while base.KB holds. Each attempt gets the stream and
            // connects with DL, then starts the media database for the category. If the stream's
            // OL flag is false, it waits up to 10 minutes for the init task and runs a UWL job on
            // timeout. It then waits up to 1 minute for the begin task. It returns true as soon as
            // a begin succeeds.
            bool IsSuccess = false;
            bool IsStarSyncMediaDB = true;//第一次 開始同步媒體資料庫 設為ture
            int InitCount = 2;

            do
            {
                #region 連線
                //取得 AFC 服務代理物件。
                mStream = this.mXJV.I;

                //與 iDevice 連線。
                if (((VOL)mStream).DL())
                {
                    #region 開始同步媒體資料庫
                    // The watchdog is armed only after DL reports a connection.
                    startTimer();
                    // The return value of QL is not checked.
                    bool setRet = mStream.QL(category);

                    //等待 iDevice 訊息儲存完在 量產,OS7 一開機就要等這訊息，iOS8 則是等連線後
                    if (!this.mStream.OL)
                    {
                        XJN taskInitMM = this.mStream.VL();
                        // 60 * 1000 * 10 = 600,000 ms, a ten-minute wait for the device's init
                        // task; on timeout a UWL job is run through base.NB.
                        if (!base.BB(taskInitMM, 60 * 1000 * 10))
                        {
                            base.NB(new UWL(this.mXJV));
                            IsStarSyncMediaDB = true;
                        }
                    }
                    #endregion

                    XJN task = mStream.BL(category, null, null);
                    // 60 * 1000 = 60,000 ms, a one-minute wait for the begin task.
                    IsSuccess = base.BB(task, 60 * 1000);

                    // Evaluated again after the wait, because the stream's OL flag can change
                    // while the begin task runs.
                    IsStarSyncMediaDB = !this.mStream.OL;

                    if (IsSuccess)
                    {
                        return IsSuccess;
                    }
                    else if (IsStarSyncMediaDB)
                    {
                        // After a failed begin while OL is still false, the stream is stopped so
                        // the next attempt reconnects from scratch.
                        IsStarSyncMediaDB = false;
                        //停止同步媒體資料庫
                        ((VOL)this.mStream).WL();
                    }
                }
                #endregion
                // An attempt is counted even when DL fails to connect, so a device that never
                // connects also ends after two passes.
                InitCount--;
            }
            while (base.KB && (!IsSuccess && InitCount > 0));

            return IsSuccess;
        }

        /// <summary>
        /// Asks a UOV job whether the profile needs work. When its QL is set, it marks the device's
        /// PL flag and restarts the device: on a major version below 7 through task.abu when BL
        /// allows, otherwise through a UWL job plus task.Z when WL is set. After a successful
        /// restart with PL still set, it rebuilds through reInitialProject. Without QL, it rebuilds
        /// only when an existing stream reports PL.
        /// </summary>
        protected bool rebootProfileIfNeed()
        {

            // Starts true so that a call with nothing to do counts as success.
            var isRebooted = true;
            UOV task = new UOV(this.mXJV);

            if (task.QL)
            {
                isRebooted = false;
                this.YV.PL = task.QL;
                //舊的OS版本 因為無法先斷開連線，所以會做 reboot
                if (this.mXJV.I.I.Major < 7)
                {
                    if (task.BL)
                        isRebooted = task.abu();
                }
                else
                {
                    isRebooted = base.NB(new UWL(this.mXJV));
                    if (task.WL)
                        task.Z();
                }
                if (isRebooted)
                {
                    if (this.YV.PL)
                        isRebooted = reInitialProject();
                }

                return isRebooted;
            }
            else if (this.mStream != null)
            {
                if (mStream.PL)
                    isRebooted = reInitialProject();
            }

            return isRebooted;
        }
        /// <summary>
        /// 停止 iDevice 讀寫檔案。重建iDevice3 檔案資料庫
        /// </summary>
        /// <returns></returns>
        private bool reInitialProject()
        {
            // Rebuilds the device-side sync store under a fixed category. It builds a new tree
            // with createDB, then serializes it to bytes with QVL.I. These bytes are written to
            // Md5Path, and the stream's answer to them is written to DBUpdateMd5Path. It then
            // refreshes the stream, reads back the plist and deletes entries not flagged Exit. It
            // returns true only if the final wait on the sync-done task succeeds.
            bool isRebooted = false;
            var catrgoryType = this.mediaCategoryType;

            // Every stream wrapper reads mediaCategoryType, so the deletes below run under this
            // fixed category; finally restores the saved value.
            var target = (ZALRELIN.Device.MediaCategoryType)8067;
            this.mediaCategoryType = target;

            if (StartAsyncWorker(target))
            {
                XJN task = null;
                XJN syncTask = null;

                try
                {
                    //初始化資料結構
                    this.refSyncDBVerson = 1;

                    FRX md5Recoder = createDB(this.mXJV);
                    if (JKN.I(MKN.Information))
                        JKN.I(string.Format("make the DB {0}", md5Recoder.ToString()), MKN.Information);

                    // If PL reports false for the DB path, SL is called on it before the files are
                    // written.
                    if (!this.mAFCMediaFoundation.PL(FileNamePath.DBPath))
                        mAFCMediaFoundation.SL(FileNamePath.DBPath);

                    byte[] deviceMd5 = QVL.I(md5Recoder);
                    writePlist(mAFCMediaFoundation, FileNamePath.Md5Path, deviceMd5);

                    byte[] processUpdateMd5 = this.MediaStream.QL(deviceMd5);
                    writePlist(mAFCMediaFoundation, FileNamePath.DBUpdateMd5Path, processUpdateMd5);

                    // The result of updateMd5AndEmptyData is not checked.
                    bool isFixed = updateMd5AndEmptyData();
                    task = this.aStopAsyncTask();
                    // Both tasks are created before the plist is read; finally waits on the stop
                    // task and calls DL on each task that exists.
                    syncTask = this.aSyncDone();

                    FRX output;
                    if (getPlist(target, out output))
                    {
                        if (output != null)
                        {
                            Dictionary<string, NMV> recorders = GetItemRecorderDictionary(output);
                            foreach (KeyValuePair<string, NMV> recorder in recorders)
                            {
                                if (!recorder.Value.Exit)
                                {
                                    // Each entry not flagged Exit is deleted with the value -1.
                                    bool deleted = deleteDeviceFile(recorder.Key, -1);
                                }
                            }
                        }
                        // The only place isRebooted becomes true; a missing or invalid plist
                        // leaves it false.
                        isRebooted = base.BB(syncTask); // 等待 iDevice 訊息儲存完在 量產
                    }
                }
                catch (System.Exception e)
                {
                    JKN.Z("Change iDeivce revision fail ", e);
                    // The exception is stored through base.YV and its message through WL, and the
                    // media library with id 2 is deleted.
                    base.YV = e;
                    this.WL = e.Message;
                    bool errorResult = DeleteMediaLibraryWithFileID(2);
                }
                finally
                {
                    //等待 iDevice 訊息儲存完在 量產。
                    if (base.ZL || !isRebooted)
                    {
                        bool clearResult = DeleteMediaLibraryWithFileID(2);
                    }
                    bool result = task != null && base.BB(task);
                    if (task != null)
                        task.DL();
                    if (syncTask != null)
                        syncTask.DL();
                    if (isRebooted)
                        this.YV.PL = false;
                    this.mediaCategoryType = catrgoryType;
                }
            }
            return isRebooted;
        }

        #region GetItemRecorderDictionary

        /// <summary>
        /// 取得 AppInfo 紀錄器的項目索引器。
        /// 項目索引器的元素是一個棋值對陣列，其棋值當中的鍵為 AppInfoID 的字串，值為紀錄內容的 NMV 結構。
        /// </summary>
        protected Dictionary<string, NMV> GetItemRecorderDictionary(FRX deviceData)
        {
            return GetItemRecorderDictionary("SaveAsFileName", deviceData);
        }
        protected Dictionary<string, NMV> GetItemRecorderDictionaryForTap(FRX deviceData)
        {
            return GetItemRecorderDictionary("OpenInPlaceID", deviceData);
        }

        /// <summary>
        /// Reads the DataStoreFormat_Base_FileInfo array from deviceData and indexes each entry by
        /// its SaveAsFileName. Entries with an empty name are skipped, and a later entry with the
        /// same name replaces the earlier one. Missing values default to an empty OpenInPlaceID,
        /// false for _MediaDirectory and -1 for _FileCount. When the array is absent, an empty
        /// dictionary is returned.
        /// </summary>
        protected Dictionary<string, NMV> GetItemRecorderDictionary(string key, FRX deviceData)
        {
            Dictionary<string, NMV> itemRecorderIndexer = new Dictionary<string, NMV>();

            object retval = null;
            if (deviceData.I(string.Format("DataStoreFormat_Base_FileInfo", key), ref retval))
            {
                ERX result = (ERX)retval;
                foreach (FRX item in result)
                {
                    string saveFileName = item.OL("SaveAsFileName", string.Empty);
                    string openInPlaceID = item.OL("OpenInPlaceID", string.Empty);
                    bool isDirectory = item.QL("_MediaDirectory", false);
                    int fileCount = item.BL("_FileCount", -1);

                    if (!string.IsNullOrEmpty(saveFileName))
                    {
                        NMV recorderData = new NMV(saveFileName, openInPlaceID, isDirectory, fileCount);
                        itemRecorderIndexer[saveFileName] = recorderData;
                    }
                }
            }

            return itemRecorderIndexer;
        }
        #endregion


        #region CreateDB
        /// <summary>
        /// Builds the new store tree. The root holds a category array, refSyncDBVerson and a UTC
        /// revision time. Array element 0 is a record node whose SyncData has category -1, current
        /// index -1 and a card index from VIV.adk(). Element 1 is the list from createDBList, built
        /// with the same time and card index. Reserved2 on the record node comes from a separate
        /// VIV.adk() call.
        /// </summary>
        private FRX createDB(JVL device)
        {
            DateTime now = DateTime.UtcNow;

            // 建立 iDevice3 檔案資料庫。
            FRX trackDataStore = new FRX();

            // 建立 iDevice3 的 Format 資料區。
            ERX iDeviceCategory = new ERX();
            trackDataStore.Add("DataStoreFormat_Category", iDeviceCategory);
            trackDataStore.Add("DataStoreFormat_Version", refSyncDBVerson);
            trackDataStore.Add("DataStoreFormat_RevisionID", now);


            // 建立同步資料存取區
            FRX iDeviceRecordData = new FRX();
            iDeviceCategory.Add(iDeviceRecordData);

            FRX iDeviceSyncData = new FRX();
            iDeviceRecordData["DataStoreFormat_Node_SyncData"] = iDeviceSyncData;
            iDeviceSyncData["DataStoreFormat_SyncData_Category"] = -1;

            Int64 cardIndex = VIV.adk();
            iDeviceSyncData["DataStoreFormat_SyncData_CardIndex"] = cardIndex;
            iDeviceSyncData["DataStoreFormat_SyncData_CurrentIndex"] = -1;
            iDeviceRecordData.I("DataStoreFormat_Reserved1", "DataStoreFormat_Reserved1Data");
            iDeviceRecordData["DataStoreFormat_Reserved2"] = VIV.adk();

            FRX syncClass = createDBList(now, cardIndex);
            iDeviceCategory.Add(syncClass);

            return trackDataStore;
        }


        /// <summary>
        /// Builds the list element. Its tracking node has both dates set to time, IsChanged set to
        /// true and the device's BL value as source id. Its list node has fixed counts and flags,
        /// and its ordered file set starts empty. Reserved2 holds hashChunck, which createDB fills
        /// with the card index.
        /// </summary>
        protected FRX createDBList(DateTime time, long hashChunck)
        {
            // 建立動態 List
            FRX TrackDataStoreElement = new FRX();

            // 建立 List 資料結構
            FRX dModifyTracking = new FRX();
            TrackDataStoreElement["DataStoreFormat_Node_ModifyTracking"] = dModifyTracking;

            dModifyTracking["DataStoreFormat_ModifyTracking_ChangedDate"] = time;
            dModifyTracking["DataStoreFormat_ModifyTracking_LastModified"] = time;
            dModifyTracking["DataStoreFormat_ModifyTracking_IsChanged"] = true;
            dModifyTracking.I("DataStoreFormat_ModifyTracking_ProjectSourceID", this.mXJV.I.BL);


            FRX dList = new FRX();
            TrackDataStoreElement["DataStoreFormat_Node_List"] = dList;

            dList["DataStoreFormat_List_RefCount"] = 0;
            dList["DataStoreFormat_List_NeedConvert"] = false;
            dList["DataStoreFormat_List_IsTopMost"] = false;
            dList["DataStoreFormat_List_Flags"] = 7;
            dList["DataStoreFormat_List_Field5"] = 0;
            dList["DataStoreFormat_List_Field6"] = false;


            ERX dOrderedFileset_SyncMediaRecordData = new ERX();
            TrackDataStoreElement["DataStoreFormat_Node_OrderedFileSet"] = dOrderedFileset_SyncMediaRecordData;

            TrackDataStoreElement.I("DataStoreFormat_Reserved1", "DataStoreFormat_BookmarkData_SortOption");

            TrackDataStoreElement["DataStoreFormat_Reserved2"] = hashChunck;
            return TrackDataStoreElement;
        }
        #endregion


        /// <summary>
        /// 寫入 plist 檔案。
        /// </summary>        
        protected void writePlist(RVL pinyon, string FileName, FRX targetPlist)
        {
            if (targetPlist != null)
            {
                using (UVL fs = pinyon.BL(FileName))
                {
                    targetPlist.I(fs, DMX.Binary);
                }
            }
        }
        /// <summary>
        /// Writes the raw bytes in one call into the stream from pinyon.BL; a null array writes
        /// nothing.
        /// </summary>
        protected void writePlist(RVL pinyon, string FileName, byte[] targetPlist)
        {
            if (targetPlist != null)
            {
                using (System.IO.Stream md5 = pinyon.BL(FileName))
                {
                    md5.Write(targetPlist, 0, targetPlist.Length);
                }
            }
        }

        /// <summary>
        /// 更新同步媒體資料。
        /// </summary>
        /// <returns></returns>
        protected bool updateMd5AndEmptyData()
        {
            // Makes at most two attempts. If the stream's BL flag is false, it reconnects with DL
            // and returns false if that fails. If the device's VL flag (read once before the loop)
            // is set, it reruns StartAsyncWorker with the "mediaWasNotUpdated" callback swapped in
            // on YV.QL, restoring the previous one in finally. Otherwise it returns
            // MediaStream.BL(). An exception is logged, the stream is stopped and the loop tries
            // again; after two failures it returns false.
            int triedCount = 2;
            var isEmptyDone = YV.VL;
            for (; triedCount > 0; triedCount--)
            {
                if (!((VOL)this.MediaStream).BL)
                {
                    if (!((VOL)this.MediaStream).DL())
                        return false;

                    if (isEmptyDone)
                    {
                        var callback = YV.QL.I("mediaWasNotUpdated");
                        try
                        {
                            return StartAsyncWorker();
                        }
                        finally
                        {
                            YV.QL.I(callback);
                        }
                    }
                }

                try
                {
                    return this.MediaStream.BL();
                }
                catch (System.Exception ex)
                {
                    JKN.I("signeddevice_Disk_FileSystem", ex);
                    ((VOL)this.MediaStream).WL();
                    continue;
                }
            }
            return false;
        }
        /// <summary>
        /// Reading MediaStream here also arms the watchdog if it was not running.
        /// </summary>
        protected bool isconnected()
        {
            return this.MediaStream.BL();
        }

        /// <summary>
        /// 中止同步。
        /// </summary>
        /// <returns></returns>
        protected XJN aStopAsyncTask()
        {
            return this.MediaStream.VL();
        }

        protected XJN aSyncDone()
        {
            return this.aSyncDone(null, null);
        }

        protected XJN aSyncDone(ZALRELIN.Device.SyncCompletedHandler syncHandle, object userstate)
        {
            return this.MediaStream.BL(syncHandle, userstate);
        }

        /// <summary>
        /// 取得 Media_Sync_DB.plist 目前同步記錄。
        /// </summary>        
        protected bool getPlist(out FRX output)
        {
            return getPlist(this.mediaCategoryType, out output);
        }

        /// <summary>
        /// 取得 Media_Sync_DB.plist 目前同步記錄。
        /// </summary>        
        protected bool getPlist(ZALRELIN.Device.MediaCategoryType mediaCategoryType, out FRX output)
        {
            // Creates the read task before asking the stream. If OL accepts the category, it waits
            // and takes the first result as an FRX. It keeps that FRX only when its
            // DataStoreFormat_Category equals "com.apple.media.tracks.container". If the stream
            // refuses, DL is called on the unused task. The return value reports only whether the
            // wait succeeded, so callers must also check output for null.
            bool result = false;
            XJN task = this.MediaStream.VL(null, null);
            output = null;
            if (this.MediaStream.OL(mediaCategoryType))
            {
                result = base.BB(task);
                if (result)
                {
                    XAN mdb_sysnc_track = task.HB(0);
                    if (mdb_sysnc_track != null)
                    {
                        output = mdb_sysnc_track.Result as FRX;
                        if (output != null)
                        {
                            if (!string.Equals(output.OL("DataStoreFormat_Category", string.Empty), "com.apple.media.tracks.container"))//檢查plist檔案是否存在且具有格式
                                output = null;
                        }
                    }
                }
            }
            else
                task.DL();

            return result;
        }

        /// <summary>
        /// 更改 iDevice 本體上單一檔案或目錄的檔名。
        /// </summary>
        /// <param name="srcFileName">來源檔案的完整路徑。</param>
        /// <param name="dstFileName">目的檔案的完整路徑。</param>
        /// <returns></returns>
        protected bool changeDeviceFileName(string srcFileName, string dstFileName)
        {
            // The wrappers from here on pass the current mediaCategoryType, so their results
            // follow whatever category is set at the time of the call.
            return this.MediaStream.BL(srcFileName, mediaCategoryType, dstFileName);
        }

        protected bool changeDeviceFileName(string remotePath, string reboot, FRX fileContent, string open)
        {
            return this.MediaStream.QL(remotePath, mediaCategoryType, reboot, fileContent, open);
        }

        protected bool markDeviceFile(string filePath, int value)
        {
            return this.MediaStream.BL(filePath, mediaCategoryType, value);
        }

        protected bool deleteClearMediaFile(string remoteFilePath, long fileId, long trackPersisten)
        {
            return this.MediaStream.QL(remoteFilePath, mediaCategoryType, fileId, trackPersisten);
        }

        /// <summary>
        /// 刪除 iDevice 本體上單一檔案。
        /// </summary>
        /// <param name="srcFileName">來源檔案的完整路徑。</param>
        protected bool deleteDeviceFile(string srcFileName, int value)
        {
            return this.MediaStream.QL(srcFileName, mediaCategoryType, value);
        }
        protected bool DeleteMediaLibraryWithFileID(int value)
        {
            return this.MediaStream.QL(value);
        }


        /// <summary>
        /// 刪除 iDevice 本體上單一檔案。
        /// </summary>
        /// <param name="filePath">來源檔案的完整路徑。</param>
        protected bool deleteDeviceFile(string filePath)
        {
            return this.MediaStream.BL(filePath);
        }
        /// <summary>
        /// Fetches the stream from the device on first use and calls startTimer on every read, so
        /// any stream access arms the watchdog.
        /// </summary>
        public FVL MediaStream
        {
            get
            {
                if (this.mStream == null)
                {
                    this.mStream = this.mXJV.I;
                }
                startTimer();
                return this.mStream;
            }
        }

        public JVL YV
        {
            get { return mXJV; }
        }
    }
}
