/*
 * Sends the device a request over the USB-mux message channel that lists files to sync, then polls
 * until the device stops answering busy. IOS_PhotoSyncingTask.Sync drives it. Initialize opens the
 * app-documents AFC service and checks a profile plist, then retries every 100 ms until the
 * USB-mux channel connects or the task stops. ExecuteSync sends one request with every file's name
 * and local path and a 60000 timeout. Only a Pending reply leads to polling with query requests,
 * once a second, for as long as the reply is Busy. Cancel disposes the AFC service and disconnects
 * the mux, and Dispose releases both.
 */
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using ZALRELIN;
using ZALRELIN.Data;
using ZALRELIN.Common;
using ZALRELIN.Test;
using ZALRELIN.Device;
using ZALRELIN.Device.MediaInfo;
using ZALRELIN.DeviceConnection;
using MediaInfo;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using ZALRELIN.Win32;

namespace ZALRELIN.IPhone.Task
{
    class IOS_PhotoSyncTask : IOS_BaseSyncTask
    {
        private static readonly string BUNDLE_ID = "com.syromex.iOSGuard";
        private static readonly string APPPROFILES_PATH = "/Documents/PhotoSync/appProfiles.plist";
        private IOSConnection _iConnection;
        /// <summary>
        /// May be null; ExecuteSync then sends nothing and returns UnknownErr.
        /// </summary>
        protected ICollection<PhotoSyncFileInfo> _iCollection;
        private UsbMuxConnection _iUsbMux;
        /// <summary>
        /// Set in ExecuteSync just before BuildFileListRequest, which returns null while this is
        /// zero or less.
        /// </summary>
        private int _collectionCount;
        /// <summary>
        /// Null until StartWifiSyncService creates it; nothing is created in the constructor.
        /// </summary>
        private VFSServiceAFC _afc;

        public IOS_PhotoSyncTask(IOSConnection iDevConn, ICollection<PhotoSyncFileInfo> iCollection, SyncCompletedHandler iCompleted, object iState)
            : base(iCompleted, iState)
        {
            _iConnection = iDevConn;
            _iCollection = iCollection;
            _collectionCount = 0;
        }

        /// <summary>
        /// Creates the AFC service on first use and reuses it afterwards. A VFSServiceException is
        /// logged and reported as false so the caller's retry loop continues.
        /// </summary>
        private bool StartWifiSyncService()
        {
            try
            {
                if (_afc == null)
                {
                    _afc = new AppDocumentsAFC(_iConnection, BUNDLE_ID);
                }
                return _afc.Connect();
            }
            catch (VFSServiceException ex)
            {
                Logger.Write(StringTable.Get(24666), ex);
                return false;
            }
        }

        /// <summary>
        /// GetBool defaults to false here, so a profile file without the key, or no readable file
        /// at all, counts as disabled.
        /// </summary>
        private bool CheckAppProfiles()
        {
            bool enabled = false;
            if (_afc != null && _afc.IsConnected && _afc.FileExists(StringTable.Get(24723)))
            {
                using (Stream profileStream = _afc.OpenRead(StringTable.Get(24723)))
                {
                    TaskFileInfo profiles = TaskFileInfo.Load(profileStream, PlistFormat.Auto);
                    enabled = profiles.GetBool(StringTable.Get(24800), false);
                }
            }
            return enabled;
        }

        /// <summary>
        /// Retries starting the service while the task is running. The profile check runs only if
        /// the first attempt succeeded, because flag is set by any earlier failure.
        /// </summary>
        private void QueryWifiSyncAppProfiles()
        {
            bool ret = true;
            bool flag = false;
            Logger.Write("QueryWifiSyncAppProfiles", LogLevel.All);
            do
            {
                ret = this.StartWifiSyncService();
                if (ret == true)
                {
                    Logger.Write("WirelessSynservice", LogLevel.All);
                    this.ReportProgress(StringTable.Get(24901), NotifyCode.None, FILE_NOTIFY_TYPE.NOTIFY_PROGRESS);
                    break;
                }
                else
                {
                    flag = true;
                    Logger.Write("Starting WirelessSynService Failed!", LogLevel.All);
                    this.ReportProgress(StringTable.Get(25011), NotifyCode.None, FILE_NOTIFY_TYPE.NOTIFY_PROGRESS);
                }
            } while (this.IsRunning);
            if (ret == true && flag == false)
            {
                if (CheckAppProfiles())
                {
                    Logger.Write("StartWIFIServieSucc!", LogLevel.All);
                    this.ReportProgress(StringTable.Get(25125), NotifyCode.None, FILE_NOTIFY_TYPE.NOTIFY_COMPLETE);
                }
                else
                {
                    Logger.Write("StartWIFIServieFailed!", LogLevel.All);
                    this.ReportProgress(StringTable.Get(25239), NotifyCode.None, FILE_NOTIFY_TYPE.NOTIFY_PROGRESS);
                }
            }
            Logger.Write(StringTable.Get(25284), LogLevel.All);
        }

