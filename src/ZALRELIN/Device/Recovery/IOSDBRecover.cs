using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Reflection;
using System.Text;

namespace ZALRELIN.Device.Recovery
{
    /// <summary>
    /// Recovers rows of the device's own databases (sms.db, AddressBook.sqlitedb, the call history,
    /// notes, Calendar.sqlitedb, Safari's Bookmarks.db and History.db, voicemail.db) from a folder
    /// that holds a copy of them. Deleted rows are read from the database file's freelist pages: a
    /// page SQLite freed keeps the table-leaf cells it held, and a cell whose record has the shape
    /// of the asked table (column count and column affinities) is a row of that table. Live rows
    /// are read through SQLite. Each row is handed to the callback as a new T whose properties (or
    /// fields) are named like the members of the Device.Recovery DR* classes; members T lacks are
    /// skipped.
    /// </summary>
    public static class IOSDBRecover
    {
        /// <summary>
        /// Receives one recovered row, and the scan's progress in percent as <paramref name="index"/>.
        /// The scan ends with one call whose item is null and whose index is 100.
        /// </summary>
        public delegate void ScanItemCallBack<T>(T item, int index);

        /// <summary>
        /// Which rows a scan hands out. Deleted rows come from the freelist pages (their item's
        /// Deleted is true); Live rows are the table's current rows. The other names are the ones
        /// the callers use for the same two kinds.
        /// </summary>
        [Flags]
        public enum ScanType
        {
            Deleted = 1,
            Live = 2,
            OnlyDeleted = Deleted,
            DeleteOnly = Deleted,
            Lost = Deleted,
            UnallocAndFreeSpace = Deleted,
            Include = Deleted | Live,
            InnerDB = Deleted | Live,
            USE_BASE = Deleted | Live,
        }

        /// <summary>
        /// The databases (and tables) to scan; several may be asked at once.
        /// </summary>
        [Flags]
        public enum ScanDBType
        {
            /// <summary>sms.db, table message (DRMessage).</summary>
            SMS = 0x1,
            /// <summary>AddressBook.sqlitedb, table ABPerson (DRContact).</summary>
            AddressBook = 0x2,
            /// <summary>CallHistory.storedata (ZCALLRECORD) or call_history.db (call) (DRCallHistory).</summary>
            Calllog = 0x4,
            /// <summary>notes.sqlite (ZNOTE) or NoteStore.sqlite (ZICCLOUDSYNCINGOBJECT) (DRNoteItem).</summary>
            Notes = 0x8,
            /// <summary>Calendar.sqlitedb, the events of CalendarItem (DRCalendarEvent).</summary>
            Calendar = 0x10,
            /// <summary>Calendar.sqlitedb, the reminders of CalendarItem (entity_type 3) (DRCalendarEvent).</summary>
            CalendarEvents = 0x20,
            /// <summary>Bookmarks.db, table bookmarks (DRSafariItem).</summary>
            Safari = 0x40,
            /// <summary>Bookmarks.db, table bookmarks (DRSafariItem).</summary>
            BookMark = 0x80,
            /// <summary>History.db, table history_items (DRSafariItem).</summary>
            URL = 0x100,
            /// <summary>voicemail.db, table voicemail (DRVoicemail).</summary>
            VoiceMail = 0x200,
        }

        /// <summary>
        /// Scans the databases of <paramref name="dbTypes"/> found in the folder <paramref name="path"/>
        /// and hands every row of the kinds in <paramref name="scanType"/> to the callback. A database
        /// that is not in the folder is skipped.
        /// </summary>
        public static void Scan<T>(string path, ScanItemCallBack<T> callback, ScanType scanType, ScanDBType dbTypes) where T : class, new()
        {
            if (callback == null)
                throw new ArgumentNullException("callback");
            List<KeyValuePair<TableSpec, string>> work = new List<KeyValuePair<TableSpec, string>>();
            foreach (TableSpec spec in Specs)
            {
                if ((dbTypes & spec.DBType) == 0)
                    continue;
                string file = Path.Combine(path ?? string.Empty, spec.File);
                if (File.Exists(file) && !work.Exists(w => w.Value == file && w.Key.Table == spec.Table))
                    work.Add(new KeyValuePair<TableSpec, string>(spec, file));
            }
            for (int i = 0; i < work.Count; i++)
            {
                int first = i * 100 / work.Count;
                int span = 100 / work.Count;
                ScanTable<T>(work[i].Value, work[i].Key, scanType, (item, percent) => callback(item, first + percent * span / 100));
            }
            callback(null, 100);
        }

