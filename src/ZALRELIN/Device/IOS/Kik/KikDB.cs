using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using ZALRELIN.Common;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS.Kik
{
    /// <summary>
    /// The Kik database (cores/private/&lt;account key&gt;/kik.sqlite in the Kik group domain), a
    /// Core Data store: chats (ZKIKCHAT, one per partner), messages (ZKIKMESSAGE, tied to the
    /// partner by ZUSER), users (ZKIKUSER) and attachments (ZKIKATTACHMENT, files under
    /// attachments/ beside the database). Times are Core Data times.
    /// </summary>
    internal sealed class KikDB : IKikDB
    {
        private const string Domain = "AppDomainGroup-group.com.kik.chat";
        private const string DBName = "kik.sqlite";
        /// <summary>ZTYPE of a message the account sent.</summary>
        private const int OutgoingType = 2;

        private readonly AppSqliteFile db;
        private readonly IIOSBackupStorage storage;
        /// <summary>Folder of the database in the group domain ("cores/private/&lt;key&gt;").</summary>
        private readonly string accountFolder = string.Empty;

        /// <summary>
        /// Database of the account found in a backup (the most recently changed kik.sqlite under
        /// cores/private); attachment files are looked up in the same backup.
        /// </summary>
        public KikDB(IIOSBackupStorage storage, bool needCheckCreateDB)
        {
            this.storage = storage;
            string relativePath = FindDBPath(storage);
            if (relativePath.Length > 0)
            {
                accountFolder = UnixPath.GetDirectoryName(relativePath);
            }
            db = new AppSqliteFile(AppSqliteFile.BackupPath(storage, Domain, relativePath), needCheckCreateDB);
        }

        /// <summary>
        /// Database file at dbPath, opened for writing when needCheckCreateDB is set; attachment
        /// files are not known here.
        /// </summary>
        public KikDB(string dbPath, bool needCheckCreateDB)
        {
            db = new AppSqliteFile(dbPath, needCheckCreateDB);
        }

        public bool Exists
        {
            get { return db.Exists; }
        }

        public string DBPath
        {
            get { return db.Path; }
        }

        private static string FindDBPath(IIOSBackupStorage storage)
        {
            string result = string.Empty;
            DateTime newest = DateTime.MinValue;
            using (IBackupManifestDB manifest = storage.GetManifestDB())
            {
                if (manifest == null)
                {
                    return result;
                }
                foreach (MBFileRecord file in manifest.SearchItems(new BackupSearchRole(Domain, BackupPathMatchType.Prefix, new string[] { "sqlite" })))
                {
                    string path = file.Path ?? string.Empty;
                    if (path.StartsWith("cores/private/") && UnixPath.GetFileName(path) == DBName && (result.Length == 0 || file.TimeModify > newest))
                    {
                        result = path;
                        newest = file.TimeModify;
                    }
                }
            }
            return result;
        }

        public int GetChatCount()
        {
            return (int)db.Scalar("SELECT COUNT(*) FROM ZKIKCHAT");
        }

        public int GetMsgCount()
        {
            return (int)db.Scalar("SELECT COUNT(*) FROM ZKIKMESSAGE");
        }

        /// <summary>
        /// The chats, oldest first: partner user name (its number), display name as snippet when
        /// there is no last message, and the time of the last message.
        /// </summary>
        public IEnumerable<BaseKikChatRecord> GetThreads()
        {
            List<BaseKikChatRecord> result = new List<BaseKikChatRecord>();
            using (SQLiteCommand command = db.Command(
                "SELECT c.Z_PK, u.ZUSERNAME, u.ZDISPLAYNAME, m.ZBODY, " +
                "(SELECT MAX(ZTIMESTAMP) FROM ZKIKMESSAGE WHERE ZUSER = c.ZUSER) " +
                "FROM ZKIKCHAT c LEFT JOIN ZKIKUSER u ON u.Z_PK = c.ZUSER LEFT JOIN ZKIKMESSAGE m ON m.Z_PK = c.ZLASTMESSAGE " +
                "ORDER BY 5"))
            using (SQLiteDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    BaseKikChatRecord record = new BaseKikChatRecord();
                    record.id = AppSqliteFile.GetInt(reader, 0);
                    string userName = AppSqliteFile.GetString(reader, 1);
                    record.snippet = reader.IsDBNull(3) ? AppSqliteFile.GetString(reader, 2) : AppSqliteFile.GetString(reader, 3);
                    record.time = reader.IsDBNull(4) ? DateTime.MinValue : AppSqliteFile.FromCoreData(AppSqliteFile.GetDouble(reader, 4));
                    record.numberInfos.Add(new string[] { userName });
                    result.Add(record);
                }
            }
            return result;
        }

        /// <summary>The messages exchanged with the partner of the chat, oldest first.</summary>
        public IEnumerable<BaseKikMessageRecord> GetItems(KikThread thread)
        {
            List<BaseKikMessageRecord> result = new List<BaseKikMessageRecord>();
            using (SQLiteCommand command = db.Command(
                "SELECT m.Z_PK, m.ZBODY, m.ZTIMESTAMP, m.ZTYPE, u.ZUSERNAME, u.ZDISPLAYNAME, " +
                "(SELECT COUNT(*) FROM ZKIKATTACHMENT a WHERE a.ZMESSAGE = m.Z_PK) " +
                "FROM ZKIKMESSAGE m JOIN ZKIKCHAT c ON c.ZUSER = m.ZUSER LEFT JOIN ZKIKUSER u ON u.Z_PK = m.ZUSER " +
                "WHERE c.Z_PK = @p0 ORDER BY m.ZTIMESTAMP", thread.Id))
            using (SQLiteDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    BaseKikMessageRecord record = new BaseKikMessageRecord();
                    record.id = AppSqliteFile.GetInt(reader, 0);
                    record.text = AppSqliteFile.GetString(reader, 1);
                    record.time = AppSqliteFile.FromCoreData(AppSqliteFile.GetDouble(reader, 2));
                    bool outgoing = AppSqliteFile.GetInt(reader, 3) == OutgoingType;
                    string partner = AppSqliteFile.GetString(reader, 4);
                    record.number = outgoing ? string.Empty : partner;
                    record.toNumber = outgoing ? partner : string.Empty;
                    record.toName = outgoing ? AppSqliteFile.GetString(reader, 5) : string.Empty;
                    record.msgType = AppSqliteFile.GetInt(reader, 6) > 0 ? MsgType.File : MsgType.Text;
                    record.noticeType = MsgNoticeType.None;
                    result.Add(record);
                }
            }
            return result;
        }

        /// <summary>
        /// The attachments of the message, with the local files of their content when the
        /// database came from a backup.
        /// </summary>
        public IEnumerable<BaseKikMsgAttachmentRecord> GetAttachments(KikMsgItem item)
        {
            List<BaseKikMsgAttachmentRecord> result = new List<BaseKikMsgAttachmentRecord>();
            using (SQLiteCommand command = db.Command("SELECT Z_PK, ZCONTENT FROM ZKIKATTACHMENT WHERE ZMESSAGE = @p0", item.Id))
            using (SQLiteDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    string content = AppSqliteFile.GetString(reader, 1);
                    if (content.Length == 0)
                    {
                        continue;
                    }
                    BaseKikMsgAttachmentRecord record = new BaseKikMsgAttachmentRecord();
                    record.id = AppSqliteFile.GetInt(reader, 0);
                    record.path = accountFolder.Length > 0 ? UnixPath.Combine(accountFolder, "attachments", content) : content;
                    record.fileName = content;
                    record.title = content;
                    record.localpath = accountFolder.Length > 0 ? AppSqliteFile.BackupPath(storage, Domain, record.path) : string.Empty;
                    record.mimeType = MimeTypes.MimeTypeByFileName(content);
                    result.Add(record);
                }
            }
            return result;
        }

        /// <summary>
        /// Deletes a deleted chat with its messages and their attachments.
        /// </summary>
        public int UpdateThread(KikThread thread)
        {
            if (thread.ItemState != DataItemState.Deleted)
            {
                return (int)db.Scalar("SELECT COUNT(*) FROM ZKIKCHAT WHERE Z_PK = @p0", thread.Id);
            }
            db.Begin();
            int count = db.Execute("DELETE FROM ZKIKATTACHMENT WHERE ZMESSAGE IN (SELECT m.Z_PK FROM ZKIKMESSAGE m JOIN ZKIKCHAT c ON c.ZUSER = m.ZUSER WHERE c.Z_PK = @p0)", thread.Id);
            count += db.Execute("DELETE FROM ZKIKMESSAGE WHERE ZUSER = (SELECT ZUSER FROM ZKIKCHAT WHERE Z_PK = @p0)", thread.Id);
            count += db.Execute("DELETE FROM ZKIKCHAT WHERE Z_PK = @p0", thread.Id);
            db.Commit();
            return count;
        }

        /// <summary>
        /// Deletes a deleted message with its attachments; otherwise writes its text and time.
        /// </summary>
        public int UpdateItem(KikMsgItem item)
        {
            if (item.ItemState == DataItemState.Deleted)
            {
                db.Begin();
                db.Execute("DELETE FROM ZKIKATTACHMENT WHERE ZMESSAGE = @p0", item.Id);
                int count = db.Execute("DELETE FROM ZKIKMESSAGE WHERE Z_PK = @p0", item.Id);
                db.Commit();
                return count;
            }
            return db.Execute("UPDATE ZKIKMESSAGE SET ZBODY = @p0, ZTIMESTAMP = @p1 WHERE Z_PK = @p2",
                item.Body, AppSqliteFile.ToCoreData(item.Time), item.Id);
        }

        /// <summary>Deletes every attachment, message and chat; returns the rows deleted.</summary>
        public int ClearAll()
        {
            db.Begin();
            int count = db.Execute("DELETE FROM ZKIKATTACHMENT");
            count += db.Execute("DELETE FROM ZKIKMESSAGE");
            count += db.Execute("DELETE FROM ZKIKCHAT");
            db.Commit();
            return count;
        }

        public void Dispose()
        {
            db.Dispose();
        }
    }
}
