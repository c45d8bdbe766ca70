/*
 * The group list of a DKF, exposed through UNH by forwarding members. When a change event names a
 * group whose BU is YVD.pk, RJ calls WT on each of that group's items after the base handling.
 */
using AXM;
using ZALRELIN;
using ZALRELIN.Device;
using ZALRELIN.Device.IOS;

namespace A
{
	internal class GKF : DataItemList<EKF, SNH>, UNH, System.Collections.ICollection, System.Collections.IEnumerable
	{
		internal GKF(DKF library)
		{
			this.library = library;
		}

		protected override void RJ(DWD e)
		{
			base.RJ(e);
			EKF group = FUF.I(e.I);
			if (group.BU == YVD.pk)
			{
				using (System.Collections.Generic.IEnumerator<RNH> enumerator = ((System.Collections.Generic.IEnumerable<RNH>)group.IT).GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						RNH current = enumerator.Current;
						((XVD)current).WT();
					}
				}
			}
		}

		public SNH JB(string title, QJH category)
		{
			EKF item = new EKF(library, 0L, title, category, DJH.I | DJH.Z | DJH.AB | DJH.pj | DJH.pn | DJH.PB);
			Add(item);
			return item;
		}

		/// <summary>
		/// Reading this can grow the list: when no QJH.Z group exists, one is made and added
		/// through JB.
		/// </summary>
		public EKF JT
		{
			get
			{
				foreach (EKF group in this)
				{
					if (group.Category == QJH.Z)
					{
						return group;
					}
				}
				EKF item = FUF.I(JB(XNF.I(105576), QJH.Z));
				return item;
			}
		}
		SNH UNH.JT => JT;

		/// <summary>
		/// Compares NC, the id as a decimal string, ignoring case, so "42" finds the group with WC
		/// 42.
		/// </summary>
		public EKF UD(string id)
		{
			foreach (EKF group in this)
			{
				if (string.Compare(group.NC, id, ignoreCase: true) == 0)
				{
					return group;
				}
			}
			return null;
		}
		SNH UNH.UD(string id) => UD(id);

		public DKF GZ => library;
		void UNH.Clear()
		{
			Clear();
		}

		bool UNH.UL(SNH item)
		{
			return Remove(item);
		}

		void UNH.RemoveAt(int index)
		{
			RemoveAt(index);
		}

		SNH UNH.get_VL(int index)
		{
			return this[index];
		}

		private DKF library;
	}
}
