using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS.Apps
{
    /// <summary>
    /// Removes an installed app from the device through installation_proxy; itemCompleted is told
    /// of the item as deleted.
    /// </summary>
    internal class UnInstallAppTask : SyncItemAsyncTask
    {
        private readonly iOSAppItem item;

        public UnInstallAppTask(iOSAppItem item, SyncItemCompletedHandler itemCompleted, SyncCompletedHandler completed, object userState)
            : base(null, null, completed, userState, itemCompleted, SyncItemAction.Delete, item as IDataItem)
        {
            this.item = item;
        }

        protected override bool OnWork(object workUserState)
        {
            using (InstallationProxyService service = new InstallationProxyService(item.Owner.Device.BaseDevice))
            {
                bool bOk = service.Start() && service.Uninstall(item.PackageName, p => OnProgress(p));
                if (!bOk)
                {
                    this.ErrorText = service.LastError;
                }
                return bOk;
            }
        }
    }
}
