/*
 * Reads the downloaded browser history database into the manager's history list. The device's
 * MediaSync resource lock is held while the database is open and released in finally, even on
 * error. GetBrowserHistoryDB chooses BrowserHistoryDB for major version 8 and up and
 * BrowserHistoryPList for earlier versions.
 */
using System;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Common;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.IOS
{
	class BrowserHistoryDBParseTask : AsyncTask
	{
		BrowserHistoryManager owner;
		string dbPath;
		public BrowserHistoryDBParseTask(BrowserHistoryManager owner, string dbPath)
		{
			this.owner = owner;
			this.dbPath = dbPath;
		}
		protected override bool OnWork(object workUserState)
		{
			return LoadBrowserHistoryDBInfo();
		}

		private bool LoadBrowserHistoryDBInfo()
		{
			bool isSuccess = false;
			owner.Device.BaseDevice.BeginLockRes(AMDeviceResKey.MediaSync);
			try
			{
					using (IBrowserHistoryDB db = GetBrowserHistoryDB(this.dbPath, owner.Device.BaseDevice.Info.ProductVersion, false))
					{
						isSuccess = LoadBrowserHistories(db);
					}
			}
			finally
			{
				owner.Device.BaseDevice.EndLockRes(AMDeviceResKey.MediaSync);
			}
			return isSuccess;
		}

		public static IBrowserHistoryDB GetBrowserHistoryDB(string dbPath, Version iosVersion, bool needCheckCreateDB)
		{
			if (iosVersion.Major >= 8)
			{
				return new BrowserHistoryDB(dbPath, iosVersion, needCheckCreateDB);
			}
			else
			{
				return new BrowserHistoryPList(dbPath, iosVersion, needCheckCreateDB);
			}
		}

		private bool LoadBrowserHistories(IBrowserHistoryDB db)
		{
			// The list is cleared first, so a reload replaces earlier entries rather than
			// appending to them. AcceptChanges marks each loaded item as unchanged.
			owner.Histories.ListClear();
			foreach (BaseBrowserHistoryRecord rec in db.GetItems())
			{
				BrowserHistory history = new BrowserHistory(owner, rec);
				owner.Histories.ListAdd(history);
				history.AcceptChanges();
			}

			return true;
		}
	}
}
