/*
 * Looks up an app on the device as an asynchronous task through the installation proxy service and
 * keeps the reply dictionary. OnWork fails without contacting the device when the app id is null
 * or empty. The service is disposed when the work ends.
 */
using System;
using ZALRELIN.Device;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS
{
    internal class LookupAppTask : AsyncTask
    {
        NSDictionary appinfo;
        String appid;
        AMDevice device;
        public LookupAppTask(AMDevice device, string appid, SyncCompletedHandler completed, object userState)
            : base(completed, userState)
        {
            this.appid = appid;
            this.device = device;
        }

        protected override bool OnWork(object workUserState)
        {
            bool ret = false;
            if (!String.IsNullOrEmpty(appid))
            {
                using (InstallationProxyService service = new InstallationProxyService(device))
                {
                    if (service.Start() && service.LookupApp(appid))
                    {
                        // The task succeeds only when the service starts, the lookup request goes
                        // out and a reply packet is read; AppInfo stays null if no read was
                        // attempted.
                        ret = service.ReceivePacket(out appinfo);
                    }
                }
            }

            return ret;
        }

        public NSDictionary AppInfo
        {
            get
            {
                return appinfo;
            }
        }
    }
}
