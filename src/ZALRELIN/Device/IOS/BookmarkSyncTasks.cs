/*
 * Pushes bookmark changes to the device through a mobile sync session, then rewrites local record
 * ids from the device's reply. BookmarkSaveTask items go to BookmarkSaveSyncTask.AddTasks, which
 * collects their bookmarks. OnWork starts the sync service, opens a bookmarks session and sends
 * one process-changes message built by BuildBookmarks. BuildBookmarks stores each sent key in
 * Record.syncId, which OnSaveBookmark uses to find the device-assigned id. When the sync ends,
 * every collected save task receives the same completion arguments.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Device.Base;
using ZALRELIN.Common;
using ZALRELIN.Serialization;
using System.Collections;
using ZALRELIN.Device.IOS.Contacts;
using System.Xml.Serialization;
using ZALRELIN.Configuration;
using ZALRELIN.Device.Recovery;

namespace ZALRELIN.Device.IOS
{
	internal class BookmarkSaveSyncTask : MobileSyncTask
	{
		BookmarkManager owner;         

		/// <summary>
		/// Keyed by bookmark Id, so a later item with the same Id replaces the earlier one and only
		/// one record per Id is sent.
		/// </summary>
		Dictionary<object, Bookmark> bookmarks = new Dictionary<object, Bookmark>();

		/// <summary>
		/// Kept so OnCompleted can notify each original task; null until AddTasks runs.
		/// </summary>
		ICollection<BookmarkSaveTask> saveTasks;
		public BookmarkSaveSyncTask(BookmarkManager owner, SyncCompletedHandler completed, object userState)
			: base(owner.Device.BaseDevice, completed, userState)
		{
			this.owner = owner;
		}

		public void AddBookmarkItem(Bookmark item)
		{
			bookmarks[item.Id] = item;
		}

		public void AddTasks(ICollection<BookmarkSaveTask> tasks)
		{
			this.saveTasks = tasks;
			foreach (BookmarkSaveTask t in tasks)
			{
				if (t.DataItem is Bookmark)
				{
					AddBookmarkItem((Bookmark)t.DataItem);
				}
			}
		}
		/// <summary>
		/// Each save task is completed before the base completion, so per-item handlers see the
		/// result before the overall handler does.
		/// </summary>
		protected override void OnCompleted(SyncCompletedEventArgs e)
		{
			if (this.saveTasks != null)
			{
				foreach (BookmarkSaveTask t in saveTasks)
				{
					t.FireCompleted(e);
				}
			}

			base.OnCompleted(e);
		}
		/// <summary>
		/// If the sync service does not start, nothing is sent and false is returned.
		/// </summary>
		protected override bool OnWork(object workUserState)
		{
			bool isSuccess = false;
			MobileSyncService syncService = base.SyncService;
			if (syncService.Start())
			{
				using (MobileSyncSession session = syncService.NewBookmarksSession)
				{
					isSuccess = SyncSaveBookmarks(base.SyncService, session);
				}
			}
			// base.OnWork runs only after a successful send, because && short-circuits.
			return isSuccess && base.OnWork(workUserState);
		}
		private bool SyncSaveBookmarks(MobileSyncService syncService, MobileSyncSession session)
		{
			bool rs = true;
			// With no collected bookmarks no request is made and the result stays true.
			if (bookmarks.Count > 0)
			{
				NSDictionary recordEntities = BuildBookmarks();
				MobileSyncTask.RequestTask task = new MobileSyncTask.RequestTask(syncService, session.GetProcessChangesMessage(recordEntities, new string[0]), OnSaveBookmark, null);
				rs &= base.ExecuteTask(task);
			}
			return rs;
		}
		private void OnSaveBookmark(object sender, SyncCompletedEventArgs e)
		{
			if (e.Result == SyncResult.Success)
			{
				NSPropertyList result = e.SyncResult as NSPropertyList;
				if (result != null && result.ContectType == NSDataType.ARRAY)
				{
					NSArray contentArray = result.ContentArray;
					// The reply must be an array of at least three entries; the third holds a
					// dictionary from sent sync ids to device record ids.
					if (contentArray != null && contentArray.Count > 2)
					{
						NSDictionary mappings = contentArray[2] as NSDictionary;
						if (mappings != null)
						{
							foreach (Bookmark b in owner.Bookmarks)
							{
								try
								{
									if (!string.IsNullOrEmpty(b.Record.syncId))
									{
										string newRecordId = mappings.TryGetValue(b.Record.syncId, string.Empty);
										if (!string.IsNullOrEmpty(newRecordId))
										{
											int newId = 0;
											try
											{
												// The id is the text after the first slash: "x/42"
												// gives 42, "x/ab" fails to parse and "x" throws on
												// index 1; both fallbacks use the current bookmark
												// count.
												if (!int.TryParse(newRecordId.Split('/')[1], out newId))
												{
													newId = owner.Bookmarks.Count; ;
												}
											}
											catch
											{
												newId = owner.Bookmarks.Count;
											}
											b.Record.id = newId;
											b.AcceptChanges();
										}
									}
								}
								catch (Exception exc)
								{
									// A failure on one bookmark is logged and the loop moves on to
									// the next.
									Loger.WriteLine("Remap new bookmark Error: ", exc);
								}
							}
						}
						// Runs whenever the reply has three entries, even if the mapping
						// dictionary is missing.
						owner.Bookmarks.AcceptChanges();
					}
				}
			}
		}
		private NSDictionary BuildBookmarks()
		{
			NSDictionary recordEntities = new NSDictionary();
			foreach (Bookmark bookmark in bookmarks.Values)
			{
				// Only URL and Folder bookmarks become records; any other type is skipped.
				if (bookmark.Type == BookmarkType.URL)
				{
					BookmarkEntityRecord entity = new BookmarkEntityRecord();
					entity.Key = bookmark.SyncId;
					entity.name = bookmark.Title;
					bookmark.Record.syncId = entity.Key;
					entity.url = bookmark.Url;
					entity.parentuid = bookmark.ParentSyncId;
					entity.position = bookmark.Position;
					KeyValuePair<string, object> entityKV = RecordEntity.SetEntity(bookmark.ItemState, entity, RecordEntity.EntityType.Bookmark);
					recordEntities.Add(entityKV.Key, entityKV.Value);
				}
				else if (bookmark.Type == BookmarkType.Folder)
				{
					BookmarkEntityRecord folderEntity = new BookmarkEntityRecord();
					folderEntity.Key = bookmark.SyncId;
					folderEntity.name = bookmark.Title;
					// A folder titled BookmarksBar, in any letter case, is sent with position -2
					// instead of its own position.
					if (bookmark.Title.Equals("BookmarksBar", StringComparison.OrdinalIgnoreCase))
					{
						folderEntity.position = -2;
					}
					else
					{
						folderEntity.position = bookmark.Position;
					}
					bookmark.Record.syncId = bookmark.SyncId;
					// The parent is set only when present, so top-level folders keep a null parent
					// array.
					if (!string.IsNullOrEmpty(bookmark.ParentSyncId))
					{
						folderEntity.parentuid = bookmark.ParentSyncId;
					}
					KeyValuePair<string, object> entityKV = RecordEntity.SetEntity(bookmark.ItemState, folderEntity, RecordEntity.EntityType.BookmarkFolder);
					recordEntities.Add(entityKV.Key, entityKV.Value);
				}
			}
			return recordEntities;
		}
	}
	internal class BookmarkSaveTask : SyncItemAsyncTask, ITransactionAsyncTask
	{
		public BookmarkSaveTask(Bookmark item, SyncItemCompletedHandler itemCompleted, object userState)
			: base(null, null, null, userState, itemCompleted, item)
		{ }

		public virtual bool Prepare(IBookmarkDB bookmarkDB)
		{
			// Writes the item to the local bookmark database; success means at least one row was
			// affected.
			IsSuccess = bookmarkDB.UpdateItem(this.DataItem) > 0;
			return this.IsSuccess;
		}
		public BaseIOSBookmark<BaseIOSBookmarkRecord> DataItem
		{
			get { return (BaseIOSBookmark<BaseIOSBookmarkRecord>)base.DataItem; }
		}
		public bool WithCount
		{
			get
			{
				// True only when a Bookmark is being deleted; any other item type or action gives
				// false.
				return (this.Action == SyncItemAction.Delete) && (this.DataItem is Bookmark);
			}
		}
	}
}
