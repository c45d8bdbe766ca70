/*
 * Static helpers that run SQL through a SqliteHelper and turn single-value query results into int,
 * long or string. Every getter goes through GetSqlResult, which picks either a parameterized table
 * query or a plain single-field query. Its allowNull argument decides whether an empty result
 * becomes null or an exception.
 */
using System;
using ZALRELIN.Common;
using ZALRELIN.Common.Data;
using Mono.Data.Sqlite;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// .sqlitedb表的操作方法
    /// </summary>
    public class SqliteMethods
    {
        #region 执行表的操作数据库字符串
        /// <summary>
        /// 执行表的操作数据库字符串
        /// </summary>
        /// <param name="dataHelper">表操作类</param>
        /// <param name="sql">SQL字符串</param>
        /// <param name="sqlParams">SQL字符串参数</param>
        /// <param name="allowZero">允许ExecuteNonQuery的结果返回0 【bool】</param>
        public static void ExcuteSql(SqliteHelper dataHelper, string sql, SqliteParameter[] sqlParams, bool allowZero)
        {
            int iPromt = 0;
            if (sqlParams != null)
            {
                iPromt = dataHelper.ExecuteNonQuery(sql, sqlParams);
            }
            else
            {
                iPromt = dataHelper.ExecuteNonQuery(sql);
            }

            // Zero affected rows is only logged, with the SQL text, unless allowZero is true;
            // nothing is thrown.
            if (iPromt == 0)
                if (allowZero == false)
                    Loger.WriteLine("SqliteMethods.ExcuteSql():" + sql, LogerLevel.Error);
        }
        #endregion

        #region .sqlitedb表的查询结果为int
        /// <summary>
        /// Any exception, including an empty result with allowNull false or a value that cannot be
        /// converted, yields 0, so allowNull has no visible effect here.
        /// </summary>
        public static int GetIntValue(SqliteHelper dataHelper, string sql, SqliteParameter[] sqlParams, string param, bool allowNull)
        {
            try
            {
                var ret = GetSqlResult(dataHelper, sql, sqlParams, param, allowNull);

                if (ret != null)
                {
                    return Convert.ToInt32(ret);
                }

                return 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }
        #endregion

        #region .sqlitedb表的查询结果为long
        /// <summary>
        /// Unlike GetIntValue, this method lets exceptions reach the caller; a null result becomes
        /// 0.
        /// </summary>
        public static long GetLongValue(SqliteHelper dataHelper, string sql, SqliteParameter[] sqlParams, string param, bool allowNull)
        {
            var ret = GetSqlResult(dataHelper, sql, sqlParams, param, allowNull);

            if (ret != null)
            {
                return Convert.ToInt64(ret);
            }

            return 0;
        }
        #endregion

        #region .sqlitedb表的查询结果为string
        /// <summary>
        /// A null result becomes an empty string; exceptions propagate to the caller.
        /// </summary>
        public static string GetStringValue(SqliteHelper dataHelper, string sql, SqliteParameter[] sqlParams, string param, bool allowNull)
        {
            var ret = GetSqlResult(dataHelper, sql, sqlParams, param, allowNull);

            if (ret == null) return string.Empty;
            return ret.ToString();
        }
        #endregion

        #region 获取表的值
        /// <summary>
        /// On the parameterized path, more than one row throws even when allowNull is true. Zero
        /// rows, a null table or a DBNull in column param fall through to the allowNull check. On
        /// the plain path, param is not used for the lookup, and an empty or null field falls
        /// through the same way.
        /// </summary>
        private static object GetSqlResult(SqliteHelper dataHelper, string sql, SqliteParameter[] sqlParams, string param, bool allowNull)
        {
            if (sqlParams != null)
            {
                var table = dataHelper.ExecuteDataTable(sql, sqlParams);
                if (table != null)
                {
                    if (table.Rows.Count > 0)
                    {
                        if (table.Rows.Count != 1)
                        {
                            throw new ArgumentException("Sql 查询结果出错:" + sql);
                        }
                        if (!(table.Rows[0][param] is DBNull))
                        {
                            return table.Rows[0][param];
                        }
                    }
                }
            }
            else
            {
                string ret = dataHelper.ExecuteGetField(sql);
                if (!string.IsNullOrEmpty(ret))
                {
                    // This path returns a string, so the int and long getters parse it; for
                    // example, "12" becomes 12.
                    return ret;
                }
            }

            if (allowNull)
            {
                return null;
            }

            throw new ArgumentException("查询结果为空:" + param + "," + sql);
        }
        #endregion
    }
}
