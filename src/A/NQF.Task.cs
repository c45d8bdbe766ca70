/*
 * Queues one request built from the service's builder, first also queuing a request from YT when
 * its sync state is not Enabled, then hands over to the base class.
 */
namespace A
{
    using System.Runtime.CompilerServices;

    internal class NQF : NBF
    {
        private SLF owner;

        public NQF(SLF owner, ZALRELIN.Device.SyncCompletedHandler completed, object state) : base(owner.PS.VC, completed, state)
        {
            this.owner = owner;
        }

        protected override bool I(object state)
        {
            bool flag = true;
            JBF service = base.VF;
            // The result reflects only the second request; the outcome of queuing the first is not
            // checked.
            if (this.owner.YT.SyncState != ZGK.Enabled)
            {
                base.UE(this.owner.YT.NHB(null, WZF.I));
            }
            using (KBF builder = service.DB)
            {
                RQK message = builder.GB;
                NBF.MBF request = new NBF.MBF(service, message, new ZALRELIN.Device.SyncCompletedHandler(this.OnSyncCompleted), WZF.I);
                flag = base.UE(request);
            }
            return (flag && base.I(state));
        }

        /// <summary>
        /// Completion handling is left entirely to the base class.
        /// </summary>
        private void OnSyncCompleted(object sender, ZALRELIN.Device.SyncCompletedEventArgs args)
        {
        }
    }
}
