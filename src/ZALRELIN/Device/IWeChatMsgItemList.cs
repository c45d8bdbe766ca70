using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Messages of a WeChat conversation.
    /// </summary>
    public interface IWeChatMsgItemList : IMsgItemList, IMobileList<IMsgItem>
    {
        IWeChatMsgItem Find(long serverId);
    }
}
