using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Runtime.InteropServices;
using ZALRELIN.Common;
using ZALRELIN.Conversion.Kik;
using ZALRELIN.Device.IOS;
using ZALRELIN.Device.IOS.Line;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Device.IOS.Viber;
using ZALRELIN.Device.IOS.Whatsapp;
using ZALRELIN.Serialization;
using Column = ZALRELIN.Device.Recovery.IOSDBRecover.Column;
using Row = ZALRELIN.Device.Recovery.IOSDBRecover.Row;

namespace ZALRELIN.Device.Recovery
{
    /// <summary>
    /// Recovers chats, messages and calls of the chat apps (Kik, Line, Viber, WhatsApp) from their
    /// databases in a device backup folder (files named by their backup file id, flat or under a
    /// folder named by the id's first two characters). Rows are read like
    /// <see cref="IOSDBRecover"/> reads them: deleted rows from the freed pages of the database
    /// file and from the page images of its write-ahead log (the "-wal" file the backup holds
    /// beside it), live rows through SQLite. Each chat is handed to the callback with the
    /// messages found for it; the pointer members of the items (contacts, attachments) live in
    /// native memory that is freed when the scan returns, so they are read in the callback.
    /// </summary>
    public static unsafe class AppRecover
    {
        /// <summary>
        /// Receives one recovered item, and the scan's progress in percent as <paramref name="percent"/>.
        /// The scan ends with one call whose item is null and whose percent is 100.
        /// </summary>
        public delegate void ScanItemCallBack<T>(T item, int percent);

        /// <summary>Which rows a scan hands out.</summary>
        [Flags]
        public enum ScanType
        {
            /// <summary>The current rows of the tables (their items have Deleted false).</summary>
            Table = 1,
            /// <summary>Deleted rows left on the freed pages of the database file.</summary>
            File = 2,
            /// <summary>Rows on the page images of the write-ahead log that are not current rows.</summary>
            WalFile = 4,
            /// <summary>Every deleted row: freed pages and the log.</summary>
            OnlyDeleted = File | WalFile,
            /// <summary>Carves the whole database (file and log) for deleted rows.</summary>
            CarveDB = File | WalFile,
        }

        /// <summary>The databases to scan, and how.</summary>
        [Flags]
        public enum ScanDBType
        {
            /// <summary>kik.sqlite of the active account (DRKikChat).</summary>
            Kik = 0x1,
            /// <summary>Line.sqlite of the account (DRLineChat).</summary>
            Line = 0x2,
            /// <summary>ChatStorage.sqlite (DRWhatsappChat).</summary>
            Whatsapp = 0x4,
            /// <summary>The conversations and messages of Viber's Contacts.data (DRViberChat).</summary>
            ViberSMS = 0x8,
            /// <summary>The calls of Viber's Contacts.data (DRViberCall).</summary>
            ViberCallLog = 0x10,
            Viber = ViberSMS | ViberCallLog,
            /// <summary>
            /// The current rows are read with the "-wal" companion of the database applied (the
            /// app's own view). Without it they are those of the database file alone, as the
            /// chat loaders read it, and rows only the log holds come out as recovered.
            /// </summary>
            AppSuffix = 0x20,
        }

        private const string KikDomain = "AppDomainGroup-group.com.kik.chat";
        private const string KikAppDomain = "AppDomain-com.kik.chat";
        private const string KikGroupPlist = "Library/Preferences/group.com.kik.chat.plist";
        private const string KikAppPlist = "Library/Preferences/com.kik.chat.plist";
        /// <summary>ZTYPE of a Kik message the account sent.</summary>
        private const long KikOutgoingType = 2;
        private const string LineDomain = "AppDomainGroup-group.com.linecorp.line";
        private const string LineSettings = "Library/Preferences/group.com.linecorp.line.plist";
        private const string ViberDomain = "AppDomainGroup-group.viber.share.container";
        private const string ViberDatabase = "com.viber/database/Contacts.data";
        /// <summary>Domain of Viber's attachment files (Documents/Attachments).</summary>
        private const string ViberAppDomain = "AppDomain-com.viber";
        private const string CameraRollDomain = "CameraRollDomain";
        private const string ViberDevicePrefix = "/var/mobile/";
        private const string WhatsappDomain = "AppDomainGroup-group.net.whatsapp.WhatsApp.shared";
        private const string WhatsappDatabase = "ChatStorage.sqlite";

