/*
 * Wraps one BookmarkEntityRecord, or existing TRB data, as an SRB<TRB> item owned by an XJF. Its
 * sync task is routed through the owner's queue rather than started directly.
 */
namespace A
{
    using WUL.MobileDevice;

    using ZALRELIN.Device.IOS;
    using ZALRELIN.Device;

    internal class YJF : SRB<TRB>, AWH, SBI, GXH, FXH, FWH, RBI, GHK, KXH
    {
        private XJF owner;

        internal YJF(XJF owner, BookmarkEntityRecord record)
        {
            this.owner = owner;
            base.TB = record.I;
            base.Title = record.name;
            base.NHB = record.parentuid;
            base.XS = record.position;
            base.MT = record.Z;
            base.US = record.url;
            // Only the PB and OB kinds set UI; any other kind leaves UI as the base holds it.
            switch (record.CB)
            {
                case GPF.FPF.PB:
                    base.UI = BWH.CB;
                    break;
                case GPF.FPF.OB:
                    base.UI = BWH.AB;
                    break;
            }
        }

        internal YJF(XJF owner, TRB data) : base(data)
        {
            this.owner = owner;
        }

        /// <summary>
        /// The task is handed to owner.OHB, which passes it to bj.AB, rather than being started
        /// here with IB.
        /// </summary>
        public AGK AB(ZALRELIN.Device.SyncItemCompletedHandler itemCompleted, object state)
        {
            ITK task = AF(itemCompleted, state);
            owner.OHB(task);
            return task;
        }

        internal ITK AF(ZALRELIN.Device.SyncItemCompletedHandler itemCompleted, object state)
        {
            return new HKF(this, itemCompleted, state);
        }

        public void NHB()
        {
            // Re-derives the NHB value from TS through the owner's collection.
            base.NHB = owner.SS.NHB(base.TS);
        }

        int SBI.TB
        {
            get
            {
                return base.TB;
            }
            set
            {
                base.TB = value;
            }
        }
    }
}
