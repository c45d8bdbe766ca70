using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;

namespace ZALRELIN.Common.Data
{
    /// <summary>
    /// One SQLite database file (System.Data.SQLite). The connection opens on first use and stays
    /// open until Close or Dispose; a statement run after Close opens it again. Parameters may be
    /// System.Data.SQLite or Mono.Data.Sqlite parameters: their name and value are bound.
    /// Rows can be read into objects whose fields or properties are named like the columns.
    /// </summary>
    public class SqliteHelper : IDisposable
    {
        private static readonly object syncRoot = new object();
        private static readonly byte[] SqliteHeader = Encoding.ASCII.GetBytes("SQLite format 3\0");

        private readonly SQLiteConnection connection;

        public SqliteHelper(string dbPath)
            : this(dbPath, SQLiteDateFormats.ISO8601, DateTimeKind.Unspecified, SQLiteJournalModeEnum.Default, SQLiteConnectionFlags.Default)
        {
        }

        public SqliteHelper(string dbPath, SQLiteConnectionFlags flags)
            : this(dbPath, SQLiteDateFormats.ISO8601, DateTimeKind.Unspecified, SQLiteJournalModeEnum.Default, flags)
        {
        }

        public SqliteHelper(string dbPath, SQLiteJournalModeEnum journalMode)
            : this(dbPath, SQLiteDateFormats.ISO8601, DateTimeKind.Unspecified, journalMode, SQLiteConnectionFlags.Default)
        {
        }

        public SqliteHelper(string dbPath, SQLiteDateFormats dateFormat, DateTimeKind dateTimeKind)
            : this(dbPath, dateFormat, dateTimeKind, SQLiteJournalModeEnum.Default, SQLiteConnectionFlags.Default)
        {
        }

        /// <summary>
        /// The database at <paramref name="dbPath"/>, with DateTime values stored in
        /// <paramref name="dateFormat"/> and read as <paramref name="dateTimeKind"/>. The file is
        /// not touched until the first statement.
        /// </summary>
        public SqliteHelper(string dbPath, SQLiteDateFormats dateFormat, DateTimeKind dateTimeKind, SQLiteJournalModeEnum journalMode, SQLiteConnectionFlags flags)
        {
            if (string.IsNullOrEmpty(dbPath))
                throw new ArgumentNullException("dbPath");
            SQLiteConnectionStringBuilder builder = new SQLiteConnectionStringBuilder();
            builder.DataSource = dbPath;
            builder.DateTimeFormat = dateFormat;
            builder.DateTimeKind = dateTimeKind;
            builder.JournalMode = journalMode;
            builder.Flags = flags;
            this.connection = new SQLiteConnection(builder.ConnectionString);
        }

        /// <summary>Lock the callers share while they change SQLite's process-wide state (registered functions).</summary>
        public static object SyncRoot
        {
            get { return syncRoot; }
        }

        /// <summary>The connection (opened or not; see <see cref="Open"/>).</summary>
        public SQLiteConnection Connection
        {
            get { return connection; }
        }

        /// <summary>
        /// Creates an empty database file, and its folder when missing; an existing file is
        /// replaced. False when the file can't be created.
        /// </summary>
        public static bool CreateNewDB(string dbPath)
        {
            try
            {
                string folder = Path.GetDirectoryName(Path.GetFullPath(dbPath));
                if (!string.IsNullOrEmpty(folder))
                    Directory.CreateDirectory(folder);
                SQLiteConnection.CreateFile(dbPath);
                return true;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is SQLiteException || ex is ArgumentException || ex is NotSupportedException)
            {
                Loger.WriteLine("Create database " + dbPath + " failed:", ex);
                return false;
            }
        }

