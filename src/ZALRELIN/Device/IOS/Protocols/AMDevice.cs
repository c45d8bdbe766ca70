/*
 * Wraps one native iOS device handle and tracks its arrival, connection, pairing and lockdown
 * session state, reading identity fields from a lockdown session. SetArrived installs a new handle
 * through the Handle setter, which releases the old reference and retains the new one, then raises
 * Arrived; SetUnArrived disconnects and raises the same event again. Connect has to succeed before
 * pairing, and PairWithError and StartSession combine connect, validate, pair and start calls with
 * reconnect retries. The AFC file service, AirTraff, schedulers, resource locks, sessions and Info
 * are created lazily under syncObject. Dispose stops and drops the services and releases the
 * handle.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

using ZALRELIN;
using ZALRELIN.Device.IOS.Interop;
using ZALRELIN.Serialization;
using ZALRELIN.Common;


namespace ZALRELIN.Device.IOS.Protocols
{
    /// <summary>
    /// Raised both when the device arrives and when it leaves; handlers tell the two apart by
    /// reading IsArrived on the device.
    /// </summary>
    internal delegate void DeviceArriveEventHandler(object sender, DeviceArriveEventArgs e);


    public class AMDevice : IDisposable
    {
        #region 变量
        /// <summary>
        /// Lower-cased by the constructor, but LoadInfo replaces it with the device's
        /// UniqueDeviceID exactly as reported.
        /// </summary>
        private string udid;
        /// <summary>
        /// The constructor stores the handle directly; only later assignments through Handle retain
        /// the new value and release the old one.
        /// </summary>
        private IntPtr handle;

        // device is availble status
        private bool isArrived;
        /// <summary>
        /// Set only by SetUnArrived and cleared by SetArrived; IsDetached also requires isArrived
        /// to be false.
        /// </summary>
        private bool isDetached;
        private bool isPaired;
        /// <summary>
        /// Set from AMDeviceConnect returning 0 and cleared by DisConnectInternal; Connect skips
        /// the native call while it is true.
        /// </summary>
        private bool isConnected;

        /// <summary>
        /// Guards lazy creation of schedulers, resource locks, sessions, Info, the file service and
        /// AirTraff, and is exposed as SyncRoot.
        /// </summary>
        private object syncObject = new object();
        /// <summary>
        /// Held by BeginSession/EndSession and by StartSession/StopSession. Monitor locks are
        /// reentrant, so a thread inside BeginSession can still call StartSession.
        /// </summary>
        private object sessionSyncObject = new object();

        // device info from handle
        private bool loaded;

        // if is disposing
        private bool isDisposing;

        // begin paired
        private bool beginPaired;
        // is paired
        private bool hasPaired;

        /// <summary>
        /// These fields are filled by LoadInfo from the lockdown dictionary and stay null until it
        /// succeeds.
        /// </summary>
        private string productType;
        private string deviceClass;
        private string serialNumber;
        private string deviceName;
        private string buildVersion;
        private string imei;
        private string model;
        private string simpleModel;
        /// <summary>
        /// Starts at 0.0. IsAuth and HasAtcBackDoor treat major 0 as "version not read yet".
        /// </summary>
        private Version osVersion = new Version();

        /// <summary>
        /// The loaded flag is set only when the device answers with a bool, so a missing value is
        /// queried again on every SupportAirTraff read.
        /// </summary>
        private bool supportAirTraffic;
        private bool supportAirTrafficLoaded;

        private AFCFileService fileSystem;
        private AirTraff airTraff;
        private Session currentSession;
        private AMDeviceInfo info;
        private bool sessionStarted;
        private Dictionary<AMDeviceSchedulerKey, IAsyncTaskScheduler> schedulers;
        private Dictionary<AMDeviceResKey, object> resLocks;
        #endregion

        #region 构造删除
        public AMDevice(string udid, IntPtr deviceHandle)
        {
            this.udid = udid.ToLower();
            this.handle = deviceHandle;
        }

        ~AMDevice()
        {
            this.Dispose(false);
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// All teardown happens on the disposing path; a finalizer call does nothing, so the native
        /// reference is released only by Dispose or ReleaseHandle.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Set first so a concurrent Connect refuses to reconnect while the services are
                // being torn down.
                isDisposing = true;
                // The field is copied to a local so the null check and the Dispose call act on the
                // same instance.
                AirTraff tf = airTraff;
                if (tf != null)
                {
                    tf.Dispose();
                    airTraff = null;
                }
                AFCFileService file = fileSystem;
                if (file != null)
                {
                    file.Dispose();
                    fileSystem = null;
                }
                DisConnectInternal();
                // Assigning Zero through the setter is what releases the native reference.
                Handle = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Goes through Handle, so passing the current handle again changes nothing, and a new one
        /// swaps the retained reference.
        /// </summary>
        void Reload(IntPtr handle)
        {
            Handle = handle;
        }
        #endregion

        #region 方法
        public void Close()
        {
            // With no handle there is nothing to disconnect, and the flags are left as they are.
            if (handle != IntPtr.Zero)
            {
                DisConnect();
            }
        }
        public bool Connect()
        {
            // Idempotent: once connected, the cached true is returned without calling native code.
            // While disposing, it returns the current false.
            if (!isConnected)
            {
                if (!isDisposing)
                {
                    isConnected = AppleMobileDevice.AMDeviceConnect(handle) == 0;
                }
            }
            return isConnected;
        }

        internal void DisConnectInternal()
        {
            if (isConnected)
            {
                // The flag is cleared before the native call, so the instance counts as
                // disconnected even if AMDeviceDisconnect throws; that exception is logged and not
                // rethrown.
                isConnected = false;
                if (handle != IntPtr.Zero)
                {
                    try
                    {
                        AppleMobileDevice.AMDeviceDisconnect(handle);
                    }
                    catch (Exception e)
                    {
                        Loger.Write("DisConnect Error:", e);
                    }
                }
            }
        }

        /// <summary>
        /// 断开设备连接
        /// </summary>
        public void DisConnect()
        {
            // Clearing isPaired means Pair must run again to report paired after a reconnect;
            // hasPaired is kept.
            if (isPaired)
            {
                isPaired = false;
            }
            if (isConnected)
            {
                DisConnectInternal();
                isConnected = false;
            }
            // The services are stopped but kept, so FileService can later restart the same AFC
            // instance.
            AFCFileService afc = fileSystem;
            if (afc != null)
            {
                afc.Stop();
            }
            AirTraff tf = airTraff;
            if (tf != null)
            {
                tf.Stop();
            }
        }

        /// <summary>
        /// 判断设备是否已授权电脑信任(不感知配对情况, AMDevice句柄复用情况)
        /// </summary>
        /// <returns>The auth.</returns>
        public bool IsAuth()
        {
            // Major 0 means the version has not been read (or failed to parse), and such a device
            // is reported as authorized.
            if (this.OSVersion.Major == 0)
            {
                return true;
            }
            // From 8.4.1 on, trust is probed by starting a throw-away AFC service. Either a
            // successful start or that one error code counts as authorized. Versions below 8.4.1
            // always return false.
            if (this.OSVersion >= new Version(8, 4, 1))
            {
                AFCFileService afc = new AFCFileService(this);
                bool started = false;
                try
                {
                    started = afc.Start();
                }
                catch (Exception e)
                {
                    Loger.WriteLine("IOS Device IsAuth Error:" + e, LogLevel.Error);
                }
                bool isauth = false;
                if (started || afc.ErrorCode == unchecked((int)0xE800001A))
                {
                    isauth = true;
                }
                // The probe service is disposed here and never stored in fileSystem.
                afc.Dispose();
                return isauth;
            }
            return false;
        }

        /// <summary>
        /// Begins the session.
        /// </summary>
        public void BeginSession()
        {
            // Must be matched by EndSession on the same thread; Monitor.Exit throws
            // SynchronizationLockException otherwise.
            Monitor.Enter(sessionSyncObject);
        }

        /// <summary>
        /// Ends the session.
        /// </summary>
        public void EndSession()
        {
            Monitor.Exit(sessionSyncObject);
        }

        public bool IsValid
        {
            get
            {
                // With no handle the connection cannot be checked, so it reports invalid.
                if (handle != IntPtr.Zero)
                {
                    return AppleMobileDevice.AFCConnectionIsValid(handle);
                }
                return false;
            }
        }

        public void UnPair()
        {
            // The native result is ignored, and isPaired and hasPaired are left unchanged.
            AppleMobileDevice.AMDeviceUnpair(handle);
        }
        public bool Pair()
        {
            // An existing pairing is validated first; AMDevicePair runs only when validation
            // returns non-zero.
            int ret = AppleMobileDevice.AMDeviceValidatePairing(handle);
            if (ret != 0)
            {
                ret = AppleMobileDevice.AMDevicePair(handle);
            }

            // isPaired is updated only when the final call returned 0, so a failed attempt leaves
            // the previous value.
            if (ret == 0)
            {
                isPaired = AppleMobileDevice.AMDeviceIsPaired(handle) == 1;
            }

            if (isPaired)
            {
                // hasPaired is sticky: once true, it is never reset here or by DisConnect.
                hasPaired = true;
            }
            return isPaired;
        }

        /// <summary>
        /// 判断设备是否已配对电脑(感知配对情况, AMDevice句柄复用情况)
        /// </summary>
        /// <returns>The paired.</returns>
        public bool IsPaired()
        {
            // Asks the device each time instead of returning the cached isPaired field.
            return AppleMobileDevice.AMDeviceIsPaired(handle) == 1;
        }

        /// <summary>
        /// 配对设备，配置详细错误信息
        /// </summary>
        /// <returns>The with error.</returns>
        public AppleMobileDevice.ErrorCodes PairWithError()
        {
            // Unknown is returned when Connect fails. It is also returned once a pairing attempt
            // has begun on a device whose ProductVersion major is 7 or more; beginPaired is
            // cleared again by SetArrived, SetUnArrived and StartSession.
            AppleMobileDevice.ErrorCodes ret = AppleMobileDevice.ErrorCodes.Unknown;
            // Without a connection the initial Unknown is returned and nothing is attempted.
            if (this.Connect())
            {
                // An existing pairing returns Success without validating or pairing again.
                if (IsPaired())
                {
                    ret = AppleMobileDevice.ErrorCodes.Success;
                }
                else if (!beginPaired || ProductVersion.Major < 7)
                {
                    #region 配对设备过程
                    // The validation result picks the branch: errors below either repair the
                    // environment or reconnect and then fall into pairing, while Success skips
                    // pairing.
                    ret = (AppleMobileDevice.ErrorCodes)AppleMobileDevice.AMDeviceValidatePairing(handle);
                    switch (ret)
                    {
                        // Makes sure the lockdown folder under CommonApplicationData exists, then
                        // pairs through goto default. If creating it throws, break returns
                        // NoResourcesError.
                        case AppleMobileDevice.ErrorCodes.NoResourcesError:
                            try
                            {
                                string lockdown = Path.Combine(
                                    Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)
                                    , "Apple\\Lockdown");
                                DirectoryInfo dirInfo = new DirectoryInfo(lockdown);
                                if (!dirInfo.Exists)
                                {
                                    Loger.WriteLine("Apple Lockdown diretory not exists, try to create.", LogLevel.Error);
                                    dirInfo.Create();
                                }
                            }
                            catch (Exception e)
                            {
                                Loger.WriteLine("Create Apple Lockdown directory error.", e);
                                break;
                            }
                            goto default;
                        // 由于设备在断开区连接前一直保持Disconnect连接状态,这个状态需要做Disconnect重连
                        case AppleMobileDevice.ErrorCodes.NotConnectedError:
                        case AppleMobileDevice.ErrorCodes.SendMessageError:
                            // DisConnect clears isConnected, so the following Connect really calls
                            // AMDeviceConnect again. If that fails, the validation error is
                            // returned.
                            DisConnect();
                            if (this.Connect())
                            {
                            }
                            else
                            {
                                break;
                            }
                            goto default;

                        // Validation passed, so ret already holds Success for the hasPaired check
                        // below.
                        case AppleMobileDevice.ErrorCodes.Success:
                            break;
                        default:
                            // 验证配对证书格式正确性
                            ret = (AppleMobileDevice.ErrorCodes)AppleMobileDevice.AMDevicePair(handle);
                            // Set after the first pair call whatever its result, so later calls on
                            // a device with ProductVersion major 7 or more skip pairing until the
                            // flag is reset.
                            beginPaired = true;

                            // 当返回 SendMessageError 可能是因为真机在前置摄像头遮挡的时候会出现这个错误, 断线重连再试一次
                            if (ret == AppleMobileDevice.ErrorCodes.SendMessageError)
                            {
                                // Only one reconnect-and-retry is made; a second failure is
                                // returned as is.
                                this.DisConnect();
                                if (this.Connect())
                                {
                                    ret = (AppleMobileDevice.ErrorCodes)AppleMobileDevice.AMDevicePair(handle);
                                }
                            }
                            break;
                    }
                    #endregion
                }
                // On the first success the device info is loaded; LoadInfo itself does nothing
                // once loaded or while the device is not arrived.
                if (!hasPaired && ret == AppleMobileDevice.ErrorCodes.Success)
                {
                    hasPaired = true;
                    LoadInfo();
                }
            }

            return ret;
        }

        /// <summary>
        /// 是否已配对成功(不感知配对情况, AMDevice句柄复用情况)
        /// </summary>
        public bool HasPaired
        {
            get { return hasPaired; }
        }

        /// <summary>
        /// UDID
        /// </summary>
        /// <value>The UDI.</value>
        public string UDID
        {
            get { return udid; }
        }
        public string ProductType
        {
            get
            {

                // Each identity getter calls LoadInfo, which opens a new session for as long as no
                // UDID has been loaded.
                bool loaded = LoadInfo();
                return productType;
            }
        }

        public string DeviceClass
        {
            get
            {
                bool test = LoadInfo();
                return deviceClass;
            }
        }

        public string SerialNumber
        {
            get
            {
                bool test = LoadInfo();
                return serialNumber;
            }
        }

        public string DeviceName
        {
            get
            {
                LoadInfo();
                return deviceName;
            }
        }
        public string DisplayName
        {
            get
            {
                LoadInfo();
                // Falls back from the device name to "Apple " plus the model, then to the raw
                // product type, which may be null.
                if (!string.IsNullOrEmpty(deviceName))
                {
                    return deviceName;
                }
                if (!string.IsNullOrEmpty(model))
                {
                    return "Apple " + model;
                }
                return productType;
            }
        }

        public string Model
        {
            get
            {
                bool test = LoadInfo();
                return model;
            }
        }

        public string IMEI
        {
            get
            {
                LoadInfo();
                return imei;
            }
        }
        public string BuildVersion
        {
            get
            {
                bool test = LoadInfo();
                return buildVersion;
            }
        }
        public Version OSVersion
        {
            get
            {
                bool test = LoadInfo();
                return osVersion;
            }
        }

        public Version ProductVersion
        {
            get
            {
                // Parses the digits after the first numeric character of ProductType. For example,
                // "iPhone10,3" finds '1' at index 6, splits "10,3" and gives 10.3. Text without a
                // comma gives 0.0, and a part that does not parse stays 0.
                int major = 0, minor = 0;
                string productType = ProductType;
                // The loop stops one character short of the end, so a digit in the last position
                // alone is never taken as the start.
                for (int i = 0; i < productType.Length - 1; i++)
                {
                    char c = productType[i];
                    if (char.IsNumber(c))
                    {
                        string[] version = productType.Substring(i).Split(',');
                        if (version.Length >= 2)
                        {
                            bool ok = int.TryParse(version[0], out major);
                            ok = int.TryParse(version[1], out minor);
                        }
                        break;
                    }
                }
                return new Version(major, minor);
            }
        }

        internal void SetArrived(IntPtr newHandle)
        {
            // Swaps in the new handle, then resets the detach, disposing and beginPaired flags so
            // a fresh arrival can pair again before Arrived is raised.
            Reload(newHandle);
            bool test = LoadInfo();

            isDisposing = false;
            isDetached = false;
            isArrived = true;
            beginPaired = false;
            OnDeviceArrived(new DeviceArriveEventArgs(this));
        }

        internal void SetUnArrived()
        {
            // Acts once per arrival; a second call before the next SetArrived does nothing.
            if (isArrived)
            {
                beginPaired = false;
                isDetached = true;
                // Disconnecting also stops the file and AirTraff services. The event is then
                // raised with IsArrived already false.
                this.DisConnect();
                isArrived = false;
                OnDeviceArrived(new DeviceArriveEventArgs(this));
            }
        }

        internal void ReleaseHandle()
        {
            // Goes through the setter, so the native reference is released.
            Handle = IntPtr.Zero;
        }
        private void OnDeviceArrived(DeviceArriveEventArgs e)
        {
            // The delegate is copied to a local so an unsubscription between the check and the
            // call cannot leave it null.
            DeviceArriveEventHandler handler = this.Arrived;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        internal event DeviceArriveEventHandler Arrived;

        /// <summary>
        /// 从设备句柄直接保存设备的一些默认信息
        /// </summary>
        /// <returns><c>true</c> if this instance load info; otherwise, <c>false</c>.</returns>
        public bool LoadInfo()
        {
            // Keeps trying until a UniqueDeviceID has been read; until then every identity getter
            // opens a new session.
            if (!loaded && isArrived)
            {
                NSDictionary dict;
                using (Session session = NewSession)
                {
                    // An empty domain requests the top-level lockdown values as one dictionary.
                    dict = session.GetDictValue(string.Empty);
                    // Fills the AirTraffic cache while the session is open, saving SupportAirTraff
                    // its own session later.
                    object value = session.GetValue("com.apple.mobile.iTunes", "SupportsAirTraffic");
                    if (value is bool)
                    {
                        supportAirTraffic = (bool)value;
                        supportAirTrafficLoaded = true;
                    }
                }
                if (dict != null)
                {
                    string outputUDID = dict.TryGetValue("UniqueDeviceID", string.Empty) as string;
                    if (!string.IsNullOrEmpty(outputUDID))
                    {
                        // Only the UDID decides loaded; the other fields are still assigned when
                        // it is missing.
                        loaded = true;
                        udid = outputUDID;
                    }
                    string sOSVersion = dict.TryGetValue("ProductVersion", string.Empty) as string;
                    try
                    {
                        // The Version constructor throws on null or malformed text; that is logged
                        // and osVersion keeps its previous value. For example, "12.4" gives 12.4.
                        osVersion = new Version(sOSVersion);
                    }
                    catch (Exception e)
                    {
                        Loger.WriteLine("Parse Version Exception: " + e.ToString(), LogLevel.Error);
                    }

                    productType = dict.TryGetValue("ProductType", string.Empty) as string;
                    deviceClass = dict.TryGetValue("DeviceClass", string.Empty) as string;
                    serialNumber = dict.TryGetValue("SerialNumber", string.Empty) as string;
                    deviceName = dict.TryGetValue("DeviceName", string.Empty) as string;
                    buildVersion = dict.TryGetValue("BuildVersion", string.Empty) as string;
                    imei = dict.TryGetValue("InternationalMobileEquipmentIdentity", string.Empty) as string;
                }

                // The model is derived from productType on every pass, even when no dictionary
                // came back.
                model = ProductTypeModelConverter.ModelFromProductType(productType, ref simpleModel);
            }
            return loaded;
        }

        public bool InitialiTunes(AsyncTask task)
        {
            // 1: Set Uses24HourClock to match host
            bool success1;
            bool success2;

            using (Session session = this.NewSession)
            {
                bool tamp;
                object value = session.GetValue(string.Empty, "Uses24HourClock");
                if (value is bool)
                {
                    tamp = (bool)value;
                }
                else
                {
                    // When the device gives no bool, the 24-hour clock is written as true.
                    tamp = true;
                }
                success1 = session.SetValue(string.Empty, "Uses24HourClock", tamp);

                value = session.GetValue(string.Empty, "TimeZone");
                bool success4 = session.SetValue(string.Empty, "TimeZone", (string)value);

                // A missing or non-double time is written back as 0.
                double time = 0;
                value = session.GetValue(string.Empty, "TimeIntervalSince1970");
                if (value is double)
                {
                    time = (double)value;
                }
                success2 = session.SetValue(string.Empty, "TimeIntervalSince1970", time);
            }

            using (Session session = this.NewSession)
            {
                // 2. Set Language and Location to match host

                object value = session.GetValue("com.apple.international", "Language");
                bool success = session.SetValue("com.apple.international", "Language", (string)value);

                value = session.GetValue("com.apple.international", "Locale");
                session.SetValue("com.apple.international", "Locale", (string)value);

                value = session.GetValue("com.apple.international", "Keyboard");
                success = session.SetValue("com.apple.international", "Keyboard", (string)value);

                value = session.GetValue("com.apple.international", "HostKeyboard");
                session.SetValue("com.apple.international", "HostKeyboard", (string)value);
            }

            using (Session session = this.NewSession)
            {
                // 3. Set Storefront to match device language and location
                object value = session.GetValue("com.apple.mobile.iTunes.store", "Storefront");
                session.SetValue("com.apple.mobile.iTunes.store", "Storefront", (string)value);
            }

            using (Session session = this.NewSession)
            {
                // 4. Set default Setup Assistant to complete and successful
                success2 = session.SetValue("com.apple.purplebuddy", "SetupState", "SetupUsingiTunes");
            }
            bool ret = true;
            // iTunesSetupComplete is written only from iOS 6 on; before that, ret stays true.
            if (this.OSVersion.Major >= 6)
            {
                using (Session session = this.NewSession)
                {
                    bool tamp = true;
                    object value = session.GetValue("com.apple.mobile.iTunes", "iTunesSetupComplete");
                    ret = session.SetValue("com.apple.mobile.iTunes", "iTunesSetupComplete", tamp);
                }
                if (this.OSVersion.Major >= 7)
                {
                    AFCFileService fileSystem = this.FileService;
                    int startTick = Environment.TickCount;
                    // From iOS 7 on, with a task, the code polls every 200 ms for up to 5000 ms
                    // (or until cancelled) for the media library database. The 3-second sleep
                    // below runs in every case.
                    if (task != null)
                    {
                        while (!task.IsCancelled && Environment.TickCount - startTick < 5000)
                        {
                            if (fileSystem.FileExists(@"/iTunes_Control/iTunes/MediaLibrary.sqlitedb"))
                            {
                                break;
                            }
                            task.Sleep(200);
                        }
                    }
                    System.Threading.Thread.Sleep(3000);
                }
            }
            if (!success1 || !success2 || !ret)
            {
                return false;
            }
            return true;
        }

        private bool ResetValue(Session session, string domain, string key)
        {
            // A missing value is written back as false; a value that is not a bool makes the cast
            // throw.
            object value = session.GetValue(domain, key);
            if (value == null)
            {
                value = false;
            }
            return session.SetValue(domain, key, (bool)value);
        }

        /// <summary>
        /// 添加并发处理请求 
        /// </summary>
        /// <returns><c>true</c>, if ask was added, <c>false</c> otherwise.</returns>
        /// <param name="key">Key.</param>
        /// <param name="task">Task.</param>
        public bool AddTask(AMDeviceSchedulerKey key, ISchedulableAsyncTask task)
        {
            // A single-task scheduler is used unless an existing scheduler for the key says
            // otherwise.
            return AddTask(key, 1, task);
        }
        /// <summary>
        /// 添加并发处理请求
        /// </summary>
        /// <returns><c>true</c>, if ask was added, <c>false</c> otherwise.</returns>
        /// <param name="key">Key.</param>
        /// <param name="maxParallelTaskCount">Max parallel task count.</param>
        /// <param name="task">Task.</param>
        public bool AddTask(AMDeviceSchedulerKey key, int maxParallelTaskCount, ISchedulableAsyncTask task)
        {
            IAsyncTaskScheduler manager = GetScheduler(key, maxParallelTaskCount);
            return manager.Add(task);
        }

        /// <summary>
        /// Gets the scheduler.
        /// </summary>
        /// <returns>The scheduler.</returns>
        /// <param name="key">Key.</param>
        /// <param name="maxParallelTaskCount">Max parallel task count.</param>
        public IAsyncTaskScheduler GetScheduler(AMDeviceSchedulerKey key, int maxParallelTaskCount)
        {
            lock (syncObject)
            {
                if (schedulers == null)
                {
                    schedulers = new Dictionary<AMDeviceSchedulerKey, IAsyncTaskScheduler>();
                }
                IAsyncTaskScheduler manager;
                // An existing scheduler is reused. If it is parallel, its limit is changed to this
                // call's count; a single scheduler stays single even when a larger count is
                // passed.
                if (schedulers.TryGetValue(key, out manager))
                {
                    IParallelAsyncTaskScheduler paraManager = manager as IParallelAsyncTaskScheduler;
                    if (paraManager != null)
                    {
                        paraManager.MaxParallelTaskCount = maxParallelTaskCount;
                    }
                }
                else
                {
                    // Only exactly 1 gives a single scheduler; any other count, including 0 or a
                    // negative one, is passed to the parallel scheduler.
                    if (maxParallelTaskCount == 1)
                    {
                        manager = new SingleAsyncTaskScheduler();
                    }
                    else
                    {
                        manager = new AsyncTaskParallelScheduler(maxParallelTaskCount);
                    }
                    schedulers.Add(key, manager);
                }
                return manager;
            }
        }

        /// <summary>
        /// Gets the Res lock.
        /// </summary>
        /// <returns>The Res lock.</returns>
        /// <param name="key">Key.</param>
        public object GetResLock(AMDeviceResKey key)
        {
            lock (syncObject)
            {
                if (resLocks == null)
                {
                    resLocks = new Dictionary<AMDeviceResKey, object>();
                }
                object lockObject;
                // Each key gets one lock object that lives as long as this device instance. Calls
                // from BeginLockRes take syncObject only while looking up the lock object.
                if (!resLocks.TryGetValue(key, out lockObject))
                {
                    lockObject = new object();
                    resLocks.Add(key, lockObject);
                }
                return lockObject;
            }
        }

        /// <summary>
        /// Begins the lock Res.
        /// </summary>
        /// <param name="keys">Keys.</param>
        public void BeginLockRes(AMDeviceResKey keys)
        {
            {
                // keys is treated as flags: every enum value whose bits are all set in keys is
                // entered, in the order Enum.GetValues returns, so all callers lock in the same
                // order. A zero-valued member, if there is one, matches every call.
                foreach (AMDeviceResKey key in Enum.GetValues(typeof(AMDeviceResKey)))
                {
                    if ((keys & key) == key)
                    {
                        Monitor.Enter(GetResLock(key));
                    }
                }
            }
        }

        /// <summary>
        /// Ends the lock Res.
        /// </summary>
        /// <param name="keys">Keys.</param>
        public void EndLockRes(AMDeviceResKey keys)
        {
            lock (syncObject)
            {
                // Walks the same values in the same order as BeginLockRes; the calling thread must
                // be the one that entered each lock.
                foreach (AMDeviceResKey key in Enum.GetValues(typeof(AMDeviceResKey)))
                {
                    if ((keys & key) == key)
                    {
                        Monitor.Exit(GetResLock(key));
                    }
                }
            }
        }

        /// <summary>
        /// 判断是否打开的查找我的iPhone
        /// </summary>
        /// <value><c>true</c> if find my I phone; otherwise, <c>false</c>.</value>
        public bool FindMyiPhone
        {
            get
            {
                using (Session session = this.NewSession)
                {
                    // A session that did not start, or a missing value, reports false.
                    if (session.Started)
                    {
                        object value = session.GetValue("com.apple.fmip", "IsAssociated");
                        if (value != null)
                        {
                            // Convert.ToBoolean accepts bool, numeric or string values from the
                            // device.
                            return Convert.ToBoolean(value);
                        }
                    }
                }
                return false;
            }
        }

        public bool HasAtcBackDoor
        {
            get
            {
                // While the version is unread (0.0), this also returns true.
                return this.OSVersion < new Version(8, 4, 1);
            }
        }

        public bool BackupWillEncrypt
        {
            get
            {
                bool ret = false;
                using (Session session = this.NewSession)
                {
                    // A session that did not start, or a value that is not a bool, gives false;
                    // the same holds for PasswordProtected below.
                    if (session.Started)
                    {
                        object value = session.GetValue("com.apple.mobile.backup", "WillEncrypt");
                        if (value is bool)
                        {
                            ret = (bool)value;
                        }
                    }
                }
                return ret;
            }
        }

        public bool PasswordProtected
        {
            get
            {
                bool ret = false;
                using (Session session = this.NewSession)
                {
                    if (session.Started)
                    {
                        object value = session.GetValue(string.Empty, "PasswordProtected");
                        if (value is bool)
                        {
                            ret = (bool)value;
                        }
                    }
                }
                return ret;
            }
        }

        [Obsolete("判断不准确")]
        public bool HasSyncService(string module)
        {
            using (Session session = this.NewSession)
            {
                NSDictionary dict = session.GetDictValue("com.apple.mobile.data_sync");
                if (dict != null)
                {
                    // A data-sync source counts as present when the domain has an array under
                    // "<module>/Sources".
                    NSArray anArray = dict.TryGetValue(string.Format("{0}/Sources", module), (NSArray)null);
                    return anArray != null;
                }
                return false;
            }
        }

        #endregion

        #region 属性

        /// <summary>
        /// 设备句柄
        /// </summary>
        /// <value>The handle.</value>
        public IntPtr Handle
        {
            get
            {
                return handle;
            }
            internal set
            {
                // Assigning the current value is a no-op. Otherwise the old reference is released
                // before the new one is retained; both native return codes are ignored.
                if (value != handle)
                {
                    if (handle != IntPtr.Zero)
                    {
                        int ret = AppleMobileDevice.AMDeviceRelease(handle);
                        handle = IntPtr.Zero;
                    }
                    handle = value;
                    if (handle != IntPtr.Zero)
                    {
                        int ret = AppleMobileDevice.AMDeviceRetain(handle);
                    }
                }
            }
        }
        /// <summary>
        /// 获取同步对象
        /// </summary>
        /// <value>The sync root.</value>
        public object SyncRoot
        {
            get { return syncObject; }
        }

        /// <summary>
        /// 是否设备可用
        /// </summary>
        /// <value><c>true</c> if this instance is arrived; otherwise, <c>false</c>.</value>
        public bool IsArrived
        {
            get { return isArrived; }
        }

        /// <summary>
        /// 是否正在释放
        /// </summary>
        /// <value><c>true</c> if this instance is disposing; otherwise, <c>false</c>.</value>
        public bool IsDisposing
        {
            get { return isDisposing; }
        }

        /// <summary>
        /// 是否设备是否已经断开(不代表 AMDevice 被释放)
        /// </summary>
        /// <value><c>true</c> if this instance is detached; otherwise, <c>false</c>.</value>
        public bool IsDetached
        {
            // A device that arrived again after leaving is not reported as detached, even though
            // isDetached is only cleared by SetArrived.
            get { return isDetached && !isArrived; }
        }

        /// <summary>
        /// 是否已连接
        /// </summary>
        /// <value><c>true</c> if this instance connected; otherwise, <c>false</c>.</value>
        public bool Connected
        {
            get { return isConnected; }
        }

        /// <summary>
        /// 判断是否支持 AirTraff
        /// </summary>
        public bool SupportAirTraff
        {
            get
            {
                // The result is cached only when the device returned a bool. If the session did
                // not start, the earlier cached value is returned unchanged.
                if (!supportAirTrafficLoaded)
                {
                    // 使用AMDevice.connection获取属性会使Gettting this error: AMDeviceGetConnectionID _AMDSetErrorString returned 3892314124
                    using (Session session = NewSession)
                    {
                        if (session.Started)
                        {
                            supportAirTraffic = false;
                            object value = session.GetValue("com.apple.mobile.iTunes", "SupportsAirTraffic");
                            if (value is bool)
                            {
                                supportAirTraffic = (bool)value;
                                supportAirTrafficLoaded = true;
                            }
                        }
                    }
                }
                return supportAirTraffic;
            }
        }

        internal Session NewSession
        {
            get
            {
                // Every call makes a new Session and records it as currentSession; the caller owns
                // it and disposes it with using.
                lock (syncObject)
                {
                    Session session = new Session(this);
                    currentSession = session;
                    return session;
                }
            }
        }

        internal Session CurrentSession
        {
            get { return currentSession; }
        }

        public AFCFileService FileService
        {
            get
            {
                // The field is read once into a local. A started service is returned as is, and a
                // stopped one is restarted (its result ignored) and returned.
                AFCFileService tempService = fileSystem;
                if (tempService != null)
                {
                    if (tempService.Started)
                    {
                        return tempService;
                    }
                }
                if (tempService != null)
                {
                    if (!tempService.Started)
                    {
                        tempService.Start();
                        return tempService;
                    }
                }

                lock (syncObject)
                {
                    if (tempService == null)
                    {
                        // Created and stored only when there was no service at all; the result of
                        // its first Start is not checked.
                        tempService = new AFCFileService(this);
                        bool val = tempService.Start();
                        fileSystem = tempService;
                    }
                }
                return tempService;
            }
        }

        /// <summary>
        /// What the device tells about itself (created on first use).
        /// </summary>
        public AMDeviceInfo Info
        {
            get
            {
                lock (syncObject)
                {
                    // Created once and then reused for the lifetime of this device object.
                    if (info == null)
                    {
                        info = new AMDeviceInfo(this);
                    }
                    return info;
                }
            }
        }

        /// <summary>
        /// The device id services are opened with (the UDID).
        /// </summary>
        public string Id
        {
            get { return udid; }
        }

        /// <summary>
        /// Connects, pairs when needed and starts a lockdown session; the result says why a
        /// session could not start (for example a locked or untrusted device). StopSession ends it.
        /// </summary>
        public LockdownErrorCode StartSession()
        {
            lock (sessionSyncObject)
            {
                // An already started session returns Success without checking the device again.
                if (sessionStarted)
                {
                    return LockdownErrorCode.Success;
                }
                if (!Connect())
                {
                    return LockdownErrorCode.SessionInvalid;
                }
                int ret = AppleMobileDevice.AMDeviceStartSession(handle);
                // The pairing fallback is tried only when the start failed and the device is not
                // paired; a paired device returns the native code directly.
                if (ret != 0 && !IsPaired())
                {
                    // Each start pairs as the first one of the arrival does, so a phone that was
                    // locked on an earlier start is paired once it is unlocked.
                    beginPaired = false;
                    AppleMobileDevice.ErrorCodes pair = PairWithError();
                    if (pair != AppleMobileDevice.ErrorCodes.Success)
                    {
                        // The pairing error is passed on by its numeric value as a lockdown code.
                        return (LockdownErrorCode)unchecked((int)pair);
                    }
                    ret = AppleMobileDevice.AMDeviceStartSession(handle);
                }
                sessionStarted = ret == 0;
                return (LockdownErrorCode)ret;
            }
        }

        public void StopSession()
        {
            lock (sessionSyncObject)
            {
                // The flag is cleared even when the device is gone; the native stop is sent only
                // while connected with a live handle.
                if (sessionStarted)
                {
                    sessionStarted = false;
                    if (isConnected && handle != IntPtr.Zero)
                    {
                        AppleMobileDevice.AMDeviceStopSession(handle);
                    }
                }
            }
        }

        /// <summary>
        /// The values of one lockdown domain, read in a session of their own; null when there are
        /// none.
        /// </summary>
        public NSDictionary GetDictValueWithSession(string domain)
        {
            using (Session session = NewSession)
            {
                // The session is disposed right after the read, so the dictionary is the only
                // result kept.
                return session.GetDictValue(domain);
            }
        }

        /// <summary>
        /// Where a file with this backup file id sits inside a backup folder of this device: from
        /// iOS 10 on under a folder named by the id's first two characters, before that directly.
        /// </summary>
        public string GetBackupFilePath(string fileId)
        {
            // For example, on iOS 10 the id "3d0d7e5fb2ce288813306e4d4636395e047a3d28" maps to
            // "3d" joined with the id by the platform separator. Ids of two characters or fewer
            // stay flat.
            if (OSVersion.Major >= 10 && fileId.Length > 2)
            {
                return Path.Combine(fileId.Substring(0, 2), fileId);
            }
            return fileId;
        }

        /// <summary>
        /// Where the backup copy of a domain's file (relative path) sits inside a backup folder.
        /// </summary>
        public string GetBackupFilePath(string domain, string relativePath)
        {
            // The domain and relative path are first turned into the backup file id, then placed
            // by the same version rule.
            return GetBackupFilePath(BackupService.GetBackupFileId(domain, relativePath));
        }

        public string GetFullBackupFilePath(string backupPath, string fileId)
        {
            // Joins the backup folder root with the version-dependent relative location.
            return Path.Combine(backupPath, GetBackupFilePath(fileId));
        }

        public string GetFullBackupFilePath(string backupPath, string domain, string relativePath)
        {
            return Path.Combine(backupPath, GetBackupFilePath(domain, relativePath));
        }

        public AirTraff AirTraff
        {
            get
            {
                lock (syncObject)
                {
                    // SupportAirTraff may open a session here, and NewSession takes syncObject
                    // again; Monitor reentrancy lets that happen while this lock is held.
                    if (this.SupportAirTraff)
                    {
                        if (airTraff == null)
                        {
                            airTraff = new AirTraff(this);
                        }
                        return airTraff;
                    }
                    // Thrown whenever the device does not report AirTraffic support, including
                    // when the query could not run.
                    throw new NotSupportedException("Not support AirTraff");
                }
            }
        }

        #endregion
    }
}
