using System;
using System.Collections.Generic;

using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS.Apps
{
    /// <summary>
    /// Fills the installed-app list from installation_proxy (Browse of every app type). The list
    /// reads Syncing while it runs and ends Synced, or Failed when the device refused.
    /// </summary>
    internal class LoadAppsTask : AsyncTask
    {
        private readonly AppItemList list;

        public LoadAppsTask(AppItemList list, SyncCompletedHandler completed, object userState)
            : base(completed, userState)
        {
            this.list = list;
        }

        protected override bool OnWork(object workUserState)
        {
            list.SyncState = SyncState.Syncing;
            bool bOk = false;
            try
            {
                List<NSDictionary> apps = null;
                using (InstallationProxyService service = new InstallationProxyService(list.Owner.Device.BaseDevice))
                {
                    bOk = service.Start() && service.Browse("Any", out apps);
                    if (!bOk)
                    {
                        this.ErrorText = service.LastError;
                    }
                }

                if (bOk)
                {
                    list.ListClear();
                    int uid = 0;
                    foreach (NSDictionary info in apps)
                    {
                        iOSAppItem item = new iOSAppItem(list.Owner);
                        if (!Fill(item.Record, info))
                        {
                            continue;
                        }
                        item.Record.uid = ++uid;
                        list.Add(item);
                        item.AcceptChanges();
                    }
                    list.AcceptChanges();
                }
            }
            finally
            {
                list.SyncState = bOk ? SyncState.Synced : SyncState.Failed;
            }
            return bOk;
        }

        /// <summary>
        /// Copies the installation_proxy attributes of one app into its record; false for an entry
        /// without a bundle id.
        /// </summary>
        internal static bool Fill(iOSAppItem.AppRecord record, NSDictionary info)
        {
            string bundleId = info.TryGetString("CFBundleIdentifier");
            if (string.IsNullOrEmpty(bundleId))
            {
                return false;
            }

            record.packagename = bundleId;
            record.name = info.TryGetString("CFBundleDisplayName");
            if (string.IsNullOrEmpty(record.name))
            {
                record.name = info.TryGetString("CFBundleName") ?? bundleId;
            }
            record.path = info.TryGetString("Path");
            if (!string.IsNullOrEmpty(record.path))
            {
                record.filename = System.IO.UnixPath.GetFileName(record.path);
            }
            record.container = info.TryGetString("Container");
            record.dataPath = record.container;

            string version = info.TryGetString("CFBundleVersion");
            record.versionname = info.TryGetString("CFBundleShortVersionString") ?? version;
            int code;
            if (int.TryParse(version, out code))
            {
                record.versioncode = code;
            }

            record.size = info.TryGetValue("StaticDiskUsage", 0L);
            record.datasize = info.TryGetValue("DynamicDiskUsage", 0L);

            AppAttributes attrs = AppAttributes.None;
            if (string.Equals(info.TryGetString("ApplicationType"), "System", StringComparison.Ordinal))
            {
                attrs |= AppAttributes.SystemFlag;
            }
            if (!string.IsNullOrEmpty(info.TryGetString("CFBundleExecutable")))
            {
                attrs |= AppAttributes.HasCode;
            }
            record.attrs = attrs;
            return true;
        }
    }
}
