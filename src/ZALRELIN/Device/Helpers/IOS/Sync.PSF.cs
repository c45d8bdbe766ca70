/*
 * Represents one device record bound to its owning OSF. A new record gets a random value in BT.I
 * and, through the internal constructor, a title and times; a loaded record wraps a PVB source
 * instead. AB queues a USF update on the owner rather than running it.
 */
using System;
namespace ZALRELIN.Device.Helpers.IOS
{
    class PSF : QVB<PVB>, SCI, SBI, HHK, GXH, FXH, HXH, FWH, RBI, GHK
    {
        private OSF device;

        /// <summary>
        /// Seeding from a new Guid's hash keeps records created in the same instant from drawing
        /// the same value.
        /// </summary>
        public PSF(OSF parent)
        {
            device = parent; 
            ((GTB<PVB>)this).BT.I = new Random(Guid.NewGuid().GetHashCode()).Next();
        }


        internal PSF(OSF parent, string title, DateTime start)
            : this(parent)
        {
            device = parent;
            base.Title = title;
            base.RW = start;
            DateTime now = DateTime.Now;
            base.SB = now;
            // SB and RB share one DateTime.Now value, so both stamps match exactly.
            base.RB = now;
        }

        internal PSF(OSF parent, PVB source)
            : base(source)
        {
            device = parent;
        }


        /// <summary>
        /// Copies the fields only when AHG.I yields a non-null SCI; otherwise the record is left
        /// unchanged.
        /// </summary>
        public void ND(object source)
        {
            SCI other = AHG.I(source);
            if (other != null)
            {
                base.Title = ((GXH)other).Title;
                base.CT = other.CT;
                base.RB = ((HXH)other).RB;
                base.SB = ((HXH)other).SB;
                base.RW = other.RW;
                base.WW = other.WW;
                base.XW = other.XW;
                base.XT = other.XT;
                base.YW = other.YW;
                base.GT = other.GT;
                base.TW = other.TW;
                base.UW = other.UW;
                base.VW = other.VW;
                base.ZW = other.ZW;
                base.AX = other.AX;
            }
        }



        /// <summary>
        /// The returned operation is the same one handed to the owner's queue, so callers can track
        /// or wait on it.
        /// </summary>
        public AGK AB(ZALRELIN.Device.SyncItemCompletedHandler handler, object userState)
        {
            ITK operation = CreateUpdate(handler, userState);
            IGB.Queue(operation);
            return operation;
        }

        internal ITK CreateUpdate(ZALRELIN.Device.SyncItemCompletedHandler handler, object userState)
        {
            return new USF(this, handler, userState);
        }
        /// <summary>
        /// Returns the <see cref="OSF"/> parent object.
        /// </summary>
        public OSF IGB
        {
            get { return device; }
        }
        int SBI.TB
        {
            get { return base.TB; }
            set { base.TB = value; }
        }
    }
}
