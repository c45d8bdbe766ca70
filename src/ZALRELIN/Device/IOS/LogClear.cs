/*
 * Finds and deletes log rubbish files on the device through a file system opened over the service
 * named com.apple.afc2. Each scan and each delete pass takes the device lock, creates the service
 * and its file system, and releases them before returning, so nothing stays open between calls.
 * The scan's file system is kept in a field only while it runs, which lets SetCancel stop its
 * writing. The delete pass uses a local file system, so there a cancel works only through the flag
 * checked between files. Progress and the final SyncResult go to the IProgress passed in.
 */
using System;

namespace ZALRELIN.Device.IOS
{
    public class LogClear
    {
        private SmartDevice m_dev;
        private RubbishFileList m_rublFileList;
        private bool m_Cancel;
        private SmartFileSystem m_filesys;

        public LogClear(SmartDevice dev)
        {
            m_Cancel = false;
            this.m_dev = dev;
            m_rublFileList = new RubbishFileList();
            m_rublFileList.Clear();
        }

        public bool SetCancel()
        {
            m_Cancel = true;
            if (m_filesys != null)
            {
                m_filesys.SetStopWriteFile(true);
            }
            return true;
        }

        public RubbishFileList StartScanLogRubbish(IProgress progress, CleanContentChangedHandler OnRubbishFile, CleaningItemChangedHandler showChange)
        {
            bool ret = true;
            m_Cancel = false;
            string serviceName = "com.apple.afc2";
            //查看afc2服务是否存在
            this.m_rublFileList.Clear();

            progress.OnProgress(10);
            // The lock is taken before the try and released in finally, so it is freed even when
            // the scan throws.
            m_dev.AcquireDeviceLock();
            try
            {
                using (Service service = new Service(m_dev.deviceHandle))
                {
                    // If the service cannot be created, no scan runs, the list stays empty, and
                    // the result is Success unless cancelled.
                    if (service.Create(serviceName))
                    {
                        progress.OnProgress(30);
                        this.m_filesys = new SmartFileSystem(service);
                        // Scans from the root with the Log type; the last argument is passed
                        // through as is.
                        this.m_rublFileList = this.m_filesys.GetRubbishFiles("/", RubbishFileType.Log, OnRubbishFile, showChange, "LogRubbish.log");
                        progress.OnProgress(80);
                        this.m_filesys.Dispose();
                        this.m_filesys = null;
                    }
                    service.Dispose();
                }
            }
            catch (Exception e)
            {
                Loger.WriteLine("StartScanLogRubbish():" + e.Message, LogerLevel.Error);
                ret = false;
                // On an exception the partial list is discarded, so the caller gets an empty list
                // with SyncResult Fail.
                this.m_rublFileList.Clear();
            }
            finally
            {
                progress.OnProgress(90);
                m_dev.ReleaseDeviceLock();
            }
            progress.OnProgress(100);
            // A cancel overrides both success and failure.
            if (m_Cancel)
            {
                progress.SyncResult = SyncResult.Cancel;
            }
            else if (ret)
            {
                progress.SyncResult = SyncResult.Success;
            }
            else
            {
                progress.SyncResult = SyncResult.Fail;
            }
            return this.m_rublFileList;
        }

        /// <summary>
        /// Returns true if at least one file was deleted or the pass was cancelled. A failed
        /// service connection or an exception gives false and Fail.
        /// </summary>
        public bool DelLogRubbishes(RubbishFileList delrubblist, IProgress progress, CleanContentChangedHandler contentChanged, CleaningItemChangedHandler showChange)
        {
            bool ret = false;
            string serviceName = "com.apple.afc2";
            //查看afc2服务是否存在

            progress.OnProgress(10);
            m_dev.AcquireDeviceLock();
            try
            {
                using (Service service = new Service(m_dev.deviceHandle))
                {
                    if (service.Create(serviceName))
                    {
                        progress.OnProgress(30);
                        // Progress spans 30 to 100 and is reported every iteration. Example: 7
                        // files give percent 10, so reports run 40, 50 … 90, and the seventh
                        // repeats 90. This method never reports 100 itself.
                        int percent = 70 / delrubblist.Count;
                        int j = 30;
                        SmartFileSystem smtFileSys = new SmartFileSystem(service);
                        foreach (RubbishFileInfo file in delrubblist)
                        {
                            if (showChange != null)
                            {
                                showChange(string.Empty, file);
                            }

                            // showChange still fires for the item at which the loop stops.
                            if (m_Cancel)
                                break;

                            bool b = smtFileSys.DeleteFile(file.FilePath);
                            if (b)
                                ret = true;

                            if (b && contentChanged != null)
                                contentChanged(this, file);

                            if (j + percent < 100)
                            {
                                j += percent;
                            }
                            progress.OnProgress(j);
                        }
                        smtFileSys.Dispose();
                    }
                    else
                    {
                        ret = false;
                        Loger.WriteLine("DelLogRubbishes():cannot connect to needed service!", LogerLevel.Error);
                    }
                    service.Dispose();
                }
            }
            catch (Exception e)
            {
                Loger.WriteLine("StartScanLogRubbish():" + e.Message, LogerLevel.Error);
                ret = false;
            }
            finally
            {
                m_dev.ReleaseDeviceLock();
            }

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
    }
}
