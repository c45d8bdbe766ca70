/*
 * Wraps a native device handle and exposes its identity, OS version and per-device services,
 * opening a native session around each device query. Reload reads the device structure and its id
 * structure from the handle and, if the object was already connected and paired, reconnects,
 * re-pairs and refreshes the cached info. Identity properties are filled lazily by LoadInfo, which
 * takes SyncRoot, starts a session, copies the value dictionary for the empty domain and ends the
 * session in a finally block. Database and service objects are created on first access, chosen by
 * OS major version where the classes differ, and are disposed together with the session end in
 * Dispose. Native calls are treated as successful when they return 0, and StartSession retries
 * once after reconnecting and pairing.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using ZALRELIN.Serialization;
using System.Threading;
using System.IO;
using A;
using ZALRELIN.Device.IOS.COM;

namespace ZALRELIN.Device.IOS.SmartPhone
{
    public class SmartDevice : IDevice, IDisposable
    {
        /// <summary>
        /// Native handle set by Reload; it is passed to the AMDSessionCom calls below and exposed
        /// as Handle.
        /// </summary>
        private IntPtr _ptDevice;
        public AMDDevice amdDevice;
        private AMDeviceID _atID;
        private bool _connected;
        private bool _paired;
        private bool _disposed;
        private SmartFileSystem _fileSystem;
        private IPhotoDB _photoDB;
        private IMediaDB _mediaDB;
        private ISMSDB _smsDB;
        private AirTraff _airTraff;
        private Version _osVersion;
        private bool _jailbreaked;
        /// <summary>
        /// Guards the one-time probe in Jailbreaked; Reload does not reset it, so the result is
        /// cached for the object's lifetime.
        /// </summary>
        private bool _jailbreakChecked;
        private FileRelayService _fileRelayService;
        private string _deviceWiaKey;
        private string _udid = string.Empty;
        private string _serialNumber = string.Empty;
        private string _deviceClass = string.Empty;
        private string _productType = string.Empty;
        private string _deviceName = string.Empty;
        private string _builtVersion = string.Empty;
        private string _imei = string.Empty;
        /// <summary>
        /// Lock shared by LoadInfo, FileSystem, HasSyncService and the BeginCopyValue/EndCopyValue
        /// pair, so their session-bracketed work does not interleave.
        /// </summary>
        private object _syncRoot = new object();

        /// <summary>
        /// Internal, so instances are created from a handle within this assembly; a zero handle
        /// throws ArgumentNullException through Reload.
        /// </summary>
        internal SmartDevice(IntPtr deviceHandle)
        {
            Reload(deviceHandle);
        }

        #region IDevice Members

        public string DeviceClass
        {
            get 
            {
                // An empty string means the value has not been loaded yet; if the device reports
                // no value, every access calls LoadInfo again.
                if (string.IsNullOrEmpty(_deviceClass))
                {
                    LoadInfo();
                }
                return _deviceClass;
            }
        }

        public string ProductType
        {
            get 
            {
                if (string.IsNullOrEmpty(_productType))
                {
                    LoadInfo();
                }
                return _productType;
            }
        }

        public string Product
        {
            get 
            {
                string prd = String.Empty;
                string p = ProductType;
                // Each digit found overwrites prd, and the final character is never scanned;
                // without a digit before it, the result is String.Empty.
                for (int i = 0; i < p.Length - 1; i++)
                {
                    if (Char.IsNumber(p[i]))
                    {
                        prd = p.Substring(0, i);
                    }
                }
                return prd;
            }
        }

        public int ProductMajor
        {
            get 
            {
                int value = 0;
                string p = ProductType;
                // Each digit scanned re-parses from that position and the last parse wins; for
                // "iPad2,1" the digit at index 4 yields "2" and "1", so the major is 2. Without a
                // comma after a digit, 0 is returned.
                for (int i = 0; i < p.Length - 1; i++)
                {
                    if (Char.IsNumber(p[i]))
                    {
                        string[] vls = p.Substring(i).Split(',');
                        if (vls.Length >= 2)
                        {
                            int.TryParse(vls[0], out value);
                        }
                    }
                }
                return value;
            }
        }

        public int ProductMinor
        {
            get
            {
                int value = 0;
                string p = ProductType;
                // Same scan as ProductMajor but takes the part after the first comma; "iPad2,1"
                // gives 1, and a failed TryParse resets value to 0.
                for (int i = 0; i < p.Length - 1; i++)
                {
                    if (Char.IsNumber(p[i]))
                    {
                        string[] vls = p.Substring(i).Split(',');
                        if (vls.Length >= 2)
                        {
                            int.TryParse(vls[1], out value);
                        }
                    }
                }
                return value;
            }
        }

        public string UDID
        {
            get 
            {
                if (string.IsNullOrEmpty(_udid))
                {
                    LoadInfo();
                }
                return _udid;
            }
        }

        public string SerialNumber
        {
            get 
            {
                if (string.IsNullOrEmpty(_serialNumber))
                {
                    LoadInfo();
                }
                return _serialNumber;
            }
        }

        public Version OSVersion
        {
            get 
            {
                // Stays null when ProductVersion is missing or unparseable, and then LoadInfo runs
                // again on the next access.
                if (_osVersion == null)
                {
                    LoadInfo();
                }
                return _osVersion;
            }
        }

        public bool Jailbreaked
        {
            get 
            {
                if (!_jailbreakChecked)
                {
                    using (Service service = new Service(Handle))
                    {                        
                        // Because of short-circuit evaluation, the afc2 service is tried only once
                        // a session has opened. A failed session or a failed service creation both
                        // cache false.
                        if (StartSession() && service.Create("com.apple.afc2"))
                        {
                            _jailbreaked = true;
                        }
                        else
                        {
                            _jailbreaked = false;
                        }
                    }
                    _jailbreakChecked = true;
                }
                return _jailbreaked;                
            }
        }

        public string WiaDriverKey
        {
            get
            {
                return _deviceWiaKey;
            }
            set
            {
                _deviceWiaKey = value;
            }
        }

        #endregion

        #region ISmartDevice Members

        public IntPtr Handle
        {
            get 
            {
                return _ptDevice;
            }
        }

        public IFileSystem FileSystem
        {
            get 
            {
                // The lock makes concurrent first accesses share a single SmartFileSystem; the
                // other lazy properties below take no lock.
                lock (this.SyncRoot)
                {
                    if (_fileSystem == null)
                    {
                        _fileSystem = new SmartFileSystem(this);
                    }
                    return _fileSystem;
                }
            }
        }

        public IPhotoDB PhotoDB
        {
            get 
            {
                if (_photoDB == null)
                {
                    // Major 5 and above get PhotoDB3 and exactly 4 gets PhotoDB2. Below 4, for
                    // example 3.1.3, null is returned and nothing is cached, so every access
                    // checks again.
                    if (OSVersion.Major >= 5)
                    {
                        _photoDB = new PhotoDB3(this);
                    }
                    else if (OSVersion.Major == 4)
                    {
                        _photoDB = new PhotoDB2(this);
                    }
                    else 
                    {
                        return null;
                    }
                }
                return _photoDB;
            }
        }

        public IMediaDB MediaDB
        {
            get 
            {
                if (_mediaDB == null)
                {
                    // Every major below 5 gets MediaDB2, including the versions below 4 for which
                    // PhotoDB returns null.
                    if (OSVersion.Major >= 5)
                    {
                        _mediaDB = new MediaDB4(this);
                    }
                    else
                    {
                        _mediaDB = new MediaDB2(this);
                    }
                }
                return _mediaDB;
            }
        }

        public ISMSDB SMSDB
        {
            get 
            {
                if (_smsDB == null)
                {
                    _smsDB = new SMSDB3(this);
                }
                return _smsDB;
            }
        }

        public IContactDB ContactDB
        {
            get
            {
                // No contact database is offered for this device, so callers receive null.
                return null;
            }
        }

        public NSDictionary DataStatistics
        {
            get 
            {
                // Fires RequestDataSourceName on the thread pool without waiting for it, so the
                // relay request runs alongside the metrics exchange below.
                bool queued = ThreadPool.QueueUserWorkItem(new WaitCallback(RequestDataSourceName));
                AirTraff traff= AirTraff;
                if (traff!=null)
                {
                    // Locking the AirTraff's own SyncRoot serializes callers, so only one
                    // start/register/send/wait cycle runs at a time on that instance.
                    lock (traff.SyncRoot)
                    {
                        if (!traff.IsStart)
                        {
                            traff.Start();
                        }
                        if (traff.IsStart)
                        {
                            // The wait is registered before the request is sent and removed after
                            // WaitOne returns; its Command is returned whatever WaitOne reported.
                            AssetMetricsWait wait = new AssetMetricsWait();
                            traff.RegisterWait(wait);
                            bool ret = traff.SendAssetMetricsRequest();
                            bool result = wait.WaitOne();
                            traff.UnRegisterWait(wait);
                            return wait.Command;
                        }
                    }
                }                
                // Reached when AirTraff is null or is still not started after Start().
                throw new AppleInterfaceException("AirTraff Service");
            }
        }

        public AirTraff AirTraff
        {
            get 
            {
                if (_airTraff == null)
                {
                    // An AppleInterfaceException from creating the file system is logged and
                    // leaves _airTraff null, so the next access tries again; other exception types
                    // propagate.
                    IFileSystem fs = null;
                    try
                    {
                        fs = FileSystem;
                    }
                    catch (AppleInterfaceException ex) 
                    {
                        Loger.WriteLine(string.Format("AirTraff Create FileSystem Create null {0}", ex.StackTrace), LogerLevel.Error);
                    }
                    if (fs != null)
                    {
                        // Reading FileSystem again returns the instance cached by the first read.
                        _airTraff = new AirTraff(FileSystem, UDID);                    
                    }
                }
                return _airTraff;
            }
        }

        public object SyncRoot
        {
            get 
            {
                return _syncRoot;
            }
        }

        public string BuiltVersion
        {
            get 
            {
                if (string.IsNullOrEmpty(_builtVersion))
                {
                    LoadInfo();
                }
                return _builtVersion;
            }
        }

        public string IMEI
        {
            get 
            {
                if (string.IsNullOrEmpty(_imei))
                {
                    LoadInfo();
                }
                return _imei;
            }
        }

        public string DeviceName
        {
            get
            {
                return _deviceName;
            }
            set 
            {
                // Writes to the empty domain; the cached name changes only when the native set
                // call returns 0.
                if (SetPropertyValue(string.Empty, "DeviceName", value))
                {
                    _deviceName = value;
                }
            }
        }

        public FileRelayService FileRelayService
        {
            get 
            {
                if (_fileRelayService == null)
                {
                    _fileRelayService = new FileRelayService(this);
                }
                return _fileRelayService;
            }
        }

        public Capacitabilities Capacitabilities
        {
            get 
            {
                return Capacitabilities.Backup | Capacitabilities.FileRelay | Capacitabilities.Sync;
            }
        }

		public string TempDir {
			// Reading this creates FileRelayService on first access.
			get { return this.FileRelayService.TempDir ; }
		}
        #endregion

        #region animethod

        protected virtual void Dispose(bool disposing)
        {
            // _disposed is set first so repeated Dispose calls do nothing. The finalizer path
            // passes false and releases nothing, the session included.
            if (disposing && !_disposed)
            {
                _disposed = true;
                if (_fileSystem != null)
                {
                    _fileSystem.Dispose();
                }
                if (_photoDB != null)
                {
                    _photoDB.Dispose();
                }
                if (_mediaDB != null)
                {
                    _mediaDB.Dispose();
                }
                if (_smsDB != null)
                {
                    _smsDB.Dispose();
                }
                if (_airTraff != null)
                {
                    _airTraff.Dispose();
                }
                // The session is stopped after the dependent objects have been disposed.
                EndSession();
            }
        }

        #endregion

        #region IDisposable Members
        ~SmartDevice()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
        }

        #endregion

        public void Reload(IntPtr deviceHandle)
        {
            if (deviceHandle == IntPtr.Zero)
            {
                throw new ArgumentNullException("Device Handle");
            }
            _ptDevice = deviceHandle;
            // Both structures are copied out of native memory, so later changes behind the handle
            // are seen only when Reload runs again.
            amdDevice = (AMDDevice)Marshal.PtrToStructure(deviceHandle, typeof(AMDDevice));
            _atID = (AMDeviceID)Marshal.PtrToStructure(amdDevice.device_id, typeof(AMDeviceID));
            // Only a device that was both connected and paired is reconnected here; otherwise the
            // new handle is stored and connecting is left to StartSession or WaitPaired.
            // DisConnect always returns false, so its result carries no information.
            if (_connected && _paired)
            {
                bool ret = DisConnect();
                
                if (Connect())
                {
                    if (Pair())
                    {
                        LoadInfo();
                        this.FileSystemReload();
                    }
                }
            }
        }

        public void FileSystemReload()
        {
            // Does nothing until FileSystem has been read once.
            if (_fileSystem != null)
            {
                _fileSystem.Reload(this);
            }

        }

        public bool Connect()
        {
            // The disconnect is issued unconditionally and its result ignored, so Connect also
            // serves as a reconnect.
            AMDSessionCom.AMDeviceDisconnect(_ptDevice);
            int ret = AMDSessionCom.AMDeviceConnect(_ptDevice);
            _connected = ret == 0;
            if (!_connected)
            {
                Loger.WriteLine(string.Format("Device Connect Error, ErrorCode:{0}", ret), LogerLevel.Error);
            }
            return ret == 0;
        }

        public bool DisConnect()
        {
            // The flags are cleared before the native call, so the object reads as disconnected
            // even if that call fails.
            _paired = false;
            _connected = false;
            int ret = AMDSessionCom.AMDeviceDisconnect(_ptDevice);
            if (ret != 0)
            {
                Loger.WriteLine(string.Format("Device DisConnect Error, ErrorCode:{0}", ret), LogerLevel.Error);
            }
            return _connected;
        }

        public bool Pair()
        {
            // A cached pairing skips the native calls. Validation is tried first and a fresh pair
            // only when it fails, and the flag comes from AMDeviceIsPaired returning 1, not from
            // the pair call alone.
            if (!_paired)
            {
                int ret = AMDSessionCom.AMDeviceValidatePairing(_ptDevice);
                if (ret != 0)
                {
                    ret = AMDSessionCom.AMDevicePair(_ptDevice);
                }
                if (ret == 0)
                {
                    _paired = AMDSessionCom.AMDeviceIsPaired(_ptDevice) == 1;
                }               
            }
            return _paired;
        }

        public bool WaitPaired(AsyncTask task, int timeout)
        {
            bool ret = false;
            if (!_connected)
            {
                this.Connect();
            }
            if (_connected)
            {
                ret = Pair();
                // Polls every 100 ms until paired or until the task is cancelled. Since start is
                // never reset, once 3000 ms have passed every iteration also reconnects and calls
                // Pair, and each iteration retries AMDevicePair directly.
                int start = Environment.TickCount;
                while (!ret && !task.IsCancelled)
                {
                    Thread.Sleep(100);
                    if (Environment.TickCount - start > 3000)
                    {
                        this.Connect();
                        ret = Pair();
                        if (ret)
                        {
                            break;
                        }
                    }
                    ret = AMDSessionCom.AMDevicePair(_ptDevice) == 0;
                }
                // The final result overwrites _paired, so a direct AMDevicePair success counts as
                // paired without the IsPaired check.
                _paired = ret;
            }
            return ret;
        }

        public bool HasSyncService(string module)
        {
            NSDictionary Marshal = null;
            lock (this.SyncRoot)
            {
                try
                {
                    // The session opens and closes while SyncRoot is held; any failure while
                    // copying is rethrown as a generic Exception with the message "Unknown",
                    // replacing the original exception.
                    StartSession();
                    Marshal = this.CopyValue("com.apple.mobile.data_sync");
                }
                catch
                {
                    throw new Exception("Unknown");
                }
                finally
                {
                    EndSession();
                }
            }
            // A missing sync dictionary throws rather than returning false.
            if (Marshal == null)
            {
                throw new Exception();
            }
            else 
            {
                // True only when the module entry exists, is non-empty, has a Sources key, and
                // Sources is a non-empty array; the casts throw InvalidCastException if the
                // entries have other types.
                if (Marshal.ContainsKey(module))
                {
                    NSDictionary MarshalValue = (NSDictionary)Marshal[module];
                    if (MarshalValue.Count > 0 && MarshalValue.ContainsKey("Sources"))
                    {
                        if (MarshalValue.ContainsKey("Sources"))
                        {
                            NSArray MarshalValue2 = (NSArray)MarshalValue["Sources"];
                            return MarshalValue2.Count > 0;
                        }
                    }
                }
                return false;
            }
        }

        internal bool StartSession()
        {
            bool needStart = false;
            bool needConnect=false;
            int ret = 0;
            // The first attempt uses the existing connection; a nonzero result triggers one
            // Connect and Pair, then a second start.
            ret = AMDSessionCom.AMDeviceStartSession(_ptDevice);
            if (ret != 0)
            {
                needConnect = false;
                if (Connect())
                {
                    if (Pair())
                    {
                        needStart = true;
                        ret = AMDSessionCom.AMDeviceStartSession(_ptDevice);
                        if (ret == 0)
                        {
                            needConnect = true;
                            return ret == 0;
                        }
                    }
                }
            }
            else 
            {
                needConnect = true;
            }
            if (ret != 0)
            {
                // needStart is set only when Connect and Pair succeeded but the second start
                // failed, so that connection is dropped again; callers see only the bool, not the
                // native status.
                if (needStart)
                {
                    int retstop=AMDSessionCom.AMDeviceDisconnect(_ptDevice);
                }
                if(needConnect)
                {
                    AMDSessionCom.AMDeviceStopSession(_ptDevice);
                }
            }
            return ret == 0;
        }

        internal void EndSession()
        {
            AMDSessionCom.AMDeviceStopSession(_ptDevice);
        }

        internal CFType GetValue(string domain, string value)
        {
            // Opens no session itself.
            return AMDSessionCom.AMDeviceCopyValue(_ptDevice, domain, value);            
        }

        public void BeginCopyValue()
        {
            // Enters SyncRoot and starts a session, leaving both open until EndCopyValue. Both
            // calls must come from the same thread, because Monitor.Exit requires the owning
            // thread. The lock is held even when no session opened.
            Monitor.Enter(_syncRoot);
            bool ret= StartSession();
        }

        public void EndCopyValue()
        {
            EndSession();
            Monitor.Exit(this.SyncRoot);
        }

        public NSDictionary CopyValue(string domain)
        {
            // Opens no session; HasSyncService calls it inside its own session.
            return AMDSessionCom.AMDeviceCopyValue(this.Handle, domain);            
        }

        internal bool SetPropertyValue(string domain, string key, string value)
        {
            // The value is wrapped in a CFString, and success is reported only for a native 0.
            return AMDSessionCom.AMDeviceSetValue(_ptDevice, domain, key, new CFString(value)) == 0;
        }

        internal void UnSetPropertyValue()
        {
            
        }

        public void LoadInfo()
        {
            lock (this.SyncRoot)
            {
                try
                {
                    // StartSession's result is not checked: the copy is attempted anyway, and the
                    // finally block stops the session on every path, including the early return on
                    // null.
                    StartSession();
                    // A single dictionary read with an empty domain supplies every identity field
                    // assigned below.
                    NSDictionary marsharl = AMDSessionCom.AMDeviceCopyValue(_ptDevice, string.Empty);
                    if (marsharl == null)
                    {
                        return;
                    }
                    _udid = NSDictionary.TryGetString(marsharl, "UniqueDeviceID");
                    string Version = NSDictionary.TryGetString(marsharl, "ProductVersion");
                    // A ProductVersion that System.Version cannot parse, such as a single
                    // component "7", is logged and leaves _osVersion null.
                    try
                    {
                        if (!string.IsNullOrEmpty(Version))
                        {
                            _osVersion = new Version(Version);
                        }
                    }
                    catch (Exception ex)
                    {
                        Loger.WriteLine(string.Format("SmartDevice parse Version Exception:{0}", ex.StackTrace), LogerLevel.Error);
                        _osVersion = null;
                    }
                    _productType = NSDictionary.TryGetString(marsharl, "ProductType");
                    this._deviceClass = NSDictionary.TryGetString(marsharl, "DeviceClass");
                    this._serialNumber = NSDictionary.TryGetString(marsharl, "SerialNumber");

                }
                finally
                {
                    this.EndSession();
                }
            }
        }

        public IAsyncTask Reboot()
        {
            // Reboot and Shutdown both run Restart on an AsyncTask, and Restart reads the command
            // back from task.AsyncState.
            AsyncTask task = new AsyncTask(false, new AsyncTaskWorkCallback(Restart), null, (int)ZalrelinDeviceCommand.Reboot);
            task.Start();
            return task;
        }

        public IAsyncTask Shutdown()
        {
            AsyncTask task = new AsyncTask(false, new AsyncTaskWorkCallback(Restart), null, (int)ZalrelinDeviceCommand.Shutdown);
            task.Start();
            return task;
        }


        #region WorkFunctions

        bool Restart(AsyncTask task)
        {
            bool ret = false;
            // Returns false when no session opens or when the diagnostics relay service cannot be
            // created.
            if (this.StartSession())
            {
                Service service = new Service(_ptDevice);
                if (service.Create("com.apple.mobile.diagnostics_relay"))
                {
                    NSDictionary cmdVal = new NSDictionary();
                    // Any command other than Reboot sends the Shutdown request.
                    if((int)task.AsyncState==(int)ZalrelinDeviceCommand.Reboot)
                        cmdVal.Add("Request", "Restart");
                    else
                        cmdVal.Add("Request", "Shutdown");
                    // The request dictionary is serialized to XML, converted by
                    // DataConvert.ConvertStrToBytes into bufferSend, and sent in one NetSend whose
                    // result becomes the task result.
                    string restartCmd = cmdVal.SaveToXml();
                    byte[] bufferSend;
                    DataConvert.ConvertStrToBytes(Encoding.UTF8.GetBytes(restartCmd), out bufferSend);
                    ret = service.NetSend(bufferSend);
                }
                // The session ends whether or not the service was created.
                EndSession();
            }
            return ret;
        }

        void RequestDataSourceName(object state)
        {
            // Runs on a thread pool thread without SyncRoot, and the RequestSource result is
            // discarded.
            bool ret = FileRelayService.RequestSource(false);
        }
        #endregion
    }
}
