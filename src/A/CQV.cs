using System;
using System.Collections.Generic;
using System.Collections;
namespace A
{
	internal class CQV : ZALRELIN.Device.DataItemList<EBV, FRP>, XRP, System.Collections.Generic.ICollection<FRP>, System.Collections.Generic.IEnumerable<FRP>, System.Collections.IEnumerable, DRN, CIN, HIN, FIN
	{
		private KQV songDB;
		private OJV service;
		private EIN syncState;
		internal CQV(KQV songDeviceDB)
		{
			this.songDB = songDeviceDB;
			this.service = songDeviceDB.JU;
		}
		public XJN I(ZALRELIN.Device.SyncCompletedHandler handler, object syncTag)
		{
			// Delegate.Combine puts OnSyncCompleted after the caller's handler, so the caller runs
			// before syncState is updated; a null handler leaves only OnSyncCompleted.
			handler = (ZALRELIN.Device.SyncCompletedHandler)Delegate.Combine(handler, new ZALRELIN.Device.SyncCompletedHandler(OnSyncCompleted));
			YMN task = new ZOV(songDB, handler, syncTag);
			songDB.AU(task);
			return task;
		}
		private void OnSyncCompleted(object sender, ZALRELIN.Device.SyncCompletedEventArgs eventArgs)
		{
			// Any result other than PRN.Success is recorded as Failed.
			if (eventArgs.Result == PRN.Success)
			{
				syncState = EIN.Synced;
			}
			else
			{
				syncState = EIN.Failed;
			}
		}
		public XJN LL(ZALRELIN.Device.SyncCompletedHandler handler, object syncTag)
		{
			return LL(handler, null, syncTag);
		}
		public XJN LL(ZALRELIN.Device.SyncCompletedHandler handler, ZALRELIN.Device.SyncItemCompletedHandler itemSyncCompleted, object syncTag)
		{
			YMN task = JU(handler, itemSyncCompleted, syncTag);
			songDB.AU(task);
			return task;
		}
		public YMN JU(ZALRELIN.Device.SyncCompletedHandler handler, ZALRELIN.Device.SyncItemCompletedHandler itemSyncCompleted, object syncTag)
		{
			QAN result = new QAN(handler, syncTag);
			// With no pending changes the QAN task is returned with no FOV children.
			EBV[] changes = GetChanges();
			foreach (EBV change in changes)
			{
				result.YV(new FOV(change, itemSyncCompleted, syncTag));
			}
			return result;
		}
		public FRP Z()
		{
			var fileItem = new EBV(songDB);
			// The item joins the list before any ID is set, so it stays in the list even if the
			// caller never sets one.
			Add(fileItem);

			return fileItem;
		}
		public FRP Z(string itemID)
		{
			var fileItem = Z();
			fileItem.IB = itemID;
			return fileItem;
		}
		FRP XRP.UQ(string itemID)
		{
			return UQ(itemID);
		}
		public EBV UQ(string itemID)
		{
			// Matching ignores case, the first match in enumeration order wins, and null is
			// returned when nothing matches; each entry is cast to EBV.
			foreach (FRP entry in (IEnumerable<FRP>)this)
			{
				EBV fileItem = (EBV)entry;
				if (string.Compare(fileItem.IB, itemID, true) == 0)
				{
					return fileItem;
				}
			}
			return null;
		}
		FRP XRP.UQ(int id)
		{
			return UQ(id);
		}
		public EBV UQ(int id)
		{
			foreach (FRP entry in (IEnumerable<FRP>)this)
			{
				EBV fileItem = (EBV)entry;
				if (fileItem.NL == id)
				{
					return fileItem;
				}
			}
			return null;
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
				return UIN.FileList;
			}
		}

		public EIN SyncState
		{
			get
			{
				return this.syncState;
			}
		}

		/// <summary>
		/// Sets the state directly, without going through OnSyncCompleted.
		/// </summary>
		internal void JU(EIN state)
		{
			this.syncState = state;
		}

		public KIN DL
		{
			get
			{
				return KIN.File;
			}
		}
		void XRP.RemoveAt(int index)
		{
			base.RemoveAt(index);
		}
		FRP XRP.this[int index]
		{
			get
			{
				return base[index];
			}
		}

		int HIN.SyncVersion
		{
			get
			{
				return base.AU;
			}
		}
		#endregion
	}
}
