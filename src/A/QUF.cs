/*
 * A check with no item: HC succeeds when reader.GB returns zero or more, storing that result in
 * WF.
 */
namespace A
{
	internal class QUF : MUF
	{
		public QUF(UXF owner, ZALRELIN.Device.SyncItemCompletedHandler completed, object state)
			: base(null, completed, state)
		{
		}

		public override bool HC(BTF reader)
		{
			((ATB)this).WF = (reader.GB() >= 0);
			return ((ZWB)this).WF;
		}
	}
}
