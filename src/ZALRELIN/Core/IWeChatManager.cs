using ZALRELIN.Device;

namespace ZALRELIN.Core
{
    /// <summary>
    /// Reads the WeChat chats of the device.
    /// </summary>
    public interface IWeChatManager : IMsgResManager
    {
        IWeChatContactItemList Contacts { get; }
    }
}
