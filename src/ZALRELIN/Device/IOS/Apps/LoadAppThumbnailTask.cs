using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS.Apps
{
    /// <summary>
    /// Reads the icon of an installed app (PNG) from SpringBoard (getIconPNGData) into the item's
    /// iconData; fails when the device has no icon for it.
    /// </summary>
    internal class LoadAppThumbnailTask : AsyncTask
    {
        public const string ServiceName = "com.apple.springboardservices";

        private readonly iOSAppItem item;

        public LoadAppThumbnailTask(iOSAppItem item, SyncCompletedHandler completed, object userState)
            : base(completed, userState)
        {
            this.item = item;
        }

        protected override bool OnWork(object workUserState)
        {
            using (Service service = new Service(item.Owner.Device.BaseDevice, ServiceName))
            {
                if (!service.Start())
                {
                    return false;
                }

                NSDictionary request = new NSDictionary();
                request.Add("command", "getIconPNGData");
                request.Add("bundleId", item.PackageName);
                NSPropertyList reply;
                if (!service.SendBinaryPacket(request) || !service.ReceiveBinaryPacket(out reply) || reply.ContentDict == null)
                {
                    return false;
                }

                byte[] png = reply.ContentDict.TryGetValue<byte[]>("pngData", null);
                if (png == null || png.Length == 0)
                {
                    return false;
                }
                item.iconData = png;
                return true;
            }
        }
    }
}
