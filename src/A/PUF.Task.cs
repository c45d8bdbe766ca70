/*
 * Checks an item: HC treats any reader.FB result of zero or more as success, stores that in WF and
 * returns it.
 */
namespace A
{
	internal class PUF : MUF
	{
		public YXF VF => HHG.I((FWH)((ATB)this).VF);

		public PUF(YXF item, ZALRELIN.Device.SyncItemCompletedHandler completed, object state)
			: base(item, completed, state)
		{
		}

		public override bool HC(BTF reader)
		{
			((ATB)this).WF = (reader.FB(VF) >= 0);
			return ((ZWB)this).WF;
		}
	}
}
