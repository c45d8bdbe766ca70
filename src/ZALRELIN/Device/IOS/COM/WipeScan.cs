/*
 * Scans SQLite databases from an iOS device backup for records through a scanner object obtained
 * from ScanSQLiteHelper, and checks found records against the live backup data. StatrScan picks
 * the database files for a data type, preloads address-book contacts and SMS threads where needed,
 * and hands each existing file to the scanner together with a callback. GetScanResult has the
 * callback's signature: it marshals the unmanaged record pointer into the matching struct and logs
 * or resolves it. The static helpers read the address book, test whether a scanned photo, call,
 * SMS, bookmark or contact already exists, and match phone numbers to contact names by adding or
 * stripping a country calling code taken from a region code. StopScan and EraserSqliteDb reuse the
 * same scanner instance, creating it on demand when it is null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;


using ZALRELIN.ArenaSql;
using ZALRELIN.Context;
using ZALRELIN.Device.IOS.COM;
using ZALRELIN.Device.IOS.Backup;

namespace ZALRELIN.Device.IOS.COM
{
    /// <summary>
    /// Holds one scanner instance per device, plus contact, SMS thread and region data that
    /// GetScanResult's lookups share across callbacks.
    /// </summary>
    public class WipeScan
    {
        /// <summary>
        /// Delegate bound to this instance's GetScanResult, assigned once in the constructor;
        /// StatrScan passes its own callback argument to the scanner instead of this field.
        /// </summary>
        private ScanDataCallBack mcallback;
        /// <summary>
        /// Scanner used for every StartScan, StopScan and WipeSqliteDB call; it may be null when
        /// creation failed, so each public entry point retries creation before use.
        /// </summary>
        private IWipeScan m_WipeScan = null;
        /// <summary>
        /// Backup folder for this device, exposed read-only through the Backuppath property;
        /// StatrScan refuses to run when it is empty.
        /// </summary>
        private string mBackuppath = string.Empty;
        /// <summary>
        /// Device whose OS major version decides the photo database location and the SMS date
        /// conversion.
        /// </summary>
        private SmartDevice msmartdev = null;
        /// <summary>
        /// Filled lazily by ReadContactList from the backup address book and used by GetContactName
        /// to turn phone numbers into names.
        /// </summary>
        public List<ContactItem> ListContacts = null;                 //联系人列表
        public List<SmsThread> ListSmsThread = null;                  //短信列表
        /// <summary>
        /// Two-letter region code passed to ProcessPhone; it decides which calling code is added to
        /// or stripped from numbers before they are compared with contacts.
        /// </summary>
        public string Country = null;                               //国家代码

        /// <summary>
        /// Creates the scanner right away, but a failure only leaves m_WipeScan null, which later
        /// calls try to fill again.
        /// </summary>
        public WipeScan(SmartDevice dev)
        {
            mcallback = this.GetScanResult;
            CreateIWipeScan(out m_WipeScan);

            this.mBackuppath = string.Empty;
            this.msmartdev = dev;
            // The backup path is the device's backup directory joined with its UDID, so each
            // device gets its own subfolder.
            this.mBackuppath = Path.Combine(dev.BackupDir, dev.UDID);
            ListContacts = new List<ContactItem>();
            ListContacts.Clear();
            ListSmsThread = new List<SmsThread>();
            ListSmsThread.Clear();
            // Taken from the region of the machine running this code, not from the device.
            Country = RegionInfo.CurrentRegion.TwoLetterISORegionName;              
        }

        /// <summary>
        /// Receives one scanned record per call; scaninfo points at an unmanaged struct whose
        /// layout depends on datatype, and the method always returns 0, with exceptions only
        /// logged.
        /// </summary>
        public int GetScanResult(RecoverDataType datatype, int nProgress, IntPtr scaninfo)
        {
            #region 暂停线程
            // For the six chat-app data types the scanner is told to stop, and no handler below
            // exists for them, so their records are dropped.
            if (datatype == RecoverDataType.DATATYPE_WECHAT_EN || datatype == RecoverDataType.DATATYPE_WHATSAPP_EN ||
                datatype == RecoverDataType.DATATYPE_QQ_EN || datatype == RecoverDataType.DATATYPE_VIBER_EN ||
                datatype == RecoverDataType.DATATYPE_LINE_EN || datatype == RecoverDataType.DATATYPE_KIK_EN)
            {
                int sstopscanret = getIWipeScan(m_WipeScan).StopScan();
            }
            #endregion

            try
            {
                if (datatype == RecoverDataType.DATATYPE_WECHAT_EN || datatype == RecoverDataType.DATATYPE_WHATSAPP_EN ||
                datatype == RecoverDataType.DATATYPE_QQ_EN || datatype == RecoverDataType.DATATYPE_VIBER_EN ||
                datatype == RecoverDataType.DATATYPE_LINE_EN || datatype == RecoverDataType.DATATYPE_KIK_EN)
                {
                    #region 暂停APP
                    int sstopscanret = getIWipeScan(m_WipeScan).StopScan();
                    #endregion
                }

                // A null pointer is only logged with the progress value; a non-null one is routed
                // to the handler for its data type, and unknown types are ignored.
                if (scaninfo == IntPtr.Zero)
                {
                    Loger.WriteLine("恢复线程返回结构体为空,进度是：" + nProgress.ToString(),LogerLevel.Error);                    
                }
                else if (datatype == RecoverDataType.DATATYPE_ABADDRESS_EN)
                {
                    bool bret = this.DoContact(scaninfo);
                }
                else if (datatype == RecoverDataType.DATATYPE_SMS_EN)
                {
                    bool bret = this.DoSms(scaninfo);
                }
                else if (datatype == RecoverDataType.DATATYPE_CALLHISTORY_EN)
                {
                    this.DoScanCallHistory(scaninfo);
                }
                else if (datatype == RecoverDataType.DATATYPE_CALENDARANDREMINDERS_EN)
                {
                    bool bret = this.DoScanReinder(scaninfo);
                }
                else if (datatype == RecoverDataType.DATATYPE_NOTINC_EN)
                {
                    bool bret = this.DoScanNote(scaninfo);
                }
                else if (datatype == RecoverDataType.DATATYPE_VOICEMEMO_EN)
                {
                    bool bret = this.DoScanVoiceMessage(scaninfo);
                }
                else if (datatype == RecoverDataType.DATATYPE_SAFARIBOOK_EN)
                {
                    bool bret = this.DoScanbookMark(scaninfo);
                }
                else if (datatype == RecoverDataType.DATATYPE_PHOTO_EN)
                {
                    bool bret = this.DoScanPhoto(scaninfo);
                }
            }
            catch (Exception e)
            {
                Loger.WriteLine("恢复发生异常，错误信息:" + e.Message,LogerLevel.Error);
            }
            // The return value does not report whether the record was handled.
            return 0;
        }

        /// <summary>
        /// 根据类型得到备份数据库路径
        /// </summary>
        public static List<string> GetBackupPaths(RecoverDataType datatype,int osMajor,string Backuppath,string PhotoDirpath ="")
        {
            // Result keeps the order of the file names returned by
            // WipeDelData.GetBackupSqlitedbname.
            List<string> paths = new List<string>();
            paths.Clear();
            string strpath = string.Empty;
            // The third argument false is passed unchanged to WipeDelData; the names it returns
            // are relative and are joined to a base folder below.
            List<string> strFileName = WipeDelData.GetBackupSqlitedbname(datatype, osMajor,false);
            foreach (string s in strFileName)
            {
                // For photos the base folder depends on the OS: iOS 5 and earlier use the backup
                // folder, later versions use PhotoDirpath.
                if (datatype == RecoverDataType.DATATYPE_PHOTO_EN)
                {
                    //5的图片存放位置和以后的位置不一样
                    if (osMajor <= 5)
                    {
                        strpath = Path.Combine(Backuppath, s);
                    }
                    else
                    {
                        strpath = Path.Combine(PhotoDirpath, s);
                        // A missing photo database on iOS 6 and later is left out of the list
                        // entirely.
                        if (!File.Exists(strpath))
                        {
                            continue;
                        }
                        //判定是否为有效的SQLite数据库
                        if (!SQLiteHelper.IsSqliteFile(strpath))
                        {
                            // A file that exists but is not SQLite is still added, as an empty
                            // path, so callers must expect empty entries; StatrScan's File.Exists
                            // check then skips it.
                            strpath = string.Empty;
                        }
                    }
                }
                else
                {
                    strpath = Path.Combine(Backuppath, s);
                }
                // Non-photo paths are added without any existence check.
                paths.Add(strpath);
            }
            return paths;
        }

        /// <summary>
        /// 开始扫描
        /// </summary>     
        /// <returns>返回扫描是否成功</returns>
        public bool StatrScan(RecoverDataType datatype, ScanDataCallBack callback, IProgress progress)
        {
            // Logged at error level, as are the other progress messages in this file.
            Loger.WriteLine(string.Format("开始数据类型{0}的扫描{1}", datatype, DateTime.Now), LogerLevel.Error);
            bool bret = true;
            string sError = string.Empty;
            // Backuppath is the property over mBackuppath, set in the constructor from the device
            // backup folder.
            if (string.IsNullOrEmpty(Backuppath))
            {
                sError = ZALRELINLang.Current.str_DeviceNotSupportBackupRecover;
                bret = false;
            }
            else
            {
                // Reassigns the field to the same value the property just returned.
                mBackuppath = Backuppath;
                // Preloads contacts and SMS threads so later callbacks can resolve phone numbers;
                // its result is not used.
                bool breadret = ReadContactList(datatype);
                try
                {
                    // Retries scanner creation if the constructor's attempt failed.
                    if (m_WipeScan == null)
                    {
                        CreateIWipeScan(out m_WipeScan);
                    }
                    if (m_WipeScan == null)
                    {
                        bret = false;
                        sError = ZALRELINLang.Current.str_InnerErr;
                    }
                    else
                    {
                        //取得路径
                        string photoDirpath = string.Empty;
                        // Only photo scans need the photo library folder, which is the device's
                        // PhotoLibraryPath plus the PhotoData subfolder.
                        if (datatype == RecoverDataType.DATATYPE_PHOTO_EN) {
                            photoDirpath = Path.Combine(msmartdev.PhotoLibraryPath, "PhotoData");
                        }                        
                        // The device's OS major version picks both the file names and, for photos,
                        // the folder.
                        List<string> paths = GetBackupPaths(datatype, msmartdev.OSVersion.Major, Backuppath, photoDirpath);
                        
                        //循环处理所有数据库
                        foreach (string p in paths)
                        {
                            int nret = 0;
                            // Missing files, including the empty entries GetBackupPaths adds for
                            // non-SQLite photo files, are logged and skipped without failing the
                            // scan.
                            if (!File.Exists(p))
                            {
                                nret = 0;
                                Loger.WriteLine(p + "不存在", LogerLevel.Error);
                                continue;
                            }
                            // The caller's callback is handed to the scanner, not mcallback;
                            // records then arrive through that delegate.
                            nret = getIWipeScan(m_WipeScan).StartScan(datatype, p, callback);
                            Loger.WriteLine("开始扫描返回:" + nret.ToString(), LogerLevel.Error);

                            // Return code -5 gets its own message from the language resources;
                            // every other non-zero code gets the generic internal error with the
                            // failing path.
                            if (nret == -5)
                            {
                                sError = ZALRELINLang.Current.str_VegaOpenErr;
                                Loger.WriteLine(sError, LogerLevel.Error);
                                bret = false;
                            }
                            else if (nret != 0)
                            {
                                // The loop continues after a failure, so the result is false if
                                // any file failed, and sError holds the message of the last
                                // failing file.
                                sError = ZALRELINLang.Current.str_InnerErr + " path:" + p;
                                Loger.WriteLine(sError, LogerLevel.Error);
                                bret = false;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    sError = ZALRELINLang.Current.str_InnerErr + e.Message;
                    Loger.WriteLine(sError, LogerLevel.Error);
                    bret = false;
                }

            }
            // Always written, so a successful scan clears any earlier error text with an empty
            // string.
            progress.ErrorText = sError;
            Loger.WriteLine(string.Format("结束数据类型{0}的扫描{1}", datatype, DateTime.Now), LogerLevel.Error);
            return bret;
        }

        /// <summary>
        /// 停止扫描
        /// </summary>     
        /// <returns>返回是否停止成功</returns>
        public bool StopScan()
        {
            bool bret = true;
            try
            {
                
                // Creates a scanner if none exists yet, so StopScan may be the first call that
                // builds it.
                if (m_WipeScan == null)
                {
                    CreateIWipeScan(out m_WipeScan);                    
                }
                if (m_WipeScan == null)
                {
                    return false;
                }
                // Only a zero return from the scanner counts as stopped.
                int nret = getIWipeScan(m_WipeScan).StopScan();
                if (nret != 0)
                {
                    bret = false;
                }
                else
                {
                    bret = true;
                }
            }
            catch (Exception e)
            {
                Loger.WriteLine("停止扫描时发生异常:" + e.Message,LogerLevel.Error);
                bret = false;
            }
            return bret;
        }
        /// <summary>
        /// 删除指定数据库中的数据
        /// </summary>     
        /// <returns></returns>
        public bool EraserSqliteDb(RecoverDataType datatype,string strdbpath)
        {
            bool bret = true;
            try
            {
                // Same on-demand creation as StopScan; false is returned when no scanner can be
                // made.
                if (m_WipeScan == null)
                {
                    CreateIWipeScan(out m_WipeScan);
                }
                if (m_WipeScan == null)
                {
                    return false;
                }
                // A missing database file returns false without calling the scanner or logging.
                if (!File.Exists(strdbpath))
                {
                    return false;
                }
                // The scanner works on the file at strdbpath directly; any non-zero code is logged
                // and turned into false.
                int nret = getIWipeScan(m_WipeScan).WipeSqliteDB(strdbpath, datatype);
                if (nret  != 0)
                {
                    Loger.WriteLine("清除数据库返回:" + nret.ToString(),LogerLevel.Error);
                    bret = false;
                }
                else
                {
                    bret = true;
                }
            }
            catch (Exception e)
            {
                Loger.WriteLine("清除数据库时发生异常:" + e.Message,LogerLevel.Error);
                bret = false;
            }
            return bret;
        }

        /// <summary>
        /// Loads contacts and SMS threads only when the data type needs them and the list is still
        /// empty, so repeated scans reuse the first load.
        /// </summary>
        private bool ReadContactList(RecoverDataType datatype)
        {
            //联系人
            bool bret = true;
            // Contacts are needed for SMS, call history, the address book itself and the all-types
            // scan.
            if (datatype == RecoverDataType.DATATYPE_SMS_EN || datatype == RecoverDataType.DATATYPE_CALLHISTORY_EN ||
               datatype == RecoverDataType.DATATYPE_ABADDRESS_EN || datatype == RecoverDataType.DATATYPE_ALL_EN)
            {
                // An empty list is reloaded on every call, so a backup without contacts is read
                // again on each scan.
                if (ListContacts.Count <= 0)
                {
                    ListContacts = GetAllContacts(Backuppath);
                }
            }
            //短信,返回为数据
            if (ListSmsThread.Count <= 0)
            {
                // SMS threads are read through MessageDB for the device and kept for
                // IsSmsExsit-style checks.
                if (datatype == RecoverDataType.DATATYPE_ALL_EN || datatype == RecoverDataType.DATATYPE_SMS_EN)
                {
                    MessageDB pmsgdb = new MessageDB(msmartdev);
                    ListSmsThread = pmsgdb.GetAllSmsThread();
                }
            }
            return bret;
        }

       

        #region private Methords 

        /// <summary>
        /// Returns the m_WipeScan field whatever is passed in, so the argument has no effect.
        /// </summary>
        private IWipeScan getIWipeScan(IWipeScan mWipeScan)
        {
            return m_WipeScan;
        }

        /// <summary>
        /// The out parameter has the same name as the field, so inside this method m_WipeScan means
        /// the parameter; the field is updated only because callers pass the field itself as the
        /// argument.
        /// </summary>
        private bool CreateIWipeScan(out IWipeScan m_WipeScan)
        {
            bool bret = true;
            // Reset first so that a thrown exception still leaves the out value null.
            m_WipeScan = null;
            try
            {
                // A null result is logged and reported as false; an exception is logged the same
                // way.
                m_WipeScan = ScanSQLiteHelper.CreateScanSQLitedb();
                if (m_WipeScan == null )
                {                    
                    Loger.WriteLine("创建WipeScan类失败或iOS_APP_phooerService服务失败!",LogerLevel.Error);
                    bret = false;
                }
            }
            catch (Exception e)
            {
                Loger.WriteLine("创建WipeScan类时发生异常:" + e.Message,LogerLevel.Error);
                bret = false;
            }
            return bret;
        }
              
        /// <summary>
        /// Reads a ScanContact record and logs its name and phone numbers; the returned flag is not
        /// used by GetScanResult.
        /// </summary>
        private bool DoContact(IntPtr pData)
        {
            bool bret = true;
                       
            try
            {
                if (pData == IntPtr.Zero)
                {
                    return false;
                }
                ScanContact ctstruct = (ScanContact)Marshal.PtrToStructure(pData, typeof(ScanContact));
                string str = string.Empty;
                // When last, middle and first name are all empty the company name is used;
                // otherwise the three parts are joined with no separator, e.g. last "Li" and first
                // "Wei" give "LiWei".
                if (string.IsNullOrEmpty(ctstruct.bstrLastName) && string.IsNullOrEmpty(ctstruct.bstrMiddleName) && string.IsNullOrEmpty(ctstruct.bstrFirstName))
                {
                    str = ctstruct.bstrCompany;
                }
                else
                {
                    str = ctstruct.bstrLastName + ctstruct.bstrMiddleName + ctstruct.bstrFirstName;
                }
                Loger.WriteLine("CContact name:" + str + "  Phone:" + ctstruct.PhoneNumbers, LogerLevel.Error);
            }
            catch (Exception e)
            {
                Loger.WriteLine("恢复联系人发生异常，错误信息:" + e.Message,LogerLevel.Error);
                bret = false;
            }
            return bret;
        }
        
        /// <summary>
        /// Reads a message record, converts its date and resolves the sender or the group members
        /// to contact names, then logs the record.
        /// </summary>
        private bool DoSms(IntPtr pData)//返回短信中的联系人
        {
            bool bret = true;
            
            try
            {
                if (pData == IntPtr.Zero)
                {
                    return false;
                }
                SacnMessage msgstruct = (SacnMessage)Marshal.PtrToStructure(pData, typeof(SacnMessage));

                // The date depends on both the device OS version and the message type; see
                // GetDateTimeByMessageType.
                DateTime dt = GetDateTimeByMessageType(msgstruct.llDate,msgstruct.eMessageType);
                string strphone = string.Empty;
                // Group chats carry a ';'-separated number list, while single chats use the one
                // phone number field.
                if (msgstruct.ChatType == ChatType.Morepersonschat)
                {
                    strphone = GetMorePersonChatPhoneandName(msgstruct.bstrChatPhones);
                }
                else//单聊
                {
                    // Falls back to the raw number when no contact matches.
                    strphone = GetContactName(ListContacts, Country, msgstruct.bstrPhoneNum);
                }
                Loger.WriteLine("CSacnMessage sendername" + msgstruct.bstrPhoneNum + "Sending Truelayer" + msgstruct.bstrSmsContect, LogerLevel.Error);

            }
            catch (Exception e)
            {
                Loger.WriteLine("恢复短信发生异常，错误信息:" + e.Message, LogerLevel.Error);
                bret = false;
            }
            return bret;
        }

        /// <summary>
        /// Marshals a call record and resolves its number against the preloaded contacts.
        /// </summary>
        private bool DoScanCallHistory(IntPtr pData)
        {
            bool bret = true;
            try
            {
                if (pData == System.IntPtr.Zero)
                {
                    return false;
                }
                ScanCallHistory callhistory = (ScanCallHistory)Marshal.PtrToStructure(pData, typeof(ScanCallHistory));
                string sName = GetContactName(ListContacts, Country, callhistory.bstrPhoneNumber);
            }
            catch (Exception e)
            {
                Loger.WriteLine("DoScanCallHistory发生异常，错误信息:" + e.Message, LogerLevel.Error);
                bret = false;
            }
            return bret;
        }

        /// <summary>
        /// Marshals a bookmark record; nothing else is done with it here.
        /// </summary>
        private bool DoScanbookMark(IntPtr pData)
        {
            bool bret = true;
            try
            {
                if (pData == IntPtr.Zero)
                {
                    return false;
                }

                ScanSafairBookmark safarbk = (ScanSafairBookmark)Marshal.PtrToStructure(pData, typeof(ScanSafairBookmark));
              
            }
            catch (Exception e)
            {
                Loger.WriteLine("DoScanbookMark发生异常，错误信息:" + e.Message, LogerLevel.Error);
                bret = false;
            }
            return bret;
        }

        /// <summary>
        /// Marshals a note record; the struct is not used further here.
        /// </summary>
        private bool DoScanNote(IntPtr pData)
        {
            bool bret = true;
            try
            {
                if (pData == System.IntPtr.Zero)
                {
                    return false;
                }
                ScanNotes note = (ScanNotes)Marshal.PtrToStructure(pData, typeof(ScanNotes));                
            }
            catch (Exception e)
            {
                Loger.WriteLine("DoScanNote发生异常，错误信息:" + e.Message, LogerLevel.Error);
                bret = false;
            }
            return bret;
        }

        /// <summary>
        /// Marshals a voice memo record; the struct is not used further here.
        /// </summary>
        private bool DoScanVoiceMessage(IntPtr pData)
        {
            bool bret = true;
            try
            {
                if (pData == IntPtr.Zero)
                {
                    return false;
                }
                ScanVoiceMemo voicemessage = (ScanVoiceMemo)Marshal.PtrToStructure(pData, typeof(ScanVoiceMemo));
              
            }
            catch (Exception e)
            {
                Loger.WriteLine("DoScanVoiceMessage发生异常，错误信息:" + e.Message, LogerLevel.Error);
                bret = false;
            }
            return bret;
        }

        /// <summary>
        /// Marshals a calendar or reminder record and logs its dates and note.
        /// </summary>
        private bool DoScanReinder(IntPtr pData)
        {
            bool bret = true;
            try
            {
                if (pData == IntPtr.Zero)
                {
                    return false;
                }

                ScanCalendarReminder reinder = (ScanCalendarReminder)Marshal.PtrToStructure(pData, typeof(ScanCalendarReminder));
                // Calendar entries log a start and end date, while any other type is logged as a
                // reminder with a single date.
                if (reinder.eType == CalendarOrReminderType.Calendar)
                {
                    Loger.WriteLine("日历 开始时间:" + reinder.bstrStartDate + ",结束时间:" + reinder.bstrEndDate + ",Note:" + reinder.bstrNote, LogerLevel.Error);
                }
                else
                {
                    Loger.WriteLine("提醒 提醒时间为:" + reinder.bstrDate + ",Note:" + reinder.bstrNote, LogerLevel.Error);
                }
            }
            catch (Exception e)
            {
                Loger.WriteLine("恢复联系人发生异常，错误信息:" + e.Message, LogerLevel.Error);
                bret = false;
            }
            return bret;
        }

        /// <summary>
        /// Marshals a photo record; the struct is not used further here.
        /// </summary>
        private bool DoScanPhoto(IntPtr pData)
        {
            bool bret = true;
            try
            {
                if (pData == IntPtr.Zero)
                {
                    return false;
                }
                ScanPhoto photoinfo = (ScanPhoto)Marshal.PtrToStructure(pData, typeof(ScanPhoto));
                
            }
            catch (Exception e)
            {
                Loger.WriteLine("DoScanPhoto发生异常，错误信息:" + e.Message, LogerLevel.Error);
                bret = false;
            }
            return bret;
        }

        /// <summary>
        /// Chooses between IOSUtils.DateTimeFrom1970_8 and DateTimeFrom2001_8 by OS version and
        /// message type.
        /// </summary>
        private DateTime GetDateTimeByMessageType(long llDate, SmsType eMessageType)
        {
            // A date of zero or less yields default(DateTime), the minimum DateTime value.
            DateTime dt = new DateTime();
            if (llDate > 0)
            {
                // On iOS 5 and earlier only SMS_NORMAL messages use the 1970 helper; other message
                // types, and all messages on later versions, use the 2001 helper.
                if (msmartdev.OSVersion.Major <= 5)                
                {
                    if (eMessageType == SmsType.SMS_NORMAL)
                    {
                        dt = IOSUtils.DateTimeFrom1970_8(llDate);
                    }
                    else
                    {
                        dt = IOSUtils.DateTimeFrom2001_8(llDate);
                    }
                }
                else
                {
                    dt = IOSUtils.DateTimeFrom2001_8(llDate);
                }
            }
            return dt;
        }

        /// <summary>
        /// 群聊时依据号码列表返回联系人名字
        /// </summary>
        /// <param name="chatphones">号码，组成方式为号码1;号码2;号码3</param>
        /// <returns></returns>
        private string GetMorePersonChatPhoneandName(string chatphones)
        {
            string strret = string.Empty;
            string sname = string.Empty;
            try
            {
                // Empty segments such as a trailing ';' are dropped before lookup.
                string[] strphones = chatphones.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
                if (strphones != null && strphones.Length > 0)
                {
                    foreach (string s in strphones)
                    {
                        sname = GetContactName(ListContacts, Country, s);
                        // Each name is prepended, so the output is reversed and ends with ';':
                        // numbers "a;b" resolved to names A and B give "B;A;".
                        strret = sname + ";" + strret;
                    }
                }
            }
            catch (Exception e)
            {
                Loger.WriteLine("获取群聊联系人失败:" + e.Message, LogerLevel.Error);
                // On an exception, for example a null input, the raw number string is returned
                // instead.
                strret = chatphones;
            }
            return strret;
        }

        #endregion


        #region Property 
        //路径
        public string Backuppath
        {
            // Read-only; the value is set in the constructor, and StatrScan also writes the field.
            get
            {
                return mBackuppath;
            }
        }      

        #endregion

        #region Static Methords
        /// <summary>
        /// 读取备份中的通讯录联系人
        /// </summary>
        /// <param name="Backuppath">备份路径</param>
        /// <returns>联系人列表，失败时为空列表</returns>
        public static List<ContactItem> GetAllContacts(string Backuppath)
        {
            List<ContactItem> pContaclist = new List<ContactItem>();
            pContaclist.Clear();
            string dbname = SQLiteProjectDef.ADDRESSDB;
            string srcPath = Path.Combine(Backuppath, dbname);
            // The address book is queried through a copy at the database path plus the SQLITESHM
            // suffix, not in place.
            string dstpath = srcPath + SQLiteProjectDef.SQLITESHM;

           // The copy result is ignored; only whether the copy file exists decides whether the
           // database is read.
           bool bret = IOSUtils.TransFile(srcPath, dstpath, false);
           // With no copy an empty list is returned and nothing is logged.
           if (!File.Exists(dstpath))
           {
               return pContaclist;
           }
           string strsql = SQLiteProjectDef.GETALLCONTACT;
           Mono.Data.Sqlite.SqliteConnection conn;
           // If the connection cannot be opened the list stays empty; CloseSQLite is called only
           // when opening succeeded.
           if (SQLiteHelper.OpenSQLite(dstpath,out conn)) 
           {
               try
               {
                   using (Mono.Data.Sqlite.SqliteCommand dbCommand = new Mono.Data.Sqlite.SqliteCommand(strsql, conn))
                   {
                       using (Mono.Data.Sqlite.SqliteDataReader dbReader = dbCommand.ExecuteReader())
                       {
                           while (dbReader.Read())
                           { 
                               string strphones = string.Empty;
                               string strnames = string.Empty;
                               // Columns 0 to 2 are joined with single spaces, skipping NULLs, so
                               // a NULL middle column gives "first last" with no double space.
                               if (dbReader.IsDBNull(0)==false)//名字连接
                               {
                                   strnames += dbReader.GetString(0);
                               }
                               if (dbReader.IsDBNull(1) == false)
                               {
                                   if (!string.IsNullOrEmpty(strnames))
                                   {
                                       strnames += " ";
                                   }
                                   strnames += dbReader.GetString(1);
                               }
                               if (dbReader.IsDBNull(2) == false)
                               {
                                   if (!string.IsNullOrEmpty(strnames))
                                   {
                                       strnames += " ";
                                   }
                                   strnames += dbReader.GetString(2);
                               }
                               // Column 3 is used as the name only when columns 0 to 2 are all
                               // NULL or empty.
                               if (string.IsNullOrEmpty(strnames))
                               {
                                   if (dbReader.IsDBNull(3) == false)
                                   {
                                       strnames = dbReader.GetString(3);
                                   }
                               }
                               if (dbReader.IsDBNull(4) == false)
                               {
                                   strphones = dbReader.GetString(4);
                                   // Keeps only digits and '+', so "+86 (10) 555-12" becomes
                                   // "+861055512".
                                   strphones = Regex.Replace(strphones, @"[^0-9\+]+", String.Empty);
                                   // Then drops every "+86", turning "+861055512" into "1055512";
                                   // ContactPhone is compared with these stripped forms.
                                   strphones = Regex.Replace(strphones, @"\+86", String.Empty);
                               }
                               ContactItem cnitem = new ContactItem();
                               cnitem.ContactName = strnames;
                               cnitem.ContactPhone = strphones;
                               pContaclist.Add(cnitem);
                           }
                       }
                   }
               }
               catch(Exception e)
               {                    
                   Loger.WriteLine("检索联系人时出现异常" + e.Message, LogerLevel.Error);
                   bret = false;
               }
               finally
               {
                   // Runs even after a read error; rows read before the error stay in the returned
                   // list.
                   bool bSqlite = SQLiteHelper.CloseSQLite(conn);
               }
           }
            return pContaclist;
        }

        /// <summary>
        /// 扫到的照片是否已在照片保留中
        /// </summary>
        /// <param name="dbpath">照片保留数据库路径</param>
        /// <param name="photoinfo">扫到的照片信息</param>
        /// <returns></returns>
        public static bool IsPhotoExsit(string dbpath,ScanPhoto photoinfo)
        {
            bool bret = false;
            try
            {
                // A missing database returns false, the same as "not found".
                if (!File.Exists(dbpath))
                {
                    return bret;
                }
                //判断是否复制了影子tmp
                string tmpPath = dbpath + SQLiteProjectDef.SQLITESHM;
                // An existing copy is reused as is, so changes to dbpath after the first copy are
                // not seen by later checks.
                if (!File.Exists(tmpPath))
                {
                    bool bcopytmp = IOSUtils.TransFile(dbpath, tmpPath, false);
                    if (bcopytmp == false)
                    {
                        return false;
                    }
                }   

                // The record id, name and path of the scanned photo are bound as the three query
                // parameters.
                string strsql = SQLiteProjectDef.ISPHOTOEXIST;
                Mono.Data.Sqlite.SqliteParameter[] sps =
                {
                    new Mono.Data.Sqlite.SqliteParameter("@zpk",photoinfo.zpk),
                    new Mono.Data.Sqlite.SqliteParameter("@bstrName",photoinfo.bstrName),
                    new Mono.Data.Sqlite.SqliteParameter("@bstrPath",photoinfo.bstrPath)                  
                };
                // The query runs against the copy, never the original database.
                bret = SQLiteHelper.ExsitRecodeinTable(tmpPath, strsql, sps);   

            }
            catch (Exception e)
            {
                Loger.WriteLine("检测照片是个已在恢复站中时出错:" + e.Message, LogerLevel.Error);
            }
            return bret;
        }

        /// <summary>
        /// 扫到的CallHistory信息是否已包含在通话记录中
        /// </summary>
        /// <param name="dbpath">CallHistory路径</param>
        /// <param name="callhistory">扫到的CallHistory信息</param>
        /// <returns></returns>
        public static bool IsCallHistoryExsit(string dbpath, ScanCallHistory callhistory)
        {
            bool bret = false;
            try
            {
                if (!File.Exists(dbpath))
                {
                    return bret;
                }
                // Uses the same copy-once rule as IsPhotoExsit: an existing copy is reused and a
                // failed copy returns false.
                string tmpPath = dbpath + SQLiteProjectDef.SQLITESHM;
                if (!File.Exists(tmpPath))
                {
                    bool bcopytmp = IOSUtils.TransFile(dbpath, tmpPath, false);
                    if (bcopytmp == false)
                    {
                        return false;
                    }
                }
                // A call matches on number, date and duration together.
                string strsql = SQLiteProjectDef.ISCALLHISTORYEXIST;
                Mono.Data.Sqlite.SqliteParameter[] sps =
                {
                    new Mono.Data.Sqlite.SqliteParameter("@address",callhistory.bstrPhoneNumber),
                    new Mono.Data.Sqlite.SqliteParameter("@date",callhistory.llDate),
                    new Mono.Data.Sqlite.SqliteParameter("@dur",callhistory.nDuration)                  
                };
                bret = SQLiteHelper.ExsitRecodeinTable(tmpPath, strsql, sps);   

            }
            catch (Exception e)
            {
                Loger.WriteLine("检测通话记录时出错:" + e.Message, LogerLevel.Error);
            }

            return bret;
        }

        /// <summary>
        /// Searches the preloaded SMS threads for a message matching the scanned one; no database
        /// is opened.
        /// </summary>
        public static bool IsSmsExsit(List<SmsThread> Smsthreadlist,SacnMessage msginfo)
        {
            bool bret = false;
            try
            {
                // An empty list returns false; a null list throws, which the catch also turns into
                // false.
                if (Smsthreadlist.Count <= 0)
                {
                    return false;
                }
                foreach(SmsThread p in Smsthreadlist)
                {
                    foreach (SmsItem pItem in p.smsitems)
                    {
                        // All four fields must match exactly, and the first full match returns
                        // true at once.
                        if (pItem.llDate == msginfo.llDate)
                        {
                            if (pItem.text == msginfo.bstrSmsContect)
                            {
                                if (pItem.address.address == msginfo.bstrPhoneNum)
                                { 
                                    // bSend true is compared with is_from_me 1, and false with 0.
                                    if (pItem.is_from_me == (msginfo.bSend ? 1 : 0))
                                    {
                                        bret = true;
                                        return bret;
                                    }
                                }
                            }
                        }
                    }

                    
                }  
            }
            catch (Exception e)
            {
                Loger.WriteLine("检测短信是个已在恢复站中时出错:" + e.Message, LogerLevel.Error);
                bret = false;
            }
            return bret;
        }

        /// <summary>
        /// 扫到的safari书签是否已存在于Safair书签数据库
        /// </summary>
        /// <param name="Backuppath">备份路径</param>
        /// <param name="url">扫到的Safair书签网址</param>
        /// <param name="title">扫到的Safair书签标题</param>
        /// <returns></returns>
        public static bool IsSafariBookmarkExsit(string Backuppath,string url,string title)
        {
            bool bret = false;
            try
            {
                string srcPath = Path.Combine(Backuppath, SQLiteProjectDef.SAFARIDB);
                string tmpPath = srcPath + SQLiteProjectDef.SQLITESHM;
                // The copy is tried before the source is checked, and its result is ignored; the
                // query below still runs on the copy path.
                if (!File.Exists(tmpPath))
                {
                    bool bcopytmp = IOSUtils.TransFile(srcPath, tmpPath, false);
                }
                // A missing source returns false even when an older copy exists.
                if (!File.Exists(srcPath))
                {
                    return false;
                }
                string strsql = string.Empty;
                // The URL-and-title query is used only when both are non-empty; otherwise the
                // URL-only query is used, and both parameters are bound either way.
                if (!string.IsNullOrEmpty(url) && (!(string.IsNullOrEmpty(title))))
                {
                    strsql = SQLiteProjectDef.ISSAFARBOOKMARKEXIST_ONURLTITLE;
                }
                else
                {
                    strsql = SQLiteProjectDef.ISSAFARBOOKMARKEXIST_ONLYURL;
                }
                Mono.Data.Sqlite.SqliteParameter[] sps =
                {
                    new Mono.Data.Sqlite.SqliteParameter("@url",url),
                    new Mono.Data.Sqlite.SqliteParameter("@title",title)
                               
                };
                bret = SQLiteHelper.ExsitRecodeinTable(tmpPath, strsql, sps);

            }
            catch (Exception e)
            {
                Loger.WriteLine("检测safari 书签时出错:" + e.Message, LogerLevel.Error);
                bret = false;
            }
            return bret;
        }

        /// <summary>
        /// 扫到的联系人信息是否存在于通讯录数据库中
        /// </summary>
        /// <param name="Contactlist">通讯录联系人信息</param>
        /// <param name="country">国家信息，根据该信息对号码做过滤</param>
        /// <param name="phonenums">电话号码，有而对应该参数，号码的组成方式为号码1;号码2;号码3。。。。，该号码可过滤区号</param>
        /// <returns></returns>
        public static bool IsContactExsit(List<ContactItem> Contactlist,string country, string phonenums)
        {
            bool bret = false;

            try
            {
                // A null or empty contact list means "not present".
                if (Contactlist == null || Contactlist.Count <= 0)
                {
                    return bret;
                }
                List<string> lstring = new List<string>();
                string[] sep = {";"};
                // Empty segments are removed, so "a;;b;" yields two numbers.
                string[] strphones = phonenums.Split(sep, StringSplitOptions.RemoveEmptyEntries);
                if (strphones != null && strphones.Length > 0)
                {
                    foreach (string s in strphones)
                    {
                        // Same normalisation as GetAllContacts, so both sides of the comparison
                        // drop "+86" and any non-digit, non-'+' character.
                        string stmp = Regex.Replace(s, @"[^0-9\+]+", String.Empty);
                        stmp = Regex.Replace(stmp, @"\+86", String.Empty);
                        if (string.IsNullOrEmpty(stmp))
                        {
                            continue;
                        }
                        if (!(stmp.Contains(" ")))
                        {
                            lstring.AddRange(ProcessPhone(country, stmp));
                        }
                        else
                        {
                            lstring.Add(stmp);
                        }
                    }

                }
                // True as soon as any contact's ContactPhone equals any generated variant of any
                // number.
                if (lstring.Count > 0)
                {
                    foreach (ContactItem cnitem in Contactlist)
                    {
                        // Find returns null when nothing matches, and the null is treated as no
                        // match.
                        string s = lstring.Find(delegate(string str) { return str == cnitem.ContactPhone; });
                        if (!string.IsNullOrEmpty(s))
                        {
                            bret = true;
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Loger.WriteLine("判断通讯录是否已存在该信息失败:" + e.Message, LogerLevel.Error);
                bret = false;
            }
            return bret;
        }
        
        /// <summary>
        /// 依据联系人通讯录及短信返回号码归属人名字
        /// </summary>
        /// <param name="Contactlist">通讯录联系人信息</param>
        /// <param name="country">国家信息，根据该信息对号码做过滤</param>
        /// <param name="phonenum">电话号码，该号码可过滤区号</param>
        /// <returns></returns>
        public static string GetContactName(List<ContactItem> Contactlist, string country, string phonenum)
        {
            string strret = string.Empty;
            // An empty number is returned unchanged; a null number throws here, outside the try.
            if (phonenum.Length <= 0)
            {
                return phonenum;
            }

            try
            {
                List<string> lstring = new List<string>();
                // Numbers without spaces are expanded into their calling-code variants; a number
                // with a space is compared only as given.
                if (!(phonenum.Contains(" ")))
                {
                    lstring = ProcessPhone(country, phonenum);
                }
                else
                {
                    lstring.Add(phonenum);
                }

                // The first contact whose phone equals a variant wins, so with duplicate phones
                // the earlier contact in the list is used.
                foreach (ContactItem cnitem in Contactlist)
                {
                    string s = lstring.Find(delegate(string str) { return str == cnitem.ContactPhone; });
                    if (!string.IsNullOrEmpty(s))
                    {
                        strret = cnitem.ContactName;
                        break;
                    }

                }
            }
            catch (Exception e)
            {
                Loger.WriteLine("获取联系人失败:" + e.Message, LogerLevel.Error);
            }
            // With no match, or after an exception, the number itself is returned, so callers
            // always get a non-empty display string.
            if (string.IsNullOrEmpty(strret))
            {
                strret = phonenum;
            }
            return strret;
        }

        /// <summary>
        /// Builds the forms a number may take in the address book: the number with the calling code
        /// added or removed, the number as given, and, for a leading '+', the number without it.
        /// </summary>
        static List<string> ProcessPhone(string country, string phone)
        {
            List<string> portphones = new List<string>();
            string portphone = string.Empty;

            string resphone = string.Empty;
            // Succeeds only for non-numeric input that starts with the code: with country "CN"
            // (code "86"), "86-12345" gives "-12345".
            bool isconvertnumber = ConvertduletoNumber(country, phone, out portphone);
            if (isconvertnumber)
            {               
                resphone = portphone.ToLower();               
            }
            else
            {
               resphone = GetDuletePhone(country, phone).ToLower();
            }
            // For "12345" with "CN" the list is "8612345" then "12345"; for "+8612345" it is
            // "+8612345", "+8612345" and "8612345", since neither branch changes a number that
            // starts with '+'.
            portphones.Add(resphone);
            portphones.Add(phone);
            // phone[0] needs at least one character; the callers shown pass only non-empty
            // numbers.
            if (phone[0] == '+')
            {              
                phone = phone.Substring(1, phone.Length - 1);
                portphones.Add(phone);
            }
            return portphones;
        }

        /// <summary>
        /// A null or empty code falls back to the region of the machine running the code.
        /// </summary>
        static string GetCurrentCouncode(string country)
        {
            if (!string.IsNullOrEmpty(country))
            {
                return country;
            }
            else
            {
                country = RegionInfo.CurrentRegion.TwoLetterISORegionName;
                return country;
            }
        }

        //获取当前国家对应的区号
        static string GetCurrentCouncodeInVar(string country)
        {
            //道理取当前的国家ISO代码
            string stri = GetCurrentCouncode(country);
            //转换为大写表达
            string result = GETCouncode(stri.ToUpper());
            // Empty when the region is not in GETCouncode's table.
            return result;
        }

        /// <summary>
        /// Strips the calling code from a non-numeric number that starts with it; all-digit numbers
        /// always return false.
        /// </summary>
        static bool ConvertduletoNumber(
            string country, 
            string phonenum, 
            out string protsphone)
        {
            bool bret = true;
            protsphone = string.Empty;
            string couno = GetCurrentCouncodeInVar(country);
            // An empty code from an unknown region makes StartsWith true, so any non-numeric
            // number then passes through unchanged as protsphone.
            if (!IsNumeric(phonenum))
            {
                // The prefix test is an ordinal string match on the code digits, so "+86…" does
                // not match "86".
                if (phonenum.StartsWith(couno))
                { 
                    protsphone = phonenum.Substring(couno.Length); 
                }
                else
                {
                    bret = false;
                }
            }
            else 
            {
                bret = false;
            }
            return bret;
        }

        /// <summary>
        /// Prefixes an all-digit number with the calling code; other input is returned as is.
        /// </summary>
        static string GetDuletePhone(string country, string phonenum)
        {
            string portsphone = string.Empty;
            if(IsNumeric(phonenum))
            {
                string couno = GetCurrentCouncodeInVar(country);
                // With an unknown region the code is empty and the number comes back unchanged.
                portsphone = couno + phonenum;
            }
            else
            {
                portsphone = phonenum;
            }
            return portsphone;

        }
        /// <summary>
        /// True only for a non-empty string made only of the ASCII digits 0 to 9; signs, spaces and
        /// '+' make it false.
        /// </summary>
        public static bool IsNumeric(string str)
        {
            if (str == null || str.Length == 0)    //验证这个参数是否为空
            {
                return false;                           //是，就返回False
            }
            // ASCIIEncoding turns characters outside ASCII into '?', so non-ASCII digits are
            // rejected too.
            System.Text.ASCIIEncoding ascii = new System.Text.ASCIIEncoding();//new ASCIIEncoding 的实例
            byte[] bytestr = ascii.GetBytes(str);         //把string类型的参数保存到数组里

            foreach (byte c in bytestr)                   //遍历这个数组里的内容
            {
                // 48 and 57 are the byte values of '0' and '9'.
                if (c < 48 || c > 57)                          //判断是否为数字
                {
                    return false;                              //不是，就返回False
                }
            }
            return true;                                        //是，就返回True
        }

        /// <summary>
        /// Maps a two-letter region code to its calling code through two parallel arrays; unknown
        /// codes give an empty string.
        /// </summary>
        static string GETCouncode(string c)
        {
            string sCouncode = string.Empty;
            string[] strcountry = {  "AU",
                         "BY",
                         "BG",
                         "CN",
                         "CY",
                         "CZ",
                         "DK",
                         "EE",
                         "FI",
                         "FR",
                         "DE",
                         "GR",
                         "HK",
                         "HU",
                         "IS",
                         "IE",
                         "IL",
                         "IT",
                         "JP",
                         "KZ",
                         "LV",
                         "LT",
                         "LU",
                         "MO",
                         "MK",
                         "MT",
                         "NL",
                         "NO",
                         "PL",
                         "PT",
                         "RO",
                         "RU",
                         "SG",
                         "SK",
                         "SI",
                         "ES",
                         "SE",
                         "CH",
                         "TH",
                         "TN",
                         "TR",
                         "UA",
                         "AE",
                         "GB",
                         "US"};
            // Index j in this array is the calling code for strcountry[j], so the two arrays must
            // keep the same order and length; both "KZ" and "RU" map to "7".
            string[] strcolutycode = { "61",
                         "375",
                         "359",
                         "86",
                         "357",
                         "420",
                         "45",
                         "372",
                         "358",
                         "33",
                         "49",
                         "30",
                         "852",
                         "36",
                         "354",
                         "353",
                         "972",
                         "39",
                         "81",
                         "7",
                         "371",
                         "370",
                         "352",
                         "853",
                         "389",
                         "356",
                         "31",
                         "47",
                         "48",
                         "351",
                         "40",
                         "7",
                         "65",
                         "421",
                         "386",
                         "34",
                         "46",
                         "41",
                         "66",
                         "216",
                         "90",
                         "380",
                         "971",
                         "44",
                         "1"};
            // Linear search, stopping at the first matching region code.
            int j = 0;
            for (j = 0; j < strcountry.Length; j++)
            {
                // Compared case-insensitively, so "cn" and "CN" both give "86".
                if (c.Equals(strcountry[j], StringComparison.OrdinalIgnoreCase))
                {
                    sCouncode = strcolutycode[j];
                    break;
                }
            }
            // Empty when no entry matched; callers then neither add nor strip any prefix.
            return sCouncode;
        }

        #endregion

    }
}
