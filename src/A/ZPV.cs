/*
 * Represents one device-side ZPV item with its HPV record, its GPV of EPV entries and a BNP flag
 * set. The flags come from the record's TJP kind when the item is loaded, or are set in full,
 * including BNP.DL, when it is built with a title. BNP.DL acts as the pending marker, and
 * OnSyncCompleted clears it. JU builds a QAN batch with at most one task for the item itself,
 * chosen by WY and gated by flags, followed by tasks from each changed entry in IG.
 */
namespace A
{
    using ZALRELIN.Device;
    using System.Drawing;
    
    internal class ZPV : XKQ<ZPV.HPV>, AJP, JNP, JJP, RJP, IKQ, WRN
    {
        private ZIV device;
        private GPV episodes;
        /// <summary>
        /// BNP.LL enables the EPV media shortcut, BNP.Z allows update tasks, BNP.WL allows delete
        /// tasks, BNP.DL marks pending, and BNP.I keeps the item across TPV.Load.
        /// </summary>
        private BNP flags;
        
        public ZPV(ZIV device, string categoryKey, ZPV.HPV record) : 
                base(record)
        {
            this.device = device;
            this.episodes = new GPV(this);
            this.QT.Z = categoryKey;
            BNP previousFlags = this.flags;
            // Kinds in the first group get only BNP.SM, so they queue no update or delete tasks.
            // The second group gets SM, TM, LL, WL and Z, allowing updates, deletes and the media
            // shortcut. Any other kind gets BNP.JU.
            switch (record.kb)
            {
                case TJP.I:
                case TJP.ZM:
                case TJP.DL:
                case TJP.LL:
                case TJP.WL:
                case TJP.SM:
                case TJP.TM:
                case TJP.UM:
                case TJP.VM:
                case TJP.WM:
                case TJP.XM:
                    this.flags = BNP.SM;
                    break;
                case TJP.Z:
                case TJP.bN:
                case TJP.cN:
                case TJP.dN:
                    this.flags = (this.flags | BNP.SM | BNP.TM | BNP.LL | BNP.WL | BNP.Z);
                    break;
                default:
                    this.flags = BNP.JU;
                    break;
            }
            if ((previousFlags & BNP.DL) == BNP.DL)
            {
                this.flags = (this.flags | BNP.DL);
            }
        }
        
        /// <summary>
        /// Used by TPV.Z: the id comes from device.JU(), the key from device.adm(), and BNP.DL
        /// marks the item pending until its SRN.Z task completes.
        /// </summary>
        public ZPV(ZIV device, string categoryKey, TJP kind, string title)
        {
            this.device = device;
            this.QT.I = device.JU();
            this.flags |= (BNP.SM | BNP.TM | BNP.LL | BNP.WL | BNP.DL | BNP.Z);
            this.QT.Z = categoryKey;
            this.QT.ka = device.adm();
            this.QT.DL = title;
            this.QT.kb = kind;
            this.episodes = new GPV(this);
        }
        
        private void ClearPending()
        {
            // Clears only BNP.DL and leaves the other flags as they are.
            this.flags &= ~BNP.DL;
        }
        
        public XJN LL(SyncItemCompletedHandler itemCompleted, object state)
        {
            YMN task = this.JU(itemCompleted, state);
            this.device.JU(task);
            return task;
        }
        
