/*
 * Holds storage figures for a connected device. KB starts an RLK task that reads one value set
 * from the connection's service client and fills the disk and documents FNF entries with capacity
 * and available counts. It records the outcome in SyncState and SyncVersion. Callers read the
 * three FNF objects through VC, XO and YO and can subscribe to ZO.
 */
using System;
using System.Threading;
using ZALRELIN.Device;

namespace A
{
    class ENF : EPH, QJK
    {
        public ENF(CNF connection)
        {
            if (connection == null)
            {
                // A null connection is rejected here rather than on the first load.
                throw new ArgumentNullException(XNF.I(142015));
            }
            this.connection = connection;
        }
        public MMK KB(BKK callback, object state)
        {
            // SyncState becomes ready before the task starts, replacing any earlier finish or fail
            // result.
            this.syncState = RJK.SYNC_STATE_READY;
            RLK task = new RLK(new DLK(this.LoadStorageInfo), null, callback, state);
            task.FB();
            return task;
        }
        /// <summary>
        /// Task body that returns whether the info was loaded. With no service client it returns
        /// false and leaves syncState and syncVersion unchanged. Otherwise it fetches once, fills
        /// both FNF entries and sets finish on success, or sets fail.
        /// </summary>
        private bool LoadStorageInfo(RLK task, object state)
        {
            ILJ info = BTF.I;
            // The client is disposed when this block ends, right after the single fetch.
            using (TFB client = this.connection.ServiceClient)
            {
                if (client != null)
                {
                    info = client.Z(XNF.I(141822));
                }
                else
                {
                    return false;
                }
            }
            bool loaded = info != BTF.I;
            if (loaded)
            {
                // Each of the four values falls back to 0 when HB finds nothing for its key.
                long diskAvailable = info.HB(XNF.I(141863), 0L);
                long diskCapacity = info.HB(XNF.I(141904), 0L);
                long documentsCapacity = info.HB(XNF.I(141943), 0L);
                long documentsAvailable = info.HB(XNF.I(141978), 0L);
                // FB takes total first, then available. For example, capacity 64000 and available
                // 16000 give used 48000.
                this.diskInfo.FB(diskCapacity, diskAvailable);
                this.documentsInfo.FB(documentsCapacity, documentsAvailable);
                this.syncState = RJK.SYNC_STATE_FINISH;
            }
            else
            {
                this.syncState = RJK.SYNC_STATE_FAIL;
            }
            // Increases after both success and failure, so two finished loads in a row still
            // differ in SyncVersion.
            this.syncVersion++;
            return loaded;
        }
        public FPH VC
        {
            get
            {
                return this.diskInfo;
            }
        }
        public FPH XO
        {
            get
            {
                return this.documentsInfo;
            }
        }
        /// <summary>
        /// totalInfo is not updated by this class and keeps the zero values it was created with.
        /// </summary>
        public FPH YO
        {
            get
            {
                return this.totalInfo;
            }
        }
        public RJK SyncState
        {
            get
            {
                return this.syncState;
            }
        }
        public int SyncVersion
        {
            get
            {
                return this.syncVersion;
            }
        }
        public SJK PB
        {
            get
            {
                return SJK.SYNC_SEC_INFO_DISK_ONLY;
            }
        }
        /// <summary>
        /// Copies the delegate to a local first, so a concurrent remove between the null check and
        /// the call cannot make it call null.
        /// </summary>
        protected virtual void TY(EventArgs e)
        {
            EventHandler handler = this.changed;
            if (handler != null)
            {
                handler(this, e);
            }
        }
        /// <summary>
        /// Add and remove combine or remove against the value read, and use CompareExchange to
        /// retry whenever another thread changed the field in between, so no concurrent change is
        /// lost.
        /// </summary>
        public event EventHandler ZO
        {
            add
            {
                EventHandler current = this.changed;
                EventHandler previous;
                do
                {
                    previous = current;
                    current = Interlocked.CompareExchange<EventHandler>(ref this.changed, (EventHandler)Delegate.Combine(previous, value), current);
                }
                while (current != previous);
            }
            remove
            {
                EventHandler current = this.changed;
                EventHandler previous;
                do
                {
                    previous = current;
                    current = Interlocked.CompareExchange<EventHandler>(ref this.changed, (EventHandler)Delegate.Remove(previous, value), current);
                }
                while (current != previous);
            }
        }
        private CNF connection;
        private RJK syncState;
        private int syncVersion;
        private EventHandler changed;
        private FNF diskInfo = new FNF(0L, 0L, 0L, string.Empty, CJH.INFO_CAP_DISK, GPH.MEDIA);
        private FNF documentsInfo = new FNF(0L, 0L, 0L, "Documents", CJH.INFO_CAP_DOCMENTS, GPH.MEDIA);
        private FNF totalInfo = new FNF(0L, 0L, 0L, string.Empty, CJH.INFO_CAP_TOTAL, GPH.CATEGORY_NONE);
    }
}
