using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS.Apps
{
    /// <summary>
    /// Opens the container of an installed app (house_arrest); FileSystem serves its files once
    /// the task has succeeded, and stays stopped when the app is not installed.
    /// </summary>
    internal class BrowseAppDocTask : AsyncTask
    {
        private readonly HouseArrestService fileSystem;

        public BrowseAppDocTask(AMDevice device, string appId, SyncCompletedHandler completed, object userState)
            : base(completed, userState)
        {
            this.fileSystem = new HouseArrestService(device, appId);
        }

        public AFCFileService FileSystem
        {
            get { return fileSystem; }
        }

        protected override bool OnWork(object workUserState)
        {
            return fileSystem.Start();
        }
    }
}
