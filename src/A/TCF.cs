/*
 * Coordinates album synchronization for one device connection. It holds the device info, photo
 * album, video album and item lists, a process queue and a sync state, and exposes the lists
 * through VKH. A run built by GetSyncProcess executes SyncPhotos, which locks the photo list,
 * clears all three lists, reloads device info and photo albums, then runs a GEF step and sets
 * syncState to UD on success or HB on failure. Synchronize and BB start such a run only when the
 * state calls for it, and a refresh through AB resets the state so that the next Synchronize
 * rebuilds. UpdateDevice pushes queued VFF and QFB updates to the device, all sharing one LFB
 * lockdown.
 */
using System;
using System.Threading;
using System.Drawing.Imaging;

using ZALRELIN.Device;
using AutoUpdater;
using A;

namespace A
{
    internal class TCF : VKH, IDisposable, XJK, YMH, QJK
    {

        #region 初始化
        /// <summary>
        /// connection supplies the handle PC used to open lockdown sessions and the NC.CR value
        /// checked by CB.
        /// </summary>
        private CNF connection;

        private UCF photoAlbums;
        private VCF videoAlbums;
        private WCF deviceInfo;
        private VDF itemList;

        /// <summary>
        /// SyncPhotos sets YE while it runs and UD or HB when it finishes; RefreshAfter sets
        /// default or HB. Default and HB both make Synchronize start a new run.
        /// </summary>
        internal RJK syncState;



        private WNK processQueue;
        /// <summary>
        /// Holds the latest run from GetSyncProcess. Synchronize's YE branch hands it to
        /// process.EE, and SyncPhotos replaces it with AQF.I when the run ends.
        /// </summary>
        private MMK currentProcess = null;

        /// <summary>
        /// GetSyncProcess registers every process it builds here through BB.
        /// </summary>
        internal readonly TMK processList;


        ~TCF()
        {
            Dispose(false);
        }


        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }


        /// <summary>
        /// Only an explicit Dispose does any work. The finalizer passes false, so processQueue is
        /// never touched from the finalizer thread, where it may already have been finalized.
        /// </summary>
        void Dispose(bool disposing)
        {
            if (disposing)
            {
                processQueue.I();
            }
        }
        #endregion



        #region 重载方法
        public int ZM
        {
            get
            {
                return 50;
            }
        }


        public bool AN()
        {
            processQueue.I();
            return true;
        }


        public void BN()
        {
            processQueue.I();
        }


        public MMK DN()
        {
            return DN(null, DOF.I);
        }


        public MMK DN(BKK completed, object state)
        {
            return processQueue.I(completed, state);
        }


        internal void AddProcess(RLK process)
        {
            processQueue.I(process);
        }


        internal void RunProcess(RLK process)
        {
            processQueue.Z(process);
        }


        internal MMK AddProcess(RLK process, BKK completed, object state)
        {
            return processQueue.I(process, completed, state);
        }


        public MMK RunQueue(BKK completed, object state)
        {
            return processQueue.Z(completed, state);
        }


        /// <summary>
        /// Calls UpdateDevice only when processQueue.AB is above zero; otherwise it reports success
        /// without opening a session. The caller's state is not forwarded, and DOF.I is passed
        /// instead.
        /// </summary>
        bool UpdateIfPending(RLK process, object state)
        {
            if (processQueue.AB > 0)
            {
                return UpdateDevice(process, DOF.I);
            }
            return true;
        }


        /// <summary>
        /// Takes the queued VFF and QFB items, opens an LFB on connection.PC and, once AB()
        /// succeeds and the session's CB is true, hands the items to process.KE, each carrying the
        /// same lockdown. Both using blocks dispose the session and then the lockdown before the
        /// method returns. If AB() fails or CB is false, the result is false and no update is
        /// attempted.
        /// </summary>
        bool UpdateDevice(RLK process, object state)
        {
            bool result = true;

            VFF[] photoUpdates = processQueue.I<VFF>();
            QFB[] albumUpdates = processQueue.I<QFB>();
            using (LFB lockdown = new LFB(this.connection.PC))
            {
                if (lockdown.AB())
                {
                    using (MFB session = lockdown.DB)
                    {
                        if (session.CB)
                        {
                            // All photo updates are batched into one TFF with weight 1. When none
                            // are queued, this step is skipped and result stays true.
                            if (photoUpdates.Length > 0)
                            {
                                TFF tf = GetPhotoUpdateProcess(photoUpdates);
                                tf.UF = lockdown;
                                result = process.KE(tf, 1d);
                            }

                            // &= still calls KE when result is already false, so every album
                            // update runs. For example, a failed photo step followed by two
                            // successful album steps gives false overall.
                            foreach (QFB albumUpdate in albumUpdates)
                            {
                                albumUpdate.UF = lockdown;
                                result &= process.KE(albumUpdate);
                            }
                        }
                        else
                        {
                            result = false;
                        }
                    }
                }
                else
                {
                    result = false;
                }
            }
            return result;
        }

