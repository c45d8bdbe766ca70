/*
 * Holds one category entry: a position, a display name and a media category value, all set by the
 * constructor and only read afterwards through the NL, DW and XX getters.
 */
using DAV = A.DAV;
using MNP = A.MNP;
using XJP = A.XJP;
using JXP = A.JXP;

namespace A
{
	internal class BSV : MNP, XJP
	{
		private int index;

		private string name;

		private ZALRELIN.Device.MediaCategoryType category;

		public BSV(int index, string name, ZALRELIN.Device.MediaCategoryType category)
		{
			this.index = index;
			this.name = name;
			this.category = category;
		}

		public int NL
		{
			get
			{
				return index;
			}
		}

		public string DW
		{
			get
			{
				return name;
			}
		}

		public ZALRELIN.Device.MediaCategoryType XX
		{
			get
			{
				return category;
			}
		}
	}
}
