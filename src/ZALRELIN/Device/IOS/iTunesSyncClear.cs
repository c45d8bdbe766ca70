/*
 * Finds and removes files that iTunes synced onto an iOS device. StartScaniTunesSync is the entry
 * point: it makes the local cache folder, opens a new SmartFileSystem in m_fs and hands off to the
 * music or photo scan by RubbishFileType. Each scan copies database files from the device into the
 * cache folder, lists device files and collects those it cannot match against the copied table
 * (the music scan also takes every file under the photo folder). It then deletes the cache folder.
 * DeliTunesSyncRubblistes later deletes a collected list through m_fs, and SetCancel raises the
 * shared m_bCancel flag that the per-file loops check.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using ZALRELIN.Common.Data;
using ICSharpCode.SharpZipLib.Zip;
using System.Data;
using Mono.Data.Sqlite;

namespace ZALRELIN.Device.IOS
{
    public class iTunesSyncClear
    {
        private SmartDevice m_dev=null ;
        //本地手机同步目录路径
        private string m_localSyncCachePath = string.Empty;
        //是否取消检查
        private bool m_bCancel = false;

        //设备文件系统操作类
        private SmartFileSystem m_fs = null;

        /// <summary>
        /// Builds the cache path as CleanDir + "/" + UUID + "ITunesMusic", with the UUID and the
        /// suffix joined directly, and creates that folder if missing. Because each scan deletes
        /// the folder when it finishes, StartScaniTunesSync creates it again before every scan.
        /// </summary>
        public iTunesSyncClear(SmartDevice dev)
        {
            m_dev = dev;
            m_bCancel = false;
            //本地缓存目录:清理目录/设备唯一ID
            m_localSyncCachePath = this.m_dev.CleanDir + "/" + this.m_dev.UUID + "ITunesMusic";
            //如果目录不存在则创建目录
            if (!System.IO.Directory.Exists(m_localSyncCachePath))
            {
                string dirname = System.IO.Path.GetDirectoryName(m_localSyncCachePath);
                System.IO.DirectoryInfo info = System.IO.Directory.CreateDirectory(m_localSyncCachePath);
            }
        }

        //获取已同步的音频列表
        public static string SQL_GET_MUSIC_IOS5_6_7 = "SELECT item_pid, location FROM item_location;";
        //获取已同步的图片列表
        public static string SQL_GET_PHOTO_IOS5_6_7 = "SELECT aAsset.item_pid as item_pid, aAsset.filesize as library_size, aLocation.location as location " +
                                                      "FROM asset as aAsset LEFT OUTER JOIN asset_location AS aLocation ON aAsset.item_pid = aLocation.item_pid;";

        //终止检索
        public bool SetCancel()
        {
            // The flag only stops loops at their next check, so the current file still gets its
            // showChange call. m_fs is null until the first scan or delete, hence the guard before
            // passing the stop request on.
            m_bCancel = true;

            if (m_fs != null)
            {
                m_fs.SetStopWriteFile(true);
            }

            return true;
        }

        //扫描iTunes同步的音频垃圾
        private RubbishFileList StartScaniTunesSyncMusic(IProgress progress, CleanContentChangedHandler OnRubbishFile, CleaningItemChangedHandler showChange)
        {
            // Progress runs 5, 20, 25, 30, then per file from 30 towards 100, then 100. Any
            // exception outside the inner try goes to the catch at the end, which returns whatever
            // was collected so far and leaves the cache folder in place.
            RubbishFileList rubbFileList = new RubbishFileList();
            rubbFileList.Clear();

            try
            {
                Loger.WriteLine("***************开始iTunesSyncMusic音频iOS 6、7.垃圾扫描***************", LogerLevel.Error);
                //复制音频数据库到本地缓存目录下
                string musicDBhPath = Path.Combine(m_localSyncCachePath, "iTunes_Library_Ios67.itdp");
                string ipodMusicDBhPath = Path.Combine(m_localSyncCachePath, "MediaLibrary_Ios67.sqlitedb");
                string airSharing57MusicDBhPath = Path.Combine(m_localSyncCachePath, "AirSharing_Ios67.sqlitedb");

                // The returned flags are not checked. A missing copy is caught later by
                // File.Exists, which skips the music comparison entirely.
                bool brot = m_fs.ExportFileToPC(ZALRELINDefines.FILES_IPOD_DB_ITDBP_IOS6_7, musicDBhPath);
                bool brot2 = m_fs.ExportFileToPC(ZALRELINDefines.ITUNES_AIRSHARING_PHOTODB_ITDBP_IOS5_6_P, ipodMusicDBhPath);
                bool brot3 = m_fs.ExportFileToPC(ZALRELINDefines.ITUNES_IPOD_DB_ITDBP_IOS6_7, airSharing57MusicDBhPath);
                Loger.WriteLine("***************拷贝音频资源库到本地***************", LogerLevel.Error);

                progress.OnProgress(5);

                //获取手机端已同步的iTunes的文件列表
                string[] musicDevFiles = m_fs.GetDirectoriesAllFiles(ZALRELINDefines.IOS_IPOD_MUSCI_ITUNES_FOLDER_IOS5_6_7, null, null);
                string loginfo = "***************Ios6,7 查找设备已同步的音频文件OK***************";
                int ccmm = musicDevFiles.Length;
                Loger.WriteLine(loginfo + ccmm.ToString(), LogerLevel.Error);

                progress.OnProgress(20);

                string[] photoDevFiles = m_fs.GetDirectoriesAllFiles(ZALRELINDefines.IOS_IPOD_PHOTO_ITUNES_FOLDER_IOS5_6_7, null, null);
                string logphoto = "***************Ios6,7 查找设备已同步的照片文件OK***************";
                int phCount = photoDevFiles.Length;
                Loger.WriteLine(logphoto + phCount.ToString(), LogerLevel.Error);
                progress.OnProgress(25);

                //检出缓存目录下的垃圾文件
                string ephotof = ZALRELINDefines.IOS_DATABSE_DCIM_FOLDER;
                // Files found under the DCIM cache folder are taken as rubbish in full and merged
                // in here. Their count feeds the progress total, but no later loop advances over
                // them.
                RubbishFileList rif = m_fs.GetRubbishFiles(ephotof, RubbishFileType.RFT_IOSITUNES_SYNC_MUSIC, OnRubbishFile, showChange, string.Empty);

                string logsyncPhoto = "***************Ios6,7 查找设备 iPod_Photo_Cache目录下图片结束***************";
                int kCount = rif.Count;
                Loger.WriteLine(logsyncPhoto + kCount.ToString(), LogerLevel.Error);

                rubbFileList.AddRange(rif);
                rubbFileList.TotalFileSize += rif.TotalFileSize;

                progress.OnProgress(30);

                // Each file gets an equal share of the 70 points left after the base of 30. For
                // example, 100 music and 40 photo files plus 0 cache files give proVar = 0.5, so
                // after 3 files progress is 30 + (int)1.5 = 31.
                int count = musicDevFiles.Length + photoDevFiles.Length + rif.Count;
                int nowcount = 0;
                double proVar = 0;
                if (count > 0)
                {
                    // Multiplying by 1.0 forces floating-point division; integer 70 / count would
                    // give 0 whenever count exceeds 70.
                    proVar = 70 / (count * 1.0);
                }

                int proBase = 30;
                int progvar = 0;

                //检出已经同步的音频
                try
                {
                    if (File.Exists(musicDBhPath))
                    {
                        // Every music file is matched against this one in-memory copy of the
                        // item_location table, so the database is read once per scan. If
                        // GetTableData throws, the catch below logs it and the whole music loop is
                        // skipped while the photo loop still runs.
                        using (DataTable folderResults = GetTableData(musicDBhPath, SQL_GET_MUSIC_IOS5_6_7))
                        {
                            foreach (string file in musicDevFiles)
                            {
                                DevFileInfo devFileInfo;
                                bool ret = m_fs.GetFileInfo(out devFileInfo, file);

                                //搜索到的已同步如音频文件
                                RubbishFileInfo rubFileInfo = new RubbishFileInfo();
                                rubFileInfo.FileName = Path.GetFileName(file);
                                rubFileInfo.FilePath = file;

                                //读取文件信息
                                rubFileInfo.FileType = RubbishFileType.RFT_IOSITUNES_SYNC_MUSIC;
                                rubFileInfo.FileSize = devFileInfo.Size;

                                if (showChange != null)
                                {
                                    showChange(string.Empty, rubFileInfo);
                                }

                                // Checked after showChange, so the file being cancelled on is
                                // shown but not counted or judged.
                                if (m_bCancel)
                                {
                                    break;
                                }

                                nowcount++;

                                //检查此文件是否在库中
                                string cmfile = file;
                                // The lookup tries the path without its leading slash first and
                                // then as listed. For example, "/a/b.mp3" is looked up as
                                // location='a/b.mp3', then as location='/a/b.mp3'.
                                if (file.StartsWith("/"))
                                {
                                    cmfile = file.Substring(1);
                                }

                                DataRow[] result = null;
                                string exresult = string.Empty;

                                try
                                {
                                    // Single quotes are doubled so a name like "it's.mp3" stays a
                                    // valid DataTable.Select string literal.
                                    exresult = string.Format("location='{0}'", cmfile.Replace("'", "''"));
                                    result = folderResults.Select(exresult);

                                    if (result == null || result.Length == 0)
                                    {
                                        result = folderResults.Select(string.Format("location='{0}'", file.Replace("'", "''")));
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A failed lookup leaves result null, so the file falls
                                    // through and is counted as rubbish.
                                    Loger.WriteLine("检索ipod歌曲是否已同步异常.Message=" + ex.Message, LogerLevel.Error);
                                    exresult = string.Empty;
                                    result = null;
                                }

                                // A file is rubbish only when neither form of its path has a
                                // matching row.
                                if (result == null || result.Length == 0)
                                {
                                    //添加到列表
                                    rubbFileList.Add(rubFileInfo);
                                    rubbFileList.TotalFileSize += devFileInfo.Size;
                                    //垃圾文件发现通知
                                    if (OnRubbishFile != null)
                                    {
                                        OnRubbishFile(this, rubFileInfo);
                                    }
                                }

                                //进度信息
                                progvar = (int)(proVar * nowcount);
                                // progvar is recomputed from nowcount, not accumulated, so
                                // rounding errors do not pile up.
                                progress.OnProgress(proBase + progvar);
                            }

                        }
                    }
                }
                catch (Exception ex)
                {
                    Loger.WriteLine("查已经同步的音频重复音频异常.Message=" + ex.Message, LogerLevel.Error);
                }

                //检出已经同步的图片，全部置入垃圾列表
                foreach (string file in photoDevFiles)
                {
                    //读取文件信息
                    DevFileInfo devFileInfo;
                    // The GetFileInfo result is ignored and devFileInfo.Size is used as returned.
                    // Every photo file is added with no database check, under the music rubbish
                    // type.
                    bool ret = m_fs.GetFileInfo(out devFileInfo, file);

                    RubbishFileInfo rubFileInfo = new RubbishFileInfo();
                    rubFileInfo.FileName = Path.GetFileName(file);
                    rubFileInfo.FileType = RubbishFileType.RFT_IOSITUNES_SYNC_MUSIC;
                    rubFileInfo.FilePath = file;
                    rubFileInfo.FileSize = devFileInfo.Size;

                    if (showChange != null)
                    {
                        showChange(string.Empty, rubFileInfo);
                    }

                    // nowcount carries on from the music loop, so progress continues from where
                    // that loop stopped. If the music loop was skipped, it restarts from 30.
                    if (m_bCancel)
                    {
                        break;
                    }

                    nowcount++;

                    //添加到列表
                    rubbFileList.Add(rubFileInfo);
                    rubbFileList.TotalFileSize += devFileInfo.Size;

                    //垃圾文件发现通知
                    if (OnRubbishFile != null)
                    {
                        OnRubbishFile(this, rubFileInfo);
                    }

                    //进度信息
                    progvar = (int)(proVar * nowcount);
                    progress.OnProgress(proBase + progvar);
                }

                //清理工作区分根目录
                if (Directory.Exists(m_localSyncCachePath))
                {
                    // Removes the copied databases. This only runs when nothing above threw, and
                    // the list just built is returned either way.
                    Directory.Delete(m_localSyncCachePath, true);
                }

                progress.OnProgress(100);
            }
            catch (Exception ex)
            {
                // Scanning errors are logged, not rethrown. The caller receives a partial list
                // and, unless m_bCancel is set, still reports success.
                Loger.WriteLine("IOS 6，7查找垃圾文件异常." + "Message=" + ex.Message, LogerLevel.Error);
            }

            //返回垃圾文件列表
            return rubbFileList;
        }

        //扫描iTunes同步的图片垃圾
        private RubbishFileList StartScaniTunesSyncPhoto(IProgress progress, CleanContentChangedHandler OnRubbishFile, CleaningItemChangedHandler showChange )
        {
            // Progress runs 15, 20, 25, then per file from 30 towards 100, then 100. Files are
            // collected under RFT_IOSITUNES_SYNC_PHOTO. The whole comparison depends on the first
            // database copy existing; otherwise the list stays empty.
            RubbishFileList rubbFileList = new RubbishFileList();
            rubbFileList.Clear();

            try
            {
                Loger.WriteLine("***************开始iTunesSyncMusic音频垃圾扫描***************", LogerLevel.Error);
                //复制数据库到本地缓存目录下
                string musicDBhPath = Path.Combine(m_localSyncCachePath, "iTunes_Library.itdp");
                string photoDBPath = Path.Combine(m_localSyncCachePath, "ITMSdb.itdp");
                string IPodMusicDBpath = Path.Combine(m_localSyncCachePath, "MediaLibrary.sqlitedb");

                // As in the music scan, the export results are ignored; only musicDBhPath is read
                // afterwards.
                bool brot1 = m_fs.ExportFileToPC(ZALRELINDefines.FILES_IPOD_DB_ITDBP, musicDBhPath);
                bool brot2 = m_fs.ExportFileToPC(ZALRELINDefines.ITUNES_AIRSHARING_PHOTODB_ITDBP, photoDBPath);
                bool brot3 = m_fs.ExportFileToPC(ZALRELINDefines.ITUNES_IPOD_DB_ITDBP, IPodMusicDBpath);

                Loger.WriteLine("***************拷贝音频资源库到本地***************", LogerLevel.Error);

                //获取文件列表
                string[] musicDevFiles = m_fs.GetDirectoriesAllFiles(ZALRELINDefines.IOS_MOBILE_MEDIA_MUSIC_ITUNES_FOLDER, new string[] {".m4v",".mp4"}, null);
                string loginfo = "***************查找设备已同步的DCIM目录下的音频文件OK***************";
                int ccmm = musicDevFiles.Length;
                Loger.WriteLine(loginfo + ccmm.ToString(), LogerLevel.Error);

                progress.OnProgress(15);

                //获取文件列表
                string[] musicDevFiles2 = m_fs.GetDirectoriesAllFiles(ZALRELINDefines.IOS_MOBILE_MEDIA_MUSIC_ITUNES_FOLDER_MUSIC, new string[] { ".m4v", ".mp4" }, null);
                string logphoto2 = "***************查找设备已同步的Music 目录下的音频文件OK***************";
                int phCount2 = musicDevFiles2.Length;
                Loger.WriteLine(logphoto2 + phCount2.ToString(), LogerLevel.Error);

                progress.OnProgress(20);
                // Combines the two media folders' listings with the third listing below into one
                // list that drives the progress share.
                List<string> allMusicFiles = new List<string>();
                allMusicFiles.AddRange(musicDevFiles);
                allMusicFiles.AddRange(musicDevFiles2);

                //获取文件列表
                List<string> rootPaths = new List<string>();
                rootPaths.Clear();

                // Unlike the two calls above, the second argument here is the empty array built
                // from rootPaths, and an extension list is passed as the third argument.
                string[] musicDevFiles3 = m_fs.GetDirectoriesAllFiles(
                    ZALRELINDefines.IOS_IPOD_MUSCI_ITUNES_FOLDER,
                    rootPaths.ToArray(),
                    new string[] { "ipod", ".mp4", 
                        ZALRELINDefines.FILESYSTEM_EXT_M4A ,
                        ZALRELINDefines.FILESYSTEM_EXT_MP2 ,
                        ZALRELINDefines.FILESYSTEM_EXT_MP3,
                        ZALRELINDefines.FILESYSTEM_EXT_WAV,
                        ZALRELINDefines.FILESYSTEM_EXT_AIFF,
                        ZALRELINDefines.FILESYSTEM_EXT_OGG});

                Loger.WriteLine("***************查找机器外pc音频,移动目录OK***************" + musicDevFiles3.Length.ToString(), LogerLevel.Error);
                progress.OnProgress(25);

                allMusicFiles.AddRange(musicDevFiles3);

                // Without this copied database, no file is judged. The method then only deletes
                // the cache folder and reports 100.
                if (File.Exists(musicDBhPath))
                {
                    int count = allMusicFiles.Count;
                    int nowcount = 0;
                    double proVar = 0;
                    if (count > 0)
                    {
                        proVar = 70 / (count * 1.0);
                    }
                    int proBase = 30;
                    int progvar = 0;

                    //读取缓存下来的库文件，在库文件中检查文件是否有效，如果无效则将文件置入垃圾列表
                    using (DataTable folderResults = GetTableData(musicDBhPath, SQL_GET_PHOTO_IOS5_6_7))
                    {
                        // allpaths collects every non-empty location, plus that location with its
                        // extension cut off. Device files are later kept when their path contains
                        // any of these.
                        List<string> allpaths = new List<string>();
                        allpaths.Clear();
                        foreach (DataRow dr in folderResults.Rows)
                        {
                            try
                            {
                                string ipath2 = IOSUtils.SafeGetStr(dr, "location");
                                // Empty strings are kept out of allpaths because IsExsitPath uses
                                // Contains, and an empty entry would match every device file.
                                if (!string.IsNullOrEmpty(ipath2))
                                {
                                    allpaths.Add(ipath2);
                                }

                                string ipath21 = string.Empty;
                                // The leading slash is stripped so that the extension-free form
                                // matches device paths that are also compared without their slash.
                                if (ipath2.StartsWith("/"))
                                {
                                    ipath21 = ipath2.Substring(1);
                                }
                                else
                                {
                                    ipath21 = ipath2;
                                }

                                string ipath3 = string.Empty;
                                string iSrcPath = ipath21;
                                // Cuts at the last dot. For example, "a/b.mp3" adds "a/b", so a
                                // device file "a/b.m4a" or "a/b.mp3" is kept by the substring
                                // test. A location with no dot adds only its full form.
                                int aindex = ipath21.LastIndexOf('.');
                                if (aindex >= 0)
                                {
                                    ipath3 = ipath21.Substring(aindex);
                                    if (!ipath3.ToLower().Contains("ipod"))
                                    {
                                        iSrcPath = ipath21.Substring(0, aindex);
                                        iSrcPath += ".png";
                                    }

                                    string _ipath31 = ipath21.Substring(0, aindex);
                                    if (!string.IsNullOrEmpty(_ipath31))
                                    {
                                        allpaths.Add(_ipath31);
                                    }
                                }
                            }
                            catch { }
                        }

                        //获取文件列表
                        foreach (string file in allMusicFiles)
                        {
                            //读取文件信息
                            DevFileInfo devFileInfo;
                            // The catch above swallows any row error, including one from a null
                            // location, so a bad row adds nothing and the loop goes on to the next
                            // row.
                            bool ret = m_fs.GetFileInfo(out devFileInfo, file);

                            //搜索到的已同步如图片
                            RubbishFileInfo rubFileInfo = new RubbishFileInfo();
                            rubFileInfo.FileName = Path.GetFileName(file);
                            rubFileInfo.FileType = RubbishFileType.RFT_IOSITUNES_SYNC_PHOTO;
                            rubFileInfo.FilePath = file;
                            rubFileInfo.FileSize = devFileInfo.Size;

                            if (showChange != null)
                            {
                                showChange(string.Empty, rubFileInfo);
                            }

                            if (m_bCancel)
                            {
                                break;
                            }

                            nowcount++;

                            // Matches how allpaths was built, with leading slashes removed, so
                            // "/x/y.mp3" is compared as "x/y.mp3".
                            string cmfile = file;
                            if (file.StartsWith("/"))
                            {
                                cmfile = file.Substring(1);
                            }

                            // The check is case-insensitive and by substring, not exact equality.
                            // A file is kept if its path contains any stored location.
                            bool result = IsExsitPath(allpaths, cmfile);
                            if (result == false)
                            {
                                //添加到列表
                                rubbFileList.Add(rubFileInfo);
                                rubbFileList.TotalFileSize += devFileInfo.Size;

                                //垃圾文件发现通知
                                if (OnRubbishFile != null)
                                {
                                    OnRubbishFile(this, rubFileInfo);
                                }

                            }

                            //进度信息
                            progvar = (int)(proVar * nowcount);
                            progress.OnProgress(proBase + progvar);
                        }
                    }
                }

                //清理工作区分根目录
                if (Directory.Exists(m_localSyncCachePath))
                {
                    // Runs only when nothing above threw. Otherwise the copied databases stay
                    // until the next scan's folder handling.
                    Directory.Delete(m_localSyncCachePath, true);
                }

                progress.OnProgress(100);
            }
            catch (Exception ex)
            {
                // A throw from GetTableData lands here, so the list is returned empty. The caller
                // still sets SyncResult from the cancel flag alone.
                Loger.WriteLine("iTunes查找垃圾文件 音频 异常." + "Message=" + ex.Message, LogerLevel.Error);
            }

            //返回垃圾文件列表
            return rubbFileList;
        }

        //扫描iTunes同步垃圾
        public RubbishFileList StartScaniTunesSync(IProgress progress, CleanContentChangedHandler OnRubbishFile, CleaningItemChangedHandler showChange, RubbishFileType type)
        {
            Loger.WriteLine("***************开始iTunesSync垃圾扫描***************", LogerLevel.Error);

            // Needed on every call because a finished scan deletes this folder.
            if (!Directory.Exists(m_localSyncCachePath))
            {
                DirectoryInfo info = Directory.CreateDirectory(m_localSyncCachePath);
            }

            bool bresult = true;

            RubbishFileList m_RubbFileList = new RubbishFileList();
            //创建文件操作类
            if (m_fs != null)
            {
                // Any earlier m_fs is disposed before replacement, so a rescan always starts with
                // a fresh file-system object and a cleared stop flag.
                m_fs.Dispose();
            }
            m_fs = new SmartFileSystem(m_dev);
            m_fs.SetStopWriteFile(false);

            // Resetting here drops any SetCancel made before this call; only cancels during the
            // scan count.
            m_bCancel = false;

            // Any other type skips both scans and returns the empty list from above, still
            // reported as success.
            if (type == RubbishFileType.RFT_IOSITUNES_SYNC_MUSIC)
            {
                m_RubbFileList = this.StartScaniTunesSyncMusic(progress, OnRubbishFile, showChange);
            }
            else if (type == RubbishFileType.RFT_IOSITUNES_SYNC_PHOTO)
            {
                m_RubbFileList = this.StartScaniTunesSyncPhoto(progress, OnRubbishFile, showChange);
            }

            // Blocks the caller for one second after the scan, before the result is set.
            System.Threading.Thread.Sleep(1000);
            //设置返回结果
            if (m_bCancel)
            {
                // A cancelled scan still returns the partial list collected before the cancel.
                progress.SyncResult = SyncResult.RESULT_CANCEL;
                bresult = true;
            }
            else
            {
                if (bresult)
                {
                    progress.SyncResult = SyncResult.RESULT_Success;
                }
                else
                {
                    progress.SyncResult = SyncResult.RESULT_Failed;
                }
            }

            //返回垃圾文件列表
            return m_RubbFileList;
        }

        //清理已经同步的音频，视频，图片相关信息
        public bool DeliTunesSyncRubblistes(RubbishFileList rubblist, IProgress progress, CleanContentChangedHandler contentChanged, CleaningItemChangedHandler showChange)
        {
            // Returns true when at least one file was deleted, even if others failed. It returns
            // false for an empty list, and when the outer catch runs.
            Loger.WriteLine("***************开始删除android同步垃圾列表***************", LogerLevel.Error);
            bool bret = false;
            bool bret2 = false;

            // Clearing the flag here discards a SetCancel issued before this call. The existing
            // m_fs from the last scan is reused when present, so its stop flag is reset explicitly
            // below.
            m_bCancel = false;
            if (m_fs == null)
            {
                m_fs = new SmartFileSystem(m_dev);
            }

            m_fs.SetStopWriteFile(m_bCancel);

            try
            {
                //删除垃圾文件
                if (rubblist.Count > 0)
                {

                    // Integer division, so each item adds 70 / Count points. For example, 3 items
                    // give 23, and progress goes 53, 76, 99. With more than 70 items the step is
                    // 0, and progress stays at 30 until the final 100.
                    int addlist = 70 / rubblist.Count;
                    int prog = 30;

                    foreach (RubbishFileInfo info in rubblist)
                    {
                        if (showChange != null)
                        {
                            showChange(string.Empty, info);
                        }

                        // Checked after showChange and before the delete, so the item shown when
                        // cancelling is left on the device.
                        if (m_bCancel)
                        {
                            break;
                        }

                        bret2 = false;
                        // Items with an empty path are skipped without being counted as failures,
                        // and nothing is reported for them.
                        if (!string.IsNullOrEmpty(info.FilePath))
                        {
                            //删除搜索的到垃圾
                            bret2 = m_fs.DeleteFile(info.FilePath, false);
                            if (bret2)
                            {
                                bret = true;
                            }
                        }

                        // An item is reported as changed only when its own delete succeeded.
                        if (bret2 && contentChanged != null)
                        {
                            contentChanged(this, info);
                        }

                        // Caps the running value below 100, so the final 100 is reported only
                        // after the loop and folder work.
                        if (prog + addlist < 100)
                        {
                            prog += addlist;
                        }

                        progress.OnProgress(prog);
                    }

                    //删除并重建目录
                    if (!m_bCancel)
                    try
                    {
                        // The photo cache folder is emptied by deleting and recreating it; this
                        // is skipped when the loop was cancelled.
                        m_fs.DeleteDirectory(ZALRELINDefines.IOS_DATABSE_DCIM_FOLDER, false);
                        // The DCIM folder is removed and then created again, leaving it empty. Its
                        // DeleteDirectory result is not checked.
                        Loger.WriteLine("清理sync清理程序个数为.", LogerLevel.Error);
                        m_fs.CreateDirectory(ZALRELINDefines.IOS_DATABSE_DCIM_FOLDER);
                        Loger.WriteLine("清理后重建sync目录.", LogerLevel.Error);

                        //iOS 8以下版本
                        if (m_dev.OSVersion.Major < 8)
                        {                           

                            // Only devices with a major OS version below 8 also lose the iTunes
                            // control folder. Errors here are logged and do not change the return
                            // value.
                            bool bret1 = m_fs.DeleteDirectory(ZALRELINDefines.IOS_DATABSE_ITUNESCONTROL_FOLDER, false);
                            Loger.WriteLine("清理sync清理程序.", LogerLevel.Error);
                        }
                    }
                    catch (Exception err)
                    {
                        Loger.WriteLine("清理时出错 =" + err.Message, LogerLevel.Error);
                    }
                }
                else
                {
                    // An empty list counts as failure and is reported as RESULT_Failed.
                    bret = false;
                }

                //设置进度
                progress.OnProgress(100);
            }
            catch (Exception ex)
            {
                Loger.WriteLine("清理android垃圾文件异常." + "Message=" + ex.Message, LogerLevel.Error);
                bret = false;
            }

            // Cancel takes priority over the delete outcome when setting SyncResult.
            if (m_bCancel)
            {
                progress.SyncResult = SyncResult.RESULT_CANCEL;
            }
            else
            {
                if (bret)
                {
                    progress.SyncResult = SyncResult.RESULT_Success;
                }
                else
                {
                    progress.SyncResult = SyncResult.RESULT_Failed;
                }
            }
            // The same value decides between RESULT_Success and RESULT_Failed above.
            return bret;
        }

        /// <summary>
        /// Runs one query against a SQLite file and returns the whole result as a DataTable. The
        /// caller owns and disposes the table, while the helper is disposed here.
        /// </summary>
        public static DataTable GetTableData(string dbFile, string sql)
        {
            try
            {
                // The helper is opened with tick-based dates and DateTimeKind.Unspecified, and
                // using closes it once the table has been built.
                using (SqliteHelper sh = new SqliteHelper(dbFile, Mono.Data.Sqlite.SQLiteDateFormats.Ticks, DateTimeKind.Unspecified))
                {
                    return sh.ExecuteDataTable(sql);
                }
            }
            catch (Exception ex)
            {
                Loger.WriteLine(string.Format("data: {0}", ex.ToString()), LogerLevel.Error);
                // The exception is logged and then rethrown, so each caller's own try/catch
                // decides whether the scan skips a step or stops.
                throw ex;
            }
        }

        /// <summary>
        /// Returns true as soon as cmppath, lower-cased, contains any entry of allpaths,
        /// lower-cased. For example, "Music/F00/AB.mp3" matches the entry "music/f00/ab". An empty
        /// allpaths gives false.
        /// </summary>
        public static bool IsExsitPath(List<string> allpaths, string cmppath)
        {
            bool bret = false;
            try
            {
                foreach (string path in allpaths)
                {
                    if (cmppath.ToLower().Contains(path.ToLower()))
                    {
                        bret = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Loger.WriteLine("head检测是否有效路径异常." + "Message=" + ex.Message, LogerLevel.Error);
                // On any exception the path is treated as existing, so the file is kept rather
                // than marked as rubbish.
                bret = true;
            }

            return bret;
        }
    }
}
