/*
 * Holds the list of records known on the device and the state of their sync. Load fetches the
 * database through SSF, reads it while holding a device resource, rebuilds the list under SyncRoot
 * and sets SyncState to Synced or Failed. AF gathers the pending changes into one composite RUK of
 * per-record updates, ordered by CompareItems, and AB queues that composite on the owner.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace ZALRELIN.Device.Helpers.IOS
{
    /// <summary>
    /// Represents the known records on the device.
    /// </summary>
    class QSF : ZALRELIN.Device.DataItemList<PSF, SCI>, RCI, ICollection, IEnumerable,
        EHK, CHK, VGK, BHK, HWH, IEnumerable<SCI>
    {
        private OSF owner;
        /// <summary>
        /// Set to Syncing when Load starts and to Synced or Failed when it ends; OSF also writes it
        /// after a resync.
        /// </summary>
        private ZGK syncState;

        /// <summary>
        /// Create an instance of <see cref="QSF"/>.
        /// </summary>
        /// <param name="parent">
        /// The owning <see cref="OSF"/> instance.</param>
        public QSF(OSF parent)
        {
            owner = parent;
        }


        /// <summary>
        /// Goes through base.Add, while Load rebuilds the list through ListAdd.
        /// </summary>
        public SCI I(string title, DateTime start)
        {
            PSF item = new PSF(owner, title, start);
            base.Add(item);
            return item;
        }

        /// <summary>
        /// Linear scan returning the first record whose TB equals id, or null if none match.
        /// </summary>
        public SCI OD(int id)
        {
            foreach (SCI item in (IEnumerable<SCI>)this)
            {
                if (((RBI)item).TB == id)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Starts the load at once via IB, whereas AB only queues its work.
        /// </summary>
        public AGK Z(ZALRELIN.Device.SyncCompletedHandler handler, object userState)
        {
            ITK operation = CreateLoad(handler, userState);
            operation.IB();
            return operation;
        }

        internal ITK CreateLoad(ZALRELIN.Device.SyncCompletedHandler handler, object userState)
        {
            return new ITK(VZF.I(67246), new USK(Load), null, handler, userState);
        }

        /// <summary>
        /// The list is cleared before the download, so a failed load leaves it empty and SyncState
        /// Failed.
        /// </summary>
        private bool Load(ITK operation, object arg)
        {
            bool success = false;
            SyncState = ZGK.Syncing;
            XYE ios = owner.PS.VC;
            lock (base.SyncRoot)
            {
                base.ListClear();
                // Passing false means SSF downloads only when the local copy is missing or older
                // than ten minutes.
                SSF download = new SSF(owner, false, null, WZF.I);
                if (operation.UE((AGK)download, operation.XF))
                {
                    // The resource taken here is released in the finally block even when reading
                    // the records throws.
                    ios.I((ZALRELIN.Device.IOS.Protocols.AMDeviceResKey)16);
                    try
                    {
                        using (UVB database = new UVB(download.VF, owner.PS.VC.I.I))
                        {
                            IList<OVB> records = database.AB();
                            // A null record list leaves success false, so the state becomes Failed
                            // although the download worked.
                            if (records != null)
                            {
                                foreach (OVB record in records)
                                {
                                    PSF item = new PSF(owner, (PVB)record);
                                    base.ListAdd(item);
                                    ((GTB<PVB>)item).AU();
                                }
                                success = true;
                            }
                        }
                    }
                    finally
                    {
                        ios.Z((ZALRELIN.Device.IOS.Protocols.AMDeviceResKey)16);
                    }
                }
            }
            if (success)
            {
                SyncState = ZGK.Synced;
            }
            else
            {
                SyncState = ZGK.Failed;
            }
            return success;
        }

        public AGK AB(ZALRELIN.Device.SyncCompletedHandler handler, object userState)
        {
            return AB(handler, null, userState);
        }

        public AGK AB(ZALRELIN.Device.SyncCompletedHandler handler,
            ZALRELIN.Device.SyncItemCompletedHandler itemHandler, object userState)
        {
            ITK operation = AF(handler, itemHandler, userState);
            owner.Queue(operation);
            return operation;
        }

        public ITK AF(ZALRELIN.Device.SyncCompletedHandler handler,
            ZALRELIN.Device.SyncItemCompletedHandler itemHandler, object userState)
        {
            RUK operation = new RUK(handler, userState);
            // Sorting before GetChanges makes the updates run in CompareItems order; with no
            // changes the composite has no children.
            base.ListSort(new Comparison<PSF>(CompareItems));
            PSF[] changes = base.GetChanges();
            for (int i = 0; i < changes.Length; i++)
            {
                operation.VF((AGK)changes[i].CreateUpdate(itemHandler, userState));
            }
            return operation;
        }

        /// <summary>
        /// Orders by RB, then by TB: two records with equal RB and TB 3 and 7 put 3 first.
        /// </summary>
        private int CompareItems(PSF first, PSF second)
        {
            int result = first.RB.CompareTo(second.RB);
            if (result == 0)
            {
                int id = first.TB;
                result = id.CompareTo(second.TB);
            }
            return result;
        }

        public DHK BB
        {
            get { return DHK.Calendars; }
        }

        /// <summary>
        /// The state of the current sync operation.
        /// </summary>
        public ZGK SyncState
        {
            get { return syncState; }
            set { syncState = value; }
        }

        public AHK CB
        {
            get { return AHK.ReadWrite; }
        }

        void RCI.RemoveAt(int index)
        {
            base.RemoveAt(index);
        }

        void RCI.Clear()
        {
            base.Clear();
        }

        SCI RCI.get_SN(int index)
        {
            return base[index];
        }

        int VGK.SyncVersion
        {
            get { return base.SyncVersion; }
        }
    }
}
