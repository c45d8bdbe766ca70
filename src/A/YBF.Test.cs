using ZALRELIN.Device;
using ZALRELIN.Device.IOS.AFC;

namespace A
{
    internal class BCF : YBF
    {
        private bool forceRefresh;

        public BCF(OBF owner, bool forceRefresh, BKK callBack, object tag)
            : base(owner, callBack, tag)
        {
            this.forceRefresh = forceRefresh;
        }

        protected override bool I(object state)
        {
            // Passes the pull's forceRefresh on to ZBF, so a forced pull always downloads.
            bool succ = this.KE(new ZBF(base.Owner, this.forceRefresh, null, null), null, TNK.Normal, 0.95);
            base.YF();
            if (succ)
            {
                // The ECF load runs only after a successful refresh, and its result does not
                // affect the return value.
                bool loaded = this.KE(new ECF(base.Owner, base.DatabasePath), null, TNK.Normal, 0.05);
            }
            // base.I runs only when the refresh succeeded, because && stops at false.
            return succ && base.I(state);
        }
    }

    internal class CCF : YBF
    {
        private bool upload;

        public CCF(OBF owner, bool upload, BKK callBack, object tag)
            : base(owner, callBack, tag)
        {
            this.upload = upload;
        }

        protected override bool I(object state)
        {
            // Never forces a download, so a copy less than 10 minutes old is reused.
            bool succ = this.KE(new ZBF(base.Owner, false, null, null), null, TNK.Normal, 0.9);
            if (succ)
            {
                RZE database = new RZE(base.Owner.Device.PC.I.I, base.DatabasePath);
                succ &= database.DB();

                if (this.upload)
                {
                    succ &= this.KE(new ACF(base.Owner, null, null), null, TNK.Normal, 0.1);
                }

                // A failing base.I returns false even when every earlier step succeeded.
                if (!base.I(state))
                {
                    return false;
                }

                return succ;
            }
            return succ;
        }
    }
    
    internal class DCF : YBF
    {
        private bool upload;

        public DCF(OBF owner, bool upload, BKK callBack, object tag)
            : base(owner, callBack, tag)
        {
            this.upload = upload;
        }

        protected override bool I(object state)
        {
            bool succ = false;
            
            if (this.KE(new ZBF(base.Owner, false, null, null), null, TNK.Normal, 0.9))
            {
                RZE database = new RZE(base.Owner.Device.PC.I.I, base.DatabasePath);
                // Success depends on EB; when upload is set, the ACF result also counts.
                if (database.EB(base.Owner.RD, base.Owner.QD))
                {
                    succ = !this.upload || this.KE(new ACF(base.Owner, null, null), null, TNK.Normal, 0.1);
                }
            }

            return succ;
        }
    }
}