        /// <summary>
        /// Creates the mux once and reuses it. Each attempt ends with Wait(100), including a
        /// successful one, which breaks out only after the wait. Example: three failed attempts
        /// before success take about 300 ms plus connect time.
        /// </summary>
        private ErrorCode StartWaitingSyncFromComputer()
        {
            Logger.Write("StartWaiting!", LogLevel.All);
            ErrorCode ret = ErrorCode.UnknownErr;
            do
            {
                if (_iUsbMux == null)
                {
                    _iUsbMux = new UsbMuxConnection(_iConnection.DeviceHandle);
                }
                ret = _iUsbMux.Connect();
                if (ret == ErrorCode.Success)
                {
                    Logger.Write("AFC Connect Success!", LogLevel.All);
                    this.ReportProgress(StringTable.Get(25371), NotifyCode.None, FILE_NOTIFY_TYPE.NOTIFY_COMPLETE);
                    break;
                }
                else if (ret == ErrorCode.WiFiServiceNotEnabled)
                {
                    Logger.Write("AFC Connect faile wifi not enable", LogLevel.All);
                    this.ReportProgress(StringTable.Get(25489), NotifyCode.None, FILE_NOTIFY_TYPE.NOTIFY_PROGRESS);
                }
                else if (ret == ErrorCode.WiFiSettingNotEnabled)
                {
                    Logger.Write("AFC Connect fail wifi setting not enable", LogLevel.All);
                    this.ReportProgress(StringTable.Get(25595), NotifyCode.None, FILE_NOTIFY_TYPE.NOTIFY_PROGRESS);
                }
                else
                {
                    Logger.Write("AFC Connect fail Waiting", LogLevel.All);
                    this.ReportProgress(StringTable.Get(25669), NotifyCode.None, FILE_NOTIFY_TYPE.NOTIFY_PROGRESS);
                }
                this.Wait(100);
            } while (this.IsRunning);
            Logger.Write("ExitWaiting!", LogLevel.Info);
            return ret;
        }

        /// <summary>
        /// The profile query is reported but does not gate anything. Only the mux connection result
        /// decides whether Sync goes on.
        /// </summary>
        protected ErrorCode Initialize()
        {
            QueryWifiSyncAppProfiles();
            ErrorCode ret = StartWaitingSyncFromComputer();
            return ret;
        }

        /// <summary>
        /// Base cancellation happens first, then the AFC service is disposed and the mux
        /// disconnected. The fields stay non-null, so a later Dispose calls Dispose on both again.
        /// </summary>
        public override void Cancel()
        {
            base.Cancel();
            if (_afc != null)
            {
                _afc.Dispose();
            }
            if (_iUsbMux != null)
            {
                _iUsbMux.Disconnect();
            }
        }

        /// <summary>
        /// Returns UnknownErr without sending anything when the collection is null or the mux is
        /// missing or not connected. Only a Pending reply starts polling. Any other reply to the
        /// list request, Success included, is returned directly. Success and Failed from polling
        /// get progress reports; other codes are returned without one.
        /// </summary>
        public ErrorCode ExecuteSync()
        {
            Logger.Write(StringTable.Get(26137), LogLevel.All);
            ErrorCode ret = ErrorCode.UnknownErr;
            TaskFileInfo response = null;
            if (_iCollection != null)
            {
                // The count must be set before BuildFileListRequest runs. An empty collection
                // leaves it at 0, so the builder returns null.
                _collectionCount = _iCollection.Count;
                if (_iUsbMux != null && _iUsbMux.CheckConnection() == ErrorCode.Success)
                {
                    ret = _iUsbMux.SendMessage(BuildFileListRequest(), StringTable.Get(26190), ref response, 60000);
                    if (ret == ErrorCode.Pending)
                    {
                        Logger.Write(StringTable.Get(26215), LogLevel.All);
                        // ret is Pending at this point, so this report is always a progress notice
                        // at 0.1.
                        this.ReportProgress(StringTable.Get(26256), NotifyCode.None, 0.1, 0d, ret != ErrorCode.Success ? FILE_NOTIFY_TYPE.NOTIFY_PROGRESS : FILE_NOTIFY_TYPE.NOTIFY_COMPLETE);
                        ret = WaitForSyncResult();
                        if (ret == ErrorCode.Success)
                        {
                            this.ReportProgress(StringTable.Get(26291), NotifyCode.None, 0d, 0d, FILE_NOTIFY_TYPE.NOTIFY_COMPLETE);
                        }
                        else if (ret == ErrorCode.Failed)
                        {
                            this.ReportProgress(StringTable.Get(26340), NotifyCode.None, 0d, 0d, FILE_NOTIFY_TYPE.NOTIFY_PROGRESS);
                        }
                    }
                }
            }
            Logger.Write(StringTable.Get(26387), LogLevel.All);
            return ret;
        }

