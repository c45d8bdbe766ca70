using System;
using System.Collections;
using System.Collections.Generic;

namespace A
{
    /// <summary>
    /// 表示 iDevice 的一個同步項目集合。
    /// </summary>
    internal class AMV : ZALRELIN.Device.DataItemList<YMV, FAP>, KAP,  XTP, DRN, CIN, HIN, FIN
    {
        #region Field

        /// <summary>
        /// Owning service as passed to the constructor; DL checks it for null before reading its
        /// connection state.
        /// </summary>
        JMV serivce;
        /// <summary>
        /// Written by JMV through the internal SyncState setter; JMV compares it with EIN.Completed
        /// to decide whether a sync or cancel pass is needed.
        /// </summary>
        EIN state;
        int revision;

        /// <summary>
        /// 第三方 Apps 同步時的進度資訊
        /// </summary>
        FMV progress;

        #endregion

        internal AMV(JMV service)
        {
            this.serivce = service;
            //通知重新跑媒體資料庫
            progress = new FMV();
            // With WL set, JMV.UR stops reading progress.Z and counts files from the items or
            // directory instead.
            progress.WL = true;
        }

        /// <summary>
        /// 開始非同步的同步作業，並傳回此型請求的完成項目。
        /// </summary>
        public XJN I(ZALRELIN.Device.SyncCompletedHandler syncHandle, object userstate)
        {
            // Passes false for cancelWin7MediaSync; the job is returned whatever PL reports.
            YMN itemInfo = CreateAlreadyJob(false, syncHandle, userstate);
            bool result = itemInfo.PL();
            return itemInfo;
        }
        #region CreateJob

        /// <summary>
        /// 開始非同步的同步作業，並傳回此型請求的完成項目。
        /// </summary>
        public YMN CreateAlreadyJob(bool cancelWin7MediaSync, ZALRELIN.Device.SyncCompletedHandler syncHandle, object userstate)
        {
            #region Dispatcher.

            return new ONV(this, cancelWin7MediaSync, syncHandle, userstate);


            #endregion
        }

        public XJN MM(ZALRELIN.Device.SyncCompletedHandler syncHandle, object userstate)
        {
            YMN itemInfo = CreateSyncingJob(syncHandle, userstate);
            bool result = itemInfo.PL();
            return itemInfo;
        }

        /// <summary>
        /// 開始非同步的同步作業，並傳回此型請求的完成項目。
        /// </summary>
        public YMN CreateSyncingJob(ZALRELIN.Device.SyncCompletedHandler syncHandle, object userstate)
        {
            #region Dispatcher.

            // Constructed unstarted; MM starts it with PL and returns it whatever PL reports.
            return new VNV(this, false, syncHandle, userstate);


            #endregion
        }

        #endregion
        public void ResetProgress()
        {
            progress.WL = true;
        }

        public XJN LL(ZALRELIN.Device.SyncCompletedHandler syncHandle, object userstate)
        {
            // Convenience overload with no per-item completion callback.
            return LL(syncHandle, null, userstate);
        }

        public XJN LL(ZALRELIN.Device.SyncCompletedHandler syncHandle, ZALRELIN.Device.SyncItemCompletedHandler itemCompletedCallback, object userstate)
        {
            // The composite is handed to the service's UnregisterJob straight after it is built
            // and is not started with PL here.
            YMN syncItemInfo = CreateChangesJob(syncHandle,itemCompletedCallback,userstate);
            serivce.UnregisterJob(syncItemInfo);
            return syncItemInfo;
        }
        public YMN CreateChangesJob(ZALRELIN.Device.SyncCompletedHandler syncHandle, ZALRELIN.Device.SyncItemCompletedHandler itemCompletedCallback ,object userstate)
        {
            #region Dispatcher.

            QAN task = new QAN(syncHandle, userstate);
            // Sorts the list in place before the changes are read; the comparer also fills in
            // missing WJ values on the items it compares.
            base.ListSort(new Comparison<YMV>(SortingPrecednceArchiver));

            YMV[] rhs = base.GetChanges();
            for (int i = 0; i < rhs.Length; ++i)
            {
                YMV item = rhs[i];
                // Each changed item adds one child job built with the item-completed callback and
                // user state; with no changes the composite has no children.
                task.YV(item.JU(itemCompletedCallback ,userstate));
            }
            
            return task;
            #endregion
        }

