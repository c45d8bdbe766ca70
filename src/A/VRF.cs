/*
 * Holds one category entry, with its position, display title and category flag, all set only in
 * the constructor and read through getters.
 */
using ZALRELIN = WPTab.Multimedia;

namespace A
{
	internal class VRF : ZXH, FXH, RBI
	{
		private int index;

		private string title;

		private ZALRELIN.Device.MediaCategoryType category;

		public VRF(int I, string Z, ZALRELIN.Device.MediaCategoryType AB)
		{
			index = I;
			title = Z;
			category = AB;
		}

		public int TB
		{
			get
			{
				return index;
			}
		}

		public string Title
		{
			get
			{
				return title;
			}
		}

		public ZALRELIN.Device.MediaCategoryType BL
		{
			get
			{
				return category;
			}
		}
	}
}
