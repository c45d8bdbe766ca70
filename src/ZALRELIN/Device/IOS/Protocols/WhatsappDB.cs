/*
 * Lists media attachment and thumbnail paths from a copy of a messaging app's SQLite database. As
 * in VoicemailDBForBackup, the constructor copies the given file to a temporary file and opens it,
 * and Dispose closes and deletes that copy. GetAllAttachmentFileFullNameList combines the results
 * of two queries on ZWAMEDIAITEM.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using ZALRELIN.Common;
using ZALRELIN.Common.Data;
using ZALRELIN.Configuration;
using ZALRELIN.Device;

namespace ZALRELIN.Device.IOS.Protocols
{
    class WhatsappDB : DisposableObject
    {
        private Version dbVersion;
        private SqliteHelper connection;
        private string dbPath;
        private bool isTempDB;

        public WhatsappDB(IFileInfo fileInfo, Version dbVersion)
        {
            this.dbVersion = dbVersion;
            isTempDB = true;
            dbPath = Path.GetTempFileName();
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
                return File.Exists(dbPath);
            }
        }

        public IList<string> GetAllAttachmentFileFullNameList()
        {
            var allFiles = new List<string>();
            // Attachment paths come first, then thumbnail paths; duplicates within or between the
            // two lists are kept.
            allFiles.AddRange(GetAttachmentsFiles());
            allFiles.AddRange(GetAttachThumbFiles());
            return allFiles;
        }

        private List<string> GetAttachmentsFiles()
        {
            var allFiles = new List<string>();
            // The WHERE clause uses the column alias and drops empty strings and NULLs alike,
            // because length of NULL is NULL and fails the test. GetString below therefore never
            // meets a NULL.
            var attchmentsWithCondition = "select ZMEDIALOCALPATH as attachmentpath from ZWAMEDIAITEM where length(attachmentpath) > 0";
            using (var reader = connection.ExecuteReader(attchmentsWithCondition))
            {
                while (reader.Read())
                {
                    // Paths are returned exactly as stored in the table, with no prefix added.
                    var attachmentWay = reader.GetString(0);
                    if (!string.IsNullOrEmpty(attachmentWay))
                    {
                        allFiles.Add(attachmentWay);
                    }
                }
            }
            return allFiles;
        }
        private List<string> GetAttachThumbFiles()
        {
            var allFiles = new List<string>();
            var attchmentsThumbs = "select ZXMPPTHUMBPATH as attachthumbpath from ZWAMEDIAITEM where length(attachthumbpath) > 0";
            using (var reader = connection.ExecuteReader(attchmentsThumbs))
            {
                while (reader.Read())
                {
                    var attachmentThumbWay = reader.GetString(0);
                    if (!string.IsNullOrEmpty(attachmentThumbWay))
                    {
                        allFiles.Add(attachmentThumbWay);
                    }
                }
            }
            return allFiles;
        }
    }
}
