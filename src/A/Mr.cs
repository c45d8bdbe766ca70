/*
 * Writes SMS message changes into a local copy of the message database and then sends that
 * database and its attachment files to the device as one job. SUF holds the device path constants,
 * picks a database class by the device's major version, and maps attachments and message parts
 * between local folders and device paths. RUF runs as a sync task: I(context) calls Restore.
 * Restore brackets the work with a ZNK helper on the database path and applies each MUF file
 * between JB and KB. It then sends the requests through Backup in server mode, or calls WF
 * otherwise. Progress is counted through VF and ZF, and RB is checked between steps to stop early;
 * any failure sets the conversation list's SyncState to MatchedAndDidNotClose.
 */
using System;
using System.Collections.Generic;
using WUL.Localization;

namespace A
{
    internal partial class RUF : ITK
    {
        /// <summary>
        /// Message metadata shared by every step: it supplies the conversation list (DBB) whose
        /// SyncState is changed on failure, the device info (PS), and the flag and name list that
        /// decide what Backup uploads.
        /// </summary>
        private UXF _smsMetadata;
        /// <summary>
        /// Pending file changes; each one is applied to the open database in Restore, and its count
        /// sets the progress total.
        /// </summary>
        private System.Collections.Generic.ICollection<MUF> _files;

        /// <summary>
        /// The completion handler and context go straight to the base task; the metadata and files
        /// are only stored here, and no work starts until I(context) runs.
        /// </summary>
        public RUF(UXF smsMetadata, System.Collections.Generic.ICollection<MUF> files, ZALRELIN.Device.SyncCompletedHandler handler, object context) : base(handler, context)
        {
            this._smsMetadata = smsMetadata;
            this._files = files;
        }

        /// <summary>
        /// Resolves the local sync, SMS and database paths, then runs the real restore inside a ZNK
        /// helper made for that database file. Nothing in the finally block runs unless purger.I()
        /// returned true. On success AB is called once. On failure the sync state is marked
        /// MatchedAndDidNotClose first, and AB runs only if Z returns true.
        /// </summary>
        private bool Restore(XYE connection)
        {
            bool success = false;
            string syncFolder;
            string smsFolder;
            string databasePath;

            // Only databasePath is used below; the sync and SMS folder outputs are discarded.
            SUF.I(connection, VZF.I(5221), out syncFolder, out smsFolder, out databasePath);

            using (ZNK purger = new ZNK(databasePath))
            {
                bool prepared = purger.I();
                try
                {
                    success = this.Restore(connection, databasePath);
                }
                finally
                {
                    if (prepared)
                    {
                        if (success)
                        {
                            bool committed = purger.AB();
                        }
                        else
                        {
                            // Marking the state before the helper steps means the metadata
                            // reflects the failure even if Z or AB throws.
                            this._smsMetadata.DBB.SyncState = ZGK.MatchedAndDidNotClose;
                            if (purger.Z())
                            {
                                bool reverted = purger.AB();
                            }
                        }
                    }
                }
            }
            return success;
        }

