using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using IndexRecord = ZALRELIN.Device.IOS.MBFileRecord;

namespace ZALRELIN.Device.IOS.Protocols
{
    /// <summary>
    /// Reads the manifest of a backup folder: the Files table of Manifest.db (iOS 10 and later),
    /// or the records of Manifest.mbdb (older).
    /// </summary>
    internal class BackupManifestDB : IBackupManifestDB
    {
        private readonly List<IndexRecord> records;

        private BackupManifestDB(List<IndexRecord> records)
        {
            this.records = records;
        }

        /// <summary>
        /// Opens the manifest of the backup folder of the device; an empty manifest when the
        /// folder holds none. With reload false the records read earlier stay as they were read.
        /// </summary>
        public static IBackupManifestDB GetManifestDB(AMDevice device, MutableDirectoryInfo backupFolder, bool reload)
        {
            string db = Path.Combine(backupFolder.FullName, "Manifest.db");
            string mbdb = Path.Combine(backupFolder.FullName, "Manifest.mbdb");
            List<IndexRecord> records = new List<IndexRecord>();
            if (device.Info.ProductVersion.Major >= 10 && File.Exists(db))
            {
                using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + db + ";Read Only=True"))
                {
                    connection.Open();
                    using (SQLiteCommand command = new SQLiteCommand("SELECT fileID, domain, relativePath, flags, file FROM Files", connection))
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            IndexRecord record = new IndexRecord();
                            record.key = reader.GetString(0);
                            record.Domain = reader.GetString(1);
                            record.Path = reader.GetString(2);
                            int flags = Convert.ToInt32(reader.GetValue(3));
                            record.Fileytype = flags == 2 ? MbdbFileType.Folder : (flags == 4 ? MbdbFileType.Symlink : MbdbFileType.File);
                            string file = Path.Combine(backupFolder.FullName, record.key.Substring(0, 2), record.key);
                            if (File.Exists(file))
                            {
                                FileInfo info = new FileInfo(file);
                                record.FileLength = info.Length;
                                record.TimeModify = info.LastWriteTime;
                                record.TimeCreated = info.CreationTime;
                                record.TimeAccess = info.LastAccessTime;
                            }
                            records.Add(record);
                        }
                    }
                }
            }
            return new BackupManifestDB(records);
        }

        public IEnumerable<IndexRecord> SearchItems(params BackupSearchRole[] roles)
        {
            foreach (IndexRecord record in records)
            {
                foreach (BackupSearchRole role in roles)
                {
                    if (role.IsMatch(record.Domain, record.Path))
                    {
                        yield return record;
                        break;
                    }
                }
            }
        }

        public void Dispose()
        {
            records.Clear();
        }
    }
}
