/*
 * Copies a set of database files from a device's media domain when the local copies are missing or
 * stale, then loads SMF, RMF and QMF records from them into an SLF owner. CNF.I decides whether to
 * download and then calls LoadContacts, which in Merge mode keeps owner entries the device no
 * longer reports. DNF holds a YUK task queue and an ENF list of FNF volumes. HNF and INF wrap
 * device paths, and AF turns each item's IWH state into ZTB tasks. GNF.AB enqueues those tasks on
 * the DNF queue, so the item's pending changes run in queue order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using ZALRELIN.Device;
using ZALRELIN.Device.IOS.Protocols;

namespace A
{
    /// <summary>
    /// Task that makes sure the local database copies exist, downloading them if needed, and then
    /// fills the owner's collections from them; the three paths are set on every run and exposed
    /// through VF, WF and XF.
    /// </summary>
    internal class CNF : ITK
    {
        private const string AddressBookFileName = "AddressBook.sqlitedb";
        private const string AccountsFileName = "Accounts3.sqlite";
        private const string AddressBookImagesFileName = "AddressBookImages.sqlitedb";
        private const string SharedMemorySuffix = "-shm";
        private const string WriteAheadLogSuffix = "-wal";

        /// <summary>
        /// Supplies the device (owner.PS) and the collections that LoadContacts clears and refills.
        /// </summary>
        private SLF owner;

        private string folderPath;
        private string addressBookPath;
        private string accountsPath;
        private string imagesPath;

        /// <summary>
        /// When true, the freshness check is skipped and a download always happens.
        /// </summary>
        private bool forceRefresh;
        private bool option;

        /// <summary>
        /// In ZMF.Merge, existing owner entries are kept and combined with what the reader returns;
        /// in any other mode the reader's lists are appended without clearing the owner collections
        /// first.
        /// </summary>
        private ZMF mode;

        public CNF(SLF owner, bool forceRefresh, bool option, ZMF mode)
        {
            base.XD = VZF.I(20486);

            this.owner = owner;

            this.forceRefresh = forceRefresh;
            this.option = option;
            this.mode = mode;
        }

        /// <summary>
        /// Runs the task. It returns true only when LoadContacts succeeded; a stale or missing
        /// cache triggers a download first, and a failed load after a download gets exactly one
        /// retry.
        /// </summary>
        protected override bool I(object state)
        {
            bool r = false;

            NYF device = owner.PS;
            XYE connection = device.VC;

            folderPath = ZOK.I(HVF.I, connection.I, VZF.I(5221));
            addressBookPath = ZOK.I(folderPath, VZF.I(20319), VZF.I(20342));
            accountsPath = ZOK.I(folderPath, VZF.I(20383), VZF.I(20400));
            imagesPath = ZOK.I(folderPath, VZF.I(20319), VZF.I(20433));

            bool ready = false;
            bool downloaded = false;

            FileInfo addressBookFile = new FileInfo(addressBookPath);
            // The freshness check needs both the file at addressBookPath and the file at
            // imagesPath; the file at accountsPath is not checked.
            if (false == forceRefresh)
            {
                FileInfo imagesFile = new FileInfo(imagesPath);

                DateTime now = DateTime.Now;
                TimeSpan maxAge = TimeSpan.FromMinutes(3);

                // A cache counts as fresh when both files exist and the first file was created or
                // last written less than three minutes ago. For example, a file written 2 minutes
                // ago passes, while one created and written 5 minutes ago fails and forces a
                // download.
                ready = addressBookFile.Exists && imagesFile.Exists && (now.Subtract(addressBookFile.CreationTime) < maxAge || now.Subtract(addressBookFile.LastWriteTime) < maxAge);
            }

            if (false == ready)
            {
                // The source path is built from the same HVF.I and connection.I values as
                // folderPath, but without the final segment.
                string sourcePath = ZOK.I(HVF.I, connection.I);

                TNF copyTask = new TNF(device, AMDeviceResKey.MediaDomain
                    , sourcePath, null, WZF.I);
                // OnSyncCompleted completes this task with the copy's success flag, unless the
                // task is already completed.
                copyTask.VF += new SyncCompletedHandler(this.OnSyncCompleted);
                base.UE(copyTask, 0.95d);

                owner.PS.KB.ahc = copyTask.VF;

                // Refresh is required because FileInfo caches Exists and Length from before the
                // download.
                addressBookFile.Refresh();

                // After a download, a file under 1024 bytes counts as unusable. For example, a
                // 512-byte result leaves ready false, and nothing is loaded.
                ready = addressBookFile.Exists && false == (addressBookFile.Length < 1024);
                downloaded = true;
            }

            // Loading is skipped when base.RB is set, even if the files are ready.
            if (ready && false == base.RB)
            {
                r = this.LoadContacts(base.XF);
                if (false == r)
                {
                    // A retry happens only after a fresh download; a failed load from a cached
                    // copy returns false without retrying.
                    if (downloaded)
                    {
                        r = base.BE();
                        r = this.LoadContacts(base.XF);
                    }
                }
            }

            return r;
        }

        /// <summary>
        /// Reads accounts, then groups, then contacts from a YMF reader and writes them into the
        /// owner's collections. It returns false and logs the exception through VPK.I if any step
        /// throws.
        /// </summary>
        private bool LoadContacts(double progressScale)
        {
            bool r = false;
            NYF device = owner.PS;
            XYE connection = device.VC;

            // Opens the media domain on the connection; the finally block closes it with Z, even
            // when reading throws.
            connection.I(AMDeviceResKey.MediaDomain);
            try
            {
                // Everything from the merge snapshot to the Synced marks runs under this lock, so
                // the owner collections are never seen half rebuilt.
                lock (owner.KQ.SyncRoot)
                {
                    using (YMF reader = new YMF(this, owner, owner.PS.VC))
                    {
                        List<QMF> contacts;
                        List<RMF> groups;
                        List<SMF> accounts;

                        // Snapshots of existing entries, keyed by NHB. Entries with an empty NHB
                        // are not kept and disappear when the lists are cleared in Merge mode; a
                        // duplicate NHB keeps only the last entry.
                        Dictionary<string, QMF> existingContacts = new Dictionary<string, QMF>();
                        Dictionary<string, RMF> existingGroups = new Dictionary<string, RMF>();
                        if (ZMF.Merge == mode)
                        {
                            foreach (PZH item in owner.KQ)
                            {
                                QMF contact;

                                contact = FCG.I(item);
                                if (false == string.IsNullOrEmpty(contact.NHB))
                                {
                                    existingContacts[contact.NHB] = contact;
                                }
                            }

                            foreach (BAI item in owner.EH)
                            {
                                RMF group;

                                group = HCG.I(item);
                                if (false == string.IsNullOrEmpty(group.NHB))
                                {
                                    existingGroups[group.NHB] = group;
                                }
                            }

                            // The snapshots must be taken before these clears, because afterwards
                            // the old entries are reachable only through the two dictionaries.
                            owner.KQ.ListClear();
                            owner.EH.ListClear();

                            owner.YT.Clear();
                        }

                        // Accounts are added as returned, with no merging. owner.YT is cleared
                        // beforehand only in Merge mode.
                        accounts = reader.amu(mode);

                        this.IC(0 * progressScale);

                        foreach (SMF account in accounts)
                        {
                            owner.YT.Add(account);
                        }

                        owner.YT.NHB(ZGK.Synced);

                        this.IC(0 * progressScale);

                        groups = reader.amv(mode);
                        this.IC(0 * progressScale);

                        // In Merge mode a group whose NHB is known is removed from the snapshot. A
                        // new group (not in the snapshot) with OHB equal to 0 is dropped. For
                        // example, with snapshot {a, b} and read groups a (OHB 0), c (OHB 0) and d
                        // (OHB 1), the list becomes a and d, and b is then re-added from the
                        // snapshot.
                        foreach (RMF group in groups)
                        {
                            bool add = true;

                            if (ZMF.Merge == mode)
                            {
                                if (false == string.IsNullOrEmpty(group.NHB))
                                {
                                    bool existed = existingGroups.Remove(group.NHB);
                                    if (0 == group.OHB && false == existed)
                                    {
                                        add = false;
                                    }
                                }
                            }
                            if (add)
                            {
                                owner.EH.ListAdd(group);
                                group.AU();
                            }
                        }
                        // Whatever is left in the snapshot was not returned by the reader and is
                        // appended after the reader's groups, so existing groups are never lost in
                        // a merge.
                        if (ZMF.Merge == mode)
                        {
                            foreach (RMF group in existingGroups.Values)
                            {
                                owner.EH.ListAdd(group);
                                group.AU();
                            }
                        }

                        this.IC(0 * progressScale);

                        contacts = reader.I(mode);
                        this.IC(0 * progressScale);

                        // Contacts follow the same merge rule as groups, but use PHB instead of
                        // OHB to decide whether a new entry is dropped.
                        foreach (QMF contact in contacts)
                        {
                            bool add = true;

                            if (ZMF.Merge == mode)
                            {
                                if (false == string.IsNullOrEmpty(contact.NHB))
                                {
                                    bool existed = existingContacts.Remove(contact.NHB);
                                    if (0 == contact.PHB && false == existed)
                                    {
                                        add = false;
                                    }
                                }
                            }
                            if (add)
                            {
                                owner.KQ.ListAdd(contact);
                                contact.AU();
                            }
                        }
                        if (ZMF.Merge == mode)
                        {
                            foreach (QMF contact in existingContacts.Values)
                            {
                                owner.KQ.ListAdd(contact);
                                contact.AU();
                            }
                        }
                    }

                    // The Synced marks are set after the reader is disposed but still inside the
                    // lock.
                    owner.EH.NHB(ZGK.Synced);
                    owner.KQ.NHB(ZGK.Synced);

                    this.IC(0 * progressScale);

                    r = true;
                }
            }
            catch (Exception ex)
            {
                r = false;
                VPK.I(ex);
            }
            finally
            {
                connection.Z(AMDeviceResKey.MediaDomain);
            }
            return r;
        }

        /// <summary>
        /// Guards against completing the task twice when the copy reports after the task has
        /// already finished.
        /// </summary>
        private void OnSyncCompleted(object sender, SyncCompletedEventArgs e)
        {
            if (false == this.IsCompleted)
            {
                this.ZE(e.IsSuccessCompleted);
            }
        }

        public string VF
        {
            get
            {
                return addressBookPath;
            }
        }
        public string WF
        {
            get
            {
                return imagesPath;
            }
        }
        public string XF
        {
            get
            {
                return accountsPath;
            }
        }
    }

    /// <summary>
    /// Device-backed file system root. It owns the task queue that item changes are pushed onto and
    /// the ENF volume list returned by RE.
    /// </summary>
    internal class DNF : JYF, SAI, FHK, DBI
    {
        private ENF storages;
        private YUK taskQueue;

        public DNF(NYF device) : base(device)
        {
            this.storages = new ENF(this);
            this.taskQueue = new YUK();
        }

        public RJL QE
        {
            get
            {
                return JNK.I;
            }
        }
        public TAI RE
        {
            get
            {
                return storages;
            }
        }
        /// <summary>
        /// Each call builds a new parentless HNF for path, so no child listing is shared between
        /// calls.
        /// </summary>
        public YAI SE(string path, string filter)
        {
            HNF root = new HNF(this, null, path);
            YAI r = root.SE(filter);
            return r;
        }
        /// <summary>
        /// TE and UE both call taskQueue.Z(); TE always returns true.
        /// </summary>
        public bool TE()
        {
            taskQueue.Z();
            return true;
        }
        public void UE()
        {
            this.taskQueue.Z();
        }
        /// <summary>
        /// Only enqueues the task; when it runs depends on the queue.
        /// </summary>
        public void NHB(ITK task)
        {
            taskQueue.AB(task);
        }
        public AGK VE(int timeout, SyncCompletedHandler handler, object state)
        {
            return this.taskQueue.Z(timeout, handler, state);
        }
        public bool WE
        {
            get
            {
                return taskQueue.Z;
            }
        }
        /// <summary>
        /// Constant -1, returned regardless of state.
        /// </summary>
        public int XE
        {
            get
            {
                return -1;
            }
        }
    }
    /// <summary>
    /// List of FNF volumes rebuilt by Refresh. SyncVersion increases each time it is rebuilt, so
    /// callers can detect a new list.
    /// </summary>
    internal class ENF : List<UAI>, TAI, ICollection, IEnumerable, VGK
    {
        private DNF owner;
        private ZGK syncState;
        private int syncVersion;

        public ENF(DNF owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// Returns the first volume whose root path matches path according to QE.JB, or null if
        /// none matches.
        /// </summary>
        public UAI OD(string path)
        {
            foreach (UAI r in this)
            {
                if (owner.QE.JB(path, ((PJL)r.I).SG))
                {
                    return r;
                }
            }
            return null;
        }
        /// <summary>
        /// Wraps Refresh in a task, calls IB on it and returns it to the caller.
        /// </summary>
        public AGK Z(SyncCompletedHandler handler, object state)
        {
            ITK r = ITK.VF(string.Empty, new USK(Refresh), null, handler, state);
            r.IB();
            return r;
        }
        /// <summary>
        /// Waits on YPK.I for the forced update of owner.PS.CC, then clears the list. It adds one
        /// FNF for each of the three storage entries (DD, UQ, VQ) whose state is Ready, so the list
        /// holds zero to three volumes.
        /// </summary>
        private bool Refresh(ITK task, object state)
        {
            VEI info = owner.PS.CC;

            task.UE(YPK.I(info, YGK.Forced));
            this.Clear();

            WEI storage = info.DD;

            if (storage.DB == XEI.Ready)
            {
                base.Add(new FNF(owner, storage));
            }
            storage = info.UQ;

            if (storage.DB == XEI.Ready)
            {
                base.Add(new FNF(owner, storage));
            }
            storage = info.VQ;

            if (storage.DB == XEI.Ready)
            {
                base.Add(new FNF(owner, storage));
            }

            // These are set only after the list has been rebuilt; a failing YPK.I call leaves the
            // previous state and version unchanged.
            syncState = ZGK.Synced;
            syncVersion++;

            return true;
        }

        public ZGK SyncState
        {
            get
            {
                return syncState;
            }
        }
        public int SyncVersion
        {
            get
            {
                return syncVersion;
            }
        }
        public AHK CB
        {
            get
            {
                return AHK.Device;
            }
        }

        bool TAI.QN(UAI item)
        {
            return this.Contains(item);
        }
        UAI TAI.this[int index]
        {
            get
            {
                return this[index];
            }
        }
    }

    /// <summary>
    /// Volume snapshot taken from a WEI when it is constructed; later changes to the WEI are not
    /// reflected.
    /// </summary>
    internal class FNF : UAI, FJL
    {
        private DNF owner;
        private string name;
        private long totalSpace;
        private long freeSpace;
        private long availableSpace;
        private bool isReady;
        private PXH kind;

        private WAI root;

        public FNF(DNF owner, WEI info)
        {
            this.owner = owner;

            this.totalSpace = info.I;
            this.freeSpace = info.Z;
            this.availableSpace = info.Z;
            this.isReady = XEI.Ready == info.DB;
            this.kind = info.BB;
            // Only PXH.System, User and Shared get a name; any other kind leaves name null, so DB
            // returns null.
            switch (info.BB)
            {
                case PXH.System:
                    {
                        this.name = VZF.I(20513);
                        break;
                    }
                case PXH.User:
                case PXH.Shared:
                    {
                        this.name = VZF.I(20526);
                        break;
                    }
                default:
                    {
                        break;
                    }
            }

            // The root directory comes from info.CB and has no parent.
            root = new HNF(owner, null, info.CB);

        }

        public WAI I
        {
            get
            {
                return root;
            }
        }
        AJL FJL.I
        {
            get
            {
                return I;
            }
        }

        public long AB
        {
            get
            {
                return totalSpace;
            }
        }
        public long BB
        {
            get
            {
                return freeSpace;
            }
        }
        public long CB
        {
            get
            {
                return availableSpace;
            }
        }
        public string DB
        {
            get
            {
                return name;
            }
        }
        public string EB
        {
            get
            {
                return string.Empty;
            }
        }
        public System.IO.DriveType FB
        {
            get
            {
                return System.IO.DriveType.Removable;
            }
        }
        public string GB
        {
            get
            {
                return string.Empty;
            }
        }
        public PXH HB
        {
            get
            {
                return kind;
            }
        }
        public bool IB
        {
            get
            {
                return isReady;
            }
        }
    }

    /// <summary>
    /// Base for device file system items. It keeps the owning DNF and a lazily created parent
    /// directory, and it turns subclass tasks from AF into queued work.
    /// </summary>
    internal abstract class GNF : DTB, GHK, PJL, MJL, JJL, LJL, OJL
    {
        protected DNF owner;
        protected HNF parent;

        public abstract ITK AF(SyncItemCompletedHandler handler, object state);

        public GNF(DNF owner, HNF parent, string path) : base(path)
        {
            this.owner = owner;
            this.parent = parent;
        }

        /// <summary>
        /// Builds the subclass's task through AF and enqueues it on the owner's queue before
        /// returning it, so the caller gets a task that is already scheduled.
        /// </summary>
        public AGK AB(SyncItemCompletedHandler handler, object state)
        {
            ITK r = AF(handler, state);
            this.owner.NHB(r);
            return r;
        }

        void MJL.GF()
        {
            this.owner.GF(base.SG);
        }
        /// <summary>
        /// Reloads the item's metadata from owner.EK. When EK returns null, nothing changes. The
        /// updates sit between XZ and YZ.
        /// </summary>
        public void DF()
        {
            ABI r = owner.EK(base.SG);
            if (null != r)
            {
                base.XZ();
                base.BE = r.I;
                base.MB = RPK.CB(r.I);
                base.HZ = r.CB;
                base.IZ = r.DB;
                // EB true marks a directory, otherwise the item is a file.
                base.KZ = r.EB ? NJL.Directory : NJL.File;

                // JAB is true when bit value 2 of BB is clear. For example, BB = 1 gives true and
                // BB = 3 gives false.
                base.JAB = ((int)r.BB & 2) != 2;

                // GAB is copied only when QCG.I returns an INF for this item; directories skip it.
                INF o = QCG.I(this);
                if (null != o)
                {
                    o.GAB = r.AB;
                }
                base.YZ();
            }
        }

        public RJL QE
        {
            get
            {
                return JNK.I;
            }
        }
        public DNF IGB
        {
            get
            {
                return owner;
            }
        }
        /// <summary>
        /// A parent is created on first access from the parent part of SG (via RPK.AB) and cached
        /// in the field, so later calls return the same HNF.
        /// </summary>
        public HNF IAB
        {
            get
            {
                if (null == parent)
                {
                    parent = new HNF(owner, null, RPK.AB(base.SG));
                }
                return parent;
            }
        }
        AJL PJL.IAB
        {
            get
            {
                return this.IAB;
            }
        }
    }

    internal partial class HNF : GNF, WAI, VAI, FWH, PJL, JJL, LJL, OJL, GHK, EJL, AJL, CJL, DJL, MJL, QJL
    {
        private JNF children;

        /// <summary>
        /// Copies HZ, IZ and JZ from an existing source item. The path-only constructor below
        /// leaves them at their defaults.
        /// </summary>
        public HNF(DNF owner, HNF parent, AJL source) : base(owner, parent, ((PJL)source).SG)
        {
            base.KZ = NJL.Directory;
            base.HZ = ((OJL)source).HZ;
            base.IZ = ((OJL)source).IZ;
            base.JZ = ((OJL)source).JZ;
            base.OB = base.OB | FileAttributes.Directory;
        }
        public HNF(DNF owner, HNF parent, string path) : base(owner, parent, path)
        {
            base.KZ = NJL.Directory;
            base.OB = base.OB | FileAttributes.Directory;
        }
        /// <summary>
        /// Combines this directory's own change with its children's changes into one RUK task.
        /// Added creates the directory, Deleted removes it, and Modified runs PHB. Only a children
        /// listing that has already been loaded adds the children's tasks, so unloaded subtrees
        /// contribute nothing.
        /// </summary>
        public override ITK AF(SyncItemCompletedHandler handler, object userState)
        {
            RUK rTasks = new RUK(null, WZF.I);

            ITK rTask;
            IWH itemState = base.FAB;
            switch (itemState)
            {
                case IWH.Added:
                    {
                        rTask = new ZTB(new USK(CreateDirectory), null, null, null, handler, this);
                        rTasks.VF(rTask);
                        break;
                    }
                case IWH.Deleted:
                    {
                        rTask = new ZTB(new USK(DeleteDirectory), null, null, null, handler, this);
                        rTasks.VF(rTask);
                        break;
                    }
                case IWH.Modified:
                    {
                        rTask = new ZTB(new USK(PHB), null, null, null, handler, this);
                        rTasks.VF(rTask);
                        break;
                    }
                default:
                    {
                        break;
                    }
            }

            if (null != children)
            {
                ITK rChildTask = children.AF(null, handler, userState);
                rTasks.VF(rChildTask);
            }

            return rTasks;
        }
        private bool CreateDirectory(ITK task, object state)
        {
            string path = base.SG;
            // IZ is written only when the directory was created; a failed create returns false
            // without touching it.
            bool r = owner.UFB.HB(path);
            if (r)
            {
                owner.UFB.DB(path, base.IZ);
            }
            return r;
        }
        private bool DeleteDirectory(ITK task, object state)
        {
            // Passes true to DB for the delete.
            return owner.UFB.DB(base.SG, true);
        }
        public void FF()
        {
            this.owner.GK(base.SG);
        }
        public void GF(bool value)
        {
            this.owner.IK(base.SG, value);
        }
        public NJL LF(string name)
        {
            return owner.UFB.DB(RPK.AB(base.SG, name));
        }
        public PJL MF(string name, NJL kind)
        {
            return owner.UFB.DB(RPK.AB(base.SG, name), kind);
        }
        /// <summary>
        /// HF and IF only build item objects under this path; nothing is created on the device
        /// until a task runs.
        /// </summary>
        public EJL HF(string name)
        {
            return new HNF(owner, this, RPK.AB(base.SG, name));
        }
        public IJL IF(string name)
        {
            return new INF(owner, this, RPK.AB(base.SG, name));
        }
        HJL AJL.IF(string name)
        {
            return this.IF(name);
        }
        AJL AJL.HF(string name)
        {
            return this.HF(name);
        }
        public YAI NF
        {
            get
            {
                return SE(string.Empty);
            }
        }
        /// <summary>
        /// The child listing is created once; on later calls the filter is ignored and the cached
        /// listing is returned.
        /// </summary>
        internal YAI SE(string filter)
        {
            if (null == children)
            {
                children = new JNF(this, filter);
            }
            return children;
        }
        /// <summary>
        /// Loads the children (waiting on any sync task YPK.I returns), then returns a new list
        /// holding only items whose KZ ENK.I accepts for kinds.
        /// </summary>
        public ICollection<PJL> SE(BJL kinds)
        {
            YAI r = this.NF;
            AGK sync = YPK.I(r, YGK.None);
            if (null != sync)
            {
                sync.BE();
            }

            List<PJL> items = new List<PJL>();
            foreach (object entry in (IEnumerable)r)
            {
                PJL item = RCG.I(entry);
                if (ENK.I(kinds, item.KZ))
                {
                    items.Add(item);
                }
            }
            return items;
        }

        EJL QJL.IAB
        {
            get
            {
                return this.IAB;
            }
        }
    }

    internal partial class INF : GNF, XAI, VAI, FWH, PJL, JJL, LJL, OJL, GHK, IJL, HJL, KJL, UJL, YIL, MJL, QJL
    {
        public INF(DNF owner, HNF parent, HJL source) : base(owner, parent, ((PJL)source).SG)
        {
            base.KZ = NJL.File;
            base.GAB = ((KJL)source).GAB;
            base.HZ = ((OJL)source).HZ;
            base.IZ = ((OJL)source).IZ;
            base.JZ = ((OJL)source).JZ;
        }
        public INF(DNF owner, HNF parent, string path) : base(owner, parent, path)
        {
            base.KZ = NJL.File;
        }
        /// <summary>
        /// Maps the file's IWH state to a single task: Added does nothing and succeeds, Deleted
        /// removes the file on the device, and Modified runs PHB. Any other state returns the
        /// default UCG.I.
        /// </summary>
        public override ITK AF(SyncItemCompletedHandler handler, object state)
        {
            ZTB rTask = UCG.I;
            switch (base.FAB)
            {
                case IWH.Added:
                    {
                        rTask = new ZTB(new USK(AcceptAdded), null, null, null, handler, this);
                        break;
                    }
                case IWH.Deleted:
                    {
                        rTask = new ZTB(new USK(DeleteFile), null, null, null, handler, this);
                        break;
                    }
                case IWH.Modified:
                    {
                        rTask = new ZTB(new USK(PHB), null, null, null, handler, this);
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
            return rTask;
        }
        private bool AcceptAdded(ITK task, object state)
        {
            return true;
        }
        private bool DeleteFile(ITK task, object state)
        {
            return owner.UFB.DB(base.SG);
        }
        /// <summary>
        /// Calls AU only after a successful sync of an item that had a pending state.
        /// </summary>
        private void OnSyncCompleted(object sender, SyncCompletedEventArgs e)
        {
            if (IHK.Success == e.Result)
            {
                if (IWH.None != base.FAB)
                {
                    this.AU();
                }
            }
        }

        /// <summary>
        /// Copies GAB from the source right away, then queues the Upload task; the other metadata
        /// is updated only after the upload succeeds.
        /// </summary>
        public AGK GB(UJL source, SyncCompletedHandler handler, object state)
        {
            base.GAB = ((KJL)source).GAB;

            ITK rTask = ITK.VF<UJL>(string.Empty, new HUK<UJL>(Upload), source, handler, state);
            owner.NHB(rTask);

            return rTask;
        }
        private bool Upload(ITK task, UJL source)
        {
            // task.UE returns the outcome of the owner's WJ transfer for this path; metadata is
            // copied only when it succeeds.
            bool r = task.UE(owner.WJ(base.SG, source, null, WZF.I));
            if (r)
            {
                // TCG.I may return null for a source without file metadata; then only AU runs and
                // HZ, IZ and JZ keep their old values.
                HJL rInfo = TCG.I(source);
                if (null != rInfo)
                {
                    base.HZ = ((OJL)rInfo).HZ;
                    base.IZ = ((OJL)rInfo).IZ;
                    base.JZ = ((OJL)rInfo).JZ;
                    base.GAB = ((KJL)rInfo).GAB;
                }

                this.AU();
            }
            return r;
        }
        public AGK FB(YIL target, SyncCompletedHandler handler, object state)
        {
            return owner.IF(base.SG, target, handler, state);
        }
        public AGK PF(string name, bool value, SyncCompletedHandler handler, object state)
        {
            return owner.UFB.DB(base.SG, name, value, handler, state);
        }
        public AGK HB(YIL target, System.Drawing.Size size, SyncCompletedHandler handler, object state)
        {
            return owner.HB(target, base.SG, size, handler, state);
        }
        /// <summary>
        /// QF opens for read, FF opens for read-write, and EB passes the caller's mode through; all
        /// three go through owner.EB on this path.
        /// </summary>
        public System.IO.Stream QF(System.IO.FileOptions options)
        {
            return owner.EB(base.SG, ZIL.Read, options);
        }
        /// <summary>
        /// Copies the contents into target through streams and then copies each of HZ, JZ and IZ
        /// for which YNK.I returns true. Both streams are disposed before the metadata is set. DF
        /// on the target then reloads its metadata.
        /// </summary>
        public void YGB(IJL target, bool overwrite)
        {
            using (System.IO.Stream r = VRK.AB((YIL)target))
            {
                using (System.IO.Stream source = QF(FileOptions.SequentialScan))
                {
                    KSK.I(source, r);
                }
            }

            if (YNK.I(base.HZ))
            {
                ((OJL)target).HZ = base.HZ;
            }
            if (YNK.I(base.JZ))
            {
                ((OJL)target).JZ = base.JZ;
            }
            if (YNK.I(base.IZ))
            {
                ((OJL)target).IZ = base.IZ;
            }
            ((PJL)target).DF();
        }
        public System.IO.Stream FF(System.IO.FileOptions options)
        {
            return owner.EB(base.SG, ZIL.ReadWrite, options);
        }
        public System.IO.Stream EB(ZIL mode, System.IO.FileOptions options)
        {
            return owner.EB(base.SG, mode, options);
        }
        EJL QJL.IAB
        {
            get
            {
                return this.IAB;
            }
        }
        /// <summary>
        /// Both interfaces' parent properties return the same lazily created parent HNF.
        /// </summary>
        AJL HJL.UB
        {
            get
            {
                return this.IAB;
            }
        }
        string HJL.NB
        {
            get
            {
                return base.NB;
            }
        }
        bool HJL.JAB
        {
            get
            {
                return base.JAB;
            }
        }
        long KJL.GAB
        {
            get
            {
                return base.GAB;
            }
        }
    }
}