        private static void ScanTable<T>(string file, TableSpec spec, ScanType scanType, ScanItemCallBack<T> callback) where T : class, new()
        {
            SQLiteConnectionStringBuilder builder = new SQLiteConnectionStringBuilder();
            builder.DataSource = file;
            builder.ReadOnly = true;
            using (SQLiteConnection connection = new SQLiteConnection(builder.ToString()))
            {
                connection.Open();
                List<Column> columns = ReadColumns(connection, spec.Table);
                if (columns.Count == 0)
                    return;
                // The live rows, by rowid, so that a freed page holding a copy of a live row (a page
                // emptied by a split or a move) does not bring it back as deleted.
                Dictionary<long, string> liveKeys = new Dictionary<long, string>();
                List<Row> liveRows = new List<Row>();
                using (SQLiteCommand command = new SQLiteCommand("select rowid, * from [" + spec.Table + "]", connection))
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        Row row = new Row(connection, Convert.ToInt64(reader.GetValue(0)), false);
                        for (int i = 0; i < columns.Count && i + 1 < reader.FieldCount; i++)
                            row.Values[columns[i].Name] = reader.IsDBNull(i + 1) ? null : reader.GetValue(i + 1);
                        liveKeys[row.RowId] = row.Key(columns);
                        liveRows.Add(row);
                    }
                }

                List<Row> deletedRows = new List<Row>();
                if ((scanType & ScanType.Deleted) != 0)
                {
                    HashSet<string> seen = new HashSet<string>();
                    foreach (Row row in new FreePageReader(file).ReadRecords(columns, connection))
                    {
                        string key = row.Key(columns);
                        string liveKey;
                        if (liveKeys.TryGetValue(row.RowId, out liveKey) && liveKey == key)
                            continue;
                        if (seen.Add(row.RowId + "|" + key))
                            deletedRows.Add(row);
                    }
                }

