/*
 * Checks a group: HC sets WF to whether reader.DB returns a value above zero, then returns WF
 * through ZWB.
 */
namespace A
{
	internal class NUF : MUF
	{
		public AYF VF => NHG.I((FWH)((ATB)this).VF);

		public NUF(AYF group, ZALRELIN.Device.SyncItemCompletedHandler completed, object state)
			: base(group, completed, state)
		{
		}

		public override bool HC(BTF reader)
		{
			((ATB)this).WF = (reader.DB(VF) > 0);
			return ((ZWB)this).WF;
		}
	}
}
