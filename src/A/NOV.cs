using System.IO;
using ZALRELIN;

namespace A {
    internal class NOV : YMN {
        public const string OL = "/iTunes_Control/iTunes/MediaLibrary.sqlitedb";
        private const string WalDevicePath = "/iTunes_Control/iTunes/MediaLibrary.sqlitedb-wal";
        private const string ShmDevicePath = "/iTunes_Control/iTunes/MediaLibrary.sqlitedb-shm";
        public const string gf = "/iTunes_Control/iTunes/";
        public const string Z = "MediaLibrary.sqlitedb";
        private const string WalFileName = "MediaLibrary.sqlitedb-wal";
        private const string ShmFileName = "MediaLibrary.sqlitedb-shm";
        public static readonly string XL = DAV.I(17752);
        private const string ArtworkDevicePath = "/iTunes_Control/iTunes/Artwork";
        private const string ArtworkFileName = "MediaLibrary-artwork.data";
        private const string CdbDevicePath = "/iTunes_Control/iTunes/iTunesCDB";
        private const string CdbFileName = "iTunesCDB";
        private LSV owner;
        private string localFolder;
        private string databasePath;

        public NOV(LSV I, bool Z, ZALRELIN.Device.SyncCompletedHandler DL, object LL) : base(DL, LL) {
            owner = I;
            OJV device = I.JU;
            JVL connection = device.ZW;
            localFolder = System.IO.Path.Combine(BIV.I, System.IO.Path.Combine(connection.I, DAV.I(15659)));
            databasePath = System.IO.Path.Combine(localFolder, DAV.I(17709));
        }

        protected override bool I(object I) {
            OJV device = owner.JU;
            JVL connection = device.ZW;
            try {
                owner.JU();
                connection.I(ZALRELIN.Device.IOS.Protocols.AMDeviceResKey.MediaSync);
                RVL fileService = connection.I;
                JKN.I(DAV.I(17183), MKN.ERROR);
                base.YV = 4;
                string walPath = System.IO.Path.Combine(localFolder, DAV.I(17228));
                string shmPath = System.IO.Path.Combine(localFolder, DAV.I(17279));
                // The three copies are chained: each runs only while ZL is false and after the
                // previous one succeeded. A file for which OL returns false is skipped. The
                // finally block still runs after the return inside the chain.
                if (!ZL && NB(fileService.BL(DAV.I(17330), databasePath, null, OAV.I))) {
                    CV();
                    if (!ZL && (!fileService.OL(DAV.I(17419)) || NB(fileService.BL(DAV.I(17419), walPath, null, OAV.I)))) {
                        CV();
                        if (!ZL && (!fileService.OL(DAV.I(17516)) || NB(fileService.BL(DAV.I(17516), shmPath, null, OAV.I)))) {
                            CV();
                            JKN.I(DAV.I(17613), MKN.ERROR);
                            return true;
                        }
                    }
                }
                // This fallback creates the folder if needed and runs UOV.I into it. It sets WL
                // and returns true whatever the import reports.
                if (!ZL && ((VOL)fileService).BL) {
                    UOV importer = new UOV(connection);
                    if (!Directory.Exists(localFolder)) {
                        Directory.CreateDirectory(localFolder);
                    }
                    bool imported = importer.I(localFolder);
                    WL = DAV.I(17654);
                    return true;
                }
            } finally {
                connection.Z(ZALRELIN.Device.IOS.Protocols.AMDeviceResKey.MediaSync);
                owner.AU();
                JKN.I(DAV.I(17613), MKN.ERROR);
            }
            // Reached only when the chain stopped and either ZL is set or the BL check is false;
            // the result then depends on the local main file alone.
            return File.Exists(databasePath);
        }

        public string DatabasePath => databasePath;

        public OOV YV {
            get {
                JVL connection = owner.JU.ZW;
                // Returns a new GSV on databasePath when the Major value is 5 or more, and null
                // otherwise, so callers must handle null.
                if (connection.I.I.Major >= 5) {
                    return new GSV(connection, databasePath);
                }
                return null;
            }
        }
    }
}
