using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using ZALRELIN.Common;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS.Whatsapp
{
    /// <summary>
    /// The WhatsApp message database (ChatStorage.sqlite): chat sessions (ZWACHATSESSION),
    /// messages (ZWAMESSAGE), their media items (ZWAMEDIAITEM) and the members of group chats
    /// (ZWAGROUPMEMBER). Times are Core Data times, seconds since 2001-01-01 UTC.
    /// </summary>
    internal sealed class WhatsappMsgDB : IWhatsappMsgDB
    {
        /// <summary>File id of ChatStorage.sqlite in a backup.</summary>
        private const string DBFileId = "7c7fba66680ef796b916b067077cc246adacf01d";
        private const string MediaDomain = "AppDomainGroup-group.net.whatsapp.WhatsApp.shared";
        private static readonly DateTime CoreDataEpoch = new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        private readonly string dbPath;
        private readonly IIOSBackupStorage storage;
        private readonly string mediaRootPath;
        /// <summary>ZSESSIONTYPE of a group chat.</summary>
        private const int GroupSession = 1;

        private readonly bool readOnly = true;
        private SQLiteConnection connection;
        private bool? hasGroupMembers;

        /// <summary>
        /// Database of a backup; media files are looked up in the same backup.
        /// </summary>
        public WhatsappMsgDB(IIOSBackupStorage storage)
        {
            this.storage = storage;
            this.dbPath = storage.GetBackupFilePath(DBFileId);
        }

        /// <summary>
        /// Database file at dbPath. needCheckCreateDB opens it for writing (saves and clearing);
        /// otherwise it is opened read-only.
        /// </summary>
        public WhatsappMsgDB(string dbPath, Version productVersion, bool needCheckCreateDB)
            : this(dbPath, string.Empty, productVersion, needCheckCreateDB)
        {
        }

        /// <summary>
        /// Database file at dbPath whose media files lie under mediaRootPath (an empty root
        /// leaves local media paths empty).
        /// </summary>
        public WhatsappMsgDB(string dbPath, string mediaRootPath, Version productVersion, bool needCheckCreateDB)
        {
            this.dbPath = dbPath;
            this.mediaRootPath = mediaRootPath;
            this.readOnly = !needCheckCreateDB;
        }

        public bool Exists
        {
            get { return !string.IsNullOrEmpty(dbPath) && File.Exists(dbPath); }
        }

        private SQLiteConnection Connection
        {
            get
            {
                if (connection == null)
                {
                    SQLiteConnectionStringBuilder builder = new SQLiteConnectionStringBuilder();
                    builder.DataSource = dbPath;
                    builder.ReadOnly = readOnly;
                    connection = new SQLiteConnection(builder.ToString());
                    connection.Open();
                }
                return connection;
            }
        }

        private SQLiteCommand Command(string sql, params object[] values)
        {
            SQLiteCommand command = Connection.CreateCommand();
            command.CommandText = sql;
            for (int i = 0; i < values.Length; i++)
            {
                command.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
            }
            return command;
        }

        private long Scalar(string sql, params object[] values)
        {
            using (SQLiteCommand command = Command(sql, values))
            {
                object result = command.ExecuteScalar();
                return result == null || result is DBNull ? 0 : Convert.ToInt64(result);
            }
        }

        private int Execute(string sql, params object[] values)
        {
            using (SQLiteCommand command = Command(sql, values))
            {
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>Whether the database has the group member table (older stores lack it).</summary>
        private bool HasGroupMembers
        {
            get
            {
                if (!hasGroupMembers.HasValue)
                {
                    hasGroupMembers = Scalar("SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name = 'ZWAGROUPMEMBER'") > 0;
                }
                return hasGroupMembers.Value;
            }
        }

        public int GetChatCount()
        {
            return (int)Scalar("SELECT COUNT(*) FROM ZWACHATSESSION");
        }

        public int GetMsgCount()
        {
            return (int)Scalar("SELECT COUNT(*) FROM ZWAMESSAGE");
        }

        /// <summary>Sum of the sizes of all media items, in bytes.</summary>
        public long GetTotalAttachmentSize()
        {
            return Scalar("SELECT SUM(ZFILESIZE) FROM ZWAMEDIAITEM");
        }

        /// <summary>
        /// The chat sessions, oldest first. A one-to-one chat has its partner's number; a group
        /// (session type 1) the numbers of its members.
        /// </summary>
        public IEnumerable<BaseWhatsappMsgThreadRecord> GetThreads()
        {
            List<BaseWhatsappMsgThreadRecord> result = new List<BaseWhatsappMsgThreadRecord>();
            List<int> groups = new List<int>();
            bool withMembers = HasGroupMembers;
            using (SQLiteCommand command = Command(
                "SELECT Z_PK, ZCONTACTJID, ZPARTNERNAME, ZLASTMESSAGEDATE, ZLASTMESSAGE, ZLASTMESSAGETEXT, ZCONTACTIDENTIFIER, ZSESSIONTYPE FROM ZWACHATSESSION ORDER BY ZLASTMESSAGEDATE"))
            using (SQLiteDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    BaseWhatsappMsgThreadRecord record = new BaseWhatsappMsgThreadRecord();
                    record.id = GetInt(reader, 0);
                    record.contactwhatsappid = GetString(reader, 1);
                    record.chatName = GetString(reader, 2);
                    record.time = GetTime(reader, 3);
                    record.lastmsgid = GetInt(reader, 4);
                    record.snippet = GetString(reader, 5);
                    record.contactuid = GetString(reader, 6);
                    if (withMembers && GetInt(reader, 7) == GroupSession)
                    {
                        groups.Add(result.Count);
                    }
                    else
                    {
                        record.numberInfos.Add(new string[] { JidToNumber(record.contactwhatsappid) });
                    }
                    result.Add(record);
                }
            }
            foreach (int index in groups)
            {
                using (SQLiteCommand command = Command("SELECT ZMEMBERJID FROM ZWAGROUPMEMBER WHERE ZCHATSESSION = @p0 ORDER BY Z_PK", result[index].id))
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        result[index].numberInfos.Add(new string[] { JidToNumber(GetString(reader, 0)) });
                    }
                }
            }
            return result;
        }

        public IEnumerable<BaseWhatsappMessageRecord> GetItems(WhatsappThread thread)
        {
            List<BaseWhatsappMessageRecord> result = new List<BaseWhatsappMessageRecord>();
            // In a group the sender of a received message is its group member (ZFROMJID is the
            // group's jid).
            string sender = HasGroupMembers
                ? "(SELECT ZMEMBERJID FROM ZWAGROUPMEMBER g WHERE g.Z_PK = m.ZGROUPMEMBER)"
                : "NULL";
            using (SQLiteCommand command = Command(
                "SELECT m.Z_PK, m.ZISFROMME, m.ZFROMJID, m.ZTOJID, m.ZTEXT, m.ZMESSAGEDATE, m.ZMESSAGETYPE, m.ZPUSHNAME, " + sender +
                " FROM ZWAMESSAGE m WHERE m.ZCHATSESSION = @p0 ORDER BY m.ZMESSAGEDATE",
                thread.Id))
            using (SQLiteDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    BaseWhatsappMessageRecord record = new BaseWhatsappMessageRecord();
                    record.id = GetInt(reader, 0);
                    bool fromMe = GetInt(reader, 1) != 0;
                    string fromJid = reader.IsDBNull(8) ? GetString(reader, 2) : GetString(reader, 8);
                    string toJid = GetString(reader, 3);
                    record.number = fromMe ? string.Empty : JidToNumber(fromJid);
                    record.toNumber = fromMe ? JidToNumber(toJid) : string.Empty;
                    record.toName = fromMe ? thread.ContactName : string.Empty;
                    record.text = GetString(reader, 4);
                    record.time = GetTime(reader, 5);
                    int type = GetInt(reader, 6);
                    record.msgType = ToMsgType(type);
                    // Type 6 rows are the notices WhatsApp writes itself (group changes).
                    record.noticeType = type == 6 ? MsgNoticeType.System : MsgNoticeType.None;
                    result.Add(record);
                }
            }
            return result;
        }

        public IEnumerable<BaseWhatsappMsgAttachmentRecord> GetAttachments(WhatsappMsgItem item)
        {
            List<BaseWhatsappMsgAttachmentRecord> result = new List<BaseWhatsappMsgAttachmentRecord>();
            using (SQLiteCommand command = Command(
                "SELECT i.Z_PK, i.ZMEDIALOCALPATH, i.ZTHUMBNAILLOCALPATH, i.ZTITLE, i.ZMOVIEDURATION, m.ZMESSAGETYPE FROM ZWAMEDIAITEM i JOIN ZWAMESSAGE m ON m.ZMEDIAITEM = i.Z_PK WHERE m.Z_PK = @p0",
                item.Id))
            using (SQLiteDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    string path = GetString(reader, 1);
                    if (string.IsNullOrEmpty(path))
                    {
                        continue;
                    }
                    BaseWhatsappMsgAttachmentRecord record = new BaseWhatsappMsgAttachmentRecord();
                    record.id = GetInt(reader, 0);
                    record.msgid = item.Id;
                    record.path = path;
                    record.fileName = Path.GetFileName(path);
                    record.extension = Path.GetExtension(path).TrimStart('.');
                    record.mimeType = MimeTypes.MimeTypeByFileName(record.fileName);
                    record.title = GetString(reader, 3);
                    record.duration = reader.IsDBNull(4) ? 0 : reader.GetDouble(4);
                    record.mediaType = ToMediaType(GetInt(reader, 5));
                    record.previewPath = GetString(reader, 2);
                    record.localpath = ToLocalPath(path);
                    record.localthumb = ToLocalPath(record.previewPath);
                    result.Add(record);
                }
            }
            return result;
        }

        /// <summary>
        /// Writes partner name, last message time and snippet of the thread.
        /// </summary>
        public int UpdateThread(WhatsappThread thread)
        {
            return Execute("UPDATE ZWACHATSESSION SET ZPARTNERNAME = @p0, ZLASTMESSAGEDATE = @p1, ZLASTMESSAGETEXT = @p2 WHERE Z_PK = @p3",
                thread.ContactName, ToCoreDataTime(thread.Time), thread.Snippet, thread.Id);
        }

        /// <summary>
        /// Deletes a message that was deleted, otherwise writes its text and time.
        /// </summary>
        public int UpdateItem(WhatsappMsgItem item)
        {
            if (item.ItemState == DataItemState.Deleted)
            {
                return Execute("DELETE FROM ZWAMESSAGE WHERE Z_PK = @p0", item.Id);
            }
            return Execute("UPDATE ZWAMESSAGE SET ZTEXT = @p0, ZMESSAGEDATE = @p1 WHERE Z_PK = @p2",
                item.Body, ToCoreDataTime(item.Time), item.Id);
        }

        /// <summary>
        /// Deletes a media item that was deleted, otherwise writes its title.
        /// </summary>
        public int UpdateAttachment(WhatsappAttachment attachment)
        {
            if (attachment.ItemState == DataItemState.Deleted)
            {
                return Execute("DELETE FROM ZWAMEDIAITEM WHERE Z_PK = @p0", attachment.Id);
            }
            return Execute("UPDATE ZWAMEDIAITEM SET ZTITLE = @p0 WHERE Z_PK = @p1", attachment.Title, attachment.Id);
        }

        /// <summary>
        /// Deletes every media item, message and chat session; returns the rows deleted.
        /// </summary>
        public int ClearAll()
        {
            using (SQLiteTransaction transaction = Connection.BeginTransaction())
            {
                int count = Execute("DELETE FROM ZWAMEDIAITEM");
                count += Execute("DELETE FROM ZWAMESSAGE");
                count += Execute("DELETE FROM ZWACHATSESSION");
                transaction.Commit();
                return count;
            }
        }

        /// <summary>
        /// Local file of a media path: the backup file of the path in the WhatsApp group domain,
        /// or the path under the media root. Empty when neither is known.
        /// </summary>
        private string ToLocalPath(string devicePath)
        {
            if (string.IsNullOrEmpty(devicePath))
            {
                return string.Empty;
            }
            string relative = devicePath.TrimStart('/');
            if (relative.StartsWith("Media/"))
            {
                relative = "Message/" + relative;
            }
            if (storage != null)
            {
                return storage.GetBackupFilePath(storage.GetBackupFileId(MediaDomain, relative));
            }
            if (!string.IsNullOrEmpty(mediaRootPath))
            {
                return Path.Combine(mediaRootPath, relative.Replace('/', Path.DirectorySeparatorChar));
            }
            return string.Empty;
        }

        /// <summary>
        /// The number part of a jid ("15551234567@s.whatsapp.net" gives "15551234567").
        /// </summary>
        internal static string JidToNumber(string jid)
        {
            if (string.IsNullOrEmpty(jid))
            {
                return string.Empty;
            }
            int at = jid.IndexOf('@');
            return at < 0 ? jid : jid.Substring(0, at);
        }

        internal static MsgType ToMsgType(int type)
        {
            switch (type)
            {
                case 1: return MsgType.Image;
                case 2: return MsgType.Video;
                case 3: return MsgType.Audio;
                case 4: return MsgType.Contact;
                case 5: return MsgType.Location;
                case 8: return MsgType.File;
                case 15: return MsgType.Sticker;
                default: return MsgType.Text;
            }
        }

        internal static MediaType ToMediaType(int type)
        {
            switch (type)
            {
                case 1:
                case 15:
                    return MediaType.Image;
                case 2: return MediaType.Video;
                case 3: return MediaType.Audio;
                default: return MediaType.Other;
            }
        }

        private static DateTime GetTime(SQLiteDataReader reader, int index)
        {
            if (reader.IsDBNull(index))
            {
                return DateTime.MinValue;
            }
            return CoreDataEpoch.AddSeconds(reader.GetDouble(index)).ToLocalTime();
        }

        private static double ToCoreDataTime(DateTime time)
        {
            return (time.ToUniversalTime() - CoreDataEpoch).TotalSeconds;
        }

        private static int GetInt(SQLiteDataReader reader, int index)
        {
            return reader.IsDBNull(index) ? 0 : Convert.ToInt32(reader.GetValue(index));
        }

        private static string GetString(SQLiteDataReader reader, int index)
        {
            return reader.IsDBNull(index) ? string.Empty : Convert.ToString(reader.GetValue(index));
        }

        public void Dispose()
        {
            if (connection != null)
            {
                connection.Dispose();
                connection = null;
            }
        }
    }
}
