using System;
using System.Data;
using ZALRELIN.Common.Data;
using ZALRELIN.Common;
using Mono.Data.Sqlite;
#if WIN32
using System.Data.SQLite;
#endif
using ZALRELIN.Utility.Security;
using Media.Backup;
namespace ZALRELIN.Device.IOS.SmartPhone
{
    public class SqliteMethods
    {
        public static int GetIntValue(SqliteHelper dataHelper, string sql,
           SqliteParameter[] sqlParams, string param, bool allowNull)
        {
            object value = GetValue(dataHelper, sql, sqlParams, param, allowNull);
            return value != null ? Convert.ToInt32(value) : 0;
        }

        public static long GetLongValue(SqliteHelper dataHelper, string sql,
          SqliteParameter[] sqlParams, string param, bool allowNull)
        {
            object value = GetValue(dataHelper, sql, sqlParams, param, allowNull);
            return value != null ? Convert.ToInt64(value) : 0;
        }

        public static string GetStringValue(SqliteHelper dataHelper, string sql, SqliteParameter[] sqlParams,
            string param, bool allowNull)
        {
            object value = GetValue(dataHelper, sql, sqlParams, param, allowNull);
            return value == null ? string.Empty : value.ToString();
        }

        private static object GetValue(SqliteHelper sqliteHelper, string sql,
            SqliteParameter[] sqlParams, string param, bool allowNull)
        {
            if (sqlParams != null)
            {
                DataTable table = sqliteHelper.ExecuteDataTable(sql, sqlParams);
                if (table != null && table.Rows.Count > 0)
                {
                    if (table.Rows.Count != 1)
                    {
                        throw new ArgumentException("获取的值不唯一！：" + sql);
                    }

                    if (!(table.Rows[0][param] is DBNull))
                    {
                        return table.Rows[0][param];
                    }
                }
            }
            else
            {
                string value = sqliteHelper.ExecuteGetFiled(sql);
                if (!string.IsNullOrEmpty(value))
                {
                    return value;
                }
            }

            if (allowNull)
            {
                return null;
            }

            throw new ArgumentException("获取失败：" + param + "-" + sql);
        }

        public static void ExcuteSql(SqliteHelper dataHelper, string sql, SqliteParameter[] sqlParams, bool allowZero)
        {
            int result = 0;

            if (sqlParams != null)
            {
                result = dataHelper.ExecuteNonQuery(sql, sqlParams);
            }
            else
            {
                result = dataHelper.ExecuteNonQuery(sql);
            }

            if (result == 0 && !allowZero)
            {
                throw new ArgumentException("没有一行受影响！ " + sql);
            }
        }
    }
}
