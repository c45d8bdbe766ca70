/*
 * Wraps one USB-connected iOS device and hands out its feature managers. Each manager is created
 * on first property access and cached in a field for the life of the object. The constructor hooks
 * connection events and registers the chat-app managers as services on the connection. When the
 * connection reaches its final stage, DoFinalConnect probes a lockdown session, loads device and
 * storage info, and sets the resulting connection status. A lost connection marks every created
 * manager dirty through Reset. Dispose rolls back any media transaction and disposes selected
 * managers before the base device, and Capacitabilities derives a feature bit mask from OS
 * version, device class and telephony.
 */
using System;
using System.Drawing;
using System.ComponentModel.Design;

using Core = ZALRELIN.Device;
using IOS = ZALRELIN.Device.IOS;
using IOSProtocol = ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Common;

namespace ZALRELIN.Device.IOS
{
    // apple mobile device
    internal class IOSDevice : IMobileDevice, IDisposable, IMobileBackupMode, IMobileRestoreMode, IMobileResetSync
    {
        /// <summary>
        /// The one connection every member here goes through. BaseDevice, NewSession, DeviceArrived
        /// and Capacitabilities all read connection.BaseDevice live rather than caching it.
        /// </summary>
        private IOSUSBConnection connection;
        /// <summary>
        /// Assigned once in the constructor, so it is non-null for the rest of the object's life.
        /// Capacitabilities and RecordingManager depend on it being present.
        /// </summary>
        private IOSDeviceInfo deviceInfo;
        /// <summary>
        /// Lazily created by the BackupManager property. IsBackupMode reads this field directly, so
        /// checking the mode never creates the manager.
        /// </summary>
        private BackupManager backupManager;
        private RestoreManager restoreManager;
        private DataStatistics dataStatistics;
        private StorageSpaceInfos storageInfos;
        private FileManager2 fileManager;
        private ContactManager contactManager;
        private SMSManager smsManager;
        private PhotoManager photoManager;
        private MediaManager mediaManager;
        private MusicManager musicManager;
        private VideoManager videoManager;
        private CalendarManager calendarManager;
        private CallManager calllogManager;
        private AppManager appManager;
        private RingtoneManager ringtoneManager;
        private NotesManager noteManager;
        private BookmarkManager bookmarkManager;
        private RecordingManager recordingManager;
        /// <summary>
        /// Kept apart from recordingManager because RecordingManager chooses between the two by the
        /// device's major version. Reset marks whichever of them exists.
        /// </summary>
        private RecordingManageriOS15 recordingManageriOS15;
        private VoicemailManager voicemailManger;
        private ReminderManager remindersManager;
        private AppDocumentManager appDocManager;
        private BrowserHistoryManager historyManager;
        private AlarmClockManager alarmClockManager;
        private AppListManager appListManager;
        private DeviceSettingManager deviceSettingManager;
        private BlockedListManager blockedListManager;

        private WhatsappManager whatsappManager;
        private WeChatManager wechatManager;
        private KikManager kikManager;
        private ViberManager viberManager;
        private LineManager lineManager;

        /// <summary>
        /// Filled on first read of BackupInfo and never reset by Reset or Dispose.
        /// </summary>
        private IOSProtocol.DeviceBackupStore backupStore;
        /// <summary>
        /// Created on first read of MediaTransaction with the current BaseDevice. Dispose rolls it
        /// back if it was ever created.
        /// </summary>
        private IOS.Medias.MediaTransaction mediaTransaction;

        /// <summary>
        /// Readonly, so this single scheduler instance is fixed when the device object is built and
        /// cannot be swapped later.
        /// </summary>
        internal readonly IAsyncTaskScheduler MediaSyncScheduler = new SingleAsyncTaskScheduler();

