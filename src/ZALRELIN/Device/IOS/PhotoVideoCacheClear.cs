/*
 * Scans the thumbnail cache folder /DCIM/.THMB for rubbish files and deletes a chosen list of
 * them. When any delete succeeded, it then replaces the folder with an empty one. The scan creates
 * a fresh SmartFileSystem and stores it; the delete pass reuses it, or creates one if none exists.
 * SetCancel sets the flag checked between files and stops the file system's writing. Progress and
 * SyncResult go to the IProgress passed in.
 */
using System;
using System.Threading;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// 视频、图片缓存清理
    /// </summary>
    public class PhotoVideoCacheClear
    {
        private SmartDevice m_dev;
        private SmartFileSystem m_fileSystem;
        private bool m_Cancel;
        private const string thumDBPath = "/DCIM/.THMB";
        public PhotoVideoCacheClear(SmartDevice dev)
        {
            m_dev = dev;
            m_Cancel = false;
        }

        public bool SetCancel()
        {
            m_Cancel = true;
            if (m_fileSystem != null)
            {
                m_fileSystem.SetStopWriteFile(true);
            }
            return true;
        }

        /// <summary>
        /// Each call disposes the previous file system before creating a new one and returns a new
        /// list. On an exception the result is an empty list with Fail.
        /// </summary>
        public RubbishFileList StartScanPhotoVideoCache(IProgress progress, CleanContentChangedHandler OnRubbishFile, CleaningItemChangedHandler showChange)
        {
            m_Cancel = false;
            if (m_fileSystem != null)
            {
                m_fileSystem.Dispose();
            }
            m_fileSystem = new SmartFileSystem(m_dev);
            m_fileSystem.SetStopWriteFile(false);
            RubbishFileList rublFileList = new RubbishFileList();
            rublFileList.Clear();
            try
            {
                progress.OnProgress(30);
                rublFileList.Clear();
                rublFileList = this.m_fileSystem.GetRubbishFiles(thumDBPath, RubbishFileType.ImageSizeCrop, OnRubbishFile, showChange, string.Empty);
                progress.OnProgress(100);
                progress.SyncResult = SyncResult.Success;
            }
            catch (Exception e)
            {
                Loger.WriteLine("PhotoVideoCacheClear()" + e.Message, LogerLevel.Error);
                progress.SyncResult = SyncResult.Fail;
                rublFileList.Clear();
            }
            // After a one-second pause, a cancel during the scan turns the result into Cancel.
            Thread.Sleep(1000);
            if (m_Cancel)
            {
                progress.SyncResult = SyncResult.Cancel;
            }
            return rublFileList;
        }

        public bool DelPhotoVideoCache(RubbishFileList dellist, IProgress progress, CleanContentChangedHandler contentChanged, CleaningItemChangedHandler showChange)
        {
            // ret starts as true, so an empty list returns true; otherwise it is true only when
            // at least one delete succeeds, as in the other cleaners.
            bool ret = true;
            if (m_fileSystem == null)
            {
                m_fileSystem = new SmartFileSystem(m_dev);
            }
            m_Cancel = false;
            // Clears a stop left by an earlier cancel, because the file system may be reused from
            // the scan.
            m_fileSystem.SetStopWriteFile(false);
            try
            {
                // For an empty list, the method returns before progress or SyncResult are touched.
                if (dellist.Count <= 0)
                {
                    return ret;
                }
                // Here percent is the number of files per progress step, not a percentage.
                // Example: 250 files give 2, so progress rises by one every second file. Under 100
                // files it is 0 and every file adds one. Progress is capped at 98 before the final
                // 100.
                int percent = dellist.Count / 100;
                int j = 0;
                ret = false;
                foreach (RubbishFileInfo file in dellist)
                {
                    if (showChange != null)
                    {
                        showChange(string.Empty, file);
                    }
                    if (m_Cancel)
                        break;
                    j++;
                    bool b = this.m_fileSystem.DeleteFile(file.FilePath);
                    if (b)
                        ret = true;

                    if (b && contentChanged != null)
                        contentChanged(this, file);
                    if (j >= percent)
                    {
                        j = 0;
                        if (progress.ProgressPercentage < 98)
                        {
                            progress.OnProgress(progress.ProgressPercentage + 1);
                        }
                    }

                }
                progress.OnProgress(100);
                if (m_Cancel)
                {
                    progress.SyncResult = SyncResult.Cancel;
                    ret = true;
                }
                else if (ret)
                {
                    // Removing and recreating the whole folder clears anything the list did not
                    // cover. Errors here are ignored and the result stays Success.
                    try
                    {
                        this.m_fileSystem.DeleteDirectory(thumDBPath);
                        this.m_fileSystem.CreateDirectory(thumDBPath);
                    }
                    catch
                    {
                    }
                    progress.SyncResult = SyncResult.Success;
                }
                else
                {
                    progress.SyncResult = SyncResult.Fail;
                }
            }
            catch (Exception e)
            {
                Loger.WriteLine("DelPhotoVideoCache()" + e.Message, LogerLevel.Error);
                progress.SyncResult = SyncResult.Fail;
                ret = false;
            }
            return ret;
        }
    }
}
