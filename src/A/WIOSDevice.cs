using System.IO;
using ZALRELIN.Device;
using ZALRELIN.Device.IOS;
using ZALRELIN.Device.IOS.DataSets;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Device.DataObject.IOS;
using System.Collections.Generic;
using DeviceBakup.BackupProcess;
namespace A {
    internal class RQV : YIP, PJP, LRN {
        #region Fields

        private OJV owner;

        private JQV records;

        private JAN taskQueue;

        private bool clearing;

        #endregion

        #region Methods

        ~RQV() {
            WT(false);
        }

        public void WT() {
            WT(true);
            System.GC.SuppressFinalize(this);
        }

        private void WT(bool disposing) {
            if (disposing) {
                taskQueue.I();
            }
        }

        public bool OM() {
            int i = taskQueue.I();

            return true;
        }

        public void PM() {
            taskQueue.I();
        }

        public XJN SM() {
            return SM(null, OAV.I);
        }

        public XJN SM(ZALRELIN.Device.SyncCompletedHandler handler, object state) {
            return taskQueue.I(handler, state);
        }

        internal void JU(YMN task) {
            taskQueue.I(task);
        }

        internal void AU(YMN task) {
            taskQueue.Z(task);
        }

        internal XJN JU(YMN task, ZALRELIN.Device.SyncCompletedHandler handler, object state) {
            return taskQueue.I(task, handler, state);
        }

        public XJN JU(ZALRELIN.Device.SyncCompletedHandler handler, object state) {
            return taskQueue.Z(handler, state);
        }

        #region Sync Changes

        private bool JU(YMN task, object state) {
            if (taskQueue.DL > 0) {
                return AU(task, OAV.I);
            }

            return true;
        }

        /// <summary>
        /// All queued record tasks are taken together and run as one database pass in GQV.
        /// </summary>
        private bool AU(YMN task, object state) {
            bool r = true;

            TQV[] reqs = taskQueue.I<TQV>();
            if (reqs.Length > 0) {
                r = task.NB(new GQV(this, reqs, null, OAV.I), 1d);
            }

            return r;
        }

        #endregion

        #region Clear Records

        /// <summary>
        /// With syncFirst, any pending record changes are written before the clear so that they are
        /// not lost.
        /// </summary>
        public XJN SW(bool syncFirst, ZALRELIN.Device.SyncCompletedHandler handler, object state) {
            QAN the_work = new QAN(handler, state);

            if (syncFirst) {
                if (records.SyncState != EIN.I) {
                    the_work.YV(records.JU(null, OAV.I));
                }
            }

            the_work.YV(new YMN(new OMN(TU), OAV.I));

            the_work.PL();
            return the_work;
        }

        public XJN SW(ZALRELIN.Device.SyncCompletedHandler handler, object state) {
            return SW(true, handler, state);
        }

        /// <summary>
        /// If the list is already in sync and empty, nothing is cleared and true is returned.
        /// Otherwise queued changes are flushed, the list is emptied, a clear-all task is queued,
        /// and the queue is synced. The clearing flag is set only for the duration of this method.
        /// </summary>
        private bool TU(YMN task, object state) {
            if (records.SyncState == EIN.I) {
                if (records.Count == 0) {
                    return true;
                }
            }

            clearing = true;

            bool n = OM();

            records.Clear();

            taskQueue.I(new ZQV(this, null, OAV.I));

            bool r = task.BB(SM(JU, OAV.I));

            clearing = false;

            return r;
        }

        /// <summary>
        /// Only on success are changes accepted and the list marked in sync. On failure it is
        /// marked for a resync.
        /// </summary>
        private void JU(object sender, ZALRELIN.Device.SyncCompletedEventArgs args) {
            if (args.Result == PRN.I) {
                records.AcceptChanges();

                ((PKQ)records).JU();
                records.SyncState = EIN.I;
            } else {
                records.SyncState = EIN.AU;
            }
        }

        #endregion

        #region Import

        public XJN XW(SJP mode, ZALRELIN.Device.SyncCompletedHandler handler, object state) {
            switch (mode) {
                case SJP.DL:
                case SJP.LL:
                    if (records.SyncState == EIN.I) {
                        return new VJN(true, handler, state);
                    } else {
                        return records.I(handler, state);
                    }
                case SJP.WL:
                    return SW(false, handler, state);
                default:
                    throw new System.ArgumentOutOfRangeException(DAV.I(4555));
            }
        }

        public XJN NW(SJP mode, ZALRELIN.Device.SyncCompletedHandler handler, object state) {
            if (mode != SJP.QL) {
                var the_work = new JWL(this.owner.ZW, handler, state);
                the_work.PL();
                return the_work;
            }

            return null;
        }

        #endregion

