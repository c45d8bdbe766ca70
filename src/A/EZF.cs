using System.Collections.Generic;
using B;

namespace A
{
    internal partial class EZF : ITK
    {
        public EZF( UYF device, System.Collections.Generic.ICollection<BZF> items, ZALRELIN.Device.SyncCompletedHandler callback, object state )
            : base( callback, state )
        {
            this.device = device;

            this.items = items;
        }

        private bool SyncDatabase( XYE connection )
        {
            bool success = false;

            // These parts match AZF.VF exactly, so the copy that AZF keeps fresh is the same file
            // that is edited here.
            string deviceFolder = ZOK.I( HVF.I, this.device.PS.VC.I, VZF.I( 5221 ) );
            string libraryFolder = ZOK.I( deviceFolder, VZF.I( 173671 ) );
            string databasePath = ZOK.I( libraryFolder, VZF.I( 174154 ) );

            using( ZNK backup = new ZNK( databasePath ) )
            {
                // created records whether a snapshot was taken. Without one, the finally block
                // neither commits nor restores, and the file stays as ApplyChanges left it.
                bool created = backup.I();
                try
                {
                    // If ApplyChanges throws, success is still false when the finally block runs,
                    // so the snapshot is restored before the exception leaves.
                    success = this.ApplyChanges( connection, databasePath );
                }
                finally
                {
                    if( created )
                    {
                        if( success )
                        {
                            bool committed = backup.AB();
                        }
                        else
                        {
                            // The list's state is set before restoring, so it already shows the
                            // failure even if restoring throws.
                            this.device.RX.SyncState = ZGK.JGK;
                            bool restored = backup.Z();
                        }
                    }
                }
            }

            return ( success );
        }

        private bool ApplyChanges( XYE connection, string databasePath )
        {
            bool success = true;

            // The connection's I.I and the path are passed together; WYF.LoadItems opens its
            // reader with the same pair.
            using( KWB database = new KWB( connection.I.I, databasePath ) )
            {
                if( database.I )
                {
                    // The progress total is one step per item plus one more beyond the loop's own
                    // steps.
                    base.VF = this.items.Count + 1;
                    foreach( BZF item in this.items )
                    {
                        // Cancellation is checked before each item. Items after it are skipped,
                        // but DB still runs on the database.
                        if( base.RB )
                        {
                            break;
                        }
                        bool applied = item.HC( database );
                        success |= applied;
                        // Each item that is visited adds one progress step, whatever HC returned.
                        base.ZF();
                    }
                }
                else
                {
                    success = false;
                }
                // DB runs whether or not the database opened, and before the using block disposes
                // it.
                database.DB();

                if( success )
                {
                    success = this.XF( connection, databasePath );
                }
            }

            return ( success );
        }

        private bool UploadDatabase( XYE connection, string databasePath )
        {
            bool success = false;
            List<RXF> uploads = new List<RXF>();
            // The two side files sit beside the database; their paths are formed by appending
            // fixed suffixes to its path.
            string sharedMemoryPath = databasePath + VZF.I( 5435 );
            string writeAheadLogPath = databasePath + VZF.I( 5444 );

            // Each LSF pairs a local path with a remote path string.
            uploads.Add( new LSF( databasePath, VZF.I( 174515 ), null, WZF.I ) );
            uploads.Add( new LSF( sharedMemoryPath, VZF.I( 174584 ), null, WZF.I ) );
            uploads.Add( new LSF( writeAheadLogPath, VZF.I( 174661 ), null, WZF.I ) );

            // When the task is cancelled nothing is uploaded and false is returned, but the final
            // progress step is still counted.
            if( !base.RB )
            {
                KSF upload = new KSF( connection, uploads, null, WZF.I );
                bool started = upload.IB();
                // The outcome is whatever base.VE reports for the started KSF upload.
                success = base.VE( upload );
                if( success )
                {
                    // Only after a successful upload is this task passed to YB.GB, with true.
                    bool saved = this.device.PS.YB.GB( this, true );
                }
            }

            base.ZF();

            return ( success );
        }

        protected override bool I( object state )
        {
            bool success = false;
            NYF library = this.device.PS;
            XYE connection = library.VC;
            success = this.SyncDatabase( connection );
            return ( success && base.I( state ) );
        }

        private UYF device;
        private ICollection<BZF> items;

        private const string VoicemailDbPath = "/../Library/Voicemail/voicemail.db";
        private const string VoicemailShmPath = "/../Library/Voicemail/voicemail.db-shm";
        private const string VoicemailWalPath = "/../Library/Voicemail/voicemail.db-wal";
        
        private const string ParentPrefix = "/../";
    }
}
