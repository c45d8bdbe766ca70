namespace A
{
    using System;
    using System.Drawing;
    using System.IO;
    using System.Threading;

    /// <summary>
    /// Each component except the NSV watcher is built with this object; SJV, for one, reads the
    /// session back through it.
    /// </summary>
    internal class OJV : YMP, EMP, IDisposable
    {
        private DDV device;
        private CMV deviceData;
        private bool isOpen;
        private RVV synchronizer;
        private KMV mediaManager;
        private SJV storageInfo;
        private QJV contactManager;
        private KQV messageManager;
        private JMV photoManager;
        private ZIV applicationManager;
        private WSV bookManager;
        private IIV callHistoryManager;
        private OIV rootDirectoryManager;
        private AWV readOnlyRootDirectoryManager;
        private RQV rootFileManager;
        private VWV readOnlyRootFileManager;
        /// <summary>
        /// Built on the first read of ZW from the Connection of that moment and kept afterwards.
        /// </summary>
        private NSV watcher;
        internal readonly TJN zn;

        /// <summary>
        /// Backing delegates for the UL and DW events, copied to a local before invoking.
        /// </summary>
        private EventHandler openedHandler;
        private EventHandler closedHandler;

        /// <summary>
        /// Stores the device, attaches OnDeviceChanged to HQ and OnConnectionStateChanged to GQ
        /// through the LUQ view, removing each handler before adding it. The CMV is built last,
        /// from this object and device.DB.
        /// </summary>
        public OJV(DDV device) : base()
        {
            this.zn = new PAN();
            this.device = device;
            ((LUQ)device).HQ -= new EventHandler(this.OnDeviceChanged);
            ((LUQ)device).HQ += new EventHandler(this.OnDeviceChanged);
            ((LUQ)device).GQ -= new WDB(this.OnConnectionStateChanged);
            ((LUQ)device).GQ += new WDB(this.OnConnectionStateChanged);
            this.deviceData = new CMV(this, device.DB);
        }
        /// <summary>
        /// Calls Dispose(false), which releases nothing because all cleanup sits under the
        /// disposing branch.
        /// </summary>
        ~OJV()
        {
            this.Dispose(false);
        }



        /// <summary>
        /// Runs the full cleanup and suppresses finalization, so the finalizer's pass is skipped.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The connection is read once, so every later step, including the directory path,
                // uses this same reference even if device.BB changes.
                JVL connection = this.device.BB;
                if (connection != null)
                {
                    connection.Dispose();
                }
                NSV currentWatcher = this.watcher;
                if (currentWatcher != null)
                {
                    // acl is called on the watcher, but the watcher field itself is not cleared.
                    currentWatcher.acl();
                }
                if (this.messageManager != null)
                {
                    this.messageManager.Dispose();
                    // Each disposed component is replaced by the value of a matching static I,
                    // such as SFV.I, rather than left in place.
                    this.messageManager = SFV.I;
                }
                if (this.photoManager != null)
                {
                    this.photoManager.Dispose();
                    this.photoManager = XFV.I;
                }
                if (this.applicationManager != null)
                {
                    this.applicationManager.Dispose();
                    this.applicationManager = NFV.I;
                }
                if (this.bookManager != null)
                {
                    this.bookManager.Dispose();
                    this.bookManager = IFV.I;
                }
                if (this.callHistoryManager != null)
                {
                    this.callHistoryManager.Dispose();
                    this.callHistoryManager = RFV.I;
                }
                if (this.rootDirectoryManager != null)
                {
                    this.rootDirectoryManager.Dispose();
                    this.rootDirectoryManager = MFV.I;
                }
                if (connection != null)
                {
                    connection.Dispose();
                }
                // The directory named by connection.I under BIV.I is removed only when a
                // connection existed and the device data's GY reads 0; otherwise it stays on disk.
                if ((connection != null) && (((WOB)this.device.DB).GY == 0))
                {
                    this.DeleteDirectory(Path.Combine(BIV.I, connection.I));
                }
            }
        }

        /// <summary>
        /// Deletes the folder and everything in it. A null or empty path does nothing and a missing
        /// folder is skipped. Any exception is logged through JKN.Z and swallowed, so Dispose can
        /// finish.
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
                catch (Exception exception)
                {
                    JKN.Z(DAV.I(151531), exception);
                }
            }
        }

        /// <summary>
        /// Acts only when the event argument reports FUQ.Loading, the task's ZL is not set and a
        /// live connection exists.
        /// </summary>
        public void OnConnectionStateChanged(object sender, QDB e)
        {
            if (e.I == FUQ.Loading)
            {
                GJN task = e.I;
                JVL connection = this.device.BB;
                if (!((XJN)task).ZL && (connection != null) && connection.Z)
                {
                    // Runs up to two attempts, stopped early by a set ZL or by reaching Ready.
                    // Error states do not end the loop. If attempt one gets a ConnectionError code
                    // and attempt two succeeds, e ends as Ready. If both fail, the second code's
                    // state wins, or the first state stays when the second code is in neither
                    // list.
                    for (int i = 0; (i < 2) && !((XJN)task).ZL; i++)
                    {
                        task.WB(DAV.I(151574), IAN.Low);
                        // An LL result of 0 counts as success; any other MBL value is handled as a
                        // failure code below.
                        MBL result = connection.LL();
                        if (result == 0)
                        {
                            // The steps run in a fixed order: QB, then NB with the XJN from
                            // deviceData.JU and 0.5, then BB with the storage XJN, 1000 and 0.3. A
                            // false NB skips the storage step and lets the loop retry.
                            task.QB(20, 0.1);
                            bool flag = task.WB(DAV.I(151599), IAN.Medium);
                            if (task.NB(this.deviceData.JU(null, OAV.I), DAV.I(151599), IAN.Medium, 0.5))
                            {
                                // The storage object comes from QW through its HIN interface; on
                                // SJV this sets Syncing and starts Synchronize.
                                XJN storageSync = ((HIN)this.QW).I(null, OAV.I);
                                bool flag2 = task.BB(storageSync, 1000, DAV.I(151599), IAN.Medium, "", 0.3);
                                bool flag3 = task.WB(DAV.I(151616), IAN.High);
                                // Ready is written only on this path, after which the loop ends.
                                e.I = YUQ.Ready;
                                break;
                            }
                        }
                        else
                        {
                            // DL is called on the connection before the failure code is
                            // classified.
                            MBL disconnectResult = connection.DL();
                            int code = (int)result;
                            // Three codes map to ConnectionError and four others to PairingError;
                            // any other code leaves the state unchanged and the loop tries again.
                            if ((code == -402653158) || (code == -402653055) || (code == -402620394))
                            {
                                e.I = YUQ.ConnectionError;
                            }
                            else if ((code == -402653147) || (code == -402653092) || (code == -402653080) || (code == -402653035))
                            {
                                e.I = YUQ.PairingError;
                            }
                        }
                    }
                }
            }
        }




        private void OnDeviceChanged(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Read from the device on every access and never cached here.
        /// </summary>
        internal JVL Connection
        {
            get
            {
                return this.device.BB;
            }
        }

        internal bool IsConnected
        {
            get
            {
                // True only when a connection exists and its Z flag is set.
                return ((this.Connection != null) && this.Connection.Z);
            }
        }
        internal POL Session
        {
            get
            {
                // Returns null when not connected. SJV.Synchronize disposes whatever this returns
                // right after one read.
                if (this.IsConnected)
                {
                    return this.Connection.I;
                }
                return null;
            }
        }
        public RUQ VW
        {
            get
            {
                return this.device;
            }
        }
        /// <summary>
        /// LW, QL and NL all throw NotSupportedException.
        /// </summary>
        public VXP LW
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        public Bitmap QL()
        {
            throw new NotSupportedException();
        }

        public NSV ZW
        {
            get
            {
                // Created once from the Connection of that moment. Later reads return the same
                // NSV, and Dispose calls acl on it without clearing the field.
                if (this.watcher == null)
                {
                    this.watcher = new NSV(this.Connection);
                }
                return this.watcher;
            }
        }


        /// <summary>
        /// Always true.
        /// </summary>
        public bool LL
        {
            get
            {
                return true;
            }
        }

        public CMV AW
        {
            get
            {
                return this.deviceData;
            }
        }

        /// <summary>
        /// Explicit YMP member that returns the same CMV as AW, typed as OXP.
        /// </summary>
        OXP YMP.AW
        {
            get
            {
                return this.deviceData;
            }
        }

        public KMP PL
        {
            get
            {
                // Starts from the fixed flags 0xDC70BC and adds 0x40 when WC equals UMV.Z or HC is
                // true. For example, with HC set the result is 0xDC70FC; with neither condition it
                // stays 0xDC70BC.
                KMP kmp = (KMP)0xDC70BC;
                if ((this.deviceData.WC == UMV.Z) || this.deviceData.HC)
                {
                    kmp |= (KMP)0x40;
                }
                return kmp;
            }
        }

        public AAP NL
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Each explicit YMP member forwards to the public property of the same name, so both views
        /// share one lazily built instance.
        /// </summary>
        NTP YMP.WW
        {
            get
            {
                return this.WW;
            }
        }

        public KMV WW
        {
            get
            {
                // Built on the first read and reused; every component getter below follows the
                // same pattern.
                if (this.mediaManager == null)
                {
                    this.mediaManager = new KMV(this);
                }
                return this.mediaManager;
            }
        }

        public MTP QW
        {
            get
            {
                if (this.storageInfo == null)
                {
                    // The SJV built here is also what OnConnectionStateChanged reaches through QW
                    // to start the storage sync.
                    this.storageInfo = new SJV(this);
                }
                return this.storageInfo;
            }
        }

        public QJV JW
        {
            get
            {
                if (this.contactManager == null)
                {
                    this.contactManager = new QJV(this);
                }
                return this.contactManager;
            }
        }

        TMP YMP.JW
        {
            get
            {
                return this.JW;
            }
        }

        public KQV BW
        {
            get
            {
                if (this.messageManager == null)
                {
                    this.messageManager = new KQV(this);
                }
                return this.messageManager;
            }
        }

        WRP YMP.BW
        {
            get
            {
                return this.BW;
            }
        }

        public JMV TL
        {
            get
            {
                if (this.photoManager == null)
                {
                    this.photoManager = new JMV(this);
                }
                return this.photoManager;
            }
        }

        ZAP YMP.TL
        {
            get
            {
                return this.TL;
            }
        }

        public ZIV HL
        {
            get
            {
                if (this.applicationManager == null)
                {
                    this.applicationManager = new ZIV(this);
                }
                return this.applicationManager;
            }
        }

        XAP YMP.HL
        {
            get
            {
                return this.HL;
            }
        }

        public SNP YL
        {
            get
            {
                if (this.bookManager == null)
                {
                    this.bookManager = new WSV(this);
                }
                return this.bookManager;
            }
        }

        public BAP ZL
        {
            get
            {
                if (this.callHistoryManager == null)
                {
                    this.callHistoryManager = new IIV(this);
                }
                return this.callHistoryManager;
            }
        }

        public UJP GL
        {
            get
            {
                if (this.rootDirectoryManager == null)
                {
                    this.rootDirectoryManager = new OIV(this);
                }
                return this.rootDirectoryManager;
            }
        }

        /// <summary>
        /// JL hands out the VWV held in readOnlyRootFileManager; KL returns the RQV in
        /// rootFileManager, GL the OIV and EL the AWV.
        /// </summary>
        public ZNP JL
        {
            get
            {
                if (this.readOnlyRootFileManager == null)
                {
                    this.readOnlyRootFileManager = new VWV(this);
                }
                return this.readOnlyRootFileManager;
            }
        }


        public YIP KL
        {
            get
            {
                if (this.rootFileManager == null)
                {
                    this.rootFileManager = new RQV(this);
                }
                return this.rootFileManager;
            }
        }
        public SIP EL
        {
            get
            {
                if (this.readOnlyRootDirectoryManager == null)
                {
                    this.readOnlyRootDirectoryManager = new AWV(this);
                }
                return this.readOnlyRootDirectoryManager;
            }
        }

        internal RVV Synchronizer
        {
            get
            {
                if (this.synchronizer == null)
                {
                    this.synchronizer = new RVV(this);
                }
                return this.synchronizer;
            }
        }

        public bool WL
        {
            get
            {
                return this.isOpen;
            }
        }

        /// <summary>
        /// Opens only once. The first call runs Synchronizer.I, raises UL and only then sets
        /// isOpen, so UL handlers still see WL as false. Later calls return true without repeating
        /// anything.
        /// </summary>
        public bool I()
        {
            if (!this.isOpen)
            {
                this.Synchronizer.I();
                this.OnOpened(EventArgs.Empty);
                this.isOpen = true;
            }
            return this.isOpen;
        }

        /// <summary>
        /// Closes with commit true and no callback, then calls VB on the returned XJN and returns
        /// its result; a null XJN yields false.
        /// </summary>
        public bool DL()
        {
            bool flag = false;
            XJN xjn = this.Z(true, null, OAV.I);
            if (xjn != null)
            {
                flag = xjn.VB();
            }
            return flag;
        }

        /// <summary>
        /// When open, isOpen is cleared before the Synchronizer close runs, so WL reads false
        /// during the sync and in DW handlers. When not open, nothing runs and WHV.I is returned as
        /// is.
        /// </summary>
        public XJN Z(bool commit, ZALRELIN.Device.SyncCompletedHandler handler, object state)
        {
            XJN xjn = WHV.I;
            if (this.isOpen)
            {
                this.isOpen = false;
                xjn = this.Synchronizer.I(commit, handler, state);
                this.OnClosed(EventArgs.Empty);
            }
            return xjn;
        }


        private void OnOpened(EventArgs e)
        {
            // Copying the field first keeps a concurrent remove from nulling it between the check
            // and the call.
            EventHandler handler = this.openedHandler;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        private void OnClosed(EventArgs e)
        {
            EventHandler handler = this.closedHandler;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Add and remove swap the delegate with Interlocked.CompareExchange and retry when another
        /// thread changed it between the read and the swap, so no lock is needed.
        /// </summary>
        public event EventHandler UL
        {
            add
            {
                EventHandler current = this.openedHandler;
                EventHandler handler2;
                do
                {
                    handler2 = current;
                    EventHandler handler3 = (EventHandler) Delegate.Combine(handler2, value);
                    current = Interlocked.CompareExchange<EventHandler>(ref this.openedHandler, handler3, handler2);
                }
                while (current != handler2);
            }
            remove
            {
                EventHandler current = this.openedHandler;
                EventHandler handler2;
                do
                {
                    handler2 = current;
                    EventHandler handler3 = (EventHandler) Delegate.Remove(handler2, value);
                    current = Interlocked.CompareExchange<EventHandler>(ref this.openedHandler, handler3, handler2);
                }
                while (current != handler2);
            }
        }

        /// <summary>
        /// Uses the same lock-free add and remove loop as UL, on closedHandler.
        /// </summary>
        public event EventHandler DW
        {
            add
            {
                EventHandler current = this.closedHandler;
                EventHandler handler2;
                do
                {
                    handler2 = current;
                    EventHandler handler3 = (EventHandler) Delegate.Combine(handler2, value);
                    current = Interlocked.CompareExchange<EventHandler>(ref this.closedHandler, handler3, handler2);
                }
                while (current != handler2);
            }
            remove
            {
                EventHandler current = this.closedHandler;
                EventHandler handler2;
                do
                {
                    handler2 = current;
                    EventHandler handler3 = (EventHandler) Delegate.Remove(handler2, value);
                    current = Interlocked.CompareExchange<EventHandler>(ref this.closedHandler, handler3, handler2);
                }
                while (current != handler2);
            }
        }
    }
}
