/*
 * Manages the device's bookmark list and commits its edits through a Transaction. Single-item
 * saves are queued on the transaction, and at commit DoCommit picks one of two write paths. A
 * SaveBookmarkTask is used when preset items are involved or the device lacks a bookmark sync
 * service; otherwise a BookmarkSaveSyncTask runs, followed by any queued MobileSyncTask items over
 * a shared sync session. ClearAll, Save and their handlers set the list's SyncState to Synced or
 * SynFailed from the outcome. The Prepare and Check methods choose the preliminary task for each
 * purpose, using file relay support and the HasAtcBackDoor flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using ZALRELIN.Device;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS
{
	internal class BookmarkManager : IBrowserMarkManager
	{
		private IOSDevice device;
		private BookmarkList bookmarks;
		private Transaction transaction;
		private long dbSize;

		public BookmarkManager(IOSDevice device)
		{
			this.device = device;
			bookmarks = new BookmarkList(this);
			transaction = new Transaction();
			transaction.Commiting += OnCommiting;
		}
		
		public void MarkDirted()
		{
			bookmarks.SyncState = SyncState.Dirty;
		}

		public IAsyncTask ClearAll(SyncCompletedHandler completed, object userState)
		{
			return ClearAll(true, completed, userState);
		}
		
		public IAsyncTask ClearAll(bool needLoad, SyncCompletedHandler completed, object userState)
		{
			// OnClear is combined ahead of the caller's handler, so the list's state is updated
			// before completed runs.
			MultiAsyncTask task = new MultiAsyncTask(
				OnClear + completed, userState);
			
			if (needLoad
			&&  (bookmarks.SyncState != SyncState.Synced))
			{
				task.Add(bookmarks.GetLoadTask(MobileResLoadWay.Default, null, null));
			}

			task.Add(new AsyncTask(ClearWorker));

			task.Start();

			return task;
		}

		private bool ClearWorker(AsyncTask task, object userState)
		{
			bool ok = false;
			
			// Only non-preset bookmarks count here, so a synced list holding only preset items is
			// treated as already clear.
			if (bookmarks.SyncState == SyncState.Synced
			&&  bookmarks.GetNoPresetCount() == 0)
			{
				ok = true;
			}
			else
			{
				BeginTransaction();
				
				bookmarks.Clear();
				
				transaction.AddTask(new ClearAllBookmarksTask(this, null, null));
				
				// Commit() passes no callback; the state change comes from OnClear, which ClearAll
				// attached.
				ok = task.WaitTaskDone(Commit());
			}
			
			return ok;
		}
		
		private void OnClear(object sender, SyncCompletedEventArgs e)
		{
			if (e.Result == SyncResult.Successful)
			{
				bookmarks.AcceptChanges();
				bookmarks.IncVersion();
				
				bookmarks.SyncState = SyncState.Synced;
			}
			else
			{
				bookmarks.SyncState = SyncState.SynFailed;
			}
		}

		public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
		{
			switch (purpose)
			{
			case PurposeOfPrepareSave.Completions:
				// Completions needs no preparation and always succeeds at once.
				return new DummyAsyncTask(true, completed, userState);
				
			case PurposeOfPrepareSave.CompletionMeanings:
				// CompletionMeanings loads the list unless it is already synced.
				if (this.SyncState == SyncState.Synced)
				{
					return new DummyAsyncTask(true, completed, userState);
				}
				else
				{
					return bookmarks.Load(completed, userState);
				}
				
			case PurposeOfPrepareSave.SoftReset:
				return ClearAll(false, completed, userState);
			}
			
			throw new ArgumentOutOfRangeException("Purpose");
		}

		public IAsyncTask CheckLoad(PurposeOfPrepareLoad purpose, SyncCompletedHandler completed, object userState)
		{
			// Skipped for Widgets and for devices with file relay; null is returned in both cases.
			if (purpose != PurposeOfPrepareLoad.Widgets
				&& !device.BaseDevice.Info.SupportFileRelay)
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

		public IAsyncTask CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
		{
			if (purpose != PurposeOfPrepareSave.HardReset)
			{
				// For example, a device without file relay saving for Completions needs a check
				// load, while SoftReset or file relay support does not.
				bool needCheckLoad = !device.BaseDevice.Info.SupportFileRelay &&
					(purpose != PurposeOfPrepareSave.SoftReset);
				
				// Without HasAtcBackDoor, a restore check task runs and carries needCheckLoad.
				// With it, a backup check load runs only when needCheckLoad is true; otherwise
				// null is returned.
				if (!device.BaseDevice.Info.HasAtcBackDoor)
				{
					IOSRestoreCheckSaveTask task = new IOSRestoreCheckSaveTask(
						device, needCheckLoad, completed, userState);

					task.Start();
					
					return task;
				}
				else if (needCheckLoad)
				{
					IOSBackupCheckLoadTask task = new IOSBackupCheckLoadTask(
						device, completed, userState);

					task.Start();
					
					return task;
				}
			}

			return null;
		}

		public MobileSyncMethods SupportSyncMethods
		{
			get
			{
				return MobileSyncMethods.CanDeleteSingle | MobileSyncMethods.CanUpdateSingle | MobileSyncMethods.CanInsertSingle;
			}
		}
		
		public IAsyncTask Save(SyncCompletedHandler completed, object userState)
		{
			// OnSave comes first in the combined handler, so SyncState is set before completed
			// runs.
			BookmarkSaveSyncTask task = new BookmarkSaveSyncTask(this, OnSave + completed, userState);
			task.Start();
			
			return task;
		}
		
		private void OnSave(object sender, SyncCompletedEventArgs e)
		{
			if (e.Result == SyncResult.Successful)
			{
				Bookmarks.AcceptChanges();
				bookmarks.SyncState = SyncState.Synced;
			}
			else
			{
				bookmarks.SyncState = SyncState.SynFailed;
			}
		}

		public BookmarkList Bookmarks
		{
			get
			{
				return bookmarks;
			}
		}
		
		IBookmarkList IBrowserMarkManager.Bookmarks
		{
			get
			{
				return bookmarks;
			}
		}

		public IOSDevice Device
		{
			get
			{
				return device;
			}
		}

		/// <summary>
		/// Reflects the list's own state; the manager keeps no separate one.
		/// </summary>
		public SyncState SyncState
		{
			get
			{
				return bookmarks.SyncState;
			}
		}
		
		public int SyncVersion
		{
			get
			{
				return Bookmarks.SyncVersion;
			}
		}

		public MobileSyncSupports SyncSupports
		{
			get
			{
				return MobileSyncSupports.Retrieve | MobileSyncSupports.ResolveSyncConflict;
			}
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
			// A commit with no queued tasks succeeds without work.
			return (transaction.CommitingTaskCount <= 0
				||  DoCommit(task, null));
		}
		
		private bool DoCommit(AsyncTask task, object userState)
		{
			bool ok = true;

			ICollection<BookmarkSaveTask> bookmarkTasks = transaction.GetCommitingTasks<BookmarkSaveTask>();
			ICollection<MobileSyncTask> syncTasks = transaction.GetCommitingTasks<MobileSyncTask>();
			
			// When true, the whole batch must take the SaveBookmarkTask path.
			bool existPreset = false;
			
			foreach (BookmarkSaveTask item in bookmarkTasks)
			{
				BaseIOSBookmark<BaseIOSBookmarkRecord> bk = item.DataItem;
				if (bk != null)
				{
					// A task with no data item counts as preset. So does a task editing an
					// existing bookmark whose record is not editable, not deletable or not
					// syncable, for example a Modified item with editable 0. Items in the New
					// state never set the flag.
					if (bk.ItemState != DataItemState.New 
						&& (bk.Record.editable == 0 || bk.Record.deletable == 0 || !bk.Record.syncable))
					{
						existPreset = true;
					}
				}
				else
				{
					existPreset = true;
				}
			}

			// Preset items, or a device without the bookmark sync service, send every queued
			// bookmark task to SaveBookmarkTask.
			if (existPreset || !device.BaseDevice.Info.HasSyncService(MobileDataSync.Bookmarks))
			{
				SaveBookmarkTask saveTask = new SaveBookmarkTask(this, bookmarkTasks, null, null);
				ok = task.ExecuteTask(saveTask);
			}
			else
			{
				if (bookmarkTasks.Count > 0)
				{
					BookmarkSaveSyncTask sync = new BookmarkSaveSyncTask(this, null, null);
					sync.AddTasks(bookmarkTasks);
					ok = task.ExecuteTask(sync, 1.0);
					
				}
				// The sync service and bookmark session are disposed after the queued sync tasks
				// run; if either fails to start, those tasks are skipped and ok is set to false.
				if (syncTasks.Count > 0)
				{
					using (MobileSyncService syncService = new MobileSyncService(device.BaseDevice))
					{
						if (syncService.Start())
						{
							using (MobileSyncSession session = syncService.NewBookmarksSession)
							{
								if (session.Started)
								{
									foreach (MobileSyncTask syncTask in syncTasks)
									{
										syncTask.SyncService = syncService;
										// Each sync task is given the started service. ok &= lets
										// the remaining tasks run after a failure while keeping
										// the overall result false.
										ok &= task.ExecuteTask(syncTask);
									}
								}
								else
								{
									ok = false;
								}
							}
						}
						else
						{
							ok = false;
						}
					}
				}
			}


			return ok;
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
				// Unlike the blocked list, bookmarks also list the device itself as a load source.
				return MobileResLoadWays.BackupFiles | MobileResLoadWays.FileRelay | MobileResLoadWays.Device;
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
