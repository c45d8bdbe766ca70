/*
 * Checks a collection: HC sets WF to whether reader.EB returns a value above zero, then returns WF
 * through ZWB.
 */
namespace A
{
	internal class OUF : MUF
	{
		public XXF VF => IHG.I((FWH)((ATB)this).VF);

		public OUF(XXF collection, ZALRELIN.Device.SyncItemCompletedHandler completed, object state)
			: base(collection, completed, state)
		{
		}

		public override bool HC(BTF reader)
		{
			((ATB)this).WF = (reader.EB(VF) > 0);
			return ((ZWB)this).WF;
		}
	}
}
