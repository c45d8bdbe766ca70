/*
 * Models a device's media library for syncing. VVF holds a content list (WVF) of YVF items, a
 * collections list, a connection, a sync state and two version counters. Each YVF owns a ZVF list
 * of BWF media. Loading runs a task that reads a database with FQF, parses it with GQF, and then
 * marks the state Clean or Dirty. Saving first queues every item's change actions on the
 * connection and then starts a sync. OnSyncCompleted accepts all pending changes only when the
 * sync succeeds. Media edits flow upward: ZVF.EN calls the content list's NHB, and YVF listens to
 * its ZVF to flag itself as changed.
 */
namespace IOSDevice
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Collections;
    using System.Drawing;
    using System.Threading;


    using ZALRELIN;
    using ZALRELIN.Device;
    using ZALRELIN.Media;

    /// <summary>
    /// Device-level library object that ties the content list, collections, connection and sync
    /// state together. It implements many interfaces, so several members appear twice: once public
    /// and once as an explicit implementation returning the same field.
    /// </summary>
    internal class VVF : LDI, FHK, IDisposable, NBI, DBI, EHK, CHK, VGK, BHK, TXH, VXH
    {
        /// <summary>
        /// Formats reported by GC for devices whose major version is below 11.
        /// </summary>
        private static string[] supportedFormats = new string[] { VZF.I(123836), VZF.I(146698), VZF.I(146707), VZF.I(123757), VZF.I(146714), VZF.I(146721), VZF.I(146730), VZF.I(146737), VZF.I(35023), VZF.I(35002), VZF.I(35016), VZF.I(35009) };
        /// <summary>
        /// Same entries as supportedFormats plus two more; GC returns this array when the device's
        /// major version is 11 or higher.
        /// </summary>
        private static string[] supportedFormatsIOS11 = new string[] { VZF.I(123836), VZF.I(146698), VZF.I(146707), VZF.I(123757), VZF.I(146714), VZF.I(146721), VZF.I(146730), VZF.I(146737), VZF.I(35023), VZF.I(35002), VZF.I(35016), VZF.I(35009), VZF.I(146746), VZF.I(146755) };
        /// <summary>
        /// Held per instance; Load clears or sets the Artwork flag for this device, which changes
        /// what CB reports for this instance only.
        /// </summary>
        private AHK features = AHK.Media | AHK.Artwork;
        private NYF device;
        private WVF contents;
        private HRF collections;
        private ZGK syncState;
        private XWF options;
        private YUK connection;
        private ICollection<FXF> screenSizes;
        private ICollection<FXF> displayScreenSizes;
        private object syncRoot;
        /// <summary>
        /// Raised only by NHB(int), which never lowers it, and by NHB(), which pre-increments it;
        /// for example, at 5 NHB() returns 6.
        /// </summary>
        private int lastSyncVersion;
        /// <summary>
        /// Counterpart of lastSyncVersion driven by OHB(int) and OHB(), with the same never-lower
        /// and pre-increment rules.
        /// </summary>
        private int lastFormatVersion;
        internal int aad;
        /// <summary>
        /// The finalizer passes false, so the connection is left alone; other managed objects may
        /// already be finalized at that point.
        /// </summary>
        ~VVF() { this.Dispose(false);  }
        public void Dispose()
        {
            this.Dispose(true);
            // Suppressing finalization stops the finalizer from calling Dispose a second time
            // after an explicit dispose.
            System.GC.SuppressFinalize(this);
        }
        protected void Dispose(bool disposing)
        {
            if (disposing == true)
            {
                this.connection.Z();
            }
        }

        public bool WE
        {
            get
            {
                return this.connection.Z;
            }
        }

        public int XE
        {
            get
            {
                return -1;
            }
        }


        /// <summary>
        /// Reports success regardless of what connection.Z does; AF calls it before it queues any
        /// item actions.
        /// </summary>
        public bool TE()
        {
            this.connection.Z();
            return true;
        }

        public void UE()
        {
            this.connection.Z();
        }

        /// <summary>
        /// Uses version -1 and no callback, the same defaults that AF passes when it starts a save.
        /// </summary>
        public AGK VE()
        {
            return this.VE(-1, null, null);
        }

        public AGK VE(int version, Device.SyncCompletedHandler handler, object state)
        {
            return this.connection.Z(version, handler, state);
        }

        internal void NHB(ITK task)
        {
            this.connection.AB(task);
        }

        /// <summary>
        /// syncState is set to Syncing before the task starts, so SyncState reads Syncing until
        /// Load stores Clean or Dirty.
        /// </summary>
        public AGK Z(Device.SyncCompletedHandler handler, object state)
        {
            ITK task = this.CreateLoadTask(handler, state);
            this.syncState = ZGK.Syncing;
            task.IB();
            return task;
        }

        private ITK CreateLoadTask(Device.SyncCompletedHandler handler, object state)
        {
            return new ITK(new USK(this.Load), null, handler, state);
        }

        /// <summary>
        /// Load step that refreshes the Artwork flag, reads the device database through FQF, and
        /// parses it with GQF. Any failure leaves result false, which logs an error and sets the
        /// state to Dirty.
        /// </summary>
        private bool Load(ITK task, object state)
        {
            bool result = false;
            // Artwork support depends on the device, so the flag is set again on every load rather
            // than once.
            if (!this.device.VC.I.EB)
            {
                features &= ~AHK.Artwork;
            }
            else
            {
                features |= AHK.Artwork;
            }

            task.VF = 3;
            task.VE(this.connection.BB((Device.SyncCompletedHandler)null, null));
            FQF readTask = new FQF(this, true, null, null);
            // The parse runs only when the read task succeeds; otherwise result stays false.
            if (task.UE((ITK)readTask))
            {
                task.ZF();
                // The using block disposes the database read by FQF once parsing ends, even if GQF
                // throws.
                using (EWF database = readTask.VF)
                {
                    GQF parseTask = new GQF(this, database);
                    result = task.UE((ITK)parseTask);
                }
            }

            // On success the content list's NHB runs, and that call creates the root item if it is
            // missing.
            if (result)
            {
                this.syncState = ZGK.Clean;
                ((FTB)this.contents).NHB();
            }
            else
            {
                // The error log includes the device's display name so failures can be told apart
                // per device.
                VPK.I(ZAG.I(this.device.SC.DisplayName, VZF.I(146548)), UPK.Error);
                this.syncState = ZGK.Dirty;
            }
            return result;
        }

        public AGK AB(Device.SyncCompletedHandler handler, object state)
        {
            return this.AB(handler, null, state);
        }

        public AGK AB(Device.SyncCompletedHandler handler, Device.SyncItemCompletedHandler itemHandler, object state)
        {
            AGK result = this.AF(handler, itemHandler, state);
            return result;
        }

        /// <summary>
        /// Builds one action per content item from its current change state and queues it on the
        /// connection. The sync then starts with version -1 and the caller's completion handler.
        /// </summary>
        public AGK AF(Device.SyncCompletedHandler handler, Device.SyncItemCompletedHandler itemHandler, object state)
        {
            this.TE();
            foreach (YVF item in this.contents)
            {
                this.connection.Z(item.AF(itemHandler, state));
            }
            return this.VE(-1, handler, state);
        }

        /// <summary>
        /// Splits the connection's pending work into deletes and updates. Updates go to two
        /// writers, weighted by their share of all operations. Example: 2 deletes, 3 display
        /// updates and 5 other updates give a total of 10, so the shares are 0.3 and 0.5. The
        /// delete task is started on its own with IB when updates exist, and is only run as a
        /// subtask when there are none.
        /// </summary>
        private bool SaveChanges(ITK task, object state)
        {
            bool result = true;
            int total = 0;
            EQF deleteTask = null;
            ICollection<DQF> deletes = this.connection.Z<DQF>();
            if (deletes.Count > 0)
            {
                total += deletes.Count;
                deleteTask = new EQF(this.device, deletes, null, null);
            }

            ICollection<RXF> updates = this.connection.Z<RXF>();
            total += updates.Count;
            if (updates.Count > 0)
            {
                if (deleteTask != null)
                {
                    deleteTask.IB();
                }

                List<RXF> displayUpdates = new List<RXF>();
                List<RXF> otherUpdates = new List<RXF>();
                foreach (RXF update in updates)
                {
                    AXF action = update as AXF;
                    // Only AXF updates whose VF.NHB category is RootDisplay go to the display
                    // writer (ZOF); all other updates go to ZWF.
                    if (action != null && action.VF.NHB.Category == EYH.RootDisplay)
                    {
                        displayUpdates.Add(update);
                        continue;
                    }
                    otherUpdates.Add(update);
                }

                if (displayUpdates.Count > 0)
                {
                    double share = (double)displayUpdates.Count / (double)total;
                    ZOF displayWriter = new ZOF(this.device.VC, displayUpdates, this, null, null);
                    result = task.VE((AGK)displayWriter, share);
                }

                if (otherUpdates.Count > 0)
                {
                    double share = (double)otherUpdates.Count / (double)total;
                    ZWF writer = new ZWF(this.device.VC, otherUpdates, this, null, null);
                    // When both writers run, result holds the outcome of the second writer.
                    result = task.VE((AGK)writer, share);
                }
            }
            else if (deleteTask != null)
            {
                result = task.UE((AGK)deleteTask, task.WF);
            }
            return result;
        }

        private bool CompleteSync(ITK task, object state)
        {
            return true;
        }

        public AGK XB(Device.SyncCompletedHandler handler, object state)
        {
            // The delegate + combines OnSyncCompleted with the caller's handler. A multicast
            // delegate invokes in order, so the library state is updated before the caller is
            // notified.
            ITK task = new ITK(new USK(this.Revert), null, new Device.SyncCompletedHandler(this.OnSyncCompleted) + handler, state);
            task.IB();
            return task;
        }

        /// <summary>
        /// Calls GF on every media entry of Root items and on qualifying Root collections, and
        /// clears collections that allow volume changes. It then runs an empty ZWF writer as a
        /// subtask and returns that writer's outcome.
        /// </summary>
        private bool Revert(ITK task, object state)
        {
            foreach (QDI item in this.contents)
            {
                if (((AYH)item).Category == EYH.Root)
                {
                    // Counting down from the last index means that if GF removes the current
                    // entry, the indices still to visit are unaffected.
                    for (int i = ((ICollection)item.HBB).Count - 1; i >= 0; i--)
                    {
                        MDI media = item.HBB[i];
                        ((FWH)media).GF();
                    }
                }
            }

            foreach (JRF collection in this.collections)
            {
                // Only Root collections whose NHB is true are touched. GF needs MediaWriteOK, and
                // clearing the members needs VolumeOK; a collection with both flags gets both
                // steps.
                if (collection.Category == EYH.Root && ((GTB<JRF.IRF>)collection).NHB)
                {
                    if ((collection.OB & QXH.MediaWriteOK) == QXH.MediaWriteOK)
                    {
                        collection.GF();
                    }
                    if ((collection.OB & QXH.VolumeOK) == QXH.VolumeOK)
                    {
                        collection.HBB.Clear();
                    }
                }
            }

            // A writer with a zero-capacity empty update list, started with IB before it is handed
            // to the task.
            ZWF writer = new ZWF(this.device.VC, new List<RXF>(0), this, null, null);
            writer.IB();
            return task.VE((AGK)writer);
        }

        /// <summary>
        /// On success, AcceptChanges runs on the content list, on each item's media list, on the
        /// collections and on each collection's members, and the state becomes Clean. Any other
        /// result sets Dirty without accepting anything.
        /// </summary>
        private void OnSyncCompleted(object sender, Device.SyncCompletedEventArgs e)
        {
            if (e.Result == IHK.Success)
            {
                this.contents.AcceptChanges();
                foreach (YVF item in this.contents)
                {
                    item.HBB.AcceptChanges();
                }

                this.collections.AcceptChanges();
                foreach (JRF collection in this.collections)
                {
                    collection.HBB.AcceptChanges();
                }

                this.contents.NHB();
                this.syncState = ZGK.Clean;
            }
            else
            {
                this.syncState = ZGK.Dirty;
            }
        }

        /// <summary>
        /// Load and Reload return an already-finished TTK(true) when the state is Clean; otherwise
        /// they start a fresh load. Revert starts XB. Any other kind throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public AGK YB(OBI kind, Device.SyncCompletedHandler handler, object state)
        {
            switch (kind)
            {
            case OBI.Load:
            case OBI.Reload:
                if (this.syncState == ZGK.Clean)
                {
                    return new TTK(true, handler, state);
                }
                return this.Z(handler, state);
            case OBI.Revert:
                return this.XB(handler, state);
            default:
                throw new ArgumentOutOfRangeException(VZF.I(4948));
            }
        }

        public AGK ZB(OBI kind, Device.SyncCompletedHandler handler, object state)
        {
            return null;
        }

        public void NHB(int version)
        {
            if (version > this.lastSyncVersion)
            {
                this.lastSyncVersion = version;
            }
        }

        public int NHB()
        {
            return ++this.lastSyncVersion;
        }

        public void OHB(int version)
        {
            if (version > this.lastFormatVersion)
            {
                this.lastFormatVersion = version;
            }
        }

        public int OHB()
        {
            return ++this.lastFormatVersion;
        }

        /// <summary>
        /// Each call returns a fresh key built by COK.I from a new Guid, so repeated calls differ;
        /// RootItem uses it for the key of the item it creates.
        /// </summary>
        public string apk()
        {
            return COK.I(Guid.NewGuid());
        }

        /// <summary>
        /// Linear search over every item's media list that returns the first BWF whose NHB equals
        /// id, or null when nothing matches.
        /// </summary>
        internal BWF OD(int id)
        {
            foreach (QDI item in this.contents)
            {
                foreach (BWF media in (IEnumerable)item.HBB)
                {
                    if (media.NHB == id)
                    {
                        return media;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Same scan as the id overload, but the match is decided by ZZF.I comparing the media's
        /// NHB with name.
        /// </summary>
        internal BWF OD(string name)
        {
            foreach (QDI item in this.contents)
            {
                foreach (BWF media in (IEnumerable)item.HBB)
                {
                    if (ZZF.I(media.NHB, name))
                    {
                        return media;
                    }
                }
            }
            return null;
        }

        public FXF NHB(Size size)
        {
            return this.FindScreenSize(size, this.ScreenSizes);
        }

        /// <summary>
        /// Picks the allowed candidate whose padded area is closest to the requested area, stopping
        /// at the first exact match. Example: a request of 640x480 gives 307200; a candidate with
        /// ads 600, adu.EB 40, adt 480 and adu.DB 0 also gives 640*480, so the difference is 0 and
        /// it is chosen at once. Ties keep the earlier candidate because the test is strictly less
        /// than. A null list returns null.
        /// </summary>
        private FXF FindScreenSize(Size size, ICollection<FXF> sizes)
        {
            int bestDifference = int.MaxValue;
            int area = size.Width * size.Height;
            FXF result = null;
            if (sizes == null)
            {
                return null;
            }

            OYE info = this.device.VC.I;
            foreach (FXF candidate in sizes)
            {
                int difference = Math.Abs((candidate.ads + candidate.adu.EB) * (candidate.adt + candidate.adu.DB) - area);
                if (candidate.I(info) || candidate.Z(info))
                {
                    if (difference == 0)
                    {
                        result = candidate;
                        break;
                    }
                    if (difference < bestDifference)
                    {
                        result = candidate;
                        bestDifference = difference;
                    }
                }
            }
            return result;
        }


        /// <summary>
        /// apl and apm wrap Monitor.Enter and Monitor.Exit on syncRoot. They must be paired on the
        /// same thread, because Monitor.Exit throws when the lock is not held.
        /// </summary>
        public void apl()
        {
            Monitor.Enter(this.syncRoot);
        }

        public void apm()
        {
            Monitor.Exit(this.syncRoot);
        }

        internal NYF PS
        {
            get
            {
                return this.device;
            }
        }

        public object SyncRoot
        {
            get 
            { 
                return this.syncRoot; 
            }
        }

        /// <summary>
        /// Loaded lazily from the device info. If the lookup returns null, an error is logged and
        /// the field stays null, so the next read tries again.
        /// </summary>
        public ICollection<FXF> ScreenSizes
        {
            get
            {
                if (this.screenSizes == null)
                {
                    this.screenSizes = GXF.I(this.device.VC.I.Z, this.device.VC.I.I, this.device.VC.I);
                    if (this.screenSizes == null)
                    {
                        VPK.I(VZF.I(146595), UPK.Error);
                    }
                }
                return this.screenSizes;
            }
        }

        /// <summary>
        /// Same lazy pattern as ScreenSizes, but built from the whole VC object, with the same
        /// retry when the result is null.
        /// </summary>
        public ICollection<FXF> ScreenSizesDisplay
        {
            get
            {
                if (this.displayScreenSizes == null)
                {
                    this.displayScreenSizes = GXF.I(this.device.VC);
                    if (this.displayScreenSizes == null)
                    {
                        VPK.I(VZF.I(146595), UPK.Error);
                    }
                }
                return this.displayScreenSizes;
            }
        }

        internal XWF Options
        {
            get
            {
                if (this.options == null)
                {
                    this.options = new XWF(this.device);
                }
                return this.options;
            }
        }

        internal YUK Connection
        {
            get
            {
                return this.connection;
            }
        }

        public WVF MW
        {
            get
            {
                return this.contents;
            }
        }

        RDI LDI.MW
        {
            get
            {
                return this.contents;
            }
        }

        HCI TXH.TN
        {
            get
            {
                return this.collections;
            }
        }

        public HRF Collections
        {
            get
            {
                return this.collections;
            }
        }

        /// <summary>
        /// Sum of ExitsCount over every content item's media list.
        /// </summary>
        public int VN
        {
            get
            {
                int count = 0;
                foreach (YVF item in this.contents)
                {
                    count += item.HBB.ExitsCount;
                }
                return count;
            }
        }

        /// <summary>
        /// Reading RootItem creates an empty root when none exists, so this returns 0 in that case
        /// instead of failing.
        /// </summary>
        public int PHB
        {
            get
            {
                int count = 0;
                YVF root = this.contents.RootItem;
                if (root != null)
                {
                    count = root.HBB.Count;
                }
                return count;
            }
        }

        public DHK BB
        {
            get
            {
                return DHK.IOSDevice;
            }
        }

        /// <summary>
        /// A stored Clean is reported as Dirty when the root item has no media and both Options.EB
        /// and device.FC.CD are true. The setter writes the raw field without that adjustment.
        /// </summary>
        public ZGK SyncState
        {
            get
            {
                if (this.syncState == ZGK.Clean && this.PHB == 0 && this.Options.EB && this.device.FC.CD)
                {
                    return ZGK.Dirty;
                }
                return this.syncState;
            }
            internal set
            {
                this.syncState = value;
            }
        }

        public int SyncVersion
        {
            get
            {
                return this.contents.SyncVersion;
            }
        }

        /// <summary>
        /// Returns the per-instance flags as Load last left them, so before the first load Artwork
        /// is still set.
        /// </summary>
        public AHK CB
        {
            get
            {
                return features;
            }
        }

        public string[] GC
        {
            get
            {
                if (this.device.VC.I.I.Major >= 11)
                {
                    return VVF.supportedFormatsIOS11;
                }
                else
                {
                    return VVF.supportedFormats;
                }
            }
        }

        public AXH HC
        {
            get
            {
                return RQI.AB(this.device.SC.ScreenSize, MediaType.Video, TUD.VPlayer);
            }
        }

        public WXH IC
        {
            get
            {
                return WXH.VPlayer;
            }
        }
    }

    /// <summary>
    /// List of the device's top-level YVF items. It hands out a Root item on demand and offers name
    /// and category lookups.
    /// </summary>
    internal class WVF : DataItemList<YVF, QDI>, RDI, HWH
    {
        private VVF owner;

        internal WVF(VVF owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// Ignores both arguments and always returns the root item, creating it if needed.
        /// </summary>
        public QDI I(string name, EYH category)
        {
            return this.RootItem;
        }

        /// <summary>
        /// Reading RootItem forces the root to exist; the value itself is not used.
        /// </summary>
        public void NHB()
        {
            YVF root = this.RootItem;
        }

        /// <summary>
        /// First item with category RootDisplay, or null. Unlike RootItem, it never creates one.
        /// </summary>
        public YVF IBB
        {
            get
            {
                foreach (YVF it in this)
                {
                    if (it.Category == EYH.RootDisplay)
                    {
                        return it;
                    }
                }

                return null;
            }
        }

        QDI RDI.IBB
        {
            get
            {
                return this.IBB;
            }
        }

        /// <summary>
        /// Returns the first Root item. If there is none, it builds one with id 0, a fresh apk key
        /// and a title from BJN.I, adds it through ListAdd, and calls AU on it before returning.
        /// </summary>
        public YVF RootItem
        {
            get
            {
                foreach (YVF it in this)
                {
                    if (it.Category == EYH.Root)
                    {
                        return it;
                    }
                }

                YVF item = new YVF(this.owner, 0, this.owner.apk(), BJN.I(VZF.I(146764), VZF.I(146797)), EYH.Root);
                base.ListAdd(item);
                item.AU();
                return item;
            }
        }

        /// <summary>
        /// Case-insensitive match on LB (the title) through string.Compare with ignoreCase true;
        /// the first match wins.
        /// </summary>
        public YVF OD(string name)
        {
            foreach (YVF it in this)
            {
                if (string.Compare(it.LB, name, true) == 0)
                {
                    return it;
                }
            }
            return null;
        }

        QDI RDI.OD(string name)
        {
            return this.OD(name);
        }

        void RDI.Clear()
        {
            base.Clear();
        }

        bool RDI.RN(QDI item)
        {
            return base.Remove(item);
        }

        void RDI.RemoveAt(int index)
        {
            base.RemoveAt(index);
        }

        QDI RDI.this[int index]
        {
            get
            {
                return base[index];
            }
        }
    }

    /// <summary>
    /// One top-level library item. It holds its data record in BT, its media in a ZVF, and
    /// capability flags in flags. AF turns its change state and its media changes into sync
    /// actions.
    /// </summary>
    class YVF : GTB<YVF.XVF>, VBI, QDI, CYH, AYH, GXH, FXH, FWH, GHK, ECI, KXH
    {
        VVF device;
        ZVF items;
        QXH flags;

        /// <summary>
        /// Constructor for a newly created item. Its flags include MediaWriteNone, so until
        /// ClearWriteNone runs, an Added item is accepted locally without a Create action.
        /// </summary>
        internal YVF(VVF device, int id, string key, string title, EYH category)
        {
            this.device = device;
            this.items = new ZVF(this);
            this.flags = QXH.MediaWriteOK | QXH.SortOrderOK | QXH.VolumeOK | QXH.MediaWriteNone | QXH.Transition | QXH.Stream;

            ((FTB)this.items).OHB += this.OnChange;
            this.BT = new YVF.XVF(id, key, title, category, FWF.I);
        }

        /// <summary>
        /// Constructor for an item built from existing data. Flags depend only on the category:
        /// RootDisplay gets VolumeOK, plus Transition and Shuffle when the major version is 8 or
        /// higher; Root gets Transition and VolumeOK; any other category gets none.
        /// </summary>
        internal YVF(VVF device, YVF.XVF data)
            : base(data)
        {
            this.device = device;
            this.items = new ZVF(this);
            ((FTB)this.items).OHB += this.OnChange;

            this.flags = 0;

            switch (data.aai)
            {
            case EYH.RootDisplay:
                this.flags |= QXH.VolumeOK;
                if (device.PS.VC.I.I.Major >= 8)
                {
                    this.flags |= QXH.Transition | QXH.Shuffle;
                }
                break;
            case EYH.Root:
                this.flags |= QXH.Transition | QXH.VolumeOK;
                break;
            }
        }

        /// <summary>
        /// Only Changed, Updated and Reordered events count, and BAB runs only when FAB is
        /// Unchanged, so repeated media edits do not call it again.
        /// </summary>
        private void OnChange(object sender, NWH e)
        {
            switch(e.I)
            {
            case JWH.Changed:
            case JWH.Updated:
            case JWH.Reordered:
                if(this.FAB == IWH.Unchanged)
                {
                    this.BAB();
                }
                break;
            }
        }

        /// <summary>
        /// Overwrites BT.I, which the Id property reads.
        /// </summary>
        internal void ND(int version)
        {
            this.BT.I = version;
        }

        #region Functions.

        /// <summary>
        /// Builds the item's composite task and queues it on the device connection through
        /// VVF.NHB(ITK).
        /// </summary>
        public AGK AB(Device.SyncItemCompletedHandler handler, object state)
        {
            ITK task = this.AF(handler, state);

            device.NHB(task);

            return task;
        }

        /// <summary>
        /// Composite task built from FAB. Cleaned adds an Update action whose completion clears
        /// MediaWriteNone. Added needs MediaWriteOK: it adds a Create action, or, when
        /// MediaWriteNone is set, calls AU and reports success right away. Replaced needs
        /// SortOrderOK and adds SortUpdate only without MediaWriteNone. The task then receives one
        /// action per changed media entry.
        /// </summary>
        internal ITK AF(Device.SyncItemCompletedHandler handler, object state)
        {
            RUK task = new RUK(null, null, null, state);

            switch (this.FAB)
            {
            case IWH.Cleaned:
                task.VF(this.AF(handler, state, JHK.Update, new Device.SyncCompletedHandler(this.OnUpdateCompleted)));
                break;
            case IWH.Added:
                if ((this.OB & QXH.MediaWriteOK) == QXH.MediaWriteOK)
                {
                    if ((this.flags & QXH.MediaWriteNone) != QXH.MediaWriteNone)
                    {
                        task.VF(this.AF(handler, state, JHK.Create, null));
                    }
                    else
                    {
                        this.AU();

                        if (handler != null)
                        {
                            // No device work runs in this branch, so the handler gets an immediate
                            // Success with a zero count and an empty message.
                            handler(this, new SyncItemCompletedEventArgs(state, this, IHK.Success, 0, string.Empty, JHK.Create));
                        }
                    }
                }
                break;
            case IWH.Replaced:
                if ((this.OB & QXH.SortOrderOK) == QXH.SortOrderOK)
                {
                    if ((this.flags & QXH.MediaWriteNone) != QXH.MediaWriteNone)
                    {
                        task.VF(this.AF(handler, state, JHK.SortUpdate, null));
                    }
                }
                break;
            }

            BWF[] changes = this.HBB.GetChanges();
            for (int i = 0; i < changes.Length; i++)
            {
                BWF change = changes[i];
                task.VF(change.AF(handler, state));
            }

            return task;
        }

        /// <summary>
        /// Wraps one change kind in an RXF action keyed by this item's Id; its run check, CanRun,
        /// always allows execution.
        /// </summary>
        private ZTB AF(Device.SyncItemCompletedHandler handler, object state, JHK kind, Device.SyncCompletedHandler completed)
        {
            ZTB action = new RXF(this.Id, this, new USK(this.CanRun), completed, state, handler, kind);
            return action;
        }

        private bool CanRun(ITK task, object state)
        {
            return true;
        }

        private void OnUpdateCompleted(object sender, Device.SyncCompletedEventArgs e)
        {
            this.ClearWriteNone();
        }

        /// <summary>
        /// Uses the media entry named by OHB, falls back to the first entry when that lookup fails
        /// and the list is not empty, and otherwise returns an already-finished TTK(false).
        /// </summary>
        public AGK HB(YIL kind, Size size, Device.SyncCompletedHandler handler, object state)
        {
            MDI item = this.HBB.OD(this.OHB);
            if (item == null && this.HBB.Count > 0)
            {
                item = this.items[0];
            }

            if (item != null)
            {
                return ((KXH)item).HB(kind, size, handler, state);
            }
            else
            {
                return new TTK(false, handler, state);
            }
        }

        /// <summary>
        /// Always throws NotSupportedException, whatever the arguments.
        /// </summary>
        public AGK IB(UJL kind, Device.SyncCompletedHandler handler, object state)
        {
            throw new NotSupportedException();
        }

        internal void ClearWriteNone()
        {
            this.flags &= ~QXH.MediaWriteNone;
        }
        #endregion

        #region Properties.

        public VVF IGB
        {
            get
            {
                return this.device;
            }
        }

        public EYH Category
        {
            get
            {
                return this.BT.aai;
            }
        }

        public BYH Kind
        {
            get
            {
                return this.BT.aaj;
            }
        }

        public QXH OB
        {
            get
            {
                return flags;
            }
        }

        public FWF Source
        {
            get
            {
                return this.BT.aak;
            }
        }

        public ZVF HBB
        {
            get
            {
                return items;
            }
        }

        SDI QDI.HBB
        {
            get
            {
                return items;
            }
        }

        object VBI.TB
        {
            get
            {
                return this.BT.aah;
            }
        }

        public int Id
        {
            get
            {
                return this.BT.I;
            }
        }

        public string TB
        {
            get
            {
                return NHB;
            }
        }

        public string NHB
        {
            get
            {
                return this.BT.aah;
            }
        }


        public string Title
        {
            get
            {
                return this.BT.AB;
            }
            set
            {
                // The new value is stored only when SCG.I returns true for the current and new
                // titles.
                if (SCG.I(this.Title, value))
                {
                   this.BT.AB = value;
                }
            }
        }

        public string LB
        {
            get
            {
                return Title;
            }
        }

        public string OHB
        {
            get
            {
                return this.BT.Z;
            }
        }
        #endregion

        #region Nested classes.
        public class XVF : HTB
        {
            public int I;
            public string aah;
            public string Z;
            public string AB;
            public EYH aai;
            public BYH aaj;
            public FWF aak;

            public XVF() : base() { }
            /// <summary>
            /// The parameter named Z is stored in aah as the key, not in the Z field. This
            /// constructor leaves Z and aaj at their defaults.
            /// </summary>
            public XVF(int I, string Z, string AB, EYH CB, FWF BB) : base()
            {
                this.I = I;
                this.aah = Z;
                this.AB = AB;
                this.aai = CB;
                this.aak = BB;
            }
        };
        #endregion
    }

    /// <summary>
    /// Media list of one YVF. After every base change notification it calls NHB on the owning
    /// device's content list.
    /// </summary>
    class ZVF : DataItemList<BWF, MDI>, SDI, HWH
    {
        YVF parent;

        public ZVF(YVF parent)
        {
            this.parent = parent;
        }

        /// <summary>
        /// Base handling runs first; then the device's content list NHB runs, which makes sure a
        /// root item exists.
        /// </summary>
        protected override void EN(LWH args)
        {
            base.EN(args);

            VVF vvf = this.parent.IGB;
            ((FTB)vvf.MW).NHB();
        }

        /// <summary>
        /// A name that is not a string becomes null through the as cast before the lookup runs.
        /// </summary>
        MDI SDI.OD(object name)
        {
            return OD(name as string);
        }

        public BWF OD(string name)
        {
            foreach (BWF it in this)
            {
                if (ZZF.I(it.NHB, name) == true)
                {
                    return it;
                }
            }

            return null;
        }

        /// <summary>
        /// Adds a video entry whose created and modified times are the same single DateTime.Now
        /// reading.
        /// </summary>
        public MDI I(string path)
        {
            DateTime time = DateTime.Now;
            return this.I(path, MediaType.Video, time, time);
        }

        /// <summary>
        /// The new BWF is linked to this list's parent item and appended through Add before it is
        /// returned.
        /// </summary>
        public MDI I(string path, MediaType type, DateTime created, DateTime modified)
        {
            BWF item = new BWF(this.parent, path, type, created, modified);
            this.Add(item);

            return item;
        }

        void SDI.Clear()
        {
            base.Clear();
        }

        bool SDI.RN(MDI item)
        {
            return base.Remove(item);
        }

        void SDI.RemoveAt(int index)
        {
            base.RemoveAt(index);
        }

        MDI SDI.this[int index]
        {
            get
            {
                return base[index];
            }
        }
    }

    
}
