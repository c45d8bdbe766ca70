using ZALRELIN.Common;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS.Protocols
{
    /// <summary>
    /// AFC on the container of one app (house_arrest): on start it asks the device to vend the
    /// app's container, then the connection serves that container's files like the media file
    /// system ("/Documents/...", "/Library/...").
    /// </summary>
    public class HouseArrestService : AFCFileService
    {
        public new const string ServiceName = "com.apple.mobile.house_arrest";

        private readonly string appId;

        public HouseArrestService(AMDevice device, string appId)
            : base(device, ServiceName)
        {
            this.appId = appId;
        }

        /// <summary>
        /// The bundle id of the app whose container this serves.
        /// </summary>
        public string AppId
        {
            get { return appId; }
        }

        /// <summary>
        /// Sends VendContainer; AFC is opened only when the device answers "Complete" (an app that
        /// is not installed is refused), otherwise the service stops and Started stays false.
        /// </summary>
        protected override void OnStarted()
        {
            NSDictionary request = new NSDictionary();
            request.Add("Command", "VendContainer");
            request.Add("Identifier", appId);

            NSDictionary reply;
            if (SendPacket(request) && ReceivePacket(out reply) && reply != null
                && string.Equals(reply.TryGetString("Status"), "Complete"))
            {
                base.OnStarted();
                return;
            }

            Loger.WriteLine(string.Format("house_arrest could not vend the container of {0}", appId), LogLevel.Error);
            Stop();
        }
    }
}
