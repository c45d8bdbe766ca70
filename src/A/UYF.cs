/*
 * Represents one connected device and ties its item list to a queue of sync tasks. Callers reach
 * the list through RX, the library through PS, and schedule work through the syncQueue wrappers.
 * XB builds a batch that may reload the list and then runs RefreshAll. RefreshAll clears the list,
 * queues a DZF and runs the queue's sync, whose completion handler sets the list's SyncState. YB
 * and ZB choose their work by OBI kind. RS() is the dispose path; the finalizer path does nothing.
 */
using System;
using System.Collections.Generic;
using B;

namespace A
{
    /// <summary>
    /// Device
    /// </summary>
    internal class UYF: CFI, NBI, FHK, VXH, DBI
    {
        /// <summary>
        /// Runs once for the type; every device shares the resulting array.
        /// </summary>
        static UYF()
        {
            Names = new string[]
                {
                    VZF.I( 33431 ),
                    VZF.I( 35037 ),
                    VZF.I( 35072 ),
                    VZF.I( 35065 ),
                    VZF.I( 35044 ),
                    VZF.I( 35051 ),
                    VZF.I( 35058 ),
                };
        }

        ~UYF()
        {
            // Passes false, and RS(false) touches nothing, so the queue is only cleaned up through
            // RS().
            RS( false );
        }

        public void RS()
        {
            RS( true );
            System.GC.SuppressFinalize( this );
        }

        private void RS( bool disposing )
        {
            if( disposing )
            {
                try
                {
                    // Any exception from the queue is swallowed so that RS() does not throw from
                    // here.
                    this.syncQueue.Z();
                }
                catch
                {
                }
            }
        }

        public bool TE()
        {
            // The queue's int result is not looked at; TE reports true in every case.
            int result = this.syncQueue.Z();
            return ( true );
        }

        public void UE()
        {
            this.syncQueue.Z();
        }

        public AGK VE()
        {
            // Uses -1 as the timeout, no callback and WZF.I as state.
            return ( this.VE( -1, null, WZF.I ) );
        }

        public AGK VE( int timeout, ZALRELIN.Device.SyncCompletedHandler callback, object state )
        {
            return ( this.syncQueue.Z( timeout, callback, state ) );
        }

        internal void NHB( ITK task )
        {
            this.syncQueue.Z( task );
        }

        /// <summary>
        /// Change tasks from VYF.AB and WYF.AB arrive here and go to the queue's AB, while NHB(ITK)
        /// uses the queue's Z.
        /// </summary>
        internal void OHB( ITK task )
        {
            this.syncQueue.AB( task );
        }

        public AGK NHB( ZALRELIN.Device.SyncCompletedHandler callback, object state )
        {
            return ( this.syncQueue.AB( callback, state ) );
        }

        private bool SyncPendingChanges( ITK task, object state )
        {
            // Checks the queue's BB count first, so no EZF is built when it is zero.
            if( this.syncQueue.BB > 0 )
            {
                return ( this.SyncChangedItems( task, WZF.I ) );
            }
            return ( true );
        }

        private bool SyncChangedItems( ITK task, object state )
        {
            bool success = true;
            // Takes the queued BZF changes and runs one EZF over them as a subtask of task,
            // through UE with 1. An empty set returns true without touching the device.
            ICollection<BZF> changes = this.syncQueue.Z<BZF>();
            if( changes.Count > 0 )
            {
                success = task.UE( new EZF( this, changes, null, WZF.I ), 1 );
            }
            return ( success );
        }

        public AGK XB( bool reload, ZALRELIN.Device.SyncCompletedHandler callback, object state )
        {
            RUK batch = new RUK( callback, state );
            // With reload false the batch holds only RefreshAll; YB uses that for LBI.
            if( reload )
            {
                // A load is added only when the list is not already IGK, so a list that is already
                // loaded goes straight to the refresh.
                if( this.items.SyncState != ZGK.IGK )
                {
                    batch.VF( this.items.NHB( null, WZF.I ) );
                }
            }
            // RefreshAll is added after any load task.
            batch.VF( new ITK( this.RefreshAll, WZF.I ) );
            // The batch is returned whether or not IB reported a start.
            bool started = batch.IB();
            return ( batch );
        }

