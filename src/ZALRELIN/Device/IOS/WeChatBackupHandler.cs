/*
 * Configures the social backup base with WeChat's bundle identifier and its app-group container
 * identifier.
 */
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS
{
    class WeChatBackupHandler : BaseSocialBackupHandler
    {
        public WeChatBackupHandler(AMDevice device)
            : base(device, "com.tencent.xin", "group.com.tencent.xin")
        {
        }
    }
}
