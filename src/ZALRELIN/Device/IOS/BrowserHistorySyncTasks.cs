/*
 * Provides the per-item browser history tasks that write to an opened history database through
 * Prepare. BrowserHistorySaveTask updates one item, and ClearAllBrowserHistoryTask empties the
 * database without a data item. WithCount is true for either task only when its Action is Delete.
 */
using System;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.IOS
{
	class  BrowserHistorySaveTask : SyncBrowserHistoryAsyncTask, ITransactionAsyncTask
    {
        public BrowserHistorySaveTask(BrowserHistory item, SyncItemCompletedHandler itemCompleted, object userState)
            : base(item, itemCompleted, userState)
        { }
        public override bool Prepare(IBrowserHistoryDB db)
        {
            // Success requires at least one affected row.
            IsSuccess = db.UpdateItem(this.DataItem) > 0;
            return this.IsSuccess;
        }
        public BaseBrowserHistory<BaseBrowserHistoryRecord> DataItem
        {
            get { return (BaseBrowserHistory<BaseBrowserHistoryRecord>)base.DataItem; }
        }
    }

	internal abstract class SyncBrowserHistoryAsyncTask : SyncItemAsyncTask, ITransactionAsyncTask
    {
		public SyncBrowserHistoryAsyncTask(IDataItem dataItem, SyncItemCompletedHandler itemCompleted, object userState)
			: base(null, null, null, userState, itemCompleted, dataItem)
		{ }

		public abstract bool Prepare(IBrowserHistoryDB db);

		public bool WithCount
		{
			get
			{
				return this.Action == SyncItemAction.Delete;
			}
		}
    }
	
	class ClearAllBrowserHistoryTask : SyncBrowserHistoryAsyncTask
    {
		public ClearAllBrowserHistoryTask(BrowserHistoryManager owner, SyncItemCompletedHandler itemCompleted, object userState)
            : base(null, itemCompleted, userState)
        { }
        public override bool Prepare(IBrowserHistoryDB db)
        {
            // Any non-negative count is success, so clearing an already empty history still
            // succeeds.
            IsSuccess = db.ClearAll()>=0;
            return this.IsSuccess;
        }
    }
}
