using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS.Apps
{
    /// <summary>
    /// Has installation_proxy archive an installed app to /ApplicationArchives/&lt;id&gt;.zip
    /// (AppArchivesPath), from where it is read over AFC.
    /// </summary>
    internal class BackupAppTask : AsyncTask
    {
        private readonly AMDevice device;
        private readonly string appId;

        public BackupAppTask(AMDevice device, string appId, SyncCompletedHandler completed, object userState)
            : base(completed, userState)
        {
            this.device = device;
            this.appId = appId;
        }

        /// <summary>
        /// The archive's path under the AFC root.
        /// </summary>
        public string AppArchivesPath
        {
            get { return "/ApplicationArchives/" + appId + ".zip"; }
        }

        protected override bool OnWork(object workUserState)
        {
            using (InstallationProxyService service = new InstallationProxyService(device))
            {
                bool bOk = service.Start() && service.Archive(appId, p => OnProgress(p));
                if (!bOk)
                {
                    this.ErrorText = service.LastError;
                }
                return bOk;
            }
        }
    }
}