        /// <summary>
        /// IOSDevice构造函数不进行生命期管理
        /// 由IOSDeviceConnection维护，当conn.DoDisConnect()时，IOSDevice进行Dispose()
        /// </summary>
        /// <param name="connection"></param>
        public IOSDevice(IOSUSBConnection connection)
        {
            this.connection = connection;
            // Removing before adding keeps exactly one subscription of this instance's handler,
            // even if the same connection already had it attached.
            connection.Losted -= OnLosted;
            connection.Losted += OnLosted;
            connection.DisConnected -= OnDisConnected;
            connection.DisConnected += OnDisConnected;
            connection.FinalConnection -= DoFinalConnect;
            connection.FinalConnection += DoFinalConnect;

            // ConfigureServices
            IServiceContainerHelper.AddService<Core.IWhatsappManager>(connection, () => this.WhatsappManager);
            // Each lambda reads the property only when invoked, so registering the services
            // creates no manager here; the manager is built on first resolution and then cached.
            IServiceContainerHelper.AddService<Core.IWeChatManager>(connection, () => this.WeChatManager);
            IServiceContainerHelper.AddService<Core.IKikManager>(connection, () => this.KikManager);
            IServiceContainerHelper.AddService<Core.ILineManager>(connection, () => this.LineManager);
            IServiceContainerHelper.AddService<Core.IViberManager>(connection, () => this.ViberManager);

            // Built last because it receives this device, and DoFinalConnect and Capacitabilities
            // later rely on it being set.
            deviceInfo = new IOSDeviceInfo(this, connection.DeviceInfo);
        }

        ~IOSDevice()
        {
            // With disposing false, Dispose does nothing, since all of its work sits inside the
            // disposing branch; managed managers are left to their own finalization.
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            // Explicit disposal already released everything, so the finalizer is skipped.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// A media transaction is rolled back first if one exists, then each created manager is
        /// disposed and its field set to null, and the base device is released last. Managers never
        /// created are still null and are skipped.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The base device is captured before anything is torn down so that it can be
                // released as the very last step.
                var device = connection.BaseDevice;

                // A local copy is checked and rolled back, so the field is read only once.
                var transaction = mediaTransaction;
                if (transaction != null)
                    transaction.Rollback();

                if (contactManager != null)
                {
                    contactManager.Dispose();
                    contactManager = null;
                }

                if (smsManager != null)
                {
                    smsManager.Dispose();
                    smsManager = null;
                }

                if (photoManager != null)
                {
                    photoManager.Dispose();
                    photoManager = null;
                }

                if (mediaManager != null)
                {
                    mediaManager.Dispose();
                    mediaManager = null;
                }

                if (musicManager != null)
                {
                    musicManager.Dispose();
                    musicManager = null;
                }

                if (videoManager != null)
                {
                    videoManager.Dispose();
                    videoManager = null;
                }

                if (restoreManager != null)
                {
                    restoreManager.Dispose();
                    restoreManager = null;
                }

                if (backupManager != null)
                {
                    backupManager.Dispose();
                    backupManager = null;
                }

                if (kikManager != null)
                {
                    kikManager.Dispose();
                    kikManager = null;
                }

                if (viberManager != null)
                {
                    viberManager.Dispose();
                    viberManager = null;
                }

                // Released after the managers, which may still use the base device while
                // disposing.
                if (device != null) device.Dispose();
            }//dispose
        }//Dispose

