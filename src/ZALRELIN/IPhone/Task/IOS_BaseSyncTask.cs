/*
 * Pushes a collection of device files into an app's Documents area over AFC and announces each
 * pushed file to the device through a USB-mux message channel. IOS_PhotoSyncingBackTask.Sync
 * drives the work. Initialize first opens the app-documents AFC service and reads a flag from a
 * profile plist, then retries until the USB-mux channel connects or the task stops running. Only
 * on a successful connection does ExecuteSync run. ExecuteSync builds the transfer list, maps
 * custom-album item GUIDs to their albums and makes sure the target directory exists, then passes
 * each file to SyncFile, which pushes the file and sends a message with its position and the total
 * count. The AFC and USB-mux connections sit in fields shared by all these steps and are released
 * in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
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
    class IOS_PhotoSyncBackTask : IOS_BaseSyncTask
    {
        /// <summary>
        /// Identifies the app whose Documents container AppDocumentsAFC opens, both in the
        /// constructor and when StartWifiSyncService has to recreate the service.
        /// </summary>
        private static readonly string BUNDLE_ID = "com.syromex.iOSGuard";
        private static readonly string PHOTOSYNC_PATH = "/Documents/PhotoSync/";
        private static readonly string APPPROFILES_PATH = "/Documents/PhotoSync/appProfiles.plist";

        #region 变量

        private IOSConnection _iConnection;
        protected ZALRELIN.Device.MediaCategoryType _CategoryType;
        protected VFSServiceAFC _afc;
        /// <summary>
        /// Source items as passed in; OptimizeTransferCollection turns them into
        /// _transferCollection, which is what is actually sent.
        /// </summary>
        protected ICollection<DeviceFileInfo> _iCollection;
        private UsbMuxConnection _iUsbMux;
        /// <summary>
        /// Null until ExecuteSync calls OptimizeTransferCollection, which replaces it with a fresh
        /// list on every call.
        /// </summary>
        private List<BaseFileInfo> _transferCollection;
        /// <summary>
        /// Set in ExecuteSync to the size of the transfer list. BuildTaskFileInfo returns null
        /// while it is zero or less, so it must be set before any per-file message is built.
        /// </summary>
        private int _collectionCount;
        private VFSMediaInfo _iMediaLibraryInfo;
        /// <summary>
        /// Album item GUID to owning album, filled in ExecuteSync and read by BuildTaskFileInfo to
        /// add an album name to each file's message.
        /// </summary>
        private Dictionary<string, IPhotoAlbumInfo> _iPhotoAlbumDictionary;
        #endregion

        #region 初始化

        public IOS_PhotoSyncBackTask(VFSMediaInfo iMediaInfo, IOSConnection iDevConn, ICollection<DeviceFileInfo> iCollection, SyncCompletedHandler iCompleted, object iState)
            : base(iCompleted, iState)
        {
            _iMediaLibraryInfo = iMediaInfo;
            _iConnection = iDevConn;
            // The service is only created here; it is connected later by StartWifiSyncService.
            _afc = new AppDocumentsAFC(iDevConn, BUNDLE_ID);
            _iCollection = iCollection;
            _collectionCount = 0;
            _iPhotoAlbumDictionary = new Dictionary<string, IPhotoAlbumInfo>();
        }

        /// <summary>
        /// Items are dropped when CreateBaseTransferInfo returns null or when they are already
        /// CancelPending. InitFileName runs on each kept item before the stored record is queried.
        /// </summary>
        private void OptimizeTransferCollection()
        {

            this._transferCollection = new List<BaseFileInfo>();

            foreach (DeviceFileInfo tempFileInfo in _iCollection)
            {
                BaseFileInfo tempInfo = LocalWac.CreateBaseTransferInfo(tempFileInfo);
                if (tempInfo != null)
                {
                    if (tempInfo.CancelPending)
                    {
                        continue;
                    }
                    this._transferCollection.Add(tempInfo);

                    tempInfo.InitFileName();
                    SmDbMediaInfo newItem = DeviceQualifier.QueryItem(tempInfo.Info);
                    if (newItem != null)
                    {
                        // Name and Title are checked separately, so an item whose name was edited
                        // but whose title was not keeps its edited name and takes the stored
                        // title.
                        if (!tempInfo.Info.nameModified)
                            tempInfo.Info.Name = newItem.Name;
                        if (!tempInfo.Info.isTitleModified)
                            tempInfo.Info.Title = newItem.Title;
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Reuses the existing service and recreates it only when the field is null. A
        /// VFSServiceException is logged and turned into false, so the retry loop in
        /// QueryWifiSyncAppProfiles keeps going instead of throwing.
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
        /// Returns false without reading anything unless the service is connected and the profile
        /// file exists. Because GetBool defaults to true here, a profile file without the key
        /// counts as enabled.
        /// </summary>
        private bool CheckAppProfiles()
        {
            bool enabled = false;
            if (_afc != null && _afc.IsConnected && _afc.FileExists(StringTable.Get(24723)))
            {
                using (Stream profileStream = _afc.OpenRead(StringTable.Get(24723)))
                {
                    TaskFileInfo profiles = TaskFileInfo.Load(profileStream, PlistFormat.Auto);
                    enabled = profiles.GetBool(StringTable.Get(24800), true);
                }
            }
            return enabled;
        }

        /// <summary>
        /// Retries StartWifiSyncService back to back while the task is running, and the first
        /// success ends the loop. The outcome is only reported as progress; nothing is returned.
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
            // flag records any earlier failed attempt, so the profile check runs only when the
            // very first attempt succeeded. Example: fail, then succeed gives ret true and flag
            // true, and the check is skipped.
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
        /// Creates the UsbMuxConnection once from the device handle and reuses it on every attempt.
        /// Each failure code reports its own progress message. The do-while makes at least one
        /// attempt, so the return value is the last Connect result, which is a failure code if the
        /// task stops first.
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
            } while (this.IsRunning);
            Logger.Write("ExitWaiting!", LogLevel.Info);
            return ret;
        }

        /// <summary>
        /// The profile query runs first, but its outcome does not gate anything. Only the USB-mux
        /// result is returned, so Sync continues or stops on that alone.
        /// </summary>
        protected ErrorCode Initialize()
        {
            QueryWifiSyncAppProfiles();
            ErrorCode ret = StartWaitingSyncFromComputer();
            return ret;
        }

        /// <summary>
        /// Pushes the file under the target directory. Only when the push is verified and a mux
        /// exists does it send the per-file message. The two WiFi codes report progress and resend
        /// until CancelPending. If the push fails or no mux exists, ret stays UnknownErr and false
        /// is returned. Cancelling during resends leaves the loop without calling SetResult.
        /// </summary>
        private bool SyncFile(BaseFileInfo fileInfo)
        {
            TaskFileInfo response = null;
            ErrorCode ret = ErrorCode.UnknownErr;
            string devicePath = PathUtil.Combine(StringTable.Get(25737), fileInfo.Info.FullName);
            bool copied = this.Verify(_afc.PushFile(devicePath, fileInfo.Info, null, TransferProgress.OnProgress));
            if (_iUsbMux != null && copied)
            {
                do
                {
                    // CurrentCount is 1-based. Example: with ProcessedCount at 2, the message
                    // announces file 3 of TotalCount, with a 2000 timeout per attempt.
                    ret = _iUsbMux.SendMessage(BuildTaskFileInfo(fileInfo.Info, this.ProcessedCount + 1), "AFC", ref response, 2000);
                    if (ret == ErrorCode.WiFiSettingNotEnabled)
                    {
                        this.ReportProgress(StringTable.Get(25595), NotifyCode.None, FILE_NOTIFY_TYPE.NOTIFY_PROGRESS);
                    }
                    else if (ret == ErrorCode.WiFiServiceNotEnabled)
                    {
                        this.ReportProgress(StringTable.Get(25489), NotifyCode.None, FILE_NOTIFY_TYPE.NOTIFY_PROGRESS);
                    }
                    else if (ret == ErrorCode.Success)
                    {
                        fileInfo.SetResult(true);
                        break;
                    }
                    else
                    {
                        // Any other code removes the pushed copy, so a file whose message was
                        // rejected is not left in the device directory.
                        _afc.DeleteFile(devicePath);
                        fileInfo.SetResult(false);
                        Logger.Write(string.Format(StringTable.Get(25805), fileInfo.Info.FullName), LogLevel.Error);
                        break;
                    }
                } while (!this.CancelPending);
            }
            else
            {
                fileInfo.SetResult(false);
                Logger.Write(StringTable.Get(25846), LogLevel.Error);
            }
            return ret == ErrorCode.Success;
        }

        /// <summary>
        /// The transfer list and _collectionCount must be set up before the loop, because
        /// BuildTaskFileInfo returns null for a zero count. Only items whose folder is a custom
        /// album are mapped. A GUID found in several albums keeps the last album visited, because
        /// the indexer overwrites earlier entries.
        /// </summary>
        protected bool ExecuteSync()
        {
            Logger.Write(StringTable.Get(25907), LogLevel.All);
            OptimizeTransferCollection();
            _collectionCount = this._transferCollection.Count;
            this.TotalCount = _collectionCount;
            foreach (IPhotoAlbumInfo tempIPhotoAlbumInfo in _iMediaLibraryInfo._iPhotoAlbumList)
            {
                foreach (object albumItem in tempIPhotoAlbumInfo.Items)
                {
                    AlbumItemInfo itemInfo = AlbumItemConverter.Convert(albumItem);
                    if (itemInfo.Folder != null && itemInfo.Folder.Category == AlbumCategory.CustomAlbum)
                    {
                        _iPhotoAlbumDictionary[itemInfo.GUID] = tempIPhotoAlbumInfo;
                    }
                }
            }

            if (!_afc.DirectoryExists(StringTable.Get(25737)))
            {
                _afc.CreateDirectory(StringTable.Get(25737));
            }

            foreach (BaseFileInfo fileInfo in _transferCollection)
            {
                // The connection is checked before each file. A lost connection sets the task
                // result to false with ResultCode -3, and the remaining files are not attempted.
                if (_iUsbMux != null && _iUsbMux.CheckConnection() != ErrorCode.Success)
                {
                    this.SetResult(false);
                    this.ResultCode = -3;
                    Logger.Write(StringTable.Get(25960), LogLevel.Error);
                    break;
                }
                SyncFile(fileInfo);
                this.StepProgress();
                // Progress is stepped before the cancellation check, so a cancelled run still
                // counts the file just handled.
                if (this.CancelPending)
                {
                    _iUsbMux.Cancel();
                    break;
                }
            }
            Logger.Write(StringTable.Get(26003), LogLevel.All);
            // Returns true whatever happened; failures are carried by SetResult and ResultCode
            // instead.
            return true;
        }

        /// <summary>
        /// Returns null when the count is not set or the item is null. The album name is added only
        /// when the item's GUID was mapped in ExecuteSync. Example: the third of ten files carries
        /// CurrentCount 3 and TotalCount 10.
        /// </summary>
        private TaskFileInfo BuildTaskFileInfo(MediaItemInfo fileInfo, int curCount)
        {
            if (_collectionCount <= 0 || fileInfo == null)
                return null;

            TaskFileInfo taskFileInfo=new TaskFileInfo();
            taskFileInfo.SetString("Name", fileInfo.FullName);
            taskFileInfo.Add("FileType", fileInfo.Name);
            if (_iPhotoAlbumDictionary.ContainsKey(fileInfo.IPhotoAlbumGuid))
            {
                var album = _iPhotoAlbumDictionary[fileInfo.IPhotoAlbumGuid];
                taskFileInfo.SetString("IPhotoAlbumName", album.Title);
            }
            taskFileInfo.Add("CurrentCount", curCount);
            taskFileInfo.Add("TotalCount", _collectionCount);
            taskFileInfo.SetString("SyncTarget", "AFC");
            return taskFileInfo;
        }

        /// <summary>
        /// Each disposal is null-checked because the mux is only created once
        /// StartWaitingSyncFromComputer runs. The mux is released before the AFC service, and both
        /// before the base.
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
    /// Supplies the Sync entry point that runs Initialize and ExecuteSync in order.
    /// </summary>
    class IOS_PhotoSyncingBackTask : IOS_PhotoSyncBackTask
    {
        #region 初始化

        public IOS_PhotoSyncingBackTask(IOSConnection iDevConn, ICollection<DeviceFileInfo> iCollection, VFSMediaInfo iMediaInfo, SyncCompletedHandler iCompleted, object iState)
            : base(iMediaInfo, iDevConn, iCollection, iCompleted, iState)
        {

        }
        #endregion

        #region 文件同步接口实现

        /// <summary>
        /// ExecuteSync runs only when Initialize returns Success. The return value starts as true
        /// and is only replaced by ExecuteSync's result.
        /// </summary>
        protected override bool Sync(object sender)
        {
            bool ret = true;
            ErrorCode err = ErrorCode.UnknownErr;
            err = Initialize();
            this.ReportProgress(StringTable.Get(26526), NotifyCode.None, err == ErrorCode.Success ? FILE_NOTIFY_TYPE.NOTIFY_COMPLETE : FILE_NOTIFY_TYPE.NOTIFY_PROGRESS);
            if (err == ErrorCode.Success)
            {
                ret = ExecuteSync();
                // err is unchanged since the check above, so this report is always sent as
                // complete, at 0.8.
                this.ReportProgress(StringTable.Get(26563), NotifyCode.None, 0.8, 0d, err != ErrorCode.Success ? FILE_NOTIFY_TYPE.NOTIFY_PROGRESS : FILE_NOTIFY_TYPE.NOTIFY_COMPLETE);
            }
            return ret;
        }

        #endregion
    }
}
