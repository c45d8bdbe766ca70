using System;
using ZALRELIN.Device.Messages;
using ZALRELIN.Device.Protocols;
using ZALRELIN.Device.IOS;
using ZALRELIN.Device.IOS.Protocols;
using System.IO;

namespace ZALRELIN.Device
{
    internal class NotesDatabaseDownloadOperation : ITK
    {
        private HOF owner;
        private string filename;
        private bool forceDownload;

        public NotesDatabaseDownloadOperation(HOF owner, bool forceDownload,
            SyncCompletedHandler completedHandler, object asyncState)
            : base(completedHandler, asyncState)
        {
            this.owner = owner;
            this.forceDownload = forceDownload;
        }

        protected override bool I(object asyncState)
        {
            FileInfo downloadedDatabase = null;
            bool forceDownload = this.forceDownload;

            XYE deviceContext = Owner.PS.VC;
            filename = GetDatabaseFilePath(deviceContext);
            downloadedDatabase = new FileInfo(filename);

            // Only download the database once every 10 minutes
            if (!forceDownload)
            {
                if (downloadedDatabase.Exists)
                {
                    TimeSpan ttl = TimeSpan.FromMinutes(10);
                    DateTime now = DateTime.Now;
                    // A copy is reused when either its creation time or its last-write time is
                    // under ten minutes old. Example: a copy written 4 minutes ago is kept, while
                    // one created and written 15 minutes ago is downloaded again.
                    forceDownload = !(now - downloadedDatabase.CreationTime < ttl || 
                        now - downloadedDatabase.LastWriteTime < ttl);
                }
                else
                {
                    forceDownload = true;
                }
            }

            if (forceDownload)
            {
                String databaseFilePath = ZOK.I(HVF.I, deviceContext.I);
                TNF msg = new TNF(Owner.PS,
                    AMDeviceResKey.IOS, databaseFilePath, null, WZF.I);
                UE((AGK)msg, 1.0);
                // Refresh makes Exists and Length reflect the file after the download instead of
                // the state read earlier.
                downloadedDatabase.Refresh();
            }
            // A file shorter than 1024 bytes counts as failure, whether it was downloaded now or
            // reused.
            return downloadedDatabase.Exists && downloadedDatabase.Length >= 1024;
        }

        public static string GetDatabaseFilePath(XYE deviceContext)
        {
            string tempPath = ZOK.I(HVF.I, deviceContext.I, VZF.I(5221));
            string basePath = ZOK.I(tempPath, VZF.I(20963));

            string fileName = ZOK.I(basePath, VZF.I(24528));
            // Major 9 and above use a different file name in the same folder.
            if (deviceContext.I.I.Major >= 9)
            {
                fileName = ZOK.I(basePath, VZF.I(21838));
            }
            return fileName;
        }

        public HOF Owner
        {
            get
            {
                return this.owner;
            }
        }

        public string FileName
        {
            get
            {
                return this.filename;
            }
        }
    }
}