        /// <summary>
        /// Scans the databases of <paramref name="dbTypes"/> found in the backup folder
        /// <paramref name="rootPath"/> and hands every item of type <typeparamref name="T"/> made
        /// of the rows of <paramref name="scanType"/> to the callback. A database the folder does
        /// not hold is skipped.
        /// </summary>
        public static void Scan<T>(string rootPath, ScanItemCallBack<T> callback, ScanType scanType, ScanDBType dbTypes) where T : class
        {
            if (callback == null)
                throw new ArgumentNullException("callback");
            List<Job> jobs = new List<Job>();
            foreach (Job job in Jobs)
            {
                if ((dbTypes & job.DBType) != 0 && typeof(T).IsAssignableFrom(job.ItemType))
                    jobs.Add(job);
            }
            using (NativeStore store = new NativeStore())
            {
                Context context = new Context(rootPath ?? string.Empty, scanType, (dbTypes & ScanDBType.AppSuffix) != 0, store);
                for (int i = 0; i < jobs.Count; i++)
                {
                    int first = i * 100 / jobs.Count;
                    int span = 100 / jobs.Count;
                    List<object> items = jobs[i].Build(context);
                    for (int k = 0; k < items.Count; k++)
                        callback((T)items[k], first + (k + 1) * span / items.Count);
                }
                callback(null, 100);
            }
        }

        /// <summary>One database of <see cref="ScanDBType"/> and the items made of it.</summary>
        private sealed class Job
        {
            public ScanDBType DBType;
            public Type ItemType;
            public Func<Context, List<object>> Build;

            public Job(ScanDBType dbType, Type itemType, Func<Context, List<object>> build)
            {
                DBType = dbType;
                ItemType = itemType;
                Build = build;
            }
        }

        private static readonly Job[] Jobs =
        {
            new Job(ScanDBType.Kik, typeof(DRKikChat), ScanKik),
            new Job(ScanDBType.Line, typeof(DRLineChat), ScanLine),
            new Job(ScanDBType.Whatsapp, typeof(DRWhatsappChat), ScanWhatsapp),
            new Job(ScanDBType.ViberSMS, typeof(DRViberChat), ScanViberChats),
            new Job(ScanDBType.ViberCallLog, typeof(DRViberCall), ScanViberCalls),
        };

        /// <summary>What one scan reads and where its native memory comes from.</summary>
        private sealed class Context
        {
            public readonly string RootPath;
            public readonly ScanType ScanType;
            public readonly bool ApplyLog;
            public readonly NativeStore Store;

            public Context(string rootPath, ScanType scanType, bool applyLog, NativeStore store)
            {
                RootPath = rootPath;
                ScanType = scanType;
                ApplyLog = applyLog;
                Store = store;
            }

            /// <summary>
            /// The backup copy of a file of the app (domain and path in it); null when the folder
            /// does not hold it.
            /// </summary>
            public string BackupFile(string domain, string relativePath)
            {
                string id = BackupService.GetBackupFileId(domain, relativePath.TrimStart('/'));
                string nested = Path.Combine(RootPath, id.Substring(0, 2), id);
                if (File.Exists(nested))
                    return nested;
                string flat = Path.Combine(RootPath, id);
                return File.Exists(flat) ? flat : null;
            }

            /// <summary>The backup copy of a file as a local path; empty when the folder does not hold it.</summary>
            public string LocalFile(string domain, string relativePath)
            {
                return string.IsNullOrEmpty(relativePath) ? string.Empty : BackupFile(domain, relativePath) ?? string.Empty;
            }

            /// <summary>The database of the app with its log; null when the folder does not hold it.</summary>
            public Database Open(string domain, string relativePath)
            {
                string file = BackupFile(domain, relativePath);
                if (file == null)
                    return null;
                return new Database(file, BackupFile(domain, relativePath + "-wal"), ScanType, ApplyLog);
            }
        }

