/*
 * Wraps Mono.Data.Sqlite with small helpers that open and close connections, run statements, read
 * a single string or a yes-or-no result, check for a table, vacuum a file and read a whole
 * database file into memory. Most helpers catch every exception, write it through Loger at error
 * level and turn it into false, an empty string or null rather than throwing. Helpers that take a
 * SqliteConnection leave it open for the caller to close with CloseSQLite. Helpers that take a
 * path open their own connection through OpenSQLite and close it again. IsSqliteFile combines a
 * header check with a test open and close.
 */
using System;
using System.Data;
using System.IO;
using System.Text;
using System.Collections.Generic;
using Mono.Data.Sqlite;
using ZALRELIN.Common;

namespace ZALRELIN.Device.IOS
{
    public static class SQLiteHelper
    { 
        /// <summary>
        /// 根据sqlite 文件签名判断文件格式是否有效
        /// </summary>
        /// <param name="dbpath">sqlite 文件路径</param>
        public static bool IsSqliteFile(string dbpath)
        {
            // successed starts as true and each failed step clears it; a missing file is logged
            // and returns at once.
            bool successed = true;
            if (!File.Exists(dbpath))
            {
                Loger.WriteLine(string.Format("文件:{0} 不存在. ", dbpath), LogerLevel.Error);
                return false;
            }
            try
            {
                // The file is opened only to read its first bytes, and it is closed before any
                // SQLite connection is made, so the stream and the connection never hold the file
                // at the same time.
                using (FileStream fs = new FileStream(dbpath, FileMode.Open))
                {
                    try
                    {
                        byte[] data = new byte[15];
                        int len = fs.Read(data, 0, 15);
                        fs.Close();
                        byte[] bytes = new byte[] { 0x53, 0x51, 0x4C, 0x69, 0x74, 0x65, 0x20, 0x66, 0x6F, 0x72, 0x6D, 0x61, 0x74, 0x20, 0x33 };
                        // The header must contain the fixed 15-byte signature array; a negative
                        // index from IOSUtils.FindIndex is taken as no match.
                        int index = IOSUtils.FindIndex(data, bytes, 0);

                        if (index < 0)
                            successed = false;
                    }
                    catch (Exception e)
                    {
                        Loger.WriteLine("检查数据库存文件失败:" + e.Message, LogerLevel.Error);
                        successed = false;
                        fs.Close();
                    }
                }

                // Passing the header check is not enough: the file must also open and close
                // through SqliteConnection to count as valid.
                if (successed)
                {
                    SqliteConnection conn = null;
                    try
                    {
                        // OpenSQLite returns false for a failed open; a successful open is
                        // followed straight away by a close, and the close result becomes the
                        // answer.
                        successed = OpenSQLite(dbpath, out conn);
                        if (successed)
                            successed = CloseSQLite(conn);

                    }
                    catch (Exception)
                    {
                        successed = CloseSQLite(conn);
                    }
                }
            }
            catch (Exception e)
            {
                Loger.WriteLine("数据库文件打开失败:" + e.Message, LogerLevel.Error);
                successed = false;
            }



            return successed;
        }



