/*
 * The device's category list. When a category in state 8 changes, GF runs on each of its items.
 * New categories are created local-only. IBB returns the first category of kind 2 and creates one
 * if none exists. OD finds a category by title, ignoring case.
 */
using System.Collections;
using System.Collections.Generic;

using VirtualFS.Collections;
using ZALRELIN.Device;
using ZALRELIN.Device.IOS;
using ZALRELIN.Device.IOS.Helpers;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Device.IOS.Types.Variant;

namespace A
{
	internal class MVF : DataItemList<KVF, CDI>, EDI, ICollection, IEnumerable, HWH
	{
		private JVF device;

		internal MVF(JVF device)
		{
			this.device = device;
		}

		protected override void OL(NWH args)
		{
			base.OL(args);
			KVF category = QHG.I(args.I);
			if (category.FAB == (IWH)8)
			{
				foreach (BDI item in category.HBB)
				{
					((FWH)item).GF();
				}
			}
		}

		public CDI I(string title, EYH category)
		{
			// New categories get id 0, media type 0 and flags 399, which include local-only bit 8.
			KVF item = new KVF(device, 0L, title, category, (MediaCategoryType)0, (QXH)399);
			Add(item);
			return item;
		}

		public KVF IBB
		{
			get
			{
				foreach (KVF category in this)
				{
					if (category.Category == (EYH)2)
					{
						return category;
					}
				}
				return QHG.I(I(VZF.I(146335), (EYH)2));
			}
		}

		CDI EDI.IBB
		{
			get { return IBB; }
		}

		public KVF OD(string title)
		{
			foreach (KVF category in this)
			{
				// Matching ignores case and returns the first hit, or null if none.
				if (string.Compare(category.LB, title, true) == 0)
				{
					return category;
				}
			}
			return null;
		}

		CDI EDI.OD(string title)
		{
			return OD(title);
		}

		public JVF IGB
		{
			get { return device; }
		}

		void EDI.Clear()
		{
			base.Clear();
		}

		bool EDI.RN(CDI item)
		{
			return base.Remove(item);
		}

		void EDI.RemoveAt(int index)
		{
			base.RemoveAt(index);
		}

		CDI EDI.get_SN(int index)
		{
			return base[index];
		}
	}
}