        /// <summary>
        /// Builds a TFF owned by this object, with no completion handler, and passes it the whole
        /// VFF array.
        /// </summary>
        private TFF GetPhotoUpdateProcess(VFF[] vffs)
        {
            TFF rs = new TFF(this, null, DOF.I);
            rs.UF(vffs);
            return rs;
        }
        #endregion

        public bool Synchronize(RLK process, double weight)
        {
            return Synchronize(process, weight, false);
        }

        /// <summary>
        /// There are three outcomes. With syncState default or HB, a new run is built and passed to
        /// process.KE with the given weight. With YE and a non-null process, the existing
        /// currentProcess is passed to process.EE, and no second run starts. In any other case,
        /// such as UD, nothing runs and true is returned. Where a run is involved, the result is
        /// the negation of its QB.
        /// </summary>
        public bool Synchronize(RLK process, double weight, bool option)
        {


            MMK current;

            #region 第一次同步
            if (this.syncState == default(RJK) ||
                this.syncState == RJK.HB)
            {
                // firstOption is fixed at false here, and option becomes the secondOption that
                // SyncPhotos receives.
                current = this.GetSyncProcess(false, option, null, DOF.I);
                currentProcess = current;
                process.KE(current, (string)null, default(TNK), weight);

                return !current.QB;
            }
            #endregion
            #region 增量更新
            else if (syncState == RJK.YE)
            {
                if (process != null)
                {
                    current = currentProcess;
                    if (current != null)
                    {
                        process.EE(current, (string)null, default(TNK), weight);
                        return !current.QB;
                    }
                }
            }
            #endregion
            return true;
        }


        /// <summary>
        /// Unlike Synchronize, this builds a new run whatever syncState is, calls FB on it and
        /// returns it.
        /// </summary>
        public MMK KB(BKK completed, object state)
        {
            RLK process = GetSyncProcess(false, false, completed, state);
            process.FB();
            return process;
        }


        /// <summary>
        /// Wraps SyncPhotos and both options in an RLK named SynPhoto. It registers the RLK in
        /// processList and makes it currentProcess, so each call replaces the process that
        /// Synchronize would hand to EE.
        /// </summary>
        public RLK GetSyncProcess(bool firstOption, bool secondOption, BKK completed, object state)
        {
            RLK process = RLK.UF<bool, bool>(
                "SynPhoto",
                new TKK<bool, bool>(SyncPhotos),
                firstOption,
                secondOption,
                completed,
                state);
            this.processList.BB((SMK)process);
            currentProcess = process;
            return process;

        }


        /// <summary>
        /// Holding photoAlbums.SyncRoot for the whole run stops two runs that use this lock from
        /// clearing and refilling the lists at the same time. syncState is set to YE first, so a
        /// concurrent Synchronize uses currentProcess instead of building another run. If a step
        /// throws, the lock is released but syncState stays YE.
        /// </summary>
        bool SyncPhotos(RLK process, bool firstOption, bool secondOption)
        {
            object SyncRoot = photoAlbums.SyncRoot;
            Monitor.Enter(SyncRoot);
            try
            {
                this.syncState = RJK.YE;

                this.deviceInfo.Clear();
                this.videoAlbums.ListClear();
                this.photoAlbums.ListClear();

                bool result = false;

                // The device info load's own result is discarded; only the album load and the GEF
                // step decide result.
                process.KE(deviceInfo.CreateLoadProcess(null, DOF.I), string.Empty, default(TNK), 0.05);
                QFB albumProcess = photoAlbums.CreateLoadProcess(null, DOF.I);
                result = process.KE(albumProcess, string.Empty, default(TNK), 0.05);

                // BEF.Z is chosen only when the album load succeeded and at least one album
                // exists. An empty or failed load keeps BEF.I.
                GEF.BEF mode = GEF.BEF.I;

                if (result && this.photoAlbums.Count > 0)
                {
                    mode = GEF.BEF.Z;
                }

                GEF photoProcess = new GEF(this, firstOption, secondOption, mode);
                // The AND means the run succeeds only if both the album load and the photo step
                // succeeded.
                result &= process.KE(photoProcess, string.Empty, default(TNK), process.VF);
                if (result)
                {
                    this.syncState = RJK.UD;
                }
                else
                {
                    this.syncState = RJK.HB;
                }



                // currentProcess stops referring to the finished run.
                currentProcess = AQF.I;


                return result;
            }

            finally
            {
                Monitor.Exit(SyncRoot);
            }


        }
        #region 刷新
        /// <summary>
        /// RefreshAfter is put first, so the caller's handlers run after it and see the new state.
        /// If completed is null, RefreshAfter is the only handler.
        /// </summary>
        public MMK AB(BKK completed, object state)
        {
            completed = new BKK(RefreshAfter) + completed;
            RLK process = new UFF(this, completed, state);
            // RunProcess passes the process to processQueue.Z, the same path the album loads use.
            RunProcess(process);
            return process;
        }