        #region SortingPrecednceArchiver
        /// <summary>
        /// Orders items by WJ, then by xw when WJ ties. An item whose WJ is still DateTime.MinValue
        /// first gets WJ set to the latest WJ among its IG files, and this value stays on the item.
        /// Example: lhs files at 10:00 and 12:00 give lhs.WJ 12:00; if rhs.WJ is also 12:00, xw
        /// decides the order. If IG is null or empty, WJ stays MinValue, so the item sorts first
        /// and is checked again on every comparison.
        /// </summary>
        private int SortingPrecednceArchiver(YMV lhs, YMV rhs)
        {
           {
                if (lhs.WJ == DateTime.MinValue)
                {
                    if (lhs.IG != null)
                    {
                        DateTime maxTime = DateTime.MinValue;
                        foreach (DTP file in lhs.IG)
                        {
                            var reocrdl = file;
                            if (reocrdl.WJ > maxTime)
                            {
                                maxTime = reocrdl.WJ;
                            }

                        }
                        lhs.WJ = maxTime;
                    }
                }
            }

            {
                if (rhs.WJ == DateTime.MinValue)
                {
                    if (rhs.IG != null)
                    {
                        DateTime maxTime = DateTime.MinValue;
                        foreach (DTP file in rhs.IG)
                        {
                            var reocrdl = file;
                            if (reocrdl.WJ > maxTime)
                            {
                                maxTime = reocrdl.WJ;
                            }

                        }
                        rhs.WJ = maxTime;

                    }
                }
            }
            var result = lhs.WJ.CompareTo(rhs.WJ);
            if (result == 0)
                result = lhs.xw.CompareTo(rhs.xw);
            return result;
        }
        #endregion

        #region Implement IPhoneArchiver

        /// <summary>
        /// 以 SyncIndex 為 Key 取回 AlReady 來進行同步 
        /// </summary>
        FAP KAP.UQ(int SyncIndex)
        {
            return UQ(SyncIndex);
        }

        /// <summary>
        /// Returns the first item whose NL equals SyncIndex, so with duplicate indexes the earliest
        /// in list order wins; returns null when none match.
        /// </summary>
        public YMV UQ(int SyncIndex)
        {
            foreach (YMV item in this)
            {
                if (item.NL == SyncIndex)
                    return item;

            }

            return null;
        }

        /// <summary>
        /// 以 SyncIndex 為 Key 取回 AlReady 來進行同步 
        /// </summary>
        FAP KAP.UQ(string[] identifierPersistents)
        {
            return UQ(identifierPersistents);
        }

        public YMV UQ(string[] item)
        {
            foreach (YMV payload in this)
            {
                // Matching is left to EKN.I on the item's MJ array and the given array; the first
                // match in list order is returned.
                if (EKN.I(payload.MJ,item))
                    return payload;
            }

            return null;
        }

        /// <summary>
        /// 建立新的 AlReadyItemInfo
        /// </summary>
        public FAP Z(int syncIndex)
        {
            // Uses an empty identifier array and the current local time, and forwards to the
            // three-argument Z.
            return Z(syncIndex, new string[0], DateTime.Now);
        }

        /// <summary>
        /// 建立新的 AlReadyItemInfo
        /// </summary>
        FAP KAP.Z(int syncIndex, string[] identifierPersistents, DateTime lastModified)
        {
            return this.Z(syncIndex, identifierPersistents, lastModified);
        }

        #endregion

        
        #region IPhoneMediaLibrary
        /// <summary>
        /// 取得 AFCMediaDirectoryFoundation 物件。
        /// </summary>
        public JMV JU
        {
            get { return serivce; }
        }

        /// <summary>
        /// 取得服務管理員。
        /// </summary>
        public UIN WL
        {
            // Returns a fixed value that does not depend on any state.
            get { return ((UIN)5); }
        }

        /// <summary>
        /// 取得目前的ITunes同步狀態
        /// </summary>
        public EIN SyncState
        {
            get { return state; }
            internal set { state = value; }
        }

        /// <summary>
        /// Reports Wifi only when the service exists and its JU.ZW.I.BL flag is true; any other
        /// case, including a null service, gives Usb.
        /// </summary>
        public KIN DL
        {
            get
            {
                if (this.serivce != null)
                {
                    if (this.serivce.JU.ZW.I.BL)
                    {
                        return KIN.Wifi;
                    }
                }

                return KIN.Usb;
            }
        }
        #endregion

        /// <summary>
        /// 取得第三方 Apps 同步時的進度資訊
        /// </summary>
        public FMV RM
        {
            get { return progress; }
        }
        /// <summary>
        /// Returns the same progress object as RM, seen through the ITP interface.
        /// </summary>
        ITP XTP.RM
        {
            get { return progress; }
        }

        #region IList<T> Members

        /// <summary>
        /// The explicit KAP list members below forward directly to the base list.
        /// </summary>
        void KAP.Clear()
        {
            base.Clear();
        }

        bool KAP.UI(FAP SyncIndex)
        {
            return base.Remove(SyncIndex);
        }

        void KAP.RemoveAt(int index)
        {
            base.RemoveAt(index);
        }

        FAP KAP.get_DR(int index)
        {
            return base[index];
        }

        #endregion

        #region Implement IProductFaceCollection

        /// <summary>
        /// 取得同步到的裝置版本號碼
        /// </summary>
        int HIN.SyncVersion
        {
            // Read from the base list's AU value.
            get { return base.AU; }
        }

        #endregion
    }






}
