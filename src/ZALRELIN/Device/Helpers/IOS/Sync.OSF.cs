using System;
using System.Collections.Generic;
namespace ZALRELIN.Device.Helpers.IOS
{
    class OSF : QCI, NBI, PBI, FHK, DBI
    {
        private NYF device;
        private QSF library;
        private YUK queue;
        /// <summary>
        /// True while the library is being resynchronized.
        /// </summary>
        private bool resyncing;
        /// <summary>
        /// Finalizes an instance of the <see cref="OSF"/> class.
        /// </summary>
        ~OSF()
        {
            Dispose(false);
        }
        /// <summary>
        /// Dispose of all resources allocated by this instance.
        /// </summary>
        public void RS()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Dispose of all resources allocated by this instance.
        /// </summary>
        /// <param name="disposing">
        /// Whether or not the method is called from inside an implementation
        /// of the dispose pattern or not.
        /// </param>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The queue is released only on an explicit dispose. The finalizer must not touch
                // other managed objects.
                queue.Z();
            }
        }
        public bool TE()
        {
            queue.Z();
            return true;
        }
        public void UE()
        {
            queue.Z();
        }
        /// <summary>
        /// Synchronize the device with this library.
        /// </summary>
        /// <returns>
        /// An instance of <see cref="AGK"/> that can be used to control the
        /// sync operation.
        /// </returns>
        public AGK VE()
        {
            return VE(-1, null, WZF.I);
        }
        /// <summary>
        /// Synchronize the device with this library.
        /// </summary>
        /// <param name="count">
        /// The maximum number of items to sync to the device.
        /// A value of <c>-1</c> synchronizes all items.
        /// </param>
        /// <param name="handler">
        /// The handler to be invoked when the operation completes.
        /// </param>
        /// <param name="userState">
        /// The user-defined state to be passed along to the operation
        /// completed handler.
        /// </param>
        /// <returns>
        /// An instance of <see cref="AGK"/> that can be used to control the
        /// sync operation.
        /// </returns>
        public AGK VE(int count, ZALRELIN.Device.SyncCompletedHandler handler, object userState)
        {
            return queue.Z(count, handler, userState);
        }
        /// <summary>
        /// Run the specified operation on the device.
        /// </summary>
        /// <param name="runner">
        /// The synchronization item to run.
        /// </param>
        internal void Run(ITK runner)
        {
            queue.Z(runner);
        }
        /// <summary>
        /// Queue the specified operation for the device.
        /// </summary>
        /// <param name="runner">
        /// The synchronization item to queue.
        /// </param>
        internal void Queue(ITK runner)
        {
            queue.AB(runner);
        }
        /// <summary>
        /// Synchronize the device in the background
        /// (but don't wait for operation completion). 
        /// </summary>
        /// <param name="handler">
        /// The optional handler to be invoked when the sync operation
        /// has completed.
        /// </param>
        /// <param name="userState">
        /// The user-defined state to be passed along to the operation
        /// completed handler.
        /// </param>
        public AGK NHB(ZALRELIN.Device.SyncCompletedHandler handler, object userState)
        {
            return queue.AB(handler, userState);
        }

        private bool CheckQueued(ITK operation, object arg)
        {
            if (queue.BB > 0)
            {
                // Pending items run as one nested operation inside the caller's job, and its
                // result decides whether the caller goes on.
                return SyncPendingItems(operation, WZF.I);
            }
            return true;
        }

        /// <summary>
        /// Adds an operation that synchronizes all pending items.
        /// </summary>
        private bool SyncPendingItems(ITK operation, object arg)
        {
            bool ok = true;
            ICollection<TSF> itemsToSync = queue.Z<TSF>();
            if (itemsToSync.Count > 0)
            {
                ok = operation.UE((AGK)new WSF(this,
                    itemsToSync, null, WZF.I), 1d);
            }
            return ok;
        }

        /// <summary>
        /// Optionally reload the library, then forget all current changes
        /// and resync the library.
        /// </summary>
        public AGK XB(bool reload,
            ZALRELIN.Device.SyncCompletedHandler handler, object userState)
        {
            RUK operation = new RUK(handler, userState);
            if (reload)
            {
                // A load is added only when the library is not already synced, so the reset does
                // not download the database again.
                if (library.SyncState != ZGK.Synced)
                {
                    operation.VF((AGK)library.CreateLoad(null, WZF.I));
                }
            }
            operation.VF((AGK)new ITK(new USK(Resync), WZF.I));
            ((ITK)operation).IB();
            return operation;
        }

        /// <summary>
        /// Forget all current changes and resync the library.
        /// </summary>
        /// <param name="handler">
        /// The handler to be invoked
        /// when the operation completes.
        /// </param>
        /// <param name="userState">The user-defined state for the operation completion handler.</param>
        public AGK XB(ZALRELIN.Device.SyncCompletedHandler handler, object userState)
        {
            return XB(true, handler, userState);
        }

        private bool Resync(ITK operation, object arg)
        {
            bool ok = false;
            // no need to resync
            if (library.SyncState == ZGK.Synced)
            {
                // A resync is skipped only when the library is synced and empty. Anything else
                // wipes the library and rebuilds it.
                if (library.Count == 0)
                {
                    ok = true;
                    return ok;
                }
            }
            resyncing = true;
            // Clears queued work before the library is emptied, so old changes are not sent after
            // the wipe.
            TE();
            // and clear the library for the first sync
            library.Clear();
            // The job is placed first in the queue and runs before the full sync.
            queue.Z((ITK)new VSF(this, null, WZF.I));
            ok = operation.VE(
                VE(-1, new ZALRELIN.Device.SyncCompletedHandler(OnResyncCompleted), WZF.I));
            resyncing = false;
            return ok;
        }

        private void OnResyncCompleted(object sender, ZALRELIN.Device.SyncCompletedEventArgs e)
        {
            if (e.Result == IHK.Succeeded)
            {
                // Changes are accepted only on success, so after a failure they can still be sent
                // again later.
                library.AcceptChanges();
                ((FTB)library).NHB();
                library.SyncState = ZGK.Synced;
            }
            else
            {
                library.SyncState = ZGK.Failed;
            }
        }

        public AGK HCB(QBI kind, ZALRELIN.Device.SyncCompletedHandler handler, object userState)
        {
            if (kind != QBI.None)
            {
                CPF operation = new CPF(device, handler, userState);
                operation.IB();
                return operation;
            }
            return null;
        }

        public AGK YB(OBI kind, ZALRELIN.Device.SyncCompletedHandler handler, object userState)
        {
            switch (kind)
            {
            case OBI.Load:
            case OBI.Reload:
                if (library.SyncState == ZGK.Synced)
                {
                    // Already loaded, so the caller gets an operation that is already complete
                    // instead of a new download.
                    return new TTK(true, handler, userState);
                }
                return library.Z(handler, userState);
            case OBI.Reset:
                return XB(false, handler, userState);
            default:
                throw new ArgumentOutOfRangeException(VZF.I(4948));
            }
        }

        public AGK ZB(OBI kind, ZALRELIN.Device.SyncCompletedHandler handler, object userState)
        {
            if (kind != OBI.None)
            {
                NSF operation = new NSF(device, handler, userState);
                operation.IB();
                return operation;
            }
            return null;
        }

        RCI QCI.VD
        {
            get { return library; }
        }

        public QSF VD
        {
            get { return library; }
        }

        public NYF PS
        {
            get { return device; }
        }

        public bool WE
        {
            get { return queue.Z; }
        }

        public int XE
        {
            get { return -1; }
        }

        internal bool IsResyncing
        {
            get { return resyncing; }
        }
    }
}
