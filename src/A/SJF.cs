/*
 * Refills an MJF collection in two ordered passes: it clears the collection, runs a VJF task that
 * adds OJF items, then a UJF task that updates them; the second runs only if the first UE call
 * returns true.
 */
namespace A
{
    using IOSConnection;
    using WUL;
    using ZALRELIN.Device.IOS;

    internal class SJF : ITK
    {
        private MJF applications;

        public SJF(MJF applications, ZALRELIN.Device.SyncCompletedHandler completed, object state)
            : base(completed, state)
        {
            this.applications = applications;
        }

        protected override bool I(object state)
        {
            applications.ListClear();
            base.JC(10);
            // UJF only matches records to items already in the collection, so it must run after
            // VJF; a false from this first UE makes the method return false without starting it.
            VJF listTask = new VJF(applications, null, WZF.I);
            if (base.UE((AGK)listTask, 0.45))
            {
                UJF detailsTask = new UJF(applications, null, WZF.I);
                return base.UE((AGK)detailsTask, 0.45);
            }
            return false;
        }
    }
}
