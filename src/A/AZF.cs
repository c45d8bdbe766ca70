using System;
using System.IO;
using B;

namespace A
{
    /// <summary>
    /// Sync with Db File
    /// </summary>
    internal class AZF : ITK
    {
        public AZF( UYF device, bool force, ZALRELIN.Device.SyncCompletedHandler callback, object state )
            : base( callback, state )
        {
            this.device = device;
            this.force = force;

            this.osVersion = device.PS.VC.I.I;
        }

        protected override bool I( object state )
        {
            bool shouldSync = this.force;
            string path = this.VF;

            FileInfo file = new FileInfo( path );
            // With force set, shouldSync stays true and the file's age is never checked.
            if( !this.force )
            {
                if( file.Exists )
                {
                    TimeSpan maxAge = TimeSpan.FromMinutes( 10 );
                    DateTime now = DateTime.Now;
                    // Either timestamp being too old is enough. Example: a file created 30 minutes
                    // ago but written 2 minutes ago is still fetched again.
                    shouldSync = ( (
                            ( now.Subtract( file.CreationTime ) > maxAge )
                            || ( now.Subtract( file.LastWriteTime ) > maxAge )
                        ) );
                }
                else
                {
                    shouldSync = true;
                }
            }

            if( shouldSync )
            {
				XYE connection = this.device.PS.VC;
				// Below major version 8 nothing is fetched, and the result depends only on the
				// file already present.
				if( this.osVersion.Major >= 8 )
                {
					string backupFolder = ZOK.I( HVF.I, connection.I );
                    TNF backup = new TNF( this.device.PS, ZALRELIN.Device.IOS.Protocols.AMDeviceResKey.IBK, backupFolder, null, WZF.I );
                    bool done = this.UE( backup, 1 );
                    // FileInfo caches Exists from when it was made. Without Refresh, a file just
                    // written by the backup would still read as missing.
                    file.Refresh();
                }
            }

            return ( file.Exists );
        }

        public string VF
        {
            get
            {
                string deviceFolder = ZOK.I( HVF.I, this.device.PS.VC.I, VZF.I( 5221 ) );
                string libraryFolder = ZOK.I( deviceFolder, VZF.I( 173671 ) );
                string databasePath = ZOK.I( libraryFolder, VZF.I( 174154 ) );
                return ( databasePath );
            }
        }

        private UYF device;
        private bool force;

        private Version osVersion;
    }
}
