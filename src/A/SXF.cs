/*
 * Narrows a sync item to an LXH kind, cast to FWH for the base and back on read, and derives the
 * media category from it.
 */
using ZALRELIN;

namespace A
{
	internal class SXF : RXF
	{
		public SXF(System.Object userFileKey, LXH syncKind, USK syncItemType, ZALRELIN.Device.SyncCompletedHandler asyncCompleted, System.Object userToken, ZALRELIN.Device.SyncItemCompletedHandler itemCompleted, JHK operationType)
			: base(userFileKey, (FWH)syncKind, syncItemType, asyncCompleted, userToken, itemCompleted, operationType)
		{
		}

		public LXH SyncKind
		{
			get
			{
				return (LXH)base.VF;
			}
		}

		public ZALRELIN.Device.MediaCategoryType MediaCategory
		{
			get { return SyncKind.RM; }
		}
	}
}
