using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using ZALRELIN.Common.Data;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// A copy of one of the device's SQLite databases whose layout changes between system
    /// versions: the columns a table has are looked up once, and Core Data entities (tables Z*,
    /// numbered in Z_PRIMARYKEY) are found by name. Writes go into one transaction, begun by the
    /// first write and ended by Commit; what is not committed is rolled back on Dispose. Only a
    /// writable database takes writes.
    /// </summary>
    public abstract class SqliteStoreDB : IDisposable
    {
        private readonly string dbPath;
        private readonly bool writable;
        private readonly SqliteHelper db;
        private readonly Dictionary<string, HashSet<string>> columns = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);
        private SQLiteTransaction transaction;
        private bool disposed;

        protected SqliteStoreDB(string dbPath, bool writable)
        {
            this.dbPath = dbPath;
            this.writable = writable;
            this.db = new SqliteHelper(dbPath);
        }

        /// <summary>Whether the database file is there.</summary>
        public bool Exists
        {
            get { return File.Exists(dbPath); }
        }

        /// <summary>The path of the database file.</summary>
        public string DBPath
        {
            get { return dbPath; }
        }

        protected bool Writable
        {
            get { return writable; }
        }

        protected SqliteHelper Db
        {
            get { return db; }
        }

        /// <summary>
        /// Commits the writes made since the last Commit; the next write begins a new transaction.
        /// </summary>
        public void Commit()
        {
            if (transaction != null)
            {
                transaction.Commit();
                transaction.Dispose();
                transaction = null;
            }
        }

        /// <summary>Rolls back the writes not committed and closes the file.</summary>
        public void Dispose()
        {
            if (!disposed)
            {
                disposed = true;
                if (transaction != null)
                {
                    transaction.Rollback();
                    transaction.Dispose();
                    transaction = null;
                }
                db.Dispose();
            }
        }

        /// <summary>
        /// Called before every write: fails on a database opened read-only and begins the
        /// transaction of the writes up to Commit.
        /// </summary>
        protected void BeginWrite()
        {
            if (!writable)
            {
                throw new InvalidOperationException("The database was opened read-only: " + dbPath);
            }
            if (transaction == null)
            {
                db.Open();
                transaction = db.Connection.BeginTransaction();
            }
        }

        /// <summary>Forgets the column lists read so far (after the schema changed).</summary>
        protected void ResetSchema()
        {
            columns.Clear();
        }

        protected bool HasTable(string table)
        {
            return GetColumns(table).Count > 0;
        }

        protected bool HasColumn(string table, string column)
        {
            return !string.IsNullOrEmpty(column) && GetColumns(table).Contains(column);
        }

        /// <summary>
        /// The first of <paramref name="candidates"/> the table has (the same value is kept under
        /// another column name by other system versions); null when it has none.
        /// </summary>
        protected string FirstColumn(string table, params string[] candidates)
        {
            foreach (string column in candidates)
            {
                if (HasColumn(table, column))
                {
                    return column;
                }
            }
            return null;
        }

        /// <summary>
        /// "alias.column" when the column is known, NULL otherwise, for the select list of a query.
        /// </summary>
        protected static string Select(string alias, string column)
        {
            if (string.IsNullOrEmpty(column))
            {
                return "NULL";
            }
            return string.IsNullOrEmpty(alias) ? column : alias + "." + column;
        }

        /// <summary>The Core Data entity number of <paramref name="name"/>; -1 when there is none.</summary>
        protected int EntityId(string name)
        {
            if (!HasTable("Z_PRIMARYKEY"))
            {
                return -1;
            }
            object value = db.ExecuteScalar("SELECT Z_ENT FROM Z_PRIMARYKEY WHERE Z_NAME = @name", new SQLiteParameter("@name", name));
            return value == null || value == DBNull.Value ? -1 : Convert.ToInt32(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Records <paramref name="pk"/> as used in Z_PRIMARYKEY for the entity and the entities it
        /// derives from, so the device's Core Data does not hand it out again.
        /// </summary>
        protected void RaiseMaxPK(string entity, long pk)
        {
            if (!HasTable("Z_PRIMARYKEY"))
            {
                return;
            }
            string name = entity;
            for (int depth = 0; name != null && depth < 16; depth++)
            {
                db.ExecuteNonQuery("UPDATE Z_PRIMARYKEY SET Z_MAX = @pk WHERE Z_NAME = @name AND ifnull(Z_MAX, 0) < @pk",
                    new SQLiteParameter("@pk", pk), new SQLiteParameter("@name", name));
                object super = db.ExecuteScalar("SELECT p.Z_NAME FROM Z_PRIMARYKEY c JOIN Z_PRIMARYKEY p ON p.Z_ENT = c.Z_SUPER WHERE c.Z_NAME = @name AND c.Z_SUPER <> 0",
                    new SQLiteParameter("@name", name));
                name = super == null || super == DBNull.Value ? null : Convert.ToString(super, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>The largest value of the column in the table; 0 for an empty or missing table.</summary>
        protected long MaxOf(string table, string column)
        {
            if (!HasColumn(table, column))
            {
                return 0;
            }
            object value = db.ExecuteScalar("SELECT max(" + column + ") FROM " + table);
            return value == null || value == DBNull.Value ? 0 : Convert.ToInt64(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Runs an INSERT or UPDATE of the values whose column the table has. With
        /// <paramref name="where"/> null the row is inserted, otherwise the rows matching it are
        /// updated (its parameters are in <paramref name="whereParameters"/>). Gives the rows
        /// changed.
        /// </summary>
        protected int Write(string table, IDictionary<string, object> values, string where, params SQLiteParameter[] whereParameters)
        {
            List<string> names = new List<string>();
            List<SQLiteParameter> parameters = new List<SQLiteParameter>();
            foreach (KeyValuePair<string, object> pair in values)
            {
                if (HasColumn(table, pair.Key))
                {
                    names.Add(pair.Key);
                    parameters.Add(new SQLiteParameter("@v_" + pair.Key, pair.Value ?? DBNull.Value));
                }
            }
            if (names.Count == 0)
            {
                return 0;
            }
            string sql;
            if (where == null)
            {
                sql = "INSERT INTO " + table + " (" + string.Join(", ", names.ToArray()) + ") VALUES (@v_"
                    + string.Join(", @v_", names.ToArray()) + ")";
            }
            else
            {
                List<string> sets = new List<string>();
                foreach (string name in names)
                {
                    sets.Add(name + " = @v_" + name);
                }
                sql = "UPDATE " + table + " SET " + string.Join(", ", sets.ToArray()) + " WHERE " + where;
                parameters.AddRange(whereParameters);
            }
            return db.ExecuteNonQuery(sql, parameters.ToArray());
        }

        private HashSet<string> GetColumns(string table)
        {
            HashSet<string> set;
            if (!columns.TryGetValue(table, out set))
            {
                set = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                if (File.Exists(dbPath) || transaction != null)
                {
                    using (SQLiteDataReader reader = db.ExecuteReader("PRAGMA table_info(" + table + ")"))
                    {
                        while (reader.Read())
                        {
                            set.Add(reader.GetString(1));
                        }
                    }
                }
                columns[table] = set;
            }
            return set;
        }

        protected static string Text(SQLiteDataReader reader, int index)
        {
            return reader.IsDBNull(index) ? null : Convert.ToString(reader.GetValue(index), CultureInfo.InvariantCulture);
        }

        protected static int Int(SQLiteDataReader reader, int index)
        {
            return reader.IsDBNull(index) ? 0 : Convert.ToInt32(reader.GetValue(index), CultureInfo.InvariantCulture);
        }

        protected static long Long(SQLiteDataReader reader, int index)
        {
            return reader.IsDBNull(index) ? 0L : Convert.ToInt64(reader.GetValue(index), CultureInfo.InvariantCulture);
        }

        /// <summary>A time kept as seconds since 2001 (Core Data), as local time; NULL or 0 give DateTime.MinValue.</summary>
        protected static DateTime Date2001(SQLiteDataReader reader, int index)
        {
            if (reader.IsDBNull(index))
            {
                return DateTime.MinValue;
            }
            // Core Data declares these columns TIMESTAMP, which GetValue would parse as text.
            return DateTimeUtils.DateTimeFrom2001(reader.GetDouble(index));
        }

        /// <summary>The value of a time as seconds since 2001 (DateTime.MinValue gives NULL).</summary>
        protected static object ToDate2001(DateTime time)
        {
            return time == DateTime.MinValue ? (object)DBNull.Value : DateTimeUtils.ToEpoch2001(time);
        }
    }
}