        public void DoFinalConnect(object sender, DeviceConnectionEventArgs e)
        {
            // Only the ConnectionCompleted stage is handled; every other stage returns without
            // touching e.Status.
            if (e.ToStatus != DeviceConnectionToStatus.ConnectionCompleted)
                return;
            IAsyncTaskExecution task = e.Task;
            IOSProtocol.AMDevice baseDevice = connection.BaseDevice;
            // If the task is cancelled or the device is gone, the method returns and leaves the
            // status as the caller set it.
            if (task.IsCancelled || !baseDevice.IsArrived)
                return;

            #region 得到设备信息
            // At most two attempts, stopping early on cancellation. An attempt ends the loop only
            // when the info load succeeds; a failed load or a failed session falls through to the
            // next pass.
            for (int i = 0; i < 2 && !task.IsCancelled; ++i)
            {
                task.OnStepChanging("StartSession", TaskStep.OpenDevice);
                // The session is opened only to learn the lockdown status and is closed straight
                // away; later work opens its own sessions.
                IOSProtocol.LockdownErrorCode status = baseDevice.StartSession();

                baseDevice.StopSession();

                if (status == IOSProtocol.LockdownErrorCode.Success)
                {
                    task.OnStepChanged(20, 0.1);
                    task.OnStepChanging("LoadInfo", TaskStep.GetDeviceInfo);
                    // Loads device info as a subtask weighted 0.5 of this step. If the load fails,
                    // the loop retries the whole session probe.
                    if (task.ExecuteTask(deviceInfo.GetLoadTask(null, null), "LoadInfo", TaskStep.GetDeviceInfo, 0.5))
                    {
                        // StorageInfos is independent to load, ensure it was loaded as possible
                        IAsyncTask taskStorageInfo = ((IMobileReadSync)StorageInfos).Load(null, null);
                        // Storage info gets a bounded wait of 1000 and its outcome is not checked,
                        // so a slow storage query does not stop the device from being reported as
                        // connected.
                        task.WaitTaskDone(taskStorageInfo, 1000, "LoadInfo", TaskStep.GetDeviceInfo, string.Empty, 0.3);
                        
                        task.OnStepChanging("Finished", TaskStep.FinalTask);
                        // Set before the global-mode report starts, so the status holds even if
                        // reporting takes time.
                        e.Status = DeviceConnectionStatus.Connected;

                        // The base-info report is only started in Global connection mode; its task
                        // is not awaited.
                        if (connection.Mode == DeviceConnectionMode.Global)
                        {
                            // 设备连接成功后，自动上传设备基本信息
                            IUSBDeviceBaseInfo busInfo = connection.DeviceInfo;
                            CollectorHelper.ReportDeviceInfoTask(this.DeviceInfo,
                                StorageInfos, busInfo).Start();
                        }

                        // Ends the retry loop, so a successful second attempt overwrites any
                        // DeviceLocked or PairingProhibited status left by the first one.
                        break;
                    }
                }
                else //SessionInvalid(-402653147); ReceiveTimeout(-402653092);
                {
                    // The device is disconnected before the status is mapped, and the next pass
                    // calls StartSession again on it.
                    baseDevice.DisConnect();
                    // Codes not listed here leave e.Status unchanged. For example, a Success on
                    // the second pass followed by a successful load still ends in Connected.
                    switch (status)
                    {
                    case IOSProtocol.LockdownErrorCode.DeviceLocked:
                    case IOSProtocol.LockdownErrorCode.SessionInvalid:
                    case IOSProtocol.LockdownErrorCode.ReceiveTimeout:
                    case IOSProtocol.LockdownErrorCode.MalformedResponse:
                        {
                            e.Status = DeviceConnectionStatus.DeviceLocked;
                        }
                        break;
                    case IOSProtocol.LockdownErrorCode.ActivationRequired:
                    case IOSProtocol.LockdownErrorCode.PairingProhibited:
                    case IOSProtocol.LockdownErrorCode.UserAcceptChange:
                        {
                            e.Status = DeviceConnectionStatus.PairingProhibited;
                        }
                        break;
                    }//switch
                }
            }
            #endregion
        }//DoFinalConnect

