/*
 * Runs media sync for one device. It keeps the item list (AMV), an item directory (TMV) and a
 * serial job queue (JAN), and sync, register and cancel requests go through the queue. SW builds a
 * composite that may first run the list's already-sync job and then cancleHandler. cancleHandler
 * returns at once when everything is completed and empty; otherwise it marks the service dirty,
 * clears the items, queues an MNV job and runs the queue with syncCallback, which records success
 * or failure. caculGuid gives one uppercase GUID per key type and remembers the first music and
 * video key types. XW and NW route requests by target kind.
 */
using System;
using System.Collections.Generic;

namespace A
{
    /// <summary>
    /// 實作同步媒體資料庫核心類別。
    /// </summary>
    internal class JMV : ZAP, LRN, IDisposable, XNP, PJP
    {
        #region Field

        /// <summary>
        /// 描述檢查同步連線狀態的物件。
        /// </summary>        
        OJV device;
        #endregion

        CAP services;
        AMV itemInfos;
        TMV itemDir;
        JAN serial;
        internal string MusicKey;
        internal string VideoKey;
        internal string MusicValue;
        internal string VideoValue;
        Dictionary<string, string> showDic;
        internal int ShowSerialNumber;
        internal int ItemSerialNumber;
        internal bool dirty;
        internal IList<string> trackDups;

        ~JMV()
        {
            // Dispose(false) does nothing here; serial.I runs only on an explicit Dispose.
            Dispose(false);
        }
        #region IDisposable 成員

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        void Dispose(bool disposing)
        {
            if (disposing)
            {
                serial.I();
            }
        }

        #endregion

        /// <summary>
        /// A non-empty custom key wins. Otherwise getCustom chooses between MusicValue and
        /// VideoValue, the key types that caculGuid recorded first.
        /// </summary>
        internal string GetMusicKey(string customImportMusicKey, bool getCustom)
        {
            if (!string.IsNullOrEmpty(customImportMusicKey))
                return  customImportMusicKey ;

            if (getCustom)
                return MusicValue;
            else
                return VideoValue;
        }
        /// <summary>
        /// Returns a cached GUID per key type, creating an uppercase one on first use; a null type
        /// is treated as an empty string. Example: caculGuid("Album", true) with no MusicKey yet
        /// creates G1 and sets MusicKey = G1 and MusicValue = "Album". A second call with "Album"
        /// returns G1 from the dictionary. A "SHOW" type, in any case, gets its own GUID but never
        /// becomes the music or video default.
        /// </summary>
        internal string caculGuid(string itemKeyType, bool isMusic)
        {
            if (showDic == null)
            {
                showDic = new Dictionary<string, string>();
            }
            if (itemKeyType == null)
                itemKeyType = string.Empty;

            string itemKeyValue;
            if (!showDic.TryGetValue(itemKeyType, out itemKeyValue))
            {
                itemKeyValue = System.Guid.NewGuid().ToString().ToUpper();

                if (!string.Equals(itemKeyType, "SHOW", StringComparison.OrdinalIgnoreCase))
                {

                    if (isMusic)
                    {
                        if (string.IsNullOrEmpty(this.MusicKey))
                        {
                            this.MusicKey = itemKeyValue;
                            this.MusicValue= itemKeyType;
                        }
                    }
                    else
                    {

                        if (string.IsNullOrEmpty(this.VideoKey))
                        {
                            this.VideoKey = itemKeyValue;
                            this.VideoValue = itemKeyType;
                        }
                    }
                }

                showDic.Add(itemKeyType, itemKeyValue);
            }

            if (string.IsNullOrEmpty(itemKeyValue))
            {
                if (isMusic)
                {
                    itemKeyValue = this.MusicKey;
                }
                else
                {
                    itemKeyValue = this.VideoKey;
                }
            }

            return itemKeyValue;
        }
        public int BM
        {
            get { return -1; }
        }
        public bool OM()
        {
            // The count from serial.I is not used, and the method returns true whatever happens.
            var count = serial.I();
            return true;
        }

