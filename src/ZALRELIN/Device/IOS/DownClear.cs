/*
 * Scans the device's /Downloads folder for rubbish files, deletes a chosen list of them, and then
 * empties the download database kept there. One SmartFileSystem instance is shared: the scan
 * creates it fresh and the delete pass reuses it. SetCancel, called while a scan or delete runs,
 * flags the loop and stops the file system's writing. After deletion, downloads.28.sqlitedb is
 * copied to a per-device folder on the PC, its tables are cleared with SQL, and the copy is
 * written back to the device before the local copy is removed. Progress and the final SyncResult
 * are reported through the IProgress passed in.
 */
using System;
using System.Threading;
using ZALRELIN.Common.Data;
using Mono.Data.Sqlite;
using System.Linq;

namespace ZALRELIN.Device.IOS
{
    public class DownClear
    {
        private const string m_dbName = "downloads.28.sqlitedb";
        private SmartDevice m_dev;
        private RubbishFileList m_rublFileList;
        private SmartFileSystem m_filesys;
        /// <summary>
        /// Local PC path for the exported copy of the downloads database, built once in the
        /// constructor.
        /// </summary>
        private string m_CloudDBFilePath;
        private bool m_Cancel;

        public DownClear(SmartDevice dev)
        {
            m_dev = dev;
            m_rublFileList = new RubbishFileList();
            m_rublFileList.Clear();
            m_Cancel = false;
            // Creates the per-device folder on the PC if it is missing, so that the database
            // export in DelCloudDBDirs has a target directory.
            string cloudDir = m_dev.CleanDir + "/" + m_dev.UUID + "\\CloudDB\\";
            if (!System.IO.Directory.Exists(cloudDir))
            {
                string direct_parent = System.IO.Path.GetDirectoryName(cloudDir);
                var pa = System.IO.Directory.CreateDirectory(direct_parent);
                var pch = System.IO.Directory.CreateDirectory(cloudDir);
            }
            m_CloudDBFilePath = System.IO.Path.Combine(cloudDir, m_dbName);
        }

        /// <summary>
        /// Besides setting the flag the loops check, it tells the current file system to stop
        /// writing. If no file system exists yet, only the flag is set. Always returns true.
        /// </summary>
        public bool SetCancel()
        {
            m_Cancel = true;
            if (m_filesys != null)
            {
                m_filesys.SetStopWriteFile(true);
            }
            return true;
        }

        /// <summary>
        /// Resets the cancel flag and replaces any earlier file system with a fresh one, which the
        /// later delete pass then reuses. If GetRubbishFiles throws, the list cleared beforehand is
        /// returned empty with SyncResult Fail.
        /// </summary>
        public RubbishFileList StatrScanDownRubbish(IProgress progress, CleanContentChangedHandler OnRubbishFile, CleaningItemChangedHandler showChange)
        {
            Loger.WriteLine("启始下载垃圾扫描:", LogerLevel.Error);
            m_Cancel = false;
            if (m_filesys != null)
            {
                m_filesys.Dispose();
            }
            m_filesys = new SmartFileSystem(m_dev);
            m_filesys.SetStopWriteFile(false);

            m_rublFileList.Clear();
            try
            {
                progress.OnProgress(30);
                this.m_rublFileList = this.m_filesys.GetRubbishFiles("/Downloads", RubbishFileType.Download, OnRubbishFile, showChange, m_dbName);
                progress.OnProgress(100);
                progress.SyncResult = SyncResult.Success;
            }
            catch (Exception e)
            {
                Loger.WriteLine("StartScanDownRubbish():" + e.Message, LogerLevel.Error);
                progress.SyncResult = SyncResult.Fail;
            }
            // After the one-second pause, a cancel requested during the scan overrides Success or
            // Fail with Cancel.
            Thread.Sleep(1000);
            if (m_Cancel)
            {
                progress.SyncResult = SyncResult.Cancel;
            }
            return m_rublFileList;
        }
        
