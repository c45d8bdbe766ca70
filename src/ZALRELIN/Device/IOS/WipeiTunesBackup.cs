/*
 * Erases the local iTunes backup folders that belong to one device. The constructor scans the
 * device's backup directory once and keeps the subfolders whose path contains the device UDID.
 * StartEraseriTunesBackup then hands each kept folder to a WipeDelData eraser and advances one
 * shared step progress. SetCancel sets a flag that is checked before each folder and also asks the
 * eraser to cancel.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace ZALRELIN.Device.IOS
{
    public class WipeiTunesBackup
    {
        private List<string> lstBackupDirectory;//所有的备份文件夹
        private string deviceUUID;//手机的唯一序列号UDID
        private SmartDevice _dev;
        /// <summary>
        /// This flag is read only between folders, so it cannot stop the folder already being
        /// erased.
        /// </summary>
        private bool bCancelToken;
        private WipeDelData _eraser;
       

        public WipeiTunesBackup(SmartDevice dev)
        {
            _dev = dev;
            this.deviceUUID = dev.UUID;
            this.bCancelToken = false;
            this.lstBackupDirectory = new List<string>();
            var pathBackupDir = dev.SystemBackupDir;
            // The search runs only here, so the folder list is fixed when the object is built. A
            // skipped or failed search leaves the list empty, and erasing then returns 0.
            bool bIni = IniWipeSearch(pathBackupDir, deviceUUID);
            _eraser = new WipeDelData(_dev);
        }

        public bool SetCancel(bool bSet)
        {
            this.bCancelToken = bSet;
            bool bRet = _eraser.CancelEraser();
            return true;
        }

        /// <summary>
        /// 开始删除iTunes备份文件
        /// </summary>
        public int StartEraseriTunesBackup(IProgress progress)
        {
            bool bErasering = false;
            bool allSuccess = true;
            int eraseResult = 0;
            try
            {
                if (this.lstBackupDirectory.Count < 1)
                {
                    return 0;
                }

                // The step count is one per folder plus one extra. For example, three folders give
                // four steps, and FireComplete runs once per folder handled.
                StepsNewProgress eraseProgress = new StepsNewProgress(progress, this.lstBackupDirectory.Count + 1);

                foreach (var dataDir in this.lstBackupDirectory)
                {
                    // When the flag is set, folders already erased stay erased, and the result -3
                    // is kept to the end.
                    if (this.bCancelToken)
                    {
                        eraseResult = -3;
                        break;
                    }
                    if (string.IsNullOrEmpty(dataDir))
                    {
                        continue;
                    }
                    bool bret = _eraser.StartEraserAllData(dataDir,eraseProgress);
                    if (!bret)
                    {
                        bErasering = true;//有文件擦除失败
                    }
                    else
                    {
                        allSuccess = false;
                    }
                    eraseProgress.FireComplete();
                }
            }
            catch (Exception ex)
            {
                // An exception ends the loop early, so the remaining folders are not erased.
                Loger.WriteLine("删除iTunes备份文件时发生错误:" + ex.Message, LogerLevel.Error);
                eraseResult = -2;
            }
            // Apart from a cancel or an error, the final value comes only from the two flags. Any
            // -2 set in the catch block is kept.
            if (eraseResult != -3 && eraseResult != -2)
            {
                if (allSuccess)
                {
                    eraseResult = -2;
                }
                else if (bErasering)
                {
                    eraseResult = -1;
                }
                else
                {
                    eraseResult = 0;
                }
            }
            return eraseResult;
        }

        /// <summary>
        /// 初始化备份的所有数据的目录
        /// </summary>
        /// <returns></returns>
        private bool IniWipeSearch(string pathBackupDir, string deviceUDID)
        {
            bool bRet = true;

            try
            {
                // Without both values there is nothing to match, so the search reports failure and
                // adds nothing.
                if (string.IsNullOrEmpty(pathBackupDir) || string.IsNullOrEmpty(deviceUDID))
                {
                    return false;
                }

                string[] lstBackupdir = Directory.GetDirectories(pathBackupDir);
                foreach (string backupdir in lstBackupdir)
                {
                    // Both strings are lowered, so this is a case-insensitive substring test on
                    // the full path that GetDirectories returns.
                    if (backupdir.ToLower().Contains(deviceUDID.ToLower()))
                    {
                        this.lstBackupDirectory.Add(backupdir);
                    }
                }
            }
            catch (Exception ex)
            {
                Loger.WriteLine("IosSoftWipeMethod.IosSoftWipeMethod():" + ex.Message, LogerLevel.Error);
                bRet = false;
            }
            return bRet;
        }
    }
}
