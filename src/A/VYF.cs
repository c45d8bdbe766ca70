/*
 * Wraps one EWB record as a list item that also has a local file. Building an item raises the
 * owning device's highest item and record ids. If the local file exists, the item's size and time
 * are taken from it. All reads and copies of the file go through BUB on the path from
 * GetLocalPath, which is built once and cached. Saving creates a CZF change task and hands it to
 * the device's queue. Most explicit interface members forward to the same-named inherited
 * properties.
 */
using System;
using System.Drawing;
using System.IO;
using B;

namespace A
{
    internal class VYF: FWB<EWB>, EFI, HHK, MXH, LXH, JXH, IXH, GXH, FXH, HXH, FWH, GHK, KXH, OXH, VBI
    {
        public VYF( UYF device, EWB record )
            : base( record )
        {
            this.owner = device;
            // The IUB id and record.I are tracked separately. Example: if maxItemId is 5 and this
            // record's IUB id is 7, it becomes 7; an id of 4 would leave it at 5.
            if( ( ( IUB )record ).I > device.maxItemId )
            {
                device.maxItemId = ( ( IUB )record ).I;
            }
            if( record.I > device.maxRecordId )
            {
                device.maxRecordId = record.I;
            }
            // Called to fill localPath; the test below reads the field, which holds the same
            // value.
            string path = this.GetLocalPath( true );
            if( !string.IsNullOrEmpty( this.localPath ) )
            {
                FileInfo file = new FileInfo( this.localPath );
                // When the file is missing, QB and SB are left unchanged.
                if( file.Exists )
                {
                    this.QB = file.Length;
                    this.SB = file.LastWriteTime;
                }
            }
        }

        public override void ND( object source )
        {
            // The base copy runs first. The three EFI fields are copied only when EKG.I yields an
            // item from source.
            base.ND( source );

            EFI item = EKG.I( source );
            if( item != null )
            {
                this.JP = item.JP;
                this.BE = item.BE;
                this.UX = item.UX;
            }
        }

        public AGK AB( ZALRELIN.Device.SyncItemCompletedHandler callback, object state )
        {
            // AB queues the task through the owner's OHB, while AF only builds it for callers that
            // batch tasks themselves, as WYF.AF does.
            ITK task = this.AF( callback, state );
            this.IGB.OHB( task );
            return ( task );
        }

        internal ITK AF( ZALRELIN.Device.SyncItemCompletedHandler callback, object state )
        {
            return ( new CZF( this, callback, state ) );
        }

        public Stream EB( ZIL mode, FileOptions options )
        {
            // Each call makes a new BUB on the cached path; GetLocalPath(true) builds that path
            // first if needed.
            return ( new BUB( this.GetLocalPath( true ) ).I( mode, options ) );
        }

        public AGK FB( YIL target, ZALRELIN.Device.SyncCompletedHandler callback, object state )
        {
            return ( new BUB( this.GetLocalPath( true ) ).I( target, callback, state ) );
        }

        public AGK GB( UJL target, ZALRELIN.Device.SyncCompletedHandler callback, object state )
        {
            return ( new BUB( this.GetLocalPath( true ) ).I( target, callback, state ) );
        }

        public AGK HB( YIL target, Size size, ZALRELIN.Device.SyncCompletedHandler callback, object state )
        {
            // No sized copy is produced; callers always get null.
            return ( null );
        }

        public AGK IB( UJL source, ZALRELIN.Device.SyncCompletedHandler callback, object state )
        {
            // Importing from a UJL source is not supported and always throws
            // NotSupportedException.
            throw new NotSupportedException();
        }

        public UYF IGB
        {
            get { return ( this.owner ); }
        }

        object VBI.TB
        {
            // WYF.OD compares this boxed id with object.Equals, so the id passed there must have
            // the same boxed type to match.
            get { return ( ( ( IUB )this.BT ).I ); }
        }

        /// <summary>
        /// NHB works on BT.I directly, while TB reads BT through IUB.
        /// </summary>
        public long NHB
        {
            get { return ( this.BT.I ); }
            set { this.BT.I = value; }
        }

        private string GetLocalPath( bool create )
        {
            // The path is built at most once. Later calls return the cached value even if the
            // owner's connection changes.
            if( string.IsNullOrEmpty( this.localPath ) )
            {
                if( create )
                {
                    // The file name comes from the record read through GUB. The folder parts match
                    // AZF.VF's library folder.
                    string fileName = ( ( GUB )this.BT ).I;
                    if( string.IsNullOrEmpty( this.localPath ) )
                    {
                        this.localPath = ZOK.Z(
                            HVF.I,
                            this.owner.PS.VC.I,
                            VZF.I( 5221 ),
                            VZF.I( 173671 ),
                            fileName );
                    }
                }
            }
            // With create false and nothing cached, the field is returned as it is, which is null
            // before the first build.
            return ( this.localPath );
        }

        /// <summary>
        /// The explicit members below read the inherited properties of the same name; the ones with
        /// setters write straight through to them.
        /// </summary>
        string EFI.JP
        {
            get { return ( this.JP ); }
            set { this.JP = value; }
        }

        string EFI.BE
        {
            get { return ( this.BE ); }
            set { this.BE = value; }
        }

        FFI EFI.UX
        {
            get { return ( this.UX ); }
            set { this.UX = value; }
        }

        double MXH.PM
        {
            get { return ( this.PM ); }
        }

        ZALRELIN.Device.MediaCategoryType LXH.RM
        {
            get { return ( this.RM ); }
        }

        string JXH.KB
        {
            get { return ( this.KB ); }
        }

        string JXH.LB
        {
            get { return ( this.LB ); }
        }

        string JXH.MB
        {
            get { return ( this.MB ); }
        }

        string JXH.NB
        {
            get { return ( this.NB ); }
        }

        PXH JXH.JB
        {
            get { return ( this.JB ); }
        }

        QXH JXH.OB
        {
            get { return ( this.OB ); }
        }

        ZALRELIN.Device.MediaType IXH.PB
        {
            get { return ( this.PB ); }
        }

        long IXH.QB
        {
            get { return ( this.QB ); }
        }

        string GXH.Title
        {
            // GXH.Title and FXH.Title both map to MI; only GXH allows setting it.
            get { return ( this.MI ); }
            set { this.MI = value; }
        }

        string FXH.Title
        {
            get { return ( this.MI ); }
        }

        DateTime HXH.RB
        {
            get { return ( this.RB ); }
        }

        DateTime HXH.SB
        {
            get { return ( this.SB ); }
        }

        string OXH.SM
        {
            get { return ( this.SM ); }
            set { this.SM = value; }
        }
        
        string OXH.TM
        {
            get { return ( this.TM ); }
            set { this.TM = value; }
        }
        
        string OXH.UM
        {
            get { return ( this.UM ); }
            set { this.UM = value; }
        }

        int OXH.WM
        {
            get { return ( this.WM ); }
            set { this.WM = value; }
        }

        private UYF owner;
        private string localPath;
    }
}
