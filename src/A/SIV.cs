/*
 * Wraps one video record, or a new titled item, for a playlist. Owner comes through REV.I from the
 * base's JU, not from the stored playlist.
 */
using ZALRELIN.Device;

namespace A
{
	internal class SIV : NVV, DAP, DNP, UXP, CXP, FXP, IKQ, WRN, WNP, RJP, LNP
	{
		public SIV(PIV playlist, NVV.MediaRecord record) : base(playlist.Owner, record)
		{
			this.playlist = playlist;
		}

		public SIV(PIV playlist, string title, MediaCategoryType category) : base(playlist.Owner, title, category)
		{
		}

		public OIV Owner
		{
			get
			{
				return REV.I(base.JU);
			}
		}

		private PIV playlist;
	}
}
