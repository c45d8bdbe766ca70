/*
 * Wraps a native backup library for iOS devices. ITunesBackup holds a handle obtained from
 * IOSFactory and passes it, together with a device id, to native backup, restore and
 * backup-password entry points. iTunesBackupHelper turns their integer results into logged
 * booleans or codes. Callers create an object through CreateiTunesBackup, run operations on it,
 * then call Release so the handle goes back to IOSFactory. The helpers catch every exception from
 * a native call, log its message and treat it as result -1, so a missing library or entry point
 * reads as an ordinary failure.
 */
using System;
using System.Runtime.InteropServices;
using ZALRELIN.Common;

namespace ZALRELIN.Device.IOS.Interop
{
    public class ITunesBackup
    {
        /// <summary>
        /// Native object handle created in the constructor; Release sets it back to IntPtr.Zero,
        /// and the handle-taking calls pass whatever value it holds at that moment.
        /// </summary>
        private IntPtr handle = IntPtr.Zero;

        [DllImport("@executable_path/../MonoBundle/iMobileDevice.dylib", EntryPoint = "Backup", ExactSpelling = true)]
        public static extern int Backup(IntPtr handle,
           [MarshalAs(UnmanagedType.LPStr)] string uuid,
           [MarshalAs(UnmanagedType.BStr)] string Savepath,
           [MarshalAs(UnmanagedType.FunctionPtr)] BackupAndResotreProgressCall callProgress);

        /// <summary>
        /// Same layout as Backup plus the backup password, which is also sent as a BSTR.
        /// </summary>
        [DllImport("@executable_path/../MonoBundle/iMobileDevice.dylib", EntryPoint = "Restore", ExactSpelling = true)]
        public static extern int Restore(IntPtr handle,
          [MarshalAs(UnmanagedType.LPStr)] string uuid,
          [MarshalAs(UnmanagedType.BStr)] string Savepath,
          [MarshalAs(UnmanagedType.BStr)] string Password,
          [MarshalAs(UnmanagedType.FunctionPtr)] BackupAndResotreProgressCall callProgress);

        [DllImport("@executable_path/../MonoBundle/iMobileDevice.dylib", EntryPoint = "ChangePassword", ExactSpelling = true)]
        public static extern int ChangePassword(IntPtr handle,
            [MarshalAs(UnmanagedType.LPStr)] string uuid,
            [MarshalAs(UnmanagedType.BStr)] string Oldpass,
            [MarshalAs(UnmanagedType.BStr)] string Newpass);

        [DllImport("@executable_path/../MonoBundle/iMobileDevice.dylib", EntryPoint = "ClearPassword", ExactSpelling = true)]
        public static extern int ClearPassword(IntPtr handle,
            [MarshalAs(UnmanagedType.LPStr)] string uuid,
            [MarshalAs(UnmanagedType.BStr)] string Oldpass);

        [DllImport("@executable_path/../MonoBundle/iMobileDevice.dylib", EntryPoint = "AddPassword", ExactSpelling = true)]
        public static extern int AddPassword(IntPtr handle,
            [MarshalAs(UnmanagedType.LPStr)] string uuid,
            [MarshalAs(UnmanagedType.BStr)] string Newpass);

        /// <summary>
        /// Unlike the imports above, this one and CheckFindMyiPhone take no handle, so they do not
        /// use the instance's native object.
        /// </summary>
        [DllImport("@executable_path/../MonoBundle/iMobileDevice.dylib", EntryPoint = "CheckEncryBackup", ExactSpelling = true)]
        public static extern int CheckEncryBackup([MarshalAs(UnmanagedType.LPStr)] string uuid);

        [DllImport("@executable_path/../MonoBundle/iMobileDevice.dylib", EntryPoint = "CheckFindMyiPhone", ExactSpelling = true)]
        public static extern int CheckFindMyiPhone([MarshalAs(UnmanagedType.LPStr)] string uuid, [MarshalAs(UnmanagedType.BStr)] string Savepath);

        public ITunesBackup()
        {
            // The handle is created per instance with the type as key, and the same type is passed
            // back to IOSFactory in Release.
            this.handle = IOSFactory.CreateObjectPtr(typeof(ITunesBackup));
        }

        public void Release()
        {
            IOSFactory.ReleaseObj(typeof(ITunesBackup), handle);
            handle = IntPtr.Zero;
        }

        /// <summary>
        /// 备份
        /// </summary>
        /// <param name="uuid">设备号</param>
        /// <param name="Savepath">备份路径</param>
        /// <param name="callProgress">通知回调函数</param>
        public int Backup(string uuid, string Savepath, BackupAndResotreProgressCall callProgress)
        {
            // Resolves to the static extern rather than back to this method, because the first
            // argument is an IntPtr.
            return Backup(this.handle, uuid, Savepath, callProgress);
        }

        /// <summary>
        /// 备份恢复
        /// </summary>
        /// <param name="uuid">设备号</param>
        /// <param name="Savepath">备份路径</param>
        /// <param name="Password">解密备份密码</param>
        /// <param name="callProgress">通知回调函数</param>
        public int Restore(string uuid, string Savepath, string Password, BackupAndResotreProgressCall callProgress)
        {
            return Restore(this.handle, uuid, Savepath, Password, callProgress);
        }

        public int ChangePassword(string uuid, string Oldpass, string Newpass)
        {
            return ChangePassword(this.handle, uuid, Oldpass, Newpass);
        }

        public int ClearPassword(string uuid, string Oldpass)
        {
            return ClearPassword(this.handle, uuid, Oldpass);
        }

