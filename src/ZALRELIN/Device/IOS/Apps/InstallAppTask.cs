using System;
using System.IO;

using ZALRELIN.Common;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS.Apps
{
    /// <summary>
    /// Installs an .ipa: reads its Info.plist (a package without one is refused before anything
    /// is sent), puts it in /PublicStaging over AFC, has installation_proxy install it, then
    /// fills the item from the device's lookup of the installed app. The staged copy is removed
    /// afterwards.
    /// </summary>
    internal class InstallAppTask : AsyncTask
    {
        private readonly iOSAppItem item;
        private readonly IFileProvider source;

        public InstallAppTask(iOSAppItem item, IFileProvider source, SyncCompletedHandler completed, object userState)
            : base(completed, userState)
        {
            this.item = item;
            this.source = source;
        }

        protected override bool OnWork(object workUserState)
        {
            string bundleId;
            string name;
            string version;
            using (IpaDecoder decoder = new IpaDecoder(source.OpenRead(FileOptions.SequentialScan)))
            {
                if (!decoder.Decode() || string.IsNullOrEmpty(decoder.PackageName))
                {
                    this.ErrorText = "The package has no Info.plist with a bundle identifier.";
                    Loger.WriteLine("InstallAppTask: " + this.ErrorText, LogLevel.Error);
                    return false;
                }
                bundleId = decoder.PackageName;
                name = decoder.AppName;
                version = decoder.VersionName;
                item.iconData = decoder.DefaultAppIcon;
            }

            AMDevice device = item.Owner.Device.BaseDevice;
            AFCFileService afc = device.FileService;
            string fileName = source.GetFileName();
            if (string.IsNullOrEmpty(fileName))
            {
                fileName = bundleId + ".ipa";
            }
            string stagedPath = InstallationProxyService.StagingDirectory + "/" + fileName;

            if (!afc.DirectoryExists(InstallationProxyService.StagingDirectory))
            {
                afc.CreateDirectory(InstallationProxyService.StagingDirectory);
            }
            if (!ExecuteTask(afc.PutFile(stagedPath, source), 0.5))
            {
                return false;
            }

            bool bOk = false;
            try
            {
                using (InstallationProxyService service = new InstallationProxyService(device))
                {
                    bOk = service.Start() && service.Install(stagedPath.TrimStart('/'), p => OnProgress(50 + p / 2));
                    if (!bOk)
                    {
                        this.ErrorText = service.LastError;
                    }
                }
            }
            finally
            {
                afc.DeleteFile(stagedPath);
            }

            if (bOk)
            {
                item.Record.packagename = bundleId;
                if (!string.IsNullOrEmpty(name))
                {
                    item.Record.name = name;
                }
                item.Record.versionname = version;
                FillFromDevice(device, bundleId);
            }
            return bOk;
        }

        /// <summary>
        /// Takes the attributes the device now reports for the app (path, container, sizes).
        /// </summary>
        private void FillFromDevice(AMDevice device, string bundleId)
        {
            using (LookupAppTask lookup = new LookupAppTask(device, bundleId, null, null))
            {
                if (ExecuteTask(lookup))
                {
                    NSDictionary info = lookup.AppInfo.TryGetDict("LookupResult/" + bundleId);
                    if (info != null)
                    {
                        LoadAppsTask.Fill(item.Record, info);
                    }
                }
            }
        }
    }
}
