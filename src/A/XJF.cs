/*
 * Coordinates loading and saving of a ZJF collection held in bh, tracking progress in the ZGK
 * state bi and handing queued work to bj. The reload in the private NHB clears the collection and
 * runs three steps while holding the collection's SyncRoot. XB and AB start tasks whose completion
 * handlers settle the collection with AcceptChanges, and for XB also the state. YB, HCB and ZB
 * pick which task to start from their arguments and return null where nothing is started.
 */
namespace A
{
    using System;
    using System.Collections.Generic;
    using WUL.MobileDevice;
    using System.Threading;
    using TPC.DeviceManager.DeviceHelper;
    using ZALRELIN.Device.IOS;
    using IOSConnection;

    using ZALRELIN.Device;

    internal partial class XJF : YVH, NBI, PBI, FHK, DBI, CHK, VGK, BHK
    {
        /// <summary>
        /// Returned by PS; its EC, VC.I.AB and VC.I.BB members drive the reload and the choices
        /// made in HCB and ZB.
        /// </summary>
        private NYF I;
        private ZJF bh;
        private ZGK bi;
        /// <summary>
        /// Receives tasks through NHB(ITK) and OHB(ITK) and backs TE, UE, VE, amr and WE.
        /// </summary>
        private YUK bj;

        /// <summary>
        /// Builds the reload task, starts it with IB, then returns it.
        /// </summary>
        public AGK Z(ZALRELIN.Device.SyncCompletedHandler completed, object state)
        {
            ITK task = NHB(completed, state);
            task.IB();
            return task;
        }

        public ITK NHB(ZALRELIN.Device.SyncCompletedHandler completed, object state)
        {
            // Wraps the private NHB(ITK, object) so that the reload runs as the task's body.
            return new ITK(new USK(NHB), (object)null, completed, state);
        }

        private bool NHB(ITK task, object state)
        {
            // Holding SyncRoot for the whole reload keeps any code that locks the same object out
            // while the collection is cleared and refilled.
            object syncRoot = SS.SyncRoot;
            Monitor.Enter(syncRoot);
            bool result;
            try
            {
                // bi is DC while the reload runs and ends as either GC or PC.
                bi = ZGK.DC;
                bool succeeded = false;
                SS.ListClear();
                EKF loadTask = new EKF(this, null, WZF.I);
                // The weights passed are 5/100 = 0.05 and 45/50 = 0.9; the result of EC replaces
                // the initial false.
                bool loaded = task.UE((AGK)loadTask, (string)null, NHK.Z, 5.0 / 100.0);
                succeeded = this.I.EC.NHB((KGK)task, YGK.Z, 45.0 / 50.0);
                if (succeeded)
                {
                    DKF detailTask = new DKF(this, YGK.Z, null, WZF.I);
                    // DKF runs only if EC succeeded, and the outcome counts as success when either
                    // DKF or the earlier EKF load succeeded.
                    succeeded = task.UE((AGK)detailTask, (string)null, NHK.Z, task.XF) || loaded;
                }
                // Changes are accepted whatever the outcome.
                SS.AcceptChanges();
                // The return value and the state can differ: if EKF fails but EC and DKF succeed,
                // the method returns true while bi becomes PC.
                if (succeeded && loaded)
                {
                    bi = ZGK.GC;
                }
                else
                {
                    bi = ZGK.PC;
                }
                result = succeeded;
            }
            finally
            {
                Monitor.Exit(syncRoot);
            }
            return result;
        }

        public AGK XB(ZALRELIN.Device.SyncCompletedHandler completed, object state)
        {
            // EX is combined first, so it updates the state before the caller's handler runs.
            ZALRELIN.Device.SyncCompletedHandler handler = EX;
            handler = (ZALRELIN.Device.SyncCompletedHandler)Delegate.Combine(handler, completed);
            ITK task = new FKF(this, handler, state);
            task.IB();
            return task;
        }

        private void EX(object sender, ZALRELIN.Device.SyncCompletedEventArgs args)
        {
            if (args.Result == IHK.Z)
            {
                // GF is called only on YJF items with NHB true and with TB, BT.Z and BT.I all
                // non-zero; other items are left as they are.
                foreach (AWH item in (IEnumerable<AWH>)bh)
                {
                    YJF bookmark;
                    if ((bookmark = (item as YJF)) != null)
                    {
                        if (((GTB<TRB>)bookmark).NHB && ((YRB<TRB>)bookmark).TB != 0)
                        {
                            if (((GTB<TRB>)bookmark).BT.Z != 0)
                            {
                                if (((GTB<TRB>)bookmark).BT.I != 0L)
                                {
                                    bookmark.GF();
                                }
                            }
                        }
                    }
                }
                // This runs only for an IHK.Z result; any other result accepts nothing and sets bi
                // to PC.
                bh.AcceptChanges();
                bi = ZGK.GC;
            }
            else
            {
                bi = ZGK.PC;
            }
        }

