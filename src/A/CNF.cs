/*
 * Wraps a WYE device as an LMH connection. It subscribes to the device's notifications, and its
 * OnTaskNotify handler uses pause events to synchronise the session and start the music and
 * storage loads. Most module properties build their object on the first read, pass this connection
 * to it and cache it in a field. Those modules reach the device only through DeviceSession and
 * ServiceClient, which read device.DE on every access. Dispose releases the session, the IHF
 * service and the disposable modules, and may remove the session's local folder.
 */
using System;
using System.Drawing;
using System.IO;
using ZALRELIN.Device;
using IOSHelper;
using IM;
using Multimedia;
using ZALRELIN;

namespace A
{
    /// <summary>
    /// Every lazily created module gets this instance as its only constructor argument, so the
    /// modules share this one device and session.
    /// </summary>
    class CNF : LMH, IDisposable
    {
        public CNF (WYE device)
        {
            this.device = device;
            device.PD -= new EventHandler(OnDeviceEvent);
            // Attaches the two handlers to the device; pause handling in OnTaskNotify only runs
            // through this subscription.
            device.PD += new EventHandler(OnDeviceEvent);
            device.RD -= new HZD(OnTaskNotify);
            device.RD += new HZD(OnTaskNotify);
            // deviceInfo is built at once, unlike the other modules, and is returned by both the
            // public NC and the explicit LMH.NC.
            deviceInfo = new UMF(this, device.ZD);
        }
        ~CNF ()
        {
            // The finalizer path passes false, so neither the session nor any module is touched
            // here; only Dispose() releases them.
            Dispose(false);
        }
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// With disposing true, this disposes the session and calls aat on the IHF service if one
        /// was created. It then disposes each of the six module fields it checks, skipping any that
        /// were never created, and replaces each with the value from its matching helper (FWF.I,
        /// GWF.I and so on).
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (disposing )
            {
                YEB session = this.device.DE;
                if (session != null)
                {
                    session.Dispose();
                }
                if (ihfService != null)
                {
                    ihfService.aat();
                }
                if (tcfModule != null)
                {
                    tcfModule.Dispose();
                    tcfModule = FWF.I;
                }
                if (kmfModule != null)
                {
                    kmfModule.Dispose();
                    kmfModule = GWF.I;
                }
                if (pkfModule != null)
                {
                    pkfModule.Dispose();
                    pkfModule = HWF.I;
                }
                if (ahfModule != null)
                {
                    ahfModule.Dispose();
                    ahfModule = IWF.I;
                }
                if (ikfModule != null)
                {
                    ikfModule.Dispose();
                    ikfModule = JWF.I;
                }
                if (dkfModule != null)
                {
                    dkfModule.Dispose();
                    dkfModule = KWF.I;
                }
                if (session != null)
                {
                    session.Dispose();
                }
                if (session != null && this.device.ZD.TU == VFE.Disconnect)
                {
                    DeleteDirectory(Path.Combine(BKF.I, session.I));
                }
            }
        }
        /// <summary>
        /// Recursively deletes the directory if it exists. A null or empty path does nothing, and
        /// any exception goes to OUK.Z with a tag instead of reaching the caller.
        /// </summary>
        private void DeleteDirectory(string path)
        {
            if (!string.IsNullOrEmpty(path))
            {
                try
                {
                    DirectoryInfo directory = new DirectoryInfo(path);
                    if (directory.Exists)
                    {
                        directory.Delete(true);
                    }
                }
                catch (Exception ex)
                {
                    OUK.Z("IOSDevice.IOSConnection", ex);
                }
            }
        }
        /// <summary>
        /// Only CZD.CZE_TaskPause notifications are handled. A task whose QB is already true, or a
        /// session that is absent or has Z false, leaves the event as it came in.
        /// </summary>
        public void OnTaskNotify(object sender, IZD e)
        {
            if (e.I != CZD.CZE_TaskPause)
            {
                return;
            }
            WMK task = e.I;
            YEB session = this.device.DE;
            if (!task.QB)
            {
                if (session != null && session.Z)
                {
                    int attempt = 0;
                    // Runs at most two attempts, and stops early once the task's QB is true or
                    // after a successful continue. Example: BB returns an error that is not in
                    // either list below, so AB runs, attempt becomes 1, and BB is tried once more.
                    while (attempt < 2 && !task.QB)
                    {
                        task.CE("Synchronizing data", TNK.Percent60);
                        // The step text and the TNK.Percent60 level are set before each BB call,
                        // so they show on every attempt.
                        XDB result = session.BB();
                        if (result == XDB.Success)
                        {
                            task.DE(20, .1);
                            task.CE("Preparing Music Data", TNK.Percent100);
                            // The storage task is started, and the pause turned into a continue,
                            // only when KE returns true for the task from deviceInfo.GZ. If KE
                            // returns false the loop moves on to the next attempt without changing
                            // the event.
                            if (task.KE(deviceInfo.GZ(null, DOF.I), "Preparing Music Data", TNK.Percent100, .5))
                            {
                                // YB is cast to QJK to reach KB; ENF, the type YB creates,
                                // implements QJK.
                                MMK syncTask = ((QJK)YB).KB(null, DOF.I);
                                task.EE(syncTask, 1000, "Preparing Music Data", TNK.Percent100, string.Empty, .3);
                                e.I = ZYD.CZE_TaskContinue;
                                break;
                            }
                        }
                        else
                        {
                            // AB is called on the session after every failed BB, before the result
                            // is classified. Pairing-record, key, compatibility and host-id errors
                            // mark the event cancel, while backup, system and password errors mark
                            // it stop.
                            session.AB();
                            if (result == XDB.InvalidConnectKey || result == XDB.InvalidCompatibility || result == XDB.InvalidPairRecord || result == XDB.InvalidHostId)
                            {
                                e.I = ZYD.CZE_TaskCancel;
                            }
                            else if (result == XDB.NeedRestoreBackup || result == XDB.InvalidSystem || result == XDB.PasswordProtected)
                            {
                                e.I = ZYD.CZE_TaskStop;
                            }
                        }
                        attempt++;
                    }
                }
            }
        }
        private void OnDeviceEvent(object sender, System.EventArgs e)
        {
        }
        /// <summary>
        /// Reads device.DE on every access instead of caching it, so it follows the device's
        /// current session and may be null.
        /// </summary>
        internal YEB DeviceSession
        {
            get
            {
                return device.DE;
            }
        }
        internal bool IsSessionConnected
        {
            get
            {
                return DeviceSession != null && DeviceSession.Z;
            }
        }
        /// <summary>
        /// Returns DeviceSession.I only while IsSessionConnected holds, otherwise null;
        /// ENF.LoadStorageInfo returns false when this gives null.
        /// </summary>
        internal TFB ServiceClient
        {
            get
            {
                if (IsSessionConnected)
                {
                    return DeviceSession.I;
                }
                return null;
            }
        }
        public RYD AC
        {
            get
            {
                return device;
            }
        }
        /// <summary>
        /// WB, CB and JB are not provided by this connection and throw NotSupportedException on
        /// every call.
        /// </summary>
        public GIH WB
        {
            get
            {
                throw new NotSupportedException();
            }
        }
        public Bitmap CB()
        {
            throw new NotSupportedException();
        }
        /// <summary>
        /// Created once, from the session current at the first read; later session changes are not
        /// passed to the cached service.
        /// </summary>
        public IHF PC
        {
            get
            {
                if (ihfService == null)
                {
                    ihfService = new IHF(DeviceSession);
                }
                return ihfService;
            }
        }
        public bool AB
        {
            get
            {
                return true;
            }
        }
        public UMF NC
        {
            get
            {
                return deviceInfo;
            }
        }
        HIH LMH.NC
        {
            get
            {
                return deviceInfo;
            }
        }
        /// <summary>
        /// Starts from AGN_CAP_WRITABLE_DIR_TREE_CREATION and adds CAP_POSITIONABLE_FILE only when
        /// device.BD is true and ZD.NU.Major is at least 8. For example, Major 7 yields only the
        /// first flag.
        /// </summary>
        public NMH GB
        {
            get
            {
                NMH capabilities = NMH.AGN_CAP_WRITABLE_DIR_TREE_CREATION;
                if (device.BD)
                {
                    if (device.ZD.NU.Major >= 8)
                    {
                        capabilities |= NMH.CAP_POSITIONABLE_FILE;
                    }
                }
                return capabilities;
            }
        }
        public GOH JB
        {
            get
            {
                throw new NotSupportedException();
            }
        }
        /// <summary>
        /// Explicit LMH members forward to the public property, so both views share one cached
        /// module instance.
        /// </summary>
        BPH LMH.XB
        {
            get
            {
                return XB;
            }
        }
        public SMF XB
        {
            get
            {
                if (smfModule == null)
                {
                    smfModule = new SMF(this);
                }
                return smfModule;
            }
        }
        /// <summary>
        /// Storage info object built on first read; OnTaskNotify starts its load through KB.
        /// </summary>
        public EPH YB
        {
            get
            {
                if (storageInfo == null)
                {
                    storageInfo = new ENF(this);
                }
                return storageInfo;
            }
        }
        public ZMF MC
        {
            get
            {
                if (fileSystem == null)
                {
                    fileSystem = new ZMF(this);
                }
                return fileSystem;
            }
        }
        HMH LMH.MC
        {
            get
            {
                return MC;
            }
        }
        public TCF ZB
        {
            get
            {
                if (tcfModule == null)
                {
                    tcfModule = new TCF(this);
                }
                return tcfModule;
            }
        }
        VKH LMH.ZB
        {
            get
            {
                return ZB;
            }
        }
        public KMF NB
        {
            get
            {
                if (kmfModule == null)
                {
                    kmfModule = new KMF(this);
                }
                return kmfModule;
            }
        }
        JOH LMH.NB
        {
            get
            {
                return NB;
            }
        }
        public PKF OB
        {
            get
            {
                if (pkfModule == null)
                {
                    pkfModule = new PKF(this);
                }
                return pkfModule;
            }
        }
        AOH LMH.OB
        {
            get
            {
                return OB;
            }
        }
        public HJH RB
        {
            get
            {
                if (ahfModule == null)
                {
                    ahfModule = new AHF(this);
                }
                return ahfModule;
            }
        }
        public VNH PB
        {
            get
            {
                if (ikfModule == null)
                {
                    ikfModule = new IKF(this);
                }
                return ikfModule;
            }
        }
        public QNH QB
        {
            get
            {
                if (dkfModule == null)
                {
                    dkfModule = new DKF(this);
                }
                return dkfModule;
            }
        }
        public RJH LB
        {
            get
            {
                if (ebfModule == null)
                {
                    ebfModule = new EBF(this);
                }
                return ebfModule;
            }
        }
        public NKH TB
        {
            get
            {
                if (lcfModule == null)
                {
                    lcfModule = new LCF(this);
                }
                return lcfModule;
            }
        }
        public CKH SB
        {
            get
            {
                if (obfModule == null)
                {
                    obfModule = new OBF(this);
                }
                return obfModule;
            }
        }

        /// <summary>
        /// Each module field below stays null until its property is first read.
        /// </summary>
        private WYE device;
        private UMF deviceInfo;
        private SMF smfModule;
        private ENF storageInfo;
        private ZMF fileSystem;
        private TCF tcfModule;
        private KMF kmfModule;
        private PKF pkfModule;
        private AHF ahfModule;
        private IKF ikfModule;
        private DKF dkfModule;
        private OBF obfModule;
        private LCF lcfModule;
        private EBF ebfModule;
        private IHF ihfService;
        internal readonly TMK xy = new KNK();
    }
}
