/*
 * Loads bookmarks from the device's backup database in up to three steps, each run as a child
 * task. First it downloads or reuses the local database file, then parses it into the list if that
 * worked, and finally scans for recoverable records when asked to. The download task's
 * BookmarkDBPath is the shared value handed to both later steps.
 */
using ZALRELIN.Device.IOS.Protocols;

/* 先太加载safari.db文件,把bookmarks信息从数据库中加载到list中 */
namespace ZALRELIN.Device.IOS
{
    class BookmarkLoadDBTask : AsyncTask
    {
        private BookmarkManager owner;
        private SyncLoadKind loadKind;
        private MobileResLoadWay loadWay;

        public BookmarkLoadDBTask(BookmarkManager owner, SyncLoadKind loadKind, MobileResLoadWay loadWay, SyncCompletedHandler completed, object userState)
            : base(completed, userState)
        {
            this.owner = owner;
            this.loadKind = loadKind;
            this.loadWay = loadWay;
        }

        protected override bool OnWork(object workUserState)
        {
            // 下载safafi.db
            BookmarkDownloadDBTask downTask = new BookmarkDownloadDBTask(owner,
                loadKind,
                base.ParentTaskStartTime,
                null,
                null);

            // The download takes 95% of the weight and the parse 5%; recovery receives whatever
            // weight remains.
            bool result = base.ExecuteTask(downTask, 0.95);

            base.IncStep();

            // 解析下载的数据库
            if (result)
            {
                base.ExecuteTask(new BookmarkDBParseTask(owner, downTask.BookmarkDBPath), 0.05);
            }

            // Recovery runs whenever loadWay has the Recovery flag, even after a failed download,
            // and its outcome does not change the returned result.
            if ((loadWay & MobileResLoadWay.Recovery) == MobileResLoadWay.Recovery)
            {
                base.ExecuteTask(new BookmarkDBRecoveryTask(owner, downTask.BookmarkDBPath), base.RemainWeight);
            }
            return result && base.OnWork(workUserState);
        }
    }
}
