/*
 * Wraps one YJF bookmark as a sync item. HC writes its VF record through ASB.BB, stores in WF
 * whether BB returned a positive count, and returns that flag.
 */
using ZALRELIN.Device;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Device.IOS.Protocols.Data;
using ZALRELIN.Device.IOS;
using ZALRELIN.IO;


namespace A
{
    /// <summary>
    /// 同步书签。
    /// </summary>
    internal class HKF : ZTB, NGK
    {
        public HKF(YJF item, SyncItemCompletedHandler completed, object pra)
            : base(null, null, null, pra, completed, item)
        {
        }

        public virtual bool HC(ASB file)
        {
            this.WF = (file.BB(this.VF) > 0);
            return this.WF;
        }

        public SRB<TRB> VF
        {
            get { return (SRB<TRB>)base.VF; }
        }
    }
}