        /// <summary>
        /// One database: SQLite reads its current rows, the page reader its freed pages and log.
        /// </summary>
        private sealed class Database : IDisposable
        {
            private readonly SQLiteConnection connection;
            private readonly IOSDBRecover.FreePageReader pages;
            private readonly ScanType scanType;
            private readonly string copyFolder;

            /// <summary>
            /// Opens <paramref name="file"/> read-only; with <paramref name="applyLog"/> and a log,
            /// a copy of the two is opened so that SQLite applies the log.
            /// </summary>
            public Database(string file, string walFile, ScanType scanType, bool applyLog)
            {
                this.scanType = scanType;
                pages = new IOSDBRecover.FreePageReader(file, walFile);
                string source = file;
                if (applyLog && walFile != null)
                {
                    copyFolder = Path.Combine(Path.GetTempPath(), "AppRecover-" + Guid.NewGuid().ToString("N"));
                    Directory.CreateDirectory(copyFolder);
                    source = Path.Combine(copyFolder, "app.sqlite");
                    File.Copy(file, source);
                    File.Copy(walFile, source + "-wal");
                }
                SQLiteConnectionStringBuilder builder = new SQLiteConnectionStringBuilder();
                builder.DataSource = source;
                builder.ReadOnly = copyFolder == null;
                connection = new SQLiteConnection(builder.ToString());
                connection.Open();
            }

            /// <summary>The rows of a table the scan type asks for; an empty table when the database has none.</summary>
            public Table Read(string table)
            {
                List<Column> columns = IOSDBRecover.ReadColumns(connection, table);
                if (columns.Count == 0)
                    return new Table(new List<Row>(), new List<Row>(), false);
                List<Row> live = IOSDBRecover.ReadLiveRows(connection, table, columns);
                List<Row> found = new List<Row>();
                if ((scanType & ScanType.File) != 0)
                    found.AddRange(pages.ReadRecords(columns, connection));
                if ((scanType & ScanType.WalFile) != 0)
                    found.AddRange(pages.ReadWalRecords(columns, connection));
                return new Table(live, IOSDBRecover.DropLiveCopies(found, live, columns), (scanType & ScanType.Table) != 0);
            }

            public void Dispose()
            {
                connection.Dispose();
                if (copyFolder != null)
                {
                    try
                    {
                        Directory.Delete(copyFolder, true);
                    }
                    catch (IOException e)
                    {
                        Loger.WriteLine("Remove recovery copy failed: " + copyFolder, e);
                    }
                    catch (UnauthorizedAccessException e)
                    {
                        Loger.WriteLine("Remove recovery copy failed: " + copyFolder, e);
                    }
                }
            }
        }

        /// <summary>
        /// The rows of one table: the current ones and the deleted ones found. Rows are looked up
        /// by rowid (Z_PK) or column value, current rows first.
        /// </summary>
        private sealed class Table
        {
            private readonly List<Row> live;
            private readonly List<Row> deleted;
            private readonly bool handLive;
            private readonly Dictionary<long, Row> byId = new Dictionary<long, Row>();

            public Table(List<Row> live, List<Row> deleted, bool handLive)
            {
                this.live = live;
                this.deleted = deleted;
                this.handLive = handLive;
                foreach (Row row in deleted)
                    byId[row.RowId] = row;
                foreach (Row row in live)
                    byId[row.RowId] = row;
            }

            /// <summary>The rows the scan hands out: the current ones when asked, then the deleted ones.</summary>
            public IEnumerable<Row> Found
            {
                get
                {
                    if (handLive)
                    {
                        foreach (Row row in live)
                            yield return row;
                    }
                    foreach (Row row in deleted)
                        yield return row;
                }
            }

            public Row Get(object rowId)
            {
                Row row;
                return rowId != null && byId.TryGetValue(Convert.ToInt64(rowId), out row) ? row : null;
            }

            /// <summary>The rows whose <paramref name="column"/> holds <paramref name="value"/>, current rows first.</summary>
            public List<Row> FindAll(string column, long value)
            {
                List<Row> rows = new List<Row>();
                foreach (Row row in live)
                {
                    if (row.Get(column) != null && row.Long(column) == value)
                        rows.Add(row);
                }
                foreach (Row row in deleted)
                {
                    if (row.Get(column) != null && row.Long(column) == value)
                        rows.Add(row);
                }
                return rows;
            }
        }

