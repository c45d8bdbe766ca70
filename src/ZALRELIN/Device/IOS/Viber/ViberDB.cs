using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using ZALRELIN.Common;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.IOS.Viber
{
    /// <summary>
    /// The Viber database (Contacts.data), a Core Data store: conversations (ZCONVERSATION),
    /// messages (ZVIBERMESSAGE, ZSTATE "received" for incoming ones), the numbers of the members
    /// (ZPHONENUMBERINDEX), attachments (ZATTACHMENT) and calls (ZRECENT). Times are Core Data
    /// times.
    /// </summary>
    internal sealed class ViberDB : IViberDB
    {
        /// <summary>Backup file id of Contacts.data.</summary>
        private const string DBFileId = "83b9310399a905c7781f95580174f321cd18fd97";
        private const string Domain = "AppDomain-com.viber";
        private const string CameraRollDomain = "CameraRollDomain";
        private const string DevicePrefix = "/var/mobile/";

        private readonly AppSqliteFile db;
        private readonly IIOSBackupStorage storage;
        private readonly string mediaRootPath = string.Empty;

        /// <summary>Database of a backup; attachment files are looked up in the same backup.</summary>
        public ViberDB(IIOSBackupStorage storage, bool needCheckCreateDB)
            : this(storage, storage.GetBackupFilePath(DBFileId), string.Empty, needCheckCreateDB)
        {
        }

        /// <summary>
        /// Database file at dbPath; attachment files are looked up in the backup, else under
        /// mediaRootPath (neither known leaves their local paths empty).
        /// </summary>
        public ViberDB(IIOSBackupStorage storage, string dbPath, string mediaRootPath, bool needCheckCreateDB)
        {
            this.storage = storage;
            this.mediaRootPath = mediaRootPath ?? string.Empty;
            db = new AppSqliteFile(dbPath, needCheckCreateDB);
        }

        /// <summary>Database file at dbPath, opened for writing when needCheckCreateDB is set.</summary>
        public ViberDB(string dbPath, bool needCheckCreateDB)
            : this(null, dbPath, string.Empty, needCheckCreateDB)
        {
        }

        public bool Exists
        {
            get { return db.Exists; }
        }

        public string DBPath
        {
            get { return db.Path; }
        }

        public int GetChatCount()
        {
            return (int)db.Scalar("SELECT COUNT(*) FROM ZCONVERSATION");
        }

        public int GetMsgCount()
        {
            return (int)db.Scalar("SELECT COUNT(*) FROM ZVIBERMESSAGE");
        }

        public int GetCalllogCount()
        {
            return (int)db.Scalar("SELECT COUNT(*) FROM ZRECENT");
        }

        /// <summary>
        /// The conversations, oldest first, with the numbers of their members and the text of
        /// their last message.
        /// </summary>
        public IEnumerable<BaseViberChatRecord> GetThreads()
        {
            List<BaseViberChatRecord> result = new List<BaseViberChatRecord>();
            using (SQLiteCommand command = db.Command(
                "SELECT c.Z_PK, c.ZDATE, (SELECT ZTEXT FROM ZVIBERMESSAGE WHERE ZCONVERSATION = c.Z_PK ORDER BY ZDATE DESC LIMIT 1) " +
                "FROM ZCONVERSATION c ORDER BY c.ZDATE"))
            using (SQLiteDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    BaseViberChatRecord record = new BaseViberChatRecord();
                    record.id = AppSqliteFile.GetInt(reader, 0);
                    record.time = reader.IsDBNull(1) ? DateTime.MinValue : AppSqliteFile.FromCoreData(AppSqliteFile.GetDouble(reader, 1));
                    record.snippet = AppSqliteFile.GetString(reader, 2);
                    result.Add(record);
                }
            }
            foreach (BaseViberChatRecord record in result)
            {
                List<string> numbers = new List<string>();
                using (SQLiteCommand command = db.Command(
                    "SELECT DISTINCT p.ZPHONENUM FROM ZVIBERMESSAGE m JOIN ZPHONENUMBERINDEX p ON p.Z_PK = m.ZPHONENUMINDEX WHERE m.ZCONVERSATION = @p0", record.id))
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        numbers.Add(AppSqliteFile.GetString(reader, 0));
                    }
                }
                record.numberInfos.Add(numbers.ToArray());
            }
            return result;
        }

        /// <summary>The messages of the conversation, oldest first.</summary>
        public IEnumerable<BaseViberMessageRecord> GetItems(ViberThread thread)
        {
            List<BaseViberMessageRecord> result = new List<BaseViberMessageRecord>();
            using (SQLiteCommand command = db.Command(
                "SELECT m.Z_PK, m.ZTEXT, m.ZDATE, m.ZSTATE, m.ZATTACHMENT, p.ZPHONENUM FROM ZVIBERMESSAGE m " +
                "LEFT JOIN ZPHONENUMBERINDEX p ON p.Z_PK = m.ZPHONENUMINDEX WHERE m.ZCONVERSATION = @p0 ORDER BY m.ZDATE", thread.Id))
            using (SQLiteDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    BaseViberMessageRecord record = new BaseViberMessageRecord();
                    record.id = AppSqliteFile.GetInt(reader, 0);
                    record.text = AppSqliteFile.GetString(reader, 1);
                    record.time = AppSqliteFile.FromCoreData(AppSqliteFile.GetDouble(reader, 2));
                    record.state = AppSqliteFile.GetString(reader, 3);
                    record.attachmentid = AppSqliteFile.GetInt(reader, 4);
                    bool incoming = record.state == "received";
                    string number = AppSqliteFile.GetString(reader, 5);
                    record.number = incoming ? number : string.Empty;
                    record.toNumber = incoming ? string.Empty : number;
                    record.msgType = record.attachmentid > 0 ? MsgType.File : MsgType.Text;
                    record.noticeType = MsgNoticeType.None;
                    result.Add(record);
                }
            }
            return result;
        }

        /// <summary>
        /// The attachment of the message. A file from the camera roll keeps its device path
        /// ("Media/DCIM/...") and its local copy is its backup file; other files are under
        /// Documents/Attachments of the app.
        /// </summary>
        public IEnumerable<BaseViberAttachmentRecord> GetAttachments(ViberMsgItem item)
        {
            List<BaseViberAttachmentRecord> result = new List<BaseViberAttachmentRecord>();
            using (SQLiteCommand command = db.Command(
                "SELECT a.Z_PK, a.ZNAME, a.ZTYPE FROM ZATTACHMENT a JOIN ZVIBERMESSAGE m ON m.ZATTACHMENT = a.Z_PK WHERE m.Z_PK = @p0", item.Id))
            using (SQLiteDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    string name = AppSqliteFile.GetString(reader, 1);
                    if (name.Length == 0)
                    {
                        continue;
                    }
                    if (name.StartsWith(DevicePrefix))
                    {
                        name = name.Substring(DevicePrefix.Length);
                    }
                    BaseViberAttachmentRecord record = new BaseViberAttachmentRecord();
                    record.id = AppSqliteFile.GetInt(reader, 0);
                    bool cameraRoll = name.StartsWith("Media/");
                    record.path = cameraRoll || name.Contains("/") ? name : UnixPath.Combine("Documents/Attachments", name);
                    record.fileName = UnixPath.GetFileName(record.path);
                    record.title = record.fileName;
                    record.extension = UnixPath.GetExtensionWithoutDot(record.fileName);
                    record.mimeType = MimeTypes.MimeTypeByFileName(record.fileName);
                    record.mediaType = ToMediaType(AppSqliteFile.GetString(reader, 2));
                    record.localpath = ToLocalPath(cameraRoll ? CameraRollDomain : Domain, record.path);
                    result.Add(record);
                }
            }
            return result;
        }

        /// <summary>The calls, oldest first.</summary>
        public IEnumerable<BaseViberCallLog> GetCallLogs()
        {
            List<BaseViberCallLog> result = new List<BaseViberCallLog>();
            using (SQLiteCommand command = db.Command(
                "SELECT r.Z_PK, p.ZPHONENUM, r.ZDATE, r.ZDURATION, r.ZCALLTYPE FROM ZRECENT r " +
                "LEFT JOIN ZPHONENUMBERINDEX p ON p.Z_PK = r.ZPHONENUMINDEX ORDER BY r.ZDATE"))
            using (SQLiteDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    BaseViberCallLog record = new BaseViberCallLog();
                    record.id = AppSqliteFile.GetInt(reader, 0);
                    record.number = AppSqliteFile.GetString(reader, 1);
                    record.time = AppSqliteFile.FromCoreData(AppSqliteFile.GetDouble(reader, 2));
                    record.duration = TimeSpan.FromSeconds(AppSqliteFile.GetDouble(reader, 3));
                    record.calltype = ToCallType(AppSqliteFile.GetString(reader, 4));
                    record.extcalltype = ExtCallType.Viber;
                    result.Add(record);
                }
            }
            return result;
        }

        /// <summary>
        /// Deletes a deleted conversation with its messages; a kept one has nothing to write, so
        /// the count is that of its row.
        /// </summary>
        public int UpdateItem(ViberThread thread)
        {
            if (thread.ItemState != DataItemState.Deleted)
            {
                return (int)db.Scalar("SELECT COUNT(*) FROM ZCONVERSATION WHERE Z_PK = @p0", thread.Id);
            }
            db.Begin();
            int count = db.Execute("DELETE FROM ZVIBERMESSAGE WHERE ZCONVERSATION = @p0", thread.Id);
            count += db.Execute("DELETE FROM ZCONVERSATION WHERE Z_PK = @p0", thread.Id);
            db.Commit();
            return count;
        }

        /// <summary>Deletes a deleted call; otherwise writes its time and duration.</summary>
        public int UpdateCallItem(ViberCallItem item)
        {
            if (item.ItemState == DataItemState.Deleted)
            {
                return db.Execute("DELETE FROM ZRECENT WHERE Z_PK = @p0", item.Id);
            }
            return db.Execute("UPDATE ZRECENT SET ZDATE = @p0, ZDURATION = @p1 WHERE Z_PK = @p2",
                AppSqliteFile.ToCoreData(item.Time), item.Duration.TotalSeconds, item.Id);
        }

        /// <summary>Deletes every message, conversation and call; returns the rows deleted.</summary>
        public int ClearAll()
        {
            db.Begin();
            int count = db.Execute("DELETE FROM ZVIBERMESSAGE");
            count += db.Execute("DELETE FROM ZCONVERSATION");
            count += db.Execute("DELETE FROM ZRECENT");
            db.Commit();
            return count;
        }

        private string ToLocalPath(string domain, string path)
        {
            if (storage != null)
            {
                return AppSqliteFile.BackupPath(storage, domain, path);
            }
            if (mediaRootPath.Length > 0)
            {
                return Path.Combine(mediaRootPath, path.Replace('/', Path.DirectorySeparatorChar));
            }
            return string.Empty;
        }

        internal static MediaType ToMediaType(string type)
        {
            switch (type)
            {
                case "picture":
                case "sticker":
                    return MediaType.Image;
                case "video":
                    return MediaType.Video;
                case "voice":
                case "audio":
                    return MediaType.Audio;
                default:
                    return MediaType.Other;
            }
        }

        internal static CallType ToCallType(string type)
        {
            if (string.IsNullOrEmpty(type))
            {
                return CallType.Unknown;
            }
            if (type.Contains("missed"))
            {
                return CallType.Missed;
            }
            if (type.Contains("outgoing"))
            {
                return CallType.Outgoing;
            }
            if (type.Contains("incoming"))
            {
                return CallType.Incoming;
            }
            return CallType.Unknown;
        }

        public void Dispose()
        {
            db.Dispose();
        }
    }
}
