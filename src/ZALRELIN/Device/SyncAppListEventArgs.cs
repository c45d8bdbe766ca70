using System;
using System.Collections.Generic;

namespace ZALRELIN.Device
{
    /// <summary>
    /// The apps of an app-list transfer that could not be moved to the destination phone.
    /// </summary>
    public class SyncAppListEventArgs : EventArgs
    {
        private readonly List<IDeviceAppItem> appList;

        public SyncAppListEventArgs(List<IDeviceAppItem> appList)
        {
            this.appList = appList;
        }

        public List<IDeviceAppItem> AppList
        {
            get { return appList; }
        }
    }
}