        /// <summary>
        /// Native memory of the items of one scan (contacts, attachments and their texts), freed
        /// together when the scan returns.
        /// </summary>
        private sealed class NativeStore : IDisposable
        {
            private readonly List<IntPtr> blocks = new List<IntPtr>();
            private readonly Dictionary<string, IntPtr> contacts = new Dictionary<string, IntPtr>();

            /// <summary>Zero-terminated UTF-16 copy of the text; zero for null.</summary>
            public IntPtr Text(string value)
            {
                if (value == null)
                    return IntPtr.Zero;
                IntPtr text = Marshal.StringToHGlobalUni(value);
                blocks.Add(text);
                return text;
            }

            public TValue* New<TValue>(TValue value) where TValue : unmanaged
            {
                IntPtr block = Marshal.AllocHGlobal(sizeof(TValue));
                blocks.Add(block);
                TValue* item = (TValue*)block;
                *item = value;
                return item;
            }

            /// <summary>The contact of a number, one per number.</summary>
            public DRChatContact* Contact(string number)
            {
                number = number ?? string.Empty;
                IntPtr contact;
                if (!contacts.TryGetValue(number, out contact))
                {
                    DRChatContact value = new DRChatContact();
                    value.number = Text(number);
                    contact = (IntPtr)New(value);
                    contacts[number] = contact;
                }
                return (DRChatContact*)contact;
            }

            public void Dispose()
            {
                foreach (IntPtr block in blocks)
                    Marshal.FreeHGlobal(block);
                blocks.Clear();
                contacts.Clear();
            }
        }

        private static string Text(Row row, string column)
        {
            return row == null ? string.Empty : row.Text(column) ?? string.Empty;
        }

        private static DateTime FromCoreData(Row row, string column)
        {
            return row.Get(column) == null ? DateTime.MinValue : AppSqliteFile.FromCoreData(row.Double(column));
        }

        /// <summary>
        /// The relative path of the active Kik account's database: the app plist names the last
        /// user, the group plist holds "&lt;key&gt;:username" for it; null when either is missing.
        /// </summary>
        private static string FindKikDatabase(Context context)
        {
            string appPlist = context.BackupFile(KikAppDomain, KikAppPlist);
            string groupPlist = context.BackupFile(KikDomain, KikGroupPlist);
            if (appPlist == null || groupPlist == null)
                return null;
            NSDictionary app = NSDictionary.FromFile(appPlist);
            NSDictionary group = NSDictionary.FromFile(groupPlist);
            string userName = app != null ? app.TryGetString("lastUsedUsername") : null;
            string key;
            if (string.IsNullOrEmpty(userName) || group == null || !group.TryFindKey(userName, out key))
                return null;
            string accountKey = key.RemoveEnd(":username");
            return string.IsNullOrEmpty(accountKey) ? null : UnixPath.Combine("cores", "private", accountKey, "kik.sqlite");
        }

        private static List<object> ScanKik(Context context)
        {
            List<object> result = new List<object>();
            string relativePath = FindKikDatabase(context);
            Database db = relativePath != null ? context.Open(KikDomain, relativePath) : null;
            if (db == null)
                return result;
            string accountFolder = UnixPath.GetDirectoryName(relativePath);
            using (db)
            {
                Table users = db.Read("ZKIKUSER");
                Table chats = db.Read("ZKIKCHAT");
                Table messages = db.Read("ZKIKMESSAGE");
                Table attachments = db.Read("ZKIKATTACHMENT");
                Dictionary<long, DRKikChat> byKey = new Dictionary<long, DRKikChat>();

                foreach (Row row in messages.Found)
                {
                    long user = row.Long("ZUSER");
                    List<Row> chatRows = chats.FindAll("ZUSER", user);
                    DRKikChat chat = GetKikChat(result, byKey, chatRows.Count > 0 ? chatRows[0] : null, user, users);
                    DRKikUser partner = new DRKikUser();
                    partner.Number = Text(users.Get(user), "ZUSERNAME");
                    partner.Name = Text(users.Get(user), "ZDISPLAYNAME");

                    DRKikMessage message = new DRKikMessage();
                    message.RowID = (int)row.RowId;
                    message.Deleted = row.Deleted;
                    message.Body = Text(row, "ZBODY");
                    message.Date = FromCoreData(row, "ZTIMESTAMP");
                    if (row.Long("ZTYPE") == KikOutgoingType)
                        message.ToUser = partner;
                    else
                        message.Number = partner;
                    foreach (Row attachment in attachments.FindAll("ZMESSAGE", row.RowId))
                    {
                        string content = Text(attachment, "ZCONTENT");
                        if (content.Length == 0)
                            continue;
                        DRKikAttachment file = new DRKikAttachment();
                        file.Type = UnixPath.Combine(accountFolder, "attachments", content);
                        file.URL = context.LocalFile(KikDomain, file.Type);
                        message.Attachment = file;
                        message.MsgType = KikContentType(content);
                        break;
                    }
                    chat.Messages.Add(message);
                }
                // Deleted chats of which no message was found still come out, empty.
                foreach (Row row in chats.Found)
                    GetKikChat(result, byKey, row, row.Long("ZUSER"), users);
            }
            FinishChats(result);
            return result;
        }