        /// <summary>
        /// Invalidates cached data without discarding the managers. Each existing manager is marked
        /// dirty, and those never created are skipped, so none are constructed here.
        /// </summary>
        public void Reset()
        {
            if (contactManager != null)
                contactManager.MarkDirted();
            if (smsManager != null)
                smsManager.MarkDirted();
            if (ringtoneManager != null)
                ringtoneManager.MarkDirted();
            if (alarmClockManager != null)
                alarmClockManager.MarkDirted();
            if (appDocManager != null)
                appDocManager.MarkDirted();
            if (appListManager != null)
                appListManager.MarkDirted();
            if (blockedListManager != null)
                blockedListManager.MarkDirted();

            if (calllogManager != null)
                calllogManager.MarkDirted();
            if (bookmarkManager != null)
                bookmarkManager.MarkDirted();
            if (historyManager != null)
                historyManager.MarkDirted();
            if (calendarManager != null)
                calendarManager.MarkDirted();
            if (noteManager != null)
                noteManager.MarkDirted();
            if (remindersManager != null)
                remindersManager.MarkDirted();
            if (voicemailManger != null)
                voicemailManger.MarkDirted();
            if (deviceSettingManager != null)
                deviceSettingManager.MarkDirted();
            if (photoManager != null)
                photoManager.MarkDirted();
            if (videoManager != null)
                videoManager.MarkDirted();
            if (musicManager != null)
                musicManager.MarkDirted();
            if (recordingManager != null)
                recordingManager.MarkDirted();
            if (recordingManageriOS15 != null)
                recordingManageriOS15.MarkDirted();
            if (dataStatistics != null)
                dataStatistics.MarkDirted();
            if (storageInfos != null)
                storageInfos.MarkDirted();

            if (whatsappManager != null)
                whatsappManager.MarkDirted();
            if (wechatManager != null)
                wechatManager.MarkDirted();
            if (kikManager != null)
                kikManager.MarkDirted();
            if (viberManager != null)
                viberManager.MarkDirted();
            if (lineManager != null)
                lineManager.MarkDirted();
        }//Reset
        #region 事件响应处理
        /// <summary>
        /// Has no body. A Losted event is what triggers Reset, and the actual teardown happens
        /// through Dispose.
        /// </summary>
        private void OnDisConnected(object sender, EventArgs e)
        {
        }//OnDisConnected
        /// <summary>
        /// Keeps the manager instances but forces each one to reload once the device is back.
        /// </summary>
        private void OnLosted(object sender, EventArgs e)
        {
            Reset();
        }//OnLosted
        #endregion

        internal IOSProtocol.AMDevice BaseDevice
        { get { return connection.BaseDevice; } }
        internal IOSUSBConnection IOSConnection
        { get { return connection; } }
        /// <summary>
        /// False when the connection has no base device yet, so callers need not check for null
        /// themselves.
        /// </summary>
        internal bool DeviceArrived
        { get { return BaseDevice != null && BaseDevice.IsArrived; } }
        /// <summary>
        /// Returns null rather than throwing when the device is absent, so callers must check the
        /// result before use.
        /// </summary>
        internal IOSProtocol.Session NewSession
        {
            get
            {
                if (DeviceArrived)
                    return BaseDevice.NewSession;
                return null;
            }
        }//NewSession
        #region 设备通用功能
        public IDeviceConnection Connection
        { get { return connection; } }
        /// <summary>
        /// This device type provides no daemon manager, so callers always receive null.
        /// </summary>
        public IDaemonManager DaemonManager
        { get { return null; } }
        /// <summary>
        /// Every call throws NotSupportedException, whatever Capacitabilities reports for screen
        /// capture.
        /// </summary>
        public Bitmap GetScreenshot()
        {
            throw new NotSupportedException();
        }
        #endregion

        #region Transaction
        /// <summary>
        /// Created on first access and then reused. There is no reset here, so a rolled-back
        /// transaction stays in this field until the device object is dropped.
        /// </summary>
        public IOS.Medias.MediaTransaction MediaTransaction
        {
            get
            {
                if (mediaTransaction == null)
                {
                    mediaTransaction = new IOS.Medias.MediaTransaction(this.BaseDevice);
                }
                return mediaTransaction;
            }
        }
        #endregion

