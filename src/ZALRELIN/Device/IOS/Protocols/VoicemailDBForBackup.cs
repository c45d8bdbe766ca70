/*
 * Reads voicemail file names from a copy of the voicemail SQLite database. The constructor copies
 * the given file to a new temporary file and opens it, so all queries run on that copy. Dispose
 * closes the connection and deletes the copy, so the object must be disposed for the temporary
 * file to be removed.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Data.SQLite;
using ZALRELIN.Device;
using ZALRELIN.Common;
using ZALRELIN.Configuration;
using ZALRELIN.Common.Data;

namespace ZALRELIN.Device.IOS.Protocols
{
    class VoicemailDBForBackup : DisposableObject
    {
        private System.Version dbVersion;
        private SqliteHelper connection;
        private string dbPath;
        private bool isTempDB;

        public VoicemailDBForBackup(IFileInfo fileInfo, System.Version dbVersion)
        {
            this.dbVersion = dbVersion;
            isTempDB = true;
            // GetTempFileName creates an empty file, which CopyTo replaces because overwrite is
            // true; the connection opens only that copy.
            dbPath = System.IO.Path.GetTempFileName();
            IFileProviderHelper.CopyTo(fileInfo, new MutableFileInfo(dbPath), true);
            connection = new SqliteHelper(dbPath);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                connection.Close();
                if (isTempDB)
                    FileUtils.SafeDeleteFile(dbPath);
            }
        }

        public bool Exists
        {
            get
            {
                // Checks the temporary copy, not the source file.
                return System.IO.File.Exists(dbPath);
            }
        }
        public IList<string> GetAllAttachmentFileFullNameList()
        {
            var allFiles = new List<string>();
            var attchmentsWithCondition = "select remote_uid as uid from voicemail";
            using (var reader = connection.ExecuteReader(attchmentsWithCondition))
            {
                while (reader.Read())
                {
                    var attachmentWay = string.Empty;
                    // A SQL NULL comes back as DBNull, which Convert.ToString turns into an empty
                    // string, so such rows are skipped by the check below.
                    var obj = reader.GetValue(0);
                    if (obj != null)
                    {
                        attachmentWay = Convert.ToString(obj);
                    }
                    if (!string.IsNullOrEmpty(attachmentWay))
                    {
                        var suffix = "amr";
                        // Each uid gets the amr extension and the Library/Voicemail/ prefix,
                        // giving a device-relative path.
                        var tmpPath = UnixPath.CombineExtension(attachmentWay, suffix);
                        var fileFullName = UnixPath.Combine("Library/Voicemail/", tmpPath);
                        allFiles.Add(fileFullName);
                    }
                }
            }
            return allFiles;
        }
    }
}