        /// <summary>
        /// The chat of a partner, made once: keyed by its chat row, or by the negated partner id
        /// when the row is lost.
        /// </summary>
        private static DRKikChat GetKikChat(List<object> result, Dictionary<long, DRKikChat> byKey, Row chatRow, long user, Table users)
        {
            long key = chatRow != null ? chatRow.RowId : -user;
            DRKikChat chat;
            if (!byKey.TryGetValue(key, out chat))
            {
                chat = new DRKikChat();
                chat.ChatSessionID = (int)key;
                chat.Deleted = chatRow == null || chatRow.Deleted;
                chat.UserName = Text(users.Get(user), "ZUSERNAME");
                chat.Snippet = Text(users.Get(user), "ZDISPLAYNAME");
                chat.Date = DateTime.MinValue;
                byKey[key] = chat;
                result.Add(chat);
            }
            return chat;
        }

        /// <summary>Kind of a Kik content file, from the MIME type of its name.</summary>
        private static MESSAGETYPE KikContentType(string content)
        {
            string mimeType = MimeTypes.MimeTypeByFileName(content) ?? string.Empty;
            if (mimeType.StartsWith("image/"))
                return MESSAGETYPE.Photo;
            if (mimeType.StartsWith("video/"))
                return MESSAGETYPE.Video;
            if (mimeType.StartsWith("audio/"))
                return MESSAGETYPE.Audio;
            return default(MESSAGETYPE);
        }

        private static List<object> ScanLine(Context context)
        {
            List<object> result = new List<object>();
            string settings = context.BackupFile(LineDomain, LineSettings);
            NSDictionary root = settings != null ? NSDictionary.FromFile(settings) : null;
            string mid = root != null ? root.TryGetString("mid") : null;
            Database db = string.IsNullOrEmpty(mid) ? null
                : context.Open(LineDomain, UnixPath.Combine("Library/Application Support/PrivateStore", "P_" + mid, "Messages", "Line.sqlite"));
            if (db == null)
                return result;
            using (db)
            {
                Table chats = db.Read("ZCHAT");
                Table messages = db.Read("ZMESSAGE");
                Table users = db.Read("ZUSER");
                Dictionary<long, DRLineChat> byKey = new Dictionary<long, DRLineChat>();

                foreach (Row row in messages.Found)
                {
                    DRLineChat chat = GetLineChat(result, byKey, row.Long("ZCHAT"), chats);
                    DRLineMessage message = new DRLineMessage();
                    message.RowID = (int)row.RowId;
                    message.Deleted = row.Deleted;
                    message.Body = Text(row, "ZTEXT");
                    message.Date = AppSqliteFile.FromUnix(row.Double("ZTIMESTAMP") / 1000);
                    message.ContentType = (int)row.Long("ZCONTENTTYPE");
                    message.ChatMid = chat.Mid;
                    // ZSENDER is empty for a message the account sent.
                    if (row.Get("ZSENDER") != null)
                        message.Number = context.Store.Contact(Text(users.Get(row.Get("ZSENDER")), "ZMID"));
                    chat.Messages.Add(message);
                }
                foreach (Row row in chats.Found)
                    GetLineChat(result, byKey, row.RowId, chats);
            }
            FinishChats(result);
            return result;
        }