        /// <summary>
        /// Always reports storage as present, whatever the connection state.
        /// </summary>
        public bool IsStorageExists
        { get { return true; } }
        public IOSDeviceInfo DeviceInfo
        { get { return deviceInfo; } }
        IDeviceInfo IMobileDevice.DeviceInfo
        { get { return deviceInfo; } }
        public DeviceCapacitabilities Capacitabilities
        {
            get
            {
                // These base capabilities are granted to every iOS device regardless of version or
                // class.
                var bitMask = DeviceCapacitabilities.Contact
                    | DeviceCapacitabilities.Call
                    | DeviceCapacitabilities.Photo
                    | DeviceCapacitabilities.Media
                    | DeviceCapacitabilities.Music
                    | DeviceCapacitabilities.Video
                    | DeviceCapacitabilities.AlarmClock
                    | DeviceCapacitabilities.Reminder
                    | DeviceCapacitabilities.Dictaphone
                    | DeviceCapacitabilities.DeviceSetting
                    | DeviceCapacitabilities.SilkyNote
                    | DeviceCapacitabilities.BlackList
                    | DeviceCapacitabilities.BrowserBookmark
                    ;


                // Wallpaper support starts at major version 5; for example, OS 4.3 does not get
                // this bit.
                if (deviceInfo.OSVersionCode.Major >= 5)
                    bitMask |= DeviceCapacitabilities.DeviceWallPaperEx;

                bitMask |= DeviceCapacitabilities.Backup;

                // AppSync is granted only below major 13, so a 12.x device gets it and a 13.0
                // device does not.
                if (deviceInfo.OSVersionCode.Major < 13)
                {
                    bitMask |= DeviceCapacitabilities.AppSync;
                }


                var amdevice = connection.BaseDevice;
                IOSProtocol.AMDeviceInfo amdeviceInfo = amdevice.Info;

                // The condition is true either when the connection is not ready or when the OS is
                // 5 or later. So a ready device on 4.x is the only case that misses these app and
                // ringtone bits.
                if (!this.IOSConnection.IsReady || deviceInfo.OSVersionCode.Major >= 5)
                    bitMask |= DeviceCapacitabilities.Ringtone
                             | DeviceCapacitabilities.DocAppData
                             | DeviceCapacitabilities.AppList
                             | DeviceCapacitabilities.AppDocument
                             | DeviceCapacitabilities.ScreenCapture;

                // A device counts as a phone if its class string is exactly "iPhone" or it reports
                // telephony capability; a cellular iPad therefore also qualifies.
                if (amdeviceInfo.DeviceClass == "iPhone" || amdeviceInfo.TelephonyCapability)
                {
                    // Phone
                    bitMask |= DeviceCapacitabilities.InBlackList;

                    // For example, an iPhone on 12.4 gets InBlackList and EmergenceBackup, while
                    // one on 14.0 gets only InBlackList.
                    if (deviceInfo.OSVersionCode.Major < 13)
                    {
                        bitMask |=  DeviceCapacitabilities.EmergenceBackup;
                    }
                }

                // The chat-message bits are added unconditionally; they match the five services
                // registered in the constructor.
                bitMask |= DeviceCapacitabilities.WhatsappMsg
                    | DeviceCapacitabilities.WechatMsg
                    | DeviceCapacitabilities.LineMsg
                    | DeviceCapacitabilities.KikMsg
                    | DeviceCapacitabilities.ViberMsg;

                return bitMask;
            }
        }//Capacitabilities

