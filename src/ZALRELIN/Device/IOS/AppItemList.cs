/*
 * Holds the installed app items that belong to an AppManager. Load starts a LoadAppsTask that is
 * given this list, and the list's SyncState can be set only from inside the assembly. Both Save
 * overloads return null, and IsInstalled always answers false. Find looks apps up by package name
 * without regard to case.
 */
using System.Collections.Generic;
using ZALRELIN.Device.IOS.Apps;

namespace ZALRELIN.Device.IOS
{
	internal class AppItemList : DataItemList<iOSAppItem, IDeviceAppItem>, IAppItemList
	{
		private AppManager owner;

		internal AppItemList(AppManager owner)
		{
			this.owner = owner;
		}

		#region IMobileListSync Members

		public IAsyncTask Load(SyncCompletedHandler callback, object userState)
		{
			LoadAppsTask task = new LoadAppsTask(this, callback, userState);
			task.Start();
			return task;
		}

        public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, object userState)
		{
			return null;
		}

		#endregion

		#region IAppList Members

        /// <summary>
        /// Reset returns the list to SyncState.None and empties it, so the next reader sees it as
        /// never loaded.
        /// </summary>
        internal void Reset()
        {
            this.syncState = SyncState.None;
			this.ListClear();
		}

        /// <summary>
        /// Builds a new item from a file name, adds it to this list and returns it.
        /// </summary>
        public IDeviceAppItem Add(string fileName)
        {
            iOSAppItem item = new iOSAppItem(this.owner, fileName);
			this.Add(item);
			return item;
		}

		public IAsyncTask Save(SyncCompletedHandler callback, object userState)
		{
			return null;
		}



		public bool IsInstalled(IFileProvider source)
		{
			return false;
		}

		#endregion

		#region IAppList Members

		IDeviceAppItem IAppItemList.Find(string packageName)
		{
			return this.Find(packageName);
		}

		/// <summary>
		/// A linear scan that returns the first item whose package name matches ignoring case, or
		/// null if none matches. It casts each element to iOSAppItem, so every element must be of
		/// that type.
		/// </summary>
		public iOSAppItem Find(string packageName)
		{
			using (IEnumerator<IDeviceAppItem> page = this.GetEnumerator())
			{
				while (page.MoveNext())
				{
					iOSAppItem item = (iOSAppItem)page.Current;
					if (string.Compare(item.PackageName, packageName, true) == 0) return item;
				}
			}
			return null;
		}

		public AppManager Owner
		{
			get { return this.owner; }
		}

		private SyncState syncState;
		public SyncState SyncState
		{
			get { return this.syncState; }
			internal set
			{
				this.syncState = value;
			}
		}

        public MobileSyncMethods SupportSyncMethods
		{
			get
			{
				return MobileSyncMethods.Load | MobileSyncMethods.Save;
			}
		}

        public MobileSyncSupports SyncSupports
        {
            get
            {
                return MobileSyncSupports.Added | MobileSyncSupports.DeleteAll;
            }
        }
        #endregion
    }
}
