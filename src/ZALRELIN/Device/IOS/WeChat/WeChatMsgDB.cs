using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Text.RegularExpressions;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS.WeChat
{
    /// <summary>
    /// The WeChat databases of one account (Documents/&lt;md5 of the user name&gt;/ in the app
    /// domain): the messages (DB/MM.sqlite, one Chat_&lt;md5 of the partner&gt; table per chat,
    /// CreateTime in Unix seconds, Des 0 for sent and 1 for received), the chat list
    /// (session/session.db, SessionAbstract) and the contacts (DB/WCDB_Contact.sqlite). Writes
    /// run in one transaction a file that Commit ends.
    /// </summary>
    internal sealed class WeChatMsgDB : IWeChatMsgDB
    {
        private const string Domain = "AppDomain-com.tencent.xin";
        private static readonly Regex MsgDBPattern = new Regex("^Documents/([0-9a-f]{32})/DB/MM\\.sqlite$", RegexOptions.IgnoreCase);

        private readonly IIOSBackupStorage storage;
        private readonly string accountDir = string.Empty;
        private readonly AppSqliteFile msgDB;
        private readonly AppSqliteFile threadDB;
        private readonly string contactPath;

        /// <summary>Databases of the account of a backup, opened read-only.</summary>
        public WeChatMsgDB(IIOSBackupStorage storage)
            : this(storage, false)
        {
        }

        /// <summary>
        /// Databases of the account of a backup (the most recently changed MM.sqlite); media files
        /// are looked up in the same backup.
        /// </summary>
        public WeChatMsgDB(IIOSBackupStorage storage, bool needCheckCreateDB)
        {
            this.storage = storage;
            accountDir = FindAccountDir(storage);
            bool found = accountDir.Length > 0;
            msgDB = new AppSqliteFile(found ? AccountFile("DB/MM.sqlite") : string.Empty, needCheckCreateDB, true);
            threadDB = new AppSqliteFile(found ? AccountFile("session/session.db") : string.Empty, needCheckCreateDB, true);
            contactPath = found ? AccountFile("DB/WCDB_Contact.sqlite") : string.Empty;
        }

        /// <summary>
        /// Databases at the given paths, for the account folder accountdir; media files are not
        /// known here.
        /// </summary>
        public WeChatMsgDB(string dbmsgPath, string dbchatPath, string contactdbpath, string accountdir, bool needCheckCreateDB)
        {
            accountDir = accountdir ?? string.Empty;
            msgDB = new AppSqliteFile(dbmsgPath, needCheckCreateDB, true);
            threadDB = new AppSqliteFile(dbchatPath, needCheckCreateDB, true);
            contactPath = contactdbpath ?? string.Empty;
        }

        /// <summary>Whether the message database is there.</summary>
        public bool Exists
        {
            get { return msgDB.Exists; }
        }

        public string MsgDBPath
        {
            get { return msgDB.Path; }
        }

        public string ThreadDBPath
        {
            get { return threadDB.Path; }
        }

        public string ContactPath
        {
            get { return contactPath; }
        }

        /// <summary>
        /// Address of the head image of the account (its own row in the contacts); empty when the
        /// contacts are missing.
        /// </summary>
        public string AccountHeadImage
        {
            get
            {
                if (accountDir.Length == 0 || !File.Exists(contactPath))
                {
                    return string.Empty;
                }
                using (WeChatContactDB contacts = new WeChatContactDB(contactPath))
                {
                    return contacts.GetHeadImage(accountDir);
                }
            }
        }

        private string AccountFile(string relativePath)
        {
            return AppSqliteFile.BackupPath(storage, Domain, UnixPath.Combine("Documents", accountDir, relativePath));
        }

        private static string FindAccountDir(IIOSBackupStorage storage)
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
                    Match match = MsgDBPattern.Match(file.Path ?? string.Empty);
                    if (match.Success && (result.Length == 0 || file.TimeModify > newest))
                    {
                        result = match.Groups[1].Value;
                        newest = file.TimeModify;
                    }
                }
            }
            return result;
        }

        private IEnumerable<string> ChatTables()
        {
            List<string> result = new List<string>();
            using (SQLiteCommand command = msgDB.Command("SELECT name FROM sqlite_master WHERE type = 'table' AND name LIKE 'Chat\\_%' ESCAPE '\\'"))
            using (SQLiteDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    string name = AppSqliteFile.GetString(reader, 0);
                    // Only Chat_<32 hex digits>; the name goes into SQL text, so nothing else may pass.
                    if (Regex.IsMatch(name, "^Chat_[0-9a-fA-F]{32}$"))
                    {
                        result.Add(name);
                    }
                }
            }
            return result;
        }

        private static string ChatTable(string userName)
        {
            return "Chat_" + AppSqliteFile.Md5(userName);
        }

        public int GetChatCount()
        {
            if (threadDB.Exists)
            {
                return (int)threadDB.Scalar("SELECT COUNT(*) FROM SessionAbstract");
            }
            int count = 0;
            foreach (string table in ChatTables())
            {
                count++;
            }
            return count;
        }

        public int GetMsgCount()
        {
            long count = 0;
            foreach (string table in ChatTables())
            {
                count += msgDB.Scalar("SELECT COUNT(*) FROM " + table);
            }
            return (int)count;
        }

        /// <summary>
        /// The chats of the chat list, oldest first, with the text of their last message.
        /// </summary>
        public IEnumerable<BaseWeChatChatRecord> GetThreads()
        {
            List<BaseWeChatChatRecord> result = new List<BaseWeChatChatRecord>();
            if (!threadDB.Exists)
            {
                return result;
            }
            using (SQLiteCommand command = threadDB.Command("SELECT UsrName, CreateTime, UnReadCount FROM SessionAbstract ORDER BY CreateTime"))
            using (SQLiteDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    BaseWeChatChatRecord record = new BaseWeChatChatRecord();
                    record.id = AppSqliteFile.GetString(reader, 0);
                    record.time = AppSqliteFile.FromUnix(AppSqliteFile.GetDouble(reader, 1));
                    record.unreadcount = AppSqliteFile.GetInt(reader, 2);
                    record.numberInfos.Add(new string[] { record.id });
                    result.Add(record);
                }
            }
            foreach (BaseWeChatChatRecord record in result)
            {
                string table = ChatTable(record.id);
                if (msgDB.HasTable(table))
                {
                    using (SQLiteCommand command = msgDB.Command("SELECT Message FROM " + table + " ORDER BY CreateTime DESC LIMIT 1"))
                    {
                        object snippet = command.ExecuteScalar();
                        record.snippet = snippet == null || snippet is DBNull ? string.Empty : Convert.ToString(snippet);
                        // A chat room's received text starts with its sender, which is no part of the text.
                        int split = record.id.EndsWith("@chatroom") ? record.snippet.IndexOf(":\n", StringComparison.Ordinal) : -1;
                        if (split > 0)
                        {
                            record.snippet = record.snippet.Substring(split + 2);
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// The messages of the chat, oldest first. In a chat room a received message starts with
        /// "&lt;sender&gt;:\n", which gives its sender.
        /// </summary>
        public IEnumerable<BaseWeChatMsgRecord> GetItems(WeChatThread thread)
        {
            List<BaseWeChatMsgRecord> result = new List<BaseWeChatMsgRecord>();
            string table = ChatTable(thread.Id);
            if (!msgDB.HasTable(table))
            {
                return result;
            }
            bool chatRoom = thread.Id.EndsWith("@chatroom");
            using (SQLiteCommand command = msgDB.Command("SELECT MesLocalID, MesSvrID, CreateTime, Message, Type, Des FROM " + table + " ORDER BY CreateTime"))
            using (SQLiteDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    BaseWeChatMsgRecord record = new BaseWeChatMsgRecord();
                    record.localid = AppSqliteFile.GetInt(reader, 0);
                    record.serverid = AppSqliteFile.GetLong(reader, 1);
                    record.time = AppSqliteFile.FromUnix(AppSqliteFile.GetDouble(reader, 2));
                    string text = AppSqliteFile.GetString(reader, 3);
                    int type = AppSqliteFile.GetInt(reader, 4);
                    bool received = AppSqliteFile.GetInt(reader, 5) == 1;
                    record.msgType = ToMsgType(type);
                    record.noticeType = type == 10000 ? MsgNoticeType.System : MsgNoticeType.None;
                    if (received)
                    {
                        record.number = thread.Id;
                        int split = chatRoom ? text.IndexOf(":\n", StringComparison.Ordinal) : -1;
                        if (split > 0)
                        {
                            record.number = text.Substring(0, split);
                            text = text.Substring(split + 2);
                        }
                    }
                    else
                    {
                        record.number = string.Empty;
                        record.toNumber = thread.Id;
                    }
                    record.text = text;
                    result.Add(record);
                }
            }
            return result;
        }

        /// <summary>
        /// The media file of a picture, voice or video message (Img, Audio or Video folder of the
        /// account, named after the chat and the local id), with its thumbnail; local files only
        /// when the databases came from a backup.
        /// </summary>
        public IEnumerable<BaseWeChatAttachmentRecord> GetAttachments(WeChatMsgItem item)
        {
            List<BaseWeChatAttachmentRecord> result = new List<BaseWeChatAttachmentRecord>();
            string folder;
            string extension;
            string thumbExtension;
            MediaType mediaType;
            switch (item.MsgType)
            {
                case MsgType.Image:
                    folder = "Img"; extension = ".pic"; thumbExtension = ".pic_thum"; mediaType = MediaType.Image;
                    break;
                case MsgType.Audio:
                    folder = "Audio"; extension = ".aud"; thumbExtension = null; mediaType = MediaType.Audio;
                    break;
                case MsgType.Video:
                    folder = "Video"; extension = ".mp4"; thumbExtension = ".video_thum"; mediaType = MediaType.Video;
                    break;
                default:
                    return result;
            }
            string chatFolder = UnixPath.Combine("Documents", accountDir, folder, AppSqliteFile.Md5(item.Thread.Id));
            BaseWeChatAttachmentRecord record = new BaseWeChatAttachmentRecord();
            record.id = item.LocalId;
            record.mediaType = mediaType;
            record.fileName = item.LocalId + extension;
            record.title = record.fileName;
            record.extension = extension.TrimStart('.');
            record.path = UnixPath.Combine(chatFolder, record.fileName);
            record.previewPath = thumbExtension != null ? UnixPath.Combine(chatFolder, item.LocalId + thumbExtension) : string.Empty;
            record.localpath = AppSqliteFile.BackupPath(storage, Domain, record.path);
            record.localthumb = AppSqliteFile.BackupPath(storage, Domain, record.previewPath);
            result.Add(record);
            return result;
        }

        /// <summary>
        /// Deletes a deleted chat (its chat list row and its messages); otherwise writes its
        /// unread count.
        /// </summary>
        public int UpdateThread(WeChatThread thread)
        {
            if (thread.ItemState == DataItemState.Deleted)
            {
                int count = threadDB.Exists ? threadDB.Execute("DELETE FROM SessionAbstract WHERE UsrName = @p0", thread.Id) : 0;
                string table = ChatTable(thread.Id);
                if (msgDB.HasTable(table))
                {
                    count += msgDB.Execute("DELETE FROM " + table);
                }
                return count;
            }
            return threadDB.Exists ? threadDB.Execute("UPDATE SessionAbstract SET UnReadCount = @p0 WHERE UsrName = @p1", thread.UnReadCount, thread.Id) : 0;
        }

        /// <summary>Deletes every message and chat list row; returns the rows deleted.</summary>
        public int ClearAll()
        {
            int count = 0;
            foreach (string table in ChatTables())
            {
                count += msgDB.Execute("DELETE FROM " + table);
            }
            if (threadDB.Exists)
            {
                count += threadDB.Execute("DELETE FROM SessionAbstract");
            }
            return count;
        }

        /// <summary>Keeps the writes made to both databases.</summary>
        public void Commit()
        {
            if (msgDB.Exists)
            {
                msgDB.Commit();
            }
            if (threadDB.Exists)
            {
                threadDB.Commit();
            }
        }

        /// <summary>
        /// WeChat types: 1 text, 3 picture, 34 voice, 42 card, 43 video, 47 emoji, 48 location,
        /// 49 file or link, 10000 system notice.
        /// </summary>
        private static MsgType ToMsgType(int type)
        {
            switch (type)
            {
                case 3: return MsgType.Image;
                case 34: return MsgType.Audio;
                case 42: return MsgType.Contact;
                case 43: return MsgType.Video;
                case 47: return MsgType.Sticker;
                case 48: return MsgType.Location;
                case 49: return MsgType.File;
                default: return MsgType.Text;
            }
        }

        public void Dispose()
        {
            msgDB.Dispose();
            threadDB.Dispose();
        }
    }
}
