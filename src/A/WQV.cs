/*
 * WQV runs DQV with its force flag, then calls CV. On success it runs VQV on the database path. It
 * returns DQV's result combined with the base step's.
 */
using ZALRELIN.Device;
namespace A
{
	/// <summary>
	/// Downloads the calendar app's database file from iOS device.
	/// </summary>
	internal class WQV : UWV
	{
		private bool forceDownload;
		public WQV(AWV owner, bool forceDownload, ZALRELIN.Device.SyncCompletedHandler callback, object state) : base(owner, callback, state)
		{
			this.forceDownload = forceDownload;
		}
		protected override bool I(object state)
		{
			bool
			
				succeeded = NB(new DQV(Owner, forceDownload, null, OAV.I), (string) null, IAN.EstimatingRemainTime, 0.95);

			CV();
			
			if (succeeded)
			{
				// VQV's outcome does not change the result; only DQV and the base step count.
				NB(new VQV(Owner, DatabasePath), (string) null, IAN.EstimatingRemainTime, 0.05);
			}

			return succeeded && base.I(state);
		}
	}
}