        /// <summary>
        /// Opens the database with server mode forced on, applies every file change, and collects
        /// the items that Backup may upload. If database.I is false, nothing is applied, the sync
        /// state is marked, and false is returned. After the loop, server mode sends the request
        /// job through Backup; otherwise WF finishes the sync on its own.
        /// </summary>
        private bool Restore(XYE connection, string databasePath)
        {
            bool success = true;
            bool serverMode = connection.I.BB;

            using (BTF database = SUF.I(connection, databasePath, true))
            {
                if (database.I)
                {
                    // Filled only for files that applied, map to a known item whose NHB flag is
                    // set, are not TV shows, and are marked Added.
                    System.Collections.Generic.List<YXF> backupables = new System.Collections.Generic.List<YXF>();
                    // JB and KB enclose all file changes; the finally block makes sure KB runs
                    // even when a file throws or the loop stops on cancellation.
                    database.JB();
                    try
                    {
                        // One progress step per file plus one more, which matches the single ZF
                        // call at the end of Backup. For example, 4 files give a total of 5.
                        base.VF = this._files.Count + 1;
                        foreach (MUF file in this._files)
                        {
                            // Cancellation is checked before each file, so files already applied
                            // stay applied and the rest are skipped.
                            if (base.RB)
                            {
                                break;
                            }

                            bool fileSuccess = file.HC(database);
                            // The item is looked up by the file's VF key; a null result just means
                            // the file is not considered for upload.
                            YXF item = PHG.I(file.VF);
                            if (fileSuccess && item != null)
                            {
                                if (((GTB<YVB>)item).NHB)
                                {
                                    if (item.PB != ZALRELIN.Device.MediaType.TvShow)
                                    {
                                        if (item.FAB == IWH.Added)
                                        {
                                            backupables.Add(item);
                                        }
                                    }
                                }
                            }
                            // The per-file result is folded into the overall flag, and progress is
                            // advanced whether the file succeeded or not.
                            success |= fileSuccess;
                            base.ZF();
                        }
                    }
                    finally
                    {
                        database.KB();
                    }
                    if (success)
                    {
                        // serverMode comes from the connection, not from the database, which is
                        // opened in server mode in both cases.
                        if (serverMode)
                        {
                            success = this.Backup(connection, databasePath, backupables);
                        }
                        else
                        {
                            success = this.WF(connection, databasePath);
                        }
                    }
                }
                else
                {
                    this._smsMetadata.DBB.SyncState = ZGK.MatchedAndDidNotClose;
                    success = false;
                }
            }
            return success;
        }

        /// <summary>
        /// Builds the full list of transfer requests and runs them as one KSF job. The first four
        /// requests are always the generated plist, the database file, and two sidecar files that
        /// sit next to the database. When the metadata flag d_ is set, the name list ahc supplies
        /// extra MSF requests; otherwise each backupable item with a non-empty source path is
        /// uploaded to its mapped device path. The job is skipped if cancellation was requested,
        /// but the final progress step is still taken.
        /// </summary>
        private bool Backup(XYE connection, string databasePath, System.Collections.Generic.List<YXF> backupables)
        {
            bool success = false;
            System.Collections.Generic.List<RXF> requests;
            // Both sidecar paths are the database path with a suffix appended, so they live in the
            // same folder as the database.
            string firstSidecarPath = ZAG.I(databasePath, VZF.I(5435));
            string secondSidecarPath = ZAG.I(databasePath, VZF.I(5444));

            requests = new System.Collections.Generic.List<RXF>();

            System.IO.MemoryStream plistStream = new System.IO.MemoryStream();
            // The plist is written into memory with CRLF line endings and UTF-8 without a
            // byte-order mark, and is sent from that stream rather than from a file.
            new VQK(this.CreatePrismPlist()).I(plistStream, XQK.CarriageReturnNewLine, new System.Text.UTF8Encoding(false), true, false);
            requests.Add(new LSF(plistStream, true, VZF.I(122874), null, WZF.I));
            requests.Add(new LSF(databasePath, VZF.I(122973), null, WZF.I));
            if (System.IO.File.Exists(firstSidecarPath))
            {
                requests.Add(new LSF(firstSidecarPath, VZF.I(123018), null, WZF.I));
            }
            else
            {
                // If a sidecar file is missing, an empty stream is sent under the same target
                // name, so the device still gets all four base entries.
                requests.Add(new LSF(new System.IO.MemoryStream(), true, VZF.I(123018), null, WZF.I));
            }

            if (System.IO.File.Exists(secondSidecarPath))
            {
                requests.Add(new LSF(secondSidecarPath, VZF.I(123071), null, WZF.I));
            }
            else
            {
                requests.Add(new LSF(new System.IO.MemoryStream(), true, VZF.I(123071), null, WZF.I));
            }

            if (this._smsMetadata.d_)
            {
                // Each non-empty name is passed through SUF.I(path), which rewrites a known
                // leading prefix and leaves other names unchanged; a null list adds nothing.
                System.Collections.Generic.IList<string> filesToBackup = this._smsMetadata.ahc;
                if (filesToBackup != null)
                {
                    string backupName;
                    foreach (string file in filesToBackup)
                    {
                        // Cancellation stops the name loop part way, and the later RB check then
                        // skips the job entirely.
                        if (base.RB)
                        {
                            break;
                        }
                        if (!string.IsNullOrEmpty(file))
                        {
                            backupName = SUF.I(file);
                            requests.Add(new MSF(backupName, null, WZF.I));
                        }
                    }
                }
            }
            else
            {
                foreach (YXF item in backupables)
                {
                    // TV shows were already left out in Restore, so this test only matters for
                    // lists built elsewhere.
                    if (item.PB != ZALRELIN.Device.MediaType.TvShow)
                    {
                        string sourcePath = item.NHB;
                        if (!string.IsNullOrEmpty(sourcePath))
                        {
                            string targetPath = SUF.I(item.LB);
                            requests.Add(new LSF(sourcePath, targetPath, null, WZF.I));
                        }
                    }
                }
            }
            if (!base.RB)
            {
                KSF job = new KSF(connection, requests, null, WZF.I);
                // VE runs the job through the base task. Only after it succeeds is this task
                // passed to GB on the device info's YB.
                success = base.VE(job);
                if (success)
                {
                    bool complete = this._smsMetadata.PS.YB.GB(this, true);
                }
            }
            base.ZF();
            return success;
        }

