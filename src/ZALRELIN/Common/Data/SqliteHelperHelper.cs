using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using System.Reflection;
using System.Text;
using ZALRELIN.Device;

namespace ZALRELIN.Common.Data
{
    /// <summary>
    /// Writes a row object (public fields named like the columns) to a table by the state of the
    /// item it belongs to: an added item inserts the row, a modified one updates it, a deleted one
    /// deletes it. A field named ROWID is the key: it is left out of an insert while 0 (SQLite
    /// gives the row its id) and picks the row of an update or delete. A table without ROWID
    /// field (a join table) is matched on all its columns.
    /// </summary>
    public static class SqliteHelperHelper
    {
        private const string KeyColumn = "ROWID";

        /// <summary>
        /// Writes <paramref name="row"/> by <paramref name="state"/>; gives the rows changed.
        /// </summary>
        public static int UpdateTableByDataItem(SqliteHelper helper, string tableName, DataItemState state, object row)
        {
            return UpdateTableByDataItem(helper, tableName, state, null, row);
        }

        /// <summary>
        /// As the other overload; an update with <paramref name="original"/> writes only the
        /// columns whose value differs from it (none: nothing is written).
        /// </summary>
        public static int UpdateTableByDataItem(SqliteHelper helper, string tableName, DataItemState state, object original, object row)
        {
            if (row == null)
            {
                throw new ArgumentNullException("row");
            }
            FieldInfo[] fields = row.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public);
            FieldInfo key = Array.Find(fields, f => f.Name == KeyColumn);
            switch (state)
            {
                case DataItemState.Added:
                    return Insert(helper, tableName, fields, key, row);
                case DataItemState.Modified:
                    return Update(helper, tableName, fields, key, original, row);
                case DataItemState.Deleted:
                    return Delete(helper, tableName, fields, key, row);
                default:
                    return 0;
            }
        }

        private static int Insert(SqliteHelper helper, string tableName, FieldInfo[] fields, FieldInfo key, object row)
        {
            List<string> columns = new List<string>();
            List<DbParameter> parameters = new List<DbParameter>();
            foreach (FieldInfo field in fields)
            {
                object value = field.GetValue(row);
                if (field == key && IsZero(value))
                {
                    continue;
                }
                columns.Add(field.Name);
                parameters.Add(new SQLiteParameter("@" + field.Name, ToDbValue(value)));
            }
            string sql = "insert into " + tableName + " (" + string.Join(", ", columns) + ") values (" +
                string.Join(", ", columns.ConvertAll(c => "@" + c)) + ")";
            return helper.ExecuteNonQuery(sql, parameters.ToArray());
        }

        private static int Update(SqliteHelper helper, string tableName, FieldInfo[] fields, FieldInfo key, object original, object row)
        {
            if (key == null)
            {
                return 0;
            }
            List<string> sets = new List<string>();
            List<DbParameter> parameters = new List<DbParameter>();
            foreach (FieldInfo field in fields)
            {
                if (field == key)
                {
                    continue;
                }
                object value = field.GetValue(row);
                if (original != null && ValueEquals(field.GetValue(original), value))
                {
                    continue;
                }
                sets.Add(field.Name + " = @" + field.Name);
                parameters.Add(new SQLiteParameter("@" + field.Name, ToDbValue(value)));
            }
            if (sets.Count == 0)
            {
                return 0;
            }
            parameters.Add(new SQLiteParameter("@key_" + KeyColumn, key.GetValue(row)));
            string sql = "update " + tableName + " set " + string.Join(", ", sets) + " where " + KeyColumn + " = @key_" + KeyColumn;
            return helper.ExecuteNonQuery(sql, parameters.ToArray());
        }

        private static int Delete(SqliteHelper helper, string tableName, FieldInfo[] fields, FieldInfo key, object row)
        {
            List<string> conditions = new List<string>();
            List<DbParameter> parameters = new List<DbParameter>();
            foreach (FieldInfo field in key != null ? new FieldInfo[] { key } : fields)
            {
                conditions.Add(field.Name + " = @" + field.Name);
                parameters.Add(new SQLiteParameter("@" + field.Name, ToDbValue(field.GetValue(row))));
            }
            string sql = "delete from " + tableName + " where " + string.Join(" and ", conditions);
            return helper.ExecuteNonQuery(sql, parameters.ToArray());
        }

        private static bool IsZero(object value)
        {
            return value == null || Convert.ToInt64(value) == 0;
        }

        /// <summary>Enums go in as their numbers, booleans as 0 or 1, null as NULL.</summary>
        private static object ToDbValue(object value)
        {
            if (value == null)
            {
                return DBNull.Value;
            }
            if (value is Enum)
            {
                return Convert.ToInt64(value);
            }
            if (value is bool)
            {
                return (bool)value ? 1 : 0;
            }
            return value;
        }

        private static bool ValueEquals(object a, object b)
        {
            byte[] ba = a as byte[];
            byte[] bb = b as byte[];
            if (ba != null && bb != null)
            {
                if (ba.Length != bb.Length)
                {
                    return false;
                }
                for (int i = 0; i < ba.Length; i++)
                {
                    if (ba[i] != bb[i])
                    {
                        return false;
                    }
                }
                return true;
            }
            return Equals(a, b);
        }
    }
}