        /// <summary>
        /// 指定表格中是否存在指定的记录 是否加索引
        /// </summary>
        /// <param name="sqltext"></param>
        /// <param name="sqlparmers"></param>
        public static bool ExsitRecodeinTable(SqliteConnection conn, string sqltext, SqliteParameter[] sqlparmers)
        {
            // Only the first row's first column is read. A null value, or an integer of 0 or less,
            // gives false, and a positive integer gives true, so a count query fits: 3 gives true,
            // 0 gives false. No rows, or any exception, also gives false.
            bool bexsit = false;

            try
            {
                // The connection is used as given and stays open; only the command and the reader
                // are disposed here.
                using (SqliteCommand cmd = new SqliteCommand(sqltext, conn))
                {
                    // With null parameters, the statement runs exactly as written.
                    if (sqlparmers != null)
                        cmd.Parameters.AddRange(sqlparmers);

                    using (SqliteDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            if (reader.IsDBNull(0))
                                bexsit = false;
                            else
                            {
                                int rank = reader.GetInt32(0);
                                if (rank <= 0)
                                    bexsit = false;
                                else
                                    bexsit = true;
                            }
                            // The break stops after the first row, so later rows never change the
                            // answer.
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Loger.WriteLine("读取表格数据错误:" + e.Message, LogerLevel.Error);
                bexsit = false;
            }

            return bexsit;
        }

        /// <summary>
        /// 指定表格中是否存在指定的记录
        /// </summary>
        public static bool ExsitRecodeinTable(SqliteConnection conn, string sqltext)
        {
            // Follows the same first-row rule as the parameterized overload, for statements that
            // have no parameters.
            bool bexsit = false;

            try
            {
                using (SqliteCommand cmd = new SqliteCommand(sqltext, conn))
                {
                    using (SqliteDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            if (reader.IsDBNull(0))
                                bexsit = false;
                            else
                            {
                                int rank = reader.GetInt32(0);
                                if (rank <= 0)
                                    bexsit = false;
                                else
                                    bexsit = true;
                            }
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Loger.WriteLine("读取表格数据错误:" + e.Message, LogerLevel.Error);
                bexsit = false;
            }

            return bexsit;
        }




        /// <summary>
        /// 指定表格中是否存在指定的记录 是否加索引
        /// </summary>
        /// <param name="dbpath">数据库路径</param>
        /// <param name="sqltext">SQL语句</param>
        /// <param name="sqlparmers">SQL中参数</param>
        public static bool ExsitRecodeinTable(string dbpath, string sqltext, SqliteParameter[] sqlparmers)
        {
            bool bexsit = false;
            SqliteConnection conn = null;
            try
            {
                // OpenSQLite returns false without throwing when the file is missing, so a
                // nonexistent database simply yields false.
                bexsit = OpenSQLite(dbpath, out conn);
                if (bexsit)
                {
                    // bexsit still holds the open result, so it is reset here; a query that
                    // returns no rows then reports false.
                    bexsit = false;
                    using (SqliteCommand cmd = new SqliteCommand(sqltext, conn))
                    {
                        if (sqlparmers != null)
                            cmd.Parameters.AddRange(sqlparmers);

                        using (SqliteDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                if (reader.IsDBNull(0))
                                    bexsit = false;
                                else
                                {
                                    int rank = reader.GetInt32(0);
                                    if (rank <= 0)
                                        bexsit = false;
                                    else
                                        bexsit = true;
                                }
                                break;
                            }
                        }
                    }
                }


            }
            catch (Exception e)
            {
                Loger.WriteLine("打开表格时错误:" + e.Message, LogerLevel.Error);
                bexsit = false;
            }
            // This close sits outside the try, so the connection is closed both after success and
            // after a caught exception.
            if (conn != null)
                CloseSQLite(conn);

            return bexsit;
        }


        /// <summary>
        /// 指定表格中是否存在指定的记录
        /// </summary>
        /// <param name="dbpath">数据库路径</param>
        /// <param name="sqltext">SQL语句</param>
        public static bool ExsitRecodeinTable(string dbpath, string sqltext)
        {
            // This path-based variant takes no parameters: it opens the database, applies the same
            // first-row rule and closes the connection itself.
            bool bexsit = false;
            SqliteConnection conn = null;

            try
            {
                bexsit = OpenSQLite(dbpath, out conn);
                if (bexsit)
                {
                    bexsit = false;
                    using (SqliteCommand cmd = new SqliteCommand(sqltext, conn))
                    {
                        using (SqliteDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                if (reader.IsDBNull(0))
                                    bexsit = false;
                                else
                                {
                                    int rank = reader.GetInt32(0);
                                    if (rank <= 0)
                                        bexsit = false;
                                    else
                                        bexsit = true;
                                }
                                break;
                            }
                        }
                    }
                }


            }
            catch (Exception e)
            {
                Loger.WriteLine("打开表格时错误:" + e.Message, LogerLevel.Error);
                bexsit = false;
            }
            if (conn != null)
                CloseSQLite(conn);

            return bexsit;

        }


        /// <summary>
        /// 优化
        /// </summary>
        public static bool SetSQLiteVacuum(string dbpath)
        {
            // Returns false without logging when the file is missing; otherwise the result follows
            // the open and the VACUUM statement.
            bool successed = true;
            try
            {
                if (!File.Exists(dbpath))
                    return false;

                SqliteConnection conn;
                successed = OpenSQLite(dbpath, out conn);
                if (successed)
                {
                    SqliteCommand command = new SqliteCommand(conn);
                    // VACUUM rebuilds the whole database file to reclaim free pages, so it can
                    // take a while on large files, and SQLite refuses it inside an open
                    // transaction.
                    command.CommandText = "VACUUM;";
                    command.ExecuteNonQuery();
                    command.Dispose();
                    CloseSQLite(conn);

                }

            }
            catch (Exception e)
            {
                Loger.WriteLine("优化数据时错误:" + e.Message, LogerLevel.Error);
                successed = false;
            }

            return successed;

        }


        /// <summary>
        /// 数据库中是否存在指定的表格
        /// </summary>
        public static bool ExsitTable(SqliteConnection conn, string tablename)
        {
            bool bexsit = false;
            try
            {
                // The table name is bound as a parameter rather than concatenated into the SQL. A
                // null name is passed as an empty string, which matches no table.
                string sqltext = "select name from sqlite_master where type = 'table' and name = @tablename;";
                using (SqliteCommand cmd = new SqliteCommand(sqltext, conn))
                {
                    cmd.Parameters.AddWithValue("@tablename", tablename ?? string.Empty);

                    using (SqliteDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // A row counts only when its first column is not null and reads as a
                            // positive integer.
                            if (!reader.IsDBNull(0))
                            {
                                int rank = reader.GetInt32(0);
                                if (rank > 0)
                                {
                                    bexsit = true;
                                    break;
                                }
                            }

                        }
                        reader.Close();
                    }

                    cmd.Dispose();
                }
            }
            catch (Exception e)
            {
                Loger.WriteLine("读取表格是否存在错误:" + e.Message, LogerLevel.Error);
                // Any failure reports true, so an error is treated as the table being present
                // rather than absent.
                bexsit = true;
            }

            return bexsit;
        }

        /// <summary>
        /// 删除数据库中的记录
        /// </summary>
        /// <param name="strsql">sql语句</param>
        /// <param name="sqlconn">数据库链接</param>
        /// <returns>执行是否成功</returns>
        public static bool DeleteSQLite(string strsql, SqliteConnection sqlconn)
        {
            // Runs strsql as a non-query and does not check the affected-row count, so a statement
            // that matches no rows still returns true.
            bool successed = true;

            try
            {
                using (SqliteCommand command = new SqliteCommand(sqlconn))
                {
                    command.CommandText = strsql;
                    int ret = command.ExecuteNonQuery();
                    command.Dispose();
                }

            }
            catch (Exception ex)
            {
                Loger.WriteLine("SQLite删除数据失败:" + ex.Message, LogerLevel.Error);
                successed = false;
            }

            return successed;
        }

        /// <summary>
        /// 打开Sqlite数据库
        /// </summary>
        /// <param name="dbpath">数据库的路径</param>
        /// <param name="password">数据库密码(制式支持)</param>
        /// <param name="sqlconn">返回一个数据的link 句柄</param>
        public static bool OpenSQLite(string dbpath, string password, out SqliteConnection sqlconn)
        {
            // Unlike the path-only overload, this one does not check that the file exists before
            // opening it.
            bool successed = true;
            sqlconn = null;
            try
            {
                // The builder sets only the data source, so every other setting keeps the
                // provider's default.
                SqliteConnectionStringBuilder conn_str_build = new SqliteConnectionStringBuilder();
                conn_str_build.DataSource = dbpath;


                sqlconn = new SqliteConnection();
                sqlconn.ConnectionString = conn_str_build.ToString();
                sqlconn.Open();
            }
            catch (Exception ex)
            {
                Loger.WriteLine("SQLite数据打开失败:" + ex.Message, LogerLevel.Error);
                successed = false;
                // On failure, a partly created connection is closed and the out value is set to
                // null, so callers only need to test the returned bool.
                if (sqlconn != null)
                    sqlconn.Close();
                sqlconn = null;
            }


            return successed;
        }



        /// <summary>
        /// 打开sqlite数据库
        /// </summary>
        /// <param name="dbpath">数据库的路径</param>
        /// <param name="bReadOnly"> 以只读方式打开数据库</param>
        public static SqliteConnection OpenSQLite(string dbpath, bool bReadOnly)
        {
            // Returns the open connection, or null for a missing file or a failed open; the caller
            // owns any connection returned.
            SqliteConnection sqlconn = null;
            try
            {

                if (!File.Exists(dbpath))
                    return null;


                string conn_str_build = string.Empty;

                // Read Only=True is added to the connection string so that writes through this
                // connection fail.
                if (bReadOnly)
                    conn_str_build = string.Format("Data Source={0};Read Only=True;", dbpath);
                else
                    conn_str_build = string.Format("Data Source={0};", dbpath);


                sqlconn = new SqliteConnection(conn_str_build);
                sqlconn.Open();
            }
            catch (Exception ex)
            {
                Loger.WriteLine("SQLite数据打开失败:" + ex.Message, LogerLevel.Error);
                if (sqlconn != null)
                    sqlconn.Close();
                sqlconn = null;
            }


            return sqlconn;


        }

        /// <summary>
        /// 打开sqlite数据库
        /// </summary>
        public static bool OpenSQLite(string dbpath, out SqliteConnection sqlconn)
        {
            bool successed = true;
            sqlconn = null;
            try
            {

                // A missing file returns false with sqlconn still null and nothing logged.
                if (!File.Exists(dbpath))
                    return false;

                SqliteConnectionStringBuilder conn_str_build = new SqliteConnectionStringBuilder();
                conn_str_build.DataSource = dbpath;

                // On success, the caller owns the open connection and should close it, for example
                // with CloseSQLite.
                sqlconn = new SqliteConnection();
                sqlconn.ConnectionString = conn_str_build.ToString();
                sqlconn.Open();
            }
            catch (Exception ex)
            {
                Loger.WriteLine("SQLite数据打开失败:" + ex.Message, LogerLevel.Error);
                successed = false;
                if (sqlconn != null)
                    sqlconn.Close();
                sqlconn = null;
            }

            return successed;


        }


        /// <summary>
        /// 数据库执行读字符串
        /// </summary>
        /// <param name="sqlconn">数据库链接</param>
        /// <param name="strsql">读字符语句</param>
        /// <returns>返回执行结果 失败返回空字符串 否则返回取得的字符串</returns>
        public static string ExceSQLiteStr(SqliteConnection sqlconn, string strsql, SqliteParameter[] sqlparmers)
        {
            // Returns the first non-null value of column 0 across the rows. No rows, only nulls,
            // or an error all give an empty string, so a stored empty string cannot be told apart
            // from a failure.
            string ret = string.Empty;
            try
            {
                using (SqliteCommand command = new SqliteCommand(sqlconn))
                {
                    if (sqlparmers != null)
                        command.Parameters.AddRange(sqlparmers);

                    // Parameters can be added before the text is set, because they are bound only
                    // when the command runs.
                    command.CommandText = strsql;
                    using (SqliteDataReader int_reader = command.ExecuteReader())
                    {
                        while (int_reader.Read())
                        {
                            if (!int_reader.IsDBNull(0))
                            {
                                ret = int_reader.GetString(0);
                                break;
                            }
                        }
                        // The loop breaks at the first non-null value, so later rows are never
                        // read.
                        int_reader.Dispose();
                    }
                    command.Dispose();
                }
            }
            catch (Exception ex)
            {
                Loger.WriteLine(string.Format("SQLite数据读字符串失败 \'{0}\' :{1}", strsql, ex.Message), LogerLevel.Error);
                ret = String.Empty;
            }



            return ret;
        }



        /// <summary>
        /// 执行SQLite语句
        /// </summary>
        /// <param name="sqlconn">数据库链接</param>
        /// <param name="strsql">sql 语句</param>
        /// <returns>执行是否成功</returns>
        public static bool ExceSQLite(SqliteConnection sqlconn, string strsql, SqliteParameter[] sqlparmers)
        {
            // Returns true when ExecuteNonQuery completes, whatever the number of affected rows;
            // an error is logged together with the statement and gives false.
            bool successed = true;

            try
            {
                using (SqliteCommand command = new SqliteCommand(sqlconn))
                {
                    if (sqlparmers != null)
                        command.Parameters.AddRange(sqlparmers);

                    command.CommandText = strsql;
                    int ret = command.ExecuteNonQuery();
                    command.Dispose();
                }

            }
            catch (Exception ex)
            {
                Loger.WriteLine(strsql + "执行失败:\t" + ex.Message, LogerLevel.Error);
                successed = false;
            }

            return successed;
        }

        /// <summary>
        /// 执行SQLite语句
        /// </summary>
        /// <param name="sqlconn">数据库链接</param>
        /// <param name="strsql">sql 语句</param>
        /// <returns>执行是否成功</returns>
        public static bool ExceSQLite(SqliteConnection sqlconn, string strsql)
        {
            // Behaves like the parameterized overload, for statements that have no parameters.
            bool successed = true;

            try
            {
                using (SqliteCommand command = new SqliteCommand(sqlconn))
                {
                    command.CommandText = strsql;
                    int ret = command.ExecuteNonQuery();
                    command.Dispose();
                }

            }
            catch (Exception ex)
            {
                Loger.WriteLine(strsql + "执行失败:\t" + ex.Message, LogerLevel.Error);
                successed = false;
            }

            return successed;
        }


        /// <summary>
        /// 关闭数据
        /// </summary>
        public static bool CloseSQLite(SqliteConnection sqlconn)
        {
            // A null connection is accepted and reported as success.
            bool successed = true;
            try
            {
                if (sqlconn != null)
                {
                    sqlconn.Close();
                    // This clears only the local parameter; the caller's variable still refers to
                    // the now-closed connection.
                    sqlconn = null;

                }

            }
            catch (Exception e)
            {
                Loger.WriteLine("关闭数据库操作时出错:" + e.Message, LogerLevel.Error);
                successed = false;
            }

            return successed;
        }

        /// <summary>
        /// 获取sqlite数据
        /// </summary>
        /// <param name="dbpath">sqlite 的数据路径</param>
        /// <returns>读取的数据库 如果成功返回 数据库的全部数据 不成功 就返回null</returns>
        public static byte[] GetSQLiteDB(string dbpath)
        {
            // A missing file returns null before anything is opened.
            if (!File.Exists(dbpath))
                return null;

            try
            {
                // The array is sized to the whole file, so the entire database is held in memory
                // at once.
                FileStream fs = new FileStream(dbpath, FileMode.Open);
                byte[] data = new byte[fs.Length];

                long bytesLeft = fs.Length;

                // For example, a 4096-byte file reads 4096 bytes into offset 0, leaving Position
                // at 4096 and bytesLeft at 0, so the loop runs once.
                while (fs.Position < fs.Length)
                {
                    if (bytesLeft > int.MaxValue)
                    {
                        fs.Read(data, 0, int.MaxValue);
                        bytesLeft = int.MaxValue;
                    }
                    else
                        fs.Read(data, 0, (int)bytesLeft);

                    // Seeking to the current position leaves the stream where the read stopped.
                    long seek_position = fs.Seek(fs.Position, SeekOrigin.Begin);
                    bytesLeft = fs.Length - bytesLeft;

                }

                fs.Close();

                return data;
            }
            catch (Exception e)
            {
                // On any failure the error is logged and null is returned, the same result as for
                // a missing file.
                Loger.WriteLine("导出SQLite数据文件出错:" + e.Message, LogerLevel.Error);
                return null;
            }



        }


    }
}
