/*
 * Describes one item to sync. It holds a caller-chosen key, read both raw and as a string, plus a
 * destination folder.
 */
using ZALRELIN;

namespace A
{
	internal class RXF : ZTB, NGK
	{
		private System.Object userDefinedFileKey;
		private System.String destinationFolder;

		/// <param name="userToken">异步回调中使用的用户标记</param>
		/// <param name="asyncCompleted">异步回调</param>
		/// <param name="itemCompleted">单个文件换成回调后的回调</param>
		public RXF(System.Object userFileKey, FWH syncItemkind, USK syncItemType, ZALRELIN.Device.SyncCompletedHandler asyncCompleted, System.Object userToken, ZALRELIN.Device.SyncItemCompletedHandler itemCompleted)
			: base(syncItemType, null, asyncCompleted, userToken, itemCompleted, syncItemkind)
		{
			this.userDefinedFileKey = userFileKey;
		}

		public RXF(System.Object userFileKey, FWH syncItemkind, USK syncItemType, ZALRELIN.Device.SyncCompletedHandler asyncCompleted, System.Object userToken, ZALRELIN.Device.SyncItemCompletedHandler itemCompleted, JHK operationType)
			: base(syncItemType, null, asyncCompleted, userToken, itemCompleted, operationType, syncItemkind)
		{
			this.userDefinedFileKey = userFileKey;
		}

		public virtual System.String MC
		{
			get
			{
				// A null key gives an empty string, as Convert.ToString does for null.
				return System.Convert.ToString(userDefinedFileKey);
			}
		}

		public System.Object UserKey
		{
			get
			{
				return userDefinedFileKey;
			}
			set
			{
				userDefinedFileKey = value;
			}
		}

		public System.String DestinationFolder
		{
			get
			{
				return destinationFolder;
			}
			set
			{
				destinationFolder = value;
			}
		}

		public System.Boolean LB
		{
			// True only when the base VF value equals JHK.ADD.
			get { return base.VF == JHK.ADD; }
		}
	}
}
