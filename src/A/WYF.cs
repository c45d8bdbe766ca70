/*
 * Holds a device's VYF items and tracks through SyncState whether they have been loaded. Loading
 * runs as a task: LoadItems clears the list, has an AZF refresh the local database copy, then
 * reads every record into new items while holding the list lock. Saving sorts the list by RB and
 * then TB, collects a CZF task for each changed item into one RUK, and AB hands that batch to the
 * device's queue. OD finds an item by a linear search on its boxed id.
 */
using System;
using System.Collections.Generic;
using B;

namespace A
{
    internal class WYF: ZALRELIN.Device.DataItemList<VYF, EFI>, DFI, EHK, CHK, VGK, BHK, HWH
    {
        public WYF( UYF device )
            : base()
        {
            this.device = device;
        }

        public EFI I( string name, string path, DateTime date, double duration, FFI folder )
        {
            VYF item = new VYF( this.device, path, date, duration, folder );
            this.Add( item );
            return ( item );
        }

        public EFI OD( object id )
        {
            foreach( EFI item in this )
            {
                // Uses object.Equals, so a boxed id of a different type does not match. The first
                // match wins, and null comes back when nothing matches.
                if( object.Equals( ( ( VBI )item ).TB, id ) )
                {
                    return ( item );
                }
            }
            return ( null );
        }

        public AGK Z( ZALRELIN.Device.SyncCompletedHandler callback, object state )
        {
            ITK task = this.NHB( callback, state );
            // IB's result is not checked; the task is returned either way.
            task.IB();
            return ( task );
        }

        internal ITK NHB( ZALRELIN.Device.SyncCompletedHandler callback, object state )
        {
            return ( new ITK( VZF.I( 173690 ), this.LoadItems, null, callback, state ) );
        }

        private bool LoadItems( ITK task, object state )
        {
            bool loaded = false;

            // HGK is set before the lock is taken, so readers can see that a load is under way
            // while the list is being cleared.
            this.SyncState = ZGK.HGK;
            XYE connection = this.device.PS.VC;
            lock( this.SyncRoot )
            {
                // The list is emptied before the fetch, so a failed load leaves it empty with
                // state JGK.
                this.ListClear();
                // force is false, so the copy is fetched only when it is missing or older than ten
                // minutes.
                AZF fetch = new AZF( this.device, false, null, WZF.I );
                // The fetch runs as a subtask with task.XF. If it fails, nothing is read and
                // loaded stays false.
                if( task.UE( fetch, task.XF ) )
                {
                    // connection.I and connection.Z use the same key, and the finally block makes
                    // Z run even when reading throws.
                    connection.I( ZALRELIN.Device.IOS.Protocols.AMDeviceResKey.IBK );
                    try
                    {
                        using( KWB reader = new KWB( this.device.PS.VC.I.I, fetch.VF ) )
                        {
                            IList<EWB> records = reader.AB();
                            // A null record list counts as a failed load, but an empty one
                            // succeeds with no items.
                            if( records != null )
                            {
                                foreach( EWB record in records )
                                {
                                    VYF item = new VYF( this.device, record );
                                    this.ListAdd( item );
                                    item.AU();
                                }
                                loaded = true;
                            }
                        }
                    }
                    finally
                    {
                        connection.Z( ZALRELIN.Device.IOS.Protocols.AMDeviceResKey.IBK );
                    }
                }
            }
            if( loaded )
            {
                this.SyncState = ZGK.IGK;
            }
            else
            {
                this.SyncState = ZGK.JGK;
            }
            return ( loaded );
        }
        
        public AGK AB( ZALRELIN.Device.SyncCompletedHandler callback, object state )
        {
            return ( this.AB( callback, null, state ) );
        }

        public AGK AB( ZALRELIN.Device.SyncCompletedHandler callback, ZALRELIN.Device.SyncItemCompletedHandler itemCallback, object state )
        {
            ITK task = this.AF( callback, itemCallback, state );
            this.device.OHB( task );
            return ( task );
        }
        
        public ITK AF( ZALRELIN.Device.SyncCompletedHandler callback, ZALRELIN.Device.SyncItemCompletedHandler itemCallback, object state )
        {
            RUK batch = new RUK( callback, state );

            // The list itself is sorted in place before the changes are gathered.
            this.ListSort( this.CompareItems );
            foreach( VYF item in this.GetChanges() )
            {
                // The same state object goes to the batch and to every item task.
                batch.VF( item.AF( itemCallback, state ) );
            }
            return ( batch );
        }

        private int CompareItems( VYF left, VYF right )
        {
            int result = 0;

            DateTime date = left.RB;
            // Example: two items with the same RB and TB values 3 and 8 sort with 3 first;
            // different RB values decide the order alone.
            result = date.CompareTo( right.RB );

            if( result == 0 )
            {
                result = left.TB.CompareTo( right.TB );
            }

            return ( result );
        }

        public DHK BB
        {
            get { return ( DHK.LGK ); }
        }

        public ZGK SyncState
        {
            get
            {
                return ( this.syncState );
            }
            set
            {
                this.syncState = value;
            }
        }
        
        public AHK CB
        {
            get { return ( AHK.DGK ); }
        }

        void DFI.RemoveAt( int index )
        {
            this.RemoveAt( index );
        }

        /// <summary>
        /// The explicit DFI indexer returns the item at index.
        /// </summary>
        EFI DFI.get_SN( int index )
        {
            return ( this[ index ] );
        }

        int VGK.SyncVersion
        {
            get { return ( this.SyncVersion ); }
        }

        private UYF device;
        /// <summary>
        /// syncState starts at ZGK's default value until LoadItems or a caller sets it.
        /// </summary>
        private ZGK syncState;
    }
}