        internal YMN JU(SyncItemCompletedHandler itemCompleted, object state)
        {
            QAN batch = new QAN(null, null, null, state);
            switch (this.WY)
            {
                case RKQ.Z:
                    batch.YV(this.CreateTask(itemCompleted, state, SRN.Z, new SyncCompletedHandler(this.OnSyncCompleted)));
                    break;
                case RKQ.DL:
                    // An update needs BNP.Z; without it nothing is queued and no callback runs. A
                    // pending item skips the device, calls DH and reports PRN.Z at once.
                    if ((this.GL & BNP.Z) == BNP.Z)
                    {
                        if ((this.flags & BNP.DL) != BNP.DL)
                        {
                            batch.YV(this.CreateTask(itemCompleted, state, SRN.LL, KHV.I));
                        }
                        else
                        {
                            this.DH();
                            if ((itemCompleted != null))
                            {
                                itemCompleted(this, new SyncItemCompletedEventArgs(state, this, PRN.Z, 0, string.Empty, SRN.LL));
                            }
                        }
                    }
                    break;
                case RKQ.LL:
                    // A delete needs BNP.WL and is dropped for a pending item. Unlike the update
                    // case, DH is not called and no callback runs.
                    if (((this.GL & BNP.WL) == BNP.WL) && ((this.flags & BNP.DL) != BNP.DL))
                    {
                        batch.YV(this.CreateTask(itemCompleted, state, SRN.WL, KHV.I));
                    }
                    break;
            }
            EPV episode;
            // Entry tasks follow the item's own task; for example, an item in state RKQ.Z with two
            // changed entries yields three tasks, the item's first.
            EPV[] changes = this.IG.GetChanges();
            for (int i = 0; (i < MGV.I(changes)); i++)
            {
                episode = changes[i];
                batch.YV(episode.JU(itemCompleted, state));
            }
            return batch;
        }
        
        private KKQ CreateTask(SyncItemCompletedHandler itemCompleted, object state, SRN operation, SyncCompletedHandler completed)
        {
            // Keyed by Key (ka), while EPV tasks are keyed by the entry id.
            KKQ task = new RMV(this.Key, this, new OMN(this.Prepare), completed, state, itemCompleted, operation);
            return task;
        }
        
        private bool Prepare(YMN task, object state)
        {
            return true;
        }
        
        /// <summary>
        /// Clears pending whatever the result. On PRN.Z, fills an empty AU from the first entry's
        /// media key EX, then calls DH.
        /// </summary>
        private void OnSyncCompleted(object sender, SyncCompletedEventArgs e)
        {
            this.ClearPending();
            if ((e.Result == PRN.Z))
            {
                if (string.IsNullOrEmpty(this.AU))
                {
                    if ((this.IG.Count > 0))
                    {
                        this.AU = this.IG[0].EX;
                    }
                }
                this.DH();
            }
        }
        
        public XJN FL(GDN format, Size size, SyncCompletedHandler completed, object state)
        {
            // When AU names no media on the device, a VJN built with false and the caller's
            // completed handler and state is returned.
            CIV media = this.Device.UQ(this.AU);
            if ((media != null))
            {
                return media.FL(format, size, completed, state);
            }
            return new VJN(false, completed, state);
        }
        
        /// <summary>
        /// RJP.NL exposes the string Key, not the integer Id.
        /// </summary>
        object RJP.NL
        {
            get
            {
                return this.QT.ka;
            }
        }
        
        public int Id
        {
            get
            {
                return this.QT.I;
            }
        }
        
        public string Key
        {
            get
            {
                return this.QT.ka;
            }
        }
        
        object AJP.IH
        {
            get
            {
                return this.QT.Z;
            }
        }
        
        public string IH
        {
            get
            {
                return this.QT.Z;
            }
        }
        
        object AJP.MH
        {
            get
            {
                return this.AU;
            }
            set
            {
                // Converts the value through NGV.I before storing it in the record.
                this.AU = NGV.I(value);
            }
        }
        
        public string AU
        {
            get
            {
                return this.QT.LL;
            }
            set
            {
                this.QT.LL = value;
            }
        }
        
        public string Title
        {
            get
            {
                return this.QT.DL;
            }
            set
            {
                this.QT.DL = value;
            }
        }
        
        public HNP Category
        {
            get
            {
                return this.QT.kd;
            }
        }
        
        public TJP RH
        {
            get
            {
                return this.QT.kb;
            }
        }
        
        ZJP AJP.IG
        {
            get
            {
                return this.episodes;
            }
        }
        
        public GPV IG
        {
            get
            {
                return this.episodes;
            }
        }
        
        public BNP GL
        {
            get
            {
                return this.flags;
            }
        }
        
        public ZIV Device
        {
            get
            {
                return this.device;
            }
        }
        
        public class HPV : NKQ
        {
            public int I;
            
            public string ka;
            
            public string Z;
            
            public string DL;
            
            public TJP kb;
            
            public string LL;
            
            public WRV kc;
            
            public HNP kd;
        }
    }
}
