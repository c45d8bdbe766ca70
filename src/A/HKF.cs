/*
 * The item list of one group, exposed through TNH by forwarding members; JB builds each item with
 * that group and defaults to MediaCategoryType.pj.
 */
using AXM;
using ZALRELIN.Device;
using ZALRELIN.Device.IOS;

namespace A
{
	internal class HKF : DataItemList<FKF, RNH>, TNH, System.Collections.ICollection, System.Collections.IEnumerable
	{
		public HKF(EKF group)
		{
			this.group = group;
		}

		public RNH JB(string path)
		{
			return JB(path, MediaCategoryType.pj);
		}

		public RNH JB(string path, MediaCategoryType category)
		{
			FKF item = new FKF(group, path, category);
			Add(item);
			return item;
		}

		/// <summary>
		/// Linear scan in list order; returns the first item whose WC equals id, or null.
		/// </summary>
		public FKF UD(long id)
		{
			foreach (FKF item in this)
			{
				if (item.WC == id)
				{
					return item;
				}
			}
			return null;
		}

		void TNH.Clear()
		{
			Clear();
		}

		bool TNH.UL(RNH item)
		{
			return Remove(item);
		}

		void TNH.RemoveAt(int index)
		{
			RemoveAt(index);
		}

		RNH TNH.get_VL(int index)
		{
			return this[index];
		}

		private EKF group;
	}
}