        public int AddPassword(string uuid, string Newpass)
        {
            return AddPassword(this.handle, uuid, Newpass);
        }

        public int IsEncryBackup(string uuid)
        {
            // Calls the handle-free import, so the result does not depend on the handle or on
            // Release.
            return CheckEncryBackup(uuid);
        }

        public int IsOpenFindMyiPhone(string uuid, string savePath)
        {
            return CheckFindMyiPhone(uuid, savePath);
        }
    }

    public static class iTunesBackupHelper
    {
        /// <summary>
        /// Returns a new wrapper holding its own native handle; the caller owns it and ends it with
        /// Release.
        /// </summary>
        public static ITunesBackup CreateiTunesBackup()
        {
            ITunesBackup itbabackup = new ITunesBackup();
            if(itbabackup == null)
            {
                Common.Loger.WriteLine("CreateiTunesBackup failed! ITunesBackup is null", LogLevel.STATUS);
                throw new InvalidOperationException();
            }
            return itbabackup ; 
        }

        public static bool BackupByiTunes(ITunesBackup iBackup, string uuid,string Savepath, BackupAndResotreProgressCall callProgress)
        {
            // Starts at -1, so a thrown exception and any non-zero native code both give false;
            // only 0 counts as success.
            int ret = -1;
            try
            {
                ret = iBackup.Backup(uuid, Savepath, callProgress);
                Common.Loger.WriteLine("Backup return code is :" + ret.ToString(), LogLevel.STATUS);
            }
            catch (Exception ex)
            {
                Common.Loger.WriteLine("BackupByiTunes failed: " + ex.Message, LogLevel.STATUS);
                ret = -1;
            }
            return ret == 0;	    	
        }

        /// <summary>
        /// Returns the native code itself rather than a bool, so callers can tell failures apart.
        /// -37 is logged with a Find my iPhone message and then, like every non-zero code, logged
        /// again as a generic restore failure.
        /// </summary>
        public static int RestoreByiTunes(ITunesBackup iBackup, string uuid, string Savepath, string Password, BackupAndResotreProgressCall callProgress)
        {
            int ret = -1;
            try
            {
                ret = iBackup.Restore(uuid, Savepath, Password, callProgress);
                if (ret == -37)
                {
                    Common.Loger.WriteLine("The iPhone's set \"Find my iPhone\" open, Restore failed!", LogLevel.STATUS); 
                }
                if (ret != 0)
                {
                    Common.Loger.WriteLine("Restore failed! restore result:" + ret, LogLevel.STATUS);	    		
                }
                return ret;
            }
            catch (Exception ex)
            {
                Common.Loger.WriteLine("RestoreByiTunes failed: " + ex.Message, LogLevel.STATUS);
                // An exception becomes -1, the same value a native call could return.
                ret = -1;
            }

            return ret; 
	    }

        /// <summary>
        /// Reports success only for native code 0; an exception is logged and gives false.
        /// </summary>
        public static bool ChangePasswordByiTunes(ITunesBackup iBackup, string uuid, string Oldpass, string Newpass)
        {
            int ret = -1;
            try
            {
                ret = iBackup.ChangePassword(uuid, Oldpass, Newpass);
            }
            catch (Exception ex)
            {
                Common.Loger.WriteLine("ChangePasswordByiTunes failed: " + ex.Message, LogLevel.STATUS);
                ret = -1;
            }

            return ret == 0;
	    }

        /// <summary>
        /// Returns the result of ClearPassword with Oldpass passed on; -35 is only logged here.
        /// </summary>
        public static int ClearPasswordByiTunes(ITunesBackup iBackup,  string uuid, string Oldpass)
        {
            int ret = -1;
            try
            {
                ret = iBackup.ClearPassword(uuid, Oldpass);
                // -35 gets its own log line but is returned unchanged, like any other code.
                if (ret == -35)
                {
                    Common.Loger.WriteLine("ClearPassword error is -35", LogLevel.STATUS);
                }
            }
            catch (Exception ex)
            {
                Common.Loger.WriteLine("ClearPasswordByiTunes failed: " + ex.Message, LogLevel.STATUS);
                ret = -1;
            }

            return ret;  
	    }

        /// <summary>
        /// Same pattern as ChangePasswordByiTunes, but no old password is passed.
        /// </summary>
        public static bool AddPasswordByiTunes(ITunesBackup iBackup, string uuid, string Newpass)
        {
            int ret = -1;
            try
            {
                ret = iBackup.AddPassword(uuid, Newpass);
            }
            catch (Exception ex)
            {
                Common.Loger.WriteLine("AddPasswordByiTunes failed: " + ex.Message, LogLevel.STATUS);
                ret = -1;
            }
            return ret == 0;    
	    }

        /// <summary>
        /// Returns true only when the native check gives -37, the code RestoreByiTunes also logs as
        /// Find my iPhone being on. Any other code, or an exception, gives false.
        /// </summary>
        public static bool IsOpenFindMyiPhone(ITunesBackup iBackup, string uuid, string Savepath, string Password)
        {
            bool result = false;
            try
            {
                int ret = iBackup.IsOpenFindMyiPhone(uuid, Savepath);
                if (ret == -37)
                {
                    result = true;
                    Common.Loger.WriteLine("The iPhone 'Find my iPhone' is open!", LogLevel.STATUS); 
                }
            }
            catch (Exception ex)
            {
                result = false;
                Common.Loger.WriteLine("IsOpenFindMyiPhone failed: " + ex.Message, LogLevel.STATUS);
            }
            return result;
        }
    }
}
