using System;
using System.Data.SQLite;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// One SQLite file of a chat app (Kik, Line, Viber, WeChat), opened on first use, read-only
    /// unless it was opened for writing. A batched file runs all its writes in one transaction
    /// that Commit ends (disposed without Commit, it keeps none of them); otherwise each write
    /// stands alone unless Begin opened a transaction. Values always go in as parameters @p0,
    /// @p1, ...
    /// </summary>
    internal sealed class AppSqliteFile : IDisposable
    {
        private static readonly DateTime CoreDataEpoch = new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        private readonly string path;
        private readonly bool writable;
        private readonly bool batched;
        private SQLiteConnection connection;
        private SQLiteTransaction transaction;

        public AppSqliteFile(string path, bool writable)
            : this(path, writable, false)
        {
        }

        public AppSqliteFile(string path, bool writable, bool batched)
        {
            this.path = path ?? string.Empty;
            this.writable = writable;
            this.batched = batched;
        }

        public string Path
        {
            get { return path; }
        }

        public bool Exists
        {
            get { return path.Length > 0 && File.Exists(path); }
        }

        private SQLiteConnection Connection
        {
            get
            {
                if (connection == null)
                {
                    SQLiteConnectionStringBuilder builder = new SQLiteConnectionStringBuilder();
                    builder.DataSource = path;
                    builder.ReadOnly = !writable;
                    builder.FailIfMissing = true;
                    connection = new SQLiteConnection(builder.ToString());
                    connection.Open();
                }
                return connection;
            }
        }

        public SQLiteCommand Command(string sql, params object[] values)
        {
            SQLiteCommand command = Connection.CreateCommand();
            command.CommandText = sql;
            command.Transaction = transaction;
            for (int i = 0; i < values.Length; i++)
            {
                command.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
            }
            return command;
        }

        /// <summary>The first column of the first row as a number; 0 when there is none.</summary>
        public long Scalar(string sql, params object[] values)
        {
            using (SQLiteCommand command = Command(sql, values))
            {
                object result = command.ExecuteScalar();
                return result == null || result is DBNull ? 0 : Convert.ToInt64(result);
            }
        }

        /// <summary>
        /// Runs a write (in the open transaction; a batched file opens it at the first write) and
        /// returns the rows changed.
        /// </summary>
        public int Execute(string sql, params object[] values)
        {
            if (batched)
            {
                Begin();
            }
            using (SQLiteCommand command = Command(sql, values))
            {
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>Whether the file has a table of this name.</summary>
        public bool HasTable(string name)
        {
            return Scalar("SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name = @p0", name) > 0;
        }

        /// <summary>Opens a transaction unless one is open.</summary>
        public void Begin()
        {
            if (transaction == null)
            {
                transaction = Connection.BeginTransaction();
            }
        }

        /// <summary>Keeps the writes made since the transaction was opened.</summary>
        public void Commit()
        {
            if (transaction != null)
            {
                transaction.Commit();
                transaction.Dispose();
                transaction = null;
            }
        }

        /// <summary>Closes the file; writes not committed are dropped.</summary>
        public void Dispose()
        {
            if (transaction != null)
            {
                transaction.Dispose();
                transaction = null;
            }
            if (connection != null)
            {
                connection.Dispose();
                connection = null;
            }
        }

        public static int GetInt(SQLiteDataReader reader, int index)
        {
            return reader.IsDBNull(index) ? 0 : Convert.ToInt32(reader.GetValue(index));
        }

        public static long GetLong(SQLiteDataReader reader, int index)
        {
            return reader.IsDBNull(index) ? 0 : Convert.ToInt64(reader.GetValue(index));
        }

        /// <summary>
        /// The number in the column; read as a number even where the column is declared TIMESTAMP
        /// (Core Data times), which GetValue would take for a date text.
        /// </summary>
        public static double GetDouble(SQLiteDataReader reader, int index)
        {
            return reader.IsDBNull(index) ? 0 : reader.GetDouble(index);
        }

        public static string GetString(SQLiteDataReader reader, int index)
        {
            return reader.IsDBNull(index) ? string.Empty : Convert.ToString(reader.GetValue(index));
        }

        public static byte[] GetBytes(SQLiteDataReader reader, int index)
        {
            return reader.IsDBNull(index) ? null : reader.GetValue(index) as byte[];
        }

        /// <summary>Local time of a Core Data time (seconds since 2001-01-01 UTC).</summary>
        public static DateTime FromCoreData(double seconds)
        {
            return CoreDataEpoch.AddSeconds(seconds).ToLocalTime();
        }

        public static double ToCoreData(DateTime time)
        {
            return (time.ToUniversalTime() - CoreDataEpoch).TotalSeconds;
        }

        /// <summary>Local time of a Unix time in seconds.</summary>
        public static DateTime FromUnix(double seconds)
        {
            return UnixEpoch.AddSeconds(seconds).ToLocalTime();
        }

        public static long ToUnix(DateTime time)
        {
            return (long)(time.ToUniversalTime() - UnixEpoch).TotalSeconds;
        }

        /// <summary>Lower-case hex MD5 of the UTF-8 text (how chat apps name per-user tables and folders).</summary>
        public static string Md5(string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text ?? string.Empty));
                StringBuilder result = new StringBuilder(hash.Length * 2);
                foreach (byte b in hash)
                {
                    result.Append(b.ToString("x2"));
                }
                return result.ToString();
            }
        }

        /// <summary>
        /// Local file of a path of the app in a backup; empty when the backup or the path is
        /// missing.
        /// </summary>
        public static string BackupPath(IIOSBackupStorage storage, string domain, string relativePath)
        {
            if (storage == null || string.IsNullOrEmpty(relativePath))
            {
                return string.Empty;
            }
            return storage.GetBackupFilePath(storage.GetBackupFileId(domain, relativePath.TrimStart('/')));
        }
    }
}
