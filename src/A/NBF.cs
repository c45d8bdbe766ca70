/*
 * Task that uninstalls one application. Entries flagged Internal are removed through a WEB service
 * using NC and followed by a refresh task. All others go through a YAB uninstall keyed by HC. On
 * finish it reports Completed to the optional progress handler before base handling.
 */
namespace A
{
	internal class NBF : RLK
	{
		private HBF application;

		private DKK progress;

		public NBF(HBF application, DKK progress, BKK callback, object state) : base(callback, state)
		{
			this.application = application;
			this.progress = progress;
		}

		protected override bool I(object state)
		{
			if ((application.YC & YJH.Internal) == YJH.Internal)
			{
				return RemoveInternal();
			}
			YAB uninstall = new YAB(application.Owner.GZ.PC, application.HC, (BKK)null, DOF.I);
			return base.KE((RLK)uninstall);
		}

		private bool RemoveInternal()
		{
			using (WEB service = new WEB(application.Owner.GZ.PC, XNF.I(4526)))
			{
				// The refresh runs only when the service opens and EB accepts NC; otherwise the
				// task returns false without refreshing.
				if (((RFB)service).AB() && service.EB(application.NC))
				{
					return base.KE(application.Owner.GZ.AC.ZB(GZD.Refresh, (BKK)null, DOF.I));
				}
			}
			return false;
		}

		protected override void LB(CKK e)
		{
			// The progress handler is told Completed before base.LB runs, whatever the outcome in
			// e.
			EKK args = new EKK(e, FKK.Completed);
			SF(args);
			base.LB(e);
		}

		protected void SF(EKK e)
		{
			DKK handler = progress;
			if (handler != null)
			{
				handler(this, e);
			}
		}
	}
}