        public void PM()
        {
            serial.I();
        }

        #region 啟動同步

        /// <summary>
        /// 開始非同步的同步作業，並傳回此型請求的完成項目。
        /// </summary>
        public XJN SM()
        {
            return SM(null, null);
        }

        /// <summary>
        /// 開始非同步的同步作業，並傳回此型請求的完成項目。
        /// </summary>
        public XJN SM(ZALRELIN.Device.SyncCompletedHandler syncHandle, object userstate)
        {
            return this.serial.I(syncHandle, userstate);
        }

        internal void RegisterJob(YMN job)
        {
            this.serial.I(job);
        }

        internal void UnregisterJob(YMN job)
        {
            this.serial.Z(job);
        }
        internal XJN RegisterJob(YMN job, ZALRELIN.Device.SyncCompletedHandler syncHandle, object userstate)
        {
            return this.serial.I(job, syncHandle, userstate);
        }
        public XJN BeginCancel(ZALRELIN.Device.SyncCompletedHandler syncHandle, object userstate)
        {
            return this.serial.Z(syncHandle, userstate);
        }
        private bool syncHandler(YMN item, object userstate)
        {
            return this.serial.DL <= 0 || syncHandlerByiTunes(item, null);
        }
        /// <summary>
        /// Resets the progress flag, then gathers every XNV job from the queue and runs them as a
        /// single JNV composite through item.NB with weight 1d; with none queued it returns true.
        /// </summary>
        private bool syncHandlerByiTunes(YMN item, object userstate)
        {
            this.itemInfos.ResetProgress();
            var result = true;
            XNV[] byiTunesJobs = this.serial.I<XNV>();

            if (byiTunesJobs.Length > 0)
            {
                result = item.NB(new JNV(this, byiTunesJobs, null, null), 1d);
            }

            return result;
        }

        public XJN SW(bool cancelWin7MediaSync, ZALRELIN.Device.SyncCompletedHandler syncHandle, object userstate)
        {
            QAN task = new QAN(syncHandle, userstate);
            // The list's already-sync job is added only when cancellation is requested and the
            // items are not yet completed.
            if (cancelWin7MediaSync && itemInfos.SyncState != EIN.Completed)
            {
                task.YV(this.itemInfos.CreateAlreadyJob(false, null, null));
            }

            // The cancel handler runs as the last child of the composite.
            task.YV(new YMN(new OMN(cancleHandler), null));
            bool result = task.PL();
            return task;
        }
        public XJN SW(ZALRELIN.Device.SyncCompletedHandler syncHandle, object userstate)
        {
            // Defaults cancelWin7MediaSync to true.
            return SW(true, syncHandle, userstate);
        }

        bool cancleHandler(YMN item, object userstate)
        {
            if (this.itemInfos.SyncState == EIN.Completed)
            {
                if (this.itemInfos.Count == 0)
                {
                    // Skips all work when the items are completed, the list is empty and UR counts
                    // nothing.
                    if (this.UR == 0)
                        return true;
                }
            }
            
            this.dirty = true;
            var r = OM();
            this.itemInfos.Clear();

            // MNV is queued before SM runs the queue, so it runs as part of that sync.
            serial.I(new MNV(this, null, null));

            // The handler's result is the outcome of waiting on the queue's sync task.
            return item.BB(SM(new ZALRELIN.Device.SyncCompletedHandler(syncCallback), null));
        }

        private void syncCallback(object sender, ZALRELIN.Device.SyncCompletedEventArgs e)
        {
            itemInfos.ResetProgress();
            this.dirty = false;
            // On success, changes are accepted, the directory is cleared and both are marked
            // completed; on any other result only the items are marked failed.
            if (e.Result == PRN.Succeeded)
            {
                itemInfos.AcceptChanges();
                itemDir.ListClear();

                int itemCount = ((PKQ)this.itemInfos).JU();
                
                itemInfos.SyncState = EIN.Completed;
                itemDir.SyncState = EIN.Completed;
            }
            else
            {
                itemInfos.SyncState = EIN.Failed;
            }
        }

