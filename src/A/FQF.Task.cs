/*
 * Produces a local copy of a photo database from the device and opens it as an EWF. Unless
 * forceRefresh is set, an existing local database file ends the task at once with true. Otherwise
 * it holds a lock on the owner's NHB object and calls connection.I and connection.Z for the
 * AppSandboxedConnection key around the transfer. Inside, the required file and then two optional
 * files are handed to fileSystem.EB in order, each stage only while base.RB is false. The result
 * is whether the local database file exists afterwards. When it does not and the file system's EB
 * flag is set, CB and an error bit are set on the task.
 */
using System;
using System.IO;

namespace A
{
    internal class FQF : ITK
    {
        private const string PhotoDataFolder = "PhotoData/";

        private const string DatabaseFileName = "Photos.sqlite";

        private const string WalFileName = "Photos.sqlite-wal";

        private const string ShmFileName = "Photos.sqlite-shm";

        private const string DevicePath = "PhotoData/Photos.sqlite";

        private const string DeviceWalPath = "PhotoData/Photos.sqlite-wal";

        private const string DeviceShmPath = "PhotoData/Photos.sqlite-shm";

        private VVF owner;

        private string localDatabase;

        /// <summary>
        /// When false, an existing local database is reused without contacting the device.
        /// </summary>
        private bool forceRefresh;

        public FQF(VVF owner, bool forceRefresh, ZALRELIN.Device.SyncCompletedHandler completed, object state)
            : base(completed, state)
        {
            this.owner = owner;
            this.forceRefresh = forceRefresh;
        }

        protected override bool I(object state)
        {
            XYE connection = this.owner.PS.VC;
            string path = System.IO.Path.Combine(HVF.I, connection.I, VZF.I(29758));
            this.localDatabase = System.IO.Path.Combine(path, VZF.I(29769));
            string walPath = System.IO.Path.Combine(path, VZF.I(29796));
            string shmPath = System.IO.Path.Combine(path, VZF.I(29831));
            if (!this.forceRefresh)
            {
                if (System.IO.File.Exists(this.localDatabase))
                {
                    return true;
                }
            }
            bool result = false;
            object syncRoot = this.owner.NHB;
            // Monitor.Enter and Exit on the owner's NHB object serialise this transfer with any
            // other code that locks the same object. Exit sits in finally, so the lock is released
            // on exceptions.
            System.Threading.Monitor.Enter(syncRoot);
            try
            {
                VPK.I(VZF.I(29866), UPK.Iteration);
                base.VF = 3;
                OYE fileSystem = connection.I;
                // A null file system skips the transfer and leaves result false, even if
                // forceRefresh bypassed an existing local file.
                if (fileSystem != null)
                {
                    connection.I(ZALRELIN.Device.IOS.Protocols.AMDeviceResKey.MobileDevice_AppSandboxedConnection);
                    try
                    {
                        if (base.UE(fileSystem.EB(VZF.I(29911), this.localDatabase, null, WZF.I)))
                        {
                            base.ZF();
                            if (!base.RB)
                            {
                                // The two later files are optional. When FB reports one absent,
                                // its stage passes without a transfer.
                                if (!fileSystem.FB(VZF.I(29958)) || base.UE(fileSystem.EB(VZF.I(29958), walPath, null, WZF.I)))
                                {
                                    base.ZF();
                                    if (!base.RB)
                                    {
                                        if (!fileSystem.FB(VZF.I(30013)) || base.UE(fileSystem.EB(VZF.I(30013), shmPath, null, WZF.I)))
                                        {
                                            base.ZF();
                                            VPK.I(VZF.I(30068), UPK.Iteration);
                                        }
                                    }
                                }
                            }
                        }
                        // Success is judged by the file on disk, not by the stage results. A
                        // database that was copied before a failed later stage therefore still
                        // counts.
                        result = File.Exists(this.localDatabase);
                        if (!result && !base.RB)
                        {
                            if (((QBF)fileSystem).EB)
                            {
                                ((KTK)this).CB = VZF.I(30109);
                                int errorCode = 4097;
                                // OR-ing adds this bit while keeping any bits already set in RC.
                                base.RC |= errorCode;
                            }
                        }
                    }
                    finally
                    {
                        connection.Z(ZALRELIN.Device.IOS.Protocols.AMDeviceResKey.MobileDevice_AppSandboxedConnection);
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(syncRoot);
            }
            return result;
        }

        public string DatabasePath
        {
            get
            {
                return this.localDatabase;
            }
        }

        /// <summary>
        /// A new WWF is built on every read. Major versions below 5 throw NotSupportedException
        /// with the version in the message.
        /// </summary>
        public EWF Library
        {
            get
            {
                XYE connection = this.owner.PS.VC;
                int major = connection.I.I.Major;
                if (major >= 5)
                {
                    return new WWF(this.localDatabase, connection.I.I);
                }
                throw new System.NotSupportedException(string.Format(VZF.I(30152), major));
            }
        }
    }
}
