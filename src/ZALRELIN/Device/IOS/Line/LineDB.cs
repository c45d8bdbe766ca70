using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using ZALRELIN.Device.Base;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS.Line
{
    /// <summary>
    /// The Line database (Line.sqlite under PrivateStore/P_&lt;account mid&gt;/Messages in the
    /// Line group domain), a Core Data store: chats (ZCHAT, ZMID the partner or group), messages
    /// (ZMESSAGE, ZSENDER a ZUSER row or null for the account, ZTIMESTAMP in milliseconds since
    /// 1970, ZID the server id) and users (ZUSER). Media files lie under "Message Attachments/&lt;chat
    /// mid&gt;/&lt;message id&gt;" beside the Messages folder.
    /// </summary>
    internal sealed class LineDB : ILineDB
    {
        private const string Domain = "AppDomainGroup-group.com.linecorp.line";
        /// <summary>Backup file id of the settings plist that names the account mid.</summary>
        private const string SettingsFileId = "57d414db0dcad3bdb4b651f0684b483343854064";

        private readonly AppSqliteFile db;
        private readonly IIOSBackupStorage storage;
        /// <summary>Account folder in the group domain ("Library/Application Support/PrivateStore/P_&lt;mid&gt;").</summary>
        private readonly string accountFolder = string.Empty;

        /// <summary>
        /// Database of the account of a backup, found through the mid in the Line settings; media
        /// files are looked up in the same backup.
        /// </summary>
        public LineDB(IIOSBackupStorage storage, bool needCheckCreateDB)
        {
            this.storage = storage;
            string dbPath = string.Empty;
            string settings = storage.GetBackupFilePath(SettingsFileId);
            if (File.Exists(settings))
            {
                NSDictionary root = NSDictionary.FromFile(settings);
                string mid = root != null ? root.TryGetString("mid") : null;
                if (!string.IsNullOrEmpty(mid))
                {
                    accountFolder = UnixPath.Combine("Library/Application Support/PrivateStore", "P_" + mid);
                    dbPath = AppSqliteFile.BackupPath(storage, Domain, UnixPath.Combine(accountFolder, "Messages", "Line.sqlite"));
                }
            }
            db = new AppSqliteFile(dbPath, needCheckCreateDB);
        }

        /// <summary>
        /// Database file at dbPath, opened for writing when needCheckCreateDB is set; media files
        /// are not known here.
        /// </summary>
        public LineDB(string dbPath, bool needCheckCreateDB)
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

        public int GetChatCount()
        {
            return (int)db.Scalar("SELECT COUNT(*) FROM ZCHAT");
        }

        public int GetMsgCount()
        {
            return (int)db.Scalar("SELECT COUNT(*) FROM ZMESSAGE");
        }

        /// <summary>
        /// The chats, oldest first, with the text and time of their last message.
        /// </summary>
        public IEnumerable<BaseLineChatRecord> GetThreads()
        {
            List<BaseLineChatRecord> result = new List<BaseLineChatRecord>();
            using (SQLiteCommand command = db.Command(
                "SELECT c.Z_PK, c.ZMID, " +
                "(SELECT MAX(ZTIMESTAMP) FROM ZMESSAGE WHERE ZCHAT = c.Z_PK), " +
                "(SELECT ZTEXT FROM ZMESSAGE WHERE ZCHAT = c.Z_PK ORDER BY ZTIMESTAMP DESC LIMIT 1) " +
                "FROM ZCHAT c ORDER BY 3"))
            using (SQLiteDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    BaseLineChatRecord record = new BaseLineChatRecord();
                    record.id = AppSqliteFile.GetInt(reader, 0);
                    record.mid = AppSqliteFile.GetString(reader, 1);
                    record.time = reader.IsDBNull(2) ? DateTime.MinValue : AppSqliteFile.FromUnix(AppSqliteFile.GetDouble(reader, 2) / 1000);
                    record.snippet = AppSqliteFile.GetString(reader, 3);
                    record.numberInfos.Add(new string[] { record.mid });
                    result.Add(record);
                }
            }
            return result;
        }

        /// <summary>The messages of the chat, oldest first.</summary>
        public IEnumerable<BaseLineMessageRecord> GetItems(LineThread thread)
        {
            List<BaseLineMessageRecord> result = new List<BaseLineMessageRecord>();
            using (SQLiteCommand command = db.Command(
                "SELECT m.Z_PK, m.ZTEXT, m.ZTIMESTAMP, m.ZCONTENTTYPE, u.ZMID, u.ZNAME " +
                "FROM ZMESSAGE m LEFT JOIN ZUSER u ON u.Z_PK = m.ZSENDER WHERE m.ZCHAT = @p0 ORDER BY m.ZTIMESTAMP", thread.Id))
            using (SQLiteDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    BaseLineMessageRecord record = new BaseLineMessageRecord();
                    record.id = AppSqliteFile.GetInt(reader, 0);
                    record.text = AppSqliteFile.GetString(reader, 1);
                    record.time = AppSqliteFile.FromUnix(AppSqliteFile.GetDouble(reader, 2) / 1000);
                    record.msgType = ToMsgType(AppSqliteFile.GetInt(reader, 3));
                    bool outgoing = reader.IsDBNull(4);
                    record.number = outgoing ? string.Empty : AppSqliteFile.GetString(reader, 4);
                    record.toNumber = outgoing ? thread.UID : string.Empty;
                    record.noticeType = MsgNoticeType.None;
                    result.Add(record);
                }
            }
            return result;
        }

        /// <summary>
        /// The media file of a picture, video or voice message (none for other kinds), with its
        /// local file and thumbnail when the database came from a backup.
        /// </summary>
        public IEnumerable<BaseLineAttachmentRecord> GetAttachments(LineMsgItem item)
        {
            List<BaseLineAttachmentRecord> result = new List<BaseLineAttachmentRecord>();
            using (SQLiteCommand command = db.Command(
                "SELECT m.ZID, m.ZCONTENTTYPE, c.ZMID FROM ZMESSAGE m JOIN ZCHAT c ON c.Z_PK = m.ZCHAT WHERE m.Z_PK = @p0", item.Id))
            using (SQLiteDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    MediaType mediaType = ToMediaType(AppSqliteFile.GetInt(reader, 1));
                    string messageId = AppSqliteFile.GetString(reader, 0);
                    if (mediaType == MediaType.Other || messageId.Length == 0)
                    {
                        continue;
                    }
                    BaseLineAttachmentRecord record = new BaseLineAttachmentRecord();
                    record.id = item.Id;
                    record.attachmentId = messageId;
                    record.mediaType = mediaType;
                    record.fileName = messageId;
                    record.title = messageId;
                    if (accountFolder.Length > 0)
                    {
                        record.path = UnixPath.Combine(accountFolder, "Message Attachments", AppSqliteFile.GetString(reader, 2), messageId);
                        record.previewPath = record.path + ".thumb";
                        record.localpath = AppSqliteFile.BackupPath(storage, Domain, record.path);
                        record.localthumb = AppSqliteFile.BackupPath(storage, Domain, record.previewPath);
                    }
                    result.Add(record);
                }
            }
            return result;
        }

        /// <summary>
        /// Deletes a deleted chat with its messages; otherwise writes the partner mid of the chat.
        /// </summary>
        public int UpdateItem(LineThread thread)
        {
            if (thread.ItemState == DataItemState.Deleted)
            {
                db.Begin();
                int count = db.Execute("DELETE FROM ZMESSAGE WHERE ZCHAT = @p0", thread.Id);
                count += db.Execute("DELETE FROM ZCHAT WHERE Z_PK = @p0", thread.Id);
                db.Commit();
                return count;
            }
            return db.Execute("UPDATE ZCHAT SET ZMID = @p0 WHERE Z_PK = @p1", thread.UID, thread.Id);
        }

        /// <summary>Deletes every message and chat; returns the rows deleted.</summary>
        public int ClearAll()
        {
            db.Begin();
            int count = db.Execute("DELETE FROM ZMESSAGE");
            count += db.Execute("DELETE FROM ZCHAT");
            db.Commit();
            return count;
        }

        /// <summary>Line content types: 1 picture, 2 video, 3 voice, 7 sticker, 13 contact, 14 file.</summary>
        internal static MsgType ToMsgType(int type)
        {
            switch (type)
            {
                case 1: return MsgType.Image;
                case 2: return MsgType.Video;
                case 3: return MsgType.Audio;
                case 7: return MsgType.Sticker;
                case 13: return MsgType.Contact;
                case 14: return MsgType.File;
                default: return MsgType.Text;
            }
        }

        internal static MediaType ToMediaType(int type)
        {
            switch (type)
            {
                case 1: return MediaType.Image;
                case 2: return MediaType.Video;
                case 3: return MediaType.Audio;
                default: return MediaType.Other;
            }
        }

        public void Dispose()
        {
            db.Dispose();
        }
    }
}
