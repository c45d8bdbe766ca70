using ZALRELIN.Common;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// 此类作用是Monitor Device State by iPhone
    /// use this class replace AMDevicNotificationSubscribe
    /// </summary>
    public static class DeviceListenerUtils
    {
        /// <summary>
        /// Device monitoring starts here instead of through the notification subscription API.
        /// </summary>
        public static bool Start()
        {
            return Protocols.DeviceListener.Start();
        }
    }
}