        public AGK XB( ZALRELIN.Device.SyncCompletedHandler callback, object state )
        {
            return ( this.XB( true, callback, state ) );
        }

        private bool RefreshAll( ITK task, object state )
        {
            bool success = false;
            // An already loaded list with no items needs no refresh and counts as success.
            if( ( this.items.SyncState == ZGK.IGK )
                && ( this.items.Count == 0 ) )
            {
                success = true;
            }
            else
            {
                // Example: a loaded list with 3 items takes this path. TE runs the queue's Z, the
                // 3 items are cleared, and one DZF is then queued.
                bool cleared = this.TE();

                this.items.Clear();
                this.syncQueue.Z( new DZF( this, null, WZF.I ) );

                // The sync is started with OnSyncCompleted as its callback, and task.VE's result
                // for it becomes this task's result.
                success = task.VE( this.VE( -1, this.OnSyncCompleted, WZF.I ) );
            }
            return ( success );
        }

        private void OnSyncCompleted( object sender, ZALRELIN.Device.SyncCompletedEventArgs args )
        {
            // Only a GFK result accepts the changes and marks the list IGK. Any other result marks
            // it JGK, so the next YB call loads it again.
            if( args.Result == IHK.GFK )
            {
                this.items.AcceptChanges();
                int count = this.items.NHB();
                this.items.SyncState = ZGK.IGK;
            }
            else
            {
                this.items.SyncState = ZGK.JGK;
            }
        }
        public AGK HCB( QBI kind, ZALRELIN.Device.SyncCompletedHandler callback, object state )
        {
            // HBI gives null instead of a task, so callers must check the result.
            if( kind != QBI.HBI )
            {
                CPF task = new CPF( this.library, callback, state );
                bool started = task.IB();
                return ( task );
            }
            return ( null );
        }

        public AGK YB( OBI kind, ZALRELIN.Device.SyncCompletedHandler callback, object state )
        {
            switch( kind )
            {
                case OBI.MBI:
                case OBI.PBI:
                {
                    // A list that is already IGK gets an already-finished TTK with true instead of
                    // a reload.
                    if( this.items.SyncState == ZGK.IGK )
                    {
                        TTK done = new TTK( true, callback, state );
                        return ( done );
                    }
                    return ( this.items.Z( callback, state ) );
                }
                case OBI.LBI:
                {
                    return ( this.XB( false, callback, state ) );
                }
            }
            // Any other kind, HBI included, ends here and throws.
            throw new ArgumentOutOfRangeException( VZF.I( 4948 ) );
        }

        public AGK ZB( OBI kind, ZALRELIN.Device.SyncCompletedHandler callback, object state )
        {
            // HBI gives null; every other kind starts an NSF for the library.
            if( kind != OBI.HBI )
            {
                NSF task = new NSF( this.library, callback, state );
                task.IB();
                return ( task );
            }
            return ( null );
        }

        /// <summary>
        /// The explicit CFI.RX and the public RX both return the same items list.
        /// </summary>
        DFI CFI.RX
        {
            get { return ( this.items ); }
        }

        public WYF RX
        {
            get { return ( this.items ); }
        }

        public NYF PS
        {
            get { return ( this.library ); }
        }

        public bool WE
        {
            get
            {
                return ( this.syncQueue.Z );
            }
        }

        public int XE
        {
            // XE is fixed at -1.
            get { return ( -1 ); }
        }

        public string[] GC
        {
            get { return ( Names ); }
        }

        /// <summary>
        /// GC returns this array itself, not a copy, so it is shared by every device.
        /// </summary>
        internal static string[] Names;

        public AXH HC
        {
            get { return ( RQI.AB( TUD.FBI ) ); }
        }

        public WXH IC
        {
            get { return ( WXH.XRI ); }
        }

        private NYF library;
        private WYF items;
        private YUK syncQueue;
        /// <summary>
        /// These hold the highest ids seen and are raised by VYF's constructor. Nothing here lowers
        /// them, so they keep their values across RefreshAll's Clear.
        /// </summary>
        internal long maxItemId;
        internal long maxRecordId;
    }
}
