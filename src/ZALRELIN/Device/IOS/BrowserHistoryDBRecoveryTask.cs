/*
 * Scans the unallocated and free space around the browser history database for bookmark and URL
 * rows, and adds recovered entries to the manager's history list. The scan runs under the
 * MediaSync resource lock. OnWork returns true whenever the scan does not throw.
 */
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Device.IOS.Contacts;
using System.IO;
using ZALRELIN.Common;
using ZALRELIN.Device.Recovery;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.IOS
{
    class BrowserHistoryDBRecoveryTask : AsyncTask
    {
        BrowserHistoryManager owner;
        string dbPath;

        public BrowserHistoryDBRecoveryTask(BrowserHistoryManager owner, string dbPath)
        {
            this.owner = owner;
            this.dbPath = dbPath;
        }

        protected override bool OnWork(object workUserState)
        {
            owner.Device.BaseDevice.BeginLockRes(AMDeviceResKey.MediaSync);
			try
			{
				IOSDBRecover.Scan<DRSafariItem>(Path.GetDirectoryName(dbPath), OnScanItem, IOSDBRecover.ScanType.UnallocAndFreeSpace, IOSDBRecover.ScanDBType.BookMark | IOSDBRecover.ScanDBType.URL);
			}
			finally
			{
				owner.Device.BaseDevice.EndLockRes(AMDeviceResKey.MediaSync);
			}

            return true;
        }

        private void OnScanItem(DRSafariItem item, int percent)
        {
            if (item != null)
            {
                // An item is added when it is marked deleted or when no listed history has its
                // RowID, so live rows already loaded are not duplicated.
                if (item.Deleted == true || owner.Histories.Find(item.RowID) == null)
                {
                    BaseBrowserHistoryRecord record = new BaseBrowserHistoryRecord();
                    item.Fill(record);
                    BrowserHistory browserHistory = new BrowserHistory(owner, record);
                    owner.Histories.ListAdd(browserHistory);
                    browserHistory.AcceptChanges();
                }
            }
            // Progress is reported on every callback, including for null items.
            OnProgress(percent);
        }
    }
}
