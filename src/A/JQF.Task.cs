/*
 * Reloads only the groups from a JBF service into the owner's EH list with a single request
 * through session.CB. The callback clears EH and adds an RMF for every record whose info CB is
 * FPF.AB. The task succeeds when UE accepts the request and base.I also returns true.
 */
using System.Collections;
using System.Collections.Generic;

namespace A
{
    internal class JQF : NBF
    {
        private SLF owner;

        public JQF(SLF owner, ZALRELIN.Device.SyncCompletedHandler completed, object state)
            : base(owner.PS.VC, completed, state)
        {
            this.owner = owner;
        }

        protected override bool I(object state)
        {
            bool result = false;
            JBF service = base.VF;
            using (KBF session = service.DB)
            {
                NBF.MBF item = new NBF.MBF(service, session.CB, new ZALRELIN.Device.SyncCompletedHandler(this.OnGroupsReceived), WZF.I);
                result = base.UE(item);
            }
            // && short-circuits, so base.I runs only after a successful request.
            return result && base.I(state);
        }

        private void OnGroupsReceived(object sender, ZALRELIN.Device.SyncCompletedEventArgs e)
        {
            // EH is cleared before the result is checked, so a failed request leaves the list
            // empty.
            this.owner.EH.ListClear();
            VQK response = e.SyncResult as VQK;
            if (e.Result == IHK.Success)
            {
                if (null != response)
                {
                    TQK records = ((ArrayList)response.I)[2] as TQK;
                    foreach (KeyValuePair<string, object> entry in (Dictionary<string, object>)records)
                    {
                        EPF info = GPF.anr(entry);
                        // Records with null info are skipped. Group data comes from SEG.I over
                        // info, not from the raw entry.
                        if (null != info)
                        {
                            if (info.CB != GPF.FPF.AB)
                            {
                                continue;
                            }
                            RMF group = new RMF(this.owner, SEG.I(info));
                            this.owner.EH.ListAdd(group);
                            group.AU();
                        }
                    }
                }
            }
        }
    }
}
