using System;
using System.IO;

using Helper.Extensions;

namespace A {
    internal class JOV : YMN {
        private const string PhotoDataFolder = "PhotoData/";
        private const string DatabaseFileName = "Photos.sqlite";
        private const string WalFileName = "Photos.sqlite-wal";
        private const string ShmFileName = "Photos.sqlite-shm";
        private const string DatabaseDevicePath = "PhotoData/Photos.sqlite";
        private const string WalDevicePath = "PhotoData/Photos.sqlite-wal";
        private const string ShmDevicePath = "PhotoData/Photos.sqlite-shm";
        private ZIV owner;
        private string databasePath;
        private bool forceRefresh;

        public JOV(ZIV I, bool Z, ZALRELIN.Device.SyncCompletedHandler DL, object LL) : base(DL, LL) {
            owner = I;
            forceRefresh = Z;
        }

        protected override bool I(object I) {
            JVL connection = owner.JU.ZW;
            string text = KEN.I(BIV.I, connection.I, DAV.I(18154));
            databasePath = KEN.I(text, DAV.I(18165));
            string text2 = Path.Combine(text, DAV.I(18192));
            string text3 = Path.Combine(text, DAV.I(18227));
            if (!forceRefresh && File.Exists(databasePath)) {
                return true;
            }
            bool result = false;
            lock (owner.JU) {
                JKN.I(DAV.I(18262), MKN.ERROR);
                base.YV = 3;
                RVL afc = connection.I;
                if (afc != null) {
                    connection.I(ZALRELIN.Device.IOS.Protocols.AMDeviceResKey.AFC);
                    try {
                        // Each later copy runs only after the previous one succeeded and only
                        // while ZL is false. A file for which OL returns false is skipped and
                        // counts as success.
                        if (NB(afc.BL(DAV.I(18307), databasePath, null, OAV.I))) {
                            CV();
                            if (!ZL && (!afc.OL(DAV.I(18354)) || NB(afc.BL(DAV.I(18354), text2, null, OAV.I)))) {
                                CV();
                                if (!ZL && (!afc.OL(DAV.I(18409)) || NB(afc.BL(DAV.I(18409), text3, null, OAV.I)))) {
                                    CV();
                                    JKN.I(DAV.I(18464), MKN.ERROR);
                                }
                            }
                        }
                        // Success depends on the local main file alone, so a failed second or
                        // third copy still returns true when the first copy landed.
                        result = File.Exists(databasePath);
                        // When the file is absent, ZL is false and the VOL view of the file
                        // service reports BL, WL is set and 4097 is ORed into TW, keeping its
                        // other bits.
                        if (!result && !ZL && ((VOL)afc).BL) {
                            WL = DAV.I(18505);
                            TW |= 4097;
                        }
                    } finally {
                        connection.Z(ZALRELIN.Device.IOS.Protocols.AMDeviceResKey.AFC);
                    }
                }
            }
            return result;
        }

        public string DatabasePath => databasePath;

        public LRV YV {
            get {
                JVL connection = owner.JU.ZW;
                int major = connection.I.I.Major;
                // Throws NotSupportedException when the device Major value is below 5. Otherwise
                // each read builds a new ZRV on databasePath.
                if (major < 5) {
                    throw new NotSupportedException(string.Format(DAV.I(18548), major));
                }
                return new ZRV(connection, databasePath);
            }
        }
    }
}
