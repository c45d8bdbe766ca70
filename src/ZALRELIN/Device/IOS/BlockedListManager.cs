/*
 * Coordinates the blocked-number list with a Transaction. Item and list saves are queued on the
 * transaction, and at commit OnCommiting gathers the queued blocked-list tasks into one
 * SaveBlockedListTask. ClearAll can load the list first, then clears it locally and commits a
 * ClearAllBlockedListTask, setting the list's SyncState from the result. The Prepare and Check
 * methods decide, by purpose, which load, clear or backup/restore check task must run before
 * loading or saving.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using ZALRELIN.Device;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.IOS.BlockedList;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS
{
	internal class BlockedListManager : IBlockedListManager
	{
		private IOSDevice device;
		private Transaction transaction;
		
		private BlockedCallList blockedList;
		
		private long dbSize;

		public BlockedListManager(IOSDevice device)
		{
			this.device = device;
			this.transaction = new Transaction();
			// The handler is hooked up in the constructor, so every commit of this transaction
			// passes through OnCommiting.
			transaction.Commiting += OnCommiting;
			blockedList = new BlockedCallList(this);
		}

		~BlockedListManager()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Only an explicit Dispose rolls back the pending transaction; the finalizer path does
		/// nothing.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (disposing)
			{
				transaction.Rollback();
			}
		}

		public void MarkDirted()
		{
			blockedList.MarkDirted();
		}

		public bool BeginTransaction()
		{
			transaction.Begin();
			return true;
		}

		public void Rollback()
		{
			transaction.Rollback();
		}

		public IAsyncTask Commit()
		{
			return Commit(-1, null, null);
		}

		public IAsyncTask Commit(int batchCount, SyncCompletedHandler callback, object userState)
		{
			return transaction.Commit(batchCount, callback, userState);
		}
		
		internal void AddTask(AsyncTask task)
		{
			transaction.AddTask(task);
		}
		
		internal void AddTaskDelayCommit(AsyncTask task)
		{
			transaction.AddTaskDelayCommit(task);
		}

		public IAsyncTask WaitCommit(SyncCompletedHandler callback, object userState)
		{
			return transaction.WaitCommit(callback, userState);
		}

		private bool OnCommiting(AsyncTask task, object userState)
		{
			// With nothing queued, the commit succeeds without work; otherwise the result of
			// DoCommit decides.
			return (transaction.CommitingTaskCount <= 0
				||  DoCommit(task, null));
		}

		private bool DoCommit(AsyncTask task, object userState)
		{
			bool ok = true;
			
			// Only queued tasks of type SyncBlockedListAsyncTask are collected, and they are
			// passed together to a single SaveBlockedListTask.
			ICollection<SyncBlockedListAsyncTask> blockedListTasks = transaction.GetCommitingTasks<SyncBlockedListAsyncTask>();
			
			if (blockedListTasks.Count > 0)
			{
				SaveBlockedListTask saveTask = new SaveBlockedListTask(this, blockedListTasks, null, null);
				ok = task.ExecuteTask(saveTask, 1.0);
			}
			
			return ok;
		}


		
		public IAsyncTask ClearAll(bool needLoad, SyncCompletedHandler completed, object userState)
		{
			MultiAsyncTask task = new MultiAsyncTask(completed, userState);
			
			// The load task is added ahead of the clear step only when the list is not already
			// Synced, so that ClearWorker can tell whether anything is stored.
			if (needLoad
			&&  (blockedList.SyncState != SyncState.Synced))
			{
				task.Add(blockedList.GetLoadTask(null, null));
			}

			task.Add(new AsyncTask(ClearWorker));

			task.Start();

			return task;
		}
		
		public IAsyncTask ClearAll(SyncCompletedHandler completed, object userState)
		{
			return ClearAll(true, completed, userState);
		}


		private bool ClearWorker(AsyncTask task, object userState)
		{
			bool ok = false;
			
			// A list known to be synced and empty needs nothing, so the clear succeeds without
			// opening a transaction.
			if (blockedList.SyncState == SyncState.Synced
			&&  blockedList.Count == 0)
			{
				ok = true;
			}
			else
			{
				BeginTransaction();
				
				// The list is cleared locally first. Then ClearAllBlockedListTask is queued and
				// the commit is awaited, and OnClearAll sets the final SyncState.
				blockedList.Clear();
				
				transaction.AddTask(new ClearAllBlockedListTask(this, null, null));
				
				ok = task.WaitTaskDone(Commit(-1, OnClearAll, null));
			}
			
			return ok;
		}
		
		private void OnClearAll(object sender, SyncCompletedEventArgs e)
		{
			// On success, the cleared state becomes the accepted baseline and the version is
			// bumped; any other result marks the list SynFailed.
			if (e.Result == SyncResult.Successful)
			{
				blockedList.AcceptChanges();
				blockedList.IncVersion();
				
				blockedList.SyncState = SyncState.Synced;
			}
			else
			{
				blockedList.SyncState = SyncState.SynFailed;
			}
		}

		public IAsyncTask CheckLoad(PurposeOfPrepareLoad purpose, SyncCompletedHandler completed, object userState)
		{
			// Widgets needs no backup check, so null is returned instead of a task.
			if (purpose != PurposeOfPrepareLoad.Widgets)
			{
				IOSBackupCheckLoadTask task = new IOSBackupCheckLoadTask(device, completed, userState);
				task.Start();
				
				return task;
			}
			else
			{
				return null;
			}
		}

		public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
		{
			switch (purpose)
			{
			case PurposeOfPrepareSave.Completions:
			case PurposeOfPrepareSave.CompletionMeanings:
				// Both completion purposes only need a loaded list, so an already synced list gets
				// an immediately successful dummy task.
				if (blockedList.SyncState == SyncState.Synced)
				{
					return new DummyAsyncTask(true, completed, userState);
				}
				else
				{
					return blockedList.Load(completed, userState);
				}
				
			case PurposeOfPrepareSave.SoftReset:
				// SoftReset clears the list without loading it first.
				return ClearAll(false, completed, userState);
			}

			// Any other purpose, HardReset included, reaches this throw.
			throw new ArgumentOutOfRangeException("Purpose");
		}

		public IAsyncTask CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
		{
			if (purpose != PurposeOfPrepareSave.HardReset)
			{
				IOSRestoreCheckSaveTask task = new IOSRestoreCheckSaveTask(device, completed, userState);
				task.Start();
				
				return task;
			}
			else
			{
				return null;
			}
		}

		public IOSDevice Device
		{
			get
			{
				return device;
			}
		}

		public bool InTransaction
		{
			get
			{
				return transaction.InTransaction;
			}
		}

		public int BatchCount
		{
			get
			{
				// -1 matches the batch count that Commit() passes to the transaction.
				return -1;
			}
		}
		
		public MobileResLoadWays LoadWays
		{
			get
			{
				return MobileResLoadWays.BackupFiles | MobileResLoadWays.FileRelay;
			}
		}
		
		public BlockedCallList BlockedList
		{
			get
			{
				return blockedList;
			}
		}
		
		IBlockedCallList IBlockedListManager.BlockedList
		{
			get
			{
				return blockedList;
			}
		}

		public long DBSize
		{
			get
			{
				return dbSize;
			}
			
			internal set
			{
				dbSize = value;
			}
		}
		
	}
}
