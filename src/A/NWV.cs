/*
 * Installs a package on the device as a task. It first reads the package archive to fill in the
 * app's data (id, name, version, build number, size and icon). It then uploads the package under a
 * timestamped name into a staging directory and runs a JLL task on the uploaded file. Finally it
 * deletes the uploaded copy, whether or not that task succeeded. Metadata comes from one of two
 * entry kinds in the archive, each read by its own parser with its own keys.
 */
namespace A {
    using System;
    using System.IO;
    using ZALRELIN.Device;

    
    internal class NWV : YMN {
        
        private SWV app;
        
        private KDN package;
        
        public NWV(SWV app, KDN package, ZALRELIN.Device.SyncCompletedHandler completed, object userState) : 
                base(completed, userState) {
            this.app = app;
            this.package = package;
        }
        
        protected override bool I(object state) {
            bool result = false;
            // Nothing runs unless the package's SL flag is set; in that case the task returns
            // false.
            if (((YUX)(this.package)).SL) {
                base.WB(DAV.I(60), 0);
                result = YV(this.package);
                // The metadata result only sets the status reported here (1 on success, 2 on
                // failure); the upload runs either way because result is overwritten below.
                base.QB(DAV.I(60), 0, 0.1, 0, ((JJN)((result ? 1 : 2))));
                JVL connection = this.app.Category.JU.ZW;
                string stagingDirectory = DAV.I(81);
                // The staging directory is created on demand before the upload, so the first
                // install works on a device without it.
                if ((connection.I.PL(stagingDirectory) == false)) {
                    connection.I.SL(stagingDirectory);
                }
                string baseName = KEN.LL(IDN.I(this.package));
                string separator = DAV.I(110);
                // The name is baseName, the separator and the current tick count, with the
                // package's extension, so two uploads of the same package get different names.
                string fileName = System.IO.Path.ChangeExtension(VAV.I(baseName, separator, System.DateTime.Now.Ticks.ToString()), IDN.Z(this.package));
                string remotePath = KEN.DL(stagingDirectory, fileName);
                result = base.NB(((XJN)(connection.I.BL(remotePath, this.package, null, OAV.I))), 0.4);
                if (result) {
                    result = base.NB(((XJN)(new JLL(connection, remotePath, null, OAV.I))), 0.4);
                }
                // Cleanup runs after both success and failure, whenever the uploaded file is still
                // present.
                if (connection.I.OL(remotePath)) {
                    connection.I.QL(remotePath);
                }
            }
            return result;
        }
        
        /// <summary>
        /// Reads the first metadata kind. The version falls back to the build string when empty,
        /// and data.k gets the build parsed as an int, or 0 when parsing fails, as int.TryParse
        /// sets it.
        /// </summary>
        private void YV(System.IO.Stream input, SWV.PWV data) {
            FRX info = FRX.I(input);
            if ((info != null)) {
                data.g = info.Z(DAV.I(113), string.Empty);
                data.Z = info.Z(DAV.I(160), string.Empty);
                string version = info.Z(DAV.I(195), string.Empty);
                string build = info.OL(DAV.I(244), string.Empty);
                data.VL = version;
                bool parsed = int.TryParse(build, out data.k);
                if (string.IsNullOrEmpty(version)) {
                    data.VL = build;
                }
            }
        }
        
        /// <summary>
        /// Same steps as the first parser, but for the second metadata kind, whose keys differ.
        /// </summary>
        private void EV(System.IO.Stream input, SWV.PWV data) {
            FRX info = FRX.I(input);
            if ((info != null)) {
                data.g = info.Z(DAV.I(271), string.Empty);
                data.Z = info.Z(DAV.I(308), string.Empty);
                string version = info.Z(DAV.I(347), string.Empty);
                string build = info.OL(DAV.I(400), string.Empty);
                data.VL = version;
                bool parsed = int.TryParse(build, out data.k);
                if (string.IsNullOrEmpty(version)) {
                    data.VL = build;
                }
            }
        }
        
        /// <summary>
        /// Linear search that returns the index of the first entry whose name ends with suffix,
        /// ignoring case, or -1 when none does; used when the exact-name lookup finds nothing.
        /// </summary>
        private int YV(EWM archive, string suffix) {
            for (int i = 0; (i < archive.DL); i = (i + 1)) {
                if (archive.get_DL(i).I.EndsWith(suffix, System.StringComparison.OrdinalIgnoreCase)) {
                    return i;
                }
            }
            return -1;
        }
        
        /// <summary>
        /// Any exception is logged and swallowed. parsed stays false unless a metadata entry was
        /// already read. File name, extension and size are set before the lookups, so they are kept
        /// even when metadata is missing.
        /// </summary>
        private bool YV(KDN package) {
            bool parsed = false;
            try {
                using (System.IO.Stream input = LDN.IW(package.HL(System.IO.FileOptions.RandomAccess), true)) {
                    using (EWM archive = new EWM(input)) {
                        SWV.PWV data = this.app.QT;
                        data.BL(IDN.I(package));
                        data.o = ((EUX)(package)).JL;
                        // The exact-name entry is preferred; the suffix search for the second kind
                        // runs only when it is absent.
                        int index = archive.DL(DAV.I(431), true);
                        if ((index >= 0)) {
                            using (System.IO.Stream entry = archive.DL((long)index)) {
                                YV(entry, data);
                            }
                            parsed = true;
                        }
                        else {
                            index = this.YV(archive, DAV.I(472));
                            if ((index >= 0))
                            {
                                using (System.IO.Stream entry = archive.DL((long)index)) {
                                    EV(entry, data);
                                }
                                parsed = true;
                            }
                        }
                        // The icon entry is read whichever metadata kind matched, or when neither
                        // did, and its whole length is copied into data.h.
                        index = archive.DL(DAV.I(493), true);
                        if ((index >= 0)) {
                            using (System.IO.Stream entry = archive.DL((long)index)) {
                                data.h = QDN.I(entry, ((int)(entry.Length)));
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex) {
                JKN.I(DAV.I(520), ex);
            }
            return parsed;
        }
    }
}
