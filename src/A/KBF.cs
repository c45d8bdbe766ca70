/*
 * Task that rebuilds an FBF list from the device in two steps run through base.KE, each with a
 * 0.45 share.
 */
namespace A
{
	internal class KBF : RLK
	{
		private FBF applications;

		public KBF(FBF applications, BKK callback, object state) : base(callback, state)
		{
			this.applications = applications;
		}

		protected override bool I(object state)
		{
			// The list is emptied first and base.LC receives 10 before either step runs.
			applications.ListClear();
			base.LC(10);
			MBF homeScreenLoader = new MBF(applications, null, DOF.I);
			// Order matters: MBF adds the entries, and LBF only updates entries already in the
			// list, so LBF runs only after MBF succeeds.
			if (base.KE((MMK)homeScreenLoader, 0.45))
			{
				LBF installedLoader = new LBF(applications, null, DOF.I);
				return base.KE((MMK)installedLoader, 0.45);
			}
			return false;
		}
	}
}
