using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;

namespace ZALRELIN.Device.Recovery
{
    /// <summary>
    /// Recovers rows of the device's own databases (sms.db, AddressBook.sqlitedb, the call history,
    /// notes, Calendar.sqlitedb, Safari's Bookmarks.db and History.db, voicemail.db) from a folder
    /// that holds a copy of them, under their names or their backup file ids. Deleted rows are read
    /// from the database file's freelist pages, which keep the table-leaf cells they held, from the
    /// free space of its table-leaf pages, where a deleted row's cell stays, and from the frames of
    /// a "-wal" log beside it: a cell whose record has the shape of the asked table (column count
    /// and column affinities) is a row of that table. Live rows are read through SQLite. Each row
    /// is handed to the callback as a new T whose properties (or fields) are named like the
    /// members of the Device.Recovery DR* classes; members T lacks are skipped.
    /// </summary>
    public static class IOSDBRecover
    {
        /// <summary>
        /// Receives one recovered row, and the scan's progress in percent as <paramref name="index"/>.
        /// The scan ends with one call whose item is null and whose index is 100.
        /// </summary>
        public delegate void ScanItemCallBack<T>(T item, int index);

        /// <summary>
        /// Which rows a scan hands out. Deleted rows come from the freed space (their item's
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
                string file = FindDatabase(path ?? string.Empty, spec.File);
                if (file != null && !work.Exists(w => w.Value == file && w.Key.Table == spec.Table))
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

        /// <summary>
        /// Where each database lives on the device (backup domain, relative path); a pulled copy
        /// is named by its backup file id, the SHA-1 of "domain-relativePath".
        /// </summary>
        private static readonly Dictionary<string, string[]> DevicePaths = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase)
        {
            { "sms.db", new[] { "HomeDomain-Library/SMS/sms.db" } },
            { "AddressBook.sqlitedb", new[] { "HomeDomain-Library/AddressBook/AddressBook.sqlitedb" } },
            { "AddressBookImages.sqlitedb", new[] { "HomeDomain-Library/AddressBook/AddressBookImages.sqlitedb" } },
            { "CallHistory.storedata", new[] { "HomeDomain-Library/CallHistoryDB/CallHistory.storedata" } },
            { "call_history.db", new[] { "WirelessDomain-Library/CallHistory/call_history.db" } },
            { "notes.sqlite", new[] { "HomeDomain-Library/Notes/notes.sqlite" } },
            { "NoteStore.sqlite", new[] { "AppDomainGroup-group.com.apple.notes-NoteStore.sqlite" } },
            { "Calendar.sqlitedb", new[] { "HomeDomain-Library/Calendar/Calendar.sqlitedb" } },
            { "Bookmarks.db", new[] { "HomeDomain-Library/Safari/Bookmarks.db" } },
            { "History.db", new[] { "AppDomain-com.apple.mobilesafari-Library/Safari/History.db", "HomeDomain-Library/Safari/History.db" } },
            { "voicemail.db", new[] { "HomeDomain-Library/Voicemail/voicemail.db" } },
        };

        /// <summary>
        /// The database <paramref name="fileName"/> in <paramref name="folder"/>: under its own
        /// name, or as a pulled copy named by its backup file id, in the folder itself or, in a
        /// backup from iOS 10 (whose files sit in subfolders named by the first two characters of
        /// the id), in the subfolder of the folder's parent. Null when there is none.
        /// </summary>
        internal static string FindDatabase(string folder, string fileName)
        {
            string file = Path.Combine(folder, fileName);
            if (File.Exists(file))
                return file;
            string[] devicePaths;
            if (!DevicePaths.TryGetValue(fileName, out devicePaths))
                return null;
            string parent = Path.GetDirectoryName(folder.TrimEnd(Path.DirectorySeparatorChar));
            foreach (string devicePath in devicePaths)
            {
                string fileId = FileId(devicePath);
                file = Path.Combine(folder, fileId);
                if (File.Exists(file))
                    return file;
                if (parent != null)
                {
                    file = Path.Combine(Path.Combine(parent, fileId.Substring(0, 2)), fileId);
                    if (File.Exists(file))
                        return file;
                }
            }
            return null;
        }

