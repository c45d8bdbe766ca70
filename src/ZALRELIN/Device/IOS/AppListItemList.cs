/*
 * Holds a filtered copy of the device's installed apps as AppListItem entries. Load runs
 * OnLoadWorker on an AsyncTask. OnLoadWorker makes sure the AppManager's list has been synced,
 * then copies every app whose package name does not start with "com.apple", adding each id only
 * once. Find matches ids exactly. Both Save overloads end in NotSupportedException.
 */
using System;
using System.Collections.Generic;

using ZALRELIN.Common;

namespace ZALRELIN.Device.IOS
{
	internal class AppListItemList : DataItemList<AppListItem, IAppListItem>, IAppListItemList
	{
		private AppListManager owner;
		public AppListItemList(AppListManager owner)
		{
			this.owner = owner;
		}

        public MobileSyncMethods SupportSyncMethods
		{
			get
			{
				return MobileSyncMethods.Load | MobileSyncMethods.Save;
			}
		}

		private SyncState syncState;
		public SyncState SyncState
		{
			get { return this.syncState; }
			set
			{
				this.syncState = value;
			}
		}

        public MobileSyncSupports SyncSupports
		{
			get
			{
				return MobileSyncSupports.Added;
			}
		}

		public IAppListItem Add(string id, string name, string version)
		{
			AppListItem item = new AppListItem(this.owner, id, name, version);
			this.Add(item);
			return item;
		}

		/// <summary>
		/// Uses ordinal, case-sensitive equality and returns the first match or null.
		/// </summary>
		public IAppListItem Find(string id)
		{
			using (IEnumerator<IAppListItem> page = this.GetEnumerator())
			{
				while (page.MoveNext())
				{
					IAppListItem item = page.Current;
					if (string.Equals(item.Id, id)) return item;
				}
			}
			return null;
		}

		#region IMobileListSync Members

		public IAsyncTask Load(SyncCompletedHandler callback, object userState)
		{
			AsyncTask task = new AsyncTask(OnLoadWorker, true, callback, userState);
			task.Start();
			return task;
        }

        /// <summary>
        /// The list is cleared and rebuilt on each load. The source app list is loaded, waiting
        /// inside this task, only when it is not already Synced.
        /// </summary>
        private bool OnLoadWorker(AsyncTask task, object userState)
        {
            Loger.Info("<IOS_AppList> OnLoadWorker ");
            syncState = SyncState.Syncing;
            this.ListClear();
            if (this.owner.Device.AppManager.Applications.SyncState != SyncState.Synced)
            {
                var appsLoad = this.owner.Device.AppManager.Applications.Load(null, null);
                task.ExecuteTask(appsLoad);
            }

            foreach (IDeviceAppItem app in this.owner.Device.AppManager.Applications)
            {
                // Filters by a case-sensitive prefix, so for example "com.apple.mobilesafari" is
                // left out.
                if (app.PackageName.StartsWith("com.apple")) continue;

                // The Find check keeps one entry per package name even if the source lists an app
                // twice.
                if (Find(app.PackageName) == null)
                {
                    IDataItem addItem = this.Add(app.PackageName, app.DisplayName, app.Version);
                    addItem.AcceptChanges();
                }
            }

            this.AcceptChanges();
            syncState = SyncState.Synced;
            Loger.Info("<IOS_AppList> OnLoadWorker count:" + this.Count);
            // Every path through this method reaches Synced, so it returns true unless an
            // exception escapes.
            return (syncState == SyncState.Synced);
        }

		public IAsyncTask Save(SyncCompletedHandler callback, object userState)
		{
			return Save(callback, null, userState);
		}

		public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler callback, object userState)
		{
			throw new NotSupportedException();
		}

		#endregion

	}
}
