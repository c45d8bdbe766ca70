/*
 * Decides whether the locally cached calendar database must be fetched again and, on major version
 * 8 or higher, fetches it with a GCB task. It reports whether the file exists afterwards; the path
 * comes from UF and depends on the same version.
 */
using System;
using System.IO;

namespace ZALRELIN.Device.IOS.Calendars
{
    class OCF : RLK
    {
        private bool forceSync;
        private Version versionINfo;
        LCF caledarProxy;

        public OCF(LCF caledarProxy, bool forceSync, BKK callback, object userData)
            : base(callback, userData)
        {
            this.caledarProxy = caledarProxy;
            this.forceSync = forceSync;
            versionINfo = caledarProxy.Context.PC.I.I;
        }

        protected override bool I(object userData)
        {
            bool result = forceSync;

            string localFile = UF;
            FileInfo info = new FileInfo(localFile);
            // Without forceSync, a fetch is needed only when the file is missing or both its
            // creation and last-write times are at least 10 minutes old. For example, a file
            // written 3 minutes ago is reused.
            if (!forceSync)
            {
                if (info.Exists)
                {
                    TimeSpan span = TimeSpan.FromMinutes(10);
                    DateTime dt = DateTime.Now;
                    result = !(dt - info.CreationTime < span || dt - info.LastWriteTime < span);
                }
                else
                {
                    result = true;
                }

            }

            if (result)
            {
                YEB context = this.caledarProxy.Context.PC;

                // Below version 8 nothing is fetched, so the result is only whether a cached file
                // already exists.
                if (versionINfo.Major >= 8)
                {
                    string databaseFile = YTK.I(BKF.I, context.I);
                    GCB wifiSyncTask = new GCB(context, ZALRELIN.Device.IOS.Protocols.AMDeviceResKey.Calendar, databaseFile, null, DOF.I);
                    bool flag = KE(wifiSyncTask, null, TNK.None, 1.0);
                    // Refresh makes Exists reflect the file written by the fetch rather than the
                    // state read earlier.
                    info.Refresh();
                }
            }

            return info.Exists;
        }

        public string UF
        {
            get
            {
                string cacheDir = YTK.I(BKF.I, caledarProxy.Context.PC.I, XNF.I(4581));

                string calenderDB = YTK.I(cacheDir, XNF.I(5169));
                string databaseFullPath;
                if (versionINfo.Major >= 8)
                {
                    databaseFullPath = YTK.I(calenderDB, XNF.I(5192));
                }
                else
                {
                    databaseFullPath = YTK.I(calenderDB, XNF.I(5235));
                }

                return databaseFullPath;
            }
        }
    }
}