        /// <summary>
        /// Resends the query every 1000 ms, with a 2000 timeout each time, while the reply is Busy
        /// and the task is running. It returns the first non-Busy code, or Busy if the task stops
        /// mid-poll, or Success when no mux exists.
        /// </summary>
        private ErrorCode WaitForSyncResult()
        {
            ErrorCode ret = ErrorCode.Success;
            TaskFileInfo response = null;
            if (_iUsbMux != null)
            {
                do
                {
                    ret = _iUsbMux.SendMessage(BuildQueryRequest(), StringTable.Get(26190), ref response, 2000);
                    if (ret != ErrorCode.Busy)
                    {
                        break;
                    }
                    Logger.Write(StringTable.Get(26436), LogLevel.Info);
                    this.Wait(1000);
                } while (this.IsRunning);
            }
            return ret;
        }

        /// <summary>
        /// A fresh request for each poll, holding the target and one fixed key-value pair.
        /// </summary>
        private TaskFileInfo BuildQueryRequest()
        {
            TaskFileInfo request = new TaskFileInfo();
            request.SetString("SyncTarget", StringTable.Get(916));
            request.SetString(StringTable.Get(13122), StringTable.Get(26190));
            return request;
        }

        /// <summary>
        /// Builds one entry per collection item, holding its FullName and its LocalPath. Example:
        /// two files give an array of two entries under the list key. Returns null for a null
        /// collection or a count of zero or less.
        /// </summary>
        private TaskFileInfo BuildFileListRequest()
        {
            if (_iCollection == null || _collectionCount <= 0)
                return null;

            TaskFileInfo request = new TaskFileInfo();
            PlistArray fileList = new PlistArray();
            request.Add(StringTable.Get(26453), fileList);
            request.SetString("SyncTarget", StringTable.Get(26190));
            foreach (PhotoSyncFileInfo fileInfo in _iCollection)
            {
                TaskFileInfo fileEntry = new TaskFileInfo();
                fileEntry.SetString("Name", fileInfo.Info.FullName);
                fileEntry.SetString(StringTable.Get(26464), fileInfo.Info.LocalPath);
                fileList.Add(fileEntry);
            }
            Logger.Write(StringTable.Get(26471), LogLevel.Debug);
            return request;
        }

        /// <summary>
        /// Both fields are null-checked because either may never have been created if Initialize
        /// stopped early.
        /// </summary>
        protected override void Dispose(bool iDisposing)
        {
            if (null != _iUsbMux)
            {
                _iUsbMux.Dispose();
            }
            if (null != _afc)
            {
                _afc.Dispose();
            }
            base.Dispose(iDisposing);
        }
    }

    /// <summary>
    /// Adds the Sync entry point on top of IOS_PhotoSyncTask.
    /// </summary>
    class IOS_PhotoSyncingTask : IOS_PhotoSyncTask
    {
        public IOS_PhotoSyncingTask(IOSConnection iDevConn, ICollection<PhotoSyncFileInfo> iCollection, SyncCompletedHandler iCompleted, object iState)
            : base(iDevConn, iCollection, iCompleted, iState)
        {
        }

        /// <summary>
        /// Returns false without calling ExecuteSync when Initialize fails. It returns true only
        /// when ExecuteSync returns Success. For WiFiSettingNotEnabled a progress message is
        /// reported before the loop is left.
        /// </summary>
        protected override bool Sync(object sender)
        {
            bool ret = false;
            ErrorCode err = ErrorCode.UnknownErr;
            err = Initialize();
            this.ReportProgress(StringTable.Get(26526), NotifyCode.None, err == ErrorCode.Success ? FILE_NOTIFY_TYPE.NOTIFY_COMPLETE : FILE_NOTIFY_TYPE.NOTIFY_PROGRESS);
            do
            {
                if (err != ErrorCode.Success)
                {
                    break;
                }
                err = ExecuteSync();
                if (err == ErrorCode.WiFiSettingNotEnabled)
                {
                    this.ReportProgress(StringTable.Get(25595), NotifyCode.None, FILE_NOTIFY_TYPE.NOTIFY_PROGRESS);
                    continue;
                }
                if (err == ErrorCode.Success)
                {
                    ret = true;
                }
                break;
            } while (!this.CancelPending);
            return ret;
        }

        /// <summary>
        /// Forwards to IOS_PhotoSyncTask.Cancel, so the AFC service is still disposed and the mux
        /// still disconnected.
        /// </summary>
        public override void Cancel()
        {
            base.Cancel();
        }
    }
}