        /// <summary>
        /// Whether the file is a database: true with <paramref name="isEncrypted"/> false for a
        /// plain SQLite file (it starts with "SQLite format 3"), true with it set for a file named
        /// as a database (.db, .sqlite, .sqlite3, .sqlitedb) whose first page is not plain text but
        /// whose length is a whole number of 512-byte pages, as encrypted SQLite files are. False
        /// for anything else, a missing or unreadable file included.
        /// </summary>
        public static bool IsEncryptedDB(string path, out bool isEncrypted)
        {
            isEncrypted = false;
            try
            {
                FileInfo info = new FileInfo(path);
                if (!info.Exists || info.Length < SqliteHeader.Length)
                    return false;
                byte[] header = new byte[SqliteHeader.Length];
                using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                {
                    int read = 0;
                    while (read < header.Length)
                    {
                        int n = fs.Read(header, read, header.Length - read);
                        if (n <= 0)
                            return false;
                        read += n;
                    }
                }
                bool plain = true;
                for (int i = 0; i < header.Length; i++)
                {
                    if (header[i] != SqliteHeader[i])
                    {
                        plain = false;
                        break;
                    }
                }
                if (plain)
                    return true;
                string ext = Path.GetExtension(path).ToLowerInvariant();
                bool namedAsDB = ext == ".db" || ext == ".sqlite" || ext == ".sqlite3" || ext == ".sqlitedb";
                if (namedAsDB && info.Length % 512 == 0)
                {
                    isEncrypted = true;
                    return true;
                }
                return false;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
            {
                return false;
            }
        }

        /// <summary>Opens the connection if it is not open.</summary>
        public void Open()
        {
            if (connection.State != ConnectionState.Open)
                connection.Open();
        }

        /// <summary>Closes the connection; the next statement opens it again.</summary>
        public void Close()
        {
            if (connection.State != ConnectionState.Closed)
                connection.Close();
        }

        public void Dispose()
        {
            Close();
            connection.Dispose();
        }

        /// <summary>Row id of the last row inserted on this connection.</summary>
        public long GetLastInsertRowId()
        {
            Open();
            return connection.LastInsertRowId;
        }

        private SQLiteCommand CreateCommand(string sql, DbParameter[] parameters)
        {
            Open();
            SQLiteCommand command = new SQLiteCommand(sql, connection);
            if (parameters != null)
            {
                foreach (DbParameter p in parameters)
                {
                    if (p == null)
                        continue;
                    SQLiteParameter sp = p as SQLiteParameter;
                    if (sp == null)
                        sp = new SQLiteParameter(p.ParameterName, p.Value);
                    command.Parameters.Add(sp);
                }
            }
            return command;
        }

        /// <summary>Runs a statement; gives the number of rows it changed.</summary>
        public int ExecuteNonQuery(string sql, params DbParameter[] parameters)
        {
            using (SQLiteCommand command = CreateCommand(sql, parameters))
            {
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Runs the statements in order, each with the same parameters, and gives the total number
        /// of rows they changed. Outside a transaction they run in one of their own, so either all
        /// of them take effect or, when one fails (the exception is passed on), none.
        /// </summary>
        public int ExecuteNonQuery(string[] sqls, params DbParameter[] parameters)
        {
            if (sqls == null)
                throw new ArgumentNullException("sqls");
            Open();
            SQLiteTransaction transaction = connection.AutoCommit ? connection.BeginTransaction() : null;
            try
            {
                int count = 0;
                foreach (string sql in sqls)
                    count += ExecuteNonQuery(sql, parameters);
                if (transaction != null)
                    transaction.Commit();
                return count;
            }
            catch
            {
                if (transaction != null)
                    transaction.Rollback();
                throw;
            }
            finally
            {
                if (transaction != null)
                    transaction.Dispose();
            }
        }

        /// <summary>
        /// Runs each statement with its own parameters (values[i] for sqls[i], none when values is
        /// shorter) in one transaction. True when all ran and were committed; on an SQLite error
        /// nothing is kept and the result is false.
        /// </summary>
        public bool ExecuteTransaction(string[] sqls, DbParameter[][] values)
        {
            if (sqls == null)
                throw new ArgumentNullException("sqls");
            Open();
            using (SQLiteTransaction transaction = connection.BeginTransaction())
            {
                try
                {
                    for (int i = 0; i < sqls.Length; i++)
                    {
                        DbParameter[] parameters = values != null && i < values.Length ? values[i] : null;
                        ExecuteNonQuery(sqls[i], parameters);
                    }
                    transaction.Commit();
                    return true;
                }
                catch (SQLiteException ex)
                {
                    transaction.Rollback();
                    Loger.WriteLine("SQLite transaction failed:", ex);
                    return false;
                }
            }
        }

        /// <summary>The first column of the first row, or null when there is no row or the value is NULL.</summary>
        public object ExecuteScalar(string sql, params DbParameter[] parameters)
        {
            using (SQLiteCommand command = CreateCommand(sql, parameters))
            {
                object value = command.ExecuteScalar();
                return value is DBNull ? null : value;
            }
        }

        /// <summary>The scalar as an int; 0 when there is none.</summary>
        public int ExecuteIntScalar(string sql, params DbParameter[] parameters)
        {
            object value = ExecuteScalar(sql, parameters);
            return value == null ? 0 : Convert.ToInt32(value, CultureInfo.InvariantCulture);
        }

        /// <summary>The scalar as a long; 0 when there is none.</summary>
        public long ExecuteInt64Scalar(string sql, params DbParameter[] parameters)
        {
            object value = ExecuteScalar(sql, parameters);
            return value == null ? 0L : Convert.ToInt64(value, CultureInfo.InvariantCulture);
        }

        /// <summary>The scalar as text; null when there is none.</summary>
        public string ExecuteStringScalar(string sql, params DbParameter[] parameters)
        {
            object value = ExecuteScalar(sql, parameters);
            return value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>The scalar as text; an empty string when there is none.</summary>
        public string ExecuteGetField(string sql, params DbParameter[] parameters)
        {
            return ExecuteStringScalar(sql, parameters) ?? string.Empty;
        }

        /// <summary>A reader over the rows; the caller disposes it.</summary>
        public SQLiteDataReader ExecuteReader(string sql, params DbParameter[] parameters)
        {
            using (SQLiteCommand command = CreateCommand(sql, parameters))
            {
                return command.ExecuteReader();
            }
        }

        /// <summary>All rows in a table.</summary>
        public DataTable ExecuteDataTable(string sql, params DbParameter[] parameters)
        {
            using (SQLiteCommand command = CreateCommand(sql, parameters))
            using (SQLiteDataReader reader = command.ExecuteReader())
            {
                DataTable table = new DataTable();
                table.Load(reader);
                return table;
            }
        }

        /// <summary>All rows in a table.</summary>
        public DataTable ExecuteQuery(string sql)
        {
            return ExecuteDataTable(sql);
        }

        /// <summary>The first column of every row as text (NULL gives null).</summary>
        public List<string> ExecuteStringList(string sql, params DbParameter[] parameters)
        {
            return ExecuteList<string>(sql, parameters);
        }

        /// <summary>The first column of every row, converted to T (NULL gives default(T)).</summary>
        public List<T> ExecuteList<T>(string sql, params DbParameter[] parameters)
        {
            List<T> result = new List<T>();
            using (SQLiteCommand command = CreateCommand(sql, parameters))
            using (SQLiteDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                    result.Add((T)ConvertValue(reader.GetValue(0), typeof(T)));
            }
            return result;
        }

        /// <summary>The first row read into a new T, or default(T) when there is no row.</summary>
        public T ExecuteDataItem<T>(string sql, params DbParameter[] parameters)
        {
            using (SQLiteCommand command = CreateCommand(sql, parameters))
            using (SQLiteDataReader reader = command.ExecuteReader())
            {
                RowMapper mapper = new RowMapper(typeof(T), reader);
                return reader.Read() ? (T)mapper.Read(reader) : default(T);
            }
        }

        /// <summary>
        /// Every row read into a new T: each column goes into the field or property of T of the
        /// same name (exact first, then ignoring case); columns with no such member are skipped.
        /// </summary>
        public List<T> ExecuteDataList<T>(string sql, params DbParameter[] parameters)
        {
            List<T> result = new List<T>();
            using (SQLiteCommand command = CreateCommand(sql, parameters))
            using (SQLiteDataReader reader = command.ExecuteReader())
            {
                RowMapper mapper = new RowMapper(typeof(T), reader);
                while (reader.Read())
                    result.Add((T)mapper.Read(reader));
            }
            return result;
        }

        /// <summary>
        /// A column value converted to a member's type: NULL to the type's default, integers to
        /// enums and booleans (non-zero is true), anything else through Convert (invariant culture).
        /// An object member takes the value as it is.
        /// </summary>
        internal static object ConvertValue(object value, Type target)
        {
            if (value == null || value is DBNull)
                return target.IsValueType ? Activator.CreateInstance(target) : null;
            Type type = Nullable.GetUnderlyingType(target) ?? target;
            if (type == typeof(object) || type.IsInstanceOfType(value))
                return value;
            if (type.IsEnum)
                return Enum.ToObject(type, Convert.ToInt64(value, CultureInfo.InvariantCulture));
            if (type == typeof(bool))
            {
                if (value is string)
                    return ((string)value) == "1" || string.Equals((string)value, "true", StringComparison.OrdinalIgnoreCase);
                return Convert.ToInt64(value, CultureInfo.InvariantCulture) != 0;
            }
            if (type == typeof(Guid))
                return value is byte[] ? new Guid((byte[])value) : new Guid(Convert.ToString(value, CultureInfo.InvariantCulture));
            if (type == typeof(string))
                return value is byte[] ? Encoding.UTF8.GetString((byte[])value) : Convert.ToString(value, CultureInfo.InvariantCulture);
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        /// <summary>Which member of the row type each column of a result goes into.</summary>
        private sealed class RowMapper
        {
            private readonly Type type;
            private readonly MemberInfo[] members;

            public RowMapper(Type type, IDataRecord reader)
            {
                this.type = type;
                this.members = new MemberInfo[reader.FieldCount];
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    string name = reader.GetName(i);
                    members[i] = Find(type, name, flags) ?? Find(type, name, flags | BindingFlags.IgnoreCase);
                }
            }

            private static MemberInfo Find(Type type, string name, BindingFlags flags)
            {
                FieldInfo field = type.GetField(name, flags);
                if (field != null && !field.IsInitOnly)
                    return field;
                PropertyInfo property = type.GetProperty(name, flags);
                if (property != null && property.CanWrite && property.GetIndexParameters().Length == 0)
                    return property;
                return null;
            }

            public object Read(IDataRecord reader)
            {
                object item = Activator.CreateInstance(type, true);
                for (int i = 0; i < members.Length; i++)
                {
                    MemberInfo member = members[i];
                    if (member == null)
                        continue;
                    FieldInfo field = member as FieldInfo;
                    if (field != null)
                    {
                        field.SetValue(item, ConvertValue(reader.GetValue(i), field.FieldType));
                    }
                    else
                    {
                        PropertyInfo property = (PropertyInfo)member;
                        property.SetValue(item, ConvertValue(reader.GetValue(i), property.PropertyType), null);
                    }
                }
                return item;
            }
        }
    }
}