                List<Row> rows = new List<Row>();
                if ((scanType & ScanType.Live) != 0)
                    rows.AddRange(liveRows);
                rows.AddRange(deletedRows);
                for (int i = 0; i < rows.Count; i++)
                {
                    if (spec.Filter != null && !spec.Filter(rows[i]))
                        continue;
                    callback(spec.Build<T>(rows[i]), (i + 1) * 100 / rows.Count);
                }
            }
        }

        private static List<Column> ReadColumns(SQLiteConnection connection, string table)
        {
            List<Column> columns = new List<Column>();
            using (SQLiteCommand command = new SQLiteCommand("pragma table_info([" + table + "])", connection))
            using (SQLiteDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    Column column = new Column();
                    column.Name = Convert.ToString(reader["name"]);
                    column.Type = (Convert.ToString(reader["type"]) ?? string.Empty).ToUpperInvariant();
                    column.PrimaryKey = Convert.ToInt32(reader["pk"]) != 0;
                    columns.Add(column);
                }
            }
            // A lone INTEGER PRIMARY KEY is the rowid: its record value is stored as NULL.
            List<Column> keys = columns.FindAll(c => c.PrimaryKey);
            if (keys.Count == 1 && keys[0].Type == "INTEGER")
                keys[0].IsRowId = true;
            return columns;
        }

        /// <summary>A column of the scanned table, in record order.</summary>
        private sealed class Column
        {
            public string Name;
            public string Type;
            public bool PrimaryKey;
            public bool IsRowId;

            /// <summary>
            /// Whether a stored value fits the column's affinity: an integer or real column holds no
            /// text or blob, a text column no number (SQLite converts them on insert).
            /// </summary>
            public bool Accepts(object value)
            {
                if (value == null)
                    return true;
                bool number = value is long || value is double;
                if (Type.Contains("INT") || Type.Contains("REAL") || Type.Contains("FLOA") || Type.Contains("DOUB"))
                    return number;
                if (Type.Contains("CHAR") || Type.Contains("CLOB") || Type.Contains("TEXT"))
                    return !number;
                return true;
            }
        }

        /// <summary>One row: its rowid, its values by column name, and whether it was deleted.</summary>
        private sealed class Row
        {
            private readonly SQLiteConnection connection;

            public Row(SQLiteConnection connection, long rowId, bool deleted)
            {
                this.connection = connection;
                RowId = rowId;
                Deleted = deleted;
                Values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            }

            public long RowId { get; private set; }
            public bool Deleted { get; private set; }
            public Dictionary<string, object> Values { get; private set; }

            public bool Has(string column)
            {
                return Values.ContainsKey(column);
            }

            public object Get(string column)
            {
                object value;
                return Values.TryGetValue(column, out value) ? value : null;
            }

            public string Text(string column)
            {
                object value = Get(column);
                byte[] bytes = value as byte[];
                return bytes != null ? Encoding.UTF8.GetString(bytes) : (value == null ? null : Convert.ToString(value));
            }

            public long Long(string column)
            {
                object value = Get(column);
                try
                {
                    return value == null ? 0L : Convert.ToInt64(value);
                }
                catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
                {
                    return 0L;
                }
            }

            public double Double(string column)
            {
                object value = Get(column);
                try
                {
                    return value == null ? 0d : Convert.ToDouble(value);
                }
                catch (Exception e) when (e is FormatException || e is InvalidCastException)
                {
                    return 0d;
                }
            }

            /// <summary>A value of another live table: the first column of <paramref name="sql"/> with @k bound to <paramref name="key"/>.</summary>
            public object Lookup(string sql, object key)
            {
                if (key == null)
                    return null;
                try
                {
                    using (SQLiteCommand command = new SQLiteCommand(sql, connection))
                    {
                        command.Parameters.AddWithValue("@k", key);
                        object value = command.ExecuteScalar();
                        return value is DBNull ? null : value;
                    }
                }
                catch (SQLiteException)
                {
                    // The table of the lookup is not in this version of the database.
                    return null;
                }
            }

            /// <summary>The row's values as one string, to compare rows.</summary>
            public string Key(List<Column> columns)
            {
                StringBuilder key = new StringBuilder();
                foreach (Column column in columns)
                {
                    object value = Get(column.Name);
                    byte[] bytes = value as byte[];
                    key.Append(bytes != null ? Convert.ToBase64String(bytes) : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
                    key.Append('\u0001');
                }
                return key.ToString();
            }
        }

        /// <summary>
        /// A table of one database and how its rows fill the members of the item handed out.
        /// </summary>
        private sealed class TableSpec
        {
            public ScanDBType DBType;
            public string File;
            public string Table;
            public Func<Row, bool> Filter;
            public List<KeyValuePair<string, Func<Row, object>>> Members = new List<KeyValuePair<string, Func<Row, object>>>();

            public TableSpec(ScanDBType dbType, string file, string table)
            {
                DBType = dbType;
                File = file;
                Table = table;
                Member("Deleted", r => r.Deleted);
            }

            public TableSpec Member(string name, Func<Row, object> value)
            {
                Members.Add(new KeyValuePair<string, Func<Row, object>>(name, value));
                return this;
            }

            public T Build<T>(Row row) where T : new()
            {
                T item = new T();
                foreach (KeyValuePair<string, Func<Row, object>> member in Members)
                    SetMember(item, member.Key, member.Value(row));
                return item;
            }

            private static void SetMember(object item, string name, object value)
            {
                PropertyInfo property = item.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
                FieldInfo field = property == null ? item.GetType().GetField(name, BindingFlags.Public | BindingFlags.Instance) : null;
                Type type = property != null && property.CanWrite ? property.PropertyType : (field != null ? field.FieldType : null);
                if (type == null || value == null)
                    return;
                object converted = ConvertTo(value, type);
                if (converted == null)
                    return;
                if (property != null)
                    property.SetValue(item, converted, null);
                else
                    field.SetValue(item, converted);
            }

            private static object ConvertTo(object value, Type type)
            {
                Type target = Nullable.GetUnderlyingType(type) ?? type;
                if (target.IsInstanceOfType(value))
                    return value;
                try
                {
                    if (target.IsEnum)
                        return Enum.ToObject(target, Convert.ToInt64(value));
                    if (target == typeof(DateTime))
                        return value is long || value is double ? (object)DateTimeUtils.DateTimeFrom2001(Convert.ToDouble(value)) : null;
                    if (target == typeof(string))
                        return value is byte[] ? Encoding.UTF8.GetString((byte[])value) : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
                    return Convert.ChangeType(value, target, System.Globalization.CultureInfo.InvariantCulture);
                }
                catch (FormatException)
                {
                    return null;
                }
                catch (InvalidCastException)
                {
                    return null;
                }
                catch (OverflowException)
                {
                    return null;
                }
            }
        }

        private static readonly List<TableSpec> Specs = BuildSpecs();

        private static List<TableSpec> BuildSpecs()
        {
            List<TableSpec> specs = new List<TableSpec>();

            // sms.db: iOS 6 and later keep the address in handle and the thread in chat_*_join;
            // iOS 5 keeps address, group_id, flags (bit 0: sent) and 1970-based dates in message.
            specs.Add(new TableSpec(ScanDBType.SMS, "sms.db", "message")
                .Member("RowId", r => r.RowId)
                .Member("GroupId", r => r.Has("group_id") ? r.Get("group_id")
                    : r.Lookup("select chat_id from chat_message_join where message_id = @k", r.RowId)
                      ?? r.Lookup("select chat_id from chat_handle_join where handle_id = @k", r.Get("handle_id")))
                .Member("Address", r => r.Has("handle_id") ? r.Lookup("select id from handle where ROWID = @k", r.Get("handle_id")) : r.Text("address"))
                .Member("Text", r => r.Text("text"))
                .Member("Subject", r => r.Text("subject"))
                .Member("Date", r => r.Has("handle_id") ? DateTimeUtils.DateTimeFrom2001(r.Long("date")) : DateTimeUtils.DateTimeFrom1970(r.Long("date")))
                .Member("IsFromMe", r => r.Has("is_from_me") ? r.Long("is_from_me") != 0 : (r.Long("flags") & 1) != 0)
                .Member("IsRead", r => r.Has("is_read") ? r.Long("is_read") != 0 : r.Long("read") != 0)
                .Member("IsMadrid", r => r.Has("service") ? r.Text("service") == "iMessage" : r.Long("is_madrid") != 0));

            specs.Add(new TableSpec(ScanDBType.AddressBook, "AddressBook.sqlitedb", "ABPerson")
                .Member("RowID", r => r.RowId)
                .Member("FirstName", r => r.Text("First"))
                .Member("LastName", r => r.Text("Last"))
                .Member("MidddleName", r => r.Text("Middle"))
                .Member("FirstPhonetic", r => r.Text("FirstPhonetic"))
                .Member("LastPhonetic", r => r.Text("LastPhonetic"))
                .Member("PrefixName", r => r.Text("Prefix"))
                .Member("SuffixName", r => r.Text("Suffix"))
                .Member("Nickname", r => r.Text("Nickname"))
                .Member("JobTitle", r => r.Text("JobTitle"))
                .Member("Department", r => r.Text("Department"))
                .Member("Company", r => r.Text("Organization"))
                .Member("Note", r => r.Text("Note"))
                .Member("Birthday", r => r.Get("Birthday"))
                .Member("CreationDate", r => r.Get("CreationDate"))
                .Member("ModificationDate", r => r.Get("ModificationDate")));

            // CallHistory.storedata (iOS 8 and later): 2001-based dates; call_history.db: 1970-based,
            // bit 0 of flags marks an outgoing call and an incoming call of no duration was missed.
            specs.Add(new TableSpec(ScanDBType.Calllog, "CallHistory.storedata", "ZCALLRECORD")
                .Member("RowID", r => r.RowId)
                .Member("Address", r => r.Text("ZADDRESS"))
                .Member("Date", r => DateTimeUtils.DateTimeFrom2001(r.Double("ZDATE")))
                .Member("Duration", r => r.Double("ZDURATION"))
                .Member("CallType", r => r.Long("ZORIGINATED") != 0 ? CallType.Outgoing : (r.Long("ZANSWERED") != 0 ? CallType.Incoming : CallType.Missed)));
            specs.Add(new TableSpec(ScanDBType.Calllog, "call_history.db", "call")
                .Member("RowID", r => r.RowId)
                .Member("Address", r => r.Text("address"))
                .Member("Date", r => DateTimeUtils.DateTimeFrom1970(r.Long("date")))
                .Member("Duration", r => r.Double("duration"))
                .Member("CallType", r => (r.Long("flags") & 1) != 0 ? CallType.Outgoing : (r.Long("duration") > 0 ? CallType.Incoming : CallType.Missed)));

            specs.Add(new TableSpec(ScanDBType.Notes, "notes.sqlite", "ZNOTE")
                .Member("RowID", r => r.RowId)
                .Member("Title", r => r.Text("ZTITLE"))
                .Member("Note", r => r.Lookup("select ZCONTENT from ZNOTEBODY where ZOWNER = @k", r.RowId) ?? r.Text("ZSUMMARY"))
                .Member("Folder", r => r.Lookup("select ZNAME from ZSTORE where Z_PK = @k", r.Get("ZSTORE")))
                .Member("CreateDate", r => DateTimeUtils.DateTimeFrom2001(r.Double("ZCREATIONDATE")))
                .Member("ModifyDate", r => DateTimeUtils.DateTimeFrom2001(r.Double("ZMODIFICATIONDATE"))));
            specs.Add(new TableSpec(ScanDBType.Notes, "NoteStore.sqlite", "ZICCLOUDSYNCINGOBJECT")
                .Member("RowID", r => r.RowId)
                .Member("Title", r => r.Text("ZTITLE1"))
                .Member("Note", r => r.Text("ZSNIPPET"))
                .Member("Folder", r => r.Lookup("select ZTITLE2 from ZICCLOUDSYNCINGOBJECT where Z_PK = @k", r.Get("ZFOLDER")))
                .Member("CreateDate", r => DateTimeUtils.DateTimeFrom2001(r.Double("ZCREATIONDATE1")))
                .Member("ModifyDate", r => DateTimeUtils.DateTimeFrom2001(r.Double("ZMODIFICATIONDATE1"))));
            // NoteStore.sqlite keeps folders and attachments in the same table: a note has a title.
            specs[specs.Count - 1].Filter = r => r.Get("ZTITLE1") != null;

            foreach (ScanDBType calendarType in new ScanDBType[] { ScanDBType.Calendar, ScanDBType.CalendarEvents })
            {
                TableSpec spec = new TableSpec(calendarType, "Calendar.sqlitedb", "CalendarItem")
                    .Member("RowID", r => r.RowId)
                    .Member("CalendarId", r => r.Get("calendar_id"))
                    .Member("CalendarName", r => r.Lookup("select title from Calendar where ROWID = @k", r.Get("calendar_id")))
                    .Member("Title", r => r.Text("summary"))
                    .Member("Description", r => r.Text("description"))
                    .Member("Location", r => r.Lookup("select title from Location where ROWID = @k", r.Get("location_id")))
                    .Member("AllDay", r => r.Long("all_day") != 0)
                    .Member("StartTime", r => DateTimeUtils.DateTimeFrom2001(r.Double("start_date")))
                    .Member("EndTime", r => DateTimeUtils.DateTimeFrom2001(r.Double("end_date")))
                    .Member("DueTime", r => DateTimeUtils.DateTimeFrom2001(r.Double("due_date")))
                    .Member("Priority", r => r.Get("priority"));
                // entity_type 3 is a reminder; every other item is an event.
                if (calendarType == ScanDBType.Calendar)
                    spec.Filter = r => r.Long("entity_type") != 3;
                else
                    spec.Filter = r => r.Long("entity_type") == 3;
                specs.Add(spec);
            }

            foreach (ScanDBType bookmarkType in new ScanDBType[] { ScanDBType.Safari, ScanDBType.BookMark })
            {
                specs.Add(new TableSpec(bookmarkType, "Bookmarks.db", "bookmarks")
                    .Member("RowID", r => r.RowId)
                    .Member("Title", r => r.Text("title"))
                    .Member("Url", r => r.Text("url"))
                    .Member("ParentId", r => r.Get("parent"))
                    .Member("Type", r => r.Long("type") == 1 ? BookmarkType.BookmarkDir : BookmarkType.Bookmark));
            }

            specs.Add(new TableSpec(ScanDBType.URL, "History.db", "history_items")
                .Member("RowID", r => r.RowId)
                .Member("Url", r => r.Text("url"))
                .Member("VisitCount", r => r.Get("visit_count"))
                .Member("Title", r => r.Lookup("select title from history_visits where history_item = @k order by visit_time desc limit 1", r.RowId))
                .Member("VisitTime", r => r.Lookup("select max(visit_time) from history_visits where history_item = @k", r.RowId)));

            specs.Add(new TableSpec(ScanDBType.VoiceMail, "voicemail.db", "voicemail")
                .Member("RowId", r => r.RowId)
                .Member("RemoteUid", r => r.Get("remote_uid"))
                .Member("Sender", r => r.Text("sender"))
                .Member("Date", r => DateTimeUtils.DateTimeFrom1970(r.Long("date")))
                .Member("Duration", r => r.Double("duration")));
            return specs;
        }

        /// <summary>
        /// Reads the table-leaf cells left on the freelist pages of an SQLite database file.
        /// </summary>
        private sealed class FreePageReader
        {
            private readonly byte[] data;
            private readonly int pageSize;
            private readonly int usableSize;
            private readonly Encoding encoding;

            public FreePageReader(string file)
            {
                using (FileStream stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    data = new byte[stream.Length];
                    int read = 0;
                    while (read < data.Length)
                    {
                        int n = stream.Read(data, read, data.Length - read);
                        if (n <= 0)
                            break;
                        read += n;
                    }
                }
                if (data.Length < 100 || Encoding.ASCII.GetString(data, 0, 15) != "SQLite format 3")
                    throw new InvalidDataException("Not an SQLite database: " + file);
                int size = (data[16] << 8) | data[17];
                pageSize = size == 1 ? 65536 : size;
                usableSize = pageSize - data[20];
                uint textEncoding = ReadUInt32(56);
                encoding = textEncoding == 2 ? Encoding.Unicode : (textEncoding == 3 ? Encoding.BigEndianUnicode : Encoding.UTF8);
            }

            private int PageCount
            {
                get { return data.Length / pageSize; }
            }

            private uint ReadUInt32(int offset)
            {
                return (uint)((data[offset] << 24) | (data[offset + 1] << 16) | (data[offset + 2] << 8) | data[offset + 3]);
            }

            private int PageOffset(uint page)
            {
                return (int)((page - 1) * (long)pageSize);
            }

            /// <summary>The leaf pages of the freelist (header offset 32: first trunk page).</summary>
            private List<uint> FreeLeafPages()
            {
                List<uint> leaves = new List<uint>();
                uint trunk = ReadUInt32(32);
                HashSet<uint> visited = new HashSet<uint>();
                while (trunk != 0 && trunk <= PageCount && visited.Add(trunk))
                {
                    int offset = PageOffset(trunk);
                    uint count = ReadUInt32(offset + 4);
                    for (uint i = 0; i < count && 8 + 4 * i + 4 <= usableSize; i++)
                    {
                        uint leaf = ReadUInt32(offset + 8 + (int)(4 * i));
                        if (leaf != 0 && leaf <= PageCount)
                            leaves.Add(leaf);
                    }
                    trunk = ReadUInt32(offset);
                }
                return leaves;
            }

            public List<Row> ReadRecords(List<Column> columns, SQLiteConnection connection)
            {
                List<Row> rows = new List<Row>();
                foreach (uint page in FreeLeafPages())
                {
                    int offset = PageOffset(page);
                    // 0x0D: the page was a table b-tree leaf page when it was freed.
                    if (data[offset] != 0x0D)
                        continue;
                    int cellCount = (data[offset + 3] << 8) | data[offset + 4];
                    for (int i = 0; i < cellCount && 8 + 2 * i + 2 <= usableSize; i++)
                    {
                        int cell = (data[offset + 8 + 2 * i] << 8) | data[offset + 9 + 2 * i];
                        if (cell < 8 || cell >= usableSize)
                            continue;
                        Row row = ReadCell(offset, offset + cell, columns, connection);
                        if (row != null)
                            rows.Add(row);
                    }
                }
                return rows;
            }

            private Row ReadCell(int pageOffset, int position, List<Column> columns, SQLiteConnection connection)
            {
                int end = pageOffset + usableSize;
                long payloadSize, rowId;
                if (!ReadVarint(ref position, end, out payloadSize) || !ReadVarint(ref position, end, out rowId))
                    return null;
                if (payloadSize <= 0 || payloadSize > data.Length)
                    return null;
                byte[] payload = ReadPayload(position, end, (int)payloadSize);
                if (payload == null)
                    return null;
                List<object> values = DecodeRecord(payload);
                if (values == null || values.Count != columns.Count)
                    return null;
                Row row = new Row(connection, rowId, true);
                for (int i = 0; i < columns.Count; i++)
                {
                    object value = values[i];
                    if (columns[i].IsRowId && value == null)
                        value = rowId;
                    if (!columns[i].Accepts(value))
                        return null;
                    row.Values[columns[i].Name] = value;
                }
                return row;
            }

            /// <summary>The cell's payload: its local part, then the chain of overflow pages.</summary>
            private byte[] ReadPayload(int position, int end, int size)
            {
                int maxLocal = usableSize - 35;
                int local = size;
                if (size > maxLocal)
                {
                    int minLocal = ((usableSize - 12) * 32 / 255) - 23;
                    int k = minLocal + ((size - minLocal) % (usableSize - 4));
                    local = k <= maxLocal ? k : minLocal;
                }
                if (position + local > end)
                    return null;
                byte[] payload = new byte[size];
                Buffer.BlockCopy(data, position, payload, 0, local);
                int copied = local;
                if (copied < size)
                {
                    if (position + local + 4 > end)
                        return null;
                    uint overflow = ReadUInt32(position + local);
                    HashSet<uint> visited = new HashSet<uint>();
                    while (copied < size)
                    {
                        if (overflow == 0 || overflow > PageCount || !visited.Add(overflow))
                            return null;
                        int offset = PageOffset(overflow);
                        int chunk = Math.Min(size - copied, usableSize - 4);
                        Buffer.BlockCopy(data, offset + 4, payload, copied, chunk);
                        copied += chunk;
                        overflow = ReadUInt32(offset);
                    }
                }
                return payload;
            }

            /// <summary>The values of a record (header of serial types, then the body), or null if it is not one.</summary>
            private List<object> DecodeRecord(byte[] payload)
            {
                int position = 0;
                long headerSize;
                if (!ReadVarint(payload, ref position, payload.Length, out headerSize) || headerSize < 1 || headerSize > payload.Length)
                    return null;
                List<long> types = new List<long>();
                while (position < headerSize)
                {
                    long type;
                    if (!ReadVarint(payload, ref position, (int)headerSize, out type) || type == 10 || type == 11)
                        return null;
                    types.Add(type);
                }
                List<object> values = new List<object>();
                int body = (int)headerSize;
                foreach (long type in types)
                {
                    int length = type >= 12 ? (int)((type - 12) / 2) : IntegerLengths[type];
                    if (body + length > payload.Length)
                        return null;
                    if (type == 0)
                        values.Add(null);
                    else if (type == 8 || type == 9)
                        values.Add(type == 8 ? 0L : 1L);
                    else if (type == 7)
                        values.Add(BitConverter.Int64BitsToDouble(ReadInteger(payload, body, 8)));
                    else if (type < 7)
                        values.Add(ReadInteger(payload, body, length));
                    else if (type % 2 == 0)
                    {
                        byte[] blob = new byte[length];
                        Buffer.BlockCopy(payload, body, blob, 0, length);
                        values.Add(blob);
                    }
                    else
                        values.Add(encoding.GetString(payload, body, length));
                    body += length;
                }
                return body == payload.Length ? values : null;
            }

            /// <summary>Byte lengths of the serial types 0 to 11.</summary>
            private static readonly int[] IntegerLengths = { 0, 1, 2, 3, 4, 6, 8, 8, 0, 0, 0, 0 };

            private static long ReadInteger(byte[] buffer, int offset, int length)
            {
                long value = (sbyte)buffer[offset];
                for (int i = 1; i < length; i++)
                    value = (value << 8) | buffer[offset + i];
                return value;
            }

            private bool ReadVarint(ref int position, int end, out long value)
            {
                return ReadVarint(data, ref position, end, out value);
            }

            private static bool ReadVarint(byte[] buffer, ref int position, int end, out long value)
            {
                value = 0;
                for (int i = 0; i < 9; i++)
                {
                    if (position >= end || position >= buffer.Length)
                        return false;
                    byte b = buffer[position++];
                    if (i == 8)
                    {
                        value = (value << 8) | b;
                        return true;
                    }
                    value = (value << 7) | (long)(b & 0x7F);
                    if ((b & 0x80) == 0)
                        return true;
                }
                return true;
            }
        }
    }
}