        /// <summary>
        /// Like the other accessors below, this creates the manager on first read and caches it.
        /// The null check takes no lock.
        /// </summary>
        public DeviceSettingManager Settings
        {
            get
            {
                if (deviceSettingManager == null)
                    deviceSettingManager = new DeviceSettingManager(this);
                return deviceSettingManager;
            }
        }//Settings
        IDeviceSettings IMobileDevice.Settings
        { get { return Settings; } }
        IDataStatistics IMobileDevice.Statistics
        { get { return Statistics; } }
        public DataStatistics Statistics
        {
            get
            {
                if (dataStatistics == null)
                {
                    dataStatistics = new DataStatistics(this);
                }
                return dataStatistics;
            }
        }//Statistics
        /// <summary>
        /// Declared as the interface, but DoFinalConnect casts the result to IMobileReadSync to
        /// start a load, so the concrete type must keep implementing it.
        /// </summary>
        public IStorageSpaceInfos StorageInfos
        {
            get
            {
                if (storageInfos == null)
                {
                    storageInfos = new StorageSpaceInfos(this);
                }
                return storageInfos;
            }
        }//StorageInfos
        public FileManager2 FileManager
        {
            get
            {
                if (fileManager == null)
                {
                    fileManager = new FileManager2(this);
                }
                return fileManager;
            }
        }//FileManager
        IFileManager IMobileDevice.FileManager
        { get { return this.FileManager; } }
        public ContactManager ContactManager
        {
            get
            {
                if (contactManager == null)
                {
                    contactManager = new ContactManager(this);
                }
                return contactManager;
            }
        }//ContactManager
        IContactManager IMobileDevice.ContactManager
        { get { return this.ContactManager; } }
        public SMSManager SmsManager
        {
            get
            {
                if (smsManager == null)
                {
                    smsManager = new SMSManager(this);
                }
                return smsManager;
            }
        }//SMSManager
        ISmsManager IMobileDevice.SmsManager
        { get { return SmsManager; } }
        public PhotoManager PhotoManager
        {
            get
            {
                if (photoManager == null)
                {
                    photoManager = new PhotoManager(this);
                }
                return photoManager;
            }
        }//PhotoManager
        IPhotoManager IMobileDevice.PhotoManager
        { get { return this.PhotoManager; } }
        /// <summary>
        /// The concrete MediaManager is kept in the field, so Dispose can still reach it even
        /// though callers only see the interface.
        /// </summary>
        public IMediaLibManager MediaManager
        {
            get
            {
                if (mediaManager == null)
                {
                    mediaManager = new MediaManager(this);
                }
                return mediaManager;
            }
        }//MediaManager
        public IMusicManager MusicManager
        {
            get
            {
                if (musicManager == null)
                {
                    musicManager = new MusicManager(this);
                }
                return musicManager;
            }
        }//MusicManager
        public IVideoManager VideoManager
        {
            get
            {
                if (videoManager == null)
                {
                    videoManager = new VideoManager(this);
                }
                return videoManager;
            }
        }//VideoManager
        public IAppManager AppManager
        {
            get
            {
                if (appManager == null)
                {
                    appManager = new AppManager(this);
                }
                return appManager;
            }
        }//AppManager
        public ICallManager CallManager
        {
            get
            {
                if (calllogManager == null)
                {
                    calllogManager = new CallManager(this);
                }
                return calllogManager;
            }
        }//CallManager
        public IBlockedListManager BlockedListManager
        {
            get
            {
                if (blockedListManager == null)
                {
                    blockedListManager = new BlockedListManager(this);
                }
                return blockedListManager;
            }
        }//BlockedListManager
        public ICalendarManager CalendarManager
        {
            get
            {
                if (calendarManager == null)
                {
                    calendarManager = new CalendarManager(this);
                }
                return calendarManager;
            }
        }//CalendarManager
        public IRingtoneManager RingtoneManager
        {
            get
            {
                if (ringtoneManager == null)
                {
                    ringtoneManager = new RingtoneManager(this);
                }
                return ringtoneManager;
            }
        }//RingtoneManager
        public INotesManager NotesManager
        {
            get
            {
                if (noteManager == null)
                {
                    noteManager = new NotesManager(this);
                }
                return noteManager;
            }
        }//NotesManager
        public IBrowserMarkManager BrowserMarkManager
        {
            get
            {
                if (bookmarkManager == null)
                {
                    bookmarkManager = new BookmarkManager(this);
                }
                return bookmarkManager;
            }
        }//BookmarkManager
        public IBrowserHistoryManager BrowserHistoryManager
        {
            get
            {
                if (historyManager == null)
                {
                    historyManager = new BrowserHistoryManager(this);
                }
                return historyManager;
            }
        }//BrowserHistoryManager
        /// <summary>
        /// Chooses the manager per call from the base device's product version. A 15.1 device gets
        /// the iOS15 variant, and 14.8 gets the older one; each is cached in its own field.
        /// </summary>
        public IRecordingManager RecordingManager
        {
            get
            {
                 if(this.DeviceInfo.BaseDevice.Info.ProductVersion.Major >=15)
				 {
					if (recordingManageriOS15 == null)
					{
                    recordingManageriOS15 = new RecordingManageriOS15(this);
					}
					return recordingManageriOS15;
				 }
                 else
			     {
					if (recordingManager == null)
					{
						recordingManager = new RecordingManager(this);
					}
					return recordingManager;
                 }
            }
        }//RecordingManager
        public IVoicemailManager VoicemailManager
        {
            get
            {
                if (voicemailManger == null)
                {
                    voicemailManger = new VoicemailManager(this);
                }
                return voicemailManger;
            }
        }//VoicemailManager
        public IReminderManager ReminderManager
        {
            get
            {
                if (remindersManager == null)
                {
                    remindersManager = new ReminderManager(this);
                }
                return remindersManager;
            }
        }//ReminderManager
        public IAppDocumentManager AppDocumentManager
        {
            get
            {
                if (appDocManager == null)
                {
                    appDocManager = new AppDocumentManager(this);
                }
                return appDocManager;
            }
        }//AppDocumentManager

