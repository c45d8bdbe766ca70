/*
 * Base for item checks that run against an open reader through HC; LB compares ATB.VF with 1.
 */
namespace A
{
	internal abstract class MUF : ZTB, NGK
	{
		public bool LB => ((ATB)this).VF == (JHK)1;

		public MUF(FWH item, ZALRELIN.Device.SyncItemCompletedHandler completed, object state)
			: base(null, null, null, state, completed, item)
		{
		}

		public abstract bool HC(BTF reader);
	}
}
