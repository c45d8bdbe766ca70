/*
 * Holds the media library's description (LD), its track list (MD) and its load state, and starts
 * the commands that fill them. Load clears both lists, then runs DLF, the connection's library
 * sync and YKF. It sets the state to Loaded only when every step succeeds, and holds a lock on
 * LD.SyncRoot throughout. XB and AB start ELF and FLF with a handler of this class placed ahead of
 * the caller's. Bulk and pending-change calls are forwarded to the YUK in sync.
 */
using System;
using System.Collections.Generic;

using ZALRELIN.Device;
using ZALRELIN.Utilities;
using ZALRELIN.IO;
using ZALRELIN.Device.IOS.DeviceLinks;
using ZALRELIN.Device.IOS;
using ZALRELIN.Device.IOS.Synchronization;

namespace A
{
    /// <summary>
    /// 媒体资料库。
    /// </summary>
    internal class KKF : MYH, NBI, PBI, FHK, DBI, CHK, VGK, BHK
    {
        #region 字段

        private NYF connection = null;
        private NKF description = null;// 库描述。
        private MKF tracks = null;// 曲目列表。
        // 默认为无数据。
        private ZGK state = ZGK.NotInit;
        private YUK sync;

        #endregion


        #region 核心，内部

        /// <summary>
        /// Builds the load command with nocopy false, calls IB on it and returns the command; IB's
        /// result is not passed on.
        /// </summary>
        public AGK Z(SyncCompletedHandler completed, object pra)
        {
            ITK command = this.NHB(false, completed, pra);
            bool done = command.IB();
            return command;
        }

        public ITK NHB(bool nocopy, SyncCompletedHandler completed, object pra)
        {
            // Load is wrapped in a USK delegate for the ITK.
            return new ITK(new USK(this.Load), nocopy, completed, pra);
        }

        private bool Load(ITK task, object pra)
        {
            // Locking LD.SyncRoot keeps out any other code that locks the same object while the
            // lists are cleared and refilled.
            lock (this.LD.SyncRoot)
            {
                // 指示加载中。
                this.state = ZGK.Loading;

                // pra must be a bool, or this cast throws InvalidCastException.
                bool nocopy = (bool)pra;
                bool done = false;

                // 清空正式数据。
                this.MD.ListClear();
                this.LD.ListClear();

                // 准备：同步前初始化数据。
                DLF mediaInit
                    = new DLF(this, null, WZF.I);
                // initDone is only checked later, so a failed DLF step does not stop the library
                // sync.
                bool initDone = task.UE(mediaInit, null, default(NHK), 0.05);

                // 同步资料库数据。
                done = this.connection.EC.NHB(task, default(YGK), 0.9);
                // YKF runs only if the library sync, called with default(YGK) and 0.9, succeeded.
                if (done)
                {
                    // 指示数据接受。
                    YKF mediaPared
                        = new YKF(this, nocopy, null, WZF.I);
                    // The & operator means this step is done only when both init and parsing
                    // succeed. The final check also requires initDone.
                    done = task.UE(mediaPared, null, default(NHK), task.XF)
                        & initDone;
                }

                // AcceptChanges runs on both lists whether or not the load succeeded.
                this.MD.AcceptChanges();
                this.LD.AcceptChanges();
                // Example: if DLF fails but the sync and YKF succeed, done is false through the &,
                // the state becomes FauledToLoad, and false is returned.
                if (done && initDone)
                {
                    this.state = ZGK.Loaded;
                }
                else
                {
                    this.state = ZGK.FauledToLoad;
                }
                return done;
            }
        }

        #endregion


        #region 播放列表

        public AGK XB(SyncCompletedHandler completed, object pra)
        {
            // 所有数据。
            SyncCompletedHandler newCompleted = 
                this.LoadPlayLists;
            // Delegate.Combine puts LoadPlayLists first, so the lists and state are settled before
            // the caller's handler runs. A null completed leaves LoadPlayLists alone.
            newCompleted = (SyncCompletedHandler)Delegate.Combine(
                newCompleted, completed);
            ITK command = new ELF(this, newCompleted, pra);
            bool done = command.IB();
            return command;

        }

        /// <summary>
        /// On success both lists accept their changes and the state is set to Loaded.
        /// </summary>
        private void LoadPlayLists(object sender, SyncCompletedEventArgs e)
        {
            if (e.Result == IHK.Success)
            {
                this.MD.AcceptChanges();
                this.LD.AcceptChanges();

                this.state = ZGK.Loaded;
            }
            else
            {
                this.state = ZGK.FauledToLoad;
            }
        }

        /// <summary>
        /// Library always gets a TTK(true, ...). Tracks starts a new load only when the state is
        /// not Loaded. Any other type throws ArgumentOutOfRangeException.
        /// </summary>
        public AGK YB(OBI type, SyncCompletedHandler completed, object pra)
        {
            switch (type)
            {
                case OBI.Library:
                    return new TTK(true, completed, pra);
                case OBI.Tracks:
                    if (this.SyncState == ZGK.Loaded)
                    {
                        return new TTK(true, completed, pra);
                    }
                    else
                    {
                        return this.Z(completed, pra);
                    }
                case OBI.PlaylistCollection:
                    return this.XB(completed, pra);

                default: throw new ArgumentOutOfRangeException("不支持的曲目类型。");
            }
        }

