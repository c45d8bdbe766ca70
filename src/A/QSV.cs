using System;
using System.Collections;
using System.Collections.Generic;
using DAV = A.DAV;
using MNS = A.MNS;
using BSV = A.BSV;
using MNP = A.MNP;
using RCR = A.RCR;

namespace A
{
	internal class QSV : RNP, ICollection, IEnumerable
	{
		private WSV owner;

		private List<MNP> items = new List<MNP>();

		public QSV(WSV device)
		{
			owner = device;
			// Bits are tested in the fixed order 1, 2, 128, 256, 1024, 512, 2048, 4096, and any
			// other bit is ignored; that order sets the indexes. For example flags 1|512|1024 give
			// entry 0 for 1, entry 1 for 1024 and entry 2 for 512.
			List<ZALRELIN.Device.MediaCategoryType> supported = new List<ZALRELIN.Device.MediaCategoryType>();
			ZALRELIN.Device.MediaCategoryType flags = ((LSV)device).JU.AW.JU;
			if (((int)flags & 1) == 1)
			{
				supported.Add((ZALRELIN.Device.MediaCategoryType)1);
			}
			if (((int)flags & 2) == 2)
			{
				supported.Add((ZALRELIN.Device.MediaCategoryType)2);
			}
			if (((int)flags & 128) == 128)
			{
				supported.Add((ZALRELIN.Device.MediaCategoryType)128);
			}
			if (((int)flags & 256) == 256)
			{
				supported.Add((ZALRELIN.Device.MediaCategoryType)256);
			}
			if (((int)flags & 1024) == 1024)
			{
				supported.Add((ZALRELIN.Device.MediaCategoryType)1024);
			}
			if (((int)flags & 512) == 512)
			{
				supported.Add((ZALRELIN.Device.MediaCategoryType)512);
			}
			if (((int)flags & 2048) == 2048)
			{
				supported.Add((ZALRELIN.Device.MediaCategoryType)2048);
			}
			if (((int)flags & 4096) == 4096)
			{
				supported.Add((ZALRELIN.Device.MediaCategoryType)4096);
			}
			// Counts up from 0 as entries are added, and nothing else adds to items, so an entry's
			// NL always equals its position in the indexer.
			int index = 0;
			foreach (ZALRELIN.Device.MediaCategoryType category in supported)
			{
				items.Add(new BSV(index++, GetDisplayName(category), category));
			}
		}

		/// <summary>
		/// Picks two strings per category and passes them to RCR.I; a value outside the eight cases
		/// leaves the key empty, skips the lookup and yields an empty name.
		/// </summary>
		private string GetDisplayName(ZALRELIN.Device.MediaCategoryType category)
		{
			string displayName = string.Empty;
			string resourceKey = string.Empty;
			string defaultText = string.Empty;
			switch (category)
			{
			case (ZALRELIN.Device.MediaCategoryType)1:
				resourceKey = DAV.I(23561);
				defaultText = DAV.I(23596);
				break;
			case (ZALRELIN.Device.MediaCategoryType)2:
				resourceKey = DAV.I(23607);
				defaultText = DAV.I(23037);
				break;
			case (ZALRELIN.Device.MediaCategoryType)128:
				resourceKey = DAV.I(23642);
				defaultText = DAV.I(22132);
				break;
			case (ZALRELIN.Device.MediaCategoryType)256:
				resourceKey = DAV.I(23743);
				defaultText = DAV.I(23782);
				break;
			case (ZALRELIN.Device.MediaCategoryType)512:
				resourceKey = DAV.I(23797);
				defaultText = DAV.I(23842);
				break;
			case (ZALRELIN.Device.MediaCategoryType)1024:
				resourceKey = DAV.I(23863);
				defaultText = DAV.I(23900);
				break;
			case (ZALRELIN.Device.MediaCategoryType)2048:
				resourceKey = DAV.I(23681);
				defaultText = DAV.I(23724);
				break;
			case (ZALRELIN.Device.MediaCategoryType)4096:
				resourceKey = DAV.I(23913);
				defaultText = DAV.I(23958);
				break;
			}
			if (!string.IsNullOrEmpty(resourceKey))
			{
				displayName = RCR.I(resourceKey, defaultText);
			}
			return displayName;
		}

		public bool I(MNP item)
		{
			return items.Contains(item);
		}

		/// <summary>
		/// Reads straight from the list, so an index below 0 or at least Count throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		[System.Runtime.CompilerServices.IndexerName("Z")]
		public MNP this[int index]
		{
			get
			{
				return items[index];
			}
		}

		public void CopyTo(Array array, int index)
		{
			((ICollection)items).CopyTo(array, index);
		}

		public int Count
		{
			get
			{
				return items.Count;
			}
		}

		public bool IsSynchronized
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Returns the inner list itself, so locking SyncRoot locks the same object that CopyTo and
		/// the enumerator read.
		/// </summary>
		public object SyncRoot
		{
			get
			{
				return items;
			}
		}

		public IEnumerator GetEnumerator()
		{
			return items.GetEnumerator();
		}
	}
}
