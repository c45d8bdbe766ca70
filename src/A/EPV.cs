/*
 * Represents one entry of a ZPV, holding its fields in a nested YPV record reached through QT. A
 * sync pass calls JU, which looks at the entry's WY value. It then either builds a device task for
 * the needed operation (SRN.Z, SRN.LL or SRN.WL) or, for a pending entry, calls DH at once and
 * reports success to the item callback without device work. LL does the same and also passes the
 * task to the owner's device. The completion handlers call DH only when the result is PRN.Z, and
 * OnSyncCompleted clears the pending flag first, whatever the result.
 */
namespace A
{
    using ZALRELIN.Device;
    using System;
    
    internal class EPV : XKQ<EPV.YPV>, GJP, RJP, IKQ, WRN
    {
        private ZPV owner;
        
        private ANP folder;
        
        private UXP media;
        
        /// <summary>
        /// Set from the constructor argument and cleared only by OnSyncCompleted; while set, JU
        /// builds no device task for the RKQ.DL and RKQ.LL cases.
        /// </summary>
        private bool isPending;
        
        /// <summary>
        /// Wraps an existing record and overwrites only its category key, so the HNP in ki and the
        /// other fields come from the record as given; isPending stays false.
        /// </summary>
        public EPV(ZPV owner, string categoryKey, EPV.YPV record) : 
                base(record)
        {
            this.owner = owner;
            this.QT.DL = categoryKey;
        }
        
        public EPV(ZPV owner, string categoryKey, string mediaKey, int order, bool isPending)
        {
            this.owner = owner;
            this.isPending = isPending;
            // The id comes from a fresh Guid passed through CYN.I.
            this.QT.I = CYN.I(Guid.NewGuid());
            this.QT.DL = categoryKey;
            this.QT.Z = mediaKey;
            this.QT.kh = order;
        }
        
        /// <summary>
        /// Order defaults to 0.
        /// </summary>
        public EPV(ZPV owner, string categoryKey, string mediaKey, bool isPending) : 
                this(owner, categoryKey, mediaKey, 0, isPending)
        {
        }
        
        private void ClearPending()
        {
            this.isPending = false;
        }
        
        public XJN LL(SyncItemCompletedHandler itemCompleted, object state)
        {
            // The task is built first and then passed to the owner's Device.JU, so the returned
            // handle is the same object the device received.
            YMN task = this.JU(itemCompleted, state);
            this.owner.Device.JU(task);
            return task;
        }
        
        internal YMN JU(SyncItemCompletedHandler itemCompleted, object state)
        {
            // EHV.I is returned unchanged when WY matches none of the three cases, and when a
            // pending entry is settled without device work.
            KKQ task = EHV.I;
            switch (this.WY)
            {
                case RKQ.Z:
                    task = this.CreateTask(itemCompleted, state, SRN.Z, new SyncCompletedHandler(this.OnSyncCompleted));
                    break;
                case RKQ.DL:
                    // For a pending entry the update is settled here: DH is called and the item
                    // callback gets PRN.Z, zero and an empty string with SRN.LL, while the
                    // returned task stays EHV.I.
                    if (!this.isPending)
                    {
                        task = this.CreateTask(itemCompleted, state, SRN.LL, new SyncCompletedHandler(this.OnUpdated));
                    }
                    else
                    {
                        this.DH();
                        if ((itemCompleted != null))
                        {
                            itemCompleted(this, new SyncItemCompletedEventArgs(state, this, PRN.Z, 0, string.Empty, SRN.LL));
                        }
                    }
                    break;
                case RKQ.LL:
                    // Same local settling as the update case, but reported with SRN.WL.
                    if (!this.isPending)
                    {
                        task = this.CreateTask(itemCompleted, state, SRN.WL, new SyncCompletedHandler(this.OnDeleted));
                    }
                    else
                    {
                        this.DH();
                        if ((itemCompleted != null))
                        {
                            itemCompleted(this, new SyncItemCompletedEventArgs(state, this, PRN.Z, 0, string.Empty, SRN.WL));
                        }
                    }
                    break;
            }
            return task;
        }
        
        private KKQ CreateTask(SyncItemCompletedHandler itemCompleted, object state, SRN operation, SyncCompletedHandler completed)
        {
            CIV source;
            // When the entry's HNP is HNP.ih and the owner's flags include BNP.LL, a source is
            // looked up, first from Media through JGV.I, then by the media key EX on the owner's
            // device. If either lookup finds one, a ROV task is returned whose item callback runs
            // OnUpdated before the caller's handler. On this path the completed handler and the
            // operation passed in are not used.
            if ((this.DI == HNP.ih) 
                        && ((this.owner.GL & BNP.LL) == BNP.LL))
            {
                source = JGV.I(this.media);
                if ((source == null))
                {
                    source = this.owner.Device.UQ(this.EX);
                }
                if ((source != null))
                {
                    return new ROV(source, ((SyncItemCompletedHandler)(Delegate.Combine(new SyncItemCompletedHandler(this.OnUpdated), itemCompleted))), state);
                }
            }
            // Otherwise an RMV task keyed by the entry id NL carries Prepare, the completion
            // handler JU chose, the state, the item callback and the operation.
            KKQ task = new RMV(this.NL, this, new OMN(this.Prepare), completed, state, itemCompleted, operation);
            return task;
        }
        
        /// <summary>
        /// Always returns true, so preparation never stops the task.
        /// </summary>
        private bool Prepare(YMN task, object state)
        {
            return true;
        }
        
        /// <summary>
        /// Clears isPending whatever the result, so later updates and deletes build device tasks;
        /// DH runs only on PRN.Z.
        /// </summary>
        private void OnSyncCompleted(object sender, SyncCompletedEventArgs e)
        {
            this.ClearPending();
            if ((e.Result == PRN.Z))
            {
                this.DH();
            }
        }
        
        private void OnUpdated(object sender, SyncCompletedEventArgs e)
        {
            if ((e.Result == PRN.Z))
            {
                this.DH();
            }
        }
        
        private void OnDeleted(object sender, SyncCompletedEventArgs e)
        {
            if ((e.Result == PRN.Z))
            {
                this.DH();
            }
        }
        
        public string NL
        {
            get
            {
                return this.QT.I;
            }
        }
        
        public string EX
        {
            get
            {
                return this.QT.Z;
            }
        }
        
        /// <summary>
        /// The interface views return the same record fields as object: RJP.NL is the id, GJP.BZ
        /// the category key, and GJP.EX the media key.
        /// </summary>
        object RJP.NL
        {
            get
            {
                return this.QT.I;
            }
        }
        
        object GJP.BZ
        {
            get
            {
                return this.QT.DL;
            }
        }
        
        public string BZ
        {
            get
            {
                return this.QT.DL;
            }
        }
        
        object GJP.EX
        {
            get
            {
                return this.QT.Z;
            }
        }
        
        public HNP DI
        {
            get
            {
                return this.QT.ki;
            }
        }
        
        public int Order
        {
            get
            {
                return this.QT.kh;
            }
            set
            {
                this.QT.kh = value;
            }
        }
        
        /// <summary>
        /// Held outside the record; CreateTask reads it as the first source for the HNP.ih
        /// shortcut.
        /// </summary>
        public UXP Media
        {
            get
            {
                return this.media;
            }
            set
            {
                this.media = value;
            }
        }
        
        public ANP Folder
        {
            get
            {
                return this.folder;
            }
            set
            {
                this.folder = value;
            }
        }
        
        public class YPV : NKQ
        {
            public string I;
            
            public string Z;
            
            public string DL;
            
            public int kh;
            
            public HNP ki;
        }
    }
}