        private static DRLineChat GetLineChat(List<object> result, Dictionary<long, DRLineChat> byKey, long key, Table chats)
        {
            DRLineChat chat;
            if (!byKey.TryGetValue(key, out chat))
            {
                Row row = chats.Get(key);
                chat = new DRLineChat();
                chat.ChatSessionID = (int)key;
                chat.Deleted = row == null || row.Deleted;
                chat.Mid = Text(row, "ZMID");
                chat.Snippet = string.Empty;
                chat.Date = DateTime.MinValue;
                byKey[key] = chat;
                result.Add(chat);
            }
            return chat;
        }

        private static List<object> ScanWhatsapp(Context context)
        {
            List<object> result = new List<object>();
            Database db = context.Open(WhatsappDomain, WhatsappDatabase);
            if (db == null)
                return result;
            using (db)
            {
                Table chats = db.Read("ZWACHATSESSION");
                Table messages = db.Read("ZWAMESSAGE");
                Table media = db.Read("ZWAMEDIAITEM");
                Table members = db.Read("ZWAGROUPMEMBER");
                Dictionary<long, DRWhatsappChat> byKey = new Dictionary<long, DRWhatsappChat>();

                foreach (Row row in messages.Found)
                {
                    DRWhatsappChat chat = GetWhatsappChat(result, byKey, row.Long("ZCHATSESSION"), chats);
                    bool fromMe = row.Long("ZISFROMME") != 0;
                    DRWhatsappMessage message = new DRWhatsappMessage();
                    message.RowID = (int)row.RowId;
                    message.Deleted = row.Deleted;
                    // In a group the sender is the group member (ZFROMJID is the group's jid).
                    Row member = members.Get(row.Get("ZGROUPMEMBER"));
                    string from = member != null ? Text(member, "ZMEMBERJID") : Text(row, "ZFROMJID");
                    message.Number = fromMe ? string.Empty : WhatsappMsgDB.JidToNumber(from);
                    message.ToNumber = fromMe ? WhatsappMsgDB.JidToNumber(Text(row, "ZTOJID")) : string.Empty;
                    message.ToName = fromMe ? chat.PartnerName : string.Empty;
                    message.Body = Text(row, "ZTEXT");
                    message.Date = FromCoreData(row, "ZMESSAGEDATE");
                    message.MessageType = (int)row.Long("ZMESSAGETYPE");
                    Row item = media.Get(row.Get("ZMEDIAITEM"));
                    if (item == null)
                    {
                        List<Row> items = media.FindAll("ZMESSAGE", row.RowId);
                        item = items.Count > 0 ? items[0] : null;
                    }
                    if (item != null && Text(item, "ZMEDIALOCALPATH").Length > 0)
                        message.LocationMOVAttach = NewWhatsappAttachment(context, item, message.MessageType);
                    if (string.IsNullOrEmpty(chat.ContactJid))
                        chat.ContactJid = Text(row, fromMe ? "ZTOJID" : "ZFROMJID");
                    chat.Messages.Add(message);
                }
                foreach (Row row in chats.Found)
                    GetWhatsappChat(result, byKey, row.RowId, chats);
            }
            FinishChats(result);
            return result;
        }

        private static DRWhatsappChat GetWhatsappChat(List<object> result, Dictionary<long, DRWhatsappChat> byKey, long key, Table chats)
        {
            DRWhatsappChat chat;
            if (!byKey.TryGetValue(key, out chat))
            {
                Row row = chats.Get(key);
                chat = new DRWhatsappChat();
                chat.ChatSessionID = (int)key;
                chat.Deleted = row == null || row.Deleted;
                chat.ContactJid = Text(row, "ZCONTACTJID");
                chat.PartnerName = Text(row, "ZPARTNERNAME");
                chat.Date = row != null ? FromCoreData(row, "ZLASTMESSAGEDATE") : DateTime.MinValue;
                chat.LastMessageID = row != null ? (int)row.Long("ZLASTMESSAGE") : 0;
                chat.Snippet = Text(row, "ZLASTMESSAGETEXT");
                chat.ContactIdentifier = Text(row, "ZCONTACTIDENTIFIER");
                byKey[key] = chat;
                result.Add(chat);
            }
            return chat;
        }

