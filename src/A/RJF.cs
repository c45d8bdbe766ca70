/*
 * Import task for a package file. It reads metadata and artwork from the archive into the
 * package's record, uploads the file under a unique name into a device folder, installs it from
 * there and then deletes the upload. Progress weights are 0.1 for reading, 0.4 for the upload and
 * 0.4 for the install.
 */
namespace A {
    using System.IO;
    using ZALRELIN.Device;
    using WUL.Zip;

    internal class RJF : ITK {

        private OJF package;
        private UJL source;
        public RJF(OJF package, UJL source, SyncCompletedHandler completed, object state)
                : base(completed, state) {
            this.package = package;
            this.source = source;
        }

        protected override bool I(object state) {
            bool result = false;
            // Nothing runs unless the source reports FJ, and the task then returns false.
            if (((JJL)source).FJ == true) {
                bool started = base.XE(VZF.I(389), (object)NHK.EMB);
                result = VF(source);
                // A failed metadata read only marks the step as ZZE. result is then overwritten by
                // the upload, so the upload still proceeds.
                base.IC(VZF.I(389), (object)NHK.EMB, 0.1, 0.0, result == false ? FGK.ZZE : FGK.EMB);
                XYE connection = package.IGB.PS.VC;
                string folder = VZF.I(410);
                if (connection.I.GB(folder) == false) {
                    connection.I.HB(folder);
                }
                string baseName = ZOK.AB(XRK.I(source));
                string separator = VZF.I(439);
                string fileName;
                // Current ticks make the name unique per call: for base name B and ticks 123 the
                // name is B, the separator and 123 joined, with the source's extension added by
                // RPK.I.
                long ticks = System.DateTime.Now.Ticks;
                fileName = RPK.I(GAG.I(baseName, separator, ticks.ToString()), XRK.AB(source));
                string path = RPK.AB(folder, fileName);
                ITK upload = connection.I.EB(path, source, (SyncCompletedHandler)null, WZF.I);
                result = base.UE((AGK)upload, 0.4);
                if (result == true) {
                    IZE install = new IZE(connection, path, (SyncCompletedHandler)null, WZF.I);
                    // The install runs only after a successful upload.
                    result = base.UE((AGK)install, 0.4);
                }
                // The uploaded file is deleted whenever it exists, after success or failure.
                if (connection.I.FB(path) == true) {
                    bool deleted = connection.I.DB(path);
                }
            }
            return result;
            
        }

        private void VF(Stream input, OJF.NJF data) {
            TQK list = TQK.I(input);
            if ((object)list != null) {
                data.x = list.Z(VZF.I(442), string.Empty);
                data.Z = list.Z(VZF.I(489), string.Empty);
                string version = list.Z(VZF.I(524), string.Empty);
                string number = list.GB(VZF.I(573), string.Empty);
                data.FB = version;
                // TryParse leaves aa at 0 when number is not an integer. When version is empty, FB
                // falls back to the number text, e.g. an empty version and number 42 give FB 42
                // and aa 42.
                int.TryParse(number, out data.aa);
                if (string.IsNullOrEmpty(version) == true) {
                    data.FB = number;
                }
            }
        }

        /// <summary>
        /// Sets the same fields as the reader above from different keys; it is used when the fixed
        /// entry name is missing.
        /// </summary>
        private void WF(Stream input, OJF.NJF data) {
            TQK list = TQK.I(input);
            if ((object)list != null) {
                data.x = list.Z(VZF.I(600), string.Empty);
                data.Z = list.Z(VZF.I(637), string.Empty);
                string version = list.Z(VZF.I(676), string.Empty);
                string number = list.GB(VZF.I(729), string.Empty);
                data.FB = version;
                bool parsed = int.TryParse(number, out data.aa);
                if (string.IsNullOrEmpty(version) == true) {
                    data.FB = number;
                }
            }
        }

        /// <summary>
        /// Scans linearly for the first entry whose name ends with suffix, ignoring case; returns
        /// -1 when none does.
        /// </summary>
        private int VF(LNN archive, string suffix) {
            int index = 0;
            while (index < archive.AB) {
                if (archive[index].I.EndsWith(suffix, System.StringComparison.OrdinalIgnoreCase)) {
                    return index;
                }
                index = index + 1;
            }
            return -1;
        }

        private bool VF(UJL file) {
            bool result = false;
            try {
                using (Stream input = TRK.NHB(file.QF(System.IO.FileOptions.RandomAccess), true)) {
                    using (LNN archive = new LNN(input)) {
                        // Writes straight into the package's own record, so fields set before an
                        // exception stay set.
                        OJF.NJF data = package.BT;
                        data.EB(XRK.I(file));
                        data.ae = ((KJL)file).GAB;
                        // An exact entry name is tried first and a name suffix second; result
                        // becomes true once either one is parsed.
                        int index = archive.AB(VZF.I(760), true);
                        if (index >= 0) {
                            using (Stream entry = archive.AB((long)index)) {
                                VF(entry, data);
                            }
                            result = true;
                        } else {
                            index = VF(archive, VZF.I(801));
                            if (index >= 0) {
                                using (Stream entry = archive.AB((long)index)) {
                                    WF(entry, data);
                                }
                                result = true;
                            }
                        }
                        // Artwork is read whether or not metadata was found.
                        index = archive.AB(VZF.I(822), true);
                        if (index >= 0) {
                            using (Stream entry = archive.AB((long)index)) {
                                package.v = KSK.I(entry, (int)entry.Length);
                            }
                        }
                    }
                }
            } catch (System.Exception error) {
                // Any exception is logged and swallowed, and result keeps the value it had
                // reached.
                VPK.I(VZF.I(849), error);
            }
            return result;
        }
    }
}
