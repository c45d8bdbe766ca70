/*
 * Holds the items of one playlist. New items are built with that playlist and a category, Videos
 * when none is given, and then added to the list. UQ scans in order and returns the first id
 * match, or null. The WAP members forward to the base list.
 */
using System.Collections;
using System.Collections.Generic;
using ZALRELIN.Device;

namespace A
{
	internal class NIV : DataItemList<SIV, DAP>, WAP, ICollection, IEnumerable
	{
		public NIV(PIV playlist)
		{
			this.playlist = playlist;
		}

		public DAP Z(string title)
		{
			return this.Z(title, MediaCategoryType.Videos);
		}

		public DAP Z(string title, MediaCategoryType category)
		{
			SIV item = new SIV(this.playlist, title, category);
			this.Add(item);
			return item;
		}

		public SIV UQ(long id)
		{
			foreach (DAP dap in this)
			{
				SIV item = NEV.I(dap);
				if (item.NL == id)
				{
					return item;
				}
			}
			return null;
		}

		void WAP.Clear()
		{
			base.Clear();
		}

		bool WAP.UI(DAP item)
		{
			return base.Remove(item);
		}

		void WAP.RemoveAt(int index)
		{
			base.RemoveAt(index);
		}

		DAP WAP.get_DR(int index)
		{
			return base[index];
		}

		private PIV playlist;
	}
}