        /// <summary>A media item of WhatsApp, its files looked up in the WhatsApp group domain.</summary>
        private static DRChatAttachment* NewWhatsappAttachment(Context context, Row item, int messageType)
        {
            string path = Text(item, "ZMEDIALOCALPATH");
            string preview = Text(item, "ZTHUMBNAILLOCALPATH");
            DRChatAttachment attachment = new DRChatAttachment();
            attachment.rowId = (int)item.RowId;
            attachment.path = context.Store.Text(path);
            attachment.title = context.Store.Text(Text(item, "ZTITLE"));
            attachment.mimeType = context.Store.Text(MimeTypes.MimeTypeByFileName(Path.GetFileName(path)));
            attachment.mediaType = WhatsappMsgDB.ToMediaType(messageType);
            attachment.duration = item.Double("ZMOVIEDURATION");
            attachment.previewPath = context.Store.Text(preview);
            attachment.localPath = context.Store.Text(context.LocalFile(WhatsappDomain, WhatsappRelativePath(path)));
            attachment.localThumb = context.Store.Text(context.LocalFile(WhatsappDomain, WhatsappRelativePath(preview)));
            return context.Store.New(attachment);
        }

        /// <summary>Path in the WhatsApp group domain of a media path ("Media/..." lies under "Message/").</summary>
        private static string WhatsappRelativePath(string devicePath)
        {
            string relative = (devicePath ?? string.Empty).TrimStart('/');
            return relative.StartsWith("Media/") ? "Message/" + relative : relative;
        }

        private static List<object> ScanViberChats(Context context)
        {
            List<object> result = new List<object>();
            Database db = context.Open(ViberDomain, ViberDatabase);
            if (db == null)
                return result;
            using (db)
            {
                Table conversations = db.Read("ZCONVERSATION");
                Table messages = db.Read("ZVIBERMESSAGE");
                Table numbers = db.Read("ZPHONENUMBERINDEX");
                Table attachments = db.Read("ZATTACHMENT");
                Dictionary<long, DRViberChat> byKey = new Dictionary<long, DRViberChat>();

                foreach (Row row in messages.Found)
                {
                    DRViberChat chat = GetViberChat(result, byKey, row.Long("ZCONVERSATION"), conversations);
                    string number = Text(numbers.Get(row.Get("ZPHONENUMINDEX")), "ZPHONENUM");
                    DRViberMessage message = new DRViberMessage();
                    message.RowID = (int)row.RowId;
                    message.Deleted = row.Deleted;
                    message.Body = Text(row, "ZTEXT");
                    message.Date = FromCoreData(row, "ZDATE");
                    message.State = Text(row, "ZSTATE");
                    message.AttachmentID = (int)row.Long("ZATTACHMENT");
                    bool incoming = message.State == "received";
                    message.Number = incoming ? context.Store.Contact(number) : null;
                    message.ToNumber = incoming ? string.Empty : number;
                    Row attachment = attachments.Get(row.Get("ZATTACHMENT"));
                    if (attachment != null && Text(attachment, "ZNAME").Length > 0)
                        message.LocationMOVAttach = NewViberAttachment(context, attachment);
                    if (number.Length > 0 && !chat.Numbers.Contains(number))
                        chat.Numbers.Add(number);
                    chat.Messages.Add(message);
                }
                foreach (Row row in conversations.Found)
                    GetViberChat(result, byKey, row.RowId, conversations);
            }
            FinishChats(result);
            return result;
        }

        private static DRViberChat GetViberChat(List<object> result, Dictionary<long, DRViberChat> byKey, long key, Table conversations)
        {
            DRViberChat chat;
            if (!byKey.TryGetValue(key, out chat))
            {
                Row row = conversations.Get(key);
                chat = new DRViberChat();
                chat.ChatSessionID = (int)key;
                chat.Deleted = row == null || row.Deleted;
                chat.Date = row != null ? FromCoreData(row, "ZDATE") : DateTime.MinValue;
                byKey[key] = chat;
                result.Add(chat);
            }
            return chat;
        }

