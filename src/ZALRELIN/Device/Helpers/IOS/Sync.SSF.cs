using System;
namespace ZALRELIN.Device.Helpers.IOS
{
    class SSF : ITK
    {
        public const string um = "Calendar.sqlitedb";
        private OSF device;
        private bool downloadIfStale;
        private Version version;
        /// <summary>
        /// Initialize a new <see cref="SSF"/> instance.
        /// </summary>
        /// <param name="device">
        /// The <see cref="OSF"/> instance to send and receive data to/from.
        /// </param>
        /// <param name="downloadIfStale">
        /// True if the local database should be downloaded from the device
        /// even if a local copy exists.
        /// </param>
        /// <param name="handler">
        /// The optional handler
        /// to be invoked when the asynchronous operation has completed.
        /// </param>
        /// <param name="userState">The user-data state for the operation.</param>
        public SSF(OSF device, bool downloadIfStale,
            ZALRELIN.Device.SyncCompletedHandler handler, object userState)
            : base(handler, userState)
        {
            this.device = device;
            this.downloadIfStale = downloadIfStale;
            version = device.PS.VC.I.I;
        }
        /// <summary>
        /// Download the database from the device when needed.
        /// </summary>
        protected override bool I(object arg)
        {
            bool open = downloadIfStale;
            System.IO.FileInfo info = new System.IO.FileInfo(VF);
            if (!downloadIfStale)
            {
                if (info.Exists)
                {
                    // A local copy is reused only when it was both created and written within the
                    // last 10 minutes. If either time is older, it is downloaded again.
                    TimeSpan threshold = TimeSpan.FromMinutes(10);
                    DateTime now = DateTime.Now;
                    open = (((now - info.CreationTime) >
                        threshold) ||
                        ((now - info.LastWriteTime) > threshold));
                }
                else
                {
                    open = true;
                }
            }
            if (open)
            {
                XYE ios = device.PS.VC;
                string localFolder = ZOK.I(HVF.I, ios.I);
                TNF download = new TNF(device.PS,
                    (ZALRELIN.Device.IOS.Protocols.AMDeviceResKey)16, localFolder, null, WZF.I);
                base.UE((AGK)download, 1d);
                info.Refresh();
            }
            // Reports only whether the file exists, so a failed download still passes when an
            // older copy is there.
            return info.Exists;
        }
        public string VF
        {
            get
            {
                string home = ZOK.I(HVF.I,
                    device.PS.VC.I, VZF.I(5221));
                string folder = ZOK.I(home, VZF.I(6450));
                string database = ZOK.I(folder, VZF.I(6467));
                return database;
            }
        }
    }
}
