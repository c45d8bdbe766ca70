/*
 * Adds a kvs.sqlitedb file under HomeDomain's Library/com.apple.itunesstored to the backup's file
 * records, and does so only for devices reporting version 7.0. It registers directory records for
 * the domain root, Library and the itunesstored folder. It creates an empty SQLite database with a
 * kvs_value table if the file is missing from the local source. It then adds a hashed file record
 * for it through the base class, which writes into the files dictionary loaded during pre-execute.
 */
using ZALRELIN.Common.Data;
using System.Data.SQLite;

namespace ZALRELIN.Device.IOS.Protocols
{
    ///<summary>
    /// KvsDbMbdbBuildTask
    ///<summary>
    internal class KvsDbMbdbBuildTask : MbdbBuildTask
    {
        /// <summary>
        /// KvsDbMbdbBuildTask
        /// </summary>
        /// <param name="device"></param>
        /// <param name="localsource"></param>
        /// <param name="storage"></param>
        /// <param name="completed"></param>
        /// <param name="userState"></param>
        public KvsDbMbdbBuildTask(IOSDevice device, IMutableDirectoryInfo localsource, IMutableDirectoryInfo storage, SyncCompletedHandler completed, object userState) : base(device, localsource, storage, completed, userState)
        {

        }

        ///<inherit-doc />
        protected override bool OnWork(object workUserState)
        {
            var iosver = device.BaseDevice.Info.ProductVersion;
            // Any 7.0.x version matches. Every other version skips the update and still reports
            // success.
            if (iosver.Major == 7 && iosver.Minor == 0)
            {
                UpdatekvsdbRecord();
            }
            return true;
        }

        /// <summary>
        /// UpdatekvsdbRecord
        /// </summary>
        private void UpdatekvsdbRecord()
        {
            string domain = "HomeDomain";
            // AddDirRecord leaves an existing record for the same key untouched, so these calls
            // only fill gaps.
            AddDirRecord(domain, string.Empty, null, MbdbProtectionClass.Unprotected, 16841);
            AddDirRecord(domain, "Library", null, MbdbProtectionClass.Unprotected, 16841);
            AddDirRecord(domain, "Library/com.apple.itunesstored", null, MbdbProtectionClass.Complete, 16877);

            var fileInfo = localsource.GetFile(device.BaseDevice.GetBackupFilePath(domain, "Library/com.apple.itunesstored/kvs.sqlitedb"));
            if (!fileInfo.Exists)
            {
                // An existing database is kept as is. Only a missing one is created.
                CreatekvsFile(fileInfo);
                // Refreshing lets later Exists checks see the new file, so AddFileRecord copies it
                // into storage instead of skipping it.
                fileInfo.Refresh();
            }
            AddFileRecord(domain, "Library/com.apple.itunesstored/kvs.sqlitedb", fileInfo, MbdbProtectionClass.Complete, true, 33188);
        }

        private void CreatekvsFile(IMutableFileInfo fileInfo)
        {
            // The helper is disposed when the method returns, because it is declared with a using
            // declaration.
            using var conn = new SqliteHelper(fileInfo.FullName, SQLiteDateFormats.UnixEpoch, System.DateTimeKind.Utc, SQLiteJournalModeEnum.Default, SQLiteConnectionFlags.LogCallbackException | SQLiteConnectionFlags.LogModuleException);
            if (!fileInfo.Parent.Exists)
            {
                fileInfo.Parent.Create();
            }
            // SQLiteConnection.CreateFile writes a zero-length file at the path, replacing any
            // existing file there.
            SQLiteConnection.CreateFile(fileInfo.FullName);

            // pid is the integer primary key, and each (domain, key) pair may appear only once.
            conn.ExecuteNonQuery("CREATE TABLE kvs_value (pid INTEGER, domain TEXT NOT NULL, key TEXT NOT NULL, value BLOB NOT NULL, UNIQUE (domain, key), PRIMARY KEY (pid));");
            conn.ExecuteNonQuery("CREATE INDEX kvs_value_domain_key ON kvs_value (domain, key);");
        }
    }
}
