namespace A
{
    using ZALRELIN.Device;
    using System;
    using System.Collections;
    
    internal abstract class LSV : LRN, IDisposable
    {
        protected OJV kj;
        
        protected NSV kk;
        
        protected EIN kl;
        
        /// <summary>
        /// Counter advanced only by aci; it starts at 0.
        /// </summary>
        protected long km;
        
        public abstract NVV VF(long id);
        
        public LSV(OJV connection)
        {
            this.kj = connection;
            this.kk = connection.ZW;
        }
        
        /// <summary>
        /// Passes false; the base WT does the same work for either value.
        /// </summary>
        ~LSV()
        {
            this.WT(false);
        }
        
        public void Dispose()
        {
            this.WT(true);
            // Keeps the finalizer from running WT a second time after Dispose.
            GC.SuppressFinalize(this);
        }
        
        protected virtual void WT(bool disposing)
        {
            this.kk.acl();
        }
        
        public void JU()
        {
            this.kk.Z();
        }
        
        public void AU()
        {
            this.kk.DL();
        }
        
        public bool OM()
        {
            return this.kk.I();
        }
        
        public void PM()
        {
            this.kk.acl();
        }
        
        public XJN SM()
        {
            this.kk.I = this;
            return this.kk.acm();
        }
        
        internal void JU(YMN task)
        {
            this.kk.I(task);
        }
        
        internal void AU(YMN task)
        {
            this.kk.I = this;
            this.kk.Z(task);
        }
        
        public XJN SM(SyncCompletedHandler completed, object state)
        {
            this.kk.I = this;
            return this.kk.I(completed, state);
        }
        
        public virtual IEnumerable OF()
        {
            return null;
        }
        
        /// <summary>
        /// Pre-increment that returns the new value: from 0 the first call returns 1, then 2. There
        /// is no locking around it.
        /// </summary>
        public long aci()
        {
            return this.km = (this.km + 1);
        }
        
        public OJV Connection
        {
            get
            {
                return this.kj;
            }
        }
        
        public virtual QMV PF
        {
            get
            {
                return null;
            }
        }
        
        public bool IsActive
        {
            get
            {
                return this.kk.I.I;
            }
        }
        
        public virtual int BM
        {
            // Default of 20, which subclasses may override.
            get
            {
                return 20;
            }
        }
        
        public EIN SyncState
        {
            get
            {
                return this.kl;
            }
        }
        
        public UIN WL
        {
            get
            {
                return UIN.SM;
            }
        }
        
        public NNP TW
        {
            get
            {
                return NNP.XM;
            }
        }
    }
}
