/*
 * Represents one calendar as a list item. TD copies SN, WN, RK, VQ and BO from another QKH, OE
 * resolves a display name lazily, and LB and GZ produce a QCF task that is queued through the
 * owning LCF.
 */
namespace ZALRELIN.Device.IOS.Calendars
{
    class MCF : THH<SHH>, QKH, BNH, ZJK, XVD, YJK
    {
        LCF calendar;

        public MCF(LCF calendar)
        {
            this.calendar = calendar;
        }

        public void TD(object item)
        {
            QKH source = XPF.I(item);
            if (source != null)
            {
                SN = source.SN;
                WN = source.WN;
                RK = source.RK;
                VQ = source.VQ;

                BO = source.BO;
            }
        }

        /// <summary>
        /// When no name is stored, the lookup starts from WPF.I. If YN is 0 it searches by SN and
        /// caches the found WC into YN; it falls back to UD(YN) only if the result is still null.
        /// The found NF is stored, and SN is returned when nothing gives a name.
        /// </summary>
        public override string OE
        {
            get
            {
                if (string.IsNullOrEmpty(base.OE))
                {
                    FLH info = WPF.I;
                    if (YN == 0)
                    {
                        info = calendar.Context.ZB.PO.XE(SN);
                        if (info != null)
                        {
                            YN = ((ANH)info).WC;
                        }
                    }

                    if (info == null)
                    {
                        info = calendar.Context.ZB.PO.UD(YN);
                    }

                    if (info != null)
                    {
                        base.OE = info.NF;
                    }
                }

                if (!string.IsNullOrEmpty(base.OE))
                {
                    return base.OE;
                }

                return SN;
            }
            set
            {
                base.OE = value;
            }
        }

        /// <summary>
        /// The QCF is queued through Manager.HZ and returned without waiting for it.
        /// </summary>
        public override MMK LB(DKK callback, object userData)
        {
            RLK task = GZ(callback, userData);
            Manager.HZ(task);

            return task;
        }

        internal RLK GZ(DKK callback, object userData)
        {
            return new QCF(this, callback, userData);
        }

        public LCF Manager
        {
            get { return calendar; }
        }
    }
}
