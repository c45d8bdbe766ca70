/*
 * One category's item list. New items take the category's media type, and OD finds an item by id.
 */
using System.Collections;
using System.Collections.Generic;

using VirtualFS.Collections;
using ZALRELIN.Device;
using ZALRELIN.Device.IOS;
using ZALRELIN.Device.IOS.Types.Variant;

namespace A
{
	internal class NVF : DataItemList<LVF, BDI>, DDI, ICollection, IEnumerable, HWH
	{
		private KVF category;

		public NVF(KVF category)
		{
			this.category = category;
		}

		public BDI I(string title)
		{
			MediaCategoryType mediaCategoryType = category.PEB;
			// Categories with media type 0, such as those made by MVF.I, give their new items type
			// 2 instead.
			if (mediaCategoryType == (MediaCategoryType)0)
			{
				mediaCategoryType = (MediaCategoryType)2;
			}
			return I(title, mediaCategoryType);
		}

		public BDI I(string title, MediaCategoryType mediaCategory)
		{
			LVF item = new LVF(category, title, mediaCategory);
			Add(item);
			return item;
		}

		/// <summary>
		/// A linear scan that returns the first item with that id, or null if none has it.
		/// </summary>
		public LVF OD(long id)
		{
			foreach (LVF item in this)
			{
				if (item.TB == id)
				{
					return item;
				}
			}
			return null;
		}

		void DDI.Clear()
		{
			base.Clear();
		}

		bool DDI.RN(BDI item)
		{
			return base.Remove(item);
		}

		void DDI.RemoveAt(int index)
		{
			base.RemoveAt(index);
		}

		BDI DDI.get_SN(int index)
		{
			return base[index];
		}
	}
}
