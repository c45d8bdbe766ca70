using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// WeChat conversations.
    /// </summary>
    public interface IWeChatThreadList : IMsgThreadList, IMobileList<IMsgThread>
    {
        IWeChatThread Find(string chatId);
    }
}