        /// <summary>
        /// Returns null when style is Analysis or connection.VC.I.AB is true; otherwise it starts
        /// CPF with IB and returns it.
        /// </summary>
        public AGK HCB(QBI style, SyncCompletedHandler completed, object pra)
        {
            // 分析时不能处理，否则扰乱clone时候的设备调用。
            if (style != QBI.Analysis)
            {
                if (false == this.connection.VC.I.AB)
                {
                    CPF command = new CPF(this.connection, completed, pra);
                    bool done = command.IB();
                    return command; 
                }
            }
            return null;
        }
      
        /// <summary>
        /// Only Tracks with AB false starts CPF; every other case returns null.
        /// </summary>
        public AGK ZB(OBI type, SyncCompletedHandler completed, object pra)
        {
            if (type == OBI.Tracks)
            {
                if (false == this.connection.VC.I.AB)
                {
                    CPF command = new CPF(this.connection, completed, pra);
                    command.IB();
                    return command;
                }
            }
            return null;
        }

        public DHK BB
        {
            get { return DHK.ItemList; }
        }

        public AGK AB(SyncCompletedHandler completed, object pra)
        {
            // 所有数据。
            SyncCompletedHandler newCompleted
                = new SyncCompletedHandler(AcceptPlayLists);
            newCompleted = (SyncCompletedHandler)Delegate.Combine(
                newCompleted, completed);
            ITK command = new FLF(this, newCompleted, pra);
            bool done = command.IB();
            return command;
        }

        /// <summary>
        /// Unlike LoadPlayLists, this handler leaves the state unchanged on failure.
        /// </summary>
        private void AcceptPlayLists(object sender, SyncCompletedEventArgs e)
        {
            if (e.Result == IHK.Success)
            {
                this.MD.AcceptChanges();
                this.LD.AcceptChanges();
            }
        }

        #endregion

        #region 来自IPD

        /// <summary>
        /// 获取库描述。
        /// </summary>
        public NKF LD
        {
            get { return this.description; }
        }

        /// <summary>
        /// 获取曲目列表。
        /// </summary>
        public MKF MD
        {
            get { return this.tracks; }
        }

        PYH MYH.MD
        {
            get { return this.tracks; }
        }

        QYH MYH.LD
        {
            get { return this.description; }
        }
        #endregion


        #region IP

        public NYF PS
        {
            get { return this.connection; }
        }

        #endregion


        #region ISP

        /// <summary>
        /// 获取同步状态。
        /// </summary>
        public ZGK SyncState
        {
            get { return this.state; }
        }

        /// <summary>
        /// 获取数据类型。
        /// </summary>
        public AHK CB
        {
            get { return AHK.Library; }
        }

        #endregion


        #region IV

        /// <summary>
        /// 获取版本。
        /// </summary>
        public int SyncVersion
        {
            // The sum of both lists' versions, e.g. 3 and 5 give 8, so a change in either list
            // changes the result.
            get { return this.LD.SyncVersion + this.MD.SyncVersion; }
        }

        #endregion


        #region IBUL

        /// <summary>
        /// Returns true in every case.
        /// </summary>
        public bool TE()
        {
            int maxBulk = this.sync.Z();

            return true;
        }

        public void UE()
        {
            this.sync.Z();
        }

        #endregion


        #region ISE

        public AGK VE()
        {
            // Passes -1 as startId, no handler and WZF.I.
            return this.VE(-1, null, WZF.I);
        }

        public AGK VE(int startId,
            SyncCompletedHandler completed, object pra)
        {
            return this.sync.Z(startId, completed, pra);
        }

        /// <summary>
        /// 响应转移文件和数据库。
        /// </summary>
        /// <param name="task"></param>
        internal void NHB(ITK task)
        {
            this.sync.Z(task);
        }

        internal void OHB(ITK task)
        {
            this.sync.AB(task);
        }

        #endregion


        #region ISYA

        public AGK NHB(SyncCompletedHandler completed, object pra)
        {
            return this.sync.AB(completed, pra);
        }

        /// <summary>
        /// When sync.BB is 0 or less, nothing is sent and true is returned. Otherwise the incoming
        /// pra is replaced by WZF.I.
        /// </summary>
        private bool SyncPending(ITK task, object pra)
        {
            if (this.sync.BB > 0)
            {
                return this.SyncPendingItems(task, WZF.I);
            }

            return true;
        }

        private bool SyncPendingItems(ITK task, object pra)
        {
            bool done = true;

            // Pending items are split by type: GLF playlists go to one FLF command with weight 1,
            // and NBF items run one by one on a shared JBF session.
            ICollection<GLF> playLists = this.sync.Z<GLF>();
            ICollection<NBF> itemAlbums = this.sync.Z<NBF>();
            if (playLists.Count > 0)
            {
                FLF command = new FLF(this, null, WZF.I);
                command.VF(playLists);
                done = task.UE(command, 1d);
            }

          
            if (itemAlbums.Count > 0)
            {
                // 使用语句以保证结束同步数据。
                using (JBF beginCom = new JBF(this.connection.VC))
                {
                    // NBF items run only when BB returns true and the DB item's CB is true;
                    // otherwise they are skipped and done is not changed.
                    if (beginCom.BB())
                    {
                        using (KBF item = beginCom.DB)
                        {
                            if (item.CB)
                            {
                                foreach (NBF itemAlbum in itemAlbums)
                                {
                                    // Each item gets the same session in VF before it runs, and &
                                    // keeps the rest running after a failure.
                                    itemAlbum.VF = beginCom;
                                    done = done & task.UE(itemAlbum);
                                }
                            }
                        }
                    }
                }
            }

            return done;
        }

        public bool WE
        {
            get { return this.sync.Z; }
        }

        public int XE
        {
            get { return -1; }
        }


        #endregion
    }
}
