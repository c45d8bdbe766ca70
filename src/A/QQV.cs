/*
 * QQV refreshes the local database through DQV without forcing a download. It then checks the file
 * with KDV, optionally uploads it with LQV, and finally runs the base step.
 */
using ZALRELIN.Device;
namespace A
{
	internal class QQV : UWV
	{
		private bool uploadChanges;
		public QQV(AWV owner, bool uploadChanges, ZALRELIN.Device.SyncCompletedHandler callback, object state) : base(owner, callback, state)
		{
			this.uploadChanges = uploadChanges;
		}
		protected override bool I(object state)
		{
			// If this refresh fails, none of the later steps run and false is returned.
			bool succeeded = NB(new DQV(Owner, false, null, OAV.I), (string) null, IAN.EstimatingRemainTime, 0.9);
		
			if (succeeded)
			{
				KDV database = new KDV(Owner.Device.ZW.I.I, DatabasePath);
				// With &=, the KDV check and the optional upload can only lower the result.
				succeeded &= database.QL();
				
				if (uploadChanges)
				{
					succeeded &= NB(new LQV(Owner, null, OAV.I), (string) null, IAN.EstimatingRemainTime, 0.1);
				}

				// A failing base step returns false even when every earlier step succeeded.
				if (base.I(state))
					return succeeded;
		
				return false;
			}

			return succeeded;
		}
	}
}
