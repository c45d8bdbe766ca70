using System;

namespace A
{
    internal class BQF : ITK
    {
        /// <summary>
        /// Device-side folder that the other path constants extend.
        /// </summary>
        public const string nh = "/iTunes_Control/iTunes/";

        public const string Z = "MediaLibrary.sqlitedb";

        private const string WalFileName = "MediaLibrary.sqlitedb-wal";

        private const string ShmFileName = "MediaLibrary.sqlitedb-shm";

        private const string ArtworkFolder = "/iTunes_Control/iTunes/Artwork";

        private const string ArtworkDataFileName = "MediaLibrary-artwork.data";

        private const string CdbPath = "/iTunes_Control/iTunes/iTunesCDB";

        private const string CdbFileName = "iTunesCDB";

        /// <summary>
        /// Equals nh followed by Z, written out as one literal.
        /// </summary>
        public const string GB = "/iTunes_Control/iTunes/MediaLibrary.sqlitedb";

        private const string WalPath = "/iTunes_Control/iTunes/MediaLibrary.sqlitedb-wal";

        private const string ShmPath = "/iTunes_Control/iTunes/MediaLibrary.sqlitedb-shm";

        /// <summary>
        /// Supplies the device (PS) and its connection (VC), and its NHB and OHB calls bracket the
        /// transfer in I.
        /// </summary>
        private SRF owner;

        private string localFolder;

        private string localDatabase;

        public BQF(SRF owner, ZALRELIN.Device.SyncCompletedHandler completed, object state)
            : base(completed, state)
        {
            this.owner = owner;
            NYF device = owner.PS;
            XYE connection = device.VC;
            this.localFolder = System.IO.Path.Combine(HVF.I, System.IO.Path.Combine(connection.I, VZF.I(20700)));
            this.localDatabase = System.IO.Path.Combine(this.localFolder, VZF.I(29033));
        }

        /// <summary>
        /// Resolved once at type load from the same VZF.I entry that CQF uses as a device path for
        /// its data-file branch.
        /// </summary>
        public static readonly string JB = VZF.I(29076);

        protected override bool I(object state)
        {
            NYF device = this.owner.PS;
            XYE connection = device.VC;
            try
            {
                // Paired with OHB in the finally block, so OHB runs even if a later step throws.
                this.owner.NHB();
                // Called with the same key that connection.Z receives in finally, so the two calls
                // always pair up.
                connection.I(ZALRELIN.Device.IOS.Protocols.AMDeviceResKey.Device_ProductType);
                OYE fileSystem = connection.I;
                VPK.I(VZF.I(28448), UPK.Iteration);
                base.VF = 4;
                string walPath = System.IO.Path.Combine(this.localFolder, VZF.I(28493));
                string shmPath = System.IO.Path.Combine(this.localFolder, VZF.I(28544));
                // Each stage needs base.RB to be false and the previous stage to have passed. The
                // two later files are optional: when fileSystem.FB reports one absent, its stage
                // counts as passed without calling EB.
                if (!base.RB)
                {
                    if (base.UE(fileSystem.EB(VZF.I(28595), this.localDatabase, null, WZF.I)))
                    {
                        base.ZF();
                        if (!base.RB)
                        {
                            if (!fileSystem.FB(VZF.I(28684)) || base.UE(fileSystem.EB(VZF.I(28684), walPath, null, WZF.I)))
                            {
                                base.ZF();
                                if (!base.RB)
                                {
                                    if (!fileSystem.FB(VZF.I(28781)) || base.UE(fileSystem.EB(VZF.I(28781), shmPath, null, WZF.I)))
                                    {
                                        base.ZF();
                                        VPK.I(VZF.I(28878), UPK.Iteration);
                                        // Reached only after all three stages pass. The BOF task
                                        // is built with true and run through base.UE, but its
                                        // outcome does not change the true return.
                                        BOF reader = new BOF(this.owner, true, null, WZF.I);
                                        base.UE(reader);
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                }
                // Fallback after any failed stage. If base.RB is still false and the file system's
                // EB flag is set, the local folder is created if absent, a QQF on the connection
                // is pointed at it, and the task returns true after setting CB.
                if (!base.RB)
                {
                    if (((QBF)fileSystem).EB)
                    {
                        QQF restorer = new QQF(connection);
                        if (!System.IO.Directory.Exists(this.localFolder))
                        {
                            System.IO.Directory.CreateDirectory(this.localFolder);
                        }
                        restorer.I(this.localFolder);
                        ((KTK)this).CB = VZF.I(28919);
                        return true;
                    }
                }
            }
            finally
            {
                connection.Z(ZALRELIN.Device.IOS.Protocols.AMDeviceResKey.Device_ProductType);
                this.owner.OHB();
                // The same VPK.I call as after the third stage is repeated here, so it also runs
                // on failure and exception paths.
                VPK.I(VZF.I(28878), UPK.Iteration);
            }
            // Reached when the chain fails and no fallback applies. A database file already on
            // disk still gives true, for example when the database stage passed but the second
            // stage failed, or when a file from an earlier run remains.
            return System.IO.File.Exists(this.localDatabase);
        }

        public string DatabasePath
        {
            get
            {
                return this.localDatabase;
            }
        }

        /// <summary>
        /// A new JSF is built on every read. Major versions below 5, for example 4, throw
        /// NotSupportedException with the version formatted into the message.
        /// </summary>
        public XPF Library
        {
            get
            {
                XYE connection = this.owner.PS.VC;
                int major = connection.I.I.Major;
                if (major >= 5)
                {
                    return new JSF(connection, this.localDatabase);
                }
                throw new System.NotSupportedException(string.Format(VZF.I(28974), major));
            }
        }
    }
}
