/*
 * Maintains a SQLite Manifest.db for a backup folder: it creates the file with its tables, then
 * inserts, rewrites or deletes rows of the Files table keyed by fileID. Each row's file blob is a
 * keyed-archive property list built by MakeFileContent and MakeNSArrays from an MBFileRecord. With
 * bHash set, that list also carries a 20-byte hash of the copied file on the PC. The second
 * ModifyNode reads an existing blob, swaps an old hash for a new one in ModifyBackup, and writes
 * the blob back. Every public method opens its own SqliteHelper on the given path, so
 * CreateNewManifestDB must have produced the database before the other calls run.
 */
using System;
using ZALRELIN.Common;
using System.IO;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Data;
using System.Data.SQLite;
using ZALRELIN.Common.Data;
using ZALRELIN.Serialization;
using Microsoft.Win32.SafeHandles;



namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// Manifest.db管理类
    /// 用于管理Manifest.db，Manifest.db是一个数据库文件，
    /// 用于存储所有备份文件相关的文件heads信息（即在Manifest.db中称为NSArray字段）
    /// </summary>
    public class ManifestDBManger
    {
        /// <summary>
        /// The parameter names here must match those produced by MakeFileSqliteParameters; fileID
        /// is the primary key, so a second insert with an existing key cannot add a row.
        /// </summary>
        private static string INSERT_SQL = "INSERT INTO Files(fileID,domain,relativePath,flags,file) values(@fileID,@domain,@relativePath,@flags,@file)";
        /// <summary>
        /// Only the file blob is rewritten; domain, relativePath and flags keep their inserted
        /// values, and an unknown fileID changes zero rows, which the callers report as false.
        /// </summary>
        private static string UPDATE_SQL = "UPDATE Files set file=@file where fileID=@fileID";
        private static string DELETE_SQL = "DELETE FROM Files where fileID=@fileID";
        /// <summary>
        /// These statements run in order on a new database: three table definitions first, then two
        /// fixed seed rows in apps_data with ids 1 and 2.
        /// </summary>
        private static string[] INIT_SQL = new string[] { "CREATE TABLE Files (fileID varchar PRIMARY KEY,domain varchar,relativePath varchar,flags integer,file blob)",
                                                  "CREATE TABLE apps_data (id INTEGER PRIMARY KEY,name text,data blob)",
                                                  "CREATE TABLE apps_meta (id INTEGER PRIMARY KEY,name text,bundle text,status text,exist text)" ,
                                                  "INSERT INTO apps_data (id, name, data) VALUES (1, 'dirty', X'01')",
                                                  "INSERT INTO apps_data (id, name, data) VALUES (2, 'undefined', X'07000000000000007374686D61726B')" };

        /// <summary>
        /// 创建一个Manifest数据库文件
        /// </summary>
        /// <param name="backupdir">Manifest.db所在路径</param>
        /// <returns>操作是否成功，true为成功，反之失败</returns>
        public static bool CreateNewManifestDB(string backupdir)
        {
            // Starts true, so an already existing database file counts as success; only a caught
            // exception turns it false.
            bool bRetVal = true;
            try
            {
                // 如果backupdir路径不存在，则创建backupdir路径
                if (Directory.Exists(backupdir) == false)
                {
                    Directory.CreateDirectory(backupdir);
                }

                //备份文件存在，则只创建一次备份文件
                string manifestDBPath = Path.Combine(backupdir, WMConstants.Backup_Manifest_DB_File);
                // An existing file is left as it is; its tables are neither checked nor recreated.
                if (File.Exists(manifestDBPath) == false)
                {
                    if (SqliteHelper.CreateNewDB(manifestDBPath))
                    {
                        using (SqliteHelper helper = new SqliteHelper(manifestDBPath))
                        {
                            // Statements run one at a time; an exception thrown partway leaves the
                            // tables already created in place and is handled by the catch below.
                            foreach (string sql in INIT_SQL)
                            {
                                int result = helper.ExecuteNonQuery(sql);
                            }
                            helper.Close();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs and returns false instead of rethrowing, unlike the other public methods,
                // which do not catch exceptions.
                Loger.WriteLine("CreateNewDB(manifestdbpath) exception:" + ex, LogerLevel.Error);
                bRetVal = false;
            }

            return bRetVal;
        }

        /// <summary>
        /// 为Manifest.db文件添加备份文件头信息
        /// </summary>
        /// <param name="manifestdbpath">Manifest.db文件全路径</param>
        /// <param name="record">备份文件头</param>
        /// <param name="destpath">要备份的文件在PC机的存储全路径（备份该文件时写入的）</param>
        /// <param name="bHash">文件是否是被散列过的文件</param>
        /// <returns>操作是否成功，true为成功，反之失败</returns>
        public static bool AddNode(string manifestdbpath, MBFileRecord record, string destpath, bool bHash)
        {
            string sql = INSERT_SQL;

            // The blob is built before the insert runs, so with bHash set the hash of destpath is
            // computed even when the insert then fails.
            return InsertOrUpdateFile(manifestdbpath, sql, record, MakeFileContent(record, bHash, destpath));
        }


        public static bool DeleteNode(string manifestdbpath, MBFileRecord[] records)
        {
            // Deletes rows by record.key in array order and stops at the first record that removes
            // no row, returning false; rows deleted before that point stay deleted, as no
            // transaction wraps the loop. A null array throws from the foreach.
            bool bRetVal = true;
            bool ret = true;

            using (SqliteHelper helper = new SqliteHelper(manifestdbpath))
            {
                foreach (MBFileRecord record in records)
                {
                    // Because fileID is the primary key, a delete affects at most one row, so the
                    // test is true exactly when that row existed.
                    ret = helper.ExecuteNonQuery(DELETE_SQL, new SQLiteParameter("@fileID", record.key)) > 0;

                    if (!ret)
                    {
                        Loger.WriteLine("ManifestDBManger DeleteNode Error :" + record.Path, LogerLevel.Error);
                        bRetVal = ret;
                        break;
                    }
                }
            }

            return bRetVal;
        }

        /// <summary>
        /// 为Manifest.db文件更新备份文件信息
        /// </summary>
        /// <param name="manifestdbpath">Manifest.db文件全路径</param>
        /// <param name="record">备份文件头</param>
        /// <param name="destpath">要备份的文件在PC机的存储全路径（备份该文件时写入的）</param>
        /// <param name="bHash">文件是否是被散列过的文件</param>
        /// <returns>操作是否成功，true为成功，反之失败</returns>
        public static bool ModifyNode(string manifestdbpath, MBFileRecord record, bool bHash, string srcpath, string destpath)
        {
            bool bRetVal = true;
            // When bHash is false nothing is written and the method returns true.
            if (bHash)
            {
                using (SqliteHelper helper = new SqliteHelper(manifestdbpath))
                {
                    // The whole blob is rebuilt from the record rather than edited, so the
                    // record's current attributes replace everything stored for that fileID.
                    bRetVal = helper.ExecuteNonQuery(UPDATE_SQL,
                        new SQLiteParameter("@file", MakeFileContent(record, bHash, destpath)),
                        new SQLiteParameter("@fileID", record.key)) > 0;
                }
            }
            return bRetVal;
        }

        /// <summary>
        /// 为Manifest.db文件更新备份文件信息
        /// </summary>
        /// <param name="manifestdbpath">Manifest.db文件全路径</param>
        /// <param name="key">备份文件key</param>
        /// <param name="destpath">要备份的文件在PC机的存储全路径（备份该文件时写入的）</param>
        /// <param name="srcHash">ios备份文件数据</param>
        /// <returns>操作是否成功，true为成功，反之失败</returns>
        public static bool ModifyNode(string manifestdbpath, string key, string destpath, byte[] srcHash)
        {
            bool bRetVal = true;
            using (SqliteHelper helper = new SqliteHelper(manifestdbpath))
            {
                // Reading, editing and writing share one helper, so the select and the update use
                // the same connection.
                byte[] content = GetManifestFileContent(helper, key, destpath, srcHash);
                if (content == null)
                {
                    // Returning from inside the using block still disposes the helper.
                    return false;
                }
                bRetVal = helper.ExecuteNonQuery(UPDATE_SQL,
                    new SQLiteParameter("@file", content),
                    new SQLiteParameter("@fileID", key)) > 0;
            }
            return bRetVal;
        }

        private static byte[] GetManifestFileContent(SqliteHelper helper, string key, string destpath, byte[] srcHash)
        {
            if (helper != null)
            {
                // Single quotes in the key are doubled for the SQL string literal, and a null key
                // is queried as the empty string.
                string selectSql = string.Format("SELECT file FROM Files where fileID='{0}'", (key ?? string.Empty).Replace("'", "''"));
                byte[] file = ExecuteQueryBlob(helper, selectSql);
                // A missing row yields null. ModifyNode then skips the UPDATE and returns false.
                if (file != null)
                {
                    // The hash of the current PC copy at destpath becomes the replacement value.
                    byte[] hash = IOSUtils.GetBytesHash(destpath);
                    return ModifyBackup(file, hash, srcHash);
                }
            }
            return null;
        }

        private static byte[] ModifyBackup(byte[] file, byte[] hash, byte[] srcHash)
        {
            if (file != null && hash != null && srcHash != null)
            {
                // Null comes back when the blob cannot be parsed or any input is null, which
                // ModifyNode turns into false.
                NSPropertyList list = NSPropertyList.GetNSArray(file);
                if (list != null)
                {
                    NSArray obj = list.ContentDict.TryGetValue("$objects", (NSArray)null);
                    if (obj != null)
                    {
                        // Scans $objects in order and replaces at most one entry: either the first
                        // 20-byte data item that begins with srcHash, or the first dictionary
                        // whose ContentsHash holds 20 bytes.
                        for (int i = 0; i < obj.Count; i++)
                        {
                            if (obj[i] is byte[])
                            {
                                byte[] bytes = obj[i] as byte[];
                                if (bytes.Length == 20)
                                {
                                    // A result of 0 is taken as srcHash matching at the very start
                                    // of the item.
                                    if (IOSUtils.FindIndex(bytes, srcHash, 0) == 0)
                                    {
                                        // Removing and then inserting at the same index keeps
                                        // every other object at its index.
                                        obj.RemoveAt(i);
                                        obj.Insert(i, hash);
                                        break;
                                    }
                                }
                            }
                            else if (obj[i] is NSDictionary)
                            {
                                NSDictionary dic = obj[i] as NSDictionary;
                                if (dic != null)
                                {
                                    if (dic.ContainsKey("ContentsHash"))
                                    {
                                        // If the lookup falls back to the one-byte default, the
                                        // length test below rejects it.
                                        byte[] bytes = dic.TryGetValue("ContentsHash", new byte[1]);
                                        if (bytes != null && bytes.Length == 20)
                                        {
                                            // The old key is removed first, so that Add does not
                                            // meet an existing key.
                                            bool b = dic.Remove("ContentsHash");
                                            dic.Add("ContentsHash", hash);
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // The list is serialized again even when nothing was replaced, for example
                    // when there is no $objects array, so the caller still gets a blob to write.
                    return NSPropertyList.MakeNSKeyedArchiver(list);
                }
            }
            return null;
        }

        private static byte[] ExecuteQueryBlob(SqliteHelper helper, string selectSql)
        {
            if (helper != null)
            {
                // Only the first row's file column is returned; with no rows the loop body never
                // runs and null comes back.
                DataTable dt = helper.ExecuteDataTable(selectSql);
                if (dt != null)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        byte[] file = IOSUtils.SafeGetBuffer(row, "file");
                        return file;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// 唯结备份文件头过程,备份文件内容用MakeFileContent构建
        /// 因为当前备份文件的备份手段均为镜像备份，而不是实际文件级别的加密备份，
        /// 因此，暂时使用自定义的经过处理的字符串作为备份文件内容
        /// </summary>
        /// <param name="record">备份文件头描述对象</param>
        /// <param name="bHash">文件是否被散列，true则此文件经过了散列过程</param>
        /// <param name="realPath">文件真正路径，identify at PC</param>
        /// <returns>备份文件内容</returns>
        private static byte[] MakeFileContent(MBFileRecord record, bool bHash, string realPath)
        {
            // The NS.size values in these dictionaries equal positions in the $objects array from
            // MakeNSArrays: root here is 1 (the attribute dictionary), NSFilePath is 2
            // (record.Path), and NSProtectionClass is 4 with a hash or 3 without, which is the
            // index of classDescription in each case.
            NSDictionary ch = new NSDictionary();
            ch.Add("NS.size", 1);

            NSDictionary par = new NSDictionary();
            par.Add("root", ch);

            NSDictionary value = new NSDictionary();
            value.Add("$archiver", "NSKeyedArchiver");
            // Only $objects depends on the record; the other archive keys are fixed.
            value.Add("$objects", MakeNSArrays(record, realPath, bHash));
            value.Add("$top", par);
            value.Add("$version", 100000);
            return NSPropertyList.MakeNSKeyedArchiver(value);
        }

        private static NSArray MakeNSArrays(MBFileRecord record, string realPath, bool bHash)
        {
            NSDictionary nsAttKey = new NSDictionary();
            // With bHash the hash sits at index 3, which pushes classDescription from 3 to 4, so
            // this value follows it.
            if (bHash)
            {
                nsAttKey.Add("NS.size", 4);
            }
            else
            {
                nsAttKey.Add("NS.size", 3);
            }

            NSDictionary classRef = new NSDictionary();
            classRef.Add("NS.size", 3);

            NSDictionary filePathRef = new NSDictionary();
            filePathRef.Add("NS.size", 2);

            NSDictionary nsAtt = new NSDictionary();
            nsAtt.Add("NSProtectionClass", nsAttKey);
            nsAtt.Add("NSPOSIXError", IOSUtils.DateTimeTo1970(record.TimeCreated));
            nsAtt.Add("$class", classRef);
            nsAtt.Add("NSFileGroupOwnerAccountName", 501);
            nsAtt.Add("NSFileGroupOwnerAccountID", record.inode);
            nsAtt.Add("NSFileModificationDate", IOSUtils.DateTimeTo1970(record.TimeModify));
            nsAtt.Add("NSFileCreationDate", IOSUtils.DateTimeTo1970(record.TimeAccess));
            nsAtt.Add("NSFilePosixPermissions", record.Mode);

            // Folders get NSFileType 0, and every other MbdbFileType gets 3.
            if (record.Fileytype == MbdbFileType.Folder)
            {
                nsAtt.Add("NSFileType", 0);
            }
            else
            {
                nsAtt.Add("NSFileType", 3);
            }

            nsAtt.Add("NSFilePath", filePathRef);
            nsAtt.Add("NSFileSize", record.FileLength);
            nsAtt.Add("NSFileOwnerAccountName", 501);

            NSArray classes = new NSArray();
            classes.Add("NSMutableString");
            classes.Add("NSObject");

            NSDictionary classDescription = new NSDictionary();
            classDescription.Add("$classes", classes);
            classDescription.Add("$classname", "NSMutableString");

            // Order matters: "$null" at 0, the attributes at 1, the path at 2, the optional hash
            // at 3, and the class description last; the NS.size values above depend on it.
            NSArray objectsArray = new NSArray();
            objectsArray.Add("$null");
            objectsArray.Add(nsAtt);
            objectsArray.Add(record.Path);
            if (bHash)
            {
                // The hash of the PC copy at realPath is taken at the moment the blob is built.
                objectsArray.Add(IOSUtils.GetBytesHash(realPath));
            }
            objectsArray.Add(classDescription);

            return objectsArray;
        }

        #region 向Manifest.db数据库插入或更新一条记录
        /// <summary>
        /// 向Manifest.db数据库插入或更新一条记录
        /// </summary>
        /// <param name="manifestdbpath">Manifest.db数据库文件路径</param>
        /// <param name="sql">sql语句</param>
        /// <param name="record">mbdb文件头信息</param>
        /// <param name="filecontent">文件内容（blob）</param>
        /// <returns></returns>
        private static bool InsertOrUpdateFile(string manifestdbpath, string sql, MBFileRecord record, byte[] filecontent)
        {
            bool bRetVal = true;
            using (SqliteHelper helper = new SqliteHelper(manifestdbpath))
            {
                // Success means at least one row changed; the flags column receives the numeric
                // value of record.Fileytype.
                bRetVal = helper.ExecuteNonQuery(sql, MakeFileSqliteParameters(record.Domain, record.Path, filecontent, record.key, (int)record.Fileytype)) > 0;
            }
            return bRetVal;
        }
        #endregion

        #region 构建SQLiteParameter数组结果集
        /// <summary>
        /// 构建SQLiteParameter数组结果集
        /// </summary>
        /// <param name="domain">文件的domain属性</param>
        /// <param name="path">文件的path属性</param>
        /// <param name="content">文件的内容</param>
        /// <param name="key">文件的fileID</param>
        /// <param name="type">文件的文件标识</param>
        /// <returns></returns>
        private static SQLiteParameter[] MakeFileSqliteParameters(string domain, string path, byte[] content, string key, int type)
        {
            // The parameters bind by name, so their order here does not have to follow the column
            // order in the statement.
            List<SQLiteParameter> list = new List<SQLiteParameter>();
            list.Add(new SQLiteParameter("@fileID", key));
            list.Add(new SQLiteParameter("@domain", domain));
            list.Add(new SQLiteParameter("@relativePath", path));
            list.Add(new SQLiteParameter("@flags", type));
            list.Add(new SQLiteParameter("@file", content));
            return list.ToArray();
        }
        #endregion

    }
}
