/*
 * Overwrites the free space of an iOS device through a SmartFileSystem connection, then removes
 * the filler again. StartWipeData picks one or more fill patterns from the wipe level. For each
 * pattern it creates /ws_wipedata, writes equal-sized files into it through WriteONEFile, fills
 * any space left with one random-byte file, and deletes the directory. Progress and the final
 * SyncResult go to the caller's IProgress. SetStopWipeData may run on another thread: it raises a
 * flag that the loops check between files, and starts a background deletion of the filler
 * directory.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.IO;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// 清理设备数据
    /// </summary>
    public class WipeData
    {
        private SmartDevice m_device;
        /// <summary>
        /// Device-side directory holding every filler file; each pass creates it and deletes it
        /// again.
        /// </summary>
        private const string c_phopedir = "/ws_wipedata";
        /// <summary>
        /// Read once in the constructor and not refreshed; StartWipeData sizes its fixed filler
        /// files from it.
        /// </summary>
        private long m_availabledisk;//可用磁盘空间
        /// <summary>
        /// Shared connection that is disposed and replaced in many places, so it is read from the
        /// field at each use.
        /// </summary>
        SmartFileSystem m_src_afs;
        /// <summary>
        /// Fill patterns for the current run, rebuilt at the start of every StartWipeData call; one
        /// pass runs per entry.
        /// </summary>
        List<FillDataType> m_FillType;
        /// <summary>
        /// Set by SetStopWipeData, cleared at the start of StartWipeData; checked before each pass,
        /// before each file and after each pass.
        /// </summary>
        bool m_IsStopted = false;

        public WipeData(SmartDevice dev)
        {
            this.m_device = dev;
            m_src_afs = new SmartFileSystem(m_device, AFCTYPE.AFC);
            m_FillType = new List<FillDataType>();
            //获取设备可用空间
            this.m_availabledisk = this.m_device.GetAvailableDisk();
        }
        /// <summary>
        /// Disposes whichever SmartFileSystem instance the field holds when the object is
        /// finalized.
        /// </summary>
        ~WipeData()
        {
            m_src_afs.Dispose();
        }

        /// <summary>
        /// Passes false as the second argument, where StartWipeData passes true; any exception is
        /// only logged and the success flag is not read.
        /// </summary>
        public void DeleteFillData()
        {
            try
            {
                SmartFileSystem afs = this.m_src_afs;
                if (afs != null)
                {
                    bool succ = afs.DeleteDirectory(c_phopedir, false);
                }
            }
            catch (Exception e)
            {
                Loger.WriteLine("异常:" + e.Message, LogerLevel.Error);
            }
        }

        /// <summary>
        /// The flag stops StartWipeData at its next check, SetStopWriteFile(true) tells the file
        /// system to stop writing, and the deletion runs on a new thread so this method returns at
        /// once.
        /// </summary>
        public void SetStopWipeData()
        {
            try
            {
                this.m_IsStopted = true;
                this.m_src_afs.SetStopWriteFile(true);
                Thread thread = new Thread(new ThreadStart(this.DeleteFillData));
                thread.Start();
            }
            catch (Exception e)
            {
                Loger.WriteLine("异常:" + e.Message, LogerLevel.Error);
            }

        }
        /// <summary>
        /// 清理设备数据
        /// </summary>
        /// <param name="lev">清楚等级</param>
        /// <param name="progress">进度</param>
        /// <returns>成功与否</returns>
        public bool StartWipeData(WipeLevel lev, IProgress progress, WipeType type = WipeType.WipeAll)
        {


            // Clears an earlier stop request and hands the cleared state to the file system so
            // writes are allowed again.
            this.m_IsStopted = false;
            // result tracks directory creation, final deletion and stops; result1 tracks
            // deletions; allWritten tracks file writes. Only result and allWritten form the return
            // value.
            bool result = true, result1 = true, allWritten = true;

            //复写文件
            m_src_afs.SetStopWriteFile(m_IsStopted);
            try
            {
                this.m_FillType.Clear();
                progress.OnProgress(1);
                // Zero gives one zero pass, Two one pass of File data, Three three passes (zeros,
                // ones, random); any other level falls back to one zero pass.
                switch (lev)
                {
                    case WipeLevel.Zero:
                        this.m_FillType.Add(FillDataType.Zero);
                        break;
                    case WipeLevel.Two:
                        this.m_FillType.Add(FillDataType.File);
                        break;
                    case WipeLevel.Three:
                        this.m_FillType.Add(FillDataType.Zero);
                        this.m_FillType.Add(FillDataType.One);
                        this.m_FillType.Add(FillDataType.Rand);
                        break;
                    default:
                        this.m_FillType.Add(FillDataType.Zero);
                        break;
                }

                if (this.m_FillType.Count <= 0)
                    return false;

                //删除ws_wipedata目录
                result1 = this.m_src_afs.DeleteDirectory(c_phopedir, true);
                // A failed deletion is retried once on a fresh connection after a one-second
                // pause; a second failure is only logged and the run continues.
                if (!result1)
                {
                    this.m_src_afs.Dispose();
                    System.Threading.Thread.Sleep(1000);
                    this.m_src_afs = new SmartFileSystem(this.m_device);
                    result1 = this.m_src_afs.DeleteDirectory(c_phopedir, true);
                    if (!result1)
                    {
                        Loger.WriteLine("删除目录" + c_phopedir + "失败", LogerLevel.Error);
                    }
                }
                Loger.WriteLine("IOS清除数据 获取可用空间", LogerLevel.Error);

                long MaxFileLength = 11811160064L;
                // One more file than the number of whole MaxFileLength units in the free space;
                // free space below MaxFileLength gives one file.
                int writeFileNum = (int)(m_availabledisk / MaxFileLength) + 1;

                //清除数据之前先预留200M大约的空间用于清除使用
                this.m_availabledisk -= 200 * 1024 * 1024;

                // Each file gets an equal share of the space left after the reserve, plus one
                // byte: 5,000,000,000 bytes free and one file gives 4,790,284,800 after the
                // reserve and a 4,790,284,801-byte file.
                long needWriteFileLength = this.m_availabledisk / writeFileNum + 1;

                int FillMode = this.m_FillType.Count;
                // Progress share per pass by integer division: 100 for one pattern, 33 for three,
                // so passes end at 33, 66 and 99.
                int pFill = 100 / FillMode;
                int FillIdx = 0;
                // Progress share per file, handed to WriteFile; pFill 33 with 2 files gives 16.
                int pro = pFill / writeFileNum;
                string curFileName = string.Empty;

                foreach (FillDataType fillType in this.m_FillType)
                {
                    if (this.m_IsStopted)
                    {
                        this.m_src_afs.SetStopWriteFile(true);
                        Loger.WriteLine("清除数据停止", LogerLevel.Error);
                        break;
                    }
                    // Recreated each pass because the previous pass deletes it; if the retry also
                    // fails, result stays false and all remaining passes are skipped.
                    result = this.m_src_afs.CreateDirectory(c_phopedir);
                    if (!result)
                    {
                        this.m_src_afs.Dispose();
                        System.Threading.Thread.Sleep(1000);
                        this.m_src_afs = new SmartFileSystem(this.m_device);
                        result = this.m_src_afs.CreateDirectory(c_phopedir);
                        if (!result)
                        {
                            Loger.WriteLine(" 创建目录" + c_phopedir + "失败", LogerLevel.Error);
                            break;
                        }
                    }

                    // The File pattern splits the space over 200 files instead: 4,790,284,800
                    // bytes gives 200 files of 23,951,425 bytes.
                    if (fillType == FillDataType.File)
                    {
                        writeFileNum = 200;
                        needWriteFileLength = this.m_availabledisk / writeFileNum + 1;
                        pro = pFill / writeFileNum;
                    }

                    for (int i = 0; i < writeFileNum; i++)
                    {
                        if (m_IsStopted)
                        {
                            this.m_src_afs.SetStopWriteFile(true);
                            break;
                        }

                        // The first ten File names come from the imgDate table and later ones are
                        // IMG_<i>.jpg; pro is 1 on odd i and 0 on even i. Other patterns use
                        // Google_00001_<i>.
                        if (fillType == FillDataType.File)
                        {
                            pro = 0;
                            if (i < 10)
                            {
                                string imgDate = string.Empty;
                                switch (i)
                                {
                                    case 0:
                                        imgDate = "14";
                                        break;
                                    case 1:
                                        imgDate = "15";
                                        break;
                                    case 2:
                                        imgDate = "16";
                                        break;
                                    case 3:
                                        imgDate = "17";
                                        break;
                                    case 4:
                                        imgDate = "18";
                                        break;
                                    case 5:
                                        imgDate = "20";
                                        break;
                                    case 6:
                                        imgDate = "21";
                                        break;
                                    case 7:
                                        imgDate = "21";
                                        break;
                                    case 8:
                                        imgDate = "22";
                                        break;
                                    case 9:
                                        imgDate = "23";
                                        break;
                                    default:
                                        imgDate = "25";
                                        break;
                                }
                                curFileName = c_phopedir + @"/IMG_0" + imgDate;
                            }
                            else
                                curFileName = c_phopedir + @"/IMG_" + i.ToString() + ".jpg";

                            if (i % 2 != 0)
                                pro = 1;
                            else
                                pro = 0;
                        }
                        else
                            curFileName = c_phopedir + @"/Google_00001_" + i.ToString();

                        // allWritten records whether any write failed. The loop does not
                        // stop when a write fails.
                        if (!WriteONEFile(curFileName, fillType, needWriteFileLength, progress, pro, i, FillIdx, pFill))
                            allWritten = false;
                    }



                    //以随机数写满剩余的磁盘空间
                    try
                    {
                        #region
                        // Free space is queried live from the device, and any remainder is filled
                        // with one random-byte file of exactly that size unless a stop was
                        // requested; exceptions here are only logged and do not change result.
                        long dddfreespace = 0;
                        dddfreespace = this.m_device.GetAvailableDisk();
                        if (dddfreespace > 0 && !m_IsStopted)
                        {
                            curFileName = c_phopedir + @"/Google_000001";
                            this.m_src_afs.Dispose();
                            System.Threading.Thread.Sleep(1000);
                            this.m_src_afs = new SmartFileSystem(this.m_device);
                            // The seed is the current tick count truncated to int.
                            Random random = new Random((int)DateTime.Now.Ticks);
                            this.m_src_afs.WriteFileUsingRandomByte(curFileName, dddfreespace, random);
                            random = null;
                        }
                        #endregion
                    }
                    catch (Exception ex)
                    {
                        Loger.WriteLine("清除数据写入最后文件异常：" + ex.Message, LogerLevel.Error);
                    }
                    result1 = true;
                    Loger.WriteLine("IOS清除根目录删除", LogerLevel.Error);
                    //删除ws_wipedata目录
                    result1 = this.m_src_afs.DeleteDirectory(c_phopedir, true);
                    // If deletion still fails after the retry, the run is marked failed and
                    // remaining passes are skipped.
                    if (!result1)
                    {
                        this.m_src_afs.Dispose();
                        System.Threading.Thread.Sleep(1000);
                        this.m_src_afs = new SmartFileSystem(this.m_device);
                        result1 = this.m_src_afs.DeleteDirectory(c_phopedir, true);
                        if (!result1)
                        {
                            Loger.WriteLine("删除目录" + c_phopedir + "失败", LogerLevel.Error);
                            result = false;
                            break;
                        }
                    }

                    Loger.WriteLine("IOS已清除数据", LogerLevel.Error);

                    // Counts finished passes; WriteFile receives it and the pass-end progress is
                    // pFill times this count.
                    FillIdx++;
                    Thread.Sleep(1000);
                    //需要清除数据的数据类型
                    progress.OnProgress(pFill * FillIdx);
                    Loger.WriteLine(" 已清除数据总大小 " + fillType.ToString() + " 第 " + FillIdx.ToString() + "步" + "结果", LogerLevel.Error);
                    // A stop noticed after a pass makes result false, though the SyncResult below
                    // reports Cancell.
                    if (m_IsStopted)
                    {
                        result = false;
                        Loger.WriteLine("清除数据停止", LogerLevel.Error);
                        break;
                    }
                }

            }
            catch (Exception e)
            {
                Loger.WriteLine("异常:" + e.Message, LogerLevel.Error);
                result = false;
            }
            // Write failures only count here, so any failed WriteONEFile makes the run fail even
            // though its loop continued.
            result = result && allWritten;
            // The directory is deleted once more however the loop ended, including after an
            // exception or stop; after a failed retry the new connection is disposed again.
            progress.OnProgress(90);
            result1 = true;

            Loger.WriteLine("IOS清除根目录删除", LogerLevel.Error);
            //删除ws_wipedata目录
            result1 = this.m_src_afs.DeleteDirectory(c_phopedir, true);
            if (!result1)
            {
                this.m_src_afs.Dispose();
                System.Threading.Thread.Sleep(1000);
                this.m_src_afs = new SmartFileSystem(this.m_device);
                result1 = this.m_src_afs.DeleteDirectory(c_phopedir, true);
                if (!result1)
                {
                    Loger.WriteLine("删除目录" + c_phopedir + "失败", LogerLevel.Error);
                }
                this.m_src_afs.Dispose();
                System.Threading.Thread.Sleep(1000);

            }

            // Forces a collection and waits for pending finalizers before the final progress is
            // reported.
            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();

            Loger.WriteLine("清除数据执行结束", LogerLevel.Error);

            progress.OnProgress(100);

            // A stop wins over result: a stopped run reports Cancell even when result is true,
            // while the return value is still result.
            if (!m_IsStopted)
            {
                if (result)
                {
                    progress.SyncResult = SyncResult.Success;
                }
                else
                {
                    progress.SyncResult = SyncResult.Faild;
                }
            }
            else
                progress.SyncResult = SyncResult.Cancell;

            return result;
        }
        /// <summary>
        /// 将本地备份目录中的数据导入手机，并删除本地备份目录
        /// </summary>
        /// <param name="srcDir">本地目录</param>
        /// <returns>成功与否</returns>
        bool ImportToDevice(string srcDir)
        {
            bool result = true;
            try
            {
                // Import runs only when the OS major version is above 5; the backup directory is
                // deleted in either case and that outcome is ignored.
                if (this.m_device.OSVersion.Major > 5)
                {
                    string importDir = Path.Combine(srcDir, "<media_subdir>");
                    result = this.m_src_afs.ImportDirToDev(importDir, "<device_dir>");
                }
                bool succ = IOSUtils.DelDir(this.m_device.BackupDir, false);
            }
            catch (Exception e)
            {
                Loger.WriteLine("<import_error>" + e.Message, LogerLevel.Error);
                result = false;
            }
            return result;
        }
        /// <summary>
        /// 延升写数据到IOS中手机，可实现控制线程停止
        /// </summary>
        /// <param name="curFileName"></param>
        /// <param name="fillType"></param>
        /// <param name="unitedisk"></param>
        /// <param name="progress"></param>
        /// <param name="pro"></param>
        /// <param name="i"></param>
        /// <param name="FillIdx"></param>
        /// <param name="pFill"></param>
        /// <returns></returns>
        bool WriteONEFile(string curFileName, FillDataType fillType, long unitedisk, IProgress progress, int pro, int i, int FillIdx, int pFill)
        {
            bool result = true;

            try
            {

                // Every file write opens a fresh connection after a one-second pause, so m_src_afs
                // is a new instance after each call.
                m_src_afs.Dispose();
                System.Threading.Thread.Sleep(1000);
                m_src_afs = new SmartFileSystem(this.m_device);

                // The progress arguments pass through unchanged so WriteFile can report progress
                // for this file within its pass.
                result = this.m_src_afs.WriteFile(curFileName, fillType, unitedisk, progress, pro, i, FillIdx, pFill);
            }
            catch (Exception e)
            {
                // An exception is logged with the file name and intended size and returns false;
                // the caller records it in allWritten and goes on to the next file.
                Loger.WriteLine("清除数据写入文件 " + curFileName + " 异常 信息：" + e.Message + " 文件大小： " + unitedisk.ToString(), LogerLevel.Error);
                result = false;
            }

            return result;
        }
    }
}