        /// <summary>
        /// On AKK.I, both album lists are emptied and syncState returns to default; any other
        /// outcome sets HB. Either way, the next Synchronize takes its first branch and reloads
        /// everything. Device info is left untouched.
        /// </summary>
        void RefreshAfter(object sender, CKK e)
        {
            if (e.IB == AKK.I)
            {
                this.photoAlbums.ListClear();
                this.videoAlbums.ListClear();

                this.syncState = default(RJK);
            }
            else
            {
                this.syncState = RJK.HB;
            }

        }

        #endregion

        /// <summary>
        /// ZMH.I returns a new GMK(true) without starting anything. ZMH.Z does the same when
        /// syncState is already UD, and otherwise starts a run through KB. ZMH.AB refreshes. Any
        /// other value throws ArgumentOutOfRangeException.
        /// </summary>
        public MMK BB(ZMH type, BKK completed, object state)
        {
            switch (type)
            {
                case ZMH.I:
                    return new GMK(true, completed, state);
                case ZMH.Z:
                    if (syncState == RJK.UD)
                    {
                        return new GMK(true, completed, state);
                    }
                    return KB(completed, state);
                case ZMH.AB:
                    return this.AB(completed, state);
                default:
                    throw new ArgumentOutOfRangeException("type");
            }
        }




        /// <summary>
        /// Returns a started ABB only for ZMH.Z when the Major of connection.NC.CR is at least 8.
        /// Every other case returns null, so callers must check for it.
        /// </summary>
        public MMK CB(ZMH type, BKK completed, object state)
        {
            switch (type)
            {
                case ZMH.Z:
                    if (this.connection.NC.CR.Major >= 8)
                    {
                        ABB process = new ABB(this.connection.PC, completed, state);
                        process.FB();
                        return process;
                    }
                    return null;
                default:
                    return null;
            }
        }


        #region 本机/远程状态
        public CNF Connection
        {
            get
            {
                return this.connection;
            }
        }


        public RJK SyncState
        {
            get
            {
                return this.syncState;
            }
        }


        /// <summary>
        /// Sums the three lists' counters into one number; for example, device info 2, video HZ 5
        /// and photo HZ 7 give 14. A rise in any one counter raises the total.
        /// </summary>
        public int SyncVersion
        {
            get
            {
                return this.deviceInfo.SyncVersion + ((TVD)this.videoAlbums).HZ + ((TVD)this.photoAlbums).HZ;
            }
        }
        #endregion




        #region ISyncPartner 成员
        public SJK PB
        {
            get
            {
                return SJK.YE;
            }
        }


        #endregion

        #region IDevicePartner 成员

        public ELH SE
        {
            get
            {
                return ELH.XE;
            }
        }

        #endregion

        #region IAutoUpdateDevice 成员

        /// <summary>
        /// Each list is exposed twice: the public property returns the concrete type and the
        /// explicit VKH member returns the interface type, both backed by the same field.
        /// </summary>
        public WCF WQ
        {
            get { return deviceInfo; }
        }

        DLH VKH.WQ
        {
            get { return deviceInfo; }
        }

        public VCF ZF
        {
            get { return videoAlbums; }
        }

        CLH VKH.ZF
        {
            get { return videoAlbums; }
        }

        public UCF PO
        {
            get { return photoAlbums; }
        }

        BLH VKH.PO
        {
            get { return photoAlbums; }
        }

        public VDF XQ
        {
            get { return itemList; }
        }

        XKH VKH.XQ
        {
            get { return itemList; }
        }

        #endregion
    }
}