        private static string FileId(string domainPath)
        {
            using (System.Security.Cryptography.SHA1 sha1 = System.Security.Cryptography.SHA1.Create())
            {
                StringBuilder id = new StringBuilder(40);
                foreach (byte b in sha1.ComputeHash(Encoding.UTF8.GetBytes(domainPath)))
                    id.Append(b.ToString("x2"));
                return id.ToString();
            }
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
                List<Row> liveRows = ReadLiveRows(connection, spec.Table, columns);
                List<Row> deletedRows = new List<Row>();
                if ((scanType & ScanType.Deleted) != 0)
                    deletedRows = DropLiveCopies(ReadFoundRows(file, columns, connection), liveRows, columns);

                List<Row> rows = new List<Row>();
                if ((scanType & ScanType.Live) != 0)
                    rows.AddRange(liveRows);
                rows.AddRange(deletedRows);
                using (ScanSource source = new ScanSource(file, connection))
                {
                    for (int i = 0; i < rows.Count; i++)
                    {
                        if (spec.Filter != null && !spec.Filter(rows[i]))
                            continue;
                        rows[i].Source = source;
                        try
                        {
                            callback(spec.Build<T>(rows[i]), (i + 1) * 100 / rows.Count);
                        }
                        finally
                        {
                            // The native memory of an item is valid during its callback only.
                            source.FreeItem();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The database a scan reads, for the members drawn from its other tables (or from a
        /// database beside it), and the native memory of the item being built.
        /// </summary>
        internal sealed unsafe class ScanSource : IDisposable
        {
            private readonly string file;
            private readonly SQLiteConnection connection;
            private readonly bool ownsConnection;
            private readonly Dictionary<string, List<Row>> tables = new Dictionary<string, List<Row>>(StringComparer.OrdinalIgnoreCase);
            private readonly Dictionary<string, Dictionary<long, string>> names = new Dictionary<string, Dictionary<long, string>>(StringComparer.OrdinalIgnoreCase);
            private readonly Dictionary<string, Dictionary<long, List<Row>>> indexes = new Dictionary<string, Dictionary<long, List<Row>>>(StringComparer.OrdinalIgnoreCase);
            private readonly Dictionary<string, ScanSource> siblings = new Dictionary<string, ScanSource>(StringComparer.OrdinalIgnoreCase);
            private readonly List<IntPtr> blocks = new List<IntPtr>();

            public ScanSource(string file, SQLiteConnection connection)
                : this(file, connection, false)
            {
            }

            private ScanSource(string file, SQLiteConnection connection, bool ownsConnection)
            {
                this.file = file;
                this.connection = connection;
                this.ownsConnection = ownsConnection;
            }

            /// <summary>
            /// The rows of a table of the database, current ones and those of the freed space
            /// (their Deleted set), read once; empty when the table is not there.
            /// </summary>
            public List<Row> Rows(string table)
            {
                List<Row> rows;
                if (tables.TryGetValue(table, out rows))
                    return rows;
                rows = new List<Row>();
                if (connection != null)
                {
                    List<Column> columns = ReadColumns(connection, table);
                    if (columns.Count > 0)
                    {
                        List<Row> live = ReadLiveRows(connection, table, columns);
                        rows.AddRange(live);
                        rows.AddRange(DropLiveCopies(ReadFoundRows(file, columns, connection), live, columns));
                    }
                }
                foreach (Row row in rows)
                    row.Source = this;
                tables[table] = rows;
                return rows;
            }

            /// <summary>The rows of <see cref="Rows"/> whose <paramref name="column"/> holds <paramref name="value"/>.</summary>
            public List<Row> RowsWith(string table, string column, long value)
            {
                string name = table + "\u0001" + column;
                Dictionary<long, List<Row>> index;
                if (!indexes.TryGetValue(name, out index))
                {
                    index = new Dictionary<long, List<Row>>();
                    foreach (Row row in Rows(table))
                    {
                        if (row.Get(column) == null)
                            continue;
                        List<Row> list;
                        if (!index.TryGetValue(row.Long(column), out list))
                            index[row.Long(column)] = list = new List<Row>();
                        list.Add(row);
                    }
                    indexes[name] = index;
                }
                List<Row> found;
                return index.TryGetValue(value, out found) ? found : new List<Row>();
            }

            /// <summary>The "value" column of the current rows of a table by rowid (a table of names).</summary>
            public Dictionary<long, string> Names(string table)
            {
                Dictionary<long, string> result;
                if (names.TryGetValue(table, out result))
                    return result;
                result = new Dictionary<long, string>();
                foreach (Row row in Rows(table))
                {
                    if (!row.Deleted)
                        result[row.RowId] = row.Text("value");
                }
                names[table] = result;
                return result;
            }

            /// <summary>
            /// The database of that name in the same folder, opened read-only; a source with no
            /// rows when the file is not there.
            /// </summary>
            public ScanSource Sibling(string fileName)
            {
                ScanSource sibling;
                if (siblings.TryGetValue(fileName, out sibling))
                    return sibling;
                string path = FindDatabase(Path.GetDirectoryName(file) ?? string.Empty, fileName)
                    ?? Path.Combine(Path.GetDirectoryName(file) ?? string.Empty, fileName);
                SQLiteConnection siblingConnection = null;
                if (File.Exists(path))
                {
                    SQLiteConnectionStringBuilder builder = new SQLiteConnectionStringBuilder();
                    builder.DataSource = path;
                    builder.ReadOnly = true;
                    siblingConnection = new SQLiteConnection(builder.ToString());
                    siblingConnection.Open();
                }
                sibling = new ScanSource(path, siblingConnection, true);
                siblings[fileName] = sibling;
                return sibling;
            }

            /// <summary>Zero-terminated UTF-16 copy of the text in native memory; zero for null.</summary>
            public IntPtr Text(string value)
            {
                if (value == null)
                    return IntPtr.Zero;
                IntPtr text = Marshal.StringToHGlobalUni(value);
                blocks.Add(text);
                return text;
            }

            /// <summary>A copy of the bytes in native memory, as a stream buffer.</summary>
            public DRStreamBuffer* Bytes(byte[] value)
            {
                DRStreamBuffer buffer = new DRStreamBuffer();
                buffer.length = value.Length;
                buffer.data = Marshal.AllocHGlobal(Math.Max(value.Length, 1));
                blocks.Add(buffer.data);
                Marshal.Copy(value, 0, buffer.data, value.Length);
                return New(buffer);
            }

            public TValue* New<TValue>(TValue value) where TValue : unmanaged
            {
                IntPtr block = Marshal.AllocHGlobal(sizeof(TValue));
                blocks.Add(block);
                TValue* item = (TValue*)block;
                *item = value;
                return item;
            }

            /// <summary>Frees the native memory of the item handed out last.</summary>
            public void FreeItem()
            {
                foreach (IntPtr block in blocks)
                    Marshal.FreeHGlobal(block);
                blocks.Clear();
                foreach (ScanSource sibling in siblings.Values)
                    sibling.FreeItem();
            }

            public void Dispose()
            {
                FreeItem();
                foreach (ScanSource sibling in siblings.Values)
                    sibling.Dispose();
                siblings.Clear();
                if (ownsConnection && connection != null)
                    connection.Dispose();
            }
        }

        /// <summary>The current rows of a table, with their rowid.</summary>
        internal static List<Row> ReadLiveRows(SQLiteConnection connection, string table, List<Column> columns)
        {
            List<Row> rows = new List<Row>();
            // "+[column]" is the stored value without the column's declared type, so that a
            // TIMESTAMP column holding Core Data seconds is not parsed as a date by the reader.
            StringBuilder select = new StringBuilder("select rowid");
            foreach (Column column in columns)
                select.Append(", +[").Append(column.Name).Append("]");
            select.Append(" from [").Append(table).Append("]");
            using (SQLiteCommand command = new SQLiteCommand(select.ToString(), connection))
            using (SQLiteDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    Row row = new Row(connection, Convert.ToInt64(reader.GetValue(0)), false);
                    for (int i = 0; i < columns.Count && i + 1 < reader.FieldCount; i++)
                        row.Values[columns[i].Name] = reader.IsDBNull(i + 1) ? null : reader.GetValue(i + 1);
                    rows.Add(row);
                }
            }
            return rows;
        }

        /// <summary>
        /// The rows of the table's shape the page reader finds in the database file and, when its
        /// write-ahead log ("-wal") lies beside it, in the log's frames.
        /// </summary>
        private static List<Row> ReadFoundRows(string file, List<Column> columns, SQLiteConnection connection)
        {
            FreePageReader reader = new FreePageReader(file, file + "-wal");
            List<Row> rows = reader.ReadRecords(columns, connection);
            rows.AddRange(reader.ReadWalRecords(columns, connection));
            return rows;
        }

        /// <summary>
        /// The rows found outside the table (freed pages, free space, log frames) less those that
        /// are a copy of a live row (same rowid and values: a page emptied by a split or a move, or
        /// the log's image of a current page; same values for a freed cell whose rowid is lost, 0)
        /// and less repeats.
        /// </summary>
        internal static List<Row> DropLiveCopies(IEnumerable<Row> found, List<Row> liveRows, List<Column> columns)
        {
            Dictionary<long, string> liveKeys = new Dictionary<long, string>();
            foreach (Row row in liveRows)
                liveKeys[row.RowId] = row.Key(columns);
            HashSet<string> liveValues = new HashSet<string>(liveKeys.Values);
            List<Row> rows = new List<Row>();
            HashSet<string> seen = new HashSet<string>();
            foreach (Row row in found)
            {
                string key = row.Key(columns);
                string liveKey;
                if (liveKeys.TryGetValue(row.RowId, out liveKey) ? liveKey == key : row.RowId == 0 && liveValues.Contains(key))
                    continue;
                if (seen.Add(row.RowId + "|" + key))
                    rows.Add(row);
            }
            return rows;
        }

        /// <summary>The columns of a table in record order; empty when the table is not there.</summary>
        internal static List<Column> ReadColumns(SQLiteConnection connection, string table)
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
        internal sealed class Column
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
        internal sealed class Row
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

            /// <summary>The database of the scan handing the row out; null outside a scan.</summary>
            public ScanSource Source { get; set; }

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

            /// <summary>The row's values but the rowid column's as one string, to compare rows.</summary>
            public string Key(List<Column> columns)
            {
                StringBuilder key = new StringBuilder();
                foreach (Column column in columns)
                {
                    if (column.IsRowId)
                        continue;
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
            /// <summary>
            /// Fills what members by name can't (a pointer member: reflection can't set one under
            /// Mono); run after the members.
            /// </summary>
            public Action<object, Row> Complete;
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
                if (Complete != null)
                    Complete(item, row);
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
                .Member("Birthday", r => DateText(r.Text("Birthday")))
                .Member("CreationDate", r => r.Get("CreationDate"))
                .Member("ModificationDate", r => r.Get("ModificationDate"))
                .Member("vContactFields", r => ContactFields(r))
                .Member("vContactAddress", r => ContactAddresses(r)));
            specs[specs.Count - 1].Complete = CompleteContact;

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
        /// Invariant date text (e.g. "1980-05-17T00:00:00") of a number of seconds since 2001 the
        /// address book keeps as text; null when there is none.
        /// </summary>
        private static string DateText(string seconds)
        {
            double value;
            if (string.IsNullOrEmpty(seconds) || !double.TryParse(seconds, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value))
                return null;
            return DateTimeUtils.DateTimeFrom2001(value, DateTimeKind.Utc).ToString("s", System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The multi-values (ABMultiValue) of a person in UID order. A current person has its
        /// current ones; a deleted person those deleted with it, and current ones left behind when
        /// no current person has taken its ROWID.
        /// </summary>
        private static List<Row> MultiValues(Row person, long property)
        {
            List<Row> values = new List<Row>();
            if (person.Source == null)
                return values;
            bool orphans = person.Deleted && person.Lookup("select ROWID from ABPerson where ROWID = @k", person.RowId) == null;
            foreach (Row value in person.Source.RowsWith("ABMultiValue", "record_id", person.RowId))
            {
                if (property >= 0 && value.Long("property") != property)
                    continue;
                if (value.Deleted == person.Deleted || (orphans && !value.Deleted))
                    values.Add(value);
            }
            values.Sort((a, b) => a.RowId.CompareTo(b.RowId));
            return values;
        }

        /// <summary>The sub-values (ABMultiValueEntry) of a multi-value by key name.</summary>
        private static Dictionary<string, string> MultiValueEntries(Row value)
        {
            Dictionary<string, string> entries = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            Dictionary<long, string> keys = value.Source.Names("ABMultiValueEntryKey");
            foreach (Row entry in value.Source.RowsWith("ABMultiValueEntry", "parent_id", value.RowId))
            {
                string key;
                if ((entry.Deleted == value.Deleted || !entry.Deleted)
                    && keys.TryGetValue(entry.Long("key"), out key) && !string.IsNullOrEmpty(key))
                {
                    entries[key] = entry.Text("value");
                }
            }
            return entries;
        }

        private static string MultiValueLabel(Row value)
        {
            string label;
            return value.Get("label") != null && value.Source.Names("ABMultiValueLabel").TryGetValue(value.Long("label"), out label) ? label : null;
        }

        /// <summary>The multi-values of a person other than its addresses.</summary>
        private static List<DRContactProperty> ContactFields(Row person)
        {
            List<DRContactProperty> fields = new List<DRContactProperty>();
            foreach (Row value in MultiValues(person, -1))
            {
                DRContactPropertyType type = (DRContactPropertyType)value.Long("property");
                if (type == DRContactPropertyType.Address || !Enum.IsDefined(typeof(DRContactPropertyType), type))
                    continue;
                DRContactProperty field = new DRContactProperty();
                field.fieldType = type;
                field.Name = MultiValueLabel(value);
                switch (type)
                {
                    case DRContactPropertyType.Dates:
                        field.value = DateText(value.Text("value"));
                        break;
                    case DRContactPropertyType.IMAddress:
                    case DRContactPropertyType.SocialProfile:
                        string userName;
                        field.value = MultiValueEntries(value).TryGetValue("username", out userName) ? userName : value.Text("value");
                        break;
                    default:
                        field.value = value.Text("value");
                        break;
                }
                fields.Add(field);
            }
            return fields;
        }

        /// <summary>The postal addresses of a person, their parts in native memory.</summary>
        private static unsafe List<DRContactAddressProperty> ContactAddresses(Row person)
        {
            List<DRContactAddressProperty> addresses = new List<DRContactAddressProperty>();
            foreach (Row value in MultiValues(person, (long)DRContactPropertyType.Address))
            {
                Dictionary<string, string> entries = MultiValueEntries(value);
                ScanSource source = person.Source;
                DRContactAddressValue parts = new DRContactAddressValue();
                parts.street = source.Text(Entry(entries, "Street"));
                parts.subLocality = source.Text(Entry(entries, "SubLocality"));
                parts.city = source.Text(Entry(entries, "City"));
                parts.state = source.Text(Entry(entries, "State"));
                parts.zip = source.Text(Entry(entries, "ZIP"));
                parts.country = source.Text(Entry(entries, "Country"));
                parts.countryCode = source.Text(Entry(entries, "CountryCode"));
                DRContactAddressProperty address = new DRContactAddressProperty();
                address.Name = MultiValueLabel(value);
                address.cAddress = source.New(parts);
                addresses.Add(address);
            }
            return addresses;
        }

        private static string Entry(Dictionary<string, string> entries, string key)
        {
            string value;
            return entries.TryGetValue(key, out value) ? value : null;
        }

        /// <summary>
        /// The picture of a person (AddressBookImages.sqlitedb beside the address book): its full
        /// size image, else its largest thumbnail, taken among the rows current or deleted like
        /// the person; null when it has none.
        /// </summary>
        private static unsafe DRStreamBuffer* ContactImage(Row person)
        {
            if (person.Source == null)
                return null;
            ScanSource images = person.Source.Sibling("AddressBookImages.sqlitedb");
            foreach (string table in new string[] { "ABFullSizeImage", "ABThumbnailImage" })
            {
                byte[] best = null;
                foreach (Row image in images.RowsWith(table, "record_id", person.RowId))
                {
                    byte[] data = image.Get("data") as byte[];
                    if (image.Deleted == person.Deleted
                        && data != null && data.Length > 0 && (best == null || data.Length > best.Length))
                    {
                        best = data;
                    }
                }
                if (best != null)
                    return person.Source.Bytes(best);
            }
            return null;
        }

        /// <summary>Gives a recovered person its picture.</summary>
        private static unsafe void CompleteContact(object item, Row person)
        {
            DRContact contact = item as DRContact;
            if (contact != null)
                contact.imagestream = ContactImage(person);
        }

        /// <summary>
        /// Reads the table-leaf cells left on the freelist pages and in the free space of the
        /// table-leaf pages of an SQLite database file, and those of the page images in the frames
        /// of its write-ahead log (the "-wal" file).
        /// </summary>
        internal sealed class FreePageReader
        {
            /// <summary>Magic numbers of a write-ahead log header (big-endian or little-endian checksums).</summary>
            private const uint WalMagic = 0x377F0682;
            private const uint WalMagicSwapped = 0x377F0683;
            private const int WalHeaderSize = 32;
            private const int WalFrameHeaderSize = 24;

            /// <summary>The database file, followed by the page images of the log's frames.</summary>
            private readonly byte[] data;
            /// <summary>Length of the database file part of <see cref="data"/>.</summary>
            private readonly int fileLength;
            private readonly int pageSize;
            private readonly int usableSize;
            private readonly Encoding encoding;
            /// <summary>Page number and offset in <see cref="data"/> of every frame of the log, in log order.</summary>
            private readonly List<KeyValuePair<uint, int>> walFrames = new List<KeyValuePair<uint, int>>();
            /// <summary>Offset in <see cref="data"/> of the newest image of each page the log holds.</summary>
            private readonly Dictionary<uint, int> walPages = new Dictionary<uint, int>();

            public FreePageReader(string file)
                : this(file, null)
            {
            }

            /// <summary>
            /// Reads the database file and, when <paramref name="walFile"/> names an existing
            /// write-ahead log of the same page size, the page images of its frames. The newest
            /// image of a page in the log stands for that page, as it does for SQLite.
            /// </summary>
            public FreePageReader(string file, string walFile)
            {
                byte[] database = ReadAll(file);
                if (database.Length < 100 || Encoding.ASCII.GetString(database, 0, 15) != "SQLite format 3")
                    throw new InvalidDataException("Not an SQLite database: " + file);
                int size = (database[16] << 8) | database[17];
                pageSize = size == 1 ? 65536 : size;
                usableSize = pageSize - database[20];
                uint textEncoding = ReadUInt32(database, 56);
                encoding = textEncoding == 2 ? Encoding.Unicode : (textEncoding == 3 ? Encoding.BigEndianUnicode : Encoding.UTF8);
                fileLength = database.Length;

                byte[] wal = !string.IsNullOrEmpty(walFile) && File.Exists(walFile) ? ReadAll(walFile) : null;
                int frameCount = 0;
                if (wal != null && wal.Length >= WalHeaderSize
                    && (ReadUInt32(wal, 0) == WalMagic || ReadUInt32(wal, 0) == WalMagicSwapped)
                    && ReadUInt32(wal, 8) == (uint)pageSize)
                {
                    frameCount = (wal.Length - WalHeaderSize) / (WalFrameHeaderSize + pageSize);
                }
                data = new byte[fileLength + (long)frameCount * pageSize];
                Buffer.BlockCopy(database, 0, data, 0, fileLength);
                for (int i = 0; i < frameCount; i++)
                {
                    int frame = WalHeaderSize + i * (WalFrameHeaderSize + pageSize);
                    uint page = ReadUInt32(wal, frame);
                    if (page == 0)
                        continue;
                    int offset = fileLength + i * pageSize;
                    Buffer.BlockCopy(wal, frame + WalFrameHeaderSize, data, offset, pageSize);
                    walFrames.Add(new KeyValuePair<uint, int>(page, offset));
                    walPages[page] = offset;
                }
            }

            private static byte[] ReadAll(string file)
            {
                using (FileStream stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    byte[] bytes = new byte[stream.Length];
                    int read = 0;
                    while (read < bytes.Length)
                    {
                        int n = stream.Read(bytes, read, bytes.Length - read);
                        if (n <= 0)
                            break;
                        read += n;
                    }
                    return bytes;
                }
            }

            private int PageCount
            {
                get { return fileLength / pageSize; }
            }

            private bool HasPage(uint page)
            {
                return page != 0 && (page <= PageCount || walPages.ContainsKey(page));
            }

            private uint ReadUInt32(int offset)
            {
                return ReadUInt32(data, offset);
            }

            private int ReadUInt16(int offset)
            {
                return (data[offset] << 8) | data[offset + 1];
            }

            private static uint ReadUInt32(byte[] buffer, int offset)
            {
                return (uint)((buffer[offset] << 24) | (buffer[offset + 1] << 16) | (buffer[offset + 2] << 8) | buffer[offset + 3]);
            }

            private int PageOffset(uint page)
            {
                int offset;
                if (walPages.TryGetValue(page, out offset))
                    return offset;
                return (int)((page - 1) * (long)pageSize);
            }

            /// <summary>The leaf pages of the freelist (header offset 32: first trunk page).</summary>
            private List<uint> FreeLeafPages()
            {
                List<uint> leaves = new List<uint>();
                uint trunk = ReadUInt32(PageOffset(1) + 32);
                HashSet<uint> visited = new HashSet<uint>();
                while (HasPage(trunk) && visited.Add(trunk))
                {
                    int offset = PageOffset(trunk);
                    uint count = ReadUInt32(offset + 4);
                    for (uint i = 0; i < count && 8 + 4 * i + 4 <= usableSize; i++)
                    {
                        uint leaf = ReadUInt32(offset + 8 + (int)(4 * i));
                        if (HasPage(leaf))
                            leaves.Add(leaf);
                    }
                    trunk = ReadUInt32(offset);
                }
                return leaves;
            }

            /// <summary>
            /// The rows of the given shape on the freelist's leaf pages and in the free space of
            /// every table-leaf page (page 1, the schema, is skipped).
            /// </summary>
            public List<Row> ReadRecords(List<Column> columns, SQLiteConnection connection)
            {
                List<Row> rows = new List<Row>();
                foreach (uint page in FreeLeafPages())
                    ReadLeafPage(PageOffset(page), columns, connection, rows);
                for (uint page = 2; HasPage(page); page++)
                    ReadFreeSpace(PageOffset(page), columns, connection, rows);
                return rows;
            }

            /// <summary>
            /// The rows of the given shape on the table-leaf page images of every frame of the
            /// write-ahead log, older images included (page 1, the schema, is skipped).
            /// </summary>
            public List<Row> ReadWalRecords(List<Column> columns, SQLiteConnection connection)
            {
                List<Row> rows = new List<Row>();
                foreach (KeyValuePair<uint, int> frame in walFrames)
                {
                    if (frame.Key != 1)
                        ReadLeafPage(frame.Value, columns, connection, rows);
                }
                return rows;
            }

            private void ReadLeafPage(int offset, List<Column> columns, SQLiteConnection connection, List<Row> rows)
            {
                // 0x0D: a table b-tree leaf page.
                if (data[offset] != 0x0D)
                    return;
                int cellCount = (data[offset + 3] << 8) | data[offset + 4];
                for (int i = 0; i < cellCount && 8 + 2 * i + 2 <= usableSize; i++)
                {
                    int cell = (data[offset + 8 + 2 * i] << 8) | data[offset + 9 + 2 * i];
                    if (cell < 8 || cell >= usableSize)
                        continue;
                    int next;
                    Row row = ReadCell(offset + cell, offset + usableSize, columns, connection, out next);
                    if (row != null)
                        rows.Add(row);
                }
            }

            /// <summary>
            /// The rows of the given shape in the free space of a table-leaf page: the gap between
            /// its cell pointer array and its cell content area, and the blocks of its freeblock
            /// chain, where a deleted row's cell stays until the space is used again.
            /// </summary>
            private void ReadFreeSpace(int offset, List<Column> columns, SQLiteConnection connection, List<Row> rows)
            {
                if (data[offset] != 0x0D)
                    return;
                int cellCount = ReadUInt16(offset + 3);
                int contentStart = ReadUInt16(offset + 5);
                ReadFreeBytes(offset, offset + 8 + 2 * cellCount, offset + Math.Min(contentStart == 0 ? 65536 : contentStart, usableSize), columns, connection, rows);
                HashSet<int> visited = new HashSet<int>();
                int block = ReadUInt16(offset + 1);
                while (block >= 8 && block + 4 <= usableSize && visited.Add(block))
                {
                    ReadFreeBytes(offset, offset + block, offset + Math.Min(block + ReadUInt16(offset + block + 2), usableSize), columns, connection, rows);
                    block = ReadUInt16(offset + block);
                }
            }

            /// <summary>
            /// The freed cells from <paramref name="position"/> to <paramref name="end"/> (free
            /// space of the page at <paramref name="pageOffset"/>): at each byte a whole cell, else
            /// a cell a freeblock header was written over.
            /// </summary>
            private void ReadFreeBytes(int pageOffset, int position, int end, List<Column> columns, SQLiteConnection connection, List<Row> rows)
            {
                while (position < end)
                {
                    int next;
                    Row row = ReadCell(position, end, columns, connection, out next) ?? ReadFreedCell(pageOffset, position, end, columns, connection, out next);
                    if (row != null)
                        rows.Add(row);
                    position = row != null ? next : position + 1;
                }
            }

            /// <summary>Starts of a freed cell's record after its first four bytes; below 0, that many of its first bytes are lost.</summary>
            private static readonly int[] FreedRecordStarts = { 0, 1, 2, -1, -2 };

            /// <summary>
            /// Whether the four bytes at <paramref name="position"/> can be a freeblock header (of
            /// the page at <paramref name="pageOffset"/>) of a block that ends by
            /// <paramref name="end"/>: the next block's offset, none or past this block, and the
            /// block's size.
            /// </summary>
            private bool IsFreeblockHeader(int pageOffset, int position, int end)
            {
                if (position + 4 > end)
                    return false;
                int nextBlock = ReadUInt16(position);
                int size = ReadUInt16(position + 2);
                return size >= 4 && position + size <= end
                    && (nextBlock == 0 || (nextBlock >= position - pageOffset + size && nextBlock < usableSize));
            }

            /// <summary>
            /// A freed cell at <paramref name="position"/> whose first four bytes a freeblock header
            /// overwrote. They held the cell's payload size and rowid (lost: the row's rowid is 0)
            /// and, when those were short, the record's header size and first serial type: the
            /// record is taken as starting 0 to 2 bytes after them, else as having lost its header
            /// size, else also a first serial type NULL (a rowid column's). The block holds the
            /// cell, then nothing or the freed cells merged with it (a freeblock header of its own
            /// or a whole cell).
            /// </summary>
            private Row ReadFreedCell(int pageOffset, int position, int end, List<Column> columns, SQLiteConnection connection, out int next)
            {
                next = position;
                if (!IsFreeblockHeader(pageOffset, position, end))
                    return null;
                end = position + ReadUInt16(position + 2);
                foreach (int start in FreedRecordStarts)
                {
                    int lost = Math.Max(-start, 0);
                    int record = position + 4 + Math.Max(start, 0);
                    if (record >= end)
                        continue;
                    // A lost header size is the length of the serial types that follow it.
                    int header = record;
                    for (int i = lost; lost > 0 && i <= columns.Count; i++)
                    {
                        long type;
                        ReadVarint(ref header, end, out type);
                    }
                    if (lost + header - record >= 0x80)
                        continue;
                    // The bytes left, behind the lost header size (and first serial type, 0); with
                    // none lost, the copy overwrites payload[0].
                    byte[] payload = new byte[lost + end - record];
                    payload[0] = (byte)(lost + header - record);
                    Buffer.BlockCopy(data, record, payload, lost, end - record);
                    int length, following;
                    Row row = ToRow(DecodeRecord(payload, out length), 0, columns, connection);
                    int cellEnd = record + length - lost;
                    if (row != null && (cellEnd == end || (IsFreeblockHeader(pageOffset, cellEnd, end) && cellEnd + ReadUInt16(cellEnd + 2) == end)
                        || ReadCell(cellEnd, end, columns, connection, out following) != null))
                    {
                        next = cellEnd;
                        return row;
                    }
                }
                return null;
            }

            /// <summary>
            /// The cell at <paramref name="position"/> as a row of the given shape, or null;
            /// <paramref name="next"/> is where the cell ends.
            /// </summary>
            private Row ReadCell(int position, int end, List<Column> columns, SQLiteConnection connection, out int next)
            {
                next = position;
                long payloadSize, rowId;
                if (!ReadVarint(ref position, end, out payloadSize) || !ReadVarint(ref position, end, out rowId))
                    return null;
                if (payloadSize <= 0 || payloadSize > data.Length)
                    return null;
                byte[] payload = ReadPayload(ref position, end, (int)payloadSize);
                if (payload == null)
                    return null;
                int length;
                List<object> values = DecodeRecord(payload, out length);
                next = position;
                return length == payload.Length ? ToRow(values, rowId, columns, connection) : null;
            }

            /// <summary>The values of a record as a row of the given shape, or null when they don't fit it.</summary>
            private static Row ToRow(List<object> values, long rowId, List<Column> columns, SQLiteConnection connection)
            {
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

            /// <summary>
            /// The cell's payload: its local part, then the chain of overflow pages;
            /// <paramref name="position"/> moves past the local part and the overflow page number.
            /// </summary>
            private byte[] ReadPayload(ref int position, int end, int size)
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
                position += local;
                int copied = local;
                if (copied < size)
                {
                    if (position + 4 > end)
                        return null;
                    uint overflow = ReadUInt32(position);
                    position += 4;
                    HashSet<uint> visited = new HashSet<uint>();
                    while (copied < size)
                    {
                        if (!HasPage(overflow) || !visited.Add(overflow))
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

            /// <summary>
            /// The values of the record the payload starts with (header of serial types, then the
            /// body), or null if it is not one; <paramref name="recordLength"/> is the record's length.
            /// </summary>
            private List<object> DecodeRecord(byte[] payload, out int recordLength)
            {
                recordLength = 0;
                int position = 0;
                long headerSize;
                if (!ReadVarint(payload, ref position, payload.Length, out headerSize) || headerSize < 1 || headerSize > payload.Length)
                    return null;
                List<long> types = new List<long>();
                while (position < headerSize)
                {
                    long type;
                    if (!ReadVarint(payload, ref position, (int)headerSize, out type) || type == 10 || type == 11
                        || type < 0 || (type - 12) / 2 > payload.Length)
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
                recordLength = body;
                return values;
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
