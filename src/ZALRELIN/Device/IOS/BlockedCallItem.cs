/*
 * Represents one blocked-number entry tied to its BlockedListManager. Saving builds a
 * SaveBlockedListItemTask and queues it on the manager's transaction with delayed commit, so the
 * save runs only when the manager commits.
 */
using ZALRELIN.Device.Base;
using ZALRELIN.Device.IOS.BlockedList;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS
{
	internal class BlockedCallItem : BaseIOSBlockedCallItem<IOSBlockedCallItemRecord>
	{
		private BlockedListManager owner;

		
		public BlockedCallItem(BlockedListManager owner, string originalNumber, string unCanonNumber)
		{
			this.owner = owner;
			Record.number = originalNumber;
			Record.unCanonNumber = unCanonNumber;
		}

		/// <summary>
		/// Wraps a record read from the device database; after building an item this way,
		/// BlockedCallList.OnLoadWorker calls AcceptChanges on it.
		/// </summary>
		public BlockedCallItem(BlockedListManager owner, IOSBlockedCallItemRecord record) 
			: base(record)
		{
			
			this.owner = owner;
		}

		public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
		{
			AsyncTask task = GetSaveTask(completed, userState);
			
			Owner.AddTaskDelayCommit(task);

			return task;
		}

		internal AsyncTask GetSaveTask(SyncItemCompletedHandler completed, object userState)
		{
			return new SaveBlockedListItemTask(this, completed, userState);
		}
		
		public BlockedListManager Owner
		{
			get
			{
				return owner;
			}
		}
	}
}
