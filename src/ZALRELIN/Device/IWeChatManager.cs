namespace ZALRELIN.Device
{
    /// <summary>
    /// Reads the WeChat chats of the device.
    /// </summary>
    public interface IWeChatManager : IMsgResManager
    {
        IWeChatContactItemList Contacts { get; }
    }
}