        /// <summary>
        /// For Media and Bookmark, returns an already-completed VJN when the items are synced, and
        /// otherwise starts the list's sync through I. For Screenshot, runs SW with the cancel flag
        /// set only on devices whose AW.VH major version is below 6. Any other target throws.
        /// </summary>
        public XJN XW(SJP target, ZALRELIN.Device.SyncCompletedHandler syncHandle, object userstate)
        {
            switch (target)
            {
                case SJP.Media:
                case SJP.Bookmark:

                    if (this.itemInfos.SyncState == EIN.Completed)
                    {
                        return new VJN(true,syncHandle,userstate);
                    }

                    return this.itemInfos.I(syncHandle, userstate);

                case SJP.Screenshot:

                    return this.SW((this.device.AW.VH.Major < 6), syncHandle, userstate);

                default:
                    throw new ArgumentOutOfRangeException("target");
            }
        }

        /// <summary>
        /// Applies only to targets other than Application. If ZW.I.LL is false, it starts a JWL
        /// job. Otherwise, if ZW.I.DL is false and the target is not Screenshot, it starts a ZLL
        /// job. A null return means no job was started.
        /// </summary>
        public XJN NW(SJP target, ZALRELIN.Device.SyncCompletedHandler syncHandle, object userstate)
        {
            if (target != SJP.Application)
            {
                if (!this.device.ZW.I.LL)
                {
                    JWL task = new JWL(this.device.ZW, syncHandle, userstate);
                    bool result = task.PL();
                    return task;
                }
                if (!this.device.ZW.I.DL && target != SJP.Screenshot)
                {
                    ZLL task = new ZLL(this.device.ZW, syncHandle, userstate);
                    task.PL();
                    return task;
                }
            }

            return null;
        }

        #endregion

        internal bool IsDirty
        {
            get { return dirty; }
        }

        public OJV JU
        {
            get { return device; }
        }

        /// <summary>
        /// Counts in priority order. While the progress WL flag is clear, it returns progress.Z.
        /// Otherwise, when the items are completed, it sums each item's IG count, for example 3 + 4
        /// = 7. Failing that, it returns the directory count when the directory is completed, and 0
        /// in all other cases.
        /// </summary>
        public int UR
        {
            get
            {
                if (!itemInfos.RM.WL)
                {
                    return itemInfos.RM.Z;
                }
                if (itemInfos.SyncState == EIN.Completed)
                {
                    int count = 0;
                    foreach (YMV item in (IEnumerable<FAP>)itemInfos)
                    {
                        count += item.IG.Count;
                    }
                    return count;
                }
                if (itemDir.SyncState == EIN.Completed)
                {
                    return itemDir.Count;
                }
                return 0;
            }
        }

        KAP ZAP.OG
        {
            get { return itemInfos; }
        }

        public AMV OG
        {
            get { return itemInfos; }
        }

        EAP ZAP.SG
        {
            get { return SG; }
        }

        public TMV SG
        {
            get { return itemDir; }
        }

        #region public

        /// <summary>
        /// 取得服務的服務介面清單。
        /// </summary>
        public CAP TW
        {
            get { return services; }
        }

        public string[] JW
        {
            get { return WSV.kn; }
        }
        public JXP AW
        {
            get { return MNS.DL(this.device.AW.ScreenSize, (ZALRELIN.Device.MediaType)2, (HOB)2); }
        }
        NNP XNP.TW
        {
            get { return (NNP)46; }
        }

        /// <summary>
        /// Handlers are neither stored nor raised.
        /// </summary>
        public event GAP QM
        {
            add { }
            remove { }
        }

        public DTP YR(string name, string path, LTP options, ZALRELIN.Device.SyncCompletedHandler syncHandle, out XJN task)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