        #region Properties

        KIP YIP.TB {
            get { return records; }
        }

        public JQV TB {
            get { return records; }
        }

        public OJV Owner {
            get { return owner; }
        }

        public event UIP ZB {
            add { }
            remove { }
        }

        public XJN HB(ZALRELIN.Device.SyncCompletedHandler handler) {
            throw new System.NotSupportedException();
        }

        public EIP TW {
            get { return EIP.I; }
        }

        public int BM {
            get { return -1; }
        }

        #endregion

        internal bool IsClearing {
            get { return clearing; }
        }

        #endregion
    }
    internal partial class MQV : ZSP<HSP>, FIP, NJP, QRN, IKQ, WRN {
        #region .ctors

        public MQV(RQV storage) {
            this.storage = storage;
        }

        #endregion

        #region Methods

        public void CQ(object source) {
            var contact = source as FIP;
            if (contact != null) {
                this.CM = contact.CM;

                WJ = contact.WJ;
                FN = contact.FN;

                FT = contact.FT;

                PJ = contact.PJ;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// The display name is resolved lazily. When no group id is stored yet, the group is found
        /// by CM and its id is cached. The name is then cached from that group. When no name can be
        /// found, CM is returned instead.
        /// </summary>
        public override string GB {
            get {
                if (string.IsNullOrEmpty(base.GB)) {
                    RRP entity = CTV.I;
                    if (base.BJ == 0) {
                        entity = storage.Owner.BW.EJ.WV(this.CM);
                        if (entity != null) {
                            base.BJ = (entity as XJP).NL;
                        }
                    }

                    if (entity == null) {
                        entity = storage.Owner.BW.EJ.UQ(base.BJ);
                    }

                    if (entity != null) {
                        base.GB = entity.ZV;
                    }
                }

                if (!string.IsNullOrEmpty(base.GB)) {
                    return base.GB;
                }

                return this.CM;
            }
            set { base.GB = value; }
        }

        public override XJN LL(SyncItemCompletedHandler handler, object state) {
            YMN the_work = JU(handler, state);
            Storage.AU(the_work);
            return the_work;
        }

        internal YMN JU(SyncItemCompletedHandler handler, object state) {
            return new HQV(this, handler, state);
        }
        #endregion

        #region Fields

        RQV storage;

        #endregion

        #region Properties

        public RQV Storage {
            get { return storage; }
        }

        #endregion
    }
    internal partial class JQV : ZALRELIN.Device.DataItemList<MQV, FIP>, KIP, System.Collections.Generic.ICollection<FIP>, System.Collections.Generic.IEnumerable<FIP>, System.Collections.IEnumerable, DRN, CIN, HIN, FIN {
        #region .ctors

        public JQV(RQV storage) {
            this.storage = storage;
        }

        #endregion

        #region Methods

        public FIP Z(string number, System.DateTime time, System.TimeSpan duration, CIP kind) {
            // The id is random, not sequential. Uniqueness is not checked here.
            int nextDataId = new System.Random(System.Guid.NewGuid().GetHashCode()).Next();
            MQV r = new MQV(this.storage, nextDataId, number, time, duration, kind);
            base.Add(r);
            return r;
        }

        public FIP UQ(int id) {
            foreach (FIP contact in this) {
                if (contact.NL == id) {
                    return contact;
                }
            }

            return null;
        }

        #region Sync

        public XJN I(ZALRELIN.Device.SyncCompletedHandler handler, object state) {
            YMN the_work = JU(handler, state);
            the_work.PL();

            return the_work;
        }

        internal ZALRELIN.Device.YMN JU(ZALRELIN.Device.SyncCompletedHandler handler, object state) {
            return new ZALRELIN.Device.YMN("Sync All Chaneges", new ZALRELIN.Device.OMN(JU),
                                       null, handler, state);
        }

        public XJN LL(ZALRELIN.Device.SyncCompletedHandler handler, object state) {
            return LL(handler, null, OAV.I);
        }

        public XJN LL(ZALRELIN.Device.SyncCompletedHandler handler, ZALRELIN.Device.SyncItemCompletedHandler itemHandler, object state) {
            YMN the_work = JU(handler, itemHandler, state);

            this.storage.AU(the_work);

            return the_work;
        }

        /// <summary>
        /// Changes are sorted by start time and then id, so records are written in time order and
        /// the order is stable for equal times.
        /// </summary>
        public YMN JU(ZALRELIN.Device.SyncCompletedHandler handler, ZALRELIN.Device.SyncItemCompletedHandler itemHandler, object state) {
            QAN go_on = new QAN(handler, state);
            
            base.ListSort(JU);
            MQV[] changes = base.GetChanges();
            for (int i = 0; i < changes.Length; i++) {
                MQV c = changes[i];
                go_on.YV(c.JU(itemHandler, state));
            }

            return go_on;
        }

        private int JU(MQV left, MQV right) {
            int r;
            System.DateTime startTime1 = left.WJ;
            r = startTime1.CompareTo(right.WJ);
            if (r == 0) {
                int id1 = left.NL;
                r = id1.CompareTo(right.NL);
            }
            return r;
        }

        #endregion

        #endregion

        #region Fields

        RQV storage;

        EIN syncState;

        #endregion

        #region Properties

        public UIN WL {
            get { return UIN.WL; }
        }

        public EIN SyncState {
            get { return syncState; }
            set { syncState = value; }
        }

        public KIN DL {
            get {
                if (storage.Owner.AW.VH.Major >= 8)
                    return KIN.DL;
                else
                    return KIN.DL;
            }
        }
        #endregion

        void KIP.RemoveAt(int index) {
            base.RemoveAt(index);
        }

        FIP KIP.get_DR(int index) {
            return base[index];
        }

        int HIN.SyncVersion {
            get {
                return base.AU;
            }
        }
    }
    internal class AQV : YMN {
        #region .ctors

        public AQV(RQV storage, bool force, ZALRELIN.Device.SyncCompletedHandler handler, object state)
            : base(handler, state) {
            this.storage = storage;
            this.force = force;

            System.Version version = storage.Owner.ZW.I.I;
            this.version = version;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Without force, the download is skipped when the local copy was created or written within
        /// the last 10 minutes. A download is attempted only from major version 8 on. The result is
        /// whether the local file exists afterwards, not whether a download ran.
        /// </summary>
        protected override bool I(object state) {
            bool r = force;

            string the_file_name = YV;
            System.IO.FileInfo info = new System.IO.FileInfo(the_file_name);
            if (!force) {
                if (info.Exists) {
                    System.TimeSpan alive_time = System.TimeSpan.FromMinutes(10d);
                    System.DateTime now_time = System.DateTime.Now;

                    // For example, a file last written 4 minutes ago is inside the 10-minute
                    // window, so r is false and the cached copy is used.
                    r = !(now_time - info.CreationTime <
                                  alive_time || now_time - info.LastWriteTime < alive_time);
                } else {
                    r = true;
                }
            }

            if (r) {
                JVL device = this.storage.Owner.ZW;
                if (this.version.Major >= 8) {
                    string name_of_download_file_name = KEN.I(BIV.I, device.I);

                    KWL c2 = new KWL(device, AMDeviceResKey.I,
                                          name_of_download_file_name, null, OAV.I);
                    r = this.NB(c2, null, default(IAN), 1d);

                    info.Refresh();
                }
            }

            return info.Exists;
        }


        #endregion

        #region Fields

        RQV storage;
        bool force;
        System.Version version;

        #endregion

        #region Properties

        public string YV {
            get {
                string device_folder = KEN.I(BIV.I, storage.Owner.ZW.I, DAV.I(4581));
                string data_folder = KEN.I(device_folder, DAV.I(5169));
                if (version.Major >= 8) {
                    return KEN.I(data_folder, DAV.I(5192));
                }

                return KEN.I(data_folder, DAV.I(5235));
            }
        }

        #endregion
    }
    internal abstract class TQV : Tasks.KKQ {
        #region .ctors

        public TQV(Tasks.IKQ item, ZALRELIN.Device.SyncItemCompletedHandler handler, object state)
            : base(null, null, null, state, handler, item) {
        }

        #endregion

        #region Methods

        public abstract bool SW(DLV database);

        #endregion
    }
    internal class HQV : TQV {
        #region .ctors

        public HQV(MQV record, ZALRELIN.Device.SyncItemCompletedHandler handler, object state)
            : base(record, handler, state) {
        }

        #endregion

        #region Methods

        public override bool SW(DLV database) {
            MQV c = this.YV;
            this.EV = database.LL(c, c.Storage.Owner.AW.EC) > 0;

            return this.EV;
        }

        #endregion

        #region Properties

        public MQV YV {
            get { return base.YV as MQV; }
        }

        #endregion
    }
    internal class ZQV : TQV {
        #region .ctors

        public ZQV(RQV storage, ZALRELIN.Device.SyncItemCompletedHandler handler, object state)
            : base(null, handler, state) {
            this.storage = storage;
        }

        #endregion

        #region Methods

        public override bool SW(DLV database) {
            this.EV = database.WL() > 0;

            return this.EV;
        }

        #endregion

        #region Fields

        RQV storage;

        #endregion

    }
    internal partial class GQV : Tasks.YMN {
        #region Constants

        private const string RelativeRoot = "/../";
        private const string CallHistoryStore = "/../Library/CallHistoryDB/CallHistory.storedata";
        private const string CallHistoryStoreShm = "/../Library/CallHistoryDB/CallHistory.storedata-shm";
        private const string CallHistoryStoreWal = "/../Library/CallHistoryDB/CallHistory.storedata-wal";
        private const string CallHistoryTempStore = "/../Library/CallHistoryDB/CallHistoryTemp.storedata";
        private const string CallHistoryDatabaseInfo = "/../Library/CallHistoryDB/com.apple.callhistory.databaseInfo.plist";
        private const string WirelessRoot = "/../../wireless/";
        private const string LegacyCallHistory = "/../../wireless/Library/CallHistory/call_history.db";
        private const string LegacyCallHistoryShm = "/../../wireless/Library/CallHistory/call_history.db-shm";
        private const string LegacyCallHistoryWal = "/../../wireless/Library/CallHistory/call_history.db-wal";

        #endregion

        #region .ctors

        public GQV(RQV storage, TQV[] tasks, ZALRELIN.Device.SyncCompletedHandler handler, object state)
            : base(handler, state) {
            this.storage = storage;
            this.pendingTasks = tasks;
        }

        #endregion

        #region Methods

        private bool YV(ZALRELIN.Device.IOS.DataSets.JVL device) {
            bool r = false;

            string contacts_path_in_device = KEN.I(BIV.I, this.storage.Owner.ZW.I, DAV.I(4581));

            var file_name_in_device = KEN.I(contacts_path_in_device, DAV.I(5169));
            if (device.I.I.Major >= 8)
                file_name_in_device = KEN.I(file_name_in_device, DAV.I(5192));
            else
                file_name_in_device = KEN.I(file_name_in_device, DAV.I(5235));

            // The database file is locked for the whole read-modify-upload cycle. The lock is
            // released one way on success and another way on failure, and only if it was taken. A
            // failure also marks the record list as needing a resync.
            using (EYN lock_file = new EYN(file_name_in_device)) {
                bool locked = lock_file.I();

                try {
                    r = YV(device, file_name_in_device);
                } finally {
                    if (locked) {
                        if (r) {
                            lock_file.DL();
                        } else {
                            this.storage.TB.SyncState = EIN.AU;
                            lock_file.Z();
                        }
                    }
                }
            }

            return r;
        }

        /// <summary>
        /// Runs every pending change against the opened database, then uploads it. r starts as true
        /// and is combined with |=, so a single task returning false does not stop the upload. Only
        /// a database that fails to open does.
        /// </summary>
        private bool YV(ZALRELIN.Device.IOS.DataSets.JVL device, string fileName) {
            bool r = true;

            using (DLV the_ids = WLV.BL(device.I.I, fileName, true)) {
                if (the_ids.I) {
                    // The progress total is the number of pending tasks plus one, and the extra
                    // step is for the upload.
                    base.YV = pendingTasks.GetLength(0) + 1;

                    TQV c = null;
                    TQV[] tasks = pendingTasks;
                    for (int i = 0; i < tasks.GetLength(0); i++) {
                        c = tasks[i];
                        if (this.ZL)
                            break;

                        bool done = c.SW(the_ids);
                        r |= done;

                        CV();
                    }
                } else {
                    r = false;
                }

                // The database is closed before the upload so the file on disk holds every write.
                the_ids.QL();

                if (r) {
                    r = KV(device, fileName);
                }
            }


            return r;
        }

        /// <summary>
        /// Builds the upload list: the database, its journal and WAL companions, and from major
        /// version 8 on the file once more plus a freshly written info plist. An error while
        /// writing the plist is logged and the upload goes on without it.
        /// </summary>
        private bool EV(ZALRELIN.Device.IOS.DataSets.JVL device, string fileName) {
            bool res = false;

            var device_communicate_with_db_files = new System.Collections.Generic.List<RMV>();
            string journal_filename = BTV.I(fileName, DAV.I(4660));
            string wal_filename = BTV.I(fileName, DAV.I(4669));

            if (device.I.I.Major >= 8) {
                device_communicate_with_db_files.Add(new ESV(fileName, DAV.I(5266), null, OAV.I));
                device_communicate_with_db_files.Add(new ESV(journal_filename, DAV.I(5361), null , OAV.I));
                device_communicate_with_db_files.Add(new ESV(wal_filename, DAV.I(5464), null, OAV.I));

                device_communicate_with_db_files.Add(new ESV(fileName, DAV.I(5567), null, OAV.I));

                try {
                    string info_file_name = Path.Combine(Path.GetDirectoryName(fileName), DAV.I(5670));
                    CRX plist = new CRX();
                    FRX root = plist.I;
                    ((System.Collections.Generic.Dictionary<string, object>)root)[DAV.I(5751)] = 7;
                    ((System.Collections.Generic.Dictionary<string, object>)root)[DAV.I(5790)] = 7;
                    plist.I(info_file_name, DMX.I);

                    device_communicate_with_db_files.Add(new ESV(info_file_name, DAV.I(5829), null, OAV.I));

                }catch(System.Exception ex) {
                    JKN.Z(DAV.I(5963), ex);
                }
            } else {
                device_communicate_with_db_files.Add(new ESV(fileName, DAV.I(6042), null, OAV.I));
                device_communicate_with_db_files.Add(new ESV(journal_filename, DAV.I(6145), null, OAV.I));
                device_communicate_with_db_files.Add(new ESV(wal_filename, DAV.I(6256), null, OAV.I));
            }

            // If the task was cancelled, nothing is uploaded and false is returned, but progress
            // is still advanced.
            if (!this.ZL) {
                ZALRELIN.Device.IOS.Tasks.YSV d = new ZALRELIN.Device.IOS.Tasks.YSV(device, device_communicate_with_db_files.ToArray(), null, OAV.I);
                d.PL();
                
                res = this.BB(d);
                // The device is told about the change only after a successful upload.
                if (res) {
                    this.storage.Owner.ZW.I(this, true);
                }
            }

            CV();

            return res;
        }

        protected override bool I(object state) {
            bool r = false;

            OJV contacts_storage_in_device = this.storage.Owner;
            ZALRELIN.Device.IOS.DataSets.JVL device = contacts_storage_in_device.ZW;

            r = YV(device);

            return r && base.I(state);
        }

        #endregion

        #region Fields

        RQV storage;
        TQV[] pendingTasks;

        #endregion
    }
    #region Backup To Device
    
    internal class YQV : DeviceBakup.BackupProcess.MWL {
        #region .ctors

        public YQV(JVL device, string folder, string name, KLL kind, ZALRELIN.Device.SyncCompletedHandler handler, object state)
            : this(device, new BCX(folder), new BCX(folder), name, kind, handler, state) {
        }

        public YQV(JVL device, AUX source, AUX target, string name, KLL kind, ZALRELIN.Device.SyncCompletedHandler handler, object state)
            : base(device, source, target, name, kind, handler, state) {
        }

        #endregion
    }
    internal partial class EQV : Tasks.YMN {
        #region .ctors

        public EQV(OJV owner, AUX source, AUX target, ZALRELIN.Device.SyncCompletedHandler handler, object state)
            : base(handler, state) {
            this.owner = owner;
            this.source = source;
            this.target = target;

            // Both flags are fixed here from the device's major version, so they do not change
            // while the task runs.
            this.hashedPaths = owner.ZW.I.I.Major >= 10;
            this.modernLayout = owner.ZW.I.I.Major >= 8;
        }

        #endregion

        #region Methods

        /// <summary>
        /// When owner.WL is set, the device's own file map is used as it stands. Otherwise a fresh
        /// map is filled and merged into the manifest held in source.
        /// </summary>
        protected override bool I(object state) {
            bool r = false;

            if (this.owner.WL) {
                this.files = owner.ZW.I;
                this.YV();
                r = true;
            } else {
                this.files = new System.Collections.Generic.Dictionary<string, BQL>();
                this.YV();

                GUX folder_manifestdb_data_in_PC = WQL.I(owner.ZW, this.source);
                r = this.NB(XQL.YV(folder_manifestdb_data_in_PC, this.files.Values, true));
            }

            return r;
        }

        private GUX YV(string path) {
            return this.target.DW(abk(path));
        }

        /// <summary>
        /// From major version 10 on, a path longer than 20 characters is stored under a folder
        /// named by its first two characters, e.g. "ab12…" goes under "ab/ab12…". Shorter, null or
        /// empty paths are returned unchanged.
        /// </summary>
        string abk(string path) {
            if (this.hashedPaths) {
                if (!string.IsNullOrEmpty(path)) {
                    if (path.Length > 20) {
                        return System.IO.Path.Combine(path.Substring(0, 2), path);
                    }
                }
            }
            return path;
        }

        /// <summary>
        /// Builds the backup entries for the call database. From major version 8 on, the database,
        /// its two companion files and the info plist are added. Below 8, three files are added and
        /// the last two with isFile false.
        /// </summary>
        private void YV() {
            if (this.modernLayout) {
                var root_folder = DAV.I(6367);

                YV(root_folder, string.Empty, (NUX)null, VQL.I, 16841);
                YV(root_folder, DAV.I(6388), (NUX)null, VQL.I, 16841);
                YV(root_folder, DAV.I(6403), (NUX)null, VQL.BW, 16832);

                GUX the_uuid_folder_in_PC = this.source.DW(KEN.I(DAV.I(4581), DAV.I(5169), DAV.I(5192)));
                YV(root_folder, DAV.I(6446), the_uuid_folder_in_PC, VQL.AW, true, 33188u);

                GUX the_data_file = this.source.DW(KEN.I(DAV.I(4581), DAV.I(5169), DAV.I(6533)));
                if (!((YUX)the_data_file).SL) {
                    using (SDN.DL((GDN)the_data_file)) {
                    }
                    ((UUX)the_data_file).NL();
                }
                YV(root_folder, DAV.I(6584), the_data_file, VQL.AW, true, 33188u);

                the_data_file = this.source.DW(KEN.I(DAV.I(4581), DAV.I(5169), DAV.I(6679)));
                if (!((YUX)the_data_file).SL) {
                    using (SDN.DL((GDN)the_data_file)) {
                    }
                    ((UUX)the_data_file).NL();
                }
                YV(root_folder, DAV.I(6730), the_data_file, VQL.AW, true, 33188u);

                the_data_file = this.source.DW(KEN.I(DAV.I(4581), DAV.I(5169), DAV.I(6825)));
                if (!((YUX)the_data_file).SL) {
                    ((HUX)the_uuid_folder_in_PC).YL(the_data_file, true);
                }
                YV(root_folder, DAV.I(6876), the_data_file, VQL.AW, true, 33188u);

                the_data_file = this.source.DW(KEN.I(DAV.I(4581), DAV.I(5169), DAV.I(5670)));
                if (!((YUX)the_data_file).SL) {
                    // When missing, the info plist is written with both keys set to 7, the same
                    // values EV writes next to the downloaded database.
                    using (System.IO.Stream our_local_file = SDN.DL((GDN)the_data_file)) {
                        FRX plist = new FRX();
                        ((System.Collections.Generic.Dictionary<string, object>)plist)[DAV.I(5751)] = 7;
                        ((System.Collections.Generic.Dictionary<string, object>)plist)[DAV.I(5790)] = 7;
                        plist.I(our_local_file, DMX.I);
                    }

                    ((UUX)the_data_file).NL();
                }
                YV(root_folder, DAV.I(6971), the_data_file, VQL.AW, true, 33188u);
            } else {
                var root_folder = DAV.I(7096);

                YV(root_folder, string.Empty, (NUX)null, VQL.I, 16841);
                YV(root_folder, DAV.I(6388), (NUX)null, VQL.I, 16841);
                YV(root_folder, DAV.I(7125), (NUX)null, VQL.BW, 16832);

                GUX the_uuid_folder_in = this.source.DW(KEN.I(DAV.I(4581), DAV.I(5169), DAV.I(5235)));
                YV(root_folder, DAV.I(7164),
                                 the_uuid_folder_in, VQL.AW, true, 33188u);

                the_uuid_folder_in = this.source.DW(KEN.I(DAV.I(4581), DAV.I(5169), DAV.I(7235)));
                YV(root_folder, DAV.I(7274),
                                 the_uuid_folder_in, VQL.AW, false, 33188u);

                the_uuid_folder_in = this.source.DW(KEN.I(DAV.I(4581), DAV.I(5169), DAV.I(7353)));
                YV(root_folder, DAV.I(7392), the_uuid_folder_in,
                                 VQL.AW, false, 33188u);
            }
        }

        /// <summary>
        /// Adds each parent folder of relativePath before the path itself, recursing upward.
        /// addedFolders keeps a folder from being added twice, and the recursion stops at an empty
        /// directory name.
        /// </summary>
        void YV(string domain, string relativePath, Dictionary<string, string> addedFolders) {
            string folder_name = System.IO.Path.GetDirectoryName(relativePath).Replace(DAV.I(7471), DAV.I(7474));
            if (!string.IsNullOrEmpty(folder_name)) {
                if (!addedFolders.ContainsKey(folder_name)) {
                    addedFolders.Add(folder_name, folder_name);

                    YV(domain, folder_name, addedFolders);
                }
            }

            YV(domain, relativePath, (NUX)null, VQL.BW, 16832);
        }

        /// <summary>
        /// Copies sourceFile into the hashed target location when the source exists. A failed copy
        /// is logged and not rethrown, so the caller decides by whether the target exists.
        /// </summary>
        private TUX YV(string path, TUX sourceFile) {
            GUX parent_folder_he = this.YV(path);

            try {
                if (((YUX)sourceFile).SL) {
                    ((HUX)sourceFile).YL(parent_folder_he, true);
                }
            } catch (System.Exception ex) {
                JKN.I(DAV.I(7477), ex);
            }

            return parent_folder_he;
        }

        /// <summary>
        /// A path not yet in files is added only if its target file exists. A path already there is
        /// updated when the file exists and removed when it does not, so files never holds an entry
        /// without a file behind it.
        /// </summary>
        private void YV(string domain, string relativePath, ZALRELIN.Device.IOS.Tasks.TUX sourceFile, VQL kind, bool isFile) {
            string filename_in_backup_package = WQL.I(domain, relativePath);

            BQL his_file_data;
            TUX parent_folder_he = this.YV(filename_in_backup_package , sourceFile);

            if (!(this.files.TryGetValue(filename_in_backup_package, out his_file_data))) {
                if (((YUX)parent_folder_he).SL) {
                    his_file_data = BQL.I(parent_folder_he, filename_in_backup_package, domain, relativePath, isFile);
                    his_file_data.I = kind;

                    this.files.Add(filename_in_backup_package, his_file_data);
                }
            } else {
                if (((YUX)parent_folder_he).SL) {
                    his_file_data.I(parent_folder_he, isFile);
                    his_file_data.I = kind;
                } else {
                    bool ret = this.files.Remove(filename_in_backup_package);
                    System.Diagnostics.Debug.Assert(ret);
                }
            }
        }

        #endregion

        #region Fields

        OJV owner;
        AUX source, target;
        bool hashedPaths, modernLayout;

        System.Collections.Generic.Dictionary<string, DeviceBakup.BackupProcess.BQL> files;

        #endregion

    }
    #endregion

    internal class KQV : WRP, System.IDisposable, LRN, PJP, HIN {

        public int BM {
            get { return 50; }
        }

        #region .ctors

        ~KQV() {
            WT(false);
        }

        #endregion

        #region Methods

        public void Dispose() {
            this.WT(true);
            System.GC.SuppressFinalize(this);
        }

        private void WT(bool disposing) {
            if (disposing) {
                taskQueue.I();
            }
        }

        public bool OM() {
            taskQueue.I();

            return true;
        }

        public void PM() {
            taskQueue.I();
        }

        public XJN SM() {
            return SM(null, OAV.I);
        }

        public XJN SM(ZALRELIN.Device.SyncCompletedHandler handler, object state) {
            return taskQueue.I(handler, state);
        }

        internal void JU(YMN task) {
            taskQueue.I(task);
        }

        internal void AU(YMN task) {
            taskQueue.Z(task);
        }

        internal XJN JU(YMN task, ZALRELIN.Device.SyncCompletedHandler handler, object state) {
            return taskQueue.I(task, handler, state);
        }

        public XJN JU(ZALRELIN.Device.SyncCompletedHandler handler, object state) {
            return taskQueue.Z(handler, state);
        }

        #region Get Changes

        private bool JU(YMN task, object state) {
            if (taskQueue.DL <= 0)
                return true;
            else
                return AU(task, OAV.I);
        }

        /// <summary>
        /// Group changes go through one task and contact changes through one task each, all sharing
        /// a single opened data set. If the data set or database does not open, false is returned
        /// without running any task.
        /// </summary>
        private bool AU(YMN task, object state) {
            bool r = true;

            FOV[] groups = taskQueue.I<FOV>();
            BOL[] contacts = taskQueue.I<BOL>();

            using (DOL the_data_set = new DOL(this.owner.ZW)) {
                if (the_data_set.DL()) {

                    using (LOL the_db = the_data_set.QL) {
                        if (the_db.WL) {
                            if (groups.Length > 0) {
                                EOV go_on_1 = JU(groups);
                                ((BOL)go_on_1).YV = the_data_set;

                                r = task.NB(go_on_1, 1d);
                            }

                            foreach (BOL c in contacts) {
                                c.YV = the_data_set;
                                r &= task.NB(c);
                            }
                        } else {
                            r = false;
                        }
                    }

                } else {
                    r = false;
                }
            }

            return r;
        }

        private EOV JU(FOV[] groups) {
            EOV go_on_1 = new EOV(this, null, OAV.I);
            go_on_1.YV(groups);
            return go_on_1;
        }

        public bool JU(YMN task, double weight) {
            return JU(task, weight, false);
        }

        /// <summary>
        /// If the state is default or failed, a new sync is started and awaited. If a sync is
        /// running (EIN.AW), the last one is joined. In every other case nothing is done and true
        /// is returned.
        /// </summary>
        public bool JU(YMN task, double weight, bool withDetails) {
            XJN go_on;

            if (cp == default(EIN) || cp == EIN.AU) {
                go_on = this.JU(false, withDetails, null, OAV.I);
                this.lastSync = go_on;

                bool r1 = task.NB(go_on, null, default(IAN), weight);
                return !(go_on.ZL);
            }

            if (cp == EIN.AW && task != null) {
                if ((go_on = this.lastSync) != null) {
                    task.BB(go_on, null, default(IAN), weight);
                    return !(go_on.ZL);
                }
            }

            return true;
        }

        #endregion

        public XJN I(ZALRELIN.Device.SyncCompletedHandler handler, object state) {
            YMN go_on = JU(false, false, handler, state);
            var r = go_on.PL();

            return go_on;
        }

        public YMN JU(bool refresh, bool withDetails, ZALRELIN.Device.SyncCompletedHandler handler, object state) {
            var r = YMN.YV<bool, bool>(DAV.I(7532), JU, refresh, withDetails, handler, state);
            this.cs.LL(r);

            this.lastSync = r;

            return r;
        }

        /// <summary>
        /// Runs under the groups lock. The state is set to running before the three lists are
        /// emptied so that concurrent callers join the sync rather than starting another. If groups
        /// load and are non-empty, contacts are read with group support. A success of the contact
        /// step alone still counts as success because of |=.
        /// </summary>
        private bool JU(YMN task, bool refresh, bool withDetails) {
            lock (groups.SyncRoot) {
                this.cp = EIN.AW;

                this.contacts.Clear();
                this.links.ListClear();
                this.groups.ListClear();

                bool r = false;

                r = task.NB(this.contacts.JU(null, OAV.I), string.Empty, default(IAN), 0.05);

                var group_data = this.groups.JU(null, OAV.I);
                r = task.NB(group_data, string.Empty, default(IAN), 0.05);
                PVV.QVV group_type = PVV.QVV.I;
                if (r) {
                    if (this.groups.Count > 0) {
                        group_type = PVV.QVV.Z;
                    }
                }

                var contacts_data = new PVV(this, refresh, withDetails, group_type);
                r |= task.NB(contacts_data, string.Empty, default(IAN), task.EV);

                if (r) {
                    this.cp = EIN.I;
                } else {
                    this.cp = EIN.AU;
                }

                this.lastSync = WHV.I;

                return r;
            }
        }

        public XJN XW(SJP mode, ZALRELIN.Device.SyncCompletedHandler handler, object state) {
            switch (mode) {
                case SJP.DL:
                    return new VJN(true, handler, state);
                case SJP.LL:
                    if (cp == EIN.I) {
                        return new VJN(true, handler, state);
                    }

                    return this.I(handler, state);
                case SJP.WL:
                    return SW(handler, state);
                default:
                    throw new System.ArgumentOutOfRangeException(DAV.I(4555));
            }
        }

        public XJN NW(SJP mode, ZALRELIN.Device.SyncCompletedHandler handler, object state) {
            if (mode == SJP.LL) {
                if (this.owner.AW.VH.Major >= 8) {
                    var a = new ZLL(this.owner.ZW, handler, state);
                    a.PL();
                    return a;
                }
            }

            return null;
        }

        /// <summary>
        /// VZ is chained after the caller's handler so that the lists and sync state are updated
        /// when the clear finishes.
        /// </summary>
        public XJN SW(ZALRELIN.Device.SyncCompletedHandler handler, object state) {
            handler = handler + VZ;

            YMN task_a = new KOV(this, handler, state);
            this.AU(task_a);

            return task_a;
        }

        private void VZ(object sender, ZALRELIN.Device.SyncCompletedEventArgs args) {
            if (args.Result == PRN.I) {
                this.groups.ListClear();
                this.links.ListClear();
                cp = EIN.I;
            } else {
                cp = EIN.AU;
            }
        }

        #endregion

        #region Fields

        #region Implements Properties

        OJV owner;

        FQV groups;

        CQV links;

        UQV contacts;

        FBV extras;

        internal EIN cp;

        JAN taskQueue;

        XJN lastSync;

        internal readonly TJN cs;
        #endregion

        #endregion

        #region Properties

        public OJV Owner {
            get { return owner; }
        }

        public EIN SyncState {
            get { return cp; }
        }

        /// <summary>
        /// The version is the sum of the three lists' versions, so a change in any one of them
        /// changes it.
        /// </summary>
        public int SyncVersion {
            get { return contacts.SyncVersion + links.AU + groups.AU; }
        }

        public KIN DL {
            get { return KIN.DL; }
        }

        #region Implements properties

        public IRP FB {
            get { return IRP.FB; }
        }

        public UQV CT {
            get { return contacts; }
        }

        NRP WRP.CT {
            get { return contacts; }
        }

        public CQV BO {
            get { return links; }
        }

        XRP WRP.BO {
            get { return links; }
        }

        public FQV EJ {
            get { return groups; }
        }

        SRP WRP.EJ {
            get { return groups; }
        }

        public FBV UT {
            get { return extras; }
        }

        BRP WRP.UT {
            get { return extras; }
        }

        #endregion

        #endregion
    }
}
