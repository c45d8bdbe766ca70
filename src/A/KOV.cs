/*
 * Runs one sync step. If context.CT has not started, its JU task is queued first, and that result
 * is not checked. Then the connection's OL request is queued with an empty completion handler, and
 * base.I runs only if NB accepted it.
 */
namespace A
{
	internal class KOV : BOL
	{
		private KQV context;

		public KOV(KQV context, ZALRELIN.Device.SyncCompletedHandler completed, object userState) : base(context.JU.ZW, completed, userState)
		{
			this.context = context;
		}

		protected override bool I(object state)
		{
			bool flag = true;
			DOL session = base.YV;
			if (this.context.CT.SyncState != EIN.Started)
			{
				base.NB(this.context.CT.JU(null, OAV.I));
			}
			using (LOL connection = session.QL)
			{
				ERX request = connection.OL;
				BOL.QOL task = new BOL.QOL(session, request, new ZALRELIN.Device.SyncCompletedHandler(this.OnSynced), OAV.I);
				flag = base.NB(task);
			}
			return flag && base.I(state);
		}

		private void OnSynced(object sender, ZALRELIN.Device.SyncCompletedEventArgs e)
		{
		}
	}
}