        /// <summary>
        /// An attachment of Viber: a camera roll file keeps its device path ("Media/DCIM/...") in
        /// the camera roll domain, other files lie under Documents/Attachments of the app.
        /// </summary>
        private static DRChatAttachment* NewViberAttachment(Context context, Row row)
        {
            string name = Text(row, "ZNAME");
            if (name.StartsWith(ViberDevicePrefix))
                name = name.Substring(ViberDevicePrefix.Length);
            bool cameraRoll = name.StartsWith("Media/");
            string path = cameraRoll || name.Contains("/") ? name : UnixPath.Combine("Documents/Attachments", name);
            DRChatAttachment attachment = new DRChatAttachment();
            attachment.rowId = (int)row.RowId;
            attachment.path = context.Store.Text(path);
            attachment.title = context.Store.Text(UnixPath.GetFileName(path));
            attachment.mimeType = context.Store.Text(MimeTypes.MimeTypeByFileName(UnixPath.GetFileName(path)));
            attachment.mediaType = ViberDB.ToMediaType(Text(row, "ZTYPE"));
            attachment.localPath = context.Store.Text(context.LocalFile(cameraRoll ? CameraRollDomain : ViberAppDomain, path));
            return context.Store.New(attachment);
        }

        private static List<object> ScanViberCalls(Context context)
        {
            List<object> result = new List<object>();
            Database db = context.Open(ViberDomain, ViberDatabase);
            if (db == null)
                return result;
            using (db)
            {
                Table calls = db.Read("ZRECENT");
                Table numbers = db.Read("ZPHONENUMBERINDEX");
                foreach (Row row in calls.Found)
                {
                    Row number = numbers.Get(row.Get("ZPHONENUMINDEX"));
                    DRViberCall call = new DRViberCall();
                    call.RowID = (int)row.RowId;
                    call.Deleted = row.Deleted;
                    call.Date = FromCoreData(row, "ZDATE");
                    call.Duration = row.Double("ZDURATION");
                    call.CallType = ViberDB.ToCallType(Text(row, "ZCALLTYPE"));
                    call.Contact = number != null ? context.Store.Contact(Text(number, "ZPHONENUM")) : null;
                    result.Add(call);
                }
            }
            return result;
        }

        /// <summary>
        /// Puts the messages of every chat in time order; a chat whose row gives no time takes
        /// that of its newest message, and its text for the snippet.
        /// </summary>
        private static void FinishChats(List<object> chats)
        {
            foreach (object item in chats)
            {
                DRKikChat kik = item as DRKikChat;
                if (kik != null && kik.Messages.Count > 0)
                {
                    kik.Messages.Sort((x, y) => DateTime.Compare(x.Date, y.Date));
                    kik.Date = kik.Messages[kik.Messages.Count - 1].Date;
                    kik.Snippet = kik.Messages[kik.Messages.Count - 1].Body;
                }
                DRLineChat line = item as DRLineChat;
                if (line != null && line.Messages.Count > 0)
                {
                    line.Messages.Sort((x, y) => DateTime.Compare(x.Date, y.Date));
                    line.Date = line.Messages[line.Messages.Count - 1].Date;
                    line.Snippet = line.Messages[line.Messages.Count - 1].Body;
                }
                DRWhatsappChat whatsapp = item as DRWhatsappChat;
                if (whatsapp != null && whatsapp.Messages.Count > 0)
                {
                    whatsapp.Messages.Sort((x, y) => DateTime.Compare(x.Date, y.Date));
                    if (whatsapp.Date == DateTime.MinValue)
                        whatsapp.Date = whatsapp.Messages[whatsapp.Messages.Count - 1].Date;
                    if (string.IsNullOrEmpty(whatsapp.Snippet))
                        whatsapp.Snippet = whatsapp.Messages[whatsapp.Messages.Count - 1].Body;
                }
                DRViberChat viber = item as DRViberChat;
                if (viber != null && viber.Messages.Count > 0)
                {
                    viber.Messages.Sort((x, y) => DateTime.Compare(x.Date, y.Date));
                    if (viber.Date == DateTime.MinValue)
                        viber.Date = viber.Messages[viber.Messages.Count - 1].Date;
                    viber.Snippet = viber.Messages[viber.Messages.Count - 1].Body;
                }
            }
        }
    }
}
