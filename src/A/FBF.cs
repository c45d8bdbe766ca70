/*
 * Holds the HBF entries of one EBF owner and exposes them through the TJH interface. KB starts a
 * KBF task that clears the list and refills it from the device. JB adds a single entry built from
 * a file path. UD finds an entry by its HC identifier. GZ resets the sync state and empties the
 * list, and QJK.SyncVersion exposes the base HZ counter.
 */
using System.Collections.Generic;
using DMD = ZALRELIN.Device;


namespace A
{
	internal class FBF : DMD.DataItemList<A.HBF, UJH>, TJH, System.Collections.ICollection, System.Collections.IEnumerable, WJK, UJK, QJK, TJK
	{
		private EBF owner;

		private RJK syncState;

		internal FBF(EBF owner)
		{
			this.owner = owner;
		}

		public MMK KB(SJH source, BKK callback, object state)
		{
			return KB(callback, state);
		}

		/// <summary>
		/// Returns as soon as task.FB() has started the refresh; the caller learns of the outcome
		/// through the callback. The overload that takes a source ignores it.
		/// </summary>
		public MMK KB(BKK callback, object state)
		{
			KBF task = new KBF(this, callback, state);
			task.FB();
			return task;
		}

		public MMK LB(BKK callback, DKK progress, object state)
		{
			return null;
		}

		/// <summary>
		/// Both steps are needed for a full reset: syncState goes back to None and the base list is
		/// emptied.
		/// </summary>
		internal void GZ()
		{
			syncState = RJK.None;
			base.ListClear();
		}

		public UJH JB(string path)
		{
			// Unlike MBF, which uses ListAdd, this goes through Add. The new entry is filled only
			// from the path (see GBF.EB) and carries no identifier until something sets HC.
			HBF item = new HBF(owner, path);
			Add(item);
			return item;
		}

		public MMK LB(BKK callback, object state)
		{
			return null;
		}

		public bool MB(ZYJ file)
		{
			return false;
		}

		UJH TJH.UD(string identifier)
		{
			return UD(identifier);
		}

		/// <summary>
		/// Linear scan that returns the first entry whose HC equals identifier, ignoring case; for
		/// example "Abc" matches "abc". Returns null when nothing matches, and also when the list
		/// is empty.
		/// </summary>
		public HBF UD(string identifier)
		{
			foreach (UJH entry in (IEnumerable<UJH>)this)
			{
				HBF item = ZNF.I(entry);
				if (string.Compare(item.HC, identifier, true) == 0)
				{
					return item;
				}
			}
			return null;
		}

		public EBF Owner
		{
			get { return owner; }
		}

		public RJK SyncState
		{
			get { return syncState; }
			internal set { syncState = value; }
		}

		public VJK OB
		{
			get { return VJK.ReadWrite; }
		}

		public SJK PB
		{
			get { return SJK.ReadWrite; }
		}

		void TJH.Clear()
		{
			base.Clear();
		}

		bool TJH.UL(UJH item)
		{
			return base.Remove(item);
		}

		void TJH.RemoveAt(int index)
		{
			base.RemoveAt(index);
		}

		UJH TJH.this[int index]
		{
			get { return base[index]; }
		}

		int QJK.SyncVersion
		{
			get { return base.HZ; }
		}
	}
}