        /// <summary>
        /// OBI.Z returns a TTK built with true and does not touch the collection. OBI.I uses the
        /// same shortcut once bi is GC and otherwise starts a full reload. OBI.BB starts XB, and
        /// any other mode throws ArgumentOutOfRangeException.
        /// </summary>
        public AGK YB(OBI mode, ZALRELIN.Device.SyncCompletedHandler completed, object state)
        {
            switch (mode)
            {
                case OBI.Z:
                    return new TTK(true, completed, state);
                case OBI.I:
                    if (SyncState == ZGK.GC)
                    {
                        return new TTK(true, completed, state);
                    }
                    return Z(completed, state);
                case OBI.BB:
                    return XB(completed, state);
                default:
                    break;
            }
            throw new ArgumentOutOfRangeException(VZF.I(4948));
        }

        /// <summary>
        /// Starts a CPF only when kind is not QBI.Z and VC.I.AB is false; otherwise returns null,
        /// which callers must handle.
        /// </summary>
        public AGK HCB(QBI kind, ZALRELIN.Device.SyncCompletedHandler completed, object state)
        {
            if (kind != QBI.Z && !this.I.VC.I.AB)
            {
                CPF revision = new CPF(this.I, completed, state);
                revision.IB();
                return revision;
            }
            return null;
        }

        /// <summary>
        /// OBI.IB returns null. Otherwise flag is true when VC.I.AB is false and mode is not
        /// OBI.BB. When VC.I.BB is false, an NSF carrying flag is started; when it is true, a CPF
        /// is started only if flag is set, and null is returned otherwise.
        /// </summary>
        public AGK ZB(OBI mode, ZALRELIN.Device.SyncCompletedHandler completed, object state)
        {
            if (mode != OBI.IB)
            {
                bool flag = !this.I.VC.I.AB && mode != OBI.BB;
                if (!this.I.VC.I.BB)
                {
                    NSF saveTask = new NSF(this.I, flag, completed, state);
                    saveTask.IB();
                    return saveTask;
                }
                if (flag)
                {
                    CPF revision = new CPF(this.I, completed, state);
                    revision.IB();
                    return revision;
                }
            }
            return null;
        }

        public DHK BB
        {
            get
            {
                return DHK.X;
            }
        }

        public AGK AB(ZALRELIN.Device.SyncCompletedHandler completed, object state)
        {
            // IR is combined ahead of the caller's handler, so changes are accepted before that
            // handler runs.
            ZALRELIN.Device.SyncCompletedHandler syncCompleted = IR;
            syncCompleted = (ZALRELIN.Device.SyncCompletedHandler)Delegate.Combine(syncCompleted, completed);
            ITK task = new GKF(this, syncCompleted, state);
            task.IB();
            return task;
        }

        private void IR(object sender, ZALRELIN.Device.SyncCompletedEventArgs args)
        {
            if (args.Result == IHK.Z)
            {
                SS.AcceptChanges();
            }
        }

        public ZJF SS
        {
            get
            {
                return bh;
            }
        }

        /// <summary>
        /// The interface view returns the same bh object as SS.
        /// </summary>
        ZVH YVH.SS
        {
            get
            {
                return bh;
            }
        }

        public NYF PS
        {
            get
            {
                return I;
            }
        }

        public ZGK SyncState
        {
            get
            {
                return bi;
            }
        }

        public int SyncVersion
        {
            get
            {
                return ((FTB)SS).SyncVersion;
            }
        }

        public AHK CB
        {
            get
            {
                return AHK.Y;
            }
        }

        public bool TE()
        {
            bj.Z();
            return true;
        }

        public void UE()
        {
            bj.Z();
        }

        /// <summary>
        /// Shorthand for the overload with a timeout of -1 and no handler.
        /// </summary>
        public AGK VE()
        {
            return VE(-1, null, WZF.I);
        }

        public AGK VE(int timeout, ZALRELIN.Device.SyncCompletedHandler completed, object state)
        {
            return bj.Z(timeout, completed, state);
        }

        internal void NHB(ITK task)
        {
            bj.Z(task);
        }

        internal void OHB(ITK task)
        {
            bj.AB(task);
        }

        public AGK amr(ZALRELIN.Device.SyncCompletedHandler completed, object state)
        {
            return bj.AB(completed, state);
        }

        /// <summary>
        /// Calls PHB only while bj.BB is above zero; otherwise reports success at once.
        /// </summary>
        private bool OHB(ITK task, object state)
        {
            if (bj.BB > 0)
            {
                return PHB(task, WZF.I);
            }
            return true;
        }

        public bool WE
        {
            get
            {
                return bj.Z;
            }
        }

        public int XE
        {
            get
            {
                return -1;
            }
        }
    }
}