        /// <summary>
        /// Returns true if at least one file was deleted, or whenever the pass was cancelled.
        /// </summary>
        public bool DelDownRubbishes(RubbishFileList delrubblist, IProgress progress, CleanContentChangedHandler contentChanged, CleaningItemChangedHandler showChange)
        {
            Loger.WriteLine("启始下载垃圾清理:", LogerLevel.Error);
            bool ret = false;
            m_Cancel = false;

            // Reuses the file system left by the scan and creates one only if no scan ran first.
            // Passing m_Cancel, which is false at this point, clears a stop set by an earlier
            // cancel.
            if (m_filesys == null)
            {
                m_filesys = new SmartFileSystem(m_dev);
            }
            m_filesys.SetStopWriteFile(m_Cancel);

            try
            {
                // An empty list returns false at once, before progress or SyncResult are set.
                if (delrubblist.Count <= 0)
                {
                    return ret;
                }
                // Progress spans 0 to 90 in equal steps. Example: 9 files give percent 10, so
                // progress goes 10, 20 … 90. With more than 90 files percent is 0 and progress
                // stays at 0 until the final 100.
                int percent = 90 / delrubblist.Count;
                int j = 0;

                foreach (RubbishFileInfo file in delrubblist)
                {
                    if (showChange != null)
                    {
                        showChange(string.Empty, file);
                    }

                    // showChange fires before the cancel check, so the last item shown may be one
                    // that was not deleted.
                    if (m_Cancel)
                        break;

                    bool b = m_filesys.DeleteFile(file.FilePath);
                    if (b)
                        ret = true;

                    // A file is reported only when its own delete succeeded.
                    if (b && contentChanged != null)
                        contentChanged(this, file);

                    if (j + percent < 100)
                    {
                        j += percent;
                        progress.OnProgress(j);
                    }
                }

                // The database cleanup runs only when no cancel arrived during the loop. It still
                // runs when every delete failed.
                if (!m_Cancel)
                {
                    this.DelCloudDBDirs();
                }

            }
            catch (Exception e)
            {
                Loger.WriteLine("DelDownRubbishes():" + e.Message, LogerLevel.Error);
                ret = false;
            }
            progress.OnProgress(100);
            // Cancel takes precedence: the result is Cancel and the method returns true even if an
            // exception occurred.
            if (m_Cancel)
            {
                progress.SyncResult = SyncResult.Cancel;
                ret = true;
            }
            else if (ret)
            {
                progress.SyncResult = SyncResult.Success;
            }
            else
            {
                progress.SyncResult = SyncResult.Fail;
            }

            return ret;
        }

        /// <summary>
        /// Always returns true; failures are logged or ignored. It copies the device database out,
        /// clears it and copies it back, so m_filesys must already exist, which DelDownRubbishes
        /// ensures.
        /// </summary>
        private bool DelCloudDBDirs()
        {
            bool ret = true;

            #region 删除cloudDB的临时设备
            SqliteConnection sqliteHelper = null;
            string filePath = "/Downloads/downloads.28.sqlitedb";
            try
            {
                // Removes empty directories under /Downloads first; the result is not checked.
                bool de_res = this.m_filesys.DeleteEmptyDirectory("/Downloads", new string[] { "/Downloads" });

                bool expret = this.m_filesys.ExportFileToPC(filePath, this.m_CloudDBFilePath);
                // If the export produced no local file, the method returns before the close, the
                // re-import and the local delete below.
                if (!System.IO.File.Exists(this.m_CloudDBFilePath))
                {
                    return ret;
                }
                string cmdText = string.Empty;
                bool modifyOpenSqlite = SQLiteHelper.OpenSQLite(this.m_CloudDBFilePath, out sqliteHelper);

                if (modifyOpenSqlite)
                {
                    // The statements run in sequence and their results are ignored, so one failing
                    // statement does not stop the later ones.
                    cmdText = "delete from queue";
                    SQLiteHelper.ExceSQLite(sqliteHelper, cmdText);
                    cmdText = "delete from item";
                    bool res = SQLiteHelper.ExceSQLite(sqliteHelper, cmdText);
                    cmdText = "delete from local_migration";
                    bool res_mig = SQLiteHelper.ExceSQLite(sqliteHelper, cmdText);
                    cmdText = "delete from local_version";
                    bool res_ver = SQLiteHelper.ExceSQLite(sqliteHelper, cmdText);
                    // Setting seq to 0 in SQLite's sqlite_sequence restarts the AUTOINCREMENT ids
                    // of item and queue from 1.
                    cmdText = "UPDATE SQLITE_SEQUENCE SET SEQ=0 WHERE NAME='item'";
                    SQLiteHelper.ExceSQLite(sqliteHelper, cmdText);

                    cmdText = "UPDATE SQLITE_SEQUENCE SET SEQ=0 WHERE NAME='queue'";
                    SQLiteHelper.ExceSQLite(sqliteHelper, cmdText);

                    cmdText = "delete from live_info";
                    bool res_live = SQLiteHelper.ExceSQLite(sqliteHelper, cmdText);
                }
            }
            catch (Exception e)
            {
                Loger.WriteLine("DelCloudDBDirs():" + e.Message, LogerLevel.Error);
            }
            // Close and re-import run even if opening or a statement failed, so the device gets
            // back the copy as it stands, whether it was changed or not.
            bool isClosed = SQLiteHelper.CloseSQLite(sqliteHelper);

            bool imp_res = this.m_filesys.ImportFileToDev(this.m_CloudDBFilePath, filePath);

            #endregion

            #region 删除临时设备1-4
            try
            {
                // The local copy is deleted after the re-import; a failure here is only logged.
                System.IO.File.Delete(this.m_CloudDBFilePath);
            }
            catch (Exception e)
            {
                Loger.WriteLine("Radom.tmp" + this.m_CloudDBFilePath + ":del to Error.det:" + e.Message, LogerLevel.Error);
            }
            #endregion
            return ret;
        }
    }
}
