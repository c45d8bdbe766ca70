/*
 * Applies one pending change for an OJF. Items flagged Deleted go through Uninstall; all others
 * run a KZE task built from the item's WC. On completion, the optional per-item handler is raised
 * before the base completion handling runs.
 */
namespace A
{
    using WUL;
    using ZALRELIN.Device.IOS;
    using ZALRELIN.Device;

    internal class WJF : ITK
    {
        private OJF application;

        private ZALRELIN.Device.SyncItemCompletedHandler itemCompleted;

        public WJF(OJF application, ZALRELIN.Device.SyncItemCompletedHandler itemCompleted, ZALRELIN.Device.SyncCompletedHandler completed, object state) : base(completed, state)
        {
            this.application = application;
            this.itemCompleted = itemCompleted;
        }

        protected override bool I(object state)
        {
            if ((application.ED & DeviceItemAttributes.Deleted) == DeviceItemAttributes.Deleted)
            {
                return Uninstall();
            }
            KZE task = new KZE(application.IGB.PS.VC, application.WC, (ZALRELIN.Device.SyncCompletedHandler)null, WZF.I);
            return base.UE(task);
        }

        private bool Uninstall()
        {
            // Returns false if the OYE service cannot be opened or EB rejects the item's LB; in
            // those cases the follow-up task from FC.AC is not run.
            using (OYE service = new OYE(application.IGB.PS.VC, VZF.I(4919)))
            {
                if (((QBF)service).BB())
                {
                    if (service.EB(application.LB))
                    {
                        return base.UE(application.IGB.PS.FC.AC(FWD.Z, (ZALRELIN.Device.SyncCompletedHandler)null, WZF.I));
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Raises the item event with the original args wrapped with JHK.Success, and does so
        /// before base.HB runs.
        /// </summary>
        protected override void HB(ZALRELIN.Device.SyncCompletedEventArgs args)
        {
            ZALRELIN.Device.SyncItemCompletedEventArgs itemArgs = new ZALRELIN.Device.SyncItemCompletedEventArgs(args, JHK.Success);
            UF(itemArgs);
            base.HB(args);
        }

        protected void UF(ZALRELIN.Device.SyncItemCompletedEventArgs args)
        {
            if (itemCompleted != null)
                itemCompleted(this, args);
        }
    }
}
