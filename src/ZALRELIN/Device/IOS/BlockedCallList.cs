/*
 * Holds the device's blocked numbers as an in-memory list and tracks its SyncState. Loading runs a
 * backup database load task, then reads every record from the resulting file under the device
 * resource lock and rebuilds the list. Saving bundles one save task per changed item into a
 * MultiAsyncTask, which is queued on the owner's transaction. maxId follows the highest known Id
 * so that Add can hand out new ids.
 */
using System.Collections;
using System.Collections.Generic;

using ZALRELIN.Device;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.IOS.BlockedList;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS
{
	internal class BlockedCallList : DataItemList<BlockedCallItem, IBlockedCallItem>,
		IBlockedCallList
	{
		private BlockedListManager owner;

		private SyncState syncState;
		
		private int maxId;
		
		public BlockedCallList(BlockedListManager owner)
		{
			this.owner = owner;
		}
		
		public void MarkDirted()
		{
			syncState = SyncState.Dirty;
		}

		public IBlockedCallItem Add(string number, string unCanonNumber)
		{
			BlockedCallItem item = new BlockedCallItem(
				owner, number, unCanonNumber);
			
			// Pre-increment gives an id one above the largest known; for example, after loading
			// ids 3 and 7 the next Add gets 8. OnLoadWorker never lowers maxId, so ids keep rising
			// across reloads.
			item.Id = ++maxId;
			
			Add(item);
			
			return item;
		}

		/// <summary>
		/// Linear scan over the list; returns null when no item has that id.
		/// </summary>
		public IBlockedCallItem Find(int id)
		{
			foreach (IBlockedCallItem item in this)
			{
				if (item.Id == id)
				{
					return item;
				}
			}
			
			return null;
		}
		
		public AsyncTask GetLoadTask(SyncCompletedHandler callback, object userState)
		{
			return new AsyncTask(OnLoadWorker, true, callback, userState);
		}

		public IAsyncTask Load(SyncCompletedHandler callback, object userState)
		{
			AsyncTask task = GetLoadTask(callback, userState);

			task.Start();

			return task;
		}

		private bool OnLoadWorker(AsyncTask task, object userState)
		{
			syncState = SyncState.Syncing;

			AMDevice adevice = owner.Device.BaseDevice;
			
			// The list is emptied before reloading so that records read again are not duplicated.
			this.ListClear();
			
			BlockedListDBLoadTask dbLoadTask = new BlockedListDBLoadTask(owner, SyncLoadKind.BackupDB, null, null);
			
			bool loaded = task.ExecuteTask(dbLoadTask, null, default(TaskStep), 0.9);
			
			// Records are read from the database file only when the load task reports success.
			if (loaded)
			{
				// The device resource lock is held while the database file is opened and read, and
				// the finally block releases it even if reading throws.
				adevice.BeginLockRes(AMDeviceResKey.ZALRELINDeviceResLock);

				try
				{
					using (BlockedListDB blDB = new BlockedListDB(dbLoadTask.DBPath, adevice.Info.ProductVersion, false))
					{
						owner.DBSize = blDB.GetDBSize();
			
						IEnumerable<IOSBlockedCallItemRecord> itemRecs = blDB.GetItems();
				
						if (itemRecs != null)
						{
							foreach (IOSBlockedCallItemRecord itemRec in itemRecs)
							{
								BlockedCallItem item = new BlockedCallItem(owner, itemRec);
								
								ListAdd(item);
								
								if (item.Id > maxId)
								{
									maxId = item.Id;
								}
								
								// Marks the freshly loaded item as unchanged, so a reload does not
								// leave pending edits behind.
								item.AcceptChanges();
							}
						}
					}
				}
				finally
				{
					adevice.EndLockRes(AMDeviceResKey.ZALRELINDeviceResLock);
				}
			}
			
			syncState = SyncState.Synced;
			
			IncVersion();
			
			return true;			
		}

		public IAsyncTask Save(SyncCompletedHandler callback, object userStat)
		{
			return Save(callback, null, userStat);
		}
	
		public IAsyncTask Save(SyncCompletedHandler completed, SyncItemCompletedHandler itemCallback, object userState)
		{
			AsyncTask task = GetSaveTask(completed, itemCallback, userState);
			
			owner.AddTaskDelayCommit(task);

			return task;
		}

		public AsyncTask GetSaveTask(SyncCompletedHandler completed, SyncItemCompletedHandler itemCallback, object userState)
		{
			// Only items returned by GetChanges get a save task; with no changes, the
			// MultiAsyncTask is empty.
			MultiAsyncTask task = new MultiAsyncTask(completed, userState);

			foreach (BlockedCallItem item in GetChanges())
			{
				task.Add(item.GetSaveTask(itemCallback, userState));
			}
			
			return task;
		}

		public BlockedListManager Owner
		{
			get
			{
				return owner;
			}
		}
		
		public MobileSyncMethods SupportSyncMethods
		{
			get
			{
				return (MobileSyncMethods.CanDeleteSingle | MobileSyncMethods.CanUpdateSingle | MobileSyncMethods.CanInsertSingle);
			}
		}
		
		public SyncState SyncState
		{
			get
			{
				return syncState;
			}
			
			set
			{
				syncState = value;
			}
		}

		public MobileSyncSupports SyncSupports
		{
			get
			{
				return MobileSyncSupports.Retrieve;
			}
		}
	}
}
