/*
 * Wraps one contact or group, with its item-completed handler and user state, as a KKQ sync item.
 */
namespace A
{
	internal class FOV : KKQ
	{
		public FOV(YBV contact, ZALRELIN.Device.SyncItemCompletedHandler completed, object userState) : base(null, null, null, userState, completed, contact)
		{
		}

		public FOV(EBV group, ZALRELIN.Device.SyncItemCompletedHandler completed, object userState) : base(null, null, null, userState, completed, group)
		{
		}
	}
}
