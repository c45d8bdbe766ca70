/*
 * Owns the AppListItemList for one IOSDevice and exposes it as AppList. MarkDirted sets that list
 * to Outdated, and LoadWays reports Inclusion.
 */
namespace ZALRELIN.Device.IOS
{
	internal class AppListManager : IAppListManager, IMobileResManager
	{
		private IOSDevice device;
		private AppListItemList apps;
		public AppListManager(IOSDevice device)
		{
			this.device = device;
			this.apps = new AppListItemList(this);
		}

		public void MarkDirted()
		{
			this.apps.SyncState = SyncState.Outdated;
		}

        public IOSDevice Device
		{
			get { return this.device; }
		}

		#region IAppListManager Members

        public IAppListItemList AppList
		{
			get { return this.apps; }
		}

		#endregion

		#region IMobileResManager Members

        public MobileResLoadWays LoadWays
		{
			get { return MobileResLoadWays.Inclusion; }
		}

		#endregion
	}
}