        /// <summary>
        /// Flattens conversations into their message parts, skipping any conversation, message or
        /// part marked Removed or RemovedAndAdded. Skipping a parent drops all of its children, so
        /// a removed conversation adds no parts even if its messages are marked Added. The result
        /// is empty, not null, when nothing qualifies.
        /// </summary>
        private System.Collections.Generic.List<YXF> CollectItems()
        {
            System.Collections.Generic.List<YXF> items = new System.Collections.Generic.List<YXF>();

            foreach (BEI conversation in this._smsMetadata.DBB)
            {
                if (conversation.FAB != IWH.Removed)
                {
                    if (conversation.FAB != IWH.RemovedAndAdded)
                    {
                        foreach (EEI message in conversation.HBB)
                        {
                            if (message.FAB != IWH.Removed)
                            {
                                if (message.FAB != IWH.RemovedAndAdded)
                                {
                                    foreach (YXF part in message.FBB)
                                    {
                                        if (part.FAB != IWH.Removed)
                                        {
                                            if (part.FAB != IWH.RemovedAndAdded)
                                            {
                                                items.Add(part);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return items;
        }

        /// <summary>
        /// The task entry point: the base completion logic in base.I(context) runs only if Restore
        /// succeeded, because &amp;&amp; short-circuits.
        /// </summary>
        protected override bool I(object context)
        {
            bool success = false;
            NYF deviceInfo = this._smsMetadata.PS;
            XYE connection = deviceInfo.VC;
            success = this.Restore(connection);
            return success && base.I(context);
        }

        /// <summary>
        /// Builds the plist sent first in Backup. TQK nodes take key/value pairs and RQK nodes take
        /// values in order. The root gets one string pair, an entries array, a settings node and
        /// the number 100000. The entries array holds a string, then a first entry with an options
        /// node set to 2 and an empty array. Last comes a second entry with three names and a value
        /// equal to the first name. The settings node holds a limit node that uses the same key as
        /// options, set to 1.
        /// </summary>
        private TQK CreatePrismPlist()
        {
            TQK root = new TQK();
            root.I(VZF.I(123124), VZF.I(123143));
            RQK entries = new RQK();
            root.Add(VZF.I(123174), entries);

            TQK firstEntry = new TQK();

            TQK secondEntry = new TQK();
            TQK options = new TQK();
            int firstIndex = entries.Add(VZF.I(123191));
            entries.Add(firstEntry);
            firstEntry.Add(VZF.I(123202), options);
            options.Add(VZF.I(123215), 2);
            firstEntry.Add(VZF.I(123228), new RQK());
            entries.Add(secondEntry);
            RQK names = new RQK();
            secondEntry.Add(VZF.I(123249), names);
            int firstNameIndex = names.Add(VZF.I(123266));
            int secondNameIndex = names.Add(VZF.I(123295));
            int thirdNameIndex = names.Add(VZF.I(123310));

            secondEntry.I(VZF.I(123327), VZF.I(123266));
            TQK settings = new TQK();
            root.Add(VZF.I(123348), settings);
            TQK limit = new TQK();
            limit.Add(VZF.I(123215), 1);
            settings.Add(VZF.I(123357), limit);
            root.Add(VZF.I(123366), 100000);
            return root;
        }
    }

    internal static class SUF
    {
        /// <summary>
        /// Absolute device paths for the mobile user's library and its SMS database, attachment and
        /// part folders.
        /// </summary>
        public const string xz = "/var/mobile/";
        public const string ya = "/var/mobile/Library/";
        public const string AB = "/var/mobile/Library/SMS/";
        public const string BB = "/var/mobile/Library/SMS/Attachments/";
        public const string CB = "/var/mobile/Library/SMS/Parts/";
        /// <summary>
        /// The same places written relative to one level above a starting folder, including the
        /// database and its -shm and -wal files.
        /// </summary>
        public const string DB = "/../";
        public const string EB = "/../Library/SMS/sms.db";
        public const string FB = "/../Library/SMS/sms.db-shm";
        public const string GB = "/../Library/SMS/sms.db-wal";
        public const string HB = "/../Library/SMS/EmergencyAlerts/PriorAlerts.plist";
        private const string SmsDatabaseName = "sms.db";
        private const string PreviewLeftSuffix = "-preview-left.jpg";
        private const string PreviewRightSuffix = "-preview-right.jpg";
        private const string PreviewV2LeftSuffix = "-preview_v2-l@2x~iphone.png";
        private const string PreviewV2RightSuffix = "-preview_v2-r@2x~iphone.png";
        private const string JpgExtension = "jpg";
        private const string PngExtension = "png";
        /// <summary>
        /// U+FFFC, the Unicode object replacement character, which stands in for an embedded object
        /// inside message text.
        /// </summary>
        public const char yb = '￼';

        /// <summary>
        /// Shortcut that always opens the database in server mode.
        /// </summary>
        public static BTF I(XYE connection, string databasePath)
        {
            return SUF.I(connection, databasePath, true);
        }

        /// <summary>
        /// Chooses the database class from the device's major version: 6 or later gets EUF and is
        /// the only one told the server mode; 5 gets RTF; anything lower, such as 4.3, gets FVF.
        /// </summary>
        public static BTF I(XYE connection, string databasePath, bool serverMode)
        {
            BTF database;
            System.Version version = connection.I.I;
            if (version.Major >= 6)
            {
                database = new EUF(databasePath, version, serverMode);
            }
            else if (version.Major == 5)
            {
                database = new RTF(databasePath, version);
            }
            else
            {
                database = new FVF(databasePath, version);
            }
            return database;
        }

        /// <summary>
        /// Each path is built inside the one before it: the sync folder under the connection's base
        /// folder, the SMS folder inside that, and the database file inside the SMS folder.
        /// </summary>
        public static void I(XYE connection, string folderName, out string syncFolder, out string smsFolder, out string databasePath)
        {
            syncFolder = ZOK.I(HVF.I, connection.I, folderName);
            smsFolder = ZOK.I(syncFolder, VZF.I(22043));
            databasePath = ZOK.I(smsFolder, VZF.I(122524));
        }

        /// <summary>
        /// Chooses a free local file name for an attachment and creates its folder if needed. The
        /// base name is cut to 20 characters and the extension to 10. For example,
        /// "holiday_photos_from_summer.jpeg" becomes base "holiday_photos_from_" with extension
        /// "jpeg". It returns the local path, and gives the local preview path and the device paths
        /// of the file and preview through its outputs.
        /// </summary>
        public static string I(XYE connection, XXF attachment, string fileName, out string devicePath, out string devicePreviewPath, out string previewPath)
        {
            string folder = ZOK.Z(HVF.I, connection.I, VZF.I(5221), VZF.I(22043), VZF.I(123383));
            folder = ZOK.I(folder, attachment.NHB);
            if (!System.IO.Directory.Exists(folder))
            {
                System.IO.Directory.CreateDirectory(folder);
            }
            string baseName = System.IO.Path.GetFileNameWithoutExtension(fileName);
            string rawExtension = System.IO.Path.GetExtension(fileName);
            char[] trimChars = VAG.I(1);
            trimChars[0] = '.';
            string extension = rawExtension.TrimStart(trimChars);
            string localName = fileName;
            if (baseName.Length > 20)
            {
                baseName = baseName.Substring(0, 20);
            }
            if (extension.Length > 10)
            {
                extension = extension.Substring(0, 10);
            }
            localName = GAG.I(baseName, VZF.I(1048), extension);
            string localPath = System.IO.Path.Combine(folder, localName);
            int counter = 0;
            string nextPath;
            // While the name is taken, the counter goes up and is formatted onto the current base
            // name, which already holds any earlier counter. The loop stops at the first path that
            // does not exist.
            while (System.IO.File.Exists(localPath))
            {
                counter++;
                System.Globalization.NumberFormatInfo formatInfo = System.Globalization.NumberFormatInfo.InvariantInfo;
                string format = VZF.I(30688);
                object[] formatArgs = LBG.I(2);
                formatArgs[0] = baseName;
                formatArgs[1] = counter;
                baseName = string.Format(formatInfo, format, formatArgs);
                localName = GAG.I(baseName, VZF.I(1048), extension);
                nextPath = System.IO.Path.Combine(folder, localName);
                localPath = nextPath;
            }
            string previewName;
            // Images and other attachments use different preview suffixes, and the preview name
            // keeps the final base name chosen by the loop.
            if (attachment.PP == KEI.Image)
            {
                previewName = ZAG.I(baseName, VZF.I(123406));
            }
            else
            {
                previewName = ZAG.I(baseName, VZF.I(123461));
            }
            previewPath = ZOK.I(folder, previewName);
            devicePreviewPath = RPK.AB(RPK.AB(VZF.I(123516), attachment.NHB), previewName);
            devicePath = RPK.AB(RPK.AB(VZF.I(123516), attachment.NHB), localName);
            return localPath;
        }

        /// <summary>
        /// Places a message part in a two-level folder under the parts folder. The first level
        /// comes from the low 8 bits of message.SP; for example, 0x1234 gives 52. The second comes
        /// from the low 4 bits of the message id, so id 37 gives 5. The file and preview names are
        /// built from the message and part ids. As a side effect, this sets the part's KB to a
        /// random number from 0 to 9998 joined with the extension, and its MB to the extension.
        /// </summary>
        public static string I(XYE connection, XXF message, YXF part, string fileName, out string devicePath, out string devicePreviewPath, out string previewPath)
        {
            int messageId = (int)message.TB;
            int partId = part.NHB;
            string folder = ZOK.Z(HVF.I, connection.I, VZF.I(5221), VZF.I(22043), VZF.I(123589));
            string partsFolder = folder;
            System.Globalization.NumberFormatInfo groupFormatInfo = System.Globalization.NumberFormatInfo.InvariantInfo;
            string groupFormat = VZF.I(123600);
            object[] groupArgs = LBG.I(1);
            groupArgs[0] = message.SP & 255;
            folder = ZOK.I(partsFolder, string.Format(groupFormatInfo, groupFormat, groupArgs));
            System.Globalization.NumberFormatInfo subFormatInfo = System.Globalization.NumberFormatInfo.InvariantInfo;
            string subFormat = VZF.I(123613);
            object[] subArgs = LBG.I(1);
            subArgs[0] = messageId & 15;
            string subFolder = string.Format(subFormatInfo, subFormat, subArgs);
            folder = ZOK.I(folder, subFolder);
            if (!System.IO.Directory.Exists(folder))
            {
                System.IO.Directory.CreateDirectory(folder);
            }
            string rawExtension = System.IO.Path.GetExtension(fileName);
            char[] trimChars = VAG.I(1);
            trimChars[0] = '.';
            string extension = rawExtension.TrimStart(trimChars);
            System.Globalization.NumberFormatInfo nameFormatInfo = System.Globalization.NumberFormatInfo.InvariantInfo;
            string nameFormat = VZF.I(123626);
            object[] nameArgs = LBG.I(3);
            nameArgs[0] = messageId;
            nameArgs[1] = partId;
            nameArgs[2] = extension;
            fileName = string.Format(nameFormatInfo, nameFormat, nameArgs);
            System.Globalization.NumberFormatInfo keyFormatInfo = System.Globalization.NumberFormatInfo.InvariantInfo;
            string keyFormat = VZF.I(123649);
            object[] keyArgs = LBG.I(2);
            // The generator is seeded from a new GUID's hash, so calls made close together still
            // get different values.
            keyArgs[0] = new System.Random(System.Guid.NewGuid().GetHashCode()).Next(9999);
            keyArgs[1] = extension;
            part.KB = string.Format(keyFormatInfo, keyFormat, keyArgs);
            part.MB = extension;
            System.Globalization.NumberFormatInfo previewFormatInfo = System.Globalization.NumberFormatInfo.InvariantInfo;
            string previewFormat = VZF.I(123678);
            object[] previewArgs = LBG.I(2);
            previewArgs[0] = messageId;
            previewArgs[1] = partId;
            string previewName = string.Format(previewFormatInfo, previewFormat, previewArgs);
            string localPath = ZOK.I(folder, fileName);
            previewPath = ZOK.I(folder, previewName);
            devicePreviewPath = RPK.AB(VZF.I(123516), previewName);
            devicePath = RPK.AB(VZF.I(123516), fileName);
            return localPath;
        }

        /// <summary>
        /// Lookup-only version of the part layout: it uses the same folder bits and name formats
        /// but creates nothing. It returns false with empty paths when the folder is missing. The
        /// extension is taken as given and is not changed, even though it is passed by reference.
        /// </summary>
        public static bool I(XXF message, string rootFolder, string fileName, int messageIndex, int partId, out string filePath, out string previewPath, ref string extension, out bool isImage)
        {
            filePath = string.Empty;
            previewPath = string.Empty;
            isImage = false;
            int messageId = (int)message.TB;
            string root = rootFolder;
            System.Globalization.NumberFormatInfo folderFormatInfo = System.Globalization.NumberFormatInfo.InvariantInfo;
            string folderFormat = VZF.I(123709);
            object[] folderArgs = LBG.I(2);
            folderArgs[0] = message.SP & 255;
            folderArgs[1] = messageId & 15;
            System.IO.DirectoryInfo folder = new System.IO.DirectoryInfo(System.IO.Path.Combine(root, string.Format(folderFormatInfo, folderFormat, folderArgs)));
            if (folder.Exists)
            {
                System.Globalization.NumberFormatInfo nameFormatInfo = System.Globalization.NumberFormatInfo.InvariantInfo;
                string nameFormat = VZF.I(123626);
                object[] nameArgs = LBG.I(3);
                nameArgs[0] = messageId;
                nameArgs[1] = partId;
                nameArgs[2] = extension;
                string name = string.Format(nameFormatInfo, nameFormat, nameArgs);
                System.Globalization.NumberFormatInfo previewFormatInfo = System.Globalization.NumberFormatInfo.InvariantInfo;
                string previewFormat = VZF.I(123678);
                object[] previewArgs = LBG.I(2);
                previewArgs[0] = messageId;
                previewArgs[1] = partId;
                string previewName = string.Format(previewFormatInfo, previewFormat, previewArgs);
                filePath = ZOK.I(folder.FullName, name);
                previewPath = ZOK.I(folder.FullName, previewName);
                isImage = (message.PP == KEI.Image);
                return true;
            }
            filePath = string.Empty;
            previewPath = string.Empty;
            isImage = false;
            return false;
        }

        /// <summary>
        /// Replaces a known leading prefix, matched without regard to case or culture, with the
        /// device prefix; other paths come back unchanged.
        /// </summary>
        public static string I(string path)
        {
            if (path.StartsWith(VZF.I(68049), System.StringComparison.InvariantCultureIgnoreCase))
            {
                return RPK.AB(VZF.I(123748), path.Substring(VZF.I(68049).Length));
            }
            return path;
        }

        /// <summary>
        /// Maps a device attachment path to local file and preview paths under rootFolder. This
        /// works only for paths that start with the expected prefix; other paths return false. The
        /// extension output is set in either case. When hashed is set, the file name comes from
        /// IVF.apg of the device path plus the extension.
        /// </summary>
        public static bool I(string rootFolder, string devicePath, bool hashed, bool isImage, out string filePath, out string previewPath, out string extension, out bool fallbackPreview)
        {
            fallbackPreview = false;
            string trimmedPath = ZOK.Z(devicePath, ' ');
            string rawExtension = RPK.DB(trimmedPath);
            char[] trimChars = VAG.I(1);
            trimChars[0] = '.';
            extension = rawExtension.TrimStart(trimChars);
            if (devicePath.StartsWith(VZF.I(68346)))
            {
                string folder = devicePath.Substring(VZF.I(68346).Length).Replace('/', System.IO.Path.DirectorySeparatorChar);
                string relativePath = ZOK.Z(folder, ' ');
                folder = RPK.AB(relativePath);
                string name;
                string hashedName;
                if (hashed)
                {
                    hashedName = IVF.apg(devicePath);
                    name = RPK.I(hashedName, extension);
                }
                else
                {
                    name = RPK.I(relativePath);
                }
                filePath = ZOK.I(rootFolder, folder, name);
                string previewSuffix;
                if (isImage)
                {
                    previewSuffix = VZF.I(123406);
                }
                else
                {
                    previewSuffix = VZF.I(123461);
                }
                // Removes the extension and its dot before adding the preview suffix. For example,
                // "a/b.jpg" with extension "jpg" loses 4 characters, leaving "a/b".
                string previewName = ZAG.I(trimmedPath.Remove(trimmedPath.Length - extension.Length - 1), previewSuffix);
                previewPath = ZOK.I(rootFolder, folder, System.IO.Path.ChangeExtension(IVF.apg(previewName), VZF.I(123757)));
                // If the first preview file is not on disk, a second suffix and extension are
                // tried; fallbackPreview is set only for images.
                if (!System.IO.File.Exists(previewPath))
                {
                    if (isImage)
                    {
                        fallbackPreview = true;
                        previewSuffix = VZF.I(123764);
                    }
                    else
                    {
                        previewSuffix = VZF.I(123799);
                    }
                    previewName = ZAG.I(trimmedPath.Remove(trimmedPath.Length - extension.Length - 1), previewSuffix);
                    previewPath = ZOK.I(rootFolder, folder, System.IO.Path.ChangeExtension(IVF.apg(previewName), VZF.I(123836)));
                }
                return true;
            }
            filePath = string.Empty;
            previewPath = string.Empty;
            return false;
        }

        /// <summary>
        /// Writes a length in a variable-size form. Values up to 127 take one byte. Values up to
        /// 32767 take a marker of 129 and two low-first bytes, so 200 gives 129, 200, 0. Larger
        /// values take a marker of 130 and four low-first bytes, so 40000 gives 130, 64, 156, 0, 0.
        /// Negative values fall into the one-byte branch, and only their low 8 bits are kept.
        /// </summary>
        private static void AppendLength(System.Collections.Generic.List<byte> buffer, int value)
        {
            if (value > 32767)
            {
                buffer.Add(130);
                buffer.Add((byte)value);
                buffer.Add((byte)(value >> 8));
                buffer.Add((byte)(value >> 16));
                buffer.Add((byte)(value >> 24));
            }
            else if (value > 127)
            {
                buffer.Add(129);
                buffer.Add((byte)value);
                buffer.Add((byte)(value >> 8));
            }
            else
            {
                buffer.Add((byte)value);
            }
        }
    }
}
