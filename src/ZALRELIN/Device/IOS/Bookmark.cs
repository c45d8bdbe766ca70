/*
 * Represents one bookmark or bookmark folder owned by a BookmarkManager. It is built as a new item
 * with a fresh UUID sync id, from a sync entity record, or from a stored record. Saving queues a
 * BookmarkSaveTask on the manager's transaction, and changes to Id are reported to the manager's
 * bookmark list so that parent links stay consistent.
 */
using System;

using ZALRELIN.Device.Base;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS
{
	internal class Bookmark : BaseIOSBookmark<BaseIOSBookmarkRecord>
	{
		private BookmarkManager owner;

		public Bookmark(BookmarkManager owner, string title, string url,
			int parentId, BookmarkType type)
		{
			// owner must be set first, because the parentSyncId lookup below goes through
			// owner.Bookmarks, and so does the Id setter used by the next constructor.
			this.owner = owner;
			SyncId = ZALRELIN.Common.GuidHelper.ToUUIDString(Guid.NewGuid());
			Record.title = title;
			Record.url = url;
			Record.parentid = parentId;
			Record.type = type;
			Record.parentSyncId = owner.Bookmarks.FindSyncId(parentId);
		}

		internal Bookmark(BookmarkManager owner, BookmarkEntityRecord record)
		{
			this.owner = owner;
			Id = record.Id;
			Title = record.name;
			ParentSyncId = record.parentuid;
			Position = record.position;
			SyncId = record.Key;
			Url = record.url;
			// Entity types other than bookmark and folder leave Type unset.
			switch (record.EntityType)
			{
			case RecordEntity.EntityType.Bookmark:
				this.Type = BookmarkType.Bookmark;
				break;
			case RecordEntity.EntityType.BookmarkFolder:
				this.Type = BookmarkType.BookmarkDir;
				break;
			}			
		}
		
		
		internal Bookmark(BookmarkManager owner, BaseIOSBookmarkRecord record)
			: base(record)
		{
			this.owner = owner;
		}

		public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
		{
			AsyncTask task = GetSaveTask(completed, userState);
			owner.AddTaskDelayCommit(task);

			return task;
		}
		
		internal AsyncTask GetSaveTask(SyncItemCompletedHandler completed, object userState)
		{
			return new BookmarkSaveTask(this, completed, userState);
		}

		public void FixParentSyncId()
		{
			ParentSyncId = owner.Bookmarks.FindSyncId(ParentId);
		}

		public void FixParentId()
		{
			owner.Bookmarks.FixParentId();
		}
		
		public override int Id
		{
			get
			{
				return base.Id;
			}
			set
			{
				// For example, changing Id from 5 to 9 reports 9 to UpdateMaxId and re-resolves
				// parent ids across the whole list. An assignment from 0 only calls UpdateMaxId.
				int id = base.Id;

				if (value != id)
				{
					base.Id = value;

					owner.Bookmarks.UpdateMaxId(value);

					if (id != 0)
					{
						FixParentId();
					}
				}
			}
		}
	}
}
