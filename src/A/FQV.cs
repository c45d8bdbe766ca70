using System;
using System.Collections.Generic;
using System.Collections;
using ZALRELIN.Device;
namespace A
{
	internal class FQV : ZALRELIN.Device.DataItemList<YBV, RRP>, SRP, System.Collections.Generic.ICollection<RRP>, System.Collections.Generic.IEnumerable<RRP>, System.Collections.IEnumerable, DRN, CIN, HIN, FIN
	{
		private KQV songDB;
		private OJV service;
		internal EIN syncState;
		/// <summary>
		/// Static, so it is shared by every FQV and holds only the most recently generated ID.
		/// </summary>
		private static int lastItemId;

		internal FQV(KQV songDeviceDB, OJV deviceService)
		{
			songDB = songDeviceDB;
			service = deviceService;
		}
		public XJN I(SyncCompletedHandler handler, object syncTag)
		{
			BOL item = JU(handler, syncTag);
			songDB.AU((YMN)item);
			return item;
		}
		public BOL JU(SyncCompletedHandler handler, object syncTag)
		{
			// OnSyncCompleted is combined first, so syncState and songDB.BO are updated before the
			// caller's handler runs.
			HOV result = new HOV(songDB, (SyncCompletedHandler)Delegate.Combine(new SyncCompletedHandler(OnSyncCompleted), handler), syncTag);
			return result;
		}
		private void OnSyncCompleted(object sender, SyncCompletedEventArgs eventArgs)
		{
			if (eventArgs.Result == PRN.Success)
			{
				syncState = EIN.Synced;
			}
			else
			{
				syncState = EIN.Failed;
			}
			// Passes the same state on to songDB.BO through its JU.
			songDB.BO.JU(syncState);
		}
		public XJN LL(SyncCompletedHandler handler, object syncTag)
		{
			return LL(handler, null, syncTag);
		}
		public XJN LL(SyncCompletedHandler handler, SyncItemCompletedHandler itemSyncCompleted, object syncTag)
		{
			YMN task = JU(handler, itemSyncCompleted, syncTag);
			songDB.AU(task);
			return task;
		}
		public YMN JU(SyncCompletedHandler handler, SyncItemCompletedHandler itemSyncCompleted, object syncTag)
		{
			QAN result = new QAN(handler, syncTag);
			YBV[] changes = GetChanges();
			foreach (YBV change in changes)
			{
				result.YV(new FOV(change, itemSyncCompleted, syncTag));
			}
			return result;
		}
		public RRP WV(string path)
		{
			// Scans from the last index down, so the most recently added match wins: if items at
			// indexes 0 and 2 both match, index 2 is returned.
			for (int i = base.Count - 1; i >= 0; i--)
			{
				YBV item = (YBV)base[i];
				foreach (VMP current in item.OO)
				{
					if (CEN.WL(current.KO, path, false))
					{
						return item;
					}
				}
			}
			return null;
		}
		public RRP JU(string path)
		{
			// VIV.I picks the search: when true, VO entries are compared with invariant-culture,
			// case-insensitive equality; otherwise OO entries are compared through CEN.WL. Both
			// scan from index 0, so the earliest match wins.
			if (VIV.I(path))
			{
				for (int i = 0; i < base.Count; i++)
				{
					YBV item = (YBV)base[i];
					foreach (VMP current in item.VO)
					{
						if (string.Equals(current.KO, path, StringComparison.InvariantCultureIgnoreCase))
						{
							return item;
						}
					}
				}
			}
			else
			{
				for (int i = 0; i < base.Count; i++)
				{
					YBV item = (YBV)base[i];
					foreach (VMP current in item.OO)
					{
						if (CEN.WL(current.KO, path, false))
						{
							return item;
						}
					}
				}
			}
			return null;
		}
		RRP SRP.UQ(int id)
		{
			return UQ(id);
		}
		public YBV UQ(int id)
		{
			foreach (RRP entry in (IEnumerable<RRP>)this)
			{
				YBV item = (YBV)entry;
				if (item.NL == id)
				{
					return item;
				}
			}
			return null;
		}
		public RRP Z()
		{
			YBV item = new YBV(songDB);
			// Seeding from a new Guid's hash gives each call its own seed; Random.Next returns a
			// value from 0 to int.MaxValue minus 1.
			Random random = new Random(Guid.NewGuid().GetHashCode());
			lastItemId = random.Next();
			item.NL = lastItemId;
			Add(item);
			return item;
		}
		public RRP Z(string name, string secondValue, string thirdValue)
		{
			RRP item = Z();
			// Null or empty arguments are stored as empty strings, so none of AV, TV or HV is set
			// to null here.
			if (string.IsNullOrEmpty(name))
			{
				item.AV = "";
			}
			else
			{
				item.AV = name;
			}
			if (string.IsNullOrEmpty(secondValue))
			{
				item.TV = "";
			}
			else
			{
				item.TV = secondValue;
			}
			if (string.IsNullOrEmpty(thirdValue))
			{
				item.HV = "";
			}
			else
			{
				item.HV = thirdValue;
			}
			return item;
		}
		#region implement DataItemList
		public KQV SongDB
		{
			get
			{
				return this.songDB;
			}
		}
		public UIN WL
		{
			get
			{
				return UIN.SyncList;
			}
		}
		public EIN SyncState
		{
			get
			{
				return syncState;
			}
		}
		/// <summary>
		/// Sets the state directly, without going through OnSyncCompleted.
		/// </summary>
		internal void JU(EIN state)
		{
			syncState = state;
		}
		public KIN DL
		{
			get
			{
				return KIN.File;
			}
		}
		void SRP.RemoveAt(int index)
		{
			base.RemoveAt(index);
		}
		RRP SRP.this[int index]
		{
			get
			{
				return base[index];
			}
		}
		#endregion

		int HIN.SyncVersion
		{
			get
			{
				return base.AU;
			}
		}
	}
}