        /// <summary>
        /// The same cached instance is also what the service registered in the constructor returns.
        /// </summary>
        public Core.IWhatsappManager WhatsappManager
        {
            get
            {
                if (whatsappManager == null)
                    whatsappManager = new WhatsappManager(this);
                return whatsappManager;
            }
        }

        public Core.IWeChatManager WeChatManager
        {
            get
            {
                if (wechatManager == null)
                    wechatManager = new WeChatManager(this);
                return wechatManager;
            }
        }

        public Core.IViberManager ViberManager
        {
            get
            {
                if (viberManager == null)
                    viberManager = new ViberManager(this);
                return viberManager;
            }
        }

        public Core.IKikManager KikManager
        {
            get
            {
                if (kikManager == null)
                    kikManager = new KikManager(this);
                return kikManager;
            }
        }

        public Core.ILineManager LineManager
        {
            get
            {
                if (lineManager == null)
                    lineManager = new LineManager(this);
                return lineManager;
            }
        }

        #region 备份与恢复
        IMobileBackupManager IMobileBackupMode.BackupManager
        { get { return this.BackupManager; } }
        IMobileRestoreManager IMobileRestoreMode.RestoreManager
        { get { return this.RestoreManager; } }
        public BackupManager BackupManager
        {
            get
            {
                if (backupManager == null)
                {
                    backupManager = new BackupManager(this);
                }
                return backupManager;
            }
        }//BackupManager
        /// <summary>
        /// The backup store is created lazily with this device and kept for its lifetime.
        /// </summary>
        public IOSProtocol.DeviceBackupStore BackupInfo
        {
            get
            {
                if (backupStore == null)
                {
                    backupStore = new IOS.Protocols.DeviceBackupStore(this);
                }
                return backupStore;
            }
        }//BackupInfo
        /// <summary>
        /// Reports false when no backup manager was ever created, and reading it never creates one.
        /// </summary>
        internal bool IsBackupMode
        {
            get
            {
                bool sign = false;
                if (backupManager != null)
                    sign = backupManager.InBackupMode;
                return sign;
            }
        }//IsBackupMode
        /// <summary>
        /// Same as IsBackupMode but for restore: false until RestoreManager has been read at least
        /// once.
        /// </summary>
        internal bool IsRestoreMode
        {
            get
            {
                bool sign = false;
                if (restoreManager != null)
                    sign = restoreManager.InRestoreMode;
                return sign;
            }
        }//IsRestoreMode
        public RestoreManager RestoreManager
        {
            get
            {
                if (restoreManager == null)
                {
                    restoreManager = new RestoreManager(this);
                }
                return restoreManager;
            }
        }//RestoreManager
        #endregion

        public IAlarmClockManager AlarmManager
        {
            get
            {
                if (alarmClockManager == null)
                {
                    alarmClockManager = new AlarmClockManager(this);
                }
                return alarmClockManager;
            }
        }//AlarmManager
        public IAppListManager AppListManager
        {
            get
            {
                if (appListManager == null)
                {
                    appListManager = new AppListManager(this);
                }
                return appListManager;
            }
        }//AppListManager
    }//class IOSDevice
}//namespace ZALRELIN.Device.IOS
