/*
 * Base for wallpaper sync item tasks. It forwards only the data item, completion handler and user
 * state to SyncItemAsyncTask, and each subclass supplies Prepare against an IWallpaperDB.
 */
using ZALRELIN.Common;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.IOS.Wallpapers
{
    abstract class SyncWallpaperAsyncTask : SyncItemAsyncTask
    {
        public SyncWallpaperAsyncTask(IDataItem dataItem, SyncItemCompletedHandler itemCompleted, object userState)
            : base(null, null, null, userState, itemCompleted, dataItem)
        {
        }

        public abstract bool Prepare(IWallpaperDB calldb);
    }
}
